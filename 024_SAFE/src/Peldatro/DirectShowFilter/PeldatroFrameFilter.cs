/*
 * Buffers encoded video and audio frames pushed in by SendFrame and hands them out through
 * FillVideoBuffer and FillAudioBuffer, which fill DirectShow media samples. The media type and
 * buffer methods read streamParameters, which SetStreamParams fills, and the audio pacing values
 * set by GetAudioMediaType. The producer and the sample-filling threads share both queues, each
 * locked through Monitor on the queue object. stopSignal wakes fill calls that are waiting for
 * data. Two one-second timers turn the running totals into per-second rates, and most counters are
 * public so they can be monitored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using DirectShowLib;
using Peldatro.DirectShowFilterInterfaces;

namespace Peldatro.DirectShowFilter
{
    public class PeldatroFrameFilter : Peldatro.DirectShowFilterInterfaces.IFrameSourceSetting, System.IDisposable
    {

        #region fields

        /// <summary>
        /// Written by Run, Stop and Pause.
        /// </summary>
        private FilterState filterState;

        /// <summary>
        /// Expected spacing between audio portions in 100 ns units. It stays 0 until
        /// GetAudioMediaType or the first audio SendFrame computes it, and FillAudioBuffer waits at
        /// most this long.
        /// </summary>
        private long audioFrameInterval = 0;

        private int width;
        private int height;
        private int compression;

        public bool isFirstIntraFrameSended = false;
        /// <summary>
        /// While false, FillVideoBuffer discards queued non-I frames. SendFrame clears it after a
        /// queue overflow, so delivery resumes at a key frame.
        /// </summary>
        private bool isFirstFrameSended = false;

        /// <summary>
        /// Sum of the live byte lengths of the frames in audioQueue, not a frame count. The value 1
        /// is the marker left by the silence byte that Pause queues.
        /// </summary>
        public int audioQueueLength = 0; // очередь аудиофреймов
        public long videoFrameProcessingTotalCount = 0;
        public long videoFrameReceptTotalCount = 0;
        public long frameICount = 0;
        public long framePCount = 0;
        public long frameBCount = 0;
        public long frameSCount = 0;
        private long videoFrameTotalSize = 0;
        /// <summary>
        /// Integer average of the sizes of all frames dequeued by FillVideoBuffer, dropped frames
        /// included.
        /// </summary>
        public int videoFrameAvgSize = 0;

        public long videoFrameDroppedCount = 0;
        public long audioFrameProcessingTotalCount = 0;
        public long audioFrameReceptTotalCount = 0;
        public int audioFrameSize = 0;
        public long audioFrameDroppedCount = 0;
        private long countAudioSamples = 0;
        /// <summary>
        /// The before* fields hold the totals seen at the last timer tick, so each tick can compute
        /// the growth over one second.
        /// </summary>
        private long beforeVideoFrameProcessingCount;
        private long beforeVideoFrameReceptCount;
        public int videoFrameProcessingRate = 0;
        public int videoFrameReceptRate = 0;

        private long beforeAudioFrameProcessingCount;
        private long beforeAudioFrameReceptCount;
        public int audioFrameProcessingRate = 0;
        public int audioFrameReceptRate = 0;

        public int VideoQueueCurSize
        {
            get { return videoFrameQueue.Count; }
        }

        public int AudioQueueCurSize
        {
            get { return audioQueue.Count; }
        }

        public AudioVideoStreamParameters streamParameters;
        /// <summary>
        /// Frame duration in 100 ns ticks. The default 500000 is 50 ms, and SetStreamParams sets
        /// 10000000 / frameRate, which is 400000 (40 ms) at 25 fps.
        /// </summary>
        private long videoFrameInterval = 500000;
        private int frameRate = 25;
        /// <summary>
        /// Bytes handed to the downstream filter per audio sample. The first audio SendFrame sets
        /// it to that frame's size if audioFrameInterval is still 0.
        /// </summary>
        private int audioDecoderPortionSize = 1000;

        private VideoInfoHeader videoInfoHeader = new VideoInfoHeader();
        /// <summary>
        /// Holds Frame objects and is also the lock object for video queue access. SetStreamParams
        /// replaces this instance.
        /// </summary>
        private Queue videoFrameQueue = new Queue(50);
        /// <summary>
        /// Filled only by GetAudioMediaType. Until then wBitsPerSample is 0 and SendFrame discards
        /// audio frames.
        /// </summary>
        private WaveFormatEx waveFormatEx = new WaveFormatEx();

        /// <summary>
        /// Audio buffer queue
        /// </summary>
        private Queue<Frame> audioQueue = new Queue<Frame>(10);
        #region Control Data
        /// <summary>
        /// The extremes start at the opposite limits, so the first frame sets both.
        /// OnVideoThreadCreate restores these starting values.
        /// </summary>
        public int videoFrameMaxSize = Int32.MinValue;
        public int videoFrameMinSize = Int32.MaxValue;
        public int queueMaxSize = Int32.MinValue;
        /// <summary>
        /// State for SendFrame's stall check: the totals seen at the last drop, and how many drops
        /// in a row found no progress.
        /// </summary>
        private long control_videoFrameProcessingTotalCount = 0;
        private long control_videoFrameDroppedCount = 0;
        private long control_videoFrameControlIteration = 0;
        #endregion
        /// <summary>
        /// Audio and Video processing rate Timer
        /// </summary>
        private System.Timers.Timer videoFrameRateTimer = new System.Timers.Timer(1000);
        /// <summary>
        /// The rate timers tick every 1000 ms and are also enabled on the first queued or dequeued
        /// frame.
        /// </summary>
        private System.Timers.Timer audioFrameRateTimer = new System.Timers.Timer(1000);
        /// <summary>
        /// Set by Stop and reset by Run and Pause. The fill wait loops poll it every 25 ms and stop
        /// waiting as soon as it is set.
        /// </summary>
        private ManualResetEvent stopSignal = new ManualResetEvent(false);

        /// <summary>
        /// One-byte fill sent when there is no audio. SetStreamParams replaces it with the codec's
        /// silence byte for mu-law and A-law.
        /// </summary>
        private byte[] silenceContent = new Byte[1] { Convert.ToByte(0xff) };
        #endregion

        /// <summary>
        /// Format blocks from CoTaskMem, attached to the media type by the Get*MediaType methods.
        /// Each call overwrites the stored pointer.
        /// </summary>
        IntPtr ptrVideoFormat = IntPtr.Zero;
        IntPtr ptrAudioFormat = IntPtr.Zero;

        /// <summary>
        /// Defaults are 640x480 with an XVID FOURCC, used when streamParameters has no video
        /// compression. The timers are wired up but left disabled.
        /// </summary>
        public PeldatroFrameFilter()
        {
            this.width = 640;
            this.height = 480;
            compression = Functions.mmioStringToFOURCC("XVID", 0);

            if (videoFrameRateTimer != null)
            {
                videoFrameRateTimer.Enabled = false; 
                videoFrameRateTimer.Elapsed += new System.Timers.ElapsedEventHandler(videoFrameRateTimer_Elapsed);
            }

            if (audioFrameRateTimer != null)
            {
                audioFrameRateTimer.Enabled = false; 
                audioFrameRateTimer.Elapsed += new System.Timers.ElapsedEventHandler(audioFrameRateTimer_Elapsed);
            }
        }


        /// <summary>
        /// Starts both rate timers and resets stopSignal, so the fill calls wait for data again.
        /// </summary>
        public void Run(ref long tStart)
        {
            if (videoFrameRateTimer != null) 
            {
                videoFrameRateTimer.Start();
            }
            if (audioFrameRateTimer != null)
            {
                audioFrameRateTimer.Start();
            }
            filterState = FilterState.Running;
            stopSignal.Reset();
        }

        /// <summary>
        /// The signal is set first, so a fill call waiting on stopSignal returns at once.
        /// </summary>
        public void Stop()
        {
            stopSignal.Set();
            filterState = FilterState.Stopped;
            if (videoFrameRateTimer != null)
            {
                videoFrameRateTimer.Stop();
            }
            if (audioFrameRateTimer != null)
            {
                audioFrameRateTimer.Stop();
            }
        }

        public void Pause()
        {
            filterState = FilterState.Paused;
            stopSignal.Reset();
            // При отсоединении аудио фильтра выполняется Pause, но не Stop.
            // В этом случае аудио фильтр будет молчать, даже после его подключения. Чтобы избежать этого, добавляется первоначальная тишина в очередь.
            if (audioQueue.Count == 0)
            {
                audioQueue.Enqueue(new Frame(silenceContent, "A"));
                // FillAudioBuffer tests for this value 1 to send the queued silence at once
                // instead of waiting for a full portion.
                audioQueueLength = 1;
            }
        }

        /// <summary>
        /// Writes a video AM_MEDIA_TYPE into the caller's structure. Compression 0 in
        /// streamParameters selects the constructor defaults with 8 bits per pixel; otherwise the
        /// size, depth and FOURCC come from the stream.
        /// </summary>
        public int GetVideoMediaType(IntPtr mediaTypePtr)
        {


            BitmapInfoHeader bitmapInfoHeader = new BitmapInfoHeader();
            bitmapInfoHeader.Size = Marshal.SizeOf(bitmapInfoHeader);
            bitmapInfoHeader.Planes = 1;

            if (streamParameters.videoCompression == 0)
            {
                bitmapInfoHeader.Height = height;
                bitmapInfoHeader.Width = width;
                bitmapInfoHeader.BitCount = 8;
                bitmapInfoHeader.Compression = this.compression;
            }
            else
            {
                bitmapInfoHeader.Height = streamParameters.videoHeight;
                bitmapInfoHeader.Width = streamParameters.videoWidth;
                bitmapInfoHeader.BitCount = (short)streamParameters.videoBitCount;
                bitmapInfoHeader.Compression = streamParameters.videoCompression;
                                
            }

            // BitCount / 8 is integer division, so 640x480 at 8 bits gives 640*480*1*2 = 614400,
            // and a 12-bit depth also counts as 1 byte.
            bitmapInfoHeader.ImageSize = (bitmapInfoHeader.Width * bitmapInfoHeader.Height * (bitmapInfoHeader.BitCount / 8)) * 2;

            

            videoInfoHeader.BmiHeader = bitmapInfoHeader;
            videoInfoHeader.AvgTimePerFrame = this.videoFrameInterval;

            // Reads the caller's existing structure and frees its old format block and interface
            // before the fields are overwritten.
            AMMediaType mediaType = (AMMediaType)Marshal.PtrToStructure(mediaTypePtr, typeof(AMMediaType));
            DsUtils.FreeAMMediaType(mediaType);

            mediaType.majorType = MediaType.Video;
            // Only an H264 FOURCC, in either case, gets the H264 subtype. Every other compression
            // is announced as YV12.
            if (bitmapInfoHeader.Compression == Functions.mmioStringToFOURCC("H264", 0)
                    || bitmapInfoHeader.Compression == Functions.mmioStringToFOURCC("h264", 0))
            {
                mediaType.subType = MediaSubType.H264;
            }
            else
            {
                mediaType.subType = MediaSubType.YV12;
            }
            mediaType.formatType = FormatType.VideoInfo;
            mediaType.temporalCompression = false;
            mediaType.fixedSizeSamples = false;
            mediaType.sampleSize = 1;
            mediaType.formatSize = Marshal.SizeOf(videoInfoHeader);
            ptrVideoFormat = Marshal.AllocCoTaskMem(mediaType.formatSize);
            mediaType.formatPtr = ptrVideoFormat;
            Marshal.StructureToPtr(videoInfoHeader, ptrVideoFormat, false);
            // fDeleteOld is false because the old contents were already freed by FreeAMMediaType
            // above.
            Marshal.StructureToPtr(mediaType, mediaTypePtr, false);
            return 0;
        }

        /// <summary>
        /// Returns 1 without touching the structure when the stream has no audio format tag, and 0
        /// after writing an audio media type.
        /// </summary>
        public int GetAudioMediaType(IntPtr mediaTypePtr)
        {

            if (streamParameters.audioFormatTag == 0)
            {
                return 1;
            }
            else
            {
                waveFormatEx.wFormatTag = (short)streamParameters.audioFormatTag;
                waveFormatEx.nChannels = (short)streamParameters.audioChannels;
                waveFormatEx.nSamplesPerSec = streamParameters.audioSamplesPerSec;
                waveFormatEx.wBitsPerSample = (short)streamParameters.audioBitsPerSample;
            }

            // Bytes per block, rounding partial bytes up. For example, 8-bit mono gives 1, 4-bit
            // mono gives ceil(0.5)*1 = 1 and 16-bit stereo gives 4.
            waveFormatEx.nBlockAlign = (short)(Math.Ceiling(waveFormatEx.wBitsPerSample / (double)8) * waveFormatEx.nChannels);
            // Integer arithmetic from left to right, for example 8000*8/8*1 = 8000 bytes per
            // second.
            waveFormatEx.nAvgBytesPerSec = waveFormatEx.nSamplesPerSec * waveFormatEx.wBitsPerSample / 8 * waveFormatEx.nChannels;



            AMMediaType mediaType = (AMMediaType)Marshal.PtrToStructure(mediaTypePtr, typeof(AMMediaType));
            if (mediaType == null) return 1;
            DsUtils.FreeAMMediaType(mediaType);

            mediaType.majorType = MediaType.Audio;

            // A-law and G.726 tags get their own subtypes. Any other tag is announced as mu-law.
            if (waveFormatEx.wFormatTag == DirectShowConstants.AUDIO_ALAW_FORMATTAG)
            {
                mediaType.subType = DirectShowConstants.KSDATAFORMAT_SUBTYPE_ALAW;
            }
            else if (waveFormatEx.wFormatTag == DirectShowConstants.AUDIO_G726_FORMATTAG)
            {
                mediaType.subType = DirectShowConstants.AUDIO_CODEC_G726;
            }
            else
            {
                mediaType.subType = DirectShowConstants.KSDATAFORMAT_SUBTYPE_ULAW;
            }

            mediaType.formatType = FormatType.WaveEx;
            mediaType.fixedSizeSamples = true;
            mediaType.temporalCompression = false;
            // Samples are fixed-size at one block each.
            mediaType.sampleSize = waveFormatEx.nBlockAlign;
            mediaType.formatSize = Marshal.SizeOf(waveFormatEx);
            this.ptrAudioFormat = Marshal.AllocCoTaskMem(mediaType.formatSize);
            mediaType.formatPtr = ptrAudioFormat;
            Marshal.StructureToPtr(waveFormatEx, ptrAudioFormat, false);
            Marshal.StructureToPtr(mediaType, mediaTypePtr, false);

            // Only for whole-byte sample widths. For example, 8000 Hz, 8 bits and a 1000-byte
            // portion give 8 portions per second, so the interval is 1250000 ticks (125 ms).
            if (waveFormatEx.wBitsPerSample / 8 * 8 == waveFormatEx.wBitsPerSample)
            {
                int audioFrameCount = waveFormatEx.nSamplesPerSec * waveFormatEx.wBitsPerSample / 8 / audioDecoderPortionSize;
                audioFrameInterval = 10000000 / audioFrameCount;
            }
            return 0;
        }

        /// <summary>
        /// Asks for 10 buffers of width*height*8 bytes, for example 2457600 for 640x480, and fails
        /// with E_FAIL if the allocator grants less.
        /// </summary>
        public int DecideVideoBufferSize(IntPtr ptrAlloc, IntPtr ptrProperties)
        {
            
            IMemAllocator memAllocator = (IMemAllocator)Marshal.GetObjectForIUnknown(ptrAlloc);

            AllocatorProperties allocatorProperties = (AllocatorProperties)Marshal.PtrToStructure(ptrProperties, typeof(AllocatorProperties));
            allocatorProperties.cbAlign = 1;
            allocatorProperties.cBuffers = 10;
            allocatorProperties.cbBuffer = width * height * 8;



            AllocatorProperties actualAllocatorProperties = new AllocatorProperties();
            // The allocator writes what it actually granted into actualAllocatorProperties, which
            // is then compared with the request.
            memAllocator.SetProperties(allocatorProperties, actualAllocatorProperties);

            // Releases the runtime wrapper obtained from the raw pointer.
            Marshal.ReleaseComObject(memAllocator);

            if (actualAllocatorProperties.cbBuffer < allocatorProperties.cbBuffer) return unchecked((int)0x80004005);
            return 0;
        }

        /// <summary>
        /// Requests one 2048-byte buffer and returns E_FAIL if a smaller buffer is granted.
        /// FillAudioBuffer never copies more than the sample's size.
        /// </summary>
        public int DecideAudioBufferSize(IntPtr ptrAlloc, IntPtr ptrProperties)
        {

            IMemAllocator memAllocator = (IMemAllocator)Marshal.GetObjectForIUnknown(ptrAlloc);

            AllocatorProperties allocatorProperties = (AllocatorProperties)Marshal.PtrToStructure(ptrProperties, typeof(AllocatorProperties));
            allocatorProperties.cbAlign = 1;
            allocatorProperties.cBuffers = 1;
            allocatorProperties.cbBuffer = 2048;



            AllocatorProperties actualAllocatorProperties = new AllocatorProperties();
            memAllocator.SetProperties(allocatorProperties, actualAllocatorProperties);

            Marshal.ReleaseComObject(memAllocator);

            if (actualAllocatorProperties.cbBuffer < allocatorProperties.cbBuffer) return unchecked((int)0x80004005);
            return 0;
        }

        /// <summary>
        /// Fills one video sample. If the queue is empty it first waits up to one frame interval.
        /// Under the queue lock it dequeues frames, counting types and sizes, until one can be
        /// sent. It always returns 0 and sets a data length of 0 when nothing goes out.
        /// </summary>
        public int FillVideoBuffer(IntPtr mediaSamplePtr)
        {
            IMediaSample mediaSample = null;
            // If the pointer cannot be wrapped, the method returns without touching the sample.
            try { mediaSample = (IMediaSample)Marshal.GetObjectForIUnknown(mediaSamplePtr); }
            catch { return 0; }

            if (mediaSample == null) return 0;

            try
            {
                if (videoFrameQueue.Count == 0)
                {
                    DateTime startTime = DateTime.Now;
                    while (true)
                    {
                        if (stopSignal.WaitOne(25, false))
                            break;

                        if (videoFrameQueue.Count > 0) break;

                        TimeSpan ts = DateTime.Now - startTime;
                        // The limit uses integer milliseconds, for example 400000 / 10000 = 40.
                        // The loop then ends after the second 25 ms poll, at about 50 ms.
                        if (ts.TotalMilliseconds > (this.videoFrameInterval / TimeSpan.TicksPerMillisecond))
                            break;
                    }
                }
                Frame frame = null;
                //线程锁定，线程锁内拿到videoFrameQueue 队列中数据，然后从队列中删除
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(videoFrameQueue, ref lockTaken);
                    while (videoFrameQueue.Count > 0)
                    {
                        // The rate timer is switched on when the first frame is dequeued.
                        if ((this.videoFrameRateTimer != null) && (!this.videoFrameRateTimer.Enabled))
                        {
                            this.videoFrameRateTimer.Enabled = true;
                        }

                        //从队列中读出
                        frame = (Frame)videoFrameQueue.Dequeue();

                        this.videoFrameProcessingTotalCount++;
                        if (frame.type == "I")
                        {
                            this.frameICount++;
                        }
                        else if (frame.type == "P")
                        {
                            this.framePCount++;
                        }
                        else if (frame.type == "B")
                        {
                            this.frameBCount++;
                        }
                        else if (frame.type == "S")
                        {
                            this.frameSCount++;
                        }


                        this.videoFrameTotalSize += frame.content.Length;
                        // The total count was incremented just above, so the divisor is at least
                        // 1.
                        this.videoFrameAvgSize = Convert.ToInt32(this.videoFrameTotalSize / this.videoFrameProcessingTotalCount);
                        this.videoFrameMinSize = Math.Min(this.videoFrameMinSize, frame.content.Length);
                        this.videoFrameMaxSize = Math.Max(this.videoFrameMaxSize, frame.content.Length);

                        // Once a frame has gone out, any type is taken. Before that, non-I frames
                        // are counted as dropped and the search continues.
                        if (isFirstFrameSended || frame.type == "I")
                        {
                            break;
                        }
                        else
                        {
                            this.videoFrameDroppedCount++;

                            frame = null;
                        }
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(videoFrameQueue);
                    }
                }

                if (frame == null)
                {
                    mediaSample.SetActualDataLength(0);
                }
                else
                {
                    isFirstFrameSended = true;


                    if (isFirstIntraFrameSended || (frame.type == "I"))
                    {
                        IntPtr ptr = IntPtr.Zero;

                        mediaSample.GetPointer(out ptr);

                        // A frame larger than the sample buffer is discarded, and the sample goes
                        // out with length 0.
                        if (ptr != IntPtr.Zero && frame.content.Length <= mediaSample.GetSize())
                        {
                            Marshal.Copy(frame.content, 0, ptr, frame.content.Length);
                            mediaSample.SetActualDataLength(frame.content.Length);
                            isFirstIntraFrameSended = true;
                        }
                        else
                        {
                            mediaSample.SetActualDataLength(0);
                        }
                    }
                    else
                    {
                        mediaSample.SetActualDataLength(0);
                    }
                }
            }
            catch (Exception e)
            {
                string s = e.Message;
                s += "!";
                // Any failure is absorbed and leaves an empty sample.
                mediaSample.SetActualDataLength(0);
            }
            try
            {
                Marshal.ReleaseComObject(mediaSample);
            }
            catch { }

            return 0;
        }



        /// <summary>
        /// Fills one audio sample. It waits until a full portion of bytes is queued, then copies at
        /// most min(portion, sample size) bytes from the head frames, splitting a frame if needed.
        /// Time stamps come from a running sample count. When nothing is copied it writes the
        /// single silence byte instead.
        /// </summary>
        public int FillAudioBuffer(IntPtr mediaSamplePtr)
        {
            IMediaSample mediaSample = null;
            try { mediaSample = (IMediaSample)Marshal.GetObjectForIUnknown(mediaSamplePtr); }
            catch { return 0; }

            if (mediaSample == null) return 0;
            try
            {
                // Waiting is skipped when the only content is the one-byte silence marker.
                if ((audioQueueLength < this.audioDecoderPortionSize) && (audioQueueLength != 1))
                {
                    DateTime startTime = DateTime.Now;
                    while (true)
                    {
                        if (stopSignal.WaitOne(25, false)) break;

                        if (this.audioQueueLength >= this.audioDecoderPortionSize) break;

                        TimeSpan ts = DateTime.Now - startTime;

                        // While audioFrameInterval is still 0 the limit is 0 ms, so the loop ends
                        // after a single 25 ms poll.
                        if (ts.TotalMilliseconds > (this.audioFrameInterval / TimeSpan.TicksPerMillisecond))
                        {
                            break;
                        }

                    }
                }
                IntPtr samplePointer = IntPtr.Zero;
                mediaSample.GetPointer(out samplePointer);
                if (samplePointer != IntPtr.Zero)
                {
                    int copiedLength = 0;
                    int sampleSize = mediaSample.GetSize();
                    // Copying happens only with a full portion queued or with the silence marker.
                    // Otherwise copiedLength stays 0 and silence is written.
                    if ((this.audioQueueLength >= this.audioDecoderPortionSize) || (audioQueueLength == 1))
                    {
                        if ((this.audioFrameRateTimer != null) && (!this.audioFrameRateTimer.Enabled))
                        {
                            this.audioFrameRateTimer.Enabled = true;
                        }
                        // The copiedLength != 1 test stops after the one-byte silence frame has been
                        // copied.
                        lock (this.audioQueue)
                        while ((copiedLength < this.audioDecoderPortionSize) && (copiedLength < sampleSize) && (copiedLength != 1))
                        {
                            // If the queue runs dry partway through, copiedLength is reset to 0.
                            // The bytes already copied are then covered by the silence byte and
                            // the sample carries only that byte.
                            if ((this.audioQueueLength <= 0) || (this.audioQueue.Count == 0))
                            {
                                copiedLength = 0;
                                break;
                            }

                            Frame frame = this.audioQueue.Peek();
                            // For example, with a 1000-byte portion and a 2048-byte sample, a
                            // 600-byte head frame is taken whole. The next 800-byte frame then
                            // gives min(800, 1000-600) = 400 bytes.
                            int partLength = Math.Min(frame.length, Math.Min(this.audioDecoderPortionSize, sampleSize) - copiedLength);
                            Marshal.Copy(frame.content, 0, IntPtr.Add(samplePointer, copiedLength), partLength);
                            copiedLength += partLength;
                            if (frame.length > partLength)
                            {
                                // The unsent bytes move to the front of the same array.
                                // frame.length, not content.Length, counts the bytes still to
                                // send.
                                Array.Copy(frame.content, partLength, frame.content, 0, frame.length - partLength);
                                frame.length -= partLength;
                                this.audioQueueLength -= partLength;
                            }
                            else
                            {
                                bool lockTaken = false;
                                try
                                {
                                    // Monitor is reentrant, so taking the lock already held by the
                                    // enclosing lock statement succeeds at once.
                                    Monitor.Enter(this.audioQueue, ref lockTaken);
                                    this.audioQueue.Dequeue();
                                    this.audioQueueLength -= frame.length;
                                }
                                finally
                                {
                                    if (lockTaken)
                                    {
                                        Monitor.Exit(this.audioQueue);
                                    }
                                }
                            }
                        }
                    }
                    if (copiedLength > 0)
                    {
                        mediaSample.SetActualDataLength(copiedLength);
                        this.audioFrameProcessingTotalCount++;

                        // Start time in 100 ns units from the samples already sent. For example,
                        // 8000 samples at 8000 Hz give 10000000, which is 1 s.
                        DsLong time = new DsLong(this.countAudioSamples * 10000000 / this.waveFormatEx.nSamplesPerSec);
                        // The count is kept in samples and converted to 100 ns units; for example
                        // 1000 bytes at 8 bits advance the count by 1000.
                        this.countAudioSamples += copiedLength * 8 / this.waveFormatEx.wBitsPerSample;
                        // The end time is computed the same way after adding this sample's count,
                        // so consecutive samples share their boundaries.
                        mediaSample.SetTime(time, new DsLong(this.countAudioSamples * 10000000 / this.waveFormatEx.nSamplesPerSec));
                        mediaSample.SetSyncPoint(true);
                    }
                    else
                    {
                        // The silence fallback gets no time stamps and does not add to the
                        // processed count.
                        Marshal.Copy(this.silenceContent, 0, samplePointer, this.silenceContent.Length);
                        mediaSample.SetActualDataLength(this.silenceContent.Length);
                    }
                }
                else
                {
                    mediaSample.SetActualDataLength(0);
                }
            }
            catch (Exception e)
            {
                string s = e.Message;
                s += "!";
                mediaSample.SetActualDataLength(0);
            }
            try
            {
                Marshal.ReleaseComObject(mediaSample);
            }
            catch { }

            return 0;
        }

        /// <summary>
        /// Called when the video thread starts. It clears both delivery flags, so output restarts
        /// at a key frame, and resets the statistics. The queues are left as they are.
        /// </summary>
        public int OnVideoThreadCreate()
        {
            this.isFirstIntraFrameSended = this.isFirstFrameSended = false;

            this.videoFrameProcessingTotalCount = this.frameICount = this.framePCount = this.frameBCount = this.frameSCount = this.videoFrameTotalSize
                = this.audioFrameProcessingTotalCount = this.videoFrameReceptTotalCount = this.audioFrameReceptTotalCount = 0;

            this.videoFrameAvgSize = 0;

            this.videoFrameMaxSize = Int32.MinValue;
            this.videoFrameMinSize = Int32.MaxValue;
            this.queueMaxSize = Int32.MinValue;
            beforeVideoFrameProcessingCount = beforeAudioFrameProcessingCount
                = beforeVideoFrameReceptCount = beforeAudioFrameReceptCount = 0;
            this.videoFrameProcessingRate = this.audioFrameProcessingRate = 0;
            this.videoFrameDroppedCount = 0;
            this.audioFrameDroppedCount = 0;
            return 0;
        }

        /// <summary>
        /// Copies the stream parameters from native memory. The rate comes from
        /// streamParameters.videoFrameRate, raised to at least 1. It then empties both queues.
        /// Returns 1 if any step throws, and fields set before the failure keep their new values.
        /// </summary>
        public int SetStreamParams(IntPtr ptrParams, int frameRate)
        {
            int result = 0;
            
            try
            {
                streamParameters = (AudioVideoStreamParameters)Marshal.PtrToStructure(ptrParams, typeof(AudioVideoStreamParameters));
                this.frameRate = Math.Max(streamParameters.videoFrameRate, 1);
                this.videoFrameInterval = 10000000 / this.frameRate;

                // Other format tags keep the silence byte from before.
                if (streamParameters.audioFormatTag == DirectShowConstants.AUDIO_ULAW_FORMATTAG)
                {
                    silenceContent = new byte[1] { DirectShowConstants.silence_ULAW };
                }
                else if (streamParameters.audioFormatTag == DirectShowConstants.AUDIO_ALAW_FORMATTAG)
                {
                    silenceContent = new Byte[1] { DirectShowConstants.silence_ALAW };
                }



                // The new queue gets an initial capacity equal to the frame rate.
                this.videoFrameQueue = new Queue(this.frameRate);

                bool lockTaken = false;
                try
                {
                    Monitor.Enter(this.videoFrameQueue, ref lockTaken);


                    this.videoFrameQueue.Clear();

                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(this.videoFrameQueue);
                    }
                }

                bool lockTaken2 = false;
                try
                {
                    Monitor.Enter(this.audioQueue, ref lockTaken2);


                    this.audioQueue.Clear();
                    this.audioQueueLength = 0;

                }
                finally
                {
                    if (lockTaken2)
                    {
                        Monitor.Exit(this.audioQueue);
                    }
                }
            }
            catch
            {
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// Transfer memory copy block from framePtr to byte[] frame 
        /// </summary>
        /// <param name="framePtr">Stream data pointer</param>
        /// <param name="frameSize">Data size</param>
        /// <param name="frameType">Frame type</param>
        /// <returns>success=0; error=1</returns>
        public int SendFrame(IntPtr framePtr, int frameSize, char frameType)
        {
	// An empty frame is ignored and reported as success.
	if (frameSize == 0)
		return 0;

            byte[] frame = new byte[frameSize];

            try
            {
                Marshal.Copy(framePtr, frame, 0, frameSize);
            }
            catch
            {
                // Returns 1 if the native memory cannot be read.
                return 1;
            }

            try
            {
                switch (frameType)
                {
                    case 'B':
                    case 'S':
                    case 'I':
                    case 'P':
                        bool lockTaken = false;
                        try
                        {
                            Monitor.Enter(this.videoFrameQueue, ref lockTaken);
                            if ((videoFrameQueue.Count + 1) > 10)
                            {
                                videoFrameQueue.Dequeue();
                                this.videoFrameDroppedCount++;

                                while (this.videoFrameQueue.Count > 0)
                                {
                                    Frame drFrame = (Frame)this.videoFrameQueue.Peek();
                                    if (drFrame.type == "I") break;
                                    this.videoFrameQueue.Dequeue();


                                    this.videoFrameDroppedCount++;
                                    
                                }
                                // Makes FillVideoBuffer discard non-I frames again after the
                                // overflow cut.
                                isFirstFrameSended = false;
                            }


                            videoFrameQueue.Enqueue(new Frame(frame, frameType.ToString()));
                            this.videoFrameReceptTotalCount++;

                            if ((this.videoFrameRateTimer != null) && (!this.videoFrameRateTimer.Enabled))
                            {
                                this.videoFrameRateTimer.Enabled = true;
                            }
                        }
                        finally
                        {
                            if (lockTaken)
                            {
                                Monitor.Exit(this.videoFrameQueue);
                            }
                        }
                        // Read after the lock is released.
                        this.queueMaxSize = Math.Max(this.queueMaxSize, videoFrameQueue.Count);
                        // Stall check: the iteration counter rises each time the drop count has
                        // grown while FillVideoBuffer processed nothing new. On the 16th such time
                        // the exception is thrown. By then the frame is already queued. Any
                        // progress resets the counter.
                        if ((this.control_videoFrameDroppedCount < this.videoFrameDroppedCount))
                        {
                            this.control_videoFrameDroppedCount = this.videoFrameDroppedCount;
                            if (this.control_videoFrameProcessingTotalCount == this.videoFrameProcessingTotalCount)
                            {
                                this.control_videoFrameControlIteration++;
                                if (this.control_videoFrameControlIteration > 15)
                                {
                                   this.control_videoFrameControlIteration = 0;
                                    throw new NextFilterParaliticIleusException();
                                }
                            }
                            else
                            {
                                this.control_videoFrameProcessingTotalCount = this.videoFrameProcessingTotalCount;
                                this.control_videoFrameControlIteration = 0;
                            }
                        }
                        break;
                    case 'A':
                        {
                            
                            
                            // Audio is handled only after GetAudioMediaType has set the sample
                            // width. Before that, audio frames are discarded and 0 is returned.
                            if (waveFormatEx.wBitsPerSample > 0)
                            {
                                // For example, 8000 Hz, 8 bits and 320-byte frames give 25
                                // portions per second, which is 400000 ticks.
                                if (audioFrameInterval == 0)
                                {
                                    audioDecoderPortionSize = frameSize;
                                    int audioFrameCount = waveFormatEx.nSamplesPerSec * waveFormatEx.wBitsPerSample / 8 / audioDecoderPortionSize;
                                    audioFrameInterval = 10000000 / audioFrameCount;
                                }
                                
                                bool lockTaken1 = false;
                                try
                                {
                                    Monitor.Enter(this.audioQueue, ref lockTaken1);
                                    // The cap is one second of audio bytes, 8000 at 8000 Hz and 8
                                    // bits. Only the oldest single frame is removed per call.
                                    if ((audioQueueLength + frameSize) > (waveFormatEx.nSamplesPerSec * waveFormatEx.wBitsPerSample / 8))
                                    {
                                        Frame fr = this.audioQueue.Dequeue();
                                        this.audioQueueLength -= fr.length;
                                        this.audioFrameDroppedCount++;
                                    }



                                    audioQueue.Enqueue(new Frame(frame, frameType.ToString()));
                                    this.audioQueueLength += frame.Length;
                                    this.audioFrameReceptTotalCount++;
                                    
                                    this.audioFrameSize = frameSize;
                                    if ((this.audioFrameRateTimer != null) && (!this.audioFrameRateTimer.Enabled))
                                    {
                                        this.audioFrameRateTimer.Enabled = true;
                                    }
                                }
                                finally
                                {
                                    if (lockTaken1)
                                    {
                                        Monitor.Exit(this.audioQueue);
                                    }
                                }
                            }
                            break;
                        }
                }
            }
            catch (NextFilterParaliticIleusException e)
            {
                // The stall exception reaches the caller. Any other exception is swallowed and the
                // method returns 0.
                throw e;
            }
            catch (Exception e)
            {
                string s = e.Message;
                s += "!";
            }
            return 0;
        }

        /// <summary>
        /// Empties both queues under their own locks and zeroes the audio byte total. Counters and
        /// flags are left as they are.
        /// </summary>
        public int ClearBuffer()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this.videoFrameQueue, ref lockTaken);


                this.videoFrameQueue.Clear();

            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this.videoFrameQueue);
                }
            }

            bool lockTaken2 = false;
            try
            {
                Monitor.Enter(this.audioQueue, ref lockTaken2);


                this.audioQueue.Clear();
                this.audioQueueLength = 0;

            }
            finally
            {
                if (lockTaken2)
                {
                    Monitor.Exit(this.audioQueue);
                }
            }
            return 0;
        }

        public int Shutdown()
        {



            return 0;
        }

        /// <summary>
        /// Each call allocates a new normal GCHandle, which keeps this object alive until it is
        /// freed. GCHandle.FromIntPtr turns the pointer back into the object.
        /// </summary>
        public IntPtr GetSelfRef()
        {
            GCHandle gcHandle = GCHandle.Alloc(this);
            return GCHandle.ToIntPtr(gcHandle);
        }

        public int Notify(IntPtr ptrSender, IntPtr ptrQuality)
        {



            Quality q = (Quality)Marshal.PtrToStructure(ptrQuality, typeof(Quality));
            // Returns E_NOTIMPL. The Quality structure is read but has no effect.
            return unchecked((int)0x80004001);
        }

        #region Event Handle

        /// <summary>
        /// Smoothed rate: the first nonzero value takes the raw delta, and later ticks average the
        /// old rate with the new delta. For example, 20 and 24 give 22. A rate that falls to 0
        /// restarts from the raw delta.
        /// </summary>
        private void audioFrameRateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                long  delta = this.audioFrameProcessingTotalCount - beforeAudioFrameProcessingCount;
                this.audioFrameProcessingRate = (int) ((this.audioFrameProcessingRate == 0) ? (delta) : ((this.audioFrameProcessingRate + delta) / 2));
                this.beforeAudioFrameProcessingCount = this.audioFrameProcessingTotalCount;

                delta = this.audioFrameReceptTotalCount - beforeAudioFrameReceptCount;
                this.audioFrameReceptRate = (int)((this.audioFrameReceptRate == 0) ? (delta) : ((this.audioFrameReceptRate + delta) / 2));
                this.beforeAudioFrameReceptCount = this.audioFrameReceptTotalCount;
            }
            catch (Exception ex)
            {
                string s = ex.Message;
                s += "!";
            }
        }

        /// <summary>
        /// Same smoothing for video, once for the processed count and once for the received count.
        /// </summary>
        private void videoFrameRateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                long delta = this.videoFrameProcessingTotalCount - beforeVideoFrameProcessingCount;
                this.videoFrameProcessingRate = (int)((this.videoFrameProcessingRate == 0) ? (delta) : ((this.videoFrameProcessingRate + delta) / 2));
                this.beforeVideoFrameProcessingCount = this.videoFrameProcessingTotalCount;
                

                delta = this.videoFrameReceptTotalCount - beforeVideoFrameReceptCount;
                this.videoFrameReceptRate = (int)((this.videoFrameReceptRate == 0) ? (delta) : ((this.videoFrameReceptRate + delta) / 2));
                this.beforeVideoFrameReceptCount = this.videoFrameReceptTotalCount;
            }
            catch (Exception ex)
            {
                string s = ex.Message;
                s += "!";
            }
        }

        #endregion

        /// <summary>
        /// Stops and detaches both timers and sets them to null, so the null checks elsewhere skip
        /// timer work afterwards. Then it empties both queues. Any exception while clearing is
        /// swallowed.
        /// </summary>
        public void Dispose()
        {
            if (this.videoFrameRateTimer != null)
            {
                this.videoFrameRateTimer.Stop();
                this.videoFrameRateTimer.Elapsed -= new System.Timers.ElapsedEventHandler(this.videoFrameRateTimer_Elapsed);
                this.videoFrameRateTimer = null;
            }
            if (this.audioFrameRateTimer != null)
            {
                this.audioFrameRateTimer.Stop();
                this.audioFrameRateTimer.Elapsed -= new System.Timers.ElapsedEventHandler(this.audioFrameRateTimer_Elapsed);
                this.audioFrameRateTimer = null;
            }
            try
            {
                if (this.videoFrameQueue.Count > 0)
                {
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(this.videoFrameQueue, ref lockTaken);


                        this.videoFrameQueue.Clear();

                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(this.videoFrameQueue);
                        }
                    }
                    
                }

                if (this.audioQueue.Count > 0)
                {
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(this.audioQueue, ref lockTaken);


                        this.audioQueue.Clear();
                        this.audioQueueLength = 0;

                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(this.audioQueue);
                        }
                    }
                }



            }
            catch
            {
            }
        }
    }
}
