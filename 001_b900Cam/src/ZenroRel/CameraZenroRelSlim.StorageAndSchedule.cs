/*
 * Reads and writes device settings for one camera over HTTP, and releases the camera's streams,
 * listeners and timers when it is disposed. Every setting call builds a cgi-bin URL with an action
 * of get, set, start or stop. It sends the URL through HttpSource.GetWebRequest and wraps the
 * reply in CameraResponse. Getters then copy values from the reply's BodyLines key table into a
 * config object, and setters append parameters to the query string. Network and local storage,
 * recording, online recording and weekly schedules follow this pattern. Schedules are parsed day
 * by day by CreateScheduleElement and serialized back by GetScheduleRequestByDayOfWeek.
 * InitializeParams must have created the lock objects before Dispose runs, because Dispose locks
 * on DisposeLockObject.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Threading;
using Peldatro.Camera;
using Peldatro.Camera.FileDownloader;
using Peldatro.DeviceStreamReceptionInterface;
using Peldatro.Events;
using Peldatro.MotionDetection;
using Peldatro.SourceViewException;
using Peldatro.VideoToPlayerInterfaceLibrary;
using Peldatro.WebSourceView;
using b900Cam.API;
using b900Cam.MPEG;
using b900Cam.Support;
using b900Decoder;
using PELDATRO;
using PELDATRO.DeviceManager;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;
using LogMessages = Peldatro.VideoToPlayerInterfaceLibrary.LogMessages;
using SampleValidateFlags_A = PELDATRO.SampleValidateFlags;


namespace b900Cam.ZenroRel
{
    /// <summary>
    /// Объединяет работу по распределению аудиопотоков и видеопотоков между слушателями.
    /// </summary>
    public partial class CameraZenroRelSlim : BSeriesBaseCamera, Peldatro.ICheckDisposable
    {

        #region Закрытие, освобождение ресурсов

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="camModel"></param>
        public CameraZenroRelSlim(string camModel = null)
            : base(camModel)
        {
        }

        /// <summary>
        /// Конструктор по образцу.
        /// </summary>
        /// <param name="value"></param>
        protected CameraZenroRelSlim(BSeriesBaseCamera value)
            : base(value)
        {
        }

        /// <summary>
        /// Builds the camera from a connection string alone; all setup is left to the base class.
        /// </summary>
        public CameraZenroRelSlim(ConString connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// Создание камеры по информации об устройстве.
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <param name="channel"></param>
        public CameraZenroRelSlim(Peldatro.NetworkDeviceInfo.DeviceInfo deviceInfo, uint channel) : base(deviceInfo, channel) { }

        /// <summary>
        /// Конструктор для серии КАМ
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="channelNum"></param>
        /// <param name="deviceType"></param>
        /// <param name="deviceID"></param>
        public CameraZenroRelSlim(ConString connectionString, uint channelNum, DVS_MACHINE_TYPE deviceType,
                             Peldatro.Camera.CameraNetworkSettings networkSettings, int deviceID)
            : base(connectionString, channelNum, deviceType, networkSettings, deviceID)
        {
        }

        /// <summary>
        /// Метод десеарилизации
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public CameraZenroRelSlim(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
        /// <summary>
        /// Runs the base initialization first, then creates the lock objects that the audio,
        /// alarm-listener, camera-source and disposal code lock on.
        /// </summary>
        protected override void InitializeParams()
        {
            base.InitializeParams();
            // DateTime.MinValue makes the last profile refresh look older than any real timestamp.
            lastTimeRefreshAvailableProfiles = DateTime.MinValue;
            audioLockObject = new Object();
            lockAlarmListener = new Object();
            cameraSourceDiscLockObj = new Object();
            // Dispose locks on this object, so it must exist before any Dispose call.
            DisposeLockObject = new object();

            IsWaitCompleteRebootDevice = true;
        }

        /// <summary>
        /// Освобождает занятые ресурсы.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The check and the setting of IsDisposed happen under one lock. If two threads
            // dispose at once, only the first gets past this point and the second returns early.
            lock (DisposeLockObject)
            {
                if (this.CheckDisposed(false))
                    return;
                IsDisposed = true;
            }
            // The base class is disposed before this class releases its own listeners, timer,
            // source and talk handler, and this happens outside the lock.
            base.Dispose(disposing);
            
            // Each listener's Dispose is wrapped so that an exception from one does not stop the
            // rest of the cleanup. The finally block clears the field even when Dispose throws.
            if (motionAlarmListener != null)
            {
                try
                {
                    motionAlarmListener.Dispose();
                }
                catch { }
                finally
                {
                    motionAlarmListener = null;
                }
            }
            
            if (sensorAlarmListener != null)
            {
                try
                {
                    sensorAlarmListener.Dispose();
                }
                catch { }
                finally
                {
                    sensorAlarmListener = null;
                }
            }
            // The timer is stopped before it is disposed, and it is not wrapped in try, so an
            // exception here ends the rest of Dispose.
            if (fileUploadProgressTimer != null)
            {
                fileUploadProgressTimer.Stop();
                fileUploadProgressTimer.Dispose();
                fileUploadProgressTimer = null;
            }
            // The frame and state handlers are detached before SignalToStop and Dispose. After
            // that, events raised during shutdown no longer reach this object. A new delegate
            // built on the same method and target compares equal, so -= removes the one that was
            // subscribed.
            if (cameraSource != null)
            {
                try
                {
                    cameraSource.CameraStreamStateChanged -= new CameraStreamStateChangedHandler(cameraSource_CameraStreamStateChanged);
                    cameraSource.NewFrame -= new CameraEventHandler(this.NewFrameReceived);
                    cameraSource.SignalToStop();
                    cameraSource.Dispose();
                }
                catch
                { }
                finally
                {
                    cameraSource = null;
                }
            }
            // Both handlers are unsubscribed before the talk handler is disposed. This block has
            // no try, unlike the listener and source blocks.
            if (talkHandler != null)
            {
                talkHandler.AsyncError -= talkHandler_AsyncError;
                talkHandler.RawFrameReceived -= talkHandler_RawFrameReceived;
                talkHandler.Dispose();
                talkHandler = null;
            }
            // Only the reference to the PTZ controller is dropped here; nothing is called on it.
            this._ptzCtrl = null;
        }
        #endregion

        #region Настройка: Получение и установка

        #region Устройство

        /// <summary>
        /// Получает MAC-адрес устройства.
        /// </summary>
        /// <returns></returns>
        public virtual HHERR_CODE FillCamMAC()
        {
            // A security level of zero means no role flags are set. In that case the six viewer,
            // operator and administrator roles are all granted before the request is made.
            if ((long)this.securityLevel == 0)
            {
                securityLevel = UserSecurityLevelType.StreamPlayOperator | UserSecurityLevelType.Administrator |
                                UserSecurityLevelType.Operator | UserSecurityLevelType.Viewer |
                                UserSecurityLevelType.StreamViewer | UserSecurityLevelType.StreamPlayViewer;
            }
            HttpWebRequest request = null;
            CameraResponse response = null;
            try
            {
                // Asks the device's MAC CGI for its address, using HttpHost for the host part.
                String url = String.Format("http://{0}/cgi-bin/mac_cgi?action=get", _conString.HttpHost);
                request = HttpSource.GetWebRequest(url, _conString, NetworkTimeouts, true, true);
                response = new CameraResponse(request);
                // A non-OK status returns ERR_CONNECTION instead of throwing, unlike the other
                // getters in this file.
                if (response.ResponseCode != HttpStatusCode.OK)
                    return HHERR_CODE.ERR_CONNECTION;
                String requestResult = "macaddress";
                // If the reply has no macaddress key, MacAddress is left as it was and the method
                // still reports ERR_NOERROR.
                if (response.BodyLines.Contains(requestResult))
                    MacAddress = ToolsClass.StringToMacAddress(response.BodyLines[requestResult].ToString());
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // On failure the pending request is aborted before the error is wrapped in
                // FillCamMACException.
                if (request != null)
                    request.Abort(response);
                throw new FillCamMACException(_conString, ex);
            }
            return HHERR_CODE.ERR_NOERROR;
        }

        #region Параметры накопителей.

        /// <summary>
        /// Получает настройки сетевого накопителя.
        /// </summary>
        /// <returns></returns>
        public StorageConfig GetNetworkStorageConfig()
        {
            HttpWebRequest request = null;
            CameraResponse response = null;
            NetworkStorageConfig configInfo = new NetworkStorageConfig();
            try
            {
                // Reads the network storage settings from nas_cgi with action=get.
                string urll = String.Format("http://{0}/cgi-bin/{1}?action={2}", _conString.HttpHost, "nas_cgi", "get");
                request = HttpSource.GetWebRequest(urll, _conString, NetworkTimeouts, true, true);
                response = new CameraResponse(request);
                // A reply counts as failed on a non-OK status, or when the body text contains
                // "Request failed". The exception thrown here is caught below and rethrown as
                // CameraParamsReceptionException.
                if (response.ResponseCode != HttpStatusCode.OK || response.BodyLinesStr.IndexOf("Request failed") >= 0)
                    throw new RequestFailedException(urll);
                // Each key is copied only when present, so a missing key leaves the default value
                // of the new NetworkStorageConfig.
                string requestResult = String.Empty;
                requestResult = "type";
                if (response.BodyLines.Contains(requestResult))
                    configInfo.Type = response.BodyLines[requestResult].ToString();
                requestResult = "host";
                if (response.BodyLines.Contains(requestResult))
                    configInfo.Host = response.BodyLines[requestResult].ToString();
                requestResult = "path";
                if (response.BodyLines.Contains(requestResult))
                    configInfo.Path = response.BodyLines[requestResult].ToString();
                requestResult = "password";
                if (response.BodyLines.Contains(requestResult))
                    configInfo.Password = response.BodyLines[requestResult].ToString();

                // The type is compared in lower case, so CIFS and cifs both match. User and
                // workgroup are read only for that type, mirroring what SetNetworkStorageConfig
                // sends.
                if (configInfo.Type.ToLower() == "cifs")
                {
                    requestResult = "user";
                    if (response.BodyLines.Contains(requestResult))
                        configInfo.Login = response.BodyLines[requestResult].ToString();

                    requestResult = "workgroup";
                    if (response.BodyLines.Contains(requestResult))
                        configInfo.Workgroup = response.BodyLines[requestResult].ToString();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                if (request != null)
                    request.Abort(response);
                throw new CameraParamsReceptionException(_conString, "GetNetworkAccessStorage", ex);
            }
            // The result is returned as the base StorageConfig; callers that need Login or
            // Workgroup must cast it back.
            return configInfo;
        }

        /// <summary>
        /// Устанавливает настройки сетевого накопителя.
        /// </summary>
        /// <param name="opt"></param>
        /// <returns></returns>
        public HHERR_CODE SetNetworkStorageConfig(StorageConfig opt)
        {
            // A null argument is rejected before the security check or any network work takes
            // place.
            if (opt == null)
                throw new ArgumentNullException();
            // The security check receives a predicate that accepts only the Administrator level.
            // It runs outside the try, so its outcome is not wrapped in CameraParamsSetException.
            this.CheckSecurityLevel(sl => sl == UserSecurityLevelType.Administrator);
            // The cast sits outside the try, so passing a StorageConfig of another kind throws
            // InvalidCastException directly to the caller.
            NetworkStorageConfig networkStorageOptions = (NetworkStorageConfig)opt;
            HttpWebRequest request = null;
            CameraResponse response = null;
            HHERR_CODE result = HHERR_CODE.ERR_NOERROR;
            try
            {
                String url = String.Format("http://{0}/cgi-bin/{1}?action={2}", _conString.HttpHost, "nas_cgi", "set");
                // Null fields are sent as empty values, and every value is escaped with
                // Uri.EscapeDataString. For example, a path of "rec dir" is sent as
                // Path=rec%20dir.
                url += String.Format("&Type={0}", Uri.EscapeDataString(networkStorageOptions.Type ?? String.Empty));
                url += String.Format("&Host={0}", Uri.EscapeDataString(networkStorageOptions.Host ?? String.Empty));
                url += String.Format("&Path={0}", Uri.EscapeDataString(networkStorageOptions.Path ?? String.Empty));
                url += String.Format("&Password={0}", Uri.EscapeDataString(networkStorageOptions.Password ?? String.Empty));
                // User and Workgroup are appended only for the cifs type, matching the keys that
                // the getter reads back.
                if (networkStorageOptions.Type.ToLower() == "cifs")
                {
                    url += String.Format("&User={0}", Uri.EscapeDataString(networkStorageOptions.Login ?? String.Empty));
                    url += String.Format("&Workgroup={0}", Uri.EscapeDataString(networkStorageOptions.Workgroup ?? String.Empty));
                }

                // The whole configuration goes out as one GET request whose query string carries
                // all the values.
                request = HttpSource.GetWebRequest(url, _conString, NetworkTimeouts, true, true);
                response = new CameraResponse(request);
                if (response.ResponseCode != HttpStatusCode.OK || response.BodyLinesStr.IndexOf("Request failed") >= 0)
                    throw new RequestFailedException(url);
            }
            catch (ThreadAbortException)
            {
                // An aborted thread yields ERR_CONNECTION instead of an exception.
                result = HHERR_CODE.ERR_CONNECTION;
            }
            catch (Exception ex)
            {
                if (request != null)
                    request.Abort(response);
                // Other errors abort the request and are rethrown wrapped with the operation name.
                throw new CameraParamsSetException(this._conString, "SetNetworkStorageConfig", ex);
            }
            return result;
        }

        /// <summary>
        /// Получает настройки локального накопителя.
        /// </summary>
        /// <returns></returns>
        public StorageConfig GetLocalStorageConfig()
        {
            HttpWebRequest request = null;
            CameraResponse response = null;
            LocalStorageConfig configInfo = new LocalStorageConfig();
            try
            {
                // Reads the local disk state and cleaning settings from storagedevices_cgi.
                string url = String.Format("http://{0}/cgi-bin/{1}?action={2}", _conString.HttpHost, "storagedevices_cgi", "get");
                request = HttpSource.GetWebRequest(url, _conString, NetworkTimeouts, true, true);
                response = new CameraResponse(request);
                if (response.ResponseCode != HttpStatusCode.OK || response.BodyLinesStr.IndexOf("Request failed") >= 0)
                    throw new RequestFailedException(url);

                string requestResult = String.Empty;

                // The device reports switches as "open" or "close". Only an exact "open" gives
                // true.
                requestResult = "cleandiskenable";
                if (response.BodyLines.Contains(requestResult))
                    configInfo.CleanDiskEnable = response.BodyLines[requestResult].ToString() == "open";
                requestResult = "cleandiskthreshold";
                // Convert.ToInt64 throws FormatException on non-numeric text. That is caught below
                // and rethrown as CameraParamsReceptionException.
                if (response.BodyLines.Contains(requestResult))
                    configInfo.CleanDiskThreshold = Convert.ToInt64(response.BodyLines[requestResult].ToString());
                requestResult = "diskexists";
                if (response.BodyLines.Contains(requestResult))
                    configInfo.Enabled = response.BodyLines[requestResult].ToString() == "open";
                // Sizes arrive in megabytes and are stored in bytes. For example, 2048 becomes
                // 2048 * 1024 * 1024 = 2,147,483,648. Every factor is long, so the product does
                // not overflow int.
                requestResult = "disktotalsizemb";
                if (response.BodyLines.Contains(requestResult))
                    configInfo.TotalSize = Convert.ToInt64(response.BodyLines[requestResult].ToString()) * 1024 * 1024;
                requestResult = "diskfreesizemb";
                if (response.BodyLines.Contains(requestResult))
                    configInfo.FreeSize = Convert.ToInt64(response.BodyLines[requestResult].ToString()) * 1024 * 1024;
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                throw new CameraParamsReceptionException(_conString, "GetLocalStorageConfig", ex);
            }
            finally
            {
                // The finally block aborts the request on every path, including success. Most
                // other methods here abort only when an error occurs.
                if (request != null) request.Abort(response);
            }
            return configInfo;
        }

        /// <summary>
        /// Устанавливает настройки локального накопителя.
        /// </summary>
        /// <param name="opt"></param>
        /// <returns></returns>
        public HHERR_CODE SetLocalStorageConfig(StorageConfig opt)
        {
            if (opt == null)
                throw new ArgumentNullException();
            this.CheckSecurityLevel(sl => sl == UserSecurityLevelType.Administrator);
            LocalStorageConfig localStorageOptions = (LocalStorageConfig)opt;
            HttpWebRequest request = null;
            CameraResponse response = null;
            HHERR_CODE result = HHERR_CODE.ERR_NOERROR;
            try
            {
                String url = String.Format("http://{0}/cgi-bin/{1}?action={2}", _conString.HttpHost, "storagedevices_cgi", "set");
                // Only the cleaning switch and threshold are sent. Enabled, TotalSize and FreeSize
                // are values the device reports, not settings this method writes.
                url += String.Format("&cleandiskenable={0}", localStorageOptions.CleanDiskEnable ? "open" : "close");
                // The threshold is sent exactly as given; no range check is made here.
                url += String.Format("&cleandiskthreshold={0}", localStorageOptions.CleanDiskThreshold);
                request = HttpSource.GetWebRequest(url, _conString, NetworkTimeouts, true, true);
                response = new CameraResponse(request);
                if (response.ResponseCode != HttpStatusCode.OK || response.BodyLinesStr.IndexOf("Request failed") >= 0)
                    throw new RequestFailedException(url);
            }
            catch (ThreadAbortException)
            {
                result = HHERR_CODE.ERR_CONNECTION;
            }
            catch (Exception ex)
            {
                // On error the request is aborted first, then the exception is wrapped with the
                // operation name.
                if (request != null) request.Abort(response);
                throw new CameraParamsSetException(this._conString, "SetLocalStorageConfig", ex);
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Получить настройки записи
        /// </summary>
        /// <returns></returns>
        public RecordConfig GetRecordConfig()
        {
            HttpWebRequest request = null;
            CameraResponse response = null;
            RecordConfig config = new RecordConfig();
            try
            {
                // Reads the file-recording settings from record_cgi.
                string url = String.Format("http://{0}/cgi-bin/{1}?action={2}", _conString.HttpHost, "record_cgi", "get");
                request = HttpSource.GetWebRequest(url, _conString, NetworkTimeouts, true, true);
                response = new CameraResponse(request);
                if (response.ResponseCode != HttpStatusCode.OK || response.BodyLinesStr.IndexOf("Request failed") >= 0)
                    throw new RequestFailedException(url);
                string requestResult = String.Empty;

                // The device names the streams preferredstream and alternatestream. Any other
                // value leaves StreamType unset.
                requestResult = "streamtype";
                if (response.BodyLines.Contains(requestResult))
                {
                    string result = response.BodyLines[requestResult].ToString();
                    switch (result.ToLower())
                    {
                        case "preferredstream":
                            config.StreamType = StreamType.Main;
                            break;
                        case "alternatestream":
                            config.StreamType = StreamType.Alternative;
                            break;
                    }
                }

                requestResult = "recordlimittype";
                if (response.BodyLines.Contains(requestResult))
                {
                    // An unrecognised limit type falls back to Duration. This also covers
                    // "length", which SetRecordConfig sends to older firmware.
                    switch (response.BodyLines[requestResult].ToString().ToLower())
                    {
                        case "duration":
                            config.RecordLimitType = RecordLimitType.Duration;
                            break;
                        case "size":
                            config.RecordLimitType = RecordLimitType.Size;
                            break;
                        default:
                            config.RecordLimitType = RecordLimitType.Duration;
                            break;
                    }
                }

                requestResult = "packagetime";
                if (response.BodyLines.Contains(requestResult))
                    config.PackageTime = Convert.ToUInt32(response.BodyLines[requestResult].ToString());

                requestResult = "packagesize";
                if (response.BodyLines.Contains(requestResult))
                    config.PackageSize = Convert.ToUInt32(response.BodyLines[requestResult].ToString());

            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                if (request != null) request.Abort(response);
                throw new CameraParamsReceptionException(this._conString, "GetRecordConfig", ex);
            }
            return config;
        }

        /// <summary>
        /// Изменяет настройки файловой записи
        /// </summary>
        /// <param name="opt"></param>
        public HHERR_CODE SetRecordConfig(RecordConfig opt)
        {
            if (opt == null)
                throw new ArgumentNullException();
            this.CheckSecurityLevel(sl => sl == UserSecurityLevelType.Administrator);
            HttpWebRequest request = null;
            CameraResponse response = null;
            HHERR_CODE result = HHERR_CODE.ERR_NOERROR;
            try
            {
                String url = String.Format("http://{0}/cgi-bin/{1}?action={2}", _conString.HttpHost, "record_cgi", "set");
                // The allowed package time and size ranges, and whether each is supported, are
                // looked up by camera model and firmware version.
                RecordOptionsStandart standart = RecordOptionsStandart.Distribute(_camModel, FirmwareVersion as BSeriesFirmwareVersion);
               
                #region stean

                // StreamType is nullable: null leaves it out of the request. Values other than
                // Main and Alternative throw NotImplementedException, which surfaces as
                // CameraParamsSetException.
                if (opt.StreamType != null)
                {
                    switch (opt.StreamType.Value)
                    {
                        case StreamType.Main:
                            url += String.Format("&StreamType=PreferredStream");
                            break;
                        case StreamType.Alternative:
                            url += String.Format("&StreamType=AlternateStream");
                            break;
                        default:
                            throw new NotImplementedException(String.Format("RecordConfig.StreamType = {0}", opt.StreamType.Value));
                    }
                }

                #endregion

                // PackageTime is sent only when the model supports it, a value is given, and the
                // value passes IsValidateValue with the model's minimum and maximum. An
                // out-of-range value is only logged, and the request still goes out without it.
                if (standart.PackageTimeSupported)
                {
                    #region packagetime
                    if (opt.PackageTime != null)
                        if (opt.PackageTime.Value.IsValidateValue((UInt32)standart.PackageTimeMin, (UInt32)standart.PackageTimeMax))
                            url += String.Format("&PackageTime={0}", opt.PackageTime.Value);
                        else if (log.IsWarnEnabled)
                            log.WarnFormat(LogMessages.Log_ArgumentOutOfRange, GetIdentificator(), "PackageTime", opt.PackageTime, standart.PackageTimeMin, standart.PackageTimeMax);
                    #endregion
                }

                // PackageSize follows the same three conditions as PackageTime. An out-of-range
                // size is logged and then omitted from the request.
                if (standart.PackageSizeSupported)
                {
                    #region packageSize

                    if (opt.PackageSize != null)
                        if (opt.PackageSize.Value.IsValidateValue((UInt32)standart.PackageSizeMin, (UInt32)standart.PackageSizeMax))
                            url += String.Format("&PackageSize={0}", opt.PackageSize.Value);
                        else if (log.IsWarnEnabled)
                            log.WarnFormat(LogMessages.Log_ArgumentOutOfRange, GetIdentificator(), "PackageSize", opt.PackageSize, standart.PackageSizeMin, standart.PackageSizeMax);

                    #endregion
                }

                #region recordLimitType
                // Size is sent as "size", and every other limit type is handled as duration.
                switch (opt.RecordLimitType)
                {
                    case RecordLimitType.Size:
                        url += String.Format("&RecordLimitType={0}", "size");
                        break;
                    case RecordLimitType.Duration:
                    default:
                        // Firmware at or above either of the two listed versions takes the word
                        // "duration". Older firmware takes "length" for the same setting.
                        if (this.FirmwareVersion >= BCamModels.FirmwareVersionCD1_0_0_0_3_18
                            || this.FirmwareVersion >= BCamModels.FirmwareVersion3_1_0_0_4_18)
                            url += String.Format("&RecordLimitType={0}", "duration");
                        else
                            url += String.Format("&RecordLimitType={0}", "length");
                        break;
                }

                #endregion
                // The request is built only after every parameter is appended, so a
                // NotImplementedException above means nothing is sent.
                request = HttpSource.GetWebRequest(url, _conString, NetworkTimeouts, true, true);
                response = new CameraResponse(request);
                if (response.ResponseCode != HttpStatusCode.OK || response.BodyLinesStr.IndexOf("Request failed") >= 0)
                    throw new RequestFailedException(url);
            }
            catch (ThreadAbortException)
            {
                result = HHERR_CODE.ERR_CONNECTION;
            }
            catch (Exception ex)
            {
                if (request != null)
                    request.Abort(response);
                throw new CameraParamsSetException(this._conString, "SetRecordConfig", ex);
            }
            return result;
        }

        /// <summary>
        /// Изменяет настройки он-лайн записи на устройстве
        /// </summary>
        /// <param name="config"></param>
        public HHERR_CODE SetOnlineRecordConfig(RecordOnlineConfig config)
        {
            if (config == null)
                throw new ArgumentNullException("config");
            this.CheckSecurityLevel(sl => sl == UserSecurityLevelType.Administrator);
            HttpWebRequest request = null;
            CameraResponse response = null;
            HHERR_CODE result = HHERR_CODE.ERR_NOERROR;
            try
            {
                // Stoped maps to action=stop, and every other state maps to action=start. Timeout
                // is appended only when it has a value.
                string cgiCommand = config.State == RecordOnlineState.Stoped ? "stop" : "start";
                // Uses the online_record_cgi endpoint, with the action chosen above.
                String url = String.Format("http://{0}/cgi-bin/{1}?action={2}", _conString.HttpHost, "online_record_cgi", cgiCommand);
                if (config.Timeout != null)
                    url += String.Format("&Timeout={0}", config.Timeout.Value);
                request = HttpSource.GetWebRequest(url, _conString, NetworkTimeouts, true, true);
                response = new CameraResponse(request);
                if (response.ResponseCode != HttpStatusCode.OK || response.BodyLinesStr.IndexOf("Request failed") >= 0)
                    throw new RequestFailedException(url);
            }
            catch (ThreadAbortException)
            {
                result = HHERR_CODE.ERR_CONNECTION;
            }
            catch (Exception ex)
            {
                // The catch does not abort the request, because the finally block below does so on
                // every path.
                throw new CameraParamsSetException(this._conString, "SetOnlineRecordConfig", ex);
            }
            finally
            {
                if (request != null) request.Abort(response);
            }
            return result;
        }


        #region Расписания

        /// <summary>
        /// Chooses the CGI from the schedule type: periodic recording, motion or sensor input. A
        /// type outside these three leaves the command empty.
        /// </summary>
        public CamSchedule GetSchedule(ScheduleTypesZenroRel type)
        {

            CamSchedule scheduleOptions = null;

            HttpWebRequest request = null;
            string command = "";
            string url;
            CameraResponse response;
            string key;
            try
            {
                // The security check runs inside the try, so a refusal here is rethrown wrapped as
                // CameraParamsReceptionException.
                this.CheckSecurityLevel(sl => sl == UserSecurityLevelType.Administrator);
                scheduleOptions = new CamSchedule();
                // Marks the schedule as the newer model before its day lists are filled.
                scheduleOptions.NewModel = true;

                switch (type)
                {
                    case ScheduleTypesZenroRel.RecordPeriodicSend:
                        command = "record_cgi";
                        break;
                    case ScheduleTypesZenroRel.RecordMotionSend:
                        command = "motion_cgi";
                        break;
                    case ScheduleTypesZenroRel.RecordInputSend:
                        command = "sensor_cgi";
                       break;
                }

                url = String.Format("http://{0}/cgi-bin/{1}?action={2}", _conString.ip + (_conString.HttpPort> 0 ? ":" + _conString.HttpPort.ToString() : "") , command, "get");
                request = HttpSource.GetWebRequest(url, _conString, NetworkTimeouts, true, true);
                // Unlike the storage and record getters, no status code or "Request failed" text
                // is checked here.
                response = new Peldatro.WebSourceView.CameraResponse(request);
                // The keys schedmon through schedsun map to day numbers 0 to 6, so Monday is 0 and
                // Sunday is 6. A missing key leaves that day's list as it was.
                key = "schedmon";
                if (response.BodyLines.ContainsKey(key))
                    CreateScheduleElement(scheduleOptions, (String)response.BodyLines[key], 0);
                key = "schedtue";
                if (response.BodyLines.ContainsKey(key))
                    CreateScheduleElement(scheduleOptions, (String)response.BodyLines[key], 1);
                key = "schedwed";
                if (response.BodyLines.ContainsKey(key))
                    CreateScheduleElement(scheduleOptions, (String)response.BodyLines[key], 2);
                key = "schedthu";
                if (response.BodyLines.ContainsKey(key))
                    CreateScheduleElement(scheduleOptions, (String)response.BodyLines[key], 3);
                key = "schedfri";
                if (response.BodyLines.ContainsKey(key))
                    CreateScheduleElement(scheduleOptions, (String)response.BodyLines[key], 4);
                key = "schedsat";
                if (response.BodyLines.ContainsKey(key))
                    CreateScheduleElement(scheduleOptions, (String)response.BodyLines[key], 5);
                key = "schedsun";
                if (response.BodyLines.ContainsKey(key))
                    CreateScheduleElement(scheduleOptions, (String)response.BodyLines[key], 6);
            }
            catch (ThreadAbortException)
            {
                // When the thread is aborted, the method returns null instead of a partly filled
                // schedule.
                return null;
            }
            catch (Exception ex)
            {
                throw new CameraParamsReceptionException(_conString, "Schedule", ex);
            }
            finally
            {
                // The request is aborted on every path, without passing the response.
                if (request != null) request.Abort();
            }
            return scheduleOptions;
        }

        /// <summary>
        /// Parses one day's line into ScheduleElement items. The line is a comma-separated list of
        /// "HH:mm-HH:mm" ranges or the word "none", for example "08:00-12:00,13:00-24:00".
        /// </summary>
        private void CreateScheduleElement(CamSchedule schedule, String scheduleLine, int dayNumber)
        {
            string[] timeRanges = scheduleLine.Split(',');
            var currentTime = "";
            try
            {
                
                
                foreach (string timeRange in timeRanges)
                {
                    
                    // "none" entries carry no range and are skipped.
                    if (timeRange == "none")
                        continue;
                    
                    // The first part is the start and the second the end. A range without '-'
                    // leaves no second part, and the index error is rethrown as
                    // CreateScheduleElementException.
                    string[] dateRanges = timeRange.Split('-');
                    
                    // currentTime always holds the text being parsed, so a FormatException can
                    // report exactly which value failed.
                    currentTime = dateRanges[0];
                    // ParseExact with a time-only format gives that time on today's date.
                    DateTime start = DateTime.ParseExact(currentTime, "HH:mm", CultureInfo.InvariantCulture);  
                    var end24 = false;

                    // "24:00" cannot be parsed with HH:mm, so it is parsed as 00:00 and moved to
                    // the next day. For example, "13:00-24:00" gives a start of today 13:00 and a
                    // finish of tomorrow 00:00.
                    if (dateRanges[1] == "24:00")
                    {
                        dateRanges[1] = "00:00";
                        end24 = true;
                    }

                    currentTime = dateRanges[1];
                                       
                    DateTime finish = DateTime.ParseExact(currentTime, "HH:mm", CultureInfo.InvariantCulture);
                    if (end24)
                    {
                        finish = finish.AddDays(1);
                    }
                    
                    // Picks the list for the given day together with its left* counter field.
                    List<ScheduleElement> day = null;
                    int leftDays = 0;
                    switch (dayNumber)
                    {
                        case 0:
                            day = schedule.Monday;
                            leftDays = schedule.leftMonday;
                            break;
                        case 1:
                            day = schedule.Tuesday;
                            leftDays = schedule.leftTuesday;
                            break;
                        case 2:
                            day = schedule.Wednesday;
                            leftDays = schedule.leftWednesday;
                            break;
                        case 3:
                            day = schedule.Thursday;
                            leftDays = schedule.leftThursday;
                            break;
                        case 4:
                            day = schedule.Friday;
                            leftDays = schedule.leftFriday;
                            break;
                        case 5:
                            day = schedule.Saturday;
                            leftDays = schedule.leftSaturday;
                            break;
                        case 6:
                            day = schedule.Sunday;
                            leftDays = schedule.leftSunday;
                            break;
                    }
                    // When the day's counter is zero, the range is skipped. A day number outside 0
                    // to 6 also keeps the counter at zero, so the null list is never used.
                    if (leftDays == 0)
                        continue;
                    // Every parsed range is stored as active.
                    day.Add(new ScheduleElement(start, finish, true));
                    
                }
            }
            catch (FormatException exp)
            {
                // Unparseable time text becomes DataConvertException carrying the offending
                // string.
                throw new DataConvertException(currentTime, "string", "DateTime", exp);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                throw new CreateScheduleElementException(this._conString, ex);
            }
        }

        /// <summary>
        /// Writes one schedule to the CGI chosen by type. It reports failures through
        /// ExceptionManager and ERR_CONNECTION instead of throwing. The security check sits outside
        /// the try, so a refusal from it still reaches the caller.
        /// </summary>
        private HHERR_CODE SetSchedule(CamSchedule options, ScheduleTypesZenroRel type)
        {
            this.CheckSecurityLevel(sl => sl == UserSecurityLevelType.Administrator);
            HttpWebRequest request = null;
            CameraResponse response = null;
            HHERR_CODE result = HHERR_CODE.ERR_NOERROR;
            try
            {
                // FillAllDays is called on the schedule before any day is serialized.
                options.FillAllDays();

                var command = "";

                switch (type)
                {
                    case ScheduleTypesZenroRel.RecordPeriodicSend:
                        command = "record_cgi";
                        break;
                    case ScheduleTypesZenroRel.RecordMotionSend:
                        command = "motion_cgi";
                        break;
                    case ScheduleTypesZenroRel.RecordInputSend:
                        command = "sensor_cgi";
                        break;
                }

                // The host is built from ip and port exactly as in GetSchedule, and an unlisted
                // type leaves the command empty.
                String url = String.Format("http://{0}/cgi-bin/{1}?action={2}", _conString.ip + (_conString.HttpPort > 0 ? ":" + _conString.HttpPort.ToString() : ""), command, "set");
                // Each day is sent as its own parameter, for example
                // &SchedMon=08:00-12:00,13:00-24:00, in Monday-to-Sunday order.
                url += "&" + GetScheduleRequestByDayOfWeek(options.Monday, "SchedMon");
                url += "&" + GetScheduleRequestByDayOfWeek(options.Tuesday, "SchedTue");
                url += "&" + GetScheduleRequestByDayOfWeek(options.Wednesday, "SchedWed");
                url += "&" + GetScheduleRequestByDayOfWeek(options.Thursday, "SchedThu");
                url += "&" + GetScheduleRequestByDayOfWeek(options.Friday, "SchedFri");
                url += "&" + GetScheduleRequestByDayOfWeek(options.Saturday, "SchedSat");
                url += "&" + GetScheduleRequestByDayOfWeek(options.Sunday, "SchedSun");
                
                // The reply is not examined, so only an exception turns the result into
                // ERR_CONNECTION.
                request = HttpSource.GetWebRequest(url, _conString, NetworkTimeouts, true, true);
                response = new CameraResponse(request);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // The error is published through ExceptionManager, not thrown, and the caller sees
                // only the error code.
                ExceptionManager.Publish(new CameraParamsSetException(_conString,
                    "ScheduleParams", ex));
                result = HHERR_CODE.ERR_CONNECTION;
            }
            return result;
        }

        /// <summary>
        /// Serializes one day's elements into "Name=range,range". This is the inverse of
        /// CreateScheduleElement's parsing.
        /// </summary>
        private string GetScheduleRequestByDayOfWeek(List<ScheduleElement> dayOfWeek, string dayOfWeekStr)
        {
            string result = string.Empty;
            var day = "";
            foreach (var scheduleElement in dayOfWeek)
            {
                // An inactive element is written as "none" so that its position in the list is
                // kept.
                if (!scheduleElement.Active)
                {
                    day += "none,";
                    continue;
                }
                // A finish on a later date than the start is written as "24:00", which undoes the
                // next-day shift made when parsing. For example, 13:00 to tomorrow 00:00 becomes
                // "13:00-24:00".
                day +=scheduleElement.Start.ToString("HH:mm", CultureInfo.InvariantCulture) + "-" +
                               (scheduleElement.Finish.Date > scheduleElement.Start.Date ? "24:00" :
                               scheduleElement.Finish.ToString("HH:mm", CultureInfo.InvariantCulture)) + ",";
            }
            // Removing the last character drops the trailing comma. An empty list leaves nothing
            // to trim, so Remove(-1) throws ArgumentOutOfRangeException, and SetSchedule turns
            // that into ERR_CONNECTION.
            result = dayOfWeekStr + "=" + day.Remove(day.Length - 1);
            return result;
        }

        #endregion

        #endregion

        #endregion

    }
}
