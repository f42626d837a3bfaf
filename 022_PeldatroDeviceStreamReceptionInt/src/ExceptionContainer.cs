using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace Peldatro.DeviceStreamReceptionInterface
{
    /// <summary>
    /// An exception the service sends back instead of data: the marker "EXCEPTION_CONTAINER"
    /// followed by the serialized exception.
    /// </summary>
    public class ExceptionContainer
    {
        private static readonly byte[] marker = Encoding.ASCII.GetBytes("EXCEPTION_CONTAINER");

        public Exception Exception { get; private set; }

        /// <param name="offset">Where the marker starts</param>
        /// <param name="length">Length of the marker and the exception together</param>
        public ExceptionContainer(byte[] buffer, int offset, int length)
        {
            try
            {
                using (MemoryStream mem = new MemoryStream(buffer, offset + marker.Length, length - marker.Length))
                {
                    Exception = (Exception)new BinaryFormatter { Binder = new ReceivedMessageBinder() }.Deserialize(mem);
                }
            }
            catch (Exception error)
            {
                throw new DeserializationException(error);
            }
        }
    }
}
