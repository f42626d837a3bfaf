using System.Linq;
using System.Net.Sockets;
using VideoSource;

namespace Peldatro.BDSeries
{
    public abstract class BDSeriesConstant
    {
        #region Pulse Frequency debug
        public const int SensorDelayMin = 5;
        public const int MotionDelayMin = 5;
        #endregion Pulse Frequency debug

        /// <summary>
        /// UDP Port to listen from IP Camera
        /// </summary>
        public const int motionDetectorSignalPort = 5656;

        /// <summary>
        /// UDP2 Port to listen and to send the Audio from the IPCamera
        /// </summary>
        public const int talkPort = 7878;

        /// <summary>
        /// embedded UDP Class
        /// </summary>
        /// 
        static UdpClient defaultUDPClient = null;
        /// <summary>
        /// If the cached client's socket is no longer bound, it is closed and re-created on
        /// receivePort. This getter never creates the first client; CreateDefaultUDPClient must be
        /// called for that.
        /// </summary>
        public static UdpClient DefaultUdpClient
        {
            get
            {
                if (defaultUDPClient != null)
                    //пытаемся протестить сокет в состоянии ошибки
                    if (!defaultUDPClient.Client.IsBound)
                    {
                        defaultUDPClient.Close();
                        defaultUDPClient = new UdpClient(receivePort);
                    }

                return defaultUDPClient;
            }
        }

        public static void CreateDefaultUDPClient()
        {
            // Creates the client only once. Calling it again keeps the existing socket.
            if (defaultUDPClient == null)
                defaultUDPClient = new UdpClient(receivePort);
        }

        public static string broadCastAddress = "255.255.255.255"; //ip-address of cameras network
        public static int sendPort = 6666;
        public static int receivePort = 6667;
        public static uint receiveTimeOut = 20000;
        public static int rtcpSendInterval = 5000; //keep-alive packet

        public const string Unsupported = "unsupported";

        public static int GlobalTimeOutRequest = 5000;

        /// <summary>
        /// A non-local address gets the shorter global timeout of 5000 ms. A local address gets
        /// receiveTimeOut, 20000 ms.
        /// </summary>
        public static int GetTimeOutRequestByIP(string ipAddress)
        {
            if (!ConString.IsIPLocal(ipAddress))
                return GlobalTimeOutRequest;
            else
                return (int)receiveTimeOut;
        }
    }
}
