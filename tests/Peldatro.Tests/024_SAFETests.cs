/*
 * Writes small recordings byte by byte into a private temporary folder and reads them with the
 * file source filter. The tests check the stream facts the filter gathers, the pictures it hands
 * to a fake media sample, seeking back to a key frame, older and MYAV layouts, and the files it
 * refuses. The helpers nest the formats: Head writes the file head, Frame wraps a payload in a
 * frame head, and Video or Audio build a payload behind an extension header. Every filter opened
 * is kept in a list so that Dispose can release it before the folder is deleted. The last tests
 * cover extension header markers, FOURCC packing and the marshalling of a playback file list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using DirectShowLib;
using Peldatro.DirectShowFilter;
using Peldatro.DirectShowFilterInterfaces;
using VideoSource;
using Xunit;

namespace Peldatro.Tests
{
    public class SAFETests : IDisposable
    {
        /// <summary>
        /// Start and end markers of an extension header; only with both present does CheckExtFlag
        /// accept it.
        /// </summary>
        private const uint ExtHeadFlag = 101124105;
        private const uint ExtTailFlag = 168496141;

        /// <summary>
        /// A new folder per test, since xUnit creates the class once per test and calls Dispose
        /// after it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "peldatro-safe-" + Guid.NewGuid().ToString("N"));
        private readonly List<global::PeldatroFileFilter> filters = new List<global::PeldatroFileFilter>();

        public SAFETests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // Filters are released before the folder is deleted, and a failed delete is ignored.
            filters.ForEach(f => f.Dispose());
            try { Directory.Delete(dir, true); } catch { }
        }

        // A DirectShow media sample as the graph hands it to the source pin.
        public class Sample : IMediaSample, IDisposable
        {
            public const int Size = 4096;
            /// <summary>
            /// Unmanaged memory, so the filter can write through the pointer GetPointer returns; it
            /// is freed in Dispose.
            /// </summary>
            public readonly IntPtr Buffer = Marshal.AllocHGlobal(Size);
            /// <summary>
            /// Stays -1 until the filter calls SetActualDataLength.
            /// </summary>
            public int Length = -1;

            public byte[] Data
            {
                // Copies exactly the length the filter set, so tests compare the delivered bytes
                // and nothing after them.
                get { byte[] data = new byte[Length]; Marshal.Copy(Buffer, data, 0, Length); return data; }
            }

            public int GetPointer(out IntPtr ppBuffer) { ppBuffer = Buffer; return 0; }
            public int GetSize() { return Size; }
            public int SetTime(DsLong pTimeStart, DsLong pTimeEnd) { return 0; }
            public int SetSyncPoint(bool bIsSyncPoint) { return 0; }
            public int GetActualDataLength() { return Length; }
            public int SetActualDataLength(int len) { Length = len; return 0; }
            public void Dispose() { Marshal.FreeHGlobal(Buffer); }
        }

        private static byte[] Bytes(Action<BinaryWriter> write)
        {
            // Disposing the writer also closes the stream, but ToArray still works on a closed
            // MemoryStream.
            MemoryStream ms = new MemoryStream();
            using (BinaryWriter w = new BinaryWriter(ms))
                write(w);
            return ms.ToArray();
        }

        // HV_FRAME_HEAD (zero flag, one flag, stream flag, byte count, timestamp), then the payload.
        private static byte[] Frame(STREAM_TYPE type, uint timestamp, byte[] payload)
        {
            return Bytes(w =>
            {
                // BinaryWriter writes little-endian, so this head is 12 bytes (2 + 1 + 1 + 4 + 4),
                // and its byte count is the payload length.
                w.Write((ushort)0); w.Write((byte)1); w.Write((byte)type); w.Write((uint)payload.Length); w.Write(timestamp);
                w.Write(payload);
            });
        }

        // EXT_FRAME_VIDEO_HEAD of a 640x480 H264 stream at 25 fps, then the picture data.
        private static byte[] Video(uint timestamp, byte data)
        {
            return Bytes(w =>
            {
                // The header is 32 bytes (4 + 2 + 2 + 2 + 2 + 2 + 3 + 7 + 4 + 4) and is closed by
                // the end marker before the data.
                w.Write(ExtHeadFlag); w.Write((ushort)1); w.Write((ushort)16);
                w.Write((ushort)HH_VIDEO_ENCODER.HH_VENC_H264); w.Write((ushort)640); w.Write((ushort)480);
                w.Write((byte)0); w.Write((byte)0); w.Write((byte)25); w.Write(new byte[7]);
                w.Write(timestamp); w.Write(ExtTailFlag);
                // Forty copies of one byte, so each delivered picture shows which frame it came
                // from.
                w.Write(Enumerable.Repeat(data, 40).ToArray());
            });
        }

        // EXT_FRAME_AUDIO_HEAD of 8 kHz G.711 A-law, 4 bytes, then the samples.
        private static byte[] Audio(uint timestamp)
        {
            return Bytes(w =>
            {
                // Also 32 bytes: 4 + 2 + 2 + 2 + 2 + 2 + 2 + 4 + 4 + 4 + 4.
                w.Write(ExtHeadFlag); w.Write((ushort)1); w.Write((ushort)16);
                w.Write((ushort)HH_AUDIO_ENCODER.HH_AENC_G711); w.Write((ushort)1); w.Write((ushort)8); w.Write(new byte[2]);
                w.Write(8000); w.Write(64000);
                w.Write(timestamp); w.Write(ExtTailFlag);
                w.Write(new byte[4 + 160]);
            });
        }

        // MP6_FILE_HEAD: the magic, the major/minor video and audio types, 8 reserved bytes.
        private static byte[] Head(string magic, byte majorVideoType = 0)
        {
            // Four magic characters, the major video type, then 11 zero bytes, 16 bytes in all.
            return Bytes(w => { w.Write(Encoding.ASCII.GetBytes(magic)); w.Write(majorVideoType); w.Write(new byte[11]); });
        }

        private string Write(string name, params byte[][] parts)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, parts.SelectMany(p => p).ToArray());
            return path;
        }

        // Two key frames, each followed by a P frame, and one audio frame; timestamps 40 ms apart.
        private string Recording()
        {
            // Sub-stream entries serve as key frames and B-frame entries as the P frames after
            // them; the audio frame carries the same extension timestamp as the first picture.
            return Write("cam.mp6", Head("HHDV"),
                Frame(STREAM_TYPE.STREAM_VIDEO_SUB, 1, Video(1000, 1)),
                Frame(STREAM_TYPE.STREAM_B_FRAME, 2, Video(1040, 2)),
                Frame(STREAM_TYPE.STREAM_AUDIO, 1, Audio(1000)),
                Frame(STREAM_TYPE.STREAM_VIDEO_SUB, 3, Video(1080, 3)),
                Frame(STREAM_TYPE.STREAM_B_FRAME, 4, Video(1120, 4)));
        }

        private global::PeldatroFileFilter Open(string path)
        {
            global::PeldatroFileFilter filter = new global::PeldatroFileFilter();
            filters.Add(filter);
            Assert.True(filter.ReadFile(path));
            return filter;
        }

        private static int Fill(global::PeldatroFileFilter filter, Sample sample, out int duration)
        {
            // The filter takes the sample as an IUnknown pointer, as a graph would pass it; the
            // reference taken here is released afterwards.
            IntPtr unknown = Marshal.GetIUnknownForObject(sample);
            try { return filter.FillVideoBuffer(unknown, out duration); }
            finally { Marshal.Release(unknown); }
        }

        [Fact]
        public void FileSourceReadsTheStreamFormatFromTheFrameHeaders()
        {
            global::PeldatroFileFilter filter = Open(Recording());
            long duration = 0;

            Assert.Equal(0, filter.GetDuration(ref duration));
            // Duration is in 100 ns units and spans the picture timestamps: 1120 - 1000 = 120 ms,
            // times 10000, gives 1200000.
            Assert.Equal(120 * 10000L, duration);
            Assert.Equal(4, filter.TotalVideoFrameCount);
            Assert.Equal(2, filter.IVideoFrameCount);
            Assert.Equal(1, filter.TotalAudioFrameCount);
            Assert.Equal(640, filter.VideoFrameWidth);
            Assert.Equal(480, filter.VideoFrameHeight);
            Assert.Equal(25, filter.VideoFrameRate);
            Assert.Equal("H264", filter.NativeVideoFormat);
            // The encoder fields of the extension headers give H264 and PCMA.
            Assert.Equal("PCMA", filter.NativeAudioFormat);
        }

        [Fact]
        public void FileSourceDeliversThePicturesWithoutExtensionHeadersThenEndsTheStream()
        {
            global::PeldatroFileFilter filter = Open(Recording());
            using (Sample sample = new Sample())
            {
                int duration;
                Assert.Equal(0, Fill(filter, sample, out duration));
                // The sample carries only the 40 picture bytes; the 12-byte frame head and the
                // 32-byte extension header are stripped.
                Assert.Equal(Enumerable.Repeat((byte)1, 40), sample.Data);

                Assert.Equal(0, Fill(filter, sample, out duration));
                Assert.Equal(Enumerable.Repeat((byte)2, 40), sample.Data);
                // 40 ms in 100 ns units, the gap between consecutive picture timestamps.
                Assert.Equal(40 * 10000, duration);

                // The audio frame never reaches the video pin, so the third call delivers the
                // third picture.
                Assert.Equal(0, Fill(filter, sample, out duration));
                // The last picture comes back with 1 (S_FALSE), telling the graph that the stream
                // ends after this sample.
                Assert.Equal(1, Fill(filter, sample, out duration));
                Assert.Equal(Enumerable.Repeat((byte)4, 40), sample.Data);
            }
        }

        [Fact]
        public void SeekingStartsAgainFromTheKeyFrameBeforeThePosition()
        {
            global::PeldatroFileFilter filter = Open(Recording());
            using (Sample sample = new Sample())
            {
                int duration;
                Fill(filter, sample, out duration);
                // Three quarters of the 1200000 duration is 900000, which lies past the second key
                // frame.
                long position = 120 * 10000L * 3 / 4, stop = 0;

                Assert.Equal(0, filter.SetPositions(ref position, (int)AMSeekingSeekingFlags.AbsolutePositioning, ref stop, 0));
                // The filter moves the position back to 600000, half the duration, and reports it
                // through the ref argument.
                Assert.Equal(120 * 10000L / 2, position);
                Fill(filter, sample, out duration);
                // Delivery restarts with the second key frame, picture 3.
                Assert.Equal(Enumerable.Repeat((byte)3, 40), sample.Data);
            }
        }

        [Fact]
        public void OldRecordingsWithoutExtensionHeadersTakeThePictureSizeFromTheFileHead()
        {
            // Raw pictures with no extension header, so nothing in the frames gives a size.
            byte[] picture = new byte[64];
            global::PeldatroFileFilter filter = Open(Write("old.mp6", Head("HHDV", (byte)ENCODE_VIDEO_TYPE.EV_H264_CIF_PAL),
                Frame(STREAM_TYPE.STREAM_VIDEO_SUB, 1, picture),
                Frame(STREAM_TYPE.STREAM_B_FRAME, 2, picture)));

            Assert.Equal(352, filter.VideoFrameWidth);
            Assert.Equal(288, filter.VideoFrameHeight);
        }

        [Fact]
        public void MyavRecordingsSkipTheirHeaderBlock()
        {
            // A 512-byte head that starts with the MYAV magic and is otherwise zero; the frames
            // follow right after it.
            byte[] head = new byte[512];
            Encoding.ASCII.GetBytes("MYAV").CopyTo(head, 0);
            global::PeldatroFileFilter filter = Open(Write("myav.264", head,
                Frame(STREAM_TYPE.STREAM_VIDEO_MAIN, 1, Video(1000, 1)),
                Frame(STREAM_TYPE.STREAM_B_FRAME, 2, Video(1040, 2))));

            // Both pictures are found, so the reader stepped over the whole head block before the
            // first frame.
            Assert.Equal(2, filter.TotalVideoFrameCount);
            Assert.Equal(640, filter.VideoFrameWidth);
        }

        [Fact]
        public void FileSourceRefusesUnknownFilesAndFilesWithoutAKeyFrame()
        {
            global::PeldatroFileFilter filter = new global::PeldatroFileFilter();
            filters.Add(filter);

            // Wrong magic in the file head.
            Assert.False(filter.ReadFile(Write("other.mp6", Head("RIFF"), Frame(STREAM_TYPE.STREAM_VIDEO_SUB, 1, Video(1000, 1)))));
            // The content is valid, but the .avi name alone gets it refused.
            Assert.False(filter.ReadFile(Write("cam.avi", Head("HHDV"), Frame(STREAM_TYPE.STREAM_VIDEO_SUB, 1, Video(1000, 1)))));
            // Only a B-frame entry and audio, so there is no key frame to start from.
            Assert.False(filter.ReadFile(Write("nokey.mp6", Head("HHDV"),
                Frame(STREAM_TYPE.STREAM_B_FRAME, 1, Video(1000, 1)),
                Frame(STREAM_TYPE.STREAM_AUDIO, 1, Audio(1000)))));
        }

        [Fact]
        public void ExtensionHeaderNeedsBothMarkers()
        {
            EXT_FRAME_VIDEO_HEAD head = new EXT_FRAME_VIDEO_HEAD { nStartFlag = ExtHeadFlag };
            Assert.False(head.CheckExtFlag());
            head.nEndFlag = ExtTailFlag;
            Assert.True(head.CheckExtFlag());
        }

        [Fact]
        public void FourCCsArePackedLowByteFirstAndPaddedWithBlanks()
        {
            // The first character goes in the low byte, so the text reads backwards in the hex
            // value.
            Assert.Equal(0x34363248, global::Functions.mmioStringToFOURCC("H264", 0));
            // A two-character code is padded with spaces to four characters.
            Assert.Equal(0x20205658, global::Functions.mmioStringToFOURCC("XV", 0));
        }

        [Fact]
        public void PlaybackFileListKeepsItsFilesAndCallbacksThroughThePointerThePlayerPasses()
        {
            DateTime first = new DateTime(2020, 1, 1, 10, 0, 0), second = first.AddMinutes(5);
            string started = null;
            // Files are added out of time order.
            PlaybackFileList list = new PlaybackFileList(1);
            list.AddFile(second, "b.mp6");
            list.AddFile(first, "a.mp6");
            // The callback is a delegate field, which must survive being marshalled to native
            // memory and back.
            list.fileStartPlayCallback = (name, tag) => started = name;

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(list));
            try
            {
                // A clone is marshalled; fDeleteOld is false because the block is freshly
                // allocated and holds no structure to free.
                Marshal.StructureToPtr((PlaybackFileList)list.Clone(), ptr, false);
                PlaybackFileList received = (PlaybackFileList)Marshal.PtrToStructure(ptr, typeof(PlaybackFileList));
                // Deleting from the original after marshalling must leave the received copy
                // untouched.
                list.DeleteFile("a.mp6");

                DateTime tag;
                // The first file is the earliest by time, not the first one added.
                Assert.Equal("a.mp6", received.GetFirstFile(out tag));
                Assert.Equal("b.mp6", received.GetNextFile("a.mp6", out tag));
                Assert.Equal(second, tag);
                // Past the last file, the next name is empty and the tag is DateTime.MinValue.
                Assert.Equal(string.Empty, received.GetNextFile("b.mp6", out tag));
                Assert.Equal(DateTime.MinValue, tag);
                Assert.True(received.isLastFile("b.mp6"));
                received.fileStartPlayCallback("a.mp6", first);
                Assert.Equal("a.mp6", started);
                // The original list lost a.mp6, while the received copy kept it.
                Assert.Equal(1, list.Count);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
}
