using Peldatro.ApplicationLog;

namespace VideoSource
{
    /// <summary>
    /// Names the application's events are logged under.
    /// </summary>
    public static class EventName
    {
        public const string AppStart = "AppStart";
        public const string AppExit = "AppExit";
        public const string CamLogin = "CamLogin";
        public const string CamLogout = "CamLogout";
        public const string CamConnectionErr = "CamConnectionErr";
        public const string CamReconnect = "CamReconnect";
        public const string CamVideoLost = "CamVideoLost";
        public const string CamMotionDetectOn = "CamMotionDetectOn";
        public const string CamMotionDetectOff = "CamMotionDetectOff";
        public const string CamSensorAlarmOn = "CamSensorAlarmOn";
        public const string CamSensorAlarmOff = "CamSensorAlarmOff";
    }

    /// <summary>
    /// Texts of the application's events. CamLogin takes the login as {0}.
    /// </summary>
    public static class EventMessage
    {
        public const string AppStarted = "Application started.";
        public const string AppExit = "Application closed.";
        public const string CamLogin = "Logged in as {0}.";
        public const string MotionDetectOn = "Motion detected.";
        public const string MotionDetectOff = "Motion detection alarm ended.";
        public const string SensorAlarmOn = "Sensor alarm.";
        public const string SensorAlarmOff = "Sensor alarm ended.";

        public static string CamLogout { get { return Messages.Disconnected; } }
        public static string CamConnectionErr { get { return Messages.ConnectionErr; } }
        public static string CamReconnect { get { return Messages.Reconnect; } }
        public static string CamVideoLost { get { return Messages.VideoLost; } }
        public static string GetVideoStreamErr { get { return Messages.GetVideoStreamErr; } }
    }

    /// <summary>
    /// Display text of an event type: its name with spaces for underscores. All has none, so it
    /// is not offered as a single type.
    /// </summary>
    public static class EnumToStr
    {
        public static string TypeToString(EventType type)
        {
            return type == EventType.All ? "" : type.ToString().Replace('_', ' ');
        }

        /// <summary>
        /// The type whose display text is text; All for any other text.
        /// </summary>
        public static EventType StringToType(string text)
        {
            foreach (EventType type in System.Enum.GetValues(typeof(EventType)))
                if (type != EventType.All && TypeToString(type) == text)
                    return type;
            return EventType.All;
        }
    }
}
