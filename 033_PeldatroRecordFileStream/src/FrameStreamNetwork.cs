/*
 * Base for frame streams whose source file is remote. A subclass downloads the file into a local
 * temp copy (BeginLoad), while this class opens an ordinary frame stream over that copy and
 * forwards all format, timing and frame queries to it, returning defaults while none exists.
 * tmpFileLoadingEvent is the shared signal: it is reset while a download runs and set by
 * OnLoadComplete. Open, the frame-read retries and Dispose wait on it. Open starts the load and
 * then keeps trying to create and open the inner stream until it succeeds or initialOpenTimeout
 * seconds pass. Dispose cancels the download, disposes the inner stream, waits for the loader and
 * deletes the temp copy.
 */
namespace Peldatro.RecordFileStream
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using Peldatro.ApplicationEnviroment;
    using Peldatro.CameraStream;
    using log4net;
    using Microsoft.ApplicationBlocks.ExceptionManagement;
    using VideoSource;
    
    
    public delegate void LoadCompleteDelegate(FrameStream sndr, LoadCompleteEventArgs e);
    
    public abstract class FrameStreamNetwork : FrameStream
    {        
        private static readonly ILog log = LogManager.GetLogger(typeof(FrameStreamNetwork));

        /// <summary>
        /// Created over the temp copy by CreateInternalFrameStream, and null until Open succeeds.
        /// Every forwarding member checks it for null first.
        /// </summary>
        protected FrameStream internalFrameStream;
        
        /// <summary>
        /// Path of the local copy. An empty value means none exists yet. The loader sets it, and
        /// Dispose clears it after deleting the file.
        /// </summary>
        protected String tmpFileName = "";
        
        /// <summary>
        /// It starts set, meaning no download is running. BeginLoad resets it and OnLoadComplete
        /// sets it.
        /// </summary>
        protected ManualResetEventSlim tmpFileLoadingEvent = new ManualResetEventSlim(true);
        
        /// <summary>
        /// Milliseconds. Used as the HTTP read timeout, and Dispose waits this long plus 1000 ms
        /// for the loader.
        /// </summary>
        protected int downloadFileTimeout = 60000;
        
        /// <summary>
        /// Milliseconds each frame-read retry waits for more data to be downloaded.
        /// </summary>
        protected int nativeStreamSwapTimeout = 3000;
        
        /// <summary>
        /// Seconds that Open keeps retrying to open the inner stream.
        /// </summary>
        protected int initialOpenTimeout = 60;

        protected String fileFullName = "";

        /// <summary>
        /// Non-null only while a download runs. Dispose cancels it.
        /// </summary>
        protected CancellationTokenSource loadFileTokenSource;

        /// <summary>
        /// Reported as TotalBytes. It is 0 until a response length is known.
        /// </summary>
        protected long fileLength = 0;
        
        /// <summary>
        /// When true, Open waits for the whole download. When false, Open reads the partial copy
        /// while it grows.
        /// </summary>
        public bool IsHalfLoadingDisabled { get; set; }

        /// <summary>
        /// Set only by OnLoadComplete, and only when every expected byte arrived.
        /// </summary>
        public bool IsLoaded { get; protected set; }
    
    
        public FrameStreamNetwork(string fileName) : 
                this(fileName, System.DateTime.MinValue)
        {
        }
        
        public event LoadCompleteDelegate LoadComplete;

        /// <summary>
        /// deviceName is the file name without its extension. For example, "rec/cam1.mp4" gives
        /// "cam1". GetFrame and GetNextFrame stamp it on each returned frame.
        /// </summary>
        public FrameStreamNetwork(String fileName, System.DateTime fileRegistrationTime)
        {
            this.firstFrameTime = fileRegistrationTime;
            this.fileFullName = fileName;
            this.FileName = fileName;
            this.deviceName = Path.GetFileNameWithoutExtension(this.fileFullName);
        }

        public abstract void BeginLoad();

        public override string FileFullName
        {
            get
            {
                if (String.IsNullOrEmpty(this.fileFullName))
                    return base.FileFullName;

                return this.fileFullName;
            }
            
        }
        
        /// <summary>
        /// An MP6x inner stream is a wrapper, so the format of the contained audio is reported
        /// instead.
        /// </summary>
        public override VideoSource.StreamFormat AudioFormat
        {
            get
            {
                if (this.internalFrameStream == null)
                    return VideoSource.StreamFormat.UNDEFINED;

                if (this.internalFrameStream.AudioFormat != VideoSource.StreamFormat.MP6x)
                    return this.internalFrameStream.AudioFormat;

                return (this.internalFrameStream as FrameStreamMP6).NativeAudioFormat;
            }
        }


        /// <summary>
        /// Same unwrapping as AudioFormat, applied to the video format.
        /// </summary>
        public override VideoSource.StreamFormat VideoFormat
        {
            get
            {
                if (this.internalFrameStream == null)
                    return VideoSource.StreamFormat.UNDEFINED;

                if (this.internalFrameStream.VideoFormat != VideoSource.StreamFormat.MP6x)
                    return this.internalFrameStream.VideoFormat;

                return (this.internalFrameStream as FrameStreamMP6).NativeVideoFormat;
            }
        }
        
        public override VideoSource.VideoResolution Resolution
        {
            get
            {
                if (this.internalFrameStream == null)
                    return new VideoSource.VideoResolution();

                return this.internalFrameStream.Resolution;
            }
        }
        
        public override int VideoFrameWidth
        {
            get
            {
                if (this.internalFrameStream == null)
                    return 0;

                return this.internalFrameStream.VideoFrameWidth;
            }
        }

        public override int VideoFrameHeight
        {
            get
            {
                if (this.internalFrameStream == null)
                    return 0;

                return this.internalFrameStream.VideoFrameHeight;
            }
        }
        
        public override int VideoFrameRate
        {
            get
            {
                if (this.internalFrameStream == null)
                    return 0;

                return this.internalFrameStream.VideoFrameRate;
            }
        }
        
        public override int VideoFramesTotalCount
        {
            get
            {
                if (this.internalFrameStream == null)
                    return 0;

                return this.internalFrameStream.VideoFramesTotalCount;
            }
        }
        
        public override DirectShowLib.WaveFormatEx WaveFormat
        {
            get
            {
                if (this.internalFrameStream == null)
                    return null;

                return this.internalFrameStream.WaveFormat;
            }
        }
        
        public bool IsLoading
        {
            get
            {
                return !this.tmpFileLoadingEvent.IsSet;
            }
        }
        
        /// <summary>
        /// Comes from the HTTP length rather than the size of the local copy, so it is already
        /// known while the copy is still partial.
        /// </summary>
        public override long TotalBytes
        {
            get
            {
                return fileLength;
            }
        }
        
        public override DateTime StreamTime
        {
            get
            {
                if (this.internalFrameStream == null)
                    return DateTime.MinValue;

                return this.internalFrameStream.StreamTime;
            }
        }
        
        /// <summary>
        /// Before the inner stream exists, the value lives in firstFrameTime. Open uses that field
        /// to decide whether to check for a key frame, and CreateInternalFrameStream passes it to
        /// the factory.
        /// </summary>
        public override DateTime FirstFrameTime
        {
            get
            {
                if (this.internalFrameStream == null)
                    return firstFrameTime;

                return this.internalFrameStream.FirstFrameTime;
            }
            set
            {
                if (this.internalFrameStream != null)
                    this.internalFrameStream.FirstFrameTime = value;
                else
                    firstFrameTime = value;
            }
        }
        
        public override DateTime LastFrameTime
        {
            get
            {
                if (this.internalFrameStream == null)
                    return lastFrameTime;

                return this.internalFrameStream.LastFrameTime;
            }
        }
        
        /// <summary>
        /// Fewer bytes than TotalBytes logs an error and leaves IsLoaded false. Otherwise IsLoaded
        /// becomes true. The flag passed to subscribers is true on failure, and on success only
        /// when debug logging is on.
        /// </summary>
        protected virtual void OnLoadComplete(long downloadedBytes)
        {
            bool logAnaliseResult = false;

            if (downloadedBytes < TotalBytes)
            {
                log.Error(String.Format(Messages.Log_FileLoadTermination, fileFullName, downloadedBytes, TotalBytes, tmpFileName));
                logAnaliseResult = true;
            }
            else
            {
                IsLoaded = true;

                if (log.IsDebugEnabled)
                {
                    log.Debug(String.Format(Messages.Log_FileLoadSuccessful, FileFullName, downloadedBytes));
                    logAnaliseResult = true;
                }
            }

            // The event is set before subscribers run, so Open, Dispose and the frame retries
            // waiting on it are released, and handlers see IsLoading as false.
            this.tmpFileLoadingEvent.Set();

            if (LoadComplete != null)
            {
                try
                {
                    // A subscriber exception is published, not propagated into the loader thread.
                    LoadComplete( this, new LoadCompleteEventArgs(this.FileFullName, this.TotalBytes, downloadedBytes, logAnaliseResult));
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(new OnLoadCompleteSubscriberException(this.FileFullName, ex));
                }
            }
        }

        /// <summary>
        /// Calls on an already open stream do nothing. All failures except ThreadAbortException are
        /// wrapped in FileOpeningException.
        /// </summary>
        public override void Open()
        {
            if (this.IsOpen)
                return;

            try
            {
                if (String.IsNullOrEmpty(this.fileFullName))
                    throw new SourceNameParseException("");

                DateTime beginOpenTime = DateTime.Now;

                // With half loading disabled, Open waits indefinitely for the download. If it
                // ended incomplete, Open returns without opening and without an exception.
                // Otherwise a 100 ms pause gives the loader time to create the temp file.
                this.BeginLoad();
                if (this.IsHalfLoadingDisabled)
                {
                    this.tmpFileLoadingEvent.Wait(-1);
                    if (!this.IsLoaded)
                        return;
                }
                else
                    Thread.Sleep(100);

                DateTime beginTime = DateTime.Now;
                Exception openEx = null;
               
                // Each pass tries a fresh inner stream over the current contents of the copy. The
                // loop ends on success, on disposal, or after initialOpenTimeout seconds.
                while (!this.isDisposed && (DateTime.Now - beginTime).TotalSeconds < initialOpenTimeout)
                {
                    try
                    {
                        this.CreateInternalFrameStream();

                        if (this.internalFrameStream != null) 
                        {
                            this.internalFrameStream.Open();
                            
                            // The inner stream's duration is used only when none is known yet, for
                            // example when ReadMetaData has not set one.
                            if (this.duration == 0)
                                this.duration = internalFrameStream.Duration;

                            long firstFramePosition = 0;
                            // When a first-frame time is set, the open succeeds only once the key
                            // frame at or before that time can actually be read. Without such a
                            // time, the first successful open is accepted.
                            if (this.firstFrameTime != DateTime.MinValue)
                            {
                                // A negative result means the key frame before firstFrameTime is
                                // not in the downloaded part yet.
                                firstFramePosition = this.internalFrameStream.GetNearIntraPosition(this.firstFrameTime, PositionSeekType.previous);
                                if(firstFramePosition >= 0)
                                {
                                    using( RawFrame f = this.internalFrameStream.GetFrameBlank() )
                                    {
                                        if (this.internalFrameStream.GetFrame(firstFramePosition, f))
                                        {
                                            this.isOpen = true;
                                            openEx = null;
                                            break;
                                        }
                                    }
                                }

                               // The failed stream is discarded and a new one is created on the
                               // next pass, so it sees more of the growing file.
                               this.internalFrameStream.Dispose();
                               this.internalFrameStream=null;
                               Thread.Sleep(5);
                            }
                            else
                            {
                                this.isOpen = true;
                                openEx = null;
                                break;
                            }
                        }
                    }
                    catch (ThreadAbortException)
                    { break;}
                    catch (Exception e1)
                    {
                        // Only the latest exception is kept, and a later success clears it. If the
                        // timeout ends with one, it becomes the cause of OpenFileTimeoutException.
                        openEx = e1;
                        if (this.internalFrameStream != null) 
                        {
                            try
                            {
                                this.internalFrameStream.Dispose();
                            }
                            catch(ThreadAbortException) { return;}
                            catch
                            {
                            }
                            finally { this.internalFrameStream = null; }
                        }
                    }
                    finally
                    {
                        // Measured from the start of Open, so it includes the wait for the
                        // download.
                        this.OperationStatistic.OpenStreamDuration = DateTime.Now - beginOpenTime;
                    }
                }
                if (openEx != null)
                    throw new OpenFileTimeoutException(this.FileFullName, openEx);
                
                // The loop ended by timeout or disposal without any stream being created.
                if(this.internalFrameStream == null)
                    throw new OpenFileTimeoutException(this.FileFullName);

                if (log.IsDebugEnabled)
                {
                    log.Debug(String.Format(Messages.Log_OpenFile, this.FileFullName, 
                        OperationStatistic.OpenStreamDuration.ToString("c")));
                }
            }
            catch (ThreadAbortException){}
            catch (Exception ex)
            {
                throw new FileOpeningException(this.FileFullName, ex);
            }
        }

        /// <summary>
        /// fileInfo is created once, on the first call after the loader has set tmpFileName. Later
        /// calls reuse it. Until then no inner stream is created.
        /// </summary>
        protected virtual void CreateInternalFrameStream()
        {
            if (this.fileInfo == null && !String.IsNullOrEmpty(this.tmpFileName))
                this.fileInfo = new FileInfo(this.tmpFileName);

            if (this.fileInfo != null)
                this.internalFrameStream = SourceStream.CreateFrameStream(this.fileInfo, firstFrameTime, false);
        }
                
        public override bool GetFirstFrame(RawFrame frame, FrameType type)
        {
            if (this.internalFrameStream == null)
                return false;

            return this.internalFrameStream.GetFirstFrame(frame, type);
        }
        
        /// <summary>
        /// While the download runs, a lookup that returns -1 is retried. The position is restored
        /// and the method waits up to nativeStreamSwapTimeout for the download to end. At 3000 ms
        /// that is at most three waits, about 9 s, after which a final lookup gives the result.
        /// </summary>
        public override long GetNearIntraPosition(DateTime wantedDateTime, PositionSeekType type)
        {
            if (this.internalFrameStream != null)
            {
                long pos = -1;
                int adelay = 0;
                while (!this.isDisposed && pos == -1)
                {
                    if (++adelay > 3) break;

                    // A failed lookup may move the inner stream, so the position is saved and then
                    // restored before the next try.
                    long currPosition = this.internalFrameStream.StreamPosition;
                    pos = this.internalFrameStream.GetNearIntraPosition(wantedDateTime, type);
                    if (pos != -1 || this.IsLoaded || this.tmpFileLoadingEvent.IsSet)
                        break;

                    this.internalFrameStream.StreamPosition = currPosition;
                    if (log.IsInfoEnabled)
                        log.Info(String.Format(Messages.Log_SwapNativeStreamWaiting, this.FileFullName ,
                            this.nativeStreamSwapTimeout / 1000));
                    this.tmpFileLoadingEvent.Wait(this.nativeStreamSwapTimeout);
                }

                return this.internalFrameStream.GetNearIntraPosition(wantedDateTime, type);
            }

            return -1;
        }
        
        /// <summary>
        /// Unlike GetNextFrame, this does not wait for more data. The frame is stamped with the
        /// device name only on success.
        /// </summary>
        public override bool GetFrame(long position, RawFrame frame)
        {
            if (this.internalFrameStream == null)
                return false;
            
            bool retVal = this.internalFrameStream.GetFrame(position, frame);
          
            if (retVal)
                frame.DeviceName = DeviceName;
          
            return retVal;
        }
        
        /// <summary>
        /// Uses the same retry as GetNearIntraPosition: at most three reads, each failed read while
        /// loading followed by a restored position and a wait of up to nativeStreamSwapTimeout.
        /// </summary>
        public override bool GetNextFrame(RawFrame frame, FrameType type)
        {
            if (this.internalFrameStream != null)
            {
                bool retval = false;
                int adelay = 0;
                while (!this.isDisposed && !retval)
                {
                    if (++adelay > 3)
                        break;

                    long currPosition = this.internalFrameStream.StreamPosition;
                    retval = this.internalFrameStream.GetNextFrame(frame, type);
                    if (retval || this.IsLoaded || this.tmpFileLoadingEvent.IsSet)
                        break;

                    this.internalFrameStream.StreamPosition = currPosition;
                    if (log.IsInfoEnabled)
                        log.Info(String.Format(Messages.Log_SwapNativeStreamWaiting, this.FileFullName,
                            this.nativeStreamSwapTimeout / 1000));
                    this.tmpFileLoadingEvent.Wait(this.nativeStreamSwapTimeout);
                }               
                
                if (retval)
                    frame.DeviceName = DeviceName;
                
                return retval;
            }
            
            return false;
        }
        
        public override RawFrame GetFrameBlank()
        {
            if (this.internalFrameStream == null)
                return null;
            
            return this.internalFrameStream.GetFrameBlank();
        }
        
        public override List<FrameStatisticItem> GetFrameStatistic()
        {
            if (this.internalFrameStream != null)
                return this.internalFrameStream.GetFrameStatistic();
            
            return null;
        }
        
        /// <summary>
        /// Cancellation happens under the lock that Load uses to dispose the token source, so
        /// Cancel never hits a disposed source.
        /// </summary>
        public override void Dispose()
        {
            if (this.isDisposed)
                return;

            lock (this.isDisposed)
            {
                if( this.loadFileTokenSource != null )
                    this.loadFileTokenSource.Cancel();
            }
            
            base.Dispose();

            if (this.internalFrameStream != null)
            {
                try
                {
                    // Dispose errors are published rather than thrown, so the temp copy still gets
                    // deleted below.
                    this.internalFrameStream.Dispose();
                }
                catch(ThreadAbortException){}
                catch (FrameStreamDisposeException fex)
                {
                    ExceptionManager.Publish(fex);
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(new FrameStreamDisposeException (GetType().Name, this.FileFullName, ex));
                }
                finally
                {
                    this.internalFrameStream = null;
                }
            }
            
            try
            {
                // Waits up to 61,000 ms with the default timeout for the loader's finally block.
                // That block closes the file, so the file can be deleted. A timeout ends up
                // published as TmpFileCopyDeleteException.
                if (this.tmpFileLoadingEvent.Wait(this.downloadFileTimeout+1000))
                {
                    if (!String.IsNullOrEmpty(this.tmpFileName))
                    {
                        System.IO.File.Delete(this.tmpFileName);
                        if (log.IsDebugEnabled)
                            log.Debug(String.Format(Messages.Log_DeleteTmpFileCopy, this.FileFullName, tmpFileName));
                    }
                }
                else 
                    throw new TmpFileCopyDeleteTimeoutException(this.FileFullName, this.GetType().Name);               
            }
            catch(ThreadAbortException){}
            catch (Exception ex)
            {
                ExceptionManager.Publish(new TmpFileCopyDeleteException(this.FileFullName, this.GetType().Name, ex));
            }
            finally
            {
                // Cleared even when deletion failed, so a later CreateInternalFrameStream does not
                // reuse the old path.
                this.tmpFileName = "";
            }
        }
    }
}
