/*
 * Decides whether the motion alarm is on for this listener's channel by scanning the status text
 * for per-area detection entries. Every other alarm type goes to the base class's parser with the
 * regex it passes in.
 */
using System.Text.RegularExpressions;
using VideoSource;
using Peldatro.MotionDetection;
using Peldatro.BSeries.CamSettings;
using Peldatro.Camera;

namespace b900Cam.API
{
    sealed class SharedAlarmListenerB1018 : SharedAlarmListener
    {
        /// <summary>
        /// The motion result starts as OFF, so status text with no matching entry reports OFF. The
        /// first entry for this channel whose status value is 1 switches it to ON.
        /// </summary>
        protected override AlarmString parseAlarmState(string str, AlarmType alarmType, Regex regex)
        {
            AlarmString ret;
            if (alarmType == AlarmType.MOTIONALARM)
            {
                ret = new AlarmString((int)conString.channel, alarmType, AlarmState.OFF);
                MatchCollection mColl = detectAreaRegex.Matches(str);
                int regexCh;
                int regexVal;
                foreach (Match detMatch in mColl)
                {
                    if (detMatch.Length == 0)
                        continue;
                    regexCh = System.Convert.ToInt32(detMatch.Groups[1].Value);
                    regexVal = System.Convert.ToInt32(detMatch.Groups[3].Value);
                    // Only group 1 (the channel digit) and group 3 (the status value) are read.
                    // For example, "Ch_0 DetectArea2_AlarmStatus=1  DetectArea2_AlarmLevel=3"
                    // turns the alarm on for channel 0. The same text with status 0 is skipped.
                    if (conString.channel == (uint)regexCh && regexVal == 1)
                    {
                        ret.State = AlarmState.ON;
                        break;
                    }
                }
            }
            else
                ret = base.parseAlarmState(str, alarmType, regex);
            return ret;
        }

        /// <summary>
        /// The pattern needs exactly two spaces before the second DetectArea field. The channel and
        /// area numbers are single digits.
        /// </summary>
        private static readonly Regex detectAreaRegex =
        new Regex(@"Ch_(\d) DetectArea(\d)_AlarmStatus=(\d+)  DetectArea(\d)_AlarmLevel=(\d+)");

        public SharedAlarmListenerB1018(ConString conString, MotionDetectorConfig motionDetectorConfig, BSeriesSensorConfig sensorConfig, int requestsSendingInterval = 500)
            : base(conString, motionDetectorConfig, sensorConfig, requestsSendingInterval)
        {
        }
    }
}
