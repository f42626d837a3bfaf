/*
 * Holds image settings for one camera model: the brightness, hue, saturation and contrast passed
 * to the ImageOptions base, plus red and blue gains, a BLC level and on/off flags for BLC, WDR and
 * AWB. Every property is a plain field accessor with no range checks.
 */
namespace b900Cam
{
    using System;
    using VideoSource;

    public class B130ImageOptions : ImageOptions
    {
        private byte red;
        private byte blue;
        private byte blc;
        private bool blcFlag;
        private bool wdrFlag;
        private bool awbFlag;

        public B130ImageOptions() { }

        public B130ImageOptions(byte Brightness, byte Hue, byte Saturation, byte Contrast)
            : base(Brightness, Hue, Saturation, Contrast) { }

        public byte Red
        {
            get { return this.red; }
            set { this.red = value; }
        }
        public byte Blue
        {
            get { return this.blue; }
            set { this.blue = value; }
        }
        public byte BLC
        {
            get { return this.blc; }
            set { this.blc = value; }
        }
        public bool BLCFlag
        {
            get { return this.blcFlag; }
            set { this.blcFlag = value; }
        }
        public bool WDRFlag
        {
            get { return this.wdrFlag; }
            set { this.wdrFlag = value; }
        }
        public bool AWBFlag
        {
            get { return this.awbFlag; }
            set { this.awbFlag = value; }
        }
        /// <summary>
        /// Builds a new object field by field, copying the four base values and the six fields
        /// declared here, so any field added to this class must also be listed in the initializer
        /// or the copy will hold its default.
        /// </summary>
        public Object Clone()
        {
            return new B130ImageOptions()
            {
                brightness = this.brightness,
                contrast = this.contrast,
                hue = this.hue,
                saturation = this.saturation,
                blc = this.blc,
                blcFlag = this.blcFlag,
                blue = this.blue,
                red = this.red,
                wdrFlag = this.wdrFlag,
                awbFlag = awbFlag
            };
        }
    }
}
