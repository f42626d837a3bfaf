/*
 * Tests the client side of device stream reception and the wire format of device parameters.
 * Screenshot opens a TcpListener on the configured reception address and reads the one request the
 * client sends. It writes back a prepared answer and then hands the captured request to the test,
 * so a test can check both what was asked and what came back. ExceptionAnswer builds the other
 * kind of answer, a marker followed by a serialized exception, which the client rethrows. The
 * remaining tests round-trip DeviceParameters through ToByteArray and Parse, map setting names to
 * enum values and format a schedule as text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading.Tasks;
using Peldatro.DeviceStreamReceptionInterface;
using VideoSource;
using Xunit;

namespace Peldatro.Tests
{
    public class DeviceStreamReceptionTests
    {
        /// <summary>
        /// The asserts on the captured request and on parsed parameters compare against these same
        /// ip, channel and port values.
        /// </summary>
        private static ConString Device()
        {
            return new ConString { ip = "192.0.2.5", channel = 2, port = 5000, login = "admin", password = "pw" };
        }

        // Stands for the stream reception service on its configured address (this machine by default):
        // reads one request, answers and closes.
        private static int Screenshot(byte[] answer, out DeviceStreamRequest request, ref byte[] buffer)
        {
            // The listener has to bind the host and port that GetScreenshot reads from this same
            // configuration, or the client would have nothing to connect to.
            var conf = DeviceStreamReceptionConfiguration.GetDeviceStreamReceptionConfiguration();
            var service = new TcpListener(IPAddress.Parse(conf.HostIP), conf.Tcpport);
            // The listener starts before the client call, so the connection is queued even if the
            // accepting task has not begun yet.
            service.Start();
            try
            {
                // Serving runs on a pool thread because GetScreenshot blocks the test thread until
                // it has read the whole answer.
                Task<DeviceStreamRequest> served = Task.Run(() =>
                {
                    using (TcpClient client = service.AcceptTcpClient())
                    {
                        // Exactly one serialized object is read before anything is written back,
                        // which gives a request-then-reply exchange.
                        var r = (DeviceStreamRequest)new BinaryFormatter().Deserialize(client.GetStream());
                        // Disposing the client after this write closes the connection, so the
                        // reader sees the end of the stream right after the answer.
                        client.GetStream().Write(answer, 0, answer.Length);
                        return r;
                    }
                });
                try
                {
                    // The return value is the number of answer bytes received. The buffer is
                    // passed by ref so GetScreenshot can replace the array.
                    return DeviceScreenshot.GetScreenshot(Device(), new byte[6], CamType.BSeries, ref buffer);
                }
                finally
                {
                    // Waiting here in finally assigns request even when GetScreenshot throws, as
                    // in the exception test. If the serving task failed, Result throws an
                    // AggregateException instead.
                    request = served.Result;
                }
            }
            finally
            {
                // Stopping in the outer finally frees the port for the next test whatever happened
                // above.
                service.Stop();
            }
        }

        [Fact]
        public void ScreenshotIsAskedOfTheServiceAndCopiedIntoTheBuffer()
        {
            byte[] jpeg = { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };
            // Two bytes is smaller than the seven-byte answer, so equality below shows the array
            // was replaced with one of the answer's size, not partly filled.
            byte[] buffer = new byte[2];
            DeviceStreamRequest request;

            Assert.Equal(jpeg.Length, Screenshot(jpeg, out request, ref buffer));
            Assert.Equal(jpeg, buffer);
            Assert.Equal(DeviceStreamType.Screenshot, request.StreamType);
            Assert.Equal("192.0.2.5", request.Device_IP);
            Assert.Equal(2, request.Device_Channel);
            Assert.Equal(5000, request.Device_Port);
            Assert.Equal(CamType.BSeries, request.CamType);
        }

        // what the service sends back instead of data: the marker, then the serialized exception
        private static byte[] ExceptionAnswer(Exception sent)
        {
            // The marker bytes and the serialized exception go into one stream, so the answer is
            // the marker immediately followed by the exception.
            using (var mem = new MemoryStream())
            {
                byte[] marker = Encoding.ASCII.GetBytes("EXCEPTION_CONTAINER");
                mem.Write(marker, 0, marker.Length);
                new BinaryFormatter().Serialize(mem, sent);
                return mem.ToArray();
            }
        }

        [Fact]
        public void ExceptionSentByTheServiceIsThrown()
        {
            byte[] answer = ExceptionAnswer(new UpdateFirmwareException("192.0.2.5"));
            byte[] buffer = null;
            DeviceStreamRequest request;

            var e = Assert.Throws<UpdateFirmwareException>(() => Screenshot(answer, out request, ref buffer));
            Assert.Contains("192.0.2.5", e.Message);
            // When the answer is an exception, nothing is copied and the buffer passed in as null
            // stays null.
            Assert.Null(buffer);
        }

        [Fact]
        public void ParametersSurviveTheWireWithCaseFreeNames()
        {
            // The key given at construction is mixed case and is read back in lower case, while
            // the one set by indexer is read in upper case; this shows lookup ignores case for
            // both paths.
            var parameters = new DeviceParameters(RequestType.GET, Device(), CamType.BSeries, new Dictionary<string, object> { { "Frame_Rate", 25 } });
            parameters[DeviceSettingsParameter.Resolution.ParamName()] = "1280x720";

            DeviceParameters back = DeviceParameters.Parse(parameters.ToByteArray());
            Assert.Equal(25, back["frame_rate"]);
            Assert.Equal("1280x720", back["RESOLUTION"]);
            // A key that was never set reads back as null instead of throwing.
            Assert.Null(back["bitrate"]);
            Assert.Equal(CamType.BSeries, back.CameraType);
            Assert.Equal("192.0.2.5", back.ConString.ip);

            // Three arbitrary bytes are not a valid payload, and Parse reports this as
            // DeserializationException.
            Assert.Throws<DeserializationException>(() => DeviceParameters.Parse(new byte[] { 1, 2, 3 }));
        }

        [Fact]
        public void EveryKindOfValueTheProgramSendsSurvivesTheWire()
        {
            // UrlConString checks that a derived connection type comes back as itself. The null
            // dictionary starts the parameters empty.
            var parameters = new DeviceParameters(RequestType.GET, new UrlConString(), CamType.BSeries, null);
            parameters["schedule"] = new List<ScheduleSerializable> { new ScheduleSerializable { ChannelID = "1", DayWeek = 2 } };
            parameters["motion"] = new List<MotionDetectionConfigSerializable> { new MotionDetectionConfigSerializable { Threshold = 7 } };
            // This value is stored under ParamName of MacAddress and read back below under "mac".
            parameters[DeviceSettingsParameter.MacAddress.ParamName()] = new byte[] { 0, 0x1A };
            parameters[DeviceSettingsParameter.Resolution.ParamName()] = new VideoResolution(704, 576);
            parameters["parameter"] = DeviceSettingsParameter.Bitrate;
            parameters["names"] = new[] { "a", "b" };
            parameters["when"] = new DateTime(2020, 1, 6);
            // Both the inner exception and an entry in Data are checked after the round trip.
            parameters.Exception = new UpdateFirmwareException("192.0.2.5", new IOException("gone"));
            parameters.Exception.Data["step"] = 3;
            parameters.HttpStatusCode = HttpStatusCode.NotFound;

            DeviceParameters back = DeviceParameters.Parse(parameters.ToByteArray());
            Assert.IsType<UrlConString>(back.ConString);
            Assert.Equal(2, ((List<ScheduleSerializable>)back["schedule"])[0].DayWeek);
            Assert.Equal(7, ((List<MotionDetectionConfigSerializable>)back["motion"])[0].Threshold);
            Assert.Equal(new byte[] { 0, 0x1A }, back["mac"]);
            Assert.Equal(new VideoResolution(704, 576), back["resolution"]);
            Assert.Equal(DeviceSettingsParameter.Bitrate, back["parameter"]);
            Assert.Equal(new[] { "a", "b" }, back["names"]);
            Assert.Equal(new DateTime(2020, 1, 6), back["when"]);
            Assert.IsType<IOException>(back.Exception.InnerException);
            Assert.Equal(3, back.Exception.Data["step"]);
            Assert.Equal(HttpStatusCode.NotFound, back.HttpStatusCode);
        }

        [Fact]
        public void CodeInAReceivedMessageIsRefusedBeforeItIsMade()
        {
            var parameters = new DeviceParameters(RequestType.GET, Device(), null);
            // A delegate in the payload makes Parse fail with DeserializationException wrapping
            // SerializationException, so no delegate object is produced.
            parameters["parse"] = new Converter<string, int>(int.Parse);
            var e = Assert.Throws<DeserializationException>(() => DeviceParameters.Parse(parameters.ToByteArray()));
            Assert.IsType<SerializationException>(e.InnerException);

            var sent = new UpdateFirmwareException("192.0.2.5");
            sent.Data["parse"] = new Converter<string, int>(int.Parse);
            byte[] answer = ExceptionAnswer(sent);
            // The same refusal holds when ExceptionContainer reads a marker answer, from offset 0
            // over its whole length, whose exception carries a delegate in Data.
            Assert.Throws<DeserializationException>(() => new ExceptionContainer(answer, 0, answer.Length));
        }

        [Fact]
        public void EverySettingNameReadsBackAsItsParameter()
        {
            foreach (DeviceSettingsParameter p in Enum.GetValues(typeof(DeviceSettingsParameter)))
            {
                // Unknown is excluded from the round trip because it is what unrecognised names
                // map to, as the final assertion shows.
                if (p == DeviceSettingsParameter.Unknown) continue;
                Assert.Equal(p, p.ParamName().ToDeviceSettingsParameter());
                Assert.NotEqual("", p.FriendlyName());
            }
            Assert.Equal(DeviceSettingsParameter.Unknown, "fps".ToDeviceSettingsParameter());
        }

        [Fact]
        public void ScheduleIsWrittenAsAlarmAndPeriodDays()
        {
            // Traced against the expected text: DayWeek 0 prints as mon and 6 as sun. RecordType 1
            // is grouped under Alarm and 0 under Period. Both Monday intervals share one
            // angle-bracket list in input order, with times as HH:mm.
            var schedule = new List<ScheduleSerializable>
            {
                new ScheduleSerializable { DayWeek = 0, RecordType = 1, IntervalBegin = new DateTime(2020, 1, 6, 8, 0, 0), IntervalEnd = new DateTime(2020, 1, 6, 9, 30, 0) },
                new ScheduleSerializable { DayWeek = 6, RecordType = 0, IntervalBegin = new DateTime(2020, 1, 12, 0, 0, 0), IntervalEnd = new DateTime(2020, 1, 12, 23, 59, 0) },
                new ScheduleSerializable { DayWeek = 0, RecordType = 1, IntervalBegin = new DateTime(2020, 1, 6, 18, 0, 0), IntervalEnd = new DateTime(2020, 1, 6, 19, 0, 0) },
            };

            Assert.Equal("Alarm:mon<08:00-09:30,18:00-19:00>Period:sun<00:00-23:59>", schedule.ToStringFormat());
        }
    }
}
