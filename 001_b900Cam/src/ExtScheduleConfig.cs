/*
 * Holds the extra record, timer and snapshot options that go with the schedule grids. A few flags
 * and one record length apply to every channel, and arrays give each channel its own keep
 * durations, destinations and snapshot interval. The template builder creates a fresh instance
 * from the channel count and reads it.
 */
namespace b900Cam
{
    /// <summary>
    /// The record, timer and snapshot schedule settings beside the schedules themselves, one entry a channel.
    /// </summary>
    public class ExtScheduleConfig
    {
        public bool GenOverwrite;
        public int GenRecordLength;
        public bool CheckDisk;
        public bool SecondChannel;
        public bool ShootOverwrite;
        public int[] KeepRecord;
        public int[] KeepTimer;
        public int[] KeepShoot;
        public bool[] RecordLocalStorage;
        public bool[] RecordEmail;
        public bool[] RecordFTP;
        public bool[] ShootLocalStorage;
        public bool[] ShootEmail;
        public bool[] ShootFTP;
        public float[] ShootInterval;

        /// <summary>
        /// Every array gets channelNum entries at their default values (false, 0 or 0.0f), so index
        /// i belongs to channel i. The shared flags and GenRecordLength stay at false and 0.
        /// </summary>
        public ExtScheduleConfig(uint channelNum)
        {
            KeepRecord = new int[channelNum];
            KeepTimer = new int[channelNum];
            KeepShoot = new int[channelNum];
            RecordLocalStorage = new bool[channelNum];
            RecordEmail = new bool[channelNum];
            RecordFTP = new bool[channelNum];
            ShootLocalStorage = new bool[channelNum];
            ShootEmail = new bool[channelNum];
            ShootFTP = new bool[channelNum];
            ShootInterval = new float[channelNum];
        }
    }
}
