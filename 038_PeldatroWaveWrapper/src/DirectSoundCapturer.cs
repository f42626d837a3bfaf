/*
 * Captures audio from the system capture device into a DirectSound buffer split into equal chunks,
 * each with its own notification event. Each filled chunk goes to an optional sample queue, to
 * ProcessCapturedBuffer subscribers and to an optional semaphore. Init builds the buffer, the
 * events and the notification points, then starts the worker thread. WorkMethod, on that thread,
 * waits on the events, reads the chunk whose event fired and passes it on. Dispose aborts and
 * joins the worker before releasing the native objects, and it also cleans up when Init fails
 * partway.
 */
using Microsoft.DirectX.DirectSound;
using System;
using System.Linq;
using System.Threading;

namespace Peldatro.WaveWrapper
{
    public class DirectSoundCapturer : IDisposable
    {
        /// <summary>
        /// Receives the bytes read for one filled chunk and is invoked on the worker thread, not on
        /// the thread that built the capturer.
        /// </summary>
        public delegate void ProcessCapturedBufferDelegate(object sender, byte[] buffer);
        public event ProcessCapturedBufferDelegate ProcessCapturedBuffer;

        public DirectSoundCapturer(WaveFormat format, SampleQueue samplesQueue, int bufferSize, int bufferNotifyPositions, Semaphore captureSignal)
        {
            // Assigned before Init because Init starts the worker, which reads captureSignal after
            // each chunk; assigned afterwards, the first chunks could go unsignalled.
            this.captureSignal = captureSignal;
            Init(format, bufferSize, bufferNotifyPositions, samplesQueue);
        }

        public DirectSoundCapturer(WaveFormat format, SampleQueue samplesQueue, int bufferSize, int bufferNotifyPositions)
        {
            // With this overload captureSignal stays null, so the worker skips the release step.
            Init(format, bufferSize, bufferNotifyPositions, samplesQueue);
        }

        /// <summary>
        /// Sizes of zero or less fall back to 1024 bytes per chunk and 4 chunks. Any failure,
        /// including a missing device, disposes what was built and is rethrown wrapped in
        /// SoundCapturerInitException.
        /// </summary>
        private void Init(WaveFormat format, int bufferSize, int bufferNotifyPositions, SampleQueue samplesQueue = null)
        {
            this.format = format;
            this.samplesQueue = samplesQueue;

            this.bufferSize = bufferSize;
            if (this.bufferSize <= 0)
            {
                this.bufferSize = 1024;
            }

            this.bufferNotifyPositions = bufferNotifyPositions;
            if (this.bufferNotifyPositions <= 0)
            {
                this.bufferNotifyPositions = 4;
            }

            // Both arrays exist before the try so Dispose can walk notificationEvents even when
            // setup fails midway; slots not yet filled are null.
            notificationEvents = new AutoResetEvent[this.bufferNotifyPositions];
            bufferPositionNotify = new BufferPositionNotify[this.bufferNotifyPositions];

            try
            {
                // Check microphone is connected
                CaptureDevicesCollection captureDeviceCollection = new CaptureDevicesCollection();
                if (captureDeviceCollection.Count < 1)
                {
                    // This is thrown inside the try, so callers receive it as the inner exception
                    // of SoundCapturerInitException, not directly.
                    throw new AudioInputDevicesNotFoundException();
                }

                captureDevice = new Capture();

                CaptureBufferDescription bufferDescription = new CaptureBufferDescription();
                // The buffer holds one chunk per notification point. With the defaults this is
                // 4 * 1024 = 4096 bytes.
                bufferDescription.BufferBytes = this.bufferNotifyPositions * this.bufferSize;
                bufferDescription.Format = this.format;

                captureBuffer = new CaptureBuffer(bufferDescription, captureDevice);

                for (int i = 0; i < this.bufferNotifyPositions; i++)
                {
                    // Each point is the last byte of its chunk. With 1024 bytes and 4 points the
                    // offsets are 1023, 2047, 3071 and 4095, so event i fires once chunk i is
                    // full.
                    bufferPositionNotify[i].Offset = this.bufferSize * (i + 1) - 1;

                    notificationEvents[i] = new AutoResetEvent(false);
                    // DirectSound gets only the raw handle, so each event must stay open until the
                    // notify object is released; Dispose closes the events last.
                    bufferPositionNotify[i].EventNotifyHandle = notificationEvents[i].SafeWaitHandle.DangerousGetHandle();
                }

                bufferNotify = new Notify(captureBuffer);
                bufferNotify.SetNotificationPositions(bufferPositionNotify, this.bufferNotifyPositions);


                workThread = new Thread(WorkMethod);
                // A background thread does not keep the process alive if Dispose is never called.
                workThread.IsBackground = true;
                workThread.Start();
            }
            catch (Exception ex)
            {
                this.Dispose();
                throw new SoundCapturerInitException(ex);
            }

        }

        private void WorkMethod()
        {
            // Looping capture wraps back to chunk 0 after the last chunk, which the cycling event
            // indexes depend on.
            captureBuffer.Start(true);

            byte[] capturedData;
            int bufferIndex;
            bool bufferCallbackProcReported = false;

            while (true)
            {
                // The returned index is both the event and the chunk number; if several events are
                // set, the lowest index is served first.
                bufferIndex = WaitHandle.WaitAny(notificationEvents);

                // Any failure reading or delivering a chunk is swallowed and the loop waits again.
                // A thread abort is re-raised at the end of each catch, so Dispose can still end
                // the loop.
                try
                {
                    // Reads one chunk starting at bufferIndex * bufferSize; for example, index 2
                    // with 1024-byte chunks covers bytes 2048 to 3071.
                    capturedData = (byte[])captureBuffer.Read(bufferIndex * bufferSize, typeof(byte),
                                                                  LockFlag.None, bufferSize);

                    // The order per chunk is queue, then handlers, then semaphore, so a thread
                    // woken by the semaphore finds the data already queued.
                    if (samplesQueue != null)
                    {
                        samplesQueue.Write(capturedData, 0, capturedData.Length);
                    }

                    if (ProcessCapturedBuffer != null)
                    {
                        try
                        {
                            ProcessCapturedBuffer(this, capturedData);
                        }
                        catch (ThreadAbortException)
                        {
                            break;
                        }
                        catch (Exception ex)
                        {
                            // The flag is never reset, so only the first handler failure in the
                            // worker's lifetime is published.
                            if (!bufferCallbackProcReported)
                            {
                                Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new ProcessCapturedSoundBufferException(ex));
                                bufferCallbackProcReported = true;
                            }
                        }
                    }

                    if (captureSignal != null)
                    {
                        try
                        {
                            // The semaphore is released once per chunk. A failed release, such as
                            // when the count is already at its maximum, is ignored so that capture
                            // continues.
                            captureSignal.Release();
                        }
                        catch
                        {

                        }
                    }
                }
                catch
                {
                }
            }
        }

        public void Dispose()
        {
            if (workThread != null)
            {
                // The thread blocks in WaitAny, where Abort still takes effect. It is joined before
                // the capture objects are released.
                workThread.Abort();
                // Join runs only for a started thread, because joining an unstarted thread throws;
                // Dispose can run from Init's catch before Start.
                if ((workThread.ThreadState & ThreadState.Unstarted) == 0)
                {
                    workThread.Join();
                }
                workThread = null;
            }
            if (captureBuffer != null)
            {
                try
                {
                    // A failure to stop is ignored so that the releases below still run.
                    captureBuffer.Stop();
                }
                catch
                {
                }
            }
            // Objects are released in the order notify object, buffer, device, then the events
            // whose handles the notify object held.
            if (bufferNotify != null)
            {
                bufferNotify.Dispose();
                bufferNotify = null;
            }
            if (captureBuffer != null)
            {
                captureBuffer.Dispose();
                captureBuffer = null;
            }
            if (captureDevice != null)
            {
                captureDevice.Dispose();
                captureDevice = null;
            }
            if (notificationEvents != null)
            {
                foreach (AutoResetEvent e in notificationEvents)
                {
                    // All entries are null if Init failed before the event loop.
                    if (e != null)
                    {
                        e.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Static pre-check that needs no capturer instance: it throws when there are no devices or
        /// when AllDevicesIsEmpty reports every entry empty.
        /// </summary>
        public static void ControlCaptureDevicesIsExist()
        {
            CaptureDevicesCollection captureDeviceCollection = new CaptureDevicesCollection();
            if (captureDeviceCollection.Count < 1)
            {
                throw new AudioInputDevicesNotFoundException();
            }
            if (AllDevicesIsEmpty(captureDeviceCollection))
            {
                throw new AudioInputDevicesNotFoundException();
            }
        }

        /// <summary>
        /// Returns false at the first device whose DriverGuid differs from default(Guid), otherwise
        /// true. An empty collection yields true, but the caller rejects that case first.
        /// </summary>
        private static bool AllDevicesIsEmpty(CaptureDevicesCollection deviceCollection)
        {
            foreach (DeviceInformation d in deviceCollection)
            {
                if (!d.DriverGuid.Equals(default(Guid)))  //не нашел альтернативы - воспользовался фразой из кода в msdn - "That is true whenever the default device is selected."
                {
                    return false;
                }
            }
            return true;
        }

        #region Fields
        /// <summary>
        /// May be null, in which case chunks reach only the event and the semaphore.
        /// </summary>
        private SampleQueue samplesQueue;

        private WaveFormat format;

        private Thread workThread;

        private Capture captureDevice;

        private CaptureBuffer captureBuffer;

        /// <summary>
        /// Bytes per chunk, which is also the read size passed to every ProcessCapturedBuffer call.
        /// </summary>
        private int bufferSize;

        /// <summary>
        /// The number of chunks and of notification events; the buffer is bufferSize times this
        /// value.
        /// </summary>
        private int bufferNotifyPositions;

        private AutoResetEvent[] notificationEvents;
        private BufferPositionNotify[] bufferPositionNotify;
        private Notify bufferNotify;
        private Semaphore captureSignal;
        #endregion
    }
}
