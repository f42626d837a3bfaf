using System;
using System.Runtime.InteropServices;

namespace Peldatro.BSeries.CamSettings
{
    /// <summary>
    /// One schedule row of the old SDK: detection on/off and a begin/end time of day.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TIME_SEGMENT
    {
        public byte bDetectOpen;
        public byte nBgnHour;
        public byte nBgnMinute;
        public byte nEndHour;
        public byte nEndMinute;
    }

    /// <summary>
    /// Schedule row of the new SDK, padded to 8 bytes (SENSOR_CONFIG_NEW is 220 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    public struct TIME_SEGMENT_NEW
    {
        public Int32 bDetectOpen;
        public byte nBgnHour;
        public byte nBgnMinute;
        public byte nEndHour;
        public byte nEndMinute;

        /// <summary>
        /// The rows in the old format, always 8; rows the table lacks stay empty.
        /// </summary>
        public static TIME_SEGMENT[] ConvertToTimeSegment(TIME_SEGMENT_NEW[] table)
        {
            TIME_SEGMENT[] result = new TIME_SEGMENT[8];
            if (table != null)
            {
                for (int i = 0; i < Math.Min(8, table.Length); i++)
                {
                    TIME_SEGMENT_NEW ts = table[i];
                    result[i] = new TIME_SEGMENT { bDetectOpen = (byte)ts.bDetectOpen, nBgnHour = ts.nBgnHour, nBgnMinute = ts.nBgnMinute, nEndHour = ts.nEndHour, nEndMinute = ts.nEndMinute };
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Sensor input settings of the old SDK. Two configs are equal when every field and every
    /// schedule row match.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SENSOR_CONFIG
    {
        public byte DetectOpen;
        public byte SensorType;
        public Int16 AutoClearTime;
        public byte Output;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public TIME_SEGMENT[] tSchTable;

        public static bool operator ==(SENSOR_CONFIG a, SENSOR_CONFIG b)
        {
            if (a.DetectOpen != b.DetectOpen || a.SensorType != b.SensorType || a.AutoClearTime != b.AutoClearTime || a.Output != b.Output)
                return false;
            if (a.tSchTable == null || b.tSchTable == null)
                return a.tSchTable == b.tSchTable;
            if (a.tSchTable.Length != b.tSchTable.Length)
                return false;
            for (int i = 0; i < a.tSchTable.Length; i++)
                if (!a.tSchTable[i].Equals(b.tSchTable[i]))
                    return false;
            return true;
        }

        public static bool operator !=(SENSOR_CONFIG a, SENSOR_CONFIG b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is SENSOR_CONFIG && this == (SENSOR_CONFIG)obj;
        }

        public override int GetHashCode()
        {
            return DetectOpen ^ (SensorType << 8) ^ (AutoClearTime << 16) ^ (Output << 24);
        }
    }

    /// <summary>
    /// Sensor input settings of the new SDK (220 bytes): two schedule tables and the alarm
    /// linkage in place of the old output byte and delay.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SENSOR_CONFIG_NEW
    {
        public Int32 dwSize;
        public Int32 DetectOpen;
        public Int32 SensorType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public TIME_SEGMENT_NEW[] tSchTable1;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public TIME_SEGMENT_NEW[] tSchTable2;
        public ALARM_LINKAGE stAlarmLink;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] reseved;

        /// <summary>
        /// The old format has one schedule table; it is taken from tSchTable1.
        /// </summary>
        public static SENSOR_CONFIG ConvertToSensorConfig(SENSOR_CONFIG_NEW config)
        {
            SENSOR_CONFIG result = new SENSOR_CONFIG();
            result.DetectOpen = (byte)config.DetectOpen;
            result.SensorType = (byte)config.SensorType;
            result.AutoClearTime = (Int16)config.stAlarmLink.AutoClearTime;
            result.Output = (byte)config.stAlarmLink.Output;
            result.tSchTable = TIME_SEGMENT_NEW.ConvertToTimeSegment(config.tSchTable1);
            return result;
        }

        /// <summary>
        /// Writes the old-format values into this config; tSchTable2 and the other linkage fields
        /// keep their values.
        /// </summary>
        public void FillFromSensorConfig(SENSOR_CONFIG config)
        {
            DetectOpen = config.DetectOpen;
            SensorType = config.SensorType;
            stAlarmLink.AutoClearTime = config.AutoClearTime;
            stAlarmLink.Output = config.Output;
            tSchTable1 = new TIME_SEGMENT_NEW[8];
            if (config.tSchTable != null)
            {
                for (int i = 0; i < Math.Min(8, config.tSchTable.Length); i++)
                {
                    TIME_SEGMENT ts = config.tSchTable[i];
                    tSchTable1[i] = new TIME_SEGMENT_NEW { bDetectOpen = ts.bDetectOpen, nBgnHour = ts.nBgnHour, nBgnMinute = ts.nBgnMinute, nEndHour = ts.nEndHour, nEndMinute = ts.nEndMinute };
                }
            }
        }
    }
}
