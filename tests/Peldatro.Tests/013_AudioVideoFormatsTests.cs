/*
 * Tests of the static helpers that read media payloads and the H.265 slice parser, each run on
 * short hand-built byte arrays with no device involved. The video and audio helpers take a stream
 * format plus a buffer and return a resolution, a samples-per-frame count or a silent frame.
 * AACCore.ParseFrame is used both directly and to check that a silent AAC frame made by
 * FillEmptyFrame parses back as a long-window frame. The H.265 tests pass null parameter sets
 * where the key frame test needs none, and a parsed picture parameter set where the slice header
 * depends on it.
 */
using System.Linq;
using Peldatro.AudioVideoFormats;
using Peldatro.AudioVideoFormats.AAC;
using Peldatro.AudioVideoFormats.H265;
using Peldatro.CameraStream;
using VideoSource;
using Xunit;

namespace Peldatro.Tests
{
    public class AudioVideoFormatsTests
    {
        [Fact]
        public void JpegResolutionIsReadFromItsFrameHeader()
        {
            // The expected width and height come from the frame header that follows the
            // start-of-image marker, not from the first segment.
            byte[] jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x04, 0x4A, 0x46, 0xFF, 0xC0, 0x00, 0x11, 0x08, 0x02, 0xD0, 0x05, 0x00, 0x03 };
            VideoResolution resolution = Video.GetResolution(StreamFormat.MJPEG, jpeg);
            Assert.Equal(1280, resolution.Width);
            Assert.Equal(720, resolution.Height);
        }

        [Fact]
        public void ATruncatedJpegGivesNoResolution()
        {
            // The first 14 bytes of the array above: the header stops before the size fields are
            // complete, and the helper returns null rather than a partial resolution.
            byte[] jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x04, 0x4A, 0x46, 0xFF, 0xC0, 0x00, 0x11, 0x08, 0x02 };
            Assert.Null(Video.GetResolution(StreamFormat.MJPEG, jpeg));
        }

        [Fact]
        public void AudioFrameSamplesFollowTheCodecHeaders()
        {
            // For AAC the frame itself is ignored and the count comes from the codec config in the
            // last argument; the two configs differ only in their second byte, and that difference
            // switches the count from 1024 to 960.
            Assert.Equal(1024, Audio.UnitSamples(StreamFormat.AAC, new byte[8], 8, 0, new byte[] { 0x12, 0x10 }));
            Assert.Equal(960, Audio.UnitSamples(StreamFormat.AAC, new byte[8], 8, 0, new byte[] { 0x12, 0x14 }));
            // Here the count is taken from the 4-byte frame header itself, and the two headers
            // differ only in their second byte.
            Assert.Equal(1152, Audio.UnitSamples(StreamFormat.audio_mp3, new byte[] { 0xFF, 0xFB, 0x90, 0x64 }, 4));
            Assert.Equal(576, Audio.UnitSamples(StreamFormat.audio_mp3, new byte[] { 0xFF, 0xF3, 0x90, 0x64 }, 4));
            // G.711 A-law carries one sample per byte, so a 160-byte frame holds 160 samples.
            Assert.Equal(160, Audio.UnitSamples(StreamFormat.PCMA, new byte[160], 160));
        }

        [Fact]
        public void EmptyAudioFramesAreSilence()
        {
            byte[] alaw = new byte[10];
            // Every byte of the buffer is overwritten with the silence value, yet the returned
            // count is 9 for this 10-byte buffer.
            Assert.Equal(9, Audio.FillEmptyFrame(StreamFormat.PCMA, alaw, alaw.Length, 0));
            Assert.All(alaw, b => Assert.Equal(0xD5, b));

            byte[] aac = new byte[10];
            // With offset 2 the silent AAC frame is written after the first two bytes, so the
            // parse check skips them and hands ParseFrame the remaining 8.
            Assert.Equal(5, Audio.FillEmptyFrame(StreamFormat.AAC, aac, aac.Length, 2));
            Assert.Equal(WindowSequence.ONLY_LONG_SEQUENCE, AACCore.ParseFrame(aac.Skip(2).ToArray(), 8));
        }

        [Fact]
        public void AacWindowSequenceIsReadBehindAnAdtsHeader()
        {
            byte[] adts = { 0xFF, 0xF1, 0x50, 0x80, 0x01, 0x7F, 0xFC, 0x01, 0x40, 0x80, 0x00 };
            Assert.Equal(WindowSequence.EIGHT_SHORT_SEQUENCE, AACCore.ParseFrame(adts, adts.Length));
        }

        [Fact]
        public void H265RandomAccessPictureIsAKeyFrame()
        {
            byte[] idr = { 0, 0, 0, 1, 0x26, 0x01, 0xAF, 0x08 };
            // No PPS or SPS is passed, so a random access picture is recognised from the NAL
            // header alone.
            Assert.Equal(FrameType.Video_I, H265.GetFrameType(null, null, idr, idr.Length));
        }

        [Fact]
        public void H265SliceTypeIsReadBehindTheExtraHeaderBitsOfItsPictureParameterSet()
        {
            // PPS: ids 0, two extra slice header bits; P slice: first in picture, PPS 0, bits 00, type 1
            H265PicParameterSet pps = new H265PicParameterSet(new byte[] { 0x44, 0x01, 0xC4, 0xF1, 0x81, 0x20 });
            // The slice's type can only be found once the PPS's extra slice header bits are
            // skipped, which is why the parsed PPS is passed in.
            byte[] slice = { 0, 0, 0, 1, 0x02, 0x01, 0xC5, 0x80, 0x80, 0x80, 0x80, 0x80 };
            Assert.Equal(FrameType.Pframe, H265.GetFrameType(pps, null, slice, slice.Length));
        }
    }
}
