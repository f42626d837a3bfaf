/*
 * Base-camera overrides for the BDSeries Camera, which talks to the device through HTTP CGI
 * requests built from the connection string. OSD flags, PTZ state, delays and video format live in
 * cameraTypeSpecificParameters. Read/WriteCameraTypeParameters move that block between the object
 * and a binary stream. FillCamInfo reads model, MAC, host name and firmware, and later choices
 * depend on them: default image values, the video dialog and the ptzCtrl probe. A stream
 * disconnect starts a background reset and reconnect. Dispose detaches from the shared joint-use
 * element.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Net.Sockets;
using System.Net;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Threading;
using System.Timers;

using VideoSource;
using Peldatro.WebSourceView;
using Peldatro.Camera;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Linq;

namespace Peldatro.BDSeries
{
    public partial class Camera : BaseCamera, IJointUseElementProvider, System.Runtime.Serialization.ISerializable
    {
        #region Переопределение методов и свойств базового класса
        #region OSD
        public override IAMTextOverlay GetOSDConfig()
        {
            // Returns a copy, so callers cannot change the stored overlay without going through
            // SetOSDConfig.
            return (TextOverlay)curTextOverlay.Clone();
        }

        public override VideoSource.HHERR_CODE SetOSDConfig(IAMTextOverlay options)
        {
            VideoSource.HHERR_CODE state = VideoSource.HHERR_CODE.SET_SUCCESSFUL;
            // The options are cloned first, and each visibility flag is then stored as byte 0 or 1
            // in the camera-type parameters, which WriteCameraTypeParameters persists. Nothing is
            // sent to the device here, and the result is always SET_SUCCESSFUL.
            curTextOverlay = (TextOverlay)(((ICloneable)options).Clone());
            cameraTypeSpecificParameters.DateOSD = Convert.ToByte(curTextOverlay.IsVisibleDate);
            cameraTypeSpecificParameters.TimeOSD = Convert.ToByte(curTextOverlay.IsVisibleTime);
            cameraTypeSpecificParameters.WeekOSD = Convert.ToByte(curTextOverlay.IsVisibleWeek);
            cameraTypeSpecificParameters.TitleOSD = Convert.ToByte(curTextOverlay.IsVisibleTitle);
            cameraTypeSpecificParameters.BitrateOSD = Convert.ToByte(curTextOverlay.IsVisibleBitrate);
            cameraTypeSpecificParameters.Title = curTextOverlay.Title;
            return state;
        }
        #endregion
        #region Input
        private VideoSource.HHERR_CODE SetInputConfig(byte inputModeSetting)
        {
            // Below Auth level this throws instead of returning a failure code.
            if (securityLevel < UserSecurityLevelType.Auth)
                throw new PermissionRestrictionException(_conString, securityLevel);

            VideoSource.HHERR_CODE state = VideoSource.HHERR_CODE.SET_SUCCESSFUL;
            HttpWebRequest request = null;
            // A camera with no inputs sends nothing and reports success.
            if (numberOfInputs != 0)
            {
                try
                {
                    // The port is added only when it is positive and not 80. Any positive mode
                    // sends "open"; zero sends "closed".
                    string urlBase = "http://" + conString.ip + (conString.port > 0 && conString.port != 80 ? ":" + conString.port.ToString() : "") + "/cgi-bin/admin/param.cgi?action=update" + "&Input.I0.Trig=" + (inputModeSetting > 0 ? "open" : "closed");
                    request = HttpSource.GetWebRequest(urlBase, conString, true, true);
                    // Only whether this call throws matters here; the response is not read.
                    CameraResponse response = new CameraResponse(request, null, 0);
                }
                catch (ThreadAbortException) { }
                catch (Exception exc)
                {
                    // Failures are published rather than thrown, and the caller gets SET_FAILURE.
                    ExceptionManager.Publish(new CameraParamsSetException(conString, "InputParams", exc));
                    state = VideoSource.HHERR_CODE.SET_FAILURE;
                }
            }
            return state;
        }
        #endregion
        public override DialogResult ConfigureVideo(IntPtr parent)
        {
            if (securityLevel < UserSecurityLevelType.Auth)
                throw new PermissionRestrictionException(_conString, securityLevel);

            // No stays the result when GetVideoConfig gives null, and then no dialog is shown.
            DialogResult result = DialogResult.No;

            BDSeriesVideoOptions bdVideoOptions = (BDSeriesVideoOptions)GetVideoConfig();

            if (bdVideoOptions != null)
            {
                Form dlgVideoProfile = null;
                // The washer-capable dialog is chosen for certain firmware and model combinations
                // and receives the washer options and preset names from the PTZ controller. Every
                // other case opens the plain video dialog.
                if ((IsFirmwareSeries_bw20120628NSA && (IsBD13xx || IsBD75onNSA)) || (CamModel == BD137P))
                    dlgVideoProfile = new VideoSetForm_bw20120628NSA_BD133(bdVideoOptions, this, WasherConfiguration, ptzController.GetWasherConfigurationOptions(this), ptzController.GetPresetNameList(this));
                else if (IsFirmwareSeries_bw20120628NSA || IsFirmwareSeries_bw20150915NSQ)
                    dlgVideoProfile = new VideoSetForm_bw20120628NSA(bdVideoOptions, this);
                else if (IsFirmwareSeries_bw20140408NSZ)
                    dlgVideoProfile = new VideoSetForm_bw20120628NSA(bdVideoOptions, this);
                else if (IsFirmwareSeries_bw20151029NSP)
                    dlgVideoProfile = new VideoSetForm_bw20120628NSA(bdVideoOptions, this);
                else if (IsNSX)
                    dlgVideoProfile = new VideoSetForm_bw20120628NSA(bdVideoOptions, this);
                else
                    dlgVideoProfile = new VideoSetForm_bw20120628NSA(bdVideoOptions, this);

                dlgVideoProfile.StartPosition = FormStartPosition.CenterParent;
                result = dlgVideoProfile.ShowDialog(Control.FromHandle(parent));
                if (result == DialogResult.OK)
                {
                    Application.DoEvents();
                    // SetVideoConfig receives the same options object that was handed to the
                    // dialog.
                    SetVideoConfig(bdVideoOptions);
                    if (dlgVideoProfile is VideoSetForm_bw20120628NSA_BD133)
                        // сохраняем значения мойки
                        SaveWasherOptions(((VideoSetForm_bw20120628NSA_BD133)dlgVideoProfile).WasherOptionsGUI);
                }
            }
            return result;
        }

        public override void ConfigureImage(IntPtr parent)
        {
            if (securityLevel < UserSecurityLevelType.Auth)
                throw new PermissionRestrictionException(_conString, securityLevel);

            ImageSettingsForm dlgImgOpt = new ImageSettingsForm(this);
            // The dialog is placed by hand, 100 and 80 pixels from the parent's position.
            dlgImgOpt.StartPosition = FormStartPosition.Manual;
            // Control.FromHandle returns null for a handle that belongs to no managed control. The
            // resulting exception is published below, and no dialog opens.
            Control control = Control.FromHandle(parent);
            try
            {
                dlgImgOpt.Location =
                    new System.Drawing.Point(control.Location.X + 100, control.Location.Y + 80);
                dlgImgOpt.ShowDialog(control);
            }
            catch (Exception exc)
            {
                ExceptionManager.Publish(exc);
            }
        }

        public override CheckFirmwareStates CheckFirmwareVersion(string file)
        {
            // Firmware files are never checked here; Undefined is always returned.
            return CheckFirmwareStates.Undefined;
        }

        private string[] camVariantsList()
        {
            return new string[] { CamModel };
        }

        #region File Receiver

        private void CameraProgressWatcher(object fileNameObj)
        {
            // The file name goes into a field so the timer callback can report it.
            sharedFileName = (string)fileNameObj;
            // The timer ticks every second after a one-second delay. This thread blocks until the
            // tick handler sets timerStopEvent, which keeps the timer alive for the whole upload.
            using (System.Threading.Timer timer = new System.Threading.Timer(new TimerCallback(fwProgressTick), null, 1000, 1000))
            {
                timerStopEvent.WaitOne();
                timer.Dispose();
            }
        }

        private void fwProgressTick(object state)
        {
            try
            {
                // Progress is simulated over 110 ticks: tick 55 reports 50 percent and tick 110
                // reports 100. The next tick resets the counter and releases the watcher thread.
                if (timerCounter < 110)
                {
                    timerCounter++;
                    base.OnFileUploadInProgress(this, sharedFileName, Convert.ToInt32((Convert.ToDouble(timerCounter) / 110) * 100));
                }
                else if (timerCounter == 110)
                {
                    timerCounter = 0;
                    timerStopEvent.Set();
                }
            }
            catch (ThreadAbortException exc)
            {
                throw exc;
            }
            catch (Exception exc)
            {
                ExceptionManager.Publish(exc);
            }
        }

        #endregion

        #region CamInfo

        public override VideoSource.HHERR_CODE FillCamInfo()
        {
            // The lock serializes this with other users of the joint-use element. When the shared
            // element already supplied the data, no request is made.
            lock (jointUseElementLock)
            {
                if (!FillDeviceByJointParameters())
                {
                    HttpWebRequest request = null;
                    try
                    {
                        // Product name, MAC, host name and firmware are fetched in one list
                        // request. Here the port is appended whenever it is positive, even when it
                        // is 80.
                        string urlBase = "http://" + _conString.ip + (_conString.port > 0 ? ":" + _conString.port.ToString() : "") + @"/cgi-bin/admin/param.cgi?action=list" + "&group=Brand.ProdShortName" + "&group=Network.eth0.MACAddress" + "&group=Network.HostName" + "&group=Properties.Firmware.Version";
                        request = HttpSource.GetWebRequest(urlBase, _conString, true, true);
                        CameraResponse response = new CameraResponse(request, null, 0);
                        FillCamInfo(response);
                    }
                    catch (ThreadAbortException exc)
                    {
                        throw exc;
                    }
                    catch (Exception e)
                    {
                        // The failed URL is attached when the request was built; otherwise a fixed
                        // note is attached.
                        throw new CameraParamsReceptionException(_conString, "CamInfo", e, request != null ? request.Address.AbsoluteUri : "Запрос не был сформирован");
                    }
                    finally
                    {
                        // The request is aborted on every path, releasing its connection even
                        // after success.
                        if (request != null)
                            request.Abort();
                    }

                }
            }
            return VideoSource.HHERR_CODE.GET_SUCCESSFUL;
        }

        private void FillCamInfo(CameraResponse response)
        {
            List<string> absenceParamsList = new List<string>();
            // Firmware is mandatory and checked first; without it nothing else is filled.
            string fwVersion = response["root.properties.firmware.version"];
            if (fwVersion == null)
                throw new CameraParamsReceptionException(_conString, "root.properties.firmware.version", "");
            FirmwareVersion = new FirmwareVersion_BD(fwVersion);

            // Audio is switched off only when duplex mode is exactly "disable"; otherwise
            // isAudioEnabled keeps its value.
            if (response.BodyLines.ContainsKey("root.audio.duplexmode") && (string)response.BodyLines["root.audio.duplexmode"] == "disable")
            {
                isAudioEnabled = false;
            }

            if (response.BodyLines.ContainsKey("root.brand.prodshortname"))
            {
                _camModel = (string)response.BodyLines["root.brand.prodshortname"];
                // Some reported product names are mapped to model constants. "BD4330RVD" is mapped
                // before the firmware check, so the check compares against the constant. BD4330RV
                // and BD4330RVD on firmware bw20120815NSA become BD4330RVH and BD4330RVZH.
                if (_camModel == NV103)
                    _camModel = BD4330DM;
                if (_camModel == "BD4330RVD")
                    _camModel = BD4330RVD;
                if (_camModel == BD4330RV && FirmwareVersion == new FirmwareVersion_BD("bw20120815NSA"))
                    _camModel = BD4330RVH;
                else if (_camModel == BD4330RVD && FirmwareVersion == new FirmwareVersion_BD("bw20120815NSA"))
                    _camModel = BD4330RVZH;

                NetworkSettings.CameraModel = _camModel;
                // The model is pushed to the joint-use element so other users of the same device
                // share it.
                UpdateJointUseElement();
            }
            else
            {
                _camModel = "";
                absenceParamsList.Add("Brand.ProdShortName");
            }
            if (response.BodyLines.ContainsKey("root.network.eth0.macaddress"))
            {
                // The MAC arrives as colon-separated hex. The colons are stripped before
                // conversion, so 00:1A:2B:3C:4D:5E becomes six bytes.
                _macAddress = ToolsClass.HexRepresentation2Byte(((string)response.BodyLines["root.network.eth0.macaddress"]).Replace(":", ""));
                NetworkSettings.MACAddress = _macAddress;
            }
            else
            {
                // A missing value is replaced by an empty default (six zero bytes, or an empty
                // string) and its name is collected, so all absent names are reported together.
                _macAddress = new byte[6];
                absenceParamsList.Add("MACAddress");
            }
            if (response.BodyLines.ContainsKey("root.network.hostname"))
            {
                DeviceName = (string)response.BodyLines["root.network.hostname"];
                NetworkSettings.CameraName = DeviceName;
            }
            else
            {
                DeviceName = "";
                absenceParamsList.Add("Network.HostName");
            }
            channelNum = 1;
            if (absenceParamsList.Count > 0)
            {
                // Names are joined with ", ", for example "MACAddress, Network.HostName". The
                // throw comes after every field has been set, so infoFilled stays unset.
                string absensePatams = absenceParamsList.Aggregate<string>((i, a) => i += ", " + a);
                throw new CameraParamsReceptionException(_conString, absensePatams, "");
            }
            NetworkSettings.infoFilled = true;

        }

        #endregion

        public override VideoSource.IAMImageOptions SetDefaultImageSet()
        {
            BDSeriesImageOptions options = GetDefaultImageSet();
            // The defaults are sent to the camera, and the same object that was sent is returned.
            SendImageOptions2Camera(options);
            return options;
        }

        internal BDSeriesImageOptions GetDefaultImageSet()
        {
            // This starts from a copy of the current image options, so fields not set below keep
            // their current values.
            BDSeriesImageOptions options = (BDSeriesImageOptions)curVideoOptions.ImageOptions.Clone();

            // An empty model means camera info was never read. It is fetched first, because the
            // branches below depend on it.
            if (_camModel.Trim().Length == 0)
                FillCamInfo();
            // Branches are tried in order and the first match wins; a model containing BD3070
            // never reaches the later groups.
            if (_camModel.Contains(BD3070))
            {
                options.Brightness = 0; options.Sharpness = 128; options.Contrast = 128; options.ColorLevel = 128;
            }
            else if (IsFirmwareSeries_bw20141111NSX || _camModel.ContainsIn(B89x32xx))
            {
                options.Brightness = 0; options.Sharpness = 150; options.Contrast = 128; options.ColorLevel = 128; options.Hue = 0;
            }
            else if (IsNSX)
            {
                options.Brightness = 0; options.Sharpness = 60; options.Contrast = 128; options.ColorLevel = 128; options.Hue = 0;
            }
            else if (_camModel.Contains(BD75_5) || _camModel.Contains(BD65_5))
            {
                options.Sharpness = 6;
                options.Expcomp = 8;
            }
            else if (_camModel.Contains(BD137P))
            {
                options.Sharpness = 3;
                options.Expcomp = 8;
            }
            else if (IsBD13xx)
            {
                // Sharpness depends on firmware: bw20130605NSA or later gives 6, earlier gives 3.
                options.Sharpness = FirmwareVersion >= new FirmwareVersion_BD("bw20130605NSA") ? (byte)6 : (byte)3;
                options.Expcomp = 8;
            }
            else if (
                _camModel.Contains(BD3370) ||
                _camModel.Contains(BD3570) ||
                _camModel.Contains(BD4330) ||
                CamModel == BD3570RC ||
                _camModel.Contains(BD4370) ||
                _camModel.Contains(BD4570) ||
                _camModel.Contains(BD2570) ||
                _camModel == BD2570DVZ ||
                _camModel == BD2570RVZ ||
                IsNSZ ||
                _camModel == BD43CW ||
                _camModel == BD43C ||
                _camModel == BD46C ||
                _camModel == BD35C ||
                _camModel.Contains(BD4630RC) ||
                IsFirmwareSeries_bw20151029NSP ||
                _camModel == BD4640RC ||
                _camModel == BD4640RCV ||
                _camModel == BD4640RCV2 ||
                _camModel == BD4640DR)
            {
                options.Brightness = 128; options.Sharpness = 4; options.Contrast = 64; options.ColorLevel = 64; options.Hue = 128;
            }
            else
            {
                // Any model not matched above gets these values, with sharpness 0.
                options.Brightness = 128; options.Sharpness = 0; options.Contrast = 64; options.ColorLevel = 64; options.Hue = 128;
            }
            return options;
        }

        public override VideoSource.HHERR_CODE SetDateTime(DateTime dt)
        {
            VideoSource.HHERR_CODE state = VideoSource.HHERR_CODE.SET_SUCCESSFUL;
            HttpWebRequest request = null;
            try
            {
                // Each date and time part is sent as its own query field without zero padding;
                // minute 5 goes as "5".
                string urlBase = "http://" + _conString.ip + (_conString.port > 0 ? ":" + _conString.port.ToString() : "") +
                @"/cgi-bin/admin/date.cgi?action=set" + "&year=" + dt.Year.ToString() + "&month=" + dt.Month.ToString() + "&day=" + dt.Day.ToString() + "&hour=" + dt.Hour.ToString() + "&minute=" + dt.Minute.ToString() + "&second=" + dt.Second.ToString();
                request = HttpSource.GetWebRequest(urlBase, _conString, true, true);
                // The request is sent asynchronously. This method returns success as soon as it
                // starts, and a later failure is only published by the callback.
                request.BeginGetResponse(new AsyncCallback(DateTimeSetCallback), request);
            }
            catch (ThreadAbortException)
            {
                // The request is aborted if it was created, and failure is reported instead of
                // thrown.
                if (request != null)
                {
                    request.Abort();
                }
                state = HHERR_CODE.SET_FAILURE;
            }
            catch (Exception e)
            {
                if (request != null)
                {
                    request.Abort();
                }
                throw new CameraParamsSetException(conString, "DateTime", e);
            }
            return state;
        }

        private void DateTimeSetCallback(IAsyncResult asynchronousResult)
        {
            ParameterSetCallback(asynchronousResult, "DateTime");
        }

        private void PortraitModeSetCallback(IAsyncResult asynchronousResult)
        {
            ParameterSetCallback(asynchronousResult, "PortraitMode");
        }

        /// <summary>
        /// Shared completion handler: it finishes the request and publishes any failure under the
        /// given parameter name. It always aborts the request to free the connection.
        /// </summary>
        private void ParameterSetCallback(IAsyncResult asynchronousResult, string parameter)
        {
            HttpWebRequest request = null;
            try
            {
                request = (HttpWebRequest)asynchronousResult.AsyncState;
                if (request != null)
                    request.EndGetResponse(asynchronousResult);
            }
            catch (ThreadAbortException) { }
            catch (Exception exc)
            {
                ExceptionManager.Publish(new CameraParamsSetException(conString, parameter, exc));
            }
            finally
            {
                if (request != null)
                {
                    request.Abort();
                }
            }
        }

        public override VideoSource.HHERR_CODE RebootCam(TimeSpan rebootInterval)
        {
            base.RebootCam(rebootInterval);
            VideoSource.HHERR_CODE state = HHERR_CODE.SET_SUCCESSFUL;
            string urlBase = string.Empty;
            HttpWebRequest request = null;
            // When the old address cannot be reached, nothing is sent and SET_FAILURE is returned.
            if (OldConString.IsAccessible(800, false))
            {
                urlBase = string.Format(@"http://{0}:{1}/cgi-bin/admin/restart.cgi", OldConString.ip, OldConString.port);
                request = HttpSource.GetWebRequest(urlBase, OldConString, true, true);
                try
                {
                    // The response is never awaited and the callback does nothing, so reboot
                    // success only means the request was started.
                    request.BeginGetResponse(new AsyncCallback((result) => { return; }), this);
                }
                catch (Exception exc)
                {
                    throw new CameraRebootException(OldConString, exc);
                }
            }
            else
                return HHERR_CODE.SET_FAILURE;
            return state;
        }

        protected override void RebootTimeFinished(object sender, ElapsedEventArgs e)
        {
            System.Timers.Timer timer = sender as System.Timers.Timer;
            timer.Stop();
            numberOfCallsRebootTimerMethod++;
            // Reachability is checked again on each timer tick. While the HTTP port is still
            // closed and the call limit is not exceeded, the timer restarts at 1.5 seconds.
            // Otherwise the counter resets and the base handler finishes the reboot.
            if (numberOfCallsRebootTimerMethod <= maxNumberOfCallsRebootTimerMethod &&
                !ConString.IsHostAndPortAccessible(_conString.ip, conString.HttpPort, BDSeriesConstant.GetTimeOutRequestByIP(_conString.ip), AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp, false))
            {
                timer.Interval = 1500d;
                timer.Start();
            }
            else
            {
                numberOfCallsRebootTimerMethod = 0;
                base.RebootTimeFinished(sender, e);
            }
        }

        #region ISerializable
        public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // SetType records the runtime type, so a derived class is rebuilt as itself.
            info.SetType(this.GetType());

            //loop through the serialized fields and add serialization info for each one
            System.Reflection.FieldInfo[] fieldInfoArray = info.ObjectType.GetFields(
              System.Reflection.BindingFlags.Instance |
              System.Reflection.BindingFlags.Public |
              System.Reflection.BindingFlags.NonPublic);

            foreach (System.Reflection.FieldInfo fieldInfo in fieldInfoArray)
            {
                // Every field found without NonSerialized is stored under its own name.
                if (!fieldInfo.IsNotSerialized)
                {
                    info.AddValue(fieldInfo.Name, fieldInfo.GetValue(this));
                }
            }
        }
        #endregion

        protected override int ChangeReconnectDelayIfNeed(int delay)
        {
            // Firmware series NSAᐩCH4, and NSX at bw20130712NSX or later, need a reconnect delay
            // of at least 10000: 3000 becomes 10000, while 15000 stays. IsComparable is checked
            // first so that only versions comparable with bw20130712NSX are ordered against it.
            if ( IsFirmwareSeries_NSAᐩCH4 || (IsNSX && FirmwareVersion.IsComparable(new FirmwareVersion_BD("bw20130712NSX")) && FirmwareVersion >= new FirmwareVersion_BD("bw20130712NSX")))
                return Math.Max(10000, delay);
            return delay;
        }

        public override void ReadCameraTypeParameters(System.IO.MemoryStream stream)
        {
            // The base block is read first. The stream must hold it followed by this class's
            // binary-serialized block, the order in which WriteCameraTypeParameters writes them.
            base.ReadCameraTypeParameters(stream);
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            cameraTypeSpecificParameters = (CameraTypeSpecificParameters)binaryFormatter.Deserialize(stream);
            // A zero port means none was stored, so the default detector port is used.
            if (cameraTypeSpecificParameters.detectorPort == 0)
                cameraTypeSpecificParameters.detectorPort = BDSeriesConstant.motionDetectorSignalPort;
            curVideoOptions.VideoFormat = cameraTypeSpecificParameters.videoFormat;
            if (ePTZWrapper != null)
            {
                ePTZWrapper.EPTZSwitched = cameraTypeSpecificParameters.ptzSetting.ePTZSwitched;
                ePTZWrapper.EPTZSUserSwitched = cameraTypeSpecificParameters.ptzSetting.ePTZSUserSwitched;
                ePTZWrapper.Pan = cameraTypeSpecificParameters.ptzSetting.pan;
                ePTZWrapper.Tilt = cameraTypeSpecificParameters.ptzSetting.tilt;
                // Zoom is kept at 1 or more, so a stored 0 loads as 1.
                ePTZWrapper.Zoom = Math.Max(cameraTypeSpecificParameters.ptzSetting.zoom, 1.0f);
            }

            // The overlay may not exist yet while loading, so it is created before its flags are
            // set.
            if (curTextOverlay == null)
                curTextOverlay = new TextOverlay();
            curTextOverlay.IsVisibleDate = Convert.ToBoolean(cameraTypeSpecificParameters.DateOSD);
            curTextOverlay.IsVisibleTime = Convert.ToBoolean(cameraTypeSpecificParameters.TimeOSD);
            curTextOverlay.IsVisibleWeek = Convert.ToBoolean(cameraTypeSpecificParameters.WeekOSD);
            curTextOverlay.IsVisibleTitle = Convert.ToBoolean(cameraTypeSpecificParameters.TitleOSD);
            curTextOverlay.IsVisibleBitrate = Convert.ToBoolean(cameraTypeSpecificParameters.BitrateOSD);
            // Stored delays are ints and are converted back to ushort, and a missing list becomes
            // empty. Convert.ToUInt16 throws OverflowException for values outside 0 to 65535.
            this.ProgramMotionDetectionDelayList = cameraTypeSpecificParameters.programMotionDelayList != null ? cameraTypeSpecificParameters.programMotionDelayList.ConvertAll<ushort>(x => (ushort)x) : new List<ushort>();
            this.ProgramMotionDetectionDelay = Convert.ToUInt16(cameraTypeSpecificParameters.motionAlarmDelay);
            this.ProgramInputDetectionDelay = Convert.ToUInt16(cameraTypeSpecificParameters.programSensorDelay);
        }

        public override void WriteCameraTypeParameters(System.IO.MemoryStream stream)
        {
            // Mirrors ReadCameraTypeParameters: the base block is written first, then live values
            // are copied into cameraTypeSpecificParameters, which is serialized last.
            base.WriteCameraTypeParameters(stream);
            cameraTypeSpecificParameters.videoFormat = curVideoOptions.VideoFormat;
            cameraTypeSpecificParameters.DateOSD = Convert.ToByte(curTextOverlay.IsVisibleDate);
            cameraTypeSpecificParameters.TimeOSD = Convert.ToByte(curTextOverlay.IsVisibleTime);
            cameraTypeSpecificParameters.WeekOSD = Convert.ToByte(curTextOverlay.IsVisibleWeek);
            cameraTypeSpecificParameters.TitleOSD = Convert.ToByte(curTextOverlay.IsVisibleTitle);
            cameraTypeSpecificParameters.BitrateOSD = Convert.ToByte(curTextOverlay.IsVisibleBitrate);

            if (ePTZWrapper != null)
            {
                cameraTypeSpecificParameters.ptzSetting.zoom = ePTZWrapper.Zoom;
                cameraTypeSpecificParameters.ptzSetting.pan = ePTZWrapper.Pan;
                cameraTypeSpecificParameters.ptzSetting.tilt = ePTZWrapper.Tilt;
                cameraTypeSpecificParameters.ptzSetting.ePTZSwitched = ePTZWrapper.EPTZSwitched;
                cameraTypeSpecificParameters.ptzSetting.ePTZSUserSwitched = ePTZWrapper.EPTZSUserSwitched;
            }

            cameraTypeSpecificParameters.transportProtocolType = curVideoOptions.TransportProtocolType;
            cameraTypeSpecificParameters.isRTSPUsed = isRTSPUsed;

            // The field is checked first, so the ptzCtrl property getter, which may probe the
            // device, is only entered when a controller already exists.
            if ((!(_ptzCtrl is null)) && ptzCtrl is PTZ)
            {
                cameraTypeSpecificParameters.PtzMinCommandTime = ((PTZ)ptzCtrl).MinCommandTime;
            }

            cameraTypeSpecificParameters.programMotionDelayList = this.ProgramMotionDetectionDelayList.ConvertAll<int>(x => x);
            cameraTypeSpecificParameters.motionAlarmDelay = this.ProgramMotionDetectionDelay;
            cameraTypeSpecificParameters.programSensorDelay = this.ProgramInputDetectionDelay;

            try
            {
                // When the configured detector port differs from the listener's port, the listener
                // is reset. A failure is published and saving continues.
                if (alarmListener != null && alarmListener.Port != cameraTypeSpecificParameters.detectorPort)
                    alarmReset();
            }
            catch (Exception exc)
            {
                ExceptionManager.Publish(new MotionDetectorRecreateException(cameraTypeSpecificParameters.detectorPort, _conString, exc));
            }
            // The block is serialized last so it includes every value copied above.
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            binaryFormatter.Serialize(stream, cameraTypeSpecificParameters);
        }

        protected bool IsVariableFrameBoundaries()
        {
            Dictionary<string, string> tempResolution = curVideoOptions.GetAvailibleResolution();
            // True when the first h264 stream offers the 5m resolution.
            return tempResolution.ContainsKey("h264.1") && tempResolution["h264.1"].Contains(VideoResolution.GetResolutionByName("5m").Representation);
        }

        public override object Clone()
        {
            // The copy is built with a null argument and then given this camera's identity, model,
            // settings and firmware. The connection string, parameter block, network settings and
            // firmware version are cloned; the other members are assigned directly.
            Camera camera = new Camera((string)null);
            camera.conString = (ConString)this.conString.Clone();
            camera._CamID = this._CamID;
            camera.MacAddress = this.MacAddress;
            camera.channelNum = this.channelNum;
            camera.DeviceName = this.DeviceName;
            camera.Protocol = this.Protocol;
            camera._camModel = this._camModel;
            if (cameraTypeSpecificParameters != null)
                camera.cameraTypeSpecificParameters = (CameraTypeSpecificParameters)cameraTypeSpecificParameters.Clone();
            camera.networkSettings = (CameraNetworkSettings)networkSettings.Clone();
            camera.channelName = this.channelName;
            camera.availableProfiles = this.availableProfiles;
            camera.currentProfile = this.currentProfile;
            if (FirmwareVersion != null)
                camera.FirmwareVersion = (Peldatro.Camera.FirmwareVersion)this.FirmwareVersion.Clone();
            camera.isSensorEnabled = this.isSensorEnabled;
            return camera;
        }

        #region Инфраструктурные члены

        protected override void Dispose(bool disposing)
        {
            // A second call returns at once.
            if (disposed)
                return;

            // The camera leaves the joint-use element and removes both handlers before the base
            // dispose, so the shared element stops calling into it.
            if (jointUseElement.CountElements > 0)
            {
                jointUseElement.UnregElement(this);
                jointUseElement.RegStateElementChanged -= new EventHandler<SourceEventArgs>(jointUseCameraElement_RegStateDeviceChanged);
                jointUseElement.ReceiveMessages -= new EventHandler<MessageEventArgs>(jointUseCameraElement_ReceiveMessages);
            }

            base.Dispose(disposing);
            // disposed is checked again after base.Dispose. Errors from disposing the alarm
            // listener are ignored, and the field is cleared either way.
            if (!disposed)
            {
                if (alarmListener != null)
                {
                    try
                    {
                        ((IDisposable)alarmListener).Dispose();
                    }
                    catch { }
                    finally
                    {
                        alarmListener = null;
                    }
                }
                lockAlarmListener = null;
                disposed = true;
            }
        }

        #endregion

        private void cameraSource_CameraStreamStateChanged(StreamState state, string note)
        {
            try
            {
                if (state == StreamState.Disconnect)
                {
                    // A reset starts only when the source is not already marked disconnected. It
                    // runs on a background thread, so the stream callback returns at once and the
                    // thread does not keep the process alive.
                    if (!isSourceDisconnected)
                        try
                        {
                            Note.CameraStatusChangeNote = note;
                            status = ConStatus.Reconnecting;
                            _needReconnect = true;
                            Thread closeSourceThread = new Thread(ResetCameraSourceMethod) { Name = "Source kill thread for camera " + _conString.ip, IsBackground = true };
                            closeSourceThread.Start();
                        }
                        catch { }
                }
                else if (state == StreamState.GetStreamOccured)
                {
                    if (ePTZWrapper != null)
                    {
                        // On a new stream, digital PTZ is started only when it is both switched on
                        // and enabled, and it is given the resolution, connection and stream info.
                        // Otherwise it is marked inactive.
                        if (ePTZWrapper.EPTZSwitched && IsEPTZEnabled)
                        {
                            ePTZWrapper.InitializeObject(CamResolution, _conString, StreamInfo);
                            ePTZWrapper.EPTZActive = true;
                            ePTZWrapper.FrameDecoded += new EPTZWrapper.FrameDecodedHandler(FrameDecoded);
                        }
                        else
                            ePTZWrapper.EPTZActive = false;
                    }
                }
            }
            finally
            {
                // The new state is recorded in finally, so it is set even when the handling above
                // throws.
                VideoStreamState = state;
            }
        }

        private void ResetCameraSourceMethod()
        {
            try
            {
                Exception exFatal = null;
                if (cameraSource != null)
                {
                    // The fatal error is read before CameraSourceDisconnect runs.
                    exFatal = cameraSource.FatalError;
                    CameraSourceDisconnect();
                }
                // A fatal stream error stops reconnecting and sets StreamFatal. It goes to the
                // async exception handler when one is attached and is published otherwise. Without
                // a fatal error, the stream is reconnected at once.
                if (exFatal != null)
                {
                    if (asyncCallException != null)
                        OnAsyncCallException(this, new ExceptionDescription(nameof(ResetCameraSourceMethod), new CameraStreamFatalException(_conString, exFatal)));
                    else
                        ExceptionManager.Publish(new CameraStreamFatalException(_conString, exFatal));
                    status = ConStatus.StreamFatal;
                }
                else
                {
                    GetVideoStreamWithConnect(TimeSpan.Zero);
                }
            }
            catch { }
        }

        public override IAMPTZ ptzCtrl
        {
            get
            {
                // The device is probed only once. isPTZChecking is set in finally whatever the
                // outcome, so later calls return the cached controller, even after a failed probe.
                if (!isPTZChecking)
                {
                    // Cameras with digital PTZ skip the HTTP probe. They get a PTZ_BD3670FL
                    // controller when digital PTZ is switched on, and otherwise the cached one,
                    // which may be null.
                    if (isEPTZSupported)
                    {
                        isPTZChecking = true;
                        if (ePTZWrapper != null && ePTZWrapper.EPTZSwitched && isEPTZSupported)
                        {
                            _ptzCtrl = new PTZ_BD3670FL();
                        }
                        return _ptzCtrl;
                    }
                    HttpWebRequest request = null;
                    CameraResponse response = null;
                    string urlBase = string.Empty;
                    try
                    {
                        urlBase = string.Format("http://{0}/cgi-bin/admin/param.cgi?action=list&group=Properties.PTZ&group=PTZ"
                                                 , _conString.HttpHost);
                        request = HttpSource.GetWebRequest(urlBase, _conString, true, true);
                        response = new CameraResponse(request, null, 10);
                        string key = string.Empty;
                        key = "root.properties.ptz.ptz";

                        // A ptz value other than "fixed cam" is rewritten with slashes between its
                        // characters and stored under root.properties.ptz: "PT" becomes "P/T", and
                        // "P/T" stays "P/T".
                        if ((response.BodyLines.ContainsKey(key)) && ((string)response.BodyLines[key] != "fixed cam"))
                        {
                            string ptzBodyLinesStr = (string)response.BodyLines[key];
                            string ptzBodyLinesStrN = "";

                            for (int i = 0; i < ptzBodyLinesStr.Length; i++)
                                if (ptzBodyLinesStr[i] != '/')
                                    ptzBodyLinesStrN = (i == ptzBodyLinesStr.Length - 1) ? ptzBodyLinesStrN + ptzBodyLinesStr[i] : ptzBodyLinesStrN + ptzBodyLinesStr[i] + '/';
                            response.BodyLines.Remove(key);
                            response.BodyLines.Add("root.properties.ptz", ptzBodyLinesStrN);
                        }
                        key = "root.properties.ptz"; // проводим инициализацию PTZ-класса для камер которые поддерживают панорамирование и наклон
                        if (response.BodyLines.ContainsKey(key) && PTZ.IsPTZSupported((string)response.BodyLines[key]))
                        {

                            // Two models get their own controller class; all others get the
                            // generic PTZ.
                            switch (_camModel)
                            {
                                case B89X_3218:
                                case B89R_3270Z18:

                                    _ptzCtrl = new PTZ_B89X_3218(this, response, true, false);
                                    break;
                                default:
                                    _ptzCtrl = new PTZ(this, response, false, false);
                                    break;
                            }

                            if (_ptzCtrl != null)
                            {
                                // The stored minimum command time is applied to the new
                                // controller, and presets are checked from the same response,
                                // except on models in B89x32xx.
                                if (cameraTypeSpecificParameters != null)
                                    ((PTZ)_ptzCtrl).MinCommandTime = cameraTypeSpecificParameters.PtzMinCommandTime;
                                if (!_camModel.ContainsIn(B89x32xx))
                                    CheckAvailablePresets(response);
                            }
                        }
                        // When nothing was detected, zoom-and-focus models and BD3670M or BD3730M
                        // get a PTZ controller with fixed feature flags. Every other camera keeps
                        // null.
                        if (_ptzCtrl is null)
                        {
                            if (ZoomAndFocusSupportGroup.Contains(_camModel))
                                _ptzCtrl = new PTZ(this, false, false, true, true, false, false);
                            else
                                if (_camModel == BD3670M || _camModel == BD3730M)
                                _ptzCtrl = new PTZ(this, false, false, false, true, false, false);
                        }
                    }
                    catch (ThreadAbortException) { }
                    catch (Exception e)
                    {
                        // Other failures are rethrown wrapped, but the finally still marks the
                        // probe as done.
                        throw new CameraParamsReceptionException(_conString, "PTZ", e, "");
                    }
                    finally
                    {
                        if (request != null)
                            request.Abort();
                        isPTZChecking = true;
                    }
                }
                return _ptzCtrl;
            }
        }
        #endregion

    }
}
