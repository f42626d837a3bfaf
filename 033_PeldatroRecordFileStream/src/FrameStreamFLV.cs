/*
 * Reads FLV files tag by tag and builds the header bytes that start a new FLV file. Opening parses
 * the file header and loads the first script-data tag's AMF values into metaData. Resolution,
 * duration, frame rate, the last keyframe time and the audio codec data are then taken from those
 * values. Every read goes through one reused byte buffer and one unmanaged header block under
 * lock(stream); StreamTime, GetFrameStatistic and SeekTime put the stream position back when they
 * finish. Keyframe seeking uses the metadata times/filepositions index when both exist, and
 * otherwise a keyframe position table that reads and scans fill in as they go.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using Peldatro.DirectShowFilterInterfaces;
using System.IO;
using Peldatro.CameraStream;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;
using DirectShowLib;
using log4net;

namespace Peldatro.RecordFileStream {
  /// <summary>
  /// Класс для работы с файлом FLV формата.
  /// </summary>
  public class FrameStreamFLV : FrameStream {
    /// <summary>
    /// Заголовок файла.
    /// </summary>
    FLV_FILE_HEAD fileHead;
    /// <summary>
    /// Признак наличия списка опорных кадров в метаданных
    /// </summary>
    bool isIndexEntriesExists;

    /// <summary>
    /// Формат потока видео.
    /// </summary>
    public override StreamFormat VideoFormat {
      get {
        // Without a videocodecid entry, for example a file with no script-data tag or one built
        // from a dictionary that lacks the key, the video format is reported as FORMAT_NONE rather
        // than guessed.
        if (!metaData.ContainsKey("videocodecid"))
          return StreamFormat.FORMAT_NONE;

        // Metadata numbers are stored as doubles by ReadParamValue, so Convert.ToInt32 turns, for
        // example, 7.0 into 7, which maps to H264.
        return GetFormatByFLVVideoCodec(Convert.ToInt32(metaData["videocodecid"]));
      }
    }

    /// <summary>
    /// Формат потока аудио.
    /// </summary>
    public override StreamFormat AudioFormat {
      get {
        // The audio format is FORMAT_NONE when the metadata has no audiocodecid, which also keeps
        // WaveFormat from being built.
        if (!metaData.ContainsKey("audiocodecid"))
          return StreamFormat.FORMAT_NONE;

        return GetFormatByFLVAudioCodec(Convert.ToInt32(metaData["audiocodecid"]));
      }
    }

    /// <summary>
    /// Формат WaveFormat.
    /// </summary>
    public override WaveFormatEx WaveFormat {
      get {
        // The structure is built once, on first access, and only when all four audio entries are
        // present; after that the cached waveFormatEx is returned even if metaData changes.
        if (waveFormatEx == null && metaData.ContainsKey("audiocodecid") && metaData.ContainsKey("audiosamplesize") && metaData.ContainsKey("audiosamplerate") && metaData.ContainsKey("stereo")) {
          waveFormatEx = new WaveFormatEx();
          // Converting the sample size from the metadata double, for example 16.0 becomes 16 bits.
          waveFormatEx.wBitsPerSample = Convert.ToInt16(metaData["audiosamplesize"]);
          // The stereo entry can be a double from CreateMetaData (1.0 or 0.0) or a byte from the
          // AMF boolean type; Convert.ToBoolean treats any nonzero value as stereo, giving two
          // channels.
          waveFormatEx.nChannels = (short)(Convert.ToBoolean(metaData["stereo"]) ? 2 : 1);
          // nSamplesPerSec is the metadata rate per channel, so 8000 Hz stereo is stored as 8000.
          waveFormatEx.nSamplesPerSec = Convert.ToInt32(metaData["audiosamplerate"]);
          // Bytes per sample are rounded up and multiplied by channels: 16 bits stereo gives
          // ceil(16/8)*2 = 4, and 12 bits mono gives ceil(1.5)*1 = 2.
          waveFormatEx.nBlockAlign = (short)(Math.Ceiling((double)waveFormatEx.wBitsPerSample / 8) * waveFormatEx.nChannels);

          // Only these four audio formats get a format tag; for any other format wFormatTag keeps
          // its default value.
          if (AudioFormat == StreamFormat.PCMA)
            waveFormatEx.wFormatTag = (short)DirectShowConstants.AUDIO_ALAW_FORMATTAG;
          else if (AudioFormat == StreamFormat.PCMU)
            waveFormatEx.wFormatTag = (short)DirectShowConstants.AUDIO_ULAW_FORMATTAG;
          else if (AudioFormat == StreamFormat.G726)
            waveFormatEx.wFormatTag = (short)DirectShowConstants.AUDIO_G726_FORMATTAG;
          else if (AudioFormat == StreamFormat.FORMAT_AUDIO_MP3)
            waveFormatEx.wFormatTag = (short)DirectShowConstants.AUDIO_MP3_FORMATTAG;
        }

        // Null when any of the four audio metadata entries is missing and no structure was built
        // earlier.
        return waveFormatEx;
      }
    }

    /// <summary>
    /// Gives the time of the tag at the current stream position by reading its header and then
    /// seeking back, so the next GetNextFrame call still starts at that tag.
    /// </summary>
    public override DateTime StreamTime {
      get {
        // Before a file is opened, or when the base class left no stream, there is no time to
        // report.
        if (stream == null)
          return DateTime.MinValue;

        DateTime retVal;

        // The lock keeps a reader on another thread from moving the stream between the header read
        // and the seek back.
        lock (stream) {
          long oldPosition = stream.Position;
          // frame_content is shared with the frame readers and is only ever replaced by a larger
          // array, so it must hold at least one header here.
          if (frame_length < frameHead_length) {
            frame_length = frameHead_length;
            frame_content = new byte[frame_length];
          }
          try {
            // At end of file, or when only part of a header remains, no timestamp can be read and
            // MinValue is returned; the finally block still restores the position.
            if (stream.Read(frame_content, 0, frameHead_length) != frameHead_length)
              return DateTime.MinValue;

            // The raw header bytes go through unmanaged memory so that Marshal.PtrToStructure can
            // lay them out as the stored header structure.
            Marshal.Copy(frame_content, 0, frameHead_ptr, frameHead_length);
            FLV_FRAME_HEAD header = new FLV_FRAME_HEAD((FLV_FRAME_HEAD_STORED)Marshal.PtrToStructure(frameHead_ptr, typeof(FLV_FRAME_HEAD_STORED)));

            // The tag timestamp is an offset in milliseconds from the first frame, so a timestamp
            // of 1500 gives firstFrameTime plus 1.5 seconds.
            retVal = firstFrameTime.AddMilliseconds(header.Timestamp);
          }
          finally {
            // Runs on both the success and failure paths, so peeking never moves the read
            // position.
            stream.Seek(oldPosition, SeekOrigin.Begin);
          }
        }

        return retVal;
      }
    }

    //Список параметров тега onMetadata
    Dictionary<string, object> metaData = new Dictionary<string, object>();

    /// <summary>
    /// Unmanaged block that holds one frame header for marshalling. It is allocated on first use by
    /// GetNextFrame, GetFrameStatistic or SeekTime and freed in Dispose.
    /// </summary>
    IntPtr frameHead_ptr = IntPtr.Zero;
    /// <summary>
    /// Number of bytes that every header read takes from the stream, and the size of the block
    /// behind frameHead_ptr.
    /// </summary>
    int frameHead_length = Marshal.SizeOf(typeof(FLV_FRAME_HEAD_STORED));
    /// <summary>
    /// Script-data end marker. ParseMetaDataTag skips it when found, and CreateMetaDataTag appends
    /// it after the last value.
    /// </summary>
    static byte[] scriptDataObjectEnd = new byte[] { 0, 0, 9 };

    static readonly ILog log = LogManager.GetLogger(typeof(FrameStreamFLV));

    /// <summary>
    /// Конструктор класса FrameStreamFLV.
    /// </summary>
    /// <param name="metaData">Параметры метаданных.</param>
    /// <param name="firstFrameTime">Дата и время первого кадра.</param>
    public FrameStreamFLV(Dictionary<string, object> metaData, DateTime firstFrameTime) {
      // The caller's dictionary is used directly instead of being filled from a file;
      // isIndexEntriesExists stays false here because only OpenFile sets it.
      this.metaData = metaData;
      if (metaData.ContainsKey("width") && metaData.ContainsKey("height"))
        videoResolution = new VideoResolution(Convert.ToInt32(metaData["width"]), Convert.ToInt32(metaData["height"]));

      // Used by StreamTime and GetNearIntraPosition as the base that tag timestamps and index
      // times are added to.
      this.firstFrameTime = firstFrameTime;
    }

    /// <summary>
    /// Конструктор класса FrameStreamFLV.
    /// </summary>
    /// <param name="fileName">Полное имя файла.</param>
    public FrameStreamFLV(string fileName)
      : this(fileName, DateTime.MinValue) {
    }

    /// <summary>
    /// Конструктор класса FrameStreamFLV.
    /// </summary>
    /// <param name="fileName">Полное имя файла.</param>
    /// <param name="fileRegistrationTime">Дата и время регистрации файла.</param>
    public FrameStreamFLV(string fileName, DateTime fileRegistrationTime)
      : base(fileName, fileRegistrationTime) {
      // Parsing starts right away; OpenFile returns at once if the base constructor left stream
      // null.
      OpenFile();
    }

    /// <summary>
    /// Конструктор класса FrameStreamFLV.
    /// </summary>
    /// <param name="fileInfo">Информация о файле.</param>
    public FrameStreamFLV(FileInfo fileInfo)
      : this(fileInfo, DateTime.MinValue) {
    }

    /// <summary>
    /// Конструктор класса FrameStreamFLV.
    /// </summary>
    /// <param name="fileInfo">Информация о файле.</param>
    /// <param name="fileRegistrationTime">Дата и время регистрации файла.</param>
    public FrameStreamFLV(FileInfo fileInfo, DateTime fileRegistrationTime)
      : base(fileInfo, fileRegistrationTime) {
      OpenFile();
    }

    /// <summary>
    /// Calling Open again after a successful open does nothing, so the metadata is not parsed a
    /// second time.
    /// </summary>
    public override void Open() {
      if (!isOpen)
        OpenFile();
    }

    /// <summary>
    /// Открытие файла и заполнение
    /// </summary>
    void OpenFile() {
      // Nothing can be read without a stream, so isOpen stays false and a later Open call will try
      // again.
      if (this.stream == null)
        return;

      IntPtr headerFileHead_pointer = IntPtr.Zero;
      IntPtr headPointer = IntPtr.Zero;

      // The finally block frees the unmanaged header memory whether parsing succeeds or throws.
      try {
        //Инициализация
        int headerSize = Marshal.SizeOf(typeof(FLV_FILE_HEAD_STORED));
        byte[] video_file_header = new byte[headerSize];
        // Temporary unmanaged buffer used only for marshalling the file header; it is not the
        // frameHead_ptr block used for tag headers.
        headerFileHead_pointer = Marshal.AllocHGlobal(headerSize);

        //Чтение заголовка видеофайла
        if (stream.Read(video_file_header, 0, video_file_header.Length) == video_file_header.Length) {
          Marshal.Copy(video_file_header, 0, headerFileHead_pointer, video_file_header.Length);
          // The header gives the offset of the first tag and whether audio is present; both are
          // used below.
          fileHead = new FLV_FILE_HEAD((FLV_FILE_HEAD_STORED)Marshal.PtrToStructure(headerFileHead_pointer, typeof(FLV_FILE_HEAD_STORED)));

          //Позиция первого тега
          if (stream.Position != fileHead.Data_Offset)
            stream.Seek(fileHead.Data_Offset, SeekOrigin.Begin);

          //Первый кадр видеоданных
          if (firstFrameTime == DateTime.MinValue)
            firstFrameTime = fileInfo.CreationTime;

          // One frame object is reused for the script-data search, the first video frame search
          // and the audio codec data search.
          FLVFrame scriptDataFrame = new FLVFrame();

          //Параметры видеопотока
          if (GetFirstFrame(scriptDataFrame, FrameType.FRAME_SCRIPTDATA) && scriptDataFrame.Length > 0) {
            ParseMetaDataTag(scriptDataFrame.Content);

            if (metaData.ContainsKey("width") && metaData.ContainsKey("height"))
              videoResolution = new VideoResolution(Convert.ToInt32(metaData["width"]), Convert.ToInt32(metaData["height"]));

            // The metadata gives seconds and the field holds milliseconds. Convert.ToInt64 rounds
            // to the nearest whole second first, so 12.6 s becomes 13000 and 12.4 s becomes 12000.
            if (metaData.ContainsKey("duration"))
              duration = Convert.ToInt64(metaData["duration"]) * 1000;

            if (metaData.ContainsKey("framerate"))
              videoFramerate = Convert.ToInt32(metaData["framerate"]);

            if (metaData.ContainsKey("times")) {
              // The index arrives as object[] because ReadParamValue returns strict arrays that
              // way.
              object[] times = (object[])metaData["times"];
              // The last index entry is in seconds, as GetNearIntraPosition also reads it.
              lastFrameTime = firstFrameTime.AddSeconds(Convert.ToDouble(times[times.Length - 1]));
            }

            // The index counts only when both arrays exist; with it, GetNearIntraPosition runs a
            // binary search and GetNextFrame stops recording keyframe positions itself.
            isIndexEntriesExists = metaData.ContainsKey("times") && metaData.ContainsKey("filepositions");
          }

          // firstFramePosition is taken from the stream position the reused frame holds after this
          // search; GetFrameStatistic and SeekTime start their scans from it.
          GetFirstVideoFrame(scriptDataFrame);
          firstFramePosition = scriptDataFrame.StreamPosition;

          // The first sound tag's content becomes the audio codec extra data only when that tag is
          // typed as codec extra data, and only when the header says audio is present.
          if (fileHead.IsAudioPresent && GetFirstFrame(scriptDataFrame, FrameType.FRAME_SOUND) && scriptDataFrame.Type == FrameType.FRAME_AUDIO_CODECEXTRADATA) {
            audioCodecExtraData = new byte[scriptDataFrame.Length];
            Buffer.BlockCopy(scriptDataFrame.Content, 0, audioCodecExtraData, 0, scriptDataFrame.Length);
          }
        }

        // Set after the try body finishes, including when the header read came up short.
        isOpen = true;
      }
      finally {
        if (headerFileHead_pointer != IntPtr.Zero)
          Marshal.FreeHGlobal(headerFileHead_pointer);

        if (headPointer != IntPtr.Zero)
          Marshal.FreeHGlobal(headPointer);
      }
    }

    /// <summary>
    /// Builds the bytes that start an FLV file: the file header, the onMetaData tag, then the
    /// optional H.264 and AAC codec tags. previousTagSize returns the size value for the tag that
    /// will follow these bytes. When frameStatistic is given, its keyframes become the times and
    /// filepositions index.
    /// </summary>
    public static byte[] CreateMetaData(StreamInfo streamInfo, long duration, long fileSize, out int previousTagSize, FrameStatistic frameStatistic = null) {
      previousTagSize = 0;

      // Header flags: audio sets bit 2 and video sets bit 0, so audio with video gives 5, video
      // alone gives 1, and audio alone gives 4.
      FLV_FILE_HEAD_STORED fileHeader = new FLV_FILE_HEAD_STORED((byte)((streamInfo.AudioFormat != StreamFormat.FORMAT_NONE ? 1 : 0) << 2 | (streamInfo.VideoFormat != StreamFormat.FORMAT_NONE ? 1 : 0)));
      byte[] resultArray = fileHeader.ToByteArray();

      //Параметры потока
      Dictionary<string, object> metaDataParams = new Dictionary<string, object>();
      // Duration is given in milliseconds and stored in seconds, so 90500 becomes 90.5.
      metaDataParams["duration"] = duration / 1000.0;
      metaDataParams["width"] = (double)streamInfo.Resolution.Width;
      metaDataParams["height"] = (double)streamInfo.Resolution.Height;
      // With no video, GetFLVVideoCodecByFormat returns -1, and reading -1 back through
      // GetFormatByFLVVideoCodec gives FORMAT_NONE.
      metaDataParams["videocodecid"] = (double)GetFLVVideoCodecByFormat(streamInfo.VideoFormat);

      if (streamInfo.AudioFormat != StreamFormat.FORMAT_NONE) {
        metaDataParams["audiocodecid"] = (double)GetFLVAudioCodecByFormat(streamInfo.AudioFormat);
        metaDataParams["audiosamplerate"] = (double)streamInfo.AudioSamplesPerSec;
        // The sample size is always written as 16 bits, whatever the source stream holds.
        metaDataParams["audiosamplesize"] = 16.0;
        metaDataParams["stereo"] = (double)(streamInfo.AudioChannels > 1 ? 1 : 0);
      }

      // A file size of zero is treated as unknown, and no filesize entry is written.
      if (fileSize != 0)
        metaDataParams["filesize"] = (double)fileSize;

      if (streamInfo.Fps > 0)
        metaDataParams["framerate"] = streamInfo.Fps - Math.Floor(streamInfo.Fps) < 0.1 ? Math.Floor(streamInfo.Fps) : Math.Ceiling(streamInfo.Fps);

      List<double> times = new List<double>();
      List<double> positions = new List<double>();
      if (frameStatistic != null) {
        DateTime lastFrameTime = DateTime.MinValue;
        long lastFramePosition = long.MinValue;
        // Only keyframes (FRAME_IVIDEO) go into the index; other statistic items are skipped.
        foreach (FrameStatisticItem item in frameStatistic) {
          if (item.type == FrameType.FRAME_IVIDEO) {
            // Times are seconds since the first keyframe, because lastFrameTime is set only once.
            // Keyframes at 10:00:00, 10:00:02 and 10:00:04 give 0, 2 and 4.
            if (lastFrameTime != DateTime.MinValue)
              times.Add((item.frameTime - lastFrameTime).TotalSeconds);
            else {
              times.Add(0);
              lastFrameTime = item.frameTime;
            }

            // Positions likewise are offsets from the first keyframe's stream position; the bytes
            // written in front of the recorded data are added to them further down.
            if (lastFramePosition != long.MinValue)
              positions.Add(item.streamPosition - lastFramePosition);
            else {
              positions.Add(0);
              lastFramePosition = item.streamPosition;
            }
          }
        }

        // Stored as List<double>, which CreateMetaDataTag writes as strict arrays of numbers.
        metaDataParams["times"] = times;
        metaDataParams["filepositions"] = positions;
      }

      //Поток параметров видео
      FLVFrame videoCodecFrame = null;
      // The codec tag is built only for H.264 with extra data. Its content starts 8 bytes into the
      // serialized decoder description.
      if (streamInfo.VideoFormat == StreamFormat.H264 && streamInfo.VideoCodecExtraData != null) {
        VideoSampleDescriptionAvcC decoderSpecificInfo = new VideoSampleDescriptionAvcC();
        decoderSpecificInfo.DecoderSpecificInfo = streamInfo.VideoCodecExtraData;

        byte[] videoCodecParams = decoderSpecificInfo.ToByteArray();

        videoCodecFrame = new FLVFrame();
        videoCodecFrame.Fill(0, 0, FrameType.FRAME_VIDEO_CODECEXTRADATA, streamInfo.VideoFormat, 0, 0, videoCodecParams, DateTime.MinValue, 8, videoCodecParams.Length - 8);
      }

      //Поток параметров аудио
      FLVFrame audioCodecFrame = null;
      // For AAC the extra data is written unchanged as the content of the audio codec tag.
      if (streamInfo.AudioFormat == StreamFormat.AAC && streamInfo.AudioCodecExtraData != null) {
        audioCodecFrame = new FLVFrame();
        audioCodecFrame.Fill(0, 0, FrameType.FRAME_AUDIO_CODECEXTRADATA, streamInfo.AudioFormat, 0, 0, streamInfo.AudioCodecExtraData, DateTime.MinValue, 0, streamInfo.AudioCodecExtraData.Length);
      }

      //Поток метаданных
      byte[] metaDataTag = CreateMetaDataTag(metaDataParams);

      // The frame is disposed by the using block on every return path.
      using (FLVFrame metaDataFrame = metaDataTag != null ? new FLVFrame() : null) {
        if (metaDataFrame != null) {
          metaDataFrame.Fill(0, 0, FrameType.FRAME_SCRIPTDATA, StreamFormat.FORMAT_NONE, 0, 0, metaDataTag, DateTime.Now);
          // The first build only measures the tag sizes. Every value is a fixed 8-byte double and
          // the filesize key already exists whenever it is updated, so rebuilding with larger
          // numbers keeps the same length and the measured offsets remain valid.
          if (fileSize != 0 || positions.Count > 0) {
            int frame_total_length = metaDataFrame.TotalLength + fileHeader.ToByteArray().Length + (videoCodecFrame != null ? videoCodecFrame.TotalLength : 0) + (audioCodecFrame != null ? audioCodecFrame.TotalLength : 0);
            // Index positions are measured from the first recorded tag, so each one is moved past
            // everything written in front of it. The extra four matches the four that
            // GetNearIntraPosition subtracts when it turns an index entry back into a read
            // position.
            int FILE_POS_CORRECTION = frame_total_length + 4;

            for (int i = 0; i < positions.Count; i++)
              positions[i] += FILE_POS_CORRECTION;

            if (fileSize != 0)
              metaDataParams["filesize"] = (double)(fileSize + frame_total_length);

            metaDataTag = CreateMetaDataTag(metaDataParams);
            metaDataFrame.Fill(0, 0, FrameType.FRAME_SCRIPTDATA, StreamFormat.FORMAT_NONE, 0, 0, metaDataTag, DateTime.Now);
          }

          int startPosition = resultArray.Length;
          int currentPosition = startPosition;
          metaDataFrame.ToByteArray(ref resultArray, ref currentPosition);
          // The size of the metadata tag as written is handed to the next tag as its previous-tag
          // size.
          previousTagSize = currentPosition - startPosition;
        }

        if (videoCodecFrame != null) {
          using (videoCodecFrame) {
            // Each codec tag records the size of the tag before it, and then its own size minus
            // four becomes the value for the tag after it.
            videoCodecFrame.PreviousTagSize = previousTagSize;
            int startPosition = resultArray.Length;
            int currentPosition = startPosition;
            videoCodecFrame.ToByteArray(ref resultArray, ref currentPosition);
            previousTagSize = videoCodecFrame.TotalLength - 4;
          }
        }

        if (audioCodecFrame != null) {
          using (audioCodecFrame) {
            audioCodecFrame.PreviousTagSize = previousTagSize;
            int startPosition = resultArray.Length;
            int currentPosition = startPosition;
            audioCodecFrame.ToByteArray(ref resultArray, ref currentPosition);
            previousTagSize = audioCodecFrame.TotalLength - 4;
          }
        }

        // The array now holds the header and every tag that was built, in that order; the last
        // tag's size is in previousTagSize.
        return resultArray;
      }
    }

    /// <summary>
    /// Получить параметры из потока FLV Script Data Tag
    /// </summary>
    /// <param name="content">Поток байтов</param>
    void ParseMetaDataTag(byte[] content) {
      // Walks the tag body as name/value pairs. In bytes from CreateMetaDataTag, the first name is
      // onMetaData and its ECMA array value yields null, so nothing is stored for it; the
      // following pairs are the array's entries and are added to metaData.
      try {
        bool scriptDataObjectEndDetected;
        int i = 0;
        // Any exception ends parsing, including a duplicate name rejected by Dictionary.Add or a
        // read past the end of the buffer; entries added before it are kept, and the error is
        // published.
        while (i < content.Length - 1) {
          scriptDataObjectEndDetected = true;
          for (int j = 0; j < scriptDataObjectEnd.Length; j++) {
            if (content[i + j] != scriptDataObjectEnd[j]) {
              scriptDataObjectEndDetected = false;
              break;
            }
          }

          // The end marker is skipped and the scan goes on, so any pairs after it are still read.
          if (scriptDataObjectEndDetected)
            i += scriptDataObjectEnd.Length;
          else {
            // Names have a two-byte big-endian length: bytes 0 and 10 give a ten-character name.
            int variablesNameCount = (content[i] << 8) | content[i + 1];
            string variablesName = variablesNameCount > 0 ? Encoding.UTF8.GetString(content, i + 2, variablesNameCount) : "";
            i += variablesNameCount + 2;

            object value = ReadParamValue(content, ref i);
            // Empty names and values of types ReadParamValue does not handle are read past but not
            // stored.
            if (variablesName.Length > 0 && value != null)
              metaData.Add(variablesName, value);
          }
        }
      }
      catch (System.Threading.ThreadAbortException) { }
      catch (Exception ex) { ExceptionManager.Publish(ex); }
    }

    /// <summary>
    /// The mapping methods below use these same numeric values as literal cases.
    /// </summary>
    enum FLV_VIDEO_CODEC_ID {
      H263 = 2,    //Sorenson H.263
      SCREEN = 3,  //Screen video
      VP6 = 4,     //On2 VP6
      VP6A = 5,     //VP6 with alpha channel
      SCREEN2 = 6,  //Screen video version 2
      H264 = 7,    //Avc H.264
    }

    /// <summary>
    /// Audio codec ids as they appear in the audiocodecid metadata value.
    /// </summary>
    enum FLV_AUDIO_CODEC_ID {
      PCM = 0,        //!< PCM
      ADPCM = 1,        //!< ADPCM
      MP3 = 2,        //!< MP3
      PCM_LE = 3,        //!< PCM little endian
      NELLYMOSER_8KHZ_MONO = 5,  //!< Nellymoser 8 kHz mono
      NELLYMOSER = 6,  //!< Nellymoser
      PCMA = 7,
      PCMU = 8,
      AAC = 10,
      SPEEX = 11		//!< Speex
    }

    /// <summary>
    /// Чтение значения параметра из буфера
    /// </summary>
    /// <param name="content">Буфер</param>
    /// <param name="offset">Смещение к элементу</param>
    /// <returns>Значение</returns>
    object ReadParamValue(byte[] content, ref int offset) {
      // Reads one AMF value at offset, whose first byte is the type, and moves offset past
      // everything it read. Any type without a case returns null and skips only the type byte.
      object returnValue = null;

      byte amfType = content[offset++];

      switch (amfType) {

        case 0x00: //Number type:
          byte[] doubleReverse = new byte[8];
          Array.Copy(content, offset, doubleReverse, 0, doubleReverse.Length);
          // AMF numbers are big-endian IEEE doubles, and BinaryReader reads little-endian, so the
          // eight bytes are reversed first.
          Array.Reverse(doubleReverse);

          returnValue = new BinaryReader(new MemoryStream(doubleReverse)).ReadDouble();
          offset += doubleReverse.Length;
          break;

        case 0x01: //Boolean type:
          // The boolean comes back as the raw byte, which Convert.ToBoolean reads as true when it
          // is nonzero.
          returnValue = content[offset++];
          break;

        case 0x02: //String type:
          // A two-byte big-endian length comes first, followed by that many UTF-8 bytes.
          int stringLength = content[offset++] << 8 | content[offset++];
          returnValue = Encoding.UTF8.GetString(content, offset, stringLength);
          offset += stringLength;
          break;

        case 0x08: // ECMA array type (Mixed array)
          // The four-byte element count is skipped without being used; the array's key/value pairs
          // are then read by the loop in ParseMetaDataTag.
          offset++;
          offset++;
          offset++;
          byte data0 = content[offset++];
          break;

        case 0x0a: //Strict array type:
          // The count is a four-byte big-endian number. A top bit of 1 makes it negative, and the
          // check below rejects that.
          int arrayLength = content[offset++] << 24 | content[offset++] << 16 | content[offset++] << 8 | content[offset++];
          //Каждый элемент массива занимает в буфере не менее одного байта
          if (arrayLength < 0 || arrayLength > content.Length - offset)
            throw new InvalidDataException("Strict array length exceeds script data size.");
          // Elements are read recursively, so an array of numbers comes back as object[] of
          // doubles, which is how the index arrays are read.
          object[] arrayValue = new object[arrayLength];
          for (int i = 0; i < arrayLength; i++)
            arrayValue[i] = ReadParamValue(content, ref offset);

          returnValue = arrayValue;
          break;
      }

      return returnValue;
    }

    /// <summary>
    /// Builds the AMF body of a script-data tag from doubles and lists of doubles, and
    /// ParseMetaDataTag reads the same layout back. An empty dictionary produces only the end
    /// marker.
    /// </summary>
    public static byte[] CreateMetaDataTag(Dictionary<string, object> metaDataParams) {
      List<byte> outputBuff = new List<byte>();
      byte[] headerArray = new byte[2];

      if (metaDataParams.Count > 0) {
        string onMetaData = "onMetaData";
        // The name is written as a two-byte length followed by its bytes, with no type byte before
        // it.
        ToolsClass.WriteBytes(onMetaData.Length, headerArray, 2);
        outputBuff.AddRange(headerArray);
        outputBuff.AddRange(Encoding.UTF8.GetBytes(onMetaData));

        byte[] values = new byte[4];
        // The entry count goes into the four-byte block that follows the ECMA array type byte;
        // ReadParamValue skips this block when reading.
        ToolsClass.WriteBytes(metaDataParams.Count, values, 2);
        outputBuff.Add(8); //ECMA array type
        outputBuff.AddRange(values);
      }

      foreach (string paramName in metaDataParams.Keys) {
        // Key lengths use the character count as the byte count, which matches the UTF-8 length
        // only for ASCII names.
        ToolsClass.WriteBytes(paramName.Length, headerArray, 2);
        outputBuff.AddRange(headerArray);
        outputBuff.AddRange(Encoding.UTF8.GetBytes(paramName));

        if (metaDataParams[paramName] is double) {
          outputBuff.Add(0); //Number type

          byte[] doubleValue = new byte[8];
          using (BinaryWriter writer = new BinaryWriter(new MemoryStream(doubleValue)))
            writer.Write((double)metaDataParams[paramName]);
          // BinaryWriter writes little-endian, so the bytes are reversed to the big-endian order
          // AMF uses.
          Array.Reverse(doubleValue);
          outputBuff.AddRange(doubleValue);
        }
        else if (metaDataParams[paramName] is List<double>) {
          outputBuff.Add(10); //Strict array type
          List<double> doubleEnumerble = (List<double>)metaDataParams[paramName];

          byte[] array_length = new byte[4];
          // The element count is written as four bytes, matching the big-endian count that
          // ReadParamValue reads for strict arrays.
          ToolsClass.WriteBytes(doubleEnumerble.Count, array_length, 4);
          outputBuff.AddRange(array_length);

          byte[] doubleValue = new byte[8];
          using (BinaryWriter writer = new BinaryWriter(new MemoryStream(doubleValue))) {
            foreach (double value in doubleEnumerble) {
              double doubleValue1 = (double)value;

              outputBuff.Add(0); //Number type
              // The one 8-byte buffer is reused for every element. Seeking to zero makes each
              // write overwrite all eight bytes before they are reversed.
              writer.Seek(0, SeekOrigin.Begin);
              writer.Write(doubleValue1);
              Array.Reverse(doubleValue);
              outputBuff.AddRange(doubleValue);
            }
          }
        }
      }

      // The end marker closes the object, so a parser finds it after the last pair.
      outputBuff.AddRange(scriptDataObjectEnd);

      return outputBuff.ToArray();
    }

    /// <summary>
    /// Отдает объект нового пустого кадра.
    /// </summary>
    /// <returns>Объект нового пустого кадра.</returns>
    public static RawFrame GetEmptyFrame() {
      // Frames for this stream must be FLVFrame, because GetNextFrame returns false for any other
      // RawFrame.
      return new FLVFrame();
    }

    /// <summary>
    /// Отдает объект нового пустого кадра.
    /// </summary>
    /// <returns>Объект нового пустого кадра.</returns>
    public override RawFrame GetFrameBlank() {
      return GetEmptyFrame();
    }

    /// <summary>
    /// Метод возвращает позицию ближайшего к времени wantedTime интра-кадра.
    /// </summary>
    /// <param name="wantedTime">Запрошенное время</param>
    /// <param name="type">Тип позиционирования</param>
    /// <returns>Позиция в файле. Например, если в файле записан видеопоток, то метод возвращает позицию в файле ближайшего интра-кадра к запрошенному значению.</returns>
    public override long GetNearIntraPosition(DateTime wantedTime, PositionSeekType type) {
      // With an index, the result comes from the metadata alone, without reading the stream.
      if (isIndexEntriesExists) {
        object[] times = (object[])metaData["times"];
        // Index times are seconds from the first frame, so the wanted time is turned into
        // milliseconds from the same base.
        TimeSpan filePosition = wantedTime - firstFrameTime;

        double value = filePosition.TotalMilliseconds;
        int min = -1, max = times.Length, middle = 0;
        double midValue = double.MinValue;

        // Binary search with open bounds. For times 0, 2, 4 and a wanted 3000 ms: middle 1 (2000)
        // moves min to 1, middle 2 (4000) moves max to 2, and the loop stops with the keyframe
        // before at index 1 and the one after at index 2.
        while (max - min > 1) {
          middle = (min + max) >> 1;
          midValue = Convert.ToDouble(times[middle]) * 1000;

          if (midValue == value)
            break;

          if (midValue >= value)
            max = middle;

          if (midValue <= value)
            min = middle;
        }

        object[] positions = (object[])metaData["filepositions"];

        // On an exact match that index is used. Otherwise min is the keyframe before the time and
        // max the one after. Subtracting 4 moves back to the previous-tag-size field in front of
        // the tag. Asking for a time before the first entry with Previous, or after the last with
        // Next, reaches min = -1 or max = Length, and -1 is returned as for no keyframe found.
        if (midValue == value)
          return Convert.ToInt64(positions[middle]) - 4;
        int index = type == PositionSeekType.Previous ? min : max;
        return index >= 0 && index < positions.Length ? Convert.ToInt64(positions[index]) - 4 : -1;
      }
      else {
        // Without an index, positions come from the intraVideoFramesPositions table, which
        // GetNextFrame, GetFrameStatistic and SeekTime fill in.
        if (stream == null)
          return -1;

        //Ищем позицию интра-кадра
        DateTime resultTime = DateTime.MinValue;

        // A scan is needed only when the table may still grow and its newest keyframe comes before
        // the wanted time.
        if (!isIntraVideoFramesPositionCompleted && lastIntraVideoFrameTime < wantedTime) {
          SeekTime(wantedTime);

          if (lastIntraVideoFrameTime != DateTime.MinValue) {
            // SeekTime stops at the first keyframe at or after the wanted time. For Previous, the
            // keys are walked instead, and the last one seen before the first key at or after
            // wantedTime is kept.
            if (type == PositionSeekType.Previous && lastIntraVideoFrameTime > wantedTime && intraVideoFramesPositions.Count > 1) {
              foreach (DateTime key in intraVideoFramesPositions.Keys) {
                if (key >= wantedTime)
                  break;

                resultTime = key;
              }
            }
            else
              resultTime = lastIntraVideoFrameTime;
          }
        }
        else
          foreach (DateTime key in intraVideoFramesPositions.Keys) {
            // A Previous request takes the first key at or after the wanted time only when no
            // earlier key was seen and it lies at most one second later. With a first keyframe 0.5
            // s after the wanted time its position is returned; with one 2 s after, the result is
            // -1.
            if (key >= wantedTime) {
              if (type == PositionSeekType.Previous && (resultTime != DateTime.MinValue || (key - wantedTime).TotalSeconds > 1))
                break;

              resultTime = key;
              break;
            }

            // When no key reaches the wanted time, the last key seen is used, whatever the seek
            // type.
            resultTime = key;
          }

        //Отдаем результат
        return resultTime != DateTime.MinValue ? intraVideoFramesPositions[resultTime] : -1;
      }
    }

    /// <summary>
    /// Метод получает следующий кадр из файла.
    /// </summary>
    /// <param name="frame">Объект кадра.</param>
    /// <param name="type">Тип получаемого кадра.</param>
    /// <returns>Флаг "истина", если чтение из файла прошло успешно, иначе флаг "ложь".</returns>
    public override bool GetNextFrame(RawFrame frame, FrameType type) {
      // Reads tags from the current position until one matches type and has content, skipping the
      // bodies of the others. On success the stream stays just after that tag's body.
      if (stream == null)
        return false;

      FLVFrame flvFrame = frame as FLVFrame;

      if (flvFrame == null)
        return false;

      try {
        // The header block and buffer are created on first use, because the dictionary-based
        // constructor never reads a header.
        if (frameHead_ptr == IntPtr.Zero)
          frameHead_ptr = Marshal.AllocHGlobal(frameHead_length);

        if (frameHead_length > frame_length) {
          frame_length = frameHead_length;
          frame_content = new byte[frame_length];
        }

        lock (stream) {
          while (true) {
            //Позиция файла и заголовок кадра
            long position = stream.Position;
            if (stream.Read(frame_content, 0, frameHead_length) != frameHead_length)
              return false;

            Marshal.Copy(frame_content, 0, frameHead_ptr, frameHead_length);
            flvFrame.FillHead(new FLV_FRAME_HEAD((FLV_FRAME_HEAD_STORED)Marshal.PtrToStructure(frameHead_ptr, typeof(FLV_FRAME_HEAD_STORED))), this, position);

            //Заполнение тела кадра
            if (type == FrameType.FRAME_UNKNOWN || type == frame.Type || (type == FrameType.FRAME_IVIDEOANDSOUND && frame.IsVideo)) {
              // A frame whose body runs past the end of the stream, such as one still being
              // written, ends the read. The stream is moved back to the start of that header.
              if (stream.Position + flvFrame.Data_Size > stream.Length) {
                stream.Seek(position, SeekOrigin.Begin);
                return false;
              }

              // The shared buffer grows to fit the largest body seen and is never shrunk here.
              if (flvFrame.Data_Size > frame_length) {
                frame_length = flvFrame.Data_Size;
                frame_content = new byte[frame_length];
              }

              if (stream.Read(frame_content, 0, flvFrame.Data_Size) != flvFrame.Data_Size)
                return false;

              flvFrame.Fill(frame_content, this);

              // Keyframe positions are recorded while reading only when there is no metadata index
              // to seek with.
              if (!isIndexEntriesExists && flvFrame.IsVideo)
                RegFramePosition(flvFrame.Type, flvFrame.FrameTime, position);

              // A matching tag with an empty body is passed over, and the loop moves on to the
              // next tag.
              if (frame.Length > 0)
                return true;
            }
            else
              stream.Seek(flvFrame.Data_Size, SeekOrigin.Current);
          }
        }
      }
      catch (System.Threading.ThreadAbortException) { return false; }
      catch (Exception ex) {
        // Read failures are published with the camera address and file name, and the caller only
        // sees false.
        ExceptionManager.Publish(new ReadingNextFrameException(IP, FileFullName, ex));
        return false;
      }
    }

    /// <summary>
    /// Scans every tag once, from firstFramePosition to the end, and caches the list; later calls
    /// return the cached list without reading. Keyframe positions are recorded during the scan.
    /// </summary>
    public override List<FrameStatisticItem> GetFrameStatistic() {
      // isDisposed is locked as an object and unboxed, so the check does not race with disposal.
      lock (isDisposed)
        if ((bool)isDisposed)
          return null;

      if (stream == null)
        return null;

      if (frameStatistic == null) {
        frameStatistic = new List<FrameStatisticItem>();

        lock (stream) {
          long oldPosition = stream.Position;

          // The scan starts at the first frame, so tags before it, such as script data, are not
          // counted.
          stream.Seek(firstFramePosition, SeekOrigin.Begin);
          FLVFrame flvFrame = new FLVFrame();

          try {
            if (frameHead_ptr == IntPtr.Zero)
              frameHead_ptr = Marshal.AllocHGlobal(frameHead_length);

            if (frameHead_length > frame_length) {
              frame_length = frameHead_length;
              frame_content = new byte[frame_length];
            }

            long position = stream.Position;
            while (stream.Read(frame_content, 0, frameHead_length) == frameHead_length) {
              Marshal.Copy(frame_content, 0, frameHead_ptr, frameHead_length);
              flvFrame.FillHead(new FLV_FRAME_HEAD((FLV_FRAME_HEAD_STORED)Marshal.PtrToStructure(frameHead_ptr, typeof(FLV_FRAME_HEAD_STORED))), this, position);

              // The scan stops at a tag whose body would run past the end of the stream.
              if (stream.Position + flvFrame.Data_Size > stream.Length)
                break;

              if (flvFrame.Data_Size > frame_length) {
                frame_length = flvFrame.Data_Size;
                frame_content = new byte[frame_length];
              }

              if (stream.Read(frame_content, 0, flvFrame.Data_Size) != flvFrame.Data_Size)
                break;

              flvFrame.Fill(frame_content, this);

              if (flvFrame.IsVideo)
                RegFramePosition(flvFrame.Type, flvFrame.FrameTime, position);

              // The tag's start position is stored as int.
              frameStatistic.Add(new FrameStatisticItem(flvFrame.Type, flvFrame.FrameTime, (int)position, flvFrame.Frame_Length, 0, ""));

              // Disposal during a long scan is checked after every tag and ends the call with
              // null.
              lock (isDisposed)
                if ((bool)isDisposed)
                  return null;

              // The next tag starts where this body ended, and that becomes the position recorded
              // for it.
              position = stream.Position;
            }
          }
          catch { }
          finally {
            // Exceptions end the scan without notice, and the caller's position is restored in
            // every case.
            stream.Seek(oldPosition, SeekOrigin.Begin);

            try { flvFrame.Dispose(); }
            catch { }
          }
        }
      }

      return frameStatistic;
    }

    /// <summary>
    /// Метод возвращает формат кодировки видео по id формата FLV.
    /// </summary>
    /// <param name="flvVideoCodecId">Идентификатор формата видео кодека FLV.</param>
    /// <returns>Формат кодировки видео.</returns>
    public static StreamFormat GetFormatByFLVVideoCodec(int flvVideoCodecId) {
      // Ids 4 and 5 both give FORMAT_UNKNOWN, and any id not listed gives FORMAT_NONE.
      switch (flvVideoCodecId) {
        case 2: return StreamFormat.FORMAT_VIDEO_H263;
        case 3: return StreamFormat.MJPEG;
        case 4: return StreamFormat.FORMAT_UNKNOWN;
        case 5: return StreamFormat.FORMAT_UNKNOWN;
        case 7: return StreamFormat.H264;
      }

      return StreamFormat.FORMAT_NONE;
    }

    /// <summary>
    /// Метод возвращает Id формата FLV по формату кодировки видео.
    /// </summary>
    /// <param name="format">Формат кодировки видео.</param>
    /// <returns>Идентификатор формата видео кодека FLV.</returns>
    public static int GetFLVVideoCodecByFormat(StreamFormat format) {
      // This is not a full inverse: FORMAT_UNKNOWN always writes 4, and any other unlisted format
      // gives -1.
      switch (format) {
        case StreamFormat.FORMAT_VIDEO_H263: return 2;
        case StreamFormat.MJPEG: return 3;
        case StreamFormat.FORMAT_UNKNOWN: return 4;
        case StreamFormat.H264: return 7;
      }

      return -1;
    }

    /// <summary>
    /// Метод возвращает формат кодировки аудио по id формата FLV.
    /// </summary>
    /// <param name="flvAudioCodecId">Идентификатор формата аудио кодека FLV.</param>
    /// <returns>Формат кодировки аудио.</returns>
    public static StreamFormat GetFormatByFLVAudioCodec(int flvAudioCodecId) {
      // Only MP3, A-law, μ-law and AAC are recognised; any other id, ADPCM and Speex included,
      // gives FORMAT_NONE.
      switch (flvAudioCodecId) {
        case 2: return StreamFormat.FORMAT_AUDIO_MP3;
        case 7: return StreamFormat.PCMA;
        case 8: return StreamFormat.PCMU;
        case 10: return StreamFormat.AAC;
      }

      return StreamFormat.FORMAT_NONE;
    }

    /// <summary>
    /// Метод возвращает Id формата FLV по формату кодировки аудио.
    /// </summary>
    /// <param name="format">Формат кодировки аудио.</param>
    /// <returns>Идентификатор формата аудио кодека FLV.</returns>
    public static int GetFLVAudioCodecByFormat(StreamFormat format) {
      // These four formats map back to the same ids GetFormatByFLVAudioCodec reads, and any other
      // format gives -1.
      switch (format) {
        case StreamFormat.PCMA: return 7;
        case StreamFormat.PCMU: return 8;
        case StreamFormat.AAC: return 10;
        case StreamFormat.FORMAT_AUDIO_MP3: return 2;
      }

      return -1;
    }


    /// <summary>
    /// Метод позиционирует к моменту времени wantedTime и ищет следующий за ним интра-кадр.
    /// </summary>
    /// <param name="wantedTime">Искомое время.</param>
    /// <returns>Найденный при позиционировании момент времени.</returns>
    DateTime SeekTime(DateTime wantedTime) {
      // Holds the time from the last header read, which is returned even when no keyframe at or
      // after wantedTime is found.
      DateTime resultTime = DateTime.MinValue;

      lock (stream) {
        long oldPosition = stream.Position;
        long position = stream.Position;

        //Встаем на начало потока
        if (lastIntraVideoFrameTime != DateTime.MinValue)
          stream.Seek(intraVideoFramesPositions[lastIntraVideoFrameTime], SeekOrigin.Begin);
        else
          stream.Seek(firstFramePosition, SeekOrigin.Begin);

        position = stream.Position;

        FLVFrame flvFrame = new FLVFrame();
        try {
          if (frameHead_ptr == IntPtr.Zero)
            frameHead_ptr = Marshal.AllocHGlobal(frameHead_length);

          if (frameHead_length > frame_length) {
            frame_length = frameHead_length;
            frame_content = new byte[frame_length];
          }

          while (stream.Read(frame_content, 0, frameHead_length) == frameHead_length) {
            Marshal.Copy(frame_content, 0, frameHead_ptr, frameHead_length);
            flvFrame.FillHead(new FLV_FRAME_HEAD((FLV_FRAME_HEAD_STORED)Marshal.PtrToStructure(frameHead_ptr, typeof(FLV_FRAME_HEAD_STORED))), this, position);

            resultTime = flvFrame.FrameTime;

            // The scan stops at a tag whose body would run past the end of the stream.
            if (stream.Position + flvFrame.Data_Size > stream.Length)
              break;

            if (flvFrame.Data_Size > frame_length) {
              frame_length = flvFrame.Data_Size;
              frame_content = new byte[frame_length];
            }

            if (stream.Read(frame_content, 0, flvFrame.Data_Size) != flvFrame.Data_Size)
              break;

            //Заполнение кадра
            flvFrame.Fill(frame_content, this);

            // Every keyframe passed over is recorded, so the table fills up to the point where the
            // scan stopped.
            if (flvFrame.IsVideo)
              RegFramePosition(flvFrame.Type, flvFrame.FrameTime, position);

            //Ищем следующий интра-кадр
            if (flvFrame.Type == FrameType.FRAME_IVIDEO && resultTime >= wantedTime) {
              lastIntraVideoFrameTime = resultTime;
              break;
            }

            position = stream.Position;
          }

          // The table counts as complete only when the file is finished and the scan read every
          // tag up to the end; once set, GetNearIntraPosition stops calling this method.
          isIntraVideoFramesPositionCompleted = isFileComplete && position == stream.Length;
        }
        catch { }
        finally {
          // Seeking back keeps the caller's read position, because this method only indexes the
          // file.
          stream.Seek(oldPosition, SeekOrigin.Begin);

          try { flvFrame.Dispose(); }
          catch { }
        }
      }

      return resultTime;
    }


    /// <summary>
    /// Метод запоминает позицию потока.
    /// </summary>
    /// <param name="type">Тип фрейма.</param>
    /// <param name="frameTime">Время фрейма.</param>
    /// <param name="position">Позиция в файле.</param>
    void RegFramePosition(FrameType type, DateTime frameTime, long position) {
      // Only keyframes are stored, and the first position seen for a given time is kept; a
      // repeated time is ignored.
      if (type == FrameType.FRAME_IVIDEO && !intraVideoFramesPositions.ContainsKey(frameTime))
        intraVideoFramesPositions.Add(frameTime, position);
    }

    /// <summary>
    /// Освобождение ресурсов.
    /// </summary>
    public override void Dispose() {
      // The base class is disposed first, and then the unmanaged header block is freed.
      base.Dispose();
      if (frameHead_ptr != IntPtr.Zero) {
        try { Marshal.FreeHGlobal(frameHead_ptr); }
        catch { }
        finally { frameHead_ptr = IntPtr.Zero; }
      }
    }
  }
}
