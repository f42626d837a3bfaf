/*
 * Extends the shared image options with sharpness, gamma, white-balance gains, mirror and flip
 * flags, power-line frequency and an IR lighting type, all as unchecked virtual accessors over
 * protected fields. The constructors chain from the longest down to the four-value base form, each
 * adding a few fields, and Clone returns a memberwise copy.
 */
namespace b900Cam
{
	using System;
    using VideoSource;
    
    [Serializable]
	public class BSeriesImageOptions:ImageOptions
	{
        protected byte acutance;
        protected byte gamma;
        protected byte wbRed;
        protected byte wbGreen;
        protected byte wbBlue;
        protected bool mirror;
        protected bool flip;
        protected PowerFrequency powerFreq;
		protected byte irLightingType;

        public virtual byte Acutance
        {
            get { return this.acutance; }
            set { this.acutance = value; }
        }
        public virtual byte Gamma
        {
            get { return this.gamma; }
            set { this.gamma = value; }
        }
        public virtual byte WBRed
        {
            get { return this.wbRed; }
            set { this.wbRed = value; }
        }
        public virtual byte WBGreen
        {
            get { return this.wbGreen; }
            set { this.wbGreen = value; }
        }
        public virtual byte WBBlue
        {
            get { return this.wbBlue; }
            set { this.wbBlue = value; }
        }
        public virtual bool Mirror
        {
            get { return this.mirror; }
            set { this.mirror = value; }
        }
        public virtual bool Flip
        {
            get { return this.flip; }
            set { this.flip = value; }
        }
        public virtual PowerFrequency PowerFreq
        {
            get { return this.powerFreq; }
            set { this.powerFreq = value; }
        }

		public virtual byte IrLightingType
        {
            get { return this.irLightingType; }
            set { this.irLightingType = value; }
        }

        public BSeriesImageOptions() { }
        public BSeriesImageOptions(byte brightness, byte hue, byte saturation, byte contrast)
            :base(brightness, hue, saturation, contrast) { }
        public BSeriesImageOptions(byte brightness, byte hue, byte saturation, byte contrast, byte acutance, byte gamma)
            : this(brightness, hue, saturation, contrast)
        {
            this.acutance = acutance;
            this.gamma = gamma;
        }
        public BSeriesImageOptions(byte brightness, byte hue, byte saturation, byte contrast, byte acutance, byte wbRed, byte wbBlue, byte gamma)
            : this(brightness, hue, saturation, contrast, acutance, gamma)
        {
            this.wbRed = wbRed;
            this.wbBlue = wbBlue;            
        }
        /// <summary>
        /// Chains through the eight- and six-argument overloads; only this overload sets wbGreen,
        /// so the shorter ones leave it at 0, and the four-argument form also leaves acutance and
        /// gamma at 0.
        /// </summary>
        public BSeriesImageOptions(byte brightness, byte hue, byte saturation, byte contrast, byte acutance, byte wbRed, byte wbGreen, byte wbBlue, byte gamma)
            : this(brightness, hue, saturation, contrast, acutance, wbRed, wbBlue, gamma)
        {
            this.wbGreen = wbGreen;
        }

		/// <summary>
		/// A shallow copy is enough for the fields declared here because they are bytes, booleans
		/// and an enum value.
		/// </summary>
		public override object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}
