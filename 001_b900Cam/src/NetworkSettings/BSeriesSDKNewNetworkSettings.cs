/*
 * Supplies the wired NET_CONFIG to the SDK-based settings class and adds VPN settings on top of
 * it. GetLanConfigByStruct fetches the full parameter block with HHCMD_GET_ALL_PARAMETER_NEW and
 * returns only its sysNet part, from which the base class builds the wired and DDNS settings. VPN
 * settings use VPN_CONFIG with the same read-modify-write steps, session flags and exception
 * wrapping as the base class. The public GetVPNSettings and SetVPNSettings are overridden directly
 * rather than their internal counterparts.
 */
using System;
using Peldatro.Camera;
using Peldatro.BSeries;
using Peldatro.BSeries.CamSettings;
using VideoSource;
using b900Cam.SDK;
using Peldatro.Camera.NetworkSettings;

namespace b900Cam.NetworkSettings
{
    /// <summary>
    /// Сетевые настройки камер BSeries на основе SDK
    /// </summary>
    public class BSeriesSDKNewNetworkSettings : BSeriesSDKNetworkSettings
    {
        #region Protected methods

        /// <summary>
        /// Возвращает объект NET_CONFIG с основными сетевыми настройками
        /// </summary>
        /// <returns></returns>
        protected override NET_CONFIG GetLanConfigByStruct()
        {
            bool existedSession = LogOn();
            try
            {
                DVS_Parameter_New allParam;
                // The whole parameter block is requested even though only sysNet is used, so every
                // wired or DDNS read and write in the base class runs this full query.
                HHERR_CODE errCode = ExecNetClient.HHNET_GetServerConfig_New(HLogon, HHCMD_NET.HHCMD_GET_ALL_PARAMETER_NEW, out allParam);
                if (errCode != HHERR_CODE.HHERR_NOERROR)
                    throw new SDKFunctionCallException("HHNET_GetServerConfig_New(HHCMD_GET_ALL_PARAMETER_NEW)", ConnectionString.ip, errCode.ToString());

                return allParam.sysNet;
            }
            finally
            {
                if (existedSession)
                    LogOff();
            }
        }

        /// <summary>
        /// Возвращает сетевые настройки VPN соединения
        /// </summary>
        /// <returns></returns>
        public override VPNSettings GetVPNSettings()
        {
            try
            {
                // GetVPNConfigByStruct manages its own session, so this getter makes no LogOn of
                // its own.
                VPN_CONFIG vconfig = GetVPNConfigByStruct();

                // Enabled is true for any nonzero nVpnOpen. The text fields are decoded as ASCII
                // and cut at the first zero byte, and the integer nVpnIp is turned into an
                // address.
                VPNSettings value = new VPNSettings
                {
                    Enabled = vconfig.nVpnOpen != 0,
                    ServerURL = ToolsClass.ByteToStr(vconfig.szVpnSvr, System.Text.Encoding.ASCII).Split('\0')[0],
                    UserName = ToolsClass.ByteToStr(vconfig.szUsr, System.Text.Encoding.ASCII).Split('\0')[0],
                    Password = ToolsClass.ByteToStr(vconfig.szPsw, System.Text.Encoding.ASCII).Split('\0')[0],
                    IPAddress = ToolsClass.IntToIP(vconfig.nVpnIp)
                };

                return value;
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new CameraParamsReceptionException(ConnectionString, "GetVPNSettings", ex);
            }
        }

        /// <summary>
        /// Возвращает объект VPN_CONFIG с сетевыми параметрами VPN
        /// </summary>
        /// <returns></returns>
        protected virtual VPN_CONFIG GetVPNConfigByStruct()
        {
            bool existedSession = LogOn();
            try
            {
                object vconfig;
                // The VPN query passes 0 as its channel argument, while SetVPNConfigByStruct
                // writes with the connection-string channel.
                HHERR_CODE errCode = ExecNetClient.HHNET_GetServerConfig(HLogon, HHCMD_NET.HHCMD_GET_VPN_CONFIG, 0, out vconfig);
                if (errCode != HHERR_CODE.HHERR_NOERROR)
                    throw new SDKFunctionCallException("HHNET_GetServerConfig(HHCMD_GET_VPN_CONFIG)", ConnectionString.ip, errCode.ToString());

                return (VPN_CONFIG)vconfig;
            }
            finally
            {
                if (existedSession)
                    LogOff();
            }
        }

        /// <summary>
        /// Устанавливает сетевые настройки VPN соединения
        /// </summary>
        /// <param name="value"></param>
        public override void SetVPNSettings(VPNSettings value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            //Проверка уровня безопасности пользователя
            CheckSecurityLevel(sl => sl == UserSecurityLevelType.Power);

            // The flag starts false so that a failing LogOn does not lead to a LogOff in the
            // finally block.
            bool existedSession = false;
            try
            {
                existedSession = LogOn();
                VPN_CONFIG vconfig = GetVPNConfigByStruct();

                vconfig.nVpnOpen = Convert.ToByte(value.Enabled);

                // ServerURL, UserName and Password are not checked for null; a null one throws
                // inside the try block and is reported as a set error. Each value goes into a
                // fresh 32-byte buffer, so a 40-character URL keeps its first 32 characters.
                vconfig.szVpnSvr = new byte[32];
                byte[] newValue = ToolsClass.StrToByte(value.ServerURL.Substring(0, Math.Min(value.ServerURL.Length, 32)));
                Array.Copy(newValue, vconfig.szVpnSvr, newValue.Length);

                vconfig.szUsr = new byte[32];
                newValue = ToolsClass.StrToByte(value.UserName.Substring(0, Math.Min(value.UserName.Length, 32)));
                Array.Copy(newValue, vconfig.szUsr, newValue.Length);

                vconfig.szPsw = new byte[32];
                newValue = ToolsClass.StrToByte(value.Password.Substring(0, Math.Min(value.Password.Length, 32)));
                Array.Copy(newValue, vconfig.szPsw, newValue.Length);

                // The IPAddress of value is not written, so nVpnIp keeps the address read above
                // when the structure is sent back.
                SetVPNConfigByStruct(vconfig);

                // Raised only after a successful write; it requests a reboot without a reconnect.
                SendSettingsChanged(true, false, value.Clone());
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new CameraParamsSetException(ConnectionString, "SetVPNSettings", ex);
            }
            finally
            {
                if (existedSession)
                    LogOff();
            }
        }

        /// <summary>
        /// Устанавливает объект VPN_CONFIG с сетевыми параметрами VPN
        /// </summary>
        /// <param name="value"></param>
        protected virtual void SetVPNConfigByStruct(VPN_CONFIG value)
        {
            bool existedSession = LogOn();
            try
            {
                // Any result other than HHERR_NOERROR throws SDKFunctionCallException, which
                // SetVPNSettings wraps as a set error.
                HHERR_CODE errCode = ExecNetClient.HHNET_SetServerConfig(HLogon, HHCMD_NET.HHCMD_SET_VPN_CONFIG, value, ConnectionString.channel);
                if (errCode != HHERR_CODE.HHERR_NOERROR)
                    throw new SDKFunctionCallException("HHNET_SetServerConfig(HHCMD_SET_VPN_CONFIG)", ConnectionString.ip, errCode.ToString());
            }
            finally
            {
                if (existedSession)
                    LogOff();
            }
        }


        /// <summary>
        /// The base class keeps the transmitted parameters, and LogOn, LogOff and the session
        /// handle are all read from them.
        /// </summary>
        public BSeriesSDKNewNetworkSettings(b900Cam.SDK.ISDKTransmittedParameters transmittedParameters)
            : base(transmittedParameters)
        {

        }

        /// <summary>
        /// Both public PPPoE methods throw NotImplementedException on every call.
        /// </summary>
        public override Peldatro.Camera.NetworkSettings.PPPoESettings GetPPPoESettings()
        {
            throw new NotImplementedException();
        }

        public override void SetPPPoESettings(Peldatro.Camera.NetworkSettings.PPPoESettings value)
        {
            throw new NotImplementedException();
        }

        #endregion //Protected methods		
    }
}
