/*
 * Describes the motion-detection recording limits: defaults, allowed ranges and support flags for
 * maximum record time, maximum record size, pre-record time and post-record time. Every property
 * has a private setter, so only Distribute fills an instance. Distribute gives every call the same
 * profile, whatever model or firmware is passed: all four settings supported, ranges 1..180,
 * 1..80, 0..5 and 0..20, and defaults 10, 5, 5 and 5.
 */
using Peldatro.MotionDetection;

namespace b900Cam.Support
{
    public sealed class MotionDetectorOptionsStandart
    {
        public int MaxRecordTimeDefault { get; private set; }
        public int MaxRecordSizeDefault { get; private set; }
        public int PreRecordTimeDefault { get; private set; }
        public int PostRecordTimeDefault { get; private set; }

        public int MaxRecordTimeMin { get; private set; }
        public int MaxRecordTimeMax { get; private set; }
        public int MaxRecordSizeMin { get; private set; }
        public int MaxRecordSizeMax { get; private set; }
        public int PreRecordTimeMin { get; private set; }
        public int PreRecordTimeMax { get; private set; }
        public int PostRecordTimeMin { get; private set; }
        public int PostRecordTimeMax { get; private set; }

        public bool MaxRecordTimeSupported { get; private set; }
        public bool MaxRecordSizeSupported { get; private set; }
        public bool PreRecordTimeSupported { get; private set; }
        public bool PostRecordTimeSupported { get; private set; }

        /// <summary>
        /// Values are stored as given and are not checked against the ranges.
        /// </summary>
        private void SetDefaultValue(int maxRecordTime, int maxRecordSize, int preRecordTime, int postRecordTime)
        {
            MaxRecordTimeDefault = maxRecordTime;
            MaxRecordSizeDefault = maxRecordSize;
            PreRecordTimeDefault = preRecordTime;
            PostRecordTimeDefault = postRecordTime;
        }

        /// <summary>
        /// Arguments come as min/max pairs in the order time, size, pre-record, post-record. No min
        /// &lt;= max check is made.
        /// </summary>
        private void SetAvailableValue(int maxRecordTimeMin, int maxRecordTimeMax, int maxRecordSizeMin,
            int maxRecordSizeMax, int preRecordTimeMin, int preRecordTimeMax, int postRecordTimeMin,
            int postRecordTimeMax)
        {
            MaxRecordTimeMin = maxRecordTimeMin;
            MaxRecordTimeMax = maxRecordTimeMax;
            MaxRecordSizeMin = maxRecordSizeMin;
            MaxRecordSizeMax = maxRecordSizeMax;
            PreRecordTimeMin = preRecordTimeMin;
            PreRecordTimeMax = preRecordTimeMax;
            PostRecordTimeMin = postRecordTimeMin;
            PostRecordTimeMax = postRecordTimeMax;
        }

        private void SetSupportedValue(bool maxRecordTime, bool maxRecordSize, bool preRecordTime, bool postRecordTime)
        {
            MaxRecordTimeSupported = maxRecordTime;
            MaxRecordSizeSupported = maxRecordSize;
            PreRecordTimeSupported = preRecordTime;
            PostRecordTimeSupported = postRecordTime;
        }

        /// <summary>
        /// Each call builds a new instance, so callers can keep their results separately.
        /// </summary>
        public static MotionDetectorOptionsStandart Distribute(string camModel, b900FirmwareVersion firmwareVersion = null)
        {
            MotionDetectorOptionsStandart motionDetectorOptions = new MotionDetectorOptionsStandart();

            motionDetectorOptions.SetSupportedValue(true, true, true, true);
            motionDetectorOptions.SetAvailableValue(1, 180, 1, 80, 0, 5, 0, 20);
            // Every default lies inside its range: time 10 in 1..180, size 5 in 1..80, pre-record
            // 5 in 0..5 (its upper bound), post-record 5 in 0..20.
            motionDetectorOptions.SetDefaultValue(10, 5, 5, 5);
           
            return motionDetectorOptions;
        }
    }
}
