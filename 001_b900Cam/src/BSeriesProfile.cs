/*
 * Holds one video stream profile of a B-series device and fills it from a dictionary of device
 * parameters. CreateProfile turns the zero-based ProfileKey into the one-based suffix of the
 * dictionary keys and copies each value that is present into the BSeriesVideoOptions object.
 * Absent values are left as they were. Clone goes through the protected copy constructor,
 * GetDetailedInformation renders a short text block, and GetSumPriorityFieldsByParameters scores
 * how well the resolution fits a search request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VideoSource;
using Peldatro.Camera;

namespace b900Cam
{
    /// <summary>
    /// Профиль устройств серии "B"
    /// </summary>
    [Serializable]
    public class BSeriesProfile : ProfileInfo
    {
        #region Private fields

        /// <summary>
        /// The ProfileOptions setter rejects null. The VideoFormat property reads and writes
        /// straight through to this object.
        /// </summary>
        private BSeriesVideoOptions profileOptions = new BSeriesVideoOptions();      

        #endregion

        protected BSeriesProfile(BSeriesProfile value) : base(value)
        {
            // Stores the result of the options' own Clone rather than the source profile's
            // reference.
            profileOptions = (BSeriesVideoOptions)value.profileOptions.Clone();
        }

        public BSeriesProfile(string profileKey)
            : base(profileKey)
        {
        }

        #region Public properties

        public BSeriesVideoOptions ProfileOptions
        {
            get { return profileOptions; }
            set 
            {
                if (value == null)
                    throw new ArgumentNullException("ProfileOptions");
                
                profileOptions = value; 
            }
        }

        public override StreamFormat VideoFormat
        {
            get { return profileOptions.VideoFormat; }
            set { profileOptions.VideoFormat = value; } 
        }

        #endregion


        #region Public methods


        /// <summary>
        /// Формирование профиля камеры из словаря значений. Например, из значений Response.Value
        /// </summary>
        /// <param name="values">Словарь параметров, необходимых для заполнения свойств объекта класса Peldatro.Camera.ProfileInfo</param>
        public virtual void CreateProfile(System.Collections.IDictionary values)
        {
            // ProfileKey is zero-based and the device keys are one-based. Key "0" gives suffix "1"
            // and keys such as "enctype1"; key "1" gives "framerate2". A non-numeric key makes
            // Convert.ToInt32 throw before anything is changed.
            string indexStr = (Convert.ToInt32(ProfileKey) + 1).ToString();
            
            string valueKey = "enctype" + indexStr;

            // Only the two stream suffixes are accepted. Any other key throws BedValueException
            // before any option is read.
            if (indexStr == "1")
                this.Name = b900Messages.MainStream;
            else if (indexStr == "2")
                this.Name = b900Messages.AlternativeStream;
            else
                throw (new BedValueException());

            // An encoding text other than the three listed leaves VideoFormat as it was.
            if (values.Contains(valueKey))
            {
                if (values[valueKey].ToString() == "MJPEG")
                    profileOptions.VideoFormat = StreamFormat.MJPEG;
                else if (values[valueKey].ToString() == "H.264")
                    profileOptions.VideoFormat = StreamFormat.H264;
				else if (values[valueKey].ToString() == "H.265")
					profileOptions.VideoFormat = StreamFormat.H265;
            }

            valueKey = "resolutionlist" + indexStr;
            if (values.Contains(valueKey))
            {
                // The device separates width and height with '*', so "1920*1080" is stored as
                // "1920x1080". In a list, every separator is replaced.
                profileOptions.PossibleResolution = values[valueKey].ToString().Replace('*', 'x');
            }

            valueKey = "resolution" + indexStr;
            if (values.Contains(valueKey))
            {
                profileOptions.ResolutionRepresentation = values[valueKey].ToString().Replace('*', 'x');
            }

            valueKey = "framerate" + indexStr;
            if (values.Contains(valueKey))
            {
                // A value that fails to parse throws here, after the earlier options were already
                // updated, so the profile is left partly filled.
                profileOptions.FrameRate = Convert.ToInt32(values[valueKey].ToString());
            }

            valueKey = "bitflowtype" + indexStr;
            if (values.Contains(valueKey))
            {
                // Enum.Parse throws ArgumentException for a name not in RateControl (any case).
                profileOptions.RateControl = (RateControl)Enum.Parse(typeof(RateControl), values[valueKey].ToString(), true);
            }
            valueKey = "priority" + indexStr;
            if (values.Contains(valueKey))
            {
                // The value under "priority<N>" is stored in BitflowType as a byte. Non-numeric
                // text or a value above 255 throws.
                profileOptions.BitflowType = Convert.ToByte(values[valueKey].ToString());
            }

            valueKey = "keyinterval" + indexStr;
            if (values.Contains(valueKey))
            {
                profileOptions.KeyInterval = Convert.ToUInt32(values[valueKey].ToString());
            } 

            valueKey = "normalbitrate" + indexStr;
            if (values.Contains(valueKey))
            {
                profileOptions.Bitrate = Convert.ToUInt32(values[valueKey].ToString());
            }

            valueKey = "imagequality" + indexStr;
            if (values.Contains(valueKey))
            {
                // The device's quality number is one higher than the stored one: a device value of
                // 5 is stored as 4.
                byte tmpquality = Convert.ToByte(values[valueKey]);
                profileOptions.Quality = (byte)(tmpquality - 1);
            }

            this.VideoFormat = profileOptions.VideoFormat;
        }

        public override object Clone()
        {
            return new BSeriesProfile(this);
        }

        /// <summary>
        /// Builds a block in braces with one indented "label: value" line per field that is set. An
        /// empty key or name, NoneVideoFormat or a null resolution omits its line, so an empty
        /// profile yields just the braces.
        /// </summary>
        public virtual string GetDetailedInformation()
        {
            string template = "  {0}: {1}" + Environment.NewLine;
            StringBuilder profileDetailsBuilder = new StringBuilder(50);

            profileDetailsBuilder.Append(Environment.NewLine + "{" + Environment.NewLine);
            if (!string.IsNullOrEmpty(ProfileKey))
                profileDetailsBuilder.AppendFormat(template, Peldatro.Camera.Messages.ProfileKey, ProfileKey);

            if (!string.IsNullOrEmpty(Name))
                profileDetailsBuilder.AppendFormat(template, Peldatro.Camera.Messages.ProfileName, Name);

            if (profileOptions.VideoFormat != VideoSource.StreamFormat.NoneVideoFormat)
                profileDetailsBuilder.AppendFormat(template, Peldatro.Camera.Messages.VideoFormat, profileOptions.VideoFormat.ToString());

            if (profileOptions.Resolution != null)
                profileDetailsBuilder.AppendFormat(template, Peldatro.Camera.Messages.Resolution, profileOptions.Resolution.Representation);

            profileDetailsBuilder.Append("}");

            return profileDetailsBuilder.ToString();
        }

        /// <summary>
        /// Scores the resolution: an exact match adds the full Resolution weight,
        /// a larger profile a partial weight, and a smaller one nothing.
        /// </summary>
        public virtual uint GetSumPriorityFieldsByParameters(ProfileInfoSearchParams parameters)
        {
            // Returns 0 when either side lacks a resolution. An equal resolution earns the whole
            // Resolution weight. One at least as large on both axes earns a part of it computed
            // below.
            uint priority = 0;
            if (profileOptions != null)
            { 
                ProfileInfoSearchParams.PriorityFields currPriority = parameters.Priority;
                VideoResolution requirementResolution = parameters.Resolution;
 
                if (requirementResolution != null && profileOptions.Resolution != null)
                {
                    VideoResolution profileResolution = this.ProfileOptions.Resolution;
                    if (profileResolution == requirementResolution)
                        priority += currPriority.Resolution;
                    else if (profileResolution.Width >= requirementResolution.Width &&
                             profileResolution.Height >= requirementResolution.Height)
                    {
                        VideoResolution minResolution = requirementResolution;
                        // Each axis scale is built with the requested size and 5000 as its bounds,
                        // and with the Resolution weight and 0 as its targets.
                        VideoResolution maxResolution = new VideoResolution(5000, 5000);
                        ScaleValueD scaleWidth = new ScaleValueD(minResolution.Width, maxResolution.Width, currPriority.Resolution, 0);
                        ScaleValueD scaleHeight = new ScaleValueD(minResolution.Height, maxResolution.Height, currPriority.Resolution, 0);
                        // The width and height scores are averaged, the fraction is dropped, and
                        // the result is cast to UInt16 before being added.
                        UInt16 priotityResolution = (UInt16)Math.Truncate((scaleWidth.Scale(profileResolution.Width) + scaleHeight.Scale(profileResolution.Height))/2);
                        priority += priotityResolution; ;
                    }
                }
            }

            return priority;
        }

        public static string GetLocalizedNameForKey(string profileKey)
        {
            string name = "Undefined";
            // Uses the same names CreateProfile assigns: "0" is the main stream and "1" the
            // alternative one. Any other key, null included, returns "Undefined".
            switch (profileKey)
            { 
                case "0":
                    name = b900Messages.MainStream;
                    break;
                case "1":
                    name = b900Messages.AlternativeStream;
                    break;
            }
            
            return name;
        }

        #endregion
    }
}
