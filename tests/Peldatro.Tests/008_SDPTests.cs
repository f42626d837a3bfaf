/*
 * Parses SDP text with SDPMessage and reads its media sections through VideoMedia and AudioMedia,
 * checking codec, clock, size, bandwidth and decoder configuration taken from the m=, b= and a=
 * lines. CameraDescription holds one H.264 video and one AAC audio section. Shorter descriptions
 * test payload recognition by static number and by rtpmap name, a parameter-set parsing failure,
 * and the key-value helper.
 */
using Peldatro.SDP;
using VideoSource;
using Xunit;

namespace Peldatro.Tests
{
    public class SDPTests
    {
        private const string CameraDescription = "v=0\r\no=- 1 1 IN IP4 192.0.2.10\r\ns=Session streamed by \"av0_0\"\r\nt=0 0\r\na=control:*\r\n"
            + "m=video 0 RTP/AVP 96\r\nb=AS:2048\r\na=framerate:12,5\r\na=rtpmap:96 H264/90000\r\n"
            + "a=fmtp:96 packetization-mode=1;profile-level-id=4D001F;sprop-parameter-sets=Z00AH5WoFAFuQA==,aO48gA==\r\n"
            + "a=x-dimensions:1280,720\r\na=control:trackID=1\r\n"
            + "m=audio 0 RTP/AVP 97\r\na=rtpmap:97 MPEG4-GENERIC/16000/2\r\n"
            + "a=fmtp:97 streamtype=5;mode=AAC-hbr;config=1410;sizelength=13;indexlength=3\r\na=control:trackID=2\r\n";

        /// <summary>
        /// Fails the test at once if the text does not parse, so every test starts from a parsed
        /// message.
        /// </summary>
        private static SDPMessage Parse(string text)
        {
            SDPMessage message = new SDPMessage();
            Assert.True(message.Parse(text));
            return message;
        }

        [Fact]
        public void CameraDescriptionGivesH264VideoWithItsParameterSets()
        {
            // FindMedia picks the section by its media type, and VideoMedia reads its values from
            // that section.
            VideoMedia video = new VideoMedia(Parse(CameraDescription).FindMedia("video"));

            Assert.Equal(StreamFormat.H264, video.Format);
            Assert.Equal("96", video.PayloadType);
            Assert.Equal(90000, video.ClockRate);
            Assert.Equal(2048, video.Bandwidth);
            // The rate is written as 12,5 with a decimal comma and is expected as the whole number
            // 13.
            Assert.Equal(13, video.FrameRate);
            Assert.Equal(1280, video.Resolution.Width);
            Assert.Equal(720, video.Resolution.Height);
            Assert.Equal(1, video.PacketizationMode);
            // The session also carries a=control:*, so this checks that the video section's own
            // attribute is the one found.
            Assert.Equal("trackID=1", video.SDP.FindAttribute("control").Value);
            // ExtraData is compared whole against the bytes expected from the sprop-parameter-sets
            // value.
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0x67, 0x4D, 0x00, 0x1F, 0x95, 0xA8, 0x14, 0x01, 0x6E, 0x40, 0, 0, 0, 1, 0x68, 0xEE, 0x3C, 0x80 }, video.ExtraData);
        }

        [Fact]
        public void CameraDescriptionGivesAacAudioWithItsConfig()
        {
            AudioMedia audio = new AudioMedia(Parse(CameraDescription).FindMedia("audio"));

            Assert.Equal(StreamFormat.AAC, audio.Format);
            Assert.Equal(16000, audio.SamplesPerSec);
            Assert.Equal(2, audio.Channels);
            Assert.Equal("AAC-hbr", audio.Mode);
            // The config value 1410 is hex text, read two digits to a byte.
            Assert.Equal(new byte[] { 0x14, 0x10 }, audio.Config);
        }

        [Fact]
        public void StaticAndG726AudioPayloadsAreRecognised()
        {
            AudioMedia alaw = new AudioMedia(Parse("m=audio 0 RTP/AVP 8\r\n").FindMedia("audio"));
            // Static payload 8 is recognised with no rtpmap line at all.
            Assert.Equal(StreamFormat.PCMA, alaw.Format);

            AudioMedia g726 = new AudioMedia(Parse("m=audio 0 RTP/AVP 98\r\na=rtpmap:98 G726-24/8000\r\n").FindMedia("audio"));
            // G726 maps to RtpData, with the 24 in its name expected as 24000 bits per second.
            Assert.Equal(StreamFormat.RtpData, g726.Format);
            Assert.Equal(24000, g726.Bitrate);
            // For this format GetPayloadType is expected to give 98.
            Assert.Equal(98, AudioMedia.GetPayloadType(g726.Format));
        }

        [Fact]
        public void DynamicAudioPayloadIsRecognisedByItsRtpmapName()
        {
            AudioMedia ulaw = new AudioMedia(Parse("m=audio 0 RTP/AVP 96\r\na=rtpmap:96 ULAW/8000\r\n").FindMedia("audio"));
            // The dynamic number 96 carries no codec, so the format has to come from the ULAW
            // name.
            Assert.Equal(StreamFormat.PCMU, ulaw.Format);
        }

        [Fact]
        public void BrokenParameterSetsFailAsAParsingError()
        {
            VideoMedia video = new VideoMedia(Parse("m=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;sprop-parameter-sets=%%%\r\n").FindMedia("video"));

            // Building the wrapper passes with the invalid sets; the failure only comes when the
            // SPS content is read.
            Assert.Throws<SdpParamParsingException>(() => video.Sps_Nal_Unit_Content);
        }

        [Fact]
        public void KeyAtTheEndOfTheParametersWithoutAValueGivesEmpty()
        {
            // mode is the last key and has no '=', so the result is the empty string rather than
            // null or an exception.
            Assert.Equal("", ParserHelper.FindKeyValue("streamtype=5;mode", "mode"));
        }
    }
}
