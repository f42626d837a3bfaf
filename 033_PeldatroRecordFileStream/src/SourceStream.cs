/*
 * Presents an ordered list of recorded archive files as one continuous stream of frames.
 * GetFrameStream opens each file on demand and caches one FrameStream per full path in
 * createdStreams. curFrameStream marks the file being read, and the seek and read methods move it
 * across file boundaries while skipping paths registered in corruptedFiles. Totals for duration,
 * bytes, frame count and frame rate walk the file rows inside a time bound, trim the edge files in
 * proportion, and stay cached until the file list is replaced or reloaded. Most public members
 * first check the boxed isDisposed flag, then take sourceLocked around the file list and current
 * stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Data;
using log4net;
using System.Reflection;
using VideoSource;
using Peldatro.CameraStream;
using Peldatro.DifferentPublishExceptions;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.RecordStorage;
using Peldatro.ApplicationEnviroment;
using Peldatro.FFmpegWrapper;
using Peldatro.AudioVideoFormats;
using System.Linq;

namespace Peldatro.RecordFileStream
{
    /// <summary>
    /// Reading follows a fixed order. A seek with GetNearIntraFrame, or a RestoreContext, sets
    /// curFrameStream, and GetNextFrame then reads onward from it; without that first step the
    /// reads return null. Every frame handed out is a shared template that the next read
    /// overwrites.
    /// </summary>
    public class SourceStream : IDisposable, ICloneable
    {
        /// <summary>
        /// One log4net logger shared by all instances and named after this class; the debug
        /// messages below are formatted only when debug logging is enabled.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Running totals of the time spent in each stage. GetFrameStream and GetFrameStatistic
        /// keep adding to them across calls, and only Clear, reached through ClearStatistic, resets
        /// them.
        /// </summary>
        public class SourceStreamOperationStatistic : ICloneable
        {
            /// <summary>
            /// Длительность, затраченная на операции создания FrameStream
            /// </summary>
            public TimeSpan CreateFrameStreamDuration { get; set; }
            /// <summary>
            /// Длительность, затраченная на операции открытия FrameStream
            /// </summary>
            public TimeSpan OpenFrameStreamDuration { get; set; }
            /// <summary>
            /// Длительность, затраченная на операции слияния списков статистики FrameStream
            /// </summary>
            public TimeSpan UnionFrameStatisticDuration { get; set; }
            /// <summary>
            /// Длительность, затраченная на операцию формирования списка статистики FrameStream (на клиенте или доступ к файлу или доступ к индексу)
            /// </summary>
            public TimeSpan FrameStreamCreateFrameStatisticDuration { get; set; }
            /// <summary>
            /// Длительность, затраченная на операцию обработки списка статистики FrameStream (групповой фильтр или формирование ответа)
            /// </summary>
            public TimeSpan FrameStreamProcessingFrameStatisticDuration { get; set; }
            /// <summary>
            /// Длительность, затраченная на операции проверки параметров FrameStream
            /// </summary>
            public TimeSpan FrameStreamCheckParametersDuration { get; set; }
            /// <summary>
            /// Длительность, затраченная на операции поиска дыр в FrameStream
            /// </summary>
            public TimeSpan FrameStreamAnalizeMetadataDuration { get; set; }
            /// <summary>
            /// Длительность, затраченная на операцию ожидания доступа к блокировке
            /// </summary>
            public TimeSpan LockWaitDuration { get; set; }

            public SourceStreamOperationStatistic()
            {
                Clear();
            }
            /// <summary>
            /// Очищает всю статистику
            /// </summary>
            public void Clear()
            {
                CreateFrameStreamDuration = new TimeSpan();
                OpenFrameStreamDuration = new TimeSpan();
                UnionFrameStatisticDuration = new TimeSpan();
                FrameStreamCreateFrameStatisticDuration = new TimeSpan();
                FrameStreamProcessingFrameStatisticDuration = new TimeSpan();
                FrameStreamCheckParametersDuration = new TimeSpan();
                FrameStreamAnalizeMetadataDuration = new TimeSpan();
                LockWaitDuration = new TimeSpan();
            }

            /// <summary>
            /// Returns a snapshot. TimeSpan is a value type, so the copy keeps the totals as they
            /// are now, and later additions to this instance don't reach it.
            /// </summary>
            public object Clone()
            {
                return new SourceStreamOperationStatistic()
                {
                    CreateFrameStreamDuration = new TimeSpan(CreateFrameStreamDuration.Ticks),
                    UnionFrameStatisticDuration = new TimeSpan(UnionFrameStatisticDuration.Ticks),
                    OpenFrameStreamDuration = new TimeSpan(OpenFrameStreamDuration.Ticks),
                    FrameStreamCreateFrameStatisticDuration = new TimeSpan(FrameStreamCreateFrameStatisticDuration.Ticks),
                    FrameStreamProcessingFrameStatisticDuration = new TimeSpan(FrameStreamProcessingFrameStatisticDuration.Ticks),
                    FrameStreamCheckParametersDuration = new TimeSpan(FrameStreamCheckParametersDuration.Ticks),
                    FrameStreamAnalizeMetadataDuration = new TimeSpan(FrameStreamAnalizeMetadataDuration.Ticks),
                    LockWaitDuration = new TimeSpan(LockWaitDuration.Ticks),
                };
            }
        }

        /// <summary>
        /// Created once in the constructor and replaced nowhere else, so a reference a caller holds
        /// keeps seeing the new totals.
        /// </summary>
        public SourceStreamOperationStatistic OperationStatistic { get; private set; }

        /// <summary>
        /// Receives a percentage from CalculateVideoFrameRate: one step for each sampled file, then
        /// a final 100.
        /// </summary>
        public delegate void FramerateProgressHandler(Int32 percent);
        /// <summary>
        /// Backing field of the event. CalculateVideoFrameRate reads and invokes it directly, and
        /// it is null while no handler is attached.
        /// </summary>
        private FramerateProgressHandler FramerateProgressHandlerEvent;
        public event FramerateProgressHandler FramerateProgress
        {
            // Lock-free subscribe. It reads the current delegate, builds a combined one, and
            // stores it only if the field still holds what was read. If another thread changed the
            // field meanwhile, CompareExchange returns that newer value and the loop retries with
            // it, so no concurrent subscription is lost.
            add
            {
                FramerateProgressHandler delegatEventGET_KeyboardControl;
                FramerateProgressHandler delegatEventSET_KeyboardControl;
                FramerateProgressHandler delegatEventWAS_KeyboardControl = FramerateProgressHandlerEvent;
                do
                {
                    delegatEventGET_KeyboardControl = delegatEventWAS_KeyboardControl;
                    delegatEventSET_KeyboardControl = (FramerateProgressHandler)Delegate.Combine(delegatEventGET_KeyboardControl, value);
                    delegatEventWAS_KeyboardControl = System.Threading.Interlocked.CompareExchange(ref FramerateProgressHandlerEvent, delegatEventSET_KeyboardControl, delegatEventGET_KeyboardControl);
                } while (delegatEventWAS_KeyboardControl != delegatEventGET_KeyboardControl);
            }
            // Mirrors the add accessor with Delegate.Remove. Removing a handler that isn't
            // attached leaves the list as it is, and removing the last one sets the field back to
            // null.
            remove
            {
                FramerateProgressHandler delegatEventGET_KeyboardControl;
                FramerateProgressHandler delegatEventSET_KeyboardControl;
                FramerateProgressHandler delegatEventWAS_KeyboardControl = FramerateProgressHandlerEvent;
                do
                {
                    delegatEventGET_KeyboardControl = delegatEventWAS_KeyboardControl;
                    delegatEventSET_KeyboardControl = (FramerateProgressHandler)Delegate.Remove(delegatEventGET_KeyboardControl, value);
                    delegatEventWAS_KeyboardControl = System.Threading.Interlocked.CompareExchange(ref FramerateProgressHandlerEvent, delegatEventSET_KeyboardControl, delegatEventGET_KeyboardControl);
                } while (delegatEventWAS_KeyboardControl != delegatEventGET_KeyboardControl);
            }
        }

        /// <summary>
        /// Archive source queried by LoadFileList(ip, channel, timeScope, port); while it is null,
        /// that overload loads nothing. Dispose sets it to null.
        /// </summary>
        private RecordStorage.RecordStorage recordStorage;
        public RecordStorage.RecordStorage RecordStorage { get { return recordStorage; } set { recordStorage = value; } }

        /// <summary>
        /// A boxed Boolean that serves both as the disposed flag and as the lock object for
        /// checking it; the `is bool` test followed by the cast reads the value. Dispose assigns a
        /// new boxed true, so any lock taken on isDisposed afterwards is on that new object.
        /// </summary>
        protected object isDisposed = false;

        #region Конструкторы
        /// <summary>
        /// Only the statistics are created here. The empty list from the field initializer has no
        /// FileDescriptionUpdateHandler subscription; that is attached only when Files is assigned.
        /// </summary>
        public SourceStream()
        {
            OperationStatistic = new SourceStreamOperationStatistic();
        }
        #endregion

        #region Данные
        #region Шаблоны кадров
        /// <summary>
        /// Frame objects reused for every read, looked up by their runtime type and added by
        /// GetFrameBlankForFrameStream and IncludeFrameBar. Dispose disposes them, so a caller that
        /// keeps a frame past one read must clone it, as GetGopGroup does.
        /// </summary>
        private List<RawFrame> frameTemplates = new List<RawFrame>();
        /// <summary>
        /// For frame streams whose frame type is static, maps the FrameStream type to its template,
        /// so a lookup needs no new blank. Several stream types can map to the same template.
        /// </summary>
        private Dictionary<Type, RawFrame> frameBlanks = new Dictionary<Type, RawFrame>();
        /// <summary>
        /// Registers the blank for a stream type. If a template of the same frame type already
        /// exists, that template is mapped and the passed frame is dropped; otherwise the passed
        /// frame becomes a new template. type must not be mapped yet, because Dictionary.Add throws
        /// ArgumentException on a duplicate key.
        /// </summary>
        private void IncludeFrameBar(Type type, RawFrame frame)
        {
            foreach (RawFrame f in frameTemplates)
            {
                if (f.GetType() == frame.GetType())
                {
                    lock (frameBlanks)
                    {
                        frameBlanks.Add(type, f);
                    }
                    // Null marks that an existing template was reused, which skips the add step
                    // below.
                    frame = null;
                    break;
                }
            }

            if (frame != null)
            {
                lock (frameTemplates)
                {
                    frameTemplates.Add(frame);
                }
                lock (frameBlanks)
                {
                    frameBlanks.Add(type, frame);
                }
            }
        }
        #endregion

        #region Таймер для поддержки непрерывности видеоиндекса
        /// <summary>
        /// Created by CreateForwardOpenTimer and removed by Dispose. Each tick opens the file that
        /// follows the current one ahead of time.
        /// </summary>
        private System.Timers.Timer forwardOpenTimer = null;
        /// <summary>
        /// Creates the timer once with a 30000 ms interval and starts it. A later call only starts
        /// the same timer again, without adding a second Elapsed handler.
        /// </summary>
        private void CreateForwardOpenTimer()
        {
            if (forwardOpenTimer == null)
            {
                forwardOpenTimer = new System.Timers.Timer();
                forwardOpenTimer.Interval = 30000;
                forwardOpenTimer.Elapsed += new ElapsedEventHandler(forwardOpenTimer_Elapsed);
            }
            forwardOpenTimer.Start();
        }
        /// <summary>
        /// Runs on a thread-pool thread, because System.Timers.Timer raises Elapsed there. It opens
        /// the file following the current one through GetFrameStream, so that file is created,
        /// opened and cached before playback reaches it. curFrameStream is not changed.
        /// </summary>
        private void forwardOpenTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            System.Timers.Timer timer = (System.Timers.Timer)sender;
            // Stopping first keeps ticks from overlapping while a slow open is in progress. The
            // finally block restarts the timer whether or not the open failed.
            timer.Stop();
            // A pool thread doesn't take the application's culture, so it is set on each tick
            // before any message is formatted.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            try
            {
                if (curFrameStream != null)
                {
                    DateTime registrationDate = DateTime.MinValue;
                    String fn = GetNextFileName(curFrameStream.FileFullName, out registrationDate);
                    // An empty name means no later non-corrupted file exists, so nothing is opened
                    // on this tick.
                    if (fn != String.Empty)
                    {
                        GetFrameStream(fn, registrationDate);
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Other failures are published wrapped in StreamForwardOpenException, and the
                // timer still restarts in finally.
                ExceptionManager.Publish(new StreamForwardOpenException(ex));
            }
            finally
            {
                timer.Start();
            }
        }
        #endregion

        #region Параметры источника
        /// <summary>
        /// Source parameters remembered from the last LoadFileList(ip, channel, timeScope, port)
        /// call. That method compares them with its arguments to decide whether to reload.
        /// </summary>
        private String ip = "";
        private Int32 channel = -1;
        #endregion
        #region Данные Архива
        public String IP { get { return ip; } }
        public Int32 Channel { get { return channel; } }

        private UInt16 port = 0;
        public UInt16 Port { get { return port; } }
        /// <summary>
        /// Null until the first load, which forces that load even when the other parameters match
        /// their defaults.
        /// </summary>
        private VideoSource.TimeSpanBound timeBounds;
        public VideoSource.TimeSpanBound TimeBounds { get { return timeBounds; } }

        /// <summary>
        /// Rows of the loaded archive files, each with destination, filename, timetag and
        /// close_timetag. The walks below take row order as time order: GetFrameStatistic stops at
        /// the first row that starts after the bound, and GetPreviousFileName returns the row just
        /// before.
        /// </summary>
        private RecordFileList files = new RecordFileList();
        /// <summary>
        /// Swapping the list moves the FileDescriptionUpdateHandler subscription from the old list
        /// to the new one under sourceLocked. value must not be null, because the subscription line
        /// dereferences it after files has been replaced.
        /// </summary>
        public RecordFileList Files { get { return files; } set
        {
            if (files != value)
            {
                lock (sourceLocked)
                {
                    if (files != null)
                        files.FileDescriptionUpdateHandler -= new RecordFileList.FileDescriptionUpdateDelegate(files_FileDescriptionUpdateHandler);
                    files = value;
                    files.FileDescriptionUpdateHandler += new RecordFileList.FileDescriptionUpdateDelegate(files_FileDescriptionUpdateHandler);
                }
            }
            // Clearing the cached frame rate and totals makes the next read recompute them from
            // the new files.
            videoFrameRate = 0;
            totalDuration = totalBytes = totalVideoFrames = 0;
        } }

        /// <summary>
        /// Bounds of the loaded list, or DateTime.MinValue for both once Dispose has set files to
        /// null.
        /// </summary>
        public DateTime LowTimeBound { get { return files == null ? DateTime.MinValue : files.LowTimeBound; } }
        public DateTime HighTimeBound { get { return files == null ? DateTime.MinValue : files.HighTimeBound; } }
        #endregion
        #region Данные Обработчика
        /// <summary>
        /// Names of the file now being read, or an empty string when no file is current.
        /// </summary>
        public String FileName { get { return curFrameStream == null ? "" : curFrameStream.FileName; } }
        public String FileFullName { get { return curFrameStream == null ? "" : curFrameStream.FileFullName; } }

        /// <summary>
        /// False when no file is current. GetFrameStream and files_FileDescriptionUpdateHandler
        /// keep the stream's own value up to date.
        /// </summary>
        public bool IsFileComplete { get { return curFrameStream == null ? false : curFrameStream.IsFileComplete; } }

        /// <summary>
        /// Used only as the source label in the log message of LoadFileList, which falls back to IP
        /// when this is null or empty.
        /// </summary>
        public String StreamName { get; set; }

        /// <summary>
        /// Zero stands for "not yet computed". Every LoadFileList call and the Files setter set it
        /// back to zero.
        /// </summary>
        private Double videoFrameRate;
        //Текущая частота кадров
        public Double VideoFrameRate {
            // Computed on first read over the whole list. A list with no readable file gives 0, so
            // it is computed again on every read.
            get
            {
                if (videoFrameRate == 0)
                    videoFrameRate = CalculateVideoFrameRate(new TimeSpanBound(LowTimeBound, HighTimeBound));
                return videoFrameRate;
            } 
        }

        private Int64 totalDuration;
        /// <summary>
        /// Sum of the file durations in milliseconds over the whole list. It is computed on first
        /// read and cached like VideoFrameRate, with zero meaning not yet computed.
        /// </summary>
        public Int64 TotalDuration {
            get
            {
                if (totalDuration == 0)
                    totalDuration = CalculateTotalDuration(new TimeSpanBound(LowTimeBound, HighTimeBound));
                return totalDuration;
            } 
        }

        private Int64 totalBytes;
        /// <summary>
        /// Bytes of all files in the list, trimmed in proportion at the list bounds and cached,
        /// with zero meaning not yet computed.
        /// </summary>
        public Int64 TotalBytes {
            get
            {
                if (totalBytes == 0)
                    totalBytes = CalculateTotalBytes(new TimeSpanBound(LowTimeBound, HighTimeBound));
                return totalBytes;
            } 
        }

        /// <summary>
        /// Not cached: recomputed on each read from the current stream time to the high bound. For
        /// example, if the list spans 60 minutes and the stream is 45 minutes in, only the bytes of
        /// the last 15 minutes are counted, trimmed in proportion inside the file that holds the
        /// current time.
        /// </summary>
        public Int64 RemainingBytes
        {
            get
            {
                var timeBound = new TimeSpanBound(LowTimeBound, HighTimeBound);
                if (curFrameStream != null)
                    timeBound.lowBound = curFrameStream.StreamTime;
                return CalculateTotalBytes(timeBound);
            }
        }

        private Int64 totalVideoFrames;
        /// <summary>
        /// Video frames in the whole list, trimmed in proportion at the list bounds and cached,
        /// with zero meaning not yet computed.
        /// </summary>
        public Int64 VideoFramesTotalCount
        {
            get
            {
                if (totalVideoFrames == 0)
                    totalVideoFrames = CalculateTotalVideoFrames(new TimeSpanBound(LowTimeBound, HighTimeBound));
                return totalVideoFrames;
            }
        }

        #region GetAudioVideoFormats
        /// <summary>
        /// Opens every non-corrupted file in the list and collects the distinct parameter sets,
        /// where "distinct" follows AudioVideoParameters equality as used by List.Contains. A file
        /// that throws is registered as corrupted and skipped. Returns null when the object is
        /// disposed during the walk or on ThreadAbortException, and an empty list when no file
        /// could be read.
        /// </summary>
        public List<AudioVideoParameters> GetAudioVideoFormats()
        {
            List<AudioVideoParameters> ret = new List<AudioVideoParameters>();
            foreach (DataRow dr in this.Files.Rows)
            {
                String fileName = RecordFileList.GetFullFileName(dr);
                if (corruptedFiles.Contains(fileName)) continue;
                // Checked before each file, so a Dispose that runs during the walk ends it with
                // null.
                if (isDisposed is bool && (bool)isDisposed)
                    return null;
                FrameStream frameStream = null;
                try
                {
                    frameStream = this.GetFrameStream(dr);
                }
                catch (ThreadAbortException)
                {
                    return null;
                }
                catch (Exception ex)
                {
                    RegisterCorruptedFile(fileName);
                    ExceptionManager.Publish(new FrameStatisticObtainingException(fileName, ex));
                }

                if (frameStream != null)
                {
                    AudioVideoParameters parameters = new AudioVideoParameters(frameStream.VideoFormat, frameStream.Resolution, 0, frameStream.VideoFrameRate,
                                    frameStream.AudioFormat, frameStream.WaveFormat, 0, 0);

                    if (!ret.Contains(parameters))
                        ret.Add(parameters);
                }
            }
            return ret;
        }
        #endregion
        /// <summary>
        /// Milliseconds from the list's low bound to the current stream time; 0 when disposed or
        /// when no file is current. For example, a stream time 5.25 seconds after LowTimeBound
        /// gives 5250.
        /// </summary>
        public Int64 Position
        {
            get
            {
                lock (isDisposed)
                {
                    if (isDisposed is bool && (bool)isDisposed)
                        return 0;
                }
                DateTime streamTime = DateTime.MinValue;
                lock (sourceLocked)
                {
                    if (curFrameStream != null)
                        streamTime = curFrameStream.StreamTime;
                }
                if (streamTime != DateTime.MinValue)
                    return (Int64)(streamTime - LowTimeBound).TotalMilliseconds;
                return 0;
            }
        }

        /// <summary>
        /// Absolute time of the current stream, or DateTime.MinValue when disposed or when no file
        /// is current.
        /// </summary>
        public DateTime PresentTime
        {
            get
            {
                lock (isDisposed)
                {
                    if (isDisposed is bool && (bool)isDisposed)
                        return DateTime.MinValue;
                }
                DateTime cur_time = DateTime.MinValue;
                lock (sourceLocked)
                {
                    if (curFrameStream != null)
                        cur_time = curFrameStream.StreamTime;
                }
                return cur_time;
            }
        }
        #endregion

        #region Хранилище открытых потоков видеокадров
        /// <summary>
        /// Cache of frame streams by full path, filled by GetFrameStream and by LoadFileList with
        /// supplied streams. An entry is reused on every later request for the same path and stays
        /// until Dispose.
        /// </summary>
        private Dictionary<String, FrameStream> createdStreams = new Dictionary<string, FrameStream>();
        /// <summary>
        /// Result of the directory check in FileIsAvailable, one entry per directory. A false entry
        /// is never checked again, so an unreachable directory stays unreachable for this instance.
        /// </summary>
        private Dictionary<String, Boolean> validateDirectories = new Dictionary<string, Boolean>();
        /// <summary>
        /// Streams supplied by the caller through LoadFileList(DataTable, List&lt;FrameStream&gt;).
        /// Dispose doesn't dispose these; DisposeExternalStreams does.
        /// </summary>
        private Dictionary<String, FrameStream> externalStreams = new Dictionary<string, FrameStream>();
        /// <summary>
        /// Full paths that failed to open or read. Entries are only ever added, and the navigation
        /// methods and totals skip these paths.
        /// </summary>
        private List<String> corruptedFiles = new List<String>();
        #endregion
        #endregion

        #region Синхронизация
        //Объект синхронизации
        private Object sourceLocked = new Object();
        #endregion

        #region Выпоняющие функции
        //Cтабильный указатель на обработанный файл
        private FrameStream curFrameStream;
        
        /// <summary>
        /// True only after LoadFileList received a preloadable stream and created the pool.
        /// DisposeExternalStreams makes it false again.
        /// </summary>
        public bool IsPreloadSupported { get { return preloadedFrameStreamPool != null; } }
        
        /// <summary>
        /// Asks the file list which file covers time and returns its full name and registration
        /// time. Returns an empty string with DateTime.MinValue when disposed or when files is
        /// null. Corrupted files are not filtered here; GetNearIntraFrame skips them afterwards.
        /// </summary>
        public String GetFileNameByTime(DateTime time, out DateTime registrationTime)
        {
            registrationTime = DateTime.MinValue;
            lock (isDisposed)
            {
                if (isDisposed is bool && (bool)isDisposed)
                    return String.Empty;
            }

            lock (sourceLocked)
            {
                if (files != null)
                    return files.GetFullFileNameOnTime(time, out registrationTime);
            }
            return String.Empty;
        }

        /// <summary>
        /// Steps forward from fileName until it finds a file not in corruptedFiles. For example,
        /// with files A, B and C where B is corrupted, the next name after A is C, with C's
        /// registration time. Returns an empty string at the end of the list. Callers such as
        /// GetNearIntraFrame already hold sourceLocked; Monitor locks are reentrant on one thread,
        /// so taking it again doesn't block.
        /// </summary>
        public String GetNextFileName(String fileName, out DateTime registrationTime)
        {
            registrationTime = DateTime.MinValue;
            lock (isDisposed)
            {
                if (isDisposed is bool && (bool)isDisposed)
                    return String.Empty;
            }

            lock (sourceLocked)
            {
                if (files != null)
                {
                    String nextFileName = files.GetNextFileName(fileName, out registrationTime);
                    while (nextFileName.Length > 0)
                    {
                        if (!corruptedFiles.Contains(nextFileName))
                            break;
                        nextFileName = files.GetNextFileName(nextFileName, out registrationTime);
                    }

                    return nextFileName;
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Walks the rows in order and returns the last file before fileName that is not corrupted.
        /// It returns an empty string when fileName is first or not found. registrationTime is
        /// taken from the row of the file returned.
        /// </summary>
        public String GetPreviousFileName(String fileName, out DateTime registrationTime)
        {
            registrationTime = DateTime.MinValue;
            lock (isDisposed)
            {
                if (isDisposed is bool && (bool)isDisposed)
                    return String.Empty;
            }

            lock (sourceLocked)
            {
                if (files != null)
                {
                    String fn;
                    String previousFileName = String.Empty;
                    DateTime previousRegistrationTime = DateTime.MinValue;
                    foreach (DataRow dr in files.Rows)
                    {
                        // Joins destination and filename with a backslash and compares the result
                        // with fileName exactly and case-sensitively, so fileName must have this
                        // same form.
                        fn = (String)dr["destination"] + "\\" + (String)dr["filename"];
                        if (fn == fileName)
                        {
                            registrationTime = previousRegistrationTime;
                            return previousFileName;
                        }                        
                        // Corrupted rows are walked but not remembered, so the result is the
                        // nearest earlier good file. For example, with rows A, B and C where B is
                        // corrupted, the file before C is A, with A's timetag.
                        if (!corruptedFiles.Contains(fn)) { previousFileName = fn; previousRegistrationTime = Convert.ToDateTime(dr["timetag"]); }
                    }
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Uses the row's full file name, and its timetag as the registration date for a stream
        /// created now.
        /// </summary>
        public FrameStream GetFrameStream(DataRow fileDataRow)
        {
            return GetFrameStream(RecordFileList.GetFullFileName(fileDataRow), Convert.ToDateTime(fileDataRow["timetag"]));
        }
        /// <summary>
        /// The row's stream, or null for a file that can't be read: that file is registered as
        /// corrupted, so the totals skip it.
        /// </summary>
        private FrameStream GetReadableFrameStream(DataRow fileDataRow)
        {
            try
            {
                return GetFrameStream(fileDataRow);
            }
            catch (ThreadAbortException)
            {
                // An abort is rethrown, so it doesn't mark the file as corrupted.
                throw;
            }
            catch (Exception ex)
            {
                RegisterCorruptedFile(RecordFileList.GetFullFileName(fileDataRow));
                ExceptionManager.Publish(ex);
                return null;
            }
        }
        /// <summary>
        /// Passes fileName through files.GetFullFileNameOnName before the lookup, so the cache key
        /// is whatever that method returns. A stream first created here gets DateTime.MinValue as
        /// its registration date.
        /// </summary>
        public FrameStream GetFrameStream(String fileName)
        {
            if (files != null)
                fileName = files.GetFullFileNameOnName(fileName);
            return GetFrameStream(fileName, DateTime.MinValue);
        }

        /// <summary>
        /// Returns the cached or newly created stream for fileName, opened and with IsFileComplete
        /// refreshed. It returns null when disposed, when the directory or file isn't available (a
        /// warning is logged), or when creation yields nothing. Exceptions from creating or opening
        /// reach the caller, and nothing is cached for a failed creation. Time spent waiting for
        /// each lock is added to LockWaitDuration.
        /// </summary>
        public FrameStream GetFrameStream(String fileName, DateTime registrationDate)
        {
            DateTime tStart = DateTime.Now;
            lock (isDisposed)
            {
                // The wait is measured from before the lock statement, so it includes time spent
                // blocked by other threads.
                OperationStatistic.LockWaitDuration += DateTime.Now - tStart;
                if (isDisposed is bool && (bool)isDisposed)
                    return null;
            }

            FrameStream ret = null;
            //Блокировка от нескольких потоков
            tStart = DateTime.Now;
            lock (createdStreams)
            {
                OperationStatistic.LockWaitDuration += DateTime.Now - tStart;
                // Checking and creating under one lock keeps two threads from creating the same
                // stream twice. While one file is being created and opened, lookups of every other
                // file wait as well.
                if (!createdStreams.ContainsKey(fileName))
                {
                    FileInfo fi = new FileInfo(fileName);
                    DateTime tStart2 = DateTime.Now;
                    if (FileIsAvailable(fi))
                    {   
                        // Opened at creation; the IsOpen check below matters only for cached
                        // streams that are no longer open.
                        ret = CreateFrameStream(fi, registrationDate, true);
                        if (ret != null)
                        {
                            OperationStatistic.CreateFrameStreamDuration += DateTime.Now - tStart2;
                            createdStreams.Add(fileName, ret);
                        }                                                                         
                    }
                    else
                        log.Warn(String.Format(Messages.Log_MissingFileDetected, fileName, fi.FullName));
                }
                else
                {
                    ret = createdStreams[fileName];
                }
            }
            //Блокировка от нескольких потоков
            // Можно было бы сделать попроще, если бы в каждый объект класса наследника был включен свой мутекс, но это не правильно для опирации с закрытыми классами

            if (ret != null)
            {
                tStart = DateTime.Now;
                // Locking the stream object serializes Open and the completeness update for that
                // file across threads without holding createdStreams. Inside it, sourceLocked is
                // taken for the file list.
                lock (ret)
                {
                    OperationStatistic.LockWaitDuration += DateTime.Now - tStart;
                    if (!ret.IsOpen)
                    {
                        // A preloadable stream that isn't loaded yet is first loaded through the
                        // pool, and only then opened.
                        if (ret is IPreloaded && !((IPreloaded)ret).IsLoaded && preloadedFrameStreamPool != null)
                            preloadedFrameStreamPool.Load(ret.FileFullName);
                        ret.Open();
                        // The stream's own stage durations are added each time it is opened here.
                        OperationStatistic.OpenFrameStreamDuration += ret.OperationStatistic.OpenStreamDuration;
                        OperationStatistic.FrameStreamCheckParametersDuration += ret.OperationStatistic.CheckStreamParametersDuration;
                        OperationStatistic.FrameStreamAnalizeMetadataDuration += ret.OperationStatistic.AnalizeMetadataDuration;
                    }
                    tStart = DateTime.Now;
                    lock (sourceLocked)
                    {
                        OperationStatistic.LockWaitDuration += DateTime.Now - tStart;
                        if (files != null)
                            ret.IsFileComplete = ret is IPreloaded ? (ret as IPreloaded).IsLoaded : files.IsFileComplete(ret.FileFullName);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Picks the FrameStream implementation from the lower-cased extension, so .MP4 and .mp4
        /// are treated alike; .mp6, .h264 and .264 share one reader. With withOpen false the stream
        /// is created but not opened; LoadFileList uses this to read Duration. Any failure,
        /// including an unknown extension, leaves as FrameStreamException, except
        /// ThreadAbortException, which passes unchanged.
        /// </summary>
        public static FrameStream CreateFrameStream(FileInfo fileInfo, DateTime registrationTime, bool withOpen = false)
        {
            FrameStream ret = null;
            try
            {
                switch (fileInfo.Extension.ToLower())
                {
                    case ".mp6":
                    case ".h264":
                    case ".264":
                        ret = new FrameStreamMP6(fileInfo.FullName, registrationTime);
                        break;
                    case ".dravinia":
                        ret = new FrameStreamDRAVINIA(fileInfo.FullName, registrationTime);
                        break;
                    case ".avi":
                        ret = new FrameStreamAVI(fileInfo.FullName, registrationTime);
                        break;
                    case ".mp4":
                        ret = new FrameStreamMP4(fileInfo.FullName, registrationTime);
                        break;
                    case ".flv":
                        ret = new FrameStreamFLV(fileInfo.FullName, registrationTime);
                        break;
                    default:
                        // Thrown inside the try, so the catch below wraps it in
                        // FrameStreamException like any other failure.
                        throw new UnknownContainerTypeException(fileInfo.Extension);
                };
                if (ret != null)
                {
                    if (withOpen)
                        ret.Open();
                }
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception exc)
            {
                // Only an .avi file whose first reader threw FileOpeningException gets a second
                // try with FrameStreamFFmpeg, after the whole exception chain is logged as a
                // warning.
                if (exc is FileOpeningException && fileInfo.Extension.ToLower() == ".avi")
                {
                    try
                    {
                        String sMsg = "";
                        String sPref = "";
                        // Each level of the inner-exception chain goes on its own line with one
                        // more dash: an outer message A with inner message B gives the lines -A
                        // and --B.
                        for (Exception ex = exc; ex != null; ex = ex.InnerException)
                        {
                            sPref += "-";
                            sMsg += Environment.NewLine + sPref + ex.Message;
                        }
                        log.Warn(String.Format(Messages.Log_FileOpenedByNonStandardContainer, fileInfo.FullName, "FrameStreamFFmpeg", sMsg));
                        ret = new FrameStreamFFmpeg(fileInfo, registrationTime);
                        if (ret != null)
                        {
                            if (withOpen)
                                ret.Open();
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // If the fallback reader fails as well, its exception, not the first one,
                        // is wrapped.
                        throw new FrameStreamException(fileInfo.FullName, ex);
                    }
                }
                else
                    throw new FrameStreamException(fileInfo.FullName, exc);
            }
            return ret;
        }

        /// <summary>
        /// Adds the path only once and logs an error only that first time, so registering the same
        /// file again from another method logs nothing. Null or empty names are ignored.
        /// </summary>
        private void RegisterCorruptedFile(String fileName)
        {
            Boolean isFirstDetected = false;
            if (!String.IsNullOrEmpty(fileName))
            {
                lock (corruptedFiles)
                {
                    if (!corruptedFiles.Contains(fileName))
                    {
                        isFirstDetected = true;
                        corruptedFiles.Add(fileName);
                    }
                }
            }
            if (isFirstDetected)
            {
                log.Error(String.Format(Messages.Log_CorruptedFileDetected, fileName));
            }
        }

        /// <summary>
        /// Defaults to the next closest keyframe.
        /// </summary>
        public RawFrame GetNearIntraFrame(DateTime desiredTime)
        {
            return GetNearIntraFrame(desiredTime, PositionSeekType._SeekNextClosestKeyframe);
        }
        /// <summary>
        /// Finds the file covering desiredTime, makes it current and asks it for a keyframe
        /// position, then reads the frame at that position into a shared template. If the first
        /// file has no suitable keyframe, one neighbouring file is tried: the previous one for
        /// _SeekPrevKeyframe, the next one for the two next-keyframe types. Returns null when
        /// disposed, when no file matches or when no keyframe is found; whenever the result is
        /// null, curFrameStream is cleared.
        /// </summary>
        public RawFrame GetNearIntraFrame(DateTime desiredTime, VideoSource.PositionSeekType type)
        {
            if (log.IsDebugEnabled)
                log.Debug(String.Format(Messages.Log_GetNearIntraFrameStarted, IP, desiredTime.ToString("HH:mm:ss.fff (yyyy-MM-dd)"), type));

            lock (isDisposed)
            {
                if (isDisposed is bool && (bool)isDisposed)
                    return null;
            }

            RawFrame ret = null;
            String fn = String.Empty;
            try
            {
                if (files != null)
                {
                    DateTime registrationTime = DateTime.MinValue;
                    fn = GetFileNameByTime(desiredTime, out registrationTime);
                    FrameStream fs = null;
                    Int64 fp = -1;
                    bool isSearchFinished = false;
                    int vfcount = 0;
                    // vfcount counts the files searched. The retry condition below needs vfcount <
                    // 2, so at most two files are asked for a position.
                    while (fn != String.Empty && !isSearchFinished)
                    {
                        isSearchFinished = true;
                        vfcount++;
                        // Corrupted files are skipped by moving forward, whatever the seek
                        // direction.
                        while (fn != String.Empty && corruptedFiles.Contains(fn))
                        {
                            lock (sourceLocked)
                            {
                                fn = GetNextFileName(fn, out registrationTime);
                            }
                        }
                        if (fn == String.Empty)
                            break;
                        fs = GetFrameStream(fn, registrationTime);
                        // A null stream, for example from a disposed object or an unavailable
                        // file, ends the search with no frame.
                        if (fs == null)
                            break;
                        lock (sourceLocked)
                        {
                            // curFrameStream is set before the position is known, so after a
                            // failed search it points at the last file tried until finally clears
                            // it.
                            curFrameStream = fs;
                            fp = curFrameStream.GetNearIntraPosition(desiredTime, type);
                            if (fp == -1 && vfcount < 2)
                            {
                                if (type == PositionSeekType._SeekPrevKeyframe)
                                {
                                    fn = GetPreviousFileName(fn, out registrationTime);
                                    isSearchFinished = false;
                                }
                                else if (type == PositionSeekType._SeekNextKeyframe || type == PositionSeekType._SeekNextClosestKeyframe)
                                {
                                    fn = GetNextFileName(fn, out registrationTime);
                                    isSearchFinished = false;
                                }
                            }
                        }
                    }
                    if (fp != -1)
                    {
                        // The returned frame is the shared template, so the next read from a
                        // stream of the same frame type overwrites it.
                        ret = GetFrameBlankForFrameStream(fs);

                        if (!curFrameStream.GetFrame(fp, ret))
                            ret = null;
                    }
                }
            }
            catch (ThreadAbortException error)
            {
                throw error;
            }
            catch (Exception ex)
            {
                // An exception whose inner message contains the text HHERR_USER_FULL is swallowed,
                // without registering the file as corrupted and without rethrowing. Any other
                // failure marks the file being searched as corrupted and is rethrown wrapped.
                if (ex.InnerException == null || !ex.InnerException.Message.Contains("HHERR_USER_FULL"))
                {
                    RegisterCorruptedFile(fn);
                    throw new NearIntraFrameFindException(desiredTime, ex);
                }
            }
            finally
            {
                if (log.IsDebugEnabled)
                    log.Debug(String.Format(Messages.Log_GetNearIntraFrameFinished, new Object[] { 
                        IP, 
                        desiredTime.ToString("HH:mm:ss.fff (yyyy-MM-dd)"), 
                        type,
                        ret != null ? String.Format(Messages.FrameDetail, ret.FrameTime.ToString("HH:mm:ss.fff (yyyy-MM-dd)"), fn) : String.Format(Messages.FrameMissing, files.Rows.Count) }));
                // Clearing the current stream on every null result makes a following GetNextFrame
                // return null instead of reading from a half-searched file.
                if (ret == null)
                {
                    lock (sourceLocked)
                    {
                        curFrameStream = null;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Reads the next video frame, moving to the next file at the end of the current one.
        /// </summary>
        public RawFrame GetNextVideoFrame()
        {
            return GetNextFrame(FrameType._VIDEO);
        }

        /// <summary>
        /// Reads the next frame of the given type from the current stream into a shared template.
        /// At the end of a file it moves to the next non-corrupted file and reads that file's first
        /// frame of the type; the current stream changes only if that read succeeds. At most one
        /// file is hopped per call. Null means no current stream, disposed, or no frame found in
        /// the current file or the next one.
        /// </summary>
        public RawFrame GetNextFrame(FrameType type)
        {
            lock (isDisposed)
            {
                if (isDisposed is bool && (bool)isDisposed)
                    return null;
            }
            // No file is current until a seek or RestoreContext has set one.
            if (curFrameStream == null)
                return null;

            RawFrame ret = GetFrameBlankForFrameStream(curFrameStream);
            if (!curFrameStream.GetNextFrame(ret, type))
            {
                ret = null;
                if (files != null)
                {
                    DateTime registrationTime = DateTime.MinValue;
                    String fn = GetNextFileName(curFrameStream.FileFullName, out registrationTime);
                    if (fn != String.Empty)
                    {
                        FrameStream fs = GetFrameStream(fn, registrationTime);
                        if (fs != null)
                        {
                            ret = GetFrameBlankForFrameStream(fs);
                            // If the next file has no frame of this type, null is returned and the
                            // old file stays current.
                            if (fs.GetFirstFrame(ret, type))
                                curFrameStream = fs;
                            else
                            {
                                ret = null;
                            }
                            if (log.IsDebugEnabled)
                                log.Debug(String.Format(Messages.Log_GoToFile, fn, IP, type, ret == null ? Messages.not : ""));
                        }
                    }
                }
            }

            return ret;
        }
        
        //Получение последовательности кадров группы GOP, времена которых не больше wantedFrameTime
        public void GetGopGroup(DateTime wantedFrameTime, List<RawFrame> frames)
        {
            lock (isDisposed)
            {
                if (isDisposed is bool && (bool)isDisposed)
                    return;
            }

            // Starts from the keyframe at or before wantedFrameTime, then collects the following
            // non-key video frames whose times don't pass it. Frames are cloned because each read
            // reuses the shared template. For example, with a keyframe at t and frames every 40
            // ms, a wanted time of t+100 ms collects the keyframe and the frames at t+40 and t+80;
            // the frame at t+120 ends the collection. frames is appended to, not cleared.
            RawFrame frame = GetNearIntraFrame(wantedFrameTime, PositionSeekType._SeekPrevKeyframe);
            if (frame != null)
            {
                frames.Add((RawFrame)frame.Clone());
                while (frame != null)
                {
                    frame = GetNextVideoFrame();
                    if (frame != null)
                    {
                        Int64 pos = frame.StreamPosition;
                        // The first keyframe or later frame ends the group. The stream is moved
                        // back to that frame's position so the next read returns it again.
                        if (frame.Type != FrameType._VIDEO_I && frame.FrameTime <= wantedFrameTime)
                            frames.Add((RawFrame)frame.Clone());
                        else
                        {
                            // A frame without a valid position can't be returned to, so the
                            // collection just ends with the stream past it.
                            if (pos < 0)
                                break;

                            // curFrameStream is the stream that produced this frame, because
                            // GetNextFrame makes a new file current only after reading from it, so
                            // pos belongs to that stream.
                            curFrameStream.StreamPosition = pos;
                            return;
                        }
                    }
                }
            }
        }
        #endregion

        #region Подготовка
        /// <summary>
        /// Checks each directory once by listing its subdirectories and remembers the result in
        /// validateDirectories; after that, only the file's existence is checked. A missing
        /// directory gives false. An IOException on a UNC path (one starting with two backslashes)
        /// prompts for credentials and connects the share; a cancelled prompt or a failed
        /// connection gives false. Called from GetFrameStream under the createdStreams lock.
        /// </summary>
        private bool FileIsAvailable(FileInfo fileInfo)
        {
            if (!validateDirectories.ContainsKey(fileInfo.DirectoryName))
            {
                try
                {
                    // The false placeholder goes in first, so every failing exit below leaves the
                    // directory marked unreachable for later calls.
                    validateDirectories.Add(fileInfo.DirectoryName, false);
                    DirectoryInfo di = fileInfo.Directory;
                    // The listing itself is not used; it only proves the directory can be read.
                    DirectoryInfo[] dis = di.GetDirectories();
                    validateDirectories[fileInfo.DirectoryName] = true;
                }
                catch (DirectoryNotFoundException)
                {
                    return false;
                }
                catch (IOException)
                {
                    if (fileInfo.DirectoryName.Substring(0, 2) == "\\\\")
                    {
                        String userName = "";
                        String clearPassword = "";
                        if (Win32NetApi.PromptForCredentials(fileInfo.DirectoryName, ref userName, ref clearPassword, IntPtr.Zero))
                        {
                            try
                            {
                                Win32NetApi.ConnectSharedFolder(fileInfo.DirectoryName, userName, clearPassword);
                                validateDirectories[fileInfo.DirectoryName] = true;
                           }
                            catch
                            {
                                return false;
                            }
                        }
                        else return false;
                    }
                    else return false;
                }
            }

            // A reachable directory still needs the file itself to exist.
            if (validateDirectories[fileInfo.DirectoryName])
                return ToolsClass.PathFileExists(fileInfo.FullName);

            return false;
        }
       
        /// <summary>
        /// Uses the widest possible bound. Returns null when files is null.
        /// </summary>
        public List<TimeSpanBound> GetTimeSpanBounds()
        {
            return GetTimeSpanBounds(new TimeSpanBound(DateTime.MinValue, DateTime.MaxValue));
        }

        public List<TimeSpanBound> GetTimeSpanBounds(TimeSpanBound outerBound)
        {
            lock (sourceLocked)
            {
                if (files != null)
                    return files.GetTimeSpanBounds(outerBound);
            }
            return null;
        }

        /// <summary>
        /// Captures the current file name and stream position under sourceLocked; with no current
        /// file, the name is empty and the position -1. The lockTaken pattern exits the monitor
        /// only if it was actually entered.
        /// </summary>
        public SourceStreamContext SaveContext()
        {
            SourceStreamContext ret = new SourceStreamContext();
            Boolean lockTaken = false;
            try
            {
                Monitor.Enter(sourceLocked, ref lockTaken);
                ret.fileFullName = FileFullName;
                ret.streamPosition = curFrameStream != null ? curFrameStream.StreamPosition : -1;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(sourceLocked);
            }
            return ret;
        }

        /// <summary>
        /// Reopens the saved file through the cache and seeks to the saved position; an empty name
        /// clears the current file. If the file can't be reached, curFrameStream becomes null, and
        /// a position of -1 leaves the stream where it is. GetFrameStream is called while
        /// sourceLocked is held.
        /// </summary>
        public void RestoreContext(SourceStreamContext context)
        {
            Boolean lockTaken = false;
            try
            {
                Monitor.Enter(sourceLocked, ref lockTaken);
                if (context.fileFullName != "")
                {
                    curFrameStream = GetFrameStream(context.fileFullName);
                    if (curFrameStream != null && context.streamPosition != -1)
                        curFrameStream.StreamPosition = context.streamPosition;
                }
                else
                    curFrameStream = null;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(sourceLocked);
            }
        }
        #endregion

        #region Расчет полноразмерной частоты кадров

        /// <summary>
        /// Averages the frame rate of at most five files inside bound. Each file's rate is its
        /// video frame count divided by the seconds between its first and last frame. Out-of-bound
        /// and corrupted rows don't count toward the five, but files that fail do. Returns 0 when
        /// disposed, on abort, or when no file gives a rate. sourceLocked is held for the whole
        /// walk, including the progress callbacks.
        /// </summary>
        public Double CalculateVideoFrameRate(TimeSpanBound bound)
        {
            lock (isDisposed)
            {
                if (isDisposed is bool && (bool)isDisposed)
                    return 0;
            }

            Double ret = 0;
            lock (sourceLocked)
            {
                if (files != null)
                {
                    List<Double> arr = new List<Double>();
                    int preloadable = 5;
                    int cycle = 0;
                    foreach (DataRow dr in files.Rows)
                    {
                        if (cycle >= preloadable)
                            break;
                        if (Convert.ToDateTime(dr["close_timetag"]) < bound.lowBound || Convert.ToDateTime(dr["timetag"]) > bound.highBound)
                            continue;
                        String fileName = RecordFileList.GetFullFileName(dr);
                        if (corruptedFiles.Contains(fileName)) continue;
                        FrameStream fs = null;
                        try
                        {
                            fs = GetFrameStream(dr);
                        }
                        catch (ThreadAbortException)
                        {
                            return 0;
                        }
                        catch (Exception ex)
                        {
                            RegisterCorruptedFile(fileName);
                            ExceptionManager.Publish(new FramerateDeterminationException(fileName, ex));
                        }
                        // For example, 750 frames between a first and last frame 30 seconds apart
                        // give 25 frames per second.
                        if (fs != null && fs.VideoFramesTotalCount > 0)
                            arr.Add(fs.VideoFramesTotalCount / (fs.LastFrameTime - fs.FirstFrameTime).TotalSeconds);
                        cycle++;
                        if (FramerateProgressHandlerEvent != null)
                            try
                            {
                                // Progress after each counted file is cycle / 5 * 100, so 20, 40,
                                // 60, 80 and 100. An exception from a handler is published and
                                // does not stop the walk.
                                FramerateProgressHandlerEvent((Int32)(((Double)cycle / (Double)preloadable) * 100));
                            }
                            catch (ThreadAbortException) { }
                            catch (Exception ex)
                            {
                                ExceptionManager.Publish(ex);
                            }
                    }
                    if (FramerateProgressHandlerEvent != null)
                        try
                        {
                            // A final 100 is sent when a handler is attached, even when fewer than
                            // five files were counted.
                            FramerateProgressHandlerEvent(100);
                        }
                        catch (ThreadAbortException) { }
                        catch (Exception ex)
                        {
                            ExceptionManager.Publish(ex);
                        }

                    if (arr.Count > 0)
                    {
                        Double sum = 0;
                        foreach (Double a in arr)
                            sum += a;
                        // A plain mean of the per-file rates: files at 25 and 15 frames per second
                        // give 20, whatever their lengths.
                        ret = sum / arr.Count;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Sums, in milliseconds, the durations of readable files whose timetag-to-close_timetag
        /// span overlaps bound, trimming a file that starts before the low bound or ends after the
        /// high bound. Files with zero duration add nothing. Returns 0 if Dispose runs during the
        /// walk.
        /// </summary>
        public Int64 CalculateTotalDuration(TimeSpanBound bound)
        {
            Int64 ret = 0;
            foreach (DataRow dr in files.Rows)
            {
                if (Convert.ToDateTime(dr["close_timetag"]) < bound.lowBound ||
                    Convert.ToDateTime(dr["timetag"]) > bound.highBound)
                    continue;
                lock (isDisposed)
                {
                    if (isDisposed is bool && (bool)isDisposed)
                        return 0;
                    FrameStream fs = GetReadableFrameStream(dr);
                    if (fs != null)
                    {
                        Int64 duration = fs.Duration;
                        if (duration == 0)
                            continue;
                        if (fs.FirstFrameTime < bound.lowBound)
                        {
                            // For example, a 60000 ms file whose first frame is 20 seconds before
                            // the low bound adds 40000 ms.
                            duration -= (Int64)(bound.lowBound - fs.FirstFrameTime).TotalMilliseconds;
                        }
                        else if (fs.FirstFrameTime.AddMilliseconds(duration) > bound.highBound)
                        {
                            // For example, a 60000 ms file ending 15 seconds after the high bound
                            // adds 45000 ms.
                            duration -= (Int64)(fs.FirstFrameTime.AddMilliseconds(duration) - bound.highBound).TotalMilliseconds;
                        }

                        if (duration > 0)
                            ret += duration;
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Sums the bytes of readable overlapping files, removing the bytes for any time outside
        /// bound at the average rate TotalBytes / Duration; here both ends of the same file can be
        /// trimmed. Files with zero bytes or zero duration add nothing.
        /// </summary>
        public Int64 CalculateTotalBytes(TimeSpanBound bound)
        {
            Int64 ret = 0;
            foreach (DataRow dr in files.Rows)
            {
                if (Convert.ToDateTime(dr["close_timetag"]) < bound.lowBound ||
                    Convert.ToDateTime(dr["timetag"]) > bound.highBound)
                    continue;
                lock (isDisposed)
                {
                    if (isDisposed is bool && (bool)isDisposed)
                        return 0;
                    FrameStream fs = GetReadableFrameStream(dr);
                    if (fs != null)
                    {
                        Int64 bytes = fs.TotalBytes;
                        if (bytes == 0 || fs.Duration == 0)
                            continue;
                        if (fs.FirstFrameTime < bound.lowBound)
                        {
                            // The cast turns the milliseconds into an integer first, and
                            // multiplying before dividing keeps the fraction of TotalBytes. For
                            // example, trimming 15000 ms of a 6000000-byte, 60000 ms file removes
                            // 15000 * 6000000 / 60000 = 1500000 bytes.
                            bytes -= (Int64)(bound.lowBound - fs.FirstFrameTime).TotalMilliseconds * fs.TotalBytes / fs.Duration;
                        }
                        if (fs.FirstFrameTime.AddMilliseconds(fs.Duration) > bound.highBound)
                        {
                            bytes -= (Int64)(fs.FirstFrameTime.AddMilliseconds(fs.Duration) - bound.highBound).TotalMilliseconds * fs.TotalBytes / fs.Duration;
                        }

                        if (bytes > 0)
                            ret += bytes;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Counts the video frames of readable overlapping files, trimming the part outside bound
        /// at the file's average frames per millisecond. Files with no frames or zero duration add
        /// nothing, and a Dispose during the walk gives 0.
        /// </summary>
        private Int64 CalculateTotalVideoFrames(TimeSpanBound bound)
        {
            Int64 ret = 0;
            foreach (DataRow dr in files.Rows)
            {
                if (Convert.ToDateTime(dr["close_timetag"]) < bound.lowBound ||
                    Convert.ToDateTime(dr["timetag"]) > bound.highBound)
                    continue;
                lock (isDisposed)
                {
                    if (isDisposed is bool && (bool)isDisposed)
                        return 0;
                    FrameStream fs = GetReadableFrameStream(dr);
                    if (fs != null)
                    {
                        Int64 count = fs.VideoFramesTotalCount;
                        if (count == 0 || fs.Duration == 0)
                            continue;
                        if (fs.FirstFrameTime < bound.lowBound)
                        {
                            count -= (Int64)(bound.lowBound - fs.FirstFrameTime).TotalMilliseconds * count / fs.Duration;
                        }
                        else if (fs.FirstFrameTime.AddMilliseconds(fs.Duration) > bound.highBound)
                        {
                            // For example, a 60000 ms file with 1500 frames that ends 20000 ms
                            // after the high bound keeps 1500 - 20000 * 1500 / 60000 = 1000
                            // frames.
                            count -= (Int64)(fs.FirstFrameTime.AddMilliseconds(fs.Duration) - bound.highBound).TotalMilliseconds * count / fs.Duration;
                        }

                        if (count > 0)
                            ret += count;
                    }
                }
            }
            return ret;
        }

        #endregion

        #region Статистика
        /// <summary>
        /// Cached result of GetFrameStatistic for frameStatisticBound and frameStatisticFrameType.
        /// Callers receive this list itself, not a copy.
        /// </summary>
        private List<FrameStatisticItem> frameStatistic = null;
        private TimeSpanBound frameStatisticBound;
        private FrameType frameStatisticFrameType;

        public List<FrameStatisticItem> GetFrameStatistic()
        {
            return GetFrameStatistic(FrameType._UNK);
        }
        public List<FrameStatisticItem> GetFrameStatistic(FrameType frameType)
        {
            return GetFrameStatistic(new TimeSpanBound(LowTimeBound, HighTimeBound), frameType);
        }
        /// <summary>
        /// Joins the frame statistics of the files inside bound, in row order, into one list whose
        /// streamPosition values run on across files as if the files were one byte stream.
        /// frameType _UNK keeps all items, _VIDEO keeps I, P and B video frames, and any other type
        /// keeps that type only. The result is cached per bound and type. It is null when disposed,
        /// on abort, or when no row overlaps bound.
        /// </summary>
        public List<FrameStatisticItem> GetFrameStatistic(TimeSpanBound bound, FrameType frameType)
        {
            if (frameStatistic != null)
            {
                // A request for a different bound or frame type drops the cached list and builds a
                // new one.
                if (frameStatisticBound != bound || frameStatisticFrameType != frameType)
                {
                    frameStatistic = null;
                }
            }
            if (frameStatistic == null)
            {
                frameStatisticBound = bound;
                frameStatisticFrameType = frameType;
                Int64 offset = 0;
                // f_l stays true until a file's statistics have been trimmed at the low bound.
                // f_r, set per row, is true when this row is the last one or the next row starts
                // after the high bound.
                Boolean f_l = true;
                Boolean f_r;
                int counter = 0;
                FrameStatisticItemComparer comparer = new FrameStatisticItemComparer();
                foreach (DataRow dr in files.Rows)
                {
                    counter++;
                    // Rows that close before the low bound are skipped, and the first row that
                    // opens after the high bound ends the walk; this relies on the rows being in
                    // time order.
                    if (Convert.ToDateTime(dr["close_timetag"]) < bound.lowBound)
                        continue;
                    if (Convert.ToDateTime(dr["timetag"]) > bound.highBound)
                        break;
                    String fileName = RecordFileList.GetFullFileName(dr);
                    if (corruptedFiles.Contains(fileName)) continue;
                    if (frameStatistic == null)
                        frameStatistic = new List<FrameStatisticItem>();
                    var tStart = DateTime.Now;
                    lock (isDisposed)
                    {
                        OperationStatistic.LockWaitDuration += DateTime.Now - tStart;
                        if (isDisposed is bool && (bool)isDisposed)
                            return null;
                        // counter has already been increased for this row, so Rows[counter] is the
                        // next row: for the third row, counter is 3 and Rows[3] is the fourth.
                        f_r = (counter == files.Rows.Count || Convert.ToDateTime(files.Rows[counter]["timetag"]) > bound.highBound);
                        FrameStream fs = null;
                        try
                        {
                            fs = GetFrameStream(dr);
                        }
                        catch (ThreadAbortException)
                        {
                            return null;
                        }
                        catch (Exception ex)
                        {
                            RegisterCorruptedFile(fileName);
                            ExceptionManager.Publish(new FrameStatisticObtainingException(fileName, ex));
                        }
                        if (fs != null)
                        {
                            List<FrameStatisticItem> list = fs.GetFrameStatistic();
                            if (list != null)
                            {

                                OperationStatistic.FrameStreamCreateFrameStatisticDuration += fs.OperationStatistic.CreateFrameStatisticDuration;
                                OperationStatistic.FrameStreamProcessingFrameStatisticDuration += fs.OperationStatistic.ProcessingFrameStatisticDuration;
                                var tProcessingStart = DateTime.Now;
                                // Where(...).ToList() builds new lists, so the filtered list is
                                // separate from the one returned by fs.GetFrameStatistic.
                                if(frameType != FrameType._UNK)
                                {
                                    if (frameType == FrameType._VIDEO)
                                    {
                                        list = list.Where(item => item.type == FrameType._VIDEO_I || item.type == FrameType._VIDEO_P || item.type == FrameType._VIDEO_B).ToList();
                                    }
                                    else
                                    {
                                        list = list.Where(item => item.type == frameType).ToList();
                                    }
                                }

                                // A single-row list is cut at both ends, the first contributing
                                // file at the low end, and a last file at the high end. Files in
                                // between keep all their items.
                                if (files.Rows.Count == 1)
                                {
                                    list = list.Where(item => item.frameTime >= bound.lowBound && item.frameTime <= bound.highBound).ToList();
                                }
                                else if (f_l)
                                {
                                    list = list.Where(item => item.frameTime >= bound.lowBound).ToList();
                                    f_l = false;
                                } 
                                else if (f_r)
                                {
                                    list = list.Where(item => item.frameTime <= bound.highBound).ToList();

                                }
                                else if (frameType == FrameType._UNK)
                                {
                                    // A middle file with no type filter would otherwise still be
                                    // the list returned by fs.GetFrameStatistic; copying it keeps
                                    // the Sort and Clear below from changing that list.
                                    list = new List<FrameStatisticItem>(list);
                                }

                                if (list.Count == 0)
                                    continue;

                                // Each file's items are sorted with FrameStatisticItemComparer
                                // before their positions are rebased.
                                list.Sort(comparer);
                                Int64 dif = fs.TotalBytes;
                                if (dif > 0 && fs.Duration > 0)
                                {
                                    if (fs.FirstFrameTime < bound.lowBound)
                                    {
                                        // For a file that starts before the low bound, positions
                                        // are shifted so the first kept item lands at 0, and only
                                        // the bytes from there on count toward the next file's
                                        // base. For example, if the first kept item is at 4000 in
                                        // a 10000-byte file, its items move by -4000 and the next
                                        // file starts at 6000.
                                        offset = -list.First().streamPosition;
                                        dif = fs.TotalBytes - list.First().streamPosition;
                                    }
                                    else if (fs.FirstFrameTime.AddMilliseconds(fs.Duration) > bound.highBound)
                                    {
                                        // A file that runs past the high bound passes on only the
                                        // bytes inside bound, in proportion; its own positions are
                                        // not changed.
                                        dif -= (Int64)(fs.FirstFrameTime.AddMilliseconds(fs.Duration) - bound.highBound).TotalMilliseconds * dif / fs.Duration;
                                    }
                                }
                                // offset is the base added to this file's positions; after each
                                // file it grows by that file's dif.
                                if (offset != 0)
                                {
                                    // Shifts copies, so the frame stream keeps its own positions.
                                    list = list.Select(item => (FrameStatisticItem)item.Clone()).ToList();
                                    foreach (FrameStatisticItem item in list)
                                    {
                                        item.streamPosition += (int)offset;
                                    }
                                }
                                if (frameStatistic.Capacity < frameStatistic.Count + list.Count)
                                    frameStatistic.Capacity = frameStatistic.Count + list.Count;
                                frameStatistic.AddRange(list);
                                // A negative shift applies only to the file it was computed for.
                                // After it is reset to 0, adding dif sets the base for the next
                                // file.
                                if (offset < 0)
                                    offset = 0;
                                offset += dif;
                                // Clear empties only this method's copy; frameStatistic already
                                // holds the items.
                                list.Clear();
                                OperationStatistic.UnionFrameStatisticDuration += DateTime.Now - tProcessingStart;
                            }
                        }
                    }
                }
            }
            return frameStatistic;
        }

        public int GetGopGroupSize()
        {
            return GetGopGroupSize(new TimeSpanBound(LowTimeBound, HighTimeBound));
        }
        /// <summary>
        /// Returns the largest GopGroupSize among readable files overlapping bound; failing files
        /// are registered as corrupted and skipped. A Dispose during the walk returns the largest
        /// size found so far, and an abort returns 0.
        /// </summary>
        public int GetGopGroupSize(TimeSpanBound bound)
        {
            int ret = 0;
            foreach (DataRow dr in files.Rows)
            {
                if (Convert.ToDateTime(dr["close_timetag"]) < bound.lowBound ||
                    Convert.ToDateTime(dr["timetag"]) > bound.highBound)
                    continue;
                String fileName = RecordFileList.GetFullFileName(dr);
                if (corruptedFiles.Contains(fileName)) continue;
                lock (isDisposed)
                {
                    if (isDisposed is bool && (bool)isDisposed)
                        return ret;
                    FrameStream fs = null;
                    try
                    {
                        fs = GetFrameStream(dr);
                    }
                    catch (ThreadAbortException)
                    {
                        return 0;
                    }
                    catch (Exception ex)
                    {
                        RegisterCorruptedFile(fileName);
                        ExceptionManager.Publish(new GopGroupCalculationException(fileName, ex));
                    }
                    if (fs != null)
                        ret = Math.Max(ret, fs.GopGroupSize);
                }
            }
            return ret;
        }
        #endregion

        #region Работа с файлами архивов
        /// <summary>
        /// Fills the existing list from archive under sourceLocked and clears the cached totals.
        /// Streams already in createdStreams and the source parameters are left as they are.
        /// </summary>
        public void LoadFileList(DataTable archive)
        {
            lock (isDisposed)
            {
                if (isDisposed is bool && (bool)isDisposed)
                    return;
            }
            bool lockTaken = false;
            try
            {
                Monitor.Enter(sourceLocked, ref lockTaken);
                files.Fill(archive);                
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(sourceLocked);
            }
            videoFrameRate = 0;
            totalDuration = totalBytes = totalVideoFrames = 0;
        }

        /// <summary>
        /// Covers one calendar month from month: the bound runs from month to one second before the
        /// same time a month later.
        /// </summary>
        public void LoadFileList(String ip, Int32 channel, DateTime month, UInt16 port = 0)
        {
            lock (isDisposed)
            {
                if (isDisposed is bool && (bool)isDisposed)
                    return;
            }
            LoadFileList(ip, channel, new TimeSpanBound(month, month.AddMonths(1).AddSeconds(-1)), port);
        }

        /// <summary>
        /// Reloads only on the first call or when the source, port or time scope differ from the
        /// last call; otherwise the list is left as it is. The new parameters are stored before the
        /// query, so after a query that returned null, a repeated call with the same arguments
        /// returns early. Does nothing when recordStorage is null or the object is disposed.
        /// </summary>
        public void LoadFileList(String ip, Int32 channel, VideoSource.TimeSpanBound timeScope, ushort port = 0)
        {
            // An unlocked check, followed by the same check under the lock.
            if (isDisposed is bool && (bool)isDisposed)
                return;
            lock (isDisposed)
            {
                if (isDisposed is bool && (bool)isDisposed)
                    return;
            }

            if (recordStorage != null)
            {
                if (this.ip != ip || this.channel != channel ||
                        timeBounds == null || timeBounds != timeScope || this.port != port)
                {

                    lock (sourceLocked)
                    {
                        files.Clear();
                    }

                    this.ip = ip;
                    this.channel = channel;
                    this.timeBounds = timeScope;
                    this.port = port;
                }
                else
                    return;
                // Called outside sourceLocked. The list stays empty until Fill runs below.
                DataTable archive = recordStorage.GetVideoArchive("", "", "", ip, channel, timeScope, port);
                if (archive != null)
                {
                    // For an archive of fewer than 51 rows that has this column, every row flagged
                    // true gets its close time recomputed by reading the file: CLOSE_TIMETAG
                    // becomes TIMETAG plus the stream's Duration in milliseconds. For example, a
                    // timetag of 12:00:00 and a duration of 90500 give 12:01:30.500. Rows are
                    // processed in parallel, and a row whose file fails or has zero duration keeps
                    // its old value.
                    string controlledColumnName = "ESTIMATED_DURATION";
                    if (archive.Rows.Count < 51 && archive.Columns.Contains(controlledColumnName))
                    {
                        var tStart = DateTime.UtcNow;
                        long updatedFilesTotal = 0;
                        Parallel.ForEach(archive.AsEnumerable(), row =>
                        {
                            if (row[controlledColumnName] != DBNull.Value && Convert.ToBoolean(row[controlledColumnName]))
                            {
                                try
                                {
                                    // Counted before the attempt, so the logged total includes
                                    // rows whose file failed or gave zero duration.
                                    Interlocked.Increment(ref updatedFilesTotal);
                                    FileInfo fileInfo = new FileInfo(RecordFileList.GetFullFileName(row));
                                    DateTime registrationTime = Convert.ToDateTime(row["TIMETAG"]);
                                    // Created without opening and disposed right after Duration is
                                    // read; this stream is not put in createdStreams.
                                    using (FrameStream frameStream = CreateFrameStream(fileInfo, registrationTime))
                                    {
                                        if (frameStream.Duration > 0)
                                        {
                                            // Writes to the shared DataTable are serialized,
                                            // because DataTable isn't thread-safe for writes.
                                            lock (archive)
                                            {
                                                row["CLOSE_TIMETAG"] = registrationTime.AddMilliseconds(frameStream.Duration);
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        });
                        if (updatedFilesTotal > 0)
                        {
                            log.Warn(String.Format(Messages.Log_UpdateCloseTimetag,
                                new Object[] { !String.IsNullOrEmpty(StreamName) ? StreamName : IP, timeScope.lowBound.ToString("HH:mm:ss.fff (yyyy-MM-dd)"),
                                    timeScope.highBound.ToString("HH:mm:ss.fff (yyyy-MM-dd)"), updatedFilesTotal, (DateTime.UtcNow - tStart).ToString("c") }));                            
                        }
                    }
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(sourceLocked, ref lockTaken);
                        files.Fill(archive);
                    }
                    finally
                    {
                        if (lockTaken)
                            Monitor.Exit(sourceLocked);
                    }
                    videoFrameRate = 0;
                    totalDuration = totalBytes = totalVideoFrames = 0;
                }
            }
        }
        /// <summary>
        /// Appends the archive rows to the list (Add, not Fill) and registers the supplied streams,
        /// so GetFrameStream returns them instead of opening the files. They also go into
        /// externalStreams, which keeps Dispose from disposing them. If an entry already exists
        /// under the same name, that entry stays. Preloadable streams join a pool created on the
        /// first one, which takes parallel-load support from that stream and the sort order from
        /// the list.
        /// </summary>
        public void LoadFileList(DataTable archive, List<FrameStream> frameStreams)
        {
            if (isDisposed is bool && (bool)isDisposed)
                return;
            lock (isDisposed)
            {
                if (isDisposed is bool && (bool)isDisposed)
                    return;
            }
            bool lockTaken = false;
            try
            {
                Monitor.Enter(sourceLocked, ref lockTaken);
                files.Add(archive);
                foreach (FrameStream fs in frameStreams)
                {
                    if (!createdStreams.ContainsKey(fs.FileFullName))
                        createdStreams.Add(fs.FileFullName, fs);
                    if (!externalStreams.ContainsKey(fs.FileFullName))
                        externalStreams.Add(fs.FileFullName, fs);
                    if (fs is IPreloaded)
                    {
                        if (preloadedFrameStreamPool == null)
                            preloadedFrameStreamPool = new FrameStreamPreloadedPool() { IsParallelLoadSupperted = ((IPreloaded)fs).IsParallelLoadSupported, IsSortFilesDescending = files.IsSortFilesDescending };
                        preloadedFrameStreamPool.AddSource(fs);
                    }
                }                
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(sourceLocked);
            }
            videoFrameRate = 0;
            totalDuration = totalBytes = totalVideoFrames = 0;
        }
        #endregion

        #region Загрузка для треков
        //Пул предварительного считывания
        private FrameStreamPreloadedPool preloadedFrameStreamPool;

        /// <summary>
        /// Asks the preload pool to load the file covering demandTime. Does nothing without a pool
        /// or when no file covers that time.
        /// </summary>
        public void VerifyPreloading(DateTime demandTime)
        {
            if (!IsPreloadSupported)
                return;

            DateTime registrationTime;
            String preloadedFileFullName;
            lock (sourceLocked)
            {
                if (files != null)
                {
                    preloadedFileFullName = files.GetFullFileNameOnTime(demandTime, out registrationTime);
                    if (!String.IsNullOrEmpty(preloadedFileFullName))
                        preloadedFrameStreamPool.Load(preloadedFileFullName);
                }
            }
        }
        #endregion

        #region Создание FrameBlank
        /// <summary>
        /// Returns a frame object shared by all reads of the same frame type, which the next read
        /// overwrites. For a stream whose frame type changes, a blank is made on each call and
        /// disposed again when a template of its type already exists. For a static frame type, the
        /// template is found through frameBlanks by stream type.
        /// </summary>
        private RawFrame GetFrameBlankForFrameStream(FrameStream frameStream)
        {
            if (!frameStream.IsFrameTypeStatic)
            {
                RawFrame newFrame = frameStream.GetFrameBlank();
                foreach (RawFrame f in frameTemplates)
                {
                    if (f.GetType() == newFrame.GetType())
                    {
                        // Once a matching template exists, the new blank only served to find its
                        // type.
                        newFrame.Dispose();
                        return f;
                    }
                }
                lock (frameTemplates)
                {
                    frameTemplates.Add(newFrame);
                }
                return newFrame;
            }
            else
            {
                Type fType = frameStream.GetType();
                if (!frameBlanks.ContainsKey(fType))
                {
                    IncludeFrameBar(fType, frameStream.GetFrameBlank());
                }
                return frameBlanks[fType];
            }
        }
        #endregion

        #region Внутренние процедуры
        /// <summary>
        /// When the list reports a changed row, updates the completeness of that file's stream if
        /// it is already cached: a preloaded stream by IsLoaded, any other by a non-null
        /// close_timetag. Files not opened yet get their value when GetFrameStream opens them.
        /// </summary>
        private void files_FileDescriptionUpdateHandler(Object sender, DataRow fileDescription)
        {
            String fileFullName = RecordFileList.GetFullFileName(fileDescription);
            if (fileFullName != String.Empty)
            {
                if (createdStreams.ContainsKey(fileFullName))
                {
                    createdStreams[fileFullName].IsFileComplete = createdStreams[fileFullName] is IPreloaded ? (createdStreams[fileFullName] as IPreloaded).IsLoaded : fileDescription["close_timetag"] != DBNull.Value;
                }
            }
        }
        #endregion

        #region Управляющие процедуры
        /// <summary>
        /// Disposes the preload pool, ignoring its errors, and disposes each supplied stream under
        /// a lock on that stream. The entries stay in externalStreams and createdStreams; Dispose
        /// later skips disposing them and clears both.
        /// </summary>
        public void DisposeExternalStreams()
        {
            if (preloadedFrameStreamPool != null)
            {
                try
                {
                    preloadedFrameStreamPool.Dispose();
                    preloadedFrameStreamPool = null;
                }
                catch { }
            }

            Boolean lockTaken;
            foreach (String key in externalStreams.Keys)
            {
                lockTaken = false;
                try
                {
                    // Locking the stream object, as GetFrameStream does, makes disposal wait for
                    // any Open in progress on that stream.
                    System.Threading.Monitor.Enter(externalStreams[key], ref lockTaken);
                    externalStreams[key].Dispose();
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(externalStreams[key]);
                }
            }
        }
        //Метафункция клонирования
        
        public object Clone()
        {
            // The clone gets a clone of the file list (assigned through the Files setter, so it
            // subscribes its own handler), a clone of every cached stream, and the cached totals.
            // It starts with no current file, no corrupted paths, no external streams or preload
            // pool, no source parameters and no recordStorage. Its cloned streams are disposed by
            // its own Dispose.
            SourceStream ret = new SourceStream();
            ret.Files = (RecordFileList)files.Clone();
            foreach (String key in createdStreams.Keys)
            {
                ret.createdStreams.Add(key, (FrameStream)createdStreams[key].Clone());
            }
            ret.videoFrameRate = videoFrameRate;
            ret.totalDuration = totalDuration;
            ret.totalBytes = totalBytes;
            ret.totalVideoFrames = totalVideoFrames;
            return ret;
        }

        /// <summary>
        /// Resets the accumulated stage durations; the OperationStatistic instance itself is kept.
        /// </summary>
        public void ClearStatistic()
        {
            OperationStatistic.Clear();
        }

        //Метафункция освобождения
        
        public void Dispose()
        {
            // An unlocked check first, then the same check under the lock on the current flag
            // object, so only one caller gets past and sets the flag. After that, the timer is
            // stopped; owned streams are disposed and the file list is detached and cleared under
            // sourceLocked; and the templates and statistics are released. Afterwards files is
            // null, and most methods return empty results at their disposed check.
            if (isDisposed is bool && (bool)isDisposed)
                return;
            bool lockTaken = false;
            // The lock object is kept in a local because the assignment below replaces isDisposed,
            // and Monitor.Exit must get the same object that was entered.
            Object disposeLock = isDisposed;
            try
            {
                Monitor.Enter(disposeLock, ref lockTaken);
                if (isDisposed is bool && (bool)isDisposed)
                    return;

                isDisposed = true;
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(disposeLock);
            }
            if (forwardOpenTimer != null)
            {
                forwardOpenTimer.Stop();
                // Unsubscribing with a new delegate works because delegate equality compares
                // target and method.
                forwardOpenTimer.Elapsed -= new ElapsedEventHandler(forwardOpenTimer_Elapsed);
                forwardOpenTimer = null;
            }
            
            // Одной блокировки здесь достаточно
            lock (sourceLocked)
            {
                foreach (FrameStream frameStream in createdStreams.Values)
                {
                    try
                    {
                        // Supplied streams are skipped here; DisposeExternalStreams disposes them.
                        // An error from one stream doesn't stop the others.
                        if (!externalStreams.ContainsKey(frameStream.FileFullName))
                            frameStream.Dispose();
                    }
                    catch { }
                }
                createdStreams.Clear();
                curFrameStream = null;

                if (files != null)
                {
                    // Unsubscribing keeps the cleared list from calling back into this disposed
                    // object.
                    files.FileDescriptionUpdateHandler -= new RecordFileList.FileDescriptionUpdateDelegate(files_FileDescriptionUpdateHandler);
                    files.Clear();
                    files = null;
                }
            }


            // Only the references are dropped; the streams themselves are not disposed here.
            externalStreams.Clear();

            recordStorage = null;
            Boolean templateLockTaken;

            lock (frameTemplates)
            {
                for (int i = 0; i < frameTemplates.Count; i++)
                {
                    templateLockTaken = false;
                    try
                    {
                        // Each template is locked while it is disposed.
                        Monitor.Enter(frameTemplates[i], ref templateLockTaken);
                        frameTemplates[i].Dispose();
                    }
                    finally
                    {
                        if (templateLockTaken)
                            Monitor.Exit(frameTemplates[i]);
                    }
                }
                frameTemplates.Clear();
            }
            lock (frameBlanks)
            {
                frameBlanks.Clear();
            }

            if (frameStatistic != null)
            {
                frameStatistic.Clear();
                // TrimExcess releases the list's capacity before the reference is dropped.
                frameStatistic.TrimExcess();
                frameStatistic = null;
            }
        }
        #endregion
    }
}
