namespace b900Cam
{
    /// <summary>
    /// Alarm type
    /// </summary>
    public enum AlarmType
    {
        /// <summary>
        /// Motion Detection
        /// </summary>
        MotionDetection     = 0,
        /// <summary>
        /// Отсутствие видеосигнала
        /// </summary>
        VideoLoss           = 1,
        /// <summary>
        /// Тревога сенсоров
        /// </summary>
        SensorAlarm         = 2,
        /// <summary>
        /// Потеря соединения с станцией мониторинга
        /// </summary>
        NetworkInterruption = 3,
        /// <summary>
        /// Потеря видеосигнала
        /// </summary>
        ShelterAlarm = 4,
        /// <summary>
        /// Неизвестный тип тревоги
        /// </summary>
        Undefined = 5
    }
}
