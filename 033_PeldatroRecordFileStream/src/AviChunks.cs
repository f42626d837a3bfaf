/*
 * Models the AVI chunks that recordings are read from and written to: stream format (strf), the
 * movi data list, the idx1 index, single frame data chunks and 16-byte index entries. Each chunk's
 * Parse reads from a stream placed just after its header and adds the payload length (contentSize)
 * to Size. ToByteArray writes the base header bytes followed by the chunk's own fields. Index
 * entries come from idx1 when present, or from MoviCHUNK.CreateIndexEntries scanning the movi
 * payload. Both kinds of chunk turn their entries into FrameStatisticItem lists whose offsets are
 * shifted by a caller-supplied initOffset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using static Peldatro.AVIWrapper.Avi;
using DirectShowLib;
using Peldatro.CameraStream;
using VideoSource;

namespace Peldatro.RecordFileStream
{
  /// <summary>
  /// Holds either a BITMAPINFOHEADER or a WAVEFORMATEX, chosen by streamType. The properties only
  /// read or write the structure for the current type; setters used on the other type are silently
  /// ignored.
  /// </summary>
  public class StrfCHUNK : CHUNK
  {
    public bool IsVideo { get { return streamType == StreamType.vids; } }

    public bool IsAudio { get { return streamType == StreamType.auds; } }

    /// <summary>
    /// Set only by the typed constructor or by Parse; ToByteArray writes no structure when it is
    /// neither vids nor auds.
    /// </summary>
    private StreamType streamType;
    private static Type bitmapInfoHeaderType = typeof(BITMAPINFOHEADER);
    /// <summary>
    /// Unmanaged sizes computed once. Parse uses them as minimum payload sizes and as the offsets
    /// where extra format bytes begin.
    /// </summary>
    private static int bitmapInfoHeaderLength = Marshal.SizeOf(typeof(BITMAPINFOHEADER));
    private BITMAPINFOHEADER bitmapInfoHeader;

    private static Type waveFormatType = typeof(WAVEFORMATEX);
    private static int waveFormatLength = Marshal.SizeOf(typeof(WAVEFORMATEX));
    private WAVEFORMATEX waveFormat;
    /// <summary>
    /// Built on the first read of WaveFormatEx and then returned as is on later reads.
    /// </summary>
    private WaveFormatEx waveFormatEx;

    #region Public methods

    /// <summary>
    /// Returns null for audio. The setter forces 24 bits per pixel and sets biSizeImage to
    /// width*height*biBitCount, so 640x480 gives 7372800.
    /// </summary>
    public VideoSource.VideoResolution Resolution
    {
      get {
        if (!IsVideo) {
          return null;
        }

        return new VideoSource.VideoResolution(bitmapInfoHeader.biWidth, bitmapInfoHeader.biHeight);
      }
      set {
        if (IsVideo) {
          bitmapInfoHeader.biWidth = value.Width;
          bitmapInfoHeader.biHeight = value.Height;
          bitmapInfoHeader.biBitCount = 24;
          bitmapInfoHeader.biSizeImage = bitmapInfoHeader.biWidth * bitmapInfoHeader.biHeight * bitmapInfoHeader.biBitCount;
        }
      }
    }

    public int VideoCompression
    {
      get {
        if (!IsVideo) {
          return 0;
        }

        return bitmapInfoHeader.biCompression;
      }
      set {
        if (IsVideo) {
          bitmapInfoHeader.biCompression = value;
        }
      }
    }

    /// <summary>
    /// Returns null for video. Otherwise it converts the unsigned native fields into the signed
    /// managed type through plain casts; the setter casts them back.
    /// </summary>
    public WaveFormatEx WaveFormatEx
    {
      get {
        if (!IsAudio) {
          return null;
        }

        if (waveFormatEx == null) {
          waveFormatEx = new WaveFormatEx();
          waveFormatEx.cbSize = (short)waveFormat.cbSize;
          waveFormatEx.nAvgBytesPerSec = (int)waveFormat.nAvgBytesPerSec;
          waveFormatEx.nBlockAlign = (short)waveFormat.nBlockAlign;
          waveFormatEx.nChannels = (short)waveFormat.nChannels;
          waveFormatEx.nSamplesPerSec = (int)waveFormat.nSamplesPerSec;
          waveFormatEx.wBitsPerSample = (short)waveFormat.wBitsPerSample;
          waveFormatEx.wFormatTag = (short)waveFormat.wFormatTag;
        }

        return waveFormatEx;
      }
      set {
        if (IsAudio) {
          waveFormat.cbSize = (ushort)value.cbSize;
          waveFormat.nAvgBytesPerSec = (uint)value.nAvgBytesPerSec;
          waveFormat.nBlockAlign = (ushort)value.nBlockAlign;
          waveFormat.nChannels = (ushort)value.nChannels;
          waveFormat.nSamplesPerSec = (uint)value.nSamplesPerSec;
          waveFormat.wBitsPerSample = (ushort)value.wBitsPerSample;
          waveFormat.wFormatTag = (ushort)value.wFormatTag;
        }
      }
    }

    /// <summary>
    /// Bytes following the fixed WAVEFORMATEX, filled only by Parse and not written by ToByteArray.
    /// </summary>
    public byte[] AudioFormatExtraData { get; set; }

    /// <summary>
    /// Bytes between the fixed BITMAPINFOHEADER and biSize, filled only by Parse.
    /// </summary>
    public byte[] VideoFormatExtraData { get; set; }

    #endregion

    #region Methods for AVI creation

    public StrfCHUNK() : base("strf", "") { }

    /// <summary>
    /// For video, biPlanes is set to 1 and biSize to the struct length, so the header declares no
    /// extra data. contentSize becomes the struct length and is added to Size, which makes the
    /// declared length match what ToByteArray emits.
    /// </summary>
    public StrfCHUNK(StreamType streamType) : this()
    {
      this.streamType = streamType;

      switch (streamType)
      {
        case StreamType.vids:
          bitmapInfoHeader.biPlanes = 1;
          bitmapInfoHeader.biSize = bitmapInfoHeaderLength;
          this.contentSize = bitmapInfoHeaderLength;
          break;
        case StreamType.auds:
          this.contentSize = waveFormatLength;
          break;
      }

      this.Size += this.contentSize;
    }

    #endregion

    /// <summary>
    /// Reads the whole payload and picks the type by a check. If the first int32 equals the payload
    /// size, it is taken as a BITMAPINFOHEADER, whose biSize leads the struct: a payload of N bytes
    /// that starts with N is video. Otherwise the payload is audio when it is at least
    /// waveFormatLength long. Anything else throws UnexpectedChunkSizeException.
    /// </summary>
    public override void Parse(Stream stream, int size)
    {
      IntPtr structPtr = IntPtr.Zero;

      try
      {
        byte[] buffer = new byte[size];
        stream.Read(buffer, 0, buffer.Length);

        if (size == BitConverter.ToInt32(buffer, 0))
        {
          if (size < bitmapInfoHeaderLength)
          {
            throw new UnexpectedChunkSizeException(this.FourCC, size, bitmapInfoHeaderLength);
          }

          this.streamType = StreamType.vids;
        }
        else if (size >= waveFormatLength)
        {
          this.streamType = StreamType.auds;
        }
        else
        {
          throw new UnexpectedChunkSizeException(this.FourCC, size, waveFormatLength);
        }

        // The payload is copied to unmanaged memory so PtrToStructure can map it. The finally
        // block frees it even when an exception is thrown.
        structPtr = Marshal.AllocHGlobal(size);
        Marshal.Copy(buffer, 0, structPtr, buffer.Length);

        switch (this.streamType)
        {
          case StreamType.vids:

            this.bitmapInfoHeader = (BITMAPINFOHEADER)Marshal.PtrToStructure(structPtr, bitmapInfoHeaderType);

            // In some video frames an encoder returns wrong value for biBitCount.
            bool isChangedStructure = false;
            // Any value outside 24..32 is replaced by 24 and logged.
            if (bitmapInfoHeader.biBitCount < 24 || bitmapInfoHeader.biBitCount > 32)
            {
              if (log.IsInfoEnabled) log.Info(string.Format(Messages.Log_FileMetadataReconstruction,
                                              "", string.Format("{0}: {1} -> {2}", "bitmapInfoHeader.biBitCount", bitmapInfoHeader.biBitCount, 24)));
              bitmapInfoHeader.biBitCount = 24;
              isChangedStructure = true;
            }
            // Writes the corrected header back into the file in place. It seeks back by the
            // payload length to the payload start and overwrites it, so the stream must be
            // seekable and writable. Afterwards the position is again just past the payload.
            if (isChangedStructure)
            {
              Marshal.StructureToPtr(bitmapInfoHeader, structPtr, true);
              Marshal.Copy(structPtr, buffer, 0, buffer.Length);
              stream.Seek(-buffer.Length, SeekOrigin.Current);
              stream.Flush();
              stream.Write(buffer, 0, buffer.Length);
            }            

            // Extra video bytes are taken only when biSize exceeds the struct and fits in the
            // payload. With biSize = struct length + 10, ten bytes are copied.
            if (bitmapInfoHeader.biSize > bitmapInfoHeaderLength && bitmapInfoHeader.biSize <= buffer.Length)
            {
              this.VideoFormatExtraData = new byte[bitmapInfoHeader.biSize - bitmapInfoHeaderLength];
              Buffer.BlockCopy(buffer, bitmapInfoHeaderLength, this.VideoFormatExtraData, 0, this.VideoFormatExtraData.Length);
            }
            break;

          case StreamType.auds:
            this.waveFormat = (WAVEFORMATEX)Marshal.PtrToStructure(structPtr, waveFormatType);

            // Extra audio bytes are copied only when cbSize is positive, fits in what follows the
            // struct, and the format tag is not 0xffff.
            if (this.waveFormat.cbSize > 0 && this.waveFormat.cbSize <= size - waveFormatLength && this.waveFormat.wFormatTag != 0xffff)
            {
              this.AudioFormatExtraData = new byte[this.waveFormat.cbSize];
              Buffer.BlockCopy(buffer, waveFormatLength, this.AudioFormatExtraData, 0, (int)this.waveFormat.cbSize);
            }

            break;
        }

        // contentSize is the full payload including any extra bytes.
        this.contentSize = size;
        this.Size += this.contentSize;
      }
      finally
      {
        if (structPtr != IntPtr.Zero)
        {
          Marshal.FreeHGlobal(structPtr);
        }
      }
    }

    /// <summary>
    /// Emits the base header, then the marshalled structure for the current type.
    /// </summary>
    public override byte[] ToByteArray()
    {
      using (var memStream = new MemoryStream())
      {
        byte[] buffer = base.ToByteArray();
        memStream.Write(buffer, 0, buffer.Length);

        IntPtr structPtr = IntPtr.Zero;

        try
        {
          int length = 0;

          switch (this.streamType)
          {
            case StreamType.vids:
              length = Marshal.SizeOf(this.bitmapInfoHeader);
              structPtr = Marshal.AllocHGlobal(length);

              Marshal.StructureToPtr(this.bitmapInfoHeader, structPtr, true);
              break;

            case StreamType.auds:
              length = Marshal.SizeOf(this.waveFormat);
              structPtr = Marshal.AllocHGlobal(length);

              Marshal.StructureToPtr(this.waveFormat, structPtr, true);
              break;
          }

          if (length > 0)
          {
            buffer = new byte[length];
            Marshal.Copy(structPtr, buffer, 0, length);

            memStream.Write(buffer, 0, buffer.Length);
          }
        }
        finally
        {
          if (structPtr != IntPtr.Zero)
          {
            Marshal.FreeHGlobal(structPtr);
          }
        }

        return memStream.ToArray();
      }
    }
  }

  /// <summary>
  /// The movi list; its Parse skips the payload. Frame entries are built on demand by
  /// CreateIndexEntries from DataStreamPosition.
  /// </summary>
  public class MoviCHUNK : ListCHUNK
  {
    public List<AVIINDEXENTRY> IndexEntries { get; private set; }

    private int audioFrameSize;
    /// <summary>
    /// Length of the first "wb" entry, cached. While it is zero, because there are no entries or no
    /// audio, each read scans again.
    /// </summary>
    public int AudioFrameSize
    {
      get {
        if (this.audioFrameSize == 0 && this.IndexEntries != null)
        {
          foreach (var item in this.IndexEntries)
          {
            if (item.id.Substring(2, 2) == "wb")
            {
              this.audioFrameSize = item.chunkLength;
              break;
            }
          }
        }

        return this.audioFrameSize;
      }
    }

    #region Methods for AVI creation

    /// <summary>
    /// Keeps the payload's absolute position for the later scan in CreateIndexEntries.
    /// </summary>
    public MoviCHUNK(long streamPosition, int contentSize, string fileName = "") : this(contentSize, fileName) { this.DataStreamPosition = streamPosition; }

    /// <summary>
    /// contentSize is added on top of whatever the base constructor set.
    /// </summary>
    public MoviCHUNK(int contentSize, string fileName = "") : base("movi", fileName) { this.contentSize += contentSize; this.Size += contentSize; } // Backward compatibility field contentSize is used

    #endregion

    /// <summary>
    /// Skips the payload so the stream lands on the next chunk.
    /// </summary>
    public override void Parse(Stream stream, int size)
    {
      stream.Seek(size, SeekOrigin.Current);
    }

    /// <summary>
    /// Walks the sub-chunks of the payload, peeks at each one to find its frame type, and restores
    /// the caller's stream position at the end. It does nothing unless DataStreamPosition lies
    /// inside the stream.
    /// </summary>
    public void CreateIndexEntries(Stream stream, StreamFormat videoFormat)
    {
      if (this.DataStreamPosition > 0 && this.DataStreamPosition < stream.Length)
      {
        long position = stream.Position;
        stream.Seek(this.DataStreamPosition, SeekOrigin.Begin);

        this.IndexEntries = new List<AVIINDEXENTRY>();

        int offset = 0;
        // Peek sizes: 100 bytes for H264, 32 for MPEG4 and 8 otherwise. With 8 only the header is
        // read, so for other formats video chunks stay NONE and get no entry; only audio is
        // indexed.
        int length, flags = 0, count = (videoFormat == StreamFormat.H264 ? 100 : videoFormat == StreamFormat.MPEG4 ? 32 : 8);
        byte[] buffer = new byte[count];

        // offset is relative to the payload start and becomes each entry's chunkOffset.
        while (offset < this.contentSize - 4)
        {
          length = stream.Read(buffer, 0, count);

          string id = Encoding.Default.GetString(buffer, 0, 4);
          // Stops at the first chunk whose suffix is not dc, wb or db.
          if (id.Substring(2, 2) != "dc" && id.Substring(2, 2) != "wb" && id.Substring(2, 2) != "db")
          {
            break;
          }

          int chunkLength = BitConverter.ToInt32(buffer, 4);
          FrameType frameType = FrameType.NONE;

          if (id.Substring(2, 2) == "wb")
          {
            frameType = FrameType.AUDIO;
          }
          else
          {
            switch (videoFormat)
            {
              case StreamFormat.MPEG4:
                frameType = BaseFrame.GetMpeg4FrameType(buffer, buffer.Length);
                // An MPEG4 frame that is not recognised but is exactly the minimum size limit is
                // counted as a P frame.
                if (frameType == FrameType.NONE && chunkLength == StreamStatistic.MinimumVideoFrameSizeLimit)
                {
                  frameType = FrameType.P;
                }
                break;
              case StreamFormat.H264:
                frameType = BaseFrame.GetH264FrameType(buffer, buffer.Length);
                break;
            }
          }

          if (frameType != FrameType.NONE)
          {
            switch (frameType)
            {
              case FrameType.I:
              case FrameType.AUDIO:
                flags = 16;
                break;
              default:
                flags = 0;
                break;
            }

            this.IndexEntries.Add(new AVIINDEXENTRY(id, flags, offset, chunkLength));
          }

          // Skips the rest of the chunk after the peeked bytes. Example: chunkLength 1000 and a
          // 100-byte peek seek 1000-100+8 = 908 forward, onto the next header.
          offset += chunkLength + 8;
          stream.Seek(chunkLength - length + 8, SeekOrigin.Current);

          // Chunks of odd length carry one pad byte, so 1001 advances offset by 1001+8+1.
          if ((chunkLength & 0x0001) == 0x0001) {
            stream.Seek(1, SeekOrigin.Current);
            offset++;
          }
        }

        stream.Seek(position, SeekOrigin.Begin);
      }
    }

    /// <summary>
    /// Returns null when there are no entries. The type comes from the "wb" suffix or flag 0x10,
    /// and the stream number from the first two id characters ("01wb" gives 1). Times are
    /// DateTime.MinValue and offsets are initOffset + chunkOffset.
    /// </summary>
    public List<FrameStatisticItem> GetFrameStatistic(int initOffset)
    {
      List<FrameStatisticItem> resultList = null;

      if (this.IndexEntries != null && this.IndexEntries.Count > 0)
      {
        resultList = new List<FrameStatisticItem>(this.IndexEntries.Count);

        foreach (AVIINDEXENTRY indexEntry in this.IndexEntries)
        {
          resultList.Add(new FrameStatisticItem(
                                 indexEntry.id.Substring(2, 2) == "wb" ? FrameType.AUDIO : (indexEntry.flags & 0x10) == 0x10 ? FrameType.I : FrameType.P,
                                 DateTime.MinValue,
                                 initOffset + indexEntry.chunkOffset,
                                 indexEntry.chunkLength,
                                 Convert.ToInt16(indexEntry.id.Substring(0, 2)), 
                                 this.FileName
                                 ));
        }
      }

      return resultList;
    }
  }

  /// <summary>
  /// The idx1 index, either parsed from a file or built from a FrameStatistic when writing.
  /// </summary>
  public class Idx1CHUNK : CHUNK
  {
    public List<AVIINDEXENTRY> IndexEntries { get; private set; }

    private int audioFrameSize;
    public int AudioFrameSize
    {
      get {
        if (this.audioFrameSize == 0 && this.IndexEntries != null)
        {
          foreach (var item in this.IndexEntries)
          {
            if (item.id.Substring(2, 2) == "wb")
            {
              this.audioFrameSize = item.chunkLength;
              break;
            }
          }
        }

        return this.audioFrameSize;
      }
    }

    #region Methods for AVI creation

    public Idx1CHUNK(string fileName = "") : base("idx1", fileName) { }

    /// <summary>
    /// Ids are always "00dc" for video and "01wb" for audio. Offsets start at initOffset and
    /// advance by size + header + pad, so sizes 1001 then 500 from offset 4 give entries at 4 and
    /// 1014. Each entry adds 16 bytes to contentSize; with no items IndexEntries stays null.
    /// </summary>
    public Idx1CHUNK(FrameStatistic frameStatistic, int initOffset, string fileName = "") : this(fileName)
    {
      if (frameStatistic.Items.Count > 0)
      {
        int currentOffset = initOffset;
        int indexEntryLength = AVIINDEXENTRY.Length;

        this.IndexEntries = new List<AVIINDEXENTRY>(frameStatistic.Items.Count);

        foreach (FrameStatisticItem item in frameStatistic)
        {
          this.IndexEntries.Add(new AVIINDEXENTRY(
            item.type == FrameType.AUDIO ? "01wb" : "00dc",
            item.type == FrameType.I || item.type == FrameType.AUDIO ? 16 : 0,
            currentOffset, 
            item.size));

          //HeadSize - размер заголовка 8 байт
          currentOffset += item.size + CHUNK.HeadSize;
          if ((item.size & 0x0001) == 0x0001)
          {
            currentOffset++;
          }

          this.contentSize += indexEntryLength; // Backward compatibility field contentSize is used
        }

        this.Size += this.contentSize;
      }

    }

    /// <summary>
    /// Pads the stream number to two digits, so 1 gives "01wb". Returns the length of the first
    /// matching entry, or 0 when nothing matches.
    /// </summary>
    public int GetAudioFrameSize(int streamId)
    {
      string strId = Convert.ToString(streamId).PadLeft(2, '0') + "wb";

      if (this.IndexEntries != null)
      {
        foreach (var item in this.IndexEntries)
        {
          if (item.id == strId)
          {
            return item.chunkLength;
          }
        }
      }

      return 0;
    }

    #endregion

    /// <summary>
    /// Reads size/16 entries and leaves any remainder unread: size 36 reads two entries.
    /// contentSize keeps the full size. Entries with negative length or an unknown suffix are
    /// dropped.
    /// </summary>
    public override void Parse(Stream stream, int size)
    {
      this.contentSize = size; // Backward compatibility field contentSize is used

      int bound = size / AVIINDEXENTRY.Length;

      if (bound > 0)
      {
        this.IndexEntries = new List<AVIINDEXENTRY>(bound);

        for (int i = 0; i < bound; i++)
        {
          AVIINDEXENTRY entry = AVIINDEXENTRY.Parse(stream);

          if (entry.chunkLength >= 0)
          {
            switch (entry.id.Substring(2, 2))
            {
              case "wb": // Audio
              case "dc": // Video
              case "db": // Video
                this.IndexEntries.Add(entry);
                break;
              default: // Unknown
                break;
            }
          }
        }
      }
    }

    public override byte[] ToByteArray()
    {
      using (var memStream = new MemoryStream())
      {
        byte[] buffer = base.ToByteArray();
        memStream.Write(buffer, 0, buffer.Length);

        // The buffer is sized from contentSize, and entries fill it from the start; any bytes they
        // do not cover stay zero.
        if (this.contentSize > 0)
        {
          buffer = new byte[this.contentSize];
          int offset = 0;

          foreach (AVIINDEXENTRY item in this.IndexEntries)
          {
            item.ToByteArray(buffer, ref offset);
          }

          memStream.Write(buffer, 0, buffer.Length);
        }

        return memStream.ToArray();
      }
    }

    public List<FrameStatisticItem> GetFrameStatistic(int initOffset, StreamFormat videoFormat)
    {
      List<FrameStatisticItem> resultList = null;

      if (this.IndexEntries != null && this.IndexEntries.Count > 0)
      {
        resultList = new List<FrameStatisticItem>(this.IndexEntries.Count);

        foreach (AVIINDEXENTRY indexEntry in this.IndexEntries)
        {
          resultList.Add(new FrameStatisticItem(
                            indexEntry.id.Substring(2, 2) == "wb" ? FrameType.AUDIO : (indexEntry.flags & 0x10) == 0x10 || videoFormat == StreamFormat.MJPEG ? FrameType.I : FrameType.P,
                            DateTime.MinValue,
                            initOffset + indexEntry.chunkOffset,
                            indexEntry.chunkLength,
                            Convert.ToInt16(indexEntry.id.Substring(0, 2)),
                            this.FileName
                            ));
        }
      }

      return resultList;
    }
  }

  /// <summary>
  /// Header-only description of one frame: only the payload length goes into Size. The id is "01wb"
  /// for audio and "00dc" otherwise.
  /// </summary>
  public class DataCHUNK : CHUNK
  {
    #region Methods for AVI creation

    public DataCHUNK(FrameType frameType, int frameLength) : base(frameType == FrameType.AUDIO ? "01wb" : "00dc", "")
    {
      this.contentSize = frameLength;
      this.Size += this.contentSize;
    }

    #endregion
  }

  /// <summary>
  /// A 16-byte index record: four id characters, then flags, offset and length as int32 in
  /// BitConverter's machine byte order.
  /// </summary>
  public class AVIINDEXENTRY
  {
    public string id;
    public int flags;
    public int chunkOffset;
    public int chunkLength;

    public static int Length { get { return 16; } }

    #region Methods for AVI creation

    public AVIINDEXENTRY(string id, int flags, int chunkOffset, int chunkLength)
    {
      this.id = id;
      this.flags = flags;
      this.chunkOffset = chunkOffset;
      this.chunkLength = chunkLength;
    }

    #endregion

    /// <summary>
    /// Reads exactly one record. A short read leaves the remaining fields zero.
    /// </summary>
    public static AVIINDEXENTRY Parse(Stream stream)
    {
      byte[] buffer = new byte[AVIINDEXENTRY.Length];
      stream.Read(buffer, 0, AVIINDEXENTRY.Length);

      return new AVIINDEXENTRY(Encoding.Default.GetString(buffer, 0, 4),
                                 BitConverter.ToInt32(buffer, 4),
                                   BitConverter.ToInt32(buffer, 8),
                                     BitConverter.ToInt32(buffer, 12));
    }

    /// <summary>
    /// Writes the record at offset and advances offset past it. The id contributes id.Length bytes,
    /// so a four-character id keeps the record at 16 bytes.
    /// </summary>
    public void ToByteArray(byte[] buffer, ref int offset)
    {
      Buffer.BlockCopy(Encoding.Default.GetBytes(this.id), 0, buffer, offset, this.id.Length);
      offset += this.id.Length;

      byte[] bytes = BitConverter.GetBytes(this.flags);
      Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
      offset += bytes.Length;

      bytes = BitConverter.GetBytes(this.chunkOffset);
      Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
      offset += bytes.Length;

      bytes = BitConverter.GetBytes(this.chunkLength);
      Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
      offset += bytes.Length;
    }
  }
}
