/*
 * Fetches one screenshot from the stream reception service. It connects over TCP to the configured
 * host and sends a Screenshot request built from the connection string. It then reads the whole
 * reply and either throws the exception the reply carries or copies the image bytes into the
 * caller's buffer.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace Peldatro.DeviceStreamReceptionInterface
{
    using VideoSource;
    public abstract class DeviceScreenshot
    {
        private static DeviceStreamReceptionConfiguration configuration = null;
        /// <summary>
        /// These ASCII bytes are searched for in each reply, and a reply that contains them is
        /// treated as a serialized exception rather than image data.
        /// </summary>
        private static byte[] exceptionMarker = Encoding.ASCII.GetBytes("EXCEPTION_CONTAINER");

        /// <summary>
        /// Returns the number of valid bytes. The buffer is replaced only when it is null or too
        /// small, so it may be longer than the data. An empty reply returns 0 and leaves the buffer
        /// untouched.
        /// </summary>
        public static int GetScreenshot(ConString conString, byte[] macAddress, CamType deviceType, ref byte[] screenshotBuffer)
        {
            using (TcpClient client = GetServiceConnect())
            {
                using (NetworkStream stream = client.GetStream())
                {
                    DeviceStreamRequest request = new DeviceStreamRequest();
                    request.Device_IP = conString.ip;
                    request.Device_Channel = (short)conString.channel;
                    request.Device_Port = conString.port;
                    request.Login = conString.login;
                    request.Password = conString.password;
                    request.CamType = deviceType;
                    request.mac = macAddress;
                    request.StreamType = DeviceStreamType.Screenshot;
                    byte[] requestBuffer = request.ToByteArray();
                    stream.Write(requestBuffer, 0, requestBuffer.Length);

                    using (var responseBuffer = new System.IO.MemoryStream())
                    {
                        // CopyTo reads until the service closes its side, so the reply needs no
                        // length prefix but the call blocks until then.
                        stream.CopyTo(responseBuffer);
                        requestBuffer = responseBuffer.ToArray();
                        if ((requestBuffer != null) && (requestBuffer.Length > 0))
                        {
                            int index = ToolsClass.Find(requestBuffer, exceptionMarker, 0, exceptionMarker.Length);
                            if (index > -1)
                            {
                                ExceptionContainer container = new ExceptionContainer(requestBuffer, index, requestBuffer.Length);
                                throw container.Exception;
                            }
                            if (screenshotBuffer == null || screenshotBuffer.Length < requestBuffer.Length)
                            {
                                screenshotBuffer = new byte[requestBuffer.Length];
                            }
                            Buffer.BlockCopy(requestBuffer, 0, screenshotBuffer, 0, requestBuffer.Length);
                            return requestBuffer.Length;
                        }
                    }
                }
            }
            return 0x00;
        }

        /// <summary>
        /// The configuration is loaded on first use and then reused from the static field. HostIP
        /// must be a literal address, because IPAddress.Parse does not resolve host names.
        /// </summary>
        private static TcpClient GetServiceConnect()
        {
            if (configuration == null)
            {
                configuration = DeviceStreamReceptionConfiguration.GetDeviceStreamReceptionConfiguration();
            }
            TcpClient tcpClient = new TcpClient();
            tcpClient.Connect(System.Net.IPAddress.Parse(configuration.HostIP), configuration.Tcpport);

            return tcpClient;
        }
    }
}
