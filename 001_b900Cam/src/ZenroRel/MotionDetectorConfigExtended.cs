using System;
using Peldatro.DeviceStreamReceptionInterface;
using Peldatro.MotionDetection;

namespace b900Cam.ZenroRel
{
    /// <summary>
    /// Adds recording settings to the base motion detector config as plain settable properties;
    /// nothing here checks their ranges or how they relate.
    /// </summary>
    public sealed class MotionDetectorConfigExtended : MotionDetectorConfig
    {
        public Boolean RecordSwitch { get; set; }
        public Byte RecordSaveMode { get; set; }
        public Int32 MaxRecordTime { get; set; }
        public Int64 MaxRecordSize { get; set; }
        public RecordLimitType RecordLimitType { get; set; }
        public Int32 PreRecordTime { get; set; }
        public Int32 PostRecordTime { get; set; }

        /// <summary>
        /// Leaves every added property at its default: false, zero, or the enum's zero value.
        /// </summary>
        public MotionDetectorConfigExtended()
        {
        }
    }
}
