/*
 * Models one sample description entry: a size field, a four-character data format code, six
 * reserved bytes and a data reference index, followed by a nested MediaSampleDescription. The
 * nested type is picked by whether the code is a video or an audio one. Format, IsVideo and
 * IsAudio are all derived from the stored code through the two static mapping tables. Size counts
 * the whole entry including the nested part, so setters that change nested data subtract the old
 * nested size and add the new one. ToByteArray writes the 16-byte fixed part and then appends the
 * nested bytes.
 */
using System;
using System.Text;
using System.IO;
using VideoSource;

namespace Peldatro.RecordFileStream
{
	/// <summary>
	/// Class describes media sample description.
	/// </summary>
	public class SampleDescription
	{
		#region Fields.

		/// <summary>
		/// Size of <see cref="SampleDescription"/>.
		/// </summary>
		private long size;

		/// <summary>
		/// Data format. For video and audio.
		/// </summary>
		private byte[] data_format = new byte[4];

		/// <summary>
		/// Reserved.
		/// </summary>
		private byte[] reserved = new byte[6];

		/// <summary>
		/// Data reference index.
		/// </summary>
		private short data_reference_index;

		/// <summary>
		/// Media sample description (contains non-common data).
		/// </summary>
		private MediaSampleDescription mediaSampleDescription;

		#endregion

		#region Properties.

        /// <summary>
        /// Размер дискриптора
        /// </summary>
        public long Size
        {
            get { return size; }
        }

		/// <summary>
		/// Media format.
		/// </summary>
        public VideoSource.StreamFormat Format
		{
            // The four stored bytes are decoded with the platform default encoding and matched
            // case-insensitively. An unrecognised code yields StreamFormat.Default.
            get { return SampleDescription.GetStreamFormatByFormat(Encoding.Default.GetString(data_format)); }
			set 
            { 
                // Formats with no code in the table, such as MJPEG or RAW, give an empty string
                // and leave data_format unchanged.
                string d = GetFormatByStreamFormat(value);
				if (d.Length > 0)
				{
                    data_format = Encoding.Default.GetBytes(d);
				}
			}
		}

        /// <summary>
        /// Hачальная установка WaveFormat
        /// </summary>
        public DirectShowLib.WaveFormatEx WaveFormat
        {
            get 
            {
                DirectShowLib.WaveFormatEx result = null;

                // Only an audio nested description carries a WaveFormatEx; in every other case
                // null is returned.
                if (mediaSampleDescription != null && mediaSampleDescription is AudioSampleDescription)
                {
                    result = ((AudioSampleDescription)mediaSampleDescription).WaveFormat;

                    if (result != null)
                    {
                        // The format tag of the returned WaveFormatEx is set to match the stored
                        // code. Codes outside these five keep the tag the nested description
                        // supplied.
                        switch (Format)
                        {
                            case VideoSource.StreamFormat.PCMA:
                                result.wFormatTag = (short)Peldatro.DirectShowFilterInterfaces.DirectShowConstants.AUDIO_ALAW_FORMATTAG;
                                break;

                            case VideoSource.StreamFormat.PCMU:
                                result.wFormatTag = (short)Peldatro.DirectShowFilterInterfaces.DirectShowConstants.AUDIO_ULAW_FORMATTAG;
                                break;

                            case VideoSource.StreamFormat.G726:
                                result.wFormatTag = (short)Peldatro.DirectShowFilterInterfaces.DirectShowConstants.AUDIO_G726_FORMATTAG;
                                break;

                            case VideoSource.StreamFormat.AudioMP3:
                                result.wFormatTag = (short)Peldatro.DirectShowFilterInterfaces.DirectShowConstants.AUDIO_MP3_FORMATTAG;
                                break;

                            case VideoSource.StreamFormat.AAC:
                                result.wFormatTag = (short)Peldatro.DirectShowFilterInterfaces.DirectShowConstants.AUDIO_AAC_FORMATTAG;
                                break;
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Get and set data decoder for video used in FFMpegPlayer when playing.
        /// The decoder for audio is built into the player.
        /// </summary>
        public byte[] DecoderSpecificInfo
        {
            get
            {
                // Without a nested description the entry has no decoder data, NAL length field or
                // bitrate, and reports null or zero.
                if (mediaSampleDescription == null)
                {
                    return null;
                }

                return mediaSampleDescription.DecoderSpecificInfo;
            }
            set
            {
                if (mediaSampleDescription != null)
                {
                    // The nested size is read before and after the change so that size still
                    // counts the whole entry. For example, nested data growing from 30 to 45 bytes
                    // raises size by 15. Nothing changes when there is no nested description.
                    size -= mediaSampleDescription.Size;

                    mediaSampleDescription.DecoderSpecificInfo = value;

                    size += mediaSampleDescription.Size;
                }
            }
        }

        /// <summary>
        /// Get length of field with size of NAL-units in media data (specific for AVC1)
        /// </summary>
        public int NalSizeFieldLength
        {
            get
            {
                if (mediaSampleDescription == null)
                {
                    return 0;
                }

                return mediaSampleDescription.NalSizeFieldLength;
            }
        }

        /// <summary>
        /// Get and set bitrate value if it was stored.
        /// </summary>
        public uint Bitrate
        {
            get
            {
                if (mediaSampleDescription == null)
                {
                    return 0;
                }

                return mediaSampleDescription.Bitrate;
            }
            set
            {
                if (mediaSampleDescription != null)
                {
                    mediaSampleDescription.Bitrate = value;
                }
            }
        }

        /// <summary>
        /// Check if type equal to video format or not.
        /// </summary>
        private bool IsVideo
        {
            get
            {
                // This is computed from the stored code on every call, so an entry with an
                // unrecognised code is neither video nor audio.
                switch (Format)
                {
                    case VideoSource.StreamFormat.MJPEG:
                    case VideoSource.StreamFormat.MJPEG_B:
                    case VideoSource.StreamFormat.MPEG4:
                    case VideoSource.StreamFormat.H264:
                    case VideoSource.StreamFormat.H263:	return true;
                    default:											return false;
                }
            }
        }

        /// <summary>
        /// Check if type equal to audio format or not.
        /// </summary>
        private bool IsAudio
        {
            get
            {
                switch (Format)
                {
                    case VideoSource.StreamFormat.PCMA:
                    case VideoSource.StreamFormat.PCMU:
                    case VideoSource.StreamFormat.AAC:
                    case VideoSource.StreamFormat.AudioMP3: return true;
                    default: return false;
                }
            }
        }

        /// <summary>
        /// Get and set resolution of video data if it was stored.
        /// </summary>
        public VideoSource.VideoResolution Resolution
        {
            get
            {
                // The format check and the runtime type must both hold. Otherwise the getter
                // returns null and the setter does nothing.
                if (IsVideo && mediaSampleDescription != null && mediaSampleDescription is VideoSampleDescription)
                {
                    VideoSampleDescription video = (VideoSampleDescription)mediaSampleDescription;
                    return new VideoSource.VideoResolution(video.Width, video.Height);
                }

                return null;
            }
            set
            {
                if (IsVideo && mediaSampleDescription != null && mediaSampleDescription is VideoSampleDescription)
                {
                    VideoSampleDescription video = (VideoSampleDescription)mediaSampleDescription;
                    // A null resolution writes zero width and height.
                    video.Width = value != null ? value.Width : 0;
                    video.Height = value != null ? value.Height : 0;
                }
            }
        }

		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="buffer">Buffer with block data.</param>
		/// <param name="offset">Offset of data. Current index in buffer.</param>
		public SampleDescription(byte[] buffer, ref int offset)
		{
			// Fields are read in file order, and offset advances past each one. Size is the 4-byte
			// value stored in the file, not a recomputed one.
			size = (int)ToolsClass.ReadBytes(buffer, ref offset, 4);

			MP4Atom.ReadBlock(buffer, ref offset, data_format);

			MP4Atom.ReadBlock(buffer, ref offset, reserved);

			data_reference_index = (short)ToolsClass.ReadBytes(buffer, ref offset, 2);

			// IsVideo and IsAudio never both hold, so at most one nested description is built. Any
			// other code leaves it null, and the bytes after the index are then not consumed here.
			if (IsVideo)
			{
				mediaSampleDescription = new VideoSampleDescription(buffer, ref offset);
			}
			if (IsAudio)
			{
                mediaSampleDescription = new AudioSampleDescription(buffer, ref offset);
			}
		}

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="format">Media format.</param>
        public SampleDescription(VideoSource.StreamFormat format)
            : this(format, null)
        {

        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="format">Media format.</param>
        public SampleDescription(VideoSource.StreamFormat format, DirectShowLib.WaveFormatEx waveFormatEx)
        {
            // Size is added up as fields are set: 4 for the size field, 4 for the code, 6 reserved
            // and 2 for the index give 16 before the nested part.
            size = 4;   //  size

            // Format must be set before IsVideo and IsAudio are checked below, because both read
            // it back from data_format.
            Format = format;
            size += data_format.Length;

            size += reserved.Length;

            data_reference_index = 0;
            size += 2;

            if (IsVideo)
            {
                mediaSampleDescription = new VideoSampleDescription(format);
            }
            if (IsAudio)
            {
                mediaSampleDescription = new AudioSampleDescription(format, waveFormatEx);
            }

            if (mediaSampleDescription != null)
            {
                // The index becomes 1 only when a nested description exists.
                data_reference_index = 1;
                size += mediaSampleDescription.Size;
            }
        }

		/// <summary>
        /// Convert <see cref="SampleDescription"/> object to byte array.
		/// </summary>
        /// <returns>Result array.</returns>
        public byte[] ToByteArray()
        {
            // The fixed part is sized as size minus the nested size, which is 16 bytes while size
            // is consistent.
            byte[] buffer = new byte[size - (mediaSampleDescription != null ? mediaSampleDescription.Size : 0)];

            int offset = 0;

            ToolsClass.WriteBytes(size, buffer, ref offset, 4);

			Buffer.BlockCopy(data_format, 0, buffer, offset, data_format.Length);
			offset += data_format.Length;

			Buffer.BlockCopy(reserved, 0, buffer, offset, reserved.Length);
            offset += reserved.Length;

            ToolsClass.WriteBytes(data_reference_index, buffer, ref offset, 2);

            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(buffer, 0, buffer.Length);

                if (mediaSampleDescription != null)
                {
                    buffer = mediaSampleDescription.ToByteArray();
                    stream.Write(buffer, 0, buffer.Length);
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Convert data format name to <see cref="VideoSource.StreamFormat"/> value.
        /// </summary>
        /// <param name="format">Media format.</param>
        /// <returns>Media format.</returns>
        public static VideoSource.StreamFormat GetStreamFormatByFormat(string format)
        {
            // Matching is on the lower-cased code, so 'AVC1' and 'avc1' both give H264, and both
            // 'mjpa' and 'mjpb' give MJPEG.
            switch (format.ToLower())
            {
                case "s263":
                case "h263": return VideoSource.StreamFormat.H263;
                case "avc1": return VideoSource.StreamFormat.H264;
                case "mp4v": return VideoSource.StreamFormat.MPEG4;
                case "mjpa":
                case "mjpb": return VideoSource.StreamFormat.MJPEG;
                case "raw": return VideoSource.StreamFormat.RAW;
                case "alaw": return VideoSource.StreamFormat.PCMA;
                case "ulaw": return VideoSource.StreamFormat.PCMU;
                case ".mp3": return VideoSource.StreamFormat.AudioMP3;
                case "mp4a": return VideoSource.StreamFormat.AAC;
            }

            // return undefined otherwise
            return VideoSource.StreamFormat.Default;
        }

        /// <summary>
        /// Convert <see cref="VideoSource.StreamFormat"/> value to data format name.
        /// </summary>
        /// <param name="format">Media format.</param>
        /// <returns>Media format.</returns>
        public static string GetFormatByStreamFormat(VideoSource.StreamFormat format)
        {
            // This is not the exact inverse of the table above. MJPEG, MJPEG_B, RAW and any other
            // value give an empty string, and H263 always maps to 'h263', never 's263'.
            switch (format)
            {
                case VideoSource.StreamFormat.H263: return "h263";
                case VideoSource.StreamFormat.H264: return "avc1";
                case VideoSource.StreamFormat.MPEG4: return "mp4v";

                case VideoSource.StreamFormat.PCMA: return "alaw";
                case VideoSource.StreamFormat.PCMU: return "ulaw";
                case VideoSource.StreamFormat.AudioMP3: return ".mp3";
                case VideoSource.StreamFormat.AAC: return "mp4a";
            }

            // return default otherwise
            return "";
        }
	}
}
