/*
 * Adds sensor alarm settings, camera clock and NTP settings, serial-port and PTZ address settings,
 * PTZ protocol file upload and sensor-alarm PTZ reactions to the B900Cam camera. Most getters and
 * setters follow one pattern. If the camera is not connected they call Connect and record that in
 * a local flag, and they require a non-zero _hLogon. They then call ExecNetClient and, in finally,
 * call Disconnect only if they opened the connection, so a connection the caller already holds
 * stays open. When IsNewModel is true the whole DVS_Parameter_New block is read with
 * HHNET_GET_SINGLE; otherwise the older per-command structures are used. UploadPTZProtocol and
 * B900Cam_FileUploadFinished share _connectedForUpload and _uploadPath across the asynchronous
 * upload.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using System.Text.RegularExpressions;

using Peldatro.Camera;
using Peldatro.WebSourceView;
using Peldatro.RecordFileStream;
using Peldatro.BSeries.CamSettings;
using Peldatro.BSeries.PlayerSDK;

using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;


namespace b900Cam
{
	#region class B900Cam
	/// <summary>
	/// B900Cam class
	/// </summary>
	public partial class B900Cam : BSeriesBaseCamera
	{
		#region Расширение базового класса
		#region датчики и реле
		/// <summary>
		/// Sends sConfig for the channel with HHNET_SET_SENSOR_NEW. Only after the camera accepts
		/// it is stAlarmLink.AutoClearTime copied into ProgramInputDetectionDelay, so the local
		/// delay never reflects a rejected configuration. Every failure, including a failed Connect
		/// or a zero logon handle, throws CameraParamsSetException, so a normal return is always
		/// HHERR_NONE.
		/// </summary>
		protected VideoSource.HHERR_CODE SetSensorConfig(SENSOR_CONFIG_NEW sConfig, uint channel)
		{
			// Set when this call opened the connection, so that finally closes it again and the
			// connection state on exit matches the state on entry.
			bool isFlCon = false;
			if (status != VideoSource.ConStatus.CON_CONNECT)
			{
				if (Connect() != VideoSource.HHERR_CODE.HHERR_NONE)
					throw new Peldatro.Camera.CameraParamsSetException(conString, "SensorConfig");
				isFlCon = true;
			}
			// Checked even after a successful Connect, because the SDK call below needs the logon
			// handle.
			if (_hLogon == IntPtr.Zero)
				throw new Peldatro.Camera.CameraParamsSetException(conString, "SensorConfig");
			HHERR_CODE ret = HHERR_CODE.HHERR_NONE;
			try
			{
				ret = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHNET_SET_SENSOR_NEW, sConfig, (int)channel);
			}
			catch (Exception Ex)
			{
				// The SDK exception is kept as the inner exception; finally still disconnects
				// first when isFlCon is set.
				throw new Peldatro.Camera.CameraParamsSetException(conString, "SensorConfig", Ex);
			}
			finally
			{
				if (isFlCon)
					Disconnect();
			}
			if (ret != VideoSource.HHERR_CODE.HHERR_NONE)
				throw new Peldatro.Camera.CameraParamsSetException(conString, "SensorConfig");

			ProgramInputDetectionDelay = (ushort)sConfig.stAlarmLink.AutoClearTime;

			return ret;
		}

		#endregion

		#region работа с датой и временем
		/// <summary>	
		/// Получить текущие дату и время (получить текущие дату и время на IP-камере)
		/// </summary>
		/// <returns>Объект DateTime</returns>
		public DateTime GetDateTime()
		{
			// DateTime.MinValue is the result when the SDK read fails or the HTTP fallback finds
			// nothing. Unlike the other getters, this method does not connect first; it uses
			// _hLogon as it stands.
			DateTime retDT = DateTime.MinValue;

			HHERR_CODE nret;

			// objRet is passed as out, so this initial value is replaced by the call; the result
			// is cast to DVS_DATE below.
			Object objRet = new DVS_DATE();

			nret = ExecNetClient.HHNET_GetServerConfig(
				_hLogon, HHCMD_NET.HHNET_DATE, conString.channel, out objRet);

			if (nret == HHERR_CODE.HHERR_NONE)
			{
				DVS_DATE dVSDate = (DVS_DATE)objRet;
			
				// A month of 13 or more, or a day of 32 or more, cannot form a date, so the clock
				// is read over HTTP instead. Values below these limits that are still invalid,
				// such as month 0, make the DateTime constructor throw.
				if (dVSDate.month < 13 && dVSDate.day < 32)
				{
					// The camera keeps a two-digit year, so the local century is added: 2031 / 100
					// * 100 = 2000, and a stored 5 then gives 2005.
					retDT = new DateTime(dVSDate.year + DateTime.Now.Year / 100 * 100,
						dVSDate.month, dVSDate.day, dVSDate.hour, dVSDate.minute, dVSDate.second);
				}
				else
				{
					DateTime dT = GetDateTimeByHttp();
					if(dT != DateTime.MinValue)					
						retDT = dT;							
				}
			}
			
			return retDT;
		}
		
		/// <summary>
		/// Получение времени по HTTP запросу.
		/// </summary>
		/// <returns>дата и время камеры.</returns>
		private DateTime GetDateTimeByHttp()
		{			

			// Declared outside try so the catch can abort a request that is still running.
			HttpWebRequest req = null;

			try
			{
				// The login and password from _conString travel as query values. datetimeTemplate
				// must define the named groups year, month, day, hour, minutes and seconds that
				// are read below.
				string urlString = String.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}",
					_conString.ip, "date_cgi", "get",
					_conString.login, _conString.password);

				// запускаем creater поток(WebRequest::Create)
				req = HttpSource.GetWebRequest(urlString, _conString, true);

				// запускаем resp поток(WebRequest::GetResponse). Здесь создается поток вызвавший основной.
				CameraResponse resp = new CameraResponse(req, null, 0);

				// A status other than OK, or a body the pattern does not match, yields
				// DateTime.MinValue rather than an exception.
				if (resp.ResponseCode == System.Net.HttpStatusCode.OK)
				{
					Match m = datetimeTemplate.Match(resp.BodyLinesStr);
					if (m.Success)
					{
						// No century is added here, unlike the SDK path. Non-numeric or
						// out-of-range groups make Convert.ToInt32 or the constructor throw, and
						// the general catch wraps that as CameraParamsReceptionException.
						return new DateTime(Convert.ToInt32(m.Groups["year"].Value),
							Convert.ToInt32(m.Groups["month"].Value),
							Convert.ToInt32(m.Groups["day"].Value),
							Convert.ToInt32(m.Groups["hour"].Value),
							Convert.ToInt32(m.Groups["minutes"].Value),
							Convert.ToInt32(m.Groups["seconds"].Value));						
					}
					
				}				
			}
			catch (ThreadAbortException)
			{
				//при выходе из GetParameterValues (wr.GetResponse); Гасим исключение
			}
			catch (Exception ex)
			{
				// что то пошло не так. Если wr еще не закончил свою работу, 
				// при его дальнейшем исполнении будет обращение к объекту this (неизвестно еще живому)
				// поэтому следует немедленно прервать поток wr. 
				if (req != null)
				{
					req.Abort();
				}

				throw new CameraParamsReceptionException(_conString, "date", ex, "");
			}

			return DateTime.MinValue;
		}

		/// <summary>	
		/// Установить текущие дату и время.
		/// </summary>
		/// <param name="dt">устанавливаемая дата и время.</param>
		/// <returns>Код ошибки</returns>
		public override VideoSource.HHERR_CODE SetDateTime(DateTime dt)
		{
			// Neither connects nor throws on an SDK error; the SDK code is returned as-is, and the
			// value goes to channel 0.
			DVS_DATE dVSDate = new DVS_DATE();

			// Only the last two digits are stored, e.g. 2031 % 100 = 31; GetDateTime adds the
			// century back.
			dVSDate.year = (byte)(dt.Year % 100);
			dVSDate.month = (byte)dt.Month;
			dVSDate.day = (byte)dt.Day;
			// .NET counts Sunday as 0; adding 6 and taking modulo 7 makes Monday 0 and Sunday 6,
			// e.g. Wednesday 3 gives 9 % 7 = 2.
			dVSDate.week = (byte)(((int)dt.DayOfWeek + 6) % 7);
			dVSDate.hour = (byte)dt.Hour;
			dVSDate.minute = (byte)dt.Minute;
			dVSDate.second = (byte)dt.Second;

			HHERR_CODE nret = ExecNetClient.HHNET_SetServerConfig(
				hLogon, HHCMD_NET.HHNET_SET_DATE, dVSDate, 0);

			return nret;
		}

		/// <summary>
		/// Параметры NTP (NTPConfig)
		/// </summary>
		/// <returns></returns>
		public Peldatro.BSeries.CamSettings.NTPConfig GetNTPConfig()

		{
			bool isFlCon = false;
			if (status != VideoSource.ConStatus.CON_CONNECT)
			{
				if (Connect() != VideoSource.HHERR_CODE.HHERR_NONE)
					throw new Peldatro.Camera.CameraParamsReceptionException(conString, "NTPConfig", "");
				isFlCon = true;
			}
			if (_hLogon == IntPtr.Zero)
				throw new Peldatro.Camera.CameraParamsReceptionException(conString, "NTPConfig", "");
			
			// A failed SDK read throws CameraParamsReceptionException after finally has
			// disconnected; a successful read returns an NTPConfig from inside try.
			HHERR_CODE ret = HHERR_CODE.HHERR_NONE;
			NTP_CONFIG cfg = new NTP_CONFIG();
			bool configRead = false;
			try
			{
				// New models return every setting in one block, and the NTP part is taken from
				// sysExtConfig; older models answer HHNET_NTP for the channel.
				if (IsNewModel)
				{
					DVS_Parameter_New dvsParam = new DVS_Parameter_New();
					ret = ExecNetClient.HHNET_GetServerConfig_New<DVS_Parameter_New>(_hLogon, HHCMD_NET.HHNET_GET_SINGLE, out dvsParam);
					if (ret == VideoSource.HHERR_CODE.HHERR_NONE)
					{
						cfg = dvsParam.sysExtConfig.ntpConfig;
						configRead = true;
					}
				}
				else
				{
					Object objRet = new NTP_CONFIG();
					ret = ExecNetClient.HHNET_GetServerConfig(_hLogon, HHCMD_NET.HHNET_NTP, conString.channel, out objRet);
					if (ret == HHERR_CODE.HHERR_NONE)
					{
						cfg = (NTP_CONFIG)objRet;
						configRead = true;
					}
				}
				if (ret == VideoSource.HHERR_CODE.HHERR_NONE)
				{
					if (configRead)
						return new Peldatro.BSeries.CamSettings.NTPConfig(cfg);
					else
						return null;
				}
			}
			catch (ThreadAbortException ex)
			{
				//при выходе из GetParameterValues (wr.GetResponse); Гасим исключение
				throw ex;
			}
			catch (Exception ex)
			{
				// Exceptions from the SDK or from the NTPConfig constructor are wrapped, keeping
				// the original as the inner exception.
				throw new Peldatro.Camera.CameraParamsReceptionException(conString, "NTPConfig", ex, "");
			}
			finally
			{
				if (isFlCon)
					Disconnect();
			}

			if (ret != VideoSource.HHERR_CODE.HHERR_NONE)
				throw new Peldatro.Camera.CameraParamsReceptionException(conString, "NTPConfig", "");

			return null;
		}

		/// <summary>
		/// Writes the on/off flag, server name and time zone from nConf; only admin users may call
		/// it. The stored securityLevel is compared as-is and not refreshed when unknown, unlike
		/// GetPTZProtocolConfig. The camera's current NTP_CONFIG is read first and only these three
		/// fields are replaced, so its other fields keep the camera's values before HHNET_SET_NTP
		/// is sent for conString.channel. Failures throw CameraParamsSetException, so a normal
		/// return is always HHERR_NONE.
		/// </summary>
		public VideoSource.HHERR_CODE SetNTPConfig(Peldatro.BSeries.CamSettings.NTPConfig nConf)
		{
			if (securityLevel != UserSecurityLevelType.admin)
				throw new Peldatro.Camera.PermissionRestrictionException(this._conString);

			bool isFlCon = false;
			if (status != VideoSource.ConStatus.CON_CONNECT)
			{
				if (Connect() != VideoSource.HHERR_CODE.HHERR_NONE)
					throw new Peldatro.Camera.CameraParamsSetException(conString, "NTPConfig");
				isFlCon = true;
			}
			if (_hLogon == IntPtr.Zero)
				throw new Peldatro.Camera.CameraParamsSetException(conString, "NTPConfig");

			HHERR_CODE ret = HHERR_CODE.HHERR_NONE;
			NTP_CONFIG cfg = new NTP_CONFIG();
			if (nConf.On)
				cfg.ntpOpen = 1;
			else
				cfg.ntpOpen = 0;
			// The host field is a fixed 32-byte buffer, zero-filled by new, so a shorter name is
			// followed by zero bytes.
			cfg.ntpHost = new byte[32];

			// The name is cut to at most 32 characters, e.g. a 40-character URL keeps its first
			// 32. A name of exactly 32 fills the buffer with no zero byte after it. This runs
			// outside try, so an Array.Copy error here escapes unwrapped.
			Byte[] ba = ToolsClass.StrToByte(nConf.ServerURL.Substring(0, Math.Min(nConf.ServerURL.Length, 32)));
			Array.Copy(ba, cfg.ntpHost, ba.Length);

			cfg.ntpTimeZone = nConf.TimeZone;
			try
			{
				if (IsNewModel)
				{
					DVS_Parameter_New dvsParam = new DVS_Parameter_New();
					ret = ExecNetClient.HHNET_GetServerConfig_New<DVS_Parameter_New>(_hLogon, HHCMD_NET.HHNET_GET_SINGLE, out dvsParam);
					if (ret == HHERR_CODE.HHERR_NONE)
					{
						dvsParam.sysExtConfig.ntpConfig.ntpHost = cfg.ntpHost;
						dvsParam.sysExtConfig.ntpConfig.ntpOpen = cfg.ntpOpen;
						dvsParam.sysExtConfig.ntpConfig.ntpTimeZone = cfg.ntpTimeZone;

						ret = ExecNetClient.HHNET_SetServerConfig(_hLogon, HHCMD_NET.HHNET_SET_NTP,
							dvsParam.sysExtConfig.ntpConfig, Convert.ToInt32(conString.channel));
					}
				}
				else
				{
					Object objRet = null;
					ret = ExecNetClient.HHNET_GetServerConfig(_hLogon, HHCMD_NET.HHNET_NTP, conString.channel, out objRet);
					if (ret == HHERR_CODE.HHERR_NONE)
					{
						NTP_CONFIG dVSoBJ = (NTP_CONFIG)objRet;
						dVSoBJ.ntpHost = cfg.ntpHost;
						dVSoBJ.ntpOpen = cfg.ntpOpen;
						dVSoBJ.ntpTimeZone = cfg.ntpTimeZone;
						
						ret = ExecNetClient.HHNET_SetServerConfig(_hLogon, HHCMD_NET.HHNET_SET_NTP, dVSoBJ, Convert.ToInt32(conString.channel));
					}
				}
			}
			catch (Exception ex)
			{
				throw new Peldatro.Camera.CameraParamsSetException(conString, "NTPConfig", ex);
			}
			finally
			{
				if (isFlCon)
					Disconnect();
			}
			if (ret != VideoSource.HHERR_CODE.HHERR_NONE)
				throw new Peldatro.Camera.CameraParamsSetException(conString, "NTPConfig");

			return ret;
		}
		#endregion


		#region PTZ
		/// <summary>
		/// Настройки подключения до ptz
		/// </summary>
		/// <returns></returns>
		public override PTZProtocolConfig GetPTZProtocolConfig()
		{
			#region проверка прав
			// The level is fetched once and cached in securityLevel; only admin users may read the
			// port settings.
			if (this.securityLevel == UserSecurityLevelType.unknown)
				this.securityLevel = this.GetUserSecurityLevel();

			if (securityLevel != UserSecurityLevelType.admin)
				throw new Peldatro.Camera.PermissionRestrictionException(this._conString);
			#endregion

			bool isFlCon = false;

			if (status != VideoSource.ConStatus.CON_CONNECT)
			{
				if (Connect() != VideoSource.HHERR_CODE.HHERR_NONE)
					throw new Peldatro.Camera.CameraParamsReceptionException(conString, "PTZConfig", "");
				isFlCon = true;
			}
			if (_hLogon == IntPtr.Zero)
				throw new Peldatro.Camera.CameraParamsReceptionException(conString, "PTZConfig", "");


			// This device type reports no PTZ settings. The finally below does not cover this
			// early exit, so any connection opened here is closed explicitly before returning
			// null.
			if (this.DeviceType == B900DeviceType.B900_1005N)
			{
				if (isFlCon)
					Disconnect();
				return null;
			}

			HHERR_CODE ret = HHERR_CODE.HHERR_NONE;
			// Index 0 of sysCom and YunTaiInfo becomes the RS485 port and index 1 the DO port,
			// added to PortConfigurationList in that order.
			PortConfiguration com1 = new PortConfiguration();
			PortConfiguration com2 = new PortConfiguration();
			PTZProtocolConfig ptzCfg = new PTZProtocolConfig();

			try
			{
				if (this.IsNewModel)
				{
					DVS_Parameter_New dVSoBJ = new DVS_Parameter_New();
					ret = ExecNetClient.HHNET_GetServerConfig_New<DVS_Parameter_New>(_hLogon, HHCMD_NET.HHNET_GET_SINGLE, out dVSoBJ);
					if (ret == HHERR_CODE.HHERR_NONE)
					{
						com1.ProtocolName = ToolsClass.ByteToStr(dVSoBJ.YunTaiInfo[0].Name);
						// For IsB1018 the address comes from curNewVideoConfig rather than from
						// the block just read, and the per-channel address list is skipped.
						if (this.IsB1018)
						{
							ptzCfg.DeviceAddress = curNewVideoConfig.YTAddr;
						}
						else
						{
							ptzCfg.DeviceAddress = dVSoBJ.sysVideo[this.conString.channel].YTAddr;
						}

						// With ChannelNum 4, DevicesAddresses gets 4 entries indexed by channel;
						// with one channel it keeps the PTZProtocolConfig default.
						if (this.ChannelNum > 1 && !IsB1018)
						{
							int[] ytAc = new int[this.ChannelNum];
							for (int chan = 0; chan < this.ChannelNum; chan++)
								ytAc[chan] = dVSoBJ.sysVideo[chan].YTAddr;
							ptzCfg.DevicesAddresses = ytAc;
						}

						com1.BaudRate = dVSoBJ.sysCom[0].Baudrate;
						com1.Type = PortType.RS485; // Тип порта
						// Codes 0 to 4 map to None, EVEN, ODD, MARK and SPACE, and flow codes 0 to
						// 2 to none, soft and hard; other codes leave the PortConfiguration
						// default. SetPTZProtocolConfig applies the reverse mapping.
						switch (dVSoBJ.sysCom[0].CheckType)
						{
							case 0:
								com1.Check = CheckType.None;
								break;
							case 1:
								com1.Check = CheckType.EVEN;
								break;
							case 2:
								com1.Check = CheckType.ODD;
								break;
							case 3:
								com1.Check = CheckType.MARK;
								break;
							case 4:
								com1.Check = CheckType.SPACE;
								break;
						}

						switch (dVSoBJ.sysCom[0].Flowctrl)
						{
							case 0:
								com1.FlowCtrl = FlowControl.CtrlNone;
								break;
							case 1:
								com1.FlowCtrl = FlowControl.CtrlSoft;
								break;
							case 2:
								com1.FlowCtrl = FlowControl.CtrlHard;
								break;
						}
						com1.DataBit = dVSoBJ.sysCom[0].Databit;
						com1.StopBit = dVSoBJ.sysCom[0].Stopbit;
						// цифровой выход
						com2.ProtocolName = ToolsClass.ByteToStr(dVSoBJ.YunTaiInfo[1].Name);
						com2.Type = PortType.DO;
						com2.BaudRate = dVSoBJ.sysCom[1].Baudrate;
						com2.DataBit = dVSoBJ.sysCom[1].Databit;
						com2.StopBit = dVSoBJ.sysCom[1].Stopbit;
						switch (dVSoBJ.sysCom[1].CheckType)
						{
							case 0:
								com2.Check = CheckType.None;
								break;
							case 1:
								com2.Check = CheckType.EVEN;
								break;
							case 2:
								com2.Check = CheckType.ODD;
								break;
							case 3:
								com2.Check = CheckType.MARK;
								break;
							case 4:
								com2.Check = CheckType.SPACE;
								break;
						}
						switch (dVSoBJ.sysCom[1].Flowctrl)
						{
							case 0:
								com2.FlowCtrl = FlowControl.CtrlNone;
								break;
							case 1:
								com2.FlowCtrl = FlowControl.CtrlSoft;
								break;
							case 2:
								com2.FlowCtrl = FlowControl.CtrlHard;
								break;
						}
					}
				}
				else
				{
					// Older models: the whole DVS_Parameter is read for the channel with
					// HHNET_PARAMETER and mapped the same way as above.
					Object objRet = null;
					ret = ExecNetClient.HHNET_GetServerConfig(_hLogon, HHCMD_NET.HHNET_PARAMETER, conString.channel, out objRet);
					if (ret == HHERR_CODE.HHERR_NONE)
					{
						Peldatro.BSeries.CamSettings.DVS_Parameter dVSoBJ =
							(Peldatro.BSeries.CamSettings.DVS_Parameter)objRet;

						com1.ProtocolName = ToolsClass.ByteToStr(dVSoBJ.YunTaiInfo[0].Name);
						ptzCfg.DeviceAddress = dVSoBJ.sysVideo[conString.channel].YTAddr;

						if (ChannelNum > 1)
						{
							int[] ytAc = new int[ChannelNum];
							for (int chan = 0; chan < ChannelNum; chan++)
								ytAc[chan] = dVSoBJ.sysVideo[chan].YTAddr;
						}

						com1.BaudRate = dVSoBJ.sysCom[0].Baudrate;
						switch (dVSoBJ.sysCom[0].CheckType)
						{
							case 0:
								com1.Check = CheckType.None;
								break;
							case 1:
								com1.Check = CheckType.EVEN;
								break;
							case 2:
								com1.Check = CheckType.ODD;
								break;
							case 3:
								com1.Check = CheckType.MARK;
								break;
							case 4:
								com1.Check = CheckType.SPACE;
								break;
						}
						switch (dVSoBJ.sysCom[0].Flowctrl)
						{
							case 0:
								com1.FlowCtrl = FlowControl.CtrlNone;
								break;
							case 1:
								com1.FlowCtrl = FlowControl.CtrlSoft;
								break;
							case 2:
								com1.FlowCtrl = FlowControl.CtrlHard;
								break;
						}
						com1.Type = PortType.RS485; // Тип порта
						com1.DataBit = dVSoBJ.sysCom[0].Databit;
						com1.StopBit = dVSoBJ.sysCom[0].Stopbit;
						// цифровой выход
						com2.Type = PortType.DO;
						com2.ProtocolName = ToolsClass.ByteToStr(dVSoBJ.YunTaiInfo[1].Name);
						com2.BaudRate = dVSoBJ.sysCom[1].Baudrate;
						com2.DataBit = dVSoBJ.sysCom[1].Databit;
						com2.StopBit = dVSoBJ.sysCom[1].Stopbit;
						switch (dVSoBJ.sysCom[1].CheckType)
						{
							case 0:
								com2.Check = CheckType.None;
								break;
							case 1:
								com2.Check = CheckType.EVEN;
								break;
							case 2:
								com2.Check = CheckType.ODD;
								break;
							case 3:
								com2.Check = CheckType.MARK;
								break;
							case 4:
								com2.Check = CheckType.SPACE;
								break;
						}
						switch (dVSoBJ.sysCom[1].Flowctrl)
						{
							case 0:
								com2.FlowCtrl = FlowControl.CtrlNone;
								break;
							case 1:
								com2.FlowCtrl = FlowControl.CtrlSoft;
								break;
							case 2:
								com2.FlowCtrl = FlowControl.CtrlHard;
								break;
						}
					}
				}
				//----------------------------------------------------

				// Список разрешенных скоростных портов				
				com1.AllowBaudRate.AddRange(new int[] {300,600,1200,
                    2400,4800,9600,14400,19200,38400,56000,57600,115200,128000,256000});
				// Проверки четности
				com1.AllowCheck.AddRange(new CheckType[] { CheckType.None, 
                    CheckType.EVEN, CheckType.ODD, CheckType.MARK, CheckType.SPACE});
				// Биты данных
				com1.AllowDataBit.AddRange(new byte[] { 5, 6, 7, 8 });
				// Встроенный протокол управления
				ptzCfg.IsAllowFileProtocol = true;
				// The only protocol name offered is the one currently on port 0, alongside the
				// file-protocol option set just above.
				ptzCfg.AllowProtocolName.Add(com1.ProtocolName);
				// Управление потоком
				com1.AllowFlowControl.AddRange(new FlowControl[] { FlowControl.CtrlNone, FlowControl.CtrlSoft,
                    FlowControl.CtrlHard});

				// Стоповые биты
				com1.AllowStopBit.AddRange(new byte[] { 1, 2 });

				// COM2
				com2.AllowBaudRate.AddRange(new int[] {300,600,1200,
                    2400,4800,9600,14400,19200,38400,56000,57600,115200,128000,256000});
				// Проверки четности
				com2.AllowCheck.AddRange(new CheckType[] { CheckType.None, 
                    CheckType.EVEN, CheckType.ODD, CheckType.MARK, CheckType.SPACE});
				// Биты данных
				com2.AllowDataBit.AddRange(new byte[] { 5, 6, 7, 8 });
				// Управление потоком
				com2.AllowFlowControl.AddRange(new FlowControl[] { FlowControl.CtrlNone, FlowControl.CtrlSoft,
                    FlowControl.CtrlHard});

				// Стоповые биты
				com2.AllowStopBit.AddRange(new byte[] { 1, 2 });

				//----------------------------------------------------
				ptzCfg.PortConfigurationList.Add(com1);
				ptzCfg.PortConfigurationList.Add(com2);
				// The allowed-value lists are filled even after a failed read; ret then differs
				// from HHERR_NONE, and the method throws after finally instead of returning them.
				if (ret == VideoSource.HHERR_CODE.HHERR_NONE)
					return ptzCfg;
			}
			catch (ThreadAbortException ex)
			{
				#region режим остановки
				//при выходе из GetParameterValues (wr.GetResponse); Гасим исключение
				throw ex;
				#endregion
			}
			catch (Exception ex)
			{
				// Read errors become CameraParamsSetException, while the connection checks above
				// throw CameraParamsReceptionException, so callers must handle both.
				throw new Peldatro.Camera.CameraParamsSetException(conString, "PTZConfig", ex);
			}
			finally
			{
				if (isFlCon)
					Disconnect();
			}

			if (ret != VideoSource.HHERR_CODE.HHERR_NONE)
				throw new Peldatro.Camera.CameraParamsSetException(conString, "PTZConfig");

			return null;
		}
		
		/// <summary>
		/// Reads the camera's current parameters, writes the PTZ address of each channel, then
		/// rewrites serial ports 0 and 1 from info; fields that info does not map keep the camera's
		/// values. Each send runs only if every earlier one returned HHERR_NONE: other channels,
		/// the current channel, port 0, then port 1. Writes sent before a failure stay on the
		/// camera. After connecting, failures throw CameraParamsSetException, so a normal return is
		/// always HHERR_NONE. info must contain an RS485 entry.
		/// </summary>
		public override VideoSource.HHERR_CODE SetPTZProtocolConfig(PTZProtocolConfig info)
		{
			bool isFlCon = false;

			#region подключение
			if (status != VideoSource.ConStatus.CON_CONNECT)
			{
				if (Connect() != VideoSource.HHERR_CODE.HHERR_NONE)
					throw new Peldatro.Camera.CameraParamsReceptionException(conString, "PTZConfig", "");
				isFlCon = true;
			}
			if (_hLogon == IntPtr.Zero)
				throw new Peldatro.Camera.CameraParamsReceptionException(conString, "PTZConfig", "");

			#endregion

			HHERR_CODE ret = HHERR_CODE.HHERR_NONE;

			COM_CONFIG com_config1 = new COM_CONFIG();
			COM_CONFIG com_config2 = new COM_CONFIG();

			try
			{
				if (IsNewModel)
				{
					DVS_Parameter_New dVSoBJ = new DVS_Parameter_New();
					ret = ExecNetClient.HHNET_GetServerConfig_New<DVS_Parameter_New>(_hLogon, HHCMD_NET.HHNET_GET_SINGLE, out dVSoBJ);
					if (ret == HHERR_CODE.HHERR_NONE)
					{
						// (short) keeps the low 16 bits, e.g. 70000 becomes 4464; the old-model
						// path casts to byte, so there 300 becomes 44.
						dVSoBJ.sysVideo[conString.channel].YTAddr = (short)info.DeviceAddress;
						if (this.ChannelNum > 1)
						{
							for (int chan = 0; chan < this.ChannelNum && ret == HHERR_CODE.HHERR_NONE; chan++)
							{
								// With several channels this also overwrites the current channel
								// with DevicesAddresses[conString.channel], which must hold at
								// least ChannelNum entries. Convert.ToInt16 throws
								// OverflowException outside -32768..32767, unlike the cast above.
								dVSoBJ.sysVideo[chan].YTAddr = Convert.ToInt16(info.DevicesAddresses[chan]);
								// The current channel is skipped here and sent after the loop, so
								// it goes last and only if all the others succeeded.
								if (chan != (int)conString.channel)
									ret = ExecNetClient.HHNET_SetServerConfig(_hLogon, HHCMD_NET.HHNET_SET_VIDEO_NEW, dVSoBJ.sysVideo[chan], chan);
							}
						}
						if (ret == HHERR_CODE.HHERR_NONE)
							ret = ExecNetClient.HHNET_SetServerConfig(_hLogon, HHCMD_NET.HHNET_SET_VIDEO_NEW, dVSoBJ.sysVideo[conString.channel], (int)conString.channel);

						// Starting from the camera's current port structures keeps any fields that
						// info does not map.
						com_config1 = dVSoBJ.sysCom[0];
						com_config2 = dVSoBJ.sysCom[1];
					}
				}
				else
				{
					Object objRet = null;
					ret = ExecNetClient.HHNET_GetServerConfig(_hLogon, HHCMD_NET.HHNET_PARAMETER, conString.channel, out objRet);
					if (ret == HHERR_CODE.HHERR_NONE)
					{
						Peldatro.BSeries.CamSettings.DVS_Parameter dVSoBJ =
							(Peldatro.BSeries.CamSettings.DVS_Parameter)objRet;
						dVSoBJ.sysVideo[this.conString.channel].YTAddr = (byte)info.DeviceAddress;
						ret = ExecNetClient.HHNET_SetServerConfig(_hLogon, HHCMD_NET.HHNET_SET_VIDEO,
							dVSoBJ.sysVideo[this.conString.channel], (int)this.conString.channel);
						//----------
						com_config1 = dVSoBJ.sysCom[0];
						com_config2 = dVSoBJ.sysCom[1];
					}
				}

				PortConfiguration rs485Cfg = null;
				PortConfiguration diCfg = null;

				// If several entries share a type, the last one wins. A DO entry is optional;
				// without it, port 1 is sent back unchanged.
				foreach (PortConfiguration p in info.PortConfigurationList)
				{
					if (p.Type == PortType.RS485)
						rs485Cfg = p;
					if (p.Type == PortType.DO)
						diCfg = p;
				}
				// This check runs after the address writes, so a missing RS485 entry still leaves
				// those changes on the camera.
				if (rs485Cfg == null)
					throw new Peldatro.Camera.CameraParamsSetException(conString, "PTZConfig");

				if (ret == HHERR_CODE.HHERR_NONE)
				{
					com_config1.Baudrate = rs485Cfg.BaudRate;
					switch (rs485Cfg.Check)
					{
						case CheckType.None:
							com_config1.CheckType = 0;
							break;
						case CheckType.EVEN:
							com_config1.CheckType = 1;
							break;
						case CheckType.ODD:
							com_config1.CheckType = 2;
							break;
						case CheckType.MARK:
							com_config1.CheckType = 3;
							break;
						case CheckType.SPACE:
							com_config1.CheckType = 4;
							break;
					}

					switch (rs485Cfg.FlowCtrl)
					{
						case FlowControl.CtrlNone:
							com_config1.Flowctrl = 0;
							break;
						case FlowControl.CtrlSoft:
							com_config1.Flowctrl = 1;
							break;
						case FlowControl.CtrlHard:
							com_config1.Flowctrl = 2;
							break;
					}

					com_config1.Databit = rs485Cfg.DataBit;
					com_config1.Stopbit = rs485Cfg.StopBit;
					if (diCfg != null)
					{
						// Only speed, data bits, stop bits, parity and flow control are copied to
						// port 1.
						com_config2.Baudrate = diCfg.BaudRate;
						com_config2.Databit = diCfg.DataBit;
						com_config2.Stopbit = diCfg.StopBit;

						switch (diCfg.Check)
						{
							case CheckType.None:
								com_config2.CheckType = 0;
								break;
							case CheckType.EVEN:
								com_config2.CheckType = 1;
								break;
							case CheckType.ODD:
								com_config2.CheckType = 2;
								break;
							case CheckType.MARK:
								com_config2.CheckType = 3;
								break;
							case CheckType.SPACE:
								com_config2.CheckType = 4;
								break;
						}

						switch (diCfg.FlowCtrl)
						{
							case FlowControl.CtrlNone:
								com_config2.Flowctrl = 0;
								break;
							case FlowControl.CtrlSoft:
								com_config2.Flowctrl = 1;
								break;
							case FlowControl.CtrlHard:
								com_config2.Flowctrl = 2;
								break;
						}

					}

					// The last argument selects the port, 0 or 1; port 1 is sent only when port 0
					// was accepted.
					ret = ExecNetClient.HHNET_SetServerConfig(_hLogon, HHCMD_NET.HHNET_CFG_COM, com_config1, 0);
					if (ret == HHERR_CODE.HHERR_NONE)
						ret = ExecNetClient.HHNET_SetServerConfig(_hLogon, HHCMD_NET.HHNET_CFG_COM, com_config2, 1);
					if (ret == HHERR_CODE.HHERR_NONE && ret == HHERR_CODE.HHERR_NONE)
						return ret;

				}
			}
			catch (Exception ex)
			{
				// Exceptions already of this type, such as the missing RS485 entry, are rethrown
				// without another wrapper.
				if (ex is Peldatro.Camera.CameraParamsSetException)
					throw ex;
				throw new Peldatro.Camera.CameraParamsSetException(conString, "PTZConfig", ex);
			}
			finally
			{
				if (isFlCon)
					Disconnect();
			}

			if (ret != VideoSource.HHERR_CODE.HHERR_NONE)
				throw new Peldatro.Camera.CameraParamsSetException(conString, "PTZConfig");

			return ret;
		}
		
		/// <summary>
		/// Загрузка протокола файлом
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public override VideoSource.HHERR_CODE UploadPTZProtocol(string path)
		{
			#region подключение
			// Connect's result is not checked here; the _hLogon test below is the only guard. The
			// connection opened here is closed by B900Cam_FileUploadFinished, not by this method,
			// because the upload ends later.
			if (status != VideoSource.ConStatus.CON_CONNECT)
			{
				Connect();
				_connectedForUpload = true;
			}

			if (_hLogon == IntPtr.Zero)
				return HHERR_CODE.HHERR_LOGIN; // нет подключения
			#endregion

			// Shared with the completion handler, which clears it.
			_uploadPath = path;
			// Attached before the upload starts so that its completion is reported to the handler;
			// the handler detaches itself.
			this.FileUploadFinished += new FileUploadFinishedHandler(B900Cam_FileUploadFinished);
			// Returns before the upload finishes; completion is reported only through
			// FileUploadFinished.
			ExecNetClient.HHNET_Update(this.hLogon, UPDATE_TYPE.type_yunTai, path);

			return HHERR_CODE.HHERR_NONE;
		}

		/// <summary>
		/// обработчик завершения загрузки
		/// без этого метода не обойтись, так как выполнение основного кода в основном потоке приложения
		/// при выполнении основного потока UploadPTZProtocol уже выполнится в отдельном потоке сдк
		/// </summary>
		void B900Cam_FileUploadFinished(IAMCamera sender, string path, bool status)
		{
			// Closes the connection only if UploadPTZProtocol opened it, whatever the upload
			// status.
			if (_connectedForUpload)
				Disconnect();
			_connectedForUpload = false;

			_uploadPath = "";
			// A new delegate for the same method and target compares equal, so this removes the
			// handler attached in UploadPTZProtocol.
			this.FileUploadFinished -= new FileUploadFinishedHandler(B900Cam_FileUploadFinished);
		}

		#endregion

		#region Рекордер
		public override IAMRecorder GetRecorder()
		{
			// Each call creates a new Recorder bound to this camera.
			return new Recorder(this);
		}
		#endregion

		#region Обновление данных
		/// <summary>
		/// Copies only ActionOnPTZEvent, when it is not null, and MacAddress from newSettings. A
		/// null argument returns HHERR_LOGIN and changes nothing.
		/// </summary>
		public VideoSource.HHERR_CODE UpdateSettings(IAMCamera newSettings)
		{
			if (newSettings == null)
				return VideoSource.HHERR_CODE.HHERR_LOGIN;

			if (newSettings.ActionOnPTZEvent != null)
			{
				PTZAction ptzAction = newSettings.ActionOnPTZEvent;

				if (ptzAction != null)
				{
					this.ActionOnPTZEvent = ptzAction;
				}
			}

			MacAddress = newSettings.MacAddress;

			return VideoSource.HHERR_CODE.HHERR_NONE;
		}
		#endregion
		#endregion


		#region обработчики событий


		/// <summary>
		/// Acts only when isSensorAlarmSwitch is true, an ActionOnPTZEvent exists and _sensorAlarm
		/// is set. A PrestPos action breaks any running tour and moves to preset GoToIfAlarmNum
		/// through ptzCtrl, if ptzCtrl exists. Any other type stops the current tour and starts
		/// tour GoToIfAlarmNum through ptzController, unless TourStarted already equals that
		/// number, so a repeated alarm does not restart the same tour. Errors are rethrown as
		/// AlarmPTZExecutingException.
		/// </summary>
		void PTZAlarmEvent(Boolean isMotionAlarmSwitch, Boolean  isSensorAlarmSwitch)
		{
			if (!isSensorAlarmSwitch)			
				return;

			try
			{
				if (this.ActionOnPTZEvent != null && this._sensorAlarm)
				{
					if (this.ActionOnPTZEvent.GoToIfAlarmType == PresetTour.PrestPos)
					{
						if (this.ptzCtrl != null)
						{
							this.BreakTour();
							this.ptzCtrl.GoToPreset(this.ActionOnPTZEvent.GoToIfAlarmNum);
						}
					}
					else
					{
						if (TourStarted != ActionOnPTZEvent.GoToIfAlarmNum)
						{
							this.StopTour();
							ptzController.StartTour(this, this.ActionOnPTZEvent.GoToIfAlarmNum);
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Peldatro.Camera.AlarmPTZExecutingException(_conString, ex);
			}
		}
		#endregion
	}
	#endregion class B900Cam
}
