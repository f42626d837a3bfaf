/*
 * Reads and writes a camera's Wi-Fi, mail, FTP and UPnP settings through ExecNetClient's
 * HHNET_GetServerConfig and HHNET_SetServerConfig calls on the logon handle. Each method connects
 * only if the camera is not already connected, and its finally block disconnects only a connection
 * it opened. Each request is tried up to three times, and a final failure becomes a
 * CameraParamsReceptionException or a CameraParamsSetException. The Wi-Fi pair shares cachedWifi
 * and invalidateWifi: GetWifiConfig fills the cache, SetWifiConfig reads it to fill blank fields,
 * and a successful write marks it stale so the next write reads it again.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

using Peldatro.Camera;
using Peldatro.BSeries.CamSettings;

using VideoSource;
using Peldatro.RecordFileStream;
using Microsoft.ApplicationBlocks.ExceptionManagement;

using OEMResources;

#pragma warning disable 618

namespace b900Cam
{
    public partial class B900Cam : BSeriesBaseCamera
    {
    //--[Network Settings]-------------------------------------------------------

        ///<summary>Чтение настроек Wi-Fi</summary>
        public WifiConfig GetWifiConfig()
        {
            // doDisconnect records whether this call opened the connection, so the finally block
            // closes only that one and leaves a caller's open session alone.
            Boolean doDisconnect = false;
            HHERR_CODE hr;
            if (status != VideoSource.ConStatus.CONNECTED)
            {
                hr = Connect();
                if (hr != HHERR_CODE.HERR_NOERROR)
                {
                    throw new CameraParamsReceptionException(conString, "WifiConfig", "");
                }
                doDisconnect = true;
            }

            // Even when connected, a zero logon handle means no request can be sent, so the call
            // fails before any attempt is made.
            if (_hLogon == IntPtr.Zero)
            {
                throw new CameraParamsReceptionException(conString, "WifiConfig", "");
            }

            HHERR_CODE statusCode = HHERR_CODE.HHERR_NONE;
            int trys = 0;

            try
            {
                object currentNetConfig = new object();

                // Up to three attempts. statusCode keeps the result of the last one, so after
                // three failures it holds the third error code, which the exception thrown at the
                // end reports.
                while (trys < 3)
                {
                    statusCode = ExecNetClient.HHNET_GetServerConfig(
                        hLogon,
                        HHCMD_NET.HHCMD_REQUEST_WIRE_CONFIG,
                        0,
                        out currentNetConfig);

                    if (statusCode == HHERR_CODE.HERR_NOERROR)
                    {
                        break;
                    }
                    trys++;
                }

                if (statusCode == HHERR_CODE.HERR_NOERROR)
                {
                    // The fresh read becomes the cache that SetWifiConfig uses for blank address
                    // fields. Clearing invalidateWifi stops SetWifiConfig from reading again. The
                    // caller gets the result of Clone rather than the cached instance itself.
                    WifiConfig wifiInfo = new WifiConfig((WF_NET_CONFIG)currentNetConfig);
                    cachedWifi = wifiInfo;
                    invalidateWifi = false;
                    return (WifiConfig)wifiInfo.Clone();
                }
            }
            catch (ThreadAbortException ex)
            {
                // ThreadAbortException is caught ahead of the general handler and rethrown, so a
                // thread abort passes out as itself instead of being wrapped as a reception error.
                throw ex;
            }
            catch (Exception ex)
            {
                throw new CameraParamsReceptionException(conString, "WifiConfig", ex, "");
            }
            finally
            {
                if (doDisconnect)
                {
                    Disconnect();
                }
            }

            // Reached only when all three attempts returned an error, since a successful read
            // returns inside the try.
            throw new CameraParamsReceptionException(conString, "Wifi HHERR_CODE=" + statusCode, "");
        }
        /// <summary>Запись настроек Wi-Fi</summary>
        /// <param name="fullSettings">Если true, то вместе с вайфаем записываем ip, gw, dns</param>
        public HHERR_CODE SetWifiConfig(WifiConfig config, Boolean fullSettings)
        {
            // Only an Administrator security level may write Wi-Fi settings. Anyone else is
            // rejected before any connection is opened.
            if ((long)securityLevel != (long)UserSecurityLevelType.Administrator) throw new PermissionRestrictionException(_conString);
            Boolean doDisconnect = false;

            if (status != VideoSource.ConStatus.CONNECTED)
            {
                if (this.Connect() != HHERR_CODE.HERR_NOERROR)
                {
                    throw new CameraParamsSetException(conString, "WifiConfig");
                }
                doDisconnect = true;
            }
            if (_hLogon == IntPtr.Zero)
            {
                throw new CameraParamsSetException(conString, "WifiConfig");
            }

            //Считываем сетевые настройки, т.к. очень вероятно, что их стоит редактировать
            if (ConnMethod == Peldatro.Camera.ConnectionMethods.NotDefined)
            {
                // While the connection method is still NotDefined, GetNetworkConfig is called
                // first. ConnMethod is tested again after the write to decide whether the stored
                // connection details follow the new address.
                this.GetNetworkConfig();
            }

            // The cache supplies each address the caller leaves blank, and with fullSettings false
            // it supplies most other fields too. So it must be loaded, or reloaded after an
            // earlier write set invalidateWifi, before the struct is built.
            if (cachedWifi == null || invalidateWifi)
            {
                this.GetWifiConfig();
            }

            HHERR_CODE statusCode = HHERR_CODE.HHERR_NONE;
            int trys = 0;

            try
            {
                WF_NET_CONFIG SetConfig = new WF_NET_CONFIG();
                if (config.IP != "" && config.IP != "..." && config.IP != "0.0.0.0")
                    SetConfig.ipAddress = ToolsClass.IPtoInt(config.IP);
                else
                    SetConfig.ipAddress = ToolsClass.IPtoInt(cachedWifi.IP);

                if (config.Subnet != "" && config.Subnet != "..." && config.Subnet != "0.0.0.0")
                    SetConfig.subMask = ToolsClass.IPtoInt(config.Subnet);
                else
                    SetConfig.subMask = ToolsClass.IPtoInt(cachedWifi.Subnet);

                if (config.Gateway != "" && config.Gateway != "..." && config.Gateway != "0.0.0.0")
                    SetConfig.gateWay = ToolsClass.IPtoInt(config.Gateway);
                else
                    SetConfig.gateWay = ToolsClass.IPtoInt(cachedWifi.Gateway);

                if (config.DNS != "" && config.DNS != "...")
                    SetConfig.dnsIP1 = ToolsClass.IPtoInt(config.DNS);
                else
                    SetConfig.dnsIP1 = ToolsClass.IPtoInt(cachedWifi.DNS);

                // The caller's address strings are saved before config may be swapped for the
                // cache, because the Wi-Fi branch after the write needs the values the caller
                // asked for.
                String IP = config.IP;
                String subnet = config.Subnet;
                String gw = config.Gateway;
                String dns = config.DNS;


                // With fullSettings false, only the four addresses above come from the caller. The
                // Wi-Fi and DHCP flags, rate, channel, type, MAC, SSID, password and DNS2 are
                // taken from the cached camera values.
                if (!fullSettings) config = cachedWifi;

                if (config.WifiOn) SetConfig.wfOpen = 1; else SetConfig.wfOpen = 0;
                if (config.DHCPOn) SetConfig.dhcpOpen = 1; else SetConfig.dhcpOpen = 0;

                SetConfig.bps = config.Bps;
                SetConfig.channel = config.Channel;
                SetConfig.type = config.Type;
                // The MAC bytes are copied into a new array, so the struct does not share the
                // config object's array.
                SetConfig.macAddress = new Byte[config.MAC.Length];
                Array.Copy(config.MAC, SetConfig.macAddress, config.MAC.Length);
                // The lengths are those of the stored parts, at most 34 bytes each.
                SetConfig.ssidLen = Convert.ToByte(Math.Min(config.SSID.Length, 34));
                // The SSID buffer is always a new, zero-filled 34-byte array, so a shorter name
                // leaves trailing zeros. A 40-character SSID is cut to its first 34 characters,
                // and ssidLen becomes 34.
                SetConfig.ssidName = new Byte[34/*REGISTER_MAXLEN*/];
                Byte[] tmp = ToolsClass.StrToByte(config.SSID.Substring(0, Math.Min(config.SSID.Length, 34/*REGISTER_MAXLEN*/)));
                Array.Copy(tmp, SetConfig.ssidName, tmp.Length);
                // The password is handled the same way. A 10-character password gives pswLen 10
                // and is copied to the start of the 34-byte buffer, and the rest stays zero.
                SetConfig.pswLen = Convert.ToByte(Math.Min(config.Pwd.Length, 34));
                SetConfig.pswText = new Byte[34/*REGISTER_MAXLEN*/];
                tmp = ToolsClass.StrToByte(config.Pwd.Substring(0, Math.Min(config.Pwd.Length, 34/*REGISTER_MAXLEN*/)));
                Array.Copy(tmp, SetConfig.pswText, tmp.Length);
                SetConfig.dnsIP2 = ToolsClass.IPtoInt(config.DNS2);

                // Same three-attempt loop as the reads. If all three fail, the check after the
                // loop throws with the last code.
                while (trys < 3)
                {
                    statusCode = ExecNetClient.HHNET_SetServerConfig(
                        hLogon,
                        HHCMD_NET.HHCMD_UPDATE_WIRE_CONFIG,
                        SetConfig,
                        0);

                    if (statusCode == HHERR_CODE.HERR_NOERROR)
                    {
                        break;
                    }
                    trys++;
                }

                if (statusCode != HHERR_CODE.HERR_NOERROR)
                {
                    throw new CameraParamsSetException(conString, "WifiConfig HHERR_CODE=" + statusCode);
                }

                // The new address is applied to the stored connection details only when the camera
                // is reached over Wi-Fi.
                if (ConnMethod == ConnectionMethods.Wifi)
                {
                    // conString.ip is replaced only if it consists solely of digits and
                    // punctuation such as dots. A host name containing letters sets IPIsNum to
                    // false, and that name is kept.
                    Boolean IPIsNum = true;
                    foreach (Char c in conString.ip)
                    {
                        if (!Char.IsNumber(c) && !Char.IsPunctuation(c)) IPIsNum = false;
                    }
                    if (IP != "" && IP != "..." && IP != "0.0.0.0")
                    {
                        if (IPIsNum == true)
                            conString.ip = IP;
                    }

                    // NetworkSettings takes each caller value that passes the same blank checks
                    // used for the struct. networkFilled is set even when none of them did.
                    if (IP != "" && IP != "..." && IP != "0.0.0.0")
                        NetworkSettings.conString.ip = IP;
                    if (subnet != "" && subnet != "..." && subnet != "0.0.0.0")
                        NetworkSettings.Mask = subnet;
                    if (gw != "" && gw != "..." && gw != "0.0.0.0")
                        NetworkSettings.Gateway = gw;
                    if (dns != "" && dns != "...")
                        NetworkSettings.DNS = dns;
                    NetworkSettings.networkFilled = true;
                }

                // Marks cachedWifi stale, so the next SetWifiConfig reads the settings again
                // before filling blanks.
                invalidateWifi = true;

                // baseRebootCam is given RebootInterval only after the write succeeded and the
                // cache was marked stale.
                baseRebootCam(RebootInterval);
            }
            catch (Exception ex)
            {
                // Any exception from the try is wrapped here, including the
                // CameraParamsSetException thrown for a failed write, which ends up as the inner
                // exception.
                throw new CameraParamsSetException(conString, "WifiConfig", ex);
            }
            finally
            {
                if (doDisconnect)
                {
                    Disconnect();
                }
            }

            if (statusCode != HHERR_CODE.HERR_NOERROR)
            {
                throw new CameraParamsSetException(conString, "WifiConfig");
            }

            return statusCode;
        }

		///<summary>Доступ к настройкам почты</summary>
		public MailConfig GetMailConfig()
		{
			Boolean doDisconnect = false;
			HHERR_CODE hr;
			if(status != VideoSource.ConStatus.CONNECTED)
			{
				hr = Connect();
				if(hr != HHERR_CODE.HERR_NOERROR)
				{
					throw new CameraParamsReceptionException( conString, "MailConfig", "");
				}
				doDisconnect = true;
			}

			if(_hLogon == IntPtr.Zero) {
				throw new CameraParamsReceptionException( conString, "MailConfig", "");
			}

			// Same connect, three-attempt and disconnect pattern as GetWifiConfig, but nothing is
			// cached. Each call returns a new MailConfig built from the camera's reply.
			HHERR_CODE statusCode = 0;
			int trys = 0;

			try
			{
				object currentConfig = new object();

				while(trys < 3)
				{
					statusCode = ExecNetClient.HHNET_GetServerConfig(
						hLogon,
						HHCMD_NET.HHCMD_REQUEST_MAIL_CONFIG,
						0,
						out currentConfig);

					if(statusCode == HHERR_CODE.HERR_NOERROR)
					{
						break;
					}
					trys++;
				}

				if(statusCode == HHERR_CODE.HERR_NOERROR)
				{
                    return new MailConfig((MAIL_CONFIG)currentConfig);
				}
			}
			catch (ThreadAbortException ex)
			{
				// Rethrown apart from the general handler so a thread abort is not wrapped as a
				// reception error.
				throw ex;
			}
			catch(Exception ex)
			{
				throw new CameraParamsReceptionException(conString, "MailConfig", ex, "");
			}
			finally
			{
				if(doDisconnect)
				{
					Disconnect();
				}
			}

			// Reached only after three failed attempts. The message carries the last status code.
			throw new CameraParamsReceptionException(conString, "MailConfig HHERR_CODE="+statusCode, "");
		}
		///<summary>Запись настроек почты</summary>
		public void SetMailConfig(MailConfig inputConfiguration)
		{
			Boolean doDisconnect = false;

			HHERR_CODE hr;
			if(status != VideoSource.ConStatus.CONNECTED)
			{
				hr = Connect();
				if(hr != HHERR_CODE.HERR_NOERROR)
				{
					throw new CameraParamsSetException(conString,"MailConfig");
				}
				doDisconnect = true;
			}

			if(_hLogon == IntPtr.Zero) {
				throw new CameraParamsSetException(conString,"MailConfig");
			}

			HHERR_CODE statusCode = 0;
			int trys = 0;

			try
			{
                // The wrapper's InternalData struct is sent as it is. No field is filled from an
                // earlier read, and no cached state is changed.
                MAIL_CONFIG currentConfig = inputConfiguration.InternalData;

				while(trys < 3)
				{
					statusCode = ExecNetClient.HHNET_SetServerConfig(
						hLogon,
                        HHCMD_NET.HHCMD_UPDATE_MAIL_CONFIG,
						currentConfig,
						0);

					if(statusCode == HHERR_CODE.HERR_NOERROR)
					{
						break;
					}
					trys++;
				}

				// A failure after three attempts throws here, and the catch below wraps it in a
				// further CameraParamsSetException.
				if(statusCode != HHERR_CODE.HERR_NOERROR)
				{
					throw new CameraParamsSetException(conString,"MailConfig HHERR_CODE="+statusCode);
				}
			}
			catch (Exception ex)
			{
				throw new CameraParamsSetException(conString,"MailConfig",ex);
			}
			finally
			{
				if(doDisconnect)
				{
					Disconnect();
				}
			}
		}

    //--[Ftp Settings]------------------------------------------------------------

		///<summary>Доступ к настройкам FTP</summary>
		public FTPConfig GetFtpConfig()
		{
			Boolean doDisconnect = false;
			HHERR_CODE hr;
			if(status != VideoSource.ConStatus.CONNECTED)
			{
				hr = Connect();
				if(hr != HHERR_CODE.HERR_NOERROR)
				{
					throw new CameraParamsReceptionException(conString, "FTPConfig", "");
				}
				doDisconnect = true;
			}

			if(_hLogon == IntPtr.Zero) {
				throw new CameraParamsReceptionException(conString, "FTPConfig", "");
			}

			// The FTP read follows the mail read step for step and returns a new FTPConfig on
			// success.
			HHERR_CODE statusCode = 0;
			int trys = 0;

			try
			{
				object currentConfig = new object();

				while(trys < 3)
				{
					statusCode = ExecNetClient.HHNET_GetServerConfig(
						hLogon,
						HHCMD_NET.HHCMD_REQUEST_FTP_CONFIG,
						0,
						out currentConfig);

					if(statusCode == HHERR_CODE.HERR_NOERROR)
					{
						break;
					}
					trys++;
				}

				if(statusCode == HHERR_CODE.HERR_NOERROR)
				{
                    return new FTPConfig((FTP_CONFIG)currentConfig);
				}
			}
			catch (ThreadAbortException ex)
			{
				// Kept apart from the general catch so thread aborts are not wrapped.
				throw ex;
			}
			catch(Exception ex)
			{
				throw new CameraParamsReceptionException(conString, "FTPConfig", ex, "");
			}
			finally
			{
				if(doDisconnect)
				{
					Disconnect();
				}
			}

			// Only reached when every attempt failed.
			throw new CameraParamsReceptionException(conString, "FTPConfig HHERR_CODE="+statusCode, "");

		}
		///<summary>Запись настроек FTP</summary>
		public void SetFtpConfig(FTPConfig inputConfiguration)
		{
			Boolean doDisconnect = false;

			HHERR_CODE hr;
			if(status != VideoSource.ConStatus.CONNECTED)
			{
				hr = Connect();
				if(hr != HHERR_CODE.HERR_NOERROR)
				{
					throw new CameraParamsSetException(conString, "FTPConfig");
				}
				doDisconnect = true;
			}

			if(_hLogon == IntPtr.Zero) {
				throw new CameraParamsSetException(conString, "FTPConfig");
			}

			HHERR_CODE statusCode = 0;
			int trys = 0;

			try
			{
                // The FTP struct from InternalData is written unchanged, with the same three
                // attempts and the same wrapping of failures.
                FTP_CONFIG currentConfig = inputConfiguration.InternalData;

				while(trys < 3)
				{
					statusCode = ExecNetClient.HHNET_SetServerConfig(
						hLogon,
						HHCMD_NET.HHCMD_UPDATE_FTP_CONFIG,
						currentConfig,
						0);

					if(statusCode == HHERR_CODE.HERR_NOERROR)
					{
						break;
					}
					trys++;
				}

				if(statusCode != HHERR_CODE.HERR_NOERROR)
				{
					throw new CameraParamsSetException(conString, "FTPConfig HHERR_CODE="+statusCode);
				}
			}
			catch (Exception ex)
			{
				throw new CameraParamsSetException(conString, "FTPConfig", ex);
			}
			finally
			{
				// The connection is closed only if this call opened it, whether the write
				// succeeded or threw.
				if(doDisconnect)
				{
					Disconnect();
				}
			}
		}

    //--[Upnp Settings]-----------------------------------------------------------

		///<summary>Доступ к настройкам UPNP</summary>
		public UpnpConfig GetUpnpConfig()
		{
			Boolean doDisconnect = false;
			HHERR_CODE hr;
			if(status != VideoSource.ConStatus.CONNECTED)
			{
				hr = Connect();
				if(hr != HHERR_CODE.HERR_NOERROR)
				{
					throw new CameraParamsReceptionException(conString, "UPnPConfig", "");
				}
				doDisconnect = true;
			}

			if(_hLogon == IntPtr.Zero) {
				throw new CameraParamsReceptionException(conString, "UPnPConfig", "");
			}

			// The UPnP read follows the same pattern and returns a new UpnpConfig built from the
			// reply.
			HHERR_CODE statusCode = 0;
			int trys = 0;

			try
			{
				object currentConfig = new object();

				while(trys < 3)
				{
					statusCode = ExecNetClient.HHNET_GetServerConfig(
						hLogon,
						HHCMD_NET.HHCMD_REQUEST_UPNP_CONFIG,
						0,
						out currentConfig);

					if(statusCode == HHERR_CODE.HERR_NOERROR)
					{
						break;
					}
					trys++;
				}

				if(statusCode == HHERR_CODE.HERR_NOERROR)
				{
                    return new UpnpConfig((UPNP_CONFIG)currentConfig);
				}
			}
			catch (ThreadAbortException ex)
			{
				throw ex;
			}
			catch(Exception ex)
			{
				throw new CameraParamsReceptionException(conString, "UPnPConfig", ex, "");
			}
			finally
			{
				if(doDisconnect)
				{
					Disconnect();
				}
			}

			// Reached only after three failed attempts, and reports the last code.
			throw new CameraParamsReceptionException(conString, "UPnPConfig HHERR_CODE="+statusCode, "");

		}
		///<summary>Запись настроек UPNP</summary>
		public void SetUpnpConfig(UpnpConfig inputConfiguration)
		{
			Boolean doDisconnect = false;

			HHERR_CODE hr;
			if(status != VideoSource.ConStatus.CONNECTED)
			{
				hr = Connect();
				if(hr != HHERR_CODE.HERR_NOERROR)
				{
					throw new CameraParamsSetException(conString, "UPnPConfig");
				}
				doDisconnect = true;
			}

			if(_hLogon == IntPtr.Zero) {
				throw new CameraParamsSetException(conString, "UPnPConfig");
			}

			HHERR_CODE statusCode = 0;
			int trys = 0;

			try
			{
                // The UPnP struct from InternalData is sent unchanged, and the write is retried up
                // to three times.
                UPNP_CONFIG currentConfig = inputConfiguration.InternalData;

				while(trys < 3)
				{
					statusCode = ExecNetClient.HHNET_SetServerConfig(
						hLogon,
						HHCMD_NET.HHCMD_UPDATE_UPNP_CONFIG,
						currentConfig,
						0);

					if(statusCode == HHERR_CODE.HERR_NOERROR)
					{
						break;
					}
					trys++;
				}

				if(statusCode != HHERR_CODE.HERR_NOERROR)
				{
					throw new CameraParamsSetException(conString, "UPnPConfig HHERR_CODE="+statusCode);
				}
			}
			catch (Exception ex)
			{
				throw new CameraParamsSetException(conString, "UPnPConfig", ex);
			}
			finally
			{
				// The connection is closed only when this call opened it, so a caller's session
				// stays open.
				if(doDisconnect)
				{
					Disconnect();
				}
			}
		}


	}
}
#pragma warning restore 618
