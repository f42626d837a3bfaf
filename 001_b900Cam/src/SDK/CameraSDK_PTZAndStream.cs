/*
 * Reads and writes the camera's PTZ serial-port settings, uploads a PTZ protocol file, and opens
 * and closes the live video channel through the native HHNET client. An upload reports progress
 * through a timer: UploadPTZProtocol starts it, fileUploadProgressTimer_Elapsed advances and
 * reports the percentage, and b900CamSDK_FileUploadFinished tears it down once the finished event
 * fires. The upload members share _uploadPercent, _uploadPath, updateInProgress and
 * fileUploadProgressTimer. GetVideoStream and CloseVideoStream serialize on videoStreamLockObject
 * and share hOpenChannel, the pinned stream callback and pingTimer. pingTimerElapsed watches for
 * stalled frames and closes and reopens the channel through cameraCloseChannel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

using Peldatro.BSeries.CamSettings;
using Peldatro.Camera;
using Peldatro.Net;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;

namespace b900Cam.SDK
{
    public partial class CameraSDK : BSeriesBaseCamera, ISDKTransmittedParameters, ITransmittedParameters
    {
        #region Event handlers

        /// <summary>
        /// Process event Timer.Elapsed of upload fw progress timer.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void fileUploadProgressTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Every tick reports the current value first, so subscribers also see values that no
            // branch below changes; values from 0 to 49 are only reported, since this handler does
            // not advance them.
            OnFileUploadInProgress(this, _uploadPath, _uploadPercent);

            // Between 51 and 94 the value climbs by one per tick; at the 1000 ms interval set
            // below, going from 51 to 95 takes 44 ticks, about 44 seconds.
            if (_uploadPercent > 50 && _uploadPercent < 95)
            {
                _uploadPercent++;
            }
            else if (_uploadPercent == 50)
            {
                // Stepping past 50 before disconnecting means the next tick enters the climbing
                // branch and this block runs only once.
                _uploadPercent++;
                fileUploadProgressTimer.Interval = 1000;
                // отключаемся и запускаем ожидание готовности к сеансу работы
                DisconnectAndStartWaitingForAvialability(getRebootIntervalByCamModelForUpdateFirmware(), ConnectInterval);
            }
            else if (_uploadPercent == 95)
            {
                // если работоспособность получена, то прогресс обновления ставим на 100 %
                if (status == ConStatus.Plug_Off)
                {
                    // Stays at 95 on each tick until one of these two conditions holds, so the
                    // timer keeps polling status and FinishConnectTime once per second.
                    _uploadPercent = 100;
                }
                // если период ожидания работоспособности камеры истёк, 
                // а попытка получения работоспособности была, но успехом не увенчалась,
                // то прогресс обновления ставим в -1 (аварийная ситуация)
                else if (status != ConStatus.Rebooting && rebootInfo == null && DateTime.Compare(DateTime.Now, FinishConnectTime) >= 0)
                {
                    // -1 is not a progress value but a failure marker that the branch at the
                    // bottom turns into a failed finish.
                    _uploadPercent = -1;
                }
            }
            else if (_uploadPercent == 100)
            {
                // The timer is stopped before the final events are raised, so no later tick
                // reports 100 again or raises a second finish.
                fileUploadProgressTimer.Stop();
                // посылаем событие, индицирующее, что обновление 100 % завершилось
                // необходимо для завершения показа индикации выполнения процесса обновления FW
                // т.к. на событие OnFileUploadFinished подписан обработчик клиентского приложения,
                // а последний завершает индикацию обновления для пользователя, и т.к. порядок вызова делегатов зависит от порядка подписки на событие
                // необходимо инициировать вызов camera.FileUploadFinished именно из этого события (т.е. camera.FileUploadInProgerss)
                OnFileUploadInProgress(this, _uploadPath, _uploadPercent);
                // Raising the finished event runs b900CamSDK_FileUploadFinished among its
                // subscribers, which resets the percentage and disposes this timer.
                OnFileUploadFinished(this, _uploadPath, true);
            }
            else if (_uploadPercent == -1)
            {
                fileUploadProgressTimer.Stop();
                OnFileUploadFinished(this, _uploadPath, false);
            }
        }

        /// <summary>
        /// Camera.FileUploadFinished event handler.
        /// </summary>
        /// <param name="sender">Event sender (camera).</param>
        /// <param name="path">Path of file</param>
        /// <param name="status">Operation result</param>
        private void b900CamSDK_FileUploadFinished(IAMCamera sender, string path, bool status)
        {
            // Restores the idle upload state so a new UploadPTZProtocol call starts from 0 with no
            // path.
            _uploadPercent = 0;
            _uploadPath = String.Empty;
            updateInProgress = false;

            // Unsubscribes itself so each upload attaches the handler once and a later upload does
            // not run it twice; the timer is unhooked before disposal so a pending Elapsed cannot
            // reach fileUploadProgressTimer_Elapsed afterwards.
            FileUploadFinished -= b900CamSDK_FileUploadFinished;
            if (fileUploadProgressTimer != null)
            {
                fileUploadProgressTimer.Stop();
                fileUploadProgressTimer.Elapsed -= fileUploadProgressTimer_Elapsed;
                fileUploadProgressTimer.Dispose();
                fileUploadProgressTimer = null;
            }
        }

        #endregion

        #region Getting the types of supported firmware

        /// <summary>
        /// Получает типы поддерживаемой камерой прошивки.
        /// </summary>
        /// <returns>Типы поддерживаемой камерой прошивки.</returns>
        public override FirmwareType[] GetFirmwareTypes()
        {
            // Each entry pairs a display label with a file-dialog mask, six in all.
            return new FirmwareType[6] { new FirmwareType("Kernel (*.uke)", "*.uke"),
                                           new FirmwareType("Special file (*.uot)", "*.uot"),
                                           new FirmwareType("Web (*.uwe)", "*.uwe"),
                                           new FirmwareType("ActiveX (*.uoc)", "*.uoc"),
                                           new FirmwareType("Settings template (*.bst)", "*.bst"),
                                           new FirmwareType("UDX file (*.udx)", "*.udx") };
        }

        /// <summary>
        /// Получает статус, характеризующий результат выполнения операции проверки 
        /// файла прошивки для камеры.
        /// </summary>
        /// <param name="fullPath">Путь к файлу прошивки.</param>
        /// <returns>Статус, характеризующий результат выполнения операции 
        /// проверки файла прошивки для камеры.</returns>
        public override CheckFirmwareStates CheckFirmwareModel(string fullPath)
        {
            // Validation order matters for callers: an empty path throws before the file system is
            // touched, and a missing file throws before the extension is examined.
            if (fullPath.IsNullOrEmpty())
            {
                throw new ArgumentNullException("file");
            }

            if (!File.Exists(fullPath))
            {
                throw new System.IO.FileNotFoundException(string.Format(b900Messages.MSG_FileNotFound, fullPath));
            }

            // Acceptance depends on the extension alone, with the leading dot that
            // Path.GetExtension returns, for example ".uke" from "a.uke"; the file's content is
            // never opened, and the list also accepts ".cod", which GetFirmwareTypes does not
            // offer.
            if (Path.GetExtension(fullPath).ContainsIn(".bst", ".uke", ".uot", ".uwe", ".uoc", ".cod", ".udx"))
            {
                return CheckFirmwareStates.CorrectFirmware;
            }
            else
            {
                return CheckFirmwareStates.NotCorrectModelFirmware;
            }
        }

        #endregion

        #region Publics PTZ Port & Camera_PTZ properties, methods

        /// <summary>
        /// Gets current PTZ protocol configuration.
        /// </summary>
        /// <returns></returns>
        public override PTZProtocolConfig GetPTZProtocolConfig()
        {
            // Returns null instead of a configuration when the camera has no pan, tilt, brush or
            // PTZ-protocol update support, or when the model string contains "B130"; callers must
            // treat null as unsupported.
            if ((!isPanSupported && !isTiltSupported && !isBrushSupported && !IsUpdatePTZProtocolSupported) ||
                    ExtensionMethods.ContainsIn(_camModel, "B130"))
            {
                return null;
            }

            // проверка уровня доступа для метода
            CheckSecurityLevel(sl => sl == UserSecurityLevelType.Administrator);

            // From here on the method returns a configuration object, possibly empty, never null.
            PTZProtocolConfig result = new PTZProtocolConfig();

            // Channels 4 and above get the empty configuration without any device query.
            if (_conString.channel >= 4)
            {
                return result;
            }

            // A ThreadAbortException caught below leaves result with whatever was filled before
            // the abort and still returns it.
            try
            {
                PortConfiguration com485 = new PortConfiguration();
                PortConfiguration com232 = new PortConfiguration();

                DVS_Parameter_New vsParamsN;
                int[] ccChannelsAdress;

                // New and old models deliver the same data in different parameter structures; in
                // both, index 0 of YunTaiInfo and sysCom is the RS485 port and index 1 is RS232.
                if (IsNewModel)
                {
                    vsParamsN = getDVSParameterNew();

                    // The name bytes are decoded as ASCII and cut at the first NUL character, so
                    // bytes "ABC\0\0" give "ABC".
                    com485.ProtocolName = ToolsClass.ByteToStr(vsParamsN.YunTaiInfo[0].Name, Encoding.ASCII).Split((char)0)[0];
                    // The single address comes from the current channel; the per-channel address
                    // array is filled only for cameras with more than one channel.
                    result.DeviceAddress = vsParamsN.sysVideo[_conString.channel].YTAddr;
                    if (ChannelNum > 1)
                    {
                        ccChannelsAdress = new int[ChannelNum];
                        for (int i = 0; i < ChannelNum; i++)
                        {
                            ccChannelsAdress[i] = vsParamsN.sysVideo[i].YTAddr;
                        }
                        result.DevicesAddresses = ccChannelsAdress;
                    }

                    com485.BaudRate = vsParamsN.sysCom[0].Baudrate;
                    com485.Type = PortType.RS485;
                    // Device codes 0 to 4 map to None, Space, Odd, Even and Flag; any other code
                    // leaves Check as the new PortConfiguration had it.
                    switch (vsParamsN.sysCom[0].CheckType)
                    {
                        case 0:
                            com485.Check = CheckType.None;
                            break;
                        case 1:
                            com485.Check = CheckType.Space;
                            break;
                        case 2:
                            com485.Check = CheckType.Odd;
                            break;
                        case 3:
                            com485.Check = CheckType.Even;
                            break;
                        case 4:
                            com485.Check = CheckType.Flag;
                            break;
                    }
                    switch (vsParamsN.sysCom[0].Flowctrl)
                    {
                        case 0:
                            com485.FlowCtrl = FlowControl.None;
                            break;
                        case 1:
                            com485.FlowCtrl = FlowControl.Hard;
                            break;
                        case 2:
                            com485.FlowCtrl = FlowControl.Soft;
                            break;
                    }
                    com485.DataBit = vsParamsN.sysCom[0].Databit;
                    com485.StopBit = vsParamsN.sysCom[0].Stopbit;

                    // The RS232 port is read the same way as RS485, from index 1 of each array.
                    com232.ProtocolName = ToolsClass.ByteToStr(vsParamsN.YunTaiInfo[1].Name, Encoding.ASCII).Split((char)0)[0];
                    com232.Type = PortType.RS232;
                    com232.BaudRate = vsParamsN.sysCom[1].Baudrate;
                    com232.DataBit = vsParamsN.sysCom[1].Databit;
                    com232.StopBit = vsParamsN.sysCom[1].Stopbit;
                    switch (vsParamsN.sysCom[1].CheckType)
                    {
                        case 0:
                            com232.Check = CheckType.None;
                            break;
                        case 1:
                            com232.Check = CheckType.Space;
                            break;
                        case 2:
                            com232.Check = CheckType.Odd;
                            break;
                        case 3:
                            com232.Check = CheckType.Even;
                            break;
                        case 4:
                            com232.Check = CheckType.Flag;
                            break;
                    }
                    switch (vsParamsN.sysCom[1].Flowctrl)
                    {
                        case 0:
                            com232.FlowCtrl = FlowControl.None;
                            break;
                        case 1:
                            com232.FlowCtrl = FlowControl.Hard;
                            break;
                        case 2:
                            com232.FlowCtrl = FlowControl.Soft;
                            break;
                    }
                }
                else
                {
                    // Old-model branch with the same mapping as above; addresses are read from the
                    // older DVS_Parameter layout.
                    DVS_Parameter vsParams = getDVSParameter();

                    com485.ProtocolName = ToolsClass.ByteToStr(vsParams.YunTaiInfo[0].Name, Encoding.ASCII).Split((char)0)[0];
                    result.DeviceAddress = vsParams.sysVideo[_conString.channel].YTAddr;
                    if (ChannelNum > 1)
                    {
                        ccChannelsAdress = new int[ChannelNum];
                        for (int i = 0; i < ChannelNum; i++)
                        {
                            ccChannelsAdress[i] = vsParams.sysVideo[i].YTAddr;
                        }
                    }

                    com485.BaudRate = vsParams.sysCom[0].Baudrate;
                    switch (vsParams.sysCom[0].CheckType)
                    {
                        case 0:
                            com485.Check = CheckType.None;
                            break;
                        case 1:
                            com485.Check = CheckType.Space;
                            break;
                        case 2:
                            com485.Check = CheckType.Odd;
                            break;
                        case 3:
                            com485.Check = CheckType.Even;
                            break;
                        case 4:
                            com485.Check = CheckType.Flag;
                            break;
                    }
                    switch (vsParams.sysCom[0].Flowctrl)
                    {
                        case 0:
                            com485.FlowCtrl = FlowControl.None;
                            break;
                        case 1:
                            com485.FlowCtrl = FlowControl.Hard;
                            break;
                        case 2:
                            com485.FlowCtrl = FlowControl.Soft;
                            break;
                    }
                    com485.Type = PortType.RS485;
                    com485.DataBit = vsParams.sysCom[0].Databit;
                    com485.StopBit = vsParams.sysCom[0].Stopbit;

                    com232.Type = PortType.RS232;
                    com232.ProtocolName = ToolsClass.ByteToStr(vsParams.YunTaiInfo[1].Name, Encoding.ASCII).Split((char)0)[0];
                    com232.BaudRate = vsParams.sysCom[1].Baudrate;
                    com232.DataBit = vsParams.sysCom[1].Databit;
                    com232.StopBit = vsParams.sysCom[1].Stopbit;
                    switch (vsParams.sysCom[1].CheckType)
                    {
                        case 0:
                            com232.Check = CheckType.None;
                            break;
                        case 1:
                            com232.Check = CheckType.Space;
                            break;
                        case 2:
                            com232.Check = CheckType.Odd;
                            break;
                        case 3:
                            com232.Check = CheckType.Even;
                            break;
                        case 4:
                            com232.Check = CheckType.Flag;
                            break;
                    }
                    switch (vsParams.sysCom[1].Flowctrl)
                    {
                        case 0:
                            com232.FlowCtrl = FlowControl.None;
                            break;
                        case 1:
                            com232.FlowCtrl = FlowControl.Hard;
                            break;
                        case 2:
                            com232.FlowCtrl = FlowControl.Soft;
                            break;
                    }
                }

                // The allowed-value lists are fixed here and are the same for both ports and both
                // models; they are not read from the device.
                com485.AllowBaudRate.AddRange(new int[] { 300, 600, 1200, 2400, 4800, 9600, 14400, 19200, 38400, 56000, 57600, 115200, 128000, 256000 });
                com485.AllowCheck.AddRange(new CheckType[] { CheckType.None, CheckType.Space, CheckType.Odd, CheckType.Even, CheckType.Flag });
                com485.AllowDataBit.AddRange(new byte[] { 5, 6, 7, 8 });
                com485.AllowFlowControl.AddRange(new FlowControl[] { FlowControl.None, FlowControl.Hard, FlowControl.Soft });
                com485.AllowStopBit.AddRange(new byte[] { 1, 2 });

                com232.AllowBaudRate.AddRange(new int[] { 300, 600, 1200, 2400, 4800, 9600, 14400, 19200, 38400, 56000, 57600, 115200, 128000, 256000 });
                com232.AllowCheck.AddRange(new CheckType[] { CheckType.None, CheckType.Space, CheckType.Odd, CheckType.Even, CheckType.Flag });
                com232.AllowDataBit.AddRange(new byte[] { 5, 6, 7, 8 });
                com232.AllowFlowControl.AddRange(new FlowControl[] { FlowControl.None, FlowControl.Hard, FlowControl.Soft });
                com232.AllowStopBit.AddRange(new byte[] { 1, 2 });

                result.IsAllowFileProtocol = true;

                // Only the RS485 protocol name is offered as an allowed protocol name.
                result.AllowProtocolName.Add(com485.ProtocolName);

                // The RS485 entry is added first and RS232 second; SetPTZProtocolConfig finds them
                // by Type, not by position.
                result.PortConfigurationList.Add(com485);
                result.PortConfigurationList.Add(com232);
            }
            catch (ThreadAbortException ex)
            {
                // Some another thread is trying to abort this thread.
                // It could be inability of camera, network problems and etc. This case is normal.
            }
            catch (Exception er)
            {
                // Any device or parsing failure reaches the caller as
                // CameraParamsReceptionException with the original as inner exception.
                throw new CameraParamsReceptionException(_conString, "GetPTZProtocolConfig", er, "");
            }
            return result;
        }

        /// <summary>
        /// Sets PTZ protocol configuration.
        /// </summary>
        /// <param name="value">PTZ protocol configuration.</param>
        /// <returns>Operation result.</returns>
        public override VideoSource.HHERR_CODE SetPTZProtocolConfig(PTZProtocolConfig value)
        {
            // Null is rejected before the security check and before any device traffic.
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // проверка уровня доступа для метода
            CheckSecurityLevel(sl => sl == UserSecurityLevelType.Administrator);

            // Channels 4 and above are refused with ERR_INTERNAL rather than an exception,
            // matching the empty result GetPTZProtocolConfig gives for them.
            if (_conString.channel >= 4)
            {
                return HHERR_CODE.ERR_INTERNAL;
            }

            // isLogon records whether this call opened the session, so the finally block logs off
            // only a session it started.
            bool isLogon = false;
            HHERR_CODE res = HHERR_CODE.NO_ERROR;

            try
            {
                isLogon = LogOn();

                COM_CONFIG rs485Conf = new COM_CONFIG();
                COM_CONFIG rs232Conf = new COM_CONFIG();

                DVS_Parameter_New vsParamsN;

                if (IsNewModel)
                {
                    vsParamsN = getDVSParameterNew();

                    // The device's current structure is read first and only the address fields are
                    // changed, so every other field is written back as read.
                    if (channelNum > 1)
                    {
                        // The loop rewrites _conString.channel for each index; the saved value is
                        // restored after the loop so the caller's channel is unchanged afterwards.
                        uint _chNum = this._conString.channel;
                        try
                        {
                            for (uint i = 0; i < channelNum; i++)
                            {
                                _conString.channel = i;
                                // Convert.ToInt16 throws for values outside the Int16 range, and a
                                // DevicesAddresses array shorter than channelNum throws on
                                // indexing; either exception ends the loop at that channel and is
                                // absorbed by the empty catch, so later channels are not written.
                                vsParamsN.sysVideo[i].YTAddr = Convert.ToInt16(value.DevicesAddresses[i]);
                                setVideoConfigNew(vsParamsN.sysVideo[i]);
                                // Pauses 100 ms between per-channel writes, so four channels take
                                // at least 400 ms.
                                Thread.Sleep(100);
                            }
                        }
                        catch
                        { }
                        // Runs after the try/catch, so the channel is restored even when the loop
                        // stopped early.
                        this._conString.channel = _chNum;
                    }
                    else
                    {
                        // The cast to Int16 is unchecked by default, so 70000 is stored as 4464
                        // (70000 - 65536).
                        vsParamsN.sysVideo[_conString.channel].YTAddr = (Int16)value.DeviceAddress;
                        setVideoConfigNew(vsParamsN.sysVideo[_conString.channel]);
                    }
                    // Starting from the device's own port structures keeps any field this method
                    // does not set at its current device value.
                    rs485Conf = vsParamsN.sysCom[0];
                    rs232Conf = vsParamsN.sysCom[1];
                }
                else
                {
                    DVS_Parameter vsParams = getDVSParameter();

                    // Old models store the address as a byte; in the default unchecked context 300
                    // becomes 44 (300 - 256).
                    vsParams.sysVideo[_conString.channel].YTAddr = (byte)value.DeviceAddress;
                    setVideoConfig(vsParams.sysVideo[_conString.channel]);

                    rs485Conf = vsParams.sysCom[0];
                    rs232Conf = vsParams.sysCom[1];
                }

                // If the list holds several ports of one type, the last one found wins.
                PortConfiguration rs485 = null;
                PortConfiguration rs232 = null;

                foreach (PortConfiguration port in value.PortConfigurationList)
                {
                    if (port.Type == PortType.RS485)
                    {
                        rs485 = port;
                    }
                    if (port.Type == PortType.RS232)
                    {
                        rs232 = port;
                    }
                }

                // RS485 is required and RS232 is optional; this exception is caught by the outer
                // catch and rewrapped as a CameraParamsSetException for SetPTZProtocolConfig.
                if (rs485 == null)
                {
                    throw new Peldatro.Camera.CameraParamsSetException(_conString, "rs485Conf");
                }
                if (res == HHERR_CODE.NO_ERROR)
                {
                    // Reverse of the mapping in GetPTZProtocolConfig: None, Space, Odd, Even and
                    // Flag become codes 0 to 4, and None, Hard and Soft flow control become 0 to
                    // 2.
                    rs485Conf.Baudrate = rs485.BaudRate;
                    switch (rs485.Check)
                    {
                        case CheckType.None:
                            rs485Conf.CheckType = 0;
                            break;
                        case CheckType.Space:
                            rs485Conf.CheckType = 1;
                            break;
                        case CheckType.Odd:
                            rs485Conf.CheckType = 2;
                            break;
                        case CheckType.Even:
                            rs485Conf.CheckType = 3;
                            break;
                        case CheckType.Flag:
                            rs485Conf.CheckType = 4;
                            break;
                    }
                    switch (rs485.FlowCtrl)
                    {
                        case FlowControl.None:
                            rs485Conf.Flowctrl = 0;
                            break;
                        case FlowControl.Hard:
                            rs485Conf.Flowctrl = 1;
                            break;
                        case FlowControl.Soft:
                            rs485Conf.Flowctrl = 2;
                            break;
                    }
                    rs485Conf.Databit = rs485.DataBit;
                    rs485Conf.Stopbit = rs485.StopBit;

                    // Without an RS232 entry, rs232Conf keeps the values read from the device and
                    // is not sent.
                    if (rs232 != null)
                    {
                        rs232Conf.Baudrate = rs232.BaudRate;
                        rs232Conf.Databit = rs232.DataBit;
                        rs232Conf.Stopbit = rs232.StopBit;
                        switch (rs232.Check)
                        {
                            case CheckType.None:
                                rs232Conf.CheckType = 0;
                                break;
                            case CheckType.Space:
                                rs232Conf.CheckType = 1;
                                break;
                            case CheckType.Odd:
                                rs232Conf.CheckType = 2;
                                break;
                            case CheckType.Even:
                                rs232Conf.CheckType = 3;
                                break;
                            case CheckType.Flag:
                                rs232Conf.CheckType = 4;
                                break;
                        }
                        switch (rs232.FlowCtrl)
                        {
                            case FlowControl.None:
                                rs232Conf.Flowctrl = 0;
                                break;
                            case FlowControl.Hard:
                                rs232Conf.Flowctrl = 1;
                                break;
                            case FlowControl.Soft:
                                rs232Conf.Flowctrl = 2;
                                break;
                        }
                    }
                    // The final argument selects the port slot, 0 for RS485 and 1 for RS232,
                    // matching the array indexes used when reading.
                    res = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.NET_COMM_CONFIG, rs485Conf, 0, true);
                    // RS232 is written only after RS485 succeeded, so a failed first write returns
                    // its code with RS232 untouched.
                    if (res == HHERR_CODE.NO_ERROR && rs232 != null)
                    {
                        res = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.NET_COMM_CONFIG, rs232Conf, 1, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a missing RS485 entry, reaches the caller as
                // CameraParamsSetException; the logoff in finally still runs.
                throw new Peldatro.Camera.CameraParamsSetException(_conString, "SetPTZProtocolConfig", ex);
            }
            finally
            {
                // LogOff runs on success, error and exception alike, but only for a session this
                // call opened.
                if (isLogon)
                {
                    LogOff();
                }
            }
            return res;
        }

        /// <summary>
        /// Uploads PTZ protocol.
        /// </summary>
        /// <param name="fullPath">Path to file data.</param>
        /// <returns>Operation result.</returns>
        public override VideoSource.HHERR_CODE UploadPTZProtocol(string fullPath)
        {
            if (fullPath.IsNullOrEmpty())
            {
                throw new ArgumentNullException("file");
            }
            // The upload is allowed only while the camera is in the Plug_Off status; any other
            // status throws before the security check and before any network call.
            if (status != ConStatus.Plug_Off)
            {
                throw new Peldatro.Camera.CameraConnectionException(_conString.ip, _conString.login);
            }

            // проверка уровня доступа для метода
            CheckSecurityLevel(sl => sl == UserSecurityLevelType.Administrator);

            HHERR_CODE result = HHERR_CODE.NO_ERROR;
            try
            {
                // The native call uses the already open hLogon session; this method does not log
                // on itself.
                result = ExecNetClient.HHNET_Update(hLogon, UPDATE_TYPE.UPDATE_TYPE_PTZ, fullPath);

                if (result == HHERR_CODE.NO_ERROR)
                {
                    _uploadPercent = 0;
                    _uploadPath = fullPath;
                    updateInProgress = true;

                    // The cleanup handler is attached only on success, so a failed start leaves no
                    // subscription behind.
                    FileUploadFinished += b900CamSDK_FileUploadFinished;

                    // A fresh timer is created for each upload at a 100 ms interval;
                    // fileUploadProgressTimer_Elapsed switches it to 1000 ms once the percentage
                    // reaches 50.
                    fileUploadProgressTimer = new System.Timers.Timer();
                    fileUploadProgressTimer.Interval = 100;
                    fileUploadProgressTimer.Elapsed += fileUploadProgressTimer_Elapsed;

                    fileUploadProgressTimer.Start();

                }
                else
                {
                    // A rejected upload is reported through the finished event at once with false,
                    // and no timer is started.
                    OnFileUploadFinished(this, fullPath, false);
                }
            }
            catch (Exception ex)
            {
                // Undoes any state set above so the next upload starts clean; _uploadPercent is
                // left as it was.
                _uploadPath = String.Empty;
                updateInProgress = false;

                FileUploadFinished -= b900CamSDK_FileUploadFinished;
                if (fileUploadProgressTimer != null)
                {
                    fileUploadProgressTimer.Stop();
                    fileUploadProgressTimer.Elapsed -= fileUploadProgressTimer_Elapsed;
                    fileUploadProgressTimer.Dispose();
                    fileUploadProgressTimer = null;
                }
                // The native error code is returned only when no exception occurs; exceptions are
                // rethrown as CameraParamsSetException.
                throw new Peldatro.Camera.CameraParamsSetException(_conString, "UploadPTZProtocol", ex);
            }
            return result;
        }

        #endregion

        #region Stream
        /// <summary>
        /// Gets the video stream.
        /// </summary>
        /// <returns>Operation result.</returns>
        public override HHERR_CODE GetVideoStream()
        {
            // If the lock is not obtained within 10 seconds the method still runs, and finally
            // releases the lock only when it was taken.
            bool lockTaken = Monitor.TryEnter(videoStreamLockObject, 10000);
            try
            {
                // In_Process refuses the call with ERR_INTERNAL; Disconnected is reset to Plug_Off
                // so that a camera marked Disconnected by an earlier failure gets a fresh attempt.
                switch (status)
                {
                    case ConStatus.In_Process:
                        return HHERR_CODE.ERR_INTERNAL;
                    case ConStatus.Disconnected:
                        status = ConStatus.Plug_Off;
                        break;
                }

                // Any other status means the camera is not ready: the flag is set, any old channel
                // is closed, and the exception thrown here keeps the camera's status in the catch
                // below.
                if (status != ConStatus.Plug_Off)
                {
                    _needGetVideoStreamFl = true;

                    CloseVideoStream();

                    throw new GetVideoStreamFromUnconnectedDeviceException(_conString);
                }

                // A channel that is already open makes the call idempotent; nothing is reopened.
                if (hOpenChannel != IntPtr.Zero)
                {
                    return HHERR_CODE.NO_ERROR;
                }

                // The profile list is refreshed before CurrentProfile is read, and its options are
                // used both for stream info and for the settings-changed notification below.
                RefreshAvailableProfiles();

                var streamOpts = CurrentProfile.ProfileOptions;

                UpdateStreamInfo(streamOpts);

                if (hLogon == IntPtr.Zero)
                {
                    throw new CameraStreamReceivingException(_conString);
                }

                // The resolution is reset to 0x0 so that a size from an earlier stream is not
                // reported for the new one.
                camResolution = new VideoResolution(0, 0);

                HHOPEN_CHANNEL_INFO info = new HHOPEN_CHANNEL_INFO();

                info.protocolType = GetTransportProtocolTypeForStreamInfo();
                // The callback is passed to native code, so the delegate must stay reachable for
                // as long as the channel can call it.
                info.funcStreamCallback = new ChannelStreamCallback(newFrameReceived);
                info.pCallbackContext = IntPtr.Zero;
                info.dwClientID = (int)openChannelId;

                // Frees the handle from any earlier open before allocating a new one, so each open
                // keeps one pinned callback.
                gcChStreamCallBackFree();

                // A GCHandle keeps the delegate from being collected while only native code holds
                // a pointer to it; storPtr keeps a further managed reference.
                gcChStreamCallBack = GCHandle.Alloc(info.funcStreamCallback);
                storPtr.Add(info.funcStreamCallback);

                // The profile key goes into the bits above the lowest 8 and the channel into the
                // lowest 8: profile key 1 and channel 2 give 256 + 2 = 258 (0x102).
                info.nOpenChannel = Convert.ToUInt32(CurrentProfile.ProfileKey);
                info.nOpenChannel = info.nOpenChannel << 8;
                info.nOpenChannel = info.nOpenChannel + _conString.channel;

                IntPtr openResult = IntPtr.Zero;

                HHERR_CODE connectResult = ExecNetClient.HHNET_OpenChannel(_conString.ip, _conString.port, DeviceName,
                                                                            _conString.login, _conString.password,
                                                                            info, out openResult, IntPtr.Zero);
                // A failed open throws, and the catch below marks the camera Disconnected and
                // closes the stream.
                if (connectResult != HHERR_CODE.NO_ERROR)
                {
                    throw new SDKFunctionCallException("HHNET_OpenChannel", _conString.ip, connectResult.ToString());
                }

                // Counters are reset only after a successful open, so statistics start with the
                // new channel.
                streamInfo.InitCounts();

                // The watchdog starts only if it is not already running; pingTimerElapsed compares
                // lastSuccessReadTime against videoLostTimeout on each tick.
                if (!pingTimer.Enabled)
                {
                    pingTimer.Start();
                }

                // The handle is stored last, so the zero check at the top of this method and in
                // cameraCloseChannel sees an open channel only after the open has succeeded.
                VideoStreamState = StreamState.InitStream;

                hOpenChannel = openResult;

                // The settings query runs only when a listener exists; its failure goes through
                // the catch below and closes the stream that was just opened.
                if (cameraSettingsChanged != null)
                {
                    SysOptions camOpts = (SysOptions)GetSysConfig();

                    SendCameraSettingsChanged(streamOpts, camOpts, _protocol);
                }
            }
            catch (ThreadAbortException ex)
            {
                // Some another thread is trying to abort this thread.
                // It could be inability of camera, network problems and etc. This case is normal.
                return HHERR_CODE.ERR_INTERNAL;
            }
            catch (Exception ex)
            {
                // Marking the camera Disconnected lets the next call fall through the Disconnected
                // case above and try again. A camera that was not ready keeps its status.
                if (!(ex is GetVideoStreamFromUnconnectedDeviceException))
                {
                    status = ConStatus.Disconnected;
                }

                // Closes whatever was opened before the failure; CloseVideoStream takes the same
                // lock, and because Monitor is reentrant this thread can enter it again while
                // holding it.
                CloseVideoStream();

                throw new CameraStreamReceivingException(_conString, ex);
            }
            finally
            {
                // The lock is released only when TryEnter succeeded, because Monitor.Exit on a
                // lock not held throws SynchronizationLockException.
                if (lockTaken)
                {
                    Monitor.Exit(videoStreamLockObject);
                }
            }
            return HHERR_CODE.NO_ERROR;
        }

        /// <summary>
        /// Closes the video stream.
        /// </summary>
        public override void CloseVideoStream()
        {
            // Uses the same lock and the same 10 second wait as GetVideoStream, so opening and
            // closing do not interleave when the lock is obtained.
            bool lockTaken = Monitor.TryEnter(videoStreamLockObject, 10000);
            try
            {
                // The base class closes its part of the stream first, then the native channel is
                // closed.
                base.CloseVideoStream();

                // A ThreadAbortException is absorbed, and any other failure is rethrown as
                // CameraStreamDisconnectionException.
                cameraCloseChannel();
            }
            catch (ThreadAbortException ex)
            {
                // Some another thread is trying to abort this thread.
                // It could be inability of camera, network problems and etc. This case is normal.
            }
            catch (Exception ex)
            {
                throw new CameraStreamDisconnectionException(_conString, ex);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(videoStreamLockObject);
                }
            }
        }

        /// <summary>
        /// Check of video stream availability.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pingTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // SignalTime is when the timer fired; with a videoLostTimeout of 5000 and a last
                // successful read 6 seconds earlier, 6 s > 5 s triggers a reconnect. The Enabled
                // test skips ticks queued before an earlier Stop.
                if (e.SignalTime - lastSuccessReadTime > new TimeSpan(0, 0, 0, 0, videoLostTimeout) && pingTimer.Enabled)
                {
                    // The timer is stopped first so that overlapping Elapsed calls on other pool
                    // threads do not start a second reconnect.
                    pingTimer.Stop();

                    VideoStreamState = StreamState.ResetStream;
                    status = ConStatus.Streaming_lost;

                    _needReconnect = true;

                    // The finally ensures the reconnect attempt runs even when closing the old
                    // channel throws.
                    try
                    {
                        cameraCloseChannel();
                    }
                    finally
                    {
                        // TimeSpan.Zero is the value passed for the reconnect attempt;
                        // GetVideoStream restarts the watchdog once a channel opens again.
                        GetVideoStreamWithConnect(TimeSpan.Zero);
                    }
                }
            }
            catch (Exception ex)
            {
                // Elapsed runs on a pool thread with no caller, so exceptions are published
                // instead of rethrown.
                ExceptionManager.Publish(ex);
            }
        }

        /// <summary>
        /// Closes the native channel on a helper thread with a 5 second limit, then stops the
        /// watchdog and resets stream state; an SDK error or timeout is thrown wrapped in
        /// CloseChannelException.
        /// </summary>
        private void cameraCloseChannel()
        {
            try
            {
                HHERR_CODE error = HHERR_CODE.NO_ERROR;

                bool isLocked = false;
                try
                {
                    // The ref overload sets isLocked only when the lock was really acquired, so
                    // the finally releases it only in that case.
                    System.Threading.Monitor.Enter(cameraCloseChannelLockObj, ref isLocked);
                    // Returning here when no channel is open also skips the watchdog stop and
                    // state reset below.
                    if (hOpenChannel == IntPtr.Zero)
                    {
                        return;
                    }

                    // The handle is copied and the field cleared while the lock is held, so a
                    // concurrent caller finds zero and returns instead of closing the same handle
                    // twice.
                    IntPtr _hOpenChannelOld = hOpenChannel;
                    hOpenChannel = IntPtr.Zero;

                    // Exceptions from the native close are absorbed inside the thread, so only the
                    // returned code or a timeout reaches error.
                    Thread workThread = new Thread(() =>
                    {
                        try
                        {
                            error = ExecNetClient.HHNET_CloseChannel(_hOpenChannelOld);
                        }
                        catch (ThreadAbortException)
                        { }
                        catch (Exception)
                        { }
                    });

                    workThread.Name = String.Format("Close channel thread SDK B series - {0}", this._conString.Host);

                    workThread.Start();

                    // Waits at most 5 seconds; on timeout the thread is aborted and the result is
                    // reported as ERR_CONNECT.
                    if (!workThread.Join(5000))
                    {
                        workThread.Abort();
                        error = HHERR_CODE.ERR_CONNECT;
                    }

                    // The callback handle is freed after the close attempt, including after a
                    // timeout.
                    gcChStreamCallBackFree();
                }
                finally
                {
                    if (isLocked)
                    {
                        System.Threading.Monitor.Exit(cameraCloseChannelLockObj);
                    }
                }

                // Stopping the watchdog keeps it from reacting to the missing frames of a closed
                // channel.
                if (pingTimer != null)
                {
                    pingTimer.Stop();
                }

                VideoStreamState = StreamState.ResetStream;

                camResolution = new VideoResolution(0, 0);

                // Any non-success code, including the timeout marker, is thrown as
                // SDKFunctionCallException and then wrapped by the catch below.
                if (error != HHERR_CODE.NO_ERROR)
                {
                    throw new SDKFunctionCallException("HHNET_CloseChannel", _conString.ip, error.ToString());
                }
            }
            catch (Exception ex)
            {
                // Every failure here, including the SDK error thrown just above, reaches the
                // caller as CloseChannelException.
                throw new CloseChannelException(_conString, ex);
            }
        }
        #endregion
    }
}
