/*
 * Plays audio frames through DirectSound, keeping one SoundBuffer per stream id so several streams
 * can share one device. Buffers for ids 0 and 1 are made in the constructor, and any other id gets
 * a buffer on its first frame with the current volume. The boxed isDisposed object is both the
 * disposed flag and the lock taken by Reset, PlayFrame and Dispose, so those calls do nothing once
 * the player is disposed.
 */
using System;
using System.Collections.Generic;
using Microsoft.DirectX.DirectSound;
using log4net;

namespace Peldatro.WaveWrapper
{
    /// <summary>
    /// DirectSound audio stream rendering
    /// </summary>
    public class DirectSoundPlayer : IDisposable
    {
        #region properities

        public int Volume
        {
            get
            {
                return this.volume;
            }
            set
            {
                // The setter pushes the value into every existing buffer; buffers created later
                // copy it in PlayFrame.
                this.volume = value;
                foreach (var buffer in soundBuffers.Values)
                {
                    buffer.Volume = this.volume;
                }
            }
        }

        public static int VolumeMin
        {
            //-10000 - минимально возможное значение амплитуды, но для него звук будет практически не слышен, поэтому -3000 - минимально возможная громкость для пользователя
            get
            {
                return -3000;
            }
        }

        /// <summary>
        /// Together with VolumeMin, this gives the user range -3000 to 0.
        /// </summary>
        public static int VolumeMax
        {
            get
            {
                return 0;
            }
        }
        #endregion    

        /// <summary>
        /// common constructor
        /// </summary>
        /// <param name="parent">parent window handle</param>
        /// <param name="samplesPerSecond">audio format sample per second at streaming</param>
        /// <param name="channels">audio channel count</param>
        public DirectSoundPlayer(IntPtr parent, int samplesPerSecond, int channels = 1)
        {
            this.samplesPerSecond = samplesPerSecond;
            this.channels = channels;
            try
            {
                this.device = new Device();
                // The cooperative level binds the device to the window handle passed in by the
                // caller.
                this.device.SetCooperativeLevel(parent, CooperativeLevel.Normal);

                // Streams 0 and 1 get their buffers here; any other id is added on demand.
                soundBuffers.Add(0, new SoundBuffer(device, samplesPerSecond, channels));
                soundBuffers.Add(1, new SoundBuffer(device, samplesPerSecond, channels));
            }
            catch (Exception ex)
            {
                // Dispose releases whatever was built before the failure, and the caller gets the
                // cause wrapped in SoundPlayerInitException.
                this.Dispose();
                throw new SoundPlayerInitException(ex);
            }
        }

        #region common methods
        /// <summary>
        /// clean data in output buffer, do not call when using play
        /// </summary>
        public void Reset()
        {
            // Locks are taken as isDisposed, then soundBuffers, in the same order as PlayFrame.
            lock (isDisposed)
            {
                if ((bool)isDisposed == false)
                {
                    lock (soundBuffers)
                    {
                        foreach (var buffer in soundBuffers.Values)
                        {
                            buffer.Reset();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// play audio frame
        /// </summary>
        /// <param name="frame">audio frame bytes</param>
        /// <param name="frameLength">audio frame length</param>
        /// <param name="streamId">unique id of audio stream in application</param>
        public void PlayFrame(byte[] frame, int frameLength, short streamId = 0)
        {
            // Every exception is swallowed here, so a frame that fails to play is dropped without
            // notice.
            try
            {
                lock (isDisposed)
                {
                    if ((bool)isDisposed == false)
                    {
                        SoundBuffer buffer = null;

                        lock (soundBuffers)
                        {
                            // Example: the first frame for stream 5 creates and stores a buffer at
                            // the current volume, and later frames for stream 5 reuse it.
                            if (soundBuffers.ContainsKey(streamId))
                            {
                                buffer = soundBuffers[streamId];
                            }
                            else
                            {
                                buffer = new SoundBuffer(device, samplesPerSecond, channels);
                                buffer.Volume = this.volume;
                                soundBuffers.Add(streamId, buffer);
                            }
                        }
                        if (buffer != null)
                        {
                            // Playback runs outside the soundBuffers lock but inside the
                            // isDisposed lock, so Dispose cannot release this buffer during the
                            // call.
                            buffer.PlayFrame(frame, frameLength);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// release all sources
        /// </summary>
        public void Dispose()
        {
            lock (isDisposed)
            {
                // The flag makes a repeated Dispose do nothing.
                if ((bool)isDisposed == false)
                {
                    isDisposed = true;

                    foreach (var buffer in soundBuffers.Values)
                    {
                        // A buffer that fails to dispose does not stop the rest, or the device,
                        // from being released.
                        try
                        {
                            buffer.Dispose();
                        }
                        catch
                        {
                        }
                    }
                    soundBuffers.Clear();
                    soundBuffers = null;

                    if (device != null)
                    {
                        try
                        {
                            this.device.Dispose();
                        }
                        catch
                        {
                        }
                        finally
                        {
                            // The field is cleared even when the device's Dispose throws.
                            device = null;
                        }
                    }
                }
            }
        }

        #endregion


        #region private helpres

        #region fields

        private static readonly ILog log = LogManager.GetLogger(typeof(DirectSoundPlayer));

        private Device device;

        private int channels = 1;

        /// <summary>
        /// Keyed by stream id; it holds ids 0 and 1 from construction onward.
        /// </summary>
        private Dictionary<short, SoundBuffer> soundBuffers = new Dictionary<short, SoundBuffer>();


        private int samplesPerSecond;

        /// <summary>
        /// Starts at the quietest user level.
        /// </summary>
        private int volume = VolumeMin;

        /// <summary>
        /// A boxed bool serving as both the disposed flag and the lock object.
        /// </summary>
        private object isDisposed = false;
        #endregion

        #endregion
    }
}
