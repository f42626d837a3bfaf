using System;
using Peldatro.CameraStream;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using VideoSource;
using System.Collections.Generic;
using DirectShowLib;
using Peldatro.DirectShowFilterInterfaces;

namespace Peldatro.RecordFileStream
{
	/// <summary>
	/// Содержит 1 фрейм FLV файла
	/// </summary>
	public class FLVFrame : RawFrame
	{
		/// <summary>
		/// Length in bytes of the big-endian size prefix written before each NAL unit when H.264
		/// data is converted to AVC format.
		/// </summary>
		private static int h264NalSizeFieldLength = 4;

		private FLV_FRAME_HEAD tag;
		private static byte[] avcVideoPacketHead = CreateAVCVideoPacketHead(FrameType.INTRA_VIDEO_FRAME);

		// Первый байт данных
		private byte tag_data;

		/// <summary>
		/// Тип Y_Frame
		/// </summary>
		public override FrameType Type
		{
			get
			{
				// A type set by Fill takes precedence, and only an unset type is derived from the
				// tag and the first data byte.
				if (type == FrameType.NONE)
				{
					if (tag != null)
					{
						if (tag.IsAudio)
							return FrameType.AUDIO_FRAME;

						if (tag.IsVideo)
						{
							// The upper nibble of the first data byte is the FLV video frame type,
							// where 1 marks a key frame and any other value is treated as an inter
							// frame.
							if ((tag_data >> 4) == 1)
								return FrameType.INTRA_VIDEO_FRAME;

							return FrameType.INTER_VIDEO_FRAME;
						}
						return FrameType.NONE;
					}
					return FrameType.NONE;
				}
				return type;
			}
		}

		/// <summary>
		/// Длина <see cref="Content"/>
		/// </summary>
		public override int Frame_Length
		{
			get
			{
				// For H.264 with a known length the stored length is used. Otherwise the first
				// data byte is subtracted from DataSize, and for AAC the packet type byte is
				// subtracted too. For example, DataSize 101 gives 100 for MP3 and 99 for AAC.
				if (IsVideo == false || videoFormat != StreamFormat.H264 || length <= 0)
					return tag == null ? 0 : tag.DataSize - (IsAudio && audioFormat == StreamFormat.AAC ? 2 : 1);
				return length;
			}
		}

		public int Data_Size
		{
			get { return tag == null ? 0 : tag.DataSize; }
		}

		/// <summary>
		/// 0 = 5.5 kHz, 1 = 11 kHz, 2 = 22 kHz, 3 = 44 kHz
		/// </summary>
		public int SoundRate
		{
			// Bits 2 to 3 of the first data byte give the sound rate index, from 0 to 3.
			get { return tag == null || tag.IsAudio == false ? 0 : (tag_data & 0x0F) >> 2; }
		}

		/// <summary>
		/// 0 = 8 bits, 1 = 16 bits
		/// </summary>
		public int SoundSize
		{
			get { return tag == null || tag.IsAudio == false ? 0 : (tag_data & 0x02) >> 1; }
		}

		/// <summary>
		/// 0 = Mono sound, 1 = Stereo sound
		/// </summary>
		public int SoundType
		{
			get { return tag == null || tag.IsAudio == false ? 0 : tag_data & 0x01; }
		}

		public int VideoFrameType
		{
			get { return tag == null || tag.IsVideo == false ? 0 : tag_data >> 4; }
		}

		/// <summary>
		/// Форматы звука <see cref="DirectShowConstants"/>
		/// </summary>
		public override WaveFormatEx WaveFormat
		{
			get
			{
				if (waveFormat == null)
				{
					waveFormat = new WaveFormatEx();
					waveFormat.wBitsPerSample = (short) (8*(SoundSize + 1));
					waveFormat.nChannels = (short) (SoundType + 1);
					// Each step of the rate index doubles the rate, starting from 44100/8. For
					// example, index 3 gives 44100*8/8 = 44100 Hz and index 2 gives 22050 Hz.
					waveFormat.nSamplesPerSec = 44100*(1 << SoundRate)/8;
					// Сколько байт на выборку всех каналов
					waveFormat.nBlockAlign = (short) (Math.Ceiling(waveFormat.wBitsPerSample/8d)*waveFormat.nChannels);
					switch (AudioFormat)
					{
						case StreamFormat.PCMA:
							waveFormat.wFormatTag = (short) DirectShowConstants.AUDIO_ALAW_FORMATTAG;
							break;
						case StreamFormat.PCMU:
							waveFormat.wFormatTag = (short) DirectShowConstants.AUDIO_ULAW_FORMATTAG;
							break;
						case StreamFormat.G726:
							waveFormat.wFormatTag = (short) DirectShowConstants.AUDIO_G726_FORMATTAG;
							break;
						case StreamFormat.MP3:
							waveFormat.wFormatTag = (short) DirectShowConstants.AUDIO_MP3_FORMATTAG;
							break;
						case StreamFormat.AAC:
							waveFormat.wFormatTag = (short) DirectShowConstants.AUDIO_AAC_FORMATTAG;
							break;
					}
				}
				return waveFormat;
			}
		}

		public int Timestamp
		{
			get { return tag == null ? 0 : tag.Timestamp; }
		}

		public byte Data_Type
		{
			get { return tag == null ? (byte) 0 : (byte) tag.TagType; }
		}

		/// <summary>
		/// Длина предыдущего <see cref="FLVFrame"/>
		/// </summary>
		public int PreviousTagSize
		{
			get { return tag == null ? 0 : tag.PreviousTagSize; }
			set { if (tag != null) tag.PreviousTagSize = value; }
		}

		/// <summary>
		/// Длина фрейма, включая заголовок
		/// </summary>
		public int TotalLength
		{
			// This counts the first data byte, plus the 15-byte stored head (4 bytes of previous
			// tag size and the 11-byte tag), plus the payload.
			get { return 1 + (tag == null ? 0 : tag.StoredFrameHead.Length) + Frame_Length; }
		}

		/// <summary>
		/// Заполнить <see cref="RawFrame"/> значениями заголовка фрейма (без значений полей буфера кадра)
		/// </summary>
		/// <param name="tag">Заголовок фрейма</param>
		/// <param name="frameStream">В нём определены некоторые свойства фрейма, например, <see cref="IP"/></param>
		/// <param name="streamPosition">Позиция фрейма в файле</param>
		public void FillHead(FLV_FRAME_HEAD tag, FrameStreamFLV frameStream, long streamPosition)
		{
			this.tag = tag;
			this.streamPosition = streamPosition;

			if (frameStream != null)
			{
				fileFullName = frameStream.FileFullName;
				ip = frameStream.IP;
				channel = frameStream.Channel;
				deviceName = frameStream.DeviceName;
				resolution = frameStream.Resolution;
				waveFormat = frameStream.WaveFormat;
				// The frame time is the stream's first frame time shifted by the tag timestamp in
				// milliseconds.
				frameTime = frameStream.FirstFrameTime.AddMilliseconds(tag == null ? 0 : tag.Timestamp);
				audioCodecExtraData = frameStream.AudioCodecExtraData;
			}
		}

		/// <summary>
		/// Заполняет фрейм данными
		/// </summary>
		/// <param name="streamID">ID потока, в котором находится этот FLV Frame</param>
		/// <param name="previousTagSize">Длина предыдущего <see cref="FLVFrame"/></param>
		/// <param name="frameType">Тип фрейма</param>
		/// <param name="format">Формат данных</param>
		/// <param name="timestamp">Флэш стрим</param>
		/// <param name="timestampExtended">Флэш стрим</param>
		/// <param name="content">Данные кадра</param>
		/// <param name="frameTime">Время фрейма</param>
		public void Fill(int streamID, int previousTagSize, FrameType frameType,
			StreamFormat format,
			int timestamp, int timestampExtended, byte[] content, DateTime frameTime)
		{
			Fill(streamID, previousTagSize, frameType, format, timestamp, timestampExtended, content, frameTime, 0, content.Length, content.Length);
		}

		/// <summary>
		/// Заполняет фрейм данными
		/// </summary>
		/// <param name="streamID">ID потока, в котором находится этот FLV Frame</param>
		/// <param name="previousTagSize">Длина предыдущего <see cref="FLVFrame"/></param>
		/// <param name="frameType">Тип фрейма</param>
		/// <param name="format">Формат данных</param>
		/// <param name="timestamp">Флэш стрим</param>
		/// <param name="timestampExtended">Флэш стрим</param>
		/// <param name="content">Данные кадра</param>
		/// <param name="frameTime">Время фрейма</param>
		/// <param name="offset">Начальная позиция в <paramref name="content"/></param>
		/// <param name="contentLength">Длина <paramref name="content"/></param>
		public void Fill(int streamID,
			int previousTagSize, FrameType frameType, StreamFormat format, int timestamp,
			int timestampExtended, byte[] content, DateTime frameTime, int offset, int contentLength)
		{
			Fill(streamID, previousTagSize, frameType, format, timestamp,
				timestampExtended, content, frameTime, offset, contentLength, contentLength);
		}

		/// <summary>
		/// Заполняет фрейм данными
		/// </summary>
		/// <param name="streamID">ID потока, в котором находится этот FLV Frame</param>
		/// <param name="previousTagSize">Длина предыдущего <see cref="FLVFrame"/></param>
		/// <param name="frameType">Тип фрейма</param>
		/// <param name="format">Формат данных</param>
		/// <param name="timestamp">Флэш стрим</param>
		/// <param name="timestampExtended">Флэш стрим</param>
		/// <param name="frameBuffer">Данные кадра</param>
		/// <param name="frameTime">Время фрейма</param>
		/// <param name="offset">Начальная позиция в <paramref name="frameBuffer"/></param>
		/// <param name="contentLength">Длина <paramref name="frameBuffer"/> для копирования</param>
		/// <param name="full_length">Фактическая длина <paramref name="frameBuffer"/></param>
		public void Fill(int streamID,
			int previousTagSize, FrameType frameType,
			StreamFormat format, int timestamp, int timestampExtended, byte[] frameBuffer, DateTime frameTime,
			int offset, int contentLength, int full_length)
		{
			// Only these formats can be stored, and any other format throws below.
			if (format == StreamFormat.MPEG4 || format == StreamFormat.MP3 || format == StreamFormat.NONE
			    || format == StreamFormat.H264 || format == StreamFormat.AAC ||
				format == StreamFormat.PCMU || format == StreamFormat.PCMA)
			{
				if (tag == null)
					tag = new FLV_FRAME_HEAD();

				// NONE is written as a script data tag, H.264 and MPEG4 as video tags, and
				// everything else as audio tags.
				FLVTagTypes tagType = format == StreamFormat.NONE
					? FLVTagTypes.ScriptData
					: (format == StreamFormat.H264 || format == StreamFormat.MPEG4)
						? FLVTagTypes.Video
						: FLVTagTypes.Audio;

				// Для h264 tag.DataSize = head + content.Length + 1(tag_data); после ToByteArray будет DataSize = content.Length + 1
				// для остальных длина контента не меняется
				// Для содержимого SCRIPTDATA
				int offsetInMetaBuffer = 0;
				// Для AVC Video Packet Head
				byte[] head = null;

				switch (format)
				{
					case StreamFormat.H264:
					{
						// The 4-byte AVC packet head goes at the front of content, so the NAL data
						// is written after it.
						head = CreateAVCVideoPacketHead(frameType);
						if (head != null)
						{
							if (content == null || content.Length < head.Length)
								content = new byte[head.Length];
							Buffer.BlockCopy(head, 0, content, offsetInMetaBuffer, head.Length);
							offsetInMetaBuffer += head.Length;
						}

						// For H264H the buffer is copied as it is, after the head, and the length
						// includes the head.
						if (frameType == FrameType.H264H)
						{
							// Весь кадр
							length = contentLength + (head != null ? head.Length : 0);
							if (content.Length < length)
								Array.Resize(ref content, length);
							Buffer.BlockCopy(frameBuffer, offset, content, offsetInMetaBuffer, contentLength);
						}
						else
							length = ConvertToAVCStream(frameBuffer, contentLength,
								h264NalSizeFieldLength, offsetInMetaBuffer, full_length, offset);
						break;
					}
					case StreamFormat.AAC:
					{
						//https://stackoverflow.com/questions/26836506/android-decoding-aac-samples-generated-from-resulting-in-buffer-underflow
						//FFMpeg uses AudioSpecificConfig containing ADTS header messages in MP4
						//FLV Audio Tag Body contains either one or more AAC syntactic elements or an AAC Sequence Header
						//In the case of AAC, the AudioSpecificConfig() object may be sent in the AudioTagHeader ( AACPacket type = 0 ), e.g. to configure an AAC decoder
						length = contentLength;
						// A single AAC packet type byte goes before the raw AAC data, so length
						// grows by one.
						head = CreateAACPacketHead(frameType);
						if (head != null)
						{
							if (content == null || content.Length < head.Length)
								content = new byte[head.Length];
							Buffer.BlockCopy(head, 0, content, offsetInMetaBuffer, head.Length);
							offsetInMetaBuffer += head.Length;
							length += head.Length;
						}

						if (content.Length < length)
							Array.Resize(ref content, length);

						Buffer.BlockCopy(frameBuffer, offset, content, offsetInMetaBuffer, contentLength);
						break;
					}
					default:
					{
						length = contentLength;
						if (content == null || content.Length < length)
							content = new byte[length];
						// The copy is clipped so that it never reads past the end of frameBuffer.
						Buffer.BlockCopy(frameBuffer, offset, content, offsetInMetaBuffer, Math.Min(contentLength, frameBuffer.Length - offset));
						break;
					}
				}

				// DataSize is the payload length plus the first data byte. For example, 100 bytes
				// of H.264 data plus the 4-byte head gives DataSize 105.
				tag.Fill(streamID, length + 1, previousTagSize, tagType, timestamp, timestampExtended);
				isByteArrValid = true;
				if (frameTime != DateTime.MinValue)
					this.frameTime = frameTime;
				// The first data byte is built last because it depends on both the frame type and
				// the format.
				CreateTagData(frameType, format);
				return;
			}

			if (frameType == FrameType.AUDIO_FRAME)
				throw new UnknownAudioFormatException(format.ToString());
			throw new UnknownVideoFormatException(format.ToString());
		}

		/// <summary>
		/// Заполняет фрейм данными
		/// </summary>
		/// <param name="streamID">ID потока, в котором находится этот FLV Frame</param>
		/// <param name="previousTagSize">Длина предыдущего <see cref="FLVFrame"/></param>
		/// <param name="frameType">Тип фрейма</param>
		/// <param name="format">Формат данных</param>
		/// <param name="timestamp">Флэш стрим</param>
		/// <param name="timestampExtended">Флэш стрим</param>
		/// <param name="contentPtr">Данные кадра</param>
		/// <param name="contentLength">Длина данных кадра</param>
		/// <param name="frameTime">Время фрейма</param>
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		public void Fill(int streamID,
			int previousTagSize, FrameType frameType, StreamFormat format,
			int timestamp, int timestampExtended, IntPtr contentPtr, int contentLength, DateTime frameTime)
		{
			// This overload accepts fewer formats than the byte-array overload. H.264 and AAC get
			// their packet heads as there.
			if (format == StreamFormat.MPEG4 || format == StreamFormat.MP3 ||
				format == StreamFormat.H264 || format == StreamFormat.AAC)
			{
				// tag.DataSize = content.Length(frameContent.Length) + 1(tag_data)
				if (tag == null)
					tag = new FLV_FRAME_HEAD();

				int offsetInMetaBuffer = 0;
				byte[] head = format == StreamFormat.H264 ? CreateAVCVideoPacketHead(frameType) : format == StreamFormat.AAC ? CreateAACPacketHead(frameType) : null;
				length = contentLength + (head != null ? head.Length : 0);
				FLVTagTypes tagType = (format == StreamFormat.MPEG4 || format == StreamFormat.H264)
					? FLVTagTypes.Video
					: FLVTagTypes.Audio;

				tag.Fill(streamID, length + 1, previousTagSize, tagType, timestamp, timestampExtended);

				// The head is copied first and the unmanaged data is copied after it, so the order
				// matters.
				if (content == null || content.Length < length)
					content = new byte[length];
				if (head != null)
				{
					Buffer.BlockCopy(head, 0, content, offsetInMetaBuffer, head.Length);
					offsetInMetaBuffer += head.Length;
				}

				Marshal.Copy(contentPtr, content, offsetInMetaBuffer, contentLength);
				isByteArrValid = true;
				if (frameTime != DateTime.MinValue)
					this.frameTime = frameTime;

				CreateTagData(frameType, format);
				return;
			}
			if (frameType == FrameType.AUDIO_FRAME)
				throw new UnknownAudioFormatException(format.ToString());
			throw new UnknownVideoFormatException(format.ToString());
		}

		/// <param name="content">Данные кадра</param>
		/// <param name="frameStream">Поток, к которому относится фрейм</param>
		/// <remarks>Используется при чтении сетевого FLV файла</remarks>
		public void Fill(byte[] content, FrameStream frameStream = null)
		{
			Fill(content, 0, DateTime.MinValue, frameStream);
		}

		/// <param name="buffer">Буфер, в котором записан фрейм с первого байта (см. FLV_TAG_STORED)</param>
		/// <param name="offset">Позиция в buffer, с которой записан фрейм</param>
		/// <param name="frameTime">Время фрейма</param>
		/// <param name="frameStream">Поток, к которому относится фрейм</param>
		/// <remarks>Используется при чтени файла</remarks>
		public void Fill(byte[] buffer, int offset, DateTime frameTime, FrameStream frameStream = null)
		{
			// The first data byte must be read before Type is evaluated, because Type and the
			// formats are derived from it. Resetting type forces it to be derived again.
			tag_data = buffer[offset++];
			type = FrameType.NONE;
			audioFormat = Type == FrameType.AUDIO_FRAME ? FrameStreamFLV.GetFormatByFLVAudioCodec(tag_data >> 4) : StreamFormat.NONE;
			videoFormat = IsVideo ? FrameStreamFLV.GetFormatByFLVVideoCodec(tag_data & 0x0F) : StreamFormat.NONE;

			if (frameTime != DateTime.MinValue)
				this.frameTime = frameTime;

			if (Frame_Length > 0)
			{
				if (videoFormat == StreamFormat.H264)
				{
					int avcPacketType = buffer[offset++];
					// The three composition time bytes are skipped and not used.
					ToolsClass.ReadBytes(buffer, ref offset, 3); // Composition Time Offset
					switch (avcPacketType)
					{
						// AVC sequence header
						case 0:
							// A sequence header is only parsed when there is a stream to hold the
							// decoder configuration. The first configuration seen is kept.
							if (frameStream == null)
								break;
							if (frameStream.AVCDecoderConfigurationRecord == null)
								frameStream.AVCDecoderConfigurationRecord = new VideoSampleDescriptionAvcC
									((uint) buffer.Length, new byte[] {(byte) 'a', (byte) 'v', (byte) 'c', (byte) 'C'},
										buffer, ref offset);
							if (frameStream.AVCDecoderConfigurationRecord != null)
							{
								length = frameStream.AVCDecoderConfigurationRecord.DecoderSpecificInfo.Length;
								if (content == null || content.Length < length)
									content = new byte[length];
								Buffer.BlockCopy(frameStream.AVCDecoderConfigurationRecord.DecoderSpecificInfo, 0, content, 0, length);
							}
							break;
						// AVC NALU
						case 1:
							if (frameStream != null)
							{
								if (frameStream.AVCDecoderConfigurationRecord != null)
								{
									// NAL units cannot be converted until a sequence header has
									// given the size field length.
									ConvertToAnnexB(
										buffer, offset, frameStream.AVCDecoderConfigurationRecord.NalSizeFieldLength,
										frameStream.AVCDecoderConfigurationRecord.DecoderSpecificInfo);
								}
							}
							break;
						// AVC end of sequence
						case 2:
						default:
							break;
					}
				}
				else if (audioFormat == StreamFormat.AAC)
				{
					// https://wiki.multimedia.cx/index.php/ADTS
					// https://wiki.multimedia.cx/index.php/MPEG-4_Audio#Audio_Specific_Config
					int aacPacketType = buffer[offset++];
					// AAC sequence header
					type = (aacPacketType == 0) ? FrameType.AAC_CONFIGURATION : FrameType.AUDIO_FRAME;

					length = Frame_Length;
					// Возможна ситуация длины фактически записанных данных меньше чем Frame_Length - если обрыв
					if ((offset + length) > buffer.Length)
						length = buffer.Length - offset;

					if (content == null || content.Length < length)
						content = new byte[length];
					Buffer.BlockCopy(buffer, offset, content, 0, length);
				}
				else
				{
					length = Frame_Length;
					// Возможна ситуация длины фактически записанных данных меньше чем Frame_Length - если обрыв
					if ((offset + length) > buffer.Length)
						length = buffer.Length - offset;

					if (content == null || content.Length < length)
						content = new byte[length];
					Buffer.BlockCopy(buffer, offset, content, 0, length);
				}
				isByteArrValid = true;
			}
		}

		private void CreateTagData(FrameType frameType, StreamFormat format)
		{
			// tag_data
			switch (format)
			{
				// Тип Video Frame; 0x1 = I frame, 0x2 = P/B/S frame
				case StreamFormat.H264:
				case StreamFormat.MPEG4:
					// The upper nibble is the frame type (1 for key frames and H264H, 2
					// otherwise), and the lower nibble is the codec id.
					tag_data = (byte) (((frameType == FrameType.INTRA_VIDEO_FRAME || frameType == FrameType.H264H) ? 1 << 4 : 2 << 4)
					                   | (byte) FrameStreamFLV.GetFLVVideoCodecByFormat(format));
					break;
				case StreamFormat.PCMA:
				case StreamFormat.PCMU:
					// G711Audio всегда 16kHz in 20ms frame and Tlv.G711Duration = 80
					// G711Audio не содержит SoundRate
					tag_data = (byte) ((FrameStreamFLV.GetFLVAudioCodecByFormat(format) << 4) |
									   2);
					break;
				case StreamFormat.MP3:
					// SoundRate = 2 (22 kHz); SoundSize = 1 (16bit); SoundType = 0
					tag_data = (byte) ((FrameStreamFLV.GetFLVAudioCodecByFormat(format) << 4) | (1 << 3) | (1 << 1));
					break;
				case StreamFormat.AAC:
					// AAC всегда 44kHz и Stereo
					tag_data = (byte) ((FrameStreamFLV.GetFLVAudioCodecByFormat(format) << 4) | (3 << 2) | (1 << 1) | 1);
					break;
				default:
					tag_data = 2;
					break;
			}
		}

		/// <summary>
		/// Создает AVCVideoPacket заголовок
		/// </summary>
		/// <param name="frameType">Тип фрейма</param>
		/// <returns>AVCVideoPacket заголовок</returns>
		private static byte[] CreateAVCVideoPacketHead(FrameType frameType)
		{
			// AVC packet type 0 marks a sequence header, used for H264H, and 1 marks NAL units.
			// The three composition time bytes are zero.
			return new byte[4] {(byte) (frameType == FrameType.H264H ? 0x00 : 0x01), 0x00, 0x00, 0x00};
		}

		/// <summary>
		/// Создает AAC блок заголовок
		/// </summary>
		/// <param name="frameType">Тип фрейма</param>
		/// <returns>ААС заголовок</returns>
		private static byte[] CreateAACPacketHead(FrameType frameType)
		{
			return new byte[1] {(byte) (frameType == FrameType.AAC_CONFIGURATION ? 0x00 : 0x01)};
		}
		
		public override void CopyTo(RawFrame destFrame)
		{
			base.CopyTo(destFrame);
			if (destFrame is FLVFrame)
			{
				// The copy gets a head of its own, so a later Fill of either frame leaves the other's as it is.
				((FLVFrame) destFrame).tag = tag == null ? null : new FLV_FRAME_HEAD();
				if (tag != null)
					((FLVFrame) destFrame).tag.Fill(tag.StreamID, tag.DataSize, tag.PreviousTagSize, (FLVTagTypes) tag.TagType, tag.Timestamp, tag.TimestampExtended);
				((FLVFrame) destFrame).tag_data = tag_data;
			}
		}

		/// <summary>
		/// Из класса, загруженного в память, создает массив байт для последующего чтения в файл
		/// </summary>
		public byte[] ToByteArray()
		{
			byte[] bArray = new byte[TotalLength];
			int offset = 0;
			ToByteArray(bArray, ref offset);
			return bArray;
		}

		/// <summary>
		/// Из класса, загруженного в память, записывает массив байт для последующего чтения в файл.
		/// </summary>
		public void ToByteArray(ref byte[] buffer, ref int offset)
		{
			// Увеличить размер buffer, если недостаточно(в BitConverter.GetBytes масштабирование не производится)
			if (offset + TotalLength > buffer.Length)
				Array.Resize(ref buffer, offset + TotalLength);
			ToByteArray(buffer, ref offset);
		}

		public void ToByteArray(byte[] buffer, ref int offset)
		{
			if (offset + TotalLength > buffer.Length)
				throw new NotEnoughBufferLengthException(buffer.Length, offset + TotalLength);

			// Копируем верхний массив байт
			tag.StoredFrameHead.ToByteArray(buffer, ref offset);

			// Unmanaged frame data is assembled in a temporary native block. It holds the first
			// data byte followed by the payload, and the block is freed in finally.
			if (!isByteArrValid && Frame_Ptr != IntPtr.Zero)
			{
				// В файл сразу записываем первый байт и данные frame
				int Length = 1 + Frame_Length;
				IntPtr data = Marshal.AllocHGlobal(Length);
				try
				{
					IntPtr tmpPtr = data;
					// первый байт:
					// определяем формат звука, видео
					Marshal.Copy(new[] {tag_data}, 0, tmpPtr, 1);
					tmpPtr = tmpPtr + 1;
					// копируем данные:
					if (Frame_Ptr != IntPtr.Zero)
						unsafe { Buffer.MemoryCopy((void*)Frame_Ptr, (void*)tmpPtr, Frame_Length, Frame_Length); }
					else
						Marshal.Copy(content, 0, tmpPtr, Frame_Length);

					// копируем
					Marshal.Copy(data, buffer, offset, Length);
					offset += Length;
				}
				finally
				{
					if (data != IntPtr.Zero)
						Marshal.FreeHGlobal(data);
				}
			}
			else if (isByteArrValid && Content != null && Content.Length > 0)
			{
				buffer[offset++] = tag_data;
				Buffer.BlockCopy(Content, 0, buffer, offset, Frame_Length);
				offset += Frame_Length;
			}
		}

		/// <summary>
		/// Для собственных нужд: можно преобразовать в массив для просмотра и пр.
		/// </summary>
		public byte[] ContentToByteArray()
		{
			if (Frame_Length < 1)
				return null;

			// The first data byte is prepended, as it is in the file layout.
			byte[] data = new byte[1 + Frame_Length];
			data[0] = tag_data;
			if (Frame_Ptr != IntPtr.Zero)
				Marshal.Copy(Frame_Ptr, data, 1, Frame_Length);
			else
				Buffer.BlockCopy(content, 0, data, 1, Frame_Length);
			return data;
		}
	}
}
