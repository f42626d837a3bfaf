using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Peldatro.CameraStream;
using Peldatro.DeviceStreamReceptionInterface;
using VideoSource;
using Xunit;

namespace Peldatro.Tests
{
    public class CameraStreamTests
    {
        /// <summary>
        /// A minimal H.264 slice behind a four-byte start code, shared by several tests; the
        /// cloning test copies it before changing anything.
        /// </summary>
        private static readonly byte[] pSlice = { 0, 0, 0, 1, 0x41, 0xC0, 0x12 };

        [Fact]
        public void VideoFrameTakesItsTypeFromTheH264Slice()
        {
            // Type is read from the content, so attaching H.264 stream info after construction is
            // enough to make the slice classify.
            StreamFrame frame = new StreamFrame(pSlice, "video", pSlice.Length, 3000, DateTime.Now);
            frame.StreamInfo = new StreamInfo { VideoFormat = StreamFormat.H264 };
            Assert.Equal(FrameType.Video_P, frame.Type);
            Assert.True(frame.IsVideo);

            // With a slice after the parameter sets the buffer counts as Video_I, whereas the same
            // sets alone give Video_Head in the next test.
            byte[] idr = { 0, 0, 0, 1, 0x67, 0x42, 0, 0, 0, 1, 0x68, 0xCE, 0, 0, 1, 0x65, 0x88 };
            frame.SetDescriptor("video", idr.Length, 6000, null, DateTime.Now);
            frame.Content = idr;
            Assert.Equal(FrameType.Video_I, frame.Type);

            // The content still holds the video buffer, so the audio descriptor alone switches the
            // classification.
            frame.SetDescriptor("audio", 160, 160, null, DateTime.Now);
            Assert.Equal(FrameType.Audio, frame.Type);
            Assert.True(frame.IsAudio);
        }

        [Fact]
        public void H264SliceTypesAndParameterSetsAreTold()
        {
            // The length argument bounds the scan; three-byte start codes are recognised as well
            // as four-byte ones, and a buffer with no start code is Unknown.
            Assert.Equal(FrameType.Video_B, BaseFrame.GetH264FrameType(new byte[] { 0, 0, 1, 0x01, 0xA0 }, 5));
            Assert.Equal(FrameType.Video_I, BaseFrame.GetH264FrameType(new byte[] { 0, 0, 1, 0x21, 0x88, 0x00 }, 6));
            Assert.Equal(FrameType.Video_Head, BaseFrame.GetH264FrameType(new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0, 0, 1, 0x68, 0xCE }, 11));
            Assert.Equal(FrameType.Unknown, BaseFrame.GetH264FrameType(new byte[] { 1, 2, 3, 4 }, 4));
            Assert.Equal(FrameType.Video_P, BaseFrame.GetMpeg4FrameType(new byte[] { 0, 0, 1, 0xB6, 0x50 }, 5));
        }

        [Fact]
        public void MultipartJpegPartIsReadAndAShortPartIsIncomplete()
        {
            // A part header declaring Content-Length 4, followed by exactly four JPEG bytes.
            byte[] part = Encoding.ASCII.GetBytes("Content-Type: image/jpeg\r\nContent-Length: 4\r\n\r\n").Concat(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }).ToArray();
            StreamFrame frame = new StreamFrame(1024, new StreamInfo());
            frame.ParsingBuffer(part, 0, part.Length, false);

            // Content may be larger than the frame, so only the first Length bytes are compared.
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }, frame.Content.Take(frame.Length));
            Assert.True(frame.IsCompleted);
            // A JPEG picture stands alone, so it is reported as a key frame.
            Assert.Equal(FrameType.Video_I, frame.Type);

            frame.Clear();
            // One byte short of the declared Content-Length, so the frame must stay incomplete.
            frame.ParsingBuffer(part, 0, part.Length - 1, false);
            Assert.False(frame.IsCompleted);
        }

        [Fact]
        public void DeviceStreamFrameComesBackFromItsBytes()
        {
            DateTime time = new DateTime(2020, 5, 1, 10, 0, 0);
            DeviceStreamFrame sent = new DeviceStreamFrame(new byte[] { 1, 2, 3 }, 3, FrameType.Audio, time);
            sent.TimeStamp = 77;
            // CopyTo writes HeaderLength header bytes and then the content, so the buffer holds
            // the header plus 3.
            byte[] buffer = new byte[sent.HeaderLength + 3];
            sent.CopyTo(buffer, 0);

            // The receiver starts with a size argument of 1, smaller than the content, yet must
            // come back with all three bytes, the type, the time and the timestamp.
            DeviceStreamFrame received = new DeviceStreamFrame(1, new StreamInfo());
            received.ParsingBuffer(buffer, 0, buffer.Length);
            Assert.Equal(FrameType.Audio, received.Type);
            Assert.Equal(time, received.FrameTime);
            Assert.Equal(77u, received.TimeStamp);
            Assert.Equal(new byte[] { 1, 2, 3 }, received.Content.Take(received.Length));
        }

        [Fact]
        public void ClonedAndQueuedFramesKeepTheirOwnData()
        {
            byte[] data = (byte[])pSlice.Clone();
            StreamFrame frame = new StreamFrame(data, "video", data.Length, 1, DateTime.Now);
            BaseFrame clone = (BaseFrame)frame.Clone();
            CoreFrame queued = new CoreFrame();
            queued.Fill(frame);
            // Changing the source after cloning and queuing shows that both copies took their own
            // bytes rather than a reference.
            data[6] = 0;

            Assert.Equal(pSlice, clone.Content.Take(clone.Length));
            Assert.NotEqual(IntPtr.Zero, queued.ContentPtr);
            byte[] copied = new byte[queued.Length];
            Marshal.Copy(queued.ContentPtr, copied, 0, copied.Length);
            Assert.Equal(pSlice, copied);
            queued.Dispose();
        }

        [Fact]
        public void StatisticCountsTheLongestGroupFromAKeyFrame()
        {
            DateTime t = DateTime.Now;
            StreamStatistic statistic = new StreamStatistic();
            // The leading P frame comes before any key frame, so only the span from the key frame
            // at 40 ms to the one at 160 ms forms a group.
            statistic.FramesStatistic = new List<FrameStatisticItem>
            {
                new FrameStatisticItem(FrameType.Video_P, t, 0, 100),
                new FrameStatisticItem(FrameType.Video_I, t.AddMilliseconds(40), 0, 100),
                new FrameStatisticItem(FrameType.Video_P, t.AddMilliseconds(80), 0, 100),
                new FrameStatisticItem(FrameType.Audio, t.AddMilliseconds(90), 0, 100),
                new FrameStatisticItem(FrameType.Video_P, t.AddMilliseconds(120), 0, 4),
                new FrameStatisticItem(FrameType.Video_I, t.AddMilliseconds(160), 0, 100),
            };
            Assert.Equal(5, statistic.VideoFramesTotalCount);
            Assert.Equal(2, statistic.IntraFramesTotalCount);
            Assert.Equal(1, statistic.AudioFramesTotalCount);
            Assert.Equal(2, statistic.GopGroupSize);
        }

        [Fact]
        public void RatesOfAWindowWhoseOnlyFrameCameRightAfterItsStartAreThoseOfTheWholeWindow()
        {
            using (StreamInfo info = new StreamInfo())
            {
                // Counts are reset and the frame is recorded before InitTimer, so the frame falls
                // right at the start of the first window.
                info.InitCounts();
                info.VideoFrameCount++;
                info.ByteCount += 1024;
                info.InitTimer();
                // Rates appear only when the timer fires, so the test polls for up to five seconds
                // instead of sleeping a fixed time.
                DateTime end = DateTime.Now.AddSeconds(5);
                while (info.RealVideoFps == 0 && DateTime.Now < end)
                    Thread.Sleep(20);

                // one frame of 8 kbit in the one-second window
                Assert.InRange(info.RealVideoFps, 0.5f, 1.5f);
                // 1024 bytes are 8192 bits, about 8 kbit; the range allows for a window that runs
                // a little long or short.
                Assert.InRange(info.RealVideoBps, 4f, 12f);
            }
        }

        [Fact]
        public void MotionDetectorStreamEndsWithTheErrorTheServiceSendsBeforeAnyPacket()
        {
            // Listens where the reception service is configured, standing in for it; Start
            // connects here, not to the camera address below.
            var conf = DeviceStreamReceptionConfiguration.GetDeviceStreamReceptionConfiguration();
            var service = new TcpListener(IPAddress.Parse(conf.HostIP), conf.Tcpport);
            service.Start();
            var stream = new MotionDetectorStream(new ConString { ip = "192.0.2.5", port = 80, login = "admin", password = "admin" }, CamType.BD_SERIES, new byte[6]);
            OnStreamStateChangedEventArgs stopped = null;
            var ended = new ManualResetEvent(false);
            stream.StreamStateChanged += (sender, args) => { if (args.State == DeviceStreamState.Stoped) { stopped = args; ended.Set(); } };
            try
            {
                // The service reads the request, answers with an error, and only later sends a packet marker.
                Task served = Task.Run(() =>
                {
                    using (TcpClient client = service.AcceptTcpClient())
                    {
                        NetworkStream net = client.GetStream();
                        // Consumes the stream's serialized request so the answer follows it on the
                        // wire.
                        new BinaryFormatter().Deserialize(net);
                        byte[] error;
                        using (var mem = new MemoryStream())
                        {
                            // An error answer is the ASCII marker followed by the
                            // binary-serialized exception.
                            byte[] marker = Encoding.ASCII.GetBytes("EXCEPTION_CONTAINER");
                            mem.Write(marker, 0, marker.Length);
                            new BinaryFormatter().Serialize(mem, new InvalidOperationException("device not reachable"));
                            error = mem.ToArray();
                        }
                        net.Write(error, 0, error.Length);
                        // The packet marker arrives only after a delay, so the stream must act on
                        // the error first.
                        Thread.Sleep(500);
                        net.Write(MotionDetectorPacket.markerBytes, 0, MotionDetectorPacket.markerBytes.Length);
                        // Keeps the connection open until the stream reports its stop, so a closed
                        // socket cannot be the reason it stopped.
                        ended.WaitOne(5000);
                    }
                });
                stream.Start();

                Assert.True(ended.WaitOne(5000));
                Assert.Equal("device not reachable", stopped.Note);
                served.Wait();
            }
            finally
            {
                // The listener is stopped so that later tests can bind the port.
                stream.Stop();
                service.Stop();
            }
        }

        [Fact]
        public void G726WaveFormatTakesBitsFromTheBitrate()
        {
            StreamInfo info = new StreamInfo { AudioFormat = StreamFormat.G726, AudioBitrate = 32 };
            var format = info.GetWaveFormat();
            // 32 kbit/s at 8000 samples per second leaves 4 bits per sample, and 32000 / 8 gives
            // 4000 bytes per second.
            Assert.Equal(4, format.wBitsPerSample);
            Assert.Equal(8000, format.nSamplesPerSec);
            Assert.Equal(4000, format.nAvgBytesPerSec);
            // A name with a bitrate suffix still maps to the G726 format.
            Assert.Equal(StreamFormat.G726, StreamInfo.GetFormatByName("G726-32"));
            Assert.Equal(StreamFormat.PCMA, StreamInfo.GetFormatByName("PCMA"));
        }
    }
}
