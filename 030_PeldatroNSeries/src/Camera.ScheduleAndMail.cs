/*
 * Converts weekly schedules between ScheduleElement lists and the camera's text parameters, writes
 * them to the camera over its HTTP param interface, decides from the firmware version string which
 * schedule format applies, and reads the camera's SMTP mail settings. CreateScheduleElement parses
 * one day's camera string into ScheduleElement entries. GetScheduleRequestByDayOfWeek turns a
 * day's entries back into a URL parameter in the matching format, and both share the rule that an
 * end on the next calendar day means 24:00. SetSchedule joins the seven per-day parameters into
 * one update or add request; on 37210-group devices it first queries the camera to find the
 * schedule slot used by the NetStorage event, or to create and link one. GetMailConfig sends one
 * parameter list request and two file reads, fills a MailConfig, and gathers the names of absent
 * keys into one error. Every request goes to conString's address, with the port added only when it
 * is positive and not 80.
 */
using System;
using System.Net;
using System.Threading;
using System.Xml.Serialization;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;
using Peldatro.Camera;
using Peldatro.UPnP;
using Peldatro.WebSourceView;

namespace Peldatro.NSeries
{
	public partial class Camera : BaseCamera
	{
        #region Internal Functions

        /// <summary>
        /// Создаёт элемент расписания
        /// </summary>
        /// <param name="schedule">Расписание</param>
        /// <param name="daySchedule">Список расписания на день</param>
        /// <param name="scheduleLine">Строка с расписанием на день в камерном формате</param>
        /// <param name="dayNumber">Номер дня недели: 0 - Пн, 1 - Вт, 2 - Ср, 3 - Чт, 4 - Пт, 5 - Сб, 6 - Вс</param>
        private void CreateScheduleElement(CamSchedule schedule, List<ScheduleElement> daySchedule, string scheduleLine, int dayNumber)
        {
            // The new format holds several comma-separated intervals; the old format holds exactly
            // three fields: active flag, start and end.
            string[] arrSchedule = scheduleLine.Split(new char[] { ',' });
            // s holds the fragment currently being parsed, so a FormatException can report which
            // text failed to convert.
            string s = "";
            try
            {
                //Если это формат CD и новые модели N3610L/N361MCD
                if (schedule.NewModel)
                {
                    //для каждого интервала в списке
                    foreach (string anArrSchedule in arrSchedule)
                    {
                        // A "none" entry is skipped and adds no element; only real intervals reach
                        // the list.
                        if (anArrSchedule != "none")
                        {
                            // Each interval has the form HH:mm-HH:mm; an entry without a dash
                            // leaves crTime with one element, the index below throws
                            // IndexOutOfRangeException, and it surfaces as
                            // CreateScheduleElementException.
                            string[] crTime = anArrSchedule.Split(new char[] { '-' });

                            //начало расписания
                            s = crTime[0];
                            // ParseExact with a time-only pattern fills in the current date, so
                            // start and end share today's date unless the end is moved forward
                            // below.
                            DateTime start = DateTime.ParseExact(s, "HH:mm", CultureInfo.InvariantCulture);
                            //конец расписания
                            bool dayAdded = false; // если время конца будет 24:00 то в DateTime 00:00 - нужно добавить один день
                            // The HH pattern rejects hour 24, so an end of day is parsed as
                            // midnight and pushed one day forward. Example: 08:00-24:00 gives
                            // start today 08:00 and end tomorrow 00:00;
                            // GetScheduleRequestByDayOfWeek turns that later date back into 24:00.
                            if (crTime[1] == "24:00")
                            {
                                crTime[1] = "00:00";
                                dayAdded = true;
                            }
                            s = crTime[1];
                            DateTime end = DateTime.ParseExact(s, "HH:mm", CultureInfo.InvariantCulture);
                            if (dayAdded)
                                end = end.AddDays(1);

                            //Добавление расписания в список
                            int left = 0;
                            // The per-day left value from the schedule decides whether this day's
                            // intervals are kept; a dayNumber outside 0..6 leaves left at 0.
                            switch (dayNumber)
                            {
                                case 0: left = schedule.leftMonday;
                                    break;
                                case 1: left = schedule.leftTuesday;
                                    break;
                                case 2: left = schedule.leftWednesday;
                                    break;
                                case 3: left = schedule.leftThursday;
                                    break;
                                case 4: left = schedule.leftFriday;
                                    break;
                                case 5: left = schedule.leftSaturday;
                                    break;
                                case 6: left = schedule.leftSunday;
                                    break;
                            }
                            // With left equal to 0 the interval is still parsed, so bad text still
                            // fails, but nothing is added. Every element added in this format is
                            // active.
                            if (left != 0)
                            {
                                daySchedule.Add(new ScheduleElement(start, end, true));
                            }
                        }
                    }
                }
                else
                {
                    // Old format: field 0 is the active flag, and fields 1 and 2 are start and end
                    // as HHmm, e.g. "1,0800,2400". Fewer than three fields throws
                    // IndexOutOfRangeException, which is reported as
                    // CreateScheduleElementException.
                    s = arrSchedule[1];
                    DateTime start = DateTime.ParseExact(s, "HHmm", CultureInfo.InvariantCulture);
                    bool dayAdded = false; // если время конца будет 24:00 то в DateTime 00:00 - нужно добавить один день
                    // Same end-of-day rule as the new format: 2400 becomes 0000 of the next day.
                    if (arrSchedule[2] == "2400")
                    {
                        arrSchedule[2] = "0000";
                        dayAdded = true;
                    }
                    s = arrSchedule[2];
                    DateTime end = DateTime.ParseExact(s, "HHmm", CultureInfo.InvariantCulture);
                    if (dayAdded)
                        end = end.AddDays(1);

                    // Only the flag "1" makes the element active; any other value, such as "0",
                    // yields an inactive element. Each call adds exactly one element in this
                    // format.
                    daySchedule.Add(new ScheduleElement(start, end, arrSchedule[0] == "1" ? true : false));
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (FormatException fe)
            {
                // FormatException comes from ParseExact, and s names the fragment that failed.
                throw new DataConvertException(s, "string", "DateTime", fe);
            }
            catch (Exception exc)
            {
                // Any other failure, such as a missing field, is wrapped together with the
                // connection string.
                throw new CreateScheduleElementException(conString, exc);
            }
        }

        /// <summary>
        /// Обновляет расписание на камере
        /// </summary>
        /// <param name="options">Расписание</param>
        /// <param name="type">Тип расписания</param>
        /// <returns>Код ошибки</returns>
        private HHERR_CODE SetSchedule(CamSchedule options, ScheduleTypes type)
        {
            // On 37210-group devices only the two recording types are written; any other type
            // returns success without contacting the camera.
            if (IsN37210Group)//Для устройств 37210-группы тип всегда RecordAlarmSend или RecordRecordSend
            {
                if ((type != ScheduleTypes.RecordAlarmSend) && (type != ScheduleTypes.RecordRecordSend))
                    return HHERR_CODE.HHERR_OK;
            }

            // Writing needs a security level of at least 2047; below that the method throws
            // instead of returning an error code.
            if ((long)securityLevel < 2047L)
                throw new PermissionRestrictionException(_conString, securityLevel);

            // Both fill calls run on options before any day list is read by
            // GetScheduleRequestByDayOfWeek further down.
            options.FillEveryday();
            options.FillAllDays();

            #region Определяем имя param
            // isNewEntry means a new schedule entry has to be created on the camera instead of updating
            // an existing one. totalSched is the free slot index for it.
            bool isNewEntry = false;
            // totalSched stays -1 unless a free schedule slot is found; eventLinkRequest stays
            // empty except when a new 37210-group entry is needed.
            int totalSched = -1;
            string eventLinkRequest = "";
            HttpWebRequest request = null;
            string urlSuffix = "";
            // Most types map straight to a fixed parameter suffix; AlarmOutTimer shares the
            // AlarmOutSend suffix, so both types write the same camera parameters.
            switch (type)
            {
                case ScheduleTypes.FTPAlarmSend: urlSuffix = "FTPAlarmSend"; break;
                case ScheduleTypes.FTPAlarmPeriod: urlSuffix = "FTPAlarmPeriod"; break;
                case ScheduleTypes.SMTPAlarmSend: urlSuffix = "SMTPAlarmSend"; break;
                case ScheduleTypes.SMTPAlarmPeriod: urlSuffix = "SMTPAlarmPeriod"; break;
                case ScheduleTypes.AlarmOutSend: urlSuffix = "AlarmOutSend"; break;
                case ScheduleTypes.AlarmOutTimer: urlSuffix = "AlarmOutSend"; break;
                case ScheduleTypes.HTTPEventAlarmSend: urlSuffix = "HTTPEventAlarmSend"; break;
                case ScheduleTypes.LEDAlarmSend: urlSuffix = "LEDAlarmSend"; break;
                case ScheduleTypes.MemoryAlarmSend: urlSuffix = "MemoryAlarmSend"; break;
                case ScheduleTypes.MemoryPeriodicalSend: urlSuffix = "MemoryPeriodicalSend"; break;
                case ScheduleTypes.RecordAlarmSend:
                    {
                        // Other devices use the fixed RecordAlarmSend suffix; the break inside the
                        // block leaves the switch.
                        if (!IsN37210Group)//Для устройств не 37210-группы тип устанавливается статически
                        {
                            urlSuffix = "RecordAlarmSend"; break;
                        }
                        else//Для устройств 37210-группы определяем расписание самостоятельно
                        {
                            #region Определяем расписание
                            // These defaults apply when the camera reports no prefix or maximum
                            // count; values read from the response below override them.
                            string schedulePrefix = "S";//Префиксы в АПИ, могут меняться
                            int scheduleMaxCount = 10;
                            string eventListPrefix = "E";
                            int eventListMaxCount = 5;
                            int eventListNumber = 0;
                            string eventServerPrefix = "S";
                            int eventServerMaxCount = 5;
                            int currentNSEventServerIndex = -1;
                            int currentNSEventListIndex = -1;
                            isNewEntry = false;
                            // One list request returns the Schedule, Event.Server and Event.List
                            // groups; BodyLines keys are looked up in lower case, e.g.
                            // root.event.list.e0.schedule for prefix E and index 0.
                            request = HttpSource.GetWebRequest("http://" + conString.ip
                                    + ((conString.port > 0 && conString.port != 80) ? ":" + conString.port.ToString() : "")
                                    + "/cgi-bin/admin/param?action=list&group=Schedule&group=Event.Server&group=Event.List", conString, true, true
                            );
                            CameraResponse resp = new CameraResponse(request);

                            if (resp.BodyLines.ContainsKey(@"root.schedule.prifix"))
                            {
                                schedulePrefix = (string)resp.BodyLines[@"root.schedule.prifix"];
                            }
                            if (resp.BodyLines.ContainsKey(@"root.schedule.maxcnt"))
                            {
                                // Convert.ToInt32 throws on a non-numeric count; this discovery
                                // phase lies outside the try block below, so such errors reach the
                                // caller instead of becoming HHERR_SYSTEM_ERROR.
                                scheduleMaxCount = Convert.ToInt32(resp.BodyLines[@"root.schedule.maxcnt"]);
                            }
                            if (resp.BodyLines.ContainsKey(@"root.event.list.prifix"))
                            {
                                eventListPrefix = (string)resp.BodyLines[@"root.event.list.prifix"];
                            }
                            if (resp.BodyLines.ContainsKey(@"root.event.list.maxcnt"))
                            {
                                eventListMaxCount = Convert.ToInt32(resp.BodyLines[@"root.event.list.maxcnt"]);
                            }
                            if (resp.BodyLines.ContainsKey(@"root.event.server.prifix"))
                            {
                                eventServerPrefix = (string)resp.BodyLines[@"root.event.server.prifix"];
                            }
                            if (resp.BodyLines.ContainsKey(@"root.event.server.maxcnt"))
                            {
                                eventServerMaxCount = Convert.ToInt32(resp.BodyLines[@"root.event.server.maxcnt"]);
                            }
                            //<<Поиск индекса номера отсылки S для Е - события>>
                            for (int i = 0; i < eventServerMaxCount; i++)
                            {
                                // The first event server whose type is ns is taken as the
                                // NetStorage target; any later match is ignored.
                                if (resp.BodyLines.ContainsKey(@"root.event.server." + eventServerPrefix.ToLower() + i.ToString() + ".type"))
                                {
                                    if ((string)resp.BodyLines[@"root.event.server." + eventServerPrefix.ToLower() + i.ToString() + ".type"] == "ns")
                                    {
                                        currentNSEventServerIndex = i;
                                        break;
                                    }
                                }
                            }

                            // Without an ns server there is no recording event to attach a
                            // schedule to, so the method reports success and writes nothing.
                            if (currentNSEventServerIndex == -1)
                            {
                                //Нет NetStorage в списке событий. Событие для записи в NS не задано.
                                return HHERR_CODE.HHERR_OK;
                            }
                            //<<Поиск индекса параметра расписания для Е - события >>
                            for (int i = 0; i < eventListMaxCount; i++)
                            {
                                // The first event list entry that has a schedule key is used: its
                                // value is the index of the schedule it points to, and i is kept
                                // for the link request.
                                if (resp.BodyLines.ContainsKey(@"root.event.list." + eventListPrefix.ToLower() + i.ToString() + ".schedule"))
                                {
                                    eventListNumber = i;
                                    currentNSEventListIndex = Convert.ToInt32(resp.BodyLines[@"root.event.list." + eventListPrefix.ToLower() + i.ToString() + ".schedule"]);
                                    break;
                                }
                            }
                            // No event list entry references a schedule, so a new schedule must be
                            // created and linked; eventListNumber then stays 0.
                            if (currentNSEventListIndex == -1)
                            {
                                isNewEntry = true;
                            }

                            if (isNewEntry)
                            {
                                for (int i = 0; i < scheduleMaxCount; i++)
                                {
                                    // A slot counts as free when its name key is absent. Example:
                                    // with S0 and S1 named and S2 absent, totalSched becomes 2.
                                    if (!resp.BodyLines.ContainsKey(@"root.schedule." + schedulePrefix.ToLower() + i.ToString() + ".name"))
                                    {
                                        totalSched = i;
                                        isNewEntry = true;
                                        break;
                                    }
                                }
                                // Every slot up to the maximum is taken, so nothing is written and
                                // success is returned.
                                if (totalSched == -1)
                                {
                                    //Достигнут максимум расписаний - требуется изменять одно из существующих
                                    return HHERR_CODE.HHERR_OK;
                                }
                                // New entries are written under the prefix plus 0, the index that
                                // the add command's Schedule.S0.Name parameter uses when the
                                // prefix is S.
                                urlSuffix = schedulePrefix + "0";
                                // Links event list entry eventListNumber to the new slot, e.g.
                                // Event.List.E0.Schedule=2; this request is sent before the add
                                // request.
                                eventLinkRequest = "http://" + conString.ip
                                    + ((conString.port > 0 && conString.port != 80) ? ":" + conString.port.ToString() : "")
                                    + "/cgi-bin/admin/param?action=update" + "&Event.List." + eventListPrefix + eventListNumber + ".Schedule=" + totalSched;
                            }
                            else
                            {
                                // For an existing link, parameters are updated in place under the
                                // referenced slot; e.g. prefix S and index 3 give S3.
                                urlSuffix = schedulePrefix + currentNSEventListIndex;
                            }
                            #endregion
                        }
                    }
                    break;
                case ScheduleTypes.RecordRecordSend:
                    {
                        // RecordRecordSend follows the same steps against the Event.Scheduled
                        // group instead of Event.List.
                        if (!IsN37210Group)//Для устройств не 37210-группы тип устанавливается статически
                        {
                            urlSuffix = "RecordRecordSend"; break;
                        }
                        else//Для устройств 37210-группы определяем расписание самостоятельно
                        {
                            #region Определяем расписание
                            string schedulePrefix = "S";//Префиксы в АПИ, могут меняться
                            int scheduleMaxCount = 10;
                            string eventScheduledPrefix = "S";
                            int eventScheduledMaxCount = 5;
                            int eventScheduledNumber = 0;
                            string eventServerPrefix = "S";
                            int eventServerMaxCount = 5;
                            int currentNSEventServerIndex = -1;
                            int currentNSEventScheduledIndex = -1;
                            isNewEntry = false;
                            // Same discovery as the RecordAlarmSend branch, this time reading the
                            // Schedule, Event.Server and Event.Scheduled groups.
                            request = HttpSource.GetWebRequest("http://" + conString.ip
                                    + ((conString.port > 0 && conString.port != 80) ? ":" + conString.port.ToString() : "")
                                    + "/cgi-bin/admin/param?action=list&group=Schedule&group=Event.Server&group=Event.Scheduled", conString, true, true
                            );
                            CameraResponse resp = new CameraResponse(request);

                            if (resp.BodyLines.ContainsKey(@"root.schedule.prifix"))
                            {
                                schedulePrefix = (string)resp.BodyLines[@"root.schedule.prifix"];
                            }
                            if (resp.BodyLines.ContainsKey(@"root.event.scheduled.prifix"))
                            {
                                eventScheduledPrefix = (string)resp.BodyLines[@"root.event.scheduled.prifix"];
                            }
                            if (resp.BodyLines.ContainsKey(@"root.event.scheduled.maxcnt"))
                            {
                                eventScheduledMaxCount = Convert.ToInt32(resp.BodyLines[@"root.event.scheduled.maxcnt"]);
                            }
                            if (resp.BodyLines.ContainsKey(@"root.event.server.prifix"))
                            {
                                eventServerPrefix = (string)resp.BodyLines[@"root.event.server.prifix"];
                            }
                            if (resp.BodyLines.ContainsKey(@"root.event.server.maxcnt"))
                            {
                                eventServerMaxCount = Convert.ToInt32(resp.BodyLines[@"root.event.server.maxcnt"]);
                            }
                            //<<Поиск индекса номера отсылки S для S - события>>
                            for (int i = 0; i < eventServerMaxCount; i++)
                            {
                                // The first ns event server is chosen, as in the branch above.
                                if (resp.BodyLines.ContainsKey(@"root.event.server." + eventServerPrefix.ToLower() + i.ToString() + ".type"))
                                {
                                    if ((string)resp.BodyLines[@"root.event.server." + eventServerPrefix.ToLower() + i.ToString() + ".type"] == "ns")
                                    {
                                        currentNSEventServerIndex = i;
                                        break;
                                    }
                                }
                            }

                            // With no ns server the method returns success and changes nothing.
                            if (currentNSEventServerIndex == -1)
                            {
                                //Нет NetStorage в списке событий. Событие для записи в NS не задано.
                                return HHERR_CODE.HHERR_OK;
                            }
                            //<<Поиск индекса параметра расписания для S - события >>
                            for (int i = 0; i < eventScheduledMaxCount; i++)
                            {
                                // The first Event.Scheduled entry with a schedule key gives both
                                // the entry number and the schedule index it references.
                                if (resp.BodyLines.ContainsKey(@"root.event.scheduled." + eventScheduledPrefix.ToLower() + i.ToString() + ".schedule"))
                                {
                                    eventScheduledNumber = i;
                                    currentNSEventScheduledIndex = Convert.ToInt32(resp.BodyLines[@"root.event.scheduled." + eventScheduledPrefix.ToLower() + i.ToString() + ".schedule"]);
                                    break;
                                }
                            }
                            if (currentNSEventScheduledIndex == -1)
                            {
                                isNewEntry = true;
                            }

                            // Finding a free slot and building the link request mirror the event
                            // list branch, with Event.Scheduled in the parameter path.
                            if (isNewEntry)
                            {
                                for (int i = 0; i < scheduleMaxCount; i++)
                                {
                                    if (!resp.BodyLines.ContainsKey(@"root.schedule." + schedulePrefix.ToLower() + i.ToString() + ".name"))
                                    {
                                        totalSched = i;
                                        isNewEntry = true;
                                        break;
                                    }
                                }
                                if (totalSched == -1)
                                {
                                    //Достигнут максимум расписаний - требуется изменять одно из существующих
                                    return HHERR_CODE.HHERR_OK;
                                }
                                urlSuffix = schedulePrefix + "0";
                                // With the default prefix this yields e.g.
                                // Event.Scheduled.S0.Schedule=2.
                                eventLinkRequest = "http://" + conString.ip
                                    + ((conString.port > 0 && conString.port != 80) ? ":" + conString.port.ToString() : "")
                                    + "/cgi-bin/admin/param?action=update" + "&Event.Scheduled." + eventScheduledPrefix + eventScheduledNumber + ".Schedule=" + totalSched;
                            }
                            else
                            {
                                urlSuffix = schedulePrefix + currentNSEventScheduledIndex;
                            }
                            #endregion
                        }
                    }
                    break;
            }
            #endregion

            // From here on, failures are published through ExceptionManager and turned into
            // HHERR_SYSTEM_ERROR rather than thrown.
            HHERR_CODE res = HHERR_CODE.HHERR_OK;
            string code = "";
            try
            {
                // The link request goes first, so the event entry points at totalSched; its
                // response body is not examined, but an exception from it lands in the catch below
                // and the add request is then not sent.
                if (isNewEntry && !string.IsNullOrWhiteSpace(eventLinkRequest))
                {
                    request = HttpSource.GetWebRequest(eventLinkRequest, conString, true, true);
                    CameraResponse resp = new CameraResponse(request);
                }

                //формируем команду к камере
                if (isNewEntry)
                {
                    // A new entry is created from the Schedule template and named Schedule plus
                    // the slot number, e.g. Schedule2; the day parameters are appended to the same
                    // add request.
                    code += "http://" + conString.ip
                        + ((conString.port > 0 && conString.port != 80) ? ":" + conString.port.ToString() : "")
                        + "/cgi-bin/admin/param?action=add&group=Schedule&template=Schedule&Schedule.S0.Name=Schedule" + totalSched;
                }
                else
                {
                    // An existing entry gets a plain update that carries only the day parameters.
                    code += "http://" + conString.ip
                        + ((conString.port > 0 && conString.port != 80) ? ":" + conString.port.ToString() : "")
                        + "/cgi-bin/admin/param?action=update";
                }
                // Each call appends one &Schedule.<suffix>.<day>=... pair, Monday through Sunday,
                // so one request sets all seven days.
                code += GetScheduleRequestByDayOfWeek(options.Monday, "Mon", urlSuffix);
                code += GetScheduleRequestByDayOfWeek(options.Tuesday, "Tue", urlSuffix);
                code += GetScheduleRequestByDayOfWeek(options.Wednesday, "Wed", urlSuffix);
                code += GetScheduleRequestByDayOfWeek(options.Thursday, "Thu", urlSuffix);
                code += GetScheduleRequestByDayOfWeek(options.Friday, "Fri", urlSuffix);
                code += GetScheduleRequestByDayOfWeek(options.Saturday, "Sat", urlSuffix);
                code += GetScheduleRequestByDayOfWeek(options.Sunday, "Sun", urlSuffix);

                // The response is not inspected; only an exception marks failure.
                request = HttpSource.GetWebRequest(code, conString, true, true);
                CameraResponse response = new CameraResponse(request);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exc)
            {
                // The parameter name in the published exception is the suffix plus ScheduleParams,
                // e.g. SMTPAlarmSendScheduleParams.
                ExceptionManager.Publish(new CameraParamsSetException(conString, urlSuffix + "ScheduleParams", exc));
                res = HHERR_CODE.HHERR_SYSTEM_ERROR;
            }
            return res;
        }

        /// <summary>
        /// Создаёт http-запрос для расписаний по дням недели
        /// </summary>
        /// <param name="dayOfWeek">Массив расписания дня недели</param>
        /// <param name="dayOfWeekShortStr">Короткое обозначение дня недели</param>
        /// <param name="paramSub">Суффикс в имени параметра</param>
        /// <returns>Строка-результат</returns>
        private string GetScheduleRequestByDayOfWeek(List<ScheduleElement> dayOfWeek, string dayOfWeekShortStr, string paramSub)
        {
            //Строка с расписанием на всю неделю в камерном формате
            string _dayOfWeek = string.Empty;

            //Если данная камера относится к поддерживающим новый формат расписания
            if (((cameraSubtype == Peldatro.NSeries.CameraSubtype.CameraDB) && IsScheduleNewFormat.Value)
                || (cameraSubtype == Peldatro.NSeries.CameraSubtype.Megapixel))
            {
                //Строка с расписанием на текущий день в камерном формате
                string curDay = "";

                //Перебираем все элементы расписания
                foreach (ScheduleElement item in dayOfWeek)
                {
                    // CameraDB devices use this format only when IsScheduleNewFormat is set, and
                    // Megapixel devices always do. Each element becomes HH:mm-HH:mm or none plus a
                    // comma, and an end on a later date than the start is written as 24:00; the
                    // trailing comma is then removed, which needs at least one element. Example:
                    // 08:00-12:30 and 13:00 to next-day 00:00 give 08:00-12:30,13:00-24:00.
                    if (!item.Active)
                        curDay += "none,";
                    else
                        curDay += item.Start.ToString("HH:mm", CultureInfo.InvariantCulture) + "-" + ((item.Finish.Date > item.Start.Date) ? "24:00" : item.Finish.ToString("HH:mm", CultureInfo.InvariantCulture)) + ",";
                }

                //Удаляем последнюю запятую
                _dayOfWeek = "&Schedule." + paramSub + "." + dayOfWeekShortStr + "=" + curDay.Remove(curDay.Length - 1);
            }
            else//Для старых камер
            {
                //расписание на текущий день в камерном формате
                string curDay = "";
                // The old format sends only the first element; the list must not be empty, and any
                // further elements are not sent.
                ScheduleElement item = dayOfWeek[0];

                // The active flag comes first as 1 or 0, matching field 0 that
                // CreateScheduleElement reads.
                if (item.Active)
                    curDay += "1,";
                else
                    curDay += "0,";

                // Start and end follow as HHmm, and an end on a later date becomes 2400. Example:
                // inactive 22:00 to next-day 00:00 gives 0,2200,2400.
                curDay += item.Start.ToString("HHmm", CultureInfo.InvariantCulture) + ",";
                curDay += ((item.Finish.Date > item.Start.Date) ? "2400" : item.Finish.ToString("HHmm", CultureInfo.InvariantCulture));
                _dayOfWeek = "&Schedule." + paramSub + "." + dayOfWeekShortStr + "=" + curDay;
            }

            // The result begins with &, ready to be appended to the request URL in SetSchedule.
            return _dayOfWeek;
        }

        /// <summary>
        /// Данная функция сравнивает номер прошивки с 3.1.0 и определяет более старая или новая прошивка
        /// </summary>
        /// <returns>
        /// true - если прошивка новая
        /// false - если прошивка старая
        /// </returns>
        bool IsNewModel()
        {
            // i holds the version part currently being tested.
            int i;
            try
            {
                i = 0;
                //проверяем правильность формата полученного номера прошивки : X.Y.Z.K
                if (sysOptions != null)
                {
                    if (sysOptions.SysVer != "")
                    {
                        // SysVer is split on dots and needs at least four parts; fewer parts, an
                        // empty string or a null sysOptions fall through to false.
                        string[] appver = sysOptions.SysVer.Split(new char[] { '.' });
                        if (appver.Length >= 4)
                        {
                            //Y - Задан номером 1-9
                            string yPart = appver[1];
                            //Z - Задан номером 8-99
                            string zPart = appver[2];
                            int j = 0;
                            // Only the leading digits of a part count, so 2a gives 2. A part that
                            // starts with a non-digit gives an empty substring, int.Parse throws
                            // FormatException, and it is rethrown as SysVerParseException.
                            foreach (char sym in yPart.ToCharArray())
                            {
                                if (sym < '0' || sym > '9') break; j++;
                            }
                            // Decision on the second part: above 1 means new, 0 means new, and 1
                            // needs the third part.
                            i = int.Parse(yPart.Substring(0, j));
                            //если второе число номера прошивки больше 1 - то прошивка новая
                            if (i > 1)
                                return true;
                            //если второе число номера прошивки равно 1
                            if (i == 1)
                            {
                                j = 0;
                                // For a second part of 1, the third part decides: above 6 is new,
                                // below 6 is old, and exactly 6 is settled by GetFWVer3Num.
                                foreach (char sym in zPart.ToCharArray())
                                {
                                    if (sym < '0' || sym > '9') break; j++;
                                }
                                i = int.Parse(zPart.Substring(0, j));
                                //если третье число номера прошивки больше 6 - то прошивка новая
                                if (i > 6)
                                    return true;
                                //если третье число номера прошивки = 6 то необходимо сравнить первое четырехзначное число с 3.1.5.2
                                if (i == 6)
                                {
                                    return GetFWVer3Num() >= 5;
                                }
                                return false;
                            }
                            //если второе число номера прошивки = 0
                            if (i == 0)
                            {
                                //то номер прошивки определен неверно - прошивка новая
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any parse error carries the raw version string in SysVerParseException.
                throw new SysVerParseException(conString, sysOptions.SysVer, ex);
            }

            // Reached when sysOptions is null, or SysVer is empty or has fewer than four parts.
            return false;
        }

        /// <summary>
        /// Возвращает настройки почты
        /// </summary>
        /// <returns>Настройки почты</returns>
        MailConfig GetMailConfig()
        {
            MailConfig set = new MailConfig();
            string Errors = "";
            HttpWebRequest request = null;
            try
            {
                // CD models return null without any request, so callers must handle a null config.
                if (IsCDModel)
                    return null;

                // All SMTP settings come from a single list of the SMTP group.
                request = HttpSource.GetWebRequest("http://" + conString.ip
                        + ((conString.port > 0 && conString.port != 80) ? ":" + conString.port.ToString() : "")
                        + "/cgi-bin/admin/param?action=list&group=SMTP", conString, true, true
                );
                CameraResponse response = new CameraResponse(request);
                // Without root.smtp.enabled the method returns null rather than reporting an
                // error. Only the value on enables mail; any other value disables it.
                if (response.BodyLines.ContainsKey(@"root.smtp.enabled"))
                {
                    if ((string)response.BodyLines[@"root.smtp.enabled"] == "on") set.MailEnabled = true;
                    else set.MailEnabled = false;
                }
                else return null;
                // From here on, each missing key appends a name to Errors, e.g. Host,Port when
                // both are absent, and one exception lists them all after the read. Replace strips
                // the camera's None placeholder text from the value.
                if (response.BodyLines.ContainsKey(@"root.smtp.servername")) set.SmtpServer = ((string)response.BodyLines[@"root.smtp.servername"]).Replace("None", "");
                else Errors = (Errors.Length == 0 ? "" : Errors + ",") + "Host";
                // Convert.ToUInt16 throws on a non-numeric or out-of-range port, which aborts the
                // whole read as CameraParamsReceptionException.
                if (response.BodyLines.ContainsKey(@"root.smtp.serverport")) set.SmtpPort = Convert.ToUInt16((string)response.BodyLines[@"root.smtp.serverport"]);
                else Errors = (Errors.Length == 0 ? "" : Errors + ",") + "Port";
                if (response.BodyLines.ContainsKey(@"root.smtp.serverssl"))
                {
                    if ((string)response.BodyLines[@"root.smtp.serverssl"] == "on") set.SSL = true;
                    else set.SSL = false;
                }
                else Errors = (Errors.Length == 0 ? "" : Errors + ",") + "SSL";
                if (response.BodyLines.ContainsKey(@"root.smtp.rcpttoaddr1")) set.ToMailAddr = ((string)response.BodyLines[@"root.smtp.rcpttoaddr1"]).Replace("None", "");
                else Errors = (Errors.Length == 0 ? "" : Errors + ",") + "Recipient";
                if (response.BodyLines.ContainsKey(@"root.smtp.adminaddr")) set.FromMailAddr = ((string)response.BodyLines[@"root.smtp.adminaddr"]).Replace("None", "");
                else Errors = (Errors.Length == 0 ? "" : Errors + ",") + "Sender";
                if (response.BodyLines.ContainsKey(@"root.smtp.subject")) set.SubjectMail = ((string)response.BodyLines[@"root.smtp.subject"]).Replace("None", "");
                else Errors = (Errors.Length == 0 ? "" : Errors + ",") + "Subject";
                // The message text is taken as is, without the None replacement, and message.txt
                // may replace it further down.
                if (response.BodyLines.ContainsKey(@"root.smtp.message")) set.TextMail = (string)response.BodyLines[@"root.smtp.message"];
                else Errors = (Errors.Length == 0 ? "" : Errors + ",") + "Message";
                if (response.BodyLines.ContainsKey(@"root.smtp.authentication.authenmode")) set.AuthMode = ((string)response.BodyLines[@"root.smtp.authentication.authenmode"]).Replace("None", "");
                else Errors = (Errors.Length == 0 ? "" : Errors + ",") + "AuthMode";
                if (response.BodyLines.ContainsKey(@"root.smtp.authentication.athpopservername")) set.Pop3Server = ((string)response.BodyLines[@"root.smtp.authentication.athpopservername"]).Replace("None", "");
                else Errors = (Errors.Length == 0 ? "" : Errors + ",") + "PopServer";
                // The POP3 user name also serves as the SMTP user; the password below is handled
                // the same way.
                if (response.BodyLines.ContainsKey(@"root.smtp.authentication.athusernam"))
                {
                    set.Pop3User = ((string)response.BodyLines[@"root.smtp.authentication.athusernam"]).Replace("None", "");
                    set.SmtpUser = set.Pop3User;
                }
                else Errors = (Errors.Length == 0 ? "" : Errors + ",") + "PopUser";
                if (response.BodyLines.ContainsKey(@"root.smtp.authentication.athpassword"))
                {
                    set.Pop3Password = ((string)response.BodyLines[@"root.smtp.authentication.athpassword"]).Replace("None", "");
                    set.SmtpPassword = set.Pop3Password;
                }
                else Errors = (Errors.Length == 0 ? "" : Errors + ",") + "PopPwd";
                if (response.BodyLines.ContainsKey(@"root.smtp.alarm.enabled"))
                {
                    if ((string)response.BodyLines[@"root.smtp.alarm.enabled"] == "on") set.MailOnAlarm = true;
                    else set.MailOnAlarm = false;
                }
                else Errors = (Errors.Length == 0 ? "" : Errors + ",") + "MailOnAlarm";
                if (response.BodyLines.ContainsKey(@"root.smtp.alarm.fileattach"))
                {
                    if ((string)response.BodyLines[@"root.smtp.alarm.fileattach"] == "on") set.FileAttach = true;
                    else set.FileAttach = false;
                }
                else Errors = (Errors.Length == 0 ? "" : Errors + ",") + "FileAttach";
                if (response.BodyLines.ContainsKey(@"root.smtp.alarm.imagename")) set.FileName = ((string)response.BodyLines[@"root.smtp.alarm.imagename"]).Replace("None", "");
                else Errors = (Errors.Length == 0 ? "" : Errors + ",") + "FileName";
                if (response.BodyLines.ContainsKey(@"root.smtp.alarm.suffix")) set.FileSuffix = (string)response.BodyLines[@"root.smtp.alarm.suffix"];
                else Errors = (Errors.Length == 0 ? "" : Errors + ",") + "FileSuffix";
                if (response.BodyLines.ContainsKey(@"root.smtp.alarm.motion"))
                {
                    if ((string)response.BodyLines[@"root.smtp.alarm.motion"] == "on") set.MotionTrigger = true;
                    else set.MotionTrigger = false;
                }
                else Errors = (Errors.Length == 0 ? "" : Errors + ",") + "MotionAlarm";
                // The audio trigger is read, and counted as missing, only on Megapixel devices.
                if (cameraSubtype == Peldatro.NSeries.CameraSubtype.Megapixel)
                {
                    if (response.BodyLines.ContainsKey(@"root.smtp.alarm.audio"))
                    {
                        if ((string)response.BodyLines[@"root.smtp.alarm.audio"] == "on") set.AudioTrigger = true;
                        else set.AudioTrigger = false;
                    }
                    else Errors = (Errors.Length == 0 ? "" : Errors + ",") + "AudioAlarm";
                }
                if (response.BodyLines.ContainsKey(@"root.smtp.alarm.sensorin"))
                {
                    if ((string)response.BodyLines[@"root.smtp.alarm.sensorin"] == "on") set.SensorTrigger = true;
                    else set.SensorTrigger = false;
                }
                else Errors = (Errors.Length == 0 ? "" : Errors + ",") + "SensorAlarm";
                // bufferenabled maps to LossTrigger, and a missing key is reported as NetAlarm.
                if (response.BodyLines.ContainsKey(@"root.smtp.alarm.bufferenabled"))
                {
                    if ((string)response.BodyLines[@"root.smtp.alarm.bufferenabled"] == "on") set.LossTrigger = true;
                    else set.LossTrigger = false;
                }
                else Errors = (Errors.Length == 0 ? "" : Errors + ",") + "NetAlarm";
                // Only the image type mpeg4 sets MailVideo; any other type clears it.
                if (response.BodyLines.ContainsKey(@"root.smtp.imagetype"))
                {
                    if ((string)response.BodyLines[@"root.smtp.imagetype"] == "mpeg4") set.MailVideo = true;
                    else set.MailVideo = false;
                }
                else Errors = (Errors.Length == 0 ? "" : Errors + ",") + "MailVideo";
                if (response.BodyLines.ContainsKey(@"root.smtp.periodical.enabled"))
                {
                    if ((string)response.BodyLines[@"root.smtp.periodical.enabled"] == "on") set.PeriodicEnabled = true;
                    else set.PeriodicEnabled = false;
                }
                else Errors = (Errors.Length == 0 ? "" : Errors + ",") + "PeriodicEnabled";
                if (response.BodyLines.ContainsKey(@"root.smtp.periodical.imagename")) set.PeriodicImageName = ((string)response.BodyLines[@"root.smtp.periodical.imagename"]).Replace("None", "");
                else Errors = (Errors.Length == 0 ? "" : Errors + ",") + "PeriodicalImageName";
                if (response.BodyLines.ContainsKey(@"root.smtp.periodical.suffix")) set.PeriodicSuffix = ((string)response.BodyLines[@"root.smtp.periodical.suffix"]).Replace("None", "");
                else Errors = (Errors.Length == 0 ? "" : Errors + ",") + "PeriodicalSuffix";
                if (response.BodyLines.ContainsKey(@"root.smtp.periodical.period"))
                {
                    // The period value schedule sets ScheduledPeriod and any other value clears
                    // it; the alarm period below follows the same rule for ActionPeriod.
                    if ((string)response.BodyLines[@"root.smtp.periodical.period"] == "schedule") set.ScheduledPeriod = true;
                    else set.ScheduledPeriod = false;
                }
                else Errors = (Errors.Length == 0 ? "" : Errors + ",") + "ScheduledPeriod";
                if (response.BodyLines.ContainsKey(@"root.smtp.alarm.period"))
                {
                    if ((string)response.BodyLines[@"root.smtp.alarm.period"] == "schedule") set.ActionPeriod = true;
                    else set.ActionPeriod = false;
                }
                else Errors = (Errors.Length == 0 ? "" : Errors + ",") + "ActionPeriod";
                if (response.BodyLines.ContainsKey(@"root.smtp.periodical.interval"))
                {
                    // The interval is six digits in HHmmss form, e.g. 013000 gives 1 h 30 min 0 s;
                    // a shorter string makes Substring throw, and the read fails.
                    string interval = (string)response.BodyLines[@"root.smtp.periodical.interval"];
                    set.SendInterval = new TimeSpan(int.Parse(interval.Substring(0, 2)), int.Parse(interval.Substring(2, 2)), int.Parse(interval.Substring(4, 2)));
                }
                else Errors = (Errors.Length == 0 ? "" : Errors + ",") + "SendInterval";

                //В сонаправленных по камере прошивках Тема сообщения считывается так:
                request = HttpSource.GetWebRequest("http://" + conString.ip
                        + ((conString.port > 0 && conString.port != 80) ? ":" + conString.port.ToString() : "")
                        + "/cgi-bin/admin/fileread?READ.filePath=/mnt/mtd/subject.txt", conString, true, true
                );
                // subject.txt is read in a separate request after the list, so a failure here also
                // discards the parameters already read.
                response = new CameraResponse(request);
                // The file is taken whole, so text of several lines is kept. An empty file leaves
                // the subject unchanged.
                if (response.BodyLines.Keys.Count != 0)
                    set.SubjectMail = response.BodyLinesStr.Trim();

                //В сонаправленных по камере прошивках Тело письма считывается так:
                request = HttpSource.GetWebRequest("http://" + conString.ip
                        + ((conString.port > 0 && conString.port != 80) ? ":" + conString.port.ToString() : "")
                        + "/cgi-bin/admin/fileread?READ.filePath=/mnt/mtd/message.txt", conString, true, true
                );
                // message.txt is read the same way and replaces the message text.
                response = new CameraResponse(request);
                // The message file replaces the message text the same way, whole.
                if (response.BodyLines.Keys.Count != 0)
                    set.TextMail = response.BodyLinesStr.Trim();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exc)
            {
               // Errors from the requests or conversions are wrapped as MailParams reception
               // failures; any pending Errors list is then not reported.
               throw new CameraParamsReceptionException(_conString, "MailParams", exc);
            }

            finally
            {
                // The last request created is aborted on every exit, including the early return
                // when root.smtp.enabled is missing.
                if (request != null)
                    request.Abort();
            }
            // Missing keys are checked only after a complete read; any missing key turns the
            // otherwise filled config into an exception instead of a partial result.
            if (Errors.Length > 0) throw new CameraParamsReceptionException(_conString, Errors);

            // With no missing keys, the filled config is returned.
            return set;
        }

        #endregion
	}
}
