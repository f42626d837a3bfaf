/*
 * Exercises the B-series settings layer through ExecNetClient against a loopback device: a logon
 * yields a handle that config reads must use, and the handle stops working once logged off. Reads
 * report failure through an HHERR_CODE return value, while a failed write or a struct that does
 * not fit the command surfaces as SDKFunctionCallException. The remaining tests check the
 * unmanaged sizes of the SDK structs, conversions between old and new struct formats, the
 * NTPConfig and WifiConfig wrappers, and the camera-to-player map of the player SDK singleton.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Peldatro.BSeries.CamSettings;
using Peldatro.BSeries.PlayerSDK;
using VideoSource;
using Xunit;

namespace Peldatro.Tests
{
    // The device maker's HHNET library is stood in for by stubs/HHNetClient, which talks to the loopback
    // B-series stand-in (stubs/BSeriesDevice); these tests follow how ExecNetClient hands its results to its callers.
    public class BSeriesCamSettingsTests
    {
        [Fact]
        public void ConfigReadsOnALogonFillTheStructOfTheCommandAndFailOnceLoggedOff()
        {
            using (var device = new BSeriesDevice.BSeriesCamera())
            {
                IntPtr hLogon;
                // The handle written to hLogon is what every later call in this test takes,
                // including the read after logoff.
                Assert.Equal(HHERR_CODE.HHERR_SUCCESS, ExecNetClient.HHNET_LogonServer("127.0.0.1", (ushort)device.DataPort, "", "admin", "admin", 1, out hLogon, IntPtr.Zero));
                object user;
                DVS_Parameter_New parameter;
                // The untyped read hands back a boxed object, so the name check below has to cast
                // it to USER_CONFIG.
                Assert.Equal(HHERR_CODE.HHERR_SUCCESS, ExecNetClient.HHNET_GetServerConfig(hLogon, HHCMD_NET.HHCMD_GET_USER_CONFIG, 0, out user));
                Assert.Equal(HHERR_CODE.HHERR_SUCCESS, ExecNetClient.HHNET_GetServerConfig_New(hLogon, HHCMD_NET.HHCMD_GET_ALL_PARAMETER_NEW, out parameter));
                // Name is a fixed-length byte array padded with zero bytes, so TrimEnd strips the
                // padding before comparing.
                Assert.Equal("admin", Encoding.ASCII.GetString(((USER_CONFIG)user).Name).TrimEnd('\0'));
                Assert.Equal(BSeriesDevice.BSeriesCamera.Width, parameter.sysVideo[0].stMainVEncCtrl.Width);

                ExecNetClient.HHNET_LogoffServer(hLogon);
                // After logoff the same handle gives HHNET_ERROR_OPENDEVICE as a return code
                // rather than an exception.
                Assert.Equal(HHERR_CODE.HHNET_ERROR_OPENDEVICE, ExecNetClient.HHNET_GetServerConfig(hLogon, HHCMD_NET.HHCMD_GET_USER_CONFIG, 0, out user));
            }
        }

        [Fact]
        public void ConfigWriteThatFailsThrowsSdkFunctionCallException()
        {
            // IntPtr.Zero is no logon, so the write fails, and writes report that failure by
            // throwing.
            Assert.Throws<SDKFunctionCallException>(() =>
                ExecNetClient.HHNET_SetServerConfig(IntPtr.Zero, HHCMD_NET.HHCMD_SET_NTP, new NTP_CONFIG(), 0));
        }

        [Fact]
        public void GenericReadRejectsAStructThatDoesNotMatchTheCommandUnderEitherName()
        {
            DVS_Parameter wrong;
            var ex = Assert.Throws<SDKFunctionCallException>(() =>
                ExecNetClient.HHNET_GetServerConfig_New(IntPtr.Zero, HHCMD_NET.NET_DVS_PARAMETER_new, out wrong));

            // The generic argument of the inner exception names the struct the command expects,
            // and it is reported even with a zero handle.
            Assert.IsType<StructMisuseException<DVS_Parameter_New>>(ex.InnerException);
        }

        [Theory]
        [InlineData(typeof(ALARM_LINKAGE), 48)]
        [InlineData(typeof(USER_CONFIG), 37)]
        [InlineData(typeof(VIDEOMASK_CONFIG), 73)]
        [InlineData(typeof(VIDEOLOSE_CONFIG), 5)]
        [InlineData(typeof(VIDEOLOSE_CONFIG_NEW), 88)]
        [InlineData(typeof(UPNP_CONFIG), 16)]
        [InlineData(typeof(TW2824_CTRL), 35)]
        [InlineData(typeof(SEND_DEST), 80)]
        public void StructsMarshalToTheSizesTheSdkExpects(Type type, int size)
        {
            // Marshal.SizeOf gives the unmanaged layout size, which follows from the field types,
            // fixed array lengths and packing; a change to any of them shifts the buffer the SDK
            // reads.
            Assert.Equal(size, Marshal.SizeOf(type));
        }

        /// <summary>
        /// szFileName is the last field and fills the final 260 bytes, so a record sent without it
        /// maps onto the struct's leading part.
        /// </summary>
        [Fact]
        public void ExtendedFileRecordEndsWithTheFileName()
        {
            // The device sends the record 260 bytes shorter: without szFileName.
            Assert.Equal(Marshal.SizeOf(typeof(HH_FILE_INFO_EX)) - 260, (int)Marshal.OffsetOf(typeof(HH_FILE_INFO_EX), "szFileName"));
        }

        private static SENSOR_CONFIG OldConfig()
        {
            // Each call builds a new schedule array with only row 3 filled, so callers can change
            // one result without touching another.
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
            // The operator compares contents, including schedule rows, because both sides hold
            // separate arrays from separate OldConfig calls.
            Assert.True(SENSOR_CONFIG_NEW.ConvertToSensorConfig(newConfig) == OldConfig());
        }

        [Fact]
        public void SensorConfigsDifferWhenOneScheduleRowDiffers()
        {
            SENSOR_CONFIG changed = OldConfig();
            // Only one minute of one row differs, which is enough for the configs to compare
            // unequal.
            changed.tSchTable[3].nEndMinute = 50;

            Assert.True(changed != OldConfig());
        }

        [Fact]
        public void PackedTimeRoundTrips()
        {
            DateTime time = new DateTime(2019, 12, 31, 23, 59, 58);

            // The packed dwLongTime keeps whole seconds, so a time with no fraction of a second
            // comes back unchanged.
            Assert.Equal(time, HH_TIME.ToDateTime(new HH_TIME(time).dwLongTime));
        }

        [Fact]
        public void NtpConfigReadsTheHostUpToTheFirstZeroAndCutsItTo32BytesOnWrite()
        {
            byte[] host = new byte[32];
            Encoding.ASCII.GetBytes("localhost").CopyTo(host, 0);
            NTPConfig config = new NTPConfig(new NTP_CONFIG { ntpOpen = 1, ntpTimeZone = 14, ntpHost = host });

            Assert.True(config.On);
            // The host is read up to the first zero byte, so the padding after "localhost" is
            // dropped.
            Assert.Equal("localhost", config.ServerURL);

            config.On = false;
            // Forty characters are set so the write has to cut the host to the 32 bytes of
            // ntpHost.
            config.ServerURL = new string('a', 40);
            NTP_CONFIG data = config.InternalData;
            Assert.Equal(0, data.ntpOpen);
            // The time zone was never set through the wrapper, yet it keeps the 14 of the struct
            // it was built from.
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
            // ssidName holds "office-net", but ssidLen of 6 limits the SSID to "office": the
            // length decides, not a zero byte.
            Assert.Equal("office", config.SSID);
            Assert.Equal("secret", config.Pwd);
        }

        [Fact]
        public void NewAlarmStatusConvertsToTheOldOneWithTheFirstEightChannels()
        {
            ALARM_STATUS_OUTPUT old = new ALARM_STATUS_OUTPUT_NEW { hour = 7, minute = 30, statusMotionAlarm = 0x102, statusSensorAlarm = 0x1 }.ConvertToAlarmStatusOutput();

            Assert.Equal(7, old.hour);
            Assert.Equal(30, old.minute);
            // 0x102 becomes 0x02: only the low eight bits, one per channel, carry over, so bit 8
            // is dropped.
            Assert.Equal(0x02, old.statusMotionAlarm);
            Assert.Equal(0x01, old.statusSensorAlarm);
        }

        [Fact]
        public void PlayerIdsAreKeptPerCameraAndUnknownCamerasGetMinusOne()
        {
            // Instance is static, so the registration persists for any later test in the same
            // process.
            InitPlayerSDK sdk = InitPlayerSDK.Instance;
            sdk.RegisterPlayerIDForCamera(1016, 3);

            Assert.True(InitPlayerSDK.isSDKInit);
            Assert.Equal(3, sdk.GetPlayerIDForCamera(1016));
            // A camera id never registered gives -1 rather than throwing.
            Assert.Equal(-1, sdk.GetPlayerIDForCamera(-1016));
        }
    }
}
