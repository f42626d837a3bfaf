/*
 * Drives a camera's pan, tilt, zoom, focus, brush and lamp through HTTP CGI requests. Movement,
 * zoom, focus, brush and lamp calls only build a PTZCommandDescription, enqueue it under a lock on
 * the queue and release one semaphore count. A single background thread started by the constructor
 * drains the queue, keeps at least MinCommandTime between sends and drops stale commands other
 * than stops. Speed changes and preset operations skip the queue and run synchronously on the
 * caller's thread, mapping any exception to HHERR_NO_CONNECT. Dispose clears isRunning and wakes
 * the worker so that it exits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net;
using Peldatro.WebSourceView;
using Peldatro.Camera;
using System.Threading;
using Peldatro.ApplicationEnviroment;
using VideoSource;

namespace b900Cam.API
{
    public class PTZ : IAMPTZ
    {
        /// <summary>
        /// Only the digits after HSpeed= and VSpeed= are used: the group named titlSpeed captures
        /// the HSpeed digits and the group named panSpeed captures the VSpeed digits.
        /// </summary>
        private static Regex speedTemplate = new Regex(@"^(([\S\s])+)HSpeed=(?<titlSpeed>(\d+))\sVSpeed=(?<panSpeed>(\d+))([\S\s])+", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Backing delegate for goPresetHandler; the accessors below update it without a lock.
        /// </summary>
        private GoPresetHandler goPresetHandlers;
        public event GoPresetHandler goPresetHandler
        {
            // Lock-free add: combine onto the current value, then publish with CompareExchange,
            // and retry if another thread changed the field in between.
            add
            {
                GoPresetHandler utmp;
                do
                {
                    utmp = goPresetHandlers;
                    GoPresetHandler newUtmp = (GoPresetHandler)Delegate.Combine(utmp, value);
                }
                while (utmp != Interlocked.CompareExchange<GoPresetHandler>(ref goPresetHandlers, (GoPresetHandler)Delegate.Combine(utmp, value), utmp));
            }
            // Same compare-and-swap retry loop as add, using Delegate.Remove.
            remove
            {
                GoPresetHandler utmp;
                do
                {
                    utmp = goPresetHandlers;
                    GoPresetHandler newUtmp = (GoPresetHandler)Delegate.Remove(utmp, value);
                }
                while (utmp != Interlocked.CompareExchange<GoPresetHandler>(ref goPresetHandlers, (GoPresetHandler)Delegate.Remove(utmp, value), utmp));
            }
        }

        /// <summary>
        /// Checked in ExecutePTZCommand against each command's creation time, so time spent waiting
        /// in the queue counts toward the limit.
        /// </summary>
        private int commandTimeLife = 3;//В секундах. Время жизни команды, если она не успевает быть отправлена

        public delegate void GoPresetHandler(object sender, int presetNum);


        //========Изменение скоростей осей=====================
        private double panSpeed;
        /// <summary>
        /// Both fields hold the values sent to the camera as VSpeed (tilt) and HSpeed (pan),
        /// rounded at send time; the properties below convert through the scale objects.
        /// </summary>
        private double tiltSpeed;

        /// <summary>
        /// The getter maps the stored value through tiltScale.Scale and rounds it; the setter
        /// stores tiltScale.Rescale of the value. Up/Down compare the caller's speed against this
        /// getter.
        /// </summary>
        public Int32 TiltSpeed
        {
            get { return (int)Math.Round(tiltScale.Scale(tiltSpeed)); }
            set { tiltSpeed = tiltScale.Rescale(value); }
        }

        public Int32 PanSpeed
        {
            get { return (int)Math.Round(panScale.Scale(panSpeed)); }
            set { panSpeed = panScale.Rescale(value); } 
        }

        /// <summary>
        /// Each axis has its own scale object, so the two axes convert differently.
        /// </summary>
        ScaleValueD tiltScale = new ScaleValueD(1, 20, 0, 100);
        ScaleValueD panScale = new ScaleValueD(1, 40, 0, 100);

        //========КОНЕЦ. Изменение скоростей осей=====================

        //==================Логика очереди===============================
        Queue<PTZCommandDescription> ptzCommands = new Queue<PTZCommandDescription>();//Очередь команд на выполнение
        /// <summary>
        /// Each enqueued command releases one count and the worker waits for one count per command.
        /// The count cannot exceed 5000; a Release past that limit throws SemaphoreFullException.
        /// </summary>
        Semaphore sendCommandSemaphore = new Semaphore(0, 5000);//Семафора для команд. Увеличивает его отправитель команд, а второй поток ждет пока семафор взведется
        Thread ptzCommandThread = null;//Поток, который занимается отправкой команд в камеру

        //Минимальное время в мсек между командами. Получено из эксперимента
        public readonly static ushort MinCommandTime_MinValue = 100;
        public readonly static ushort MinCommandTime_MaxValue = 700;
        /// <summary>
        /// Static initializers run in textual order, so the Min and Max values above are already
        /// set when AlignMinCommandTime runs here. The default therefore resolves to 100.
        /// </summary>
        public readonly static ushort MinCommandTime_DefaultValue = AlignMinCommandTime(MinCommandTime_MinValue);//Значение по умолчанию
        ushort _MinCommandTime = AlignMinCommandTime(MinCommandTime_DefaultValue);//Значение задержки между командами

        public ushort MinCommandTime
        {
            get { return _MinCommandTime; }
            set { _MinCommandTime = AlignMinCommandTime(value); }
        }

        /// <summary>
        /// Clamps into [100, 700] ms: 50 becomes 100, 1000 becomes 700, and 300 stays 300.
        /// </summary>
        private static ushort AlignMinCommandTime(ushort minCommandTime)
        {
            if (minCommandTime < MinCommandTime_MinValue)
                return MinCommandTime_MinValue;
            if (minCommandTime > MinCommandTime_MaxValue)
                return MinCommandTime_MaxValue;
            return minCommandTime;
        }

        //==================КОНЕЦ. Логика очереди===============================
        private readonly IAMCamera device;

        /// <summary>
        /// The pacing worker thread starts here, so commands can be queued as soon as construction
        /// returns.
        /// </summary>
        public PTZ(IAMCamera device, CameraResponse ptzParams)
        {
            this.device = device;
            //Скорости подгружаем с камеры
            if (ptzParams != null && !String.IsNullOrEmpty(ptzParams.BodyLinesStr))
            {
                // A failed Match is compared with Match.Empty. When nothing matches, both speeds
                // stay 0.
                Match match = speedTemplate.Match(ptzParams.BodyLinesStr);
                if (match != Match.Empty)
                {
                    // The digits are stored without going through the scale objects, so the
                    // camera's own values land directly in the fields that SetSpeed sends.
                    panSpeed = Convert.ToInt32(match.Groups["titlSpeed"].Value);
                    tiltSpeed = Convert.ToInt32(match.Groups["panSpeed"].Value);
                }
            }
            // Runs last, because the thread name reads device.conString.
            CreatePTZExecuteCommandThread();
        }

        /// <summary>
        /// When the speed differs from TiltSpeed, SetSpeed sends it on this thread before the move
        /// is queued. Its result is ignored, and this method always returns HHERR_NOERROR.
        /// </summary>
        public HHERR_CODE Up(int speed)
        {
            if (speed != TiltSpeed)
                SetSpeed(speed, PanSpeed);
            PTZCommandDescription descr = CreatePTZCommand(string.Format("action=Up&channel={0}&user={1}&pwd={2}",
               device.conString.channel, device.conString.login, device.conString.password), PTZCommandType.StartMoveCommand);
            // The worker dequeues under this same lock, so the queue is never touched by two
            // threads at once.
            lock (ptzCommands)
            {
                ptzCommands.Enqueue(descr);
            }
            // Released after the enqueue, so the worker never wakes to an empty queue for this
            // command.
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_NOERROR;

        }

        public HHERR_CODE Down(int speed)
        {
            if (speed != TiltSpeed)
                SetSpeed(speed, PanSpeed);
            PTZCommandDescription descr = CreatePTZCommand(string.Format("action=Down&channel={0}&user={1}&pwd={2}",
                device.conString.channel, device.conString.login, device.conString.password), PTZCommandType.StartMoveCommand);
            lock (ptzCommands)
            {
                ptzCommands.Enqueue(descr);
            }
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_NOERROR;
        }

        /// <summary>
        /// Left and Right test and change the pan speed and keep the current tilt speed.
        /// </summary>
        public HHERR_CODE Left(int speed)
        {
            if (speed != PanSpeed)
                SetSpeed(TiltSpeed, speed);
            PTZCommandDescription descr = CreatePTZCommand(string.Format("action=Left&channel={0}&user={1}&pwd={2}",
                device.conString.channel, device.conString.login, device.conString.password), PTZCommandType.StartMoveCommand);
            lock (ptzCommands)
            {
                ptzCommands.Enqueue(descr);
            }
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_NOERROR;
        }

        public HHERR_CODE Right(int speed)
        {
            if (speed != PanSpeed)
                SetSpeed(TiltSpeed, speed);
            PTZCommandDescription descr = CreatePTZCommand(string.Format("action=Right&channel={0}&user={1}&pwd={2}",
                device.conString.channel, device.conString.login, device.conString.password), PTZCommandType.StartMoveCommand);
            lock (ptzCommands)
            {
                ptzCommands.Enqueue(descr);
            }
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_NOERROR;
        }

        /// <summary>
        /// Every stop variant, including the zoom and focus stops, sends the same AutoOff action
        /// through Stop.
        /// </summary>
        public HHERR_CODE StopUp()
        {
            return Stop();
        }

        public HHERR_CODE StopDown()
        {
            return Stop();
        }

        public HHERR_CODE StopLeft()
        {
            return Stop();
        }

        public HHERR_CODE StopRight()
        {
            return Stop();
        }

        /// <summary>
        /// Queued as StopMoveCommand, the one type the worker never drops for age, so a stop still
        /// reaches the camera after a long queue delay.
        /// </summary>
        public HHERR_CODE Stop()
        {
            PTZCommandDescription descr = CreatePTZCommand(string.Format("action=AutoOff&channel={0}&user={1}&pwd={2}",
                device.conString.channel, device.conString.login, device.conString.password), PTZCommandType.StopMoveCommand);
            lock (ptzCommands)
            {
                ptzCommands.Enqueue(descr);
            }
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_NOERROR;
        }
        #region zoom focus iris

        /// <summary>
        /// Zoom and focus commands share the ZoomFocusCommand type and are ended by Stop.
        /// </summary>
        public HHERR_CODE ZoomPlus()
        {
            PTZCommandDescription descr = CreatePTZCommand(string.Format("action=ZoomAdd&channel={0}&user={1}&pwd={2}",
                device.conString.channel, device.conString.login, device.conString.password), PTZCommandType.ZoomFocusCommand);
            lock (ptzCommands)
            {
                ptzCommands.Enqueue(descr);
            }
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_NOERROR;
        }


        public HHERR_CODE ZoomMinus()
        {
            PTZCommandDescription descr = CreatePTZCommand(string.Format("action=ZoomSub&channel={0}&user={1}&pwd={2}",
                device.conString.channel, device.conString.login, device.conString.password), PTZCommandType.ZoomFocusCommand);
            lock (ptzCommands)
            {
                ptzCommands.Enqueue(descr);
            }
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_NOERROR;
        }

        public HHERR_CODE IrisPlus()
        {
            return HHERR_CODE.HHERR_NOERROR;
        }

        public HHERR_CODE IrisMinus()
        {
            return HHERR_CODE.HHERR_NOERROR;
        }

        /// <summary>
        /// Same queueing path as zoom, with the FocusAdd action.
        /// </summary>
        public HHERR_CODE FocusPlus()
        {
            PTZCommandDescription descr = CreatePTZCommand(string.Format("action=FocusAdd&channel={0}&user={1}&pwd={2}",
                device.conString.channel, device.conString.login, device.conString.password), PTZCommandType.ZoomFocusCommand);
            lock (ptzCommands)
            {
                ptzCommands.Enqueue(descr);
            }
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_NOERROR;
        }

        public HHERR_CODE FocusMinus()
        {
            PTZCommandDescription descr = CreatePTZCommand(string.Format("action=FocusSub&channel={0}&user={1}&pwd={2}",
                device.conString.channel, device.conString.login, device.conString.password), PTZCommandType.ZoomFocusCommand);
            lock (ptzCommands)
            {
                ptzCommands.Enqueue(descr);
            }
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_NOERROR;
        }

        public HHERR_CODE StopZoomPlus()
        {
            return Stop();
        }

        public HHERR_CODE StopZoomMinus()
        {
            return Stop();
        }

        public HHERR_CODE StopIrisPlus()
        {
            return HHERR_CODE.HHERR_NOERROR;
        }

        public HHERR_CODE StopIrisMinus()
        {
            return HHERR_CODE.HHERR_NOERROR;
        }

        public HHERR_CODE StopFocusPlus()
        {
            return Stop();
        }

        public HHERR_CODE StopFocusMinus()
        {
            return Stop();
        }

        /// <summary>
        /// Queues four commands in order; the worker spaces them by MinCommandTime. The call
        /// returns before any of them is sent.
        /// </summary>
        public HHERR_CODE AutoFocus()
        {
            ZoomPlus();
            StopZoomPlus();
            ZoomMinus();
            StopZoomMinus();
            return HHERR_CODE.HHERR_NOERROR;
        }

        #endregion

        /// <summary>
        /// Title and PresetNum both come from argument {3}, so id 5 gives
        /// Title=preset5&amp;PresetNum=5. Preset calls are sent at once through domecontrol_cgi.
        /// </summary>
        public HHERR_CODE FixedPreset(int id)
        {
            return ExecutePresetRequery(device.conString, device.NetworkTimeouts, string.Format("action=PresetSet&user={0}&pwd={1}&channel={2}&Title=preset{3}&PresetNum={3}",
                device.conString.login, device.conString.password, device.conString.channel, id));
        }

        public HHERR_CODE RemovePreset(int id)
        {
            return ExecutePresetRequery(device.conString, device.NetworkTimeouts, string.Format("action=PresetClear&user={0}&pwd={1}&channel={2}&Title=preset{3}&PresetNum={3}",
                device.conString.login, device.conString.password, device.conString.channel, id));
        }

        /// <summary>
        /// Sends PresetCall synchronously, then notifies subscribers with the preset id.
        /// </summary>
        public HHERR_CODE GoToPreset(int id)
        {
            HHERR_CODE ret = ExecutePresetRequery(device.conString, device.NetworkTimeouts, string.Format("action=PresetCall&user={0}&pwd={1}&channel={2}&Title=preset{3}&PresetNum={3}",
                device.conString.login, device.conString.password, device.conString.channel, id));
            // Subscribers are notified only when the request completed without an exception.
            if (ret == HHERR_CODE.HHERR_NOERROR)
                if (goPresetHandlers != null)
                    goPresetHandlers(this, id);
            return ret;
        }

        #region brush

        /// <summary>
        /// Brush and lamp commands go through the same queue, expiry and pacing as movement
        /// commands.
        /// </summary>
        public HHERR_CODE BrushOn()
        {
            PTZCommandDescription descr = CreatePTZCommand(string.Format("action=BrushOn&channel={0}&user={1}&pwd={2}",
                device.conString.channel, device.conString.login, device.conString.password), PTZCommandType.BrushCommand);
            lock (ptzCommands)
            {
                ptzCommands.Enqueue(descr);
            }
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_NOERROR;
        }

        public HHERR_CODE BrushOff()
        {
            PTZCommandDescription descr = CreatePTZCommand(string.Format("action=BrushOff&channel={0}&user={1}&pwd={2}",
                device.conString.channel, device.conString.login, device.conString.password), PTZCommandType.BrushCommand);
            lock (ptzCommands)
            {
                ptzCommands.Enqueue(descr);
            }
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_NOERROR;
        }

        #endregion


        #region lamp

        /// <summary>
        /// Queued as LampCommand, so it is dropped if it waits past commandTimeLife.
        /// </summary>
        public HHERR_CODE LampOn()
        {
            PTZCommandDescription descr = CreatePTZCommand(string.Format("action=LampOn&channel={0}&user={1}&pwd={2}",
                device.conString.channel, device.conString.login, device.conString.password), PTZCommandType.LampCommand);
            lock (ptzCommands)
            {
                ptzCommands.Enqueue(descr);
            }
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_NOERROR;
        }


        public HHERR_CODE LampOff()
        {
            PTZCommandDescription descr = CreatePTZCommand(string.Format("action=LampOff&channel={0}&user={1}&pwd={2}",
                device.conString.channel, device.conString.login, device.conString.password), PTZCommandType.LampCommand);
            lock (ptzCommands)
            {
                ptzCommands.Enqueue(descr);
            }
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_NOERROR;
        }
        #endregion


        /// <summary>
        /// Called directly by the move methods as well as by users. It applies both axes at once,
        /// because the request carries HSpeed and VSpeed together.
        /// </summary>
        public HHERR_CODE SetSpeed(int newTiltSpeed, int newPanSpeed)
        {
            HHERR_CODE ret = HHERR_CODE.HHERR_NOERROR;

            try
            {
                // Setting the properties passes the values through Rescale; the request below
                // sends the rounded stored fields, with pan as HSpeed and tilt as VSpeed.
                TiltSpeed = newTiltSpeed;
                PanSpeed = newPanSpeed;
                String url = "http://" + device.conString.HttpHost +
               String.Format("/cgi-bin/ptzsetting_cgi?action=set&user={0}&pwd={1}&HSpeed={2}&VSpeed={3}&channel={4}",
               device.conString.login, device.conString.password, (int)Math.Round(panSpeed), (int)Math.Round(tiltSpeed), device.conString.channel);
                // Sent on the calling thread, outside the command queue and its pacing.
                HttpSource.SendRequestOverSocket(url, device.conString, device.NetworkTimeouts, false);
            }
            catch (ThreadAbortException) { }
            catch (Exception)
            {
                ret = HHERR_CODE.HHERR_NO_CONNECT;
            }
            return ret;
        }

        /// <summary>
        /// Called once from the constructor; KillPTZCommandThread undoes it.
        /// </summary>
        private void CreatePTZExecuteCommandThread()
        {
            // Set before Start so the worker's while (isRunning) loop does not exit at once.
            isRunning = true;
            ptzCommandThread = new Thread(ExecutePTZCommand);
            ptzCommandThread.Name = string.Format("{0} - {1}({2})", GetType().Name, device.conString.Host, device.conString.channel);
            ptzCommandThread.CurrentCulture = ptzCommandThread.CurrentUICulture = ApplicationEnviroment.AppCulture;
            // A background thread does not keep the process alive if Dispose is never called.
            ptzCommandThread.IsBackground = true;
            ptzCommandThread.Start();
        }

        /// <summary>
        /// Release wakes a worker blocked in WaitOne, which then sees isRunning false and returns
        /// without dequeuing. The Join waits at most MinCommandTime ms before the thread is
        /// aborted.
        /// </summary>
        private void KillPTZCommandThread()
        {
            isRunning = false;
            sendCommandSemaphore.Release();
            // Join on a thread that has not started would throw, so it is skipped in that state.
            if (ptzCommandThread.ThreadState != System.Threading.ThreadState.Unstarted)
                if (!ptzCommandThread.Join((int)MinCommandTime))
                    ptzCommandThread.Abort();
            ptzCommandThread = null;
        }

        /// <summary>
        /// Worker loop. It waits for a semaphore count, dequeues one command, sleeps to keep the
        /// spacing, drops the command if it is stale, and sends it. Exceptions inside one iteration
        /// are swallowed and the loop continues.
        /// </summary>
        private void ExecutePTZCommand()
        {
            try
            {
                // MinValue makes the first elapsed time huge, so the first command is sent without
                // sleeping.
                DateTime lastCommandTime = DateTime.MinValue;

                PTZCommandDescription comand = null;
                while (isRunning)
                {
                    try
                    {
                        // Blocks until a command is queued or KillPTZCommandThread releases a
                        // count to stop the loop.
                        sendCommandSemaphore.WaitOne(); //Ждем появления очередной команды
                        if (!isRunning)
                            return; 

                        lock (ptzCommands)
                        {
                            comand = ptzCommands.Dequeue(); //Получаем очередную команду в переменную
                        }

                        // isRunning is checked again after each blocking step, so shutdown is not
                        // held up by a send.
                        if (!isRunning)
                            return;

                        if (comand != null)
                        {
                            // The spacing is read again for each command, so a MinCommandTime
                            // change applies from the next send.
                            ushort timeout = MinCommandTime;
                            TimeSpan timeSpan = DateTime.Now - lastCommandTime;
                            if (timeSpan.TotalMilliseconds < timeout)
                            {
                                // Example: the last send was 40 ms ago and MinCommandTime is 100,
                                // so the worker sleeps 60 ms.
                                Thread.Sleep((int)(timeout - timeSpan.TotalMilliseconds));
                            }
                            // After the shutdown check, a command created more than
                            // commandTimeLife seconds ago (3000 ms at the default) is skipped
                            // unless it is a StopMoveCommand.
                            if (!isRunning)
                                return;

                            //Если время корректности этого сообщения кончилось то пропускаем рассылку этой команды
                            if ((DateTime.Now - comand.CommandTime).TotalMilliseconds > commandTimeLife * 1000 && 
                                comand.Type != PTZCommandType.StopMoveCommand)
                                continue;

                            // The returned error code is ignored. lastCommandTime is updated even
                            // when the request failed, because ExecutePtzRequery catches its own
                            // exceptions.
                            ExecutePtzRequery(comand.Device.conString, comand.Device.NetworkTimeouts, comand.Command);
                            lastCommandTime = DateTime.Now;
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// The command is stamped with the current time and this instance's device; the worker
        /// later uses both to decide on expiry and to send.
        /// </summary>
        PTZCommandDescription CreatePTZCommand(string commandStr, PTZCommandType type)
        {
            PTZCommandDescription description = new PTZCommandDescription();
            description.Type = type;
            description.CommandTime = DateTime.Now;
            description.Command = commandStr;
            description.Device = device;
            return description;
        }

        /// <summary>
        /// Builds the ptz_cgi URL from the host and query text. Any exception becomes
        /// HHERR_NO_CONNECT instead of propagating.
        /// </summary>
        private HHERR_CODE ExecutePtzRequery(ConString connectionString, IRequestTimeout requestTimeout, string requestText)
        {
            HHERR_CODE ret = HHERR_CODE.HHERR_NOERROR;

            try
            {
                HttpSource.SendRequestOverSocket("http://" + connectionString.HttpHost + "/cgi-bin/ptz_cgi?" + requestText, connectionString, requestTimeout, false);
            }
            catch (Exception)
            {
                ret = HHERR_CODE.HHERR_NO_CONNECT;
            }
            return ret;
        }

        /// <summary>
        /// The response body is never read. Only whether GetResponse throws decides the result.
        /// </summary>
        private HHERR_CODE ExecutePresetRequery(ConString connectionString, IRequestTimeout requestTimeout, string requestText)
        {
            HttpWebRequest request = null;
            HHERR_CODE ret = HHERR_CODE.HHERR_NOERROR;

            try
            {
                request = HttpSource.GetWebRequest("http://" + connectionString.HttpHost + "/cgi-bin/domecontrol_cgi?" + requestText, connectionString, requestTimeout, true, true);
                request.GetResponse();
            }
            catch (ThreadAbortException) { }
            catch (Exception)
            {
                ret = HHERR_CODE.HHERR_NO_CONNECT;
            }
            finally
            {
                // The request is aborted on every path, success or failure, once the outcome is
                // known.
                if (request != null)
                {
                    request.Abort();
                }
            }
            return ret;
        }

        #region Disposing

        public void Dispose()
        {
          // Call our helper method.
          // Specifying "true" signifies that
          // the object user triggered the cleanup.
          Dispose(true);
          
          // Now suppress finalization.
          GC.SuppressFinalize(this);
        }

        // Can be explicitly called by object users or the garbage
        // collector.
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag ensures the worker is stopped only once, whether from Dispose or
            // from the finalizer.
            if (!this.disposed)
            {
                // Stop  PTZ command executing thread.
                KillPTZCommandThread();
                disposed = true;
            }
        }

        /// <summary>
        /// Finalization also stops the worker thread, through Dispose(false).
        /// </summary>
        ~PTZ()
        {
            Dispose(false);
        }
        #endregion

        /// <summary>
        /// Read by the worker thread and written by callers and KillPTZCommandThread; false ends
        /// the worker loop.
        /// </summary>
        protected bool isRunning;

        bool disposed = false;
    }

}
