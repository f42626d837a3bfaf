/*
 * Wraps a native FFmpeg audio decoder. Each constructor fills a WaveFormatEx and then calls Init,
 * SetCodecContext and OpenCodec in that order. Init allocates the unmanaged input, output and
 * packet buffers. SetCodecContext allocates the codec context and fills it from waveFormat.
 * OpenCodec opens the decoder on that context while holding the shared FFmpeg52.CodecLock. The
 * DecodeFrame overloads all end in the IntPtr-to-IntPtr version, which points the reusable packet
 * at the input and decodes into the fixed output buffer. Decoding and Dispose both lock on the
 * isDisposed object. The static ParseExtraData and ParseFrame helpers hand AAC data to AACCore and
 * ignore other codecs.
 */
using System;
using System.Linq;
using DirectShowLib;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.FFmpegWrapper
{
  public class AudioDecoder : IDisposable
  {
    /// <summary>
    /// счетчик создания экземпляров класса
    /// </summary>
    public static long createdAudioDecoderCounter = 0;
    /// <summary>
    /// счетчик удаления экземпляров класса
    /// </summary>
    public static long disposedAudioDecoderCounter = 0;
    /// <summary>
    /// This boxed flag is both the lock object and the disposed state. Every decoding call checks
    /// it first, so calls made after Dispose return 0 or IntPtr.Zero.
    /// </summary>
    protected object isDisposed = false;
    protected IntPtr codecContextPtr = IntPtr.Zero;
    protected WaveFormatEx waveFormat;
    protected uint bitrate;
    protected bool isCodecOpen = false;
    /// <summary>
    /// This is the starting size of the unmanaged input buffer. The byte[] DecodeFrame overloads
    /// free and reallocate it when a larger input arrives; for example, a 3000-byte packet replaces
    /// the 2000-byte buffer and sets this field to 3000.
    /// </summary>
    protected int inBufferMaxLength = 2000;
    /// <summary>
    /// Init sets this to 192000 bytes, or 576000 for AAC. Each decode call passes it to the decoder
    /// as the free output space.
    /// </summary>
    protected int outBufferMaxLength;
    protected IntPtr inBufferPtr = IntPtr.Zero;
    protected IntPtr outBufferPtr = IntPtr.Zero;
    /// <summary>
    /// Managed copy of the native AVCodecContext. Edits reach the native side only through
    /// Marshal.StructureToPtr. The copy is re-read from codecContextPtr after the codec opens and
    /// again in Dispose.
    /// </summary>
    private FFmpeg52.AVCodecContext codecContext;
    protected Exception lastException;
    protected DateTime lastExceptionTime = DateTime.MinValue;
    protected IntPtr extradataPtr = IntPtr.Zero;
    protected GCHandle extradataGch;
    protected Type packetType = typeof(FFmpeg52.AVPacket);
    /// <summary>
    /// The packet struct lives in CoTaskMem so native calls can take a pointer to it. The managed
    /// copy below is edited and written back on every decode.
    /// </summary>
    protected IntPtr packetPtr = IntPtr.Zero;
    protected FFmpeg52.AVPacket packet;


    public FFmpeg52.AVSampleFormat SampleFormat
    {
      get
      {
        // Reads from the managed copy, which OpenCodec refreshes after opening, so this is the
        // sample format the decoder reported.
        return this.codecContext.sample_fmt;
      }
    }

    public byte[] CodecExtraData
    {
      get
      {
        // Returns a fresh copy of the native extradata bytes. Returns null when the size is zero
        // or the pointer is null.
        if (this.codecContext.extradata_size > 0 && this.codecContext.extradata != IntPtr.Zero)
        {
          byte[] data = new byte[this.codecContext.extradata_size];
          Marshal.Copy(this.codecContext.extradata, data, 0, this.codecContext.extradata_size);
          return data;
        }
        return null;
      }
      set
      {
        // Frees any buffer this setter allocated before, then copies the new bytes into fresh
        // unmanaged memory and points the context at it. The closing StructureToPtr needs
        // codecContextPtr to be allocated already; SetCodecContext allocates it before using this
        // setter.
        if (this.extradataPtr != IntPtr.Zero)
        {
          Marshal.FreeHGlobal(this.extradataPtr);
          this.extradataPtr = IntPtr.Zero;
          this.codecContext.extradata_size = 0;
          if (this.extradataGch.IsAllocated)
            this.extradataGch.Free();
        }

        if (value != null && value.Length > 0)
        {
          this.codecContext.extradata_size = value.Length;
          this.extradataPtr = Marshal.AllocHGlobal(this.codecContext.extradata_size);
          this.extradataGch = GCHandle.Alloc(this.extradataPtr);
          Marshal.Copy(value, 0, this.extradataPtr, this.codecContext.extradata_size);
          this.codecContext.extradata = this.extradataPtr;
        }

        // Runs in both branches, so a null or empty value leaves the context with a zero extradata
        // pointer and zero size.
        codecContext.extradata = extradataPtr;
        Marshal.StructureToPtr(codecContext, codecContextPtr, true);
      }
    }

    /// <summary>
    /// Leaves every pointer zero and the codec closed. The other constructors chain to it.
    /// </summary>
    public AudioDecoder()
    {}
    
    public AudioDecoder(FFmpeg52.CodecID srcCodecId, uint bitrate, int samplesPerSec, int channels)
      :this(srcCodecId, bitrate, samplesPerSec, channels, null)
    {}

    public AudioDecoder(FFmpeg52.CodecID srcCodecId, uint bitrate, int samplesPerSec, int channels, byte[] extradata)
      : this()
    {
      // If Init, SetCodecContext or OpenCodec fails, Dispose frees whatever unmanaged memory was
      // already allocated. The cause is then wrapped in AudioDecoderCreationException.
      try
      {
        // Only rate and channels are set, so format tag, bits per sample and block align stay 0.
        // The bit rate therefore comes from the bitrate argument.
        this.bitrate = bitrate;
        waveFormat = new WaveFormatEx();
        waveFormat.nSamplesPerSec = samplesPerSec;
        waveFormat.nChannels = (short)channels;
        Init(srcCodecId);
        SetCodecContext(srcCodecId, extradata);
        OpenCodec(srcCodecId);
      }
      catch (Exception ex)
      {
        Dispose();
        throw new AudioDecoderCreationException(ex);
      }
    }

    public AudioDecoder(FFmpeg52.CodecID srcCodecId, int formatTag, int samplesPerSec, int bitsPerSample, int channels)
      : this()
    {
      try
      {
        waveFormat = new WaveFormatEx();
        waveFormat.wFormatTag = (short)formatTag;
        waveFormat.nSamplesPerSec = samplesPerSec;
        waveFormat.wBitsPerSample = (short)bitsPerSample;
        waveFormat.nChannels = (short)channels;
        // Bytes per sample rounded up, times channels. For example, 4-bit mono gives ceil(0.5)*1 =
        // 1, and 16-bit stereo gives 2*2 = 4.
        waveFormat.nBlockAlign = (short)(Math.Ceiling((double)waveFormat.wBitsPerSample / 8) * waveFormat.nChannels);
        Init(srcCodecId);
        SetCodecContext(srcCodecId, null);
        OpenCodec(srcCodecId);
      }
      catch (Exception ex)
      {
        Dispose();
        throw new AudioDecoderCreationException(ex);
      }
    }

    /// <summary>
    /// Bitrate 0 and no extradata, so SetCodecContext derives the bit rate from the wave format.
    /// </summary>
    public AudioDecoder(FFmpeg52.CodecID srcCodecId, WaveFormatEx waveFormat)
      : this(srcCodecId, waveFormat, 0, null)
    {}

    public AudioDecoder(FFmpeg52.CodecID srcCodecId, WaveFormatEx waveFormat, uint bitrate, byte[] extradata)
      : this()
    {
      try
      {
        this.waveFormat = waveFormat;
        this.bitrate = bitrate;
        Init(srcCodecId);
        SetCodecContext(srcCodecId, extradata);
        OpenCodec(srcCodecId);
      }
      catch (Exception ex)
      {
        Dispose();
        throw new AudioDecoderCreationException(ex);
      }
    }
    
    protected void SetCodecContext(FFmpeg52.CodecID srcCodecId, byte[] extradata)
    {
      codecContextPtr = FFmpeg52.avcodec_alloc_context();
      codecContext = (FFmpeg52.AVCodecContext)Marshal.PtrToStructure(codecContextPtr, typeof(FFmpeg52.AVCodecContext));
      // задаем параметры
      codecContext.codec_type = FFmpeg52.AVMediaType.AVMEDIA_TYPE_AUDIO;
      codecContext.codec_id = srcCodecId;
      codecContext.codec_tag = (uint)waveFormat.wFormatTag;
      codecContext.sample_rate = waveFormat.nSamplesPerSec;
      codecContext.channels = waveFormat.nChannels;
      codecContext.block_align = waveFormat.nBlockAlign;
      codecContext.bits_per_coded_sample = waveFormat.wBitsPerSample;
      codecContext.bit_rate = (int)bitrate;
      // Bit rate fallback: use the explicit bitrate if given. Otherwise use
      // sample_rate*bits*channels, e.g. 8000*8*1 = 64000 for 8-bit mono. If that is still 0, use
      // nAvgBytesPerSec*8.
      if (codecContext.bit_rate == 0 && waveFormat.wBitsPerSample > 0)
      {
        codecContext.bit_rate = codecContext.sample_rate
                              * waveFormat.wBitsPerSample
                              * codecContext.channels;
      }
      if (codecContext.bit_rate == 0)
      {
        codecContext.bit_rate = waveFormat.nAvgBytesPerSec*8;
      }
      
      // The setter writes the whole managed context, including the fields set above, back to
      // native memory.
      CodecExtraData = extradata;

      Marshal.StructureToPtr(codecContext, codecContextPtr, false);
    }

    protected void Init(FFmpeg52.CodecID codecId)
    {
      FFmpeg52.Init();
      inBufferPtr = Marshal.AllocHGlobal(inBufferMaxLength);
      // если кодек AAC, то буфер вывода удлиняем в 3 раза 
      int k = 1;
      switch (codecId)
      {
        case FFmpeg52.CodecID.CODEC_ID_AAC:
          k = 3;
          break;
      }
      // The output buffer is fixed at 192000 bytes, or three times that for AAC. It is allocated
      // once and reused by every decode.
      outBufferMaxLength = 192000 * k;
      outBufferPtr = Marshal.AllocHGlobal(outBufferMaxLength);

      packetPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(packetType));
      // av_init_packet fills the native packet with defaults, and the managed copy is read back
      // from it.
      FFmpeg52.av_init_packet(packetPtr);
      // создаем пакет исходных данных
      packet = (FFmpeg52.AVPacket)Marshal.PtrToStructure(packetPtr, packetType);
    }

    protected void OpenCodec(FFmpeg52.CodecID codecId)
    {
      IntPtr codecPtr = FFmpeg52.GetDecoder(codecId);
      try
      {
        if (codecContextPtr == IntPtr.Zero)
          codecContextPtr = FFmpeg52.avcodec_alloc_context();
        // пока декодер не освободится, ничего не делаем
        if (FFmpeg52.CodecLock.WaitOne(FFmpeg52.CodecLockTimeout, false))
        {
          try
          {
            // avcodec_open runs only while this instance holds CodecLock; the finally block
            // releases the lock. If the lock is not acquired within CodecLockTimeout, an
            // OpenCodecTimeoutException is raised.
            int res = FFmpeg52.avcodec_open(codecContextPtr, codecPtr);
            if (res < 0)
            {
              throw new CodecOpeningException(codecId.ToString(), res);
            }
            isCodecOpen = true;
            // Re-reading the context picks up the values the decoder filled in on open, such as
            // sample_fmt.
            codecContext = (FFmpeg52.AVCodecContext)Marshal.PtrToStructure(codecContextPtr, typeof(FFmpeg52.AVCodecContext));
          }
          catch
          {
            // Zeroing the pointer on failure makes Dispose skip flushing, closing and freeing this
            // context.
            codecContextPtr = IntPtr.Zero;
            throw;
          }
          finally
          {
            FFmpeg52.CodecLock.Set();
          }
        }
        else
        {
          codecContextPtr = IntPtr.Zero;
          throw new OpenCodecTimeoutException(codecId.ToString());
        }
      }
      catch (CodecOpeningException ex)
      {
        // A CodecOpeningException passes through unchanged. Any other error, including the
        // timeout, is wrapped with result code 0.
        throw ex;
      }
      catch (Exception ex)
      {
        throw new CodecOpeningException(codecId.ToString(), 0, ex);
      }
    }

    #region Decoding methods
    /// <summary>
    /// Декодирует массив данных и возвращает буфер с данными
    /// </summary>
    /// <param name="inBuffer"></param>
    /// <returns></returns>
    public virtual int DecodeFrame(byte[] inBuffer, ref byte[] outBuffer)
    {
      // Decodes the whole array.
      return DecodeFrame(inBuffer, inBuffer.Length, ref outBuffer);
    }

    /// <summary>
    /// Декодирует массив данных и записывает результат в outBuffer
    /// Кол-во записанных байт в outBuffer - возвращаемое значение
    /// </summary>
    /// <param name="inBuffer"></param>
    /// <returns></returns>
    public virtual int DecodeFrame(byte[] inBuffer, int inBufferLength, ref byte[] outBuffer)
    {
      lock (isDisposed)
      {
        if ((bool)isDisposed)
          return 0;
        // Grows the input buffer to fit. Smaller inputs reuse the existing buffer.
        if (inBufferLength > inBufferMaxLength)
        {
          Marshal.FreeHGlobal(inBufferPtr);
          inBufferPtr = Marshal.AllocHGlobal(inBufferLength);
          inBufferMaxLength = inBufferLength;
        }
        Marshal.Copy(inBuffer, 0, inBufferPtr, inBufferLength);
        return DecodeFrame(inBufferPtr, inBufferLength, ref outBuffer);
      }
    }

    public virtual int DecodeFrame(IntPtr inBufferPtr, int inBufferLength, ref byte[] outBuffer)
    {
      lock (isDisposed)
      {
        if ((bool)isDisposed)
          return 0;
        int length = 0;
        IntPtr outPtr;
        try
        {
          // The returned pointer points into the shared output buffer, which the next decode
          // overwrites. The data is therefore copied out at once. A too-small outBuffer is
          // replaced by a new array of exactly the needed length; otherwise only its first length
          // bytes are overwritten.
          outPtr = DecodeFrame(inBufferPtr, inBufferLength, out length);
          if (outPtr != IntPtr.Zero && length > 0)
          {
            if (length > outBuffer.Length)
              outBuffer = new byte[length];
            Marshal.Copy(outPtr, outBuffer, 0, length);
          }
          else
            length = 0;
        }
        catch (Exception ex)
        {
          // Any error, including AudioDecodingException from the inner overload, is published and
          // reported as 0 bytes rather than thrown.
          ExceptionManager.Publish(ex);
          return 0;
        }
        return length;
      }
    }

    /// <summary>
    /// Декодирует массив данных и возвращает денный на unmanaged буфере
    /// </summary>
    /// <returns></returns>
    public virtual IntPtr DecodeFrame(byte[] inBuffer, out int outBufferLength)
    {
      return DecodeFrame(inBuffer, inBuffer.Length, out outBufferLength);
    }

    /// <summary>
    /// Декодирует массив данных и возвращает денный на unmanaged буфере
    /// </summary>
    /// <returns></returns>
    public virtual IntPtr DecodeFrame(byte[] inBuffer, int inBufferLength, out int outBufferLength)
    {
      outBufferLength = 0;
      lock (isDisposed)
      {
        if ((bool)isDisposed)
          return IntPtr.Zero;
        if (inBufferLength > inBufferMaxLength)
        {
          Marshal.FreeHGlobal(inBufferPtr);
          inBufferPtr = Marshal.AllocHGlobal(inBufferLength);
          inBufferMaxLength = inBufferLength;
        }
        Marshal.Copy(inBuffer, 0, inBufferPtr, inBufferLength);
        return DecodeFrame(inBufferPtr, inBufferLength, out outBufferLength);
      }
    }

    /// <summary>
    /// This attribute lets the catch below receive an AccessViolationException raised inside native
    /// code.
    /// </summary>
    [HandleProcessCorruptedStateExceptions()] // Allow CRT exceptions
    public virtual IntPtr DecodeFrame(IntPtr inBufferPtr, int inBufferLength, out int outBufferLength)
    {
      outBufferLength = 0;
      int frameSize;
      lock (isDisposed)
      {
        if ((bool)isDisposed)
          return IntPtr.Zero;
        try
        {
          // перезаписываем поля
          packet.data = inBufferPtr;
          packet.size = inBufferLength;
          Marshal.StructureToPtr(packet, packetPtr, true);
          // On entry this holds the free space in the output buffer; on return it holds the bytes
          // the decoder wrote.
          outBufferLength = outBufferMaxLength;
          frameSize = FFmpeg52.avcodec_decode_audio3(codecContextPtr, outBufferPtr, ref outBufferLength, packetPtr);
          // Success returns the shared outBufferPtr, which stays valid only until the next decode
          // or Dispose.
          if (frameSize > 0 && outBufferLength > 0)
          {
            return outBufferPtr;
          }
        }
        catch (ThreadAbortException)
        {
          return IntPtr.Zero;
        }
        catch (Exception ex)
        {
          // Exceptions are thrown at most once a minute per type; repeats are swallowed and the
          // method returns IntPtr.Zero. For example, two access violations 10 seconds apart give
          // one AudioDecodingException followed by a silent IntPtr.Zero. An exception of a
          // different type is thrown at once.
          Exception ex2 = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
          // ошибку одного типа выбрасываем не чаще раза в минуту
          if (lastException == null 
            || lastException.GetType() != ex2.GetType()
            || (DateTime.Now - lastExceptionTime).TotalMinutes > 1)
          {
            lastExceptionTime = DateTime.Now;
            lastException = ex2;
            throw new AudioDecodingException(codecContext.codec_id, inBufferLength, lastException);
          }
        }
      }
      return IntPtr.Zero;
    }

    #endregion
    
    #region Explaination methods
    public static void ParseExtraData(IntPtr codecContextPtr)
    {
      // Reads the managed struct from the pointer, then parses its extradata.
      FFmpeg52.AVCodecContext codecContext = (FFmpeg52.AVCodecContext)Marshal.PtrToStructure(codecContextPtr, typeof(FFmpeg52.AVCodecContext));
      ParseExtraData(codecContext);
    }

    public static void ParseExtraData(FFmpeg52.AVCodecContext codecContext)
    {
      // A context with no extradata is ignored.
      if (codecContext.extradata_size > 0)
      {
        byte[] data = new byte[codecContext.extradata_size];
        Marshal.Copy(codecContext.extradata, data, 0, data.Length);
        ParseExtraData(codecContext.codec_id, data);
      }
    }
    /// <summary>
    /// Интерпретирует CodecSpecific параметры
    /// </summary>
    /// <param name="codecId">Кодек</param>
    /// <param name="extradata">специфичные для кодека данные</param>
    public static void ParseExtraData(FFmpeg52.CodecID codecId, byte[] extradata)
    {
      // Only AAC extradata is interpreted; every other codec is a no-op.
      switch (codecId)
      {
        case FFmpeg52.CodecID.CODEC_ID_AAC:
          {
            Peldatro.AudioVideoFormats.AAC.AACCore.ParseExtraData(extradata);
          }
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// parses accessisble codec-specific information from frame
    /// </summary>
    /// <param name="frame">buffer with frame data</param>
    /// <param name="length">length of frame data</param>
    /// <param name="codecSpecific">may be maximum information from container or RTP</param>
    public void ParseFrame(byte[] frame, int length, object codecSpecific = null)
    {
      // Passes the decoder's codec id and a fresh copy of its current extradata to the static
      // overload as codec-specific data.
      ParseFrame(frame, length, codecContext.codec_id, CodecExtraData);
    }

    /// <summary>
    /// parses accessisble codec-specific information from frame
    /// </summary>
    /// <param name="frame"></param>
    /// <param name="length"></param>
    /// <param name="codecId"></param>
    /// <param name="codecSpecific"></param>
    public static void ParseFrame(byte[] frame, int length, FFmpeg52.CodecID codecId, object codecSpecific = null)
    {
      switch (codecId)
      {
        case FFmpeg52.CodecID.CODEC_ID_AAC:
          {
            Peldatro.AudioVideoFormats.AAC.AACCore.ParseFrame(frame, length, codecSpecific);
          }
          break;
        default:
          break;
      }
    }
    #endregion

    [HandleProcessCorruptedStateExceptions()]
    public virtual void Dispose()
    {
      // Double-checked: a quick unlocked exit, then a second check under the lock, so only one
      // caller releases the resources.
      if ((bool)isDisposed)
        return;
      lock (isDisposed)
      {
        if ((bool)isDisposed)
          return;
        isDisposed = true;
        if (codecContextPtr != IntPtr.Zero)
        {
          try
          {
            // Frees the extradata buffer through the setter, which also writes the context back
            // before the flush.
            CodecExtraData = null;
            FFmpeg52.avcodec_flush_buffers(codecContextPtr);
            codecContext = (FFmpeg52.AVCodecContext)Marshal.PtrToStructure(codecContextPtr, typeof(FFmpeg52.AVCodecContext));
            if (codecContext.coded_frame != IntPtr.Zero)
              FFmpeg52.av_freep(codecContext.coded_frame);
            // avcodec_close runs only if the codec was opened, and only under CodecLock. If the
            // lock times out, closing is skipped, but av_free below still runs. A nonzero close
            // result is published, not thrown.
            if (isCodecOpen)
            {
              // кодек освобождаем в lock регионе
              int res = 0;
              if (FFmpeg52.CodecLock.WaitOne(FFmpeg52.CodecLockTimeout, false))
              {
                try
                {
                  res = FFmpeg52.avcodec_close(codecContextPtr);
                }
                finally
                {
                  FFmpeg52.CodecLock.Set();
                  if (res != 0)
                    ExceptionManager.Publish(new AudioDecoderDisposeException("codecContextPtr", new CloseCodecException(codecContext.codec_id, res)));
                }
              }
            }
            FFmpeg52.av_free(codecContextPtr);
          }
          catch (Exception ex)
          {
            // Errors here are published, not rethrown, and the finally block zeroes the pointer
            // either way.
            Exception ex2 = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
            ExceptionManager.Publish(new AudioDecoderDisposeException("codecContextPtr", ex2));
          }
          finally
          {
            codecContextPtr = IntPtr.Zero;
          }
        }
        // Each buffer is freed in its own try, so one failure does not stop the others. Every
        // pointer is zeroed afterwards.
        if (inBufferPtr != IntPtr.Zero)
        {
          try
          {
            Marshal.FreeHGlobal(inBufferPtr);
          }
          catch (Exception ex)
          {
            ExceptionManager.Publish(new AudioDecoderDisposeException("inBufferPtr", ex));
          }
          finally
          {
            inBufferPtr = IntPtr.Zero;
          }
        }
        if (outBufferPtr != IntPtr.Zero)
        {
          try
          {
            Marshal.FreeHGlobal(outBufferPtr);
          }
          catch (Exception ex)
          {
            ExceptionManager.Publish(new AudioDecoderDisposeException("outBufferPtr", ex));
          }
          finally
          {
            outBufferPtr = IntPtr.Zero;
          }
        }
        if (packetPtr != IntPtr.Zero)
        {
          try
          {
            Marshal.FreeCoTaskMem(packetPtr);
          }
          catch (Exception ex)
          {
            ExceptionManager.Publish(new AudioDecoderDisposeException("packetPtr", ex));
          }
          finally
          {
            packetPtr = IntPtr.Zero;
          }
        }
      }
    }
  }
}
