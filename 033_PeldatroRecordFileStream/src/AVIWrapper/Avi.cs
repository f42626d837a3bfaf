// Stands in for avifil32.dll (Video for Windows), which exists only on Windows: the AVIFile calls
// the record code makes, implemented in managed code over RIFF AVI files. Handles are small ids.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Peldatro.AVIWrapper
{
    /// <summary>
    /// These are HRESULTs with the high bit set, so each one is negative once cast unchecked to
    /// int, while success is returned as 0.
    /// </summary>
    public enum AviError : uint
    {
        AVIERR_BADFORMAT = 0x80044066,
        AVIERR_BADHANDLE = 0x8004406C,
        AVIERR_FILEREAD = 0x8004406D,
        AVIERR_FILEOPEN = 0x8004406F,
        AVIERR_NODATA = 0x80044073,
        AVIERR_BUFFERTOOSMALL = 0x80044074
    }

    public static class AviUtils
    {
        // avifil32 needed AVIFileInit/AVIFileExit around its use; the managed reader needs nothing.
        public static void FileInit() { }
        public static void FileExit() { }
    }

    public static class Avi
    {
        /// <summary>
        /// FourCC packs the first character into the low byte. These values therefore equal the
        /// fccType that a little-endian Int32 read of a stream header gives, and can be compared
        /// directly with AVISTREAMINFO.fccType.
        /// </summary>
        public static readonly int streamtypeVIDEO = FourCC("vids");
        public static readonly int streamtypeAUDIO = FourCC("auds");

        /// <summary>
        /// With Pack 2 and no gaps, Marshal.SizeOf gives 40 bytes, the length ReadFormat treats as
        /// the header before any extra data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct BITMAPINFOHEADER
        {
            public int biSize;
            public int biWidth;
            public int biHeight;
            public short biPlanes;
            public short biBitCount;
            public int biCompression;
            public int biSizeImage;
            public int biXPelsPerMeter;
            public int biYPelsPerMeter;
            public int biClrUsed;
            public int biClrImportant;
        }

        /// <summary>
        /// Pack 2 keeps this struct at 18 bytes (2+2+4+4+2+2+2) with no trailing padding, so extra
        /// data is taken from byte 18 of the strf chunk.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct WAVEFORMATEX
        {
            public ushort wFormatTag;
            public ushort nChannels;
            public uint nSamplesPerSec;
            public uint nAvgBytesPerSec;
            public ushort nBlockAlign;
            public ushort wBitsPerSample;
            public ushort cbSize;
        }

        /// <summary>
        /// Fixed size of the extra-data arrays; ReadFormat copies at most this many bytes after the
        /// header and drops the rest.
        /// </summary>
        public const int ExtraDataLength = 1024;

        public struct BITMAPINFOHEADEREXTRADATA
        {
            public BITMAPINFOHEADER BitmapInfoHeader;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ExtraDataLength)]
            public byte[] ExtraData;
        }

        public struct WAVEFORMATEXTRADATA
        {
            public WAVEFORMATEX WaveFormatEx;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ExtraDataLength)]
            public byte[] ExtraData;
        }

        /// <summary>
        /// Filled from the strh chunk, except dwLength, which Parse counts from the indexed chunks.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct AVISTREAMINFO
        {
            public int fccType;
            public int fccHandler;
            public int dwFlags;
            public int dwCaps;
            public short wPriority;
            public short wLanguage;
            public int dwScale;
            public int dwRate;
            public int dwStart;
            public int dwLength;
            public int dwInitialFrames;
            public int dwSuggestedBufferSize;
            public int dwQuality;
            public int dwSampleSize;
            public int rcFrameLeft, rcFrameTop, rcFrameRight, rcFrameBottom;
            public int dwEditCount;
            public int dwFormatChangeCount;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szName;
        }

        /// <summary>
        /// Parse sets scale, rate and length from the first video stream, and dwStreams from the
        /// stream count.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct AVIFILEINFO
        {
            public int dwMaxBytesPerSec;
            public int dwFlags;
            public int dwCaps;
            public int dwStreams;
            public int dwSuggestedBufferSize;
            public int dwWidth;
            public int dwHeight;
            public int dwScale;
            public int dwRate;
            public int dwLength;
            public int dwEditCount;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szFileType;
        }

        /// <summary>
        /// Little-endian packing: "vids" gives 'v' | 'i'&lt;&lt;8 | 'd'&lt;&lt;16 | 's'&lt;&lt;24.
        /// The string needs at least four characters; any beyond four are ignored.
        /// </summary>
        public static int FourCC(string s)
        {
            return s[0] | (s[1] << 8) | (s[2] << 16) | (s[3] << 24);
        }

        #region Handles
        /// <summary>
        /// Offsets, Sizes, Keys and FirstSamples are parallel lists: entry i of each describes the
        /// stream's i-th data chunk, in index or file order.
        /// </summary>
        private class AviReaderStream
        {
            public AviReaderFile File;
            public AVISTREAMINFO Info;
            public byte[] Format;
            // offset of each chunk's data in the file, its size and key flag
            public List<long> Offsets = new List<long>();
            public List<int> Sizes = new List<int>();
            public List<bool> Keys = new List<bool>();
            /// <summary>
            /// The number of the first sample in each chunk, counting from 0. For a variable-size
            /// stream this equals the chunk index; for audio with a 4-byte sample size and
            /// 4000-byte chunks it runs 0, 1000, 2000.
            /// </summary>
            public List<long> FirstSamples = new List<long>();
        }

        private class AviReaderFile
        {
            public FileStream Stream;
            public AVIFILEINFO Info;
            public List<AviReaderStream> Streams = new List<AviReaderStream>();
            /// <summary>
            /// Counts the file handle plus one for every stream handle taken from it. The
            /// FileStream is closed only when the last of these is released, so streams stay
            /// readable after AVIFileRelease.
            /// </summary>
            public int References = 1;
        }

        /// <summary>
        /// Maps the ids handed out as IntPtr values to their objects; the IntPtr is never a real
        /// pointer. Every access takes a lock on this dictionary, and the same lock guards
        /// References.
        /// </summary>
        private static readonly Dictionary<int, object> handles = new Dictionary<int, object>();
        private static int lastHandle;

        /// <summary>
        /// Ids start at 1 and only increase, so a released id is never handed out again.
        /// </summary>
        private static IntPtr AddHandle(object o)
        {
            lock (handles)
            {
                handles[++lastHandle] = o;
                return new IntPtr(lastHandle);
            }
        }

        /// <summary>
        /// A handle of the other kind returns null through the as-cast, so passing a stream handle
        /// where a file handle is expected gives AVIERR_BADHANDLE.
        /// </summary>
        private static T GetHandle<T>(IntPtr handle) where T : class
        {
            object o;
            lock (handles)
                return handles.TryGetValue((int)handle, out o) ? o as T : null;
        }

        /// <summary>
        /// The id is removed first, so a second release of the same handle finds nothing and cannot
        /// decrement the count twice.
        /// </summary>
        private static void Release(AviReaderFile file, IntPtr handle)
        {
            lock (handles)
            {
                handles.Remove((int)handle);
                if (--file.References == 0)
                    file.Stream.Dispose();
            }
        }
        #endregion

        #region AVIFile
        /// <summary>
        /// Opens read-only while allowing other writers and deletes, so a recording still being
        /// written can be read. A handle is registered only after Parse succeeds.
        /// </summary>
        public static int AVIFileOpen(ref IntPtr ppfile, string szFile, uint uMode, int pclsidHandler)
        {
            FileStream stream = null;
            try
            {
                stream = new FileStream(szFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                AviReaderFile file = new AviReaderFile() { Stream = stream };
                if (!Parse(file))
                {
                    stream.Dispose();
                    return unchecked((int)AviError.AVIERR_BADFORMAT);
                }
                ppfile = AddHandle(file);
                return 0;
            }
            catch (Exception ex)
            {
                if (stream != null) stream.Dispose();
                // A null stream means the FileStream constructor itself failed, reported as
                // AVIERR_FILEOPEN. An IOException during parsing, including the
                // EndOfStreamException of a truncated file, gives AVIERR_FILEREAD; anything else
                // gives AVIERR_BADFORMAT.
                return unchecked((int)(stream == null ? AviError.AVIERR_FILEOPEN : ex is IOException ? AviError.AVIERR_FILEREAD : AviError.AVIERR_BADFORMAT));
            }
        }

        public static int AVIFileInfo(IntPtr pfile, ref AVIFILEINFO pfi, int lSize)
        {
            AviReaderFile file = GetHandle<AviReaderFile>(pfile);
            if (file == null) return unchecked((int)AviError.AVIERR_BADHANDLE);
            // Copies the struct, so later changes on either side do not affect the other.
            pfi = file.Info;
            return 0;
        }

        /// <summary>
        /// lParam picks the n-th stream of the given type, counting from 0. With two audio streams,
        /// lParam 1 passes the first match, where the post-decrement turns it to 0, and returns the
        /// second. AVIERR_NODATA means there are fewer matches.
        /// </summary>
        public static int AVIFileGetStream(IntPtr pfile, ref IntPtr ppavi, int fccType, int lParam)
        {
            AviReaderFile file = GetHandle<AviReaderFile>(pfile);
            if (file == null) return unchecked((int)AviError.AVIERR_BADHANDLE);
            foreach (AviReaderStream s in file.Streams)
                if (s.Info.fccType == fccType && lParam-- == 0)
                {
                    // The file's count goes up under the same lock Release uses, so concurrent
                    // calls cannot lose an update.
                    lock (handles) file.References++;
                    ppavi = AddHandle(s);
                    return 0;
                }
            return unchecked((int)AviError.AVIERR_NODATA);
        }

        public static int AVIFileRelease(IntPtr pfile)
        {
            AviReaderFile file = GetHandle<AviReaderFile>(pfile);
            // Returns 0 even for an unknown or already released handle.
            if (file != null) Release(file, pfile);
            return 0;
        }
        #endregion

        #region AVIStream
        public static int AVIStreamRelease(IntPtr pavi)
        {
            AviReaderStream s = GetHandle<AviReaderStream>(pavi);
            if (s != null) Release(s.File, pavi);
            return 0;
        }

        public static int AVIStreamInfo(IntPtr pavi, ref AVISTREAMINFO psi, int lSize)
        {
            AviReaderStream s = GetHandle<AviReaderStream>(pavi);
            if (s == null) return unchecked((int)AviError.AVIERR_BADHANDLE);
            psi = s.Info;
            return 0;
        }

        public static int AVIStreamStart(int pavi)
        {
            AviReaderStream s = GetHandle<AviReaderStream>(new IntPtr(pavi));
            // Takes the handle as an int; an unknown handle returns -1.
            return s == null ? -1 : s.Info.dwStart;
        }

        /// <summary>
        /// This overload only reports the format length in cbFormat; lpFormat is not written.
        /// </summary>
        public static int AVIStreamReadFormat(IntPtr pavi, int lPos, int lpFormat, ref int cbFormat)
        {
            AviReaderStream s = GetHandle<AviReaderStream>(pavi);
            if (s == null) return unchecked((int)AviError.AVIERR_BADHANDLE);
            cbFormat = s.Format.Length;
            return 0;
        }

        public static int AVIStreamReadFormat(IntPtr pavi, int lPos, ref BITMAPINFOHEADEREXTRADATA lpFormat, ref int cbFormat)
        {
            byte[] extra;
            int result = ReadFormat(pavi, ref lpFormat.BitmapInfoHeader, out extra, ref cbFormat);
            lpFormat.ExtraData = extra;
            return result;
        }

        public static int AVIStreamReadFormat(IntPtr pavi, int lPos, ref WAVEFORMATEXTRADATA lpFormat, ref int cbFormat)
        {
            byte[] extra;
            int result = ReadFormat(pavi, ref lpFormat.WaveFormatEx, out extra, ref cbFormat);
            lpFormat.ExtraData = extra;
            return result;
        }

        /// <summary>
        /// The strf bytes are copied into a buffer at least as long as the header, so a short
        /// format leaves the rest of the header zero. The header is marshalled from that copy and
        /// the bytes after it go to extra. Example: a 40-byte video strf fills the header, leaves
        /// extra all zero and sets cbFormat to 40.
        /// </summary>
        private static int ReadFormat<T>(IntPtr pavi, ref T header, out byte[] extra, ref int cbFormat) where T : struct
        {
            // Allocated before the handle check, so even on AVIERR_BADHANDLE the caller's
            // ExtraData gets a fresh zeroed array.
            extra = new byte[ExtraDataLength];
            AviReaderStream s = GetHandle<AviReaderStream>(pavi);
            if (s == null) return unchecked((int)AviError.AVIERR_BADHANDLE);
            int headerLength = Marshal.SizeOf(typeof(T));
            byte[] format = new byte[Math.Max(headerLength, s.Format.Length)];
            Buffer.BlockCopy(s.Format, 0, format, 0, s.Format.Length);
            // Pinned so the address given to PtrToStructure cannot move during the copy; it is
            // freed in finally even if marshalling throws.
            GCHandle pin = GCHandle.Alloc(format, GCHandleType.Pinned);
            try
            {
                header = (T)Marshal.PtrToStructure(pin.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                pin.Free();
            }
            Buffer.BlockCopy(format, headerLength, extra, 0, Math.Min(extra.Length, format.Length - headerLength));
            cbFormat = s.Format.Length;
            return 0;
        }

        /// <summary>
        /// Reads samples from lStart. Video and variable-size audio give one chunk a sample; audio
        /// with a sample size reads whole samples across chunks, as many as the buffer holds.
        /// lSamples -1 reads the rest of the chunk the position falls in.
        /// </summary>
        public static int AVIStreamRead(IntPtr pavi, int lStart, int lSamples, IntPtr lpBuffer, int cbBuffer, ref int plBytes, ref int plSamples)
        {
            // Zeroed first so that every error return reports nothing read.
            plBytes = plSamples = 0;
            AviReaderStream s = GetHandle<AviReaderStream>(pavi);
            if (s == null) return unchecked((int)AviError.AVIERR_BADHANDLE);
            int sampleSize = s.Info.dwSampleSize;
            // lStart becomes a 0-based index into the stream: with dwStart 5, sample 5 is index 0.
            lStart -= s.Info.dwStart;
            if (lStart < 0 || lStart >= s.Info.dwLength) return unchecked((int)AviError.AVIERR_NODATA);
            // All streams of a file share one FileStream. The seek and read of each chunk are done
            // under the file's lock, so another stream cannot move the position in between.
            lock (s.File)
            {
                if (sampleSize <= 0)
                {
                    // In a variable-size stream, sample n is chunk n and lSamples is not used. A
                    // zero lpBuffer asks only for the size, returned in plBytes without reading or
                    // checking cbBuffer.
                    int size = s.Sizes[lStart];
                    if (lpBuffer != IntPtr.Zero && size > cbBuffer) return unchecked((int)AviError.AVIERR_BUFFERTOOSMALL);
                    if (lpBuffer != IntPtr.Zero && size > 0 && !ReadChunk(s, lStart, 0, lpBuffer, size)) return unchecked((int)AviError.AVIERR_FILEREAD);
                    plBytes = size;
                    plSamples = 1;
                    return 0;
                }
                int chunk = s.FirstSamples.BinarySearch(lStart);
                // BinarySearch on the ascending first-sample list returns the index on an exact
                // match, and otherwise the complement of the next larger entry; one less than that
                // is the chunk holding lStart. With FirstSamples 0, 1000, 2000 and lStart 1500 it
                // returns ~2, so chunk 1.
                if (chunk < 0) chunk = ~chunk - 1;
                if (lSamples < 0)
                    lSamples = (int)(s.FirstSamples[chunk] + s.Sizes[chunk] / sampleSize - lStart);
                // Limited by the request, by the whole samples that fit in cbBuffer and by the
                // stream's end. A buffer smaller than one sample gives 0 and
                // AVIERR_BUFFERTOOSMALL.
                int samples = Math.Min(Math.Min(lSamples, cbBuffer / sampleSize), s.Info.dwLength - lStart);
                if (samples <= 0) return unchecked((int)AviError.AVIERR_BUFFERTOOSMALL);
                long sample = lStart;
                while (sample < lStart + samples && chunk < s.Sizes.Count)
                {
                    // Only the first chunk can have a skip; every later chunk starts at its first
                    // sample, so its skip is 0. Continuing the example, 500 samples (2000 bytes)
                    // of chunk 1 are skipped and its last 2000 bytes are read.
                    int skip = (int)(sample - s.FirstSamples[chunk]) * sampleSize;
                    int bytes = (int)Math.Min(s.Sizes[chunk] - skip, (lStart + samples - sample) * sampleSize);
                    if (bytes > 0 && !ReadChunk(s, chunk, skip, lpBuffer + plBytes, bytes)) return unchecked((int)AviError.AVIERR_FILEREAD);
                    plBytes += Math.Max(bytes, 0);
                    // Advances by whole samples; a zero-size chunk adds nothing and the loop moves
                    // on to the next chunk.
                    sample += Math.Max(bytes, 0) / sampleSize;
                    chunk++;
                }
                plSamples = (int)(sample - lStart);
                return 0;
            }
        }

        private static bool ReadChunk(AviReaderStream s, int chunk, int skip, IntPtr buffer, int length)
        {
            byte[] data = new byte[length];
            s.File.Stream.Seek(s.Offsets[chunk] + skip, SeekOrigin.Begin);
            int read = 0, n;
            // Read can return fewer bytes than asked, so this loops until the length is met or the
            // stream ends.
            while (read < length && (n = s.File.Stream.Read(data, read, length - read)) > 0)
                read += n;
            // At the end of a file still being written, fewer bytes may arrive. Those bytes are
            // copied and false is returned, which the caller reports as AVIERR_FILEREAD.
            Marshal.Copy(data, 0, buffer, read);
            return read == length;
        }

        /// <summary>
        /// FIND_NEXT (1) searches forward from lPos, otherwise backward; FIND_KEY (0x10) takes key
        /// samples, FIND_ANY (0x20) any sample that has data. Returns -1 when none is found.
        /// </summary>
        public static int AVIStreamFindSample(IntPtr pavi, int lPos, int lFlags)
        {
            AviReaderStream s = GetHandle<AviReaderStream>(pavi);
            if (s == null || s.Keys.Count == 0) return -1;
            bool forward = (lFlags & 0x01) != 0;
            bool key = (lFlags & 0x10) != 0;
            int start = s.Info.dwStart;
            // For fixed-size audio every position holds data, so lPos is only clamped into the
            // stream: start 0, length 2000 and lPos 5000 give 1999.
            if (s.Info.dwSampleSize > 0)
                return Math.Max(start, Math.Min(lPos, start + s.Info.dwLength - 1));
            // The scan starts at lPos, made relative and clamped to the chunk list, so a position
            // past the end starts at the last chunk. It then walks one chunk at a time in the
            // chosen direction. Without FIND_KEY, chunks of size 0 are passed over.
            for (int pos = Math.Max(0, Math.Min(lPos - start, s.Keys.Count - 1)); pos >= 0 && pos < s.Keys.Count; pos += forward ? 1 : -1)
                if (key ? s.Keys[pos] : s.Sizes[pos] > 0)
                    return pos + start;
            return -1;
        }

        public static int AVIStreamSampleToTime(IntPtr pavi, int lSample)
        {
            AviReaderStream s = GetHandle<AviReaderStream>(pavi);
            if (s == null || s.Info.dwRate == 0) return -1;
            lSample = Math.Max(s.Info.dwStart, Math.Min(lSample, s.Info.dwStart + s.Info.dwLength));
            // Milliseconds are sample × scale × 1000 / rate, computed in long to avoid overflow
            // and rounded down: with scale 1 and rate 25, sample 10 gives 400. The sample is first
            // clamped to the stream, with one past its last sample allowed.
            return (int)((long)lSample * s.Info.dwScale * 1000 / s.Info.dwRate);
        }

        /// <summary>
        /// The sample shown at lTime: the last one whose time (as AVIStreamSampleToTime gives it)
        /// is not after lTime.
        /// </summary>
        public static int AVIStreamTimeToSample(IntPtr pavi, int lTime)
        {
            AviReaderStream s = GetHandle<AviReaderStream>(pavi);
            if (s == null || s.Info.dwRate == 0) return -1;
            // Rounds so the result is the largest sample whose AVIStreamSampleToTime value is at
            // most lTime. With scale 1 and rate 25, lTime 399 gives (400×25−1)/1000 = 9 and lTime
            // 400 gives 10024/1000 = 10. Negative times give 0 before the clamp.
            long sample = lTime < 0 ? 0 : (((long)lTime + 1) * s.Info.dwRate - 1) / ((long)s.Info.dwScale * 1000);
            return (int)Math.Max(s.Info.dwStart, Math.Min(sample, s.Info.dwStart + s.Info.dwLength));
        }
        #endregion

        #region RIFF reading
        /// <summary>
        /// Walks the top-level chunks once, reading headers from hdrl, the bounds of movi and the
        /// idx1 entries. It then lists each stream's chunks, from idx1 when that has entries or
        /// else by scanning movi. Finally it derives stream lengths and the file's rate. Returns
        /// false when there is no movi list or no stream header.
        /// </summary>
        private static bool Parse(AviReaderFile file)
        {
            BinaryReader reader = new BinaryReader(file.Stream);
            long length = file.Stream.Length;
            if (length < 12 || ReadFourCC(reader) != "RIFF") return false;
            // The RIFF size is skipped; the real file length bounds the walk, so a file whose
            // header size was never updated still parses.
            reader.ReadInt32();
            if (ReadFourCC(reader) != "AVI ") return false;

            long moviStart = -1, moviEnd = -1;
            List<int[]> index = null;
            while (file.Stream.Position + 8 <= length)
            {
                string id = ReadFourCC(reader);
                long size = reader.ReadUInt32();
                // Chunk data is padded to an even length, so a 7-byte chunk is followed by one pad
                // byte before the next header.
                long next = file.Stream.Position + size + (size & 1);
                if (id == "LIST")
                {
                    string type = ReadFourCC(reader);
                    // The list's size counts the 4-byte type already read, hence the -4 when
                    // giving ParseHeaders the list's end.
                    if (type == "hdrl")
                        ParseHeaders(file, reader, file.Stream.Position - 4 + size);
                    else if (type == "movi")
                    {
                        // Points at the 'movi' type, the position idx1 offsets are normally
                        // relative to.
                        moviStart = file.Stream.Position - 4;
                        // A file still being written has no final size for movi yet.
                        moviEnd = size < 4 || next > length ? length : next;
                        // The walk jumps over movi's data to reach the idx1 chunk that follows it.
                        next = moviEnd;
                    }
                }
                else if (id == "idx1")
                {
                    index = new List<int[]>();
                    // Each idx1 entry is 16 bytes: chunk id, flags, offset and size. A truncated
                    // index stops at the end of the file.
                    for (long i = 0; i < size / 16 && file.Stream.Position + 16 <= length; i++)
                        index.Add(new int[] { reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32() });
                }
                file.Stream.Position = next;
            }
            if (moviStart < 0 || file.Streams.Count == 0) return false;

            if (index != null && index.Count > 0)
            {
                // idx1 offsets count from the 'movi' type, or from the file start in some writers
                long basePosition = index[0][2] < moviStart ? moviStart : 0;
                foreach (int[] entry in index)
                    AddChunk(file, entry[0], basePosition + entry[2] + 8, entry[3], (entry[1] & 0x10) != 0);
            }
            else
            {
                // Without an index every chunk counts as a key frame. The scan stops at a negative
                // size or at a chunk running past movi's end, as in a file cut off mid-write.
                file.Stream.Position = moviStart + 4;
                while (file.Stream.Position + 8 <= moviEnd)
                {
                    int id = reader.ReadInt32();
                    int size = reader.ReadInt32();
                    if (size < 0 || file.Stream.Position + size > moviEnd) break;
                    AddChunk(file, id, file.Stream.Position, size, true);
                    file.Stream.Position += size + (size & 1);
                }
            }

            foreach (AviReaderStream s in file.Streams)
            {
                if (s.Info.dwSampleSize > 0)
                {
                    long total = 0;
                    foreach (int size in s.Sizes) total += size;
                    // Fixed-size streams count samples, not chunks: 16-bit stereo audio with
                    // sample size 4 and two 4000-byte chunks gives 2000.
                    s.Info.dwLength = (int)(total / s.Info.dwSampleSize);
                }
                else
                    s.Info.dwLength = s.Sizes.Count;
                // file.Info.dwRate starts at 0 and the avih reading does not set it, so the first
                // video stream fixes the file's scale, rate and length. With no video stream they
                // stay 0.
                if (s.Info.fccType == streamtypeVIDEO && file.Info.dwRate == 0)
                {
                    file.Info.dwScale = s.Info.dwScale;
                    file.Info.dwRate = s.Info.dwRate;
                    file.Info.dwLength = s.Info.dwLength;
                }
            }
            file.Info.dwStreams = file.Streams.Count;
            return true;
        }

        private static void AddChunk(AviReaderFile file, int id, long offset, int size, bool key)
        {
            // A chunk id such as "01wb" holds the stream number as two decimal digits in its low
            // bytes and the type in its high two, so "01wb" gives stream 1, type "wb". Ids such as
            // "JUNK" or "ix00" give an out-of-range number or a wrong type and are dropped.
            int number = ((id & 0xFF) - '0') * 10 + ((id >> 8) & 0xFF) - '0';
            string type = Encoding.ASCII.GetString(BitConverter.GetBytes(id), 2, 2);
            if (number < 0 || number >= file.Streams.Count || (type != "dc" && type != "db" && type != "wb")) return;
            AviReaderStream s = file.Streams[number];
            // Each chunk's first sample follows on from the previous chunk: it adds that chunk's
            // whole samples for fixed-size streams, and 1 otherwise.
            long first = s.FirstSamples.Count == 0 ? 0 : s.FirstSamples[s.FirstSamples.Count - 1] +
                (s.Info.dwSampleSize > 0 ? s.Sizes[s.Sizes.Count - 1] / s.Info.dwSampleSize : 1);
            s.FirstSamples.Add(first);
            s.Offsets.Add(offset);
            s.Sizes.Add(size);
            s.Keys.Add(key);
        }

        /// <summary>
        /// Reads hdrl as a flat sequence. Nested lists such as strl are entered rather than
        /// skipped, and each strf is attached to the stream of the last strh before it.
        /// </summary>
        private static void ParseHeaders(AviReaderFile file, BinaryReader reader, long end)
        {
            AviReaderStream current = null;
            while (file.Stream.Position + 8 <= end)
            {
                string id = ReadFourCC(reader);
                int size = reader.ReadInt32();
                if (size < 0) break;
                long next = file.Stream.Position + size + (size & 1);
                if (id == "LIST")
                {
                    ReadFourCC(reader);
                    // There is no jump to next here, so reading continues with the first chunk
                    // inside the list.
                    continue;
                }
                if (id == "avih" && size >= 40)
                {
                    file.Info.dwMaxBytesPerSec = reader.ReadInt32();
                    reader.ReadInt32();
                    file.Info.dwFlags = reader.ReadInt32();
                    reader.ReadInt32();
                    reader.ReadInt32();
                    reader.ReadInt32();
                    file.Info.dwSuggestedBufferSize = reader.ReadInt32();
                    file.Info.dwWidth = reader.ReadInt32();
                    file.Info.dwHeight = reader.ReadInt32();
                }
                else if (id == "strh" && size >= 48)
                {
                    // A stream is added for every strh of 48 bytes or more, in file order, so its
                    // index is the stream number used in chunk ids.
                    current = new AviReaderStream() { File = file, Format = new byte[0] };
                    current.Info.fccType = reader.ReadInt32();
                    current.Info.fccHandler = reader.ReadInt32();
                    current.Info.dwFlags = reader.ReadInt32();
                    current.Info.wPriority = reader.ReadInt16();
                    current.Info.wLanguage = reader.ReadInt16();
                    current.Info.dwInitialFrames = reader.ReadInt32();
                    current.Info.dwScale = reader.ReadInt32();
                    current.Info.dwRate = reader.ReadInt32();
                    current.Info.dwStart = reader.ReadInt32();
                    // The header's length field is skipped; Parse counts the length from the
                    // chunks instead.
                    reader.ReadInt32();
                    current.Info.dwSuggestedBufferSize = reader.ReadInt32();
                    current.Info.dwQuality = reader.ReadInt32();
                    current.Info.dwSampleSize = reader.ReadInt32();
                    // The 48 bytes read above run up to dwSampleSize; the frame rectangle, four
                    // 16-bit values, needs 56 bytes in all.
                    if (size >= 56)
                    {
                        current.Info.rcFrameLeft = reader.ReadInt16();
                        current.Info.rcFrameTop = reader.ReadInt16();
                        current.Info.rcFrameRight = reader.ReadInt16();
                        current.Info.rcFrameBottom = reader.ReadInt16();
                    }
                    file.Streams.Add(current);
                }
                else if (id == "strf" && current != null)
                    current.Format = reader.ReadBytes(size);
                file.Stream.Position = next;
            }
            // The top-level walk always resumes right after hdrl, even when the inner walk stopped
            // early at a negative size.
            file.Stream.Position = end;
        }

        private static string ReadFourCC(BinaryReader reader)
        {
            // Near the end of the file fewer than four bytes come back, and the shorter string
            // matches no id.
            return Encoding.ASCII.GetString(reader.ReadBytes(4));
        }
        #endregion
    }
}
