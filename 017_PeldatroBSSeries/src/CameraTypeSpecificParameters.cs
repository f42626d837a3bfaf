using System;

using VideoSource;


namespace Peldatro.BSSeries
{
    /// <summary>
    /// Represents Peldatro BS Series specific camera parameters.
    /// </summary>
    [Serializable]
    public class CameraTypeSpecificParameters : ICloneable
    {
        public NET_PROTOCOL_TYPE transportProtocolType;

        public bool isRTSPUsed;
        public string Title = "";

        public StreamFormat videoFormat;

        public uint motionAlarmDelay;

        /// <summary>
        /// Unlike motionAlarmDelay this field is signed.
        /// </summary>
        public int sensorAlarmDelay; // delay before return to source state after sensor (alarm input) state event

        public byte DateOSD;
        public byte TimeOSD;
        public byte WeekOSD;
        public byte TitleOSD;
        public byte BitrateOSD;

        public uint channelNum;

        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone copies every field, and the string Title is immutable, so the clone
        /// shares nothing that can change.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion
    }
}
