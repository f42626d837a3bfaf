using System;
using System.Linq;
using System.Runtime.InteropServices;
using Peldatro.FFmpegWrapper;
using VideoSource;
using Xunit;

namespace Peldatro.Tests
{
    public class FFmpegWrapperTests
    {
        // a grey 4:2:0 picture through the H.264 encoder, until it gives the key frame
        private static byte[] EncodeGreyH264(int width, int height)
        {
            using (var encoder = new VideoEncoder(FFmpeg52.CodecID.CODEC_ID_H264, width, height))
            {
                byte[] grey = Enumerable.Repeat((byte)128, width * height * 3 / 2).ToArray();
                IntPtr picture = Marshal.AllocHGlobal(grey.Length);
                try
                {
                    Marshal.Copy(grey, 0, picture, grey.Length);
                    for (int i = 0; i < 100; i++)
                    {
                        int length;
                        bool isKey;
                        IntPtr encoded = encoder.EncodeFrame(picture, out length, out isKey);
                        if (length > 0)
                        {
                            Assert.True(isKey);
                            byte[] frame = new byte[length];
                            Marshal.Copy(encoded, frame, 0, length);
                            return frame;
                        }
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(picture);
                }
            }
            throw new InvalidOperationException("the encoder gave no frame");
        }

        [Fact]
        public void H264FrameFromTheEncoderDecodesToAnRgbPictureOfItsSize()
        {
            byte[] frame = EncodeGreyH264(64, 48);
            using (var decoder = new VideoDecoder(FFmpeg52.CodecID.CODEC_ID_H264, 64, 48, true))
            {
                int length;
                IntPtr picture = decoder.DecodeFrameToPtr(frame, frame.Length, true, out length);
                Assert.NotEqual(IntPtr.Zero, picture);
                Assert.Equal(64, decoder.SrcWidth);
                Assert.Equal(48, decoder.SrcHeight);
                Assert.Equal(64 * 4, decoder.Dst_Stride);
                Assert.Equal(64 * 4 * 48, length);
                byte[] rgb = new byte[length];
                Marshal.Copy(picture, rgb, 0, length);
                int middle = 4 * (24 * 64 + 32);
                Assert.InRange(rgb[middle], 120, 140);
                Assert.InRange(rgb[middle + 1], 120, 140);
                Assert.InRange(rgb[middle + 2], 120, 140);
            }
        }

        [Fact]
        public void DecoderTakesThePictureSizeFromTheH264SequenceParameters()
        {
            byte[] frame = EncodeGreyH264(64, 48);
            using (var decoder = new VideoDecoder(FFmpeg52.CodecID.CODEC_ID_H264, 32, 32, false))
            {
                VideoResolution changed = null;
                decoder.SrcSizeChanged += (sender, e) => changed = e.Resolution;
                int length;
                decoder.DecodeFrameToPtr(frame, frame.Length, true, out length);
                Assert.Equal(64, changed.Width);
                Assert.Equal(48, changed.Height);
                Assert.Equal(64, decoder.SrcWidth);
                Assert.Equal(FFmpeg52.PixelFormat.PIX_FMT_YUV420P, decoder.CapturedPixelFormat);
                Assert.NotEqual(IntPtr.Zero, decoder.CapturedFrame[0]);
                Assert.True(decoder.Captured_Stride[0] >= 64);
            }
        }

        [Fact]
        public void DecoderWithoutCodecIsNotCreated()
        {
            Assert.Throws<VideoDecoderCreationException>(() => new VideoDecoder(FFmpeg52.CodecID.CODEC_ID_NONE, 64, 48, true));
        }

        [Fact]
        public void MulawEncoderAndDecoderKeepTheSamples()
        {
            short[] samples = Enumerable.Range(0, 160).Select(i => (short)(8000 * Math.Sin(i / 5.0))).ToArray();
            byte[] pcm = new byte[samples.Length * 2];
            Buffer.BlockCopy(samples, 0, pcm, 0, pcm.Length);
            byte[] encoded = new byte[0], decoded = new byte[0];
            int encodedLength, decodedLength;
            using (var encoder = new AudioEncoder(FFmpeg52.CodecID.CODEC_ID_PCM_MULAW, 64000, 8000, 1))
                encodedLength = encoder.EncodeFrame(pcm, ref encoded);
            Assert.Equal(160, encodedLength);
            using (var decoder = new AudioDecoder(FFmpeg52.CodecID.CODEC_ID_PCM_MULAW, 64000u, 8000, 1))
            {
                Assert.Equal(FFmpeg52.AVSampleFormat.AV_SAMPLE_FMT_S16, decoder.SampleFormat);
                decodedLength = decoder.DecodeFrame(encoded, encodedLength, ref decoded);
            }
            Assert.Equal(pcm.Length, decodedLength);
            for (int i = 0; i < samples.Length; i++)
                Assert.InRange(BitConverter.ToInt16(decoded, 2 * i) - samples[i], -300, 300);
        }
    }
}
