using System;

namespace b900Cam
{
    /// <summary>
    /// The B900 camera's own parameters kept with the camera settings (OSD and the stream used).
    /// </summary>
    [Serializable]
    public class CameraTypeSpecificParameters
    {
        public string Title = "";
        public byte DateOSD;
        public byte TimeOSD;
        public byte WeekOSD;
        public byte TitleOSD;
        public byte BitrateOSD;
        public bool isMainVideoStreamUsed = true;
    }
}
