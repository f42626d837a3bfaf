/*
 * Declares the video-standard enums for three device families, the fisheye, camera-group and
 * stream-type enums, and a contract for device stream configuration. Each TVSystem enum starts
 * with None at 0, so a default-initialised value is None. IAMDeviceConfigurationOptions exposes
 * editable multi-stream descriptions and a camera group, a read-only portrait list and TV system
 * index, and queries that take a stream type or a list of selected resolutions.
 */
using System;
using System.Collections.Generic;
using Schedule;

namespace Peldatro.BDSeries
{
    public enum TVSystem_NSZ
    {
        None,
        pal_50,
        ntsc_60,
        pal_wdr_2shutter,
        ntsc_wdr_2shutter,
        pal_wdr_3shutter,
        ntsc_wdr_3shutter
    }
    public enum TVSystem_NSX
    {
        None,
        ntsc_60_autoiris,
        pal_50_autoiris,
        ntsc_60,
        pal_50,
        ntsc_wdr_30_autoiris,
        pal_wdr_25_autoiris,
        ntsc_wdr_30,
        pal_wdr_25,
        ntsc_wdr_60_autoiris,
        pal_wdr_50_autoiris,
        ntsc_wdr_60,
        pal_wdr_50
    }
    public enum TVSystem_NSQ
    {
        None,
        pal_50,
        ntsc_60,
        pal_wdr_2shutter,
        ntsc_wdr_2shutter
    }
    public interface IAMDeviceConfigurationOptions
    {
        List<MultyStreamDescriptionItem> MultyStreamDescriptions
        {
            get;
            set;
        }
        GroupCamera GroupCamera
        {
            get;
            set;
        }
        List<MultyStreamDescriptionItem> MultyStreamDescriptionsPortrate { get; }
        int TvSystemIndex { get; }
        /// <summary>
        /// Takes a StreamType and returns nothing, so it can only act by changing the
        /// implementation's stored descriptions.
        /// </summary>
        void UpdateMultyStreamDescriptionsByStreamType(StreamType type);
        string[] GetAvailableRecolutionsForStreamType(StreamType type, VideoSource.TVSystem tvFormat);

        List<ResolutionDescription> GetAvailableResolutionsDescription(List<string> selectedResolutions);
        bool IsPortraitModeSupported(List<string> selectedResolutions);

    }

    /// <summary>
    /// Undefined is 2, so default(FisheyeCorrection) is Back, not Undefined.
    /// </summary>
    public enum FisheyeCorrection
    {
        Back,
        Front,
        Undefined
    }
    /// <summary>
    /// Each group is one bit. For example, BD2070Group|BD4070Group is 1+8 = 9, so one value can
    /// hold several groups.
    /// </summary>
    [FlagsAttribute]
    public enum GroupCamera
    {
        None = 0,
        BD2070Group = 1,
        BD75_5Group = 2,
        BD4070DHGroup = 4,
        BD4070Group = 8,
        BD3070Group = 16
    }

    /// <summary>
    /// Undefined is last (7), not 0, so a default-initialised StreamType is SingleMjpeg.
    /// </summary>
    public enum StreamType
    {
        SingleMjpeg,
        SingleH264,
        Dual,
        DualSecondMjpeg,
        DualSecondMpeg4,
        Triple,
        Quadplex,
        Undefined
    }

}
