using System;

namespace Peldatro.ApplicationLog
{
    /// <summary>
    /// Kind of an application event. The event log stores the member name, and the log viewer
    /// parses it back, so every member has its own value.
    /// </summary>
    public enum EventType
    {
        All,
        Information,
        Info,
        Warning,
        Error,
        Alarm,
        SysInfo,
        Write,
        EVENT_CRITICAL_INFO,
        SelfCheck,
        AppExit,
        Test_Event,
        User_Action,
        Motion,
        MotionAlarm,
        Sensor,
        SensorAlarm,
        IntercomButton,
        DuplexAudioOn,
        AudioDetector,
        Device_System_Event,
        Device_Network_Connection,
        Device_NetworkError,
        Camera_Motion_Detection,
        Camera_Sensor_Input,
        Camera_Video_Signal_Dissapeared,
        Camera_Reboot,
        Camera_Reset_To_Defaults,
        Camera_Firmware_Update_Start,
        Camera_Firmware_Update_Finish,
        Group_Cameras_Authorization,
        Group_Camera_Firmware_Update_Start,
        Group_Camera_Firmware_Update_Finish,
        IPEVTEMPLATE_LOADING_START,
        IPEVTEMPLATE_LOADING_FINISH,
    }

    /// <summary>
    /// An event raised through VideoSource.AppEvents.OnAppEvent. Param carries what the event is
    /// about, such as the camera.
    /// </summary>
    public interface IAMAppEvent
    {
        string Message { get; }
        EventType Type { get; }
        string Name { get; }
        object Param { get; }
    }

    public delegate void AppEvent(IAMAppEvent appEvent);

    public delegate void AppMinimize();

    public delegate void AppMaximize();

    public delegate void AppSettingsChanged(object settings);

    public class Event : IAMAppEvent
    {
        public Event(string message, EventType type, string name)
        {
            Message = message;
            Type = type;
            Name = name;
        }

        public string Message { get; private set; }

        public EventType Type { get; private set; }

        public string Name { get; private set; }

        public object Param { get; set; }
    }
}
