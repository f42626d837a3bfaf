namespace b900Cam
{
    /// <summary>
    /// Alarm state
    /// </summary>
    public enum AlarmState
    {
        /// <summary>
        /// Empty
        /// </summary>
        Inactive = 0,
        /// <summary>
        /// Alarm.
        /// </summary>
        Active,
        /// <summary>
        /// Alarming must be disable
        /// </summary>
        Disable,
        /// <summary>
        /// None
        /// </summary>
        None
    }
}
