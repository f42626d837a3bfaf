/*
 * Describes a device stream's video and audio format so the description can travel as bytes. The
 * description is filled either from a StreamInfo or by deserializing a buffer. Serialize writes an
 * ASCII marker and then the BinaryFormatter payload, and ToByteArray collects that output into an
 * array. Reading goes through a SerializationBinder that only accepts primitives, strings and
 * types from the assemblies that hold these format types. Any failure in either direction is
 * wrapped in a single exception type, so callers catch one type per direction.
 */
using System;
using VideoSource;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using Peldatro.DirectShowFilterInterfaces;
using Peldatro.DeviceStreamReceptionInterface;

namespace Peldatro.CameraStream {

	[Serializable]
	public class DeviceStreamDefinition {
		/// <summary>
		/// Serialize writes this text ahead of every payload, so a reader can find where a
		/// definition starts within a larger byte stream.
		/// </summary>
		public const string MARKER = "DeviceStreamDefinitionMarker";
		public static readonly byte[] markerBytes = Encoding.ASCII.GetBytes(MARKER);

		private StreamFormat videoFormat;

		/// <summary>
		/// Left null until the VideoResolution getter is first read, which then creates a default
		/// instance. The getter therefore never returns null.
		/// </summary>
		private VideoSource.VideoResolution videoResolution = null;
		private int videoFramerate = 0; // 帧率
		private StreamFormat audioFormat;
		private int audioChannels;
		private int audioBitsPerSample;
		private int audioSampleRate;
		private uint audioBitrate;
		private byte[] videoCodecExtraData;
		private byte[] audioCodecExtraData;

		private uint keyInterval;

		public StreamFormat VideoFormat
		{
			get { return this.videoFormat; }
			set { this.videoFormat = value; }
		}

		public VideoSource.VideoResolution VideoResolution {
			get {
				if (videoResolution == null) {
					this.videoResolution = new VideoSource.VideoResolution();
				}
				return this.videoResolution;
			}
			set { this.videoResolution = value; }
		}

		public int VideoFramerate {
			get { return this.videoFramerate; }
			set { this.videoFramerate = value; }
		}

		/// <summary>
		/// Only the constructors set this value. A definition made with the parameterless
		/// constructor keeps 0.
		/// </summary>
		public uint VideoBitrate
		{
			get;
			private set;
		}
		
		public StreamFormat AudioFormat
		{
			get { return this.audioFormat; }
			set { this.audioFormat = value; }
		}

		/// <summary>
		/// 音频通道数
		/// </summary>
		public int AudioChannels
		{
			get { return this.audioChannels; }
			set { this.audioChannels = value; }
		}

		/// <summary>
		/// 音频采样位数
		/// </summary>
		public int AudioBitsPerSample
		{
			get { return this.audioBitsPerSample; }
			set { this.audioBitsPerSample = value; }
		}

        /// <summary>
        /// 音频采样频率
        /// </summary>
		public int AudioSampleRate
		{
			get { return this.audioSampleRate; }
			set { this.audioSampleRate = value; }
		}

		/// <summary>
		/// unit: bits / sec
		/// </summary>
		public uint AudioBitrate
		{
			get { return this.audioBitrate; }
			set { this.audioBitrate = value; }
		}

		public byte[] VideoCodecExtraData {
			get { return this.videoCodecExtraData; }
			set { this.videoCodecExtraData = value; }
		}

		public byte[] AudioCodecExtraData {
			get { return this.audioCodecExtraData; }
			set { this.audioCodecExtraData = value; }
		}

		public uint KeyInterval {
			get { return this.keyInterval; }
			set { this.keyInterval = value; }
		}

		#region 构造
		public DeviceStreamDefinition() { }

		/// <summary>
		/// Copies the format fields from streamInfo and its stream parameters. KeyInterval is not
		/// assigned here, so it stays 0.
		/// </summary>
		public DeviceStreamDefinition(StreamInfo streamInfo) {
			AudioVideoStreamParameters deviceStreamParams = streamInfo.GetStreamParameters();

            this.VideoFormat = streamInfo.VideoFormat;
            this.VideoResolution = streamInfo.Resolution;
            this.AudioFormat = streamInfo.AudioFormat;
			this.AudioChannels = deviceStreamParams.audioChannels;
            this.AudioSampleRate = deviceStreamParams.audioSamplesPerSec;
            this.AudioBitsPerSample = deviceStreamParams.audioBitsPerSample;
            this.AudioBitrate = streamInfo.AudioBitrate;
            this.VideoFramerate = (int)streamInfo.Fps;

			// The extra-data arrays are assigned by reference, without going through the property
			// setters.
			this.videoCodecExtraData = streamInfo.VideoCodecExtraData;
			this.audioCodecExtraData = streamInfo.AudioCodecExtraData;

            this.VideoBitrate = streamInfo.VideoBitrate;
        }

		/// <succeed />
		/// <exception cref="DeserializationException" />
		public DeviceStreamDefinition(byte[] buffer, int offset, int bufferLength) {
			try {
				using (MemoryStream memoryStream = new MemoryStream(buffer, offset, bufferLength)) {
					BinaryFormatter formatter = new BinaryFormatter();
					// With the binder set, a payload naming a type outside the allowed assemblies
					// fails with SerializationException before any object is built.
					formatter.Binder = new DefinitionBinder();
	
					// Deserialization produces a separate instance, and its fields are then copied
					// into this one, field by field.
					DeviceStreamDefinition deviceStreamDefinition = (DeviceStreamDefinition)formatter.Deserialize(memoryStream);
	
					this.videoFormat = deviceStreamDefinition.videoFormat;
	
					this.videoResolution = deviceStreamDefinition.videoResolution;
	
					this.audioFormat = deviceStreamDefinition.audioFormat;
					this.audioChannels = deviceStreamDefinition.audioChannels;
					this.audioBitsPerSample = deviceStreamDefinition.audioBitsPerSample;
					this.audioSampleRate = deviceStreamDefinition.audioSampleRate;
					this.audioBitrate = deviceStreamDefinition.audioBitrate;
					this.videoFramerate = deviceStreamDefinition.videoFramerate;
					this.videoCodecExtraData = deviceStreamDefinition.videoCodecExtraData;
					this.audioCodecExtraData = deviceStreamDefinition.audioCodecExtraData;
					this.VideoBitrate = deviceStreamDefinition.VideoBitrate;
					this.KeyInterval = deviceStreamDefinition.KeyInterval;
				}
			}
			catch (Exception e) {
				// Every read failure, including a bad cast or a rejected type, reaches the caller
				// as DeserializationException.
				throw new DeserializationException(e);
			}
		}
		#endregion


		/// <succeed/>
		/// <exception cref="ObjectToByteArrayFormatException" />
		public byte[] ToByteArray()
        {
            try
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // The output holds the marker bytes followed by the serialized object. It
                    // cannot be passed straight to the buffer constructor at offset 0.
                    this.Serialize(memoryStream);

                    return memoryStream.ToArray();
                }
            }
            catch (System.Threading.ThreadAbortException) { throw; }
            catch (ObjectToByteArrayFormatException) { throw; }
            catch (Exception e)
            {
                throw new ObjectToByteArrayFormatException(e);
            }
        }

		/// <succeed/>
		/// <exception cref="ObjectToByteArrayFormatException" />
		public void Serialize(Stream stream) {
			try {
				// The marker goes out first. If a write fails after it, the stream is left holding
				// a partial record.
				stream.Write(markerBytes, 0, markerBytes.Length);
				
				BinaryFormatter formatter = new BinaryFormatter();
				// Writing uses no binder. Type restrictions apply only when reading.
				formatter.Serialize(stream, this);
			}
			catch (System.Threading.ThreadAbortException) { throw; }
			catch (Exception e) {
				throw new ObjectToByteArrayFormatException(e);
			}
		}

		/// <summary>
		/// Resolves each type name in the payload and accepts it only when the type, or the element
		/// type of an array, is a primitive, a string, or comes from one of the three listed
		/// assemblies. Anything else, or a name that fails to resolve, throws.
		/// </summary>
		private sealed class DefinitionBinder : SerializationBinder {
			public override Type BindToType(string assemblyName, string typeName) {
				Type type = Type.GetType(typeName + ", " + assemblyName);
				Type elementType = (type != null && type.IsArray) ? type.GetElementType() : type;
				if (elementType != null && (elementType.IsPrimitive || elementType == typeof(string)
					|| elementType.Assembly == typeof(DeviceStreamDefinition).Assembly
					|| elementType.Assembly == typeof(VideoSource.VideoResolution).Assembly
					|| elementType.Assembly == typeof(StreamFormat).Assembly)) {
					return type;
				}
				throw new SerializationException("Unexpected type in stream definition: " + typeName);
			}
		}
	}
}
