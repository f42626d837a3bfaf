/*
 * Type converters that turn the property grid's free-text fields for a video profile into
 * drop-down lists. Each converter reports that it supplies standard values, and where it says they
 * are exclusive the grid accepts only listed values. Most lists come from the BDProfileInfo being
 * edited (context.Instance); the rate control list is static and the key frame intervals are
 * fixed.
 */
using System.ComponentModel;
using System.Linq;
using VideoSource;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// Offers the resolutions the edited profile may take (BDProfileInfo.AvailableResolutions).
    /// </summary>
    public class ResolutionConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // The cast assumes the grid edits a BDProfileInfo: any other instance throws
            // InvalidCastException, and a null context throws NullReferenceException.
            return new StandardValuesCollection(((BDProfileInfo)context.Instance).AvailableResolutions);
        }
    }

    /// <summary>
    /// Offers the frame rates of the edited profile's resolution (BDProfileInfo.AvailableFps).
    /// </summary>
    public class FpsConverter : DoubleConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(((BDProfileInfo)context.Instance).AvailableFps);
        }
    }

    /// <summary>
    /// Offers BDProfileInfo.AvailableRateControl.
    /// </summary>
    public class RateControlConverter : EnumConverter
    {
        /// <summary>
        /// The supported and exclusive answers are inherited from EnumConverter. Only the list
        /// itself is replaced, and it reads a static member, so every edited instance gets the same
        /// list.
        /// </summary>
        public RateControlConverter() : base(typeof(RateControl)) { }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(BDProfileInfo.AvailableRateControl);
        }
    }

    /// <summary>
    /// Offers the MJPEG quality factors from 1 to the profile's MaxMjpegQFactor.
    /// </summary>
    public class MJPEGFactorConverter : ByteConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            byte max = ((BDProfileInfo)context.Instance).MaxMjpegQFactor;
            // With MaxMjpegQFactor 3 the list is 1, 2, 3; with 0, Enumerable.Range yields nothing
            // and the drop-down is empty.
            return new StandardValuesCollection(Enumerable.Range(1, max).Select(i => (byte)i).ToList());
        }
    }

    /// <summary>
    /// Offers key frame intervals of 1 to 4 seconds.
    /// </summary>
    public class KeyFrameIntervalConverter : Int32Converter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(new[] { 1, 2, 3, 4 });
        }
    }
}
