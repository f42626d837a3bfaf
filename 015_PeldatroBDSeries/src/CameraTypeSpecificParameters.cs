using System;
using System.Collections.Generic;
using Schedule;
using VideoSource;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// BD-series settings kept beside the camera (written by WriteCameraTypeParameters): stream
    /// choice, text overlay, alarm port and delays, fisheye view and the PTZ command time.
    /// </summary>
    [Serializable]
    public class CameraTypeSpecificParameters : ICloneable
    {
        /// <summary>
        /// The fisheye (ePTZ) view last shown.
        /// </summary>
        [Serializable]
        public struct PTZSetting
        {
            public float zoom;
            public int pan;
            public int tilt;
            public bool ePTZSwitched;
            public bool ePTZSUserSwitched;
        }

        public NET_PROTOCOL_TYPE transportProtocolType;
        public bool isRTSPUsed = true;
        public StreamFormat videoFormat = StreamFormat.UNKNOWN;
        public ushort detectorPort = BDSeriesConstant.motionDetectorSignalPort;
        public List<ScheduleTask[]> motionDetectionScheduleList = new List<ScheduleTask[]>();
        public List<int> programMotionDelayList;
        public int motionAlarmDelay;
        public int programSensorDelay;
        public PTZSetting ptzSetting;
        public ushort PtzMinCommandTime = PTZ.MinCommandTime_DefaultValue;

        public string Title = "";
        public byte DateOSD;
        public byte TimeOSD;
        public byte WeekOSD;
        public byte TitleOSD;
        public byte BitrateOSD;

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
