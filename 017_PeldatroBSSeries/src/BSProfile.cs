/*
 * Builds the stream profile of one camera channel from a flat set of name–value pairs.
 * CreateProfile turns the zero-based ProfileKey into a one-based suffix, picks the stream name and
 * limits by that suffix, then reads each suffixed key it finds into the BSSeriesVideoOptions
 * instance that ProfileOptions exposes. A missing key leaves the matching option as it was.
 */
using System;
using VideoSource;
using System.Collections;

namespace Peldatro.BSSeries
{
    // Client profile of Peldatro BS Series camera
    [Serializable()]
    class BSProfile : Peldatro.Camera.ProfileInfo
    {
        // profile video options, containing stream format, and frame format
        BSSeriesVideoOptions profileOptions = new BSSeriesVideoOptions();

        public BSProfile(string profileKey)
            : base(profileKey)
        {
        }
        


        ///<summary>
        /// Get or set options of the profile.
        /// </summary>
        public BSSeriesVideoOptions ProfileOptions
        {
            get { return profileOptions; }
            set { profileOptions = value; }
        }


        ///<summary>
        /// Create profile with pair key – value. 
        /// </summary>
        /// <param name="values">Dictionary, where key is a parameter name.</param>
        public override void CreateProfile(IDictionary values)
        {
            // ProfileKey must be a decimal integer or Convert.ToInt32 throws; key "0" gives suffix
            // "1", so the keys read are enctype1, resolution1 and so on.
            string sID = (Convert.ToInt32(ProfileKey) + 1).ToString();
            string key = "enctype" + sID;

            // main stream
            if (sID == "1")
            {
                // Only suffixes 1 and 2 set the bitrate cap and resolution list; any other suffix
                // keeps whatever those options already held.
                this.Name = "Main stream";
                profileOptions.MaxVideoBitrate = 16384u;
                profileOptions.PossibleResolution = "704x576,704x288,352x288,176x144";
            }
            else if (sID == "2")
            {
                this.Name = "Sub-stream";
                profileOptions.MaxVideoBitrate = 1024u;
                profileOptions.PossibleResolution = "352x288,176x144";
            }
            else
            {
                this.Name = "Unknown stream";
            }

            if (values.Contains(key))
            {
                // A value equal to neither the MPEG4 enum name nor "H.264" leaves VideoFormat
                // unchanged.
                if (values[key].ToString() == StreamFormat.MPEG4.ToString())
                {
                    profileOptions.VideoFormat = StreamFormat.MPEG4;
                }
                else if (values[key].ToString() == "H.264")
                {
                    profileOptions.VideoFormat = StreamFormat.H264;
                }
            }

            key = "resolution" + sID;
            if (values.Contains(key))
            {
                // A value such as "704*576" becomes "704x576", the form used in
                // PossibleResolution.
                profileOptions.ResolutionRepresentation = values[key].ToString().Replace('*', 'x');
            }

            key = "framerate" + sID;
            // Frame rate, key interval and bitrate are parsed as numbers; a non-numeric or
            // out-of-range value throws, and later keys are not read.
            if (values.Contains(key))
            {
                //fps 25 framerate1  
                profileOptions.FrameRate = Convert.ToInt32(values[key].ToString());
            }

            key = "bitflowtype" + sID;
            if (values.Contains(key))
            {
                //t bitflowtype1 CBR keyinterval1 1 normalBitrate1 16384
                profileOptions.RateControl = values[key].ToString();
            }


            key = "keyinterval" + sID;
            if (values.Contains(key))
            {
                //t bitflowtype2 VBR keyinterval2 1 normalBitrate2 1024
                profileOptions.KeyInterval = Convert.ToUInt32(values[key].ToString());
            }


            key = "normalbitrate" + sID;
            if (values.Contains(key))
            {
                //t bitflowtype2 VBR keyinterval2 1 normalBitrate2 1024
                profileOptions.Bitrate = Convert.ToUInt32(values[key].ToString());
            } 


            key = "imagequality" + sID;
            string pvalue;
            if (values.Contains(key))
            {
                pvalue = values[key].ToString();
                // This text maps to Bad before parsing; the return skips only the parse below,
                // since image quality is the last step.
                if (pvalue == "Not So Good")
                {
                    profileOptions.ImageQuality = Peldatro.Camera.ImageQuality.Bad; return;
                }
                // Any other value must parse as an ImageQuality member, matched case-sensitively,
                // or Enum.Parse throws ArgumentException.
                profileOptions.ImageQuality = (Peldatro.Camera.ImageQuality)Enum.Parse(typeof(Peldatro.Camera.ImageQuality), pvalue);
            }
        }
    }
}
