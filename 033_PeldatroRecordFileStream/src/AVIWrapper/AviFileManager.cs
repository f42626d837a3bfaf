// Stands in for the avifil32 writer: records streams into an AVI file in managed code. Frames go
// into the movi list as they come; the headers are written with the first frame and again, with
// the final lengths and the idx1 index, on Close.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using DirectShowLib;
using Peldatro.RecordFileStream;
using VideoSource;

namespace Peldatro.AVIWrapper
{
    /// <summary>
    /// Plain holder for a VideoStream, an AudioStream and a flag that callers set; the writer below
    /// works with the stream objects directly.
    /// </summary>
    public class AviFileParams : IFileParams
    {
        public VideoStream videoStream;
        public AudioStream audioStream;

        public bool isIntraFrameSended { get; set; }
    }

    /// <summary>
    /// Bytes 0 to 11 hold "RIFF", the file size and "AVI ". The hdrl list follows, then a JUNK
    /// chunk pads up to HeaderSpace. The movi LIST header sits at HeaderSpace, so the first chunk
    /// starts at 4108, and idx1 follows the last chunk. Every write and Close takes the lock on
    /// streams, so chunks from several threads go out one at a time.
    /// </summary>
    public class AviFileManager
    {
        // the movi list starts here; the headers and a JUNK chunk fill the space before it
        private const int HeaderSpace = 4096;

        private FileStream file;
        /// <summary>
        /// Also serves as the lock for all writes. A stream's place in this list is its Number and
        /// the prefix of its chunk id.
        /// </summary>
        private readonly List<AviStream> streams = new List<AviStream>();
        /// <summary>
        /// Holds one entry per chunk in the order written, empty repeat chunks included; Close
        /// writes them out as idx1.
        /// </summary>
        private readonly List<AVIINDEXENTRY> index = new List<AVIINDEXENTRY>();
        /// <summary>
        /// False until the first chunk. While it is false, WriteHeaders writes the RIFF and movi
        /// sizes as 0; once Close sets it, the real sizes are written.
        /// </summary>
        private bool headerWritten;

        /// <summary>
        /// Creates the file fileName; only new files are written (open is false in every caller).
        /// </summary>
        public AviFileManager(string fileName, bool open)
        {
            // FileMode.Create truncates an existing file of that name, and FileShare.Read lets
            // others read the file while it is being recorded.
            file = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
        }

        /// <summary>
        /// isCompressed: the frames are bitmaps of pixelFormat for the codec fourcc to compress;
        /// no codec runs here, so they are stored uncompressed. Otherwise they are already coded
        /// as fourcc.
        /// </summary>
        public VideoStream AddVideoStream(bool isCompressed, int frameRate, int frameSize, int width, int height, PixelFormat pixelFormat, int fourcc, int quality)
        {
            // Number is the count before adding, so the first stream is 0 and its chunks are
            // tagged "00dc".
            VideoStream stream = new VideoStream(this, streams.Count);
            // A handler of 0 marks the stored frames as uncompressed; otherwise it is the caller's
            // fourcc.
            stream.Header.Handler = isCompressed ? 0 : fourcc;
            // Rate / Scale is frames per second, so a frameRate of 25 becomes 40000 microseconds
            // per frame in avih.
            stream.Header.Scale = 1;
            stream.Header.Rate = frameRate;
            stream.Header.Quality = quality;
            stream.Header.SuggestedBufferSize = frameSize;
            stream.Header.Frame = new Rectangle(0, 0, width, height);
            stream.Format.Resolution = new VideoResolution(width, height);
            stream.Format.VideoCompression = stream.Header.Handler;
            AddStream(stream);
            return stream;
        }

        public AudioStream AddAudioStream(int samplesPerSec, int bitsPerSample, int formatTag, int start = 0)
        {
            AudioStream stream = new AudioStream(this, streams.Count);
            WaveFormatEx format = new WaveFormatEx();
            format.wFormatTag = (short)formatTag;
            // There is always one channel, so a block is a single sample.
            format.nChannels = 1;
            format.nSamplesPerSec = samplesPerSec;
            format.wBitsPerSample = (short)bitsPerSample;
            // This is bytes per sample, rounded up and at least 1: 16 bits give 2, 12 bits give 2,
            // 8 bits give 1.
            format.nBlockAlign = (short)Math.Max(1, (bitsPerSample + 7) / 8);
            format.nAvgBytesPerSec = samplesPerSec * format.nBlockAlign;
            stream.Format.WaveFormatEx = format;
            // Scale is the block size and Rate the byte rate, so Rate / Scale is the sample rate,
            // and SampleSize makes Length count samples rather than chunks.
            stream.Header.Scale = format.nBlockAlign;
            stream.Header.Rate = format.nAvgBytesPerSec;
            stream.Header.SampleSize = format.nBlockAlign;
            stream.Header.Start = start;
            AddStream(stream);
            return stream;
        }

        private void AddStream(AviStream stream)
        {
            lock (streams)
                streams.Add(stream);
        }

        /// <summary>
        /// Appends one chunk to the movi list and records it for idx1. The first call writes the
        /// headers first, because they fill the file from offset 0 up to the movi list.
        /// </summary>
        internal void WriteChunk(AviStream stream, byte[] data, int length, int flags)
        {
            lock (streams)
            {
                if (!headerWritten)
                {
                    WriteHeaders();
                    headerWritten = true;
                }
                // The id is the two-digit stream number plus "dc" for video or "wb" for audio,
                // e.g. "01wb" when the second stream is audio.
                string id = stream.Number.ToString("00") + (stream is VideoStream ? "dc" : "wb");
                // WriteHeaders leaves the position inside the header area, so chunks are placed at
                // the current end.
                file.Seek(0, SeekOrigin.End);
                // Offsets count from the "movi" fourcc at HeaderSpace + 8, so the first chunk, at
                // 4108, gets offset 4.
                index.Add(new AVIINDEXENTRY(id, flags, (int)(file.Position - HeaderSpace - 8), length));
                file.Write(System.Text.Encoding.ASCII.GetBytes(id), 0, 4);
                file.Write(BitConverter.GetBytes(length), 0, 4);
                file.Write(data, 0, length);
                // RIFF chunks start on even offsets, so an odd length gets one pad byte that
                // neither the size field nor the index counts.
                if ((length & 1) == 1)
                    file.WriteByte(0);
                // Flushing after each chunk keeps everything recorded so far on disk even if Close
                // is never reached.
                file.Flush();
            }
        }

        private void WriteHeaders()
        {
            AvihCHUNK avih = new AvihCHUNK();
            // Frame size, rate and frame count in avih come from the first video stream only;
            // without one, they are 0.
            VideoStream video = streams.Find(s => s is VideoStream) as VideoStream;
            avih.Resolution = video != null ? video.Format.Resolution : new VideoResolution(0, 0);
            // This is integer division: Scale 1 and Rate 30 give 33333.
            avih.MicroSecPerSecFrame = video != null && video.Header.Rate > 0 ? 1000000 * video.Header.Scale / video.Header.Rate : 0;
            // On the first call this is 0, since AddFrame counts frames only after WriteChunk
            // returns.
            avih.TotalFrames = video != null ? video.Header.Length : 0;
            avih.Streams = streams.Count;
            avih.Flags = 0x10 | 0x100;  // has index, interleaved

            ListCHUNK hdrl = new ListCHUNK("hdrl");
            hdrl.AddChunk(avih);
            foreach (AviStream stream in streams)
            {
                ListCHUNK strl = new ListCHUNK("strl");
                strl.AddChunk(stream.Header);
                strl.AddChunk(stream.Format);
                hdrl.AddChunk(strl);
            }
            byte[] headers = hdrl.ToByteArray();
            // The 12-byte RIFF header and the 8-byte JUNK header must fit beside hdrl. Larger
            // headers throw before anything is written, so the first frame or Close fails.
            if (headers.Length + 12 + 8 > HeaderSpace)
                throw new IOException("AVI headers exceed " + HeaderSpace + " bytes");

            // This value is used only once headerWritten is true. The floor covers a file with no
            // chunk yet: 4108 gives a RIFF size of 4100.
            long end = Math.Max(file.Length, HeaderSpace + 12);
            file.Seek(0, SeekOrigin.Begin);
            // The writer is not disposed, since disposing a BinaryWriter closes the FileStream
            // under it.
            BinaryWriter writer = new BinaryWriter(file);
            writer.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
            writer.Write((int)(headerWritten ? end - 8 : 0));
            writer.Write(System.Text.Encoding.ASCII.GetBytes("AVI "));
            writer.Write(headers);
            writer.Write(System.Text.Encoding.ASCII.GetBytes("JUNK"));
            // The JUNK payload runs from after this size field to HeaderSpace. With 1000 bytes of
            // hdrl, "JUNK" ends at 1016, the size is 3076, and the zeros end exactly at 4096.
            writer.Write(HeaderSpace - (int)file.Position - 4);
            writer.Write(new byte[HeaderSpace - (int)file.Position]);
            writer.Write(System.Text.Encoding.ASCII.GetBytes("LIST"));
            // This counts from the "movi" fourcc to the end of the file, idx1 included; Close then
            // overwrites it with the size up to the last chunk.
            writer.Write((int)(headerWritten ? end - HeaderSpace - 8 : 0));
            writer.Write(System.Text.Encoding.ASCII.GetBytes("movi"));
            writer.Flush();
        }

        /// <summary>
        /// Writes idx1 after the last chunk, rewrites the headers with the final lengths and
        /// patches the movi size. The file is closed even when a step throws, and later calls do
        /// nothing.
        /// </summary>
        public void Close()
        {
            lock (streams)
            {
                if (file == null)
                    return;
                try
                {
                    // A file with no chunks still gets its headers first, so idx1 lands after the
                    // movi header rather than at offset 0. Setting the flag makes the next
                    // WriteHeaders write real sizes.
                    if (!headerWritten)
                        WriteHeaders();
                    headerWritten = true;
                    file.Seek(0, SeekOrigin.End);
                    long moviEnd = file.Position;
                    byte[] entries = new byte[index.Count * AVIINDEXENTRY.Length];
                    int offset = 0;
                    foreach (AVIINDEXENTRY entry in index)
                        entry.ToByteArray(entries, ref offset);
                    file.Write(System.Text.Encoding.ASCII.GetBytes("idx1"), 0, 4);
                    file.Write(BitConverter.GetBytes(entries.Length), 0, 4);
                    file.Write(entries, 0, entries.Length);
                    // the movi list ends where idx1 begins
                    file.SetLength(file.Position);
                    // With idx1 in place, the RIFF size covers the whole file, and avih and strh
                    // carry the final frame and sample counts.
                    WriteHeaders();
                    file.Seek(HeaderSpace + 4, SeekOrigin.Begin);
                    // The movi size field sits at HeaderSpace + 4 and measures from the "movi"
                    // fourcc to moviEnd. A last chunk ending at 5000 gives 896, which keeps idx1
                    // outside the list.
                    file.Write(BitConverter.GetBytes((int)(moviEnd - HeaderSpace - 8)), 0, 4);
                }
                finally
                {
                    // The file is released and nulled even if writing failed, so the exception
                    // still reaches the caller while a repeated Close returns early.
                    file.Dispose();
                    file = null;
                }
            }
        }
    }

    /// <summary>
    /// Holds the owner, the stream number and the strh and strf chunks that WriteHeaders
    /// serializes; the subclasses' AddFrame writes through the owner and advances Header.Length.
    /// </summary>
    public abstract class AviStream
    {
        internal readonly AviFileManager File;
        internal readonly int Number;
        internal readonly StrhCHUNK Header;
        internal readonly StrfCHUNK Format;

        internal AviStream(AviFileManager file, int number, StreamType type)
        {
            File = file;
            Number = number;
            Header = new StrhCHUNK(type);
            Format = new StrfCHUNK(type);
        }

        /// <summary>
        /// Copies length bytes out of unmanaged memory, so the native buffer must hold at least
        /// that many.
        /// </summary>
        protected static byte[] ToArray(IntPtr data, int length)
        {
            byte[] buffer = new byte[length];
            Marshal.Copy(data, buffer, 0, length);
            return buffer;
        }
    }

    public class VideoStream : AviStream
    {
        internal VideoStream(AviFileManager file, int number) : base(file, number, StreamType.vids) { }

        /// <summary>
        /// Left to callers that want the rate kept as given; the rate is always written as given.
        /// </summary>
        public bool IsFrameRateTune { get; set; }

        /// <summary>
        /// Writes the frame and numFrames - 1 empty chunks after it, which repeat it. Returns 0.
        /// </summary>
        public int AddFrame(byte[] data, int length, bool isKeyFrame, int numFrames)
        {
            // 0x10 is the AVI key-frame flag stored in idx1.
            File.WriteChunk(this, data, length, isKeyFrame ? 0x10 : 0);
            // For numFrames 3, this writes one data chunk and two zero-length chunks, each with
            // its own index entry.
            for (int i = 1; i < numFrames; i++)
                File.WriteChunk(this, data, 0, 0);
            // A numFrames of 0 or 1 both count one frame, matching the single chunk written.
            Header.Length += Math.Max(numFrames, 1);
            return 0;
        }

        public int AddFrame(IntPtr data, int length, bool isKeyFrame, int numFrames)
        {
            return AddFrame(ToArray(data, length), length, isKeyFrame, numFrames);
        }
    }

    public class AudioStream : AviStream
    {
        internal AudioStream(AviFileManager file, int number) : base(file, number, StreamType.auds) { }

        /// <summary>
        /// Samples written so far.
        /// </summary>
        public int CountSamples { get { return Header.Length; } }

        public WaveFormatEx WaveFormat { get { return Format.WaveFormatEx; } }

        public void AddFrame(byte[] data, int length, int flags = 0)
        {
            // Every audio chunk is flagged as a key frame, whatever flags the caller passes.
            File.WriteChunk(this, data, length, flags | 0x10);
            // Only whole blocks are counted: 321 bytes of 16-bit audio add 160 samples, and the
            // odd byte is not counted.
            Header.Length += length / Header.SampleSize;
        }

        public void AddFrame(IntPtr data, int length, int flags = 0)
        {
            AddFrame(ToArray(data, length), length, flags);
        }
    }
}
