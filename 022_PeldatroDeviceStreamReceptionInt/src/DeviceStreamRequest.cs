/*
 * Carries a client's request for a device stream as public fields: the device IP, port and
 * channel, credentials, camera type and MAC, the stream type, and the audio and alarm switches.
 * ToByteArray serializes the whole object with BinaryFormatter.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using VideoSource;

namespace Peldatro.DeviceStreamReceptionInterface
{
    /// <summary>
    /// What a client asks the stream reception service for: which device, and which of its streams.
    /// </summary>
    [Serializable]
    public class DeviceStreamRequest
    {
        public string Device_IP;
        public short Device_Channel;
        public int Device_Port;
        public string Login;
        public string Password;
        public CamType CamType;
        public byte[] mac;
        public DeviceStreamType StreamType;
        public bool IsAlarmControlEnabled;
        public bool IsAudioOn;

        public byte[] ToByteArray()
        {
            try
            {
                using (MemoryStream mem = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(mem, this);
                    return mem.ToArray();
                }
            }
            catch (Exception error)
            {
                // Any failure during serialization is rethrown as
                // ObjectToByteArrayFormatException, with the original exception as its inner
                // exception.
                throw new ObjectToByteArrayFormatException(error);
            }
        }
    }
}
