/*
 * These tests check the RTSP client against a camera served on a loopback TCP port. The camera
 * answers requests through DeviceServer.ServeRtsp with a session description, and after PLAY it
 * sends interleaved RTP packets made by DeviceServer.Rtp. RTSPStream opens the session in its
 * constructor and starts media with Start. Frames are then pulled with GetNextVideoFrame, or with
 * GetCompleteAudioFrame once the audio semaphore is released. The camera records every request
 * text so order and headers can be checked afterwards, and its Reply hook overrides chosen
 * answers. The last tests drive RtpTcpParticipant directly over a connected socket pair.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Peldatro.RTSP;
using StandIns;
using VideoSource;
using Xunit;

namespace Peldatro.Tests
{
    public class RTSPTests
    {
        /// <summary>
        /// The description declares H.264 video with payload type 96 on trackID=1 and PCMA audio
        /// with payload type 8 on trackID=2. The client takes its formats, payload types and SPS
        /// from here.
        /// </summary>
        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=av0_0\r\nt=0 0\r\na=control:*\r\n"
            + "m=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n"
            + "a=fmtp:96 packetization-mode=1;sprop-parameter-sets=Z00AH5WoFAFuQA==,aO48gA==\r\na=control:trackID=1\r\n"
            + "m=audio 0 RTP/AVP 8\r\na=rtpmap:8 PCMA/8000\r\na=control:trackID=2\r\n";

        /// <summary>
        /// A camera on 127.0.0.1 serving RTSP; after PLAY it sends the given interleaved packets.
        /// Reply may answer a request instead of the usual 200.
        /// </summary>
        private sealed class Camera : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system choose a free port, which is read back through Port.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly List<string> requests = new List<string>();
            public string Description = Sdp;
            /// <summary>
            /// Returning null keeps the normal reply; any other text is sent as the answer to that
            /// request.
            /// </summary>
            public Func<string, string> Reply = request => null;

            public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

            public Camera(params byte[][] packets)
            {
                listener.Start();
                // "4711" is the session the client must repeat in later requests. Description is
                // read through the field on each request, so a test may replace it after
                // construction as long as it does so before opening the stream. Requests are added
                // under a lock because the server runs on its own thread.
                DeviceServer.Listen(listener, client => DeviceServer.ServeRtsp(client.GetStream(), "4711", url => Description,
                    (send, channel) => { foreach (byte[] packet in packets) send(packet); }, request => { lock (requests) requests.Add(request); }, request => Reply(request)));
            }

            public string[] Received()
            {
                // The lock pairs with the one taken when requests are added from the server
                // thread.
                lock (requests)
                    return requests.ToArray();
            }

            public void Dispose()
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// Constructing the stream already performs the requests that open the session; failures
        /// surface here as RTSPSessionOpeningException. The audio semaphore is never waited on by
        /// these callers.
        /// </summary>
        private static RTSPStream Open(Camera camera, string login = "", string password = "")
        {
            ConString conString = new ConString { ip = "127.0.0.1", login = login, password = password };
            return new RTSPStream(conString, camera.Port, "av0_0", NET_PROTOCOL_TYPE.TCP, new SemaphoreSlim(0, 1000));
        }

        /// <summary>
        /// Polls for up to ten seconds, sleeping 10 ms whenever no frame is ready. The assertion
        /// makes a timeout fail here with the count that arrived.
        /// </summary>
        private static List<RTPFrame> TakeVideoFrames(RTSPStream stream, int count)
        {
            List<RTPFrame> frames = new List<RTPFrame>();
            DateTime end = DateTime.Now.AddSeconds(10);
            while (frames.Count < count && DateTime.Now < end)
            {
                RTPFrame frame = stream.GetNextVideoFrame();
                if (frame != null)
                    frames.Add(frame);
                else
                    Thread.Sleep(10);
            }
            Assert.Equal(count, frames.Count);
            return frames;
        }

        /// <summary>
        /// GetFrameContent fills the buffer by reference and returns the valid length; the buffer
        /// may be longer, so it is trimmed to that length.
        /// </summary>
        private static byte[] Content(RTPFrame frame)
        {
            byte[] content = null;
            int length = frame.GetFrameContent(ref content);
            return content.Take(length).ToArray();
        }

        [Fact]
        public void SessionRunsOptionsDescribeSetupPlayAndDeliversVideoAndAudioFrames()
        {
            // A single 160-byte audio payload is used, so the expected audio frame length and
            // timestamp are both 160.
            byte[] audio = Enumerable.Repeat((byte)0xD5, 160).ToArray();
            // As the assertions below expect, the Rtp arguments give the interleaved channel (0
            // for video, 2 for audio), payload type, sequence number, timestamp, marker and
            // payload.
            using (Camera camera = new Camera(DeviceServer.Rtp(0, 96, 1, 3000, true, 0x65, 0x88, 0x84, 0x00), DeviceServer.Rtp(2, 8, 1, 160, false, audio)))
            {
                SemaphoreSlim audioIncome = new SemaphoreSlim(0, 1000);
                ConString conString = new ConString { ip = "127.0.0.1" };
                using (RTSPStream stream = new RTSPStream(conString, camera.Port, "av0_0", NET_PROTOCOL_TYPE.TCP, audioIncome))
                {
                    Assert.Equal(StreamFormat.H264, stream.VideoFormat);
                    Assert.Equal(96, stream.VideoPayloadType);
                    Assert.Equal(8, stream.AudioPayloadType);
                    // The SPS must come from the sprop-parameter-sets entry of the description,
                    // since no SPS is sent in the media.
                    Assert.Equal(new byte[] { 0x67, 0x4D, 0x00, 0x1F, 0x95, 0xA8, 0x14, 0x01, 0x6E, 0x40 }, stream.Sps_Nal_Unit_Content);
                    stream.Start();

                    RTPFrame frame = TakeVideoFrames(stream, 1)[0];
                    Assert.True(frame.IsComplete);
                    Assert.False(frame.IsLost);
                    Assert.Equal(3000u, frame.Timestamp);
                    // A single NAL unit payload is returned behind a four-byte start code 00 00 00
                    // 01.
                    Assert.Equal(new byte[] { 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00 }, Content(frame));
                    stream.FreeRTPVideoFrame(frame);

                    // The semaphore is released once a complete audio frame is ready.
                    Assert.True(audioIncome.Wait(10000));
                    byte[] content = null;
                    DateTime time = DateTime.MinValue;
                    uint timestamp = 0;
                    float? ratio = null;
                    Assert.Equal(160, stream.GetCompleteAudioFrame(ref content, ref time, ref timestamp, ref ratio));
                    Assert.Equal(160u, timestamp);
                    Assert.Equal(0xD5, content[159]);
                }

                string[] requests = camera.Received();
                // Each track gets its own SETUP, in track order, before PLAY.
                Assert.Equal(new[] { "OPTIONS", "DESCRIBE", "SETUP", "SETUP", "PLAY" }, requests.Take(5).Select(r => r.Substring(0, r.IndexOf(' '))));
                string[] setups = requests.Where(r => r.StartsWith("SETUP")).ToArray();
                Assert.StartsWith("SETUP rtsp://127.0.0.1:" + camera.Port + "/av0_0/trackID=1 RTSP/1.0", setups[0]);
                Assert.Contains("interleaved=0-1", setups[0]);
                Assert.Contains("interleaved=2-3", setups[1]);
                // Checks that PLAY carries the session id that the camera handed out.
                Assert.Contains("Session: 4711", requests[4]);
            }
        }

        /// <summary>
        /// The whole session runs inside one method so the log check can wrap it, including
        /// disposal.
        /// </summary>
        private static void StopAStream()
        {
            using (Camera camera = new Camera(DeviceServer.Rtp(0, 96, 1, 3000, true, 0x65, 0x88, 0x84, 0x00)))
            using (RTSPStream stream = Open(camera))
            {
                stream.Start();
                TakeVideoFrames(stream, 1);
            }
        }

        [Fact]
        public void AStreamStoppedPublishesNothing()
        {
            // Starting, receiving and stopping a stream must leave the service log empty.
            Assert.Null(ErrorHandlingTests.LogOfTheService(StopAStream));
        }

        [Fact]
        public void FragmentedNalUnitIsJoinedAndAMissingFragmentMarksTheFrameLost()
        {
            // These are FU-A packets (indicator 0x7C, type 28). FU headers 0x85, 0x05 and 0x45
            // mark the start, middle and end of a type-5 unit. The second frame has sequence
            // numbers 4 and 6, so number 5 is missing.
            using (Camera camera = new Camera(
                DeviceServer.Rtp(0, 96, 1, 3000, false, 0x7C, 0x85, 1, 2),
                DeviceServer.Rtp(0, 96, 2, 3000, false, 0x7C, 0x05, 3, 4),
                DeviceServer.Rtp(0, 96, 3, 3000, true, 0x7C, 0x45, 5, 6),
                DeviceServer.Rtp(0, 96, 4, 6000, false, 0x7C, 0x81, 7),
                DeviceServer.Rtp(0, 96, 6, 6000, true, 0x7C, 0x41, 9)))
            using (RTSPStream stream = Open(camera))
            {
                stream.Start();
                List<RTPFrame> frames = TakeVideoFrames(stream, 2);

                Assert.False(frames[0].IsLost);
                Assert.Equal(3, frames[0].PacketCount);
                // The rebuilt NAL header is the indicator's top three bits plus the FU type: (0x7C
                // & 0xE0) | 5 = 0x65. The payload bytes follow in sequence order.
                Assert.Equal(new byte[] { 0, 0, 0, 1, 0x65, 1, 2, 3, 4, 5, 6 }, Content(frames[0]));
                Assert.True(frames[1].IsComplete);
                // The marker bit still ends the frame, so it is complete but flagged lost because
                // of the sequence gap.
                Assert.True(frames[1].IsLost);
            }
        }

        [Fact]
        public void AggregationPacketOfThreeNalUnitsGivesEachItsStartCode()
        {
            // A STAP-A packet (type 24) carries three units, each preceded by a two-byte length of
            // 2.
            using (Camera camera = new Camera(DeviceServer.Rtp(0, 96, 1, 3000, true,
                0x18, 0, 2, 0x67, 0x11, 0, 2, 0x68, 0x22, 0, 2, 0x65, 0x33)))
            using (RTSPStream stream = Open(camera))
            {
                stream.Start();
                RTPFrame frame = TakeVideoFrames(stream, 1)[0];

                Assert.Equal(new byte[] { 0, 0, 0, 1, 0x67, 0x11, 0, 0, 0, 1, 0x68, 0x22, 0, 0, 0, 1, 0x65, 0x33 }, Content(frame));
                Assert.False(frame.IsLost);
            }
        }

        // RFC 3551 packs G.726 codes from the low bits up; the frame gives them from the high bits down.
        [Fact]
        public void G726At40KbitsIsRepackedHighBitsFirst()
        {
            // the codes 1 to 8, five bits each
            using (Camera camera = new Camera(DeviceServer.Rtp(2, 97, 1, 8, true, 0x41, 0x0C, 0x52, 0xCC, 0x41)))
            {
                // The description is swapped before the stream opens, so the audio track becomes
                // G726-40 on payload type 97 and the bitrate of 40000 is derived from it.
                camera.Description = Sdp.Replace("m=audio 0 RTP/AVP 8\r\na=rtpmap:8 PCMA/8000", "m=audio 0 RTP/AVP 97\r\na=rtpmap:97 G726-40/8000");
                SemaphoreSlim audioIncome = new SemaphoreSlim(0, 1000);
                using (RTSPStream stream = new RTSPStream(new ConString { ip = "127.0.0.1" }, camera.Port, "av0_0", NET_PROTOCOL_TYPE.TCP, audioIncome))
                {
                    Assert.Equal(40000, stream.AudioBitrate);
                    stream.Start();

                    Assert.True(audioIncome.Wait(10000));
                    byte[] content = null;
                    DateTime time = DateTime.MinValue;
                    uint timestamp = 0;
                    float? ratio = null;
                    Assert.Equal(5, stream.GetCompleteAudioFrame(ref content, ref time, ref timestamp, ref ratio));
                    // Codes 1 to 8 written high bits first give 00001 00010 00011 00100 00101
                    // 00110 00111 01000, which regroups into bytes as 08 86 42 98 E8.
                    Assert.Equal(new byte[] { 0x08, 0x86, 0x42, 0x98, 0xE8 }, content.Take(5));
                }
            }
        }

        /// <summary>
        /// A participant reading the client end of a loopback connection; server is the camera's end.
        /// </summary>
        private static RtpTcpParticipant Participant(out Socket server)
        {
            // The listener exists only to produce a connected pair and is stopped after the single
            // accept. The client's 300 ms receive timeout keeps the receive loop from blocking
            // indefinitely.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { ReceiveTimeout = 300 };
            client.Connect(listener.LocalEndpoint);
            server = listener.AcceptSocket();
            listener.Stop();
            return new RtpTcpParticipant(client, 0);
        }

        // The replies to GET_PARAMETER come on the media connection, also while no media flows (a paused stream).
        [Fact]
        public void RepliesWithoutMediaAreDispatchedWholeAlsoWhenTheyComeInPieces()
        {
            Socket server;
            BlockingCollection<string> replies = new BlockingCollection<string>();
            string reply;
            using (RtpTcpParticipant participant = Participant(out server))
            using (server)
            {
                participant.RtspMessageReceive += (sender, args) => replies.Add(args.MessageText);
                // Both callbacks ignore their data; only RTSP replies are of interest here.
                participant.StartReceive((buffer, start, length) => 0, (buffer, start, length) => 0);
                server.Send(Encoding.ASCII.GetBytes("RTSP/1.0 200 OK\r\nCSeq: 1\r\n\r\n"));
                Assert.True(replies.TryTake(out reply, 5000));
                Assert.Equal("RTSP/1.0 200 OK\r\nCSeq: 1\r\n\r\n", reply);

                // This first piece stops before the blank line, so the participant must hold it
                // until the rest arrives and raise one event for the whole reply.
                server.Send(Encoding.ASCII.GetBytes("RTSP/1.0 200 OK\r\nCSeq: 2\r\n"));
                Thread.Sleep(300);
                server.Send(Encoding.ASCII.GetBytes("Session: 4711\r\n\r\n"));
                Assert.True(replies.TryTake(out reply, 5000));
                Assert.Equal("RTSP/1.0 200 OK\r\nCSeq: 2\r\nSession: 4711\r\n\r\n", reply);
            }
        }

        [Fact]
        public void ReceivingStartedAgainAfterAStopDeliversPackets()
        {
            Socket server;
            SemaphoreSlim received = new SemaphoreSlim(0);
            using (RtpTcpParticipant participant = Participant(out server))
            using (server)
            {
                participant.StartReceive((buffer, start, length) => 0, (buffer, start, length) => 0);
                // Restarting with a new handler must deliver the next packet to that handler.
                participant.StopReceive();
                participant.StartReceive((buffer, start, length) => { received.Release(); return 0; }, (buffer, start, length) => 0);
                server.Send(DeviceServer.Rtp(0, 96, 1, 3000, true, 0x65, 0x88));

                Assert.True(received.Wait(5000));
            }
        }

        [Fact]
        public void ReceiverEndsWhenTheServerClosesTheConnection()
        {
            Socket server;
            using (RtpTcpParticipant participant = Participant(out server))
            {
                participant.StartReceive((buffer, start, length) => 0, (buffer, start, length) => 0);
                server.Close();

                // The receive thread is a private field; joining it within five seconds shows the
                // loop ends on the server's close.
                Thread receiver = (Thread)typeof(RtpTcpParticipant).GetField("thread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(participant);
                Assert.True(receiver.Join(5000));
            }
        }

        [Fact]
        public void JpegPacketsGetTheHeadersOfTheirQualityAndSize()
        {
            // RFC 2435 main header: type 1 (4:2:0), Q 50, 32x16; then scan data in two packets.
            byte[] first = { 0, 0, 0, 0, 1, 50, 4, 2, 0x11, 0x22 };
            // The second packet has fragment offset 2, matching the two scan bytes in the first.
            // The size bytes 4 and 2 are in 8-pixel units, giving 32x16.
            byte[] second = { 0, 0, 0, 2, 1, 50, 4, 2, 0x33 };
            // Payload type 26 is JPEG, so the description needs no rtpmap line.
            using (Camera camera = new Camera(DeviceServer.Rtp(0, 26, 1, 3000, false, first), DeviceServer.Rtp(0, 26, 2, 3000, true, second)))
            {
                camera.Description = "v=0\r\ns=mjpeg\r\nm=video 0 RTP/AVP 26\r\na=control:trackID=1\r\n";
                using (RTSPStream stream = Open(camera))
                {
                    Assert.Equal(StreamFormat.MJPEG, stream.VideoFormat);
                    stream.Start();
                    byte[] jpeg = Content(TakeVideoFrames(stream, 1)[0]);

                    // Q 50 keeps the standard luminance table, written in zigzag order.
                    Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xDB, 0, 67, 0, 16, 11, 12, 14, 12, 10, 16, 14 }, jpeg.Take(15));
                    // Finds the SOF0 marker and checks its segment: length 17, precision 8, height
                    // 16, width 32, three components, the first being id 1 with 2x2 sampling for
                    // 4:2:0.
                    int sof = Enumerable.Range(0, jpeg.Length - 1).First(i => jpeg[i] == 0xFF && jpeg[i + 1] == 0xC0);
                    Assert.Equal(new byte[] { 0, 17, 8, 0, 16, 0, 32, 3, 1, 0x22 }, jpeg.Skip(sof + 2).Take(10));
                    // Four Huffman table segments are expected: DC and AC tables for luminance and
                    // chrominance.
                    Assert.Equal(4, Enumerable.Range(0, jpeg.Length - 1).Count(i => jpeg[i] == 0xFF && jpeg[i + 1] == 0xC4));
                    // The tail is the end of the scan header (0, 63, 0), the scan bytes joined in
                    // offset order, then the end-of-image marker.
                    Assert.Equal(new byte[] { 0, 63, 0, 0x11, 0x22, 0x33, 0xFF, 0xD9 }, jpeg.Skip(jpeg.Length - 8));
                }
            }
        }

        [Fact]
        public void DigestChallengeIsAnsweredWithTheCredentials()
        {
            using (Camera camera = new Camera())
            {
                // Only a DESCRIBE without an Authorization header gets the 401 digest challenge,
                // so the client's retry is answered normally.
                camera.Reply = request => request.StartsWith("DESCRIBE") && !request.Contains("Authorization:")
                    ? "RTSP/1.0 401 Unauthorized\r\nCSeq: {cseq}\r\nWWW-Authenticate: Digest realm=\"cam\", nonce=\"abc\"\r\n\r\n" : null;
                using (Open(camera, "admin", "1234")) { }

                string describe = camera.Received().Last(r => r.StartsWith("DESCRIBE"));
                string uri = "rtsp://127.0.0.1:" + camera.Port + "/av0_0";
                // With no qop, the digest response is MD5(HA1:nonce:HA2), where HA1 =
                // MD5(user:realm:password) and HA2 = MD5(method:uri).
                string expected = DeviceServer.Md5(DeviceServer.Md5("admin:cam:1234") + ":abc:" + DeviceServer.Md5("DESCRIBE:" + uri));
                Assert.Contains("response=\"" + expected + "\"", describe);
                Assert.Contains("uri=\"" + uri + "\"", describe);
            }
        }

        [Fact]
        public void RefusedDescribeFailsTheOpening()
        {
            using (Camera camera = new Camera())
            {
                camera.Reply = request => request.StartsWith("DESCRIBE") ? "RTSP/1.0 404 Not Found\r\nCSeq: {cseq}\r\n\r\n" : null;
                // The 404 must abort the constructor, with the status error kept as the inner
                // exception.
                RTSPSessionOpeningException ex = Assert.Throws<RTSPSessionOpeningException>(() => Open(camera));
                Assert.IsType<RtspServerResponseCodeNotOKException>(ex.InnerException);
            }
        }
    }
}
