using Peldatro.CameraStream;
using Peldatro.RecordFileStream;
using OEMResources;
using Peldatro.MotionDetection;
using VisualComponents.DialogForms;
using Peldatro.ApplicationEnviroment;
using log4net;

namespace Peldatro.Camera
{
    //<summary>
    //Класс для описания основных характеристик камеры, которые будут отображаться в журнале событий
    //<summary>
    public class CamInfoForEvent
    {
        public string Ip { get; set; }
        public byte[] MacAddress { get; set; }
        public string ChannelName { get; set; }

        /// <summary>
        /// The MAC array is stored by reference, so later changes to the caller's array show up
        /// here.
        /// </summary>
        public CamInfoForEvent(string ip, byte[] macAddress, string channelName)
        {
            Ip = ip;
            MacAddress = macAddress;
            ChannelName = channelName;
        }
    }
}
