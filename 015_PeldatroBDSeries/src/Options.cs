using System;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// Which events trigger an FTP upload or a mail, and how each event's action runs (best effort
    /// duration and interval, frames before and after).
    /// </summary>
    public class EventActionOptions
    {
        public bool MotionAlarm { get; set; }
        public bool MotionBestEffort { get; set; }
        public bool TamperAlarm { get; set; }
        public bool InputAlarm { get; set; }
        public bool InputAlarm2 { get; set; }
        public bool InputAlarm3 { get; set; }
        public bool InputAlarm4 { get; set; }
        public bool InputBestEffort { get; set; }
        public bool InputBestEffort2 { get; set; }
        public bool InputBestEffort3 { get; set; }
        public bool InputBestEffort4 { get; set; }
        public int MotionEffortDuration { get; set; }
        public int InputEffortDuration { get; set; }
        public int InputEffortDuration2 { get; set; }
        public int InputEffortDuration3 { get; set; }
        public int InputEffortDuration4 { get; set; }
        public byte MotionEffortInterval { get; set; }
        public byte MotionPreFrame { get; set; }
        public byte MotionPostFrame { get; set; }
        public byte InputEffortInterval { get; set; }
        public byte InputEffortInterval2 { get; set; }
        public byte InputEffortInterval3 { get; set; }
        public byte InputEffortInterval4 { get; set; }
        public byte InputPreFrame { get; set; }
        public byte InputPreFrame2 { get; set; }
        public byte InputPreFrame3 { get; set; }
        public byte InputPreFrame4 { get; set; }
        public byte InputPostFrame { get; set; }
        public byte InputPostFrame2 { get; set; }
        public byte InputPostFrame3 { get; set; }
        public byte InputPostFrame4 { get; set; }
    }

    /// <summary>
    /// FTP upload settings (EventServers.FTP.F0/F1) and the events that upload: motion (e1),
    /// tamper (e2) and inputs 1-4 (e0, e3-e5). Server 0 is the first FTP server.
    /// </summary>
    public class FtpOptions : EventActionOptions
    {
        public string FTPAddress { get; set; } = "";
        public string FTPAddress2 { get; set; } = "";
        public string FTPLogin { get; set; } = "";
        public string FTPLogin2 { get; set; } = "";
        public string FTPPassword { get; set; } = "";
        public string FTPPassword2 { get; set; } = "";
        public string FTPPath { get; set; } = "";
        public string FTPPath2 { get; set; } = "";
        public ushort FTPPort { get; set; }
        public ushort FTPPort2 { get; set; }
        public bool FTPPassive { get; set; }
        public bool FTPPassive2 { get; set; }
        public byte MotionServer { get; set; }
        public byte TamperServer { get; set; }
        public byte InputServer { get; set; }
        public byte InputServer2 { get; set; }
        public byte InputServer3 { get; set; }
        public byte InputServer4 { get; set; }
    }

    /// <summary>
    /// Mail settings (SMTP group) and the events that send mail, as in FtpOptions. Servers are
    /// numbered from 1.
    /// </summary>
    public class MailOptions : EventActionOptions
    {
        public string MailServer { get; set; } = "";
        public string MailServer2 { get; set; } = "";
        public string MailLogin { get; set; } = "";
        public string MailLogin2 { get; set; } = "";
        public string MailPwd { get; set; } = "";
        public string MailPwd2 { get; set; } = "";
        public string FromMailAddress { get; set; } = "";
        public string ToMailAddress { get; set; } = "";
        public string ToMailAddress2 { get; set; } = "";
        public ushort MailPort { get; set; }
        public ushort MailPort2 { get; set; }
        public byte FirstMotionServer { get; set; }
        public byte SecondMotionServer { get; set; }
        public byte FirstTamperServer { get; set; }
        public byte SecondTamperServer { get; set; }
        public byte FirstInputServer { get; set; }
        public byte FirstInputServer2 { get; set; }
        public byte FirstInputServer3 { get; set; }
        public byte FirstInputServer4 { get; set; }
        public byte SecondInputServer { get; set; }
    }

    /// <summary>
    /// Clock settings (Time group): the time zone, where the time comes from and the NTP server.
    /// </summary>
    public class TimeOptions
    {
        public string TimeZone { get; set; } = "";
        public string SyncSource { get; set; } = "";
        public string NTPServer { get; set; } = "";
        public string UpdateInterval { get; set; } = "";
        public DateTime SysTime { get; set; }
    }

    /// <summary>
    /// Text shown over the image (Image.I0.Text group).
    /// </summary>
    public class OSDOptions
    {
        public string Text { get; set; } = "";
        public string Color { get; set; } = "";
        public string BGColor { get; set; } = "";
        public bool TextOn { get; set; }
        public bool DateOn { get; set; }
        public bool ClockOn { get; set; }
    }
}
