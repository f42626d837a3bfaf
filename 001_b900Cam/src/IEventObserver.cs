/*
 * Receives native SDK notifications for one logon and open channel. These cover lost and output
 * alarms, channel and connection closes, and save-progress percentages, each passed as its native
 * structure.
 */
namespace b900Cam
{
    internal interface IEventObserver
    {
        long LogonID { get; }
        long OpenChannelID { get; }

        void MessageAlarmLost(VideoSource.ALARM_STATUS_OUTPUT value);
        void MessageAlarmOutput(VideoSource.ALARM_STATUS_OUTPUT value);
        void MessageChannelClose(Peldatro.BSeries.CamSettings.HH_CHANNEL_INFO value);
        void MessageConnectClose(VideoSource.HH_SERVER_INFO value);
        void MessageUpdateSavePercent(Peldatro.BSeries.CamSettings.HH_PERCENT_NOTIFY value);
    }
}
