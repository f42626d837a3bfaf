/*
 * Reads and writes a networked camera's motion-detector setup and runs its alarm listener.
 * Parameter tables from the camera become up to four MotionDetectorConfig objects. When the
 * camera's frame boundaries vary by resolution, area bounds are shifted into a frame-relative
 * grid. Writing reverses that shift and sends only changed values as one param.cgi update query.
 * After a successful write the configs are cached, schedules and alarm delays are stored on the
 * camera, and alarmReset restarts the listener. The listener can be shared with other users
 * through jointParameters, where a reference count decides when it is really stopped.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Xml.Serialization;
using IContainer = System.ComponentModel.IContainer;
using Peldatro.ApplicationEnviroment;
using System.Linq;
using VideoSource;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.DirectShowFilterInterfaces;
using Schedule;
using System.Windows.Forms;
using System.Drawing;
using Peldatro.NVR;
using System.Runtime.Serialization;
using Peldatro.WebSourceView;
using System.Collections;
using Peldatro.MotionDetection;

namespace Peldatro.BDSeries
{
	#region BD
    public partial class Camera : Peldatro.Camera.BaseCamera, IJointUseElementProvider, ISerializable
	{
		#region Методы

		#region MotionDetectorConfig
		#region GetMotionDetectorConfigListByResponse

		/// <summary>
		/// Получить список конфигураций датчиков движения по таблице параметров с камеры
		/// </summary>
		/// <returns>Список конфигураций датчиков движения</returns>
		private List<MotionDetectorConfig> GetMotionDetectorConfigListByResponse(Hashtable bodyLines)
		{
			// Detectors are read in order and reading stops at the first detector whose
			// sensitivity or detectionlevel key is missing. The result therefore holds the leading
			// run of detectors the camera reports, at most four.
			var result = new List<MotionDetectorConfig>();
			try
			{
				var monitoredAreaMaxCount = 10;
				ushort motionDetectorIndex = 0;
				for (; motionDetectorIndex < 4; motionDetectorIndex++)
				{
					// Detector 0 uses keys without a number (root.motion.sensitivity) and event
					// e1. Detectors 1 to 3 use root.motion1 to root.motion3 and events e10, e11
					// and e12.
					var containingMotionIndexString = motionDetectorIndex == 0 ? "" : motionDetectorIndex.ToString();
					var containingEventIndex = motionDetectorIndex == 0 ? "1" : (motionDetectorIndex+9).ToString();
					
					var config = new MotionDetectorConfig();
					config.IsScheduleEnabled = true;

					config.IsThresholdEnabled = true;
					config.IsThresholdShared = true;
					config.IsSensitivityShared = true;
					config.IsAlarmDelayShared = true;
					config.IsAreaIntersectPossible = true;
					config.MonitoredAreaMaxCount = monitoredAreaMaxCount;
					config.MonitoredRowCount = 29;
					config.MonitoredColumnCount = 39;
					Point boundsShift = new Point();
					// The default grid is 29 rows by 39 columns. On cameras with variable frame
					// boundaries, "5m" keeps it, "3m" gives 23x31 with a (4,3) shift, and any
					// other resolution name gives 17x29 with a (5,6) shift.
					if (IsVariableFrameBoundaries())
					{
						var resolution = VideoResolution.GetNameByResolution(curVideoOptions.Resolution);
						switch (resolution)
						{
							case "5m":
								break;
							case "3m":
								config.MonitoredRowCount = 23;
								config.MonitoredColumnCount = 31;
								boundsShift = new Point(4, 3);
								break;
							default:
								config.MonitoredRowCount = 17;
								config.MonitoredColumnCount = 29;
								boundsShift = new Point(5, 6);
								break;
						}
					}
					int sensitivity = 0;
					int threshold = 0;
					string key = string.Format("root.motion{0}.sensitivity", containingMotionIndexString);
					if (!bodyLines.ContainsKey(key))
					{
						// A missing key ends the whole loop, not just this detector.
						// motionDetectorIndex then equals the number of configs added, and it
						// becomes motionDetectorCount.
						break;
					}
					sensitivity = Convert.ToInt32(bodyLines[key]);
					key = string.Format("root.motion{0}.detectionlevel", containingMotionIndexString);
					if (!bodyLines.ContainsKey(key))
					{
						break;
					}
					threshold = Convert.ToInt32(bodyLines[key]);

					//alert
					key = string.Format("root.event.e{0}.enabled", containingEventIndex);
					// State is set only when the event key exists. "yes" and "scheduled" both read
					// as Enabled and any other text as Disabled, so a Scheduled state written by
					// CheckDetectorsOnDifferences comes back as Enabled.
					if (bodyLines.ContainsKey(key))
					{
						var enabledString = (string)bodyLines[key];
						var state = MotionDetectorState.Disabled;
						switch (enabledString)
						{
							case "yes":
							case "scheduled":
								state = MotionDetectorState.Enabled;
								break;
							case "no":
								state = MotionDetectorState.Disabled;
								break;
						}
						config.State = state;
						config.IsDetectorOn = state == MotionDetectorState.Enabled;
					}
					// Schedules are kept on the camera object, not read from the device. When this
					// detector has no entry yet, a default of eight tasks spanning 00:00 to
					// 23:59:59 is appended, with only task 7 marked used.
					var motionDetectionScheduleList = cameraTypeSpecificParameters.motionDetectionScheduleList;
					//Расписания
					if (motionDetectorIndex >= motionDetectionScheduleList.Count)
					{
						ScheduleTask[] schedule = new ScheduleTask[8];
						for (int idScheduleTask = 0; idScheduleTask < 8; idScheduleTask++)
						{
							schedule[idScheduleTask] = new ScheduleTask(idScheduleTask,
								new TimeSpan(0, 0, 0),
								new TimeSpan(23, 59, 59))
								{
									IsUsed = (idScheduleTask != 7) ? false : true
								};
						}
						motionDetectionScheduleList.Add(schedule);
					}

					// Tasks are cloned, so edits to the returned config do not touch the stored
					// schedule list.
					config.WeeklySchedule = new Dictionary<int, ScheduleTask>(motionDetectionScheduleList[motionDetectorIndex].Length);
					for (int k = 0; k < motionDetectionScheduleList[motionDetectorIndex].Length; k++)
					{
						config.WeeklySchedule[k] = (ScheduleTask)motionDetectionScheduleList[motionDetectorIndex][k].Clone();
					}
					//Области
					for (var monitoredAreaIndex = 0; monitoredAreaIndex < monitoredAreaMaxCount; monitoredAreaIndex++)
					{
						var isEnabled = false;
						key = string.Format("root.motion{0}.m{1}.enabled", containingMotionIndexString, monitoredAreaIndex);
						// An area counts as enabled only when its key exists and holds anything
						// other than "no". A missing key leaves the area disabled, and it is
						// skipped.
						if (bodyLines.ContainsKey(key))
						{
							isEnabled = ((string)bodyLines[key]) != "no";
						}
						if (!isEnabled)
						{
							continue;
						}
						int top = 0;
						int left = 0;
						int right = 0;
						int bottom = 0;

						key = string.Format("root.motion{0}.m{1}.top", containingMotionIndexString, monitoredAreaIndex);
						if (bodyLines.ContainsKey(key))
						{
							top = Convert.ToInt32(bodyLines[key]);
						}

						key = string.Format("root.motion{0}.m{1}.left", containingMotionIndexString, monitoredAreaIndex);
						if (bodyLines.ContainsKey(key))
						{
							left = Convert.ToInt32(bodyLines[key]);
						}

						key = string.Format("root.motion{0}.m{1}.right", containingMotionIndexString, monitoredAreaIndex);
						if (bodyLines.ContainsKey(key))
						{
							right = Convert.ToInt32(bodyLines[key]);
						}

						key = string.Format("root.motion{0}.m{1}.bottom", containingMotionIndexString, monitoredAreaIndex);
						if (bodyLines.ContainsKey(key))
						{
							bottom = Convert.ToInt32(bodyLines[key]);
						}

						// An area is dropped as empty only when top equals bottom and left equals
						// right. A zero-width or zero-height strip still passes.
						if (top != bottom || left != right)
						{
							MonitoredArea newMonitoredArea = new MonitoredArea();
							newMonitoredArea.IsEnabled = isEnabled;
							// Sensitivity and threshold are read once per detector, so every area
							// of a detector gets the same pair.
							newMonitoredArea.Sensitivity = sensitivity;
							newMonitoredArea.Threshold = threshold;
							// The shift is subtracted on read; CheckDetectorsOnDifferences adds
							// it back when sending Bounds.
							newMonitoredArea.Bounds = new Rectangle(left - boundsShift.X, top - boundsShift.Y, right - left, bottom - top);
							// The alarm delay is not read from the camera. It comes from the
							// per-detector list kept by SetMotionDetectorConfigList, defaulting to
							// 5 when no entry exists for this index.
							newMonitoredArea.AlarmDelay = ProgramMotionDetectionDelayList.Count <= motionDetectorIndex ? 5 : ProgramMotionDetectionDelayList[motionDetectorIndex];
							config.MonitoredAreas.Add(newMonitoredArea);
						}
					}
					result.Add(config);
				}
				// This is left unchanged if an exception is thrown before this point.
				motionDetectorCount = motionDetectorIndex;
			}
			catch (ThreadAbortException)
			{ }
			catch (Exception ex)
			{
				// ThreadAbortException is swallowed above, returning whatever configs were
				// collected so far. Other failures are wrapped with the connection string.
				throw new Peldatro.Camera.CameraParamsReceptionException(conString, "GetMotionDetectionListByResponse", ex, "");
			}
			return result;
		}
		#endregion

		#region SetMotionDetectorConfig
		/// <summary>
		/// Установить концигурацию сенсора движения
		/// </summary>
		/// <param name="value">Концигурация для установки</param>
		public override void SetMotionDetectorConfig(MotionDetectorConfig value)
		{
			// The single config is wrapped as a one-item list, so it is treated as detector 0. In
			// CheckDetectorsOnDifferences the next detector's event is then switched off, and
			// later ones get no parameters.
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			try
			{
				SetMotionDetectorConfigList(new List<MotionDetectorConfig> { value });
			}
			catch (ThreadAbortException)
			{ }
			catch (Peldatro.Camera.PermissionRestrictionException ex)
			{
				// Permission failures pass through unwrapped, while anything else becomes
				// CameraParamsSetException.
				throw ex;
			}
			catch (Exception ex)
			{
				throw new Peldatro.Camera.CameraParamsSetException(_conString, "SetMotionDetectorConfig", ex);
			}
		}
		#endregion

		#region SetMotionDetectorConfigList

		/// <summary>
		/// Устанавливает список конфигураций сенсоров
		/// </summary>
		/// <param name="configList">список конфигураций сенсоров</param>
		public override void SetMotionDetectorConfigList(List<MotionDetectorConfig> configList)
		{
			if (configList == null && configList.Count == 0)
			{
				throw new ArgumentNullException("value");
			}

			// The security level is fetched from the camera once and then kept. Only DIOCtrl may
			// write the configuration.
			if (securityLevel == Peldatro.Camera.UserSecurityLevelType.Undefined)
			{
				securityLevel = GetUserSecurityLevel();
			}
			if (securityLevel != Peldatro.Camera.UserSecurityLevelType.DIOCtrl)
			{
				throw new Peldatro.Camera.PermissionRestrictionException(_conString, securityLevel);
			}

			System.Net.HttpWebRequest[] webRequestArray = null;
			try
			{
				if (IsVariableFrameBoundaries())
				{
					var resolution = VideoResolution.GetNameByResolution(curVideoOptions.Resolution);
					switch (resolution)
					{
						case "5m":
							break;
						case "3m":
							var boundsShift = new Point(4, 3);
							break;
						default:
							boundsShift = new Point(5, 6);
							break;
					}
				}

				// Duplicate areas are removed in place from the caller's configs before diffing,
				// so the sent parameters and the cached clone are built from the same lists.
				RemoveAreasOnRepeat(configList);

				string paramURI = string.Format("http://{0}/cgi-bin/admin/param.cgi?action=update",
						_conString.HttpHost);
				// Only parameters that differ from the last cached configuration are appended,
				// each as &Name=value.
				paramURI += CheckDetectorsOnDifferences(configList, motionDetectorConfigListCache);

				// The helper returns an array of requests for the query. Each response is read in
				// full, and query parts are paired with response lines when their counts match.
				webRequestArray = Peldatro.WebSourceView.HttpSource.GetWebRequestUseCredentionals(
					paramURI, _conString, 512);
				//просмотр ответа
				foreach (System.Net.HttpWebRequest webRequestItem in webRequestArray)
				{
					System.Net.WebResponse webResponse = webRequestItem.GetResponse();
					System.IO.Stream responseStream = webResponse.GetResponseStream();
					System.IO.StreamReader streamReader = new System.IO.StreamReader(responseStream, System.Text.Encoding.UTF8);
					var underLine = streamReader.ReadToEnd();
					
					var answerLines = webRequestItem.Address.ToString().Split('&');
					var underLines = underLine.Split('\n');

					var bodyLines = new Hashtable();
					if (answerLines.Length == underLines.Length && underLines.Length != 0)
					{
						for (var i = 0; i < underLines.Length - 1; i++)
						{
							bodyLines.Add(answerLines[i + 1], underLines[i]);
						}
					}
				}

				// The schedule list is rebuilt from the configs just sent. Each entry holds the
				// WeeklySchedule clones in dictionary order, padded with unused 00:00 to 23:59:59
				// tasks up to eight. For example, three tasks fill slots 0 to 2 and defaults fill
				// slots 3 to 7.
				cameraTypeSpecificParameters.motionDetectionScheduleList = 
					new List<ScheduleTask[]>(configList.Count);
				for (var idMotDetectionScheduleItem = 0; idMotDetectionScheduleItem < configList.Count; idMotDetectionScheduleItem++)
				{
					var motDetConfig = configList[idMotDetectionScheduleItem];

					var newMotDetSchedule = new ScheduleTask[
						Math.Max(motDetConfig.WeeklySchedule.Count, 8)];
					//Скопировать только используемые
					if (motDetConfig.WeeklySchedule != null)
					{
						for (var idNewMotDetSchedule = 0; idNewMotDetSchedule < 
							motDetConfig.WeeklySchedule.Count; idNewMotDetSchedule++)
						{
							newMotDetSchedule[idNewMotDetSchedule] = (ScheduleTask)
								motDetConfig.WeeklySchedule.ElementAt(idNewMotDetSchedule).Value.Clone();
						}
					}
					//Добавить неиспользуемые до полного
					for (var idDefaultMotDetSchedule = motDetConfig.WeeklySchedule.Count; idDefaultMotDetSchedule < 8; 
						idDefaultMotDetSchedule++)
					{
						newMotDetSchedule[idDefaultMotDetSchedule] = new ScheduleTask(idDefaultMotDetSchedule,
							new TimeSpan(0, 0, 0),
							new TimeSpan(23, 59, 59))
							{
								IsUsed = false
							};
					}  
					cameraTypeSpecificParameters.motionDetectionScheduleList.Add(newMotDetSchedule);

					//Задержка одна на все области
					if (motDetConfig.MonitoredAreas.Count != 0)
					{
						if (ProgramMotionDetectionDelayList.Count <= idMotDetectionScheduleItem)
						{
							ProgramMotionDetectionDelayList.Add((ushort)motDetConfig.MonitoredAreas[0].AlarmDelay);
						}
						else
						{
							ProgramMotionDetectionDelayList[idMotDetectionScheduleItem] = (ushort)motDetConfig.MonitoredAreas[0].AlarmDelay;
						}
					}
				}
				// The cache and its timestamp are updated only after every request has been read.
				// alarmReset then rebuilds the listener, and alarmConnect hands it the new
				// schedule list.
				lastTimeUpdateMotionDetectorConfigListCache = DateTime.Now;
				motionDetectorConfigListCache = configList.Clone();
				alarmReset();
			}
			catch (ThreadAbortException)
			{ }
			catch (Exception ex)
			{
				throw new Peldatro.Camera.CameraParamsSetException(_conString, "SetMotionDetectorConfigList", ex);
			}
			finally
			{
				// Requests are aborted on success and failure alike, once their responses have
				// been used.
				if (webRequestArray != null && webRequestArray.Length != 0)
				{
					foreach (System.Net.HttpWebRequest webRequestItem in webRequestArray)
					{
						webRequestItem.Abort();
					}
				}
			}
		}

		/// <summary>
		/// Builds the query suffix for param.cgi. Detectors are walked up to motionDetectorCount
		/// from the last read, not up to the length of the new list. A field is emitted when it has
		/// no old counterpart or its value changed, and Event.Ex.Enabled is always sent.
		/// </summary>
		private string CheckDetectorsOnDifferences(List<MotionDetectorConfig> newConfigList, List<MotionDetectorConfig> oldConfigList)
		{
			string paramValue = "";
			// The shift uses the same resolution table as on read, and it is added back to every
			// bound sent.
			var boundsShift = new Point();
			if (IsVariableFrameBoundaries())
			{
				switch (VideoResolution.GetNameByResolution(curVideoOptions.Resolution))
				{
					case "5m":
						break;
					case "3m":
						boundsShift = new Point(4, 3);
						break;
					default:
						boundsShift = new Point(5, 6);
						break;
				}
			}
			for (int idMotionDetectorCount = 0; idMotionDetectorCount < motionDetectorCount; idMotionDetectorCount++)
			{
				// Numbering matches the read side: detector 0 maps to Motion and E1, detector n to
				// Motionn and E(n+9).
				var motionDetectorNumber = idMotionDetectorCount == 0 ? "" : idMotionDetectorCount.ToString();
				var eventNumber = idMotionDetectorCount == 0 ? "1" : (idMotionDetectorCount + 9).ToString();

				MotionDetectorConfig newConfig = idMotionDetectorCount < newConfigList.Count
					? newConfigList[idMotionDetectorCount]
					: null;
				MotionDetectorConfig oldConfig = idMotionDetectorCount < oldConfigList.Count
					? oldConfigList[idMotionDetectorCount]
					: null;

				// When there is no new config, this detector's event and its action A0 are
				// switched off and the walk ends. Later detectors then get no parameters.
				if (newConfig == null)
				{
					paramValue += string.Format("&Event.E{0}.Actions.A0.Enabled=no", eventNumber);
					paramValue += string.Format("&Event.E{0}.Enabled=no", eventNumber);
					break;
				}
				else if (oldConfig == null || newConfig.IsDetectorOn != oldConfig.IsDetectorOn)
				{
					// Action A0 follows IsDetectorOn, while Event.Ex.Enabled below follows State.
					paramValue += string.Format("&Event.E{0}.Actions.A0.Enabled={1}",
						eventNumber, newConfig.IsDetectorOn ? "yes" : "no");
				}

				var eventEnabled = "no";
				// Scheduled is written as "scheduled". Any state not listed leaves "no".
				switch (newConfig.State)
				{
					case MotionDetectorState.Enabled:
						eventEnabled = "yes";
						break;
					case MotionDetectorState.Disabled:
						eventEnabled = "no";
						break;
					case MotionDetectorState.Scheduled:
						eventEnabled = "scheduled";
						break;
					default:
						break;
				}
				paramValue += string.Format("&Event.E{0}.Enabled={1}", eventNumber, eventEnabled);

				var newMonitored = newConfig.MonitoredAreas;

				var oldMonitored = (oldConfig != null) ? oldConfig.MonitoredAreas : new List<MonitoredArea>();

				//Дефолтные параметры для ранжирования неактивных областей
				var sensitivity = 1;
				var threshold = 1;

				// Sensitivity and threshold come from the first area and are sent once as M0
				// values. A zero in that area is raised to 1 in the caller's object before use.
				// With no areas, both default to 1.
				if (newMonitored.Count > 0)
				{
					if (newMonitored[0].Sensitivity == 0)
					{
						newMonitored[0].Sensitivity = 1;
					}
					if (newMonitored[0].Threshold == 0)
					{
						newMonitored[0].Threshold = 1;
					}
					sensitivity = newMonitored[0].Sensitivity;
					threshold = newMonitored[0].Threshold;
				}

				//Информация о зонах срабатывания
				if (oldMonitored.Count == 0 || sensitivity != oldMonitored[0].Sensitivity)
				{
					paramValue += string.Format("&Motion{0}.M0.Sensitivity={1}",
						motionDetectorNumber, sensitivity);
				}
				if (oldMonitored.Count == 0 || threshold != oldMonitored[0].Threshold)
				{
					paramValue += string.Format("&Motion{0}.M0.DetectionLevel={1}",
						motionDetectorNumber, threshold);
				}

				// Every slot up to MonitoredAreaMaxCount is covered. A slot with an area sends its
				// changed fields, and a slot beyond the list always sends Enabled=no. For example,
				// with a maximum of 10 and two areas, M2 to M9 are disabled.
				for (var idMonAreas = 0; idMonAreas < newConfig.MonitoredAreaMaxCount; idMonAreas++)
				{
					if (idMonAreas < newMonitored.Count)
					{
						//Есть зона, перебираются все свойства

						if (idMonAreas >= oldMonitored.Count ||
						    newMonitored[idMonAreas].IsEnabled != oldMonitored[idMonAreas].IsEnabled)
						{
							paramValue += string.Format("&Motion{0}.M{1}.Enabled={2}",
								motionDetectorNumber, idMonAreas,
								newMonitored[idMonAreas].IsEnabled ? "yes" : "no");
						}
						if (idMonAreas >= oldMonitored.Count ||
						    newMonitored[idMonAreas].Bounds.Top != oldMonitored[idMonAreas].Bounds.Top)
						{
							paramValue += string.Format("&Motion{0}.M{1}.Top={2}",
								motionDetectorNumber, idMonAreas,
								newMonitored[idMonAreas].Bounds.Top + boundsShift.Y);
						}
						if (idMonAreas >= oldMonitored.Count || newMonitored[idMonAreas].Bounds.Left !=
						    oldMonitored[idMonAreas].Bounds.Left)
						{
							paramValue += string.Format("&Motion{0}.M{1}.Left={2}",
								motionDetectorNumber, idMonAreas,
								newMonitored[idMonAreas].Bounds.Left + boundsShift.X);
						}
						// Bounds.Right and Bounds.Bottom are Left+Width and Top+Height, matching
						// the right and bottom values on read.
						if (idMonAreas >= oldMonitored.Count || newMonitored[idMonAreas].Bounds.Right !=
						    oldMonitored[idMonAreas].Bounds.Right)
						{
							paramValue += string.Format("&Motion{0}.M{1}.Right={2}",
								motionDetectorNumber, idMonAreas,
								newMonitored[idMonAreas].Bounds.Right + boundsShift.X);
						}
						if (idMonAreas >= oldMonitored.Count ||
						    newMonitored[idMonAreas].Bounds.Bottom != oldMonitored[idMonAreas].Bounds.Bottom)
						{
							paramValue += string.Format("&Motion{0}.M{1}.Bottom={2}",
								motionDetectorNumber, idMonAreas,
								newMonitored[idMonAreas].Bounds.Bottom + boundsShift.Y);
						}
					}
					else
					{
						paramValue += string.Format("&Motion{0}.M{1}.Enabled=no",
							motionDetectorNumber, idMonAreas);
					}
				}
			}
			return paramValue;
		}

		/// <summary>
		/// Removes repeated areas, compared by Equals, from each config in place, keeping one of
		/// each. Iteration runs over a clone so the live list can shrink, and Remove drops the
		/// first match each time. Example: for A,B,A, the first pass counts 2 and removes the first
		/// A; B and the remaining A then count 1, leaving B,A.
		/// </summary>
		private void RemoveAreasOnRepeat(List<MotionDetectorConfig> configList)
		{

			foreach (var config in configList)
			{
				var testedMonitoredAreas = config.MonitoredAreas.Clone();
				foreach (var area in testedMonitoredAreas)
				{
					var repeatCount = config.MonitoredAreas.Count(item => item.Equals(area));

					if (repeatCount > 1)
					{
						config.MonitoredAreas.Remove(area);
					}
				}
			}
		}

		#endregion
		#endregion

		#region MotionDetector
		/// <summary>
		/// Creates or joins the alarm listener and subscribes this camera's handlers.
		/// lockAlarmListener guards this camera's field and jointUseElementLock guards the shared
		/// parameters. Both locks are taken again when this is called from alarmReset, which
		/// Monitor allows on the same thread.
		/// </summary>
		protected virtual void alarmConnect()
		{
			try
			{
				lock (lockAlarmListener)
				{
					// When a listener is already connected, only the pending AlarmConnect flag is
					// cleared.
					if (alarmListener != null)
					{
						currentJointCommand = currentJointCommand.RemoveFlag(
							BDJointCommandsMessage.AlarmConnect);
						return;
					}

					lock (jointUseElementLock)
					{
						// If another user of the joint element already runs a listener, it is
						// reused and its reference count raised instead of a second one being
						// started.
						if (jointParameters != null &&
							jointParameters.AlarmListener != null)
						{
							jointParameters.CountAlarmListener++;
							alarmListener = jointParameters.AlarmListener;
							alarmListener.AlarmOn += alarmOnOff;
							alarmListener.AlarmOff += alarmOnOff;
							alarmListener.MotionDetectorSignalGet += motionDetector_MotionDetectorSignalGet;
						}
						else
						{
							// A real listener is built only when some detector reports
							// IsDetectorOn or the sensor input is enabled. Otherwise
							// SharedAlarmListenerEmpty is created on the same detector port.
							var isLogicalSensorEnabled = false;
							if (IsMotionDetectorSupport)
							{
								try
								{
									List<MotionDetectorConfig> configList = GetMotionDetectorConfigList();
									foreach (MotionDetectorConfig configItem in configList)
									{
										if (configItem != null && configItem.IsDetectorOn)
										{
											isLogicalSensorEnabled = true;
											break;
										}
									}
								}
								catch (Exception ex)
								{
									throw new Peldatro.Camera.MotionDetectorOnException(_conString, ex);
								}
							}

							if (isLogicalSensorEnabled || isSensorEnabled)
							{
								// motionDetectorCount comes from the last parsed detector list.
								// More than one detector selects the multi-detector listener
								// class, which also receives the count.
								if (motionDetectorCount > 1)
								{
									alarmListener = new SharedAlarmListener_bw20120902NSA(_conString, cameraTypeSpecificParameters.detectorPort, motionDetectorCount);
								}
								else
								{
									alarmListener = new SharedAlarmListener(_conString, cameraTypeSpecificParameters.detectorPort);
								}
								try
								{
									// A failure to enable sensor data is published but does not
									// stop the listener from starting.
									SetSensorDataEnabled(true);
								}
								catch (Exception ex)
								{
									ExceptionManager.Publish(ex);
								}
							}
							else
							{
								alarmListener = new SharedAlarmListenerEmpty(cameraTypeSpecificParameters.detectorPort);
							}
							// Schedules and handlers are attached before Start.
							alarmListener.MotionDetectionSchedule =
								cameraTypeSpecificParameters.motionDetectionScheduleList;
							alarmListener.AlarmOn += alarmOnOff;
							alarmListener.AlarmOff += alarmOnOff;
							alarmListener.MotionDetectorSignalGet += motionDetector_MotionDetectorSignalGet;
							alarmListener.Start();
							// A newly started listener is published for other users, and its
							// reference count is raised by one for this camera.
							if (jointParameters != null)
							{
								jointParameters.AlarmListener = alarmListener;
								jointParameters.CountAlarmListener++;
							}
						}
					}
				}
			}
			catch (ThreadAbortException)
			{ }
			catch (Exception ex)
			{
				throw new Peldatro.Camera.AlarmOnException(_conString, ex);
			}
			// The AlarmConnect flag is cleared only when no exception escaped the block above.
			currentJointCommand = currentJointCommand.RemoveFlag(BDJointCommandsMessage.AlarmConnect);

		}

		/// <summary>
		/// Unsubscribes this camera and releases its share of the listener. The listener is stopped
		/// and disposed only when there are no joint parameters or the shared count drops to zero;
		/// otherwise other users keep it running. This camera's reference is cleared in both cases.
		/// </summary>
		protected virtual void alarmDisconnect()
		{
			try
			{
				lock (lockAlarmListener)
				{
					if (alarmListener == null)
					{
						currentJointCommand = currentJointCommand.RemoveFlag(
							BDJointCommandsMessage.AlarmDisconnect);
						return;
					}

					alarmListener.AlarmOn -= alarmOnOff;
					alarmListener.AlarmOff -= alarmOnOff;
					alarmListener.MotionDetectorSignalGet -= motionDetector_MotionDetectorSignalGet;

					lock (jointUseElementLock)
					{
						bool needSharedAlarmListenerDestroy = true;
						if (jointParameters != null)
						{
							jointParameters.CountAlarmListener--;
							needSharedAlarmListenerDestroy = jointParameters.
								CountAlarmListener == 0;

							if (needSharedAlarmListenerDestroy)
							{
								jointParameters.AlarmListener = null;
							}
						}
						if (needSharedAlarmListenerDestroy)
						{
							alarmListener.Stop();
							alarmListener.Dispose();
						}
					}
					alarmListener = null;
				}
			}
			catch (ThreadAbortException)
			{ }
			catch (Exception ex)
			{
				throw new Peldatro.Camera.AlarmOffException(_conString, ex);
			}
			currentJointCommand = currentJointCommand.RemoveFlag(BDJointCommandsMessage.AlarmDisconnect);

		}

		/// <summary>
		/// Restarts the listener by a disconnect followed by a connect. Nothing happens without a
		/// listener, or while an AlarmConnect or AlarmDisconnect command is still pending, so a
		/// reset never runs on top of those commands. Other users of the joint element are sent
		/// AlarmDisconnect before the restart and AlarmConnect after it.
		/// </summary>
		protected virtual void alarmReset()
		{
			try
			{
				lock (lockAlarmListener)
				{
					if (alarmListener == null)
					{
						return;
					}
					lock (jointUseElementLock)
					{
						if (currentJointCommand.HasFlagOR(BDJointCommandsMessage.AlarmDisconnect,
							BDJointCommandsMessage.AlarmConnect))
						{
							return;
						}
						if (jointParameters != null)
						{
							jointUseElement.SendMessage(this,
								BDJointCommandsMessage.AlarmDisconnect);
						}
						alarmDisconnect();
						alarmConnect();

						if (jointParameters != null)
						{
							jointUseElement.SendMessage(this,
								BDJointCommandsMessage.AlarmConnect);
						}
					}
				}
			}
			catch (ThreadAbortException)
			{ }
			catch (Exception ex)
			{
				throw new Peldatro.Camera.AlarmResetException(_conString, ex);
			}
		}

		/// <summary>
		/// Сработал сенсор, проверить и сделать переход
		/// </summary>
		/// <param name="isSensorAlarmOn">Срабатывание: вкл/выкл</param>
		protected virtual void ptzAlarmEventBySensorDetection(bool isSensorAlarmOn)
		{
			// Only a sensor alarm turning on is acted upon; alarm-off is ignored.
			if (isSensorAlarmOn == false)
			{
				return;
			}
			try
			{
				// The configured PTZ action runs only while isInputDetectionAlarmOn is set. Preset
				// mode breaks any tour and moves to the preset, skipped when ptzCtrl is null. Tour
				// mode does nothing if that tour is already running; otherwise it stops the
				// current tour and starts the requested one.
				if (_ActionOnPTZEvent != null && isInputDetectionAlarmOn == true)
				{
					if (_ActionOnPTZEvent.GoToIfAlarmType == PresetTour.Preset)
					{
						if (ptzCtrl != null)
						{
							BreakTour();
							ptzCtrl.GoToPreset(_ActionOnPTZEvent.GoToIfAlarmNum);
						}
					}
					else
					{
						if (TourStarted == _ActionOnPTZEvent.GoToIfAlarmNum)
						{
							return;
						}
						StopTour();

						ptzController.StartTour(this, _ActionOnPTZEvent.GoToIfAlarmNum);
					}
				}
			}
			catch (ThreadAbortException)
			{ }
			catch (Exception ex)
			{
				throw new Peldatro.Camera.AlarmPTZExecutingException(_conString, ex);
			}
		}

		protected override void OnInputAlarm(object sender, Peldatro.Camera.AlarmStatusChangedArgs args)
		{
			try
			{
				// The raised flag is sampled before the base handler can change it. The PTZ action
				// therefore fires only when a sensor alarm was not already raised.
				var isSensorAlarmOn = isInputDetectionAlarmOnRaised;
				base.OnInputAlarm(sender, args);
				//Тригер переходов
				if (args.AlarmSource == Peldatro.Camera.AlarmType.Sensor && isSensorAlarmOn == false)
				{
					ptzAlarmEventBySensorDetection(args.IsAlarmOn);
				}
			}
			catch (Peldatro.Camera.EventProcessingException ex) { throw ex; }
			catch (ThreadAbortException)
			{ }
			catch (Exception ex)
			{
				// An EventProcessingException from the base handler is rethrown unchanged, while
				// other exceptions are wrapped here.
				throw new Peldatro.Camera.EventProcessingException("InputAlarm", _conString, ex);
			}
		}

		protected virtual void alarmOnOff(object sender, object message)
		{
			try
			{
				// Messages other than AlarmStatusOutput are ignored. A nonzero motion status takes
				// precedence over the sensor status in the same message. A status of 1 means alarm
				// on and any other nonzero value means alarm off, tagged with the detector id.
				if (!(message is AlarmStatusOutput))
				{
					return;
				}
				AlarmStatusOutput value = (AlarmStatusOutput)message;
				if (value.StatusMotionAlarm != 0)
				{
					OnMotionDetectorAlarm(this, new Peldatro.Camera.AlarmStatusChangedArgs(Peldatro.Camera.AlarmType.Motion,
						value.StatusMotionAlarm == 1, (ushort)value.DetectorId));
				}
				else if (value.StatusSensorAlarm != 0)
				{
					OnInputAlarm(this, new Peldatro.Camera.AlarmStatusChangedArgs(Peldatro.Camera.AlarmType.Sensor,
						value.StatusSensorAlarm == 1, (ushort)value.DetectorId));
				}
			}
			catch (ThreadAbortException)
			{ }
			catch (Exception ex)
			{
				// Errors are published instead of thrown, so nothing propagates back into the
				// listener that raised the event.
				ExceptionManager.Publish(new Peldatro.Camera.EventProcessingException("AlarmOnOff", _conString, ex));
			}
		}
		#endregion

		#region MotionDetectorSignal
		protected virtual void motionDetector_MotionDetectorSignalGet(object sender, object signal)
		{
			try
			{
				// Only MotionDetectorPacket signals are forwarded; other objects are ignored.
				if (signal is Peldatro.CameraStream.MotionDetectorPacket)
				{
					OnMotionDetectorPacketReceived((Peldatro.CameraStream.MotionDetectorPacket)signal);
				}
			}
			catch (ThreadAbortException)
			{ }
			catch (Exception ex)
			{
				ExceptionManager.Publish(new Peldatro.Camera.EventProcessingException("MotionDetectorSignalGet", _conString, ex));
			}
		}
		#endregion

		#region CloseVideoStream
		public override void CloseVideoStream()
		{
			// Waits up to 10 seconds for the video stream lock and goes on even without it. The
			// finally block releases the lock only when it was acquired.
			var batchSuccess = Monitor.TryEnter(videoStreamLockObject, 10000);
			try
			{
				base.CloseVideoStream();
				
				// The base stream is closed before the camera source is disconnected. Failures in
				// either step are published, not thrown.
				CameraSourceDisconnect();
			}
			catch (ThreadAbortException)
			{ }
			catch (Exception ex)
			{
				ExceptionManager.Publish(new Peldatro.Camera.CamDisconnectException(_conString, ex));
			}
			finally
			{
				if (batchSuccess) { Monitor.Exit(videoStreamLockObject); }
			}
		}
		#endregion

		#endregion
	}
	#endregion
}
