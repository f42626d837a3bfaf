/*
 * Holds a set of camera options under edit, with a Changed flag per group so callers can tell
 * which groups need writing back. ImageCrop, VideoStreamDisplayState and TransportProtocol keep
 * their constructor value as a baseline and recompute their flag on every set, so restoring the
 * original clears the flag. The flags of the other groups are set by callers directly.
 */
using System.Collections.Generic;
using Peldatro.Camera;
using VideoSource;

namespace b900Cam
{
    internal class BSeriesOptions
    {
        private ImageCrop imageCrop;
        /// <summary>
        /// The readonly "Was" fields hold the values passed to the constructor and are the baseline
        /// that each setter compares against.
        /// </summary>
        private readonly ImageCrop imageCropWas;
        private bool imageCropChanged;
        private BSeriesAudioOptions audioOptions;
        private VideoStreamDisplayState videoStreamDisplayState;
        private readonly VideoStreamDisplayState vsdStateWas;
        private bool videoStreamDisplayStateChanged;
        private WasherConfiguration washerConfiguration;

        private SysOptions systemOptions;
        private List<ProfileInfo> profiles;
        private readonly NET_PROTOCOL_TYPE transProtocolWas;
        private NET_PROTOCOL_TYPE transportProtocol;
        private OutputContactProgram[] outputContactProgramList;

        public ImageCrop ImageCrop
        {
            get { return imageCrop; }
            // Example: constructed with crop A, setting B makes ImageCropChanged true, and setting
            // A again makes it false; the comparison uses ImageCrop's != operator.
            set
            {
                if (imageCropWas != value)
                {
                    imageCrop = value;
                    imageCropChanged = true;
                }
                else
                {
                    imageCrop = value;
                    imageCropChanged = false;
                }
            }
        }
        public bool ImageCropChanged
        {
            get { return imageCropChanged; }
        }

        public BSeriesAudioOptions AudioOptions
        {
            get { return audioOptions; }
            set { audioOptions = value; }
        }
        /// <summary>
        /// Unlike ImageCropChanged, this flag is not tied to the setter; assigning AudioOptions
        /// leaves it unchanged.
        /// </summary>
        public bool AudioOptionsChanged
        {
            get;
            set;
        }

        public VideoStreamDisplayState VideoStreamDisplayState
        {
            get { return videoStreamDisplayState; }
            set
            {
                if (vsdStateWas != value)
                {
                    videoStreamDisplayState = value;
                    videoStreamDisplayStateChanged = true;
                }
                else
                {
                    videoStreamDisplayState = value;
                    videoStreamDisplayStateChanged = false;
                }
            }
        }
        public bool VideoStreamDisplayStateChanged
        {
            get { return videoStreamDisplayStateChanged; }
        }

        /// <summary>
        /// WasherConfiguration is not a constructor argument, so it stays at its default until
        /// assigned.
        /// </summary>
        public WasherConfiguration WasherConfiguration
        {
            get { return washerConfiguration; }
            set { washerConfiguration = value; }
        }
        public bool WasherOptionsChanged
        {
            get;
            set;
        }
        public bool WasherIsActive { get; set; }
        public bool WasherIsCreate { get; set; }

        public SysOptions SystemOptions
        {
            get { return systemOptions; }
            set { systemOptions = value; }
        }
        public bool SystemOptionsChanged
        {
            get;
            set;
        }

        public List<ProfileInfo> Profiles
        {
            get { return profiles; }
            set { profiles = value; }
        }
        public bool ProfilesChanged
        {
            get;
            set;
        }

        public NET_PROTOCOL_TYPE TransportProtocol
        {
            get { return transportProtocol; }
            // Same baseline rule as ImageCrop: TransportProtocolChanged is true only while the
            // current value differs from the one given to the constructor.
            set
            {
                if (transProtocolWas != value)
                {
                    transportProtocol = value;
                    TransportProtocolChanged = true;
                }
                else
                {
                    transportProtocol = value;
                    TransportProtocolChanged = false;
                }
            }
        }

        /// <summary>
        /// With a private setter, the flag can change only through the TransportProtocol setter.
        /// </summary>
        public bool TransportProtocolChanged{get;private set;}

        /// <summary>
        /// Current and baseline values are assigned together, so all three tracked flags start
        /// false; outPutContactProgList may be omitted, in which case it stays null.
        /// </summary>
        public BSeriesOptions(SysOptions sysOpt,BSeriesAudioOptions audioOptions, List<ProfileInfo> profiles, VideoStreamDisplayState vsDisplayState, ImageCrop icrop, NET_PROTOCOL_TYPE transProtocol,OutputContactProgram[] outPutContactProgList = null)
        {
            systemOptions = sysOpt;
            this.audioOptions = audioOptions;
            this.profiles = profiles;
            this.videoStreamDisplayState = vsdStateWas = vsDisplayState;
            this.imageCrop = imageCropWas = icrop;
            this.transportProtocol = transProtocolWas = transProtocol;
            this.outputContactProgramList = outPutContactProgList;
        }

        /// <summary>
        /// Read-only: the list can come only from the constructor, and its Changed flag is left for
        /// callers to set.
        /// </summary>
        public OutputContactProgram[] OutputContactProgramList
        {
            get { return outputContactProgramList; }
        }

        public bool OutputContactProgramListChanged
        {
            get;
            set;
        }
    }
}
