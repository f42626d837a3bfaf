/*
 * Tracks reception statistics for one RTP source and ties its RTP clock to wall time.
 * Update(RTPPacket) follows the sequence numbers and the interarrival jitter of the current SSRC.
 * Update(RTCPCompoundPacket) records the NTP/RTP time pair from each sender report. GetTime and
 * WriteReportBlock then read this shared state. A packet with a new SSRC restarts all sequence and
 * jitter statistics. Each WriteReportBlock call closes one loss interval, so the fraction it
 * reports covers the span since the previous call.
 */
using System;

namespace Peldatro.RTSP
{
    /// <summary>
    /// Reception statistics of one RTP source (RFC 3550 A.1, A.3, A.8) and its clock, as the
    /// sender reports tie it to wall time.
    /// </summary>
    public class RtpReceiver
    {
        private static readonly DateTime ntpEpoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly int clockRate;
        private bool started;
        private uint baseSeq, maxSeq, cycles, received, expectedPrior, receivedPrior;
        private uint lastTransit;
        private double jitter;
        private uint lastSR;
        private DateTime lastSRTime;
        private TimePair timePair;

        public uint SSRC { get; private set; }

        /// <summary>
        /// Milliseconds per RTP timestamp tick measured between the last two sender reports;
        /// null before two have come.
        /// </summary>
        public float? Ratio { get; private set; }

        public RtpReceiver(int clockRate)
        {
            // A rate of zero or less falls back to 90000, so the arrival conversion and GetTime
            // never divide by zero.
            this.clockRate = clockRate > 0 ? clockRate : 90000;
        }

        public void Update(RTPPacket packet)
        {
            uint seq = packet.SequenceNumber & 0xFFFF;
            // The first packet, or a packet from a different SSRC, resets the counters so the
            // statistics never mix two sources.
            if (!started || packet.SSRC != SSRC)
            {
                started = true;
                SSRC = packet.SSRC;
                baseSeq = maxSeq = seq;
                cycles = received = expectedPrior = receivedPrior = 0;
                jitter = 0;
            }
            else if (seq > maxSeq || maxSeq - seq > 0x8000)
            {
                // A sequence number that drops by more than half the 16-bit space counts as a
                // wrap. For example, maxSeq 65530 followed by seq 5 gives a difference of 65525,
                // which adds 65536 to cycles and sets maxSeq to 5. A small step back, such as a
                // late packet, leaves maxSeq alone.
                if (seq < maxSeq)
                    cycles += 0x10000;
                maxSeq = seq;
            }
            received++;

            // This converts arrival time to RTP clock units so it can be subtracted from the
            // packet timestamp; at 90000 Hz one TickCount millisecond is 90 ticks. Any uint
            // wrap-around cancels out in the transit difference.
            uint arrival = (uint)((long)Environment.TickCount * clockRate / 1000);
            uint transit = arrival - packet.Timestamp;
            if (received > 1)
                jitter += (Math.Abs((int)(transit - lastTransit)) - jitter) / 16;
            lastTransit = transit;
        }

        public void Update(RTCPCompoundPacket packet)
        {
            if (!packet.HasSenderReport)
                return;
            if (timePair != null && packet.RtpTimestamp != timePair.RTPTimestamp)
                Ratio = (float)((packet.NtpSecond - timePair.NtpSecond) * 1000 / (packet.RtpTimestamp - timePair.RTPTimestamp));
            timePair = new TimePair(packet.NtpSecond, packet.RtpTimestamp);
            // These are the middle 32 bits of the NTP time (seconds in 16.16 fixed point), echoed
            // back in report blocks as the last SR value.
            lastSR = (uint)((ulong)(packet.NtpSecond * 65536) & 0xFFFFFFFF);
            lastSRTime = DateTime.Now;
        }

        /// <summary>
        /// Wall time of an RTP timestamp; MinValue before a sender report.
        /// </summary>
        public DateTime GetTime(uint rtpTimestamp)
        {
            if (timePair == null)
                return DateTime.MinValue;
            // The int cast lets a timestamp earlier than the report give a negative offset: at
            // 90000 Hz, 90 ticks before it is -0.001 s.
            double seconds = timePair.NtpSecond + (double)(int)(rtpTimestamp - timePair.RTPTimestamp) / clockRate;
            return ntpEpoch.AddSeconds(seconds).ToLocalTime();
        }

        internal void WriteReportBlock(byte[] buffer, int offset)
        {
            uint extendedMax = cycles + maxSeq;
            uint expected = extendedMax - baseSeq + 1;
            // The cumulative loss is clamped to 0..0x7FFFFF so that it fits the 24 bits left once
            // the fraction byte overwrites the first byte of its word.
            long lost = Math.Min(Math.Max((long)expected - received, 0), 0x7FFFFF);
            uint expectedInterval = expected - expectedPrior;
            uint receivedInterval = received - receivedPrior;
            expectedPrior = expected;
            receivedPrior = received;
            long lostInterval = (long)expectedInterval - receivedInterval;

            RTPPacket.WriteUInt32(buffer, offset, SSRC);
            RTPPacket.WriteUInt32(buffer, offset + 4, (uint)lost);
            // The fraction lost is in 1/256 units for this interval only. For example, 10 lost of
            // 200 expected gives 2560 / 200 = 12. An empty interval, or duplicates that outnumber
            // the losses, gives 0.
            buffer[offset + 4] = (byte)(expectedInterval == 0 || lostInterval <= 0 ? 0 : (lostInterval << 8) / expectedInterval);
            RTPPacket.WriteUInt32(buffer, offset + 8, extendedMax);
            RTPPacket.WriteUInt32(buffer, offset + 12, (uint)jitter);
            RTPPacket.WriteUInt32(buffer, offset + 16, lastSR);
            // The delay since the last SR is in 1/65536 seconds, and is 0 until a sender report
            // has come.
            RTPPacket.WriteUInt32(buffer, offset + 20, lastSR == 0 ? 0 : (uint)((DateTime.Now - lastSRTime).TotalSeconds * 65536));
        }
    }
}
