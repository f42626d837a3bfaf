/*
 * Turns a camera's audio frames into a 0..100 loudness level and a debounced alarm. ProcessFrame
 * filters the frame, picks the audio format on the first frame after NeedAudioDecoder is set, and
 * gets the RMS level from GetLevel. It publishes that level through AudioDetectorSignalGet, then
 * ProcessLevel compares it with a fixed or averaged threshold. The level history and the two
 * since-timestamps are state carried from frame to frame, and ProcessFrame takes no lock over it.
 * SetAlarm raises AudioDetectionAlarm only when the state actually changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldatro.CameraStream;
using VideoSource;

namespace Peldatro.AudioFilter
{
    /// <summary>
    /// Settings of the sound detector. Levels run from 0 (silence, -60 dBFS and below) to 100
    /// (full scale). With AutoThreshold the threshold follows the mean of the last ThresholdBuffer
    /// levels: AutoThresholdSensitivity 100 puts it at that mean, 0 at full scale. The alarm goes
    /// on after AlarmOnDuration ms above the threshold and off after AlarmOffDuration ms below it.
    /// </summary>
    [Serializable]
    public class AudioDetectorSettings
    {
        /// <summary>
        /// By default the threshold is automatic at half sensitivity over 50 levels, and the alarm
        /// goes on after 0.5 s of sound and off after 2 s of quiet.
        /// </summary>
        public bool AutoThreshold { get; set; } = true;
        public double Threshold { get; set; } = 50;
        public int ThresholdBuffer { get; set; } = 50;
        public int AutoThresholdSensitivity { get; set; } = 50;
        public int AlarmOnDuration { get; set; } = 500;
        public int AlarmOffDuration { get; set; } = 2000;
    }

    [Serializable]
    public class AudioDetectionSignalGetArgs : EventArgs
    {
        public double Level { get; set; }
    }

    [Serializable]
    public class AudioDetectionHandlerArgs : EventArgs
    {
        public bool IsAlarmOn { get; set; }
    }

    public delegate void AudioDetectorSignalGetHandler(object sender, AudioDetectionSignalGetArgs signal);

    /// <summary>
    /// Finds sound in a camera's audio frames (G.711 µ-law/A-law and 16-bit PCM): reports the
    /// level of every frame and raises the alarm by the rules of its Settings.
    /// </summary>
    [Serializable]
    public class AudioDetectorController
    {
        /// <summary>
        /// This is the bottom of the level scale: -60 dB maps to 0 and 0 dB maps to 100, linearly
        /// in between.
        /// </summary>
        private const double silenceDb = -60;
        /// <summary>
        /// Recent levels for the auto-threshold mean, holding at most max(1, ThresholdBuffer)
        /// entries.
        /// </summary>
        private readonly Queue<double> levels = new Queue<double>();
        private StreamFormat audioFormat = StreamFormat.Unknown;
        /// <summary>
        /// DateTime.MinValue means no run is in progress. Any other value is the time the current
        /// run above (or below) the threshold began.
        /// </summary>
        private DateTime aboveSince = DateTime.MinValue;
        private DateTime belowSince = DateTime.MinValue;

        public AudioDetectorSettings Settings { get; set; } = new AudioDetectorSettings();

        /// <summary>
        /// Not serialized. After deserialization StreamInfo is null until it is set again, so a
        /// pending format pick falls back to the frame's EncodingType.
        /// </summary>
        [NonSerialized]
        private StreamInfo streamInfo;
        public StreamInfo StreamInfo { get { return streamInfo; } set { streamInfo = value; } }

        /// <summary>
        /// Set when the stream may have changed: the next frame takes the audio format anew (from
        /// StreamInfo, or else from the frame) and the detection starts over.
        /// </summary>
        public bool NeedAudioDecoder { get; set; } = true;

        public bool IsAlarmOn { get; private set; }
        public bool IsRaised { get { return IsAlarmOn; } }

        /// <summary>
        /// The field: target puts NonSerialized on the delegate field behind the event, so
        /// subscribers are not serialized with the detector.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<AudioDetectionHandlerArgs> AudioDetectionAlarm;

        [field: NonSerialized]
        public event AudioDetectorSignalGetHandler AudioDetectorSignalGet;

        public void ProcessFrame(object frameData)
        {
            var frame = frameData as BaseFrame;
            // Anything that is not a BaseFrame, plus video frames and empty frames, is dropped
            // without touching any state.
            if (frame == null || !frame.IsAudio || frame.Length <= 0)
                return;

            if (NeedAudioDecoder)
            {
                // StreamInfo, when present, wins over the frame's own EncodingType. The history
                // and the run timers are cleared so levels from an earlier stream do not count,
                // but IsAlarmOn keeps its value.
                audioFormat = StreamInfo != null ? StreamInfo.AudioFormat : frame.EncodingType;
                levels.Clear();
                aboveSince = belowSince = DateTime.MinValue;
                NeedAudioDecoder = false;
            }

            double? level = GetLevel(frame.Content, frame.Length, audioFormat);
            // Formats it cannot decode, and 16-bit frames shorter than one sample, produce no
            // level and leave the alarm state unchanged.
            if (level == null)
                return;

            // Copying the delegate before the null check avoids a race with an unsubscribe that
            // lands between the check and the call.
            var signal = AudioDetectorSignalGet;
            if (signal != null)
                signal(this, new AudioDetectionSignalGetArgs { Level = level.Value });

            // Frames without a timestamp are timed by the local clock.
            ProcessLevel(level.Value, frame.FrameTime == DateTime.MinValue ? DateTime.Now : frame.FrameTime);
        }

        private void ProcessLevel(double level, DateTime time)
        {
            var settings = Settings;
            double threshold = settings.Threshold;
            if (settings.AutoThreshold)
            {
                levels.Enqueue(level);
                // A ThresholdBuffer of 0 or less still keeps one entry. Lowering the buffer drops
                // the oldest levels on the next frame.
                while (levels.Count > Math.Max(1, settings.ThresholdBuffer))
                    levels.Dequeue();
                double mean = levels.Average();
                // The current level is part of its own mean. Example: a mean of 40 with
                // sensitivity 50 gives 40 + 50 × 60 / 100 = 70. Sensitivity 100 gives 40, and
                // sensitivity 0 gives 100, which a level clamped to 100 can never exceed under the
                // strict comparison below.
                threshold = mean + (100 - settings.AutoThresholdSensitivity) * (100 - mean) / 100;
            }

            // The comparison is strict, so a level equal to the threshold counts as quiet.
            if (level > threshold)
            {
                belowSince = DateTime.MinValue;
                // Example: frames every 100 ms above the threshold with AlarmOnDuration 500 start
                // the run at t0 and switch the alarm on at t0+500 ms, the sixth frame. A single
                // quiet frame in between restarts the run. A duration of 0 switches the alarm on
                // at the first loud frame.
                if (aboveSince == DateTime.MinValue)
                    aboveSince = time;
                if (!IsAlarmOn && (time - aboveSince).TotalMilliseconds >= settings.AlarmOnDuration)
                    SetAlarm(true);
            }
            else
            {
                aboveSince = DateTime.MinValue;
                if (belowSince == DateTime.MinValue)
                    belowSince = time;
                // Mirrors the on path: the alarm goes off only after a continuous quiet run
                // lasting AlarmOffDuration.
                if (IsAlarmOn && (time - belowSince).TotalMilliseconds >= settings.AlarmOffDuration)
                    SetAlarm(false);
            }
        }

        private void SetAlarm(bool isAlarmOn)
        {
            // Called only when the state changes, so each handler call is an on/off transition.
            IsAlarmOn = isAlarmOn;
            var handler = AudioDetectionAlarm;
            if (handler != null)
                handler(this, new AudioDetectionHandlerArgs { IsAlarmOn = isAlarmOn });
        }

        /// <summary>
        /// RMS level of the frame on the 0..100 scale; null for a format it cannot decode.
        /// </summary>
        private static double? GetLevel(byte[] content, int length, StreamFormat format)
        {
            double sum = 0;
            int count;
            switch (format)
            {
                case StreamFormat.PCMU:
                case StreamFormat.PCMA:
                    // G.711 uses one byte per sample, and each byte is expanded to a 16-bit linear
                    // value.
                    count = length;
                    for (int i = 0; i < length; i++)
                    {
                        double sample = format == StreamFormat.PCMU ? MuLawToLinear(content[i]) : ALawToLinear(content[i]);
                        sum += sample * sample;
                    }
                    break;
                case StreamFormat.PCM:
                case StreamFormat.RawAudio16LE:
                case StreamFormat.RawAudio16BE:
                    // Two bytes make one sample, and an odd trailing byte is skipped. For example,
                    // length 5 gives count 2 with samples read at 0 and 2. PCM is read
                    // little-endian, the same as RawAudio16LE.
                    count = length / 2;
                    for (int i = 0; i + 1 < length; i += 2)
                    {
                        double sample = format == StreamFormat.RawAudio16BE
                            ? (short)(content[i] << 8 | content[i + 1])
                            : (short)(content[i + 1] << 8 | content[i]);
                        sum += sample * sample;
                    }
                    break;
                default:
                    return null;
            }
            // Empty frames are filtered out earlier, so only a one-byte 16-bit frame reaches this
            // with count 0.
            if (count == 0)
                return null;

            // Dividing by 32768 puts full scale at 1. Example: an RMS of 0.1 is -20 dB and maps to
            // (-20 + 60) × 100 / 60 ≈ 66.7, while an all-zero frame maps to 0.
            double rms = Math.Sqrt(sum / count) / 32768;
            double db = rms > 0 ? 20 * Math.Log10(rms) : silenceDb;
            return Math.Max(0, Math.Min(100, (db - silenceDb) * 100 / -silenceDb));
        }

        private static short MuLawToLinear(byte value)
        {
            // This is the standard G.711 µ-law expansion. The byte is stored inverted; bits 0-3
            // are the mantissa, bits 4-6 the exponent and bit 7 the sign, and the 0x84 bias is
            // removed at the end. Example: 0xFF decodes to 0 and 0x80 to +32124.
            value = (byte)~value;
            int t = ((value & 0x0F) << 3) + 0x84;
            t <<= (value & 0x70) >> 4;
            return (short)((value & 0x80) != 0 ? 0x84 - t : t - 0x84);
        }

        private static short ALawToLinear(byte value)
        {
            // This is the standard G.711 A-law expansion. Even bits are stored inverted, hence the
            // XOR with 0x55, and a set sign bit means a positive sample. Example: 0xD5 decodes to
            // +8 and 0xAA to +32256.
            value ^= 0x55;
            int t = (value & 0x0F) << 4;
            int segment = (value & 0x70) >> 4;
            t = segment == 0 ? t + 8 : segment == 1 ? t + 0x108 : (t + 0x108) << (segment - 1);
            return (short)((value & 0x80) != 0 ? t : -t);
        }
    }
}
