/*
 * Reads and writes a camera's image, network, audio, user and RTP settings over HTTP. Each getter
 * builds a cgi-bin URL from _conString, adding ":port" only when the port is above zero, then
 * reads key/value entries from the CameraResponse's BodyLines. Each setter builds an update query
 * and sends it. Image settings keep a snapshot in previousImageOptions, so GetImageOptions, then
 * SetImageOptions, then SaveImageOptions or RollBackImageOptions form a try-then-commit-or-undo
 * sequence. Network and user setters also refresh the cached _conString and NetworkSettings, and
 * audio methods may rewrite the camera's audio mode and reconnect the video stream.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using VideoSource;
using Peldatro.WebSourceView;
using System.Xml.Serialization;
using System.IO;
using Peldatro.Camera;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.AVIWrapper;
using Peldatro.FFmpegWrapper;
using DirectShowLib;
using System.Windows.Forms;
using Peldatro.DifferentPublishExceptions;
using System.Threading;
using WaveLib;
using Peldatro.NVR;
using System.Windows;

namespace Peldatro.BDSeries
{
    public partial class Camera : BaseCamera, IJointUseElementProvider
    {
        /// <summary>
        /// Hands the caller a clone of the cached image options. When a cache exists, a second
        /// clone is stored as the rollback point, so each call moves that point to the cache's
        /// current state.
        /// </summary>
        public override IAMImageOptions GetImageOptions()
        {
            if (curVideoOptions != null && curVideoOptions.ImageOptions != null)
            {
                // This snapshot is what RollBackImageOptions restores. Note that the return below
                // still dereferences curVideoOptions when it is null. It returns a copy for the
                // caller to change, which SendImageOptions2Camera compares with the cached options.
                previousImageOptions = (BDSeriesImageOptions)curVideoOptions.ImageOptions.Clone();
            }
            return (IAMImageOptions)curVideoOptions.ImageOptions.Clone();
        }


        /// <summary>
        /// Fills imageOptions from a param.cgi list response. A sensor value that is present is
        /// parsed into a byte, and a missing one clears the matching Is...Supported flag, which
        /// makes SendImageOptions2Camera leave that setting out of later update queries. No flag is
        /// ever set back to true here, so each keeps the value the object already had.
        /// </summary>
        void ExtractImageOptions(CameraResponse response, BDSeriesImageOptions imageOptions)
        {
            try
            {
                // Response keys are lowercase dotted paths under "root.", unlike the mixed-case
                // names that SendImageOptions2Camera puts in its update query.
                if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.brightness"))
                    imageOptions.Brightness = Convert.ToByte(response.BodyLines["root.imagesource.i0.sensor.brightness"]);
                else
                    imageOptions.IsBrightnessSupported = false;

                if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.contrast"))
                    imageOptions.Contrast = Convert.ToByte(response.BodyLines["root.imagesource.i0.sensor.contrast"]);
                else
                    imageOptions.IsContrastSupported = false;

                if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.colorlevel"))
                    imageOptions.ColorLevel = Convert.ToByte(response.BodyLines["root.imagesource.i0.sensor.colorlevel"]);
                else
                    imageOptions.IsColorLevelSupported = false;

                if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.sharpness"))
                    imageOptions.Sharpness = Convert.ToByte(response.BodyLines["root.imagesource.i0.sensor.sharpness"]);
                else
                    imageOptions.IsSharpnessSupported = false;

                if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.expcomp"))
                    imageOptions.Expcomp = Convert.ToByte(response.BodyLines["root.imagesource.i0.sensor.expcomp"]);
                else
                    imageOptions.IsExpcompSupported = false;

                if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.hue"))
                    imageOptions.Hue = Convert.ToByte(response.BodyLines["root.imagesource.i0.sensor.hue"]);
                else
                    imageOptions.IsHueSupported = false;
            }
            catch (ThreadAbortException ex)
            {
                // A thread abort is rethrown as is, not wrapped, so an aborting worker is not
                // reported as a parameter error.
                throw ex;
            }
            catch (Exception ex)
            {
                // Any other failure ends up here, including a value that doesn't fit a byte (a
                // reported value of 300 makes Convert.ToByte throw an OverflowException), and is
                // reported as a "VideoParams" reception error.
                throw new CameraParamsReceptionException(this._conString, "VideoParams", ex, String.Empty);
            }
        }

        /// <summary>
        /// Applies the options to the camera at once. previousImageOptions is left alone, so a
        /// later RollBackImageOptions still restores the state captured by the last
        /// GetImageOptions.
        /// </summary>
        public override HHERR_CODE SetImageOptions(IAMImageOptions opt)
        {
            return SendImageOptions2Camera(opt);
        }

        /// <summary>
        /// Commits by dropping the snapshot. Nothing is sent, because SetImageOptions already
        /// applied the values, and any later RollBackImageOptions becomes a no-op that returns
        /// HHERR_OK.
        /// </summary>
        public override HHERR_CODE SaveImageOptions()
        {
            previousImageOptions = null;
            return HHERR_CODE.HHERR_OK;
        }

        public override HHERR_CODE RollBackImageOptions()
        {
            var ret = HHERR_CODE.HHERR_OK;
            // A rollback only sends something when a snapshot exists.
            if (previousImageOptions != null)
            {
                ret = SendImageOptions2Camera(previousImageOptions);
                // The snapshot is cleared only after a send that didn't throw, so a second
                // rollback does nothing, while a failed one leaves the snapshot for a retry.
                previousImageOptions = null;
            }
            return ret;
        }

        /// <summary>
        /// Builds one update query holding a parameter for each setting that is supported and
        /// differs from the cache. With no cache, every supported setting is sent. Example: cache
        /// Brightness 50, Contrast 40 and requested Brightness 60, Contrast 40 give only
        /// "&amp;ImageSource.I0.Sensor.Brightness=60". If nothing differs, the query is empty, no
        /// request is made and HHERR_OK is returned.
        /// </summary>
        HHERR_CODE SendImageOptions2Camera(IAMImageOptions options)
        {
            try
            {
                BDSeriesImageOptions currentOptions = (curVideoOptions != null && curVideoOptions.ImageOptions != null) ? curVideoOptions.ImageOptions : null;
                // Any IAMImageOptions that is not a BDSeriesImageOptions fails this cast and is
                // reported as CameraParamsSetException.
                BDSeriesImageOptions opt = (BDSeriesImageOptions)options;
                String query = ((opt.IsBrightnessSupported && (currentOptions == null || currentOptions.Brightness != opt.Brightness)) ? "&ImageSource.I0.Sensor.Brightness=" + opt.Brightness.ToString() : String.Empty)
                    + ((opt.IsContrastSupported && (currentOptions == null || currentOptions.Contrast != opt.Contrast)) ? "&ImageSource.I0.Sensor.Contrast=" + opt.Contrast.ToString() : String.Empty)
                    + ((opt.IsColorLevelSupported && (currentOptions == null || currentOptions.ColorLevel != opt.ColorLevel)) ? "&ImageSource.I0.Sensor.ColorLevel=" + opt.ColorLevel.ToString() : String.Empty)
                    + ((opt.IsSharpnessSupported && (currentOptions == null || currentOptions.Sharpness != opt.Sharpness)) ? "&ImageSource.I0.Sensor.Sharpness=" + opt.Sharpness.ToString() : String.Empty)
                    + ((opt.IsHueSupported && (currentOptions == null || currentOptions.Hue != opt.Hue)) ? "&ImageSource.I0.Sensor.Hue=" + opt.Hue.ToString() : String.Empty)
                    + ((opt.IsExpcompSupported && (currentOptions == null || currentOptions.Expcomp != opt.Expcomp)) ? "&ImageSource.I0.Sensor.Expcomp=" + opt.Expcomp.ToString() : String.Empty);
                if (query.Length > 0)
                {
                    // The port suffix is omitted when the port is zero, so the URL then uses the
                    // default HTTP port.
                    HttpSource.SendRequestOverSocket("http://" + _conString.ip + (_conString.port > 0 ? ":" + _conString.port.ToString() : "") + "/cgi-bin/admin/param.cgi?action=update" + query, _conString, false);
                    // The cache is updated only after the send returns without an exception. All
                    // six values are copied, unsupported or unchanged ones included, so the next
                    // comparison is made against opt.
                    if (currentOptions != null)
                    {
                        currentOptions.Brightness = opt.Brightness;
                        currentOptions.Contrast = opt.Contrast;
                        currentOptions.ColorLevel = opt.ColorLevel;
                        currentOptions.Sharpness = opt.Sharpness;
                        currentOptions.Expcomp = opt.Expcomp;
                        currentOptions.Hue = opt.Hue;
                    }
                }
            }
            catch (ThreadAbortException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new CameraParamsSetException(conString, "image settings", ex);
            }
            return HHERR_CODE.HHERR_OK;
        }

        #region Network settings
        /// <summary>
        /// Fetches several parameter groups in one list request. Each expected key fills both the
        /// returned NetworkOptions and the NetworkSettings cache, and each missing key adds its
        /// label to unexNames. After the request is aborted, a non-empty list raises
        /// CameraParamsReceptionException naming them, for example "Subnet,DNS2", even though
        /// NetworkSettings may already hold the values that were found.
        /// </summary>
        public override IAMNetworkOptions GetNetworkConfig()
        {
            NetworkOptions networkOptions = new NetworkOptions();
            networkOptions.IP = _conString.ip;
            // The cached connection in NetworkSettings is refreshed before the request, so it
            // matches the address in use even when the request fails.
            this.NetworkSettings.conString.ip = _conString.ip;
            this.NetworkSettings.conString.port = _conString.port;

            HttpWebRequest wr = null;
            // Collects the labels of missing keys, comma-separated with no spaces.
            string unexNames = "";
            try
            {
                wr = HttpSource.GetWebRequest(String.Concat("http://", _conString.ip, _conString.port > 0 ?":"+_conString.port.ToString():"" ,"/cgi-bin/admin/param.cgi?action=list&group=Network.SubnetMask&group=Network.DefaultRouter&group=Network.DNSServer1&group=Network.DNSServer2&group=Network.Port&group=DDNS&group=Network.PPPoE&group=Network.BootProto"), _conString, true, true);

                CameraResponse response = new CameraResponse(wr, null);

                if (response.BodyLines.ContainsKey("root.network.subnetmask"))
                {
                    networkOptions.Subnet = (string)response.BodyLines["root.network.subnetmask"];
                    NetworkSettings.Mask = networkOptions.Subnet;
                }
                else
                    unexNames = "Subnet";

                if (response.BodyLines.ContainsKey("root.network.defaultrouter"))
                {
                    networkOptions.Gateway = (string)response.BodyLines["root.network.defaultrouter"];
                    NetworkSettings.Gateway = networkOptions.Gateway;
                }
                else
                    unexNames += (unexNames.Length == 0 ? "" : ",") + "Gateway";

                if (response.BodyLines.ContainsKey("root.network.dnsserver1"))
                {
                    networkOptions.DNS = (string)response.BodyLines["root.network.dnsserver1"];
                    NetworkSettings.DNS = networkOptions.DNS;
                }
                else
                    unexNames += (unexNames.Length == 0 ? "" : ",") + "DNS";

                if (response.BodyLines.ContainsKey("root.network.dnsserver2"))
                {
                    networkOptions.DNS2 = (string)response.BodyLines["root.network.dnsserver2"];
                }
                else
                    unexNames += (unexNames.Length == 0 ? "" : ",") + "DNS2";

                if (response.BodyLines.ContainsKey("root.network.port"))
                {
                    // The port is parsed as Int32 and then narrowed with Convert.ToUInt16, so a
                    // value above 65535 throws and is reported as a reception error.
                    networkOptions.WebPort = Convert.ToInt32(response.BodyLines["root.network.port"]);
                    NetworkSettings.WebPort = Convert.ToUInt16(networkOptions.WebPort);
                    NetworkSettings.conString.port = Convert.ToUInt16(networkOptions.WebPort);
                }
                else
                    unexNames += (unexNames.Length == 0 ? "" : ",") + "Port";

                if (response.BodyLines.ContainsKey("root.network.bootproto"))
                {
                    // Only the exact string "dhcp" turns on DHCPOn. Any other value, such as the
                    // "none" that SetNetworkConfig writes, means a static address.
                    if ((string)response.BodyLines["root.network.bootproto"] == "dhcp")
                    {
                        networkOptions.DHCPOn = true;
                    }
                    else
                    {
                        networkOptions.DHCPOn = false;
                    }
                }
                else
                    unexNames += (unexNames.Length == 0 ? "" : ",") + "DHCP";
                // For the BD43CW model, DHCP is marked as the default whatever the camera reports.
                if (CamModel == Camera.BD43CW)
                {
                    networkOptions.DefaultDHCPOn = true;
                }

                if (response.BodyLines.ContainsKey("root.ddns.enabled"))
                {
                    // Only the exact value "yes" counts as DDNS enabled.
                    if ((string)response.BodyLines["root.ddns.enabled"] == "yes")
                    {
                        networkOptions.DDNSOn = true;
                    }
                    else
                    {
                        networkOptions.DDNSOn = false;
                    }
                }
                else
                    unexNames += (unexNames.Length == 0 ? "" : ",") + "DDNSEnabled";
                // The three PPPoE keys are optional: when one is absent, its property stays unset
                // and nothing is added to unexNames.
                if (response.BodyLines.ContainsKey("root.network.pppoe.username"))
                {
                    networkOptions.PPPOELogin = (String)response.BodyLines["root.network.pppoe.username"];
                }
                if (response.BodyLines.ContainsKey("root.network.pppoe.ipaddress"))
                {
                    networkOptions.PPPOEIP = (String)response.BodyLines["root.network.pppoe.ipaddress"];
                }
                if (response.BodyLines.ContainsKey("root.network.pppoe.password"))
                {
                    networkOptions.PPPOEPwd = (String)response.BodyLines["root.network.pppoe.password"];
                }
                if (response.BodyLines.ContainsKey("root.ddns.hostname"))
                {
                    networkOptions.DDNSDomainName = (string)response.BodyLines["root.ddns.hostname"];
                }
                else
                    unexNames += (unexNames.Length == 0 ? "" : ",") + "DDNSHostname";
                if (response.BodyLines.ContainsKey("root.ddns.login"))
                {
                    networkOptions.DDNSRegname = (string)response.BodyLines["root.ddns.login"];
                }
                else
                    unexNames += (unexNames.Length == 0 ? "" : ",") + "DDNSLogin";
                if (response.BodyLines.ContainsKey("root.ddns.password"))
                {
                    networkOptions.DDNSPass = (string)response.BodyLines["root.ddns.password"];
                }
                else
                    unexNames += (unexNames.Length == 0 ? "" : ",") + "DDNSPassword";
                if (response.BodyLines.ContainsKey("root.ddns.provider"))
                {
                    // Provider codes "1" and "2" map to the display strings that SetNetworkConfig
                    // maps back. Any other code leaves DDNSProvider unset without an error.
                    if ((string)response.BodyLines["root.ddns.provider"] == "1")
                    {
                        networkOptions.DDNSProvider = "DynDNS.org(Dynamic)";
                    }
                    else if ((string)response.BodyLines["root.ddns.provider"] == "2")
                    {
                        networkOptions.DDNSProvider = "DynDNS.org(Custom)";
                    }
                }
                else
                    unexNames += (unexNames.Length == 0 ? "" : ",") + "DDNSProvider";
                networkOptions.DataPort = null;

                // WebPort is overwritten with the port actually used for the connection, replacing
                // the value read from root.network.port above.
                networkOptions.WebPort = _conString.port;
                // NetworkSettings.Port comes from the cached video options, not from this
                // response.
                NetworkSettings.Port = Convert.ToUInt16(curVideoOptions.Port);
                NetworkSettings.WebPort = _conString.port;
                NetworkSettings.networkFilled = true;

            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception ex)
            {
                // Any failure other than a thread abort, including a port number that won't parse,
                // is reported as a "NetworkParams" reception error.
                throw new CameraParamsReceptionException(_conString, "NetworkParams", ex, String.Empty);
            }
            finally
            {
                // The request is aborted on every path, success or exception, which releases its
                // connection.
                if (wr != null) wr.Abort();
            }
            // Missing keys are reported only after the finally block has aborted the request.
            if (unexNames.Length > 0)
                throw new CameraParamsReceptionException(_conString, unexNames, "");
            return networkOptions;
        }

        /// <summary>
        /// Builds the update URL through GetWebRequest but sends it by hand as an HTTP/1.0 GET over
        /// a raw TCP socket. The reply is never read, and the camera is then rebooted. Afterwards
        /// _conString and NetworkSettings are changed so that later calls reach the camera at its
        /// new address and port.
        /// </summary>
        public override HHERR_CODE SetNetworkConfig(IAMNetworkOptions options)
        {
            System.Net.Sockets.Socket socket = null;
            try
            {
                HttpWebRequest wr = HttpSource.GetWebRequest(String.Concat("http://", _conString.ip, _conString.port > 0 ? ":" + _conString.port.ToString() : "", "/cgi-bin/admin/param.cgi?action=update", ((options.IP != "") && options.IP != "..." && options.IP != "0.0.0.0") ? "&Network.IPAddress=" + options.IP : "", (options.Subnet != "0.0.0.0") && options.Subnet != "" && options.Subnet != "..." ? "&Network.SubnetMask=" + options.Subnet : "", (options.Gateway != "0.0.0.0" && options.Gateway != "" && options.Gateway != "...") ? "&Network.DefaultRouter=" + options.Gateway : "", (options.DNS != "" && options.DNS != "...") ? "&Network.DNSServer1=" + options.DNS : "", "&Network.DNSServer2=", EscapeQueryValue(options.DNS2), "&Network.HostName=", EscapeQueryValue(DeviceName), "&DDNS.Enabled=", options.DDNSOn ? "yes" : "no", "&DDNS.Provider=", options.DDNSProvider == "DynDNS.org(Dynamic)" ? "1" : "2", "&DDNS.Hostname=", EscapeQueryValue(options.DDNSDomainName), "&DDNS.Login=", EscapeQueryValue(options.DDNSRegname), "&DDNS.Password=", EscapeQueryValue(options.DDNSPass), "&Network.BootProto=", options.DHCPOn ? "dhcp" : "none", "&Network.PPPoE.UserName=", EscapeQueryValue(options.PPPOELogin), "&Network.PPPoE.Password=", EscapeQueryValue(options.PPPOEPwd), "&Network.Port=", options.WebPort), _conString, true, true);

                // PathAndQuery already holds the encoded path and query, so the request line
                // carries exactly what GetWebRequest built.
                string requestMsg = "GET " + wr.Address.PathAndQuery + " HTTP/1.0\r\n";
                // Every header that GetWebRequest placed on the request is copied into the
                // hand-written request.
                foreach (string str in wr.Headers.AllKeys)
                {
                    requestMsg += str + ": " + wr.Headers[str] + "\r\n";
                }
                // The Host header carries the IP alone, without a port.
                requestMsg += "Host: " + _conString.ip + "\r\n";
                requestMsg += "Connection: Keep-Alive\r\n\r\n";

                socket = new Socket(AddressFamily.InterNetwork,
                    SocketType.Stream, ProtocolType.Tcp);

                // IPAddress.Parse accepts only a literal address, so a host name in _conString.ip
                // throws a FormatException, which is reported as CameraParamsSetException.
                socket.Connect(new IPEndPoint(IPAddress.Parse(_conString.ip),
                    _conString.port));


                //отправляем запрос
                byte[] msg = Encoding.ASCII.GetBytes(requestMsg);
                // The whole request is sent before the reboot below, and the socket is closed in
                // finally without waiting for a reply.
                socket.Send(msg, msg.Length, SocketFlags.None);

                // time to reboot
                this.RebootCam(_rebootInterval);


                // A new IP is adopted only for a static setup, because with DHCPOn the camera's
                // next address is not known here and the old one stays cached.
                if ((options.IP != "") && options.IP != "..." && options.IP != "0.0.0.0" && !options.DHCPOn)
                    _conString.ip = options.IP;

                // From here on, every request in this class goes to the new web port.
                _conString.port = (UInt16)options.WebPort;
                this.NetworkSettings.conString.ip = _conString.ip;
                this.NetworkSettings.conString.port = _conString.port;

                NetworkSettings.WebPort = _conString.port;
                // Port and WebPort both take the web port here, while GetNetworkConfig takes Port
                // from the video options.
                NetworkSettings.Port = _conString.port;

                if (options.Subnet != "" && options.Subnet != "..." && options.Subnet != "0.0.0.0")
                {
                    NetworkSettings.Mask = options.Subnet;
                }

                if (options.Gateway != "" && options.Gateway != "..." && options.Gateway != "0.0.0.0")
                {
                    NetworkSettings.Gateway = options.Gateway;
                }
                if (options.DNS != "" && options.DNS != "...")
                {
                    NetworkSettings.DNS = options.DNS;
                }
                NetworkSettings.networkFilled = true;
            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception ex)
            {
                // Failures other than a thread abort, including a failed socket connect, are
                // reported as a "NetworkParams" set error.
                throw new CameraParamsSetException(conString, "NetworkParams", ex);
            }
            finally
            {
                if (socket != null)
                    socket.Close();
            }
            return HHERR_CODE.HHERR_OK;
        }
        #endregion

        /// <summary>
        /// Makes the base per-channel copy. When EPTZ is supported and the copy is for a different
        /// channel, it is given this camera's jointUseElement, so both objects share that one
        /// element.
        /// </summary>
        public override IAMCamera GetCopyForChannel(uint channel)
        {
            Camera cam = (Camera)base.GetCopyForChannel(channel);
            if (isEPTZSupported && (cam.conString.channel != conString.channel))
            {
                cam.SetJointUseElement(jointUseElement);
            }
            
            return cam;
        }


        /// <summary>
        /// Начинает передачу звука от ПК к камере
        /// </summary>
        /// <returns>
        /// В случае успешного выполнения возвращает 0, если нет - значение отрицательное
        /// </returns>
        public override int StartOutAudio()
        {
            // Talk starts only while status is ConStatus.NotConnection (connected) and no handler exists.
            // Otherwise it returns -1.
            if (status != ConStatus.NotConnection || talkHandler != null)
                return -1;

            try
            {
                // Before talk starts, an audio mode that is set and not "full" is switched to
                // "full" on duplex cameras or "get" otherwise, saved, and the stream is
                // reconnected with a 30-second TimeSpan. Example: with no duplex audio and the
                // mode already "get", nothing is changed. An empty mode is left as it is.
                BDSeriesVideoOptions videoOptions = (BDSeriesVideoOptions)this.GetVideoConfig();
                if ((!string.IsNullOrEmpty(videoOptions.AudioMode)) && (videoOptions.AudioMode != "full"))
                {
                    System.String askedAudioMode = (hasDuplexAudio) ? "full" : "get";
                    if (videoOptions.AudioMode != askedAudioMode)
                    {
                        videoOptions.AudioMode = askedAudioMode;
                        this.SetVideoConfig(videoOptions);
                        this.ReconnectVideoStream(new System.TimeSpan(0, 0, 30));
                    }
                }

                // Запоминаем используемый порт и payload type голосовых пакетов
                Int32 audioPort = BDSeriesConstant.talkPort;     // Порт, на который будут идти пакеты по умолчанию,
                                            // если в RTSP пакете ответа на DESCRIBE запрос камера не
                                            // указала какой-то другой
                Int32 audioPayloadType = -1;    // payload type для голосовых пакетов.
                                                // Если не задан в RTSP DESCRIBE-ответе, то для PTMAP GSM - 3,
                                                // для PTMAP G726 - 113
                if (cameraSource is RTSPSource)
                {
                    // The RTSP source's audio port replaces the default only when it is nonzero,
                    // but its payload type is taken as given.
                    if ((cameraSource as RTSPSource).AudioPort != 0)
                        audioPort = (cameraSource as RTSPSource).AudioPort;
                    audioPayloadType = (cameraSource as RTSPSource).AudioPayloadType;
                }
                else
                {
                    // For sources other than RTSP, the payload type is derived from the configured
                    // audio format.
                    audioPayloadType = Peldatro.SDP.AudioMedia.GetPayloadType(curVideoOptions.AudioFormat);
                }

                // The handler is created before the event is attached and the flag is set. If the
                // constructor throws, talkHandler stays null and isTalkEnabled keeps its prior
                // value, so the guard at the top does not block a retry because of a half-built
                // handler.
                talkHandler = new TalkHandler(this, curVideoOptions.StreamInfo.GetStreamParameters(), audioPort, audioPayloadType);
                talkHandler.capturedFramePrepared += new FrameRecivedHandler(talkHandler_capturedFramePrepared);
                isTalkEnabled = true;
            }
            catch (TalkInitException)
            {
                // TalkInitException passes through unchanged, and any other exception is wrapped
                // in one.
                throw;
            }
            catch (Exception ex)
            {
                throw new TalkInitException(_conString, ex, false);
            }

            return 0;
        }

        /// <summary>
        /// Останавливает передачу звука от ПК к камере
        /// </summary>
        /// <returns>
        /// В случае успешного выполнения возвращает 0, если нет - значение отрицательное
        /// </returns>
        public override int StopOutAudio()
        {
            // Calling this again, or without an active talk session, is a no-op that returns 0.
            if (talkHandler == null)
                return 0;

            try
            {
                isTalkEnabled = false;
                // Removing a new delegate instance works because delegates compare equal by target
                // and method.
                talkHandler.capturedFramePrepared -= new FrameRecivedHandler(talkHandler_capturedFramePrepared);
                talkHandler.Dispose();
            }
            catch (Exception ex)
            {
                throw new TalkStopException(_conString, ex);
            }
            finally
            {
                // The handler reference is cleared even when Dispose throws, so StartOutAudio's
                // guard allows a new session afterwards.
                talkHandler = null;
            }

            return 0;
        }

        /// <summary>
        /// Включает драйвер для прослушика (получение от камеры Камере звука)
        /// </summary>
        /// <returns>
        /// В случае успешного выполнения возвращает 0, если нет - значение отрицательное
        /// </returns>
        public override int StartAudio()
        {
            // The listen flag is set before the camera is queried, so it stays true even if
            // reading or writing the configuration throws.
            isAudioEnabled = true;

            BDSeriesVideoOptions videoOptions = (BDSeriesVideoOptions)this.GetVideoConfig();
            if (!string.IsNullOrEmpty(videoOptions.AudioMode))
            {
                // The camera is switched to "get" with input gain 7 when its mode is "disable" or
                // "post", or is "half" while a talk session is active. The stream is then
                // reconnected so the new mode takes effect.
                if (videoOptions.AudioMode == "disable" || videoOptions.AudioMode == "post" || (videoOptions.AudioMode == "half" && isTalkEnabled))
                {
                    videoOptions.AudioMode = "get";
                    videoOptions.AudioInputGain = 7;
                    this.SetVideoConfig(videoOptions);
                    this.ReconnectVideoStream(new System.TimeSpan(0, 0, 30));
                }
            }

            return 0;
        }

        /// <summary>
        /// Выключает драйвер для прослушика (получения от Камеры звука)
        /// </summary>
        /// <returns>
        /// В случае успешного выполнения возвращает 0, если нет - значение отрицательное
        /// </returns>
        public override int StopAudio()
        {
            // Only the flag is cleared. The camera's audio mode is left as StartAudio set it.
            isAudioEnabled = false;
            return 0;
        }


        /// <summary>
        /// Reads two lists: userinfo.cgi, whose body keys split on ':' into name and password, and
        /// privacy.cgi, whose keys are colon-separated rights rows. Columns 2 to 4 of a user's row
        /// become bits 4, 2 and 1 of user.level, the same bit layout that GetUserLevelStringFromInt
        /// writes back. An admin with level 7 is moved to the front.
        /// </summary>
        public override List<IAMUserOptions> GetUserConfig()
        {
            List<IAMUserOptions> users = new List<IAMUserOptions>();

            HttpWebRequest wr = null;
            try
            {
                wr = HttpSource.GetWebRequest(String.Concat("http://", _conString.ip, _conString.port > 0 ? ":" + _conString.port.ToString() : "", "/cgi-bin/admin/userinfo.cgi?"), _conString, true, true);
                CameraResponse userinfoResp = new CameraResponse(wr, null);
                wr = HttpSource.GetWebRequest(String.Concat("http://", _conString.ip, _conString.port > 0 ? ":" + _conString.port.ToString() : "", "/cgi-bin/admin/privacy.cgi?"), _conString, true, true);
                CameraResponse privacyResp = new CameraResponse(wr, null);

                foreach (string st in userinfoResp.BodyLines.Keys)
                {
                    string[] lines = st.Split(':');
                    // Keys without a ':' are not user entries and are skipped.
                    if (lines.Length > 1)
                    {
                        IAMUserOptions newUser = new UserOptions();
                        newUser.username = lines[0];
                        newUser.password = lines[1];
                        users.Add(newUser);
                    }
                }
                foreach (IAMUserOptions user in users)
                {
                    foreach (string st in privacyResp.BodyLines.Keys)
                    {
                        // The header row of the rights table is skipped.
                        if (st != "Username:Dido:Camset:Talk:Listen")
                        {
                            string[] lines = st.Split(':');
                            if (lines[0] == user.username)
                            {
                                user.level = 0;
                                // Math.Pow(2, 2 - i) gives 4, 2 and 1, so columns 2 to 4 become
                                // bits, and column 1 is not used. Example: the row "bob:1:1:0:1"
                                // gives 1*4 + 0*2 + 1*1 = 5. A row with fewer than five fields, or
                                // a non-numeric field, throws and is reported as a "GetUserConfig"
                                // error.
                                for (int i = 0; i < 3; i++)
                                {
                                    user.level += Convert.ToInt32(lines[i + 2]) * Convert.ToInt32(Math.Pow(2, (2 - i)));
                                }
                            }
                        }
                    }
                }


                IAMUserOptions admin = null;

                // Only users named exactly "admin" or "Admin" qualify, and the loop stops at the
                // first one with level 7.
                foreach (IAMUserOptions user in users)
                {
                    if (user.username != "admin" && user.username != "Admin")
                        continue;
                    if (user.level == 7)
                    {
                        admin = user;
                        // Removing inside the foreach is followed at once by break, so the
                        // enumerator is never advanced after the list changes.
                        users.Remove(user);
                        break;
                    }
                }
                users.Insert(0, admin);
            }
            catch (ThreadAbortException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new CameraParamsReceptionException(_conString, "GetUserConfig", ex, String.Empty);
            }
            finally
            {
                if (wr != null)
                    wr.Abort();
            }

            return users;
        }
        /// <summary>
        /// Makes the camera's user list match opt. An existing user is updated when the password or
        /// level differs, a missing user is added, and afterwards every camera user absent from opt
        /// is removed. Names are matched by exact, case-sensitive comparison. Example: with camera
        /// users admin and bob, and opt holding admin and eve, eve is added and then bob is
        /// removed.
        /// </summary>
        public override HHERR_CODE SetUserConfig(List<IAMUserOptions> opt)
        {
            // The current list is read once at the start. Changes made during this call are not
            // re-read, so every comparison uses that first list.
            List<IAMUserOptions> curOpt = GetUserConfig();
            HttpWebRequest wr = null;


            for (int i = 0; i < opt.Count; i++)
            {
                string request = "http://" + _conString.ip + (_conString.port > 0 ? ":" + _conString.port.ToString() : "") + "/cgi-bin/admin/pwdgrp.cgi?";
                bool existsOnCamera = false;
                for (int j = 0; j < curOpt.Count; j++)
                {
                    if (curOpt[j].username == opt[i].username)
                    {
                        existsOnCamera = true;
                        if (curOpt[j].password != opt[i].password || curOpt[j].level != opt[i].level)
                        {
                            // An update always resends the password, even when only the level
                            // changed, and the rights group is appended only when the level
                            // differs.
                            request += "action=update&user=" + EscapeQueryValue(opt[i].username) + "&pwd=" + EscapeQueryValue(opt[i].password);
                            if (curOpt[j].level != opt[i].level)
                                request += GetUserLevelStringFromInt(opt[i].level);
                            // For updates, an error reported by the camera is swallowed so the
                            // remaining users are still processed. Adds and removes instead wrap
                            // every exception in CameraParamsSetException and stop there.
                            try
                            {
                                wr = HttpSource.GetWebRequest(request, _conString, true, true);
                                CameraResponse cr = new CameraResponse(wr, null);
                            }
                            catch (ThreadAbortException)
                            {
                            }
                            catch (CameraErrorResponseException)
                            {
                            }
                            catch (Exception ex)
                            {
                                throw new CameraParamsSetException(conString, "SetUserConfig", ex);
                            }
                            finally
                            {
                                if (wr != null)
                                    wr.Abort();
                            }
                        }
                    }
                }
                if (!existsOnCamera)
                {
                    try
                    {
                        // A new user always gets an explicit rights group, even for level 0.
                        request += "action=add&user=" + EscapeQueryValue(opt[i].username) + "&pwd=" + EscapeQueryValue(opt[i].password) + GetUserLevelStringFromInt(opt[i].level);
                        wr = HttpSource.GetWebRequest(request, _conString, true, true);
                        CameraResponse cr = new CameraResponse(wr, null);
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (Exception ex)
                    {
                        throw new CameraParamsSetException(conString, "SetUserConfig", ex);
                    }
                    finally
                    {
                        if (wr != null)
                            wr.Abort();
                    }
                }
            }
            // Removal runs only after every add and update, so a failed add or update stops the
            // method before any user is deleted.
            for (int j = 0; j < curOpt.Count; j++)
            {
                bool isWanted = false;
                for (int i = 0; i < opt.Count; i++)
                {
                    if (curOpt[j].username == opt[i].username)
                    {
                        isWanted = true;
                        break;
                    }
                }
                if (!isWanted)
                {
                    try
                    {
                        string request = "http://" + _conString.ip + (_conString.port > 0 ? ":" + _conString.port.ToString() : "") + "/cgi-bin/admin/pwdgrp.cgi?action=remove&user=" + EscapeQueryValue(curOpt[j].username);
                        wr = HttpSource.GetWebRequest(request, _conString, true, true);
                        CameraResponse cr = new CameraResponse(wr, null);
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (Exception ex)
                    {
                        throw new CameraParamsSetException(conString, "SetUserConfig", ex);
                    }
                    finally
                    {
                        if (wr != null)
                            wr.Abort();
                    }
                }
            }


            return HHERR_CODE.HHERR_OK;
        }

        /// <summary>
        /// Builds the sgrp parameter from the level bits: 4 adds camctrl, 2 adds talk, 1 adds
        /// listen, and dido is always included. The trailing colon is then cut off. Examples: level
        /// 5 gives "&amp;sgrp=dido:camctrl:listen", and level 0 gives "&amp;sgrp=dido".
        /// </summary>
        string GetUserLevelStringFromInt(int level)
        {
            string str = "&sgrp=dido:";
            if ((level & 4) > 0)
            {
                str += "camctrl:";
            }
            if ((level & 2) > 0)
            {
                str += "talk:";
            }
            if ((level & 1) > 0)
            {
                str += "listen:";
            }
            if (str.LastIndexOf(':') > 0)
            {
                str = str.Remove(str.LastIndexOf(':'));
            }
            return str;
        }

        /// <summary>
        /// Null or empty becomes an empty string. Anything else is percent-encoded by
        /// Uri.EscapeDataString, so characters such as '&amp;' and '=' cannot split the query; for
        /// example "a&amp;b" becomes "a%26b".
        /// </summary>
        private static string EscapeQueryValue(string value)
        {
            return String.IsNullOrEmpty(value) ? String.Empty : Uri.EscapeDataString(value);
        }

        /// <summary>
        /// Reads the R0 RTP settings in one list request. Each key that is present fills its
        /// RTPOptions property, and an absent key leaves that property at its default. Ports and
        /// TTL go through Convert.ToUInt16, so a non-numeric value or one above 65535 throws and is
        /// reported as a "GetRTPConfig" reception error.
        /// </summary>
        public RTPOptions GetRTPConfig()
        {
            HttpWebRequest wr = null;
            string fmsg = "";
            try
            {
                wr = HttpSource.GetWebRequest(String.Concat("http://", _conString.ip, _conString.port > 0 ? ":" + _conString.port.ToString() : "", "/cgi-bin/admin/param.cgi?action=list&group=Network.RTP.R0&group=Network.RTSP.Port"), _conString, true, true);
                CameraResponse response = new CameraResponse(wr, null);

                RTPOptions RTPConfig = new RTPOptions();
                if (response.BodyLines.ContainsKey("root.network.rtp.r0.videoaddress"))
                {
                    RTPConfig.VideoIP = (string)response.BodyLines["root.network.rtp.r0.videoaddress"];
                }
                else
                    fmsg += (fmsg.Length == 0 ? "" : ", ") + "VideoIP";
                if (response.BodyLines.ContainsKey("root.network.rtp.r0.mpegvideoport"))
                {
                    RTPConfig.MpegPort = Convert.ToUInt16((String)response.BodyLines["root.network.rtp.r0.mpegvideoport"]);
                }
                else
                    fmsg += (fmsg.Length == 0 ? "" : ", ") + "MpegPort";
                if (response.BodyLines.ContainsKey("root.network.rtp.r0.h264videoport"))
                {
                    RTPConfig.H264Port = Convert.ToUInt16((String)response.BodyLines["root.network.rtp.r0.h264videoport"]);
                }
                else
                    fmsg += (fmsg.Length == 0 ? "" : ", ") + "H264Port";
                if (response.BodyLines.ContainsKey("root.network.rtp.r0.h264videoport2"))
                {
                    RTPConfig.H264Port2 = Convert.ToUInt16((String)response.BodyLines["root.network.rtp.r0.h264videoport2"]);
                }
                else
                    fmsg += (fmsg.Length == 0 ? "" : ", ") + "H264Port2";
                if (response.BodyLines.ContainsKey("root.network.rtp.r0.mjpegvideoport"))
                {
                    RTPConfig.MjpegPort = Convert.ToUInt16((String)response.BodyLines["root.network.rtp.r0.mjpegvideoport"]);
                }
                else
                    fmsg += (fmsg.Length == 0 ? "" : ", ") + "MjpegPort";
                if (response.BodyLines.ContainsKey("root.network.rtp.r0.audioaddress"))
                {
                    RTPConfig.AudioIP = (string)response.BodyLines["root.network.rtp.r0.audioaddress"];
                }
                else
                    fmsg += (fmsg.Length == 0 ? "" : ", ") + "AudioIP";
                if (response.BodyLines.ContainsKey("root.network.rtp.r0.audioport"))
                {
                    RTPConfig.AudioPort = Convert.ToUInt16((string)response.BodyLines["root.network.rtp.r0.audioport"]);
                }
                else
                    fmsg += (fmsg.Length == 0 ? "" : ", ") + "AudioPort";
                if (response.BodyLines.ContainsKey("root.network.rtp.r0.ttl"))
                {
                    RTPConfig.TTL = Convert.ToUInt16((String)response.BodyLines["root.network.rtp.r0.ttl"]);
                }
                else
                    fmsg += (fmsg.Length == 0 ? "" : ", ") + "TTL";

                // The options are returned from inside the try, and the finally block still aborts
                // the request afterwards.
                return RTPConfig;
            }
            catch (ThreadAbortException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new CameraParamsReceptionException(_conString, "GetRTPConfig", ex, String.Empty);
            }
            finally
            {
                if (wr != null) wr.Abort();
            }
        }

        /// <summary>
        /// Writes every R0 RTP field in one update request, whatever values the options hold. Any
        /// failure other than a thread abort is reported as an "SetRTPConfig" set error. Otherwise
        /// HHERR_OK is returned once CameraResponse has been built from the reply.
        /// </summary>
        public HHERR_CODE SetRTPConfig(RTPOptions options)
        {
            HttpWebRequest wr = null;
            try
            {
                wr = HttpSource.GetWebRequest(String.Concat("http://", _conString.ip, _conString.port > 0 ? ":" + _conString.port.ToString() : "", "/cgi-bin/admin/param.cgi?action=update&Network.RTP.R0.VideoAddress=", options.VideoIP, "&Network.RTP.R0.MpegVideoPort=", options.MpegPort.ToString(), "&Network.RTP.R0.H264VideoPort=", options.H264Port.ToString(), "&Network.RTP.R0.H264VideoPort2=", options.H264Port2.ToString(), "&Network.RTP.R0.MjpegVideoPort=", options.MjpegPort.ToString(), "&Network.RTP.R0.AudioAddress=", options.AudioIP, "&Network.RTP.R0.AudioPort=", options.AudioPort.ToString(), "&Network.RTP.R0.TTL=", options.TTL), _conString, true, true);
                CameraResponse response = new CameraResponse(wr, null);
            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception ex)
            {
                throw new CameraParamsSetException(conString, "SetRTPConfig", ex);
            }
            finally
            {
                if (wr != null) wr.Abort();
            }

            return HHERR_CODE.HHERR_OK;
        }
    }
}
