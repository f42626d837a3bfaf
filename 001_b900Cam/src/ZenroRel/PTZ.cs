/*
 * Controls pan, tilt, zoom, focus, brush and lamp on a camera through HTTP CGI requests. Movement,
 * zoom, focus, brush and lamp calls only build a PTZCommandDescription, enqueue it under a lock
 * and release a semaphore. A background thread started in the constructor waits on that semaphore,
 * keeps at least MinCommandTime milliseconds between sends, drops stale non-stop commands and
 * sends the rest. Speed changes and preset calls skip the queue and are sent at once on the
 * caller's thread. Dispose clears isRunning and wakes the worker so it can exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;
using VideoSource;
using System.Net;
using Peldatro.WebSourceView;
using Peldatro.ApplicationEnviroment;
using Peldatro.BSeries.CamSettings;


namespace b900Cam.ZenroRel
{
    /// <summary>
    /// One queued request: the query string for ptz_cgi, the moment it was created, its kind, and
    /// the camera whose connection settings carry it. The worker uses the time and the kind to
    /// decide whether it is still worth sending.
    /// </summary>
    class PTZCommandDescription
    {
        private string command = "";
        public string Command 
        {
            get { return command; }
            set { command = value; }
        }

        private DateTime commandTime;
        public DateTime CommandTime
        {
            get { return commandTime; }
            set { commandTime = value; }
        }

        private PTZCommandType type = PTZCommandType.None;
       
        public PTZCommandType Type
        {
            get { return type; }
            set { type = value; }
        }

        private Peldatro.Camera.IAMCamera device;
        public Peldatro.Camera.IAMCamera Device
        {
            get { return device; }
            set { device = value; }
        }
    }

    public class PTZ : Peldatro.Camera.IAMPTZ, IDisposable
    {
        #region Структура PTZ
        /// <summary>
        /// Reads the current speeds from the settings response. The number after HSpeed= lands in
        /// group titlSpeed and the number after VSpeed= in group panSpeed. The constructor then
        /// stores HSpeed in the panSpeed field and VSpeed in the tiltSpeed field. A match needs
        /// some text both before HSpeed and after the VSpeed digits.
        /// </summary>
        private static Regex speedTemplate = new Regex(@"^(([\S\s])+)HSpeed=(?<titlSpeed>(\d+))\sVSpeed=(?<panSpeed>(\d+))([\S\s])+", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        public delegate void GoPresetHandler(object sender, int presetNum);
        private GoPresetHandler goPresetHandler_;
        /// <summary>
        /// Add and remove swap the delegate with Interlocked.CompareExchange. They retry when
        /// another thread changed the field between the read and the swap, so concurrent
        /// subscriptions are not lost and no lock is taken.
        /// </summary>
        public event GoPresetHandler goPresetHandler
        {
            add
            {
                GoPresetHandler initialValue = goPresetHandler_;
                GoPresetHandler comparand;
                do
                {
                    comparand = initialValue;
                    GoPresetHandler newValue = (GoPresetHandler)Delegate.Combine(comparand, value);
                    initialValue = Interlocked.CompareExchange(ref goPresetHandler_, newValue, comparand);
                }
                while (initialValue != comparand);
            }
            remove
            {
                GoPresetHandler initialValue = goPresetHandler_;
                GoPresetHandler comparand;
                do
                {
                    comparand = initialValue;
                    GoPresetHandler newValue = (GoPresetHandler)Delegate.Remove(comparand, value);
                    initialValue = Interlocked.CompareExchange(ref goPresetHandler_, newValue, comparand);
                }
                while (initialValue != comparand);
            }
        }
        #endregion

        #region .:Параметры скоростей:.
        /// <summary>
        /// Raw speeds in device units, from 0 to MaxSpeed. The public properties expose them as
        /// percentages.
        /// </summary>
        private int panSpeed;
        private int tiltSpeed;

        /// <summary>
        /// The setter scales by MaxSpeed/100 and the getter reverses that scaling: with MaxSpeed 64,
        /// setting 50 stores 32 and reading gives 50.
        /// </summary>
        public int TiltSpeed
        {
            // Ceiling makes up for the truncation in the setter. Setting 33 stores 21 (33*64/100 =
            // 21.12), and reading gives Ceiling(32.81) = 33.
            get { return (int)Math.Ceiling(tiltSpeed * 100.00 / MaxSpeed); }
            private set { tiltSpeed = (int)(value * MaxSpeed / 100.00); }
        }

        public int PanSpeed
        {
            get { return (int)Math.Ceiling(panSpeed * 100.00 / MaxSpeed); }
            private set { panSpeed = (int)(value * MaxSpeed / 100.00); }
        }

        public int MinSpeed {get; private set;}
        public int MaxSpeed { get; private set; }
        #endregion

        #region Настройки минимального времени, которое должно пройти между отправкой команд ptz устройству
        /// <summary>
        /// Минимальное значение интервала между отправкой подряд двух команд
        /// </summary>
        public static readonly ushort MinCommandTime_MinValue = 100; //мсек
        /// <summary>
        /// Максимальное значение интервала между отправкой подряд двух команд
        /// </summary>
        public static readonly ushort MinCommandTime_MaxValue = 700; //мсек
        /// <summary>
        /// Выравнивает переданное значение интервала между отправкой подряд двух команд
        /// </summary>
        /// <param name="minCommandTime">Время, наименьшее между двумя отпраленными подряд командами</param>
        /// <returns>Выровненное значение</returns>
        private static ushort AlignMinCommandTime(ushort minCommandTime)
        {
            // Clamps into the 100–700 ms window: 50 becomes 100, 900 becomes 700, and 300 stays
            // 300.
            if (minCommandTime < MinCommandTime_MinValue)
                return MinCommandTime_MinValue;
            if (minCommandTime > MinCommandTime_MaxValue)
                return MinCommandTime_MaxValue;
            return minCommandTime;
        }
        /// <summary>
        /// Значение по умолчанию
        /// </summary>
        public static readonly ushort MinCommandTime_DefaultValue = PTZ.AlignMinCommandTime(MinCommandTime_MinValue);
        private ushort _MinCommandTime = PTZ.AlignMinCommandTime(MinCommandTime_DefaultValue);
        /// <summary>
        /// Минимальное время, которое должно пройти между двумя командами (в мсек).
        /// (При присвоении этому свойству непопадающего между MinCommandTime_MinValue и MinCommandTime_MaxValue значения,
        /// оно получит ближайшее допустимое значение)
        /// </summary>
        public ushort MinCommandTime
        {
            get { return _MinCommandTime; }
            set { _MinCommandTime = PTZ.AlignMinCommandTime(value); }
        }
        #endregion

        /// <summary>
        /// Количество неотправленных команд, спустя которое команда считается устаревшей, и недостойной для исполнения
        /// </summary>
        private int commandTimeLife = 3;

        /// <summary>
        /// Очереди развертывающихся в данный момент ptz команд
        /// </summary>
        private Queue<PTZCommandDescription> ptzCommands = new Queue<PTZCommandDescription>();
        /// <summary>
        /// Set by CreatePTZExecuteCommandThread and set back to null by KillPTZCommandThread.
        /// </summary>
        private Thread ptzCommandThread;

        /// <summary>
        /// Its count tracks the queue: every enqueue is followed by one Release, and the worker
        /// takes one item per WaitOne. KillPTZCommandThread adds one extra Release with no item to
        /// wake the worker. More than 5000 pending releases make Release throw
        /// SemaphoreFullException in the calling method.
        /// </summary>
        private Semaphore sendCommandSemaphore = new Semaphore(0, 5000);


        public PTZ(Peldatro.Camera.IAMCamera device, CameraResponse ptzParams)
        {
            // Must be assigned first, because the worker thread's name and every command built
            // later read its connection string.
            this.device = device;
            if (ptzParams != null)
            {
                if (!String.IsNullOrEmpty(ptzParams.BodyLinesStr))
                {
                    Match match = speedTemplate.Match(ptzParams.BodyLinesStr);
                    if (match != Match.Empty)
                    {
                        // The parsed values go straight into the raw fields, skipping the
                        // percentage scaling of the setters. Those setters could not work here
                        // anyway, since MaxSpeed is still 0 until the lines below.
                        this.panSpeed = Convert.ToInt32(match.Groups["titlSpeed"].Value);
                        this.tiltSpeed = Convert.ToInt32(match.Groups["panSpeed"].Value);
                    }
                }
            }
            MaxSpeed = 64;
            MinSpeed = 1;
            // The worker thread is started last, once device and MaxSpeed are set.
            CreatePTZExecuteCommandThread();
        }

        #region .:Перемещение:.
        public HHERR_CODE Up(int speed)
        {
            // Speeds are compared as percentages. Only a changed speed triggers SetSpeed, which
            // runs synchronously before the move is queued and keeps the current pan speed.
            if (speed != TiltSpeed)
                SetSpeed(speed, PanSpeed);

            PTZCommandDescription ptzCmd = CreatePTZCommand(String.Format("action=Up&channel={0}&user={1}&pwd={2}",
                device.conString.channel, device.conString.login, device.conString.password), PTZCommandType.StartMoveCommand);
            // The lock guards the queue against the worker's Dequeue. Enqueuing before Release
            // keeps the worker from waking to an empty queue, where Dequeue would throw and the
            // permit would be used up.
            lock (ptzCommands)
                ptzCommands.Enqueue(ptzCmd);
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_CODE_OK;
        }
        public HHERR_CODE Down(int speed)
        {
            if (speed != TiltSpeed)
                SetSpeed(speed, PanSpeed);

            PTZCommandDescription ptzCmd = CreatePTZCommand(String.Format("action=Down&channel={0}&user={1}&pwd={2}",
                device.conString.channel, device.conString.login, device.conString.password), PTZCommandType.StartMoveCommand);
            lock (ptzCommands)
                ptzCommands.Enqueue(ptzCmd);
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_CODE_OK;
        }
        public HHERR_CODE Left(int speed)
        {
            // Pan moves compare against PanSpeed and keep the current tilt speed.
            if (speed != PanSpeed)
                SetSpeed(TiltSpeed, speed);

            PTZCommandDescription ptzCmd = CreatePTZCommand(String.Format("action=Left&channel={0}&user={1}&pwd={2}",
                device.conString.channel, device.conString.login, device.conString.password), PTZCommandType.StartMoveCommand);
            lock (ptzCommands)
                ptzCommands.Enqueue(ptzCmd);
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_CODE_OK;
        }
        public HHERR_CODE Right(int speed)
        {
            if (speed != PanSpeed)
                SetSpeed(TiltSpeed, speed);

            PTZCommandDescription ptzCmd = CreatePTZCommand(String.Format("action=Right&channel={0}&user={1}&pwd={2}",
                device.conString.channel, device.conString.login, device.conString.password), PTZCommandType.StartMoveCommand);
            lock (ptzCommands)
                ptzCommands.Enqueue(ptzCmd);
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_CODE_OK;
        }
        #endregion

        #region .:Остановка перемещения:.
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
        public HHERR_CODE Stop()
        {
            // Every Stop* call for movement, zoom and focus sends this same AutoOff command.
            // StopMoveCommand is the one type the worker still sends after it passes the age
            // limit.
            PTZCommandDescription ptzCmd = CreatePTZCommand(String.Format("action=AutoOff&channel={0}&user={1}&pwd={2}",
                device.conString.channel, device.conString.login, device.conString.password), PTZCommandType.StopMoveCommand);
            lock (ptzCommands)
                ptzCommands.Enqueue(ptzCmd);
            sendCommandSemaphore.Release();
            // Zeroing the raw speeds makes PanSpeed and TiltSpeed read 0, so the next move with
            // any non-zero speed calls SetSpeed again.
            this.panSpeed = this.tiltSpeed = 0;
            return HHERR_CODE.HHERR_CODE_OK;
        }
        #endregion

        #region .:Оптические приборы:.
        public HHERR_CODE ZoomPlus()
        {
            PTZCommandDescription ptzCmd = CreatePTZCommand(String.Format("action=ZoomAdd&channel={0}&user={1}&pwd={2}",
                device.conString.channel, device.conString.login, device.conString.password), PTZCommandType.ZoomFocusCommand);
            lock (ptzCommands)
                ptzCommands.Enqueue(ptzCmd);
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_CODE_OK;
        }
        public HHERR_CODE ZoomMinus()
        {
            PTZCommandDescription ptzCmd = CreatePTZCommand(String.Format("action=ZoomSub&channel={0}&user={1}&pwd={2}",
                device.conString.channel, device.conString.login, device.conString.password), PTZCommandType.ZoomFocusCommand);
            lock (ptzCommands)
                ptzCommands.Enqueue(ptzCmd);
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_CODE_OK;
        }
        /// <summary>
        /// Iris control sends nothing and only reports success; StopIris* and AutoFocus do the
        /// same.
        /// </summary>
        public HHERR_CODE IrisPlus()
        {
            return HHERR_CODE.HHERR_CODE_OK;
        }
        public HHERR_CODE IrisMinus()
        {
            return HHERR_CODE.HHERR_CODE_OK;
        }
        public HHERR_CODE FocusPlus()
        {
            PTZCommandDescription ptzCmd = CreatePTZCommand(String.Format("action=FocusAdd&channel={0}&user={1}&pwd={2}",
                device.conString.channel, device.conString.login, device.conString.password), PTZCommandType.ZoomFocusCommand);
            lock (ptzCommands)
                ptzCommands.Enqueue(ptzCmd);
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_CODE_OK;
        }
        public HHERR_CODE FocusMinus()
        {
            PTZCommandDescription ptzCmd = CreatePTZCommand(String.Format("action=FocusSub&channel={0}&user={1}&pwd={2}",
                device.conString.channel, device.conString.login, device.conString.password), PTZCommandType.ZoomFocusCommand);
            lock (ptzCommands)
                ptzCommands.Enqueue(ptzCmd);
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_CODE_OK;
        }
        #endregion

        #region .:Остановка приборов:.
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
            return HHERR_CODE.HHERR_CODE_OK;
        }
        public HHERR_CODE StopIrisMinus()
        {
            return HHERR_CODE.HHERR_CODE_OK;
        }
        public HHERR_CODE StopFocusPlus()
        {
            return Stop();
        }
        public HHERR_CODE StopFocusMinus()
        {
            return Stop();
        }
        #endregion

        #region .:Автоматическая фокусировка:.

        public HHERR_CODE AutoFocus()
        {
            return HHERR_CODE.HHERR_CODE_OK;
        }
        #endregion

        #region .:Пресеты:.
        public HHERR_CODE FixedPreset(int id)
        {
            // Preset requests go to domecontrol_cgi synchronously, outside the queue and its
            // throttling. The id fills both the title and the number, so id 3 sends
            // Title=preset3&PresetNum=3.
            return ExecutePresetRequery(device.conString, device.NetworkTimeouts, String.Format("action=PresetSet&user={0}&pwd={1}&channel={2}&Title=preset{3}&PresetNum={3}",
                device.conString.login, device.conString.password, device.conString.channel, id));
        }
        public HHERR_CODE RemovePreset(int id)
        {
            return ExecutePresetRequery(device.conString, device.NetworkTimeouts, String.Format("action=PresetClear&user={0}&pwd={1}&channel={2}&Title=preset{3}&PresetNum={3}",
                device.conString.login, device.conString.password, device.conString.channel, id));
        }
        public HHERR_CODE GoToPreset(int id)
        {
            HHERR_CODE resultCode = ExecutePresetRequery(device.conString, device.NetworkTimeouts, String.Format("action=PresetCall&user={0}&pwd={1}&channel={2}&Title=preset{3}&PresetNum={3}",
                device.conString.login, device.conString.password, device.conString.channel, id));
            // Subscribers are notified only after the request succeeded. The call happens on the
            // caller's thread and passes the preset id.
            if (resultCode == HHERR_CODE.HHERR_CODE_OK && goPresetHandler_ != null)
                goPresetHandler_(this, id);
            return resultCode;
        }
        #endregion

        #region .:Освещение:.
        public HHERR_CODE BrushOn()
        {
            PTZCommandDescription ptzCmd = CreatePTZCommand(String.Format("action=BrushOn&channel={0}&user={1}&pwd={2}",
                device.conString.channel, device.conString.login, device.conString.password), PTZCommandType.BrushCommand);
            lock (ptzCommands)
                ptzCommands.Enqueue(ptzCmd);
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_CODE_OK;
        }
        public HHERR_CODE BrushOff()
        {
            PTZCommandDescription ptzCmd = CreatePTZCommand(String.Format("action=BrushOff&channel={0}&user={1}&pwd={2}",
                device.conString.channel, device.conString.login, device.conString.password), PTZCommandType.BrushCommand);
            lock (ptzCommands)
                ptzCommands.Enqueue(ptzCmd);
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_CODE_OK;
        }
        public HHERR_CODE LampOn()
        {
            PTZCommandDescription ptzCmd = CreatePTZCommand(String.Format("action=LampOn&channel={0}&user={1}&pwd={2}",
                device.conString.channel, device.conString.login, device.conString.password), PTZCommandType.LampCommand);
            lock (ptzCommands)
                ptzCommands.Enqueue(ptzCmd);
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_CODE_OK;
        }
        public HHERR_CODE LampOff()
        {
            PTZCommandDescription ptzCmd = CreatePTZCommand(String.Format("action=LampOff&channel={0}&user={1}&pwd={2}",
                device.conString.channel, device.conString.login, device.conString.password), PTZCommandType.LampCommand);
            lock (ptzCommands)
                ptzCommands.Enqueue(ptzCmd);
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_CODE_OK;
        }
        #endregion

        #region .:Настройка PTZ:.
        public HHERR_CODE SetSpeed(int tiltSpeed, int panSpeed)
        {
            HHERR_CODE returnCode = HHERR_CODE.HHERR_CODE_OK;

            try
            {
                // The parameters hide the fields of the same names. The percentages are stored
                // through the scaling setters first.
                this.TiltSpeed = tiltSpeed;
                this.PanSpeed = panSpeed;
                ScaleValue panV = new ScaleValue(0, 100, 1, 40);
                ScaleValue tiltV = new ScaleValue(0, 100, 1, 20);
                // The locals are then converted by ScaleValue objects built with bounds 0–100 and
                // 1–40 for pan and 0–100 and 1–20 for tilt. Pan is sent as HSpeed and tilt as
                // VSpeed, the same pairing the constructor parses.
                panSpeed = panV.Scale(panSpeed);
                tiltSpeed = tiltV.Scale(tiltSpeed);
                Console.WriteLine(String.Format("p{0}:t{1}",panSpeed, tiltSpeed));
                // Сформируем запрос для установки скорости PTZ-камеры
                HttpSource.SendRequestOverSocket("http://" + device.conString.HttpHost +
                    String.Format("/cgi-bin/ptzsetting_cgi?action=set&user={0}&pwd={1}&HSpeed={2}&VSpeed={3}&channel={4}", device.conString.login, device.conString.password, panSpeed, tiltSpeed, device.conString.channel),
                    device.conString,
                    device.NetworkTimeouts,
                    false
                    );
            }
            catch (System.Threading.ThreadAbortException) { }
            catch (System.Exception)
            {
                // Any send failure reports CONNECTION_LOST, yet the percentages above are already
                // stored. A ThreadAbortException is caught and the method returns OK.
                returnCode = HHERR_CODE.HHERR_CODE_CONNECTION_LOST;
            }

            return returnCode;
        }
        #endregion

        #region .:Рабочие методы:.

        /// <summary>
        /// Создание потока исполнения команд
        /// </summary>
        private void CreatePTZExecuteCommandThread()
        {
            // Set before Start, so the worker's loop does not find it false and exit at once.
            isRunning = true;

            this.ptzCommandThread = new Thread(new ThreadStart(ExecutePTZCommand));
            // The name includes host and channel, which tells each camera's worker apart. As a
            // background thread it does not keep the process alive.
            this.ptzCommandThread.Name = String.Format("{0} - {1}({2})", this.GetType().Name, device.conString.Host, device.conString.channel);
            this.ptzCommandThread.CurrentCulture = this.ptzCommandThread.CurrentUICulture = ApplicationEnviroment.AppCulture;
            this.ptzCommandThread.IsBackground = true;
            this.ptzCommandThread.Start();
        }
               
        /// <summary>
        /// Принудительное завершение потока исполнения ptz команд
        /// </summary>
        private void KillPTZCommandThread()
        {
            // Clearing the flag and then releasing one permit wakes a worker blocked in WaitOne,
            // so it sees the flag and returns. It gets MinCommandTime milliseconds to finish
            // before it is aborted.
            isRunning = false;
            sendCommandSemaphore.Release();
            if (this.ptzCommandThread != null && this.ptzCommandThread.ThreadState != ThreadState.Unstarted && !this.ptzCommandThread.Join(MinCommandTime))
                this.ptzCommandThread.Abort();
            this.ptzCommandThread = null;
        }
        /// <summary>
        /// Метод исполнения команд ptz девайсу, в том числе - предварительная фильтрация устаревших
        /// </summary>
        private void ExecutePTZCommand()
        {
            try
            {
                // MinValue lets the first command go out without a throttling delay.
                DateTime prevCommandTime = DateTime.MinValue;
                PTZCommandDescription selectedCommand = null;

                while (isRunning)
                {
                    try
                    {
                        sendCommandSemaphore.WaitOne();
                        // The flag is checked again after each wait, so a command taken during
                        // shutdown is not sent.
                        if (!isRunning)
                            return;
                        lock (ptzCommands)
                        {
                            selectedCommand = ptzCommands.Dequeue();
                        }
                        if (!isRunning)
                            return;
                        if (selectedCommand != null)
                        {
                            //Пропуск команд, которые не успели выполниться за временной интервал
                            TimeSpan prevTimeOfExecute = DateTime.Now - prevCommandTime;
                            // Keeps sends at least MinCommandTime apart. With 100 ms and the last
                            // send 40 ms ago, the worker sleeps 60 ms.
                            if (prevTimeOfExecute.TotalMilliseconds < MinCommandTime)
                                Thread.Sleep((int)(MinCommandTime - prevTimeOfExecute.TotalMilliseconds));
                            if (!isRunning)
                                return;

                            // A command older than commandTimeLife seconds (3000 ms) is dropped
                            // unless it is a stop command. Age counts from creation, so time in
                            // the queue and in throttling sleeps is included. prevCommandTime
                            // moves only on a real send, so dropped commands add no delay.
                            if (!((DateTime.Now - selectedCommand.CommandTime).TotalMilliseconds > commandTimeLife * 1000
                                && selectedCommand.Type != PTZCommandType.StopMoveCommand))
                            {
                                // The result code is ignored. A failed send does not end the loop,
                                // and any exception is caught by the inner catch, so the next
                                // command is still handled.
                                ExecutePtzRequery(
                                    selectedCommand.Device.conString,
                                     selectedCommand.Device.NetworkTimeouts, selectedCommand.Command);
                                prevCommandTime = DateTime.Now;
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }
        /// <summary>
        /// Генерация объекта "ptz команда", предназначенного для последующего выполнения
        /// </summary>
        /// <param name="commandStr">Строка, содержащая наименование ptz команды</param>
        /// <param name="type">Тип команды</param>
        private PTZCommandDescription CreatePTZCommand(string commandStr, PTZCommandType type)
        {
            // CommandTime is stamped here on the caller's thread. The worker's age check measures
            // from this moment.
            return new PTZCommandDescription
            {
                Type = type,
                CommandTime = DateTime.Now,
                Command = commandStr,
                Device = device
            };
        }
        /// <summary>
        /// Отсылка запроса к устройству (выполнение ptz команды)
        /// </summary>
        private HHERR_CODE ExecutePtzRequery(ConString connectionString, IRequestTimeout requestTimeout, string requestText)
        {
            HHERR_CODE returnCode = HHERR_CODE.HHERR_CODE_OK;
            try
            {
                // Movement, zoom, focus, brush and lamp queries all go to ptz_cgi. Any exception
                // becomes CONNECTION_LOST.
                HttpSource.SendRequestOverSocket("http://" + connectionString.HttpHost + "/cgi-bin/ptz_cgi?" + requestText,
                    connectionString,
                    requestTimeout,
                    false);
            }
            catch (System.Exception) { returnCode = HHERR_CODE.HHERR_CODE_CONNECTION_LOST; }

            return returnCode;
        }

        #region ... пресеты

        private HHERR_CODE ExecutePresetRequery(ConString connectionString, IRequestTimeout requestTimeout, string requestText)
        {
            HHERR_CODE returnCode = HHERR_CODE.HHERR_CODE_OK;
            HttpWebRequest request = null;
            try
            {
                // The response is requested but its body is not read. The request is aborted in
                // finally whether or not GetResponse succeeded, and a ThreadAbortException leaves
                // the result as OK.
                request = HttpSource.GetWebRequest("http://" + connectionString.HttpHost + "/cgi-bin/domecontrol_cgi?" + requestText, connectionString, requestTimeout, true, true);

                request.GetResponse();
            }
            catch (System.Threading.ThreadAbortException) { }
            catch (System.Exception)
            {
                returnCode = HHERR_CODE.HHERR_CODE_CONNECTION_LOST;
            }
            finally
            {
                if (request != null)
                    request.Abort();
            }
                       
            return returnCode;
        }
        #endregion

        #endregion

        #region Реализация интерфейса IDisposable

        private bool disposed = false;
        protected bool isRunning;
        /// <summary>
        /// Assigned once in the constructor and used for every queued command and preset request.
        /// </summary>
        private readonly Peldatro.Camera.IAMCamera device;

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return at once. The worker is stopped the same way whether the call
            // comes from Dispose or from the finalizer.
            if (disposed)
                return;

            this.KillPTZCommandThread();

            disposed = true;
        }

        ~PTZ()
        {
            Dispose(disposing: false);
        }
        # endregion
    }
}
