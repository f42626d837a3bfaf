/*
 * Maps an integer linearly from [min, max] to [newMin, newMax] and back, clamping out-of-range
 * input to the target bounds and rounding each result to the nearest integer.
 */
using System;

namespace VideoSource {
	/// <summary>
	/// Summary description for ScaleValue.
	/// </summary>
	public class ScaleValue {
		double maxValue;
		double minValue;
		double newMinValue;
    double newMaxValue = 100;

		/// <summary>
		/// With only two bounds the target range is 0 to 100.
		/// </summary>
		public ScaleValue(int min, int max)	{
			minValue = min;
			maxValue = max;
		}

		public ScaleValue(int min, int max, int newMin, int newMax)	{
			minValue = min;
			maxValue = max;
			newMinValue = newMin;
			newMaxValue = newMax;
		}

		public int Scale(int value) {
			if (value > maxValue)	{
				return (int) Math.Round(newMaxValue);
			}
      else if (value < minValue) {
				return (int) Math.Round(newMinValue);
			}
      else {
				// Example: with min 0 and max 200, an input of 50 gives 50 / 200 * 100 = 25.
				double newValue = (value - minValue) / (maxValue - minValue) * (newMaxValue - newMinValue) + (newMinValue);
				return (int) Math.Round(newValue);
			}
		}

    public int Rescale(int value) {
      if (value > newMaxValue)	{
        return (int) Math.Round(maxValue);
      }
      else if (value < newMinValue) {
        return (int) Math.Round(minValue);
      }
      else {
        // Inverse of Scale: with the same ranges, 25 gives 25 * 200 / 100 + 0 = 50.
        double newValue = (value - newMinValue ) * (maxValue - minValue) / (newMaxValue - newMinValue ) + minValue; 
        return (int) Math.Round(newValue);
      }
    }
	}
}
