/*
 * Streams microphone audio to a camera. The constructor starts a background thread that reads
 * 2000-byte blocks of 8 kHz 16-bit mono PCM from a SampleQueue and encodes each block with an
 * FFmpeg audio encoder. It then POSTs each encoded block as a multipart body to the camera's
 * transmit CGI. The queue is shared between the capture side (the DirectSoundCapturer and
 * DataCaptured) and the worker thread. Dispose must be called to stop the thread, and it releases
 * resources in a fixed order.
 */
using System;
using System.Text;
using Peldatro.Camera;
using Peldatro.WaveWrapper;
using Peldatro.WebSourceView;
using Peldatro.FFmpegWrapper;
using System.Threading;
using System.Runtime.InteropServices;
using Peldatro.ApplicationEnviroment;
using AVFormats = VideoSource;
using Microsoft.DirectX.DirectSound;
using System.Net;
using System.IO;

namespace Peldatro.NSeries
{
    public class TalkHandler : IDisposable
    {
        /// <summary>
        /// Bytes taken per encode. With the 16-bit mono 8000 Hz capture format below, 2000 bytes is
        /// 1000 samples, or 125 ms of audio.
        /// </summary>
        private int samplesSize = 2000;
        private AVFormats.StreamFormat outAudioFormat = AVFormats.StreamFormat.PCMA;
        private SampleQueue capturedSamples;
        private AudioEncoder audioEncoder;
        private IAMCamera camera;
        /// <summary>
        /// Dispose sets this to end WorkMethod's polling loop.
        /// </summary>
        private ManualResetEvent stopSignal = new ManualResetEvent(false);
        private WaveInRecorder waveInRecorder;
        private DirectSoundCapturer directSoundCapturer;
        private Thread workThread;
        /// <summary>
        /// Multipart header and trailer wrapped around each encoded block in SendSoundToCamera.
        /// Both are built once in the constructor.
        /// </summary>
        private byte[] bytePrefix;
        private byte[] bytePostfix;
        /// <summary>
        /// Path segment of the transmit URL, chosen in the constructor.
        /// </summary>
        private string user = string.Empty;

        public AVFormats.StreamFormat OutAudioFormat
        {
            get => outAudioFormat;
            set
            {
                if(value != this.outAudioFormat)
                {
                    this.outAudioFormat = value;
                }
            }
        }

        public TalkHandler(IAMCamera camera)
        {
            try
            {
                this.camera = camera;
                this.capturedSamples = new SampleQueue(1048576);
                WaveFormat capturedFormat = new WaveFormat();
                capturedFormat.FormatTag = WaveFormatTag.Pcm;
                capturedFormat.Channels = 1;
                capturedFormat.SamplesPerSecond = 8000;
                capturedFormat.BitsPerSample = 16;

                // BlockAlign is 1 channel * (16 / 8) = 2 bytes per frame, and the average rate is
                // 8000 * 2 = 16000 bytes per second.
                capturedFormat.BlockAlign = (short)(capturedFormat.Channels * (capturedFormat.BitsPerSample / 8));
                capturedFormat.AverageBytesPerSecond = capturedFormat.SamplesPerSecond * capturedFormat.BlockAlign;

                // The capturer is given the same queue that the worker thread reads from.
                this.directSoundCapturer = new DirectSoundCapturer(capturedFormat, this.capturedSamples, 2048, 8);


                this.audioEncoder = new Peldatro.FFmpegWrapper.AudioEncoder(Peldatro.FFmpegWrapper.FFmpeg52.CodecID.CODEC_ID_PCM_MULAW);

                ASCIIEncoding encoding = new ASCIIEncoding();

                string prefStr = "--myboundary\r\n" +
                    "Content-Type: audio/wav\r\n";
                this.bytePrefix = encoding.GetBytes(prefStr);
                prefStr = "\r\n" +
                    "--myboundary\r\n";
                this.bytePostfix = encoding.GetBytes(prefStr);
                // Only a Camera whose IsN37210Group is true gets "operator". Any other camera,
                // including an IAMCamera that is not a Camera, gets "view".
                user = camera is Camera? ((Camera)camera).IsN37210Group ? "operator" : "view": "view";

                // The thread runs with the application culture. It starts last, so every field it
                // reads is already set.
                this.workThread = new Thread(this.WorkMethod);
                workThread.CurrentCulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
                workThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
                this.workThread.Start();
            }
            catch(Exception exp)
            {
                // Dispose can handle a partly built object because it null-checks each field. The
                // camera?.conString keeps the wrapping step from throwing when camera is null.
                this.Dispose();
                throw new TalkHandlerInitException(camera?.conString, exp);
            }
        }

        /// <summary>
        /// Copies size bytes from unmanaged memory into a new array and appends them to the shared
        /// queue, so the pointer does not need to outlive the call.
        /// </summary>
        public void DataCaptured(IntPtr ptrData, int size)
        {
            byte[] samples = new byte[size];
            System.Runtime.InteropServices.Marshal.Copy(ptrData, samples, 0, size);
            this.capturedSamples.Write(samples, 0, size);
        }

        private void WorkMethod()
        {
            byte[] samples = new byte[this.samplesSize];
            // Polls every 10 ms. WaitOne returns true once Dispose sets stopSignal, which ends the
            // loop.
            while(this.stopSignal.WaitOne(10, false) != true)
            {
                try
                {

                    // Waits until a full block is buffered, so each encode gets exactly
                    // samplesSize bytes. A short read is dropped rather than encoded.
                    if (this.capturedSamples.Size >= this.samplesSize)
                    {
                        if (this.capturedSamples.Read(samples, 0, this.samplesSize) == this.samplesSize)
                        {
                            // outSamples is passed by ref and receives the encoder output. It is
                            // sent only when EncodeFrame returns a positive value.
                            byte[] outSamples = new byte[1];
                            int encodeResult = this.audioEncoder.EncodeFrame(samples, ref outSamples);
                            if (encodeResult > 0)
                            {
                                SendSoundToCamera(outSamples);
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    // The exception is swallowed, so one failed block does not end the thread.
                    string str = ex.Message;
                }
            }
        }

        private void SendSoundToCamera(byte[] content)
        {
            HttpWebRequest webRequest = null;
            try
            {
                // The body is laid out as prefix, then encoded bytes, then postfix. For example, a
                // 1000-byte block gives a buffer of prefix.Length + 1000 + postfix.Length bytes.
                byte[] postBuffer = new byte[this.bytePrefix.Length + content.Length + this.bytePostfix.Length];
                Array.Copy(this.bytePrefix, postBuffer, this.bytePrefix.Length);

                Array.Copy(content, 0, postBuffer, this.bytePrefix.Length, content.Length);

                Array.Copy(this.bytePostfix, 0, postBuffer, this.bytePrefix.Length + content.Length, this.bytePostfix.Length);

                string webPath = string.Format("http://{0}/cgi-bin/{1}/transmit", camera.conString.Host, user);
                webRequest = HttpSource.GetWebRequest(webPath, camera.conString, true, true);
                webRequest.Method = "POST";
                // The boundary in the content type matches the --myboundary lines in the prefix
                // and postfix.
                webRequest.ContentType = "multipart/form-data; boundary=--myboundary";
                webRequest.ProtocolVersion = HttpVersion.Version10;

                // ContentLength must equal the number of bytes written to the request stream
                // below.
                webRequest.ContentLength = postBuffer.Length;
using (Stream reqStream = webRequest.GetRequestStream())
{
                reqStream.Write(postBuffer, 0, postBuffer.Length);
}
            }
            catch
            {
            }
            finally
            {
                if (webRequest != null)
                {
                    // Abort in the finally block ends the request without reading a response. Any
                    // send error has already been discarded by the empty catch.
                    webRequest.Abort();
                }
            }
        }

        /// <summary>
        /// Capture stops first. Next the worker is signalled and joined. The encoder is disposed
        /// only after that, once the thread can no longer call EncodeFrame. Each field is set to
        /// null in a finally block, so a second call skips it.
        /// </summary>
        public void Dispose()
        {
            if (this.waveInRecorder != null)
            {
                try
                {
                    this.waveInRecorder.Dispose();
                }
                finally
                {
                    this.waveInRecorder = null;
                }
            }

            if (this.directSoundCapturer != null)
            {
                try
                {
                    this.directSoundCapturer.Dispose();
                }
                finally
                {
                    this.directSoundCapturer = null;
                }
            }

            if (this.workThread != null)
            {
                try
                {
                    try
                    {
                        this.stopSignal.Set();
                        this.workThread.Join();
                    }
                    catch
                    {
                        // If signalling or joining throws, the thread is aborted instead.
                        this.workThread.Abort();
                    }
                }
                finally
                {
                    this.workThread = null;
                }
            }

            if (this.audioEncoder != null)
            {
                try
                {
                    this.audioEncoder.Dispose();
                }
                finally
                {
                    this.audioEncoder = null;
                }
            }
        }
    }
}
