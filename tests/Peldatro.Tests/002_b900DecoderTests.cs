using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using b900Cam;
using b900Decoder;
using BSeriesDevice;
using Peldatro.Camera;
using Peldatro.FFmpegWrapper;
using VideoSource;
using Xunit;
using PixelFormat = Peldatro.FFmpegWrapper.FFmpeg52.PixelFormat;

namespace Peldatro.Tests
{
    /// <summary>
    /// BSeriesVideoDecoder (the players' decoder of B-series frames) over the maker's decoder library (here
    /// stubs/HH5KDecoder, on FFmpeg), fed a frame as B900Cam hands it on from the B-series stand-in.
    /// </summary>
    public class BSeriesDecoderTests
    {
        // the first key frame of the B-series stand-in as B900Cam hands it on: HV_FRAME_HEAD, _EXT_FRAME_VIDEO_HEAD, H.264
        private static byte[] KeyFrameOfTheCamera(out ENCODE_VIDEO_TYPE encodeType)
        {
            // key is set in the handler and tested there for null, so only the first video frame
            // is kept. type is a local because a lambda cannot capture the out parameter
            // encodeType, which is assigned from it only after the device is disposed.
            byte[] key = null;
            // Starts unsignalled; the handler sets it once a frame is kept, and the wait below
            // blocks on it.
            var arrived = new ManualResetEvent(false);
            ENCODE_VIDEO_TYPE type = ENCODE_VIDEO_TYPE.NET_DVR_ENCODE_VIDEO_NONE;
            using (BSeriesCamera device = new BSeriesCamera())
            {
                IAMCamera cam = Peldatro.CamManager.CamManager.CreateCam(CamType.NORMAL, new ConString { ip = "127.0.0.1",
                    port = (ushort)device.DataPort, HttpPort = (ushort)device.Web.HttpPort, login = "admin", password = "admin" });
                cam.FrameRecived += (sender, data) =>
                {
                    b900Frame frame = (b900Frame)data;
                    // Only frames flagged as video are taken; once key is set, every later frame
                    // falls through.
                    if (key == null && frame.streamFlag == constant.FRAME_FLAG_VI)
                    {
                        byte[] bytes = new byte[frame.Length];
                        Marshal.Copy(frame.ContentPtr, bytes, 0, bytes.Length);
                        type = frame.videoType;
                        key = bytes;
                        arrived.Set();
                    }
                };
                cam.Connect();
                cam.GetVideoStream();
                // Fails the test if no video frame arrives within ten seconds, so key is non-null
                // whenever the helper returns.
                Assert.True(arrived.WaitOne(10000));
                cam.Disconnect();
            }
            encodeType = type;
            return key;
        }

        [Fact]
        public void AKeyFrameOfTheCameraIsDecodedToAPictureOfItsSize()
        {
            ENCODE_VIDEO_TYPE encodeType;
            byte[] key = KeyFrameOfTheCamera(out encodeType);
            // The decoder takes a pointer, so the frame is placed in unmanaged memory, freed in
            // the finally block whatever the asserts do.
            IntPtr encoded = Marshal.AllocHGlobal(key.Length);
            try
            {
                Marshal.Copy(key, 0, encoded, key.Length);
                using (var decoder = new BSeriesVideoDecoder((int)encodeType, new VideoResolution(BSeriesCamera.Width, BSeriesCamera.Height), PixelFormat.PIX_FMT_BGR24))
                {
                    int size;
                    IntPtr picture = decoder.DecodeFrameToPtr(encoded, key.Length, true, out size);
                    Assert.NotEqual(IntPtr.Zero, picture);
                    // BGR24 is three bytes per pixel with no row padding expected: at 640 by 480
                    // this would be 921600 bytes.
                    Assert.Equal(BSeriesCamera.Width * BSeriesCamera.Height * 3, size);
                    // the grey the stand-in's square moves over, in each of blue, green and red
                    byte[] corner = new byte[3];
                    // The first three bytes are the top-left pixel's blue, green and red.
                    Marshal.Copy(picture, corner, 0, 3);
                    Assert.All(corner, c => Assert.InRange(c, 100, 160));
                }
            }
            finally
            {
                Marshal.FreeHGlobal(encoded);
            }
        }

        [Fact]
        public void AYuvPictureLeftUnconvertedIsReportedAtItsOwnSize()
        {
            ENCODE_VIDEO_TYPE encodeType;
            byte[] key = KeyFrameOfTheCamera(out encodeType);
            IntPtr encoded = Marshal.AllocHGlobal(key.Length);
            try
            {
                Marshal.Copy(key, 0, encoded, key.Length);
                // Same frame, but asked for in YUV420P; at 640 by 480 the expected size would be
                // 640*480*3/2 = 460800 bytes.
                using (var decoder = new BSeriesVideoDecoder((int)encodeType, new VideoResolution(BSeriesCamera.Width, BSeriesCamera.Height), PixelFormat.PIX_FMT_YUV420P))
                {
                    int size;
                    Assert.NotEqual(IntPtr.Zero, decoder.DecodeFrameToPtr(encoded, key.Length, true, out size));
                    // a full plane of brightness and two quarter planes of colour
                    Assert.Equal(BSeriesCamera.Width * BSeriesCamera.Height * 3 / 2, size);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(encoded);
            }
        }

        // the pixels of the brightness plane lighter than the stand-in's grey, as the white square is
        private static int BrightPixels(IntPtr picture, int stride, int width, int height)
        {
            // Counts bytes over 200 in the first plane only, which in YUV420P is the brightness
            // plane.
            int bright = 0;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    if (Marshal.ReadByte(picture, y * stride + x) > 200)
                        bright++;
            return bright;
        }

        [Fact]
        public void AYuvPictureAskedAtHalfItsSizeIsTheWholePictureScaledDown()
        {
            ENCODE_VIDEO_TYPE encodeType;
            byte[] key = KeyFrameOfTheCamera(out encodeType);
            IntPtr encoded = Marshal.AllocHGlobal(key.Length);
            try
            {
                Marshal.Copy(key, 0, encoded, key.Length);
                var resolution = new VideoResolution(BSeriesCamera.Width, BSeriesCamera.Height);
                int whole, half, size;
                // A separate decoder for each size, so the half-size scaling set on the second
                // cannot affect the first count.
                using (var decoder = new BSeriesVideoDecoder((int)encodeType, resolution, PixelFormat.PIX_FMT_YUV420P))
                    whole = BrightPixels(decoder.DecodeFrameToPtr(encoded, key.Length, true, out size), decoder.Dst_Stride, BSeriesCamera.Width, BSeriesCamera.Height);
                using (var decoder = new BSeriesVideoDecoder((int)encodeType, resolution, PixelFormat.PIX_FMT_YUV420P))
                {
                    // Sets the output to half width and half height in the same format, before
                    // that decoder's first decode.
                    decoder.InitSwsScale(BSeriesCamera.Width / 2, BSeriesCamera.Height / 2, PixelFormat.PIX_FMT_YUV420P);
                    // C# evaluates arguments left to right, so here and above Dst_Stride is read
                    // after the decode and gives the stride of that decode's output.
                    half = BrightPixels(decoder.DecodeFrameToPtr(encoded, key.Length, true, out size), decoder.Dst_Stride, BSeriesCamera.Width / 2, BSeriesCamera.Height / 2);
                }
                // the white square, at a quarter of its area
                Assert.True(whole > 0);
                // Halving both sides quarters the area, so four times the scaled count must lie
                // within 25 percent of the whole count: with whole = 400, half*4 must be 300 to
                // 500, so half from 75 to 125.
                Assert.InRange(half * 4, whole * 3 / 4, whole * 5 / 4);
            }
            finally
            {
                Marshal.FreeHGlobal(encoded);
            }
        }

        [Fact]
        public void AnH265GroupDecodedAgainKeepsItsOneColourConverter()
        {
            ENCODE_VIDEO_TYPE encodeType;
            byte[] key = KeyFrameOfTheCamera(out encodeType);
            // the extension head's video type (after HV_FRAME_HEAD, start flag, version and length) set to H.265;
            // the decoder library stand-in decodes the picture whatever the label
            Assert.Equal(0x06070809u, BitConverter.ToUInt32(key, 12));
            // Writes the two-byte value at offset 20 in machine byte order; the decoder below is
            // still constructed with the type captured from the camera.
            BitConverter.GetBytes((ushort)3).CopyTo(key, 20);
            // The converter is a private instance field, so it is reached by reflection to compare
            // the objects themselves.
            FieldInfo converter = typeof(BSeriesVideoDecoder).GetField("rgbToYuvConvertor", BindingFlags.NonPublic | BindingFlags.Instance);
            IntPtr encoded = Marshal.AllocHGlobal(key.Length);
            try
            {
                Marshal.Copy(key, 0, encoded, key.Length);
                // This overload decodes a group of FrameData; here the group holds only the one
                // key frame.
                var group = new List<FrameData> { new FrameData(encoded, key.Length) };
                using (var decoder = new BSeriesVideoDecoder((int)encodeType, new VideoResolution(BSeriesCamera.Width, BSeriesCamera.Height), PixelFormat.PIX_FMT_BGR24))
                {
                    int size;
                    Assert.NotEqual(IntPtr.Zero, decoder.DecodeFrameToPtr(group, out size));
                    // The converter in place after the first group decode, kept to compare by
                    // reference.
                    object first = converter.GetValue(decoder);
                    Assert.NotNull(first);
                    // the player hands each group over whole, and the decoder starts anew for each
                    Assert.NotEqual(IntPtr.Zero, decoder.DecodeFrameToPtr(group, out size));
                    // Same reference, not merely an equal one: decoding the group again must not
                    // replace the converter.
                    Assert.Same(first, converter.GetValue(decoder));
                }
            }
            finally
            {
                Marshal.FreeHGlobal(encoded);
            }
        }

        [Fact]
        public void TheCamerasSoundHandedOverAsAnArrayIsDecodedTo16BitPcm()
        {
            // G.711 mu-law (HH_AUDIO_ENCODER 7) as a recording's frames hold it, through the overload 028's player calls
            byte[] mulaw = new byte[800];
            // A synthetic signal alternating between two code values; no camera is involved.
            for (int i = 0; i < mulaw.Length; i++)
                mulaw[i] = (byte)(i % 2 == 0 ? 0x20 : 0xA0);
            using (var decoder = new BSeriesAudioDecoder(7, 8000, 16, 1))
            {
                int size;
                IntPtr pcm = decoder.DecodeFrame(mulaw, mulaw.Length, out size);
                Assert.NotEqual(IntPtr.Zero, pcm);
                // Each one-byte mu-law sample becomes one two-byte PCM sample, so 800 bytes give
                // 1600.
                Assert.Equal(mulaw.Length * 2, size);
                // The first sample's magnitude must be at least 1000, so the output is not
                // silence; the upper bound is the largest positive Int16.
                Assert.InRange(Math.Abs((int)Marshal.ReadInt16(pcm)), 1000, 32767);
            }
        }
    }
}
