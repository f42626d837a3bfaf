using VideoSource;
namespace Peldatro.Camera
{
    /// <summary>
    /// Members run from Best to Bad, so ordinal order follows quality, and reordering them changes
    /// any stored ordinal.
    /// </summary>
    public enum ImageQuality
    {
        [Name("Best")]
        Best,
        [Name("Good")]
        Good,
        [Name("Normal")]
        Normal,
        [Name("NotSoGood")]
        NotSoGood,
        [Name("Bad")]
        Bad
    }

    
    /// <summary>
    /// Unknown is member 0, the value a new field takes when nothing is set.
    /// </summary>
    public enum TargetVideoFormat
    {
        Unknown,
        Mpeg2,
        Mpeg4,
        H264,
        Mjpeg,
        H265
    }

    public enum SettingsItemTypes
    {
        /// <summary>
        /// The Mul types are multi-value forms of the single types above.
        /// </summary>
        Enumeration, Integer, Str
        , Checkbox, MulEnum, MulInt
        , MulStr, MulCheck, Schedule
        , MulSchedule
    }
}
