namespace b900Cam
{
    /// <summary>
    /// Тип расписания
    /// </summary>
    internal enum ScheduleTypes
    {
        /// <summary>
        /// Репозитарий записи
        /// </summary>
        RecordSchedule = 0,

        /// <summary>
        /// Репозитарий захвата видео
        /// </summary>
        TimerVideoSchedule = 1,

        /// <summary>
        /// Репозитарий снимков
        /// </summary>
        TimerSnapSchedule = 2
    }
}
