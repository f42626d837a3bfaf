/*
 * Double version of the linear mapping between [min, max] and [newMin, newMax], defaulting to 0 to
 * 100. Input is clamped before the formula and the result is not rounded.
 */
namespace VideoSource {
	/// <summary>
	/// Summary description for ScaleValue.
	/// </summary>
	public class ScaleValueD {

		double maxValue;
		double minValue;
		double newMinValue;
    double newMaxValue = 100;

    public ScaleValueD(double min, double max) {
			minValue = min;
			maxValue = max;
		}

		public ScaleValueD(double min, double max, double newMin, double newMax) {
			minValue = min;
			maxValue = max;
			newMinValue = newMin;
			newMaxValue = newMax;
		}

		/// <summary>
		/// Clamping first sends any value above max to newMax; for example, 300 on 0 to 200 becomes
		/// 100.
		/// </summary>
		public double Scale(double value) {
      if (value > maxValue) {
        value = maxValue;
      }
			if (value < minValue)	{
        value = minValue;
      }
			return (value - minValue) / (maxValue - minValue) * (newMaxValue - newMinValue) + (newMinValue);
		}

    /// <summary>
    /// Clamps to the target range, then applies the inverse formula, so Rescale(Scale(x)) returns x
    /// for in-range x.
    /// </summary>
    public double Rescale(double value) {
      if (value > newMaxValue) {
        value = newMaxValue;
      }
      if (value < newMinValue) {
        value = newMinValue;
      }
      return (value - newMinValue ) * (maxValue - minValue) / (newMaxValue - newMinValue ) + minValue;
    }

	}
}
