/*
 * Defines enumerations shared by the camera code, where the video-format and settings-kind types
 * give extra names to existing values so that differently spelled identifiers resolve to the same
 * number.
 */
using VideoSource;
namespace Peldatro.Camera
{
    /// <summary>
    /// Members take implicit values 0 to 4 in declaration order, so Best is 0 and Bad is 4, and
    /// each one carries a Name attribute matching its identifier.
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

    
    public enum TargetVideoFormat
    {
        /// <summary>
        /// Unknown is 0, the default of an unset field, and Mpeg2 through H265 take 1 to 5; the AVI
        /// aliases below reuse those numbers, so ToString on such a value may give either name.
        /// </summary>
        Unknown,
        Mpeg2,
        Mpeg4,
        H264,
        Mjpeg,
        H265,
        // the AVI recorders' names
        AVI_MpegDsDecompressed = Mpeg2, AVI_H264Compressed = H264, AVI_MJpegCompressed = Mjpeg, AVI_H265Compressed = H265
    }

    public enum SettingsItemTypes
    {
        /// <summary>
        /// The ten base kinds take 0 to 9, and the aliases only add names, so Enum.Parse of
        /// "STRING_TYPE" or "TypeString" both give 2, equal to Str.
        /// </summary>
        Enumeration, Integer, Str
        , Checkbox, MulEnum, MulInt
        , MulStr, MulCheck, Schedule
        , MulSchedule,
        // the same kinds under the names other driver versions use
        enumerated = Enumeration, Enumerated = Enumeration, list = Enumeration, LIST = Enumeration,
        TypeOneOfMany = Enumeration,
        integer = Integer, digit = Integer, TypeInt = Integer, INT = Integer,
        str = Str, STRING = Str, stringE = Str, TypeString = Str, STRING_TYPE = Str,
        STRVALUE = Str,
        check = Checkbox, cbox = Checkbox, BOOLEAN = Checkbox, TypeBool = Checkbox,
        mulEnum = MulEnum, LIST_ARRAY = MulEnum,
        mulInt = MulInt, INT_ARRAY = MulInt,
        mulStr = MulStr, STRING_ARRAY = MulStr,
        mulCheck = MulCheck, BOOLEAN_ARRAY = MulCheck,
        schedule = Schedule, SCHEDULE = Schedule, TypeCamSchedule = Schedule,
        mulSchedule = MulSchedule, SCHEDULE_ARRAY = MulSchedule
    }
}
