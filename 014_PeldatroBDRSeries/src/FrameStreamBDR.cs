/*
 * Plays back a recording fetched over HTTP by copying it into a local temporary file on a
 * thread-pool thread and handing all frame reading to an inner FrameStream built over that file.
 * Open starts the copy, then retries for up to a minute to build and open the inner stream,
 * optionally checking that a frame near FirstFrameTime can be read. While the copy is still
 * running, GetNextFrame waits on tmpFileLoadedEvent when the inner stream runs out of data.
 * OnLoadComplete sets that event, and sets IsLoaded when every byte arrived. Dispose cancels the
 * copy, waits for it to end and deletes the temporary file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

using Microsoft.ApplicationBlocks.ExceptionManagement;

using Peldatro.RecordFileStream;
using Peldatro.CameraStream;
using VideoSource;
using Peldatro.ApplicationEnviroment;
using log4net;

namespace Peldatro.BDRSeries
{
    public class FrameStreamBDR : FrameStream
    {
        /// <summary>
        /// Inner stream over the temporary file; null until Open succeeds and again after Dispose,
        /// and the read members below fall back to empty defaults while it is null.
        /// </summary>
        private FrameStream internalFrameStream;

		/// <summary>
		/// Response stream of the current HTTP request, shared by Load and ReadMetaData; each
		/// OpenHttpFileStream replaces it and CloseHttpFileStream sets it back to null.
		/// </summary>
		private Stream httpFileStream;
		private HttpWebRequest httpRequest;
        /// <summary>
        /// Non-null only while Load runs; Load returns at once if it is already set, and Dispose
        /// cancels it under lock(this).
        /// </summary>
        protected CancellationTokenSource loadFileTokenSource;
		
		#region события

        // событие окончания копирования файла в локальную папку для цели тестирования
        private LoadCompleteDelegate loadCompleteHandler;

        #endregion

        #region свойства

		// размер файла
		private long fileLength;

        /// <summary>
        /// Returns the name given to the constructor, or the base class value when that name is
        /// empty.
        /// </summary>
        public override string FileFullName
        {
            get
            {
                if (string.IsNullOrEmpty(fileFullName))
                    return base.FileFullName;
                else
                    return fileFullName;
            }
        }

        private string fileFullName = "";

        // поддерживается только загрузка файла (таймлапс не поддерживается, т.к. заголовки bin файла отсутствуют хз как длительность считать) 
        public event LoadCompleteDelegate LoadComplete
        {
            // Lock-free subscribe: CompareExchange is retried until no other thread changed the
            // handler between the read and the swap, so concurrent subscriptions are not lost.
            add
            {
                LoadCompleteDelegate afs, comparand;

                do
                {
                    afs = loadCompleteHandler;
                    comparand = (LoadCompleteDelegate)Delegate.Combine(afs, value);
                }
                while (Interlocked.CompareExchange(ref loadCompleteHandler, comparand, afs) != afs);
            }
            // Same retry loop as add, so a concurrent add or remove is not overwritten.
            remove
            {
                LoadCompleteDelegate afs, comparand;

                do
                {
                    afs = loadCompleteHandler;
                    comparand = (LoadCompleteDelegate)Delegate.Remove(afs, value);
                }
                while (Interlocked.CompareExchange(ref loadCompleteHandler, comparand, afs) != afs);
            }
        }

		public String UserSessionId { get; set; }

		// данные для входа
		public String HostLogin { get; set; }
		public String HostPassword { get; set; }

        // флажок загружен ли полностью файл
        public bool IsLoaded { get; protected set; }

        /// <summary>
        /// When true, Open blocks until the whole copy has finished before building the inner
        /// stream; when false it opens the partly written file after a short pause.
        /// </summary>
        public bool IsHalfLoadingDisabled { get; set; }		

        /// <summary>
        /// Path of the local copy; replaced, with the old file deleted, on each Load, and cleared
        /// by Dispose.
        /// </summary>
        private string tmpFileName = "";
        // таймаут чтения http потока
        private int httpReadTimeout = 60000;
        // максимальное время ожидания создания файла - после этого либо все-таки создается, либо возникают эксепшены
        private int nativeStreamSwapTimeout = 3000;

        // флаг-событие закачивания файла
        protected ManualResetEventSlim tmpFileLoadedEvent = new ManualResetEventSlim(true);

        #endregion

        #region интерфейс чтения файла

        /// <summary>
        /// Like the other format and timing properties below, reports the inner stream's value and
        /// a neutral default (NO_STREAM, zero, MinValue) before Open has built it.
        /// </summary>
        public override VideoSource.StreamFormat AudioFormat
        {
            get
            {
                if (internalFrameStream == null)
                    return StreamFormat.NO_STREAM;
                else
                    return internalFrameStream.AudioFormat;
            }
        }

        public override VideoSource.StreamFormat VideoFormat
        {
            get
            {
                if (internalFrameStream == null)
                    return StreamFormat.NO_STREAM;
                else
                    return internalFrameStream.VideoFormat;
            }
        }

        public override VideoSource.VideoResolution Resolution
        {
            get
            {
                if (internalFrameStream == null)
                    return new VideoResolution();
                else
                    return internalFrameStream.Resolution;
            }
        }

        public override int VideoFrameRate
        {
            get
            {
                if (internalFrameStream == null)
                    return 0;
                else
                    return internalFrameStream.VideoFrameRate;
            }
        }

        public override int VideoFramesTotalCount
        {
            get
            {
                if (internalFrameStream == null)
                    return 0;
                else
                    return internalFrameStream.VideoFramesTotalCount;
            }
        }

        /// <summary>
        /// Comes from the HTTP Content-Length of the first request in Load or of ReadMetaData, not
        /// from the inner stream; Load copies until this many bytes have arrived.
        /// </summary>
        public override long TotalBytes
        {
            get
            {
                return this.fileLength;
            }
        }

        public override DateTime StreamTime
        {
            get
            {
                if (internalFrameStream == null)
                    return DateTime.MinValue;
                else
                    return internalFrameStream.StreamTime;
            }
        }

        /// <summary>
        /// Before the inner stream exists the value is kept here and later passed to
        /// CreateFrameStream; afterwards reads and writes go straight to the inner stream.
        /// </summary>
        public override DateTime FirstFrameTime
        {
            get
            {
                if (internalFrameStream == null)
                    return this.firstFrameTime;
                else
                    return internalFrameStream.FirstFrameTime;
            }
            set
            {
                if (internalFrameStream != null)
                    internalFrameStream.FirstFrameTime = value;
                else
                    this.firstFrameTime = value;
            }
        }

        public override DateTime LastFrameTime
        {
            get
            {
                if (internalFrameStream == null)
                    return this.lastFrameTime;
                else
                    return internalFrameStream.LastFrameTime;
            }
        }

        // ключ доступа на воспроизведение
        public string PlaybackKey { get; set; }

        public FrameStreamBDR(string fileName, DateTime fileRegistrationTime)
        {
            // The registration time becomes the first frame time, which Open uses to check that
            // the wanted start of playback is readable.
            this.firstFrameTime = fileRegistrationTime;

			// имя может содержать UUID-сессии
            this.fileFullName = fileName;

            base.FileName = fileName;
            // The device name is the last segment of the name without its extension, e.g. a name
            // ending in /rec01.mp4 gives rec01; GetFrame and GetNextFrame stamp it on each
            // returned frame.
            this.deviceName = Path.GetFileNameWithoutExtension(fileFullName);
        }

        public override void Open()
        {
            // Calling Open again on an open stream does nothing.
            if (this.IsOpen) return;

            try
            {
                if (String.IsNullOrEmpty(fileFullName))
                    throw new SourceNameParseException("");

                DateTime beginOpenTime = DateTime.Now;

                // BeginLoad queues the copy only if the file is not loaded yet and no copy is
                // running.
                this.BeginLoad();
                if (IsHalfLoadingDisabled)
                {
                    // нужно подождать пока закончится загрузка файла
                    // иначе будет ошибка доступа к файлу
                    // этот код выполняется в другом потоке
                    tmpFileLoadedEvent.Wait(-1);
                    // If the copy ended short, Open returns without throwing and the stream stays
                    // closed.
                    if (!IsLoaded)
                        return;
                }
                else
                {
                    // задержка у сервера, чтобы не перегружать запросами
                    Thread.Sleep(100);
                }

                // Each pass rebuilds the inner stream over the temporary file, because a partly
                // written file may not yet hold the wanted frames; the loop ends on success, on
                // Dispose, or after one minute.
                DateTime beginPointTime = DateTime.Now;
                Exception exception = null;
                // нужно держать поток занятым до тех пор пока все не закроется!
                while (!isDisposed && (DateTime.Now - beginPointTime).TotalMinutes < 1)
                {
                    long dataStartPosition;

                    try
                    {
                        CreateInternalFrameStream();
                        if (internalFrameStream != null)
                        {
                            internalFrameStream.Open();

                            // The duration is taken from the inner stream on every pass, so it
                            // reflects the latest build over the growing file.
                            duration = internalFrameStream.Duration;

                            dataStartPosition = 0;
                            // With no FirstFrameTime the stream counts as open as soon as the
                            // inner stream opens.
                            if (firstFrameTime != DateTime.MinValue)
                            {
                                // Finds the key frame nearest to firstFrameTime and reads it; if
                                // that fails the inner stream is dropped and the next pass tries
                                // again after 5 ms.
                                dataStartPosition = internalFrameStream.GetNearIntraPosition(firstFrameTime, PositionSeekType.CENTER);
                                if (dataStartPosition >= 0)
                                {
                                    using (RawFrame frame = internalFrameStream.GetFrameBlank())
                                    {
                                        if (internalFrameStream.GetFrame(dataStartPosition, frame))
                                        {
                                            // если установлено время первого кадра и удалось получить кадр - потоки открыты
                                            this.isOpen = true;
                                            exception = null;
                                            break;
                                        }
                                    }
                                }
                                internalFrameStream.Dispose();
                                internalFrameStream = null;
                                Thread.Sleep(5);
                            }
                            else
                            {
                                // Without a first frame time, a successful inner Open is enough.
                                this.isOpen = true;
                                exception = null;
                                break;
                            }
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        break;
                    }
                    catch (System.Exception ex)
                    {
                        // The last error is kept so that, if the minute runs out, it is wrapped in
                        // OpenFileTimeoutException; a later successful pass clears it.
                        exception = ex;

                        if (internalFrameStream != null)
                        {
                            try
                            {
                                internalFrameStream.Dispose();
                            }
                            catch (ThreadAbortException)
                            {
                                return;
                            }
                            catch
                            {
                            }
                            finally
                            {
                                internalFrameStream = null;
                            }
                        }
                    }
                    finally
                    {
                        // Written on every pass, so the final value is the time from the start of
                        // Open to the last pass.
                        this.OperationStatistic.OpenStreamDuration = DateTime.Now - beginOpenTime;
                    }
                }

                if (exception != null)
                    throw new OpenFileTimeoutException(this.FileFullName, exception);

                // Reached, for example, when the loop ends on Dispose or the minute runs out
                // without an inner stream; the outer catch wraps this in FileOpeningException like
                // every other failure except ThreadAbortException.
                if (internalFrameStream == null)
                    throw new OpenFileTimeoutException(this.FileFullName);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                throw new FileOpeningException(this.FileFullName, e);
            }
        }

        public void BeginLoad()
        {
            // Locking the event makes the check and the Reset one step, so two callers cannot
            // queue two copies; the event stays unset until OnLoadComplete sets it.
            lock (this.tmpFileLoadedEvent)
            {
                if (!this.IsLoaded)
                    if (this.tmpFileLoadedEvent.IsSet)
                    {
                        this.tmpFileLoadedEvent.Reset();

                        System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.Load));
                    }
            }
        }
		/// <summary>
		/// Runs on a thread-pool thread: requests the file, writes it in chunks to a temporary file
		/// and always ends in OnLoadComplete with the number of bytes copied, whether it finished,
		/// was cancelled or failed.
		/// </summary>
		protected void Load(object state)
		{
            if (loadFileTokenSource != null)
                return;

            loadFileTokenSource = new CancellationTokenSource();
            CancellationToken cancelToken = loadFileTokenSource.Token;

            // The pool thread gets the application's culture so culture-dependent text made on
            // this thread matches the rest of the application.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            Thread.CurrentThread.Name = String.Format("загрузка копии файла {0}", fileFullName);

            FileStream tmpFileStream = null;

			int bytesCount = 0;
            // Each read asks for at most 20480 bytes.
            byte[] buffer = new byte[20480];
            long downloadingBytes = 0;
			long streamBytes = 0;
			long chunkBytes = 0;

            try
            {
                string systemTempPath = Path.GetTempPath();
                long freeBytes = 0;
                try
                {
                    freeBytes = ToolsClass.GetDirFreeSpace(systemTempPath);
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    throw new GetFreeFolderSpaceException(systemTempPath, ex);
                }

                if (this.fileLength > freeBytes)
                    throw new NotEnoughFreeFolderSpaceException(systemTempPath, freeBytes, this.fileLength);

                // The first request asks for the whole file, or from testParameters.StreamBegin in
                // test runs; its Content-Length becomes TotalBytes.
                this.fileLength = OpenHttpFileStream(testParameters != null ? testParameters.StreamBegin : -1);
				if (httpFileStream != null)
                    httpFileStream.ReadTimeout = this.httpReadTimeout;
                else
                    throw new TmpFileStreamOpenException(this.FileFullName, "FrameStreamHttp");

                // By default one chunk is the whole file; with test parameters and PartNumber
                // above 1 it is split, e.g. 9,000,000 bytes with PartNumber 4 gives chunks of
                // 2,250,000, each after the first fetched by a new ranged request.
                chunkBytes = this.fileLength;

                if (this.testParameters != null)
                    if (this.testParameters.PartNumber > 1)
                        chunkBytes = chunkBytes / this.testParameters.PartNumber;

                // Removes the copy left by an earlier load before making a new one.
                if (!string.IsNullOrEmpty(this.tmpFileName))
                {
                    File.Delete(this.tmpFileName);
                }

				// копирование файла во временный каталог
				string tmpFullFileName = Path.GetTempFileName();

				// The name of the empty .tmp file made by GetTempFileName is reused with the
				// recording's extension, e.g. tmpAB12.tmp becomes tmpAB12.mp4; slashes are turned
				// into backslashes first so Path.GetExtension reads the last URL segment, and the
				// placeholder .tmp file is then deleted.
				tmpFileName = tmpFullFileName.Replace(".tmp", Path.GetExtension(fileFullName.Replace("/", "\\")));
				File.Delete(tmpFullFileName);

                // FileShare.Read lets the inner frame stream open the file while it is still being
                // written.
                tmpFileStream = new FileStream(tmpFileName, FileMode.Create, FileAccess.Write, FileShare.Read);
                while (!cancelToken.IsCancellationRequested && downloadingBytes < this.TotalBytes)
                {
                    long curChunkBytes = 0;

                    // Each read waits for either the read or cancellation; a zero-byte read or
                    // cancellation returns from Load, and the finally block still closes
                    // everything and reports the bytes so far.
                    while (!cancelToken.IsCancellationRequested && (curChunkBytes < chunkBytes))
                    {
                            IAsyncResult readAsyncResult = this.httpFileStream.BeginRead(buffer, 0, buffer.Length, null, null);
                            if (WaitHandle.WaitAny(new WaitHandle[] { readAsyncResult.AsyncWaitHandle, cancelToken.WaitHandle}) == 0)
                            {
                                bytesCount = this.httpFileStream.EndRead(readAsyncResult);
                                if (bytesCount > 0)
                                {
                                    curChunkBytes += bytesCount;
                                    downloadingBytes += bytesCount;

                                    tmpFileStream.Write(buffer, 0, bytesCount);
                                    // Flushing after every block makes the new data visible to the
                                    // inner stream reading the partial file.
                                    tmpFileStream.Flush();
                                }
                                else
                                    return;
                            }
                            else
                                return;
                    }

					// The lock covers only the following if; Dispose cancels under the same lock,
					// so cancellation cannot come between the check and opening the next request.
					lock (this)

                        if (!cancelToken.IsCancellationRequested && downloadingBytes < this.TotalBytes)
                        {								
                            // Shortens the last chunk to what remains, e.g. total 9,000,000,
                            // copied 6,750,000, chunk 2,250,000: 9,000,000 > 8,999,999, so the
                            // chunk stays 2,250,000 and the range is 6,750,000–8,999,999.
                            if (downloadingBytes + chunkBytes > (this.TotalBytes - 1))
                                chunkBytes = (this.TotalBytes - downloadingBytes);
                         
                            // запрашиваем следующий кусок файла
                            this.OpenHttpFileStream(downloadingBytes, downloadingBytes + chunkBytes - 1);
                        }                                          
				}
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Errors are published rather than thrown, because an exception leaving a
                // thread-pool work item would end the process.
                ExceptionManager.Publish(new TmpFileStreamReadException(
                    this.FileFullName, "FrameStreamHttp", downloadingBytes, this.TotalBytes, ex));
			}
			finally
			{
				this.CloseHttpFileStream();

                if (tmpFileStream != null)
                {
                    try
                    {
                        tmpFileStream.Close();
                        tmpFileStream.Dispose();
                    }
                    catch { }
                    finally
                    {
                        tmpFileStream = null;
                    }
                }

                // Clearing the token source under the lock Dispose uses lets a later BeginLoad
                // start a new copy, since Load returns early while it is set.
                lock (this)
                {
                    if (loadFileTokenSource != null)
                    {
                        loadFileTokenSource.Dispose();
                        loadFileTokenSource = null;
                    }
                }

                // Signalled only after the temporary file is closed, so Dispose, which waits on
                // this signal before deleting the file, finds it released.
                this.OnLoadComplete(downloadingBytes);

                // для сборщика мусора
                buffer = null;
			}
		}

		/// <summary>
		/// A full copy sets IsLoaded; a short one only releases the event. In both cases Open,
		/// GetNextFrame and Dispose stop waiting, and the subscriber gets a flag asking for a log
		/// note when the copy was short or debug logging is on.
		/// </summary>
		protected virtual void OnLoadComplete(long downloadedBytes)
		{
            bool createLogNote = false;

			if (downloadedBytes < this.TotalBytes)
                createLogNote = true;
            else
            {
                this.IsLoaded = true;

                if (log.IsDebugEnabled)
                    createLogNote = true;
            }

            this.tmpFileLoadedEvent.Set();

            // Subscriber errors are published instead of passing back to the loader thread.
            if (loadCompleteHandler != null)
			{
				try
				{
                    loadCompleteHandler(this, new LoadCompleteEventArgs(this.FileFullName, this.TotalBytes, downloadedBytes, createLogNote));
				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception ex)
				{
					ExceptionManager.Publish(
                        new OnLoadCompleteSubscriberException(this.FileFullName, ex));
				}
			}
		}

        private void CreateInternalFrameStream()
        {
            // Made from the temporary file name; remade when a new load has replaced the file.
            if (!string.IsNullOrEmpty(this.tmpFileName))
                if (this.fileInfo == null || this.fileInfo.FullName != Path.GetFullPath(this.tmpFileName))
                    this.fileInfo = new FileInfo(this.tmpFileName);

            // When no temporary file name exists yet, no inner stream is built and the field keeps
            // its current value.
            if (this.fileInfo != null)
                this.internalFrameStream = SourceStream.CreateFrameStream(this.fileInfo, this.firstFrameTime, false);
        }

        public override bool GetFirstFrame(RawFrame frame, FrameType type)
        {
            return this.internalFrameStream != null && this.internalFrameStream.GetFirstFrame(frame, type);
        }

        public override long GetNearIntraPosition(DateTime wantedDateTime, PositionSeekType type)
        {
            if (this.internalFrameStream != null)
                return this.internalFrameStream.GetNearIntraPosition(wantedDateTime, type);

            return -1;
        }

        /// <summary>
        /// Successful frames are stamped with this stream's device name, taken from the file name.
        /// </summary>
        public override bool GetFrame(long position, RawFrame frame)
        {
            if (this.internalFrameStream != null)
            {
                bool success = this.internalFrameStream.GetFrame(position, frame);
                if (success)
                    frame.DeviceName = this.DeviceName;
                return success;
            }

            return false;
        }

        /// <summary>
        /// Tries at most three reads. When a read fails while the copy is still running, the
        /// position is restored and the call waits up to 3 s for the copy to finish before
        /// retrying, so the worst case is about 9 s before returning false.
        /// </summary>
        public override bool GetNextFrame(RawFrame frame, FrameType type)
        {
            if (this.internalFrameStream != null)
            {
                bool success = false;

                int nativeStreamSwapRepeatCount = 0;
                while (!isDisposed && !success)
                {
                    // если либо не заданный FirstFrameTime (поток не перешел на ожидание) либо указанный FirstFrameTime недоступен - нужно ждать, пока загрузится файл

                    if (++nativeStreamSwapRepeatCount > 3)
                        break;

                    long internalStreemPos = this.internalFrameStream.StreamPosition;

                    success = this.internalFrameStream.GetNextFrame(frame, type);
                    if (success || this.IsLoaded || tmpFileLoadedEvent.IsSet)
                        break;

                    // A failed read may have moved the inner position; putting it back makes the
                    // retry read the same frame again once more data is on disk.
                    this.internalFrameStream.StreamPosition = internalStreemPos;

                    tmpFileLoadedEvent.Wait(this.nativeStreamSwapTimeout);
                }

                if (success)
                    frame.DeviceName = this.DeviceName;

                return success;
            }

            return false;
        }

        public override RawFrame GetFrameBlank()
        {
            // Returns null before Open has built the inner stream.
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

        #endregion

        #region интерфейс чтения метаданных

        /// <summary>
        /// Opens its own HTTP request, closing any current one, and reads up to metaDataSize bytes
        /// from the start of the file for at most one minute; only .avi files yield a duration and
        /// true, other types return false.
        /// </summary>
        public bool ReadMetaData(int metaDataSize)
        {
            bool success = false;

            try
            {
				if (String.IsNullOrEmpty(fileFullName))
					throw new SourceNameParseException("");
				
				this.fileLength = OpenHttpFileStream(testParameters != null ? testParameters.StreamBegin : -1);
                if (httpFileStream != null)
				{
					httpFileStream.ReadTimeout = httpReadTimeout;
				
					int bytesCount = 0;

					IAsyncResult readAsyncResult;
					
					int readBytesCount = 0;
					// размер метадаты для чтения
					byte[] metaData = new byte[Math.Min(fileLength, metaDataSize)];

					DateTime readBeginTime = DateTime.Now;
					// чтение из потока
					while (!isDisposed && (readBytesCount < metaData.Length && ((DateTime.Now - readBeginTime).TotalMinutes < 1)))
                    {
            			// The buffer is the smaller of Content-Length and metaDataSize and is
            			// filled in slices of at most 20480 bytes.
            			readAsyncResult = httpFileStream.BeginRead(metaData, readBytesCount, Math.Min(20480, metaData.Length - readBytesCount), null, null);
                        if (WaitHandle.WaitAny(new WaitHandle[] { readAsyncResult.AsyncWaitHandle }) == 0 && !isDisposed)
                        {
                        	bytesCount = httpFileStream.EndRead(readAsyncResult);
							// A zero-byte read only pauses 5 ms; the loop keeps trying until the
							// buffer is full, the minute runs out or the stream is disposed.
							if (bytesCount > 0)
	                            readBytesCount += bytesCount;
							else
								Thread.Sleep(5);								
                        }
					}

					if (readBytesCount > 0)
					{
						string fileExtension = Path.GetExtension(fileFullName.Replace("/", "\\"));
						switch (fileExtension)
						{
							case ".avi":
								// первые 8 байт скипаем - "RIFF" + DWORD длина всего файла
								// без парсинга
								using (MemoryStream msMetaData = new MemoryStream(metaData, 8, metaData.Length - 8))
								{
									RiffCHUNK riff = new RiffCHUNK("");
									riff.Parse(msMetaData, (int)msMetaData.Length);
									
                                    // MicroSecPerSecVideoFrame times VideoFramesTotal divided by
                                    // 1,000,000, e.g. 40,000 × 1,500 / 1,000,000 = 60.
                                    duration = riff.MicroSecPerSecVideoFrame * riff.VideoFramesTotal / 1000000;
	                                
                                    success = true;
								}
								break;
						}
					}
                }
                else
                    throw new TmpFileStreamOpenException(this.FileFullName, "FrameStreamHttp");
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Every failure except ThreadAbortException leaves as ReadMetaDataException, and
                // the finally block closes the request in all cases.
                throw new ReadMetaDataException(this.FileFullName, ex);
            }
			finally 
			{
				this.CloseHttpFileStream();
			}
        
            return success;
        }
		
        #endregion

		
        #region работа с http потоком
        
        // открытие http потока
        // возвращает полный размер файла
        private long OpenHttpFileStream(long begPosition = -1, long endPosition = -1)
        {
			// Only one request per instance is open at a time; opening a new one closes the
			// previous.
			if (httpFileStream != null)
				CloseHttpFileStream();

			if (String.IsNullOrEmpty(fileFullName))
				throw new SourceNameParseException("");
			
			// Query parameters are appended to the name, e.g. session S1 and begin 1000 on an .flv
			// file add ?session=S1&begin=1000; the begin offset is sent only for .flv.
			string fullFileName = fileFullName;
			// строка запроса
			if (!string.IsNullOrEmpty(UserSessionId))
				fullFileName += "?session=" + UserSessionId;
			
            if (Path.GetExtension(fileFullName) == ".flv" && begPosition > -1)
                fullFileName += (@"&begin=" + begPosition.ToString());

			// запрос файла
			httpRequest = (HttpWebRequest)HttpWebRequest.Create(fullFileName);
            httpRequest.ProtocolVersion = HttpVersion.Version11;
			httpRequest.Method = "GET";
			httpRequest.UserAgent = @"FrameStreamBDR version 0.1";

			// задаем область файла для скачивания (т.к. есть ограничение на размер в одном запросе - около 15 МБ)
            // только для MP4-файлов
            if (Path.GetExtension(fileFullName) == ".mp4")
                if (begPosition > -1)
                {
                    // With both ends the header asks for an inclusive byte range; with only a
                    // start it asks for everything from that offset on.
                    if (endPosition > -1)
                        httpRequest.AddRange(begPosition, endPosition);
                    else
                        httpRequest.AddRange(begPosition);
                }

			// A Basic authorization header is built by hand from login:password, encoded with
			// Encoding.Default, and only when both are non-empty.
			if (!string.IsNullOrEmpty(HostLogin) && !string.IsNullOrEmpty(HostPassword))
			{
				httpRequest.Headers.Add("Authorization: Basic " + Convert.ToBase64String(
					Encoding.Default.GetBytes(HostLogin + ":" + HostPassword)));
			}
			
			WebResponse webResponse = httpRequest.GetResponse();
			httpFileStream = webResponse.GetResponseStream();

            return webResponse.ContentLength;
        }
        
		// закрытие http потока
        private void CloseHttpFileStream()
        {
			// Each step swallows errors and clears its field, so the method can run repeatedly and
			// from finally blocks.
			if (httpFileStream != null)
			{
				try
				{
					httpFileStream.Close();	
					httpFileStream.Dispose();
				}
				catch
				{
				}
				finally
				{
					httpFileStream = null;
				}
			}
			
			if (httpRequest != null)
			{
				try
				{
					httpRequest.Abort();
				}
				catch
				{
				}
				finally
				{
					httpRequest = null;
				}
			}
        }

		#endregion

        /// <summary>
        /// Cancels the copy first, then disposes the base and inner stream so the temporary file is
        /// no longer open, then waits for the copy to end before deleting the file; errors are
        /// published, not thrown.
        /// </summary>
        public override void Dispose()
        {
            if (isDisposed)
                return;

            lock (this)
            {
                if (loadFileTokenSource != null)
                    loadFileTokenSource.Cancel();
            }

            base.Dispose();

            if (this.internalFrameStream != null)
            {
                try
                {
                    this.internalFrameStream.Dispose();
                }
                catch (ThreadAbortException)
                {
                }
                catch (FrameStreamDisposeException e)
                {
                    ExceptionManager.Publish(e);
                }
                catch (Exception e)
                {
                    ExceptionManager.Publish(new FrameStreamDisposeException("FrameStreamHttp", this.FileFullName, e));
                }
                finally
                {
                    this.internalFrameStream = null;
                }
            }

            try
            {
                // Waits up to httpReadTimeout plus one second, 61 s by default; if the copy has
                // not ended by then the file is left in place and a timeout error is published.
                if (this.tmpFileLoadedEvent.Wait(this.httpReadTimeout + 1000))
                {
                    if (!string.IsNullOrEmpty(this.tmpFileName))
                        File.Delete(this.tmpFileName);
                }
                else
                    throw new TmpFileCopyDeleteTimeoutException(this.FileFullName, "FrameStreamHttp");
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                ExceptionManager.Publish(new TmpFileCopyDeleteException(this.FileFullName, "FrameStreamHttp", e));
            }
            finally
            {
                // Cleared in every case so a later Load does not try to delete this file again.
                this.tmpFileName = "";
            }
        }

        // log
        private static readonly ILog log = LogManager.GetLogger(typeof(FrameStreamBDR));
    }
}
