using System;
using System.Collections.Generic;
using System.Linq;
using Peldatro.ApplicationLog;
using VideoSource;
using Xunit;

namespace Peldatro.Tests
{
    public class VideoSourceTests
    {
        private static ConString Camera()
        {
            return new ConString { ip = "192.168.0.20", port = 5000, HttpPort = 8080, login = "admin", password = "1", channel = 2 };
        }

        [Fact]
        public void ByteQueueHandsBackWhatWasWrittenInOrderAcrossPartialReads()
        {
            IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(8);
            try
            {
                using (var queue = new UnmanagedByteQueue())
                {
                    System.Runtime.InteropServices.Marshal.Copy(new byte[] { 1, 2, 3, 4, 5 }, 0, buffer, 5);
                    queue.Write(buffer, 5);
                    System.Runtime.InteropServices.Marshal.Copy(new byte[] { 6, 7, 8 }, 0, buffer, 3);
                    queue.Write(buffer, 3);
                    var read = new byte[8];
                    Assert.Equal(3, queue.Read(buffer, 3));
                    System.Runtime.InteropServices.Marshal.Copy(buffer, read, 0, 3);
                    Assert.Equal(5, queue.Read(buffer, 8));
                    System.Runtime.InteropServices.Marshal.Copy(buffer, read, 3, 5);
                    Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, read);
                }
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
            }
        }

        [Fact]
        public void ConStringEqualityComparesEveryConnectionField()
        {
            ConString a = Camera();
            ConString copy = (ConString)a.Clone();
            Assert.True(a == copy);
            Assert.Equal(a.GetHashCode(), copy.GetHashCode());
            copy.password = "2";
            Assert.True(a != copy);
            copy = (ConString)a.Clone();
            copy.channel = 3;
            Assert.False(a.Equals(copy));
            Assert.False(a == null);
            Assert.False(a.Equals(new UrlConString { Url = "192.168.0.20", port = 5000, HttpPort = 8080, login = "admin", password = "1", channel = 2 }));
        }

        [Fact]
        public void ConStringHostsCarryTheDataAndHttpPorts()
        {
            Assert.Equal("192.168.0.20:5000", Camera().Host);
            Assert.Equal("192.168.0.20:8080", Camera().HttpHost);
        }

        [Fact]
        public void UrlConStringTakesTheHostOfTheUrlAndResolvesAnAddressWithoutDns()
        {
            var url = new UrlConString { Url = "http://10.1.2.3:81/video", port = 80 };
            Assert.Equal("10.1.2.3", url.ip);
            Assert.Equal("10.1.2.3:80", url.Host);
            url.Url = "10.9.9.9";
            Assert.Equal("10.9.9.9", url.ip);
        }

        [Theory]
        [InlineData("192.168.1.5", true)]
        [InlineData("172.31.0.1", true)]
        [InlineData("172.32.0.1", false)]
        [InlineData("10.0.0.7", true)]
        [InlineData("203.0.113.9", false)]
        [InlineData("camera.example", false)]
        public void IsIPLocalKnowsThePrivateRanges(string ip, bool local)
        {
            Assert.Equal(local, ConString.IsIPLocal(ip));
            Assert.Equal(local ? 2500 : 5000, NetworkTimeoutAggregator.Default.GetRequestTimeoutByIP(ip));
        }

        [Fact]
        public void VideoResolutionParsesItsRepresentationAndNamesTheTvSystemSizes()
        {
            var resolution = new VideoResolution("1280x720");
            Assert.Equal(1280, resolution.Width);
            Assert.Equal(720, resolution.Height);
            Assert.True(resolution == new VideoResolution(1280, 720));
            Assert.Equal("720p", VideoResolution.GetNameByResolution(resolution));
            VideoResolution parsed;
            Assert.False(VideoResolution.TryParse("wide", out parsed));
            Assert.True(new VideoResolution("wide").IsEmpty);
            Assert.Equal(VideoResolution.UndefinedRepresentation, new VideoResolution().Representation);
            Assert.Equal("704x576", VideoResolution.GetResolutionByName("d1").Representation);
            Assert.Equal("704x480", VideoResolution.GetResolutionByName("D1", TVSystem.NTSC).Representation);
            Assert.Equal("d1", VideoResolution.GetNameByResolution(new VideoResolution(704, 480)));
            Assert.Equal("800x450", VideoResolution.GetNameByResolution(new VideoResolution(800, 450)));
        }

        [Fact]
        public void ReadBitsReadsAcrossByteBoundariesAndStopsAtTheEnd()
        {
            byte[] buffer = { 0xA5, 0xF0 };
            int bit = 4;
            Assert.Equal((double)0x5F, ToolsClass.ReadBits(buffer, 0, ref bit, 8));
            Assert.Equal(12, bit);
            Assert.Throws<WrongDataException>(() => ToolsClass.ReadBits(buffer, 1, ref bit, 1));
        }

        [Fact]
        public void ExpGolombCodesDecodeToUnsignedAndSignedValues()
        {
            // ue: 1 010 011 00100 -> 0 1 2 3
            byte[] unsigned = { 0xA6, 0x40 };
            int bit = 0;
            Assert.Equal(new double[] { 0, 1, 2, 3 },
                Enumerable.Range(0, 4).Select(i => ToolsClass.Exp_Golomb_Coded_Value(unsigned, 0, ref bit)).ToArray());
            // se: 010 011 00100 00101 -> 1 -1 2 -2
            byte[] signed = { 0x4C, 0x85 };
            bit = 0;
            Assert.Equal(new double[] { 1, -1, 2, -2 },
                Enumerable.Range(0, 4).Select(i => ToolsClass.Exp_Golomb_Coded_Sign_Value(signed, 0, ref bit)).ToArray());
        }

        [Fact]
        public void BytesAreWrittenAndReadBigEndianAndMoveTheOffset()
        {
            byte[] buffer = new byte[6];
            int offset = 1;
            ToolsClass.WriteBytes(0x123456, buffer, ref offset, 3);
            Assert.Equal(4, offset);
            Assert.Equal(new byte[] { 0, 0x12, 0x34, 0x56, 0, 0 }, buffer);
            offset = 1;
            Assert.Equal(0x123456, ToolsClass.ReadBytes(buffer, ref offset, 3));
            Assert.Equal(0x12, ToolsClass.ReadBytes(buffer.Skip(1).ToArray(), 1));
        }

        [Fact]
        public void FindLooksOnlyInsideTheGivenRange()
        {
            byte[] buffer = { 0, 0, 1, 9, 0, 0, 1, 7 };
            byte[] startCode = { 0, 0, 1 };
            Assert.Equal(0, ToolsClass.Find(buffer, startCode, 0, buffer.Length));
            Assert.Equal(4, ToolsClass.Find(buffer, startCode, 1, buffer.Length - 1));
            Assert.Equal(-1, ToolsClass.Find(buffer, startCode, 4, 2));
            Assert.True(ToolsClass.Compare(buffer, startCode, 4));
            Assert.False(ToolsClass.Compare(buffer, startCode, 6));
        }

        [Fact]
        public void AddressesConvertInNetworkByteOrderAndSortAsText()
        {
            Assert.Equal(0x04030201, ToolsClass.IPtoInt("1.2.3.4"));
            Assert.Equal("192.168.0.1", ToolsClass.IntToIP(ToolsClass.IPtoInt("192.168.0.1")));
            Assert.Equal("255.255.255.0", ToolsClass.IntToIP(0x00FFFFFFu));
            Assert.Equal(0, ToolsClass.IPtoInt(""));
            Assert.Throws<WrongIPAddressException>(() => ToolsClass.IPtoInt("1.2.3.999"));
            Assert.True(string.CompareOrdinal(ToolsClass.IPtoString("10.0.0.9"), ToolsClass.IPtoString("10.0.0.10")) < 0);
        }

        [Fact]
        public void MacAddressesRoundTripThroughTheirTextForms()
        {
            byte[] mac = ToolsClass.StringToMacAddress("00:1a:2B:3c:4D:5e");
            Assert.Equal("00-1A-2B-3C-4D-5E", ToolsClass.MacAddressToString(mac));
            Assert.True(ToolsClass.CompareMac(mac, ToolsClass.HexRepresentation2Byte("001A2B3C4D5E")));
            Assert.False(ToolsClass.CompareMac(mac, null));
        }

        [Fact]
        public void StructuresConvertToBytesAndBack()
        {
            var status = new ALARM_STATUS_OUTPUT { hour = 13, statusSensorAlarm = 2, SensorAlarmRec = new byte[constant.MAX_SENSOR_NUM] };
            var back = (ALARM_STATUS_OUTPUT)ToolsClass.ByteToStruct(ToolsClass.StructToByte(status), typeof(ALARM_STATUS_OUTPUT));
            Assert.Equal(13, back.hour);
            Assert.Equal(2, back.statusSensorAlarm);
            Assert.Throws<Byte2StructException>(() => ToolsClass.ByteToStruct(new byte[2], typeof(ALARM_STATUS_OUTPUT)));
        }

        [Fact]
        public void EnumNamesOfOtherVersionsMeanTheSameValueAndShareTheDisplayName()
        {
            Assert.Equal(ConStatus.Connected, ConStatus.Open2Connect);
            Assert.Equal(HHERR_CODE.HHERR_SUCCESS, HHERR_CODE.HHERR_NOERROR);
            Assert.Equal(CamType.NORMAL, ToolsClass.String2CamType("b900"));
            Assert.Equal(CamType.unknown, ToolsClass.String2CamType("toaster"));
            Assert.Equal("Mic", AudioSource.MIC.GetName());
            Assert.Equal("G711 u", StreamFormat.G711U.GetName());
            Assert.Equal("G3PP", StreamFormat.G3PP.GetName());
        }

        [Fact]
        public void EventTypeTextsMapBackToTheirTypes()
        {
            foreach (EventType type in Enum.GetValues(typeof(EventType)))
                Assert.Equal(type, EnumToStr.StringToType(EnumToStr.TypeToString(type)));
            Assert.Equal(EventType.All, EnumToStr.StringToType("All event types"));
        }

        [Fact]
        public void AppEventHandlersRunOnceAndAFailingOneStopsTheRestWithoutThrowing()
        {
            var received = new List<string>();
            AppEvent record = e => received.Add(e.Name);
            AppEvent fail = e => { throw new InvalidOperationException(); };
            AppEvents.AppEventOccur += record;
            AppEvents.AppEventOccur += record;
            try
            {
                var appEvent = new Event("started", EventType.Info, EventName.AppStart) { Param = "cam" };
                AppEvents.OnAppEvent(appEvent);
                Assert.Equal(new[] { EventName.AppStart }, received);
                AppEvents.AppEventOccur += fail;
                AppEvents.AppEventOccur += record;
                AppEvents.OnAppEvent(appEvent);
                Assert.Single(received);
            }
            finally
            {
                AppEvents.AppEventOccur -= record;
                AppEvents.AppEventOccur -= fail;
            }
            AppEvents.OnAppEvent(new Event("", EventType.Info, ""));
            Assert.Single(received);
        }

        [Fact]
        public void MinimizeHandlersAddedTwiceRunTwiceAndSettingsReachHandlersOnce()
        {
            int minimized = 0, changes = 0;
            object settings = null;
            AppMinimize onMinimize = () => minimized++;
            AppSettingsChanged onChanged = s => { settings = s; changes++; };
            AppEvents.AppMinimizeEvent += onMinimize;
            AppEvents.AppMinimizeEvent += onMinimize;
            AppEvents.AppSettingsChanged += onChanged;
            AppEvents.AppSettingsChanged += onChanged;
            try
            {
                AppEvents.OnAppMinimizeEvent();
                AppEvents.OnAppSettingsChanged("new");
                Assert.Equal(2, minimized);
                Assert.Equal(1, changes);
                Assert.Equal("new", settings);
            }
            finally
            {
                AppEvents.AppMinimizeEvent -= onMinimize;
                AppEvents.AppMinimizeEvent -= onMinimize;
                AppEvents.AppSettingsChanged -= onChanged;
            }
            AppEvents.OnAppMinimizeEvent();
            Assert.Equal(2, minimized);
        }
    }
}
