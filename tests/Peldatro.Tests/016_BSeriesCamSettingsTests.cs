using System;
using System.Runtime.InteropServices;
using System.Text;
using Peldatro.BSeries.CamSettings;
using Peldatro.BSeries.PlayerSDK;
using VideoSource;
using Xunit;

namespace Peldatro.Tests
{
    // The device maker's HHNET library is stood in for by stubs/HHNetClient, which reaches no device: every
    // device call fails with HHERR_CONNECTION_FAILED; these tests follow how ExecNetClient reports that to its callers.
    public class BSeriesCamSettingsTests
    {
        [Fact]
        public void LogonWithoutTheSdkReturnsOpenDeviceAndAZeroHandle()
        {
            IntPtr hLogon;
            HHERR_CODE code = ExecNetClient.HHNET_LogonServer("127.0.0.1", 5000, "", "admin", "admin", 1, out hLogon, IntPtr.Zero);

            Assert.Equal(HHERR_CODE.HHNET_ERROR_OPENDEVICE, code);
            Assert.Equal(IntPtr.Zero, hLogon);
        }

        [Fact]
        public void ObjectConfigReadReportsFailureAsCodeWithNoConfig()
        {
            object config;
            HHERR_CODE code = ExecNetClient.HHNET_GetServerConfig(IntPtr.Zero, HHCMD_NET.HHCMD_GET_NTP, 0, out config);

            Assert.Equal(HHERR_CODE.HHNET_ERROR_OPENDEVICE, code);
        }

        [Fact]
        public void ConfigWriteThatFailsThrowsSdkFunctionCallException()
        {
            Assert.Throws<SDKFunctionCallException>(() =>
                ExecNetClient.HHNET_SetServerConfig(IntPtr.Zero, HHCMD_NET.HHCMD_SET_NTP, new NTP_CONFIG(), 0));
        }

        [Fact]
        public void GenericReadRejectsAStructThatDoesNotMatchTheCommandUnderEitherName()
        {
            DVS_Parameter wrong;
            var ex = Assert.Throws<SDKFunctionCallException>(() =>
                ExecNetClient.HHNET_GetServerConfig_New(IntPtr.Zero, HHCMD_NET.NET_DVS_PARAMETER_new, out wrong));

            Assert.IsType<StructMisuseException<DVS_Parameter_New>>(ex.InnerException);
            Assert.Equal(73, (int)HHCMD_NET.HHCMD_GET_ALL_PARAMETER_NEW);
        }

        [Fact]
        public void FileReadWithoutTheSdkReturnsTheErrorAndNoBuffer()
        {
            byte[] buffer;
            HHERR_CODE code = ExecNetClient.HHNET_ReadFile(new IntPtr(1), 4, 10, out buffer);

            Assert.Equal(HHERR_CODE.HHNET_ERROR_OPENDEVICE, code);
            Assert.Null(buffer);
        }

        [Theory]
        [InlineData(typeof(SENSOR_CONFIG_NEW), 220)]
        [InlineData(typeof(ALARM_LINKAGE), 48)]
        [InlineData(typeof(USER_CONFIG), 37)]
        [InlineData(typeof(VIDEOMASK_CONFIG), 73)]
        [InlineData(typeof(VIDEOLOSE_CONFIG), 5)]
        [InlineData(typeof(VIDEOLOSE_CONFIG_NEW), 88)]
        [InlineData(typeof(UPNP_CONFIG), 16)]
        [InlineData(typeof(TW2824_CTRL), 35)]
        [InlineData(typeof(SEND_DEST), 80)]
        [InlineData(typeof(PAN_CTRL), 6)]
        public void StructsMarshalToTheSizesTheSdkExpects(Type type, int size)
        {
            Assert.Equal(size, Marshal.SizeOf(type));
        }

        [Fact]
        public void ExtendedFileRecordEndsWithTheFileName()
        {
            // The device sends the record 260 bytes shorter: without szFileName.
            Assert.Equal(Marshal.SizeOf(typeof(HH_FILE_INFO_EX)) - 260, (int)Marshal.OffsetOf(typeof(HH_FILE_INFO_EX), "szFileName"));
        }

        private static SENSOR_CONFIG OldConfig()
        {
            SENSOR_CONFIG config = new SENSOR_CONFIG { DetectOpen = 1, SensorType = 1, AutoClearTime = 30, Output = 0x05, tSchTable = new TIME_SEGMENT[8] };
            config.tSchTable[3] = new TIME_SEGMENT { bDetectOpen = 1, nBgnHour = 8, nBgnMinute = 15, nEndHour = 17, nEndMinute = 45 };
            return config;
        }

        [Fact]
        public void SensorConfigSurvivesTheRoundTripThroughTheNewFormat()
        {
            SENSOR_CONFIG_NEW newConfig = new SENSOR_CONFIG_NEW();
            newConfig.FillFromSensorConfig(OldConfig());

            Assert.Equal(30, newConfig.stAlarmLink.AutoClearTime);
            Assert.Equal(5, newConfig.stAlarmLink.Output);
            Assert.True(SENSOR_CONFIG_NEW.ConvertToSensorConfig(newConfig) == OldConfig());
        }

        [Fact]
        public void SensorConfigsDifferWhenOneScheduleRowDiffers()
        {
            SENSOR_CONFIG changed = OldConfig();
            changed.tSchTable[3].nEndMinute = 50;

            Assert.True(changed != OldConfig());
        }

        [Fact]
        public void PackedTimeRoundTrips()
        {
            DateTime time = new DateTime(2019, 12, 31, 23, 59, 58);

            Assert.Equal(time, HH_TIME.ToDateTime(new HH_TIME(time).dwLongTime));
        }

        [Fact]
        public void NtpConfigReadsTheHostUpToTheFirstZeroAndCutsItTo32BytesOnWrite()
        {
            byte[] host = new byte[32];
            Encoding.ASCII.GetBytes("pool.ntp.org").CopyTo(host, 0);
            NTPConfig config = new NTPConfig(new NTP_CONFIG { ntpOpen = 1, ntpTimeZone = 14, ntpHost = host });

            Assert.True(config.On);
            Assert.Equal("pool.ntp.org", config.ServerURL);

            config.On = false;
            config.ServerURL = new string('a', 40);
            NTP_CONFIG data = config.InternalData;
            Assert.Equal(0, data.ntpOpen);
            Assert.Equal(14, data.ntpTimeZone);
            Assert.Equal(new string('a', 32), Encoding.ASCII.GetString(data.ntpHost));
        }

        [Fact]
        public void WifiConfigTakesSsidAndPasswordByTheirLengths()
        {
            byte[] ssid = new byte[34];
            byte[] psw = new byte[34];
            Encoding.ASCII.GetBytes("office-net").CopyTo(ssid, 0);
            Encoding.ASCII.GetBytes("secret").CopyTo(psw, 0);
            WifiConfig config = new WifiConfig(new WF_NET_CONFIG { wfOpen = 1, ssidName = ssid, ssidLen = 6, pswText = psw, pswLen = 6 });

            Assert.True(config.WifiOn);
            Assert.False(config.DHCPOn);
            Assert.Equal("office", config.SSID);
            Assert.Equal("secret", config.Pwd);
        }

        [Fact]
        public void NewAlarmStatusConvertsToTheOldOneWithTheFirstEightChannels()
        {
            ALARM_STATUS_OUTPUT old = new ALARM_STATUS_OUTPUT_NEW { hour = 7, minute = 30, statusMotionAlarm = 0x102, statusSensorAlarm = 0x1 }.ConvertToAlarmStatusOutput();

            Assert.Equal(7, old.hour);
            Assert.Equal(30, old.minute);
            Assert.Equal(0x02, old.statusMotionAlarm);
            Assert.Equal(0x01, old.statusSensorAlarm);
        }

        [Fact]
        public void PlayerIdsAreKeptPerCameraAndUnknownCamerasGetMinusOne()
        {
            InitPlayerSDK sdk = InitPlayerSDK.Instance;
            sdk.RegisterPlayerIDForCamera(1016, 3);

            Assert.False(InitPlayerSDK.isSDKInit);
            Assert.Equal(3, sdk.GetPlayerIDForCamera(1016));
            Assert.Equal(-1, sdk.GetPlayerIDForCamera(-1016));
        }
    }
}
