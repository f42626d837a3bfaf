using System;
using VideoSource;

namespace Peldatro.NSeries
{
    /// <summary>
    /// N-series settings kept beside the camera: stream choice, text overlay and the TCP port of
    /// the old motion detector.
    /// </summary>
    [Serializable]
    public class CameraTypeSpecificParameters : ICloneable
    {
        public NET_PROTOCOL_TYPE transportProtocolType;
        public bool isRTSPUsed = true;
        public StreamFormat videoFormat;
        public ushort detectorPort;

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
