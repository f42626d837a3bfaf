/*
 * Reads and writes camera settings through the device network SDK: the media-server (RTSP) block,
 * user accounts, system parameters and audio settings, plus firmware and viewer versions taken
 * from HTTP pages. Each instance method follows one pattern: if the connection is not open it
 * calls Connect and remembers that it did, checks the logon handle, makes one or more
 * HHNET_GetServerConfig/HHNET_SetServerConfig calls, and in a finally block calls Disconnect only
 * when it opened the link itself, so a caller's open session is left as found. Results are cached
 * in _curSysOptions, _curUserOptions and _curAudioOptions. SetAudioOptions builds on the
 * AUDIO_CONFIG stored by GetAudioConfig, so the read should come before the write. New models
 * (IsNewModel) use the extended config commands and structures, while older ones use the DVSPARAM
 * command.
 */
using Peldatro;
using System;
using System.Net;
using System.Threading;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

using Peldatro.Camera;
using VideoSource;
using Peldatro.BSeries.CamSettings;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.WebSourceView;
namespace b900Cam
{

	public partial class B900Cam : BSeriesBaseCamera
	{
		/// <summary>
		/// Returns the media-server settings for the current channel on new-model devices and null
		/// on other devices. A failed Connect, a zero logon handle, an SDK exception or three
		/// failed reads all end in CameraParamsReceptionException, and the last case carries the
		/// final HHERR_CODE in its message.
		/// </summary>
		public RTSPConfig GetRTSPConfig()
		{
			if (this.IsNewModel)
			{
				bool wasConnect = false;
				if (this.status != VideoSource.ConStatus.CON_OPEN)
				{
					var ret = this.Connect();
					if (ret != VideoSource.HHERR_CODE.HHERR_NOERROR)
					{
						throw new CameraParamsReceptionException(this.conString, "RTSPConfig", "");
					}
					wasConnect = true;
				}
				if (this._hLogon == IntPtr.Zero)
				{
					throw new CameraParamsReceptionException(this.conString, "RTSPConfig", "");
				}
				VideoSource.HHERR_CODE ret1 = VideoSource.HHERR_CODE.HHERR_NOERROR;
				int retryCount = 0;
				try
				{
					object outValue = new object();

					// Up to three attempts; the loop stops at the first HHERR_NOERROR, so ret1
					// holds either success or the error from the third try.
					for (retryCount = 0; retryCount < 3; ++retryCount)
					{
						ret1 = ExecNetClient.HHNET_GetServerConfig(this._hLogon, HHCMD_NET.HHNET_GET_SYS_MEDIA_SERVER_CONFIG, this.conString.channel, out outValue);
						if (ret1 == VideoSource.HHERR_CODE.HHERR_NOERROR)
						{
							break;
						}
					}
					if (ret1 == VideoSource.HHERR_CODE.HHERR_NOERROR)
					{
						// The boxed result is cast to EXTINFO_CONFIG_NEW; any other type throws
						// InvalidCastException, which the general catch below wraps.
						return new RTSPConfig(((EXTINFO_CONFIG_NEW)outValue).mediaServer);
					}
				}
				catch (ThreadAbortException taex)
				{
					// A thread abort is rethrown on its own so that it is not wrapped as a
					// parameter error.
					throw taex;
				}
				catch (Exception ex)
				{
					throw new CameraParamsReceptionException(this.conString, "RTSPConfig", ex, "");
				}
				finally
				{
					// Disconnects only if this call opened the link, leaving an already open
					// session to its owner.
					if (wasConnect)
					{
						this.Disconnect();
					}
				}
				// Reached only when all three tries failed without an exception, because success
				// returns inside the try.
				throw new CameraParamsReceptionException(this.conString, "RTSPConfig HHERR_CODE=" + ret1.ToString(), "");
			}
			return null;
		}

		/// <summary>
		/// Requires Administrator level and otherwise throws PermissionRestrictionException before
		/// any connection is made. On new models it reads the current media-server block (up to
		/// three tries) and writes the object it received back with
		/// HHNET_SET_SYS_MEDIA_SERVER_CONFIG (up to three tries). On other models it returns
		/// HHERR_NOFUNC without contacting the device.
		/// </summary>
		public VideoSource.HHERR_CODE SetRTSPConfig(RTSPConfig conf)
		{
			if (this.IsNewModel)
			{
				if (this.securityLevel != UserSecurityLevelType.Administrator)
				{
					throw new PermissionRestrictionException(this._conString);
				}

				bool wasConnect = false;
				if (this.status != VideoSource.ConStatus.CON_OPEN)
				{
					var ret = this.Connect();
					if (ret != VideoSource.HHERR_CODE.HHERR_NOERROR)
					{
						throw new CameraParamsSetException(this.conString, "RTSPConfig");
					}
					wasConnect = true;
				}
				if (this._hLogon == IntPtr.Zero)
				{
					throw new CameraParamsSetException(this.conString, "RTSPConfig");
				}
				VideoSource.HHERR_CODE ret1 = VideoSource.HHERR_CODE.HHERR_NOERROR;
				int retryCount = 0;
				try
				{
					object outValue = new object();

					for (retryCount = 0; retryCount < 3; ++retryCount)
					{
						ret1 = ExecNetClient.HHNET_GetServerConfig(this._hLogon, HHCMD_NET.HHNET_GET_SYS_MEDIA_SERVER_CONFIG, this.conString.channel, out outValue);
						if (ret1 == VideoSource.HHERR_CODE.HHERR_NOERROR)
						{
							break;
						}
					}
					if (ret1 == VideoSource.HHERR_CODE.HHERR_NOERROR)
					{
						retryCount = 0;
						for (retryCount = 0; retryCount < 3; ++retryCount)
						{
							ret1 = ExecNetClient.HHNET_SetServerConfig(this.hLogon, HHCMD_NET.HHNET_SET_SYS_MEDIA_SERVER_CONFIG, outValue, 0);
							if (ret1 == VideoSource.HHERR_CODE.HHERR_NOERROR)
							{
								break;
							}
						}
						if (ret1 != VideoSource.HHERR_CODE.HHERR_NOERROR)
						{
							// This throw sits inside the try, so the general catch below wraps it
							// again; callers receive a CameraParamsSetException whose inner
							// exception holds the code.
							throw new CameraParamsSetException(this.conString, "RTSPConfig HHERR_CODE=" + ret1.ToString());
						}
					}
				}
				catch (Exception exc)
				{
					throw new CameraParamsSetException(this.conString, "RTSPConfig", exc);
				}
				finally
				{
					if (wasConnect)
					{
						this.Disconnect();
					}
				}
				// Reached when the reads failed without an exception; the successful path returns
				// HHERR_NOERROR.
				if (ret1 != VideoSource.HHERR_CODE.HHERR_NOERROR)
				{
					throw new CameraParamsSetException(this.conString, "RTSPConfig");
				}
				return ret1;
			}
			return VideoSource.HHERR_CODE.HHERR_NOFUNC;
		}

		/// <summary>
		/// Reads user slots 0, 1 and 2 with HHNET_GET_SYS_USER_CONFIG and decodes each name and
		/// password with ToolsClass.ByteToStr. Returns null if the logon handle is zero or any slot
		/// read fails, leaving _curUserOptions unchanged. On success the three-entry list is cached
		/// and returned.
		/// </summary>
		public override List<IAMUserOptions> GetUserConfig()
		{
			bool wasConnect = false;
			try
			{
				List<IAMUserOptions> uOpt = new List<IAMUserOptions>();
				if (this.status != VideoSource.ConStatus.CON_OPEN)
				{
					this.Connect();
					wasConnect = true;
				}
				if (this._hLogon == IntPtr.Zero)
				{
					return null;
				}
				uint i = 0;
                object outValue;
                VideoSource.HHERR_CODE ret;
                USER_CONFIG mUserConfig;
                UserOptions mUOpt;
                // The slot index i is passed in the SDK's channel argument, so it selects a user
                // entry and not a video channel.
                for (i = 0; i < 3; i++)
				{
					
					outValue = null;
					ret = ExecNetClient.HHNET_GetServerConfig(this._hLogon, HHCMD_NET.HHNET_GET_SYS_USER_CONFIG, i, out outValue);
					if (ret != VideoSource.HHERR_CODE.HHERR_NOERROR)
					{
						return null;
					}
					mUserConfig = (USER_CONFIG)outValue;
					mUOpt = new UserOptions();
					mUOpt.level = mUserConfig.Level;
					mUOpt.username = ToolsClass.ByteToStr(mUserConfig.Name);
					mUOpt.password = ToolsClass.ByteToStr(mUserConfig.Password);
					uOpt.Add(mUOpt);
				}
				this._curUserOptions = uOpt;
				return uOpt;
			}
			finally
			{
				if (wasConnect)
				{
					this.Disconnect();
				}
			}
		}

		/// <summary>
		/// Packs the given users into a five-entry USER_CONFIG array and then sends all five
		/// entries to slots 0 to 4. Entries past uOpt.Count stay default structures and are still
		/// sent. The value returned is the code from the slot 4 call.
		/// </summary>
		public override VideoSource.HHERR_CODE SetUserConfig(List<IAMUserOptions> uOpt)
		{
			bool wasConnect = false;
			var users = new USER_CONFIG[5];
			VideoSource.HHERR_CODE ret = VideoSource.HHERR_CODE.HHERR_NOERROR;
			try
			{
				if (this.status != VideoSource.ConStatus.CON_OPEN)
				{
					this.Connect();
					wasConnect = true;
				}
				if (this._hLogon == IntPtr.Zero)
				{
					return VideoSource.HHERR_CODE.HHERR_FAILURE;
				}
				for (int i = 0; i < uOpt.Count; ++i)
				{
					users[i].Level = uOpt[i].level;
					// Fixed 17-byte field. Shorter names leave trailing zero bytes, and an encoded
					// name longer than 17 bytes makes Array.Copy throw.
					users[i].Name = new byte[17];
					byte[] strBytes = ToolsClass.StrToByte(uOpt[i].username);
					Array.Copy(strBytes, users[i].Name, strBytes.Length);
					users[i].Password = new byte[17];
					strBytes = ToolsClass.StrToByte(uOpt[i].password);
					Array.Copy(strBytes, users[i].Password, strBytes.Length);
				}
				for (int i = 0; i < users.Length; ++i)
				{
					// The loop index also serves as the slot number for each entry.
					ret = ExecNetClient.HHNET_SetServerConfig(this.hLogon, HHCMD_NET.HHNET_SET_SYS_USER_CONFIG, users[i], i);
				}
				return ret;
			}
			finally
			{
				if (wasConnect)
                {
                    this.Disconnect();
                }
            }
        }

		/// <summary>
		/// Writes one account into slot 0 with the same 17-byte name and password layout as the
		/// list overload. Returns HHERR_FAILURE without sending anything if there is no logon
		/// handle.
		/// </summary>
		public override VideoSource.HHERR_CODE SetUserConfig(IAMUserOptions uOpt)
		{
			bool wasConnect = false;
			var user = new USER_CONFIG();
			VideoSource.HHERR_CODE ret = VideoSource.HHERR_CODE.HHERR_FAILURE;
			try
			{
				if (this.status != VideoSource.ConStatus.CON_OPEN)
				{
					this.Connect();
					wasConnect = true;
				}
				if (this._hLogon == IntPtr.Zero)
				{
					return ret;
				}
				user.Level = uOpt.level;
				user.Name = new byte[17];
				byte[] strBytes = ToolsClass.StrToByte(uOpt.username);
				Array.Copy(strBytes, user.Name, strBytes.Length);
				user.Password = new byte[17];
				strBytes = ToolsClass.StrToByte(uOpt.password);
				Array.Copy(strBytes, user.Password, strBytes.Length);
				ret = ExecNetClient.HHNET_SetServerConfig(this.hLogon, HHCMD_NET.HHNET_SET_SYS_USER_CONFIG, user, 0);
				return ret;
			}
			finally
			{
				if (wasConnect)
				{
                    this.Disconnect();
                }
            }
        }

		/// <summary>
		/// Once _curSysOptions is filled, later calls return it without contacting the device. New
		/// models read DVS_Parameter_New with HHCMD_GET_CONFIG_NEW and may replace the version with
		/// one read over HTTP; older models use HHNET_GET_SYS_DVSPARAM. As side effects it sets
		/// FirmwareVersion and MacAddress, and on the HTTP path also WebServerVersion and
		/// ActivexVersion.
		/// </summary>
		public override VideoSource.IAMSysOptions GetSysConfig()
		{
			if (this._curSysOptions != null)
			{
				return this._curSysOptions;
			}
			bool wasConnect = false;
			if (this.status != VideoSource.ConStatus.CON_OPEN)
			{
				var ret1 = this.Connect();
				if (ret1 != VideoSource.HHERR_CODE.HHERR_NOERROR)
				{
					throw new CameraParamsReceptionException(this.conString, "SysConfig", "");
				}
				wasConnect = true;
			}
			if (this._hLogon == IntPtr.Zero)
			{
				throw new CameraParamsReceptionException(this.conString, "SysConfig", "");
			}
			VideoSource.HHERR_CODE ret = VideoSource.HHERR_CODE.HHERR_NOERROR;
			try
			{
				IAMSysOptions options = new SysOptions();
				if (this.IsNewModel)
				{
					DVS_Parameter_New param_new = new DVS_Parameter_New();
					ret = ExecNetClient.HHNET_GetServerConfig_New<DVS_Parameter_New>(this._hLogon, HHCMD_NET.HHCMD_GET_CONFIG_NEW, out param_new);
					if (ret == VideoSource.HHERR_CODE.HHERR_NOERROR)
					{
						// The device name is a fixed byte buffer, so zero padding is stripped
						// after ASCII decoding.
						options.SysName = System.Text.Encoding.ASCII.GetString(param_new.sysName).Replace("\0", "");
						options.SysID = Convert.ToUInt32(param_new.sysID);
						options.SysInputNum = param_new.sysInputNum;
						options.SysLanguage = param_new.sysLanguage;
						options.SysStandart = (VideoSource.TVSystem)Convert.ToByte(param_new.sysStandard);
						options.SysType = param_new.sysType;
						UInt32 tmpVer = Convert.ToUInt32(param_new.sysVer);

						options.SysVer = ((tmpVer & 0xf000) >> 12).ToString() + "." 
							+ ((tmpVer & 0x0f00) >> 8).ToString() + "."
							+ ((tmpVer & 0x00f0) >> 4).ToString() + "." + (tmpVer & 0x000f).ToString();
						this.MacAddress = param_new.sysNet.RT8139MAC;
                        // Only device types at or above 0x2002, or the serial-number type, ask the
                        // web interface for firmware; other types build FirmwareVersion from the
                        // decoded word.
                        if ((int)this.ChineseDeviceType >= 0x2002 || this.ChineseDeviceType == VideoSource.DVS_MACHINE_TYPE.DVS_MACHINE_SERIAL_NUMBER)
                        {
                            try
                            {
                                b900FirmwareVersion kernelVersion;
                                b900FirmwareVersion webVersion;
                                B900Cam.GetFirmwareVersionByWeb(this.conString, out kernelVersion, out webVersion);

                                b900FirmwareVersion activexVersion;
                                // The viewer version is fetched only when the process command line
                                // contains -select_ocx_version (case-insensitive); otherwise
                                // ActivexVersion becomes null.
                                activexVersion = Environment.CommandLine.ToLower().Contains("-select_ocx_version") ? GetActivexVersion(this.conString) : null;
                                this.FirmwareVersion = kernelVersion;
                                this.WebServerVersion = webVersion;
                                this.ActivexVersion = activexVersion;
                                // The HTTP kernel version replaces the SDK-decoded SysVer in the
                                // returned options.
                                options.SysVer = this.FirmwareVersion.String;
                            }
                            catch (Exception ex)
                            {
                                // An HTTP failure is published but not thrown, and FirmwareVersion
                                // falls back to the SDK-decoded string, so GetSysConfig still
                                // succeeds.
                                ExceptionManager.Publish(new GetFirmwareHttpException(this.conString, ex));
                                this.FirmwareVersion = new b900FirmwareVersion(options.SysVer);
                            }
                        }
                        else
                        {
                            this.FirmwareVersion = new b900FirmwareVersion(options.SysVer);
                        }
                    }
				}
				else
				{
					object outValue = null;
					ret = ExecNetClient.HHNET_GetServerConfig(this._hLogon, HHCMD_NET.HHNET_GET_SYS_DVSPARAM, this.conString.channel, out outValue);
					if (ret == VideoSource.HHERR_CODE.HHERR_NOERROR)
					{
						DVS_Parameter param = (DVS_Parameter)outValue;
						options.SysName = System.Text.Encoding.ASCII.GetString(param.sysName).Replace("\0", "");
						options.SysID = param.sysID;
						options.SysInputNum = param.sysInputNum;
						options.SysLanguage = param.sysLanguage;
						options.SysStandart = (VideoSource.TVSystem)param.sysStandard;
						options.SysType = param.sysType;
						UInt32 tmpVer = Convert.ToUInt32(param.sysVer);

						options.SysVer = ((tmpVer & 0xf000) >> 12).ToString() + "." 
							+ ((tmpVer & 0x0f00) >> 8).ToString() + "."
							+ ((tmpVer & 0x00f0) >> 4).ToString() + "." + (tmpVer & 0x000f).ToString();
						// Only the old-model path fills SysVideoFormat.
						options.SysVideoFormat = param.sysVideoFormat;
						this.FirmwareVersion = new b900FirmwareVersion(options.SysVer);
						this.MacAddress = param.sysNet.RT8139MAC;
					}
				}
				if (ret == VideoSource.HHERR_CODE.HHERR_NOERROR)
				{
					this._curSysOptions = options;
					return options;
				}
				// Thrown inside the try, so the general catch wraps it in
				// CameraParamsReceptionException.
				throw new SDKFunctionCallException("HHNET_GetServerConfig()", this._conString.ip, ret.ToString());
			}
			catch (ThreadAbortException taex)
			{
				throw taex;
			}
			catch (Exception ex)
			{
				throw new CameraParamsReceptionException(this.conString, "SysConfig", ex, "");
			}
			finally
			{
				if (wasConnect)
				{
					this.Disconnect();
				}
			}
		}

		/// <summary>
		/// For channel numbers above 1, the HTTP read is serialised through the shared static
		/// firmwareByWebLockObject; channel 0 or 1 runs without the lock. The Monitor.Enter
		/// overload with ref gotLock lets the finally release the lock only if it was actually
		/// taken.
		/// </summary>
		public static void GetFirmwareVersionByWeb(ConString connectionString, out b900FirmwareVersion kernelVersion, out b900FirmwareVersion webVersion)
		{
			if (connectionString.channel > 1U)
			{
				object lockObject = null;
				bool gotLock = false;
				try
				{
					Monitor.Enter((lockObject = B900Cam.firmwareByWebLockObject), ref gotLock);
					B900Cam.GetFirmwareVersionByWebOld(connectionString, out kernelVersion, out webVersion);
				}
				finally
				{
					if (gotLock)
					{
						Monitor.Exit(lockObject);
					}
				}
				return;
			}
			B900Cam.GetFirmwareVersionByWebOld(connectionString, out kernelVersion, out webVersion);
		}

		/// <summary>
		/// Downloads sysinfo.asp and takes the kernel version as the text between the
		/// sys_ver.value=' marker and the next single quote. Which marker locates the web version
		/// depends on the kernel version: the listed series use a regex over the page, and all
		/// others use the page_ver marker. Any exception is rethrown as GetFirmwareHttpException.
		/// </summary>
		public static void GetFirmwareVersionByWebOld(ConString conString, out b900FirmwareVersion kernelVersion, out b900FirmwareVersion webVersion)
		{
			kernelVersion = null;
			webVersion = null;
			try
			{
				HttpWebRequest request = HttpSource.GetWebRequest(string.Format("http://{0}/sysinfo.asp", conString.HttpHost), conString, true);
				request.Timeout = ((conString.ip.StartsWith("192.168.") || conString.ip.StartsWith("172.16.")) ? 2000 : 15000);
				request.Credentials = new NetworkCredential(conString.login, conString.password);
				var result = (HttpWebResponse)request.GetResponse();
				string info;
				using (StreamReader reader = new StreamReader(result.GetResponseStream()))
				{
					info = reader.ReadToEnd();
				}
				{
					string tinyFirmware = "document.outcfg_frm.sys_ver.value='";
					// IndexOf returns the start of the marker, so adding the marker length points
					// at the first character of the value.
					int pos = info.IndexOf(tinyFirmware) + tinyFirmware.Length;
					kernelVersion = new b900FirmwareVersion(info.Substring(pos, info.IndexOf("'", pos) - pos));
					if (CheckB1710SeriesByFirmware(kernelVersion)
                          || kernelVersion.IsMatch(B1018FirmwareVersion, RegexOptions.IgnoreCase)
                          || kernelVersion.IsMatch(B2710FirmwareVersion, RegexOptions.IgnoreCase)
                          || kernelVersion.IsMatch(B2720FirmwareVersion, RegexOptions.IgnoreCase)
                          || kernelVersion.IsMatch(B2250FirmwareVersion, RegexOptions.IgnoreCase)
                          || kernelVersion.IsMatch(B553FirmwareVersion, RegexOptions.IgnoreCase))
					{
						// CRLF pairs are removed so the pattern can match across the original
						// lines. The matched fragment then becomes the text searched for value=".
						var wRegexMatch = info.Replace("\r\n", "").Match(@"WEB.+value=""\d.+"" />", RegexOptions.None);
						tinyFirmware = "value=\"";
						if (wRegexMatch.Success)
						{
							info = wRegexMatch.Value;
						}
						else
						{
							// A null marker skips the web version, and webVersion stays null.
							tinyFirmware = null;
						}
					}
					else
					{
						tinyFirmware = "$s(\"page_ver\").value=\"";
					}
					if (tinyFirmware != null)
					{
						pos = info.IndexOf(tinyFirmware) + tinyFirmware.Length;
						webVersion = new b900FirmwareVersion(info.Substring(pos, info.IndexOf("\"", pos) - pos));
					}
				}
			}
			catch (Exception ex)
			{
				throw new GetFirmwareHttpException(conString, ex);
			}
		}

		/// <summary>
		/// Writes the name, ID, input count, language, TV standard, type and video format with
		/// HHNET_SET_SYS_DVSPARAM and returns the SDK code as is. The name is cut to 32 characters
		/// in sOpt itself, and DeviceName is updated to the cut value before the send, so it
		/// changes even if the send fails.
		/// </summary>
		public override VideoSource.HHERR_CODE SetSysConfig(VideoSource.IAMSysOptions sOpt)
		{
			bool wasConnect = false;
			if (this.status != VideoSource.ConStatus.CON_OPEN)
			{
				var ret1 = this.Connect();
				if (ret1 != VideoSource.HHERR_CODE.HHERR_NOERROR)
				{
					throw new CameraParamsSetException(this.conString, "SysConfig");
				}
				wasConnect = true;
			}
			if (this._hLogon == IntPtr.Zero)
			{
				throw new CameraParamsSetException(this.conString, "SysConfig");
			}
			DVS_CONFIG dVS = new DVS_CONFIG();
			try
			{
				if (sOpt.SysName.Length > 32)
				{
					sOpt.SysName = sOpt.SysName.Substring(0, 32);
				}
				if (this.DeviceName != sOpt.SysName)
				{
					this.DeviceName = sOpt.SysName;
				}
				// 33 bytes hold up to 32 encoded bytes plus a trailing zero. If the encoded name
				// is longer than 33 bytes, Array.Copy throws and the catch turns this into
				// CameraParamsSetException.
				dVS.sysName = new byte[33];
				var strBytes = ToolsClass.StrToByte(sOpt.SysName);
				Array.Copy(strBytes, dVS.sysName, strBytes.Length);
				dVS.sysID = sOpt.SysID;
				dVS.sysInputNum = sOpt.SysInputNum;
				dVS.sysLanguage = sOpt.SysLanguage;
				dVS.sysStandard = (byte)sOpt.SysStandart;
				dVS.sysType = sOpt.SysType;
				dVS.sysVideoFormat = sOpt.SysVideoFormat;
				return ExecNetClient.HHNET_SetServerConfig(this.hLogon, HHCMD_NET.HHNET_SET_SYS_DVSPARAM, dVS, 0);
			}
			catch (Exception ex)
			{
				throw new CameraParamsSetException(this.conString, "SysConfig", ex);
			}
			finally
			{
				if (wasConnect)
				{
                    this.Disconnect();
                }
            }
        }

		/// <summary>
		/// Downloads xdview.exe and scans it line by line for the text XDViewV. The characters from
		/// there up to the next backslash are parsed as a version, and the first one that parses is
		/// returned. Network or parse errors are published and give null, as does reaching the end
		/// without a match.
		/// </summary>
		public static b900FirmwareVersion GetActivexVersion(ConString connectionString)
		{
			try
			{
				WebRequest request = WebRequest.Create(string.Format("http://{0}/xdview.exe", connectionString.Host));
				request.Credentials = new NetworkCredential(connectionString.login, connectionString.password);
				request.Timeout = 10000;
				using (StreamReader sr = new StreamReader(request.GetResponse().GetResponseStream()))
				{
					while (true)
					{
						string verString = sr.ReadLine();
						if (verString.IsNull())
						{
							break;
						}
						if (verString.Contains("XDViewV"))
						{
							int sPos = verString.IndexOf("XDViewV") + ("XDViewV").Length;
							// If no backslash follows, length is negative and Substring throws;
							// the catch then publishes the error and the method returns null.
							int length = verString.IndexOf("\\", sPos) - sPos;
							verString = verString.Substring(sPos, length);
							b900FirmwareVersion version = new b900FirmwareVersion(verString);
							if (version.IsParseSuccess)
							{
								return version;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.Publish(ex);
			}
			return null;
		}

		/// <summary>
		/// Has three read paths. New models other than B1018 take the channel's AUDIO_CONFIG from
		/// DVS_Parameter_New.sysAudio, B1018 reads HHNET_GET_SYS_AUDIOCFG directly, and older
		/// models take it from DVS_Parameter.sysAudio. Only the first path copies SampleBitrate
		/// into SamplingFreq and maps every type other than 1 and 7 to PCMU; the other paths map 3
		/// to PCMU and anything else to Unknown.
		/// </summary>
		public VideoSource.IAMAudioOptions GetAudioConfig()
		{
			bool wasConnect = false;
			if (this.status != VideoSource.ConStatus.CON_OPEN)
			{
				var ret1 = this.Connect();
				if (ret1 != VideoSource.HHERR_CODE.HHERR_NOERROR)
				{
					throw new CameraParamsReceptionException(this.conString, "AudioConfig", "");
				}
				wasConnect = true;
			}
			if (this._hLogon == IntPtr.Zero)
			{
				throw new CameraParamsReceptionException(this.conString, "AudioConfig", "");
			}
            VideoSource.HHERR_CODE ret = VideoSource.HHERR_CODE.HHERR_NOERROR;
			try
			{
				IAMAudioOptions options = new AudioOptions();
                AUDIO_CONFIG audioConfig = default(AUDIO_CONFIG);
                if (this.IsNewModel && !this.IsB1018)
                {
                    DVS_Parameter_New param = default(DVS_Parameter_New);
                    ret = ExecNetClient.HHNET_GetServerConfig_New<DVS_Parameter_New>(this._hLogon, HHCMD_NET.HHCMD_GET_CONFIG_NEW, out param);
                    if (ret == VideoSource.HHERR_CODE.HHERR_NOERROR)
                    {
                        // The channel number indexes sysAudio directly; an index past the array's
                        // end throws, and the general catch reports it as a reception error.
                        audioConfig = param.sysAudio[this.conString.channel];
                        options.SamplingFreq = audioConfig.SampleBitrate;
                        if (audioConfig.Type == 1)
                        {
                            options.AudioFormat = VideoSource.StreamFormat.G726;
                        }
                        else if (audioConfig.Type == 7)
                        {
                            options.AudioFormat = VideoSource.StreamFormat.PCMA;
                        }
                        else
                        {
                            options.AudioFormat = VideoSource.StreamFormat.PCMU;
                        }
                    }
                }
                else if (this.IsB1018)
                {
                    ret = ExecNetClient.HHNET_GetServerConfig_New<AUDIO_CONFIG>(this._hLogon, HHCMD_NET.HHNET_GET_SYS_AUDIOCFG, this.conString.channel, out audioConfig);
                    if (ret == VideoSource.HHERR_CODE.HHERR_NOERROR)
                    {
                        if (audioConfig.Type == 1)
                        {
                            options.AudioFormat = VideoSource.StreamFormat.G726;
                        }
                        else if (audioConfig.Type == 7)
                        {
                            options.AudioFormat = VideoSource.StreamFormat.PCMA;
                        }
                        else if (audioConfig.Type == 3)
                        {
                            options.AudioFormat = VideoSource.StreamFormat.PCMU;
                        }
                        else
                        {
                            options.AudioFormat = VideoSource.StreamFormat.Unknown;
                        }
                    }
                }
                else
                {
                    object outValue = null;
                    ret = ExecNetClient.HHNET_GetServerConfig(this._hLogon, HHCMD_NET.HHNET_GET_SYS_DVSPARAM, this.conString.channel, out outValue);
                    if (ret == VideoSource.HHERR_CODE.HHERR_NOERROR)
                    {
                        DVS_Parameter param = (DVS_Parameter)outValue;
                        audioConfig = param.sysAudio[this.conString.channel];
                        if (audioConfig.Type == 1)
                        {
                            options.AudioFormat = VideoSource.StreamFormat.G726;
                        }
                        else if (audioConfig.Type == 7)
                        {
                            options.AudioFormat = VideoSource.StreamFormat.PCMA;
                        }
                        else if (audioConfig.Type == 3)
                        {
                            options.AudioFormat = VideoSource.StreamFormat.PCMU;
                        }
                        else
                        {
                            options.AudioFormat = VideoSource.StreamFormat.Unknown;
                        }
                    }
                }
				if (ret == VideoSource.HHERR_CODE.HHERR_NOERROR)
				{
					// The raw structure is cached because SetAudioOptions copies it and changes
					// only some fields, so this read should come before the setter.
					this._curAudioOptions = audioConfig;
					// Bit 0 of OpenMicOrLineResver is the on flag and bit 1 selects the source:
					// 0x03 gives AudioOn true with MIC, and 0x01 gives true with LINEIN.
					BitArray bArr = new BitArray(new byte[] { audioConfig.OpenMicOrLineResver });
					options.AudioOn = bArr[0];
					if (bArr[1])
					{
						options.Source = VideoSource.AudioSource.MIC;
					}
					else
					{
						options.Source = VideoSource.AudioSource.LINEIN;
					}
					return options;
				}
			}
			catch (ThreadAbortException taex)
			{
				throw taex;
			}
			catch (Exception ex)
			{
				throw new CameraParamsReceptionException(this.conString, "AudioConfig", ex, "");
			}
			finally
			{
				if (wasConnect)
				{
					this.Disconnect();
				}
			}
			// Reached only with an SDK error code, because success returns inside the try.
			if (ret != VideoSource.HHERR_CODE.HHERR_NOERROR)
			{
				throw new CameraParamsReceptionException(this.conString, "AudioConfig", new SDKFunctionCallException("GetServerConfig", this.conString.ip, ret.ToString()), "");
			}
			return null;
		}

		/// <summary>
		/// Starts from the AUDIO_CONFIG cached by GetAudioConfig, changes the on flag, source bit,
		/// sample rate and codec type, keeps Bitrate from the cache, and sends the result for the
		/// current channel with HHNET_SET_SYS_AUDIOCFG. A non-success SDK code is thrown as
		/// SDKFunctionCallException after the connection is released.
		/// </summary>
		public VideoSource.HHERR_CODE SetAudioOptions(VideoSource.IAMAudioOptions aOpt)
		{
			bool wasConnect = false;
			if (this.status != VideoSource.ConStatus.CON_OPEN)
			{
				var ret1 = this.Connect();
				if (ret1 != VideoSource.HHERR_CODE.HHERR_NOERROR)
				{
					throw new CameraParamsSetException(this.conString, "AudioConfig");
				}
				wasConnect = true;
			}
			if (this._hLogon == IntPtr.Zero)
			{
				throw new CameraParamsSetException(this.conString, "AudioConfig");
			}
            VideoSource.HHERR_CODE ret = VideoSource.HHERR_CODE.HHERR_NOERROR;
			AUDIO_CONFIG audio_CONFIG = this._curAudioOptions;
			try
			{
				var bVector = new BitVector32(audio_CONFIG.OpenMicOrLineResver);
				// CreateMask() yields 1 and CreateMask(1) yields 2, matching the bits 0 and 1 that
				// GetAudioConfig reads.
				var mask1 = BitVector32.CreateMask();
				var mask2 = BitVector32.CreateMask(mask1);
				bVector[mask1] = aOpt.AudioOn;
				if (aOpt.Source == VideoSource.AudioSource.LINEIN)
				{
					bVector[mask2] = false;
				}
				else
				{
					bVector[mask2] = true;
				}
				audio_CONFIG.SampleBitrate = aOpt.SamplingFreq;
				// The codec codes mirror the reader: PCMU is 3, PCMA is 7 and G726 is 1; any other
				// format is sent as 0.
				if (aOpt.AudioFormat == VideoSource.StreamFormat.PCMU)
				{
					audio_CONFIG.Type = 3;
				}
				else if (aOpt.AudioFormat == VideoSource.StreamFormat.PCMA)
				{
					audio_CONFIG.Type = 7;
				}
				else if (aOpt.AudioFormat == VideoSource.StreamFormat.G726)
				{
					audio_CONFIG.Type = 1;
				}
				else
				{
					audio_CONFIG.Type = 0;
				}
				// The upper bits of the original byte are kept because the BitVector32 was built
				// from it, and the value still fits in a byte since only bits 0 and 1 were
				// changed.
				audio_CONFIG.OpenMicOrLineResver = Convert.ToByte(bVector.Data);
				audio_CONFIG.Bitrate = this._curAudioOptions.Bitrate;
				ret = ExecNetClient.HHNET_SetServerConfig(this.hLogon, HHCMD_NET.HHNET_SET_SYS_AUDIOCFG, audio_CONFIG, (int)this.conString.channel);
			}
			catch (Exception ex)
			{
				throw new CameraParamsSetException(this.conString, "AudioConfig", ex);
			}
			finally
			{
				if (wasConnect)
				{
                    this.Disconnect();
                }
            }
            if (ret != VideoSource.HHERR_CODE.HHERR_NOERROR)
            {
                throw new SDKFunctionCallException("AudioConfig", this.conString.ip, ret.ToString());
            }
            return ret;
        }
	}
}
