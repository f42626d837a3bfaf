/*
 * Sends PC microphone audio to a camera for as long as the handler lives. The constructor picks
 * the encoder and RTP payload type from the stream's audio format, opens the RTP sender toward the
 * camera's address and audio port, and subscribes to a DirectSound capturer. Each captured buffer
 * then flows through Captured, which encodes it, sends it and raises capturedFramePrepared.
 * Dispose releases capturer, sender and encoder; a second call finds nothing left to release.
 */
using System;
using System.Net;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Microsoft.DirectX.DirectSound;
using Peldatro.Camera;
using Peldatro.DirectShowFilterInterfaces;
using Peldatro.FFmpegWrapper;
using Peldatro.RTSP;
using Peldatro.WaveWrapper;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// Talk to a BD-series camera: the PC microphone (8 kHz mono 16-bit) is encoded in the
    /// camera's audio format and sent as RTP over UDP to the camera's audio port; each encoded
    /// frame is also handed to capturedFramePrepared.
    /// </summary>
    internal class TalkHandler : IDisposable
    {
        private const int SampleRate = 8000;

        private readonly Camera camera;
        private AudioEncoder encoder;
        private RTPSender sender;
        private DirectSoundCapturer capturer;
        /// <summary>
        /// Output buffer for EncodeFrame, passed by ref and reused across captures; it starts
        /// empty.
        /// </summary>
        private byte[] encoded = new byte[0];

        public event FrameRecivedHandler capturedFramePrepared;

        /// <summary>
        /// payloadType -1 takes the format's usual one (0 mu-law, 8 A-law, 113 G.726).
        /// </summary>
        public TalkHandler(Camera camera, AudioVideoStreamParameters streamParameters, int audioPort, int payloadType)
        {
            this.camera = camera;
            try
            {
                FFmpeg52.CodecID codec;
                int defaultPayloadType;
                // An unknown format tag throws before anything is created. The catch below wraps
                // it, like any other failure here, in TalkHandlerInitException.
                switch (streamParameters.audioFormatTag)
                {
                    case DirectShowConstants.AUDIO_ULAW_FORMATTAG: codec = FFmpeg52.CodecID.CODEC_ID_PCM_MULAW; defaultPayloadType = 0; break;
                    case DirectShowConstants.AUDIO_ALAW_FORMATTAG: codec = FFmpeg52.CodecID.CODEC_ID_PCM_ALAW; defaultPayloadType = 8; break;
                    case DirectShowConstants.AUDIO_G726_FORMATTAG: codec = FFmpeg52.CodecID.CODEC_ID_ADPCM_G726; defaultPayloadType = 113; break;
                    default: throw new UnknownEncodeAudioFormatException(streamParameters.audioFormatTag.ToString(), camera.conString);
                }
                encoder = new AudioEncoder(codec);
                // A non-negative payloadType is used as given, so passing 5 sends payload type 5;
                // -1 or any other negative value falls back to the format's default.
                sender = new RTPSender(new IPEndPoint(IPAddress.Any, 0),
                    new IPEndPoint(IPAddress.Parse(camera.conString.ip), audioPort), payloadType >= 0 ? payloadType : defaultPayloadType);

                WaveFormat format = new WaveFormat();
                format.FormatTag = WaveFormatTag.Pcm;
                format.Channels = 1;
                format.SamplesPerSecond = SampleRate;
                format.BitsPerSample = 16;
                // One 16-bit mono sample is 2 bytes, so BlockAlign is 2, and 8000 samples a second
                // make 16000 bytes a second.
                format.BlockAlign = 2;
                format.AverageBytesPerSecond = SampleRate * 2;
                capturer = new DirectSoundCapturer(format, null, 2048, 8);
                capturer.ProcessCapturedBuffer += Captured;
            }
            catch (Exception ex)
            {
                // Releases whatever was created before the failure; fields not yet set are still
                // null and are skipped.
                Dispose();
                throw new TalkHandlerInitException(camera.conString, ex);
            }
        }

        private void Captured(object sender, byte[] samples)
        {
            try
            {
                int length = encoder.EncodeFrame(samples, ref encoded);
                if (length <= 0)
                    return;
                // The frame is copied out of the shared encoded buffer so that the sender and the
                // event handlers keep their bytes after the next capture overwrites it.
                byte[] frame = new byte[length];
                Buffer.BlockCopy(encoded, 0, frame, 0, length);
                this.sender.SendData(frame);

                var handler = capturedFramePrepared;
                if (handler != null)
                    handler(this, frame);
            }
            catch (Exception ex)
            {
                // Errors are published rather than thrown, so a failing frame does not escape into
                // the capturer's callback.
                ExceptionManager.Publish(new TalkHandlerException(camera.conString, ex));
            }
        }

        public void Dispose()
        {
            try
            {
                if (capturer != null)
                {
                    capturer.ProcessCapturedBuffer -= Captured;
                    capturer.Dispose();
                }
                if (sender != null)
                    sender.Dispose();
                if (encoder != null)
                    encoder.Dispose();
            }
            catch (Exception ex)
            {
                throw new TalkHandlerDisposeException(camera.conString, ex);
            }
            finally
            {
                capturer = null;
                sender = null;
                encoder = null;
            }
        }
    }
}
