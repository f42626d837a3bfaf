/*
 * Keeps a set of frame presentation controllers under integer ids and drives them as one
 * multi-channel player. Key -1 is a service entry whose only job is to hold the target time of the
 * current group seek. Public operations first lock isDisposed, then take the poolAccessible gate,
 * for up to 1000 ms or 10 ms in the property setters. Short edits of the dictionary or the clock
 * also lock pool or poolContext. A timer thread advances the shared PoolContext.currentTime by the
 * elapsed time multiplied by the play rate. A second thread disposes the controllers that the
 * delete methods queue. Controller events are combined into pool-wide events, raised on the thread
 * pool.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Peldatro.ApplicationEnviroment;
using Peldatro.FilePlayer;
using Peldatro.RecordFileStream;
using Peldatro.RecordStorage;
using Peldatro.WaveWrapper;
using log4net;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;


namespace Peldatro.FilePlayerEx
{
    /// <summary>
    /// Пул контроллеров представления кадров
    /// </summary>
    public class FramePresentControllerPool : IDisposable
    {
        #region Контекст пула плееров

        /// <summary>
        /// Holds the state shared by the pool and by each controller it creates, since CreatePlayer
        /// passes this one instance to every new FramePresentController. The counters are computed
        /// from the live dictionary on every read.
        /// </summary>
        public class PoolContext
        {
            #region Свойства

            /// <summary>
            /// This is the same dictionary instance as the outer pool field, so entries added or
            /// removed there show up here immediately.
            /// </summary>
            private Dictionary<int, FramePresentControllerDescription> pool = null;

            public int PlayersTotal
            {
                get
                {
                    int playersTotal = 0;
                    if (pool != null)
                        playersTotal = pool.Values.Where(desc => desc.Controller != null).Count();
                    return playersTotal;
                }
            }

            public int PlayControllersTotal
            {
                get
                {
                    int playControllersTotal = 0;
                    // Counts only the controllers whose ControllerPlayMode is Running. Waiting or
                    // paused players are left out.
                    if (pool != null)
                        playControllersTotal = pool.Values.Where(desc => desc.Controller != null && 
                                    desc.Controller.ControllerPlayMode == PlayerMode.Running).Count();
                    return playControllersTotal;
                }
            }

            #endregion

            /// <summary>
            /// The pool's presented time. It starts at DateTime.MinValue until a seek sets it. The
            /// timer thread advances it, and the seek, step and start methods overwrite it. Writers
            /// in this class lock poolContext first.
            /// </summary>
            public DateTime currentTime = DateTime.MinValue;

            public PoolContext(Dictionary<int, FramePresentControllerDescription> pool)
            {
                this.pool = pool;
            }
        }
        #endregion
        #region Класс, описывающий контроллер представления пула плееров

        /// <summary>
        /// Описывает контроллер представления пула плееров
        /// </summary>
        public class FramePresentControllerDescription
        {

            #region Свойства

            /// <summary>
            /// Null for the service entry created in the pool constructor. Every entry added by
            /// CreatePlayer gets a new controller.
            /// </summary>
            private FramePresentController controller;
            public FramePresentController Controller
            {
                get { return controller; }
                set { controller = value; }
            }

            /// <summary>
            /// For a player entry, this holds the last target position reported through
            /// SetTimeComplete. For the service entry, it holds the target of the current group
            /// seek. The seek methods reset each player entry to MinValue so that the next report
            /// counts as new.
            /// </summary>
            private DateTime setTimeCompleteTime = DateTime.MaxValue;
            public DateTime SetTimeCompleteTime
            {
                get { return setTimeCompleteTime; }
                set { setTimeCompleteTime = value; }
            }


            /// <summary>
            /// DateTime.MinValue means the player is not waiting. Any other value is the frame time
            /// the waiting player expects next. controller_OnSwitchPlayerMode uses this to decide
            /// whether all players are running or all are waiting.
            /// </summary>
            private DateTime nearTimeAfterDataMissing = DateTime.MinValue;
            /// <summary>
            /// Ближайшее время после отсутствия потока данных (для плеера в состоянии ожидания).
            /// </summary>
            public DateTime NearTimeAfterDataMissing
            {
                get { return nearTimeAfterDataMissing; }
                set { nearTimeAfterDataMissing = value; }
            }

            #endregion

            public FramePresentControllerDescription(FramePresentController controller)
            {
                this.controller = controller;
            }
        }
        #endregion
        #region События

        /// <summary>
        /// Backing delegate for AllPlayersInPosition. Controller_SetTimeComplete is attached to the
        /// controllers only while this is non-null.
        /// </summary>
        protected AllPlayersInPositionHandler allPlayersInPosition = null;
        public event AllPlayersInPositionHandler AllPlayersInPosition
        {
            // Synchronized makes both accessors lock on the pool instance, so concurrent subscribe
            // and unsubscribe calls run one at a time.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                // Removing before adding keeps one copy of the handler in the invocation list, so
                // the length check below can recognise the first subscriber.
                allPlayersInPosition -= value;
                allPlayersInPosition += value;
                // A single entry means this is the first subscriber. Only at this point is the
                // controller-level handler attached to the controllers already in the pool;
                // CreatePlayer attaches it to players created later.
                if (allPlayersInPosition.GetInvocationList().Length == 1)
                {
                    if (!poolAccessible.WaitOne(1000, false))
                        throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.AllPlayersInPositionHandler);
                    try
                    {
                        // Подписываемся на событие достижения контроллерами целевой позиции
                        foreach (FramePresentControllerDescription desc in pool.Values)
                            if (desc.Controller != null)
                                desc.Controller.SetTimeComplete += new FramePresentController.SetTimeCompleteHandler(Controller_SetTimeComplete);
                    }
                    finally
                    {
                        // The AutoResetEvent was created signalled and works as a cross-thread
                        // mutex: WaitOne takes it and Set hands it back. It must be released on
                        // every path, or every later operation times out.
                        poolAccessible.Set();
                    }
                }
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                allPlayersInPosition -= value;
                // A null delegate means the last subscriber is gone. The controller handlers are
                // then detached so that controllers stop reporting to the pool.
                if (allPlayersInPosition == null)
                {
                    if (!poolAccessible.WaitOne(1000, false))
                        throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.SwitchPlayerModeProcessingOperation);
                    try
                    {
                        // Отписываемся от события достижения контроллерами целевой позиции
                        foreach (FramePresentControllerDescription desc in pool.Values)
                            if (desc.Controller != null)
                                desc.Controller.SetTimeComplete -= new FramePresentController.SetTimeCompleteHandler(Controller_SetTimeComplete);

                    }
                    finally
                    {
                        poolAccessible.Set();
                    }
                }
            }
        }
        /// <summary>
        /// Вызывает событие достижения всеми контроллерами пула заданной позиции.
        /// </summary>
        private void OnAllPlayersInPosition(object sender, AllPlayersInPositionArgs e)
        {

            // Each subscriber is invoked separately, so an exception from one is published through
            // ExceptionManager, tagged with the handler's method name, and the remaining
            // subscribers still run.
            if (allPlayersInPosition != null)
            {
                Delegate[] delegates = allPlayersInPosition.GetInvocationList();
                AllPlayersInPositionHandler evh;
                foreach (Delegate ed in delegates)
                {
                    evh = (AllPlayersInPositionHandler)ed;
                    try
                    {
                        evh(sender, e);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(new AllPlayersInPositionSubscriberException(evh.Method.Name, ex));
                    }
                }
            }
        }
        protected AllPlayersSwitchPlayerModeHandler allPlayersSwitchPlayerMode = null;
        /// <summary>
        /// Shares controller_OnSwitchPlayerMode with OnSwitchPlayerMode. That handler raises this
        /// event when, after a mode change, all players run or all players wait.
        /// </summary>
        public event AllPlayersSwitchPlayerModeHandler AllPlayersSwitchPlayerMode
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                allPlayersSwitchPlayerMode -= value;
                allPlayersSwitchPlayerMode += value;
                // First subscriber: controller_OnSwitchPlayerMode is attached to every existing
                // controller while the pool gate is held.
                if (allPlayersSwitchPlayerMode.GetInvocationList().Length == 1)
                {
                    if (!poolAccessible.WaitOne(1000, false))
                        throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.SwitchPlayerModeProcessingOperation);
                    try
                    {
                        // Подписываемся на событие переключения режима плеера
                        foreach (FramePresentControllerDescription desc in pool.Values)
                            if (desc.Controller != null)
                                desc.Controller.OnSwitchPlayerMode += new SwitchPlayerModeDelegate(controller_OnSwitchPlayerMode);
                    }
                    finally
                    {
                        poolAccessible.Set();
                    }
                }
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                allPlayersSwitchPlayerMode -= value;
                // Last subscriber removed: the controller-level mode handler is detached from the
                // controllers currently in the pool.
                if (allPlayersSwitchPlayerMode == null)
                {
                    if (!poolAccessible.WaitOne(1000, false))
                        throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.SwitchPlayerModeProcessingOperation);
                    try
                    {
                        // Отписываемся от события переключения режима плеера
                        foreach (FramePresentControllerDescription desc in pool.Values)
                            if (desc.Controller != null)
                                desc.Controller.OnSwitchPlayerMode -= new SwitchPlayerModeDelegate(controller_OnSwitchPlayerMode);
                    }
                    finally
                    {
                        poolAccessible.Set();
                    }
                }
            }
        }
        /// <summary>
        /// Вызывает событие переключения режима всеми контроллерами пула.
        /// </summary>
        private void OnAllPlayersSwitchPlayerMode(object sender, AllPlayersSwitchPlayerModeArgs e)
        {

            // Copying the delegate into a local keeps the list stable if a subscriber is removed
            // between the null check and the invocation.
            AllPlayersSwitchPlayerModeHandler handler = allPlayersSwitchPlayerMode;
            if (handler != null)
            {
                Delegate[] delegates = handler.GetInvocationList();
                AllPlayersSwitchPlayerModeHandler evh;
                foreach (Delegate ed in delegates)
                {
                    evh = (AllPlayersSwitchPlayerModeHandler)ed;
                    try
                    {
                        evh(sender, e);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(new AllPlayersSwitchPlayerModeSubscriberException(evh.Method.Name, ex));
                    }
                }
            }
        }
        /// <summary>
        /// Backing delegate for the per-player mode event. Before it is raised,
        /// controller_OnSwitchPlayerMode sets args.PlayerId to the pool key of the controller that
        /// switched.
        /// </summary>
        protected SwitchPlayerModeDelegate switchPlayerMode = null;
        public event SwitchPlayerModeDelegate OnSwitchPlayerMode
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                switchPlayerMode -= value;
                switchPlayerMode += value;
                if (switchPlayerMode.GetInvocationList().Length == 1)
                {
                    if (!poolAccessible.WaitOne(1000, false))
                        throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.SwitchPlayerModeProcessingOperation);
                    try
                    {
                        // Подписываемся на событие переключения режима плеера
                        foreach (FramePresentControllerDescription desc in pool.Values)
                            if (desc.Controller != null)
                                desc.Controller.OnSwitchPlayerMode += new SwitchPlayerModeDelegate(controller_OnSwitchPlayerMode);
                    }
                    finally
                    {
                        poolAccessible.Set();
                    }
                }
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                switchPlayerMode -= value;
                if (switchPlayerMode == null)
                {
                    if (!poolAccessible.WaitOne(1000, false))
                        throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.SwitchPlayerModeProcessingOperation);
                    try
                    {
                        // Отписываемся от события переключения режима плеера
                        foreach (FramePresentControllerDescription desc in pool.Values)
                            if (desc.Controller != null)
                                desc.Controller.OnSwitchPlayerMode -= new SwitchPlayerModeDelegate(controller_OnSwitchPlayerMode);
                    }
                    finally
                    {
                        poolAccessible.Set();
                    }
                }
            }
        }
        #endregion
        #region Свойства

        /// <summary>
        /// Флаг завершения потока, отвечающего за удаление неиспользуемых экземпляров плеера
        /// </summary>
        public bool IsDeletedControllerThreadEnded { get { return this.isDeletedControllerThreadEnded; } }

        /// <summary>
        /// Reads the shared clock without locking poolContext.
        /// </summary>
        public DateTime PresentTime { get { return poolContext.currentTime; } }

        /// <summary>
        /// Besides being pushed to the controllers, this value scales the clock advance in
        /// poolContextTimerThread_WorkMethod.
        /// </summary>
        private double playRate = 1;
        public double PlayRate
        {
            get
            {
                return playRate;
            }
            set
            {
                // The setter waits only 10 ms for the gate. If the gate is busy, neither the field
                // nor the controllers change and no exception is raised.
                if (poolAccessible.WaitOne(10, false) == true)
                {
                    try
                    {
                        playRate = value;                        

                        foreach (FramePresentControllerDescription desc in pool.Values)
                        {
                            try
                            {
                                if (desc.Controller != null)
                                {
                                    // Each controller is set inside its own try, so a failing
                                    // controller does not stop the rate from reaching the rest.
                                    desc.Controller.PlayRate = playRate;
                                }
                            }
                            catch { /* если то не валидный плеер - ничего не делаем- продолжаем крутить дальше */ }
                        }
                    }
                    finally
                    {
                        poolAccessible.Set();
                    }
                }
            }
        }


        /// <summary>
        /// Starts at DirectSoundPlayer.VolumeMin. CreatePlayer copies the current value into each
        /// new controller.
        /// </summary>
        private int volume = DirectSoundPlayer.VolumeMin;
        public int Volume
        {
            get { return volume; }
            set
            {
                // Same 10 ms gate rule as PlayRate: if the gate is not taken, the assignment is
                // dropped.
                if (poolAccessible.WaitOne(10, false) == true)
                {
                    try
                    {
                        volume = value;
                        foreach (FramePresentControllerDescription desc in pool.Values)
                        {
                            try
                            { // если то не валидный плеер - ничего не делаем- продолжаем крутить дальше
                                if (desc.Controller != null)
                                {
                                    desc.Controller.Volume = volume;
                                }
                            }
                            catch {  }
                        }
                    }
                    finally
                    {
                        poolAccessible.Set();
                    }
                }
            }
        }

        private bool isOsdOn = false;

        public bool IsOsdOn
        {
            get { return isOsdOn; }
            set
            {
                // Same pattern as Volume. New players receive the stored flag in CreatePlayer.
                if (poolAccessible.WaitOne(10, false) == true)
                {
                    try
                    {
                        isOsdOn = value;

                        foreach (FramePresentControllerDescription desc in pool.Values)
                        {
                            try
                            { // если то не валидный плеер - ничего не делаем- продолжаем крутить дальше
                                if (desc.Controller != null)
                                {
                                    desc.Controller.IsOsdOn = isOsdOn;
                                }
                            }
                            catch { }
                        }
                    }
                    finally
                    {
                        poolAccessible.Set();
                    }
                }
            }
        }

        #endregion


        #region Поток, удаляющий плееры, поставленные в очередь

        /// <summary>
        /// Controllers that have been removed from the pool wait here for deletedControllerThread.
        /// Each enqueue is paired with one Release of the semaphore below.
        /// </summary>
        private Queue<FramePresentController> deletedControllerQueue = new Queue<FramePresentController>();
        /// <summary>
        /// Starts at 0, so the deletion thread blocks until something is queued. Dispose releases
        /// it once more to wake the thread so it can reach its exit check. The limit is 1000
        /// outstanding releases.
        /// </summary>
        private Semaphore deletedControllerQueueSemaphore = new Semaphore(0, 1000);

        #endregion

        #region Глобальные переменные

        private static readonly ILog log = LogManager.GetLogger(typeof(FramePresentControllerPool));

        /// <summary>
        /// A boxed bool that is both the disposal flag and the lock target taken at the start of
        /// public operations. Reading it requires the (bool) cast.
        /// </summary>
        private object isDisposed = false;

        /// <summary>
        /// Keys are player ids handed back to callers. Key -1 is the service entry that carries the
        /// group seek target.
        /// </summary>
        private Dictionary<int, FramePresentControllerDescription> pool = new Dictionary<int, FramePresentControllerDescription>();
        /// <summary>
        /// Created signalled so the first WaitOne succeeds. It is not reentrant, so a method
        /// holding it must not call another gate-taking method before Set, or the inner call waits
        /// 1000 ms and throws.
        /// </summary>
        private AutoResetEvent poolAccessible = new AutoResetEvent(true);

        private Thread poolContextTimerThread = null;
        /// <summary>
        /// Set by StartPlayers and StartPlayer, cleared by PausePlayers and StopPlayers. The timer
        /// thread only advances the clock while this is true.
        /// </summary>
        private bool poolContextTimerActive;
        private Thread deletedControllerThread = null;
        private PoolContext poolContext;
        private bool isDeletedControllerThreadEnded = false;

        #endregion

        #region Конструктор

        public FramePresentControllerPool()
        {
            // The context wraps this pool's dictionary, so PoolContext counters and the
            // controllers that receive the context see the same entries.
            poolContext = new PoolContext(pool);

            // IsBackground is not set on this thread, so it keeps running until Dispose aborts it.
            poolContextTimerThread = new Thread(new ThreadStart(poolContextTimerThread_WorkMethod));
            poolContextTimerThread.Name = "наращивание представляемого времени в многоканальном файловом плеере";
            poolContextTimerThread.Start();

            deletedControllerThread = new Thread(new ThreadStart(deletedControllerThread_WorkMethod));
            deletedControllerThread.Name = "удаление плееров";
            // A background thread, so it does not keep the process alive by itself.
            deletedControllerThread.IsBackground = true;
            deletedControllerThread.Start();

            // Сервисный элемент пула
            FramePresentControllerDescription desc = new FramePresentControllerDescription(null);
            // MaxValue in the service entry means no group seek is pending. SetPresentTime and
            // SetPresentTimeWithPaint replace it with the requested time.
            desc.SetTimeCompleteTime = DateTime.MaxValue;
            // Added after both threads start. The deletion thread also requires isDisposed before
            // it can exit on an empty pool.
            pool.Add(-1, desc);
        }

        #endregion

        #region Переключение плеера

        /// <summary>
        /// Runs when a controller switches mode, and with null sender and args from DeletePlayer.
        /// It records the sender's waiting time, then scans every player entry. If all entries are
        /// MinValue, the players are all running; if none are, they are all waiting. The pool-wide
        /// event goes out only in those two cases.
        /// </summary>
        private void controller_OnSwitchPlayerMode(object sender, SwitchPlayerModeEventArgs args)
        {
            // Without any pool-level subscriber, nothing is computed.
            if (switchPlayerMode != null || allPlayersSwitchPlayerMode != null)
            {
                int playerId = -1;
                // Both flags start true. When the pool holds only the service entry, the loop
                // skips everything, both stay true, and the pool-wide event is raised as Running
                // with nearWaitingTime equal to MaxValue.
                bool isAllPlayersRunning = true;
                bool isAllPlayersWaiting = true;
                DateTime nearWaitingTime = DateTime.MaxValue;
                if (log.IsDebugEnabled)
                {
                    if (args != null)
                    {
                        log.Debug(String.Format("Вызвано событие controller_OnSwitchPlayerMode для плеера {0}: args.Mode={1}, args.WaitingFrameTime={2}", sender.GetHashCode(), args.Mode, args.WaitingFrameTime.ToString("HH:mm:ss.fff (yyyy-MM-dd)")));
                    }
                    else
                    {
                        log.Debug(String.Format("Вызвано событие controller_OnSwitchPlayerMode с пустым списком параметров"));
                    }
                }
                // Locking pool keeps CreatePlayer and DeletePlayer from changing the dictionary
                // during the scan, since both modify it under this lock.
                lock (pool)
                {
                    foreach (int id in pool.Keys)
                    {
                        if (id != -1)// Анализируем только рабочие контроллеры, пропускаем сервисный элемент пула
                        {
                            // With a null sender, as sent by DeletePlayer, no player entry
                            // matches. The player id stays -1, args is never dereferenced here,
                            // and only the pool-wide check runs.
                            if (pool[id].Controller == (FramePresentController)sender)
                            {
                                playerId = id;
                                // A Waiting switch stores the expected frame time. Any other mode
                                // stores MinValue, which marks the player as not waiting.
                                pool[id].NearTimeAfterDataMissing = (args.Mode == PlayerMode.Waiting) ? args.WaitingFrameTime : DateTime.MinValue;
                            }
                            // Tracks the earliest stored time. If any player is running, its
                            // MinValue wins, so nearWaitingTime becomes MinValue.
                            if (pool[id].NearTimeAfterDataMissing < nearWaitingTime)
                                nearWaitingTime = pool[id].NearTimeAfterDataMissing;
                            if (pool[id].NearTimeAfterDataMissing == DateTime.MinValue)
                            {
                                isAllPlayersWaiting = false;
                            }
                            else
                            {
                                isAllPlayersRunning = false;
                            }

                        }
                    }
                    // Example: players waiting for 10:00:05 and 10:00:07 give nearWaitingTime
                    // 10:00:05. If the pool clock is already 10:00:06, the earliest wait has
                    // passed, so the pool is not reported as all waiting.
                    if (nearWaitingTime < poolContext.currentTime)
                        isAllPlayersWaiting = false;
                }

                if (playerId != -1)
                {
                    // The controller's args object is reused, with PlayerId set to the pool key so
                    // subscribers can tell which player switched.
                    args.PlayerId = playerId;
                    SwitchPlayerModeDelegate evh = switchPlayerMode;
                    if (evh != null)
                        evh(this, args);
                }
                // The pool-wide event is queued on the thread pool, so the controller thread that
                // raised the switch is not held by the subscribers. The lambda captures the
                // computed time and flags.
                if (isAllPlayersRunning || isAllPlayersWaiting)
                    ThreadPool.QueueUserWorkItem(delegate(object x)
                    {
                        OnAllPlayersSwitchPlayerMode(this, new AllPlayersSwitchPlayerModeArgs(nearWaitingTime,
                                             isAllPlayersRunning ? PlayerMode.Running : PlayerMode.Waiting));
                    });
            }
        }

        #endregion

        #region Обработчик события наличия всех контролов в точке времени

        /// <summary>
        /// Handles a controller's report that it reached a seek target. It compares the report with
        /// the target stored in the service entry. When every entry, service entry included, holds
        /// that same time, AllPlayersInPosition is raised once on the thread pool.
        /// </summary>
        private void Controller_SetTimeComplete(object sender, SetTimeCompleteEventArgs args)
        {


            lock (pool)
            {
                bool isAllPlayersComplete;
                bool isSetTimeCompleteTimeNew = false;
                // Read from the service entry under the pool lock, so the comparison below uses
                // one consistent target.
                DateTime completeTime = DateTime.MinValue;
                // Время, к которому должны прийти все плееры
                completeTime = pool[-1].SetTimeCompleteTime;

                foreach (int id in pool.Keys)
                {
                    if (pool[id].Controller == (FramePresentController)sender)
                    {
                        // A repeated report of the same position is treated as a duplicate: the
                        // loop stops and no event is raised. If the sender is not found, the flag
                        // stays false.
                        isSetTimeCompleteTimeNew = pool[id].SetTimeCompleteTime != args.SetTimePosition;
                        if (!isSetTimeCompleteTimeNew)
                            break;
                        pool[id].SetTimeCompleteTime = args.SetTimePosition;
                        // A player that is still Waiting when it completes the seek takes the
                        // target as its expected data time. Otherwise it is marked as not waiting.
                        pool[id].NearTimeAfterDataMissing = (pool[id].Controller.ControllerPlayMode == PlayerMode.Waiting) ? args.SetTimePosition : DateTime.MinValue;
                        break;
                    }
                }
                // Example: SetPresentTime(12:00) sets the service entry to 12:00 and players A and
                // B to MinValue. A reports 12:00, but B still holds MinValue, so the result is
                // false. Then B reports 12:00, all entries equal 12:00, and the event fires with
                // 12:00.
                isAllPlayersComplete = isSetTimeCompleteTimeNew && !(pool.Any(c => c.Value.SetTimeCompleteTime != completeTime));
                if (log.IsDebugEnabled)
                {
                    log.Debug(String.Format("Вызвано событие SetTimeComplete для плеера {0}: SetTime={1}, ActualTime={2}, completeTime={3}, isAllPlayersComplete={4}", sender.GetHashCode(), args.SetTimePosition.ToString("HH:mm:ss.fff (yyyy-MM-dd)"), args.ActualTimePosition.ToString("HH:mm:ss.fff (yyyy-MM-dd)"), completeTime.ToString("HH:mm:ss.fff (yyyy-MM-dd)"), isAllPlayersComplete));
                }
                if (isAllPlayersComplete)
                {
                    // Raised on the thread pool so subscribers do not run while the pool lock is
                    // held.
                    ThreadPool.QueueUserWorkItem(delegate(object p)
                    {
                        OnAllPlayersInPosition(this, new AllPlayersInPositionArgs(completeTime));
                    });
                }
            }
        }

        #endregion


        #region Методы

        #region Сервисные операции

        /// <summary>
        /// Marks the pool disposed only once, then removes every player, service entry included. It
        /// wakes the deletion thread and aborts the clock thread. Later operations either return a
        /// default value or throw DisposedObjectOperationException.
        /// </summary>
        public void Dispose()
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed) return;
                isDisposed = true;
            }
            try
            {
                // isDisposed is already true at this point, so DeletePlayers leaves the dictionary
                // completely empty. That is one of the deletion thread's exit conditions.
                DeletePlayers();
            }
            finally
            {
                // The extra release lets the deletion thread return from WaitOne even when no
                // controller is queued, so it can reach its exit check.
                this.deletedControllerQueueSemaphore.Release();
                if (poolContextTimerThread != null)
                {
                    // The clock thread is not a background thread and loops forever, so it is
                    // stopped with Thread.Abort.
                    poolContextTimerThread.Abort();
                    this.poolContextTimerThread = null;
                }
            }

        }
        #endregion


        #region Методы работы с плеерами

        public int CreatePlayer(VideoSource.ConString conString, IntPtr hWnd, Peldatro.RecordStorage.RecordStorage recordStorage)
        {
            // Uses a default-constructed TimeSpanBound, no file table or frame streams, and
            // monitor 0.
            return CreatePlayer(conString, hWnd, recordStorage, new TimeSpanBound(), null, null, 0);
        }

        public int CreatePlayer(VideoSource.ConString conString, IntPtr hWnd, Peldatro.RecordStorage.RecordStorage recordStorage, VideoSource.TimeSpanBound timeScope)
        {
            return CreatePlayer(conString, hWnd, recordStorage, timeScope, null, null, 0);
        }

        public int CreatePlayer(VideoSource.ConString conString, IntPtr hWnd, DataTable files, List<FrameStream> frameStreams)
        {
            // Passing null storage sends the main overload to the frameStreams or files branch.
            return CreatePlayer(conString, hWnd, null, null, files, frameStreams, 0);
        }

        /// <summary>
        /// Fails after disposal. Under the gate, it picks an id, creates a controller that shares
        /// poolContext and applies the pool-wide settings. It loads the data source and attaches
        /// the pool handlers that currently have subscribers. It then seeks the player to the pool
        /// clock with false where StartPlayer passes true. On failure the entry is removed and the
        /// error is wrapped in CreationPlayerException.
        /// </summary>
        public int CreatePlayer(VideoSource.ConString conString, IntPtr hWnd, Peldatro.RecordStorage.RecordStorage recordStorage, VideoSource.TimeSpanBound timeScope,
                                DataTable files, List<FrameStream> frameStreams, int monitorNumber)
        {
            int id = -1;
            FramePresentControllerDescription desc;

            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    throw new DisposedObjectOperationException();
            }
            if (!poolAccessible.WaitOne(1000, false))
                throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.CreationPlayersOperation);
            try
            {
                // поиск свободного места в пуле
                foreach (int i in pool.Keys)
                {
                    // Reuses a key whose description is null before looking for a new key.
                    if (pool[i] == null)
                    {
                        id = i;
                        break;
                    }
                }
                // поиск первого незанятого идентификатора
                if (id == -1)
                {
                    // Picks the lowest non-negative key not in use, so ids of deleted players are
                    // reused. Example: keys -1, 0 and 2 give id 1.
                    id = 0;
                    while (pool.ContainsKey(id))
                        id++;
                }
                // The controller receives the shared context, so it sees the same pool clock as
                // the rest of the pool.
                desc = new FramePresentControllerDescription(new FramePresentController(hWnd, monitorNumber, poolContext));
                lock (pool)
                {
                    // The entry is added under the pool lock, so the event handlers that scan the
                    // dictionary never see it half-inserted.
                    pool[id] = desc;
                }

                pool[id].Controller.PlayRate = PlayRate;
                pool[id].Controller.IsImageCropEnabled = false;
                // New players start with audio off. SwitchAudio turns audio on for one player at a
                // time.
                pool[id].Controller.IsAudioOn = false;
                pool[id].Controller.Volume = volume;
                pool[id].Controller.IsOsdOn = isOsdOn;
                pool[id].Controller.IsCyclicPresentation = false;

                // задаем поток входных данных
                pool[id].Controller.SourceStream = new SourceStream();
                // The source is chosen in this order: record storage with a connection string,
                // then frame streams with a file table, then a file table alone. If none applies,
                // the player keeps an empty SourceStream.
                if ((recordStorage != null) && (conString != null))
                {
                    pool[id].Controller.SourceStream.RecordStorage = recordStorage;
                    // A null scope is replaced by a default-constructed TimeSpanBound before
                    // loading.
                    TimeSpanBound scope = (timeScope != null) ? timeScope : new TimeSpanBound();
                    pool[id].Controller.SourceStream.LoadFileList(conString.ip, (Int32)conString.channel, scope, conString.port);
                }
                else if (frameStreams != null)
                {
                    pool[id].Controller.SourceStream.LoadFileList(files, frameStreams);
                }
                else if (files != null)
                {
                    pool[id].Controller.SourceStream.LoadFileList(files);
                }

                // установка обработчиков событий
                if (this.switchPlayerMode != null || this.allPlayersSwitchPlayerMode != null)
                    pool[id].Controller.OnSwitchPlayerMode += new SwitchPlayerModeDelegate(controller_OnSwitchPlayerMode);
                // Handlers are attached here only for pool events that already have subscribers,
                // matching the event accessors. Without this, players created after a subscription
                // would never report.
                if (this.allPlayersInPosition != null)
                    pool[id].Controller.SetTimeComplete += new FramePresentController.SetTimeCompleteHandler(Controller_SetTimeComplete);

                // устанавливаем плеер в нужное положение
                pool[id].Controller.SetPresentTime(poolContext.currentTime, false, PositionSeekType.Nearest);

            }
            catch (System.Threading.ThreadAbortException tex)
            {
                // A thread abort is re-thrown as is and is not wrapped in CreationPlayerException.
                // The finally block still releases the gate.
                throw tex;
            }
            catch (Exception ex)
            {
                // Removes the half-built entry, so a failed creation leaves no id behind in the
                // pool.
                if (id != -1)
                    if (pool.ContainsKey(id))
                        lock (pool) { pool.Remove(id); }
                throw new CreationPlayerException(conString, ex);
            }
            finally
            {
                poolAccessible.Set();
            }

            return id;
        }

        public int CreatePlayerWithStart(VideoSource.ConString conString, IntPtr hWnd, Peldatro.RecordStorage.RecordStorage recordStorage)
        {
            return CreatePlayerWithStart(conString, hWnd, recordStorage, new TimeSpanBound(), null, null, 0);
        }

        public int CreatePlayerWithStart(VideoSource.ConString conString, IntPtr hWnd, Peldatro.RecordStorage.RecordStorage recordStorage, VideoSource.TimeSpanBound timeScope)
        {
            return CreatePlayerWithStart(conString, hWnd, recordStorage, timeScope, null, null, 0);
        }

        public int CreatePlayerWithStart(VideoSource.ConString conString, IntPtr hWnd, DataTable files, List<FrameStream> frameStreams)
        {
            return CreatePlayerWithStart(conString, hWnd, null, null, files, frameStreams, 0);
        }

        public int CreatePlayerWithStart(VideoSource.ConString conString, IntPtr hWnd, Peldatro.RecordStorage.RecordStorage recordStorage, VideoSource.TimeSpanBound timeScope, DataTable files, List<FrameStream> frameStreams, int monitorNumber)
        {
            // CreatePlayer throws on failure rather than returning -1. The new player is then
            // started through StartPlayer(id), which seeks it to the pool clock.
            int id = CreatePlayer(conString, hWnd, recordStorage, timeScope, files, frameStreams, monitorNumber);
            if (id != -1)
                StartPlayer(id);
            return id;
        }

        /// <summary>
        /// Запуск всех плееров
        /// </summary>
        public void StartPlayers()
        {
            // Starting all players enables the pool clock first. Each controller whose status is
            // not Stopped is started separately, and failures are published without interrupting
            // the others.
            lock (isDisposed)
            {
                if ((bool)isDisposed) return;
                if (!poolAccessible.WaitOne(1000, false))
                    throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.StartPlayersOperation);
                try
                {
                    poolContextTimerActive = true;
                    foreach (FramePresentControllerDescription desc in pool.Values)
                    {
                        try
                        {
                            if (desc.Controller != null && desc.Controller.PlayerStatus != PlayerStatus.Stopped)
                            {
                                desc.Controller.Start();
                            }
                        }
                        catch (ThreadAbortException)
                        { }
                        catch (Exception e1)
                        {
                            ExceptionManager.Publish(new GroupOperationExecuteException(Messages.StartPlayersOperation, e1));
                        }
                    }
                }
                finally
                {
                    poolAccessible.Set();
                }
            }
        }


        public void StartPlayers(DateTime initTime)
        {
            // Seeks and starts under two separate gate acquisitions, because the gate is not
            // reentrant.
            this.SetPresentTime(initTime);
            StartPlayers();
        }

        /// <summary>
        /// Запуск плеера
        /// </summary>
        /// <param name="playerId"></param>
        public void StartPlayer(int playerId)
        {
            // Resets the player to the pool clock before starting it.
            StartPlayer(playerId, true);
        }
        /// <summary>
        /// Throws for an unknown id. A player reported as Stopped is not restarted. With
        /// isResetTime false, a player that already has a position keeps it, and the pool clock is
        /// moved to that position instead.
        /// </summary>
        public void StartPlayer(int playerId, bool isResetTime)
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed) return;
                if (!poolAccessible.WaitOne(1000, false))
                    throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.StartPlayersOperation);
                try
                {
                    if (pool.ContainsKey(playerId))
                    {
                        if (pool[playerId].Controller.PlayerStatus != PlayerStatus.Stopped)
                        {
                            // A player still at MinValue has never been positioned, so it is
                            // aligned to the pool clock even when no reset was requested.
                            if (isResetTime || pool[playerId].Controller.PresentTime == DateTime.MinValue)
                            {
                                pool[playerId].Controller.SetPresentTime(poolContext.currentTime, true, PositionSeekType.Nearest);
                            }
                            else
                            {
                                // продолжаем с текущего времени плеера
                                lock (poolContext)
                                {
                                    // Only the shared clock moves here. The other players are not
                                    // re-seeked and stay where they are.
                                    poolContext.currentTime = pool[playerId].Controller.PresentTime;
                                }
                            }
                            pool[playerId].Controller.Start();
                            // The clock is enabled only after the controller starts, so if Start
                            // throws the clock state stays unchanged.
                            poolContextTimerActive = true;
                        }
                    }
                    else
                    {
                        throw new PlayerNotContainedInCollectionException(playerId);
                    }
                }
                finally
                {
                    poolAccessible.Set();
                }
            }
        }

        /// <summary>
        /// Пауза всех плееров
        /// </summary>
        public void PausePlayers()
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed) return;
                if (!poolAccessible.WaitOne(1000, false))
                    throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.PausePlayersOperation);
                try
                {
                    // Clearing the flag first freezes the pool clock, so it does not advance while
                    // the players are paused.
                    poolContextTimerActive = false;
                    foreach (FramePresentControllerDescription desc in pool.Values)
                    {
                        try
                        {
                            if (desc.Controller != null)
                                desc.Controller.Pause();
                        }
                        catch (ThreadAbortException)
                        { }
                        catch (Exception e1)
                        {
                            ExceptionManager.Publish(new GroupOperationExecuteException(Messages.PausePlayersOperation, e1));
                        }
                    }
                }
                finally
                {
                    poolAccessible.Set();
                }
            }
        }

        /// <summary>
        /// Pauses one player without stopping the pool clock. An unknown id or a null controller
        /// does nothing. Failures are wrapped in GroupOperationExecuteException and thrown rather
        /// than published.
        /// </summary>
        public void PausePlayer(int playerId)
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed) return;
                if (!poolAccessible.WaitOne(1000, false))
                    throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.PausePlayersOperation);
                try
                {
                    if (pool.ContainsKey(playerId) && pool[playerId].Controller != null)
                    {
                        try
                        {
                            pool[playerId].Controller.Pause();
                        }
                        catch (ThreadAbortException)
                        {
                            throw;
                        }
                        catch (Exception e1)
                        {
                            throw new GroupOperationExecuteException(Messages.PausePlayersOperation, e1);
                        }
                    }
                }
                finally
                {
                    poolAccessible.Set();
                }
            }
        }

        /// <summary>
        /// Disables the clock and stops every controller. A failure on one controller is published,
        /// and the loop continues with the rest.
        /// </summary>
        public void StopPlayers()
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed) return;
                if (!poolAccessible.WaitOne(1000, false))
                    throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.StopPlayersOperation);
                try
                {
                    poolContextTimerActive = false;
                    foreach (FramePresentControllerDescription desc in pool.Values)
                    {
                        try
                        {
                            if (desc.Controller != null)
                                desc.Controller.Stop();
                        }
                        catch (ThreadAbortException)
                        { }
                        catch (Exception e1)
                        {
                            ExceptionManager.Publish(new GroupOperationExecuteException(Messages.StopPlayersOperation, e1));
                        }
                    }
                }
                finally
                {
                    poolAccessible.Set();
                }
            }
        }

        /// <summary>
        /// Устанавливает время воспроизведения всех плееров.
        /// </summary>
        /// <param name="presentTime">Заданное время</param>
        public void SetPresentTime(DateTime presentTime)
        {
            // The first check reads the flag without locking, so calls after disposal return early
            // without contending for the lock.
            if ((bool)isDisposed)
                return;
            bool isPresentTimeChanged;
            lock (isDisposed)
            {
                if ((bool)isDisposed) return;
                if (!poolAccessible.WaitOne(1000, false))
                    throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.SetPresentTimeOperation);
                try
                {
                    lock (poolContext)
                    {
                        // Requesting the time the clock already holds does nothing: the return
                        // below still releases the gate through finally, and no seek is sent.
                        isPresentTimeChanged = poolContext.currentTime != presentTime;
                    }
                    if (!isPresentTimeChanged)
                        return;
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(String.Format(Messages.Log_PoolSetPresentTime, presentTime.ToString("HH:mm:ss.fff (yyyy-MM-dd)")));
                    }
                    lock (pool)
                    {
                        // The new target goes into the service entry before any controller seeks,
                        // so completion reports for this seek are compared against it.
                        pool[-1].SetTimeCompleteTime = presentTime;
                    }
                    foreach (FramePresentControllerDescription desc in pool.Values)
                    {
                        try
                        {
                            if (desc.Controller != null)
                            {
                                // Resetting before the seek makes the controller's coming report
                                // differ from its stored value, so Controller_SetTimeComplete
                                // counts it as new.
                                desc.SetTimeCompleteTime = DateTime.MinValue;
                                desc.Controller.SetPresentTime(presentTime, true, PositionSeekType.Nearest);
                            }
                        }
                        catch (ThreadAbortException)
                        { }
                        catch (Exception e1)
                        {
                            ExceptionManager.Publish(new GroupOperationExecuteException(Messages.SetPresentTimeOperation, e1));
                        }
                    }
                    lock (poolContext)
                    {
                        // The pool clock takes the new time only after all controllers have been
                        // told to seek.
                        poolContext.currentTime = presentTime;
                    }
                }
                finally
                {
                    poolAccessible.Set();
                }
            }
        }

        /// <summary>
        /// Returns MinValue after disposal and throws for an unknown id. The time comes from the
        /// controller, not from the pool clock.
        /// </summary>
        public DateTime GetPresentTime(int playerId)
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed) return DateTime.MinValue;
                if (!poolAccessible.WaitOne(1000, false))
                    throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.GetPresentTimeOperation);
                try
                {
                    if (pool.ContainsKey(playerId))
                    {
                        return pool[playerId].Controller.PresentTime;
                    }
                    else
                    {
                        throw new PlayerNotContainedInCollectionException(playerId);
                    }
                }
                finally
                {
                    poolAccessible.Set();
                }
            }
        }

        /// <summary>
        /// Passes an extra file table and frame streams to an existing player's source. It does
        /// nothing if the source is null and throws if the id is unknown.
        /// </summary>
        public void AddFrameStreams(int playerId, DataTable archive, List<FrameStream> frameStreams)
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed) return;
                if (!poolAccessible.WaitOne(1000, false))
                    throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.AddFrameStreamsOperation);
                try
                {
                    if (pool.ContainsKey(playerId))
                    {
                        if (pool[playerId].Controller.SourceStream != null)
                        {
                            pool[playerId].Controller.SourceStream.LoadFileList(archive, frameStreams);
                        }
                    }
                    else
                    {
                        throw new PlayerNotContainedInCollectionException(playerId);
                    }
                }
                finally
                {
                    poolAccessible.Set();
                }
            }
        }

        public PlayerStatus GetPlayerStatus(int playerId)
        {
            lock (isDisposed)
            {
                // After disposal, Closed is returned instead of an error.
                if ((bool)isDisposed) return PlayerStatus.Closed;
                if (!poolAccessible.WaitOne(1000, false))
                    throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.GetPlayerStatusOperation);
                try
                {
                    if (pool.ContainsKey(playerId))
                    {
                        return pool[playerId].Controller.PlayerStatus;
                    }
                    else
                    {
                        throw new PlayerNotContainedInCollectionException(playerId);
                    }
                }
                finally
                {
                    poolAccessible.Set();
                }
            }

        }

        /// <summary>
        /// Возвращает поток данных плеера
        /// </summary>
        /// <param name="playerId">Идентификатор контроллера представления в пуле</param>
        /// <returns></returns>
        public SourceStream GetPlayerSourceStream(int playerId)
        {
            // Unlike most operations, this one takes only the disposal lock and not the pool gate.
            lock (isDisposed)
            {
                if ((bool)isDisposed) return null;
                if (pool.ContainsKey(playerId))
                {
                    return pool[playerId].Controller.SourceStream;
                }
                else
                {
                    throw new PlayerNotContainedInCollectionException(playerId);
                }
            }
        }

        /// <summary>
        /// Takes the smallest LowTimeBound across all players without taking the gate. The service
        /// entry counts as MaxValue, so a pool holding only that entry returns MaxValue. Example:
        /// bounds 09:00 and 08:30 give 08:30. An empty pool, which occurs after disposal, gives
        /// MinValue.
        /// </summary>
        public DateTime GetPlayersMinLowTimeBound(DateTime minTime)
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed || pool.Keys.Count == 0) return DateTime.MinValue;
                DateTime timeBound;
                timeBound = pool.Min(p => p.Value.Controller == null ? DateTime.MaxValue : p.Value.Controller.SourceStream.LowTimeBound);
                return timeBound;
            }
        }


        #endregion

        #region Операции презентации

        /// <summary>
        /// Устанавливает время воспроизведения всех плееров с отрисовкой кадра.
        /// </summary>
        /// <param name="presentTime">Заданное время</param>
        public void SetPresentTimeWithPaint(DateTime presentTime)
        {
            // Unlike SetPresentTime, this always proceeds even if the time is unchanged. It sets
            // the pool clock before the asynchronous seeks instead of after.
            if ((bool)isDisposed)
                return;

            lock (isDisposed)
            {
                if ((bool)isDisposed) return;
                if (!poolAccessible.WaitOne(1000, false))
                    throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.SetPresentTimeOperation);
                if (log.IsDebugEnabled)
                {
                    log.Debug(String.Format(Messages.Log_PoolSetPresentTimeAsync, presentTime.ToString("HH:mm:ss.fff (yyyy-MM-dd)")));
                }
                try
                {
                    lock (pool)
                    {
                        pool[-1].SetTimeCompleteTime = presentTime;
                    }
                    lock (poolContext)
                    {
                        poolContext.currentTime = presentTime;
                    }
                    foreach (FramePresentControllerDescription desc in pool.Values)
                    {
                        try
                        {
                            if (desc.Controller != null)
                            {
                                // As in SetPresentTime, the stored completion is cleared before
                                // the seek so that the next report counts toward
                                // AllPlayersInPosition.
                                desc.SetTimeCompleteTime = DateTime.MinValue;
                                desc.Controller.SetPresentTimeWithPaintAsync(presentTime);
                            }
                        }
                        catch (ThreadAbortException)
                        { }
                        catch (Exception e)
                        {
                            ExceptionManager.Publish(new GroupOperationExecuteException(Messages.SetPresentTimeOperation, e));
                        }
                    }
                }
                finally
                {
                    poolAccessible.Set();
                }
            }
        }
        /// <summary>
        /// Устанавливает время воспроизведения заданного плеера с отрисовкой кадра
        /// </summary>
        /// <param name="presentTime"></param>
        /// <param name="playerId"></param>
        public void SetPresentTimeWithPaint(DateTime presentTime, int playerId)
        {
            // Seeks a single player asynchronously and moves the pool clock to the requested time.
            // The other players are not moved, and no group target is recorded in the service
            // entry.
            if ((bool)isDisposed)
                return;
            lock (isDisposed)
            {
                if ((bool)isDisposed) return;
                if (!poolAccessible.WaitOne(1000, false))
                    throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.SetPresentTimeOperation);
                if (log.IsDebugEnabled)
                {
                    log.Debug(String.Format(Messages.Log_PlayerSetPresentTimeAsync, playerId, presentTime.ToString("HH:mm:ss.fff (yyyy-MM-dd)")));
                }
                try
                {
                    if (pool.ContainsKey(playerId))
                    {
                        pool[playerId].Controller.SetPresentTimeWithPaintAsync(presentTime);
                        lock (poolContext)
                        {
                            poolContext.currentTime = presentTime;
                        }
                    }
                    else
                    {
                        throw new PlayerNotContainedInCollectionException(playerId);
                    }
                }
                finally
                {
                    poolAccessible.Set();
                }
            }
        }
        /// <summary>
        /// Покадровый шаг всех плееров
        /// </summary>
        /// <param name="stepNum"></param>
        public void FrameStep(int stepNum)
        {
            // A positive step moves each player forward one frame and a negative step moves it
            // back; only the sign matters. Zero moves nothing but still copies the player's time
            // into the pool clock. The clock ends at the time of the last controller visited.
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    throw new DisposedObjectOperationException();
                if (!poolAccessible.WaitOne(1000, false))
                    throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.FrameStepOperation);
                try
                {
                    foreach (FramePresentControllerDescription desc in pool.Values)
                    {
                        try
                        {
                            if (desc.Controller != null)
                            {
                                if (stepNum > 0)
                                {
                                    desc.Controller.PresentNextAsync();
                                }
                                else if (stepNum < 0)
                                {
                                    desc.Controller.PresentPreviousAsync();
                                }
                                lock (poolContext)
                                {
                                    poolContext.currentTime = desc.Controller.PresentTime;
                                }
                            }
                        }
                        catch (ThreadAbortException)
                        { }
                        catch (Exception e1)
                        {
                            ExceptionManager.Publish(new GroupOperationExecuteException(Messages.FrameStepOperation, e1));
                        }
                    }
                }
                finally
                {
                    poolAccessible.Set();
                }
            }
        }

        /// <summary>
        /// The synchronous single-player version. The pool clock takes this player's time after the
        /// step, and an unknown id throws.
        /// </summary>
        public void FrameStep(int playerId, int stepNum)
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    throw new DisposedObjectOperationException();
                if (!poolAccessible.WaitOne(1000, false))
                    throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.FrameStepOperation);
                try
                {
                    if (pool.ContainsKey(playerId))
                    {
                        if (stepNum > 0)
                        {
                            pool[playerId].Controller.PresentNext();
                        }
                        else if (stepNum < 0)
                        {
                            pool[playerId].Controller.PresentPrevious();
                        }
                        lock (poolContext)
                        {
                            poolContext.currentTime = pool[playerId].Controller.PresentTime;
                        }
                    }
                    else
                    {
                        throw new PlayerNotContainedInCollectionException(playerId);
                    }
                }
                finally
                {
                    poolAccessible.Set();
                }
            }
        }


        /// <summary>
        /// Показывает текущий кадр во всех плеерах
        /// </summary>
        public void PresentCurrentFrame()
        {
            // Redraws the current frame of every player asynchronously. A failure on one player is
            // published and the others continue.
            lock (isDisposed)
            {
                if ((bool)isDisposed) return;
                if (!poolAccessible.WaitOne(1000, false))
                    throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.PresentCurrentFrameOperation);
                try
                {
                    foreach (FramePresentControllerDescription desc in pool.Values)
                    {
                        try
                        {
                            if (desc.Controller != null)
                            {
                                desc.Controller.PresentCurrentAsync();
                            }
                        }
                        catch (ThreadAbortException)
                        { }
                        catch (Exception e1)
                        {
                            ExceptionManager.Publish(new GroupOperationExecuteException(Messages.PresentCurrentFrameOperation, e1));
                        }
                    }
                }
                finally
                {
                    poolAccessible.Set();
                }
            }
        }

        /// <summary>
        /// Показывает текущий кадр заданного плеера
        /// </summary>
        /// <param name="playerId"></param>
        public void PresentCurrentFrame(int playerId)
        {
            // Redraws only when the player is close to the pool clock. Example: player at
            // 10:00:00.5 and pool at 10:00:00.0 gives a 0.5 s deviation, which must not exceed
            // MAX_DISPLAYED_FRAMETIME_DEVIATION_SECOND. Unknown ids and the service entry throw.
            if ((bool)isDisposed)
                return;
            lock (isDisposed)
            {
                if ((bool)isDisposed) return;
                if (!poolAccessible.WaitOne(1000, false))
                    throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.PresentCurrentFrameOperation);
                try
                {
                    if (pool.ContainsKey(playerId) && pool[playerId].Controller != null)
                    {
                        if (Math.Abs((pool[playerId].Controller.PresentTime - poolContext.currentTime).TotalSeconds) <= FramePresentController.MAX_DISPLAYED_FRAMETIME_DEVIATION_SECOND)
                            pool[playerId].Controller.PresentCurrent();
                    }
                    else
                    {
                        throw new PlayerNotContainedInCollectionException(playerId);
                    }

                }
                finally
                {
                    poolAccessible.Set();
                }
            }
        }

        /// <summary>
        /// Захват кадра плеера
        /// </summary>
        /// <param name="playerId"></param>
        public void CapturePicture(int playerId)
        {
            // Passes an empty folder string and false for the printer flag.
            CapturePicture(playerId, "", false);
        }

        public void CapturePicture(int playerId, string captureFrameFolder, bool isDefaultPrinterUsed)
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    throw new DisposedObjectOperationException();
                if (!poolAccessible.WaitOne(1000, false))
                    throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.CapturePictureOperation);
                try
                {
                    if (pool.ContainsKey(playerId))
                    {
                        pool[playerId].Controller.CapturePicture(captureFrameFolder, isDefaultPrinterUsed);
                    }
                    else
                    {
                        throw new PlayerNotContainedInCollectionException(playerId);
                    }
                }
                finally
                {
                    poolAccessible.Set();
                }
            }
        }

        /// <summary>
        /// Экспорт записи плеера
        /// </summary>
        /// <param name="playerId"></param>
        public void Export(int playerId)
        {
            // A null bound selects the controller's parameterless Export.
            Export(playerId, null);
        }

        public void Export(int playerId, TimeSpanBound timeBound)
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    throw new DisposedObjectOperationException();
                if (!poolAccessible.WaitOne(1000, false))
                    throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.ExportOperation);
                try
                {
                    if (pool.ContainsKey(playerId))
                    {
                        if (timeBound == null)
                            pool[playerId].Controller.Export();
                        else
                            pool[playerId].Controller.Export(timeBound);

                    }
                    else
                    {
                        throw new PlayerNotContainedInCollectionException(playerId);
                    }
                }
                finally
                {
                    poolAccessible.Set();
                }
            }
        }

        public Bitmap GetPicture(int playerId)
        {
            lock (isDisposed)
            {
                // Returns null after disposal. An unknown id throws.
                if ((bool)isDisposed) return null;
                if (!poolAccessible.WaitOne(1000, false))
                    throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.GetPictureOperation);
                try
                {
                    if (pool.ContainsKey(playerId))
                    {
                        return pool[playerId].Controller.GetPicture();
                    }
                    else
                    {
                        throw new PlayerNotContainedInCollectionException(playerId);
                    }
                }
                finally
                {
                    poolAccessible.Set();
                }
            }
        }

        /// <summary>
        /// Audio is exclusive. Turning it on for one player turns it off for every other player;
        /// turning it off affects only that player. Example: audio on player 0, then SwitchAudio(2,
        /// true) leaves 0 and 1 off and 2 on. If the state is already as requested, nothing
        /// changes.
        /// </summary>
        public void SwitchAudio(int playerId, bool onoff)
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed) return;
                if (!poolAccessible.WaitOne(1000, false))
                    throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.SwitchAudioOperation);
                try
                {
                    if (pool.ContainsKey(playerId))
                    {
                        if (pool[playerId].Controller.IsAudioOn != onoff)
                        {
                            if (onoff)
                            {
                                foreach (FramePresentControllerDescription desc in pool.Values)
                                {
                                    if (desc.Controller != null)
                                    {
                                        desc.Controller.IsAudioOn = (desc.Controller == pool[playerId].Controller) && onoff;
                                    }
                                }
                            }
                            else
                            {
                                pool[playerId].Controller.IsAudioOn = onoff;
                            }
                        }
                    }
                    else
                    {
                        throw new PlayerNotContainedInCollectionException(playerId);
                    }
                }
                finally
                {
                    poolAccessible.Set();
                }
            }
        }

        #endregion
        #region Операции с пулом контроллеров
        /// <summary>
        /// Удалить все плееры из пула
        /// </summary>
        public void DeletePlayers()
        {
            // No disposal check here, because Dispose calls this after setting the flag. Each
            // player is hidden, detached from its window and queued for the deletion thread.
            // Disposing the controllers happens on that thread, not here.
            lock (isDisposed)
            {
                if (!poolAccessible.WaitOne(1000, false))
                    throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.DeletePlayersOperation);
                try
                {
                    foreach (FramePresentControllerDescription desc in pool.Values)
                    {
                        try
                        {
                            if (desc.Controller != null)
                            {
                                desc.Controller.Visible = false;
                                desc.Controller.SetPlayWnd(IntPtr.Zero);
                            }
                            else
                            {
                                // The service entry has no controller and is skipped, so no null
                                // is queued for it.
                                continue;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while hiding or detaching is published, and the controller
                            // is still queued for disposal.
                            ExceptionManager.Publish(ex);
                        }
                        lock (deletedControllerQueue)
                        {
                            deletedControllerQueue.Enqueue(desc.Controller);
                        }
                        // One release per queued controller keeps the semaphore count equal to the
                        // pending work.
                        this.deletedControllerQueueSemaphore.Release();
                    }
                    // The service entry is kept unless the pool is disposed, so that the pool is
                    // left fully empty only on disposal.
                    lock (pool)
                    {
                        FramePresentControllerDescription service;
                        pool.TryGetValue(-1, out service);
                        pool.Clear();
                        // The service entry is dropped on disposal so the dictionary becomes
                        // empty, which the deletion thread needs before it can exit.
                        if (service != null && !(bool)isDisposed)
                            pool.Add(-1, service);
                    }
                }
                finally
                {
                    poolAccessible.Set();
                }
            }
        }

        public void DeletePlayer(int playerId)
        {
            lock (isDisposed)
            {
                // An unknown id does nothing. The pool-wide mode state is still recalculated after
                // the gate is released.
                if (!poolAccessible.WaitOne(1000, false))
                    throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.DeletePlayersOperation);
                try
                {
                    if (pool.ContainsKey(playerId))
                    {
                        try
                        {
                            pool[playerId].Controller.Visible = false;
                            pool[playerId].Controller.SetPlayWnd(IntPtr.Zero);
                        }
                        catch (Exception ex)
                        {
                            ExceptionManager.Publish(ex);
                        }
                        lock (deletedControllerQueue)
                        {
                            deletedControllerQueue.Enqueue(pool[playerId].Controller);
                        }
                        // The entry is removed under the pool lock so the event handlers never see
                        // a partly removed player.
                        lock (pool)
                        {
                            pool.Remove(playerId);
                        }
                        // The thread is signalled only after the entry is gone from the
                        // dictionary.
                        this.deletedControllerQueueSemaphore.Release();
                    }
                }
                finally
                {
                    poolAccessible.Set();
                    // После удаления плеера пересчитываем состояние пула
                    try
                    {
                        // Called after the gate is released, with a null sender, so only the
                        // all-running or all-waiting check reruns on the remaining players and no
                        // per-player event is raised.
                        controller_OnSwitchPlayerMode(null, null);
                    }
                    catch { }
                }
            }
        }


        /// <summary>
        /// Удаление плееров, поставленных в очередь; завершает работу после освобождения пула, когда очередь пуста
        /// </summary>
        private void deletedControllerThread_WorkMethod()
        {
            FramePresentController controller;
            // One controller is processed per pass. Exceptions are published and the loop
            // continues, so one bad controller does not stop later disposals.
            while (true)
            {
                try
                {
                    // Поток завершается, когда очередь пуста, пул пуст и объект освобожден
                    if (deletedControllerQueue.Count == 0)
                    {
                        lock (pool)
                        {
                            // Exits only when the queue is empty, the dictionary is empty and the
                            // pool is disposed. The pool has the service entry until disposal, so
                            // the loop keeps running until then.
                            if (pool.Count == 0)
                            {
                                lock (isDisposed)
                                {
                                    if ((bool)isDisposed)
                                        break;
                                }
                            }
                        }
                    }
                    // Blocks until DeletePlayers, DeletePlayer or Dispose releases the semaphore.
                    deletedControllerQueueSemaphore.WaitOne();
                    // Stays null when the wake-up came from Dispose with nothing queued; the loop
                    // then returns to the exit check.
                    controller = null;
                    lock (deletedControllerQueue)
                    {
                        if (deletedControllerQueue.Count > 0)
                        {
                            controller = deletedControllerQueue.Dequeue();
                        }
                    }
                    if (controller != null)
                    {
                        controller.Stop();
                        // Detaches the pool's mode handler so a controller being torn down cannot
                        // report a switch back into the pool.
                        controller.OnSwitchPlayerMode -= new SwitchPlayerModeDelegate(controller_OnSwitchPlayerMode);
                        if (controller.SourceStream != null)
                        {
                            try
                            {
                                SourceStream sourceStream = controller.SourceStream;
                                // The stream is taken off the controller before it is disposed,
                                // and the lock waits for any other holder of the stream's lock to
                                // finish first.
                                controller.SourceStream = null;
                                lock (sourceStream)
                                {
                                    sourceStream.DisposeExternalStreams();
                                    sourceStream.Dispose();
                                }
                            }
                            catch
                            { }
                        }
                        // The controller is disposed last, after it has been stopped and its
                        // source stream released.
                        controller.Dispose();
                    }
                }
                catch (ThreadAbortException)
                { }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(new DeletingPlayerException(ex));
                }
                finally
                {
                    // This finally runs at the end of every pass, including the pass that exits
                    // through break, so the flag becomes true after the first pass.
                    isDeletedControllerThreadEnded = true;
                }
            }
        }

        /// <summary>
        /// Поток наращивания представляемого в пуле времени с учетом скорости воспроизведения
        /// </summary>
        private void poolContextTimerThread_WorkMethod()
        {

            // Polling period in milliseconds. It is also the smallest advance counted on each
            // active pass.
            int timeSleep = 5;

            int timeSpan;
            DateTime executeStartTime = DateTime.Now;
            while (true)
            {

                // The start time is reset on every pass, so time spent while the clock is inactive
                // is never added when it resumes.
                executeStartTime = DateTime.Now;

                Thread.Sleep(timeSleep);
                if (poolContextTimerActive)
                {
                    lock (poolContext)
                    {
                        // Elapsed time covers the sleep and any wait for the lock, truncated to
                        // whole milliseconds and never less than timeSleep. Example: 16.7 ms
                        // elapsed at rate 2 gives 16 × 2 = 32 ms added to the pool clock.
                        timeSpan = (int)Math.Max(timeSleep, (DateTime.Now - executeStartTime).TotalMilliseconds);
                        executeStartTime = DateTime.Now;
                        poolContext.currentTime = poolContext.currentTime.AddMilliseconds(timeSpan * playRate);
                    }
                }
            }
        }
        #endregion

        #endregion

    }



}
