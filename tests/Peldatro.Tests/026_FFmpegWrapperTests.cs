/*
 * Tests the managed wrappers around the FFmpeg encoders, decoders, file format context and audio
 * pipe. EncodeGreyH264 produces a real H.264 key frame from a flat grey 4:2:0 picture. Three
 * decoder tests feed that frame back: to RGB, to raw YUV, and to a decoder built with the wrong
 * size that must learn the size from the stream. The other tests cover constructor refusal, codec
 * choice for a second file context, µ-law and big-endian PCM encoding, and PrepareAudioPipe
 * transcoding or passing frames through. Unmanaged buffers come from AllocHGlobal and are freed in
 * finally blocks, so a failing assertion does not leave them allocated.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Peldatro.CameraStream;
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
                // A 4:2:0 picture is a full-size Y plane plus two quarter-size chroma planes,
                // width*height*3/2 bytes in all. For 64x48 that is 3072+768+768 = 4608 bytes. The
                // value 128 in every plane gives mid grey with neutral chroma.
                byte[] grey = Enumerable.Repeat((byte)128, width * height * 3 / 2).ToArray();
                IntPtr picture = Marshal.AllocHGlobal(grey.Length);
                try
                {
                    Marshal.Copy(grey, 0, picture, grey.Length);
                    // The encoder may hold frames back before producing output, so the same
                    // picture is submitted up to 100 times until a nonzero length comes out. That
                    // first output must be a key frame.
                    for (int i = 0; i < 100; i++)
                    {
                        int length;
                        bool isKey;
                        IntPtr encoded = encoder.EncodeFrame(picture, out length, out isKey);
                        if (length > 0)
                        {
                            Assert.True(isKey);
                            byte[] frame = new byte[length];
                            // The encoded bytes are copied into a managed array before the using
                            // block disposes the encoder.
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
            // This line is reached only when 100 submissions produced no output.
            throw new InvalidOperationException("the encoder gave no frame");
        }

        [Fact]
        public void H264FrameFromTheEncoderDecodesToAnRgbPictureOfItsSize()
        {
            byte[] frame = EncodeGreyH264(64, 48);
            // The decoder is built with the frame's true size. The asserts below show this
            // configuration yields four bytes per pixel.
            using (var decoder = new VideoDecoder(FFmpeg52.CodecID.CODEC_ID_H264, 64, 48, true))
            {
                int length;
                IntPtr picture = decoder.DecodeFrameToPtr(frame, frame.Length, true, out length);
                Assert.NotEqual(IntPtr.Zero, picture);
                Assert.Equal(64, decoder.SrcWidth);
                Assert.Equal(48, decoder.SrcHeight);
                // The stride is 64*4 = 256 bytes and the length is 256*48 = 12288. That is four
                // bytes per pixel with no padding at row ends.
                Assert.Equal(64 * 4, decoder.Dst_Stride);
                Assert.Equal(64 * 4 * 48, length);
                byte[] rgb = new byte[length];
                Marshal.Copy(picture, rgb, 0, length);
                // The centre pixel is at row 24, column 32, giving offset 4*(24*64+32) = 4*1568 =
                // 6272. Its first three bytes must stay near the grey 128, within 120..140 to
                // allow for codec loss.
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
            // The decoder is deliberately built at 32x32. Decoding must raise SrcSizeChanged with
            // the 64x48 carried in the stream and update SrcWidth.
            using (var decoder = new VideoDecoder(FFmpeg52.CodecID.CODEC_ID_H264, 32, 32, false))
            {
                VideoResolution changed = null;
                decoder.SrcSizeChanged += (sender, e) => changed = e.Resolution;
                int length;
                decoder.DecodeFrameToPtr(frame, frame.Length, true, out length);
                Assert.Equal(64, changed.Width);
                Assert.Equal(48, changed.Height);
                Assert.Equal(64, decoder.SrcWidth);
                // The Captured members expose the decoded picture in its native 4:2:0 layout. The
                // plane stride may be padded, so only at least the width is required.
                Assert.Equal(FFmpeg52.PixelFormat.PIX_FMT_YUV420P, decoder.CapturedPixelFormat);
                Assert.NotEqual(IntPtr.Zero, decoder.CapturedFrame[0]);
                Assert.True(decoder.Captured_Stride[0] >= 64);
            }
        }

        [Fact]
        public void Yuv420DecoderWithoutScalerHandsBackTheDecodedPicture()
        {
            byte[] frame = EncodeGreyH264(64, 48);
            using (var decoder = new VideoDecoder56(FFmpeg56.AVCodecID.AV_CODEC_ID_H264, 64, 48, false))
            {
                int length;
                IntPtr picture = decoder.DecodeFrameToPtr(frame, frame.Length, true, out length);
                Assert.NotEqual(IntPtr.Zero, picture);
                // 64*48*3/2 = 4608 bytes, so the three planes come back packed at exactly the
                // picture size.
                Assert.Equal(64 * 48 * 3 / 2, length);
                byte[] yuv = new byte[length];
                Marshal.Copy(picture, yuv, 0, length);
                // Every Y, U and V byte must be near 128, because the source was uniform grey.
                Assert.All(yuv, b => Assert.InRange(b, (byte)120, (byte)140));
            }
        }

        [Fact]
        public void DecoderWithoutCodecIsNotCreated()
        {
            // CODEC_ID_NONE gives the decoder no codec, so construction throws
            // VideoDecoderCreationException.
            Assert.Throws<VideoDecoderCreationException>(() => new VideoDecoder(FFmpeg52.CodecID.CODEC_ID_NONE, 64, 48, true));
        }

        [Fact]
        public void Decoder56WithoutAPictureSizeIsNotCreated()
        {
            // VideoDecoder56 refuses a 0x0 picture size at construction with
            // InvalidDecoderParametersException.
            Assert.Throws<InvalidDecoderParametersException>(() => new VideoDecoder56(FFmpeg56.AVCodecID.AV_CODEC_ID_H264, 0, 0, false));
        }

        [Fact]
        public void AFileContextWithTheFormatsOwnCodecsKeepsThemAfterOneWithOtherCodecs()
        {
            var parameters = new AudioVideoParameters { videoFormat = StreamFormat.H264, videoWidth = 64, videoHeight = 48, videoFrameRate = 10 };
            // The first context is opened with explicit H.264 video and no audio codec. The
            // second, given no codecs, must still get MPEG4, so the first context's explicit
            // choice does not carry over.
            using (new FFmpegFormatContext("first.avi", parameters, FFmpeg52.CodecID.CODEC_ID_H264, FFmpeg52.CodecID.CODEC_ID_NONE))
            using (var second = new FFmpegFormatContext("second.avi", parameters))
                Assert.Equal(FFmpeg52.CodecID.CODEC_ID_MPEG4, second.VideoCodecId);
        }

        [Fact]
        public void MulawEncoderAndDecoderKeepTheSamples()
        {
            // 160 samples is 20 ms at 8 kHz. They form a sine of amplitude 8000, repeating about
            // every 31 samples.
            short[] samples = Enumerable.Range(0, 160).Select(i => (short)(8000 * Math.Sin(i / 5.0))).ToArray();
            byte[] pcm = new byte[samples.Length * 2];
            // BlockCopy writes the samples in machine byte order, and BitConverter below reads the
            // decoded output in that same order.
            Buffer.BlockCopy(samples, 0, pcm, 0, pcm.Length);
            // Both arrays start empty and are passed by ref, so the encoder and decoder supply
            // arrays large enough for their results.
            byte[] encoded = new byte[0], decoded = new byte[0];
            int encodedLength, decodedLength;
            using (var encoder = new AudioEncoder(FFmpeg52.CodecID.CODEC_ID_PCM_MULAW, 64000, 8000, 1))
                encodedLength = encoder.EncodeFrame(pcm, ref encoded);
            // µ-law stores one byte per sample, so 320 bytes of PCM become 160.
            Assert.Equal(160, encodedLength);
            using (var decoder = new AudioDecoder(FFmpeg52.CodecID.CODEC_ID_PCM_MULAW, 64000u, 8000, 1))
            {
                Assert.Equal(FFmpeg52.AVSampleFormat.AV_SAMPLE_FMT_S16, decoder.SampleFormat);
                decodedLength = decoder.DecodeFrame(encoded, encodedLength, ref decoded);
            }
            // Decoding restores two bytes per sample, giving back 320 bytes.
            Assert.Equal(pcm.Length, decodedLength);
            // µ-law is lossy, so each decoded sample may differ from its source by up to 300 on an
            // amplitude of 8000.
            for (int i = 0; i < samples.Length; i++)
                Assert.InRange(BitConverter.ToInt16(decoded, 2 * i) - samples[i], -300, 300);
        }

        [Fact]
        public void BigEndianPcmEncoderTakesEverySampleThroughThePointer()
        {
            // 640 bytes are 320 sixteen-bit samples. The byte cast makes the values wrap from 255
            // back to 0.
            byte[] pcm = Enumerable.Range(0, 640).Select(i => (byte)i).ToArray();
            IntPtr input = Marshal.AllocHGlobal(pcm.Length);
            try
            {
                Marshal.Copy(pcm, 0, input, pcm.Length);
                using (var encoder = new AudioEncoder(FFmpeg52.CodecID.CODEC_ID_PCM_S16BE, 128000, 8000, 1))
                {
                    int length;
                    Assert.NotEqual(IntPtr.Zero, encoder.EncodeFrame(input, pcm.Length, out length));
                    // The big-endian 16-bit output has the same size as the input, so every one of
                    // the 640 bytes must be accounted for.
                    Assert.Equal(pcm.Length, length);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(input);
            }
        }

        [Fact]
        public void AudioPipeSwitchedFromPassThroughToAnotherCodecEncodesTheFrames()
        {
            var mulaw = new StreamInfo { AudioFormat = StreamFormat.PCMU, AudioSamplesPerSec = 8000, AudioChannels = 1 };
            var alaw = new StreamInfo { AudioFormat = StreamFormat.PCMA, AudioSamplesPerSec = 8000, AudioChannels = 1 };
            // µ-law silence (0xFF) becomes A-law silence (0xD5)
            byte[] silence = Enumerable.Repeat((byte)0xFF, 160).ToArray();
            IntPtr frame = Marshal.AllocHGlobal(silence.Length);
            try
            {
                Marshal.Copy(silence, 0, frame, silence.Length);
                // The pipe starts with only an input format. ReInit then adds an A-law output, and
                // the frame prepared after that must be transcoded.
                using (var pipe = new PrepareAudioPipe(new PrepareAudioPipeParameters(mulaw)))
                {
                    pipe.ReInit(new PrepareAudioPipeParameters(mulaw, alaw));
                    Assert.True(pipe.PrepareFrame(frame, silence.Length));
                    PrepareAudioPipe.EncodedFramesBuffer encoded = pipe.EncodedFrames;
                    // One frame is listed, and row 0, column 1 of the frame table holds its length
                    // of 160 bytes.
                    Assert.Equal(1, encoded.FramesCount);
                    Assert.Equal(160, encoded.Frames[0, 1]);
                    Assert.All(encoded.Content.Take(160), b => Assert.Equal(0xD5, b));
                }
            }
            finally
            {
                Marshal.FreeHGlobal(frame);
            }
        }

        // A pass-through buffer of more than 32767 bytes (five seconds of 8 kHz µ-law) keeps its length in the frame table.
        [Fact]
        public void AudioPipePassingALargeBufferThroughListsItsWholeLength()
        {
            var mulaw = new StreamInfo { AudioFormat = StreamFormat.PCMU, AudioSamplesPerSec = 8000, AudioChannels = 1 };
            // The 40000 bytes are left uninitialised, because in pass-through only the length
            // listed in the frame table is checked.
            IntPtr frame = Marshal.AllocHGlobal(40000);
            try
            {
                using (var pipe = new PrepareAudioPipe(new PrepareAudioPipeParameters(mulaw)))
                {
                    Assert.True(pipe.PrepareFrame(frame, 40000));
                    Assert.Equal(40000, pipe.EncodedFrames.Frames[0, 1]);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(frame);
            }
        }
    }
}
