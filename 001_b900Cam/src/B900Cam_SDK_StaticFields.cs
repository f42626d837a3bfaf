using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Peldatro.BSeries.CamSettings;
using Peldatro.BSeries.Interface;
using Peldatro.BSeries.PlayerSDK;
using Peldatro.Camera;
using Peldatro.DifferentPublishExceptions;
using Peldatro.MotionDetection;
using b900Decoder;

namespace b900Cam
{
    public partial class B900Cam : BSeriesBaseCamera
    {
        /// <summary>
        /// Boxed bool shared by all instances; reads need a cast back to bool.
        /// </summary>
        private static object SearchAllCam_isStart = false;

        [NonSerialized]
        private static List<object> StorPtr = new List<object>(1000);

        [NonSerialized]
        private static List<IAMCamera> FindedCam = new List<IAMCamera>();

        [NonSerialized]
        private static object SearchLock = new object();


        [NonSerialized]
        private static FindCam _findCamera = null;

        /// <summary>
        /// Highest value defined in the DVS_MACHINE_TYPE enum, worked out once when the type loads.
        /// </summary>
        public static readonly VideoSource.DVS_MACHINE_TYPE DVS_MACHINE_TYPE_MAX_VALUE = Peldatro.Tools.GetEnumValues<VideoSource.DVS_MACHINE_TYPE>().Max();

        //Первая модель с номером которой выше чем начинаются 5 мегапиксельные камеры
        private static VideoSource.DVS_MACHINE_TYPE megaPixelFirst = VideoSource.DVS_MACHINE_TYPE.DVS_MACHINE_TYPE_53;


        /// <summary>
        /// Firmware "5.3.1.0.0.1" parses to levels [5, 3, 1, 0, 0, 1].
        /// </summary>
        public static readonly b900FirmwareVersion FirstFirmwareVersionB2980F = new b900FirmwareVersion("5.3.1.0.0.1");

        public static string[] B900Server = new string[] { "B-501C", "B-502H", "B-504C" };  //Самые первые камеры с сервером
        public static string[] B1000Server = new string[] { "B-1011", "B-1012", "B-1014","B-1018" };  //Новые камеры с сервером

        /// <summary>
        /// Мегапиксельные камеры, но не 5 мегапиксельные (тоесть не 2980) FirstFirmwareVersionB2980F
        /// </summary>
        public static string[] B900Megapixel = new string[] { "B1720", "B2.920" };
        public static string[] B2970Megapixel = new string[] { "B2.970F", "B2.970" };
        public static string[] B2980Megapixel = new string[] { "B2.980F" };
        
        /// <summary>
        /// Вместе с самой первой серией веб серверов идут вот эти камеры, с модельей SV3C.
        /// Соответственно к у этой камеры не будет пункта меню Администрирование.
        /// </summary>
        public static string[] B9003512CI = new string[] { "B107X", "B-10xx" }; //Вместе с самой первой серией веб серверов идут вот эти камеры.
     
        public static string[] B1710Series = new string[] { "B1710", "B1710DR", "B1710DM", "B1710RV", "B1710DV" };

        /// <summary>
        /// The pattern is not anchored, so it also matches inside a longer string. For example,
        /// "2.5.0.3.12.18" matches, and so does "x2.5.0.3.1.18 y".
        /// </summary>
        private static Regex B1710FirmwareRegex = new Regex(@"2\.\d{1}\.0\.\d{1}\.\d{1,2}\.18");

        /// <summary>
        /// Built once when the type loads. It is static and readonly, so every instance shares the
        /// same sequence.
        /// </summary>
        private static readonly IEnumerable<b900FirmwareVersion> B1710SeriesFirmwareVersions = InitB1710SeriesFirmwareVersions();

        public static string[] B2710Series = new string[] { "B2710DR", "B2710DM", "B2710R", "B2710"  };

        public static string[] B2720Series = new string[] { "B2720", "B2720RV", "B2720RVZ", "B2720DV", "B2720DVZ" };

        //для DIY
        public static string[] DS03MSeries = new string[] { "DS03M(P)" };
        public static string[] B1210Series = new string[] { "B1210R", "B1210DM" };

        /// <summary>
        /// действия скрипта
        /// </summary>
        private enum imgSetCmd
        {
            /// <summary>
            /// The gaps (1003, 1007) are deliberate: each value is the script action code the
            /// camera expects, not a running index.
            /// </summary>
            Brightness = 1001,
            Contrast = 1002,
            Saturation = 1004,
            Acutance = 1005,
            Red = 1006,
            Blue = 1008

        }

        /// <summary>
        /// Регулярное выражение для определения детектирования движения
        /// </summary>
        private static Regex motionAlarmRegex = new Regex(@"Alarm Type=MotionDetection channel=(\d) date=(\d+)-(\d+)-(\d+) time=(\d+):(\d+):(\d+)");

        /// <summary>
        /// Регулярное выражение для определения уровней срабатывания детектирования движения в конкретных зонах детекции
        /// </summary>
        private static Regex motionDetectAreaRegex = new Regex(@"Ch_(\d) DetectArea(\d)_AlarmStatus=(\d)  DetectArea(\d)_AlarmLevel=(\d+)");

        /// <summary>
        /// Регулярное выражение для определения срабатывания сенсоров тревоги
        /// </summary>
        private static Regex sensorAlarmRegex = new Regex(@"Alarm Type=SensorAlarm channel=(\d) date=(\d+)-(\d+)-(\d+) time=(\d+):(\d+):(\d+)");

        /// <summary>
        /// Shared lock object, so one lock covers all instances of the class.
        /// </summary>
        private static object firmwareByWebLockObject = new object();


    }





}
