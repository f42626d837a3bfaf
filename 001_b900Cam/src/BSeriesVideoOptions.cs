/*
 * Holds one video stream's encoder settings: codec, resolution, rate control, quality, bitrate,
 * frame rate, key-frame interval and a stream type byte, plus auto-implemented on-screen display,
 * picture and control bytes. Most members are virtual accessors with no range checks. The width,
 * height and representation properties read and write through the VideoResolution object rather
 * than fields of their own, and Clone copies everything memberwise before giving the copy its own
 * resolution.
 */
namespace b900Cam
{
    using System;
    using VideoSource;

    [Serializable]
    public class BSeriesVideoOptions:IAMVideoOptions, ICloneable
    {
        protected StreamFormat videoFormat;
        protected VideoResolution resolution;
        protected string possibleResolution;
        protected RateControl rateControl;
        protected byte quality;
        protected uint bitrate;
        protected float framerate;
        protected uint keyInterval;
        protected byte bitflowType;

        public virtual StreamFormat VideoFormat
        {
            get { return this.videoFormat; }
            set { this.videoFormat = value; }
        }
        public virtual VideoResolution Resolution
        {
            get { return this.resolution; }
            set { this.resolution = value; }
        }
        /// <summary>
        /// Reads and writes the resolution's own Width rather than a separate field, so this value
        /// and Resolution always agree; ResolutionHeight and ResolutionRepresentation work the same
        /// way.
        /// </summary>
        public virtual int ResolutionWidth
        {
            get { return this.resolution.Width; }
            set { this.resolution.Width = value; }
        }
        public virtual int ResolutionHeight
        {
            get { return this.resolution.Height; }
            set { this.resolution.Height = value; }
        }
        public virtual string ResolutionRepresentation
        {
            get { return this.resolution.Representation; }
            set { this.resolution.Representation = value; }
        }
        public virtual string PossibleResolution
        {
            get { return this.possibleResolution; }
            set { this.possibleResolution = value; }
        }
        /// <summary>
        /// Fixed at false with no setter, so this type never reports a rotated resolution.
        /// </summary>
        public virtual bool ResolutionRotation
        {
            get { return false; }
        }
        public virtual RateControl RateControl
        {
            get { return this.rateControl; }
            set { this.rateControl = value; }
        }
        public virtual byte Quality
        {
            get { return this.quality; }
            set { this.quality = value; }
        }
        public virtual uint Bitrate
        {
            get { return this.bitrate; }
            set { this.bitrate = value; }
        }        
        public virtual float FrameRate
        {
            get { return this.framerate; }
            set { this.framerate = value; }
        }
        public virtual uint KeyInterval
        {
            get { return this.keyInterval; }
            set { this.keyInterval = value; }
        }
        public virtual byte BitflowType
        {
            get { return this.bitflowType; }
            set { this.bitflowType = value; }
        }
        public virtual byte DateOSD { get; set; }
        public virtual byte TimeOSD { get; set; }
        public virtual byte WeekOSD { get; set; }
        public virtual byte TitleOSD { get; set; }
        public virtual byte BitrateOSD { get; set; }
        public virtual string Title { get; set; }
        public virtual byte Brightness { get; set; }
        public virtual byte Hue { get; set; }
        public virtual byte Saturation { get; set; }
        public virtual byte Contrast { get; set; }
        public virtual byte Protocol { get; set; }
        public virtual byte YTAddr { get; set; }

        /// <summary>
        /// Defaults to H264 with CBR and a fresh VideoResolution; every numeric setting starts at 0
        /// and Title at null.
        /// </summary>
        public BSeriesVideoOptions()
        {
            this.videoFormat = VideoSource.StreamFormat.H264;
            this.resolution = new VideoResolution();
            this.rateControl = VideoSource.RateControl.CBR;
        }
        /// <summary>
        /// Takes the frame rate as an unsigned whole number and stores it in the float field, so
        /// fractional rates can only be set through FrameRate; BitflowType and the OSD and picture
        /// properties keep their defaults, and the resolution is stored as given, without Clone.
        /// </summary>
        public BSeriesVideoOptions(StreamFormat videoFormat, VideoResolution resolution, RateControl rateControl, byte quality, uint bitrate, uint frameRate, uint keyInterval)
        {
            this.videoFormat = videoFormat;
            this.resolution = resolution;
            this.rateControl = rateControl;
            this.quality = quality;
            this.bitrate = bitrate;
            this.framerate = frameRate;
            this.keyInterval = keyInterval;
        }

        public virtual object Clone()
        {
            // MemberwiseClone copies every field, including the auto-property backing fields, and
            // the next line replaces the copied resolution with the result of
            // VideoResolution.Clone so the two objects do not hold the same resolution reference.
            BSeriesVideoOptions res = (BSeriesVideoOptions)MemberwiseClone();
            res.resolution = (VideoResolution)this.resolution.Clone();
            return res;
        }
    }
}
