/*
 * Drives a network camera's pan, tilt, zoom and focus through HTTP GET requests and manages its
 * stored presets. Movement calls do not contact the camera themselves. Each one builds a command
 * description, prunes the pending list under a lock so that only the latest motion of a kind
 * survives, appends the new command and releases a semaphore. A background thread started by the
 * constructors waits on that semaphore, drains the whole pending list in order and sends each
 * command, keeping at least MinCommandTime milliseconds between requests. Preset calls skip the
 * queue and send their request at once on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using VideoSource;
using Peldatro.Camera;
using Peldatro.WebSourceView;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// Which axes the camera supports is fixed at construction. The pending list, the semaphore and
    /// the worker thread are shared between the calling threads and the one sender thread, and
    /// every access to ptzCommands is made under lock on the list itself.
    /// </summary>
    public class PTZ : IAMBDPTZ, Peldatro.Camera.IAMPTZ, IDisposable
    {
        /// <summary>
        /// Минимальное время между испольнениями команд. Команды, подаваемые реже, чем это значение, выполняются сразу.
        /// </summary>
        /// <remarks>
        /// Это сделано для камеры 3570DVZ версии 3.1.3R.ML.v3 где команда FocusPlus выполняется почему-то за 250мс.
        /// </remarks>
        private ushort _MinCommandTime = AlignMinCommandTime(MinCommandTime_DefaultValue);
        /// <summary>
        /// These three static fields are initialized in textual order. DefaultValue calls
        /// AlignMinCommandTime, which reads MinValue and MaxValue, so both must stay declared above
        /// it or they would still be zero when the default is clamped.
        /// </summary>
        public static readonly ushort MinCommandTime_MinValue = 250;
        public static readonly ushort MinCommandTime_MaxValue = 700;
        /// <summary>
        /// With the current bounds this clamps 250 into 250..700, so the default equals the
        /// minimum, 250 ms.
        /// </summary>
        public static readonly ushort MinCommandTime_DefaultValue = AlignMinCommandTime(MinCommandTime_MinValue);

        /// <summary>
        /// Camera model strings that use the separate motor script for zoom and focus requests and
        /// a different autofocus request. Matching is exact and case-sensitive through Contains.
        /// </summary>
        private static string[] newFocusZoomRequestModels = new string[]
        {"BD3570DRZ", "BD3570DVZ", "BD3570RVZ", "BD4330RVZH", "BD2570DVZ", "BD2570RVZ", "BD3670M", "BD4690RVZ", "BD3730M", "BD4680DRZ", "BD4680RVZ", "BD4680DVZ", "BD4680DRV", "BD4680RV"};

        /// <summary>
        /// Preset names are built as this prefix followed by the slot number, so slot 3 is named
        /// Preset_3.
        /// </summary>
        private const string presetNamePrefix = "Preset_";

        private readonly bool isDebug;

        /// <summary>
        /// Камера, на которой работает данное устройство управления.
        /// </summary>
        protected readonly IAMCamera device;

        /// <summary>
        /// Milliseconds the sender thread sleeps after a failed stop request before sending a
        /// second pan/tilt stop.
        /// </summary>
        uint errorCommandTimeout = 10000;

        /// <summary>
        /// Список отправленных, но пока не выполненных команд pan/tilt/zoom/focus
        /// </summary>
        List<PTZCommandDescription> ptzCommands = new List<PTZCommandDescription>();
        Thread ptzCommandThread;
        /// <summary>
        /// Starts at zero, so the worker blocks until the first command is queued. It is released
        /// once per queued command. The worker empties the whole list on one wake-up, so the later
        /// wake-ups it still receives find an empty list and send nothing.
        /// </summary>
        Semaphore sendCommandSemaphore = new Semaphore(0, 5000);

        /// <summary>
        /// Поддерживается ли поворот камеры по горизонтали или нет...
        /// </summary>
        protected bool _isPanSupported,
            /// <summary>
            /// Поддерживается ли поворот камеры по вертикали или нет
            /// </summary>
                        _isTiltSupported,
            /// <summary>
            /// Поддерживается ли изменение фокусного расстояния или нет
            /// </summary>
                        _isZoomSupported;
        /// <summary>
        /// Поддерживается ли функция фокусировки или нет
        /// </summary>
        private bool _isFocusSupported;

        /// <summary>
        /// Конструктор объекта, управляющего системой поворотов камеры по 3м осям и присарядок (фокус/зум))
        /// </summary>
        /// <param name="device">объект, представляющий камеру, к которой приписано данное устройство</param>
        /// <param name="ptzParams">
        /// Ответ камеры, в котором лежит информация о доступных устройствах управления.
        /// URL по которому данная информация поступает в формате ответа от камеры:
        /// camera_address:camera_port/cgi-bin/com/ptz.cgi?getserverpresets
        /// Тэг в котором лежит информация о доступных поворотах камеры:"root.properties.ptz"
        /// </param>
        /// <param name="isBrushSupported">
        /// Поддерживается ли управление стеклоочистителем по данной камере. Для камеры BD3570DVZ - поддерживается
        /// </param>
        /// <param name="isLampSupported">
        /// Поддерживается ли управление доп. подсветкой по данной камере. Для камеры BD3570DVZ - не выставляется
        /// </param>
        public PTZ(IAMCamera device, Peldatro.WebSourceView.CameraResponse ptzParams, bool isBrushSupported = false, bool isLampSupported = false)
        {
            this.device = device;
            this.isBrushSupported = isBrushSupported;
            this.isLampSupported = isLampSupported;

            //информация о доступных устройствах управления
            string param = ptzParams.BodyLines.ContainsKey("root.properties.ptz") ? (string)ptzParams.BodyLines["root.properties.ptz"] : "";

            if (IsPTZSupported(param))
            {
                // Prepending a slash lets the first token match the same "/X" pattern as later
                // ones. For example "P/T/Z" becomes "/P/T/Z", which yields pan, tilt and zoom.
                param = "/" + param;

                _isPanSupported = (param.IndexOf("/P") > -1);
                _isTiltSupported = (param.IndexOf("/T") > -1);
                _isZoomSupported = (param.IndexOf("/Z") > -1);
                // Focus is reported as supported whenever zoom is, even if the string has no F
                // token.
                _isFocusSupported = (param.IndexOf("/F") > -1) || (param.IndexOf("/Z") > -1);

                // The worker is started only on this path. A camera without PTZ gets no thread,
                // and with all flags false no command is ever queued for it.
                CreatePTZExecuteCommandThread();
            }
        }

        /// <summary>
        /// Sets the capabilities directly instead of parsing a camera response, and always starts
        /// the sender thread.
        /// </summary>
        public PTZ(IAMCamera device, bool isPanSupported, bool isTiltSupported, bool isZoomSupported, bool isFocusSupported, bool isBrushSupported = false, bool isLampSupported = false)
        {
            this.device = device;
            this.isBrushSupported = isBrushSupported;
            this.isLampSupported = isLampSupported;

            _isPanSupported = isPanSupported;
            _isTiltSupported = isTiltSupported;
            _isZoomSupported = isZoomSupported;
            _isFocusSupported = isFocusSupported;

            CreatePTZExecuteCommandThread();
        }

        /// <summary>
        /// Минимальное время между испольнениями команд. Команды, подаваемые реже, чем это значение, выполняются сразу.
        /// </summary>
        /// <remarks>
        /// Это сделано для камеры 3570DVZ версии 3.1.3R.ML.v3 где команда FocusPlus выполняется почему-то за 250мс.
        /// </remarks>
        public ushort MinCommandTime
        {
            get { return this._MinCommandTime; }
            // Every assignment is clamped, so setting 100 stores 250 and setting 1000 stores 700.
            // The worker reads the property afresh for each command, so a change takes effect on
            // the next send.
            set { this._MinCommandTime = AlignMinCommandTime(value); }
        }

        /// <summary>Возвращает в пределах доступного диапазона значений</summary>
        /// <param name="minCommandTime">Целевое значение</param>
        /// <returns>Отрезок зажатый между <see cref="MinCommandTime_MinValue"/> и <see cref="MinCommandTime_MaxValue"/>.</returns>
        private static ushort AlignMinCommandTime(ushort minCommandTime)
        {
            // Used both for the static default and for the property setter, so every stored value
            // lies in 250..700.
            if (minCommandTime < MinCommandTime_MinValue) return MinCommandTime_MinValue;
            if (minCommandTime > MinCommandTime_MaxValue) return MinCommandTime_MaxValue;
            return minCommandTime;
        }

        /// <summary>
        /// начало наклона камеры вверх
        /// </summary>
        /// <param name="speed">скорость наклона, 0..30 (пока (20.11.2009))</param>
        /// <returns></returns>
        public virtual HHERR_CODE Up(int speed)
        {
            HHERR_CODE ret = HHERR_CODE.HHERR_NOERROR;

            // tiltSpeed holds the signed speed last requested. A repeated Up with the same speed,
            // for example key auto-repeat, queues nothing. Up(0) while already stopped is also
            // ignored.
            if (_isTiltSupported && speed != tiltSpeed)
            {
                // The request takes pan first and tilt second, so Up(5) sends
                // "continuouspantiltmove=0,5".
                PTZCommandDescription up = CreatePTZCommand("continuouspantiltmove=0," + speed.ToString(), PTZCommandType.StartMoveCommand);
                lock (ptzCommands)
                {
                    // Any queued pan/tilt start or stop, zoom start or focus start that has not
                    // been sent yet is dropped. Only the newest motion is sent, and a stale stop
                    // cannot cancel it.
                    ptzCommands.RemoveAll(c =>
                        c.Type == PTZCommandType.StartMoveCommand ||
                        c.Type == PTZCommandType.StopMoveCommand ||
                        c.Type == PTZCommandType.ZoomStartCommand ||
                        c.Type == PTZCommandType.FocusStartCommand
                        );
                    ptzCommands.Add(up);
                }
                // Released after the lock is left, so the worker never wakes up only to block on
                // the list.
                sendCommandSemaphore.Release();

                tiltSpeed = speed;
            }

            return ret;
        }

        /// <summary>
        /// начало наклона камеры вниз
        /// </summary>
        /// <param name="speed">Скорость наклона (0..30)</param>
        /// <returns></returns>
        public virtual HHERR_CODE Down(int speed)
        {
            HHERR_CODE ret = HHERR_CODE.HHERR_NOERROR;

            // Downward motion is stored as a negative speed, so Down(5) after Up(5) is a real
            // change (-5 versus 5) and is queued.
            if (_isTiltSupported && -speed != tiltSpeed)
            {
                // Down(5) sends "continuouspantiltmove=0,-5". The minus sign is written into the
                // string, so a negative speed argument would produce a double sign.
                PTZCommandDescription down = CreatePTZCommand("continuouspantiltmove=0,-" + speed.ToString(), PTZCommandType.StartMoveCommand);
                lock (ptzCommands)
                {
                    ptzCommands.RemoveAll(c =>
                        c.Type == PTZCommandType.StartMoveCommand ||
                        c.Type == PTZCommandType.StopMoveCommand ||
                        c.Type == PTZCommandType.ZoomStartCommand ||
                        c.Type == PTZCommandType.FocusStartCommand
                        );
                    ptzCommands.Add(down);
                }
                sendCommandSemaphore.Release();

                tiltSpeed = -speed;
            }

            return ret;
        }

        /// <summary>
        /// начало поворота камеры влево
        /// </summary>
        /// <param name="speed">скорость поворота камеры(0..30) в ЧАСОАВОЙ стрелки</param>
        /// <returns></returns>
        public virtual HHERR_CODE Left(int speed)
        {
            HHERR_CODE ret = HHERR_CODE.HHERR_NOERROR;

            // Left is stored as negative pan speed. A call with the same speed as the current
            // leftward motion is skipped.
            if (_isPanSupported && panSpeed != -speed)
            {
                // Left(7) sends "continuouspantiltmove=-7,0": pan only, with tilt set to zero.
                PTZCommandDescription left = CreatePTZCommand("continuouspantiltmove=-" + speed.ToString() + ",0", PTZCommandType.StartMoveCommand);
                lock (ptzCommands)
                {
                    ptzCommands.RemoveAll(c =>
                        c.Type == PTZCommandType.StartMoveCommand ||
                        c.Type == PTZCommandType.StopMoveCommand ||
                        c.Type == PTZCommandType.ZoomStartCommand ||
                        c.Type == PTZCommandType.FocusStartCommand
                        );
                    ptzCommands.Add(left);
                }
                sendCommandSemaphore.Release();

                panSpeed = -speed;
            }

            return ret;
        }

        /// <summary>
        /// начало поворота камеры вправо
        /// </summary>
        /// <param name="speed">скорость поворота камеры(0..30) в ПРОТИВ часовой стрелки</param>
        /// <returns></returns>
        public virtual HHERR_CODE Right(int speed)
        {
            HHERR_CODE ret = HHERR_CODE.HHERR_NOERROR;

            // Rightward motion is positive pan speed. Only a changed speed queues a request.
            if (_isPanSupported && panSpeed != speed)
            {
                PTZCommandDescription right = CreatePTZCommand("continuouspantiltmove=" + speed.ToString() + ",0", PTZCommandType.StartMoveCommand);
                lock (ptzCommands)
                {
                    ptzCommands.RemoveAll(c =>
                        c.Type == PTZCommandType.StartMoveCommand ||
                        c.Type == PTZCommandType.StopMoveCommand ||
                        c.Type == PTZCommandType.ZoomStartCommand ||
                        c.Type == PTZCommandType.FocusStartCommand
                        );
                    ptzCommands.Add(right);
                }
                sendCommandSemaphore.Release();

                panSpeed = speed;
            }

            return ret;
        }

        /// <summary>
        /// окончание поворота камеры
        /// </summary>
        /// <returns></returns>
        public HHERR_CODE StopUp()
        {
            // Each directional stop delegates to Stop, which halts pan and tilt together. The axis
            // check only avoids queuing a stop for an axis the camera lacks.
            if (_isTiltSupported)
                return Stop();
            else
                return HHERR_CODE.HHERR_NOERROR;
        }

        /// <summary>
        /// окончание поворота камеры
        /// </summary>
        /// <returns></returns>
        public HHERR_CODE StopDown()
        {
            if (_isTiltSupported)
                return Stop();
            else
                return HHERR_CODE.HHERR_NOERROR;
        }

        /// <summary>
        /// окончание поворота камеры
        /// </summary>
        /// <returns></returns>
        public HHERR_CODE StopLeft()
        {
            if (_isPanSupported)
                return Stop();
            else
                return HHERR_CODE.HHERR_NOERROR;
        }

        /// <summary>
        /// окончание поворота камеры
        /// </summary>
        /// <returns></returns>
        public HHERR_CODE StopRight()
        {
            if (_isPanSupported)
                return Stop();
            else
                return HHERR_CODE.HHERR_NOERROR;
        }

        /// <summary>
        /// окончание поворота камеры(вверх,вниз,вправо,влево)
        /// </summary>
        /// <returns></returns>
        public HHERR_CODE Stop()
        {
            HHERR_CODE ret = HHERR_CODE.HHERR_NOERROR;

            // Runs if either axis exists, because the stop request zeroes both axes at once.
            if (_isPanSupported || _isTiltSupported)
            {
                PTZCommandDescription stop = CreatePTZCommand("continuouspantiltmove=0,0", PTZCommandType.StopMoveCommand);
                lock (ptzCommands)
                {
                    // The first pending start is kept so that a short press still moves the camera
                    // before it stops. For example, [StartA, Stop, StartB] becomes [StartA] after
                    // the removal, then [StartA, Stop] once the new stop is appended.
                    PTZCommandDescription firstMoveCommand = ptzCommands.FirstOrDefault(c => c.Type == PTZCommandType.StartMoveCommand);
                    ptzCommands.RemoveAll(c =>
                        c != firstMoveCommand &&
                       (c.Type == PTZCommandType.StartMoveCommand ||
                        c.Type == PTZCommandType.StopMoveCommand)
                        );
                    ptzCommands.Add(stop);
                }
                sendCommandSemaphore.Release();

                // Resetting both tracked speeds lets the next Up/Left/Right/Down with any speed be
                // queued again.
                panSpeed = tiltSpeed = 0;
            }

            return ret;
        }

        /// <summary>
        /// Инициализирует слот сохранённым текущим положением камеры
        /// </summary>
        /// <param name="id">идентификатор присетки (слота) сохраняемого положения камеры (0-9)</param>
        /// <returns></returns>
        public virtual HHERR_CODE FixedPreset(int id)
        {
            // For slot 3 this sends "setserverpresetname=3,Preset_3" to the preset configuration
            // script and blocks until the camera answers or the request fails.
            return ExecutePresetRequery(device.conString, string.Format("setserverpresetname={0},{1}{0}", id, presetNamePrefix));
        }

        /// <summary>
        /// Сбрасывает сохранённую присетку камеры
        /// </summary>
        /// <param name="id">идентификатор присетки (слота)</param>
        /// <returns></returns>
        public virtual HHERR_CODE RemovePreset(int id)
        {
            // Removes by name rather than by number: slot 3 sends
            // "removeserverpresetname=Preset_3".
            return ExecutePresetRequery(device.conString, string.Format("removeserverpresetname={1}{0}", id, presetNamePrefix));
        }

        /// <summary>
        /// Придвигает камеру к сохранённому положению
        /// </summary>
        /// <param name="id">идентификатор присетки (слота)</param>
        /// <returns></returns>
        public virtual HHERR_CODE GoToPreset(int id)
        {
            // Sent directly on the caller's thread through the ordinary control script. It neither
            // waits for nor removes commands queued for the worker, and it bypasses the
            // MinCommandTime spacing.
            return ExecutePtzRequery(device.conString, string.Format("gotoserverpresetno={0}", id));
        }

        /// <summary>
        /// Начинает запуск фокуса камеры вдаль
        /// </summary>
        /// <returns></returns>
        public virtual HHERR_CODE ZoomPlus()
        {
            HHERR_CODE result = HHERR_CODE.HHERR_NOERROR;
            if (_isZoomSupported)
            {
                // A fixed speed of 10 is used. Zoom direction comes only from the sign in the
                // string.
                PTZCommandDescription zoomPlus = CreatePTZCommand("continuouszoommove=10", PTZCommandType.ZoomStartCommand);
                lock (ptzCommands)
                {
                    //удаляем из очереди все идущие до этой команды движения.
                    ptzCommands.RemoveAll(c =>
						c.Type == PTZCommandType.ZoomStartCommand ||
						c.Type == PTZCommandType.ZoomStopCommand ||
						c.Type == PTZCommandType.StartMoveCommand ||
                        c.Type == PTZCommandType.StopMoveCommand ||
                        c.Type == PTZCommandType.FocusStartCommand
                        );

                    //добавляем текущую команду в очередь
                    ptzCommands.Add(zoomPlus);
                }
                sendCommandSemaphore.Release();
            }

            return result;
        }

        /// <summary>
        /// Начинает запуск фокуса камеры поблизости
        /// </summary>
        /// <returns></returns>
        public virtual HHERR_CODE ZoomMinus()
        {
            HHERR_CODE result = HHERR_CODE.HHERR_NOERROR;
            if (_isZoomSupported)
            {
                // Same as ZoomPlus with speed -10.
                PTZCommandDescription zoomMinus = CreatePTZCommand("continuouszoommove=-10", PTZCommandType.ZoomStartCommand);
                lock (ptzCommands)
                {
                    //удаляем из очереди все идущие до этой команды движения.
                    ptzCommands.RemoveAll(c =>
						c.Type == PTZCommandType.ZoomStartCommand ||
						c.Type == PTZCommandType.ZoomStopCommand ||
						c.Type == PTZCommandType.StartMoveCommand ||
                        c.Type == PTZCommandType.StopMoveCommand ||
                        c.Type == PTZCommandType.FocusStartCommand
                        );

                    //добавляем текущую команду в очередь
                    ptzCommands.Add(zoomMinus);
                }
                sendCommandSemaphore.Release();

            }
            return result;
        }

        /// <summary>
        /// Увеличение диафрагмы
        /// </summary>
        /// <returns></returns>
        public HHERR_CODE IrisPlus()
        {
            return HHERR_CODE.HHERR_NOERROR;
        }

        /// <summary>
        /// Уменьшение диафрагмы
        /// </summary>
        /// <returns></returns>
        public HHERR_CODE IrisMinus()
        {
            return HHERR_CODE.HHERR_NOERROR;
        }

        /// <summary>
        /// Фокус в плюс
        /// </summary>
        /// <returns></returns>
        public HHERR_CODE FocusPlus()
        {
            HHERR_CODE result = HHERR_CODE.HHERR_NOERROR;
            if (_isFocusSupported)
            {
                PTZCommandDescription autoFocusOffCommand = null;
                // After AutoFocus the camera is in automatic mode, so manual focus movement first
                // switches autofocus off. The flag is cleared here, so only the first manual step
                // after AutoFocus queues the switch.
                if (isAutoFocused)
                {
                    autoFocusOffCommand = CreatePTZCommand("autofocus=off", PTZCommandType.FocusStartCommand);
                    this.isAutoFocused = false;
                }

                PTZCommandDescription focusPlus = CreatePTZCommand("continuousfocusmove=10", PTZCommandType.FocusStartCommand);
                lock (ptzCommands)
                {
                    //удаляем из очереди все идущие до этой команды движения.
                    ptzCommands.RemoveAll(c =>
						c.Type == PTZCommandType.FocusStartCommand ||
						c.Type == PTZCommandType.FocusStopCommand ||
						c.Type == PTZCommandType.StartMoveCommand ||
                        c.Type == PTZCommandType.StopMoveCommand ||
                        c.Type == PTZCommandType.ZoomStartCommand);

                    // Appended before the focus move so that the camera leaves automatic mode
                    // before the manual move arrives.
                    if (autoFocusOffCommand != null)
                        //добавляем отключение автофокуса в очередь.
                        ptzCommands.Add(autoFocusOffCommand);

                    //добавляем текущую команду в очередь
                    ptzCommands.Add(focusPlus);
                }
                sendCommandSemaphore.Release();
            }

            return result;
        }

		/// <summary>
		/// Фокус в минус
		/// </summary>
		/// <returns></returns>
		public HHERR_CODE FocusMinus()
		{
			HHERR_CODE result = HHERR_CODE.HHERR_NOERROR;
			if (_isFocusSupported)
			{
                PTZCommandDescription autoFocusOffCommand = null;
				// Same pattern as FocusPlus: the first manual step after AutoFocus queues the
				// autofocus-off request ahead of the move.
				if (isAutoFocused)
				{
                    autoFocusOffCommand = CreatePTZCommand("autofocus=off", PTZCommandType.FocusStopCommand);
					this.isAutoFocused = false;
				}

				// The focus move direction comes from the sign, here -10.
				PTZCommandDescription focusMinus = CreatePTZCommand("continuousfocusmove=-10", PTZCommandType.FocusStartCommand);
				lock (ptzCommands)
				{
					//удаляем из очереди все идущие до этой команды движения.
					ptzCommands.RemoveAll(c =>
                        c.Type == PTZCommandType.FocusStartCommand ||
						c.Type == PTZCommandType.FocusStopCommand ||
						c.Type == PTZCommandType.StartMoveCommand ||
                        c.Type == PTZCommandType.StopMoveCommand ||
                        c.Type == PTZCommandType.ZoomStartCommand
						);

                    if (autoFocusOffCommand != null)
                        //добавляем отключение автофокуса в очередь.
                        ptzCommands.Add(autoFocusOffCommand);

					//добавляем текущую команду в очередь
					ptzCommands.Add(focusMinus);
				}
                sendCommandSemaphore.Release();
			}

			return result;
		}

        /// <summary>
        /// конец запуска фокуса камеры вдаль
        /// </summary>
        /// <returns></returns>
        public HHERR_CODE StopZoomPlus()
        {
            // The axis check is repeated inside StopZoom. This wrapper only chooses which stop to
            // call.
            if (_isZoomSupported)
                return StopZoom();
            else
                return HHERR_CODE.HHERR_NOERROR;
        }

        /// <summary>
        /// конец запуска фокуса камеры поблизости
        /// </summary>
        /// <returns></returns>
        public HHERR_CODE StopZoomMinus()
        {
            if (_isZoomSupported)
                return StopZoom();
            else
                return HHERR_CODE.HHERR_NOERROR;
        }

        /// <summary>
        /// конец запуска фокуса камеры
        /// </summary>
        /// <returns></returns>
        public HHERR_CODE StopZoom()
        {
            HHERR_CODE result = HHERR_CODE.HHERR_NOERROR;
            if (_isZoomSupported)
            {
                PTZCommandDescription stopZoom = CreatePTZCommand("continuouszoommove=0", PTZCommandType.ZoomStopCommand);
                lock (ptzCommands)
                {
                    //удаляем из очереди все движения до первой команды ZoomStartCommand.
                    PTZCommandDescription firstZoomCommand = ptzCommands.FirstOrDefault(c => c.Type == PTZCommandType.ZoomStartCommand);
                    // Pan/tilt and focus commands stay untouched, so stopping zoom does not cancel
                    // a queued pan or focus move.
                    ptzCommands.RemoveAll(c =>
                        c != firstZoomCommand &&
                        (c.Type == PTZCommandType.ZoomStartCommand || c.Type == PTZCommandType.ZoomStopCommand)
                        );

                    ptzCommands.Add(stopZoom);
                }
                sendCommandSemaphore.Release();
            }

            return result;
        }

        /// <summary>
        /// конец увеличения диафрагмы
        /// </summary>
        /// <returns></returns>
        public HHERR_CODE StopIrisPlus()
        {
            return HHERR_CODE.HHERR_NOERROR;
        }

        /// <summary>
        /// конец уменьшения диафрагмы
        /// </summary>
        /// <returns></returns>
        public HHERR_CODE StopIrisMinus()
        {
            return HHERR_CODE.HHERR_NOERROR;
        }

        /// <summary>
        /// конец фокусировки в плюс
        /// </summary>
        /// <returns></returns>
        public HHERR_CODE StopFocusPlus()
        {
            if (_isFocusSupported)
                return StopFocus();
            else
                return HHERR_CODE.HHERR_NOERROR;
        }

        /// <summary>
        /// конец фокусировки в минус
        /// </summary>
        /// <returns></returns>
        public HHERR_CODE StopFocusMinus()
        {
            if (_isFocusSupported)
                return StopFocus();
            else
                return HHERR_CODE.HHERR_NOERROR;
        }

        /// <summary>
        /// конец фокусировки
        /// </summary>
        /// <returns></returns>
        public HHERR_CODE StopFocus()
        {
            HHERR_CODE result = HHERR_CODE.HHERR_NOERROR;
            if (_isFocusSupported)
            {
                PTZCommandDescription stopFocus = CreatePTZCommand("continuousfocusmove=0", PTZCommandType.FocusStopCommand);
                lock (ptzCommands)
                {
                    //удаляем из очереди все движения до первой команды FocusStartCommand.
                    PTZCommandDescription firstFocusCommand = ptzCommands.FirstOrDefault(c => c.Type == PTZCommandType.FocusStartCommand);
                    ptzCommands.RemoveAll(c =>
                        c != firstFocusCommand &&
                        (c.Type == PTZCommandType.FocusStartCommand || c.Type == PTZCommandType.FocusStopCommand)
                        );

                    ptzCommands.Add(stopFocus);
                }
                sendCommandSemaphore.Release();
            }

            return result;
        }

        /// <summary>
        /// Picks the autofocus request by exact model string. Models in newFocusZoomRequestModels
        /// get "autofocus=caliaf", two named models get "autofocus=zoomtrigger", two others get
        /// "manualfocus=pushaf", and any other model, including null, gets "autofocus=on".
        /// </summary>
        private string autofocusCommand(string camModel)
        {
            string result = "autofocus=on";
            if (IsNewFocusZoomRequestUsed(camModel))
            {
                result = "autofocus=caliaf";
            }
            else
                if (camModel == "BD3270Z" || camModel == "BD4330RVZX")
                    result = "autofocus=zoomtrigger";
                else
                    if (camModel == "BD3570RVZX" || camModel == "BD3270RVZX")
                        result = "manualfocus=pushaf";
            return result;
        }

        /// <summary>
        /// переход в авторежим фокуса
        /// </summary>
        /// <returns></returns>
        public HHERR_CODE AutoFocus()
        {
            HHERR_CODE result = HHERR_CODE.HHERR_NOERROR;
            if (_isFocusSupported)
            {
                // Queued with the zoom-start type, so for listed models it goes to the motor
                // script, and a later zoom or pan/tilt start removes it if it has not been sent
                // yet.
                PTZCommandDescription autoFocus = CreatePTZCommand(autofocusCommand(device.CamModel), PTZCommandType.ZoomStartCommand);
                lock (ptzCommands)
                {
                    // Pending focus commands are not removed here, so a queued manual focus move
                    // is still sent before the autofocus request.
                    ptzCommands.RemoveAll(c => (c.Type == PTZCommandType.ZoomStartCommand || c.Type == PTZCommandType.StartMoveCommand));

                    //добавляем текущую команду в очередь
                    ptzCommands.Add(autoFocus);
                }
                sendCommandSemaphore.Release();
                // Set when the request is queued, not when it is sent. The next FocusPlus or
                // FocusMinus relies on this flag to queue autofocus=off.
                this.isAutoFocused = true;
            }
            return result;
        }

        private void CreatePTZExecuteCommandThread()
        {
            // Guards against a second thread if this is called again on the same instance.
            if (ptzCommandThread == null)
            {
                ptzCommandThread = new Thread(ExecutePTZCommand);
                // A background thread, so the infinite loop in ExecutePTZCommand does not keep the
                // process alive on exit.
                ptzCommandThread.IsBackground = true;
                ptzCommandThread.Start();
            }
        }

        private string ptzScriptPath(PTZCommandType commandType, string camModel)
        {
            // Only listed models split requests between two scripts. Zoom and focus types go to
            // ptz_mot.cgi and all other types to ptz.cgi. Every other model uses ptz.cgi for
            // everything.
            if (IsNewFocusZoomRequestUsed(camModel))
            {
                switch (commandType)
                {
                    case PTZCommandType.ZoomStartCommand:
                    case PTZCommandType.ZoomStopCommand:
                    case PTZCommandType.FocusStartCommand:
                    case PTZCommandType.FocusStopCommand:
                        return "/cgi-bin/ptz_mot.cgi";
                    default:
                        return "/cgi-bin/com/ptz.cgi";
                };
            }
            else
                return "/cgi-bin/com/ptz.cgi";
        }

        private static bool IsNewFocusZoomRequestUsed(string camModel)
        {
            return newFocusZoomRequestModels.Contains(camModel);
        }

        /// <summary>
        /// The worker loop runs for the life of the thread. The only way out is the thread being
        /// aborted, as Dispose does.
        /// </summary>
        private void ExecutePTZCommand()
        {
            // MinValue makes the first command after start-up wait zero milliseconds.
            DateTime lastExecutionTime = DateTime.MinValue;
            PTZCommandDescription lastCommand = null;
            while (true)
            {
                sendCommandSemaphore.WaitOne();

                Queue<PTZCommandDescription> _ptzCommands = new Queue<PTZCommandDescription>();
                // The list is moved into a local queue under the lock and sent after the lock is
                // released. Callers can keep queuing while HTTP requests are in flight, and new
                // entries are picked up on a later wake-up.
                lock (ptzCommands)
                    while (ptzCommands.Count > 0)
                    {
                        _ptzCommands.Enqueue(ptzCommands.First());
                        ptzCommands.RemoveAt(0);
                    }

                try
                {
                    while (_ptzCommands.Count > 0)
                    {
                        lastCommand = _ptzCommands.Dequeue();
                        if (lastCommand != null)
                        {
                            #region Проверка таймаута
                            // Throttle example: with MinCommandTime 250, if the previous command
                            // finished 100 ms ago the thread sleeps 150 ms. At 300 ms it sends at
                            // once.
                            ushort minCommandTime = MinCommandTime;
                            TimeSpan timePassed = DateTime.Now - lastExecutionTime;
                            if (timePassed.TotalMilliseconds < minCommandTime) Thread.Sleep((int)(minCommandTime - timePassed.TotalMilliseconds));
                            #endregion Проверка таймаута

                            // The camera is taken from the command, so its connection string and
                            // model are read at send time. The model also selects the script path.
                            HHERR_CODE result = ExecutePtzRequery(lastCommand.Camera.conString, lastCommand.Command, ptzScriptPath(lastCommand.Type, lastCommand.Camera.CamModel));
                            // Only a failed pan/tilt stop gets this recovery. Failures of other
                            // commands are ignored, and sending continues with the next queued
                            // command.
                            if (result == HHERR_CODE.HHERR_CTLMOTOR_CANNOT_MOVE && lastCommand.Type == PTZCommandType.StopMoveCommand)
                            {
                                // The 10 s pause happens on the worker thread, so nothing else is
                                // sent during it. Commands queued meanwhile wait for the next
                                // wake-up.
                                Thread.Sleep((int)errorCommandTimeout);
                                PTZCommandDescription resetMotionCommand = null;
                                switch (lastCommand.Type)
                                {
                                    case PTZCommandType.StartMoveCommand:
                                    case PTZCommandType.StopMoveCommand:
                                    case PTZCommandType.SpeedChangeCommand:
                                        resetMotionCommand = CreatePTZCommand("continuouspantiltmove=0,0", PTZCommandType.StopMoveCommand);
                                        break;
                                    case PTZCommandType.ZoomStartCommand:
                                    case PTZCommandType.ZoomStopCommand:
                                        resetMotionCommand = CreatePTZCommand("continuousfocusmove=0", PTZCommandType.ZoomStopCommand);
                                        break;
                                    default:
                                        throw new EnumValueIsUnexpectedException<PTZCommandType>(lastCommand.Type);
                                }
                                // The reset request's own result is not checked. The exception
                                // thrown next ends the current batch.
                                ExecutePtzRequery(resetMotionCommand.Camera.conString, resetMotionCommand.Command, ptzScriptPath(resetMotionCommand.Type, resetMotionCommand.Camera.CamModel));
                                // Thrown to leave the inner loop. Any commands still in the local
                                // queue are discarded, because a new queue is built on the next
                                // wake-up.
                                throw new PtzCommandFailureException();
                            }
                            // Set after the request returns, so the spacing is measured from the
                            // end of one request to the start of the next.
                            lastExecutionTime = DateTime.Now;
                        }
                    }
                }
                catch (PtzCommandFailureException exc)
                {
                    // The failure is published and the loop continues waiting on the semaphore.
                    // Other exception types are not caught here and would end the thread.
                    Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(exc);
                }
            }
        }

        private PTZCommandDescription CreatePTZCommand(string commandStr, PTZCommandType type)
        {
            // Every command carries this instance's camera, which the worker later uses for the
            // address, credentials and model.
            return new PTZCommandDescription()
            {
                Type = type,
                CommandTime = DateTime.Now,
                Command = commandStr,
                Camera = device
            };
        }

        /// <summary>
        /// Включить стеклоочиститель
        /// </summary>
        /// <returns></returns>
        public virtual HHERR_CODE BrushOn()
        {
            return HHERR_CODE.HHERR_NOERROR;
        }

        /// <summary>
        /// Выключить стеклоочиститель
        /// </summary>
        /// <returns></returns>
        public HHERR_CODE BrushOff()
        {
            return HHERR_CODE.HHERR_NOERROR;
        }

        /// <summary>
        /// Включить доп. подсветку
        /// </summary>
        /// <returns></returns>
        public HHERR_CODE LampOn()
        {
            return HHERR_CODE.HHERR_NOERROR;
        }

        /// <summary>
        /// Выключить доп. подсветку
        /// </summary>
        /// <returns></returns>
        public HHERR_CODE LampOff()
        {
            return HHERR_CODE.HHERR_NOERROR;
        }

        /// <summary>
        /// Выполняет переданную команду на заданную камеру. 
        /// </summary>
        /// <param name="connectionString">строка подключения к данной камере</param>
        /// <param name="requestText">текст запроса</param>
        /// <param name="scriptPath">линк не скрипт управления камерой (по умолчанию = "/cgi-bin/com/ptz.cgi")</param>
        /// <returns></returns>
        private HHERR_CODE ExecutePtzRequery(ConString connectionString, string requestText, string scriptPath = "/cgi-bin/com/ptz.cgi")
        {
            HHERR_CODE result = HHERR_CODE.HHERR_NOERROR;
            try
            {
                HttpWebRequest w = HttpSource.GetWebRequest("http://" + connectionString.Host + scriptPath + "?" + requestText, connectionString, true, true);
                try
                {
                    w.GetResponse();
                }
                finally
                {
                    // Abort in finally releases the connection whether or not GetResponse
                    // succeeded.
                    w.Abort();
                }
            }
            catch (Exception)
            {
                // Every exception is reported with the same motor error code. That code is what
                // triggers the stop recovery in ExecutePTZCommand.
                result = HHERR_CODE.HHERR_CTLMOTOR_CANNOT_MOVE;
            }

            return result;
        }

        /// <summary>Выполняет запрос изменения присетки на камере.</summary>
        /// <param name="connectionString">строка подключения к данной камере</param>
        /// <param name="requestText">Текст запроса</param>
        /// <returns>Код ошибки</returns>
        private HHERR_CODE ExecutePresetRequery(ConString connectionString, string requestText)
        {
            HttpWebRequest request = null;
            HHERR_CODE result = HHERR_CODE.HHERR_NOERROR;
            try
            {
                request = HttpSource.GetWebRequest("http://" + connectionString.ip + (connectionString.port > 0 ? ":" + connectionString.port.ToString() : "") + "/cgi-bin/com/ptzconfig.cgi?" + requestText, connectionString, true, true);
                request.GetResponse();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception)
            {
                result = HHERR_CODE.HHERR_CTLMOTOR_CANNOT_MOVE;
            }
            finally
            {
                // The request is null when GetWebRequest itself threw, so the check avoids a
                // second exception in finally.
                if (request != null) request.Abort();
            }
            return result;
        }

        /// <summary>
        /// The exact marker string means no PTZ. Otherwise any P, T, Z or F token counts. Matching
        /// is case-sensitive, and a token is recognised only at the start of the string or right
        /// after a slash.
        /// </summary>
        public static bool IsPTZSupported(string param)
        {
            if (param == noPtzMarc) return false;
            string testParam = "/" + param;
            return (testParam.IndexOf("/P") > -1 ||
                    testParam.IndexOf("/T") > -1 ||
                    testParam.IndexOf("/Z") > -1 ||
                    testParam.IndexOf("/F") > -1);
        }

        public void Dispose()
        {
            if (ptzCommandThread != null)
            {
                // Aborting ends the infinite worker loop. The field is cleared, but nothing on
                // this instance recreates the thread, so queued commands are no longer sent after
                // Dispose.
                ptzCommandThread.Abort();
                ptzCommandThread = null;
            }
        }

        #region Properties

        public bool IsPanSupported
        {
            get { return _isPanSupported; }
        }
        public bool IsTiltSupported
        {
            get { return _isTiltSupported; }
        }
        public bool IsZoomSupported
        {
            get { return _isZoomSupported; }
        }
        /// <summary>
        /// Reports true when the camera response listed zoom even without a focus token, following
        /// the parsing in the first constructor.
        /// </summary>
        public bool isFocusSupported
        {
            get { return _isFocusSupported; }
        }
        /// <summary>
        /// Set only by the constructors from their optional arguments. Nothing in this class reads
        /// them.
        /// </summary>
        public bool isBrushSupported { get; private set; }
        public bool isLampSupported { get; private set; }

        #endregion Properties

        #region Constants

        /// <summary>
        /// The value the camera's ptz property holds for a camera with no movable parts.
        /// IsPTZSupported compares against it exactly.
        /// </summary>
        public const string noPtzMarc = "fixed cam";

        #endregion Constants
        #region Runtime variables

        /// <summary>
        /// Текущая скорость для panorama
        /// </summary>
        private int panSpeed = 0;
        /// <summary>
        /// Текущая скорость для tilt
        /// </summary>
        private int tiltSpeed = 0;
        /// <summary>
        /// Отображает текущее положение фокусировщика
        /// </summary>
        private bool isAutoFocused = true;

        #endregion Runtime variables
    }

    /// <summary>
    /// A plain holder for one queued request: the query text, its type (which drives both pruning
    /// and script choice), the time it was created and the camera it is meant for.
    /// </summary>
    class PTZCommandDescription
    {
        //строка с текстом команды
        string command = "";
        //время отправки команды
        DateTime commandTime;
        //тип команды
        PTZCommandType type = PTZCommandType.None;
        //камера
        IAMCamera camera;

        public string Command
        {
            get { return command; }
            set { command = value; }
        }
        public DateTime CommandTime
        {
            get { return commandTime; }
            set { commandTime = value; }
        }
        public PTZCommandType Type
        {
            get { return type; }
            set { type = value; }
        }
        public IAMCamera Camera
        {
            get { return camera; }
            set { camera = value; }
        }
    }
}
