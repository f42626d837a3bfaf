/*
 * Maps SDK message kinds to explicit, non-sequential codes; the New variants use 11 and 12.
 */
namespace b900Cam
{
    internal enum SDKMessageType
    {
        AlarmOutput = 3,
        AlarmOutputNew = 11,
        AlarmLost = 10,
        AlarmLostNew = 12,
        ChannelClose = 1,
        ConnectClose = 0,
        UpdateSavePercent = 5,
        UpdateSendPercent = 4
    }
}
