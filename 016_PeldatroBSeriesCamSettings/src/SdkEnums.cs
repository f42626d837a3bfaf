using System;

namespace Peldatro.BSeries.CamSettings
{
    /// <summary>
    /// Rows of a weekly sensor schedule: 0 is every day, 1 to 7 are Sunday to Saturday.
    /// </summary>
    public enum GUARD_TIME
    {
        SUN_TO_SAT = 0,
        SUN,
        MON,
        TUR,
        WED,
        THU,
        FRI,
        SAT
    }

    /// <summary>
    /// Bit numbers of the alarm outputs in SENSOR_CONFIG.Output.
    /// </summary>
    public enum SENSOR_OUTPUT
    {
        SEN_OUTPUT_1 = 0,
        SEN_OUTPUT_2 = 1,
        SEN_OUTPUT_3 = 2,
        SEN_OUTPUT_4 = 3
    }

    /// <summary>
    /// User level on the UserOptions scale; level 1 is the administrator entry.
    /// </summary>
    public enum UserType
    {
        USER_ADMIN = 1
    }

    /// <summary>
    /// Values of DVS_Parameter.sysVideoFormat.
    /// </summary>
    public enum VIDEO_RESOLUTION
    {
        _QCIF = 0,
        _CIF,
        _2CIF,
        _4CIF
    }

    public enum HH_SEEK_TYPE
    {
        HH_SEEK_SET = 0
    }

    /// <summary>
    /// SDK message codes; the same numbers as b900Cam.SDKMessageType (AlarmOutput 3,
    /// UpdateSendPercent 4).
    /// </summary>
    public enum HH_MSG_TYPE
    {
        HH_ALARM_STATUS = 3,
        HH_UPLOAD_PERCENT = 4
    }

    /// <summary>
    /// Record types of the SD card search. The top bit marks a snapshot.
    /// </summary>
    [Flags]
    public enum HIDISK_RECTYPE_EX : uint
    {
        RECTYPE_EX_TIMER_MANUAL_ALARM = 0x07,
        ALL_REC_TYPE = RECTYPE_EX_TIMER_MANUAL_ALARM,
        RECTYPE_ALL_EX_THUMB = 0x08,
        SD_SNAPSHOT = 0x80000000,
        RECTYPE_EX_SNAP = SD_SNAPSHOT,
        RECTYPE_ALL_EX_PICTURE = SD_SNAPSHOT | ALL_REC_TYPE
    }
}
