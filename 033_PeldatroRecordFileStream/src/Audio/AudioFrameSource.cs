/*
 * Reads the audio frames of a recorded file through a FrameStreamFFmpeg and passes each one to
 * subscribers as a pointer, length, channel count and sample rate. The constructor creates the
 * frame stream. Initialize opens it and raises Got_format. ReadStream then pulls frames until the
 * stream reports none are left. Handlers must be attached before Initialize and ReadStream to see
 * the format and the frames. Initialize and Dispose share a lock and the disposed flag.
 */
using System;
using System.IO;
using Peldatro.AudioVideoFormats;
using Peldatro.CameraStream;
using Peldatro.DirectShowFilterInterfaces;
using log4net;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Runtime.ExceptionServices;
using DirectShowLib;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.RecordFileStream.Audio
{
    public sealed class AudioFrameSource : IDisposable
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(AudioFrameSource));
        public event Action<IntPtr, int, int, int> AudioFrameRecivedEvent;
        public event Action<int, int> Got_format;

        private FrameStreamFFmpeg frameStream;
        private bool isDisposed;
        private readonly object theLock = new object();
        #region Constructors and Initialization & Dispose
        public AudioFrameSource(String fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                if (fileName == null)
                    throw new ArgumentNullException("fileName");
                else
                    throw new ArgumentException("fileName is WhiteSpace");
            }

            try
            {
                FileInfo f = new FileInfo(fileName);

                frameStream = new FrameStreamFFmpeg(fileName);
            }
            catch
            {
                // Dispose skips a null stream, so this cleanup also works when the
                // FrameStreamFFmpeg constructor itself throws.
                Dispose();
                throw;
            }
        }

        public void Initialize()
        {
            lock (theLock)
            {
                if (isDisposed) return;

                frameStream.Open();
                //need to store sampling rate for a player before device setting
                if (Got_format != null)
                    Got_format((int)frameStream.WaveFormat.nChannels, frameStream.WaveFormat.nSamplesPerSec);
            }
        }

        /// <summary>
        /// The attribute lets the catch below also receive corrupted-state exceptions from native
        /// frame reading, so they are published instead of ending the process.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void ReadStream()
        {
            // One RawFrame is reused for every frame, so a handler that needs the data later must
            // copy it before returning.
            RawFrame rawFrame = frameStream.GetFrameBlank();
            try
            {
                bool isCalled = frameStream.GetFirstFrame(rawFrame, FrameType.AudioFrame);
                while (isCalled)
                {
                    AudioFrameRecivedEventRaising(rawFrame.ContentPtr, rawFrame.Length, rawFrame.WaveFormat);
                    rawFrame.isExtraordinary = true;
                    isCalled = frameStream.GetNextFrame(rawFrame);
                }
            }
            catch (Exception exc)
            {
                ExceptionManager.Publish(exc);
            }
        }
        
        private void AudioFrameRecivedEventRaising(IntPtr audioFramePtr, int framelength, WaveFormatEx in_WaveFormat)
        {
            // Copying the delegate to a local means a handler removed on another thread between
            // the check and the call cannot cause a null reference.
            Action<IntPtr, int, int, int> notifyAudioFrame = AudioFrameRecivedEvent;
            if (notifyAudioFrame != null)
                notifyAudioFrame(audioFramePtr, framelength, in_WaveFormat.nChannels, in_WaveFormat.nSamplesPerSec);
        }

        public void Dispose()
        {
            lock (theLock)
            {
                if (isDisposed)
                    return;

                isDisposed = true;
            }

            // The stream is disposed outside the lock. The flag set under the lock makes any later
            // call return early, so the stream is disposed at most once.
            if (frameStream != null) frameStream.Dispose();
        }

        #endregion

    }
}
