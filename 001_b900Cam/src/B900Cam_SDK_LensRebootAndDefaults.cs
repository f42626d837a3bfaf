/*
 * Handles the B900 camera's image and lens settings, reboot cycle, stored per-camera parameters,
 * on-screen titles, user security level, firmware file checks, factory defaults and a DOM userdata
 * block. Lens flags are read from the cached image options, and for the IR10m type also from three
 * assist queries. They are written back one value per TW2824 control call. Rebooting sends a
 * restart request over HTTP or the SDK, then baseRebootCam disconnects and starts a timer. Its
 * handler, rebootTimeFinished, polls newer devices and reconnects according to _needConnectFl and
 * _needGetVideoStreamFl. These methods share hLogon, status, cameraSpecificParam and
 * cameraTitleSettings.
 */
using Peldatro;
using System;
using System.Collections.Generic;
using System.Text;
using VideoSource;
using System.IO;
using Peldatro.Camera;
using Peldatro.BSeries.CamSettings;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Threading;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Net;
using System.Net.Configuration;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Runtime.Serialization.Formatters.Binary;
using Peldatro.TemplateRepositor;
using System.Timers;

namespace b900Cam
{
    /// <summary>
    /// Реализация камеры серии B900
    /// </summary>
    public partial class B900Cam : BSeriesBaseCamera

    {
        /// <summary>
        /// Конфигурирование камеры
        /// </summary>
        /// <param name="parent">окно родителя</param>
        public override void ConfigureImage(IntPtr parent)
        {
            // The security level is cached and only queried while it is still NotChecked, so the
            // camera is asked once per instance unless the query itself returns NotChecked.
            if (securityLevel == UserSecurityLevelType.NotChecked)
            {
                securityLevel = GetUserSecurityLevel();
            }
            // Viewer and an unresolved NotChecked are both rejected here, so only an admin login
            // reaches any settings dialog.
            if (securityLevel != UserSecurityLevelType.Admin)
                throw new PermissionRestrictionException(_conString);

            // The first matching branch picks the dialog, so device types listed here never reach
            // the MCU or channel-count branches; the B2250 model also gets this dialog whatever
            // its DeviceType.
            if (DeviceType == B900DeviceType.MEGAPIXEL ||
                DeviceType == B900DeviceType.Chinese ||
                DeviceType == B900DeviceType.MinidomeChinese ||
                DeviceType == B900DeviceType.MotionDetectMegapixel ||
                DeviceType == B900DeviceType.MotionDetect ||
                DeviceType == B900DeviceType.Easy ||
                DeviceType == B900DeviceType.RoboMegapixel ||
                this._camModel == B2250)
            {
                MegapixelImageSettingsForm f = new MegapixelImageSettingsForm(this);

                // If the handle does not belong to a WinForms control, FromHandle yields null and
                // the Location read below throws, which the catch passes on to the caller.
                Control pForm = Control.FromHandle(parent);
                f.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                try
                {
                    // The dialog is placed 100 pixels right of and 80 pixels below the parent's
                    // top-left corner, e.g. a parent at (200,150) puts it at (300,230).
                    f.Location = new System.Drawing.Point(pForm.Location.X + 100, pForm.Location.Y + 80);
                    // ShowDialog blocks until the user closes the form; the form gets this camera
                    // instance and applies any changes through it.
                    f.ShowDialog(pForm);
                }
                catch (Exception err)
                {
                    throw err;
                }
            }
            else if (DeviceType == B900DeviceType.MCU)
            {
                // MCU devices use the B130 settings form, positioned with the same offsets as the
                // other dialogs.
                B130ImageSettingsForm imf = new B130ImageSettingsForm(this);
                imf.StartPosition = System.Windows.Forms.FormStartPosition.Manual;

                Control pForm = Control.FromHandle(parent);

                try
                {
                    imf.Location = new System.Drawing.Point(pForm.Location.X + 100, pForm.Location.Y + 80);
                    imf.ShowDialog(pForm);
                }
                catch (Exception err)
                {
                    throw err;
                }
            }
            else if
                (channelNum < 2)
            {
                // Devices not matched above with a channel number of 0 or 1 get the generic
                // single-channel image dialog.
                ImageSettingsForm f = new ImageSettingsForm(this);

                f.StartPosition = System.Windows.Forms.FormStartPosition.Manual;

                Control pForm = Control.FromHandle(parent);
                try
                {
                    f.Location = new System.Drawing.Point(pForm.Location.X + 100, pForm.Location.Y + 80);
                    f.ShowDialog(pForm);
                }
                catch (Exception err)
                {
                    throw err;
                }
            }
            else
            {
                // Devices with two or more channels fall back to the base class dialog.
                base.ConfigureImage(parent);
            }
        }

        /// <summary>
        /// Чтение параметров управения изображением и линзой
        /// </summary>
        /// <returns> объект содержащий параметры</returns>
        public LensConfig GetLensControlConfig()
        {

            HHERR_CODE err = HHERR_CODE.HH_SDK_SUCCESS;
            // A fresh LensConfig keeps its default values for every flag that cannot be read
            // below, for example when image options fail to load.
            LensConfig conf = new LensConfig();
            try
            {
                // Image options load lazily; if loading still leaves _curImageOptionsInit false,
                // the four flags stay at their defaults instead of failing.
                if (!_curImageOptionsInit)
                    GetImageOptions();
                if (_curImageOptionsInit)
                {
                    // The four flags share the upper nibble of ChannelNum; e.g. 0xA3 masks to
                    // 0xA0, giving AWB true (0x80), AGC false, BLC true (0x20) and AutoIris false.
                    int channelRaw = (_curImageOptions.ChannelNum & 0xF0);
                    conf.AWB = Convert.ToBoolean(channelRaw & 0x80);
                    conf.AGC = Convert.ToBoolean(channelRaw & 0x40);
                    conf.BLC = Convert.ToBoolean(channelRaw & 0x20);
                    conf.AutoIrisConfig = Convert.ToBoolean(channelRaw & 0x10);

                    // The options the flags were decoded from are kept in _curLensOptions.
                    _curLensOptions = _curImageOptions;

                    // Only HighRez devices report AGC support; for all others IsAGCSupport keeps
                    // its default.
                    if (DeviceType == B900DeviceType.HighRez)
                    {
                        conf.IsAGCSupport = true;
                    }
                }

                //Device-specific config setting
                if (this.DeviceType == B900DeviceType.IR10m)
                {
                    VIDEO_SIGNAL_CONFIG vsc;
                    object obj = null;
                    // IR10m settings are spread over three assist records at 64, 80 and 128 plus
                    // the channel, e.g. 65, 81 and 129 for channel 1. SetLensControlConfig writes
                    // the same offsets.
                    err = ExecNetClient.HHNET_GetServerConfig(hLogon, HHCMD_NET.HHCMD_GET_ASSIST, 64u + this.conString.channel, out obj);

                    // Any failed query aborts the whole read; the exception is wrapped as
                    // CameraParamsReceptionException in the outer catch.
                    if (err != HHERR_CODE.HH_SDK_SUCCESS) throw new SDKFunctionCallException("GetLensControlConfig", this.conString.ip, err.ToString());
                    vsc = (VIDEO_SIGNAL_CONFIG)obj;

                    // A nonzero Brightness byte means the mode is on, and Hue carries its speed.
                    conf.ME = Convert.ToBoolean(vsc.Brightness);
                    conf.MESpeed = vsc.Hue;

                    err = ExecNetClient.HHNET_GetServerConfig(hLogon, HHCMD_NET.HHCMD_GET_ASSIST, 80u + this.conString.channel, out obj);

                    if (err != HHERR_CODE.HH_SDK_SUCCESS) throw new SDKFunctionCallException("GetLensControlConfig", this.conString.ip, err.ToString());
                    vsc = (VIDEO_SIGNAL_CONFIG)obj;

                    conf.SlowShutter = Convert.ToBoolean(vsc.Brightness);
                    // Hue is stored as 0 to 255 and shown as a percentage: Hue 128 gives
                    // 128/255*100 = 50.2, rounded to 50.
                    conf.SlowShutterSpeed = (int)Math.Round((vsc.Hue / 255f * 100),0);

                    err = ExecNetClient.HHNET_GetServerConfig(hLogon, HHCMD_NET.HHCMD_GET_ASSIST, 128u + this.conString.channel, out obj);

                    if (err != HHERR_CODE.HH_SDK_SUCCESS) throw new SDKFunctionCallException("GetLensControlConfig", this.conString.ip, err.ToString());
                    vsc = (VIDEO_SIGNAL_CONFIG)obj;

                    conf.AutoShutter = Convert.ToBoolean(vsc.Brightness);
                    conf.FixedShutterValue = vsc.Hue;
                    // In the third record Saturation carries the colour conversion flag, nonzero
                    // meaning on.
                    conf.ColorConvertion = Convert.ToBoolean(vsc.Saturation);
                }
                return conf;
            }
            catch (ThreadAbortException ex)
            {
                // ThreadAbortException is caught first so it is rethrown as is rather than wrapped
                // by the general handler.
                throw ex;
            }
            catch (Exception ex)
            {
                // Exceptions that are already CameraParamsReceptionException pass through
                // unchanged; everything else is wrapped with the "LensControlConfiguration" label.
                if (ex is CameraParamsReceptionException)
                    throw ex;
                else throw new CameraParamsReceptionException(this.conString, "LensControlConfiguration", ex, "");
            }
        }

        /// <summary>
        /// Запись параметров управения изображением и линзой
        /// </summary>
        /// <param name="conf">объект содержащий параметры</param>
        /// <returns></returns>
        public void SetLensControlConfig(LensConfig conf)
        {
            try
            {
                // One control structure is reused for four writes. nReserved[0] selects the item
                // (833 AWB, 834 AGC, 835 BLC, 836 AutoIris) and Data carries the flag.
                TW2824_CTRL tw2824_ctrl_lens = new TW2824_CTRL();

                tw2824_ctrl_lens.Page = 0x00;
                tw2824_ctrl_lens.RegNo = 0x00;
                // nReserved gets eight entries, the same size SetDeviceID fills, and only the
                // first two are set here.
                tw2824_ctrl_lens.nReserved = new uint[8];

                tw2824_ctrl_lens.nReserved[1] = 0;

                // Convert.ToByte on a bool yields 1 for true and 0 for false.
                tw2824_ctrl_lens.Data = Convert.ToByte(conf.AWB);
                tw2824_ctrl_lens.nReserved[0] = 833;

                // Each write goes to this camera's channel. A failure throws and skips the
                // remaining writes, but flags already sent stay applied on the device.
                HHERR_CODE err = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHCMD_SET_TW2824, tw2824_ctrl_lens, (int)this.conString.channel);
                if (err != HHERR_CODE.HH_SDK_SUCCESS) throw new SDKFunctionCallException("HHNET_SetServerConfig(HHCMD_NET.HHCMD_SET_TW2824)",this.conString.ip, err.ToString());

                tw2824_ctrl_lens.Data = Convert.ToByte(conf.AGC);
                tw2824_ctrl_lens.nReserved[0] = 834;
                err = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHCMD_SET_TW2824, tw2824_ctrl_lens, (int)this.conString.channel);
                if (err != HHERR_CODE.HH_SDK_SUCCESS) throw new SDKFunctionCallException("HHNET_SetServerConfig(HHCMD_NET.HHCMD_SET_TW2824)", this.conString.ip, err.ToString());


                tw2824_ctrl_lens.Data = Convert.ToByte(conf.BLC);
                tw2824_ctrl_lens.nReserved[0] = 835;
                err = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHCMD_SET_TW2824, tw2824_ctrl_lens, (int)this.conString.channel);
                if (err != HHERR_CODE.HH_SDK_SUCCESS) throw new SDKFunctionCallException("HHNET_SetServerConfig(HHCMD_NET.HHCMD_SET_TW2824)", this.conString.ip, err.ToString());

                tw2824_ctrl_lens.Data = Convert.ToByte(conf.AutoIrisConfig);
                tw2824_ctrl_lens.nReserved[0] = 836;
                err = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHCMD_SET_TW2824, tw2824_ctrl_lens, (int)this.conString.channel);
                if (err != HHERR_CODE.HH_SDK_SUCCESS) throw new SDKFunctionCallException("HHNET_SetServerConfig(HHCMD_NET.HHCMD_SET_TW2824)", this.conString.ip, err.ToString());

                //устройство-специфичная настройка
                if (this.DeviceType == B900DeviceType.IR10m)
                {
                    // One VIDEO_SIGNAL_CONFIG is reused for all three records. Saturation is only
                    // assigned in the last group, so the first two sends carry its default value.
                    VIDEO_SIGNAL_CONFIG vsc = new VIDEO_SIGNAL_CONFIG();
                    // A value of -1 means leave this group unchanged; each of the three records is
                    // written only when its value is not -1.
                    if (conf.MESpeed != -1)
                    {
                        vsc.Brightness = Convert.ToByte(conf.ME);
                        // The byte cast keeps only the low eight bits, so a MESpeed of 300 would
                        // be sent as 44.
                        vsc.Hue = (byte)(conf.MESpeed);

                        err = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHCMD_SET_ASSIST, vsc, 64 + (int)this.conString.channel);
                        if(err != HHERR_CODE.HH_SDK_SUCCESS )throw new SDKFunctionCallException("SetLensControlConfig",this.conString.ip, err.ToString());
                    }
                    if (conf.SlowShutterSpeed != -1)
                    {
                        vsc.Brightness = Convert.ToByte(conf.SlowShutter);
                        // The percentage is scaled back to 0 to 255: 50 gives 127.5, which
                        // Math.Round rounds half to even to 128. That reads back as 50 in
                        // GetLensControlConfig.
                        vsc.Hue = (byte)Math.Round(conf.SlowShutterSpeed * 255f / 100, 0);

                        err = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHCMD_SET_ASSIST, vsc, 80 + (int)this.conString.channel);
                        if (err != HHERR_CODE.HH_SDK_SUCCESS) throw new SDKFunctionCallException("SetLensControlConfig", this.conString.ip, err.ToString());
                    }
                    if (conf.FixedShutterValue != -1)
                    {
                        vsc.Brightness = Convert.ToByte(conf.AutoShutter);
                        vsc.Hue = (byte)(conf.FixedShutterValue);
                        vsc.Saturation = Convert.ToByte(conf.ColorConvertion);

                        err = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHCMD_SET_ASSIST, vsc, 128 + (int)this.conString.channel);
                        if (err != HHERR_CODE.HH_SDK_SUCCESS) throw new SDKFunctionCallException("SetLensControlConfig", this.conString.ip, err.ToString());
                    }
                }
            }
            catch (Exception err)
            {
                // Every failure, including SDK error codes turned into SDKFunctionCallException
                // above, reaches the caller as CameraParamsSetException.
                throw new CameraParamsSetException(this.conString, "LensControlConfig", err);
            }
        }

        /// <summary>
        /// Управление параметром линзы (+или -)
        /// </summary>
        /// <param name="plus">(+ если true) </param>
        public void LensPlusMinus(bool plus)
        {
            // Steps the lens parameter with a single TW2824 write using item 837, where Data 1
            // means plus and 0 means minus.
            TW2824_CTRL tw2824_ctrl_lens = new TW2824_CTRL();

            tw2824_ctrl_lens.Page = 0x00;
            tw2824_ctrl_lens.RegNo = 0x00;
            tw2824_ctrl_lens.nReserved = new uint[8];

            tw2824_ctrl_lens.nReserved[1] = 0;

            tw2824_ctrl_lens.Data = Convert.ToByte(plus);
            tw2824_ctrl_lens.nReserved[0] = 837;

            HHERR_CODE err = new HHERR_CODE();
            err = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHCMD_SET_TW2824, tw2824_ctrl_lens, (int)this.conString.channel);
            // Unlike SetLensControlConfig, the SDK failure is not wrapped, so callers see
            // SDKFunctionCallException directly.
            if (err != HHERR_CODE.HH_SDK_SUCCESS) throw new SDKFunctionCallException("HHNET_SetServerConfig(HHCMD_NET.HHCMD_SET_TW2824)",this.conString.ip, err.ToString());
        }


        #region Перезагрузка

        /// <summary>
        /// Перезагрузка камеры
        /// </summary>
        /// <param name="rebootInterval">интервал ожидания перезагрузки</param>
        /// <returns>результат перезагрузки</returns>
        public override HHERR_CODE RebootCam(TimeSpan rebootInterval)
        {
            HHERR_CODE res;
            try
            {
                // Device types ordered at or after DVS_B6010 are restarted through the HTTP CGI;
                // older types use the SDK restart command.
                if ((int)chineseDeviceType >= (int)DVS_MACHINE_TYPE.DVS_B6010)
                {
                    string strSend = "http://{0}:{1}/cgi-bin/restart_cgi?user={2}&pwd={3}";

                    // The HTTP port falls back to 80 when the connection string holds zero or a
                    // negative value.
                    string uriString = strSend.Set(
                        conString.ip,
                        conString.HttpPort > 0 ? conString.HttpPort : 80,
                        conString.login,
                        conString.password);

                    WebRequest myReq = WebRequest.Create(uriString);
                    myReq.Credentials = new NetworkCredential(conString.login, conString.password);

                    // The response body is read to the end and discarded; only the absence of an
                    // exception counts. HTTP errors raised by GetResponse go to the catch below.
                    using (StreamReader sr = new StreamReader((WebRequest.Create(uriString).GetResponse()).GetResponseStream()))
                    {
                        sr.ReadToEnd();
                    }
                }
                else
                {
                    // The usage and disconnect counters are cleared before the SDK restart. The
                    // restart result stored in res is replaced by the finally block.
                    connectionUsingCounter = 0;
                    _disconnectCounter = 0;
                    res = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHCMD_RESTART, null, 0);
                }
            }
            catch (Exception err)
            {
                // Restart failures are wrapped as CameraRebootException; the finally block still
                // runs before it propagates.
                throw new CameraRebootException(this.conString, err);
            }
            finally
            {
                // baseRebootCam runs even when the restart request failed, so status always moves
                // to Reboot and the reconnect timer starts. Its result becomes the method's return
                // value.
                try
                {
                    res = baseRebootCam(rebootInterval);
                }catch(Exception err)
                {
                    throw new CameraRebootException(this.conString, err);
                }
            }

            return res;
        }

        private HHERR_CODE baseRebootCam(TimeSpan rebootInterval)
        {
            try
            {
                // Reset makes waiters on awaitReconnectEvent block until rebootTimeFinished sets
                // it again.
                awaitReconnectEvent.Reset();

                // The prior status is saved so a camera that was not connected can get it back
                // once the wait ends.
                _beforeRebootStatus = this.status;

                // Only a connected camera is disconnected and flagged for reconnection; the stream
                // flag is added only when the stream was playing before the reboot.
                if (this.status == ConStatus.OK)
                {
                    this.status = ConStatus.Reboot;
                    //Если мы не ставили состояние Reboot - _needConnectFl не свойственна значимость в данном методе. 
                    _needConnectFl = true;
                    if (videoStreamStateBeforeReboot == StreamState.Play)
                    {
                        //Ставим флаг для последующих действий c методом GetVideoStream
                        _needGetVideoStreamFl = true;
                    }
                    Disconnect();
                }


                
                // The tick counter restarts at zero for each reboot, so polling in
                // rebootTimeFinished begins afresh.
                numberOfCallsRebootTimerMethod = 0; //Чтобы не ждать connection timeout при перезагрузки камер civilian
                //Используем программный таймер для ожидания
                System.Timers.Timer rebootTimer = new System.Timers.Timer();

                //Интенрвал таймера опрашивания. При перезагрузке камер civilian меняется
                rebootTimer.Interval = rebootInterval.TotalMilliseconds;

                // The handler gets the timer as sender, which is how it can change the interval
                // and dispose this local timer later.
                rebootTimer.Elapsed += new System.Timers.ElapsedEventHandler(rebootTimeFinished);

                // Status becomes Reboot even for a camera that was not connected;
                // rebootTimeFinished later restores it from _beforeRebootStatus.
                this.status = ConStatus.Reboot;

                rebootTimer.Start();
                // Returns at once; reconnection happens later on the timer thread.
                return HHERR_CODE.HH_SDK_SUCCESS;
            }
            catch (ThreadAbortException ) //Закрытие приложения.
            {
                // A thread abort ends the setup quietly with HH_FAILED.
                return HHERR_CODE.HH_FAILED;
            }
            catch (Exception err)
            {
                // Other errors are published rather than thrown, so callers only see HH_FAILED.
                ExceptionManager.Publish(new CameraRebootException(this.conString, err));
                return HHERR_CODE.HH_FAILED;
            }
        }

        private void rebootTimeFinished(object sender, ElapsedEventArgs e)
        {
            // Counts ticks since the reboot started, so polling stops after
            // maxNumberOfCallsRebootTimerMethod attempts.
            numberOfCallsRebootTimerMethod++;

            System.Timers.Timer rebootTimer = sender as System.Timers.Timer;

            //Проверка готовности камер civilian
            if ((int)chineseDeviceType >= (int)DVS_MACHINE_TYPE.DVS_B6010 && numberOfCallsRebootTimerMethod <= maxNumberOfCallsRebootTimerMethod)
            {
                // Newer device types are polled every 3000 ms after the first tick. For example,
                // with a maximum of 5, ticks 1 to 5 poll and tick 6 goes on to reconnect
                // regardless.
                rebootTimer.Interval = 3000;

                // On the final polling attempt the second argument to GetCamModelThroughRequest
                // becomes false.
                bool isLastAttemp = numberOfCallsRebootTimerMethod == maxNumberOfCallsRebootTimerMethod;

                string res = GetCamModelThroughRequest(false, !isLastAttemp);

                // An empty reply means the camera has not answered yet; returning keeps the timer
                // running for the next tick.
                if (res == string.Empty) return;
            }

            //Отключаем проверку по таймауту у камер civilian

            rebootTimer.Elapsed -= rebootTimeFinished;
            // Detaching and disposing the timer stops further ticks before the reconnect work
            // starts.
            rebootTimer.Dispose();

            ///Т.к. перезагрузка по сути это отключение о последующего подключения - необходимо использовать методы Connect и Disconnect без 
            /// зацикленности. Проверкой на переподключение пользуем фоновый метод CheckConnection, который начинает работу в начале метода Connect.
            /// Если еще оставались не пере- подключенные потоки - попробуем переподключить принудительно методами Connect или GetViedeoSteam. 
            /// Соответственно после окончания такового подключения снимем флаги _needConnectFl и и _needGetVideoStreamFl.

            try
            {
                // A camera that was not connected gets its status back, unless it was connected
                // meanwhile.
                if (!_needConnectFl && !_needGetVideoStreamFl)
                {
                    // Status is restored only if it is still Reboot, so a status set by another
                    // path in the meantime is kept.
                    if (this.status == ConStatus.Reboot)
                        this.status = _beforeRebootStatus;
                    // Waiters are released only on this no-reconnect path; the reconnect branches
                    // leave the event as it is.
                    awaitReconnectEvent.Set();
                    return;
                }
                // When both flags are set, a single connect also requests the video stream; the
                // timeout is twice RebootInterval, e.g. 30 s gives 60 s.
                if (_needConnectFl && _needGetVideoStreamFl)
                {
                    this.status = ConStatus.Connecting;

                    ConnectWithAdditionalFunction(Peldatro.Camera.ConnectAdditionalFunction.GetVideoStream, new TimeSpan(RebootInterval.Ticks * 2));
                    _needGetVideoStreamFl = false;
                    _needConnectFl = false;
                    return;
                }
                // Connecting without a stream request; the flag is cleared only after the call
                // returns, so a throwing connect leaves it set.
                if (_needConnectFl)
                {
                    this.status = ConStatus.Connecting;

                    ConnectWithAdditionalFunction(Peldatro.Camera.ConnectAdditionalFunction.None, new TimeSpan(RebootInterval.Ticks * 2));
                    _needConnectFl = false;
                }
                // The stream request runs after a plain connect; an exception from either call is
                // published by the catch below.
                if (_needGetVideoStreamFl)
                {
                    ConnectWithAdditionalFunction(Peldatro.Camera.ConnectAdditionalFunction.GetVideoStream, new TimeSpan(RebootInterval.Ticks * 2));
                    _needGetVideoStreamFl = false;
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception err)
            {
                //Чтобы не выводить лишние сообщения обрабатываем исключения внутри потока подключения

                ExceptionManager.Publish(new CameraRebootException(this.conString, err));
            }
        }

        #endregion

        #region Параметры камеры
     
        public override void ReadCameraTypeParameters(System.IO.MemoryStream stream)
        {
            // An empty stream leaves all parameters untouched, and the base part is not read
            // either.
            if (stream.Length == 0) return;

            // The base part must be read first because WriteCameraTypeParameters writes it ahead
            // of cameraSpecificParam in the same stream.
            base.ReadCameraTypeParameters(stream); //Считываем дефолтные .

            BinaryFormatter b = new BinaryFormatter();
            this.cameraSpecificParam = (CameraTypeSpecificParameters)b.Deserialize(stream);

            // A stored null title is replaced with the device name before it is used for the
            // overlay.
            if (cameraSpecificParam.Title == null) cameraSpecificParam.Title = DeviceName;

            //Используем ли главный поток видеотрансляции
            this.isMainVideoStreamUsed = cameraSpecificParam.isMainVideoStreamUsed;

            //Not to set the title twice 
            if (!isHardwareTitleUsing)
                GetOSDVideoConfig();
        }

        public override void WriteCameraTypeParameters(System.IO.MemoryStream stream)
        {
            // The base data goes first and this class's object second; ReadCameraTypeParameters
            // relies on that order.
            base.WriteCameraTypeParameters(stream);

            BinaryFormatter b = new BinaryFormatter();
            b.Serialize(stream, cameraSpecificParam);
        }

        /// <summary>
        /// With hardware titles the values come from the camera. Otherwise they are copied from
        /// cameraSpecificParam into one cached VideoOptions object, which every call returns.
        /// </summary>
        public IAMVideoOptions GetOSDVideoConfig()
        {
            if (isHardwareTitleUsing)
                return GetVideoConfig();

            if (cameraTitleSettings == null)
                cameraTitleSettings = new VideoOptions();

            cameraTitleSettings.BitrateOSD = cameraSpecificParam.BitrateOSD;
            cameraTitleSettings.DateOSD = cameraSpecificParam.DateOSD;
            cameraTitleSettings.TimeOSD = cameraSpecificParam.TimeOSD;
            cameraTitleSettings.Title = cameraSpecificParam.Title;
            cameraTitleSettings.TitleOSD = cameraSpecificParam.TitleOSD;
            cameraTitleSettings.WeekOSD = cameraSpecificParam.WeekOSD;

            return cameraTitleSettings;
        }

        /// <summary>
        /// A null argument returns HH_FAILED without changing anything; any non-null argument
        /// returns success.
        /// </summary>
        public HHERR_CODE SetOSDVideoConfig(IAMVideoOptions opt)
        {
            if (opt != null)
            {
                // In hardware mode the camera's current config is read, the six OSD fields are
                // overlaid, and the result is written back. The title is also kept in
                // cameraSpecificParam so it is saved with the stored parameters.
                if (isHardwareTitleUsing)
                {
                    IAMVideoOptions curopt = GetVideoConfig();

                    curopt.BitrateOSD = opt.BitrateOSD;
                    curopt.DateOSD = opt.DateOSD;
                    curopt.TimeOSD = opt.TimeOSD;
                    curopt.Title = opt.Title;
                    
                    cameraSpecificParam.Title = opt.Title;

                    curopt.TitleOSD = opt.TitleOSD;
                    curopt.WeekOSD = opt.WeekOSD;

                    SetVideoConfig(curopt);
                }
                else
                {
                    // In software mode the values are stored only in cameraSpecificParam;
                    // GetOSDVideoConfig then copies them into the cached overlay object.
                    cameraSpecificParam.BitrateOSD = opt.BitrateOSD;
                    cameraSpecificParam.DateOSD = opt.DateOSD;
                    cameraSpecificParam.TimeOSD = opt.TimeOSD;
                    cameraSpecificParam.Title = opt.Title;
                    cameraSpecificParam.TitleOSD = opt.TitleOSD;
                    cameraSpecificParam.WeekOSD = opt.WeekOSD;

                    GetOSDVideoConfig();
                }
                return HHERR_CODE.HH_SDK_SUCCESS;
            }
            else
                return HHERR_CODE.HH_FAILED;
        }

        /// <summary>
        /// Получить уровень бсезопасности
        /// </summary>
        /// <returns></returns>
        public override UserSecurityLevelType GetUserSecurityLevel()
        {
            // Marks a connection opened here only for this check, so the finally block closes it
            // and leaves existing sessions alone.
            bool logoffFl = false;
            HHERR_CODE res;
            try
            {
                // Without a logon handle the method connects first; a failed connect reports a
                // reception error.
                if (hLogon == IntPtr.Zero)
                {
                    res = Connect();

                    if (res != HHERR_CODE.HH_SDK_SUCCESS)
                        throw new CameraParamsReceptionException(_conString, "SecurityLevel", "");
                    logoffFl = true;
                }
                if (_hLogon == IntPtr.Zero)
                    throw new CameraParamsReceptionException(_conString, "SecurityLevel", "");


                //Естественно SDK даже не пытается шифровать данные.
                object confObj = null;
                // The outcome is judged by the returned object: anything other than USER_CONFIG
                // falls through to NotChecked.
                ExecNetClient.HHNET_GetServerConfig(hLogon, HHCMD_NET.HHCMD_GET_USER, 0u, out confObj);

                if (confObj is USER_CONFIG)
                {
                    // Name and Password are fixed byte buffers; decoding them as ASCII and
                    // splitting at NUL keeps the text before the first zero, e.g. "abc\0\0" gives
                    // "abc".
                    string[] login = Encoding.ASCII.GetString(((USER_CONFIG)confObj).Name).Split('\0');
                    string[] pass = Encoding.ASCII.GetString(((USER_CONFIG)confObj).Password).Split('\0');

                    // Only the user record at index 0 is compared; matching the connection's own
                    // credentials counts as Admin, and any other match result as Viewer.
                    if (login[0] == _conString.login && pass[0] == _conString.password)
                    {
                    
                       return UserSecurityLevelType.Admin;
                    }
                    return UserSecurityLevelType.Viewer;
                }
                
            }
            catch (ThreadAbortException) { }
            catch (CameraAuthException err)
            {
                // Authentication errors pass through unwrapped; all other errors become
                // GetUserSecurityLevelException.
                throw err;
            }
            catch (Exception err)
            {
                throw new GetUserSecurityLevelException(_conString, err);
            }
            finally
            {
                try
                {
                    // Disconnects only if this method made the connection.
                    if (logoffFl)
                        Disconnect();
                }
                catch (ThreadAbortException) { }
            }
            // Reached when the user query did not return a USER_CONFIG.
            return UserSecurityLevelType.NotChecked;
        }
        #endregion


        #region Обновление
        /// <summary>
        /// Lists the file filters offered for upload. CheckFirmwareModel also accepts .cod files,
        /// which are not listed here.
        /// </summary>
        public override FirmwareType[] GetFirmwareTypes()
        {
            return new FirmwareType[] {
                new FirmwareType("Kernel (*.uke)", "*.uke"),
                new FirmwareType("Special file (*.uot)", "*.uot"),
                new FirmwareType("Web (*.uwe)", "*.uwe"),
                new FirmwareType("ActiveX (*.uoc)", "*.uoc"),
                new FirmwareType("Settings template (*.bst)", "*.bst"),
                new FirmwareType("UDX file (*.udx)", "*.udx")
            };
        }

        public override CheckFirmwareStates CheckFirmwareModel(string file)
        {
            // The file must exist and its extension must match exactly with case, so "FW.UKE"
            // returns Error.
            if (File.Exists(file) && Path.GetExtension(file) == ".uke") //FIRM
                return CheckFirmwareStates.Success;
            else if (File.Exists(file) && Path.GetExtension(file) == ".uot") //Wizard
                return CheckFirmwareStates.Success;
            else if (File.Exists(file) && Path.GetExtension(file) == ".uwe") //Browser
                return CheckFirmwareStates.Success;
            else if (File.Exists(file) && Path.GetExtension(file) == ".uoc") //WebClient
                return CheckFirmwareStates.Success;
            else if (File.Exists(file) && Path.GetExtension(file) == ".cod") //MPEG4 Decoder
                return CheckFirmwareStates.Success;
            else if (File.Exists(file) && Path.GetExtension(file) == ".udx")
                return CheckFirmwareStates.Success;
            else if (File.Exists(file) && Path.GetExtension(file) == ".bst") //XMLTemplate
            {
                // A settings template is opened to read the camera model and system version it was
                // made for.
                TextTemplateRepositor rep = new TextTemplateRepositor();
                rep.Filename = file;

                List<SettingsItemDescription> parameters=new List<SettingsItemDescription>();

                string camModel = "";
                string sysVer = "";
                Guid sign = Guid.Empty;
                bool isCrypt = false;
                string calcPasswd = "";
                // The GUID is passed by value as Guid.Empty, while the model, version, encryption
                // flag and password come back by reference.
                rep.LoadParamsFromRepository(parameters, ref camModel, ref sysVer, sign, ref isCrypt, ref calcPasswd);

                // A template for another model returns Error. For this model, only an identical
                // system version on a connected camera returns Success; everything else returns
                // Warning.
                if (camModel == CamModel)
                {
                    try
                    {
                        if (_hLogon != IntPtr.Zero)
                        {
                            // GetSysConfig is called before _curSysOptions.SysVer is compared; any
                            // exception on this path returns Warning.
                            GetSysConfig();

                            if (sysVer == _curSysOptions.SysVer)
                                return CheckFirmwareStates.Success; //одинаковы

                            else return CheckFirmwareStates.Warning;//разные
                        }
                        else
                            return CheckFirmwareStates.Warning;
                    }
                    catch (Exception)
                    {
                        return CheckFirmwareStates.Warning;
                    }
                }
                else
                    return CheckFirmwareStates.Error;
            }
            else
                return CheckFirmwareStates.Error;
            
        }

        /// <summary>
        /// Every file passes the version check.
        /// </summary>
        public override CheckFirmwareStates CheckFirmwareVersion(string file)
        {
            //Проверять версию не будем
            return CheckFirmwareStates.Success;

        }
        #endregion

        #region Title

        /// <summary>
        /// Надо ли  проверять заголовок на входной символ
        /// </summary>
        /// <param name="title">заголовок</param>
        /// <param name="allowRule">допустимые символы</param>
        /// <param name="restrictedChar">ограниченные символы</param>
        /// <returns></returns>
        public override bool CheckTitle(string title, ref string allowRule, ref string restrictedChar)
        {
            //Если в камере - проверяем на въходной символ
            bool res = true;
            // Only titles rendered by the camera are restricted; software titles always pass.
            if (isHardwareTitleUsing)
            {
                // Both out values are reset, so earlier contents of restrictedChar are dropped
                // before the scan.
                allowRule = "a-z, A-Z, 0-9, (), -, .";
                restrictedChar = "";

                // Allowed are a-z, A-Z, 0-9 and the codes 40, 41, 32, 45, 46 and 95, that is ( )
                // space - . and _. Each other character is appended, repeats included, so "Cam#1!"
                // gives "#!" and false.
                foreach (char chr in title.ToCharArray())
                    if (chr < 97 || chr > 122) //a-z
                        if (chr < 65 || chr > 90) //A-Z
                            if (chr < 48 || chr > 57) //0-9
                                if (chr != 40 && chr != 41 && chr != 32 && chr != 45 && chr != 46 && chr != 95)
                                {
                                    restrictedChar += chr.ToString();
                                    res = false;
                                }
            }
            else
                res = true;
            return res;
        }
        
        #endregion

        #region Дефолтные параметры
        public override void SetDefaultParameter(bool isNetworkSettingsNotChange=false)
        {
            bool logoffFl = false;
            try
            {
                // A camera that is not connected is connected here and disconnected again in the
                // finally block.
                if (status != ConStatus.OK)
                {
                    Connect();
                    logoffFl = true;
                }
                if (_hLogon != IntPtr.Zero)
                {
                    // The restore command is sent only with a valid logon handle; otherwise the
                    // method goes straight to the reboot cycle.
                    HHERR_CODE err =
                        ExecNetClient.HHNET_SetServerConfig(_hLogon, HHCMD_NET.HHCMD_RESTORE, null, 0);

                    if (err != HHERR_CODE.HH_SDK_SUCCESS)
                        throw new SDKFunctionCallException("HHNET_SetServerConfig", "","");
                }
                // The reboot cycle runs after the restore so the status and reconnect flags follow
                // the camera's restart.
                baseRebootCam(this.RebootInterval);
            }
            catch (Exception err) { throw new SetDefaultCameraParameterException(_conString, err); }
            finally
            {
                if (logoffFl)
                    Disconnect();
            }
        }

        /// <summary>
        /// Установить параметры потока по умолчанию
        /// </summary>
        /// <param name="conString">строка подключения</param>
        
        public static void SetDefaultParameterAPI(ConString conString)
        {
            // Unlike RebootCam, HttpPort is used as is, with no fallback to 80 for zero.
            string uriString = "http://{0}:{1}/cgi-bin/factorydefault_cgi?user={2}&pwd={3}"
                        .Set(conString.ip,
                        conString.HttpPort,
                        conString.login, conString.password);
            WebRequest req = WebRequest.Create(uriString);

            // The request is sent by GetResponse, and its body is read and discarded; HTTP errors
            // propagate to the caller unwrapped.
            using (StreamReader sr = new StreamReader(WebRequest.Create(uriString).GetResponse().GetResponseStream()))
            {//Увы, не работает без чтения потока.
                sr.ReadToEnd();
            }
        }

        public override IAMDefaultConnectOptions GetDefaultConnectOptions()
        {
            ConString conString = new ConString();
            // Newer device types, from DVS_B6010 on, get one factory address and older ones
            // another; the SDK port 5000 and HTTP port 80 are the same for both.
            conString.ip = ((int)ChineseDeviceType >= (int)DVS_MACHINE_TYPE.DVS_B6010) ? "192.168.0.99" : "192.168.55.160";
            conString.HttpPort = 80;
            conString.port = 5000;
            conString.login = "admin";
            conString.password = "admin";

            IAMDefaultConnectOptions optioins = new DefaultConnectOptions();

            optioins.DefaultConString = conString;

            return optioins;
        }

        #endregion


        #region IAMCameraDOM Members
        /// <summary>
        /// Reads userdata record 129 and converts its byte array into an HH_DOOM_CONFIG structure;
        /// thread aborts pass through and other failures are wrapped.
        /// </summary>
        private HH_DOOM_CONFIG GET_HH_DOOM_CONFIG()
        {
            try
            {
                object dataObj = null;
                ExecNetClient.HHNET_GetServerConfig(hLogon, HHCMD_NET.HHCMD_GET_USERDATA, 129u, out dataObj);
                USERDATA_CONFIG userData = (USERDATA_CONFIG)dataObj;
                return (HH_DOOM_CONFIG)ToolsClass.ByteToStruct(userData.userData, typeof(HH_DOOM_CONFIG));
            }
            catch (ThreadAbortException err)
            {
                throw err;
            }
            catch (Exception err)
            {

                throw new CameraParamsReceptionException(conString, "DOM_CONFIG", err, "");
            }
        }

        private void SET_HH_DOOM_CONFIG(HH_DOOM_CONFIG domConfig)
        {
            HHERR_CODE res = HHERR_CODE.HH_SDK_SUCCESS;
            try
            {
                USERDATA_CONFIG userData = new USERDATA_CONFIG();
                // The structure is serialized and nDataLen records its real length before the
                // array is resized to 252 bytes. A 40-byte structure gives nDataLen 40 and 212
                // zero bytes of padding.
                userData.userData = ToolsClass.StructToByte(domConfig);
                userData.nDataLen = userData.userData.Length;
                Array.Resize<byte>(ref userData.userData, 252);
                res = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHCMD_SET_USERDATA, userData, 129);
            }
            catch (Exception err) { throw new CameraParamsSetException(conString, "DOM_CONFIG", err); }
            // An SDK error code is checked after the try, so it gets a CameraParamsSetException
            // without an inner exception.
            if (res != HHERR_CODE.HH_SDK_SUCCESS) throw new CameraParamsSetException(conString, "DOM_CONFIG");
        }
        #endregion

        public void SetDeviceID(uint DeviceID)
        {
            IntPtr devLogon = IntPtr.Zero;
            
            try
            {
                // A separate logon is opened just for this call, so hLogon and the instance's
                // connection state are not touched.
                ExecNetClient.HHNET_LogonServer(conString.ip, conString.port, "", conString.login,
                    conString.password, 0, out devLogon, IntPtr.Zero);

                TW2824_CTRL ctrl = new TW2824_CTRL();

                ctrl.Data = 0;
                ctrl.Page = 0;
                ctrl.RegNo = 0;
                ctrl.nReserved = new UInt32[8];
                // Item 0x333 carries the new ID in nReserved[1]; the other six entries are filled
                // with 0xCCCCCCCC, and the command goes to channel 0.
                ctrl.nReserved[0] = 0x333;
                ctrl.nReserved[1] = DeviceID;
                for (int i = 2; i < 8; i++)
                    ctrl.nReserved[i] = 0xCCCCCCCCU;

                HHERR_CODE err = ExecNetClient.HHNET_SetServerConfig(devLogon, HHCMD_NET.HHCMD_SET_TW2824, ctrl, 0);

                if (err != HHERR_CODE.HH_SDK_SUCCESS)
                    throw new SDKFunctionCallException("HHCMD_SET_TW2824", this.conString.ip, err.ToString());

            }
            catch (Exception err)
            {
                // CameraParamsSetException passes through as is; other errors, including SDK
                // failures, are wrapped with the "SysConfig" label.
                if (err is CameraParamsSetException) throw err;
                else throw new CameraParamsSetException(conString, "SysConfig", err);
            }
            finally
            {
                // The temporary logon is closed whenever a handle was obtained, even when the
                // write failed.
                if (devLogon != IntPtr.Zero)
                    ExecNetClient.HHNET_LogoffServer(devLogon);
            }
        }


    }
}
