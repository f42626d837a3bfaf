/*
 * Plays frames read from recorded video files through a FramePresenter, with pacing, seeking,
 * single-frame stepping and optional synchronisation with other players through a shared pool
 * context. Callers never seek directly: they store a demanded time, bounds, reset flag and seek
 * type in autoPresentControl under its lock. The auto-present thread, or Present when paused,
 * copies and clears that demand, seeks through InternalSetPresentTime, then keeps pulling frames,
 * delaying them with IsPresentTooEarly and handing them to Present. In pool mode, Present compares
 * each frame with the shared poolContext.currentTime to switch between Running and Waiting. A
 * second thread drains a semaphore-counted command queue so frame steps, seeks and mode
 * notifications run off the caller's thread. Dispose raises isDisposed, stops both threads and
 * disposes the presenter.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;

using VideoSource;

using log4net;
using Microsoft.ApplicationBlocks.ExceptionManagement;

using Peldatro.RecordFileStream;
using Peldatro.Player;
using Peldatro.FilePlayerEx;
using Peldatro.CameraStream;
using Peldatro.ApplicationEnviroment;
using XCtrls;

namespace Peldatro.FilePlayerEx
{
    /// <summary>
    /// Контроллер для воспроизведения кадров, получаемых с файлов видео-записей.
    /// </summary>
    public class FramePresentController : IDisposable
    {
        #region General member
        /// <summary>
        /// Логгер.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(FramePresentController));

        /// <summary>
        /// Максимально допустимое отклонение времени отображаемого кадра от запрошенного, в секундах.
        /// </summary>
        public static readonly int MAX_DISPLAYED_FRAMETIME_DEVIATION_SECOND = 2;

        /// <summary>
        /// Интервал опроса кадров при отсутствии данных, в миллисекундах.
        /// </summary>
        private readonly int FRAME_QUERY_TIMEOUT_AT_DATA_END_MILLISECONDS = 10;

        /// <summary>
        /// Максимальное время ожидания данных перед переустановкой позиции, в миллисекундах.
        /// </summary>
        private readonly int MAX_AVALIABLE_WAITING_TIME_BEFORE_SET_POSITION_MILLISECONDS = 3000;

        /// <summary>
        /// Направление воспроизведения.
        /// </summary>
        PlaybackDirection playbackDirection;

        /// <summary>
        /// Суммарное время ожидания данных в режиме Waiting.
        /// </summary>
        private int waitingFramesTimeMs;

        /// <summary>
        /// Статистика длительности операции выставления времени.
        /// </summary>
        private double internalSetPresentTimeOperation_totDuration;
        /// <summary>
        /// Offset in milliseconds added to the shared pool clock when the auto-present loop
        /// re-seeks to catch up, so the new frame lands roughly where the clock will be once the
        /// seek is done. It stays 0 until the running average is first computed.
        /// </summary>
        private double internalSetPresentTimeOperation_avgDuration;
        private int internalSetPresentTimeOperation_Count;
        /// <summary>
        /// Min starts at Double.MaxValue and max at Double.MinValue, so the first measured duration
        /// replaces both through Math.Min and Math.Max.
        /// </summary>
        private double internalSetPresentTimeOperation_minDuration = Double.MaxValue;
        private double internalSetPresentTimeOperation_maxDuration = Double.MinValue;

        /// <summary>
        /// Объект, выводящий кадры.
        /// </summary>
        private FramePresenter framePresenter;

        /// <summary>
        /// Кадр, ожидающий вывода.
        /// </summary>
        private RawFrame presentFrame;

        /// <summary>
        /// Контекст пула контроллеров.
        /// </summary>
        private volatile FramePresentControllerPool.PoolContext poolContext;

        /// <summary>
        /// Очередь внешних команд.
        /// </summary>
        private Queue<OperationContext> operationsQueue;
        /// <summary>
        /// Counts queued commands. Every Enqueue is paired with a Release while the queue lock is
        /// held. Its maximum count is 1000, and a Release past that count throws
        /// SemaphoreFullException.
        /// </summary>
        private Semaphore operationsQueueSemaphore;
        /// <summary>
        /// Created and started only by the pool-mode constructor; in the other constructor it stays
        /// null and no command queue exists.
        /// </summary>
        private Thread operationExecuteThread;

        /// <summary>
        /// Источник кадров.
        /// </summary>
        private SourceStream sourceStream;

        /// <summary>
        /// Признак цикличного воспроизведения.
        /// </summary>
        private bool isCyclicPresentation;

        /// <summary>
        /// Группа кадров для воспроизведения в обратном направлении.
        /// </summary>
        private GopGroup presentGopGroup = new GopGroup();

        /// <summary>
        /// Объект, блокирующий обращения к выводимому кадру.
        /// </summary>
        private object presentFrameLocked = new object();

        /// <summary>
        /// Параметры автоматического воспроизведения.
        /// </summary>
        private AutoPresentControl autoPresentControl = new AutoPresentControl();

        /// <summary>
        /// Режим контроллера.
        /// </summary>
        public PlayerMode ControllerPlayMode { get; private set; }

        /// <summary>
        /// Flag — уничтожен ли объект.
        /// </summary>
        private object isDisposed = false;
        /// <summary>
        /// Flag — уничтожен ли объект.
        /// </summary>
        public bool IsDisposed { get { return (bool)isDisposed; } }

        /// <summary>
        /// Признак поддержки предзагрузки для текущего источника.
        /// </summary>
        private bool isSourceStreamPreloadSupported
        {
            get
            {
                // True only when a stream is assigned and it reports preload support. Seeks then
                // call VerifyPreloading, and the average seek duration is no longer updated.
                return (sourceStream != null && SourceStream.IsPreloadSupported);
            }
        }

        /// <summary>
        /// Имя воспроизводимого источника.
        /// </summary>
        private string sourceName
        {
            get
            {
                // Returns StreamName when it is set, otherwise the stream's IP, and an empty
                // string when no stream is assigned. It is used for the presenter's name and in
                // log messages.
                if (sourceStream != null)
                {
                    if (!String.IsNullOrEmpty(sourceStream.StreamName))
                    {
                        return sourceStream.StreamName;
                    }

                    return sourceStream.IP;
                }

                return "";
            }
        }

        /// <summary>
        /// Время последнего воспроизведенного кадра.
        /// </summary>
        public DateTime PresentTime
        {
            get
            {
                // Updated by Present(frame) for video frames only, and by PresentPrevious. The
                // auto-present loop compares it with presentBounds to detect the end of the range.
                return autoPresentControl.presentTime;
            }
        }

        /// <summary>
        /// Нижняя граница возможного времени воспроизведения.
        /// </summary>
        public DateTime LowBoundPresentTime
        {
            get
            {
                return autoPresentControl.presentBounds.lowBound;
            }
        }

        /// <summary>
        /// Верхняя граница возможного времени воспроизведения.
        /// </summary>
        public DateTime HighBoundPresentTime
        {
            get
            {
                return autoPresentControl.presentBounds.highBound;
            }
        }

        /// <summary>
        /// Получает текущее время.
        /// </summary>
        public DateTime AbsoluteTime
        {
            get
            {
                return framePresenter.AbsoluteTime;
            }
        }

        /// <summary>
        /// Получает текущее состояние плеера.
        /// </summary>
        public PlayerStatus PlayerStatus
        {
            get
            {
                return framePresenter.Status;
            }
        }

        /// <summary>
        /// Набор воспроизводимых файлов.
        /// </summary>
        public SourceStream SourceStream
        {
            get
            {
                return sourceStream;
            }
            set
            {
                // Taken on presentFrameLocked, the same lock the auto-present loop and
                // InternalSetPresentTime hold while reading frames, so the stream is never swapped
                // in the middle of a fetch. The presenter's display name is refreshed to match the
                // new stream.
                lock (presentFrameLocked)
                {
                    sourceStream = value;
                    if (framePresenter != null)
                    {
                        framePresenter.Name = sourceName;
                    }
                }
            }
        }

        /// <summary>
        /// Признак видимости накладываемого изображения.
        /// </summary>
        public bool Visible
        {
            get
            {
                return framePresenter.Visible;
            }
            set
            {
                framePresenter.Visible = value;
            }
        }

        /// <summary>
        /// Defines whether a image cropping is used. The reason is to use the full-screened surfaces for buffering and drawning.
        /// </summary>
        public bool IsImageCropEnabled
        {
            get
            {
                return framePresenter.IsImageCropEnabled;
            }
            set
            {
                framePresenter.IsImageCropEnabled = value;
            }
        }

        /// <summary>
        /// Текущий коэффициент скорости воспроизведения (слоумошен или форвард).
        /// </summary>
        public double PlayRate
        {
            get
            {
                return framePresenter.Rate;
            }
            set
            {
                framePresenter.Rate = value;
            }
        }

        /// <summary>
        /// Признак включения звука.
        /// </summary>
        public bool IsAudioOn
        {
            get
            {
                return framePresenter.IsAudioOn;
            }
            set
            {
                framePresenter.IsAudioOn = value;
            }
        }

        /// <summary>
        /// Признак доступности функции зума.
        /// </summary>
        public bool IsZoomAccessible
        {
            get
            {
                return framePresenter.IsZoomAccessible;
            }
            set
            {
                framePresenter.IsZoomAccessible = value;
            }
        }

        /// <summary>
        /// Признак цикличного воспроизведения контента.
        /// </summary>
        public bool IsCyclicPresentation
        {
            get
            {
                return isCyclicPresentation;
            }
            set
            {
                isCyclicPresentation = value;
            }
        }

        /// <summary>
        /// Минимально возможное значение громкости.
        /// </summary>
        public int VolumeMin
        {
            get
            {
                return framePresenter.VolumeMin;
            }
        }

        /// <summary>
        /// Максимально возможное значение громкости.
        /// </summary>
        public int VolumeMax
        {
            get
            {
                return framePresenter.VolumeMax;
            }
        }

        /// <summary>
        /// Громкость звука.
        /// </summary>
        public int Volume
        {
            get
            {
                return framePresenter.Volume;
            }
            set
            {
                framePresenter.Volume = value;
            }
        }

        /// <summary>
        /// Признак отображения OSD.
        /// </summary>
        public bool IsOsdOn
        {
            get
            {
                return framePresenter.IsOsdOn;
            }
            set
            {
                framePresenter.IsOsdOn = value;
            }
        }

        /// <summary>
        /// Признак разрешения отображения StatisticForm.
        /// </summary>
        public bool IsStatisticFormDisplayingEnabled
        {
            get
            {
                return framePresenter.IsStatisticFormDisplayingEnabled;
            }
            set
            {
                framePresenter.IsStatisticFormDisplayingEnabled = value;
            }
        }

        /// <summary>
        /// Признак разрешения автоматического вызова формы родительского контрола.
        /// </summary>
        public bool ParentFormAutoShow
        {
            get
            {
                return framePresenter.ParentFormAutoShow;
            }
            set
            {
                framePresenter.ParentFormAutoShow = value;
            }
        }

        /// <summary>
        /// Событие изменения разрешения накладываемого изображения.
        /// </summary>
        public event EventHandler<VideoResolutionChangeEventArgs> OverlayResolutionChanged;
        #endregion

        #region Public Methods

        /// <summary>
        /// Конструктор, с возможностью использования FramePresentControllerPool.
        /// </summary>
        /// <param name="handle">Хэндл окна воспроизведения.</param>
        /// <param name="monitorNumber">Номер монитора для воспроизведения.</param>
        /// <param name="poolContext"></param>
        public FramePresentController(IntPtr handle, int monitorNumber, FramePresentControllerPool.PoolContext poolContext)
        {
            // Must run first, because the pool wiring below sets framePresenter.PoolContext on the
            // presenter that Init creates.
            Init(handle, monitorNumber);

            // Kept volatile because the auto-present thread and Present read it to decide whether
            // to synchronise with the shared clock.
            this.poolContext = poolContext;
            if (poolContext != null)
            {
                // update owner FramePresenter
                framePresenter.PoolContext = poolContext;

                // The queue exists only in pool mode. The Async methods throw
                // AsynchronousOperationSupportingException when it is null, and
                // framePresenter_OnSwitchPlayerMode uses its null check to choose between queued
                // and direct notification.
                operationsQueue = new Queue<OperationContext>(100);
                // Starts at count 0, so the command thread blocks in WaitOne until the first
                // command is enqueued.
                operationsQueueSemaphore = new Semaphore(0, 1000);

                // OperationExecuteMethod method will be starting when "poolContext" is not set to null,
                // i.e. only when pool mode is used.
                operationExecuteThread = new Thread(new ThreadStart(OperationExecuteMethod));
                operationExecuteThread.Name = "выполнение внешних команд";
                operationExecuteThread.CurrentCulture = operationExecuteThread.CurrentUICulture =
                    ApplicationEnviroment.ApplicationEnviroment.AppCulture;
                // The thread runs OperationExecuteMethod until Dispose aborts it. That is how its
                // blocking wait on the semaphore normally ends.
                operationExecuteThread.Start();
            }
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="handle">Хэндл окна воспроизведения.</param>
        /// <param name="monitorNumber">Номер монитора для воспроизведения.</param>
        public FramePresentController(IntPtr handle, int monitorNumber)
        {
            // Without a pool context there is no command queue or command thread. Mode changes are
            // then reported synchronously on the auto-present thread, and every Async method
            // throws.
            Init(handle, monitorNumber);
        }

        /// <summary>
        /// Universal initialization method for all constructors
        /// </summary>
        /// <param name="handle">Хэндл окна воспроизведения.</param>
        /// <param name="monitorNumber">Номер монитора для воспроизведения.</param>
        public void Init(IntPtr handle, int monitorNumber)
        {
            // Unlocked fast check followed by a check under the lock, the same pattern used across
            // this class before touching the presenter.
            if ((bool)isDisposed) return;

            lock (isDisposed)
            {
                if ((bool)isDisposed) return;
            }

            // Starting in Unknown rather than Waiting means the first auto-present pass that gets
            // no frame still raises a switch to Waiting.
            ControllerPlayMode = PlayerMode.Unknown;

            framePresenter = new FramePresenter(handle, monitorNumber);
            framePresenter.IsImageCropEnabled = false;
            // This handler forwards resolution changes to OverlayResolutionChanged subscribers.
            // Dispose detaches it.
            framePresenter.OverlayResolutionChanged += framePresenter_OverlayResolutionChanged;

            // The thread starts right away but waits on autoPresentRun, so no frames are pulled
            // until Start signals it.
            autoPresentControl.autoPresentThread = new Thread(new ThreadStart(AutoPresent));
            autoPresentControl.autoPresentThread.Name = "автоматическое воспроизведение";
            autoPresentControl.autoPresentThread.CurrentCulture = autoPresentControl.autoPresentThread.CurrentUICulture =
                ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            autoPresentControl.autoPresentThread.Start();
        }

        /// <summary>
        /// Запускает цикл воспроизведения.
        /// </summary>
        public void Start()
        {
            if ((bool)isDisposed) return;

            lock (isDisposed)
            {
                if ((bool)isDisposed) return;
            }

            // The presenter is made visible before the loop is released, so the first frame it
            // receives can be drawn.
            framePresenter.Visible = true;

            // Releases the auto-present loop from its WaitOne. Stop and Pause clear the signal
            // again.
            autoPresentControl.autoPresentRun.Set();
            framePresenter.Start();
        }

        /// <summary>
        /// Останавливает цикл воспроизведения.
        /// </summary>
        public void Stop()
        {
            // Clearing the signal makes the auto-present loop block at its next wait. A pending
            // demanded time then stays stored until Start or Present consumes it.
            autoPresentControl.autoPresentRun.Reset();
            framePresenter.Stop();
        }

        /// <summary>
        /// Приостанавливает цикл воспроизведения.
        /// </summary>
        public void Pause()
        {
            if ((bool)isDisposed) return;

            // Same effect on the auto-present loop as Stop; only the presenter call differs.
            autoPresentControl.autoPresentRun.Reset();
            framePresenter.Pause();
        }

        /// <summary>
        /// Ожидает команды из очереди и выполняет их.
        /// </summary>
        private void OperationExecuteMethod()
        {
            OperationContext command;
            bool lockTaken;

            while (true)
            {
                // The disposed flag is checked before blocking and again after waking, so a
                // disposed controller does not run a command that was still queued.
                lockTaken = false;

                try
                {
                    Monitor.Enter(isDisposed, ref lockTaken);
                    if ((bool)isDisposed) break;
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(isDisposed);
                }

                // Blocks until a command is enqueued. Nothing releases the semaphore on dispose,
                // so Dispose ends this wait with Thread.Abort.
                operationsQueueSemaphore.WaitOne();

                lockTaken = false;
                try
                {
                    Monitor.Enter(isDisposed, ref lockTaken);
                    if ((bool)isDisposed) break;
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(isDisposed);
                }

                command = null;

                try
                {
                    lockTaken = false;
                    try
                    {
                        Monitor.Enter(operationsQueue, ref lockTaken);
                        // The queue can be empty even after the semaphore was released, because
                        // the seek coalescing below removes several commands for one wake. The
                        // extra semaphore counts then produce wakes with nothing to run.
                        if (operationsQueue.Count > 0)
                        {
                            command = operationsQueue.Dequeue();
                        }
                    }
                    finally
                    {
                        if (lockTaken) Monitor.Exit(operationsQueue);
                    }

                    if (command != null)
                    {
                        // A frame step first pauses a playing controller, so the auto-present
                        // thread stops pulling frames while the step repositions the presenter.
                        if (command.type == OperationType.FrameStep)
                        {
                            if (PlayerStatus == PlayerStatus.Play)
                            {
                                Pause();
                            }

                            // Detail is a boxed int: 1 from PresentNextAsync and -1 from
                            // PresentPreviousAsync. Any other value does nothing.
                            if ((int)command.detail == 1)
                            {
                                PresentNext();
                            }
                            else if ((int)command.detail == -1)
                            {
                                PresentPrevious();
                            }
                        }
                        else if (command.type == OperationType.SetPresentTimeWithPaint)
                        {
                            // optimizing
                            lock (operationsQueue)
                            {
                                // Consecutive queued seeks are collapsed so that only the newest
                                // runs. For example, seeks to 10:00:01, 10:00:02 and 10:00:03
                                // followed by a FrameStep run only the 10:00:03 seek, and the
                                // FrameStep stays queued.
                                while (operationsQueue.Count > 0 &&
                                    operationsQueue.Peek().type == OperationType.SetPresentTimeWithPaint)
                                {
                                    command = operationsQueue.Dequeue();
                                }
                            }

                            // Queued seeks always use the Fast seek type, whatever a synchronous
                            // caller might pass.
                            SetPresentTimeWithPaint((DateTime)command.detail, PositionSeekType.Fast);
                        }
                        else if (command.type == OperationType.SwitchPlayerModeMessageSend)
                        {
                            if (switchPlayerMode != null)
                            {
                                // In pool mode, mode-change notifications are delivered here, on
                                // the command thread, so slow subscribers do not hold up the
                                // auto-present thread that detected the change.
                                switchPlayerMode(this, (SwitchPlayerModeEventArgs)command.detail);
                            }
                        }
                        else if (command.type == OperationType.PresentCurrent)
                        {
                            PresentCurrent();
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // Thread.Abort from Dispose surfaces here and ends the loop.
                    break;
                }
                catch (Exception exception)
                {
                    // Any other failure is published with the command type's name, or an empty
                    // name when no command was dequeued, and the loop keeps serving the queue.
                    ExceptionManager.Publish(new OperationExecuteException(command != null ? command.type.ToString() : "", exception));
                }
            }
        }

        /// <summary>
        /// Устанавливает окно воспроизведения.
        /// </summary>
        /// <param name="handle">Хэндл окна воспроизведения. При IntPtr.Zero выводимый текст очищается.</param>
        /// <returns>Код результата выполнения.</returns>
        public HHERR_CODE SetPlayWnd(IntPtr handle)
        {
            // A zero handle first clears the overlay text, then the presenter still receives the
            // zero handle.
            if ((handle == IntPtr.Zero))
            {
                DrawText("");
            }

            return framePresenter.SetPlayWnd(handle);
        }

        /// <summary>
        /// Passing null bounds keeps the current presentBounds, because InternalSetPresentTime
        /// replaces the bounds only when it receives non-null ones.
        /// </summary>
        public void SetPresentTime(DateTime time, bool reset, PositionSeekType seekType = PositionSeekType.Accurate)
        {
            SetPresentTime(time, null, reset, seekType);
        }
        public void SetPresentTime(DateTime time, TimeSpanBound bounds, bool reset)
        {
            SetPresentTime(time, bounds, reset, PositionSeekType.Accurate);
        }
        public void SetPresentTime(DateTime time, TimeSpanBound bounds, bool reset, PositionSeekType seekType)
        {
            if ((bool)isDisposed) return;

            SetDemandPresentTime(time, bounds, reset, seekType);

            // When not playing, the auto-present loop is blocked and will not seek now, so
            // completion is reported at once. DateTime.MaxValue is the actual time, the same value
            // a failed seek reports.
            if (PlayerStatus != PlayerStatus.Play)
            {
                OnSetTimeComplete(this, new SetTimeCompleteEventArgs(time, DateTime.MaxValue));
            }
        }

        public void SetDemandPresentTime(DateTime time, TimeSpanBound bounds, bool reset, PositionSeekType seekType)
        {
            if ((bool)isDisposed) return;

            // Writes all four demand fields under the autoPresentControl lock; readers copy and
            // clear them under the same lock. A newer demand overwrites one that has not been
            // consumed yet, so only the latest request is executed.
            lock (autoPresentControl)
            {
                autoPresentControl.demandPresentTime = time;
                autoPresentControl.demandPresentBounds = bounds;
                autoPresentControl.demandPresenterReset = reset;
                autoPresentControl.seekType = seekType;
            }

            // вызывает предзагрузку иногда впустую
            // (событие пересоздания подключения уже пришло и при начале предзагрузки ничего не выходит
            // так как еще нет подключения и пора будет предзагружать новую позицию)
            // может приводить к долгим повторным предзагрузкам
            if (isSourceStreamPreloadSupported)
            {
                // The preload check runs on the caller's thread immediately, before the
                // auto-present loop performs the actual seek.
                sourceStream.VerifyPreloading(time);
            }
        }

        public void SetPresentTimeWithPaint(DateTime time, PositionSeekType seekType = PositionSeekType.Accurate)
        {
            if ((bool)isDisposed) return;

            // A painting seek always asks for a presenter reset and keeps the current bounds.
            SetDemandPresentTime(time, null, true, seekType);

            // Paused: Present(true) consumes the demand synchronously and draws even in Waiting
            // mode. Stopped: only the completion event is raised and the demand waits. Playing:
            // the auto-present loop picks the demand up on its next pass.
            switch (PlayerStatus)
            {
                case PlayerStatus.Pause:

                    Present(true);
                    break;

                case PlayerStatus.Stop:

                    OnSetTimeComplete(this, new SetTimeCompleteEventArgs(time, DateTime.MaxValue));
                    break;
            }
        }

        /// <summary>
        /// Устанавливает время кадра.
        /// </summary>
        /// <param name="time">Время требуемого кадра.</param>
        public void SetPresentTimeWithPaintAsync(DateTime time)
        {
            if ((bool)isDisposed) return;

            // Only pool-mode controllers have a queue. Otherwise the caller must use
            // SetPresentTimeWithPaint directly.
            if (operationsQueue == null)
            {
                throw new AsynchronousOperationSupportingException();
            }

            bool lockTaken = false;
            try
            {
                Monitor.Enter(operationsQueue, ref lockTaken);
                // The time is boxed as the command detail. The release happens inside the same
                // lock, so the consumer's queue count and the semaphore stay in step, apart from
                // coalescing.
                operationsQueue.Enqueue(new OperationContext(OperationType.SetPresentTimeWithPaint, time));
                operationsQueueSemaphore.Release();
            }
            finally
            {
                if (lockTaken) Monitor.Exit(operationsQueue);
            }
        }

        /// <summary>
        /// Метод, использующийся для потока автоматического воспроизведения.
        /// </summary>
        private void AutoPresent()
        {
            // Local copies of the demand let the seek run without holding the autoPresentControl
            // lock, so callers can post a newer demand during a slow seek.
            DateTime demandPresentTime = DateTime.MinValue;
            TimeSpanBound demandPresentBounds = null;
            bool demandPresenterReset = false;
            // These flags survive across iterations until the seek branch below handles them. A
            // restart or high-bound notice found while fetching is acted on later in the same
            // pass.
            bool cyclicRestartRequired = false;
            bool highBoundReached = false;
            PositionSeekType seekType = PositionSeekType.Accurate;

            // Holds the last pacing delay computed for a video frame. It is reused as the sleep
            // when no frame was obtained, so an empty stream is polled at roughly the frame rate.
            int presentDelayMs = 0;

            while (!autoPresentControl.stop)
            {
                Thread.Sleep(1);        // так как можно выставить высокий презент тайм, нужно это, так как исключение жрет много ресурсов

                lock (isDisposed)
                {
                    if ((bool)isDisposed) break;
                }

                // An infinite wait with exitContext false. After waking, stop and a missing stream
                // are checked, because Dispose sets the signal only to let the loop see stop and
                // exit.
                if (autoPresentControl.autoPresentRun.WaitOne((int)-1, false) &&
                    !autoPresentControl.stop && sourceStream != null)
                {
                    try
                    {
                        lock (isDisposed)
                        {
                            if ((bool)isDisposed) break;
                        }

                        bool setPresentTimeRequired = false;

                        lock (autoPresentControl)
                        {
                            // DateTime.MinValue marks no pending demand. The demand is copied and
                            // reset as one step under the lock, so it is applied exactly once,
                            // either here or in Present.
                            if (autoPresentControl.demandPresentTime != DateTime.MinValue)
                            {
                                demandPresentTime = autoPresentControl.demandPresentTime;
                                demandPresentBounds = autoPresentControl.demandPresentBounds;
                                demandPresenterReset = autoPresentControl.demandPresenterReset;
                                seekType = autoPresentControl.seekType;

                                autoPresentControl.demandPresentTime = DateTime.MinValue;
                                autoPresentControl.demandPresentBounds = null;
                                autoPresentControl.demandPresenterReset = false;
                                autoPresentControl.seekType = PositionSeekType.Accurate;
                                setPresentTimeRequired = true;
                            }
                            else if (autoPresentControl.presentTime >= autoPresentControl.presentBounds.highBound ||
                                (autoPresentControl.presentTime < autoPresentControl.presentBounds.lowBound && sourceStream.Files.IsSortFilesDescending))
                            {
                                if (isCyclicPresentation)
                                {
                                    cyclicRestartRequired = true;
                                }
                                else
                                {
                                    highBoundReached = true;
                                }

                                // Setting this skips fetching on this pass. The pass goes straight
                                // to seeking or handling the end of range.
                                setPresentTimeRequired = true;
                            }
                        }

                        // получает фрейм до того времени, когда он должен быть показан
                        if (!setPresentTimeRequired)
                        {
                            // In Waiting mode the held frame is kept and not re-fetched. The same
                            // frame is offered to Present on each pass until the pool clock
                            // catches up and the mode returns to Running.
                            if (ControllerPlayMode != PlayerMode.Waiting)
                            {
                                lock (presentFrameLocked)
                                {
                                    if (presentFrame == null)
                                    {
                                        if (sourceStream != null)
                                        {
                                            lock (sourceStream)
                                            {
                                                // With audio on, frames of any type are taken so
                                                // audio reaches the presenter; otherwise only video
                                                // frames are read.
                                                if (framePresenter.IsAudioOn)
                                                {
                                                    presentFrame = sourceStream.GetNextFrame(FrameType.Any);
                                                }
                                                else
                                                {
                                                    presentFrame = sourceStream.GetNextVideoFrame();
                                                }
                                            }
                                        }

                                        // A missing frame or one outside the bounds is handled
                                        // like reaching the end: a cyclic restart or a high-bound
                                        // notice is flagged, and the frame is still offered to
                                        // Present below.
                                        if (presentFrame == null || (
                                            presentFrame.FrameTime >= autoPresentControl.presentBounds.highBound ||
                                            (presentFrame.FrameTime < autoPresentControl.presentBounds.lowBound && sourceStream.Files.IsSortFilesDescending)))
                                        {
                                            if (isCyclicPresentation)
                                            {
                                                cyclicRestartRequired = true;
                                            }
                                            else
                                            {
                                                highBoundReached = true;
                                            }
                                        }
                                        else
                                        {
                                            // Pool synchronisation: DateTime.MinValue stands for
                                            // no shared clock, in which case only the non-pool
                                            // branch runs.
                                            DateTime timeNow = poolContext != null ? poolContext.currentTime : DateTime.MinValue;
                                            if (timeNow != DateTime.MinValue && presentFrame.FrameTime < poolContext.currentTime)
                                            {
                                                TimeSpan deviation = poolContext.currentTime - presentFrame.FrameTime;

                                                // The frame lags the shared clock by more than the
                                                // data-missing allowance, and that allowance scales
                                                // with PlayRate: at rate 2 it is twice the presenter
                                                // constant.
                                                if (deviation.TotalSeconds > FramePresenter.MAX_AVALIABLE_DATAMISSING_TIME * PlayRate)
                                                {
                                                    // если режим синхронизации, а синхронизируемый поток уже   
                                                    // не подключен, то записываем свое время и продолжаем
                                                    if (poolContext.PlayersTotal == 1)
                                                    {
                                                        lock (poolContext)
                                                        {
                                                            poolContext.currentTime = presentFrame.FrameTime;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // With other players present, the loop re-seeks to
                                                        // the shared clock plus the average seek duration
                                                        // and drops the late frame. For example, a clock of
                                                        // 12:00:00.000 and an average of 250 ms demand
                                                        // 12:00:00.250 within the current bounds.
                                                        demandPresentTime = timeNow.AddMilliseconds(internalSetPresentTimeOperation_avgDuration);
                                                        demandPresentBounds = autoPresentControl.presentBounds;
                                                        seekType = PositionSeekType.Accurate;
                                                        presentFrame = null;
                                                    }
                                                }
                                                else
                                                {
                                                    // A non-extraordinary frame is subject to the pacing
                                                    // wait below. Frames marked extraordinary, from
                                                    // seeks, steps or restarts, are shown without
                                                    // waiting.
                                                    presentFrame.isExtraordinary = false;
                                                }
                                            }
                                            else
                                            {
                                                // to show the frame near the requested time point
                                                presentFrame.isExtraordinary = false;
                                            }
                                        }
                                    }
                                }

                                // ожидание, если фрейм еще не должен быть показан
                                if (presentFrame != null && presentFrame.IsVideo && !presentFrame.isExtraordinary)
                                {
                                    int sleep = 0;
                                    // The computed delay is also remembered in presentDelayMs for
                                    // passes that get no frame.
                                    sleep = presentDelayMs = IsPresentTooEarly(presentFrame);

                                    if (sleep > 0)
                                    {
                                        Thread.Sleep(sleep);
                                    }
                                }
                                else if (presentFrame == null)
                                {
                                    // No frame: sleep the last pacing delay. If that delay is 0,
                                    // only the 1 ms sleep at the top of the loop throttles
                                    // polling.
                                    Thread.Sleep(presentDelayMs);
                                }
                            }
                        }

                        lock (isDisposed)
                        {
                            if ((bool)isDisposed) break;
                        }

                        // выставляет время
                        if (demandPresentTime != DateTime.MinValue)
                        {
                            // The seek fetches a near intra frame into presentFrame, which is
                            // marked extraordinary and shown later in this same pass. The local
                            // seekType is not cleared here and is reused by a later high-bound
                            // re-seek.
                            InternalSetPresentTime(
                                demandPresentTime,
                                demandPresentBounds,
                                demandPresenterReset,
                                seekType);

                            demandPresentTime = DateTime.MinValue;
                            demandPresentBounds = null;
                            demandPresenterReset = false;
                        }
                        // выставляет текущее время, которое в начале или конце файла
                        else
                        {
                            if (highBoundReached)
                            {
                                highBoundReached = false;

                                // A true return from the HighBoundAutoPresentReached subscriber
                                // means the controller resets the presenter statistics and drops
                                // the held frame instead of restarting.
                                if (OnHighBoundAutoPresentReached())
                                {
                                    framePresenter.ResetStatistic();

                                    presentFrame = null;
                                }
                                else if (poolContext != null && (
                                    poolContext.currentTime != DateTime.MinValue &&
                                    poolContext.currentTime != DateTime.MaxValue))
                                {
                                    TimeSpanBound newBounds = new TimeSpanBound(
                                        poolContext.currentTime,
                                        DateTime.MaxValue);

                                    InternalSetPresentTime(
                                        newBounds.lowBound,
                                        newBounds,
                                        true,
                                        seekType);
                                }
                                else
                                {
                                    // With no subscriber taking over and no shared clock, even a
                                    // non-cyclic controller restarts from the low bound.
                                    cyclicRestartRequired = true;
                                }
                            }

                            if (cyclicRestartRequired)
                            {
                                cyclicRestartRequired = false;

                                lock (presentFrameLocked)
                                {
                                    if (sourceStream != null)
                                    {
                                        lock (sourceStream)
                                        {
                                            // The restart seeks to the intra frame nearest the low
                                            // bound, under both the frame lock and the stream
                                            // lock, like the other fetches.
                                            presentFrame = sourceStream.GetNearIntraFrame(autoPresentControl.presentBounds.lowBound);
                                        }
                                    }
                                }

                                if (presentFrame != null)
                                {
                                    // Marked extraordinary so the first frame after the restart is
                                    // shown without pacing.
                                    presentFrame.isExtraordinary = true;

                                    // NOTE: очищаем остатки предыдущих кадров перед рестартом цикла, чтобы предотвратить заикание
                                    framePresenter.Reset();
                                }
                            }
                        }

                        lock (isDisposed)
                        {
                            if ((bool)isDisposed) break;
                        }

                        // выводит полученный фрейм
                        lock (presentFrameLocked)
                        {
                            if (presentFrame != null)
                            {
                                // Outside pool mode, getting any frame while Waiting is enough to
                                // go back to Running. In pool mode, Present(frame) decides this by
                                // comparing the frame with the shared clock.
                                if (ControllerPlayMode == PlayerMode.Waiting && poolContext == null)
                                {
                                    try
                                    {
                                        framePresenter_OnSwitchPlayerMode(
                                            this,
                                            new SwitchPlayerModeEventArgs(PlayerMode.Running));
                                    }
                                    catch (ThreadAbortException)
                                    {
                                    }
                                    catch (Exception exception)
                                    {
                                        ExceptionManager.Publish(new OnSwitchPlayerModeException(exception));
                                    }

                                    ControllerPlayMode = PlayerMode.Running;
                                }

                                lock (isDisposed)
                                {
                                    if ((bool)isDisposed) break;
                                }

                                // The frame is handed over while presentFrameLocked is still held,
                                // so SourceStream changes wait until it has been presented.
                                Present(
                                    presentFrame,
                                    false);

                                // In Waiting mode the frame is kept for the next pass. Otherwise
                                // it is released so the next pass fetches a new one.
                                if (ControllerPlayMode != PlayerMode.Waiting)
                                {
                                    presentFrame = null;
                                }
                            }
                            else if (ControllerPlayMode != PlayerMode.Waiting)
                            {
                                // First pass without a frame: switch to Waiting and notify
                                // subscribers. A subscriber error is published and the mode still
                                // changes.
                                try
                                {
                                    framePresenter_OnSwitchPlayerMode(
                                        this,
                                        new SwitchPlayerModeEventArgs(PlayerMode.Waiting));
                                }
                                catch (ThreadAbortException)
                                {
                                }
                                catch (Exception exception)
                                {
                                    ExceptionManager.Publish(new OnSwitchPlayerModeException(exception));
                                }

                                ControllerPlayMode = PlayerMode.Waiting;
                            }
                            else
                            {
                                // Counts nominal waiting time at 10 ms per empty pass, not
                                // wall-clock time, because each pass also sleeps. The limit of
                                // 3000 ms is exceeded on the 301st pass, at 3010 ms.
                                waitingFramesTimeMs += FRAME_QUERY_TIMEOUT_AT_DATA_END_MILLISECONDS;

                                if (waitingFramesTimeMs > MAX_AVALIABLE_WAITING_TIME_BEFORE_SET_POSITION_MILLISECONDS &&
                                    poolContext != null)
                                {
                                    // In pool mode the loop re-seeks to the shared clock plus the
                                    // average seek time and clears the counter. This happens only
                                    // here, so outside pool mode the counter keeps growing.
                                    demandPresentTime = poolContext.currentTime.AddMilliseconds(internalSetPresentTimeOperation_avgDuration);
                                    demandPresentBounds = autoPresentControl.presentBounds;
                                    waitingFramesTimeMs = 0;

                                    // Skips the sleep. On the next pass the mode is still Waiting,
                                    // so fetching is skipped and the new demand goes straight to
                                    // InternalSetPresentTime.
                                    continue;
                                }
                                else
                                {
                                    Thread.Sleep(FRAME_QUERY_TIMEOUT_AT_DATA_END_MILLISECONDS);
                                }
                            }
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        break;
                    }
                    catch (Exception exception)
                    {
                        // The file name for the error report is read only when the controller is
                        // not disposed. After a failure the loop keeps running.
                        string sourceFileName = "";

                        lock (isDisposed)
                        {
                            if (!(bool)isDisposed && sourceStream != null) sourceFileName = sourceStream.FileFullName;
                        }

                        ExceptionManager.Publish(new FramePresentException(sourceFileName, exception));
                    }
                }
            }
        }

        /// <summary>
        /// Returns how many milliseconds to hold a video frame: 0 when the frame is more than
        /// 1/PlayRate seconds after the last incoming video frame, for example after a gap.
        /// Otherwise it returns the frame interval divided by PlayRate, minus the time already
        /// passed since the last frame arrived. Example: frames 40 ms apart at rate 1, with 15 ms
        /// elapsed, give 25 ms; at rate 2 the result is 20 − 15 = 5 ms.
        /// </summary>
        private int IsPresentTooEarly(RawFrame frame)
        {
            // до предыдущего выставленного кадра данного коннектора прошло слишком много времени,
            // показывать следующий кадр без ожидания
            TimeSpan videoTimeInterval = frame.FrameTime - framePresenter.LastIncomingVideoFrameTime;
            if (videoTimeInterval.TotalSeconds > 1 / PlayRate)
            {
                return 0;
            }

            DateTime now = DateTime.Now;

            TimeSpan packetTimeInterval = frame.FrameTime - framePresenter.LastIncomingVideoFrameTime;
            double packetIntervalMilliseconds = packetTimeInterval.TotalMilliseconds;

            double passedSinceLastVideoPacketMilliseconds = (now - framePresenter.LastVideoFrameIncomeTime).TotalMilliseconds;

            // The scaled interval is truncated to an int before the elapsed time is subtracted.
            // For example, 40 ms at rate 3 gives 13.33, which becomes 13.
            int waitingTimeInMilliseconds = (int)Math.Round(
                passedSinceLastVideoPacketMilliseconds < packetIntervalMilliseconds / PlayRate ?
                    (int)(packetIntervalMilliseconds / PlayRate) - passedSinceLastVideoPacketMilliseconds :
                    0,
                0);

            // A negative result, as with a frame timed before the previous one, becomes no wait.
            if (waitingTimeInMilliseconds <= 0)
            {
                return 0;
            }
            else
            {
                return waitingTimeInMilliseconds;
            }
        }

        /// <summary>
        /// Выводит текущий кадр.
        /// </summary>
        /// <param name="necessarilyDisplay">Указывает, требуется ли необходимо вывести кадр (несмотря даже на то, что контроллер находится в режиме Waiting)</param>
        public void Present(bool necessarilyDisplay = false)
        {
            if ((bool)isDisposed) return;

            lock (isDisposed)
            {
                if ((bool)isDisposed) return;
            }

            DateTime demandPresentTime;
            TimeSpanBound demandPresentBounds;
            PositionSeekType seekType;

            try
            {
                demandPresentTime = DateTime.MinValue;
                demandPresentBounds = null;
                seekType = PositionSeekType.Accurate;

                lock (autoPresentControl)
                {
                    // Consumes a pending demand just like the auto-present loop does, so a seek
                    // posted while paused is applied on the caller's thread. This path always asks
                    // for a presenter reset.
                    if (autoPresentControl.demandPresentTime != DateTime.MinValue)
                    {
                        demandPresentTime = autoPresentControl.demandPresentTime;
                        demandPresentBounds = autoPresentControl.demandPresentBounds;
                        seekType = autoPresentControl.seekType;

                        autoPresentControl.demandPresentTime = DateTime.MinValue;
                        autoPresentControl.demandPresentBounds = null;
                        autoPresentControl.seekType = PositionSeekType.Accurate;
                    }
                }

                if (demandPresentTime != DateTime.MinValue)
                {
                    InternalSetPresentTime(demandPresentTime, demandPresentBounds, true, seekType);

                    if (presentFrame != null)
                    {
                        // если не совпадает время, то значит по запрашиваемому кадру небыло данных в источнике, который удаляется
                        TimeSpan difference = presentFrame.FrameTime - demandPresentTime;
                        // A found frame more than 2 seconds away from the demanded time is treated
                        // as deleted data. For example, a demand of 10:00:00 whose nearest intra
                        // frame is 10:00:05 is dropped, and DataMissing is shown.
                        if (Math.Abs(difference.TotalSeconds) > MAX_DISPLAYED_FRAMETIME_DEVIATION_SECOND)
                        {
                            // данные на этот кадр удалены, попытка воспроизвести их невозможна
                            presentFrame = null;

                            DrawText(Messages.DataMissing);
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exception)
            {
                ExceptionManager.Publish(exception);
            }

            lock (isDisposed)
            {
                if ((bool)isDisposed) return;
            }

            try
            {
                if (presentFrame != null)
                {
                    lock (framePresenter)
                    {
                        // Locks the presenter while it prepares for picture capture, before this
                        // frame is played.
                        framePresenter.PrepareToPictureCapturing();
                    }

                    // Passes the caller's flag on, so a paint requested while paused draws even if
                    // the controller is in Waiting mode.
                    Present(presentFrame, necessarilyDisplay);

                    // As in the auto-present loop, the frame is kept while Waiting.
                    if (ControllerPlayMode != PlayerMode.Waiting)
                    {
                        presentFrame = null;
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exception)
            {
                ExceptionManager.Publish(exception);
            }
        }

        /// <summary>
        /// Выводит кадр.
        /// </summary>
        /// <param name="frame">Выводимый кадр.</param>
        private void Present(RawFrame frame, bool necessarilyDisplay = false)
        {
            if ((bool)isDisposed) return;

            lock (isDisposed)
            {
                if ((bool)isDisposed) return;
            }

            if (frame != null)
            {
                // Only video frames move presentTime, so audio frames never trigger the
                // end-of-range checks.
                if (frame.IsVideo)
                {
                    // OPTIMIZE: it was after OnNextFramePresent, but is moved there from performance matters
                    autoPresentControl.presentTime = frame.FrameTime;
                }

                // Subscribers are notified before the pool checks and before the presenter plays
                // the frame.
                OnNextFramePresent(frame);

                lock (isDisposed)
                {
                    if ((bool)isDisposed) return;
                }

                if (poolContext != null && frame != null)
                {
                    DateTime timeNow = poolContext.currentTime;

                    // показываем кадры из истории, которая еще не получена с сервера (возможна после восстановления связи с сервером),
                    // не отражаю это ни в статистике, ни в логе
                    if (ControllerPlayMode != PlayerMode.Waiting &&
                        timeNow != DateTime.MinValue &&
                        timeNow != DateTime.MaxValue)
                    {
                        TimeSpan difference = frame.FrameTime - timeNow;

                        // выдает ошибки (но не ложные срабатывания при паузе) при слоумошене
                        if (difference.TotalSeconds > 1 / PlayRate)
                        {
                            try
                            {
                                if (log.IsDebugEnabled)
                                {
                                    log.Debug(String.Format(Messages.Log_ControllerModeChange,
                                        GetHashCode(), sourceName, PlayerMode.Waiting,
                                        frame.FrameTime.ToString("HH:mm:ss.fff (yyyy-MM-dd)"), timeNow.ToString("HH:mm:ss.fff (yyyy-MM-dd)")));
                                }

                                // Only a gap beyond the scaled data-missing allowance shows
                                // DataMissing. It also sends the gap in ticks and the frame time
                                // with the Waiting notification.
                                if ((frame.FrameTime - timeNow).TotalSeconds > FramePresenter.MAX_AVALIABLE_DATAMISSING_TIME * PlayRate)
                                {
                                    DrawText(Messages.DataMissing);

                                    framePresenter_OnSwitchPlayerMode(this, new SwitchPlayerModeEventArgs(
                                        PlayerMode.Waiting, (frame.FrameTime - timeNow).Ticks, frame.FrameTime));
                                }
                            }
                            catch (ThreadAbortException)
                            {
                            }
                            catch (Exception exception)
                            {
                                ExceptionManager.Publish(new OnSwitchPlayerModeException(exception));
                            }
                            finally
                            {
                                ControllerPlayMode = PlayerMode.Waiting;
                            }
                        }
                    }

                    // Returns to Running when the frame is less than 0.5/PlayRate seconds ahead of
                    // the clock, or is at or behind it. At rate 1, a frame 0.3 s ahead resumes and
                    // one 0.7 s ahead keeps waiting. A frame that has just switched to Waiting is
                    // more than 1/PlayRate ahead, so it cannot switch back in the same call.
                    if (ControllerPlayMode == PlayerMode.Waiting)
                    {
                        // проверка на иллюстрированный слоумошен большой задержкой
                        if (frame.FrameTime > timeNow && (frame.FrameTime - timeNow).TotalSeconds < 0.5 / PlayRate ||
                            timeNow >= frame.FrameTime)      // последняя проверка на случай фрейма раньше установленного времени контроллера
                        {
                            try
                            {
                                if (log.IsDebugEnabled)
                                {
                                    log.Debug(String.Format(Messages.Log_ControllerModeChange,
                                        GetHashCode(), sourceName, PlayerMode.Running,
                                        frame.FrameTime.ToString("HH:mm:ss.fff (yyyy-MM-dd)"), timeNow.ToString("HH:mm:ss.fff (yyyy-MM-dd)")));
                                }

                                framePresenter_OnSwitchPlayerMode(this, new SwitchPlayerModeEventArgs(PlayerMode.Running));
                            }
                            catch (ThreadAbortException)
                            {
                            }
                            catch (Exception exception)
                            {
                                ExceptionManager.Publish(new OnSwitchPlayerModeException(exception));
                            }
                            finally
                            {
                                ControllerPlayMode = PlayerMode.Running;
                            }
                        }
                    }
                }

                // A Waiting controller does not draw unless display is forced, but presentTime and
                // NextFramePresent have already been updated.
                if (ControllerPlayMode != PlayerMode.Waiting || necessarilyDisplay)
                {
                    framePresenter.PlayFrame(frame);
                }
            }
        }

        /// <summary>
        /// Выводит следующий фрейм.
        /// </summary>
        public void PresentNext()
        {
            if ((bool)isDisposed) return;

            lock (isDisposed)
            {
                if ((bool)isDisposed) return;

                // Coming back from backward stepping, the group is cleared and refilled from the
                // stream for a point 20 ms before the presenter's current position.
                if (playbackDirection == PlaybackDirection.Backward)
                {
                    playbackDirection = PlaybackDirection.Forward;
                    presentGopGroup.Clear();

                    sourceStream.GetGopGroup(framePresenter.PresentationTime.AddMilliseconds(-20), presentGopGroup.Frames);
                }

                // Steps read video frames only, whatever the audio setting. A frame already held
                // by the controller is shown first.
                if (presentFrame == null && sourceStream != null)
                {
                    presentFrame = sourceStream.GetNextVideoFrame();
                }

                if (presentFrame != null)
                {
                    framePresenter.PrepareToPictureCapturing();

                    // The stepped frame is marked extraordinary, shown, and released regardless of
                    // mode.
                    presentFrame.isExtraordinary = true;
                    Present(presentFrame);
                    presentFrame = null;
                }
            }
        }

        /// <summary>
        /// Выводит следующий фрейм.
        /// </summary>
        public void PresentNextAsync()
        {
            if ((bool)isDisposed) return;

            lock (isDisposed)
            {
                if ((bool)isDisposed) return;

                // The check and the enqueue happen under the disposed lock, so no command is
                // queued after Dispose has set the flag.
                if (operationsQueue == null)
                {
                    throw new AsynchronousOperationSupportingException();
                }

                bool lockTaken = false;
                try
                {
                    Monitor.Enter(operationsQueue, ref lockTaken);
                    // The boxed 1 is read back by the command thread as a forward step.
                    operationsQueue.Enqueue(new OperationContext(OperationType.FrameStep, 1));
                    operationsQueueSemaphore.Release();
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(operationsQueue);
                }
            }
        }

        /// <summary>
        /// Выводит предыдущий фрейм.
        /// </summary>
        public void PresentPrevious()
        {
            if ((bool)isDisposed) return;

            lock (isDisposed)
            {
                if ((bool)isDisposed) return;

                if (sourceStream == null) return;

                DateTime presentationTime = framePresenter.PresentationTime;
                // DateTime.MinValue means nothing has been presented yet, so there is no previous
                // frame to go to.
                if (presentationTime != DateTime.MinValue)
                {
                    // The group is refilled only when it does not contain the current frame.
                    // Removing the current frame leaves the one before it as the group's last
                    // frame.
                    if (!presentGopGroup.Contains(presentationTime))
                    {
                        presentGopGroup.Fill(sourceStream, presentationTime);
                    }

                    presentGopGroup.Remove(presentationTime);

                    // try to find earlier GOP
                    if (presentGopGroup.Frames.Count == 0)
                    {
                        // propogate the regular presentation buffer because it could contains
                        // earlier frames due to the buffer flushing mode NewSegment when
                        // switching to GOP group presentation mode.
                        framePresenter.Reset();
                        presentGopGroup.Fill(sourceStream, presentationTime.AddMilliseconds(-5));
                    }

                    if (presentGopGroup.Frames.Count > 0)
                    {
                        // Recording the backward direction makes the next PresentNext rebuild the
                        // group before stepping forward.
                        playbackDirection = PlaybackDirection.Backward;

                        framePresenter.PrepareToPictureCapturing();
                        // The whole frame list is handed to the presenter. presentTime is then
                        // read back from the presenter, and subscribers receive the group's last
                        // frame.
                        framePresenter.PlayFrame(presentGopGroup.Frames);

                        autoPresentControl.presentTime = framePresenter.PresentationTime;
                        OnNextFramePresent(presentGopGroup.Frames[presentGopGroup.Frames.Count - 1]);
                    }
                }
            }
        }

        /// <summary>
        /// Выводит предыдущий фрейм.
        /// </summary>
        public void PresentPreviousAsync()
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed) return;

                if (operationsQueue == null)
                {
                    throw new AsynchronousOperationSupportingException();
                }

                bool lockTaken = false;
                try
                {
                    Monitor.Enter(operationsQueue, ref lockTaken);
                    operationsQueue.Enqueue(new OperationContext(OperationType.FrameStep, -1));
                    operationsQueueSemaphore.Release();
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(operationsQueue);
                }
            }
        }

        /// <summary>
        /// Перерисовывает захваченный кадр.
        /// </summary>
        public void PresentCurrent()
        {
            if ((bool)isDisposed) return;

            lock (isDisposed)
            {
                if ((bool)isDisposed) return;

                // Repaints the last captured frame without touching the source stream.
                framePresenter.PaintCapturedFrame();
            }
        }

        public void PresentCurrentAsync()
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed) return;

                if (operationsQueue == null)
                {
                    throw new AsynchronousOperationSupportingException();
                }

                bool lockTaken = false;
                try
                {
                    Monitor.Enter(operationsQueue, ref lockTaken);
                    // Takes no detail; the command thread calls PresentCurrent.
                    operationsQueue.Enqueue(new OperationContext(OperationType.PresentCurrent, null));
                    operationsQueueSemaphore.Release();
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(operationsQueue);
                }
            }
        }

        /// <summary>
        /// Получает снимок текущего кадра.
        /// </summary>
        /// <returns>Снимок текущего кадра.</returns>
        public Bitmap GetPicture()
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed) return null;

                // Reading under the disposed lock returns null instead of using a presenter that
                // Dispose has released.
                return framePresenter.GetPicture();
            }
        }

        /// <summary>
        /// Показывает форму сохранения и печати снимка текущего кадра.
        /// </summary>
        /// <param name="captureFrameFolder">Folder name to save captured image.</param>
        /// <param name="isDefaultPrinterUsed">Flag to indicate whether to print to default printer.</param>
        public void CapturePicture(string captureFrameFolder, bool isDefaultPrinterUsed)
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed) throw new DisposedObjectOperationException();

                Bitmap picture = null;

                try
                {
                    String title;
                    String description;
                    DateTime presentationDateTime;

                    // The form receives a clone because the captured bitmap is disposed in the
                    // finally block. With title T and description D the caption is "T (D), "
                    // followed by the time in dd.MM.yyyy HH:mm:ss; an empty description drops the
                    // parentheses.
                    picture = framePresenter.GetPicture(out title, out description, out presentationDateTime);

                    if (picture != null)
                    {
                        new VideoSource.FrameCaptureForm()
                        {
                            Picture = (Bitmap)picture.Clone(),
                            Title = title + (description.Length > 0 ? " (" + description + ")" : "") + ", " + presentationDateTime.ToString("dd.MM.yyyy HH:mm:ss"),
                            PictureDirectory = captureFrameFolder,
                            IsDefaultPrinterUsed = isDefaultPrinterUsed

                        }.ShowDialog();
                    }
                }
                finally
                {
                    if (picture != null) picture.Dispose();
                }
            }
        }

        /// <summary>
        /// Показывает форму экспорта.
        /// </summary>
        public void Export()
        {
            // Exports the whole current playback range.
            Export(new TimeSpanBound(LowBoundPresentTime, HighBoundPresentTime));
        }

        /// <summary>
        /// Показывает форму экспорта.
        /// </summary>
        public void Export(TimeSpanBound timeBound)
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed) throw new DisposedObjectOperationException();

                // Playback pauses during the modal export dialog and is restarted in the finally
                // block only if it was playing. Failures other than thread abort are wrapped in
                // ExportException.
                PlayerStatus playerStatus = this.PlayerStatus;

                try
                {
                    if (playerStatus == PlayerStatus.Play)
                    {
                        Pause();
                    }

                    new ExportForm
                    {
                        SourceStream = sourceStream,
                        TimeSpanBound = timeBound,
                        IsOsdOn = IsOsdOn

                    }.ShowDialog();
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    throw new ExportException(exception);
                }
                finally
                {
                    if (playerStatus == PlayerStatus.Play)
                    {
                        Start();
                    }
                }
            }
        }

        /// <summary>
        /// Устанавливает время кадра.
        /// </summary>
        /// <param name="demandPresentTime">Время требуемого кадра.</param>
        private void InternalSetPresentTime(DateTime demandPresentTime, TimeSpanBound demandPresentBounds, bool demandPresenterReset, PositionSeekType seekType)
        {
            if ((bool)isDisposed) return;

            lock (isDisposed)
            {
                if ((bool)isDisposed) return;
            }

            bool reset = demandPresenterReset;

            if (sourceStream != null)
            {
                // Only the time spent in GetNearIntraFrame is measured. The value stays 0 when no
                // fetch happened, and then the statistics in the finally block are left unchanged.
                DateTime starttime = DateTime.Now;
                TimeSpan elapsed;
                double additionalSleepInterval = 0;

                try
                {
                    lock (presentFrameLocked)
                    {
                        if (sourceStream != null)
                        {
                            presentFrame = sourceStream.GetNearIntraFrame(demandPresentTime, seekType);

                            // определяем интервал после которого можно будет отображать данные
                            elapsed = DateTime.Now - starttime;
                            additionalSleepInterval = elapsed.TotalMilliseconds;
                        }
                    }

                    lock (isDisposed)
                    {
                        if ((bool)isDisposed) return;
                    }

                    // Null bounds leave the current range unchanged.
                    if (demandPresentBounds != null)
                    {
                        lock (autoPresentControl)
                        {
                            autoPresentControl.presentBounds = demandPresentBounds;
                        }
                    }

                    if (presentFrame != null)
                    {
                        // Marked extraordinary so the auto-present loop shows the found frame
                        // without pacing. Starting the presenter at this frame's time and
                        // resetting it clears any frames buffered before the seek.
                        presentFrame.isExtraordinary = true;

                        if (framePresenter != null)
                        {
                            framePresenter.PresentationBegTime = presentFrame.FrameTime;
                            framePresenter.Reset();
                            reset = false;
                        }

                        if (log.IsDebugEnabled)
                        {
                            log.Debug(String.Format(Messages.Log_InternalSetPresentTimeSuccess,
                                demandPresentTime.ToString("HH:mm:ss.fff (yyyy-MM-dd)"), sourceName));
                        }
                    }
                    else
                    {
                        // No frame near the demanded time: the presenter is cleared and
                        // DataMissing is shown.
                        if (framePresenter != null)
                        {
                            framePresenter.Reset();
                            reset = false;

                            DrawText(Messages.DataMissing);
                        }

                        if (log.IsDebugEnabled)
                        {
                            log.Debug(String.Format(Messages.Log_InternalSetPresentTimeFailure,
                                demandPresentTime.ToString("HH:mm:ss.fff (yyyy-MM-dd)"), sourceName));
                        }
                    }

                    if (reset)
                    {
                        try
                        {
                            framePresenter.Reset();
                        }
                        catch (ThreadAbortException)
                        {
                        }
                        catch (Exception exception)
                        {
                            ExceptionManager.Publish(exception);
                        }
                    }

                    // Reports the demanded time together with the found frame's time, or
                    // DateTime.MaxValue when nothing was found.
                    OnSetTimeComplete(this, new SetTimeCompleteEventArgs(demandPresentTime, presentFrame != null ? presentFrame.FrameTime : DateTime.MaxValue));
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception exception)
                {
                    // On failure the presenter is cleared, an error text is shown, and completion
                    // is still reported with DateTime.MaxValue, so waiting subscribers are
                    // released.
                    if (framePresenter != null)
                    {
                        framePresenter.Reset();

                        DrawText(Messages.PlaybackError);
                    }

                    OnSetTimeComplete(this, new SetTimeCompleteEventArgs(demandPresentTime, DateTime.MaxValue));
                    ExceptionManager.Publish(exception);
                }
                finally
                {
                    // Runs even after the early return on disposal. When the running total would
                    // overflow, the total and count restart from 0 while the min and max are kept.
                    if (additionalSleepInterval > 0)
                    {
                        internalSetPresentTimeOperation_minDuration = Math.Min(additionalSleepInterval, internalSetPresentTimeOperation_minDuration);
                        internalSetPresentTimeOperation_maxDuration = Math.Max(additionalSleepInterval, internalSetPresentTimeOperation_maxDuration);

                        // refreshing counters to prevent overflow
                        if (internalSetPresentTimeOperation_totDuration + additionalSleepInterval >= Double.MaxValue)
                        {
                            internalSetPresentTimeOperation_totDuration = 0;
                            internalSetPresentTimeOperation_Count = 0;
                        }
                        else
                        {
                            internalSetPresentTimeOperation_totDuration += additionalSleepInterval;
                            internalSetPresentTimeOperation_Count++;

                            if (!isSourceStreamPreloadSupported && internalSetPresentTimeOperation_Count > 2)
                            {
                                // Once preload is off and more than two samples exist, the average
                                // drops the extremes from the total and divides by the full count.
                                // Samples of 100, 200 and 300 ms give (600 − 300 − 100) / 3 ≈ 66.7
                                // ms.
                                internalSetPresentTimeOperation_avgDuration = (
                                    internalSetPresentTimeOperation_totDuration -
                                    internalSetPresentTimeOperation_maxDuration -
                                    internalSetPresentTimeOperation_minDuration) / internalSetPresentTimeOperation_Count;
                            }
                        }
                    }
                }
            }
            else
            {
                // Without a stream there is nothing to seek, so the held frame is dropped and no
                // completion event is raised.
                presentFrame = null;
            }
        }        

        /// <summary>
        /// Очищает область воспроизведения при остановленном воспроизведении.
        /// </summary>
        public void ClearDisplay()
        {
            if (framePresenter != null)
            {
                // After Dispose the presenter is null and this does nothing.
                framePresenter.ClearDisplay();
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Метод обратного вызова, вызываемый после вывода кадра.
        /// </summary>
        public delegate void NextFramePresentDelegate(RawFrame frame);

        /// <summary>
        /// Событие, происходящее после вывода кадра.
        /// </summary>
        public event NextFramePresentDelegate NextFramePresent;

        private void OnNextFramePresent(RawFrame frame)
        {
            // After Dispose no frame notifications are sent. A subscriber's exception is
            // published, so it never stops the presenting thread.
            lock (isDisposed)
            {
                if ((bool)isDisposed) return;
            }

            if (NextFramePresent != null)
            {
                try
                {
                    NextFramePresent(frame);
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception exception)
                {
                    ExceptionManager.Publish(new OnNextFramePresentException(exception));
                }
            }
        }

        /// <summary>
        /// Метод обратного вызова, вызываемый при достижении контроллером верхней границы возможного времени воспроизведения
        /// при движении по видеозаписи (как при одиночном выставлении времени, так и при автоматическом воспроизведении).
        /// </summary>
        public delegate bool HighBoundAutoPresentReachedDelegate();

        /// <summary>
        /// Событие, происходящее при достижении контроллером верхней границы возможного времени воспроизведения.
        /// </summary>
        public event HighBoundAutoPresentReachedDelegate HighBoundAutoPresentReached;

        /// <summary>
        /// Returns false when disposed, when nobody is subscribed, or when the handler throws. With
        /// several subscribers, a multicast delegate returns the last handler's result.
        /// </summary>
        private bool OnHighBoundAutoPresentReached()
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed) return false;
            }

            bool isResetNeeded = false;
            if (HighBoundAutoPresentReached != null)
            {
                try
                {
                    isResetNeeded = HighBoundAutoPresentReached();
                }
                catch (ThreadAbortException)
                {
                    return false;
                }
                catch (Exception exception)
                {
                    ExceptionManager.Publish(new OnHighBoundAutoPresentReachedException(exception));
                }
            }

            return isResetNeeded;
        }

        /// <summary>
        /// Backing delegate for OnSwitchPlayerMode. It is invoked directly, or through the command
        /// queue in pool mode.
        /// </summary>
        protected SwitchPlayerModeDelegate switchPlayerMode;

        public event SwitchPlayerModeDelegate OnSwitchPlayerMode
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                // Removing before adding keeps each handler subscribed at most once. The
                // Synchronized attribute serialises add and remove on this instance.
                switchPlayerMode -= value;
                switchPlayerMode += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                switchPlayerMode -= value;
            }
        }

        /// <summary>
        /// In pool mode the notification is queued for the command thread, and the caller continues
        /// without waiting for subscribers. Otherwise subscribers run synchronously on the calling
        /// thread, usually the auto-present thread.
        /// </summary>
        private void framePresenter_OnSwitchPlayerMode(object sender, SwitchPlayerModeEventArgs args)
        {
            if (switchPlayerMode != null)
            {
                if (operationsQueue != null)    // triggered when poolContext != null.
                {
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(operationsQueue, ref lockTaken);
                        operationsQueue.Enqueue(new OperationContext(OperationType.SwitchPlayerModeMessageSend, args));
                        operationsQueueSemaphore.Release();
                    }
                    finally
                    {
                        if (lockTaken) Monitor.Exit(operationsQueue);
                    }
                }
                else
                {
                    switchPlayerMode(this, args);
                }
            }
        }

        /// <summary>
        /// Отображает текст в верхнем левом углу плеера.
        /// </summary>
        /// <param name="text">Текст, который требуется отобразить.</param>
        public void DrawText(string text = "")
        {
            if (framePresenter != null)
            {
                // Draws on the presenter. Does nothing once Dispose has released it.
                framePresenter.DrawText(text);
            }
        }

        /// <summary>
        /// Вызов событий изменения размера накладываемого изображения.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Параметры события.</param>
        private void framePresenter_OverlayResolutionChanged(object sender, VideoResolutionChangeEventArgs e)
        {
            // Subscriber exceptions are wrapped in OnOverlayResolutionChangedException and
            // rethrown to the presenter that raised the event. One that is already of that type is
            // rethrown unchanged, and a thread abort is swallowed.
            EventHandler<VideoResolutionChangeEventArgs> handler = OverlayResolutionChanged;
            if (handler != null)
            {
                try
                {
                    handler(this, e);
                }
                catch (ThreadAbortException)
                {
                }
                catch (OnOverlayResolutionChangedException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    throw new OnOverlayResolutionChangedException(exception);
                }
            }
        }

        public delegate void SetTimeCompleteHandler(object sender, SetTimeCompleteEventArgs args);

        /// <summary>
        /// Backing delegate for SetTimeComplete. It is invoked one subscriber at a time by
        /// OnSetTimeComplete.
        /// </summary>
        protected SetTimeCompleteHandler setTimeComplete;

        public event SetTimeCompleteHandler SetTimeComplete
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                // Same duplicate-free subscription as OnSwitchPlayerMode.
                setTimeComplete -= value;
                setTimeComplete += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                setTimeComplete -= value;
            }
        }

        /// <summary>
        /// Вызывает подписчиков события SetTimeComplete.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Параметры события.</param>
        private void OnSetTimeComplete(object sender, SetTimeCompleteEventArgs e)
        {
            // Each subscriber is called separately, so one failing handler is published with its
            // method name and the rest still receive the event. A debug line is logged before
            // every call.
            SetTimeCompleteHandler oneTimeDelegatesList = setTimeComplete;
            if (oneTimeDelegatesList != null)
            {
                foreach (SetTimeCompleteHandler oneTimeDelegate in oneTimeDelegatesList.GetInvocationList())
                {
                    try
                    {
                        if (log.IsDebugEnabled)
                        {
                            log.Debug(String.Format(Messages.Log_ControllerSetTimeComplete,
                                GetHashCode(), sourceName, e.ActualTimePosition.ToString("HH:mm:ss.fff")));
                        }

                        oneTimeDelegate(sender, e);
                    }
                    catch (Exception exception)
                    {
                        ExceptionManager.Publish(new SetTimeCompleteSubscriberException(oneTimeDelegate.Method.Name, exception));
                    }
                }
            }
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Уничтожение объекта.
        /// </summary>
        public void Dispose()
        {
            // The flag is set once under the lock. Later calls, and every method that checks it,
            // return early.
            lock (isDisposed)
            {
                if ((bool)isDisposed) return;

                isDisposed = true;
            }

            if (autoPresentControl.autoPresentThread != null)
            {
                try
                {
                    // Sets stop and signals the run event, so a loop blocked in WaitOne wakes,
                    // sees stop and exits. If it has not finished within one second, it is
                    // aborted.
                    autoPresentControl.stop = true;
                    autoPresentControl.autoPresentRun.Set();

                    if (!autoPresentControl.autoPresentThread.Join(1000))
                    {
                        autoPresentControl.autoPresentThread.Abort();
                    }
                }
                catch
                {
                }
                finally
                {
                    autoPresentControl.autoPresentThread = null;
                }
            }

            if (framePresenter != null)
            {
                try
                {
                    // Detaches the resolution handler and clears the overlay text before disposing
                    // the presenter. Errors are ignored and the field is nulled in any case.
                    framePresenter.OverlayResolutionChanged -= framePresenter_OverlayResolutionChanged;

                    DrawText("");
                    framePresenter.Dispose();
                }
                catch
                {
                }
                finally
                {
                    framePresenter = null;
                }
            }

            if (operationExecuteThread != null)
            {
                try
                {
                    // Aborted rather than joined because it may be blocked on the semaphore, which
                    // nothing releases during Dispose.
                    operationExecuteThread.Abort();
                }
                catch
                {
                }
                finally
                {
                    operationExecuteThread = null;
                }
            }

            if (presentGopGroup != null)
            {
                // Drops any frames held for backward stepping.
                presentGopGroup.Clear();
            }
        }
        #endregion

        #region nested classes
        /// <summary>
        /// Команда для выполнения в методе OperationExecuteMethod.
        /// </summary>
        private class OperationContext
        {
            /// <summary>
            /// Selects which branch of OperationExecuteMethod runs.
            /// </summary>
            public OperationType type;
            /// <summary>
            /// Holds a boxed int step for FrameStep, a boxed DateTime for SetPresentTimeWithPaint,
            /// the event arguments for SwitchPlayerModeMessageSend, and null for PresentCurrent.
            /// </summary>
            public Object detail;

            // Argument type = object
            public OperationContext(OperationType type, Object detail)
            {
                this.type = type;
                this.detail = detail;
            }
        }

        /// <summary>
        /// Команды проигрывателя.
        /// </summary>
        private enum OperationType
        {
            /// <summary>
            /// Consecutive SetPresentTimeWithPaint commands are coalesced by the command thread;
            /// the other types run one by one in queue order.
            /// </summary>
            FrameStep,
            SetPresentTimeWithPaint,
            SwitchPlayerModeMessageSend,
            PresentCurrent,
        }
        #endregion
    }
}
