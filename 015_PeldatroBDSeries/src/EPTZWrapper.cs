/*
 * Turns a camera's compressed fisheye video into dewarped 32-bit frames on a background thread and
 * hands them to FrameDecoded subscribers. InitializeObject stores the camera parameters and
 * creates the native fisheye object. Setting EPTZActive to true while EPTZSwitched is set then
 * configures that object, builds the decoder and starts the decode thread. AddFrameToQueue feeds
 * cloned frames into a bounded queue that the thread drains; when the queue grows past capacity,
 * the thread drops the oldest frames and resynchronises on an I-frame. Pan, tilt and zoom are read
 * on every dewarp, so a change applies to the next frame, and ClearEPTZFields stops the thread and
 * releases the native object, decoder and queued frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VideoSource;
using Peldatro.Camera;
using Peldatro.CameraStream;
using Peldatro.FFmpegWrapper;
using static Peldatro.FFmpegWrapper.FFmpeg52;
using Peldatro.Player;
using Peldatro.AVIWrapper;
using static Peldatro.AVIWrapper.Avi;
using Peldatro.DirectDraw;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Drawing;

namespace Peldatro.BDSeries
{
    public class EPTZWrapper
    {

        public delegate void FrameDecodedHandler(BaseFrame streamFrame);
        private FrameDecodedHandler frameDecoded;
        public event FrameDecodedHandler FrameDecoded
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                // Removing before adding stops a handler from being subscribed twice, so
                // subscribing again still delivers each frame to it once.
                frameDecoded -= value;
                frameDecoded += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                frameDecoded -= value;
            }
        }
        protected virtual void OnFrameDecoded(BaseFrame streamFrame)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot cause a null invocation.
            var handler = frameDecoded;
            if (handler != null)
                handler(streamFrame);
        }

        private float zoom = 1;
        public float Zoom
        {
            set
            {
                zoom = value;
            }
            get
            {
                return zoom;
            }

        }

        private int pan;
        public int Pan
        {
            set
            {
                pan = value;
            }
            get
            {
                return pan;
            }
        }

        private int tilt;
        public int Tilt 
        {
            set
            {
                tilt = value;
            }
            get
            {
                return tilt;
            }
        }

        private bool ePTZSUserSwitched;
        public bool EPTZSUserSwitched 
        {
            get
            {
                return ePTZSUserSwitched;
            }
            set
            {
                ePTZSUserSwitched = value;
            }
        }

        private bool ePTZSwitched;
        public bool EPTZSwitched
        {
            get
            {
                return ePTZSwitched;
            }
            set
            {
                ePTZSwitched = value;
            }
        }

        private bool ePTZActive;
        public bool EPTZActive
        {
            get
            {
                return ePTZActive;
            }
            set
            {
                // Only a change of value does anything, so assigning true twice does not run setup
                // twice. Decoding starts only if EPTZSwitched is already true at the moment of
                // activation.
                if (ePTZActive == value) return;
                ePTZActive = value;


                if ((ePTZSwitched) && (ePTZActive))
                    StartTransformation();
            }
        }

        /// <summary>
        /// The step is applied only when the resulting zoom lies strictly between 1 and 3: from
        /// 2.5, a step of +0.4 gives 2.9 and is applied, while +0.5 gives 3 and is ignored.
        /// </summary>
        public void ChangeZoomParameters(float ZoomParametrs)
        {
            if ((zoom + ZoomParametrs > 1) & (zoom + ZoomParametrs < 3))
            {
                // The limit is computed from the zoom before this change, e.g. zoom 2 gives -60;
                // tilt only moves between the limit and 0 below, so a tilt beyond it is clamped.
                tiltLimit = -((int)((zoom-1) * 10)+50);
                if (tilt < tiltLimit)
                    tilt = tiltLimit;

                zoom = zoom + ZoomParametrs;
            }
        }

        public void SetHomePosition()
        {
            tilt = 0;
            pan = 0;
        }

        /// <summary>
        /// Pan has no bounds. Tilt moves only when the result stays within tiltLimit..0: with limit
        /// -50 and tilt -45, a step of -10 is ignored but -5 gives -50. Any other direction changes
        /// nothing.
        /// </summary>
        public void ChangePanTiltParameters(int rotate_value, EPTZFunction direction)
        {
            if (direction == EPTZFunction.Pan)
                pan = pan + rotate_value;

            if (direction == EPTZFunction.Tilt)
                if ((tilt+rotate_value>= tiltLimit) & (tilt + rotate_value <= 0))
                    tilt = tilt + rotate_value;
        }

        /// <summary>
        /// Static, so native object creation is serialised across all instances.
        /// </summary>
        public static object initEPTZLock = new object();
        /// <summary>
        /// InitializeObject must run first, because this reads the handle, resolution, connection
        /// and stream info that it stores. A thread is started only when none exists;
        /// ClearEPTZFields nulls it, so a later activation creates a fresh one.
        /// </summary>
        private void StartTransformation()
        {

            SetParameters(dll_ptz_handle, CamResolution.Width, CamResolution.Height, CamResolution.Width / 2, CamResolution.Height / 2, 2010, 477, 1, 0, ref bihInImage);
            // The success flag doubles as OriginalSize. When the fisheye parameters were set, the
            // decoder keeps the camera's full resolution for dewarping; otherwise it scales
            // straight to the player's size.
            CreateVideoDecoder(CamResolution, conString, StreamInfo, isSetParametrsSuccsess);
            // Reads the decoder's output size, so it must come after CreateVideoDecoder.
            InitializationImageOptions();

            if (decodeVideoThread == null)
            {
                this.decodeVideoThread = new Thread(this.DecodeAndDewarpFrame);
                this.decodeVideoThread.Name = string.Format(@"Поток декодирования и деварпирования видеофреймов устройства {0} канал {1}",
                    this.conString.HttpHost, this.conString.channel);
                this.decodeVideoThread.Start();
            }
        }

        /// <summary>
        /// A failure to create the native object is published rather than thrown, and the handle
        /// keeps its previous value (-1 on a new instance).
        /// </summary>
        public void InitializeObject(VideoResolution videoResolution, ConString conString, StreamInfo streamInfo)
        {
            this.CamResolution = videoResolution;
            this.conString = conString;
            this.StreamInfo = streamInfo;

            try
            {
                lock (initEPTZLock)
                {
                    dll_ptz_handle = GlobalMembersFisheyedll.Fisheye_NewObj();                    
                }
            }
            catch (Exception exp)
            {
                ExceptionManager.Publish(new FisheyeInitializationException(conString, exp));
            }
        }

        protected System.Exception lastException;
        /// <summary>
        /// Runs until ClearEPTZFields sets isGeneralStop. Each pass takes one frame, decodes it,
        /// dewarps or copies it, raises FrameDecoded and then disposes the frame in finally, so
        /// handlers must copy anything they keep before returning.
        /// </summary>
        private void DecodeAndDewarpFrame() 
        {
            IntPtr framePtr;  
            int frameSize = 0; 

            isGeneralStop = false;

            BaseFrame streamFrame = null;
            try
            {
                while (!isGeneralStop)
                {
                    try
                    {
                        // An empty size means no player is registered. Frames then stay queued and
                        // the loop idles, since there is no target size to render to.
                        Size outImageSize = GetLastControllSize();
                        lock (this.frameQueueLock)
                        {
                            // With a capacity of 50 and 57 queued frames, this asks for 7
                            // removals. The keyframe flag is cleared because dropped frames break
                            // the reference chain, so decoding waits for the next I-frame.
                            int countFramesToRemove = CountFramesToRemove();
                            if (countFramesToRemove > 0)
                            {
                                keyFrameAlreadyRecived = false;
                                RemoveFrames(countFramesToRemove);
                            }
                            if ((!outImageSize.IsEmpty) && (frameQueue.Count > 0))
                            {
                                streamFrame = frameQueue.Dequeue();
                            }
                        }
                        
                        if (streamFrame == null)
                        {
                            Thread.Sleep(10);
                            continue;
                        }
                        
                        // Frames of unknown type skip decoding and are passed to handlers
                        // unchanged.
                        if (streamFrame.Type != FrameType.ftUnknown)
                        {
                            if ((streamFrame != null) && (streamFrame.Type == FrameType.BadFrame))
                            {
                                // A bad frame resets the decoder and is not passed on; the finally
                                // block still disposes it.
                                lock (this.videoDecoderLock)
                                {
                                    if (this.videoDecoder != null)
                                        this.videoDecoder.Reset();
                                }
                                keyFrameAlreadyRecived = false; // Сброс keyFrameAlreadyRecived - устраняет "долгий инит камеры" в момент обогрева
                                continue;
                            }

                            // Until an I-frame arrives, other frames are dropped because the
                            // decoder has no picture to apply them to.
                            if (!keyFrameAlreadyRecived && (streamFrame.Type != FrameType.ftIFrame) && (streamFrame.Type != FrameType.BadFrame))
                                continue;
                            keyFrameAlreadyRecived = true;
                        
                            framePtr = IntPtr.Zero;
                            lock (this.videoDecoderLock)
                            {
                                lock (streamFrame)
                                {
                                    // An empty payload is treated like a failed decode, and the
                                    // frame is skipped.
                                    if (this.videoDecoder != null)
                                        framePtr = (streamFrame.Content.Length == 0) ? IntPtr.Zero : this.videoDecoder.DecodeFrameToPtr(streamFrame.Content, streamFrame.Content.Length, (streamFrame.Type == FrameType.ftIFrame), out frameSize);
                                }
                                if(framePtr == IntPtr.Zero)
                                    continue;
                            }
                            if (isSetParametrsSuccsess)
                            {
                                // Writes the dewarped picture into a new native buffer on the
                                // frame, replacing its compressed content.
                                Dewarp_FishEyeImage(ref streamFrame, framePtr, (outImageSize).Sum(1));
                            }
                            else
                            {
                                // Without fisheye parameters, the frame's native buffer is
                                // released and the decoded picture is copied unchanged into a
                                // managed array.
                                Marshal.FreeHGlobal(streamFrame.ContentPtr);
                                streamFrame.Content = new byte[frameSize];
                                Marshal.Copy(framePtr, streamFrame.Content, 0, frameSize);
                                streamFrame.Length = frameSize;
                            }
                            // The dewarp path adds one pixel to the row width: for a 640-pixel
                            // target the stride is 641 × 4 = 2564 bytes, otherwise 2560.
                            streamFrame.Stride = (outImageSize.Width + (isSetParametrsSuccsess ? 1 : 0)) * 4;
                            streamFrame.VideoFormat = VideoSource.StreamFormat.Decode;
                        }
                        OnFrameDecoded(streamFrame);
                    }
                    catch (ThreadAbortException) { }
                    catch (Exception exp)
                    {
                        // Reporting is throttled. A new exception type is published at once; a
                        // repeat of the last type is published only when more than a minute has
                        // passed since the last report.
                        if ((this.lastException == null) || (this.lastException.GetType() != exp.GetType()) ||
                            (DateTime.Now - this.lastExceptionTime).TotalMinutes > 1)
                        {
                            this.lastExceptionTime = DateTime.Now;
                            this.lastException = exp;
                            Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new DecodeAndDewarpFrameException(this.conString, exp));
                        }
                    }
                    finally
                    {
                        if (streamFrame != null)
                        {
                            try
                            {
                                streamFrame.Dispose();
                            }
                            catch { }
                            streamFrame = null;
                        }
                    }
                }
            }
            catch (ThreadAbortException) { }
        }

        /// <summary>
        /// Returns false and keeps nothing unless both EPTZSwitched and EPTZActive are true. The
        /// queue holds a clone, so the caller keeps ownership of the frame it passed in.
        /// </summary>
        public bool AddFrameToQueue(BaseFrame frame)
        {
            if ((!ePTZSwitched)||(!ePTZActive))
            {
                return false;
            }

            BaseFrame incomeFrame = ((BaseFrame)frame.Clone());
            lock (this.frameQueueLock)
            {
                frameQueue.Enqueue(incomeFrame);
            }
            return true;

        }

        private int incomingQueueCapacity = 50;
        /// <summary>
        /// Returns how many frames exceed incomingQueueCapacity, or 0 when the queue is at or under
        /// it. Monitor locks are re-entrant, so this can be called while frameQueueLock is already
        /// held.
        /// </summary>
        private int CountFramesToRemove()
        {
            int incomingQueueExcess = 0;
            lock (this.frameQueueLock)
            {
                incomingQueueExcess = this.frameQueue.Count - this.incomingQueueCapacity;
            }
            if (incomingQueueExcess <= 0)
            {
                return 0;
            }
            else
            {
                return incomingQueueExcess;
            }
        }

        /// <summary>
        /// Rebuilds the queue under the lock. The oldest countRemove frames go to a discard queue,
        /// then further frames are discarded until an I-frame is at the head; that I-frame and
        /// everything after it are moved back. The first BadFrame met is put back at the head
        /// instead and not counted, so the loop still sees it and resets the decoder. Example: 55
        /// frames, remove 5, frames 6–8 P-frames, 9 an I-frame: frames 1–8 are discarded and 9–55
        /// stay.
        /// </summary>
        private void RemoveFrames(int countRemove = 1)
        {
            try
            {
                if (countRemove <= 0)
                {
                    return;
                }
                Queue<BaseFrame> frameQueueHinted = new Queue<BaseFrame>(countRemove);

                lock (this.frameQueueLock)
                {
                    Queue<BaseFrame> frameQueueTemp = new Queue<BaseFrame>(this.frameQueue);
                    this.frameQueue.Clear();
                    BaseFrame frame = null;
                    bool isKeyframeRestored = false;
                    do
                    {
                        if (countRemove > 0)
                        {
                            frame = frameQueueTemp.Dequeue();
                            countRemove--;
                        }
                        else
                        {
                            frame = frameQueueTemp.Peek();
                            if (frame.Type == Peldatro.CameraStream.FrameType.ftIFrame)
                                break;
                            frameQueueTemp.Dequeue();
                        }
                        if ((!isKeyframeRestored) && frame.Type == Peldatro.CameraStream.FrameType.BadFrame)
                        {
                            frameQueue.Enqueue(frame);
                            countRemove++;
                            isKeyframeRestored = true;
                            continue;
                        }
                        frameQueueHinted.Enqueue(frame);
                    } while (frameQueueTemp.Count != 0);
                    // надо перенести оставшиеся кадры из старой очереди в новую
                    while (frameQueueTemp.Count != 0)
                    {
                        BaseFrame qFrame = frameQueueTemp.Dequeue();
                        frameQueue.Enqueue(qFrame);
                    }
                }
                // Disposal runs on the thread pool after the lock is released, so the decode loop
                // is not held up by it.
                DestroyFramesAsync(frameQueueHinted);
            }
            catch (System.Threading.ThreadAbortException tae) { throw tae; }
            catch (Exception exp)
            {
                // Other failures are wrapped here; the decode loop catches and publishes them.
                throw new InputVideoQueueClearException(exp);
            }
        }

        /// <summary>
        /// Очищает буфер фреймов на отдельном потоке.
        /// Изменения, произведённые во внешней очереди фреймов, надо производить до этого метода, 
        /// иначе изменения произведённые в методы после, не будут действовать.
        /// </summary>
        /// <param name="frameQueueSource"></param>
        private void DestroyFramesAsync(Queue<BaseFrame> frameQueueSource)
        {
            // Exceptions inside the work item are published because an unhandled exception on a
            // pool thread would end the process.
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    DestroyFrames(frameQueueSource);
                }
                catch (Exception exp)
                {
                    Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(exp);
                }
            });
        }

        /// <summary>
        /// Очищает буфер фреймов.
        /// </summary>
        /// <param name="frameQueueSource"></param>
        private void DestroyFrames(Queue<BaseFrame> frameQueueSource)
        {
            // A null queue is ignored. A Dispose failure on one frame is swallowed so that the
            // remaining frames are still released.
            if (frameQueueSource == null)
            {
                return;
            }
            while (frameQueueSource.Count != 0)
            {
                BaseFrame frame = frameQueueSource.Dequeue();
                try
                {
                    if (frame != null)
                        frame.Dispose();
                }
                catch { }
            }
        }


       
        /// <summary>
        /// The thread is stopped first so it no longer touches the native object or decoder; then
        /// the native handle, queued frames and decoder are released. Each step publishes its own
        /// failure and continues.
        /// </summary>
        public void ClearEPTZFields()
        {
            this.isGeneralStop = true;
            this.isSetParametrsSuccsess = false;
            try
            {
                if (this.decodeVideoThread != null)
                {
                    // Gives the thread 200 ms to finish its current pass before aborting it.
                    if (!this.decodeVideoThread.Join(200))
                        this.decodeVideoThread.Abort();
                }
            }
            catch (Exception exp)
            {
                ExceptionManager.Publish(new EPTZWrapperDisposeException(conString, exp));
            }
            finally
            {
                this.decodeVideoThread = null;
            }

            try
            {
                if (this.dll_ptz_handle != -1)
                {
                    GlobalMembersFisheyedll.Fisheye_Free(dll_ptz_handle);
                }
            }
            catch (Exception exp)
            {
                ExceptionManager.Publish(new EPTZWrapperDisposeException(this.conString, exp));
            }
            finally
            {
                // The handle is reset even when freeing fails, so a later call never frees it
                // again. InitializeObject must run again before the next activation has a native
                // object.
                dll_ptz_handle = -1;   
            }

            try
            {
                lock (this.frameQueueLock)
                {
                    DestroyFrames(frameQueue);        
                }
            }
            catch (Exception exp)
            {
                ExceptionManager.Publish(new EPTZWrapperDisposeException(conString, exp));
            }
            try
            {
                if (this.videoDecoder != null)
                {
                    this.videoDecoder.Dispose();
                    this.videoDecoder = null;
                }
            }
            catch (Exception exp)
            {
                ExceptionManager.Publish(new EPTZWrapperDisposeException(conString, exp));
            }
            keyFrameAlreadyRecived = false;
            // Sets the field rather than the property, so no transformation starts; EPTZSwitched
            // keeps its value.
            this.ePTZActive = false;
            
        }

        /// <summary>
        /// Records in isSetParametrsSuccsess whether the native call succeeded. That flag chooses
        /// between dewarping and plain copying in the decode loop, and sets decoder sizing in
        /// StartTransformation.
        /// </summary>
        public void SetParameters(int dll_ptz_handle, int view_width, int view_height, int coordinateOfCanter_x, int coordinateOfCanter_y, int diameter, int focalLength, int projection, int rotation,ref BITMAPINFOHEADER bitmapHeaderInImage)
        {
            try
            {
                GlobalMembersFisheyedll.Fisheye_SetParameters(dll_ptz_handle, view_width, view_height, coordinateOfCanter_x, coordinateOfCanter_y, diameter, focalLength, projection, rotation, ref bitmapHeaderInImage);
                isSetParametrsSuccsess = true;
            }
            catch(Exception exp)
            {
                isSetParametrsSuccsess = false;
                ExceptionManager.Publish(new SetFishEyeParametrsException(conString, exp));
            }
        }

        /// <summary>
        /// Frees the frame's previous native buffer and allocates a 32-bit target of width × height
        /// × 4 bytes (640 × 480 gives 1,228,800). The native routine dewarps into it using the
        /// current pan, tilt and zoom, and the frame length is taken from the output header that
        /// the call fills.
        /// </summary>
        private void Dewarp_FishEyeImage(ref BaseFrame frame,IntPtr frameDecoded, Size outImgSize)
        {
            try
            {
                int newImageSize = outImgSize.Width * outImgSize.Height * 4;
                Marshal.FreeHGlobal(frame.ContentPtr);
                frame.ContentPtr = Marshal.AllocHGlobal(newImageSize);

                GlobalMembersFisheyedll.Fisheye_Dewarp(dll_ptz_handle, pan, tilt, zoom, ref bihInImage, frameDecoded, ref bihOutImage, frame.ContentPtr, outImgSize.Width, outImgSize.Height);
                frame.Length = bihOutImage.biSizeImage;
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception exp)
            {
                // The wrapped exception records the size and view values in use when the failure
                // happened.
                throw new SetDewarpFishEyeImageException(outImgSize.Width, outImgSize.Height, this.pan, this.tilt, this.zoom, exp);
            }

        }

        /// <summary>
        /// Its starting capacity matches incomingQueueCapacity; every access goes through
        /// frameQueueLock.
        /// </summary>
        private Queue<BaseFrame> frameQueue = new Queue<BaseFrame>(50);

        /// <summary>
        /// -1 marks that no native fisheye object is held.
        /// </summary>
        private int dll_ptz_handle = -1;

        /// <summary>
        /// A zero width or height, or a codec ID of 0 for the stream format, throws. An existing
        /// decoder is disposed and replaced under videoDecoderLock, so the decode loop never sees
        /// one half-built.
        /// </summary>
        private void CreateVideoDecoder(VideoResolution videoResolution, ConString conString, StreamInfo streamInfo, bool OriginalSize)
        {
            if ((videoResolution.Width == 0) || (videoResolution.Height == 0))
            {
                throw new CameraParamsReceptionException(conString, "video resolution", "");
            }

            CodecID mediaSubType = streamInfo.VideoFormat.ToFFmpeg52CodecID();
            if (mediaSubType == 0)
            {
                throw new MediaFormatNotSupportedException(streamInfo.VideoFormat.ToString());
            }

            lock (this.videoDecoderLock)
            {
                if (videoDecoder != null)
                    videoDecoder.Dispose();
                videoDecoder = new VideoDecoder(
                                    mediaSubType,
                                    videoResolution.Width,
                                    videoResolution.Height,
                                    RGBDirect3DDisplay.GetDisplayPixelFormat(),
                                    streamInfo.VideoCodecExtraData);

                DecoderInitSwsScaleCall(OriginalSize);
            }
        }

        /// <summary>
        /// The scaler converts from the camera resolution to either that same size or the latest
        /// player size. The keyframe flag is cleared because the rebuilt decoder needs a fresh
        /// I-frame.
        /// </summary>
        private void DecoderInitSwsScaleCall(bool OriginalSize)
        {
            Size srcSize = new Size(CamResolution.Width, CamResolution.Height);
            Size dstSize = (OriginalSize)? new Size(CamResolution.Width, CamResolution.Height) : GetLastControllSize();
            videoDecoder.InitSwsScale(Point.Empty, srcSize, dstSize.Width, dstSize.Height, videoDecoder.DstPixelFormat, false);
            keyFrameAlreadyRecived = false;
        }

        /// <summary>
        /// Returns the size in the dictionary's last entry. An empty dictionary yields the default
        /// pair, whose size is empty, and any exception while enumerating also returns an empty
        /// size.
        /// </summary>
        private Size GetLastControllSize()
        {
            try
            {
                KeyValuePair<IAMPlayer, System.Drawing.Size> pair = playerSizeList.LastOrDefault();
                return pair.Value;
            }
            catch { return new Size(); }
        }

        /// <summary>
        /// Describes the decoder's output to the native dewarp call as a single-plane 32-bit bitmap
        /// of the decoder's destination size. The output header starts empty, and the native call
        /// fills it.
        /// </summary>
        private void InitializationImageOptions()
        {
            bihInImage = new BITMAPINFOHEADER();
            bihInImage.biSize = System.Runtime.InteropServices.Marshal.SizeOf(bihInImage);
            bihInImage.biPlanes = 1;
            bihInImage.biBitCount = 32;
            bihInImage.biWidth = videoDecoder.DstWidth;
            bihInImage.biHeight = videoDecoder.DstHeight;
            bihOutImage = new BITMAPINFOHEADER();
        }

        private Thread decodeVideoThread;
        private bool isGeneralStop;
        /// <summary>
        /// Maps each player to its drawing size. Other code fills it, and the decode loop reads it
        /// on every pass.
        /// </summary>
        public System.Collections.Generic.Dictionary<IAMPlayer, System.Drawing.Size> playerSizeList = new Dictionary<IAMPlayer, System.Drawing.Size>();
        private BITMAPINFOHEADER bihInImage; //вход видеофреймов в функцию деварпа
        private BITMAPINFOHEADER bihOutImage; // выход из функции деварпа. Используется только локально

        /// <summary>
        /// False whenever the decoder needs an I-frame before it can decode. It is cleared on bad
        /// frames, queue trimming, decoder rebuild and teardown.
        /// </summary>
        private bool keyFrameAlreadyRecived;

        private VideoDecoder videoDecoder;
        private ConString conString;
        private StreamInfo StreamInfo;
        private VideoResolution CamResolution;
        private object frameQueueLock = new System.Object();
        private object videoDecoderLock = new System.Object();
        protected DateTime lastExceptionTime = DateTime.MinValue;

        private bool isSetParametrsSuccsess = false;

        /// <summary>
        /// Starts at -50, which is what the zoom formula gives at zoom 1; ChangeZoomParameters
        /// updates it.
        /// </summary>
        private int tiltLimit = -50;
    }
}
