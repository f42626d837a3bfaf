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
    /// SDK message codes; the same numbers as b900Cam.SDKMessageType (AlarmOutput 3,
    /// UpdateSendPercent 4).
    /// </summary>
    public enum HH_MSG_TYPE
    {
        HH_ALARM_STATUS = 3,
        HH_UPLOAD_PERCENT = 4
    }
}
