/*
 * Applies a template of named setting items to a camera. It checks access rights, tags each item
 * with a group prefix chosen by its name, and buckets the items by that prefix. Inside a loop of
 * up to four passes, it reads each affected group's current configuration, overwrites the fields
 * the template names, and writes the groups back in a fixed order. Network settings go last, since
 * their write can be followed by a wait, a reboot and a reconnect to a new connection string.
 * After the loop it reopens the video stream if the template's video format differs from the
 * cached one. Progress and outcome are reported through the template-loading and file-upload
 * events.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.ApplicationBlocks.ExceptionManagement;

using Peldatro.Camera;

using VideoSource;
using Peldatro.WebSourceView;
using Peldatro.RTSP;

namespace Peldatro.BDSeries
{
	public partial class Camera : Peldatro.Camera.BaseCamera, IJointUseElementProvider, System.Runtime.Serialization.ISerializable
    {

		#region Template
		/// <summary>
		/// Загружает шаблон в камеру
		/// </summary>
		/// <param name="template">шаблон как список</param>
		public override HHERR_CODE LoadTemplate(List<SettingsItemDescription> template)
		{
			// The access level is resolved through GetUserSecurityLevel only while it is still
			// Unknown, then kept in securityLevel for later calls.
			if (this.securityLevel == UserSecurityLevelType.Unknown)
				securityLevel = GetUserSecurityLevel();
			// Any level other than full access rights stops the method before a single setting is
			// touched, so the caller gets PermissionRestrictionException instead of a partial
			// write.
			if (securityLevel != UserSecurityLevelType.FullAccessRights)
				throw new PermissionRestrictionException(_conString, securityLevel);
			// Cleared up front so a signal left over from an earlier operation cannot end the
			// 90-second waits that follow a network change or reboot.
			this.awaitReconnectEvent.Reset();
			// Holds the exception from the last failed pass and becomes the inner error of
			// CameraTemplateLoadingException; it stays null if passes failed only by leaving rcode
			// at ERR.
			Exception error = null;
			int tryNumber = 0;
			// Starting at ERR is what lets the first pass run; the loop stops only once a pass
			// leaves rcode at something other than ERR.
			HHERR_CODE rcode = HHERR_CODE.ERR;
			// Maps a prefix such as "Video." to the template items carrying it, in template order;
			// it is filled once and read unchanged by every retry pass.
			Dictionary<String, List<SettingsItemDescription>> optionsGroup = new Dictionary<String, List<SettingsItemDescription>>();
			#region Предварительная обработка шаблона
			// Grouping runs outside the retry loop, so an exception here reaches the caller at
			// once without any finished event being raised.
			try
			{
				// First pass: groupReal is set from the item name alone. The prefixes must match
				// the case labels of the apply switch below exactly, dot included; changing only
				// one side would drop that group.
				foreach (SettingsItemDescription sid in template)
				{
					// Names are compared case-sensitively, and an item whose name matches no case
					// keeps whatever groupReal it already had.
					switch (sid.name)
					{
						#region Video группа
						//Группа Video параметры
						case "Resolution_H264":
						case "Resolution_MJPEG":
						case "Resolution_MPEG4":
						case "Bitrate_H264":
						case "Bitrate_MPEG4":
						case "Compression_H264":
						case "Compression_MPEG4":
						case "MjpegQfactor":
						case "RTSPPort":
						case "MjpegHttpPort":
						case "CompressionLevel":
						case "AudioFormat":
						case "AudioBitrate":
						case "AudioMode":
						case "AudioInputGain":
                        case "AudioOutputGain":
						case "FrameSkip":
                        case "Frameskip_H264":
                        case "Frameskip_MJPEG":
                        case "Frameskip_MPEG4":
						case "FrameRate_H264":
                        case "FrameRate_H264_2":
                        case "FrameRate_MJPEG":
						case "VideoFormat":
						case "Rotation":
						case "Exposure":
						case "ManualExposure":
						case "ShutterPriority":
                        case "FixedShutter":
						case "MinShutterSpeed":
						case "MaxShutterGain":
						// "Video.Contrast" is a separate name from the image group's "Contrast",
						// so the two reach different configuration objects and different setters.
						case "Video.Contrast":
						case "WhiteBalance":
						case "WhiteBalanceManual":
						case "NoiseReduction":
						case "3DNR":
                        case "IR":
						case "Deinterlace":
						case "WBRedGain":
						case "WBBlueGain":
						case "DigitalZoom":
						case "Flip":
						case "Freeze":
						case "2DNR":
						case "Inversion":
						case "AutoCalibration":
						case "BLC":
						case "WDR":
						case "TvStandart":
							sid.groupReal = "Video.";
							break;
                        #endregion Video группа

						#region Connection Группа
						//Группа Connection параметры
						case "IP":
						case "Mask":
						case "Gateway":
						case "DNS":
						case "DNS2":
						case "DHCPOn":
						case "DDNSOn":
                        case "DDNSProvider":
						case "DomainName":
                        case "RegName":
                        case "RegPwd":
                        case "WebPort":
                        case "PPPOELogin":
                        case "PPPOEPwd":
							// Connection items are written last of all in each pass, after every
							// other group, because their write can be followed by a reboot and
							// reconnect.
							sid.groupReal = "Connection.";
							break;
                        #endregion Connection Группа

						#region Image Группа
						//Группа Image параметры
						case "Brightness":
						case "Contrast":
						case "Saturation":
						case "Sharpness":
						case "Expcomp":
						case "Hue":
							sid.groupReal = "Image.";
							break;
						#endregion Image Группа

						#region System Группа
						//Группа System параметры
						case "CameraTitle":
						// "Name" and "CameraTitle" both end up in SysName, so when both are
						// present the later one in the template wins.
						case "Name":
							sid.groupReal = "System.";
							break;
						#endregion System Группа

						#region Mail Группа
						//Группа Mail параметры
						case "MailTamper":
						case "MailMotion":
						case "MailInput":
						case "MailInput2":
						case "MailInput3":
						case "MailInput4":
						case "Sender":
						case "Receiver":
						case "SMTPServer":
						case "SMTPLogin":
						case "SMTPPwd":
						case "SMTPPort":
						case "Receiver2":
						case "SMTPServer2":
						case "SMTPLogin2":
						case "SMTPPwd2":
						case "SMTPPort2":
						case "FirstInputServer":
						case "FirstInputServer2":
						case "FirstInputServer3":
						case "FirstInputServer4":
						case "SecondInputServer":
						case "FirstMotionServer":
						case "SecondMotionServer":
						case "FirstTamperServer":
						case "SecondTamperServer":
						case "MailInputBestEffort":
						case "MailInputPreFrame":
						case "MailInputPostFrame":
						case "MailInputEffortDuration":
						case "MailInputEffortInterval":
						case "MailInputBestEffort2":
						case "MailInputPreFrame2":
						case "MailInputPostFrame2":
						case "MailInputEffortDuration2":
						case "MailInputEffortInterval2":
						case "MailInputBestEffort3":
						case "MailInputPreFrame3":
						case "MailInputPostFrame3":
						case "MailInputEffortDuration3":
						case "MailInputEffortInterval3":
						case "MailInputBestEffort4":
						case "MailInputPreFrame4":
						case "MailInputPostFrame4":
						case "MailInputEffortDuration4":
						case "MailInputEffortInterval4":
						case "MailMotionBestEffort":
						case "MailMotionPreFrame":
						case "MailMotionPostFrame":
						case "MailMotionEffortDuration":
						case "MailMotionEffortInterval":
							sid.groupReal = "Mail.";
							break;
						#endregion Mail Группа

						#region FTP Группа
						//Группа FTP параметры
						case "FTPTamper":
						case "FTPMotion":
						case "FTPInput":
						case "FTPInput2":
						case "FTPInput3":
						case "FTPInput4":
						case "FTPUrl":
						case "FTPUser":
						case "FTPPwd":
						case "FTPPath":
						case "FTPPort":
						case "FTPPassive":
						case "FTPUrl2":
						case "FTPUser2":
						case "FTPPwd2":
						case "FTPPath2":
						case "FTPPort2":
						case "FTPPassive2":
						case "InputServer":
						case "InputServer2":
						case "InputServer3":
						case "InputServer4":
						case "MotionServer":
						case "TamperServer":
						case "FTPInputBestEffort":
						case "FTPInputPreFrame":
						case "FTPInputPostFrame":
						case "FTPInputEffortDuration":
						case "FTPInputEffortInterval":
						case "FTPInputBestEffort2":
						case "FTPInputPreFrame2":
						case "FTPInputPostFrame2":
						case "FTPInputEffortDuration2":
						case "FTPInputEffortInterval2":
						case "FTPInputBestEffort3":
						case "FTPInputPreFrame3":
						case "FTPInputPostFrame3":
						case "FTPInputEffortDuration3":
						case "FTPInputEffortInterval3":
						case "FTPInputBestEffort4":
						case "FTPInputPreFrame4":
						case "FTPInputPostFrame4":
						case "FTPInputEffortDuration4":
						case "FTPInputEffortInterval4":
						case "FTPMotionBestEffort":
						case "FTPMotionPreFrame":
						case "FTPMotionPostFrame":
						case "FTPMotionEffortDuration":
						case "FTPMotionEffortInterval":
							sid.groupReal = "FTP.";
							break;
						#endregion FTP Группа

						#region Time Группа
						//Группа Time параметры
						case "DateTime":
						case "NTPServer":
                        case "UpdateInterval":
						case "SyncSource":
						case "NTPTimeZone":
							sid.groupReal = "Time.";
							break;
                        #endregion Time Группа

						#region Users Группа
						//Группа Users параметры
						case "UserList":
							// The whole user list travels as a single item whose values hold one
							// entry per user.
							sid.groupReal = "Users.";
							break;
						#endregion Users Группа

						#region RTP Группа
						//Группа RTP параметры
						case "VideoIP":
						case "AudioIP":
						case "AudioPort":
						case "TTL":
						case "H264Port":
						case "H264Port2":
						case "MPEGPort":
						case "MJPEGPort":
							sid.groupReal = "RTP.";
							break;
						#endregion RTP Группа

						#region OSD Группа
						//Группа OSD параметры
						case "OSDDate":
						case "OSDTime":
						case "OSDTitle":
						case "OSDBackColor":
						case "OSDTextColor":
						case "Title":
							sid.groupReal = "OSD.";
							break;
                        #endregion OSD Группа

						#region UPNP Группа
						//Группа UPNP параметры
						case "UPNPOn":
                        case "UPNPNATOn":
                        case "UPNPName":
							sid.groupReal = "UPNP.";
							break;
						#endregion UPNP Группа

						#region Events Группа
						//Группа Events параметры
						case "HighInput":
						case "HighInput2":
						case "HighInput3":
						case "HighInput4":
						case "HighOutput":
						case "InputEventEnabled":
						case "InputEventOutTrigger":
						case "InputEventRecording":
						case "InputEventFileName":
						case "InputEventFileSuffix":
						case "InputEventMaxFileNumber":
						case "InputEventEnabled2":
						case "InputEventOutTrigger2":
						case "InputEventRecording2":
						case "InputEventFileName2":
						case "InputEventFileSuffix2":
						case "InputEventMaxFileNumber2":
						case "InputEventEnabled3":
						case "InputEventOutTrigger3":
						case "InputEventRecording3":
						case "InputEventFileName3":
						case "InputEventFileSuffix3":
						case "InputEventMaxFileNumber3":
						case "InputEventEnabled4":
						case "InputEventOutTrigger4":
						case "InputEventRecording4":
						case "InputEventFileName4":
						case "InputEventFileSuffix4":
						case "InputEventMaxFileNumber4":
						case "MotionEventEnabled":
						case "MotionEventOutTrigger":
						case "MotionEventRecording":
						case "MotionEventFileName":
						case "MotionEventFileSuffix":
						case "MotionEventMaxFileNumber":
						case "TamperEventEnabled":
						case "TamperEventOutTrigger":
						case "TamperEventRecording":
						case "TamperEventFileName":
						case "TamperEventFileSuffix":
						case "TamperEventMaxFileNumber":
						case "InputRecordPreTime":
						case "InputRecordFrameInterval":
						case "InputRecordPreTime2":
						case "InputRecordFrameInterval2":
						case "InputRecordPreTime3":
						case "InputRecordFrameInterval3":
						case "InputRecordPreTime4":
						case "InputRecordFrameInterval4":
						case "MotionRecordPreTime":
						case "MotionRecordFrameInterval":
						case "InputPTZEnabled":
						case "InputPTZFunction":
						case "InputPTZLine":
						case "InputPTZTime":
						case "InputPTZEnabled2":
						case "InputPTZFunction2":
						case "InputPTZLine2":
						case "InputPTZTime2":
						case "InputPTZEnabled3":
						case "InputPTZFunction3":
						case "InputPTZLine3":
						case "InputPTZTime3":
						case "InputPTZEnabled4":
						case "InputPTZFunction4":
						case "InputPTZLine4":
						case "InputPTZTime4":
							sid.groupReal = "Events.";
							break;
                        #endregion Events Группа

						#region Schedule Группа
						//Группа Schedule параметры
						case "Schedule":
							// Schedule items are not gathered into an options object; they are
							// written directly while the apply pass walks the groups.
							sid.groupReal = "Schedule.";
							break;
						#endregion Schedule Группа

						#region Input Группа
						//Группа Input параметры
						case "InputTrigMode":
							sid.groupReal = "Input.";
							break;
						#endregion Input Группа
					}
				}
				// Both progress channels report 0 before grouping starts.
				OnTemplateLoadingInProgress(this, (byte)0);
				OnFileUploadInProgress(this, templateName, (byte)0);
				// Second pass: bucket the tagged items by prefix. Duplicate names are kept side by
				// side, and in the apply pass the later duplicate overwrites the earlier one.
				foreach (SettingsItemDescription sid in template)
				{
					// Items with a null groupReal are left out here and never reach the camera.
					if (sid.groupReal == null) continue;
					if (!optionsGroup.ContainsKey(sid.groupReal))
					{
						List<SettingsItemDescription> items = new List<SettingsItemDescription>();
						items.Add(sid);
						optionsGroup.Add(sid.groupReal, items);
					}
					else
						optionsGroup[sid.groupReal].Add(sid);
				}
			}
			catch (Exception ex)
			{
				// rcode is set to ERR before the rethrow, but the method leaves through the
				// exception, so this value is never returned.
				rcode = HHERR_CODE.ERR;
				throw ex;
			}
			#endregion Предварительная обработка

			// Finished grouping counts as 30 percent. Each of the five checkpoints in the first
			// pass adds 10, so a first pass that gets through all its checkpoints stands at 80;
			// retries report nothing further.
			int progress = 30;
			OnTemplateLoadingInProgress(this, (byte)progress);
			OnFileUploadInProgress(this, templateName, (byte)progress);
			// tryNumber is tested before it is incremented, so passes run with tryNumber 1 to 4.
			// After a success in pass 1, the next test still bumps it to 2 before rcode stops the
			// loop. After four failed passes it ends at 5, which the tryNumber > 4 test at the end
			// relies on.
			while (tryNumber++ <= 3 && rcode == HHERR_CODE.ERR)
			{
				// Any exception while reading, converting or writing settings is caught per pass,
				// kept in error, and leads to another pass while passes remain.
				try
				{
					// Every pass starts from fresh locals and flags, so a retry reads each group's
					// current configuration again instead of reusing objects from a failed pass.
					BDSeriesVideoOptions videoOptions = null;
					bool needToSetVideoOptions = false;
					IAMNetworkOptions netOptions = null;
					bool needToSetNetworkOptions = false;
					IAMImageOptions imageOptions = null;
					bool needToSetImageOptions = false;
					IAMSysOptions sysOptions = null;
					bool needToSetSysOptions = false;
					MailOptions mailOptions = null;
					bool needToSetMailOptions = false;
					FtpOptions ftpOptions = null;
					bool needToSetFTPOptions = false;
					RTPOptions rtpOptions = null;
					bool needToSetRTPOptions = false;
					TimeOptions timeOptions = null;
					bool needToSetTimeOptions = false;
					List<IAMUserOptions> userOptions = null;
					bool needToSetUserOptions = false;
					OSDOptions osdOptions = null;
					bool needToSetOSDOptions = false;
					UPNPOptions upnpOptions = null;
					bool needToSetUPNPOptions = false;
					EventIOptions eventOptions = null;
					bool needToSetEventOptions = false;
					// The Input group carries one raw byte rather than an options object, so it is
					// held here with its own flag.
					byte inputOption = 0;
					bool needToSetInputOption = false;
					// This loop only collects values, apart from the immediate Schedule write. The
					// setters run after it in a fixed order that does not depend on the order of
					// the keys.
					foreach (String group in optionsGroup.Keys)//for(each group of parametrs ports,video etc)
					{
						switch (group)
						{
							#region секция Video
							//Если группа опций = группа видео опций
							case "Video.":
								// The template is applied to the object Clone returns, not to the
								// one GetVideoConfig returned. Both casts expect the video config
								// to be BDSeriesVideoOptions.
								videoOptions = (BDSeriesVideoOptions)((BDSeriesVideoOptions)GetVideoConfig()).Clone();
								// continue moves on to the next group and leaves
								// needToSetVideoOptions false, so a null config skips the whole
								// video group without an error.
								if (videoOptions == null) continue;
								// The camera takes exposure and white balance as one string built
								// from a mode and its parameter, so the parts are collected here
								// and combined after the loop, whatever order their items arrive
								// in.
								String exposure = "", manualExpTime = "", fixedshutter = "", shutterpriority = "", wbConstTmptr = "", white_balance = "";
								// Set by VideoFormat and cleared by any Resolution_* item that
								// comes after it in the template, so an explicit per-format
								// resolution later in the list takes precedence.
								bool FrameRateChanged = false;
								//Для каждого параметра из группы
								foreach (SettingsItemDescription sid in optionsGroup[group])
								{
									// Depending on the item, the value comes from the chosen entry
									// values[selvalIndex], from selvalIndex itself, from the
									// numeric defval or string defstrval, or from the Check flag
									// for on/off items.
									switch (sid.name)
									{
										case "RateControl":
											videoOptions.RateControl = sid.values[sid.selvalIndex].ToLower();
											break;
										case "VideoFormat":
											// Any selected text containing "264" counts as H264,
											// so both "H.264" and "H264" match. Exact "MPEG4"
											// gives MPEG4, and every other value falls back to
											// MJPEG.
											if (sid.values[sid.selvalIndex].Contains("264"))
												videoOptions.VideoFormat = StreamFormat.H264;
											else
												if (sid.values[sid.selvalIndex] == "MPEG4")
													videoOptions.VideoFormat = StreamFormat.MPEG4;
												else
													videoOptions.VideoFormat = StreamFormat.MJPEG;
											FrameRateChanged = true;
											break;
										case "Resolution":
											videoOptions.Resolution = new VideoResolution(sid.values[sid.selvalIndex]);
											break;
										case "Resolution_H264":
											videoOptions.ResolutionRepresentation_H264 = sid.values[sid.selvalIndex];
											FrameRateChanged = false;
											break;
										case "Resolution_MJPEG":
											videoOptions.ResolutionRepresentation_MJPEG = sid.values[sid.selvalIndex];
											FrameRateChanged = false;
											break;
										case "Resolution_MPEG4":
											videoOptions.ResolutionRepresentation_MPEG4 = sid.values[sid.selvalIndex];
											FrameRateChanged = false;
											break;
										case "CompressionLevel":
											// The selected index itself is stored, not the text at
											// that index; for example, picking the third entry
											// stores 2.
											videoOptions.CompressionLevel = Convert.ToUInt32(sid.selvalIndex);
											break;
										case "Bitrate_H264":
											// Bitrates come from the numeric defval. A negative
											// value makes Convert.ToUInt32 throw
											// OverflowException, which fails the pass.
											videoOptions.Bitrate_H264 = Convert.ToUInt32(sid.defval);
											break;
										case "Bitrate_MPEG4":
											videoOptions.Bitrate_MPEG4 = Convert.ToUInt32(sid.defval);
											break;
										case "AudioFormat":
											// "G726" and "a-law" map to G726 and PCMA; any other
											// text, including "u-law", gives PCMU.
											if (sid.values[sid.selvalIndex] == "G726")
												videoOptions.AudioFormat = StreamFormat.G726;
											else
												if (sid.values[sid.selvalIndex] == "a-law")
													videoOptions.AudioFormat = StreamFormat.PCMA;
												else
													videoOptions.AudioFormat = StreamFormat.PCMU;
											break;
										case "AudioBitrate":
											// AudioBitrate also forces the format. "u-law" and
											// "a-law" fix 64000 with PCMU or PCMA; any other text
											// is parsed as a G726 bitrate, for example "32000"
											// gives 32000 with G726. Whichever of AudioFormat and
											// AudioBitrate comes later in the template decides the
											// format.
											if (sid.values[sid.selvalIndex] == "u-law")
											{
												videoOptions.AudioBitrate = 64000;
												videoOptions.AudioFormat = StreamFormat.PCMU;
											}
											else
												if (sid.values[sid.selvalIndex] == "a-law")
												{
													videoOptions.AudioBitrate = 64000;
													videoOptions.AudioFormat = StreamFormat.PCMA;
												}
												else
												{
													videoOptions.AudioBitrate = Convert.ToUInt32(sid.values[sid.selvalIndex]);
													videoOptions.AudioFormat = StreamFormat.G726;
												}
											break;
										case "AudioMode":
											videoOptions.AudioMode = sid.values[sid.selvalIndex];
											break;
										case "AudioInputGain":
											// Gains are parsed from the selected text, so text
											// that is not a number, or a number outside 0 to 255,
											// throws and fails the pass.
											videoOptions.AudioInputGain = Convert.ToByte(sid.values[sid.selvalIndex]);
											break;
									    case "AudioOutputGain":
										    videoOptions.AudioOutputGain = Convert.ToByte(sid.values[sid.selvalIndex]);
										    break;
										case "FrameSkip":
											// The single FrameSkip item writes the same defval to
											// all three codecs. A later Frameskip_* item still
											// overrides its own codec, using the selected index
											// instead of defval.
											videoOptions.FrameSkip_H264 = sid.defval;
											videoOptions.FrameSkip_MJPEG = sid.defval;
											videoOptions.FrameSkip_MPEG4 = sid.defval;
											break;
                                        case "Frameskip_H264":
                                            videoOptions.FrameSkip_H264 = sid.selvalIndex;
                                            break;
                                        case "Frameskip_MJPEG":
                                            videoOptions.FrameSkip_MJPEG = sid.selvalIndex;
                                            break;
                                        case "Frameskip_MPEG4":
                                            videoOptions.FrameSkip_MPEG4 = sid.selvalIndex;
                                            break;
                                        case "FrameRate_H264":
                                            videoOptions.FrameRate_h264_1 = sid.defval;
                                            break;
                                        case "FrameRate_H264_2":
                                            videoOptions.FrameRate_h264_2 = sid.defval;
                                            break;
										case "FrameRate_MJPEG":
											videoOptions.FrameRate_mjpeg = sid.defval;
											break;
										case "Rotation":
											videoOptions.Rotation = sid.values[sid.selvalIndex];
											break;
										case "Exposure":
											// The exposure parts are only stored here and are
											// combined into videoOptions.Exposure after the loop.
											exposure = sid.values[sid.selvalIndex];
											break;
										case "ManualExposure":
											manualExpTime = sid.values[sid.selvalIndex];
											break;
										case "ShutterPriority":
											shutterpriority = sid.values[sid.selvalIndex];
											break;
                                        case "FixedShutter":
											fixedshutter = sid.values[sid.selvalIndex];
											break;
										case "MinShutterSpeed":
											videoOptions.MinShutterSpeed = Convert.ToInt32(sid.values[sid.selvalIndex]);
											break;
										case "MaxShutterGain":
											// Only the part after '/' is kept, for example "1/30"
											// gives 30. Text without '/' throws
											// IndexOutOfRangeException, and a non-numeric part
											// after it throws FormatException; either fails the
											// pass.
											videoOptions.MaxShutterGain = Convert.ToInt32(sid.values[sid.selvalIndex].Split('/')[1]);
											break;
										case "Video.Contrast":
											videoOptions.Contrast = Convert.ToByte(sid.defval);
											break;
										case "WhiteBalance":
											white_balance = sid.values[sid.selvalIndex];
											break;
										case "WhiteBalanceManual":
											// The manual white-balance value is taken from defval
											// as text and appended to "manual" after the loop.
											wbConstTmptr = sid.defval.ToString();
											break;
										case "NoiseReduction":
											videoOptions.NoiseReduction = sid.values[sid.selvalIndex];
											break;
										case "3DNR":
											// 3DNR and WDR turn the checkbox into the strings "on"
											// and "off", while BLC, Freeze, 2DNR, Inversion and
											// AutoCalibration store the bool as it is.
											videoOptions.ThreeDNR = sid.Check ? "on" : "off";
											break;
                                        case "IR":
                                            videoOptions.FunctionIR = sid.values[sid.selvalIndex];
                                            break;
										case "BLC":
											videoOptions.BLC = sid.Check;
											break;
										case "WDR":
											videoOptions.FunctionWDR = sid.Check ? "on" : "off";
											break;
										case "Deinterlace":
											// Deinterlace, DigitalZoom and the H264 and MPEG4
											// compressions store the selected index as a byte, so
											// an index above 255 throws OverflowException.
											videoOptions.Deinterlace = Convert.ToByte(sid.selvalIndex);
											break;
										case "WBRedGain":
											videoOptions.WBRedGain = Convert.ToByte(sid.defval);
											break;
										case "WBBlueGain":
											videoOptions.WBBlueGain = Convert.ToByte(sid.defval);
											break;
										case "DigitalZoom":
											videoOptions.DigiZoom = Convert.ToByte(sid.selvalIndex);
											break;
										case "Flip":
											videoOptions.Flip = sid.values[sid.selvalIndex];
											break;
										case "Freeze":
											videoOptions.Freeze = sid.Check;
											break;
										case "2DNR":
											videoOptions.TwoDNR = sid.Check;
											break;
										case "Inversion":
											videoOptions.Inverse = sid.Check;
											break;
										case "AutoCalibration":
											videoOptions.AutoCalibration = sid.Check;
											break;
										case "Compression_H264":
											videoOptions.H264Compression = Convert.ToByte(sid.selvalIndex);
											break;
										case "Compression_MPEG4":
											videoOptions.Mpeg4Compression = Convert.ToByte(sid.selvalIndex);
											break;
										case "MjpegQfactor":
											videoOptions.MjpegQFactor = Convert.ToByte(sid.defval);
											break;
										case "RTSPPort":
											// Ports come from defval, and values outside 0 to
											// 65535 make Convert.ToUInt16 throw OverflowException.
											videoOptions.RtspPort = Convert.ToUInt16(sid.defval);
											break;
										case "MjpegHttpPort":
											videoOptions.MjpegHttpPort = Convert.ToUInt16(sid.defval);
											break;
										case "TvStandart":
											// The TV system is the selected entry of values.
											// "pal" in any case gives PAL, and anything else gives
											// NTSC.
											videoOptions.TVSystem = sid.values[sid.selvalIndex].ToString().ToLower() == "pal" ? TVSystem.PAL : TVSystem.NTSC;
											break;
										default:
											break;
									}
								}
								// When a format change is not followed by an explicit resolution
								// item, the current Resolution's representation is copied only
								// into the slot of the chosen format. For example, choosing MPEG4
								// fills ResolutionRepresentation_MPEG4 and leaves the H264 and
								// MJPEG slots as they were read.
								if (FrameRateChanged)
								{
									if (videoOptions.VideoFormat == StreamFormat.H264)
										videoOptions.ResolutionRepresentation_H264 = videoOptions.Resolution.Representation;
									if (videoOptions.VideoFormat == StreamFormat.MJPEG)
										videoOptions.ResolutionRepresentation_MJPEG = videoOptions.Resolution.Representation;
									if (videoOptions.VideoFormat == StreamFormat.MPEG4)
										videoOptions.ResolutionRepresentation_MPEG4 = videoOptions.Resolution.Representation;
								}
								// An Exposure item rebuilds the whole value as a mode plus its
								// parameter. Modes other than the three below are sent alone.
								if (exposure != "")
								{
									// Fixed shutter defaults to "100". On models containing BD4070
									// or BD2070 the parts are joined without a space, for example
									// "fixedshutter100"; on other models with one, for example
									// "fixedshutter 100".
									if (exposure == "fixedshutter")
									{
										if (fixedshutter == "")
											fixedshutter = "100";
										videoOptions.Exposure = exposure + (CamModel.Contains(BD4070) || CamModel.Contains(BD2070) ? "" : " ") + fixedshutter;
									}
								   else if (exposure == "manual")
								   {
									   // Manual defaults to "100", which gives "manual 100".
									   if (manualExpTime == "")
										   manualExpTime = "100";
									   videoOptions.Exposure = exposure + " " + manualExpTime;
								   }
								   else if (exposure == "shutterpriority")
								   {
									   // Shutter priority defaults to "10", which gives
									   // "shutterpriority 10".
									   if (shutterpriority == "")
										   shutterpriority = "10";
									   videoOptions.Exposure = exposure + " " + shutterpriority;
								   }									
									else
										videoOptions.Exposure = exposure;
								}

							   // Without an Exposure item, a lone parameter item applies only if
							   // the camera's current Exposure already contains that mode. It then
							   // replaces the value with mode and parameter joined without a
							   // space, for example "fixedshutter" and "50" give "fixedshutter50".
							   if (fixedshutter != "" && exposure == "" && videoOptions.Exposure.Contains("fixedshutter"))
							   {
								    videoOptions.Exposure = "fixedshutter" + fixedshutter;
							   }

							   // Same rule for the manual exposure time, for example "manual" and
							   // "200" give "manual200".
							   if (manualExpTime != "" && exposure == "" && videoOptions.Exposure.Contains("manual"))
								{
									videoOptions.Exposure = "manual" + manualExpTime;
								}

								// Same rule for shutter priority. The three checks run in the
								// fixed order fixed shutter, manual, shutter priority.
								if (shutterpriority != "" && exposure == "" && videoOptions.Exposure.Contains("shutterpriority"))
								{
									videoOptions.Exposure = "shutterpriority" + shutterpriority;
								}

								// A white-balance mode of "manual" gets the manual value appended
								// with no space. If that value is missing on a BD3070 model it
								// defaults to "6", giving "manual6"; other models send "manual"
								// alone.
								if (white_balance != "")
								{
									if (white_balance == "manual")
									{
										if (wbConstTmptr == "" && CamModel.Contains(BD3070))
											wbConstTmptr = "6";
										videoOptions.WhiteBalance = white_balance + wbConstTmptr;
									}
									else
										videoOptions.WhiteBalance = white_balance;
								}

								// A lone manual value is applied only when the current white
								// balance already contains "manual", and it replaces the value
								// with "manual" plus that value.
								if (wbConstTmptr != "" && white_balance == "" && videoOptions.WhiteBalance.Contains("manual"))
								{
									videoOptions.WhiteBalance = "manual" + wbConstTmptr;
								}

								// Reached only when the video config was present; the video setter
								// itself runs after the group loop.
								needToSetVideoOptions = true;
								break;
							#endregion секция Video

							#region секция Connection
							//Если группа опций = группа адресов опций
							case "Connection.":
								// Network settings are read fresh on every pass and written last,
								// after all other groups.
								netOptions = GetNetworkConfig();
								if (netOptions == null) continue;
								foreach (SettingsItemDescription sid in optionsGroup[group])
								{
									switch (sid.name)
									{
										case "IP":
											// Address fields are passed on from the string
											// defstrval exactly as typed.
											netOptions.IP = sid.defstrval;
											break;
										case "Mask":
											netOptions.Subnet = sid.defstrval;
											break;
										case "Gateway":
											netOptions.Gateway = sid.defstrval;
											break;
										case "DNS":
											netOptions.DNS = sid.defstrval;
											break;
										case "DNS2":
											netOptions.DNS2 = sid.defstrval;
											break;
										case "DHCPOn":
											netOptions.DHCPOn = sid.Check;
                                            break;
										case "DDNSOn":
											netOptions.DDNSOn = sid.Check;
											break;
                                        case "DDNSProvider":
                                            netOptions.DDNSProvider = sid.values[sid.selvalIndex];
                                            break;
										case "DomainName":
											netOptions.DDNSDomainName = sid.defstrval;
											break;
                                        case "RegName":
                                            netOptions.DDNSRegname = sid.defstrval;
                                            break;
                                        case "RegPwd":
                                            netOptions.DDNSPass = sid.defstrval;
                                            break;
                                        case "PPPOELogin":
                                            netOptions.PPPOELogin = sid.defstrval;
                                            break;
                                        case "PPPOEPwd":
                                            netOptions.PPPOEPwd = sid.defstrval;
                                            break;
                                        case "WebPort":
                                            netOptions.WebPort = Convert.ToUInt16(sid.defval);
                                            break;
									}
								}
								needToSetNetworkOptions = true;
								break;
							#endregion секция Connection

							#region секция Image
							//Image группа опций
							case "Image.":
								// Image options are written to the object Clone returns, and the
								// cast expects BDSeriesImageOptions. Each field below takes a byte
								// from defval, so values above 255 throw OverflowException.
								imageOptions = (IAMImageOptions)((BDSeriesImageOptions)GetImageOptions()).Clone();
								if (imageOptions == null) continue;
								foreach (SettingsItemDescription sid in optionsGroup[group])
								{
									switch (sid.name)
									{
										case "Brightness":
											((BDSeriesImageOptions)imageOptions).Brightness = Convert.ToByte(sid.defval);
											break;
										case "Contrast":
											((BDSeriesImageOptions)imageOptions).Contrast = Convert.ToByte(sid.defval);
											break;
										// Saturation is stored in ColorLevel.
										case "Saturation":
											((BDSeriesImageOptions)imageOptions).ColorLevel = Convert.ToByte(sid.defval);
											break;
										case "Sharpness":
											((BDSeriesImageOptions)imageOptions).Sharpness = Convert.ToByte(sid.defval);
											break;
										case "Expcomp":
											((BDSeriesImageOptions)imageOptions).Expcomp = Convert.ToByte(sid.defval);
											break;
										case "Hue":
											((BDSeriesImageOptions)imageOptions).Hue = Convert.ToByte(sid.defval);
											break;
										default:
											break;
									}
								}
								needToSetImageOptions = true;
								break;
							#endregion секция Image

							#region секция System
							//Если группа опций = System
							case "System.":
								sysOptions = GetSysConfig();
								if (sysOptions == null) continue;
								foreach (SettingsItemDescription sid in optionsGroup[group])
								{
									switch (sid.name)
									{
										case "Name":
										case "CameraTitle":
											sysOptions.SysName = sid.defstrval;
											break;
										default:
											break;
									}
								}
								needToSetSysOptions = true;
								break;
							#endregion секция System

							#region секция Mail
							//Если группа опций = наша группа
							case "Mail.":
								// Mail settings are applied to the object GetMailConfig returns,
								// and a null result skips the group.
								mailOptions = GetMailConfig();
								if (mailOptions == null) continue;
								foreach (SettingsItemDescription sid in optionsGroup[group])
								{
									switch (sid.name)
									{
										case "MailTamper":
											mailOptions.TamperAlarm = sid.Check;
											break;
										case "MailMotion":
											mailOptions.MotionAlarm = sid.Check;
											break;
										case "MailInput":
											mailOptions.InputAlarm = sid.Check;
											break;
										case "MailInput2":
											mailOptions.InputAlarm2 = sid.Check;
											break;
										case "MailInput3":
											mailOptions.InputAlarm3 = sid.Check;
											break;
										case "MailInput4":
											mailOptions.InputAlarm4 = sid.Check;
											break;
										case "Sender":
											mailOptions.FromMailAddress = sid.defstrval;
											break;
										case "Receiver":
											mailOptions.ToMailAddress = sid.defstrval;
											break;
										case "SMTPServer":
											mailOptions.MailServer = sid.defstrval;
											break;
										case "SMTPLogin":
											mailOptions.MailLogin = sid.defstrval;
											break;
										case "SMTPPwd":
											mailOptions.MailPwd = sid.defstrval;
											break;
										case "SMTPPort":
											mailOptions.MailPort = Convert.ToUInt16(sid.defval);
											break;
										case "Receiver2":
											mailOptions.ToMailAddress2 = sid.defstrval;
											break;
										case "SMTPServer2":
											mailOptions.MailServer2 = sid.defstrval;
											break;
										case "SMTPLogin2":
											mailOptions.MailLogin2 = sid.defstrval;
											break;
										case "SMTPPwd2":
											mailOptions.MailPwd2 = sid.defstrval;
											break;
										case "SMTPPort2":
											mailOptions.MailPort2 = Convert.ToUInt16(sid.defval);
											break;
										case "FirstInputServer":
											// Mail server choices are stored one above the
											// selected index, so the first list entry becomes 1.
											// The FTP group below stores the index unchanged, so
											// its first entry is 0.
											mailOptions.FirstInputServer = Convert.ToByte(sid.selvalIndex+1);
											break;
										case "FirstInputServer2":
											mailOptions.FirstInputServer2 = Convert.ToByte(sid.selvalIndex+1);
											break;
										case "FirstInputServer3":
											mailOptions.FirstInputServer3 = Convert.ToByte(sid.selvalIndex+1);
											break;
										case "FirstInputServer4":
											mailOptions.FirstInputServer4 = Convert.ToByte(sid.selvalIndex+1);
											break;
										case "SecondInputServer":
											mailOptions.SecondInputServer = Convert.ToByte(sid.selvalIndex+1);
											break;
										case "FirstTamperServer":
											mailOptions.FirstTamperServer = Convert.ToByte(sid.selvalIndex+1);
											break;
										case "SecondTamperServer":
											mailOptions.SecondTamperServer = Convert.ToByte(sid.selvalIndex+1);
											break;
										case "FirstMotionServer":
											mailOptions.FirstMotionServer = Convert.ToByte(sid.selvalIndex+1);
											break;
										case "SecondMotionServer":
											mailOptions.SecondMotionServer = Convert.ToByte(sid.selvalIndex+1);
											break;
										case "MailInputBestEffort":
											mailOptions.InputBestEffort = sid.Check;
											break;
										case "MailInputPreFrame":
											mailOptions.InputPreFrame = Convert.ToByte(sid.defval);
											break;
										case "MailInputPostFrame":
											mailOptions.InputPostFrame = Convert.ToByte(sid.defval);
											break;
										case "MailInputEffortDuration":
											// Effort durations are Int32, while pre-frames,
											// post-frames and intervals are bytes, so only the
											// byte fields reject values above 255.
											mailOptions.InputEffortDuration = Convert.ToInt32(sid.defval);
											break;
										case "MailInputEffortInterval":
											mailOptions.InputEffortInterval = Convert.ToByte(sid.defval);
											break;
										case "MailInputBestEffort2":
											mailOptions.InputBestEffort2 = sid.Check;
											break;
										case "MailInputPreFrame2":
											mailOptions.InputPreFrame2 = Convert.ToByte(sid.defval);
											break;
										case "MailInputPostFrame2":
											mailOptions.InputPostFrame2 = Convert.ToByte(sid.defval);
											break;
										case "MailInputEffortDuration2":
											mailOptions.InputEffortDuration2 = Convert.ToInt32(sid.defval);
											break;
										case "MailInputEffortInterval2":
											mailOptions.InputEffortInterval2 = Convert.ToByte(sid.defval);
											break;
										case "MailInputBestEffort3":
											mailOptions.InputBestEffort3 = sid.Check;
											break;
										case "MailInputPreFrame3":
											mailOptions.InputPreFrame3 = Convert.ToByte(sid.defval);
											break;
										case "MailInputPostFrame3":
											mailOptions.InputPostFrame3 = Convert.ToByte(sid.defval);
											break;
										case "MailInputEffortDuration3":
											mailOptions.InputEffortDuration3 = Convert.ToInt32(sid.defval);
											break;
										case "MailInputEffortInterval3":
											mailOptions.InputEffortInterval3 = Convert.ToByte(sid.defval);
											break;
										case "MailInputBestEffort4":
											mailOptions.InputBestEffort4 = sid.Check;
											break;
										case "MailInputPreFrame4":
											mailOptions.InputPreFrame4 = Convert.ToByte(sid.defval);
											break;
										case "MailInputPostFrame4":
											mailOptions.InputPostFrame4 = Convert.ToByte(sid.defval);
											break;
										case "MailInputEffortDuration4":
											mailOptions.InputEffortDuration4 = Convert.ToInt32(sid.defval);
											break;
										case "MailInputEffortInterval4":
											mailOptions.InputEffortInterval4 = Convert.ToByte(sid.defval);
											break;
										case "MailMotionBestEffort":
											mailOptions.MotionBestEffort = sid.Check;
											break;
										case "MailMotionPreFrame":
											mailOptions.MotionPreFrame = Convert.ToByte(sid.defval);
											break;
										case "MailMotionPostFrame":
											mailOptions.MotionPostFrame = Convert.ToByte(sid.defval);
											break;
										case "MailMotionEffortDuration":
											mailOptions.MotionEffortDuration = Convert.ToInt32(sid.defval);
											break;
										case "MailMotionEffortInterval":
											mailOptions.MotionEffortInterval = Convert.ToByte(sid.defval);
											break;
									}
								}
								needToSetMailOptions = true;
								break;
							#endregion секция Mail

							#region секция FTP
							//Если группа опций = FTP
							case "FTP.":
								// FTP settings are applied to the object GetFTPConfig returns, and
								// a null result skips the group.
								ftpOptions = GetFTPConfig();
								if (ftpOptions == null) continue;
								foreach (SettingsItemDescription sid in optionsGroup[group])
								{
									switch (sid.name)
									{
										case "FTPTamper":
											ftpOptions.TamperAlarm = sid.Check;
											break;
										case "FTPMotion":
											ftpOptions.MotionAlarm = sid.Check;
											break;
										case "FTPInput":
											ftpOptions.InputAlarm = sid.Check;
											break;
										case "FTPInput2":
											ftpOptions.InputAlarm2 = sid.Check;
											break;
										case "FTPInput3":
											ftpOptions.InputAlarm3 = sid.Check;
											break;
										case "FTPInput4":
											ftpOptions.InputAlarm4 = sid.Check;
											break;
										case "FTPUrl":
											ftpOptions.FTPAddress = sid.defstrval;
											break;
										case "FTPUser":
											ftpOptions.FTPLogin = sid.defstrval;
											break;
										case "FTPPwd":
											ftpOptions.FTPPassword = sid.defstrval;
											break;
										case "FTPPath":
											ftpOptions.FTPPath = sid.defstrval;
											break;
										case "FTPPort":
											ftpOptions.FTPPort = Convert.ToUInt16(sid.defval);
											break;
										case "FTPPassive":
											ftpOptions.FTPPassive = sid.Check;
											break;
										case "FTPUrl2":
											ftpOptions.FTPAddress2 = sid.defstrval;
											break;
										case "FTPUser2":
											ftpOptions.FTPLogin2 = sid.defstrval;
											break;
										case "FTPPwd2":
											ftpOptions.FTPPassword2 = sid.defstrval;
											break;
										case "FTPPath2":
											ftpOptions.FTPPath2 = sid.defstrval;
											break;
										case "FTPPort2":
											ftpOptions.FTPPort2 = Convert.ToUInt16(sid.defval);
											break;
										case "FTPPassive2":
											ftpOptions.FTPPassive2 = sid.Check;
											break;
										case "InputServer":
											// FTP server choices keep the zero-based index, unlike
											// the mail group.
											ftpOptions.InputServer = Convert.ToByte(sid.selvalIndex);
											break;
										case "InputServer2":
											ftpOptions.InputServer2 = Convert.ToByte(sid.selvalIndex);
											break;
										case "InputServer3":
											ftpOptions.InputServer3 = Convert.ToByte(sid.selvalIndex);
											break;
										case "InputServer4":
											ftpOptions.InputServer4 = Convert.ToByte(sid.selvalIndex);
											break;
										case "MotionServer":
											ftpOptions.MotionServer = Convert.ToByte(sid.selvalIndex);
											break;
										case "TamperServer":
											ftpOptions.TamperServer = Convert.ToByte(sid.selvalIndex);
											break;
										case "FTPInputBestEffort":
											ftpOptions.InputBestEffort = sid.Check;
											break;
										case "FTPInputPreFrame":
											ftpOptions.InputPreFrame = Convert.ToByte(sid.defval);
											break;
										case "FTPInputPostFrame":
											ftpOptions.InputPostFrame = Convert.ToByte(sid.defval);
											break;
										case "FTPInputEffortDuration":
											ftpOptions.InputEffortDuration = Convert.ToInt32(sid.defval);
											break;
										case "FTPInputEffortInterval":
											ftpOptions.InputEffortInterval = Convert.ToByte(sid.defval);
											break;
										case "FTPInputBestEffort2":
											ftpOptions.InputBestEffort2 = sid.Check;
											break;
										case "FTPInputPreFrame2":
											ftpOptions.InputPreFrame2 = Convert.ToByte(sid.defval);
											break;
										case "FTPInputPostFrame2":
											ftpOptions.InputPostFrame2 = Convert.ToByte(sid.defval);
											break;
										case "FTPInputEffortDuration2":
											ftpOptions.InputEffortDuration2 = Convert.ToInt32(sid.defval);
											break;
										case "FTPInputEffortInterval2":
											ftpOptions.InputEffortInterval2 = Convert.ToByte(sid.defval);
											break;
										case "FTPInputBestEffort3":
											ftpOptions.InputBestEffort3 = sid.Check;
											break;
										case "FTPInputPreFrame3":
											ftpOptions.InputPreFrame3 = Convert.ToByte(sid.defval);
											break;
										case "FTPInputPostFrame3":
											ftpOptions.InputPostFrame3 = Convert.ToByte(sid.defval);
											break;
										case "FTPInputEffortDuration3":
											ftpOptions.InputEffortDuration3 = Convert.ToInt32(sid.defval);
											break;
										case "FTPInputEffortInterval3":
											ftpOptions.InputEffortInterval3 = Convert.ToByte(sid.defval);
											break;
										case "FTPInputBestEffort4":
											ftpOptions.InputBestEffort4 = sid.Check;
											break;
										case "FTPInputPreFrame4":
											ftpOptions.InputPreFrame4 = Convert.ToByte(sid.defval);
											break;
										case "FTPInputPostFrame4":
											ftpOptions.InputPostFrame4 = Convert.ToByte(sid.defval);
											break;
										case "FTPInputEffortDuration4":
											ftpOptions.InputEffortDuration4 = Convert.ToInt32(sid.defval);
											break;
										case "FTPInputEffortInterval4":
											ftpOptions.InputEffortInterval4 = Convert.ToByte(sid.defval);
											break;
										case "FTPMotionBestEffort":
											ftpOptions.MotionBestEffort = sid.Check;
											break;
										case "FTPMotionPreFrame":
											ftpOptions.MotionPreFrame = Convert.ToByte(sid.defval);
											break;
										case "FTPMotionPostFrame":
											ftpOptions.MotionPostFrame = Convert.ToByte(sid.defval);
											break;
										case "FTPMotionEffortDuration":
											ftpOptions.MotionEffortDuration = Convert.ToInt32(sid.defval);
											break;
										case "FTPMotionEffortInterval":
											ftpOptions.MotionEffortInterval = Convert.ToByte(sid.defval);
											break;
									}
								}
								needToSetFTPOptions = true;
								break;
							#endregion секция FTP

							#region секция Time
							//Если группа опций = Time
							case "Time.":
								timeOptions = GetTimeConfig();
								if (timeOptions == null) continue;
								foreach (SettingsItemDescription sid in optionsGroup[group])
								{
									switch (sid.name)
									{
										case "DateTime":
											// The date string is parsed by Convert.ToDateTime
											// using the current culture. Text it cannot read
											// throws FormatException and fails the pass.
											timeOptions.SysTime = Convert.ToDateTime(sid.defstrval);
											break;
										case "NTPServer":
											timeOptions.NTPServer = sid.defstrval;
											break;
										case "UpdateInterval":
											timeOptions.UpdateInterval = sid.values[sid.selvalIndex];
											break;
										case "SyncSource":
											timeOptions.SyncSource = sid.values[sid.selvalIndex];
											break;
										case "NTPTimeZone":
											timeOptions.TimeZone = sid.values[sid.selvalIndex];
											break;
									}
								}
								needToSetTimeOptions = true;
								break;
							#endregion секция Time

							#region секция Users
							//Если группа опций = Users
							case "Users.":
								// The list from GetUserConfig is cleared and refilled in place,
								// and a null list skips the group.
								userOptions = GetUserConfig();
								if (userOptions == null) continue;
								foreach (SettingsItemDescription sid in optionsGroup[group])
								{
									switch (sid.name)
									{
										case "UserList":
											// The template's list replaces the current users
											// entirely instead of merging with them.
											userOptions.Clear();
											Int32 usercount = 10;
											// At most 10 entries are taken, so a list of 12 keeps
											// only the first 10.
											usercount = Math.Min(usercount, sid.values.Length);
											for (Int32 userNumber = 0; userNumber < usercount; userNumber++)
											{
												IAMUserOptions iamUser = new UserOptions();
												// Each entry has the form "name:password:level", so
												// "guest:abc:2" gives user guest, password abc and
												// level 2. Parts after a third colon are ignored,
												// fewer than three parts throw
												// IndexOutOfRangeException, and a non-numeric level
												// throws FormatException.
												String[] userUnit = sid.values[userNumber].Split(':');
												iamUser.username = userUnit[0];
												iamUser.password = userUnit[1];
												iamUser.level = Convert.ToInt32(userUnit[2]);
												userOptions.Add(iamUser);
											}
											break;
										default:
											break;
									}
								}
								needToSetUserOptions = true;
								break;
							#endregion секция Users

							#region секция RTP
							//Если группа опций = RTP
							case "RTP.":
								rtpOptions = GetRTPConfig();
								if (rtpOptions == null) continue;
								foreach (SettingsItemDescription sid in optionsGroup[group])
								{
									switch (sid.name)
									{
										case "VideoIP":
											rtpOptions.VideoIP = sid.defstrval;
											break;
										case "AudioIP":
											rtpOptions.AudioIP = sid.defstrval;
											break;
										case "AudioPort":
											rtpOptions.AudioPort = Convert.ToUInt16(sid.defval);
											break;
										case "TTL":
											// TTL is read into a 16-bit unsigned value, just like
											// the ports.
											rtpOptions.TTL = Convert.ToUInt16(sid.defval);
											break;
										case "H264Port":
											rtpOptions.H264Port = Convert.ToUInt16(sid.defval);
											break;
										case "H264Port2":
											rtpOptions.H264Port2 = Convert.ToUInt16(sid.defval);
											break;
										case "MPEGPort":
											rtpOptions.MpegPort = Convert.ToUInt16(sid.defval);
											break;
										case "MJPEGPort":
											rtpOptions.MjpegPort = Convert.ToUInt16(sid.defval);
											break;
										default:
											break;
									}
								}
								needToSetRTPOptions = true;
								break;
							#endregion секция RTP

							#region секция OSD
							//Если группа опций = OSD
							case "OSD.":
								osdOptions = GetNOSDConfig();
								if (osdOptions == null) continue;
								foreach (SettingsItemDescription sid in optionsGroup[group])
								{
									switch (sid.name)
									{
										case "OSDBackColor":
											// OSD colours are stored as the selected text.
											osdOptions.BGColor = sid.values[sid.selvalIndex];
											break;
										case "OSDTextColor":
											osdOptions.Color = sid.values[sid.selvalIndex];
											break;
										case "OSDDate":
											osdOptions.DateOn = sid.Check;
											break;
										case "OSDTime":
											osdOptions.ClockOn = sid.Check;
											break;
										case "OSDTitle":
											osdOptions.TextOn = sid.Check;
											break;
										case "Title":
											osdOptions.Text = sid.defstrval;
											break;
										default:
											break;
									}
								}
								needToSetOSDOptions = true;
								break;
							#endregion секция OSD

							#region секция UPNP
							//Если группа опций = UPNP
							case "UPNP.":
								upnpOptions = GetUPNPConfig();
								if (upnpOptions == null) continue;
								foreach (SettingsItemDescription sid in optionsGroup[group])
								{
									switch (sid.name)
									{
										case "UPNPName":
											upnpOptions.FriendlyName = sid.defstrval;
											break;
										case "UPNPOn":
										// UPNPOn and UPNPNATOn both write UPNPOn, so the later of
										// the two in the template decides the flag.
										case "UPNPNATOn":
											upnpOptions.UPNPOn = sid.Check;
											break;
										default:
											break;
									}
								}
								needToSetUPNPOptions = true;
								break;
							#endregion секция UPNP
							
							#region секция Events
							//Если группа опций = Events
							case "Events.":
								// Event settings are applied to the object GetEventConfig returns,
								// and a null result skips the group.
								eventOptions = GetEventConfig();
								if (eventOptions == null) continue;
								foreach (SettingsItemDescription sid in optionsGroup[group])
								{
									switch (sid.name)
									{
										case "HighInput":
											eventOptions.HighInput = sid.Check;
											break;
										case "HighInput2":
											eventOptions.HighInput2 = sid.Check;
											break;
										case "HighInput3":
											eventOptions.HighInput3 = sid.Check;
											break;
										case "HighInput4":
											eventOptions.HighInput4 = sid.Check;
											break;
										case "HighOutput":
											eventOptions.HighOutput = sid.Check;
											break;
										case "InputEventEnabled":
											eventOptions.InputOn = sid.Check;
											break;
										case "InputEventOutTrigger":
											eventOptions.InputOutTrigger = sid.Check;
											break;
										case "InputEventRecording":
											eventOptions.InputRecording = sid.Check;
											break;
										case "InputEventFileName":
											eventOptions.InputFile = sid.defstrval;
											break;
										case "InputEventFileSuffix":
											// File suffixes store the selected index.
											eventOptions.InputSuffix = Convert.ToByte(sid.selvalIndex);
											break;
										case "InputEventMaxFileNumber":
											eventOptions.InputMaxNubmer = Convert.ToUInt32(sid.defval);
											break;
										case "InputEventEnabled2":
											eventOptions.InputOn2 = sid.Check;
											break;
										case "InputEventOutTrigger2":
											eventOptions.InputOutTrigger2 = sid.Check;
											break;
										case "InputEventRecording2":
											eventOptions.InputRecording2 = sid.Check;
											break;
										case "InputEventFileName2":
											eventOptions.InputFile2 = sid.defstrval;
											break;
										case "InputEventFileSuffix2":
											eventOptions.InputSuffix2 = Convert.ToByte(sid.selvalIndex);
											break;
										case "InputEventMaxFileNumber2":
											eventOptions.InputMaxNubmer2 = Convert.ToUInt32(sid.defval);
											break;
										case "InputEventEnabled3":
											eventOptions.InputOn3 = sid.Check;
											break;
										case "InputEventOutTrigger3":
											eventOptions.InputOutTrigger3 = sid.Check;
											break;
										case "InputEventRecording3":
											eventOptions.InputRecording3 = sid.Check;
											break;
										case "InputEventFileName3":
											eventOptions.InputFile3 = sid.defstrval;
											break;
										case "InputEventFileSuffix3":
											eventOptions.InputSuffix3 = Convert.ToByte(sid.selvalIndex);
											break;
										case "InputEventMaxFileNumber3":
											eventOptions.InputMaxNubmer3 = Convert.ToUInt32(sid.defval);
											break;
										case "InputEventEnabled4":
											eventOptions.InputOn4 = sid.Check;
											break;
										case "InputEventOutTrigger4":
											eventOptions.InputOutTrigger4 = sid.Check;
											break;
										case "InputEventRecording4":
											eventOptions.InputRecording4 = sid.Check;
											break;
										case "InputEventFileName4":
											eventOptions.InputFile4 = sid.defstrval;
											break;
										case "InputEventFileSuffix4":
											eventOptions.InputSuffix4 = Convert.ToByte(sid.selvalIndex);
											break;
										case "InputEventMaxFileNumber4":
											eventOptions.InputMaxNubmer4 = Convert.ToUInt32(sid.defval);
											break;
										case "MotionEventEnabled":
											eventOptions.MotionOn = sid.Check;
											break;
										case "MotionEventOutTrigger":
											eventOptions.MotionOutTrigger = sid.Check;
											break;
										case "MotionEventRecording":
											eventOptions.MotionRecording = sid.Check;
											break;
										case "MotionEventFileName":
											eventOptions.MotionFile = sid.defstrval;
											break;
										case "MotionEventFileSuffix":
											eventOptions.MotionSuffix = Convert.ToByte(sid.selvalIndex);
											break;
										case "MotionEventMaxFileNumber":
											eventOptions.MotionMaxNubmer = Convert.ToUInt32(sid.defval);
											break;
										case "TamperEventEnabled":
											eventOptions.TamperOn = sid.Check;
											break;
										case "TamperEventOutTrigger":
											eventOptions.TamperOutTrigger = sid.Check;
											break;
										case "TamperEventRecording":
											eventOptions.TamperRecording = sid.Check;
											break;
										case "TamperEventFileName":
											eventOptions.TamperFile = sid.defstrval;
											break;
										case "TamperEventFileSuffix":
											eventOptions.TamperSuffix = Convert.ToByte(sid.selvalIndex);
											break;
										case "TamperEventMaxFileNumber":
											eventOptions.TamperMaxNubmer = Convert.ToUInt32(sid.defval);
											break;
										case "InputRecordPreTime":
											eventOptions.InputRecordPreTime = Convert.ToByte(sid.defval);
											break;
										case "InputRecordFrameInterval":
											// Frame intervals are assigned from defval without
											// conversion, unlike the pre-times, which must fit in
											// a byte.
											eventOptions.InputRecordFrameInterval = sid.defval;
											break;
										case "InputRecordPreTime2":
											eventOptions.InputRecordPreTime2 = Convert.ToByte(sid.defval);
											break;
										case "InputRecordFrameInterval2":
											eventOptions.InputRecordFrameInterval2 = sid.defval;
											break;
										case "InputRecordPreTime3":
											eventOptions.InputRecordPreTime3 = Convert.ToByte(sid.defval);
											break;
										case "InputRecordFrameInterval3":
											eventOptions.InputRecordFrameInterval3 = sid.defval;
											break;
										case "InputRecordPreTime4":
											eventOptions.InputRecordPreTime4 = Convert.ToByte(sid.defval);
											break;
										case "InputRecordFrameInterval4":
											eventOptions.InputRecordFrameInterval4 = sid.defval;
											break;
										case "MotionRecordPreTime":
											eventOptions.MotionRecordPreTime = Convert.ToByte(sid.defval);
											break;
										case "MotionRecordFrameInterval":
											eventOptions.MotionRecordFrameInterval = sid.defval;
											break;
										case "InputPTZEnabled":
											eventOptions.InputPTZEnabled = sid.Check;
											break;
										case "InputPTZFunction":
											// Like the mail servers, PTZ functions are stored one
											// above the selected index.
											eventOptions.InputPTZFunction = Convert.ToByte(sid.selvalIndex + 1);
											break;
										case "InputPTZLine":
											eventOptions.InputPTZLine = Convert.ToUInt32(sid.defval);
											break;
										case "InputPTZTime":
											eventOptions.InputPTZTime = Convert.ToByte(sid.defval);
											break;
										case "InputPTZEnabled2":
											eventOptions.InputPTZEnabled2 = sid.Check;
											break;
										case "InputPTZFunction2":
											eventOptions.InputPTZFunction2 = Convert.ToByte(sid.selvalIndex + 1);
											break;
										case "InputPTZLine2":
											eventOptions.InputPTZLine2 = Convert.ToUInt32(sid.defval);
											break;
										case "InputPTZTime2":
											eventOptions.InputPTZTime2 = Convert.ToByte(sid.defval);
											break;
										case "InputPTZEnabled3":
											eventOptions.InputPTZEnabled3 = sid.Check;
											break;
										case "InputPTZFunction3":
											eventOptions.InputPTZFunction3 = Convert.ToByte(sid.selvalIndex + 1);
											break;
										case "InputPTZLine3":
											eventOptions.InputPTZLine3 = Convert.ToUInt32(sid.defval);
											break;
										case "InputPTZTime3":
											eventOptions.InputPTZTime3 = Convert.ToByte(sid.defval);
											break;
										case "InputPTZEnabled4":
											eventOptions.InputPTZEnabled4 = sid.Check;
											break;
										case "InputPTZFunction4":
											eventOptions.InputPTZFunction4 = Convert.ToByte(sid.selvalIndex + 1);
											break;
										case "InputPTZLine4":
											eventOptions.InputPTZLine4 = Convert.ToUInt32(sid.defval);
											break;
										case "InputPTZTime4":
											eventOptions.InputPTZTime4 = Convert.ToByte(sid.defval);
											break;
										default:
											break;
									}
								}
								needToSetEventOptions = true;
								break;
							#endregion секция Events

							#region секция Schedule
							//Если группа опций = Schedule
							case "Schedule.":
								// The schedule is written at once, on every pass, and its result
								// goes into rcode. Any later setter in the same pass overwrites
								// that result, so the schedule decides the retry only when no
								// other group is set.
								foreach (SettingsItemDescription sid in optionsGroup[group])
								{
									switch (sid.name)
									{
										case "Schedule":
											// varObj must hold a CamSchedule; any other object
											// throws InvalidCastException and fails the pass.
											rcode = SetSchedule((CamSchedule)sid.varObj);
											break;
									}
								}
								break;
							#endregion секция Schedule

							#region секция Input
							//Если группа опций = Input
							case "Input.":
								foreach (SettingsItemDescription sid in optionsGroup[group])
								{
									switch (sid.name)
									{
										case "InputTrigMode":
											// Only the last InputTrigMode item counts, and it is
											// sent after the group loop through SetInputConfig.
											inputOption = (byte)sid.defval;
											needToSetInputOption = true;
											break;

									}
								}
								break;
							#endregion секция Input
					}
				}
				// Progress only advances on the first pass, so retries neither repeat the
				// percentages nor go past 80.
				if (tryNumber == 1)
				{
					progress += 10;
					OnTemplateLoadingInProgress(this, (byte)progress);
					OnFileUploadInProgress(this, templateName, (byte)progress);
				}

				// Each setter overwrites rcode, so a pass is judged by the last setter that runs.
				// A failure earlier in the same pass does not trigger a retry by itself.
				if (needToSetVideoOptions)
					rcode = SetVideoConfig(videoOptions);
				if (needToSetImageOptions)
					rcode = SetImageOptions(imageOptions);
				if (needToSetSysOptions)
					rcode = SetSysConfig(sysOptions);

				if (tryNumber == 1)
				{
					progress += 10;
					OnTemplateLoadingInProgress(this, (byte)progress);
					OnFileUploadInProgress(this, templateName, (byte)progress);
				}

				if (needToSetMailOptions)
					rcode = SetMailConfig(mailOptions);
				if (needToSetFTPOptions)
					rcode = SetFTPConfig(ftpOptions);
				
				if (tryNumber == 1)
				{
					progress += 10;
					OnTemplateLoadingInProgress(this, (byte)progress);
					OnFileUploadInProgress(this, templateName, (byte)progress);
				}

				if (needToSetTimeOptions)
					rcode = SetTimeConfig(timeOptions);
				if (needToSetUserOptions)
					rcode = SetUserConfig(userOptions);

				if (tryNumber == 1)
				{
					progress += 10;
					OnTemplateLoadingInProgress(this, (byte)progress);
					OnFileUploadInProgress(this, templateName, (byte)progress);
				}

				// RTP, OSD, UPNP, event and input settings form the last batch before networking.
				if (needToSetRTPOptions)
					rcode = SetRTPConfig(rtpOptions);
				if (needToSetOSDOptions)
					rcode = SetNOSDConfig(osdOptions);
				if (needToSetUPNPOptions)
					rcode = SetUPNPConfig(upnpOptions);
				if (needToSetEventOptions)
					rcode = SetEventConfig(eventOptions);
				if (needToSetInputOption)
					rcode = SetInputConfig(inputOption);

				if (tryNumber == 1)
				{
					progress += 10;
					OnTemplateLoadingInProgress(this, (byte)progress);
					OnFileUploadInProgress(this, templateName, (byte)progress);
				}
							
				//смена IP адреса камеры
				if (needToSetNetworkOptions)
				{
					// The current connection string is saved before the write. After a successful
					// write, whatever conString then holds is kept as the new one.
					ConString tmp = (ConString)conString.Clone();
					// Cleared right before the write, so only a signal raised after the network
					// change can end the wait below.
					awaitReconnectEvent.Reset();
					rcode = SetNetworkConfig(netOptions);
					if (rcode == HHERR_CODE.OK)
					{
						ConString newConString = (ConString)conString.Clone();
						// The saved string is put back, so the reboot request goes out with the
						// connection string that was in use before the write; the new one is
						// restored right after.
						conString = tmp;
						if (NeedReboot)
						{
							try
							{
								// During a reboot the template channel gets -1, while the file
								// channel repeats the current percentage.
								OnTemplateLoadingInProgress(this, -1);
								OnFileUploadInProgress(this, templateName, (byte)progress);
								// A failing reboot is ignored, and the code still waits and
								// reconnects.
								RebootCam(RebootInterval);
							}
							catch (Exception) { }
						}
						conString = newConString;
						// Waits up to 90 seconds for the reconnect event, then connects with the
						// new connection string whether or not the event came.
						awaitReconnectEvent.Wait(90000);
						Connect();
						// Clearing NeedReboot stops the block below from rebooting a second time
						// in the same pass.
						NeedReboot = false;
					}
				}
						
				//перезагрузка камеры
				if (NeedReboot)
				{
					try
					{
						OnTemplateLoadingInProgress(this, -1);
						OnFileUploadInProgress(this, templateName, (byte)progress);
						// Reset before the reboot, so the 90-second wait only ends on a signal
						// raised after this point.
						awaitReconnectEvent.Reset();
						RebootCam(RebootInterval);
					}
					catch (Exception) { }
					awaitReconnectEvent.Wait(90000);
					Connect();
				}

				// After the writes, a pending reconnect closes the session and reopens it with
				// video, allowing 30 seconds.
				if (NeedReconnect)
				{
					Disconnect();
					ConnectWithAdditionalFunction(ConnectAdditionalFunction.OpenVideo, new TimeSpan(0, 0, 30));
				}
			}
			catch (Exception ex)
			{
				// The pass's exception is kept as error and rcode is forced to ERR, so the loop
				// tries again while passes remain.
				error = ex;
				rcode = HHERR_CODE.ERR;
			}
		}

		#region Проверка VideoFormat
			// Runs after the loop whatever its outcome: each VideoFormat item is compared with the
			// cached curVideoOptions, and the video stream is reopened when they differ.
			try
			{
				foreach (SettingsItemDescription sid in template)
				{
					if (sid.name == "VideoFormat")
					{
						StreamFormat format = StreamFormat.Unknown;
						// Here only the exact text "H.264" maps to H264 and exact "MPEG4" to
						// MPEG4; any other text maps to MJPEG.
						if (sid.values[sid.selvalIndex] == "H.264")
							format = StreamFormat.H264;
						else if (sid.values[sid.selvalIndex] == "MPEG4")
							format = StreamFormat.MPEG4;
						else
							format = StreamFormat.MJPEG;

						if (this.curVideoOptions.VideoFormat != format)
						{
							// The cache is updated before reconnecting, so curVideoOptions holds
							// the new format even if ReconnectVideoStream then throws.
							this.curVideoOptions.VideoFormat = format;
							ReconnectVideoStream(new TimeSpan(0,0,30));
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any error here is wrapped in CameraStreamReceivingException and leaves without
				// the finished events, even if the settings were already written.
				throw new CameraStreamReceivingException(conString, ex);
			}
		#endregion

			// The template channel reports 100, while the file channel reports the last progress
			// value, for example 80 after a first pass that got through all its checkpoints.
			OnTemplateLoadingInProgress(this, (byte)100);
			OnFileUploadInProgress(this, templateName, (byte)progress);
			// Failure is raised only when every try has been used and the last write failed.
			// Otherwise success is reported and rcode is returned.
			if (tryNumber > 4 && rcode == HHERR_CODE.ERR)
			{
				// Both finished events report false before the exception carries the last pass's
				// error. A template with no tagged items never moves rcode off ERR, so it also
				// ends here, with error null.
				OnTemplateLoadingFinished(this, false);
				OnFileUploadFinished(this, templateName, false);
				throw new CameraTemplateLoadingException(conString, error);
			}
			OnTemplateLoadingFinished(this, true);
			OnFileUploadFinished(this, templateName, true);
			// The returned code is the result of the last setter of the pass that ended the loop.
			return rcode;
		}
		#endregion
    }
}
