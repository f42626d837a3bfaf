/*
 * Reads a recorded media file through the FFmpeg52 bindings and serves it as a FrameStream of raw
 * video and audio frames. OpenFile finds the video and audio streams and copies their codec data
 * and container index entries into managed lists. The read methods then pull packets with
 * av_read_frame into one reused unmanaged AVPacket buffer and classify each packet as an I, P or
 * audio frame. Each packet's stream timestamp is turned into wall-clock time counted from
 * firstFrameTime. The seeking and statistics helpers read ahead through the file and then seek
 * back to the position they saved. The public methods check isDisposed before and again inside a
 * lock block, and Dispose closes the FFmpeg context and frees the unmanaged buffers.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using log4net;
using Microsoft.ApplicationBlocks.ExceptionManagement;

using Peldatro.CameraStream;
using DirectShowLib;
using VideoSource;
using Peldatro.AVIWrapper;
using Peldatro.FFmpegWrapper;
using static Peldatro.FFmpegWrapper.FFmpeg52;
using Peldatro.DirectShowFilterInterfaces;
using FrameType = Peldatro.CameraStream.FrameType;

namespace Peldatro.RecordFileStream
{
	/// <summary>
	/// Поток кадров файла записи, читаемый через FFmpeg.
	/// </summary>
	public class FrameStreamFFmpeg : FrameStream
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(FrameStreamFFmpeg));

		public static long createdFFmpegFileCounter = 0;
		public static long disposedFFmpegFileCounter = 0;

		/// <summary>
		/// Native context handle filled by av_open_input_file; formatCtx is a managed copy
		/// marshalled once after av_find_stream_info, so its fields (duration, streams) are a
		/// snapshot from open time.
		/// </summary>
		private IntPtr formatCtx_ptr = IntPtr.Zero;
		private AVFormatContext formatCtx;

		/// <summary>
		/// Pointer kept alongside the managed copy so OpenFile can write a changed pix_fmt back
		/// into the native codec context.
		/// </summary>
		private IntPtr videoCodecCtx_ptr = IntPtr.Zero;
		private AVCodecContext videoCodecCtx;

		/// <summary>
		/// videoStream is a snapshot from open time; code needing live fields such as cur_dts
		/// re-marshals from videoStream_ptr instead. An id of int.MinValue means no video stream
		/// was found.
		/// </summary>
		private IntPtr videoStream_ptr = IntPtr.Zero;
		private AVStream videoStream = new AVStream();
		private int videoStreamId = int.MinValue;

		/// <summary>
		/// Single AVPacket buffer allocated at the end of OpenFile and shared by every read loop;
		/// each packet read into it is released with av_free_packet before the next read.
		/// </summary>
		private IntPtr packet_ptr = IntPtr.Zero;

		private IntPtr audioCodecCtx_ptr = IntPtr.Zero;
		private AVCodecContext audioCodecCtx;

		private IntPtr audioStream_ptr = IntPtr.Zero;
		private AVStream audioStream = new AVStream();
		private int audioStreamId = int.MinValue;

		/// <summary>
		/// I-frame entries ordered by file position: seeded from the container index at open and
		/// extended by RegFramePosition, which only appends entries past the last known position.
		/// </summary>
		private List<FrameIndexEntry> keyFrameIndex = new List<FrameIndexEntry>();
		/// <summary>
		/// Every video index entry in container order; the position lookups binary-search it by
		/// pos, so they rely on positions ascending.
		/// </summary>
		private List<FrameIndexEntry> videoFrameIndex = new List<FrameIndexEntry>();
		public  List<FrameIndexEntry> VideoFrameIndex { get { return videoFrameIndex; } }
		private List<FrameIndexEntry> audioFrameIndex = new List<FrameIndexEntry>();
		public  List<FrameIndexEntry> AudioFrameIndex { get { return audioFrameIndex; } }
		/// <summary>
		/// True when the video stream had container index entries at open; GetFrameAttribute and
		/// GetNearIntraPosition branch on it.
		/// </summary>
		private bool isIndexEntriesExists = false;

		/// <summary>
		/// First_dts equal to Int64.MinValue is FFmpeg's AV_NOPTS_VALUE (no value); the time
		/// conversions subtract first_dts only when these flags are set.
		/// </summary>
		private bool isVideoFirstDtsValid;
		private bool isAudioFirstDtsValid;

		/// <summary>
		/// Target time base of one microsecond, used by av_rescale_q in GetAudioTimeByTimestamp.
		/// </summary>
		private AVRational constTimeBase = new AVRational() { den = 1000000, num = 1 };

		/// <summary>
		/// Per-stream queues of copied packets, used only when GetNextFrame reads from both streams
		/// at once and must return them in time order; every seek empties them.
		/// </summary>
		private List<Package> videoTemporarilyStoredPackets = new List<Package>();
		private List<Package> audioTemporarilyStoredPackets = new List<Package>();

		#region Ovrrides of FrameStream

		/// <summary>
		/// Built lazily on first access from the audio codec context and cached in waveFormatEx;
		/// null when there is no audio stream.
		/// </summary>
		public override WaveFormatEx WaveFormat
		{
			get
			{
				if (waveFormatEx == null && audioCodecCtx_ptr != IntPtr.Zero)
				{
					waveFormatEx = new WaveFormatEx();

					waveFormatEx.wBitsPerSample = (Int16)audioCodecCtx.bits_per_coded_sample;
					waveFormatEx.nChannels = (Int16)audioCodecCtx.channels;
					waveFormatEx.nSamplesPerSec = audioCodecCtx.sample_rate;
					// Bytes per sample rounded up, times channels: 4-bit mono gives ceil(0.5)*1 =
					// 1, 16-bit stereo gives 2*2 = 4.
					waveFormatEx.nBlockAlign = (Int16)(Math.Ceiling(waveFormatEx.wBitsPerSample / 8.0) * waveFormatEx.nChannels);

					waveFormatEx.wFormatTag = (Int16)audioCodecCtx.codec_tag;
					// A zero codec tag is replaced by the DirectShow tag for PCMA, PCMU or G726;
					// any other format keeps tag 0.
					if (waveFormatEx.wFormatTag == 0)
						switch (AudioFormat)
						{
							case StreamFormat.PCMA:
								waveFormatEx.wFormatTag = (Int16)DirectShowConstants.AUDIO_ALAW_FORMATTAG;
								break;

							case StreamFormat.PCMU:
								waveFormatEx.wFormatTag = (Int16)DirectShowConstants.AUDIO_ULAW_FORMATTAG;
								break;

							case StreamFormat.G726:
								waveFormatEx.wFormatTag = (Int16)DirectShowConstants.AUDIO_G726_FORMATTAG;
								break;
						}
				}

				return waveFormatEx;
			}
		}

        public override int VideoFrameRate
        {
            get
            {
                // Zero signals "unknown" to GetVideoTimestampByTime; the integer division
                // truncates, so 30000/1001 gives 29.
                if (videoStreamId == Int32.MinValue || videoStream.r_frame_rate.den <= 0)
                    return 0;

                return videoStream.r_frame_rate.num / videoStream.r_frame_rate.den;
            }
        }

		public override Int64 Duration
		{
			get
			{
				if (formatCtx_ptr == IntPtr.Zero)
					return 0;

				// AVFormatContext.duration is in AV_TIME_BASE units (microseconds); dividing by
				// 1000 yields milliseconds. It is read from the open-time snapshot.
				return formatCtx.duration / 1000;
			}
		}

        public override Int64 StreamPosition
        {
            get
            {
                Int64 position = -1;

                if (videoStream_ptr != IntPtr.Zero)
                {
                    // Re-marshals the native stream because the cached videoStream never updates
                    // cur_dts after open.
                    AVStream stream = (AVStream)Marshal.PtrToStructure(videoStream_ptr, typeof(AVStream));
                    position = stream.cur_dts;
                }

                return position;
            }

            set
            {
                // seek pointer operation
                if (value != -1)
                    try
                    {
                        // The value is a video-stream timestamp; -1 is ignored, and the seek's
                        // result code and any exception are discarded.
                        av_seek_frame(formatCtx_ptr, videoStreamId, value, AVSeek.ANY);
                    }
                    catch { }
            }
        }

        #endregion

        #region Constructors, Initialize_Connect, Open

        /// <summary>
        /// A default DateTime is DateTime.MinValue, which OpenFile replaces with the file's
        /// creation time.
        /// </summary>
        public FrameStreamFFmpeg(FileInfo fileInfo) : this(fileInfo, new DateTime()) { }

		/// <summary>
		/// Opens the file immediately; on any failure the partially built instance is disposed
		/// before the original exception is rethrown.
		/// </summary>
		public FrameStreamFFmpeg(FileInfo fileInfo, DateTime fileRegistrationTime)
		{
            try
			{
				firstFrameTime = fileRegistrationTime;

				this.fileInfo = fileInfo;
				FileName = fileInfo.Name;
				FileFullName = fileInfo.FullName;

				OpenFile();
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		public FrameStreamFFmpeg(String fileName) : this(fileName, new DateTime()) { }
		public FrameStreamFFmpeg(String fileName, DateTime fileRegistrationTime) : this(new FileInfo(fileName), fileRegistrationTime) { }

		public override void Open()
		{
			if (!isOpen)
				OpenFile();
		}
        /// <summary>
        /// 8 for .avi files and 0 otherwise; GetFrameStatistic adds it to index positions,
        /// including when matching key frames by position.
        /// </summary>
        int frameTagHeadLength = 0;
        /// <summary>
        /// готовит входной поток начина¤ с указанной позиции.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
		private void OpenFile()
		{
			if (isDisposed) return;
			// The second isDisposed check inside the lock covers a Dispose that ran between the
			// first check and taking the lock.
			lock (isDisposed)
			{
				if (isDisposed) return; //Ёкземпл¤р был высвобожден

				DateTime dt = DateTime.Now;

                switch (Path.GetExtension(fileInfo.Name).ToLower())
                {
                    case ".avi":
                        frameTagHeadLength = 8;
                        break;
                        
                    default:
                        break;
                }

				// FFmpeg must be initialised before av_open_input_file is called.
				FFmpeg52.Init();

                // Every failure path disposes before throwing.
                // HandleProcessCorruptedStateExceptions lets an AccessViolationException from
                // native code reach these handlers, where it is wrapped as
                // FFmpegInternalException.
                try
				{
					if (!ToolsClass.PathFileExists(FileFullName))
						throw new FileMissingException(fileInfo.FullName);

					// A non-zero result from av_open_input_file means the open failed.
					if (FFmpeg52.av_open_input_file(ref formatCtx_ptr, FileFullName, IntPtr.Zero, 0, IntPtr.Zero) != 0)
						throw new FileOpeningException(FileFullName);

					OperationStatistic.OpenStreamDuration = DateTime.Now - dt;
				}
				catch (ThreadAbortException exTA)
				{
					Dispose();
					throw exTA;
				}
				catch (FileOpeningException exFOE)
				{
					Dispose();
					throw exFOE;
				}
				catch (Exception e)
				{
					Dispose();

					Exception exFFI = e is AccessViolationException ? new FFmpegInternalException("AccessViolationException", e.Message) : e;
					throw new FileOpeningException(FileFullName, exFFI);
				}

				dt = DateTime.Now;
				try
				{
					// A negative result means stream parameters could not be read; the context is
					// marshalled only after this succeeds, so nb_streams and codec fields are
					// filled in.
					if (FFmpeg52.av_find_stream_info(formatCtx_ptr) < 0)
						throw new StreamInfoNotFoundException(FileFullName);

					formatCtx = (AVFormatContext)Marshal.PtrToStructure(formatCtx_ptr, typeof(AVFormatContext));

					// Each matching stream overwrites the previous one, so with several video or
					// audio streams the last one of each kind is used.
					for (int i = 0; i < (long)formatCtx.nb_streams; i++)
					{
						AVStream stream = (AVStream)Marshal.PtrToStructure(formatCtx.streams[i], typeof(AVStream));
						AVCodecContext codecCtx = (AVCodecContext)Marshal.PtrToStructure(stream.codec, typeof(AVCodecContext));

						if (codecCtx.codec_type == AVMediaType.AVMEDIA_TYPE_VIDEO) // если видеопоток
						{
							videoStreamId = i;
							videoStream_ptr = formatCtx.streams[i];
							videoStream = stream;

							videoCodecCtx = codecCtx;
							videoCodecCtx_ptr = stream.codec;

							// Rewinds the demuxer to timestamp 0 on the video stream after
							// probing; .ts files skip this.
							if (Path.GetExtension(fileInfo.Name).ToLower() != ".ts")
								av_seek_frame(formatCtx_ptr, videoStreamId, 0, 0);

							videoResolution = new VideoResolution(videoCodecCtx.width, videoCodecCtx.height);
							videoFormat = videoCodecCtx.codec_id.ToStreamFormat();

							// Extradata is copied into a managed array so it stays valid after the
							// native context is closed.
							if (codecCtx.extradata != IntPtr.Zero && codecCtx.extradata_size > 0)
							{
								videoCodecExtraData = new byte[codecCtx.extradata_size];
								Marshal.Copy(codecCtx.extradata, videoCodecExtraData, 0, codecCtx.extradata_size);
							}
						}
						else if (codecCtx.codec_type == AVMediaType.AVMEDIA_TYPE_AUDIO) // если аудиопоток
						{
							audioStreamId = i;
							audioStream_ptr = formatCtx.streams[i];
							audioStream = stream;

							audioCodecCtx = codecCtx;
							audioCodecCtx_ptr = stream.codec;

							audioFormat = codecCtx.codec_id.ToStreamFormat();

							if (codecCtx.extradata != IntPtr.Zero && codecCtx.extradata_size > 0)
							{
								audioCodecExtraData = new byte[codecCtx.extradata_size];
								Marshal.Copy(codecCtx.extradata, audioCodecExtraData, 0, codecCtx.extradata_size);
							}
						}
					}
				}
				catch (ThreadAbortException)
				{
					Dispose();
					throw;
				}
				catch (Exception e)
				{
					Dispose();

					Exception exFFI = e is AccessViolationException ? new FFmpegInternalException("AccessViolationException", e.Message) : e;
					throw new VideoStreamNotFoundException(FileFullName, exFFI);
				}
				// An MPEG-4 stream with no pixel format is given YUV420P, and the change is
				// written back to the native context, since the managed copy alone would not
				// affect FFmpeg.
				if (videoCodecCtx.pix_fmt == PixelFormat.PIX_FMT_NONE && videoCodecCtx.codec_id == CodecID.CODEC_ID_MPEG4)
				{
					videoCodecCtx.pix_fmt = PixelFormat.PIX_FMT_YUV420P;
					Marshal.StructureToPtr(videoCodecCtx, videoCodecCtx_ptr, false);
				}

                // количество индексных записей
                isIndexEntriesExists = videoStream.nb_index_entries > 0;
                if (isIndexEntriesExists)
				{
					// Walks the native AVIndexEntry array by advancing the pointer one marshalled
					// struct size per entry.
					IntPtr ptr = videoStream.index_entries;
					Type type = typeof(AVIndexEntry);
					int sizeOfAVIndexEntry = System.Runtime.InteropServices.Marshal.SizeOf(type);

					// сохран¤ем позиции кажного фрейма.
					if (videoStream.nb_index_entries > 0)
						videoFrameIndex.Capacity = videoStream.nb_index_entries;

					for (int i = 0; i < videoStream.nb_index_entries; i++)
					{
						AVIndexEntry entry = (AVIndexEntry)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, type);

						FrameIndexEntry indexEntry = new FrameIndexEntry(entry);

						// firstFramePosition is set only once, by the first entry, while it still
						// holds -1; the position lookups reject anything before it.
						if (firstFramePosition == -1)
							firstFramePosition = indexEntry.pos;

						videoFrameIndex.Add(indexEntry);

						if (indexEntry.type == FrameType.I_FRAME)
							keyFrameIndex.Add(indexEntry);

						ptr = ptr + sizeOfAVIndexEntry;
					}

					// Audio index entries are read only inside this branch, so audio gets an index
					// only when the video stream has one.
					if (audioStreamId != Int32.MinValue)
					{
						// сохран¤ем позиции кажного фрейма.
						if (audioStream.nb_index_entries > 0)
							audioFrameIndex.Capacity = audioStream.nb_index_entries;

						ptr = audioStream.index_entries;
						for (int i = 0; i < audioStream.nb_index_entries; i++)
						{
							AVIndexEntry entry = (AVIndexEntry)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, type);

							FrameIndexEntry indexEntry = new FrameIndexEntry(entry, FrameType.AUDIO_FRAME);
							audioFrameIndex.Add(indexEntry);

							ptr = ptr + sizeOfAVIndexEntry;
						}
					}
				}

				//Ќе удалось получить вермю первого фрейма
				if (firstFrameTime == DateTime.MinValue)
					//Берем врем¤ создани¤ файла
					firstFrameTime = fileInfo.CreationTime;

				if (videoStream.duration < 0)
					throw new GetVideoStreamDurationException(FileFullName);

				if (videoStreamId != Int32.MinValue)
					isVideoFirstDtsValid = videoStream.first_dts != Int64.MinValue;

				// Adding first_dts back cancels its subtraction in GetVideoTimeByTimestamp. With
				// time_base 1/90000, duration 900000 and first_dts 3000, the timestamp is 903000,
				// giving firstFrameTime plus 10000 ms.
				DateTime videoEndTime = videoStreamId != Int32.MinValue ? GetVideoTimeByTimestamp(videoStream.duration + (isVideoFirstDtsValid ? videoStream.first_dts : 0)) : DateTime.MinValue;

				if (audioStreamId != Int32.MinValue)
					isAudioFirstDtsValid = audioStream.first_dts != Int64.MinValue;

				// Audio contributes an end time only when its stream reports a positive duration.
				DateTime audioEndTime = audioStreamId != Int32.MinValue && audioStream.duration > 0 ? GetAudioTimeByTimestamp(audioStream.duration + (isAudioFirstDtsValid ? audioStream.first_dts : 0)) : DateTime.MinValue;

				// The stream ends at whichever of the two end times is later; a missing stream
				// contributes DateTime.MinValue.
				lastFrameTime = videoEndTime < audioEndTime ? audioEndTime : videoEndTime;

                // Allocated only after a successful open; the read loops depend on it being
                // non-zero.
                packet_ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AVPacket)));

                OperationStatistic.AnalizeMetadataDuration = DateTime.Now - dt;
				isOpen = true;
			}

			ParseFileName();
		}

		#endregion

		#region Get
		/// <summary>
		/// Returns the stream timestamp of a key frame near wantedTime, or -1. wantedTime is first
		/// converted to an estimated frame count from the frame rate.
		/// </summary>
		public override Int64 GetNearIntraPosition(DateTime wantedTime, PositionSeekType type)
		{
			if (isDisposed) return -1;
			lock (isDisposed)
			{
				if (isDisposed) return -1; //Ёкземпл¤р был высвобожден

				Int64 wantedTimestamp = GetVideoTimestampByTime(wantedTime);
				if (wantedTimestamp == -1)
					return -1;

				// Fallback when no key frames are known or the wanted point lies past the last
				// one. With a container index this returns -1. Otherwise SeekPosition scans
				// forward and registers key frames as it goes, so the last two entries of
				// keyFrameIndex bracket the wanted point.
				if (keyFrameIndex.Count == 0 || wantedTimestamp > keyFrameIndex.Last().timestamp)
				{
					//keyFrameIndex.Count == 0 -- когда keyFrameIndex не инициализировано, используем резервный алгоритм поиска intra - кадра.
					//wantedTimestamp > keyFrameIndex.Last().timestamp -- Ёкран занимает последний I-frame при его отсутствии в записи,
					//														замедл¤етс¤ картинка на экране, т.к. скачки на I-frame отсутвуют, а происходит только воспроизведение.

					if (isIndexEntriesExists)
						return -1;

					Int64 intraPosition = SeekPosition(wantedTime);
					switch (type)
					{
						case PositionSeekType.EARLIER:
							// EARLIER takes the key frame before the one SeekPosition stopped at;
							// NEAREST picks that earlier one only when wantedTimestamp is closer
							// to it than to the last.
							intraPosition = keyFrameIndex.Count > 1 ? keyFrameIndex[keyFrameIndex.Count - 2].timestamp : -1;
							break;

						case PositionSeekType.NEAREST:
							if (keyFrameIndex.Count > 1 && wantedTimestamp - keyFrameIndex[keyFrameIndex.Count - 2].timestamp < keyFrameIndex[keyFrameIndex.Count - 1].timestamp - wantedTimestamp)
								intraPosition = keyFrameIndex[keyFrameIndex.Count - 2].timestamp;
							break;
					}

					return intraPosition;
				}

				// func has complexity -- log(N)/log(2), where N -- size of array, in seek function.
				int b = -1;
				int e = keyFrameIndex.Count;
				int index = 0;
				while (true)
				{
					if ((e - b) <= 1)
						break;

					index = (b + e) >> 1;

					if (keyFrameIndex[index].timestamp == wantedTimestamp)
						break;

					if (keyFrameIndex[index].timestamp >= wantedTimestamp)
						e = index;
					if (keyFrameIndex[index].timestamp <= wantedTimestamp)
						b = index;
				}

				if (keyFrameIndex[index].timestamp == wantedTimestamp)
					return keyFrameIndex[index].timestamp;
				if (type == PositionSeekType.EARLIER)
					return b >= 0 ? keyFrameIndex[b].timestamp : -1;
				// e is in range here because targets past the last key frame were handled above; a
				// target before every entry ends with e = 0.
				return keyFrameIndex[e].timestamp;
			}
		}

        /// <summary>
        /// Seeks the chosen stream to timestamp 0, with AUDIO_FRAME choosing audio and every other
        /// type choosing video. It drops queued packets from the old position and then reads the
        /// next frame outside this lock.
        /// </summary>
        public override bool GetFirstFrame(RawFrame frame, FrameType type)
		{
			if (isDisposed) return false;
			lock (isDisposed)
			{
				if (isDisposed) return false; //Ёкземпл¤р был высвобожден

				switch (type)
				{
                    case FrameType.AUDIO_FRAME:
						if (audioStreamId == Int32.MinValue || FFmpeg52.av_seek_frame(formatCtx_ptr, audioStreamId, 0, AVSeek.ANY) < 0)
							return false;
						break;

					default:
						if (videoStreamId == Int32.MinValue || FFmpeg52.av_seek_frame(formatCtx_ptr, videoStreamId, 0, AVSeek.ANY) < 0)
							return false;
						break;
				}

				ClearTemporarilyStoredPackets();
			}

			return GetNextFrame(frame, type);
		}

        public override bool GetNextFrame(RawFrame frame, FrameType type)
		{
			Int32 streamId = -1;

			switch (type)
			{
                case FrameType.VIDEO_FRAME:
                case FrameType.I_FRAME:
                case FrameType.P_FRAME:
					if (videoStreamId == Int32.MinValue)
						return false;
					streamId = videoStreamId;
					break;

                case FrameType.AUDIO_FRAME:
					if (audioStreamId == Int32.MinValue)
						return false;
					streamId = audioStreamId;
					break;
			}

			//Ёкземпл¤р был высвобожден
			if (isDisposed) return false;
			lock (isDisposed)
			{
				if (isDisposed) return false; //Ёкземпл¤р был высвобожден

				FrameType frameType = FrameType.UNDEFINED;
				DateTime timeStamp = DateTime.MinValue;
				Boolean isFrameRead = false;

				#region read frame
				try
				{
					// Reads stop once a frame is returned directly or once both queues hold a
					// packet, at which point the earlier queued packet is chosen below.
					while (!isFrameRead &&
						(videoTemporarilyStoredPackets.Count == 0 || audioTemporarilyStoredPackets.Count == 0) &&
						av_read_frame(formatCtx_ptr, packet_ptr) >= 0)
						try
						{
							AVPacket packet = (AVPacket)Marshal.PtrToStructure(packet_ptr, typeof(AVPacket));

							// Packets of other streams are skipped; the finally clause still frees
							// them.
							if (streamId != -1 && packet.stream_index != streamId)
								continue;

							Int64 tmpStamp;

							GetFrameAttribute(packet, out frameType, out timeStamp, out tmpStamp);

							// With a specific stream requested, or only one stream in the file, no
							// ordering is needed and the packet is returned at once.
							if (streamId != -1 || audioStreamId == Int32.MinValue || videoStreamId == Int32.MinValue)
							{
								frame.Fill(packet.data, packet.size, frameType, timeStamp, this);
                                // The cast keeps only the low 32 bits of the stream timestamp in
                                // the default unchecked context.
                                frame.TimeStamp = (UInt32)tmpStamp;
								isFrameRead = true;
								break;
							}

							// The packet bytes are copied into an owned buffer because
							// av_free_packet in the finally clause releases the packet's data.
							Package package = new Package() { FrameType = frameType, FrameTime = timeStamp, Timestamp = tmpStamp };
							package.FillContent(packet.data, packet.size);

							if (packet.stream_index == videoStreamId)
								videoTemporarilyStoredPackets.Add(package);
							else
								audioTemporarilyStoredPackets.Add(package);
						}
						finally
						{
							// Runs after every packet, including those left by continue or break,
							// so the shared buffer is free for the next av_read_frame.
							try
							{
								FFmpeg52.av_free_packet(packet_ptr);
							}
							catch { }
						}

					if (!isFrameRead)
					{
						Package firstPackage = null;
						// The earliest FrameTime wins, and a tie goes to the video packet.
						if (videoTemporarilyStoredPackets.Count > 0 && audioTemporarilyStoredPackets.Count > 0)
						{
							if (videoTemporarilyStoredPackets[0].FrameTime <= audioTemporarilyStoredPackets[0].FrameTime)
							{
								firstPackage = videoTemporarilyStoredPackets[0];
								videoTemporarilyStoredPackets.Remove(firstPackage);
							}
							else
							{
								firstPackage = audioTemporarilyStoredPackets[0];
								audioTemporarilyStoredPackets.Remove(firstPackage);
							}
						}
						else if (videoTemporarilyStoredPackets.Count > 0)
						{
							firstPackage = videoTemporarilyStoredPackets[0];
							videoTemporarilyStoredPackets.Remove(firstPackage);
						}
						else if (audioTemporarilyStoredPackets.Count > 0)
						{
							firstPackage = audioTemporarilyStoredPackets[0];
							audioTemporarilyStoredPackets.Remove(firstPackage);
						}
						if (firstPackage != null)
						{
							try
							{
								frame.Fill(firstPackage.ContentPtr, firstPackage.ContentLength, firstPackage.FrameType, firstPackage.FrameTime, this);
								frame.TimeStamp = (UInt32)firstPackage.Timestamp;
								isFrameRead = true;
							}
							finally
							{
								// The package's unmanaged buffer is freed right after Fill
								// returns.
								firstPackage.Dispose();
							}
						}
					}

					// streamTime takes timeStamp, which is the time of the last packet examined by
					// the read loop.
					if (isFrameRead && frame.IsVideo)
						streamTime = timeStamp;
				}
				catch (Exception e)
				{
					// Read errors are published rather than thrown, so callers see false unless a
					// frame had already been filled.
					ExceptionManager.Publish(new ReadingNextFrameException(IP, FileFullName, e));
				}
				#endregion

				return isFrameRead;
			}
		}

		public override Boolean GetFrame(Int64 position, RawFrame frame)
		{
			if (isDisposed) return false;
			lock (isDisposed)
			{
				if (isDisposed) return false; //Ёкземпл¤р был высвобожден

				// position is a video-stream timestamp. AVSeek.ANY allows landing on a non-key
				// frame, and queued packets from before the seek are discarded.
				Int32 ret = FFmpeg52.av_seek_frame(formatCtx_ptr, videoStreamId, position, AVSeek.ANY);
				if (ret < 0)
					return false;

				ClearTemporarilyStoredPackets();

				return GetNextFrame(frame, FrameType.VIDEO_FRAME);
			}
		}
		#endregion

		#region SeekPosition
		/// <summary>
		/// гЋента¤. ≈сли поток не содержит индекса, то он создаетс¤.
		/// </summary>
		private Int64 SeekPosition(DateTime wantedTime)
		{
			if (isDisposed)
				return -1;
			lock (isDisposed)
			{
				if (isDisposed)
					return -1; //Ёкземпл¤р был высвобожден

				Int64 resultDts = -1;

				Int64 videoDts = -1, audioDts = -1;

				try
				{
					{
						// Saves the current packet dts of the video stream, or of the audio stream
						// when there is no video, so the finally clause can restore the read
						// point.
						if (videoStream_ptr != IntPtr.Zero)
						{
							AVStream stream = (AVStream)Marshal.PtrToStructure(videoStream_ptr, typeof(AVStream));
							videoDts = stream.cur_pkt.dts;
						}
						else if (audioStream_ptr != IntPtr.Zero)
						{
							AVStream stream = (AVStream)Marshal.PtrToStructure(audioStream_ptr, typeof(AVStream));
							audioDts = stream.cur_pkt.dts;
						}

						while (av_read_frame(formatCtx_ptr, packet_ptr) >= 0)
						{
							try
							{
								AVPacket packet = (AVPacket)Marshal.PtrToStructure(packet_ptr, typeof(AVPacket));

								if (packet.stream_index == videoStreamId)
								{
									Int64 timestamp = packet.dts < 0 ? packet.pts : packet.dts;

									// Bit 1 of the packet flags is FFmpeg's key-frame flag.
									if ((packet.flags & 1) == 1) //I-frame
									{
										RegFramePosition(FrameType.I_FRAME, timestamp, packet.pos, packet.size);

										DateTime frameTime = GetVideoTimeByTimestamp(timestamp);
										if (frameTime >= wantedTime)
										{
											resultDts = packet.dts;
											break;
										}
									}
								}
							}
							finally
							{
								av_free_packet(packet_ptr);
							}
						}
					}
				}
				catch (Exception e)
				{
					ExceptionManager.Publish(new ReadingNextFrameException(IP, FileFullName, e));
				}
				finally
				{
					// Restores the saved read point even when the scan failed or ran to the end of
					// the file.
					if (videoDts > -1)
						av_seek_frame(formatCtx_ptr, videoStreamId, videoDts, AVSeek.ANY);
					else if (audioDts > -1)
						av_seek_frame(formatCtx_ptr, audioStreamId, audioDts, AVSeek.ANY);
				}


				return resultDts;
			}
		}

        #region GetFrameStatistic
        /// <summary>
        /// Built on the first call and cached in frameStatistic. Index entries come first, marked
        /// with stream number 0 for video and 1 for audio, and their positions are offset by
        /// frameTagHeadLength. Packets read from near the end of the index onward then update
        /// matching items or are appended, and the read position is restored at the end.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
		public override List<FrameStatisticItem> GetFrameStatistic()
		{
			if (frameStatistic == null)
			{
				DateTime dt = DateTime.Now;
				frameStatistic = new List<FrameStatisticItem>();

				if (frameStatistic.Capacity < frameStatistic.Count + videoFrameIndex.Count)
					frameStatistic.Capacity = frameStatistic.Count + videoFrameIndex.Count;

                foreach (FrameIndexEntry indexEntry in videoFrameIndex)
                    frameStatistic.Add(new FrameStatisticItem(indexEntry.type, GetVideoTimeByTimestamp(indexEntry.timestamp), (int)(indexEntry.pos + frameTagHeadLength), indexEntry.size, 0, fileInfo.Name));

                // Timestamp of the second-to-last video index entry, or 0 with fewer than two
                // entries; the packet scan starts from there.
                Int64 lastKeyFrameTimestampV = videoFrameIndex.Count > 1 ? videoFrameIndex[videoFrameIndex.Count - 2].timestamp : 0;

                if (frameStatistic.Capacity < frameStatistic.Count + audioFrameIndex.Count)
                    frameStatistic.Capacity = frameStatistic.Count + audioFrameIndex.Count;

                foreach (FrameIndexEntry indexEntry in audioFrameIndex)
                    frameStatistic.Add(new FrameStatisticItem(indexEntry.type, GetAudioTimeByTimestamp(indexEntry.timestamp), (int)(indexEntry.pos + frameTagHeadLength), indexEntry.size, 1, fileInfo.Name));

				lock (isDisposed)
				{
					if (!isDisposed)
					{
						FrameType frameType = FrameType.UNDEFINED;
						DateTime frameTime = DateTime.MinValue;

						Int64 currentVideoPosition = -1;
						Int64 currentVideoTimestamp = -1;
						Int64 currentAudioPosition = -1;
						Int64 currentAudioTimestamp = -1;
						Int64 tmpStamp = 0;
						try
						{
							//Index part
							if (videoStream_ptr != IntPtr.Zero)
							{ //! Store old time stamp
								AVStream stream = (AVStream)Marshal.PtrToStructure(videoStream_ptr, typeof(AVStream));
								// The saved position is the byte just past the last packet read,
								// which the finally clause maps back to the nearest index entry.
								currentVideoPosition = stream.cur_pkt.pos + stream.cur_pkt.size;
								currentVideoTimestamp = stream.cur_dts;

								if (lastKeyFrameTimestampV != -1 && videoFrameIndex.Count > 0)
								{
									//Move to key frame after index part parsing
									FFmpeg52.av_seek_frame(formatCtx_ptr, videoStreamId, lastKeyFrameTimestampV, AVSeek.ANY);
								}
							}
							else if (audioStream_ptr != IntPtr.Zero)
							{ //! Store old position
								AVStream stream = (AVStream)Marshal.PtrToStructure(audioStream_ptr, typeof(AVStream));
								currentAudioPosition = stream.cur_pkt.pos + stream.cur_pkt.size;
								currentAudioTimestamp = stream.cur_dts;
							}

							//Non-index part
							while (av_read_frame(formatCtx_ptr, packet_ptr) >= 0)
								try
								{
									AVPacket packet = (AVPacket)Marshal.PtrToStructure(packet_ptr, typeof(AVPacket));
									GetFrameAttribute(packet, out frameType, out frameTime, out tmpStamp);

									FrameStatisticItem newItem = new FrameStatisticItem(frameType, frameTime, (int)packet.pos, packet.size, 0, fileInfo.Name);

									// Items are matched by stream position. A re-read packet
									// refreshes the last matching item's time, and a changed frame
									// type updates that item.
									var search_existing = frameStatistic.Where(si => si.streamPosition == newItem.streamPosition);
									if (search_existing.Count() == 0)
										frameStatistic.Add(newItem);
									else
									{
										FrameStatisticItem existsItem = search_existing.Last();
										existsItem.frameTime = frameTime;
										if (existsItem.type != newItem.type)
										{
											// FirstOrDefault on this struct yields a default entry
											// with pos 0 when nothing matches, so the pos > 0 test
											// removes only real key-frame entries.
											FrameIndexEntry indexEntry = keyFrameIndex.FirstOrDefault(kf => kf.pos + frameTagHeadLength == existsItem.streamPosition);
											if (indexEntry.pos > 0)
												keyFrameIndex.Remove(indexEntry);

											existsItem.type = newItem.type;
										}
									}
								}
								finally
								{
									FFmpeg52.av_free_packet(packet_ptr);
								}
						}
						catch (Exception e)
						{
							ExceptionManager.Publish(new ReadingNextFrameException(IP, FileFullName, e));
						}
						finally
						{
							// Seeks back to the timestamp of the index entry nearest the saved
							// position, or to the saved dts when that lookup gives -1.
							if (currentVideoTimestamp > -1 || currentVideoPosition != -1)
							{
								//Back to stored position - need to back to a key frame.
								Int64 v_ts = currentVideoPosition != -1 ? GetVideoTimestampByPosition(currentVideoPosition, out frameType) : -1;
								FFmpeg52.av_seek_frame(formatCtx_ptr, videoStreamId, v_ts != -1 ? v_ts : currentVideoTimestamp, AVSeek.ANY);
							}
							else if (currentAudioTimestamp > -1 || currentAudioPosition != -1)
							{
								//Back to stored position - need to back to a key frame.
								Int64 a_ts = currentAudioPosition != -1 ? GetAudioTimestampByPosition(currentAudioPosition) : -1;
								FFmpeg52.av_seek_frame(formatCtx_ptr, audioStreamId, a_ts != -1 ? a_ts : currentAudioTimestamp, AVSeek.ANY);
							}
						}
					}
				}

				OperationStatistic.CreateFrameStatisticDuration = DateTime.Now - dt;
			}

			return frameStatistic;
		}
		#endregion

		#endregion

        #region Supservice functions
        /// <summary>
        /// Takes dts as the timestamp, falling back to pts when dts is negative, which includes the
        /// no-value marker. Video packets within the indexed range take their type and time from
        /// the nearest index entry. Packets beyond it use the key flag, and each I-frame found
        /// there is registered in keyFrameIndex.
        /// </summary>
        private void GetFrameAttribute(AVPacket packet, out FrameType frameType, out DateTime frameTime, out Int64 timestamp)
		{
			timestamp = packet.dts < 0 ? packet.pts : packet.dts;

			frameType = FrameType.UNDEFINED;
			frameTime = DateTime.MinValue;

			if (packet.stream_index == audioStreamId)
			{
                frameType = FrameType.AUDIO_FRAME;

				if (frameTime == DateTime.MinValue)
					frameTime = GetAudioTimeByTimestamp(timestamp);
			}
			else
				if (isIndexEntriesExists && packet.pos <= videoFrameIndex.Last().pos)
					frameTime = GetVideoTimeByPosition(packet.pos, out frameType);
				else
				{
					frameType = (packet.flags & 1) == 1 ? FrameType.I_FRAME : FrameType.P_FRAME;

					if (frameType == FrameType.I_FRAME)
						RegFramePosition(FrameType.I_FRAME, timestamp, packet.pos, packet.size);

					frameTime = GetVideoTimeByTimestamp(timestamp);
				}
		}

		/// <summary>
		/// Subtracts first_dts only when it is valid and not after the timestamp, then scales by
		/// time_base to milliseconds. With time_base 1/90000, timestamp 183000 and first_dts 3000,
		/// the result is firstFrameTime plus 2000 ms.
		/// </summary>
		private DateTime GetVideoTimeByTimestamp(Int64 timestamp)
		{
			if (videoStreamId == Int32.MinValue || timestamp < 0)
				return DateTime.MinValue;

			Int64 tmpTime = timestamp - (isVideoFirstDtsValid && videoStream.first_dts <= timestamp ? videoStream.first_dts : 0);
			return firstFrameTime.AddMilliseconds(tmpTime * 1000.0 * videoStream.time_base.num / videoStream.time_base.den);
		}

        private DateTime GetVideoTimeByPosition(Int64 position, out FrameType frameType)
		{
			long timestamp = GetVideoTimestampByPosition(position, out frameType);

			if (timestamp == -1)
				return DateTime.MinValue;

			return GetVideoTimeByTimestamp(timestamp);
		}

        /// <summary>
        /// Returns the timestamp and type of the index entry closest to position. It gives -1 and
        /// UNDEFINED without video, with an empty index or before the first indexed position. For
        /// positions [100, 200, 300] and 240 the search stops at index 2 (distance 60); index 1 is
        /// closer (40) and is chosen, and on equal distances the lower entry wins.
        /// </summary>
        private Int64 GetVideoTimestampByPosition(Int64 position, out FrameType frameType)
		{
			if (videoStreamId == Int32.MinValue || position < firstFramePosition || videoFrameIndex.Count == 0)
			{
				frameType = FrameType.UNDEFINED;
				return -1;
			}

			// func has complexity -- log(N)/log(2), where N -- size of array, in seek function.
			int b = -1;
			int e = videoFrameIndex.Count;
			int index = 0;

			while (true)
			{
				if ((e - b) <= 1)
					break;

				index = (b + e) >> 1;

				if (videoFrameIndex[index].pos == position)
					break;

				if (videoFrameIndex[index].pos >= position)
					e = index;
				else if (videoFrameIndex[index].pos <= position)
					b = index;
			}

			long canDiff = Math.Abs(videoFrameIndex[index].pos - position);

			if (index > 0 && Math.Abs(videoFrameIndex[index - 1].pos - position) <= canDiff)
				index--;
			else if (index < (videoFrameIndex.Count - 1) && Math.Abs(videoFrameIndex[index + 1].pos - position) < canDiff)
				index++;

			frameType = videoFrameIndex[index].type;
			return videoFrameIndex[index].timestamp;
		}

		/// <summary>
		/// Yields elapsed frames rather than a stream timestamp: 2 s after firstFrameTime at 25 fps
		/// gives 2000 / 40 = 50. Times before firstFrameTime clamp to 0.
		/// </summary>
		private Int64 GetVideoTimestampByTime(DateTime time)
		{
			if (VideoFrameRate == 0)
				return -1;

			DateTime wantedTime = time < firstFrameTime ? firstFrameTime : time;

			return (Int64)((wantedTime - firstFrameTime).TotalMilliseconds / (1000 / (double)VideoFrameRate));
		}

		private DateTime GetAudioTimeByPosition(Int64 position)
		{
			long timestamp = GetAudioTimestampByPosition(position);
			if (timestamp == -1)
				return DateTime.MinValue;

			return GetAudioTimeByTimestamp(timestamp);
		}

		/// <summary>
		/// Same closest-entry search as the video version, but over audioFrameIndex. The lower
		/// bound is firstFramePosition, taken from the video index.
		/// </summary>
		private Int64 GetAudioTimestampByPosition(Int64 position)
		{
			if (audioStreamId == Int32.MinValue || position < firstFramePosition || audioFrameIndex.Count == 0)
				return -1;

			// func has complexity -- log(N)/log(2), where N -- size of array, in seek function.
			int b = -1;
			int e = audioFrameIndex.Count;
			int index = 0;

			while (true)
			{
				if ((e - b) <= 1)
					break;

				index = (b + e) >> 1;

				if (audioFrameIndex[index].pos == position)
					break;

				if (audioFrameIndex[index].pos >= position)
					e = index;
				else if (audioFrameIndex[index].pos <= position)
					b = index;
			}

			long canDiff = Math.Abs(audioFrameIndex[index].pos - position);

			if (index > 0 && Math.Abs(audioFrameIndex[index - 1].pos - position) <= canDiff)
				index--;
			else if (index < (audioFrameIndex.Count - 1) && Math.Abs(audioFrameIndex[index + 1].pos - position) < canDiff)
				index++;

			return audioFrameIndex[index].timestamp;
		}

		/// <summary>
		/// Unlike the video conversion, this has no negative-timestamp check. av_rescale_q converts
		/// to microseconds before division to milliseconds: with time_base 1/8000, 16000 ticks give
		/// 2,000,000 µs, which is 2000 ms.
		/// </summary>
		private DateTime GetAudioTimeByTimestamp(Int64 timestamp)
		{
			if (audioStreamId == Int32.MinValue)
				return DateTime.MinValue;

			Int64 tmpTime = timestamp - (isAudioFirstDtsValid && audioStream.first_dts <= timestamp ? audioStream.first_dts : 0);

            return firstFrameTime.AddMilliseconds(FFmpeg52.av_rescale_q(tmpTime, audioStream.time_base, constTimeBase) / 1000);
		}

		/// <summary>
		/// Appends only entries positioned past the last known key frame, keeping keyFrameIndex
		/// sorted by position; repeated or earlier positions are ignored.
		/// </summary>
		protected void RegFramePosition(FrameType type, Int64 timestamp, Int64 position, Int32 size)
		{
			if (keyFrameIndex.Count == 0 || position > keyFrameIndex.Last().pos)
			{
				DateTime tmpTime = GetVideoTimeByTimestamp(timestamp);

				FrameIndexEntry indexEntry = new FrameIndexEntry(new AVIndexEntry() { pos = position, timestamp = timestamp });
				indexEntry.size = size;
				indexEntry.type = type;

				keyFrameIndex.Add(indexEntry);
			}
		}

		#region Implement ICloneable and copy constructor
		/// <summary>
		/// The clone opens the same file with its own FFmpeg context and indexes, then receives a
		/// copy of any key frames this instance has discovered.
		/// </summary>
		public override object Clone()
		{
			FrameStreamFFmpeg newFrameStream = new FrameStreamFFmpeg(new FileInfo(fileInfo.FullName), firstFrameTime);
			CopyTo(newFrameStream);
			return newFrameStream;
		}

		protected override void CopyTo(FrameStream frameStream)
		{
			base.CopyTo(frameStream);
			FrameStreamFFmpeg frameStreamFFmpeg = frameStream as FrameStreamFFmpeg;

			if (frameStreamFFmpeg != null && keyFrameIndex != null && keyFrameIndex.Count > 0)
				frameStreamFFmpeg.keyFrameIndex = new List<FrameIndexEntry>(keyFrameIndex);
		}
		#endregion

		/// <summary>
		/// Frees each queued package's unmanaged buffer and empties both queues. The seeking
		/// methods call it so packets from the old read point are never returned.
		/// </summary>
		private void ClearTemporarilyStoredPackets()
		{
			if (videoTemporarilyStoredPackets.Count > 0)
				Parallel.ForEach(videoTemporarilyStoredPackets, packet => packet.Dispose());
			videoTemporarilyStoredPackets.Clear();

			if (audioTemporarilyStoredPackets.Count > 0)
				Parallel.ForEach(audioTemporarilyStoredPackets, packet => packet.Dispose());
			audioTemporarilyStoredPackets.Clear();
		}
        #endregion

        /// <summary>
        /// Managed copy of one AVIndexEntry. flag_size packs the flags in its low 2 bits and the
        /// size above them, so 4097 gives size 1024 and flags 1, which is an I-frame. A frameType
        /// argument other than UNDEFINED overrides the type taken from the flags.
        /// </summary>
        public struct FrameIndexEntry
        {
            private int flags;
            public long pos;
            public int size;
            public long timestamp;
            public FrameType type;

            public FrameIndexEntry(AVIndexEntry index_entry, FrameType frameType = FrameType.UNDEFINED)
            {
                pos = index_entry.pos;
                timestamp = index_entry.timestamp;

                size = index_entry.flag_size >> 2;
                flags = index_entry.flag_size & 3;

                type = frameType != FrameType.UNDEFINED ? frameType : ((flags & 1) == 1 ? FrameType.I_FRAME : FrameType.P_FRAME);
            }
        };

        #region Package
        /// <summary>
        /// Owns one unmanaged copy of a packet's data. FillContent reuses the buffer when it is
        /// large enough: filling 1000 bytes into a 4096-byte buffer reuses it, while filling 5000
        /// frees it and allocates 5000.
        /// </summary>
        class Package : IDisposable
		{
			public IntPtr ContentPtr = IntPtr.Zero;
			public Int32 ContentLength;
			int contentMaxLength;

			public void FillContent(IntPtr ptr, Int32 length)
			{
				if (contentMaxLength < length)
				{
					if (ContentPtr != IntPtr.Zero)
						try
						{
							Marshal.FreeHGlobal(ContentPtr);
						}
						finally
						{
							ContentPtr = IntPtr.Zero;
						}

					contentMaxLength = length;
					ContentPtr = Marshal.AllocHGlobal(contentMaxLength);
				}

				ContentLength = length;
				unsafe { Buffer.MemoryCopy((void*)ptr, (void*)ContentPtr, ContentLength, ContentLength); }
			}

			public FrameType FrameType;
			public DateTime FrameTime;
			public Int64 Timestamp;

			public void Dispose()
			{
				if (ContentPtr != IntPtr.Zero)
					try
					{
						Marshal.FreeHGlobal(ContentPtr);
					}
					catch { }
					finally
					{
						ContentPtr = IntPtr.Zero;
					}
			}
		}
		#endregion

		/// <summary>
		/// Returns at once if already disposed. It closes the FFmpeg input, ignoring
		/// ThreadAbortException and publishing other errors, then frees the packet buffer and any
		/// queued packets; each pointer is zeroed even when freeing fails.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		public override void Dispose()
		{
			if (isDisposed) return;
			base.Dispose();

			if (formatCtx_ptr != IntPtr.Zero)
				try
				{
                    av_close_input_file(formatCtx_ptr);
				}
				catch (ThreadAbortException) { }
				catch (Exception e)
				{
					Exception exFFI = e is AccessViolationException ? new FFmpegInternalException("AccessViolationException", e.Message) : e;
					ExceptionManager.Publish(new FrameStreamDisposeException("FrameStreamFFmpeg", fileInfo.Name, exFFI));
				}
				finally
				{
					formatCtx_ptr = IntPtr.Zero;
				}

			if (packet_ptr != IntPtr.Zero)
				try
				{
					Marshal.FreeHGlobal(packet_ptr);
				}
				catch { }
				finally
				{
					packet_ptr = IntPtr.Zero;
				}

			ClearTemporarilyStoredPackets();
		}
	}
}
