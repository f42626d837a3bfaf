namespace b900Cam.SDK
{
    /// <summary>
    /// Values are passed to the SDK as schedule kinds.
    /// </summary>
    internal enum ScheduleTypes
    {
        RecordSchedule = 0, //ForRecord
        TimerVideoSchedule = 1, //timer video
        TimerSnapSchedule = 2 //timer snap
    }
}
