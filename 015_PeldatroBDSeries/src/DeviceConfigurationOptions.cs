using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Peldatro.WebSourceView;
using VideoSource;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// A resolution a stream may take, with the frame rate it is limited to (0 = the full rate of
    /// the TV system); written as the camera lists it, e.g. "1080p" or "720p15".
    /// </summary>
    [Serializable]
    public class ResolutionDescription
    {
        public string ResolutionName { get; private set; }
        public int FrameRate { get; private set; }

        /// <summary>
        /// Digits after a resolution name are the frame rate ("720p15", "d115"); a name or a size
        /// ("1920x1080") without them is kept whole.
        /// </summary>
        public ResolutionDescription(string description)
        {
            ResolutionName = description;
            for (int i = description.Length - 1; i > 0 && char.IsDigit(description[i]); i--)
            {
                string name = description.Substring(0, i);
                VideoResolution resolution = VideoResolution.GetResolutionByName(name);
                if (resolution.Representation != name && VideoResolution.GetNameByResolution(resolution) == name)
                {
                    ResolutionName = name;
                    FrameRate = Convert.ToInt32(description.Substring(i));
                    break;
                }
            }
        }

        public override string ToString()
        {
            return ResolutionName + (FrameRate != 0 ? FrameRate.ToString() : "");
        }
    }

    /// <summary>
    /// One combination of streams the camera can send at once, in stream order.
    /// </summary>
    [Serializable]
    public class MultyStreamDescriptionItem
    {
        public List<ResolutionDescription> Streams { get; private set; }

        public MultyStreamDescriptionItem(string descriptions)
        {
            Streams = descriptions.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(d => new ResolutionDescription(d.Trim())).ToList();
        }

        /// <summary>
        /// True when the first streams are the given descriptions, in order.
        /// </summary>
        public bool StartsWith(List<string> selected)
        {
            return selected.Count < Streams.Count && !selected.Where((s, i) => Streams[i].ToString() != s).Any();
        }
    }

    /// <summary>
    /// The stream combinations a camera lists under Properties.Image.MultiStream: M0, M1, ... (and
    /// Portrait.M0, ... for the rotated image) are comma lists of resolution descriptions, one a
    /// stream; TVSystem is the index of the camera's video system. The profile settings offer a
    /// stream only the resolutions some listed combination allows after the streams before it.
    /// </summary>
    [Serializable]
    public class DeviceConfigurationOptions : IAMDeviceConfigurationOptions
    {
        private const string Prefix = "root.properties.image.multistream.";

        protected List<MultyStreamDescriptionItem> allDescriptions = new List<MultyStreamDescriptionItem>();
        protected List<MultyStreamDescriptionItem> portraitDescriptions = new List<MultyStreamDescriptionItem>();
        protected List<string> possibleResolutions = new List<string>();

        public List<MultyStreamDescriptionItem> MultyStreamDescriptions { get; set; }
        public GroupCamera GroupCamera { get; set; }
        public int TvSystemIndex { get; private set; }

        public List<MultyStreamDescriptionItem> MultyStreamDescriptionsPortrate
        {
            get { return portraitDescriptions; }
        }

        public DeviceConfigurationOptions(ConString conString)
        {
            HttpWebRequest request = HttpSource.GetWebRequest("http://" + conString.ip + (conString.port > 0 ? ":" + conString.port : "") + "/cgi-bin/admin/param.cgi?action=list&group=Properties.Image", conString, true, true);
            try
            {
                var response = new CameraResponse(request);
                foreach (string key in response.BodyLines.Keys.Cast<string>().OrderBy(k => k))
                {
                    string value = (string)response.BodyLines[key];
                    if (key == Prefix + "tvsystem")
                        TvSystemIndex = Convert.ToInt32(value);
                    else if (key.StartsWith(Prefix + "portrait.m"))
                        portraitDescriptions.Add(new MultyStreamDescriptionItem(value));
                    else if (key.StartsWith(Prefix + "m"))
                        allDescriptions.Add(new MultyStreamDescriptionItem(value));
                    else if (key == "root.properties.image.resolution")
                        possibleResolutions = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
            }
            finally
            {
                request.Abort();
            }
            MultyStreamDescriptions = allDescriptions;
        }

        public void UpdateMultyStreamDescriptionsByStreamType(StreamType type)
        {
            int count = StreamCount(type);
            MultyStreamDescriptions = allDescriptions.Where(d => count == 0 || d.Streams.Count == count).ToList();
        }

        public string[] GetAvailableRecolutionsForStreamType(StreamType type, TVSystem tvFormat)
        {
            UpdateMultyStreamDescriptionsByStreamType(type);
            return GetAvailableResolutionsDescription(new List<string>())
                .Select(r => VideoResolution.GetResolutionByName(r.ResolutionName, tvFormat).Representation).Distinct().ToArray();
        }

        public virtual List<ResolutionDescription> GetAvailableResolutionsDescription(List<string> selectedResolutions)
        {
            return MultyStreamDescriptions.Where(d => d.StartsWith(selectedResolutions))
                .Select(d => d.Streams[selectedResolutions.Count])
                .GroupBy(r => r.ToString()).Select(g => g.First()).ToList();
        }

        public virtual bool IsPortraitModeSupported(List<string> selectedResolutions)
        {
            return portraitDescriptions.Any(d => d.Streams.Count == selectedResolutions.Count
                && d.Streams.Select(r => r.ToString()).SequenceEqual(selectedResolutions));
        }

        /// <summary>
        /// Streams of a layout; 0 for Undefined.
        /// </summary>
        protected static int StreamCount(StreamType type)
        {
            switch (type)
            {
                case StreamType.SingleMjpeg:
                case StreamType.SingleH264:
                    return 1;
                case StreamType.Dual:
                case StreamType.DualSecondMjpeg:
                case StreamType.DualSecondMpeg4:
                    return 2;
                case StreamType.Triple:
                    return 3;
                case StreamType.Quadplex:
                    return 4;
                default:
                    return 0;
            }
        }
    }

    /// <summary>
    /// For the models whose listed combinations are wrong (Camera.IsBadMultiStreamDescriptions):
    /// every stream may take any resolution of Properties.Image.Resolution.
    /// </summary>
    [Serializable]
    public class DeviceConfigurationOptionsForOldCam : DeviceConfigurationOptions
    {
        public DeviceConfigurationOptionsForOldCam(ConString conString)
            : base(conString)
        {
        }

        public override List<ResolutionDescription> GetAvailableResolutionsDescription(List<string> selectedResolutions)
        {
            return possibleResolutions.Select(r => new ResolutionDescription(r)).ToList();
        }

        public override bool IsPortraitModeSupported(List<string> selectedResolutions)
        {
            return false;
        }
    }
}
