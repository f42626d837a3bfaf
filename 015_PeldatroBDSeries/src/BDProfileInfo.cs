/*
 * Holds one camera stream profile's video settings for a property grid and keeps the dependent
 * values in step as each setting is assigned. Setting Resolution or
 * AvailableResolutionsDescription recomputes MaxFramerate from the matching list entries through
 * CalculateFps, then rebuilds ResolutionDescription, whose suffix depends on MaxFramerate. The
 * Resolution setter also lowers Framerate to the new maximum, and setting Bitrate maps it to a
 * Compression step. TVFormat and IsRightFps are read during those recalculations, so they must be
 * set before Resolution to affect its result. The static GetAvailableStreamType turns a set of
 * enabled profiles into a StreamType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldatro.Camera;
using Peldatro.TypeConverters;
using VideoSource;
using Peldatro.Attributes;
using System.ComponentModel;

namespace Peldatro.BDSeries
{
    [Serializable, TypeConverter(typeof(PropertySorter))]
    public class BDProfileInfo : ProfileInfo
    {
        private string resolution = String.Empty;
        private int bitrate;
        public byte MaxMjpegQFactor = 70;
        private string resolutionDescription = String.Empty;
        private List<ResolutionDescription> availableResolutionsDescription = new List<ResolutionDescription>();
        private List<double> availableFps = new List<double>();
        /// <summary>
        /// PAL or NTSC; chooses how CalculateFps maps frame rates and how VideoResolution resolves
        /// names, so it must be assigned before Resolution or the resolution list.
        /// </summary>
        public TVSystem TVFormat;

        public BDProfileInfo(string index) : base(index) { }

        #region Получение параметров профиля

        [PropertyOrder(1),
        LocalizedDisplayName("VideoFormat"),
        LocalizedCategory("VideoSettings"),
        ReadOnly(true)]
        public override StreamFormat VideoFormat { get; set; }

        /// <summary>
        /// RefreshProperties.All makes the grid re-read every property after a change, because this
        /// setter also changes MaxFramerate, Framerate and ResolutionDescription.
        /// </summary>
        [PropertyOrder(2),
        LocalizedDisplayName("Resolution"),
        LocalizedCategory("VideoSettings"),
        RefreshProperties(RefreshProperties.All),
        TypeConverter(typeof(ResolutionConverter))]
        public string Resolution
        {
            get { return resolution; }
            set
            {
                resolution = value;
                // MaxFramerate has to be updated first: the ResolutionDescription setter picks its
                // suffix from MaxFramerate, and the clamp below compares against it.
                UpdateMaxFpsFromResolutionDescription();
                UpdateResolutionDescription();
                // A MaxFramerate of 0 (never set) skips the clamp; otherwise, with Framerate 30
                // and a new resolution whose maximum is 15, Framerate becomes 15.
                if (MaxFramerate != 0 && MaxFramerate < Framerate)
                    Framerate = MaxFramerate;
            }
        }

        [PropertyOrder(3),
        LocalizedDisplayName("Framerate"),
        LocalizedCategory("VideoSettings"),
        TypeConverter(typeof(FpsConverter)),
        DynamicPropertyFilter("IsDifferentPermissions", "False")]
        public double Framerate { get; set; }

        [PropertyOrder(4),
        LocalizedDisplayName("RateControl"),
        LocalizedCategory("VideoSettings"),
        TypeConverter(typeof(RateControlConverter)),
        DynamicPropertyFilter("VideoFormat", "H264")]
        public VideoSource.RateControl RateControl { get; set; }

        [TypeConverter(typeof(AvailableInt32Converter)),
        PropertyOrder(5),
        Binding("MinBitrate;MaxBitrate", LimitValues = LimitValues.GreaterAndLess),
        LocalizedDisplayName("Bitrate"),
        LocalizedCategory("VideoSettings"),
        DynamicPropertyFilter("VideoFormat", "H264")]
        public int Bitrate
        {
            get { return bitrate; }
            set
            {
                bitrate = value;
                // Every assignment, including the one in the copy constructor, recomputes
                // Compression from the new bitrate.
                UpdateCompression();
            }
        }

        [PropertyOrder(7),
        LocalizedDisplayName("FrameSkip"),
        DynamicPropertyFilter("VideoFormat", "H264"),
        Browsable(false)]
        public int FrameSkip { get; set; }

        [PropertyOrder(6),
        LocalizedDisplayName("VideoKeyFrameInterval"),
        LocalizedCategory("VideoSettings"),
        TypeConverter(typeof(KeyFrameIntervalConverter)),
        DynamicPropertyFilter("VideoFormat", "H264")]
        public int VideoKeyFrameInterval { get; set; }

        [Browsable(false)]
        public string ResolutionDescription
        {
            get { return resolutionDescription; }
            // Appends a frame-rate suffix to the assigned name, chosen by MaxFramerate and the two
            // flags; for example, PAL with IsRightFps false gives MaxFramerate 13, and the 13
            // branch then appends "15".
            set 
            { 
                resolutionDescription = value;
                // 50 and 60 share one suffix: the real value when IsRightFps is set, otherwise
                // "60", so a PAL 50 (mapped from a 60 entry) is still named with 60.
                if ((MaxFramerate == 50 || MaxFramerate == 60)) 
                {
                    if (IsRightFps)
                        resolutionDescription += MaxFramerate;
                    else resolutionDescription += "60";
                }
                // With IsDifferentPermissions set, MaxFramerate is appended as it is, and none of
                // the fixed suffixes below are considered.
                if (IsDifferentPermissions)
                    resolutionDescription += MaxFramerate;
                else if (MaxFramerate == 15 || MaxFramerate == 13)
                {
                    if (IsRightFps)
                        resolutionDescription += MaxFramerate;
                    else resolutionDescription += "15";
                }
                else if (MaxFramerate == 20)
                    resolutionDescription += "20";
                else if (MaxFramerate == 12)
                    resolutionDescription += "12";
                else if (MaxFramerate == 10)
                    resolutionDescription += "10";
            }
        }
        [Browsable(false)]
        public List<ResolutionDescription> AvailableResolutionsDescription
        {
            get { return availableResolutionsDescription; }
            set
            {
                availableResolutionsDescription = value;
                UpdateMaxFpsFromResolutionDescription();
                UpdateResolutionDescription();
            }
        }

        /// <summary>
        /// Converts each entry's name to its representation for the current TVFormat; Distinct
        /// drops repeats, because several entries with different frame rates can share one
        /// resolution.
        /// </summary>
        [Browsable(false)]
        public List<string> AvailableResolutions
        {
            get
            {
                return AvailableResolutionsDescription.
                    Select(r => VideoResolution.GetResolutionByName(r.ResolutionName, TVFormat).Representation).
                    Distinct().
                    ToList();
            }
        }

        [Browsable(false)]
        public List<double> AvailableFps
        {
            get
            {
                // A new list is built on every read, so changing the returned list leaves the
                // stored values untouched.
                var fps = new List<double>();
                // With no stored values the list is 1..MaxFramerate (MaxFramerate 5 gives 1, 2, 3,
                // 4, 5; 0 gives an empty list); otherwise the stored values are kept only up to
                // MaxFramerate.
                if (availableFps.Count == 0)
                    fps.AddRange(Enumerable.Range(1, MaxFramerate).Select(fpss => (double)fpss));
                else fps.AddRange(availableFps.Where(d => d <= MaxFramerate));
                return fps;
            }
            set { availableFps = value; }
        }

        /// <summary>
        /// Takes the highest converted frame rate among the entries whose resolution representation
        /// equals the current Resolution; if none match, MaxFramerate keeps its previous value.
        /// </summary>
        private void UpdateMaxFpsFromResolutionDescription()
        {
            var listFps = new List<int>();
            foreach (var availableResolution in AvailableResolutionsDescription)
            {
                if (VideoResolution.GetResolutionByName(availableResolution.ResolutionName, TVFormat).Representation == Resolution)
                {
                    listFps.Add(CalculateFps(availableResolution.FrameRate, TVFormat));
                }
            }
            if (listFps.Count > 0)
                MaxFramerate = listFps.Max();
        }

        [Browsable(false)]
        public int MaxFramerate { get; set; }

        [Browsable(false)]
        public int MaxBitrate { get; set; }

        [Browsable(false)]
        public int MinBitrate { get; set; }

        [Browsable(false)]
        public bool IsRightFps { get; set; }

        [Browsable(false)]
        public bool IsDifferentPermissions { get; set; }

        [PropertyOrder(8),
        LocalizedDisplayName("Compression"),
        LocalizedCategory("VideoSettings"),
        Browsable(false)]
        public byte Compression { get; set; }

        [PropertyOrder(9),
        LocalizedDisplayName("MjpegQFactor"),
        LocalizedCategory("VideoSettings"),
        TypeConverter(typeof(MJPEGFactorConverter)),
        DynamicPropertyFilter("VideoFormat", "MJPEG")]
        public byte MjpegQFactor { get; set; }
        #endregion

        #region Функции и константы

        /// <summary>
        /// Every RateControl enum value, built once when the class is first used.
        /// </summary>
        public static List<RateControl> AvailableRateControl = new List<RateControl>((RateControl[])Enum.GetValues(typeof(RateControl)));

        /// <summary>
        /// Classifies enabled profiles by count: 1 gives SingleMjpeg or SingleH264 from its format,
        /// 3 gives Triple, 4 gives Quadplex, and 0 or more than 4 gives Undefined.
        /// </summary>
        public static StreamType GetAvailableStreamType(List<ProfileInfo> profiles)
        {
            var type = StreamType.Undefined;
            var availableProfiles = profiles.Where(p => p.IsEnable).ToList();
            var count = availableProfiles.Count();
            if (count == 1)
            {

                if (availableProfiles.FirstOrDefault().VideoFormat == StreamFormat.MJPEG)
                {
                    type = StreamType.SingleMjpeg;
                }
                else
                    type = StreamType.SingleH264;
            }
            else if (count == 2)
            {
                // With two profiles, the first enabled one is cast to BDProfileInfo and throws if
                // it is another ProfileInfo type; if it has IsDifferentPermissions, MJPEG plus
                // MPEG4 gives DualSecondMpeg4 and MJPEG plus H264 gives DualSecondMjpeg.
                if (((BDProfileInfo)availableProfiles.First()).IsDifferentPermissions)
                {
                    if (availableProfiles.Where(p => p.VideoFormat == StreamFormat.MJPEG).ToList().Count != 0)
                    {
                        if (availableProfiles.Where(p => p.VideoFormat == StreamFormat.MPEG4).ToList().Count != 0)
                            type = StreamType.DualSecondMpeg4;
                        else type = StreamType.DualSecondMjpeg;
                    }
                    else type = StreamType.Dual;
                }
                else type = StreamType.Dual;
            }
            else if (count == 3)
                type = StreamType.Triple;
            else if (count == 4)
                type = StreamType.Quadplex;
            return type;
        }

        #endregion

        #region КОНВЕРТАЦИЯ

        /// <summary>
        /// PAL maps 0 to 25, 60 to 50, and 15 to 13 unless IsRightFps is set, passing other values
        /// through; NTSC maps only 0 to 30; any other TVFormat yields 0.
        /// </summary>
        private int CalculateFps(int frameRate, TVSystem tvFormat)
        {
            int resultFrameRate = 0;
            if (tvFormat == TVSystem.PAL)
            {
                if (frameRate == 0)
                    resultFrameRate = 25;
                else if (frameRate == 60)
                    resultFrameRate = 50;
                else if (frameRate == 15 && IsRightFps == false)
                    resultFrameRate = 13;
                else resultFrameRate = frameRate;
            }
            else if (tvFormat == TVSystem.NTSC)
            {
                if (frameRate == 0)//Устанавливается на 30, если камера отдает не все FPS
                    resultFrameRate = 30;
                else
                    resultFrameRate = frameRate;
            }
            return resultFrameRate;
        }

        private void UpdateResolutionDescription()
        {
            // Goes through the property rather than the field so that the frame-rate suffix is
            // applied to the rebuilt name.
            this.ResolutionDescription = VideoResolution.GetNameByResolution(new VideoResolution(resolution));
        }

        private void UpdateCompression()
        {
            // Upper bounds 1024, 2048, 4096 and 6145 give steps 0 to 3: 3000 gives 2, 6145 gives
            // 3, 6146 gives 4, and zero or negative values give 0.
            if (Bitrate <= 1024)
                Compression = 0;
            else if (Bitrate <= 2048)
                Compression = 1;
            else if (Bitrate <= 4096)
                Compression = 2;
            else if (Bitrate <= 6145)
                Compression = 3;
            else Compression = 4;
        }

        #endregion
        public override object Clone()
        {
            return new BDProfileInfo(this);
        }

        /// <summary>
        /// Copies fields directly, which skips the Resolution and ResolutionDescription setters and
        /// their recalculation; the two list fields are assigned by reference, so the clone and its
        /// source share the same list objects.
        /// </summary>
        private BDProfileInfo(BDProfileInfo profile) : base(profile)
        {
            this.resolution = profile.resolution;
            this.Framerate = profile.Framerate;
            // The Bitrate setter computes a Compression here, which the next assignments then
            // replace with the source's stored value.
            this.Bitrate = profile.Bitrate;
            this.MinBitrate = profile.MinBitrate;
            this.MaxBitrate = profile.MaxBitrate;
            this.Compression = profile.Compression;
            this.MjpegQFactor = profile.MjpegQFactor;
            this.RateControl = profile.RateControl;
            this.resolutionDescription = profile.resolutionDescription;
            this.TVFormat = profile.TVFormat;
            this.availableResolutionsDescription = profile.availableResolutionsDescription;
            this.FrameSkip = profile.FrameSkip;
            this.VideoKeyFrameInterval = profile.VideoKeyFrameInterval;
            this.MaxFramerate = profile.MaxFramerate;
            this.availableFps = profile.availableFps;
            this.IsRightFps = profile.IsRightFps;
            this.IsDifferentPermissions = profile.IsDifferentPermissions;
        }

        public override string ToString()
        {
            return Name + " (" + this.Resolution + ")";
        }
    }
}
