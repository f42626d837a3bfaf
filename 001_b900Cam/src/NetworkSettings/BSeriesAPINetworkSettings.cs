/*
 * Reads and writes a camera's Ethernet, Wi-Fi, LTE, VPN and DDNS settings through its HTTP CGI
 * endpoints. Every getter builds an "action=get" URL carrying the login and password, sends it
 * with the timeouts from NetworkTimeouts, rejects bodies that report a failure, then copies the
 * lowercase keys it finds into a fresh settings object. Every setter first checks its argument and
 * the user's security level. It then builds an "action=set" URL that carries only the fields that
 * differ from the base class caches, sends it, checks the reply, and raises a settings-changed
 * event with a clone of the value plus reboot and reconnect flags taken from the reply. The
 * request is always aborted in a finally block. Any exception other than a thread abort is wrapped
 * in a reception or set exception named after the operation.
 */
using System;
using System.Linq;
using System.Text;
using Peldatro.FFmpegWrapper;
using Peldatro.AVIWrapper;

using Peldatro.Camera.NetworkSettings;
using Peldatro.Camera.NetworkSettings;
using Peldatro.WebSourceView;
using VideoSource;
using Peldatro.Camera;
using Peldatro.Camera.AudioSettings.B100;
using b900Cam.API;
namespace b900Cam.NetworkSettings
{
    /// <summary>
    /// Turns each settings group into one HTTP round trip, and relies on the base class for the
    /// caches it compares against and for the event it raises.
    /// </summary>
    public class BSeriesAPINetworkSettings : BSeriesNetworkSettings
    {

        #region INetworkTimeoutAggregator NetworkTimeouts

        /// <summary>
        /// Timeouts used for every request in this class.
        /// </summary>
        protected INetworkTimeoutAggregator NetworkTimeouts
        {
            // The cast requires the parameters given to the constructor to implement
            // IAPITransmittedParameters. Otherwise the first request throws InvalidCastException,
            // and that exception is wrapped like any other failure.
            get { return ((IAPITransmittedParameters)transmittedParameters).NetworkTimeouts; }
        }

        #endregion

        #region IsNeedReconnectDevice
            
        /// <summary>
        /// Является ли сообщение ошибки ответа, ошибкой смены адреса устройства (http://host/cgi-bin/network_cgi?action=getenet) - нужен ли реконнект устройсту при смене IP адресов?
        /// </summary>
        /// <param name="response">Сообщение ошибки ответа</param>
        /// <returns></returns>
        protected virtual bool IsNeedReconnectDevice(string response)
        {
            // The default never asks for a reconnect, so SendSettingsChanged reports needReconnect
            // as false unless a subclass overrides this.
            return false;
        }

        #endregion

        #region IsNeedRebootDevice
        
        /// <summary>
        /// Является ли сообщение ошибки ответа ошибкой перезагрузки устройства?
        /// </summary>
        /// <param name="response">Сообщение ошибки ответа</param>
        /// <returns></returns>
        protected virtual bool IsNeedRebootDevice(string response)
        {
            // The match is case-insensitive and may sit anywhere in the body, so "OK, Device Is
            // Rebooting" counts. A null response throws here.
            return response.ToLower().IndexOf("device is rebooting") >= 0;
        }       

        #endregion

        #region SendSettingsChanged

        /// <summary>
        /// Отправляет сообщение о изменении конфигурации
        /// </summary>
        /// <param name="response">Ответ устройства</param>
        /// <param name="settings">Настройки</param>
        /// <param name="forceReboot">Перезагружаться ли устройству</param>
        protected virtual void SendSettingsChanged(string response, Object settings, bool forceReboot = false)
        {
            // The flags come from the reply text, so the same settings object can lead to
            // different events depending on what the device answered.
            bool needReconnect = IsNeedReconnectDevice(response);
            // forceReboot can only add a reboot request. It never removes one that the response
            // already implies.
            bool needReboot = IsNeedRebootDevice(response) || forceReboot;
            SettingsChangedArgs settingsChangedArgs = new SettingsChangedArgs(settings, needReboot, needReconnect);
            // Raised only after ThrowIfRequestFailed has passed, so listeners never see a change
            // the device rejected.
            OnSettingsChanged(settingsChangedArgs);
        }

        #endregion
        
        #region ThrowIfRequestFailed

        /// <summary>
        /// Проверяет, не было ли ошибки при запросе
        /// </summary>
        /// <param name="request">Строка запроса</param>
        /// <param name="response">Ответ</param>
        protected virtual void ThrowIfRequestFailed(string request, string response)
        {
            // Lowercasing once makes both checks below case-insensitive.
            string s = response.ToLower();            
            // A body without "request failed" always passes, whatever else it says.
            if (s.IndexOf("request failed") >= 0)
            {
                // A credentials error gets its own exception type. The callers' catch blocks still
                // wrap it in a reception or set exception, so the original is found in
                // InnerException.
                if (s.Contains("user or password error")) throw new Peldatro.Camera.CameraConnectParamsInvalidException(ConnectionString);
                else throw new RequestFailedException(request);
            }
        }

        #endregion
                
        #region GetEthernetSettingsInternal

        /// <summary>
        /// Returns a new EthernetSettings object holding only the keys the device sent. Properties
        /// the device omits keep their defaults.
        /// </summary>
        protected override EthernetSettings GetEthernetSettingsInternal()
        {
            // Declared outside the try block so the finally block can abort a request that was
            // created even when a later step throws.
            System.Net.HttpWebRequest request = null;
            Peldatro.WebSourceView.CameraResponse resp = null;
            EthernetSettings ethernetConfig = new EthernetSettings();
            try
            {
                // The login and password travel in the query string, as the CGI expects. They are
                // inserted without escaping.
                string requestUrl = string.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}", base.ConnectionString.HttpHost, "network_cgi", "get", base.ConnectionString.login, base.ConnectionString.password);

                // The shared request helper applies the connection string and the timeout set. The
                // same call pattern is repeated in every method below.
                request = Peldatro.WebSourceView.HttpSource.GetWebRequest(requestUrl, base.ConnectionString, (VideoSource.IRequestTimeout)NetworkTimeouts, true, true);
                // The body is read through CameraResponse, whose BodyLines is looked up by
                // lowercase key and whose BodyLinesStr is the text checked for errors.
                resp = new CameraResponse(request, null);

                // Runs before any parsing, so a failure body is never mistaken for settings.
                ThrowIfRequestFailed(requestUrl, resp.BodyLinesStr);

                string s = string.Empty;

                s = "subnetmask";
                // Each key is copied only if present, so a partial reply gives a partially filled
                // object rather than an error.
                if (resp.BodyLines.Contains(s)) ethernetConfig.SubnetMask = resp.BodyLines[s].ToString();
                s = "defaultrouter";
                if (resp.BodyLines.Contains(s)) ethernetConfig.Gateway = resp.BodyLines[s].ToString();
                s = "dnsserver1";
                if (resp.BodyLines.Contains(s)) ethernetConfig.DNS1 = resp.BodyLines[s].ToString();
                s = "dnsserver2";
                if (resp.BodyLines.Contains(s)) ethernetConfig.DNS2 = resp.BodyLines[s].ToString();
                s = "port";
                // Three key spellings can set WebPort. The checks run in order and each later hit
                // overwrites the earlier one, so with "port=80" and "webport=8080" both present
                // the result is 8080.
                if (resp.BodyLines.Contains(s)) ethernetConfig.WebPort = Convert.ToUInt16(resp.BodyLines[s]);
				s = "web port";
                if (resp.BodyLines.Contains(s)) ethernetConfig.WebPort = Convert.ToUInt16(resp.BodyLines[s]);
				s = "webport";
                if (resp.BodyLines.Contains(s)) ethernetConfig.WebPort = Convert.ToUInt16(resp.BodyLines[s]);
                s = "dataport";
                // Convert.ToUInt16 throws for values above 65535 or for text that is not a number.
                // That surfaces as CameraParamsReceptionException.
                if (resp.BodyLines.Contains(s)) ethernetConfig.DataPort = Convert.ToUInt16(resp.BodyLines[s]);
                s = "bootproto";
                // Exact, case-sensitive comparison: only "dhcp" gives true, and any other value,
                // such as "static" or "DHCP", gives false.
                if (resp.BodyLines.Contains(s)) ethernetConfig.DHCPOn = resp.BodyLines[s].ToString() == "dhcp";
                s = "macaddress";
                // The text is turned into a MAC address by the shared helper. A value it cannot
                // parse fails the whole read.
                if (resp.BodyLines.Contains(s)) ethernetConfig.MacAddress = ToolsClass.StringToMacAddress(resp.BodyLines[s].ToString());
                s = "ipaddress";
                if (resp.BodyLines.Contains(s)) ethernetConfig.IPAddress = resp.BodyLines[s].ToString();
            }
            catch (System.Threading.ThreadAbortException) { throw; }
            catch (Exception e) { throw new Peldatro.Camera.CameraParamsReceptionException(base.ConnectionString, "GetEthernetSettings", e); }
            finally
            {
                // Runs on success and on failure alike, and only if the request object was
                // created.
                if (request != null) request.Abort(resp);
            }

            return ethernetConfig;
        }

        #endregion

        #region SetEthernetSettingsInternal

        /// <summary>
        /// Sends only the Ethernet fields that differ from the cached copy, then reports the
        /// change.
        /// </summary>
        protected override void SetEthernetSettingsInternal(EthernetSettings value)
        {
            // Checked before the try block, so this exception reaches the caller unwrapped.
            if (value == null) throw new ArgumentNullException("value");

            // Only users at ReadWriteDelete level may write. The check is also outside the try
            // block, so its exception is not wrapped in CameraParamsSetException.
            CheckSecurityLevel(sl => sl == UserSecurityLevelType.ReadWriteDelete);

            System.Net.HttpWebRequest request = null;
            Peldatro.WebSourceView.CameraResponse resp = null;
            try
            {
                // The CGI parameter names below are written in mixed case, while the get path
                // reads lowercase keys.
                string requestUrl = string.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}", base.ConnectionString.HttpHost, "network_cgi", "set", base.ConnectionString.login, base.ConnectionString.password);
                // Null means "leave unchanged", and values equal to the cache are skipped too. If
                // nothing differs, the request still goes out with only the action and
                // credentials.
                if (value.IPAddress != null && value.IPAddress != this.ethernetSettingsCache.IPAddress)
                    requestUrl += string.Format("&IPAddress={0}", value.IPAddress);
                if (value.SubnetMask != null && value.SubnetMask != this.ethernetSettingsCache.SubnetMask)
                    requestUrl += string.Format("&SubnetMask={0}", value.SubnetMask);
                if (value.Gateway != null && value.Gateway != this.ethernetSettingsCache.Gateway)
                    requestUrl += string.Format("&DefaultRouter={0}", value.Gateway);
                if (value.DNS1 != null && value.DNS1 != this.ethernetSettingsCache.DNS1)
                    requestUrl += string.Format("&DNSServer1={0}", value.DNS1);
                if (value.DNS2 != null && value.DNS2 != this.ethernetSettingsCache.DNS2)
                    requestUrl += string.Format("&DNSServer2={0}", value.DNS2);
                // Lifted nullable comparison: with WebPort 8080 and cached 80 this appends
                // "&Port=8080", and a cached null also counts as different.
                if (value.WebPort.HasValue && value.WebPort != this.ethernetSettingsCache.WebPort)
                    requestUrl += string.Format("&Port={0}", value.WebPort.Value);
                if (value.DataPort.HasValue && value.DataPort != this.ethernetSettingsCache.DataPort)
                    requestUrl += string.Format("&DataPort={0}", value.DataPort.Value);
                // DHCP on is sent as "dhcp" and off as "none", matching what the getter reads
                // back.
                if (value.DHCPOn.HasValue && value.DHCPOn != this.ethernetSettingsCache.DHCPOn)
                    requestUrl += string.Format("&BootProto={0}", value.DHCPOn.Value ? "dhcp" : "none");

                request = Peldatro.WebSourceView.HttpSource.GetWebRequest(requestUrl, base.ConnectionString, (VideoSource.IRequestTimeout)NetworkTimeouts, true, true);
                resp = new CameraResponse(request, null);

                ThrowIfRequestFailed(requestUrl, resp.BodyLinesStr);

                // A clone is passed so that later edits to the caller's object do not change what
                // listeners received. No reboot is forced here, so only a "device is rebooting"
                // reply sets the flag.
                this.SendSettingsChanged(resp.BodyLinesStr, value.Clone());
            }
            catch (System.Threading.ThreadAbortException) { throw; }
            catch (System.Exception e) { throw new Peldatro.Camera.CameraParamsSetException(base.ConnectionString, "SetEthernetSettings", e); }
            finally
            {
                // Always aborts the request once it exists, including after a successful set.
                if (request != null) request.Abort(resp);
            }
        }

        #endregion

        #region GetWLANSettingsInternal

        /// <summary>
        /// Reads Wi-Fi settings, including the Base64-encoded SSID and password and the security
        /// mode.
        /// </summary>
        protected override WiFiSettings GetWiFiSettingsInternal()
        {
            System.Net.HttpWebRequest request = null;
            Peldatro.WebSourceView.CameraResponse resp = null;
            WiFiSettings wifiConfig = new WiFiSettings();
            try
            {
                string requestUrl = string.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}", base.ConnectionString.HttpHost, "wifi_cgi", "get", base.ConnectionString.login, base.ConnectionString.password);

                request = Peldatro.WebSourceView.HttpSource.GetWebRequest(requestUrl, base.ConnectionString, (VideoSource.IRequestTimeout)NetworkTimeouts, true, true);
                resp = new CameraResponse(request, null);

                ThrowIfRequestFailed(requestUrl, resp.BodyLinesStr);

                string s = string.Empty;

                s = "wifiswitch";
                // Both the switch and the presence flag count as true only for "open", compared
                // after lowercasing. Anything else gives false.
                if (resp.BodyLines.Contains(s)) wifiConfig.Enabled = resp.BodyLines[s].ToString().ToLower() == "open";
                s = "wifiexists";
                if (resp.BodyLines.Contains(s)) wifiConfig.Exists = resp.BodyLines[s].ToString().ToLower() == "open";
                s = "bootproto";
                // Unlike the two flags above, this comparison is case-sensitive.
                if (resp.BodyLines.Contains(s)) wifiConfig.DHCPOn = resp.BodyLines[s].ToString() == "dhcp";
                s = "ipaddress";
                if (resp.BodyLines.Contains(s)) wifiConfig.IPAddress = resp.BodyLines[s].ToString();
                s = "subnetmask";
                if (resp.BodyLines.Contains(s)) wifiConfig.SubnetMask = resp.BodyLines[s].ToString();
                s = "gateway";
                if (resp.BodyLines.Contains(s)) wifiConfig.Gateway = resp.BodyLines[s].ToString();
                s = "macaddress";
                if (resp.BodyLines.Contains(s)) wifiConfig.MacAddress = ToolsClass.StringToMacAddress(resp.BodyLines[s].ToString());
                s = "ssid";
                // The SSID arrives as Base64. It is decoded to bytes, then to text with
                // Encoding.Default, the same encoding the setter uses, so a value read and written
                // back is unchanged. Invalid Base64 throws FormatException and fails the read.
                if (resp.BodyLines.Contains(s)) wifiConfig.SSID = System.Text.Encoding.Default.GetString(Convert.FromBase64String(resp.BodyLines[s].ToString()));
                s = "password";
                if (resp.BodyLines.Contains(s)) wifiConfig.Password = System.Text.Encoding.Default.GetString(Convert.FromBase64String(resp.BodyLines[s].ToString()));
                s = "authtype";
                if (resp.BodyLines.Contains(s))
                {
                    // Values are compared in lowercase, so "WPA2" and "wpa2" both map to WPA2.
                    switch (resp.BodyLines[s].ToString().ToLower())
                    {
                        case "none" : wifiConfig.EncryptionType = Peldatro.Camera.NetworkSettings.EncryptionTypeWiFi.None; break;
                        case "wep" : wifiConfig.EncryptionType = Peldatro.Camera.NetworkSettings.EncryptionTypeWiFi.WEP; break;
                        case "wpa" : wifiConfig.EncryptionType = Peldatro.Camera.NetworkSettings.EncryptionTypeWiFi.WPA; break;
                        case "wpa2" : wifiConfig.EncryptionType = Peldatro.Camera.NetworkSettings.EncryptionTypeWiFi.WPA2; break;
                        // An unknown authentication type stops the whole read. The exception is
                        // wrapped by the catch block below, unless the SecurityLevel4 case
                        // applies.
                        default: throw new NotImplementedException(string.Format("WiFiConfig.EncryptionType = {0}", resp.BodyLines[s].ToString().ToLower()));
                    }
                }
                // Read independently of authtype, so a reply may carry one without the other.
                s = "enctype";
                if (resp.BodyLines.Contains(s))
                {
                    switch (resp.BodyLines[s].ToString().ToLower())
                    {
                        case "tkip": wifiConfig.EncryptionMode = Peldatro.Camera.NetworkSettings.EncryptionModeWiFi.TKIP; break;
                        case "aes": wifiConfig.EncryptionMode = Peldatro.Camera.NetworkSettings.EncryptionModeWiFi.AES; break;
                        case "opensystem": wifiConfig.EncryptionMode = Peldatro.Camera.NetworkSettings.EncryptionModeWiFi.OpenSystem; break;
                        case "sharedkey": wifiConfig.EncryptionMode = Peldatro.Camera.NetworkSettings.EncryptionModeWiFi.SharedKey; break;
                        case "automaticallyselect": wifiConfig.EncryptionMode = Peldatro.Camera.NetworkSettings.EncryptionModeWiFi.AutomaticallySelect; break;
                        default: throw new NotImplementedException(string.Format("WiFiConfig.EncryptionMode = {0}", resp.BodyLines[s].ToString().ToLower()));
                    }
                }
                else
                {
                    // A missing enctype key is stored as Nothing, which the setter treats as "send
                    // no EncType".
                    wifiConfig.EncryptionMode = Peldatro.Camera.NetworkSettings.EncryptionModeWiFi.Nothing;
                }
            }
            catch (System.Threading.ThreadAbortException) { throw; }
            catch (Exception e) {
                // When the failure wraps a WebException and the user is at SecurityLevel4, the
                // error is swallowed. The caller then gets whatever fields were filled before the
                // failure, possibly none.
                if (e.InnerException != null && e.InnerException is System.Net.WebException && this.SecurityLevel == Peldatro.Camera.UserSecurityLevelType.SecurityLevel4)
                {
                    // Returning here still runs the finally block, so the request is aborted
                    // before the method exits.
                    return wifiConfig;
                }
                else
                    throw new Peldatro.Camera.CameraParamsReceptionException(base.ConnectionString, "GetWiFiSettings", e); 
            }
            finally
            {
                if (request != null) request.Abort(resp);
            }

            return wifiConfig;
        }

        #endregion

        #region SetWLANSettingsInternal

        /// <summary>
        /// Always sends the Wi-Fi switch state and adds only the changed fields, then reports a
        /// change that always carries a reboot request.
        /// </summary>
        protected override void SetWiFiSettingsInternal(WiFiSettings value)
        {
            if (value == null) throw new ArgumentNullException("value");

            // Same write-level requirement as the other setters, enforced before any request is
            // built.
            CheckSecurityLevel(sl => sl == UserSecurityLevelType.ReadWriteDelete);

            System.Net.HttpWebRequest request = null;
            Peldatro.WebSourceView.CameraResponse resp = null;
            try
            {
                string requestUrl = string.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}", base.ConnectionString.HttpHost, "wifi_cgi", "set", base.ConnectionString.login, base.ConnectionString.password);
                // Sent on every call, even when Enabled matches the cache, unlike the LTE and VPN
                // switches.
                requestUrl += string.Format("&WifiSwitch={0}", value.Enabled ? "open" : "close");
                if (value.DHCPOn.HasValue && value.DHCPOn != this.wifiSettingsCache.DHCPOn)
                    requestUrl += string.Format("&BootProto={0}", value.DHCPOn.Value ? "dhcp" : "none");
                if (value.IPAddress != null && value.IPAddress != this.wifiSettingsCache.IPAddress)
                    requestUrl += string.Format("&IPAddress={0}", value.IPAddress);
                if (value.SubnetMask != null && value.SubnetMask != this.wifiSettingsCache.SubnetMask)
                    requestUrl += string.Format("&SubnetMask={0}", value.SubnetMask);
                if (value.Gateway != null && value.Gateway != this.wifiSettingsCache.Gateway)
                    requestUrl += string.Format("&Gateway={0}", value.Gateway);
                if (value.SSID != null && value.SSID != this.wifiSettingsCache.SSID)
                    requestUrl += string.Format("&SSID={0}", Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(value.SSID)));
                if (value.Password != null && value.Password != this.wifiSettingsCache.Password)
                    requestUrl += string.Format("&Password={0}", Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(value.Password)));
                // Sent only when the type changed. Values go out in lowercase, matching the names
                // the getter accepts.
                if (value.EncryptionType != this.wifiSettingsCache.EncryptionType)
                {
                    string temp = "";
                    switch ((Peldatro.Camera.NetworkSettings.EncryptionTypeWiFi)value.EncryptionType)
                    {
                        case Peldatro.Camera.NetworkSettings.EncryptionTypeWiFi.None: temp = "none"; break;
                        case Peldatro.Camera.NetworkSettings.EncryptionTypeWiFi.WEP: temp = "wep"; break;
                        case Peldatro.Camera.NetworkSettings.EncryptionTypeWiFi.WPA: temp = "wpa"; break;
                        case Peldatro.Camera.NetworkSettings.EncryptionTypeWiFi.WPA2: temp = "wpa2"; break;
                        // A type with no mapping throws before any request is sent, and the catch
                        // block wraps it as a set failure.
                        default: throw new NotImplementedException(string.Format("WiFiConfig.EncryptionType = {0}", value.EncryptionType));
                    }
                    requestUrl += string.Format("&AuthType={0}", temp);
                }                
                // A change to Nothing sends no EncType at all, so the device keeps whatever mode
                // it has.
                if (value.EncryptionMode != this.wifiSettingsCache.EncryptionMode)
                {
                    string temp = "";
                    if (value.EncryptionMode == Peldatro.Camera.NetworkSettings.EncryptionModeWiFi.Nothing) { }
                    else
                    {
                        switch ((Peldatro.Camera.NetworkSettings.EncryptionModeWiFi)value.EncryptionMode)
                        {
                            // Mode names are sent in mixed case, for example "TKIP". The getter
                            // accepts them in any case because it lowercases.
                            case Peldatro.Camera.NetworkSettings.EncryptionModeWiFi.TKIP: temp = "TKIP"; break;
                            case Peldatro.Camera.NetworkSettings.EncryptionModeWiFi.AES: temp = "AES"; break;
                            case Peldatro.Camera.NetworkSettings.EncryptionModeWiFi.OpenSystem: temp = "OpenSystem"; break;
                            case Peldatro.Camera.NetworkSettings.EncryptionModeWiFi.SharedKey: temp = "SharedKey"; break;
                            case Peldatro.Camera.NetworkSettings.EncryptionModeWiFi.AutomaticallySelect: temp = "AutomaticallySelect"; break;
                            default: throw new NotImplementedException(string.Format("WiFiConfig.EncryptionMode = {0}", value.EncryptionMode));
                        }
                        requestUrl += string.Format("&EncType={0}", temp);
                    }
                }

                request = Peldatro.WebSourceView.HttpSource.GetWebRequest(requestUrl, base.ConnectionString, (VideoSource.IRequestTimeout)NetworkTimeouts, true, true);
                resp = new CameraResponse(request, null);

                ThrowIfRequestFailed(requestUrl, resp.BodyLinesStr);

                // forceReboot is true, so every Wi-Fi write reports needReboot whatever the device
                // replied.
                this.SendSettingsChanged(resp.BodyLinesStr, value.Clone(), true);
            }
            catch (System.Threading.ThreadAbortException) { throw; }
            catch (System.Exception e) { throw new Peldatro.Camera.CameraParamsSetException(base.ConnectionString, "SetWiFiSettings", e); }
            finally
            {
                if (request != null) request.Abort(resp);
            }
        }

        #endregion

        #region GetLTESettingsInternal

        /// <summary>
        /// Reads the mobile (LTE) link settings. Absent keys leave the defaults of a new
        /// MobileSettings object.
        /// </summary>
        protected override MobileSettings GetLTESettingsInternal()
        {
            System.Net.HttpWebRequest request = null;
            Peldatro.WebSourceView.CameraResponse resp = null;
            MobileSettings lteConfig = new MobileSettings();
            try
            {
                string requestUrl = string.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}", base.ConnectionString.HttpHost, "lte_cgi", "get", base.ConnectionString.login, base.ConnectionString.password);

                request = Peldatro.WebSourceView.HttpSource.GetWebRequest(requestUrl, base.ConnectionString, (VideoSource.IRequestTimeout)NetworkTimeouts, true, true);
                resp = new CameraResponse(request, null);

                ThrowIfRequestFailed(requestUrl, resp.BodyLinesStr);

                string s = string.Empty;

                s = "lteswitch";
                // Both switch flags are true only for "open" after lowercasing.
                if (resp.BodyLines.Contains(s)) lteConfig.Enabled = resp.BodyLines[s].ToString().ToLower() == "open";
                s = "lteexists";
                if (resp.BodyLines.Contains(s)) lteConfig.Exists = resp.BodyLines[s].ToString().ToLower() == "open";
                s = "accesspointname";
                if (resp.BodyLines.Contains(s)) lteConfig.AccessPointName = resp.BodyLines[s].ToString();
                s = "username";
                // The device key "username" fills the Login property.
                if (resp.BodyLines.Contains(s)) lteConfig.Login = resp.BodyLines[s].ToString();
                s = "password";
                if (resp.BodyLines.Contains(s)) lteConfig.Password = resp.BodyLines[s].ToString();
                s = "ipaddress";
                if (resp.BodyLines.Contains(s)) lteConfig.IPAddress = resp.BodyLines[s].ToString();
                s = "subnetmask";
                if (resp.BodyLines.Contains(s)) lteConfig.SubnetMask = resp.BodyLines[s].ToString();
                s = "defaultrouter";
                // As in the Ethernet reply, the gateway arrives under "defaultrouter".
                if (resp.BodyLines.Contains(s)) lteConfig.Gateway = resp.BodyLines[s].ToString();
                s = "macaddress";
                if (resp.BodyLines.Contains(s)) lteConfig.MacAddress = ToolsClass.StringToMacAddress(resp.BodyLines[s].ToString());
                s = "dnsserver1";
                if (resp.BodyLines.Contains(s)) lteConfig.DNS1 = resp.BodyLines[s].ToString();
                s = "dnsserver2";
                if (resp.BodyLines.Contains(s)) lteConfig.DNS2 = resp.BodyLines[s].ToString();                
            }
            catch (System.Threading.ThreadAbortException) { throw; }
            catch (Exception e) { throw new Peldatro.Camera.CameraParamsReceptionException(base.ConnectionString, "GetLTESettings", e); }
            finally
            {
                if (request != null) request.Abort(resp);
            }

            // Reached only when no exception was thrown, because every failure path rethrows.
            return lteConfig;
        }

        #endregion

        #region SetLTESettingsInternal

        /// <summary>
        /// Writes only the switch, access point name and credentials. The address fields read by
        /// the getter are never sent.
        /// </summary>
        protected override void SetLTESettingsInternal(MobileSettings value)
        {
            if (value == null) throw new ArgumentNullException("value");

            CheckSecurityLevel(sl => sl == UserSecurityLevelType.ReadWriteDelete);

            System.Net.HttpWebRequest request = null;
            Peldatro.WebSourceView.CameraResponse resp = null;
            try
            {
                string requestUrl = string.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}", base.ConnectionString.HttpHost, "lte_cgi", "set", base.ConnectionString.login, base.ConnectionString.password);
                // The switch is appended only when it differs from the cache, so a call with
                // nothing changed sends just the action and credentials.
                if (value.Enabled != this.lteSettingsCache.Enabled)
                    requestUrl += string.Format("&LteSwitch={0}", value.Enabled ? "open" : "close");
                if (value.AccessPointName != null && value.AccessPointName != this.lteSettingsCache.AccessPointName)
                    requestUrl += string.Format("&AccessPointName={0}", Uri.EscapeDataString(value.AccessPointName));
                if (value.Login != null && value.Login != this.lteSettingsCache.Login)
                    requestUrl += string.Format("&UserName={0}", Uri.EscapeDataString(value.Login));
                if (value.Password != null && value.Password != this.lteSettingsCache.Password)
                    requestUrl += string.Format("&Password={0}", Uri.EscapeDataString(value.Password));

                request = Peldatro.WebSourceView.HttpSource.GetWebRequest(requestUrl, base.ConnectionString, (VideoSource.IRequestTimeout)NetworkTimeouts, true, true);
                resp = new CameraResponse(request, null);

                ThrowIfRequestFailed(requestUrl, resp.BodyLinesStr);

                // No reboot is forced, so the flags depend only on the reply text.
                this.SendSettingsChanged(resp.BodyLinesStr, value.Clone());
            }
            catch (System.Threading.ThreadAbortException) { throw; }
            catch (System.Exception e) { throw new Peldatro.Camera.CameraParamsSetException(base.ConnectionString, "SetLTESettings", e); }
            finally
            {
                if (request != null) request.Abort(resp);
            }
        }

        #endregion

        #region GetVPNSettingsInternal

        /// <summary>
        /// Reads the VPN switch, server, credentials, assigned address and status text.
        /// </summary>
        protected override VPNSettings GetVPNSettingsInternal()
        {
            System.Net.HttpWebRequest request = null;
            Peldatro.WebSourceView.CameraResponse resp = null;
            VPNSettings vpnConfig = new VPNSettings();
            try
            {
                string requestUrl = string.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}", base.ConnectionString.HttpHost, "vpn_cgi", "get", base.ConnectionString.login, base.ConnectionString.password);

                request = Peldatro.WebSourceView.HttpSource.GetWebRequest(requestUrl, base.ConnectionString, (VideoSource.IRequestTimeout)NetworkTimeouts, true, true);
                resp = new CameraResponse(request, null);

                ThrowIfRequestFailed(requestUrl, resp.BodyLinesStr);

                string s = string.Empty;

                s = "vpnswitch";
                // Compared without lowercasing, so only an exact "open" enables the flag, unlike
                // the Wi-Fi and LTE switches.
                if (resp.BodyLines.Contains(s)) vpnConfig.Enabled = resp.BodyLines[s].ToString() == "open";
                s = "vpnserver";
                if (resp.BodyLines.Contains(s)) vpnConfig.ServerURL = resp.BodyLines[s].ToString();
                s = "vpnname";
                if (resp.BodyLines.Contains(s)) vpnConfig.UserName = resp.BodyLines[s].ToString();
                s = "vpnpwd";
                if (resp.BodyLines.Contains(s)) vpnConfig.Password = resp.BodyLines[s].ToString();
                s = "vpnip";
                if (resp.BodyLines.Contains(s)) vpnConfig.IPAddress = resp.BodyLines[s].ToString();
                s = "vpnstatus";
                // Status is kept as raw text, with no mapping to an enumeration.
                if (resp.BodyLines.Contains(s)) vpnConfig.Status = resp.BodyLines[s].ToString();
            }
            catch (System.Threading.ThreadAbortException) { throw; }
            catch (Exception e) { throw new Peldatro.Camera.CameraParamsReceptionException(base.ConnectionString, "GetVPNSettings", e); }
            finally
            {
                if (request != null) request.Abort(resp);
            }

            return vpnConfig;
        }

        #endregion

        #region SetVPNSettingsInternal

        /// <summary>
        /// Writes the VPN switch, server and credentials, each only when it has changed.
        /// </summary>
        protected override void SetVPNSettingsInternal(VPNSettings value)
        {
            if (value == null) throw new ArgumentNullException("value");

            CheckSecurityLevel(sl => sl == UserSecurityLevelType.ReadWriteDelete);

            System.Net.HttpWebRequest request = null;
            Peldatro.WebSourceView.CameraResponse resp = null;
            try
            {
                string requestUrl = string.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}", base.ConnectionString.HttpHost, "vpn_cgi", "set", base.ConnectionString.login, base.ConnectionString.password);                
                if (value.Enabled != this.vpnSettingsCache.Enabled)
                    requestUrl += string.Format("&VpnSwitch={0}", value.Enabled ? "open" : "close");
                if (value.ServerURL != null && value.ServerURL != this.vpnSettingsCache.ServerURL)
                    requestUrl += string.Format("&VpnServer={0}", value.ServerURL);
                if (value.UserName != null && value.UserName != this.vpnSettingsCache.UserName)
                    requestUrl += string.Format("&VpnName={0}", Uri.EscapeDataString(value.UserName));
                if (value.Password != null && value.Password != this.vpnSettingsCache.Password)
                    requestUrl += string.Format("&VpnPwd={0}", Uri.EscapeDataString(value.Password));

                request = Peldatro.WebSourceView.HttpSource.GetWebRequest(requestUrl, base.ConnectionString, (VideoSource.IRequestTimeout)NetworkTimeouts, true, true);
                resp = new CameraResponse(request, null);

                ThrowIfRequestFailed(requestUrl, resp.BodyLinesStr);

                // No reboot is forced, so the flags come only from the device reply.
                this.SendSettingsChanged(resp.BodyLinesStr, value.Clone());
            }
            catch (System.Threading.ThreadAbortException) { throw; }
            catch (System.Exception e) { throw new Peldatro.Camera.CameraParamsSetException(base.ConnectionString, "SetVPNSettings", e); }
            finally
            {
                if (request != null) request.Abort(resp);
            }
        }

        #endregion

        #region GetDDNSSettingsInternal

        /// <summary>
        /// Reads DDNS settings and derives Enabled from whether a provider name came back.
        /// </summary>
        protected override DDNSSettings GetDDNSSettingsInternal()
        {
            System.Net.HttpWebRequest request = null;
            Peldatro.WebSourceView.CameraResponse resp = null;
            DDNSSettings ddnsConfig = new DDNSSettings();
            try
            {
                string requestUrl = string.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}", base.ConnectionString.HttpHost, "ddns_cgi", "get", base.ConnectionString.login, base.ConnectionString.password);

                request = Peldatro.WebSourceView.HttpSource.GetWebRequest(requestUrl, base.ConnectionString, (VideoSource.IRequestTimeout)NetworkTimeouts, true, true);
                resp = new CameraResponse(request, null);

                ThrowIfRequestFailed(requestUrl, resp.BodyLinesStr);

                string s = string.Empty;

                s = "provider";
                if (resp.BodyLines.Contains(s)) ddnsConfig.Provider = resp.BodyLines[s].ToString();
                // Runs after the provider lookup whether or not the key was present. Enabled is
                // true only when Provider holds a non-empty value.
                ddnsConfig.Enabled = ddnsConfig.Provider.IsNotNullOrEmpty();
                s = "ddnsname";
                if (resp.BodyLines.Contains(s)) ddnsConfig.UserName = resp.BodyLines[s].ToString();
                s = "ddnspass";
                if (resp.BodyLines.Contains(s)) ddnsConfig.Password = resp.BodyLines[s].ToString();
                s = "domain";
                if (resp.BodyLines.Contains(s)) ddnsConfig.DomainName = resp.BodyLines[s].ToString();
                s = "serverurl";
                if (resp.BodyLines.Contains(s)) ddnsConfig.ServerURL = resp.BodyLines[s].ToString();
                s = "serverport";
                // Each port is converted from its text form. A number above 65535 or a non-numeric
                // value fails the whole read.
                if (resp.BodyLines.Contains(s)) ddnsConfig.ServerPort = Convert.ToUInt16(resp.BodyLines[s].ToString());
                s = "ddnsmapdataport";
                if (resp.BodyLines.Contains(s)) ddnsConfig.MapDataPort = Convert.ToUInt16(resp.BodyLines[s].ToString());
                s = "ddnsmapwebport";
                if (resp.BodyLines.Contains(s)) ddnsConfig.MapWebPort = Convert.ToUInt16(resp.BodyLines[s].ToString());
            }
            catch (System.Threading.ThreadAbortException) { throw; }
            catch (Exception e) { throw new Peldatro.Camera.CameraParamsReceptionException(base.ConnectionString, "GetDDNSSettings", e); }
            finally
            {
                if (request != null) request.Abort(resp);
            }

            return ddnsConfig;
        }

        #endregion

        #region SetDDNSSettingsInternal

        /// <summary>
        /// Writes DDNS settings. Disabling is expressed by sending a provider of "NULL" rather than
        /// by a separate switch.
        /// </summary>
        protected override void SetDDNSSettingsInternal(DDNSSettings value)
        {
            if (value == null) throw new ArgumentNullException("value");

            CheckSecurityLevel(sl => sl == UserSecurityLevelType.ReadWriteDelete);

            System.Net.HttpWebRequest request = null;
            Peldatro.WebSourceView.CameraResponse resp = null;
            try
            {
                string requestUrl = string.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}", base.ConnectionString.HttpHost, "ddns_cgi", "set", base.ConnectionString.login, base.ConnectionString.password);
                // The provider is resent when either it or Enabled changed. For example, with
                // cached provider "x" enabled and the value still "x" but disabled,
                // "&Provider=NULL" is appended. If Provider is null, nothing is sent, even when
                // Enabled changed.
                if (value.Provider != null && (value.Provider != this.ddnsSettingsCache.Provider || value.Enabled != this.ddnsSettingsCache.Enabled))
                    requestUrl += string.Format("&Provider={0}", value.Enabled ? value.Provider : "NULL");
                if (value.UserName != null && value.UserName != this.ddnsSettingsCache.UserName)
                    requestUrl += string.Format("&DdnsName={0}", Uri.EscapeDataString(value.UserName));
                if (value.Password != null && value.Password != this.ddnsSettingsCache.Password)
                    requestUrl += string.Format("&DdnsPass={0}", Uri.EscapeDataString(value.Password));
                if (value.DomainName != null && value.DomainName != this.ddnsSettingsCache.DomainName)
                    requestUrl += string.Format("&Domain={0}", value.DomainName);
                if (value.ServerURL != null && value.ServerURL != this.ddnsSettingsCache.ServerURL)
                    requestUrl += string.Format("&ServerUrl={0}", value.ServerURL);
                // Ports are sent only when set and different from the cache. A cached null counts
                // as different.
                if (value.ServerPort.HasValue && value.ServerPort != this.ddnsSettingsCache.ServerPort)
                    requestUrl += string.Format("&ServerPort={0}", value.ServerPort.Value);
                if (value.MapDataPort.HasValue && value.MapDataPort != this.ddnsSettingsCache.MapDataPort)
                    requestUrl += string.Format("&DdnsMapDataPort={0}", value.MapDataPort.Value);
                if (value.MapWebPort.HasValue && value.MapWebPort != this.ddnsSettingsCache.MapWebPort)
                    requestUrl += string.Format("&DdnsMapWebPort={0}", value.MapWebPort.Value);

                request = Peldatro.WebSourceView.HttpSource.GetWebRequest(requestUrl, base.ConnectionString, (VideoSource.IRequestTimeout)NetworkTimeouts, true, true);
                resp = new CameraResponse(request, null);

                ThrowIfRequestFailed(requestUrl, resp.BodyLinesStr);

                // The clone passed on keeps Enabled as set by the caller, not as derived on the
                // next read.
                this.SendSettingsChanged(resp.BodyLinesStr, value.Clone());
            }
            catch (System.Threading.ThreadAbortException) { throw; }
            catch (System.Exception e) { throw new Peldatro.Camera.CameraParamsSetException(base.ConnectionString, "SetDDNSSettings", e); }
            finally
            {
                if (request != null) request.Abort(resp);
            }
        }

        #endregion
        
        /// <summary>
        /// The parameters are only handed to the base class. NetworkTimeouts later casts them to
        /// IAPITransmittedParameters.
        /// </summary>
        public BSeriesAPINetworkSettings(ITransmittedParameters transmittedParameters)
            : base(transmittedParameters)
        {
        }

        #region PPPoE settings

        protected override PPPoESettings GetPPPoESettingsInternal()
        {
            throw new NotImplementedException();
        }

        protected override void SetPPPoESettingsInternal(PPPoESettings value)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
