/*
 * Carries one motion-detector result (packet number, zone number and level) and converts it to and
 * from bytes. ToByteArray writes the ASCII marker followed by the BinaryFormatter image of the
 * object. Fill and the byte-array constructor read only the formatter image, without the marker,
 * from a slice of a larger buffer, and copy the three fields into this instance. The nested binder
 * limits deserialization to this one type. Failures in either direction are wrapped in the
 * package's own exception types, while thread aborts pass through unchanged.
 */
namespace Peldatro.CameraStream
{
    using System;
    using System.Runtime.Serialization;
    using System.IO;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Text;
    using Peldatro.DeviceStreamReceptionInterface;

    /// <summary>
    /// Представляет собой пакет результата детектора движений.
    /// </summary>
    [Serializable()]
    public class MotionDetectorPacket
    {
        /// <summary>
        /// Начальная строка маркера
        /// </summary>
        public const string MARKER = "MotionDetectionPacket";

        /// <summary>
        /// Начальная строка маркера в байтовом представлении.
        /// </summary>
        public static readonly byte[] markerBytes = Encoding.ASCII.GetBytes(MotionDetectorPacket.MARKER);

        /// <summary>
        /// The three backing fields below are what BinaryFormatter stores, so renaming them changes
        /// the serialized form on both ends of the stream.
        /// </summary>
        private long packetNumber;
        public long PacketNumber
        {
            get { return this.packetNumber; }
            set { this.packetNumber = value; }
        }

        private int zoneNumber;
        public int ZoneNumber
        {
            get { return this.zoneNumber; }
            set { this.zoneNumber = value; }
        }

        private int level;
        public int Level
        {
            get { return this.level; }
            set { this.level = value; }
        }

        public MotionDetectorPacket() { }

        public MotionDetectorPacket(long packetNum, int zoneNum, int level)
        {
            this.packetNumber = packetNum;
            this.zoneNumber = zoneNum;
            this.level = level;
        }

        /// <summary>
        /// Expects the bytes between two markers, as the stream reader slices them, not the marker
        /// itself.
        /// </summary>
        public MotionDetectorPacket(byte[] buffer, int offset, int bufferLength)
        {
            this.Fill(buffer, offset, bufferLength);
        }

        /// <summary>
        /// Deserializes a temporary packet from buffer[offset .. offset+bufferLength) and copies
        /// its fields, so this instance is only changed if deserialization succeeds. Any failure,
        /// including a type rejected by the binder, surfaces as DeserializationException.
        /// </summary>
        public void Fill(byte[] buffer, int offset, int bufferLength)
        {
            try
            {
                using (MemoryStream memory = new MemoryStream(buffer, offset, bufferLength))
                {
                    BinaryFormatter form = new BinaryFormatter();
                    form.Binder = new PacketBinder();
                    MotionDetectorPacket desPacket = (MotionDetectorPacket)form.Deserialize(memory);
                    this.packetNumber = desPacket.packetNumber;
                    this.level = desPacket.level;
                    this.zoneNumber = desPacket.zoneNumber;
                }
            }
            catch (System.Threading.ThreadAbortException) { throw; }
            catch (Exception exc) { throw new DeserializationException(exc); }
        }

        /// <summary>
        /// Output layout is marker bytes first, then the formatter image; the receiver uses the
        /// marker to find where each packet ends.
        /// </summary>
        public byte[] ToByteArray()
        {
            try
            {
                using (MemoryStream memory = new MemoryStream())
                {
                    memory.Write(MotionDetectorPacket.markerBytes, 0, MotionDetectorPacket.markerBytes.Length);
                    BinaryFormatter form = new BinaryFormatter();
                    form.Serialize(memory, this);
                    return memory.ToArray();
                }
            }
            catch (System.Threading.ThreadAbortException) { throw; }
            catch (Exception exc) { throw new MotionDetectorPacketToByteArrayException(exc); }
        }

        /// <summary>
        /// Допускает при десериализации только тип пакета детектора движений.
        /// </summary>
        private sealed class PacketBinder : SerializationBinder
        {
            /// <summary>
            /// Matches on the full type name only and ignores the assembly name, so a packet
            /// produced by another build with the same namespace and class name is accepted; any
            /// other type name throws SerializationException and aborts Fill.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(MotionDetectorPacket).FullName)
                {
                    return typeof(MotionDetectorPacket);
                }
                throw new SerializationException(typeName);
            }
        }
    }
}
