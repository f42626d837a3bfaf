/*
 * Converts camera network settings between the program's settings objects and the SDK structures
 * NET_CONFIG and WF_NET_CONFIG, covering wired, Wi-Fi and DDNS configuration. Reads fetch a
 * structure through GetLanConfigByStruct, which a derived class supplies, or through
 * GetWiFiConfigByStruct. They then turn its packed integer addresses and byte buffers into
 * settings objects. Writes run a read-modify-write sequence: require the Power user level, log on,
 * fetch the current structure, overwrite only the fields the caller set, send the structure back
 * with HHNET_SetServerConfig, and raise a settings-changed event that asks for a reboot. Every
 * session helper calls LogOn itself and calls LogOff only when LogOn returned true, so calls can
 * nest inside an outer session; SDK errors become SDKFunctionCallException, wrapped as reception
 * or set exceptions, while ThreadAbortException passes through.
 */
using System;

using Peldatro.Camera;
using Peldatro.Camera.Utility;
using Peldatro.Camera.NetworkSettings;
using Peldatro.BSeries.CamSettings;
using VideoSource;
using b900Cam.SDK;

namespace b900Cam.NetworkSettings
{
    /// <summary>
    /// Сетевые настройки камер BSeries на основе SDK
    /// </summary>
    public abstract class BSeriesSDKNetworkSettings:BSeriesNetworkSettings
    {
        #region Абстрактные методы

        /// <summary>
        /// Возвращает объект NET_CONFIG с основными сетевыми настройками
        /// </summary>
        /// <returns></returns>
        protected abstract NET_CONFIG GetLanConfigByStruct();

        #endregion //Абстрактные методы


        #region Properties

        /// <summary>
        /// Идентификатор сессии сдк
        /// </summary>
        protected long LogonId
        {
            // LogonId and HLogon are read from the shared transmitted-parameters object on every
            // access, so they reflect whatever session LogOn last opened there; the cast matches
            // the ISDKTransmittedParameters type the constructor requires.
            get { return ((ISDKTransmittedParameters)transmittedParameters).LogonId; }
        }

        /// <summary>
        /// Идентификатор входа в систему
        /// </summary>
        protected IntPtr HLogon
        {
            // This handle is the first argument of every HHNET_GetServerConfig and
            // HHNET_SetServerConfig call in this class, so it must refer to an open session when
            // those calls run.
            get { return ((ISDKTransmittedParameters)transmittedParameters).HLogon; }
        }

        #endregion //Properties


        #region Constructor and destructor

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="transmittedParameters">Транслируемые параметры</param>
        public BSeriesSDKNetworkSettings(ISDKTransmittedParameters transmittedParameters)
            : base(transmittedParameters)
        { }

        #endregion //Constructor and destructor


        #region Public methods

        /// <summary>
        /// Состовление сессии
        /// </summary>
        /// <returns>true - существующая сессия, false - новая сессия</returns>
        protected bool LogOn()
        {
            // Every caller stores this flag and calls LogOff in its finally block only when the
            // flag is true, so each caller undoes only the LogOn it made itself.
            return ((ISDKTransmittedParameters)transmittedParameters).LogOn();
        }

        /// <summary>
        /// Закрытие сессии
        /// </summary>
        protected void LogOff()
        {
            ((ISDKTransmittedParameters)transmittedParameters).LogOff();
        }

        #endregion //Public methods


        #region Protected methods

        /// <summary>
        /// Отправляет событие об изменении настроек
        /// </summary>
        /// <param name="needReboot">Требуется ли перезагрузка после изменения настроек</param>
        /// <param name="needReconnect">Требуется ли переподключение к камере после изменения настроек</param>
        /// <param name="settings">Измененные настройки</param>
        protected virtual void SendSettingsChanged(bool needReboot, bool needReconnect, object settings)
        {
            // needReboot comes first in this method's parameters but second in the
            // SettingsChangedArgs constructor, so the argument order here must stay as written.
            SettingsChangedArgs args = new SettingsChangedArgs(settings, needReboot, needReconnect);
            OnSettingsChanged(args);
        }

        /// <summary>
        /// Возвращает сетевые настройки проводного соединения
        /// </summary>
        /// <returns></returns>
        protected override EthernetSettings GetEthernetSettingsInternal()
        {
            EthernetSettings value = new EthernetSettings();
            try
            {
                // No LogOn is made here; the session is opened inside GetLanConfigByStruct, which
                // the derived class implements.
                NET_CONFIG lanConfig = GetLanConfigByStruct();

                // IntToIP turns the packed integer fields of NET_CONFIG into addresses; the same
                // conversion serves the mask, gateway, both DNS entries and the IP address.
                value.SubnetMask = ToolsClass.IntToIP(lanConfig.SubNetMask);
                value.Gateway = ToolsClass.IntToIP(lanConfig.GateWay);
                value.DNS1 = ToolsClass.IntToIP(lanConfig.DNSHostIP);
                value.DNS2 = ToolsClass.IntToIP(lanConfig.DdnsIP2);
                value.WebPort = lanConfig.WebPortNo;
                value.DataPort = lanConfig.ComPortNo;
                // Any nonzero DHCP byte reads as on and zero reads as off.
                value.DHCPOn = Convert.ToBoolean(lanConfig.DHCP);
                value.MacAddress = lanConfig.RT8139MAC;
                value.IPAddress = ToolsClass.IntToIP(lanConfig.IPAddr);
            }
            catch (System.Threading.ThreadAbortException)
            {
                // ThreadAbortException is rethrown unchanged so the general handler below does not
                // wrap it.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, including SDKFunctionCallException from the SDK query, is
                // reported as a reception error for this connection.
                throw new CameraParamsReceptionException(ConnectionString, "GetEthernetSettings", ex);
            }

            return value;
        }

        /// <summary>
        /// Устанавливает сетевые настройки проводного соединения
        /// </summary>
        /// <param name="value"></param>
        protected override void SetEthernetSettingsInternal(EthernetSettings value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            //Проверка уровня безопасности пользователя
            CheckSecurityLevel(sl => sl == UserSecurityLevelType.Power);

            // The flag starts false so that if LogOn itself throws, the finally block does not
            // call LogOff.
            bool existedSession = false;
            try
            {
                // The outer LogOn spans both the read and the write; the nested LogOn calls inside
                // the helpers get their own flags and undo only their own sessions.
                existedSession = LogOn();
                NET_CONFIG lanConfig = GetLanConfigByStruct();

                // A null field keeps the value just read from the camera, so a caller can change
                // only the gateway by leaving every other field null.
                if (value.IPAddress != null)
                    lanConfig.IPAddr = ToolsClass.IPtoInt(value.IPAddress);

                if (value.SubnetMask != null)
                    lanConfig.SubNetMask = ToolsClass.IPtoInt(value.SubnetMask);

                if (value.Gateway != null)
                    lanConfig.GateWay = ToolsClass.IPtoInt(value.Gateway);

                if (value.DNS1 != null)
                    lanConfig.DNSHostIP = ToolsClass.IPtoInt(value.DNS1);

                if (value.DNS2 != null)
                    lanConfig.DdnsIP2 = ToolsClass.IPtoInt(value.DNS2);

                if (value.WebPort != null)
                    lanConfig.WebPortNo = value.WebPort.Value;

                if (value.DataPort != null)
                    lanConfig.ComPortNo = value.DataPort.Value;

                // Convert.ToByte(bool) gives 1 for true and 0 for false, which the nonzero test in
                // GetEthernetSettingsInternal reads back correctly.
                if (value.DHCPOn != null)
                    lanConfig.DHCP = Convert.ToByte(value.DHCPOn.Value);

                if (value.MacAddress != null)
                    lanConfig.RT8139MAC = value.MacAddress;

                // The whole structure is written back, including every field this method did not
                // touch.
                SetLanConfigByStruct(lanConfig);

                // The event is raised only after the write succeeded. It requests a reboot but no
                // reconnect, and it passes value.Clone() rather than the caller's object.
                SendSettingsChanged(true, false, value.Clone());
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new CameraParamsSetException(ConnectionString, "SetEthernetSettings", ex);
            }
            finally
            {
                if (existedSession)
                    LogOff();
            }
        }

        /// <summary>
        /// Устанавливает объект NET_CONFIG с основными сетевыми настройками
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected virtual void SetLanConfigByStruct(NET_CONFIG value)
        {
            bool existedSession = LogOn();
            try
            {
                // The structure is written for the channel taken from the connection string; any
                // result other than HHERR_NOERROR throws SDKFunctionCallException, which the
                // calling setter wraps as a set error.
                HHERR_CODE errCode = ExecNetClient.HHNET_SetServerConfig(HLogon, HHCMD_NET.HHCMD_SET_NET_CONFIG, value, ConnectionString.channel);
                if (errCode != HHERR_CODE.HHERR_NOERROR)
                    throw new SDKFunctionCallException("HHNET_SetServerConfig(HHCMD_SET_NET_CONFIG)", ConnectionString.ip, errCode.ToString());
            }
            finally
            {
                if (existedSession)
                    LogOff();
            }
        }

        /// <summary>
        /// Возвращает сетевые настройки беспроводного соединения
        /// </summary>
        /// <returns></returns>
        protected override WiFiSettings GetWiFiSettingsInternal()
        {
            try
            {
                // GetWiFiConfigByStruct opens and closes its own session, so this getter needs no
                // LogOn of its own.
                WF_NET_CONFIG curValue = GetWiFiConfigByStruct();

                // Exists is set to true on every successful read. Enabled and DHCPOn are true only
                // when their byte is exactly 1, so a byte of 2 reads as false, unlike the nonzero
                // test used for DDNS.
                WiFiSettings value = new WiFiSettings
                {
                    Enabled = curValue.wfOpen == 1,
                    Exists = true,
                    DHCPOn = curValue.dhcpOpen == 1,
                    IPAddress = ToolsClass.IntToIP(curValue.ipAddress),
                    SubnetMask = ToolsClass.IntToIP(curValue.subMask),
                    Gateway = ToolsClass.IntToIP(curValue.gateWay),
                    MacAddress = curValue.macAddress,
                    SSID = ToolsClass.ByteToStr(curValue.ssidName),
                    Password = ToolsClass.ByteToStr(curValue.pswText),
                    DNS1 = ToolsClass.IntToIP(curValue.dnsIP1),
                    DNS2 = ToolsClass.IntToIP(curValue.dnsIP2),
                    Channel = curValue.channel
                };

                return value;
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new CameraParamsReceptionException(ConnectionString, "GetWiFiConfig", ex);
            }
        }

        /// <summary>
        /// Возвращает объект WF_NET_CONFIG с беспроводными сетевыми настройками
        /// </summary>
        /// <returns></returns>
        protected virtual WF_NET_CONFIG GetWiFiConfigByStruct()
        {
            bool existedSession = LogOn();
            try
            {
                object lanConfig;
                // The query passes 0 as its channel argument. The result comes back as an object
                // and is unboxed to WF_NET_CONFIG below.
                HHERR_CODE errCode = ExecNetClient.HHNET_GetServerConfig(HLogon, HHCMD_NET.HHCMD_GET_WFNET, 0, out lanConfig);
                if (errCode != HHERR_CODE.HHERR_NOERROR)
                    throw new SDKFunctionCallException("HHNET_GetServerConfig(HHCMD_GET_WFNET)", ConnectionString.ip, errCode.ToString());

                // If the SDK returns an object of another type, the cast throws
                // InvalidCastException, and callers wrap it like any other failure.
                return (WF_NET_CONFIG)lanConfig;
            }
            finally
            {
                if (existedSession)
                    LogOff();
            }
        }

        /// <summary>
        /// Устанавливает сетевые настройки беспроводного соединения
        /// </summary>
        /// <param name="value"></param>
        protected override void SetWiFiSettingsInternal(WiFiSettings value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            //Проверка уровня безопасности пользователя
            CheckSecurityLevel(sl => sl == UserSecurityLevelType.Power);

            bool existedSession = false;
            try
            {
                existedSession = LogOn();
                WF_NET_CONFIG curValue = GetWiFiConfigByStruct();

                // Enabled is written on every call without a null check, unlike the optional
                // fields that follow.
                curValue.wfOpen = Convert.ToByte(value.Enabled);

                if (value.DHCPOn != null)
                    curValue.dhcpOpen = Convert.ToByte(value.DHCPOn.Value);

                if (value.IPAddress != null)
                    curValue.ipAddress = ToolsClass.IPtoInt(value.IPAddress);

                if (value.SubnetMask != null)
                    curValue.subMask = ToolsClass.IPtoInt(value.SubnetMask);

                if (value.Gateway != null)
                    curValue.gateWay = ToolsClass.IPtoInt(value.Gateway);

                if (value.MacAddress!=null)
                    curValue.macAddress = value.MacAddress;

                // SSID and Password are required: a null value throws here and is reported as a
                // set error. The length byte holds the length of the stored part, at most 34
                // characters.
                curValue.ssidLen = Convert.ToByte(Math.Min(value.SSID.Length, 34));
                // A fresh zero-filled buffer replaces the old name, so bytes from a longer
                // previous SSID do not remain after the new one.
                curValue.ssidName = new byte[34];
                // At most 34 characters are encoded. For example, a 40-character SSID keeps only
                // its first 34, and its length byte says 34.
                byte[] newValue = ToolsClass.StrToByte(value.SSID.Substring(0, Math.Min(value.SSID.Length, 34)));
                // If StrToByte returns more than 34 bytes, Array.Copy throws and the whole call
                // fails as a set error before anything is sent to the camera.
                Array.Copy(newValue, curValue.ssidName, newValue.Length);

                // The password follows the same 34-character rule as the SSID; for example, a
                // 10-character password sets pswLen to 10 and leaves bytes 10 to 33 zero.
                curValue.pswLen = Convert.ToByte(Math.Min(value.Password.Length, 34));
                curValue.pswText = new byte[34];
                newValue = ToolsClass.StrToByte(value.Password.Substring(0, Math.Min(value.Password.Length, 34)));
                Array.Copy(newValue, curValue.pswText, newValue.Length);

                if (value.DNS1 != null)
                    curValue.dnsIP1 = ToolsClass.IPtoInt(value.DNS1);

                if (value.DNS2 != null)
                    curValue.dnsIP2 = ToolsClass.IPtoInt(value.DNS2);

                if (value.Channel != null)
                    curValue.channel = value.Channel.Value;

                // The full structure, including the untouched fields read above, goes back through
                // SetWiFiConfigByStruct inside the outer session.
                SetWiFiConfigByStruct(curValue);

                SendSettingsChanged(true, false, value.Clone());
            }
            catch (System.Threading.ThreadAbortException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new CameraParamsSetException(ConnectionString, "SetWiFiSettings", ex);
            }
            finally
            {
                if (existedSession)
                    LogOff();
            }
        }

        /// <summary>
        /// Устанавливает объект WF_NET_CONFIG с беспроводными сетевыми настройками
        /// </summary>
        /// <param name="value"></param>
        protected virtual void SetWiFiConfigByStruct(WF_NET_CONFIG value)
        {
            bool existedSession = LogOn();
            try
            {
                // The Wi-Fi structure is written with channel argument 0, matching the read in
                // GetWiFiConfigByStruct rather than the wired write.
                HHERR_CODE errCode = ExecNetClient.HHNET_SetServerConfig(HLogon, HHCMD_NET.HHCMD_SET_WFNET, value, 0);
                if (errCode != HHERR_CODE.HHERR_NOERROR)
                    throw new SDKFunctionCallException("HHNET_SetServerConfig(HHCMD_SET_WFNET)", ConnectionString.ip, errCode.ToString());
            }
            finally
            {
                if (existedSession)
                    LogOff();
            }
        }

        /// <summary>
        /// Возвращает сетевые настройки 3G/3G соединения
        /// </summary>
        /// <returns></returns>
        protected override MobileSettings GetLTESettingsInternal()
        {
            // LTE settings are not available through this class; each call throws
            // NotSupportedException unless a derived class overrides the method.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Устанавливает сетевые настройки 3G/3G соединения
        /// </summary>
        /// <param name="value"></param>
        protected override void SetLTESettingsInternal(MobileSettings value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Возвращает сетевые настройки VPN соединения
        /// </summary>
        /// <returns></returns>
        protected override VPNSettings GetVPNSettingsInternal()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Устанавливает сетевые настройки VPN соединения
        /// </summary>
        /// <param name="value"></param>
        protected override void SetVPNSettingsInternal(VPNSettings value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Возвращает сетевые настройки DDNS
        /// </summary>
        /// <returns></returns>
        protected override DDNSSettings GetDDNSSettingsInternal()
        {
            try
            {
                // DDNS fields are stored in the same NET_CONFIG as the wired settings, so this
                // read runs the same SDK query as GetEthernetSettingsInternal.
                NET_CONFIG lanConfig = GetLanConfigByStruct();

                DDNSSettings value = new DDNSSettings
                {
                    Enabled = lanConfig.DdnsOpen != 0,
                    Provider = ToolsClass.ByteToStr(lanConfig.DdnsIP, System.Text.Encoding.ASCII).Split('\0')[0],
                    UserName = ToolsClass.ByteToStr(lanConfig.DdnsName, System.Text.Encoding.ASCII).Split('\0')[0],
                    Password = ToolsClass.ByteToStr(lanConfig.DdnsPass, System.Text.Encoding.ASCII).Split('\0')[0],
                    DomainName = ToolsClass.ByteToStr(lanConfig.sysByname, System.Text.Encoding.ASCII).Split('\0')[0],
                    ServerPort = lanConfig.DdnsPortNo,
                    MapDataPort = lanConfig.DdnsMapDataPort,
                    MapWebPort = lanConfig.DdnsMapWebPort
                };

                return value;
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new CameraParamsReceptionException(ConnectionString, "GetDDNSSettings", ex);
            }
        }

        /// <summary>
        /// Устанавливает сетевые настройки DDNS
        /// </summary>
        /// <param name="value"></param>
        protected override void SetDDNSSettingsInternal(DDNSSettings value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            //Проверка уровня безопасности пользователя
            CheckSecurityLevel(sl => sl == UserSecurityLevelType.Power);

            bool existedSession = false;
            try
            {
                existedSession = LogOn();
                NET_CONFIG lanConfig = GetLanConfigByStruct();

                byte[] newValue = null;

                // Enabled is written on every call; the text fields and ports below are changed
                // only when they are not null.
                lanConfig.DdnsOpen = Convert.ToByte(value.Enabled);

                if (value.Provider != null)
                {
                    // Provider, user name and domain each get a fresh 33-byte buffer and the
                    // password a 17-byte one, so the zeros after a shorter new value mark its end
                    // for GetDDNSSettingsInternal.
                    lanConfig.DdnsIP = new byte[33];
                    // A 40-character provider keeps only its first 33 characters, which fill the
                    // whole buffer with no zero byte after them.
                    newValue = ToolsClass.StrToByte(value.Provider.Substring(0, Math.Min(value.Provider.Length, 33)));
                    Array.Copy(newValue, lanConfig.DdnsIP, newValue.Length);
                }

                if (value.UserName != null)
                {
                    lanConfig.DdnsName = new byte[33];
                    newValue = ToolsClass.StrToByte(value.UserName.Substring(0, Math.Min(value.UserName.Length, 33)));
                    Array.Copy(newValue, lanConfig.DdnsName, newValue.Length);
                }

                if (value.Password != null)
                {
                    // The password limit is 17 characters; for example, a 20-character password is
                    // stored as its first 17.
                    lanConfig.DdnsPass = new byte[17];
                    newValue = ToolsClass.StrToByte(value.Password.Substring(0, Math.Min(value.Password.Length, 17)));
                    Array.Copy(newValue, lanConfig.DdnsPass, newValue.Length);
                }

                if (value.DomainName != null)
                {
                    lanConfig.sysByname = new byte[33];
                    newValue = ToolsClass.StrToByte(value.DomainName.Substring(0, Math.Min(value.DomainName.Length, 33)));
                    Array.Copy(newValue, lanConfig.sysByname, newValue.Length);
                }

                if (value.ServerPort != null)
                    lanConfig.DdnsPortNo = value.ServerPort.Value;

                if (value.MapDataPort != null)
                    lanConfig.DdnsMapDataPort = value.MapDataPort.Value;

                if (value.MapWebPort != null)
                    lanConfig.DdnsMapWebPort = value.MapWebPort.Value;

                // DDNS changes go back through the same SetLanConfigByStruct as the wired
                // settings, so the wired fields read a moment ago are written back as they were.
                SetLanConfigByStruct(lanConfig);

                SendSettingsChanged(true, false, value.Clone());
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new CameraParamsSetException(ConnectionString, "SetDDNSSettings", ex);
            }
            finally
            {
                if (existedSession)
                    LogOff();
            }
        }

        /// <summary>
        /// Both PPPoE methods throw NotImplementedException on every call.
        /// </summary>
        protected override PPPoESettings GetPPPoESettingsInternal()
        {
            throw new NotImplementedException();
        }

        protected override void SetPPPoESettingsInternal(PPPoESettings value)
        {
            throw new NotImplementedException();
        }

        #endregion //Protected methods		

    }
}
