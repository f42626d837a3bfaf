/*
 * Names the scheduled actions, grouped by channel: FTP, SMTP, alarm output, HTTP event, recording,
 * memory and LED.
 */
namespace Peldatro.NSeries
{
    public enum ScheduleTypes
    {
        FTPAlarmSend,
        FTPAlarmPeriod,
        SMTPAlarmSend,
        SMTPAlarmPeriod,
        AlarmOutSend,
        AlarmOutTimer,
        HTTPEventAlarmSend,
        RecordAlarmSend,
        RecordRecordSend,
        MemoryAlarmSend,
        MemoryPeriodicalSend,
        LEDAlarmSend,
    }
}
