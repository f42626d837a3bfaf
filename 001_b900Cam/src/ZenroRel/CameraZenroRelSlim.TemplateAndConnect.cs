/*
 * Implements part of a network camera driver: it builds the settings template, supplies default
 * connection options, resets the device to factory settings and runs the connect, disconnect and
 * reboot lifecycle. GetTemplate temporarily points _conString.channel at each channel in turn, so
 * every per-channel query reads that channel, and then restores the saved channel before building
 * items. The shared status field, together with awaitReconnectEvent and the _needConnectFl,
 * _needReboot and isReconnecting flags, coordinates Connect, Reboot, SetDefaultParameter and
 * RebootDelay. A successful Connect sets awaitReconnectEvent, which releases callers blocked in
 * RebootDelay while the device restarts.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Peldatro.Camera;
using Peldatro.WebSourceView;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;

namespace b900Cam.ZenroRel
{
    public partial class CameraZenroRelSlim : BSeriesBaseCamera
    {
        #region Methods

        /// <summary>
        /// Blocks the caller only while status is Rebooting, for up to 120000 ms (two minutes),
        /// until awaitReconnectEvent is signalled; a successful Connect sets that event. In any
        /// other state it returns at once. On timeout it throws RebootDelayException carrying
        /// nameParam, so the caller's operation name appears in the failure.
        /// </summary>
        private void RebootDelay(bool isAwaitReconnectSet, string nameParam)
        {
            if (status == ConStatus.Rebooting)
            {
                // The event is reset before waiting because Connect leaves it set after every
                // success. Without the reset, Wait would return true immediately and the caller
                // would not wait for the reboot to finish.
                awaitReconnectEvent.Reset();
                if (!awaitReconnectEvent.Wait(120000))
                {
                    // When the caller asks for it, the event is signalled again after a timeout.
                    // Other threads waiting on the same event are then released instead of each
                    // waiting out its own two minutes.
                    if (isAwaitReconnectSet)
                    {
                        awaitReconnectEvent.Set();
                    }
                    throw new RebootDelayException(_conString, nameParam);
                }
            }
        }

        #region SettingsTemplateAndDefault
        /// <summary>
        /// Builds the full settings list: two video profiles with six fields each, six OSD fields,
        /// four audio fields and the user list, plus up to three schedules. Each item's current
        /// value comes from the device. When channelNum is greater than 1, the Device* item types
        /// are used and one value per channel is stored in multiSel, multiVal, multiCheck or
        /// multiStr. Otherwise the scalar fields selvalIndex, defval, Check and defstrval hold the
        /// value of channel 0.
        /// </summary>
        public override List<SettingsItemDescription> GetTemplate()
        {
            // Only the Technician security level passes this check; it runs before any device
            // request is made.
            CheckSecurityLevel((sl) => (sl == UserSecurityLevelType.Technician));
            var tmplList = new List<SettingsItemDescription>();

            try
            {

                // The delegate is assigned through the type name, so it applies to every
                // SettingsItemDescription and not only to the items built here.
                SettingsItemDescription.GetLocalizedText = Messages.ResourceManager.GetString;

                // The per-channel loops below overwrite _conString.channel so that
                // GetAvaliableProfiles, GetOSDConfig and GetAudioOptions each read one channel.
                // The saved value is written back after each loop.
                uint origChannel = _conString.channel;
                // This flag selects the item type for every setting below. With a channelNum of 1
                // or less, only index 0 of each per-channel array is read.
                bool isMultichanDev = channelNum > 1;
                SettingsItemDescription tmpItem = null;
                string fullname = "";

                Dictionary<int, BSeriesVideoOptions[]> allChanProfiles = new Dictionary<int, BSeriesVideoOptions[]>();
                // Two profiles are read, matching the two dictionary keys: key 0 holds each
                // channel's first profile and key 1 holds its second.
                int num_profiles = 2;

                allChanProfiles.Add(0, new BSeriesVideoOptions[channelNum]);
                allChanProfiles.Add(1, new BSeriesVideoOptions[channelNum]);

                //fill profiles
                for (uint i = 0; i < channelNum; i++)
                {
                    _conString.channel = i;
                    // The list is indexed at 0 and 1 and each entry is cast to BSeriesProfile. A
                    // shorter list or a different profile type throws, and the catch at the end
                    // wraps that failure.
                    List<ProfileInfo> prLst = GetAvaliableProfiles();

                    allChanProfiles[0][i] = ((BSeriesProfile)prLst[0]).ProfileOptions;
                    allChanProfiles[1][i] = ((BSeriesProfile)prLst[1]).ProfileOptions;
                }
                _conString.channel = origChannel;

                for (int idxle = 0; idxle < num_profiles; idxle++)
                {
                    // For example, idxle 0 gives "Profile1.", so every video item of the first
                    // profile gets the group "Video.Profile1.".
                    string curProfile = "Profile" + (idxle + 1) + ".";

                    fullname = "Video." + curProfile;
                    if (isMultichanDev)
                    {
                        tmpItem = new SettingsItemDescription(fullname, "VideoFormat", SettingsItemTypes.DeviceList, channelNum);
                        tmpItem.SetValues(new string[] { "H264", "MJPEG" });
                        for (int i = 0; i < allChanProfiles[idxle].Length; i++)
                        {
                            // H264 maps to index 0 and every other format maps to index 1, so any
                            // non-H264 format appears as MJPEG.
                            tmpItem.multiSel[i] = allChanProfiles[idxle][i].VideoFormat == StreamFormat.H264 ? 0 : 1;
                        }
                    }
                    else
                    {
                        tmpItem = new SettingsItemDescription(fullname, "VideoFormat", SettingsItemTypes.StringList, channelNum);
                        tmpItem.SetValues(new string[] { "H264", "MJPEG" });
                        tmpItem.selvalIndex = allChanProfiles[idxle][0].VideoFormat == StreamFormat.H264 ? 0 : 1;
                    }

                    tmpItem.ruPath = "Видео.Профиль" + (idxle + 1) + ".Формат видео";
                    tmpItem.enPath = "Video.Profile" + (idxle + 1) + ".Video format";
                    tmplList.Add(tmpItem);

                    if (isMultichanDev)
                    {
                        tmpItem = new SettingsItemDescription(fullname, "Resolution", SettingsItemTypes.DeviceList, channelNum);
                        // The choice list comes from channel 0's PossibleResolution, split at
                        // commas. For example, "1920x1080,1280x720" becomes two values, and every
                        // channel's current resolution is looked up in that same list.
                        tmpItem.SetValues(allChanProfiles[idxle][0].PossibleResolution.Split(','));
                        for (int i = 0; i < allChanProfiles[idxle].Length; i++)
                        {
                            for (int z = 0; z < tmpItem.values.Length; z++)
                            {
                                // The match is an exact string comparison. A channel whose
                                // ResolutionRepresentation is not in the list keeps whatever
                                // multiSel[i] already held, because nothing is assigned for it.
                                if (tmpItem.values[z] == allChanProfiles[idxle][i].ResolutionRepresentation)
                                {
                                    tmpItem.multiSel[i] = z;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        tmpItem = new SettingsItemDescription(fullname, "Resolution", SettingsItemTypes.StringList, channelNum);
                        // This single-channel branch builds the list and the selection both from
                        // channel 0. If nothing matches, selvalIndex is left as constructed.
                        tmpItem.SetValues(allChanProfiles[idxle][0].PossibleResolution.Split(','));
                        for (int z = 0; z < tmpItem.values.Length; z++)
                        {
                            if (tmpItem.values[z] == allChanProfiles[idxle][0].ResolutionRepresentation)
                            {
                                tmpItem.selvalIndex = z;
                                break;
                            }
                        }
                    }

                    tmpItem.ruPath = "Видео.Профиль" + (idxle + 1) + ".Разрешение";
                    tmpItem.enPath = "Video.Profile" + (idxle + 1) + ".Resolution";
                    tmplList.Add(tmpItem);

                    if (isMultichanDev)
                    {
                        tmpItem = new SettingsItemDescription(fullname, "Bitrate", SettingsItemTypes.DeviceIntVal, channelNum);
                        for (int i = 0; i < allChanProfiles[idxle].Length; i++)
                        {
                            // Convert.ToInt32 throws on a value that cannot be converted or is out
                            // of Int32 range. The outer catch turns that into
                            // CameraTemplateGettingException.
                            tmpItem.multiVal[i] = Convert.ToInt32(allChanProfiles[idxle][i].Bitrate);
                        }
                    }
                    else
                    {
                        tmpItem = new SettingsItemDescription(fullname, "Bitrate", SettingsItemTypes.IntVal, channelNum);
                        // For a single channel, the current bitrate is stored as defval and not in
                        // multiVal.
                        tmpItem.defval = Convert.ToInt32(allChanProfiles[idxle][0].Bitrate);
                    }

                    tmpItem.ruPath = "Видео.Профиль" + (idxle + 1) + ".Битрейт";
                    tmpItem.enPath = "Video.Profile" + (idxle + 1) + ".Bitrate";
                    tmplList.Add(tmpItem);

                    if (isMultichanDev)
                    {
                        tmpItem = new SettingsItemDescription(fullname, "FrameRate", SettingsItemTypes.DeviceIntVal, channelNum);
                        for (int i = 0; i < allChanProfiles[idxle].Length; i++)
                        {
                            tmpItem.multiVal[i] = Convert.ToInt32(allChanProfiles[idxle][i].FrameRate);
                        }
                    }
                    else
                    {
                        tmpItem = new SettingsItemDescription(fullname, "FrameRate", SettingsItemTypes.IntVal, channelNum);
                        tmpItem.defval = Convert.ToInt32(allChanProfiles[idxle][0].FrameRate);
                    }

                    tmpItem.ruPath = "Видео.Профиль" + (idxle + 1) + ".Частота кадров";
                    tmpItem.enPath = "Video.Profile" + (idxle + 1) + ".Frame rate";
                    tmplList.Add(tmpItem);

                    if (isMultichanDev)
                    {
                        tmpItem = new SettingsItemDescription(fullname, "KeyInterval", SettingsItemTypes.DeviceIntVal, channelNum);
                        for (int i = 0; i < allChanProfiles[idxle].Length; i++)
                        {
                            tmpItem.multiVal[i] = Convert.ToInt32(allChanProfiles[idxle][i].KeyInterval);
                        }
                    }
                    else
                    {
                        tmpItem = new SettingsItemDescription(fullname, "KeyInterval", SettingsItemTypes.IntVal, channelNum);
                        tmpItem.defval = Convert.ToInt32(allChanProfiles[idxle][0].KeyInterval);
                    }

                    tmpItem.ruPath = "Видео.Профиль" + (idxle + 1) + ".Интервал между опорными кадрами";
                    tmpItem.enPath = "Video.Profile" + (idxle + 1) + ".Primary frame interval";
                    tmplList.Add(tmpItem);

                    if (isMultichanDev)
                    {
                        tmpItem = new SettingsItemDescription(fullname, "Quality", SettingsItemTypes.DeviceIntVal, channelNum);
                        // Quality is limited to the range 1 to 6 in both branches. Only the limits
                        // are set here; the device value is copied without any clamping.
                        tmpItem.minval = 1;
                        tmpItem.maxval = 6;
                        for (int i = 0; i < allChanProfiles[idxle].Length; i++)
                        {
                            tmpItem.multiVal[i] = Convert.ToInt32(allChanProfiles[idxle][i].Quality);
                        }
                    }
                    else
                    {
                        tmpItem = new SettingsItemDescription(fullname, "Quality", SettingsItemTypes.IntVal, channelNum);
                        tmpItem.minval = 1;
                        tmpItem.maxval = 6;
                        tmpItem.defval = Convert.ToInt32(allChanProfiles[idxle][0].Quality);
                    }

                    tmpItem.ruPath = "Видео.Профиль" + (idxle + 1) + ".Уровень качества";
                    tmpItem.enPath = "Video.Profile" + (idxle + 1) + ".Quality level";
                    tmplList.Add(tmpItem);

                    if (isMultichanDev)
                    {
                        tmpItem = new SettingsItemDescription(fullname, "RateControl", SettingsItemTypes.DeviceList, channelNum);
                        tmpItem.SetValues(new string[] { "CBR", "VBR" });
                        for (int i = 0; i < allChanProfiles[idxle].Length; i++)
                        {
                            // CBR maps to 0 and any other rate control mode maps to 1, which is
                            // shown as VBR.
                            tmpItem.multiSel[i] = allChanProfiles[idxle][i].RateControl == RateControl.CBR ? 0 : 1;
                        }
                    }
                    else
                    {
                        tmpItem = new SettingsItemDescription(fullname, "RateControl", SettingsItemTypes.StringList, channelNum);
                        tmpItem.SetValues(new string[] { "CBR", "VBR" });
                        tmpItem.selvalIndex = allChanProfiles[idxle][0].RateControl == RateControl.CBR ? 0 : 1;
                    }

                    tmpItem.ruPath = "Видео.Профиль" + (idxle + 1) + ".Управление потоком";
                    tmpItem.enPath = "Video.Profile" + (idxle + 1) + ".Rate control";
                    tmplList.Add(tmpItem);

                }

                //для обработки OSD необходимо получить данные со всех каналов
                TextOverlay[] allChanOSD = new TextOverlay[channelNum];
                // The OSD settings are read channel by channel the same way as the profiles, and
                // the saved channel is restored afterwards.
                for (uint i = 0; i < channelNum; i++)
                {
                    _conString.channel = i;
                    allChanOSD[i] = (TextOverlay)GetOSDConfig();
                }
                _conString.channel = origChannel;

                //OSD
                fullname = "OSD.";
                if (isMultichanDev)
                {
                    tmpItem = new SettingsItemDescription(fullname, "OSDBitrate", SettingsItemTypes.DeviceBool, channelNum);
                    for (int i = 0; i < allChanOSD.Length; i++)
                    {
                        tmpItem.multiCheck[i] = allChanOSD[i].IsVisibleBitrate;
                    }
                }
                else
                {
                    tmpItem = new SettingsItemDescription(fullname, "OSDBitrate", SettingsItemTypes.Bool, channelNum);
                    // In the single-channel branch, index 0 is read. If channelNum is 0 the array
                    // is empty, so this access throws and the outer catch wraps it.
                    tmpItem.Check = allChanOSD[0].IsVisibleBitrate;
                }
                tmpItem.ruPath = "OSD.Отображение битрейта";
                tmpItem.enPath = "OSD.Show bitrate";
                tmplList.Add(tmpItem);


                if (isMultichanDev)
                {
                    tmpItem = new SettingsItemDescription(fullname, "OSDDate", SettingsItemTypes.DeviceBool, channelNum);
                    for (int i = 0; i < allChanOSD.Length; i++)
                    {
                        tmpItem.multiCheck[i] = allChanOSD[i].IsVisibleDate;
                    }
                }
                else
                {
                    tmpItem = new SettingsItemDescription(fullname, "OSDDate", SettingsItemTypes.Bool, channelNum);
                    tmpItem.Check = allChanOSD[0].IsVisibleDate;
                }
                tmpItem.ruPath = "OSD.Отображение даты";
                tmpItem.enPath = "OSD.Show date";
                tmplList.Add(tmpItem);

                if (isMultichanDev)
                {
                    tmpItem = new SettingsItemDescription(fullname, "OSDTime", SettingsItemTypes.DeviceBool, channelNum);
                    for (int i = 0; i < allChanOSD.Length; i++)
                    {
                        tmpItem.multiCheck[i] = allChanOSD[i].IsVisibleTime;
                    }
                }
                else
                {
                    tmpItem = new SettingsItemDescription(fullname, "OSDTime", SettingsItemTypes.Bool, channelNum);
                    tmpItem.Check = allChanOSD[0].IsVisibleTime;
                }
                tmpItem.ruPath = "OSD.Отображение времени";
                tmpItem.enPath = "OSD.Show time";
                tmplList.Add(tmpItem);

                if (isMultichanDev)
                {
                    tmpItem = new SettingsItemDescription(fullname, "OSDTitle", SettingsItemTypes.DeviceBool, channelNum);
                    for (int i = 0; i < allChanOSD.Length; i++)
                    {
                        tmpItem.multiCheck[i] = allChanOSD[i].IsVisibleTitle;
                    }
                }
                else
                {
                    tmpItem = new SettingsItemDescription(fullname, "OSDTitle", SettingsItemTypes.Bool, channelNum);
                    tmpItem.Check = allChanOSD[0].IsVisibleTitle;
                }
                tmpItem.ruPath = "OSD.Отображение примечания";
                tmpItem.enPath = "OSD.Show title";
                tmplList.Add(tmpItem);

                if (isMultichanDev)
                {
                    tmpItem = new SettingsItemDescription(fullname, "OSDWeek", SettingsItemTypes.DeviceBool, channelNum);
                    for (int i = 0; i < allChanOSD.Length; i++)
                    {
                        tmpItem.multiCheck[i] = allChanOSD[i].IsVisibleWeek;
                    }
                }
                else
                {
                    tmpItem = new SettingsItemDescription(fullname, "OSDWeek", SettingsItemTypes.Bool, channelNum);
                    tmpItem.Check = allChanOSD[0].IsVisibleWeek;
                }
                tmpItem.ruPath = "OSD.Отображение дня недели";
                tmpItem.enPath = "OSD.Show day of week";
                tmplList.Add(tmpItem);

                if (isMultichanDev)
                {
                    // The title is the only free-text OSD field. Its per-channel text goes into
                    // multiStr, and the 64-character limit set below applies to both branches.
                    tmpItem = new SettingsItemDescription(fullname, "Title", SettingsItemTypes.DeviceStringVal, channelNum);
                    for (int i = 0; i < allChanOSD.Length; i++)
                    {
                        tmpItem.multiStr[i] = allChanOSD[i].Title;
                    }
                }
                else
                {
                    tmpItem = new SettingsItemDescription(fullname, "Title", SettingsItemTypes.StringVal, channelNum);
                    tmpItem.defstrval = allChanOSD[0].Title;
                }
                tmpItem.maxlen = 64;
                tmpItem.ruPath = "OSD.Текст примечания";
                tmpItem.enPath = "OSD.Title text";
                tmplList.Add(tmpItem);


                //Audio
                AudioOptions[] allChanAudio = new AudioOptions[channelNum];
                // The audio options are read per channel using the same swap-and-restore of
                // _conString.channel.
                for (uint i = 0; i < channelNum; i++)
                {
                    _conString.channel = i;
                    allChanAudio[i] = (AudioOptions)GetAudioOptions();
                }
                _conString.channel = origChannel;

                fullname = "Audio.";
                if (isMultichanDev)
                {
                    tmpItem = new SettingsItemDescription(fullname, "AudioOn", SettingsItemTypes.DeviceBool, channelNum);
                    for (int i = 0; i < allChanAudio.Length; i++)
                    {
                        tmpItem.multiCheck[i] = allChanAudio[i].AudioOn;
                    }
                }
                else
                {
                    tmpItem = new SettingsItemDescription(fullname, "AudioOn", SettingsItemTypes.Bool, channelNum);
                    tmpItem.Check = allChanAudio[0].AudioOn;
                }
                tmpItem.ruPath = "Аудио.Звук вкл/выкл";
                tmpItem.enPath = "Аудио.Звук вкл/выкл";
                tmplList.Add(tmpItem);

                if (isMultichanDev)
                {
                    tmpItem = new SettingsItemDescription(fullname, "AudioFormat", SettingsItemTypes.DeviceList, channelNum);
                    tmpItem.SetValues(new string[] { "G711A", "G711U", "G726", "AAC" });
                    for (int i = 0; i < allChanAudio.Length; i++)
                    {
                        // These indexes follow the order given to SetValues: G726 is 2, G711U is
                        // 1, AAC is 3, and anything else, including G711A, falls to 0.
                        if (allChanAudio[i].AudioFormat == StreamFormat.G726)
                        {
                            tmpItem.multiSel[i] = 2;
                        }
                        else if (allChanAudio[i].AudioFormat == StreamFormat.G711U)
                        {
                            tmpItem.multiSel[i] = 1;
                        }
                        else if (allChanAudio[i].AudioFormat == StreamFormat.AAC)
                        {
                            tmpItem.multiSel[i] = 3;
                        }
                        else
                        {
                            tmpItem.multiSel[i] = 0;
                        }
                    }
                }
                else
                {
                    tmpItem = new SettingsItemDescription(fullname, "AudioFormat", SettingsItemTypes.StringList, channelNum);
                    tmpItem.SetValues(new string[] { "G711A", "G711U", "G726", "AAC" });
                    // This is the single-channel form of the same mapping; any format not tested
                    // here is shown as G711A.
                    if (allChanAudio[0].AudioFormat == StreamFormat.G726)
                    {
                        tmpItem.selvalIndex = 2;
                    }
                    else if (allChanAudio[0].AudioFormat == StreamFormat.G711U)
                    {
                        tmpItem.selvalIndex = 1;
                    }
                    else if (allChanAudio[0].AudioFormat == StreamFormat.AAC)
                    {
                        tmpItem.selvalIndex = 3;
                    }
                    else
                    {
                        tmpItem.selvalIndex = 0;
                    }
                }
                tmpItem.ruPath = "Аудио.Кодек аудио";
                tmpItem.enPath = "Audio.Audio codec";
                tmplList.Add(tmpItem);

                if (isMultichanDev)
                {
                    tmpItem = new SettingsItemDescription(fullname, "SampleRate", SettingsItemTypes.DeviceList, channelNum);
                    tmpItem.SetValues(new string[] { "8000", "32000" });
                    for (int i = 0; i < allChanAudio.Length; i++)
                    {
                        // Only exactly 8000 maps to index 0. Any other rate, such as 16000, maps
                        // to index 1 and is shown as 32000.
                        tmpItem.multiSel[i] = allChanAudio[i].SamplingFreq == 8000 ? 0 : 1; //1=32000
                    }
                }
                else
                {
                    tmpItem = new SettingsItemDescription(fullname, "SampleRate", SettingsItemTypes.StringList, channelNum);
                    tmpItem.SetValues(new string[] { "8000", "32000" });
                    tmpItem.selvalIndex = allChanAudio[0].SamplingFreq == 8000 ? 0 : 1; //1=32000
                }
                tmpItem.ruPath = "Аудио.Частота дискретизации";
                tmpItem.enPath = "Audio.Samplerate";
                tmplList.Add(tmpItem);

                if (isMultichanDev)
                {
                    tmpItem = new SettingsItemDescription(fullname, "Source", SettingsItemTypes.DeviceList, channelNum);
                    tmpItem.SetValues(new string[] { "Microphone", "LineIn" });
                    // The display names are set from the same strings as the values, in the same
                    // order, so index 0 always stands for AudioSource.Mic.
                    tmpItem.SetLocalizedValueNames(new string[] { "Microphone", "LineIn" });
                    for (int i = 0; i < allChanAudio.Length; i++)
                    {
                        tmpItem.multiSel[i] = allChanAudio[i].Source == AudioSource.Mic ? 0 : 1;
                    }
                }
                else
                {
                    tmpItem = new SettingsItemDescription(fullname, "Source", SettingsItemTypes.StringList, channelNum);
                    tmpItem.SetValues(new string[] { "Microphone", "LineIn" });
                    tmpItem.SetLocalizedValueNames(new string[] { "Microphone", "LineIn" });
                    tmpItem.selvalIndex = allChanAudio[0].Source == AudioSource.Mic ? 0 : 1;
                }
                tmpItem.ruPath = "Аудио.Источник";
                tmpItem.enPath = "Audio.Source";
                tmplList.Add(tmpItem);

                //Пользователи
                List<IAMUserOptions> allUsers = GetUserConfig();
                fullname = "Users.";
                tmpItem = new SettingsItemDescription(fullname, "UserList", SettingsItemTypes.StringList, channelNum);
                tmpItem.values = new string[allUsers.Count];
                for (int i = 0; i < allUsers.Count; i++)
                {
                    // Each value joins three fields with colons, for example a user "op" at level
                    // 2 becomes "op:<password>:2".
                    tmpItem.values[i] = allUsers[i].username + ":" + allUsers[i].password + ":" + allUsers[i].level;
                    // Users are checked in list order, so selvalIndex ends on the last user whose
                    // level equals User. If there is no such user, it keeps the value it was
                    // constructed with.
                    if (allUsers[i].level == (int)UserSecurityLevelType.User)
                    {
                        tmpItem.selvalIndex = i;
                    }
                }
                tmpItem.ruPath = "Пользователи.Список пользователей";
                tmpItem.enPath = "Users.User list";
                tmplList.Add(tmpItem);

                // Each schedule item is added only when GetSchedule returns a non-null value, so
                // the template holds zero to three schedule entries. The schedule object itself is
                // carried in varObj.
                CamSchedule schedule = GetSchedule(ScheduleTypesZenroRel.RecordMotionSend);
                if (schedule != null)
                {
                    tmpItem = new SettingsItemDescription();
                    tmpItem.varObj = schedule;
                    tmpItem.name = "RecordMotionSendSchedule";
                    tmpItem.group = "Schedules.";
                    tmpItem.ruPath = "Расписания.Расписание записи по детекции движения";
                    tmpItem.enPath = "Schedules.Motion detection recording schedule";
                    tmpItem.type = SettingsItemTypes.Schedule;
                    tmplList.Add(tmpItem);
                }
                schedule = GetSchedule(ScheduleTypesZenroRel.RecordInputSend);
                if (schedule != null)
                {
                    tmpItem = new SettingsItemDescription();
                    tmpItem.varObj = schedule;
                    tmpItem.name = "RecordInputSendSchedule";
                    tmpItem.group = "Schedules.";
                    tmpItem.ruPath = "Расписания.Расписание записи по сенсору";
                    tmpItem.enPath = "Schedules.Sensor detection recording schedule";
                    tmpItem.type = SettingsItemTypes.Schedule;
                    tmplList.Add(tmpItem);
                }
                schedule = GetSchedule(ScheduleTypesZenroRel.RecordPeriodicSend);
                if (schedule != null)
                {
                    tmpItem = new SettingsItemDescription();
                    tmpItem.varObj = schedule;
                    tmpItem.name = "RecordPeriodicSendSchedule";
                    tmpItem.group = "Schedules.";
                    tmpItem.ruPath = "Расписания.Расписание записи периодическое";
                    tmpItem.enPath = "Schedules.Periodic recording schedule";
                    tmpItem.type = SettingsItemTypes.Schedule;
                    tmplList.Add(tmpItem);
                }

            }
            catch (Exception e)
            {
                // Any failure in the steps above, including a bad cast, a failed conversion or a
                // device error, reaches the caller as CameraTemplateGettingException with the
                // original exception inside.
                throw new CameraTemplateGettingException(_conString, e);
            }

            return tmplList;
        }

        /// <summary>
        /// Builds a fresh ConString that holds the settings used after a factory reset. Intercom
        /// models get a fixed default IP; every other model keeps the current IP. The ports are
        /// fixed at 5000 (device), 80 (HTTP) and 554 (RTSP). SetDefaultParameter calls this method
        /// to learn the credentials and address to switch to.
        /// </summary>
        public override IAMDefaultConnectOptions GetDefaultConnectOptions()
        {
            ConString defaultConString = new ConString();
            defaultConString.ip = BCamModels.IsIntercom(CamModel) ? "192.168.0.99" : this._conString.ip;

            defaultConString.port = 5000;
            defaultConString.HttpPort = 80;
            defaultConString.RtspPort = 554;

            //Login
            defaultConString.login = "admin";
            // SetDefaultParameter copies this login and password into the live connection string
            // after a reset.
            defaultConString.password = "admin";

            DefaultConnectOptions defaultOptions = new DefaultConnectOptions();
            defaultOptions.DefaultConString = defaultConString;
            return defaultOptions;
        }

        /// <summary>
        /// Сброс настроек камеры к заводским
        /// </summary>
        /// <param name="isNetworkSettingsNotChange"></param>
        public override void SetDefaultParameter(bool isNetworkSettingsNotChange = false)
        {
            CheckSecurityLevel((sl) => (sl == UserSecurityLevelType.Technician));
            HttpWebRequest request = null;
            CameraResponse cameraResp = null;
            try
            {
                // When network settings must be kept, the factorydefault_cgi endpoint is called;
                // otherwise hardfactorydefault_cgi is called.
                string installdefaultlink = isNetworkSettingsNotChange ? "factorydefault_cgi" : "hardfactorydefault_cgi";

                string address = "http://" + _conString.HttpHost + "/cgi-bin/" + installdefaultlink;
                // The request is built from the current _conString, so it goes to the address and
                // credentials in use before the reset.
                request = HttpSource.GetWebRequest(address, _conString, NetworkTimeouts);
                cameraResp = new CameraResponse(request);

                // The reset counts as failed when the status is not 200 or when the body contains
                // the text "Request failed". The exception thrown here is caught by the general
                // catch below, which aborts the request and wraps the exception in a second
                // SetDefaultCameraParameterException.
                if (cameraResp.ResponseCode != HttpStatusCode.OK || cameraResp.BodyLinesStr.IndexOf("Request failed") >= 0)
                {
                    throw (new SetDefaultCameraParameterException(_conString));
                }
                else
                {
                    //если сетевые настройки не сбрасывались, то оставляем прежние параметры, меняем только логин и пароль
                    ConString defConString = GetDefaultConnectOptions().DefaultConString;
                    // When network settings were kept, the host and ports stay as they were and
                    // only the login and password are replaced. Otherwise the whole default
                    // connection string, including the port numbers, takes over.
                    if (isNetworkSettingsNotChange)
                    {
                        this._conString = (ConString)this._conString.Clone();
                        this._conString.login = defConString.login;
                        this._conString.password = defConString.password;
                    }
                    else
                    {
                        this._conString = defConString;
                    }

                    this.networkSettings.infoFilled = false;
                    // networkFilled stays true only when the network settings were not reset.
                    // infoFilled is cleared in both cases.
                    this.networkSettings.networkFilled = isNetworkSettingsNotChange;

                    // The disconnect and wait happen only when the camera was connected or waiting
                    // for a connection. In any other state, only the stored connection data
                    // changes.
                    if (this.status == ConStatus.ConnectOk || this.status == ConStatus.WaitingForConnect)
                    {
                        this._needReboot = true;
                        // The availability wait is twice _rebootInterval; for example, a 60 s
                        // interval gives a 120 s wait. _needReboot is true only for the duration
                        // of this call and is cleared right after it returns.
                        base.DisconnectAndStartWaitingForAvialability(new TimeSpan(_rebootInterval.Ticks * 2), this.ConnectInterval);
                        this._needReboot = false;
                    }
                }

            }
            catch (ThreadAbortException) { }
            catch (Exception e)
            {
                // The request is aborted only if it was created. This covers both transport errors
                // and the failure thrown above for a bad response.
                if (request != null) { request.Abort(cameraResp); }
                throw (new SetDefaultCameraParameterException(_conString, e));
            }
        }

        #endregion

        #region Connect
        /// <summary>
        /// Connects to the device and moves status through Connecting or ReConnecting to ConnectOk
        /// or ConnectError. It returns HHERR_NONE on success and HHERR_WAITING while a reboot or
        /// device-type change is in progress. Unreachable devices and bad channel numbers get their
        /// own error codes. Failures other than these return codes are thrown as
        /// CameraConnectionException.
        /// </summary>
        public override HHERR_CODE Connect(ConString connectingParams)
        {
            #region Check
            // Missing parameters or an empty IP set the ConnectError status before throwing, so
            // the status never stays at its previous value.
            if (connectingParams == null || connectingParams.ip.IsNullOrEmpty())
            {
                status = ConStatus.ConnectError;
                throw (new ArgumentNullException("connectingParams"));
            }

            // If the camera is already connected with equal parameters, no device call is made.
            // The event is still signalled so that any RebootDelay waiters are released.
            if (status == ConStatus.ConnectOk && _conString.Equals(connectingParams))
            {
                awaitReconnectEvent.Set();
                return HHERR_CODE.HHERR_NONE;
            }
            else if (status == ConStatus.Rebooting)
            {
                // During a reboot the request is only recorded: _needConnectFl marks a pending
                // connect and isReconnecting makes the next attempt report ReConnecting.
                this._needConnectFl = true;
                isReconnecting = true;
                return HHERR_CODE.HHERR_WAITING;
            }
            #endregion

            // isReconnecting, set by Reboot or by the branch above, decides which in-progress
            // status is reported.
            status = isReconnecting ? ConStatus.ReConnecting : ConStatus.Connecting;
            conString = connectingParams;

            try
            {

                // An unreachable device returns HHERR_INITSDKERROR without throwing. It leaves
                // _needConnectFl set and status at ConnectError.
                if (!IsAccessibleCamera(true))
                {
                    _needConnectFl = true;
                    status = ConStatus.ConnectError;
                    return HHERR_CODE.HHERR_INITSDKERROR; //unreachable remote device
                }

                // The cached profile data is cleared before the system config is read from the
                // device.
                availableProfiles = null;
                currentProfile = null;

                BSeriesSystemOptions temp = (BSeriesSystemOptions)GetSysConfig();
                // When the device type has changed, this path returns early and skips
                // FillCamInfoSlim, the channel check, the alarm handlers and base.Connect. A
                // successful change gives ConnectOk and HHERR_NONE; a failed one gives
                // ConnectError and HHERR_WAITING.
                isNeedDeviceTypeChange = IsDeviceTypeChange(temp);
                if (isNeedDeviceTypeChange)
                {
                    if (PerformDeviceTypeChange(temp))
                    {
                        status = ConStatus.ConnectOk;
                        return HHERR_CODE.HHERR_NONE;
                    }
                    else
                    {
                        status = ConStatus.ConnectError;
                        return HHERR_CODE.HHERR_WAITING;
                    }
                }

                // The device info is filled before the channel check, so channelNum is compared
                // only after the device has been queried.
                FillCamInfoSlim();

                // Valid channels run from 0 to channelNum - 1. For example, with channelNum 4,
                // channel 4 returns HHERR_INCORRECTCHANNELNUM.
                if (_conString.channel >= channelNum)
                {
                    status = ConStatus.ConnectError;
                    return HHERR_CODE.HHERR_INCORRECTCHANNELNUM;
                }

                // The motion and sensor alarm connections are restored only when a handler is
                // already attached.
                if (motionDetectorAlarm != null)
                {
                    MotionAlarmConnect(null);
                }
                if (inputAlarm != null)
                {
                    SensorAlarmConnect(null);
                }

                // The base connect runs last. Status becomes ConnectOk only if that call returns
                // without throwing.
                base.Connect(connectingParams);
                status = ConStatus.ConnectOk;
            }
            catch (ThreadAbortException) {
                return HHERR_CODE.HHERR_WAITING;
            }
            catch (Exception e)
            {
                this._needConnectFl = true;
                this.status = ConStatus.ConnectError;
                // The wrapper carries the IP and login of the attempted parameters, not those of
                // the previous connection.
                throw (new CameraConnectionException(connectingParams.ip, connectingParams.login, e));
            }
            // This point is reached only after a full success. The event is set to release
            // RebootDelay waiters, and all pending reconnect, reboot and connect flags are
            // cleared.
            awaitReconnectEvent.Set();
            _needReconnect = false;
            _needReboot = false;
            _needConnectFl = false;
            return HHERR_CODE.HHERR_NONE;
        }

        /// <summary>
        /// Reads the device details in a fixed order. The security level comes first, then the
        /// system config goes to UpdateParams. After that, UpdateCamSupportFunctions and
        /// RegulateTransportProtocolType are called with _camModel and _FirmwareVersion, and the
        /// MAC address is read last. A thread abort returns HHERR_WAITING; any other error is
        /// wrapped as CameraParamsReceptionException.
        /// </summary>
        public virtual HHERR_CODE FillCamInfoSlim()
        {
            try
            {
                securityLevel = GetUserSecurityLevel();

                UpdateParams(GetSysConfig());

                UpdateCamSupportFunctions(_camModel, _FirmwareVersion);

                RegulateTransportProtocolType(_camModel);

                FillCamMAC();
            }
            catch (ThreadAbortException) { return HHERR_CODE.HHERR_WAITING; }
            catch (Exception e)
            {
                throw new CameraParamsReceptionException(_conString, "FillCamInfoSlim", e);
            }

            return HHERR_CODE.HHERR_NONE;
        }
        #endregion

        /// <summary>
        /// Runs four teardown steps, each in its own try block, so a failure in one step is
        /// published through ExceptionManager and does not stop the steps after it. The method
        /// always returns HHERR_NONE, and callers learn about teardown errors only from the
        /// published exceptions.
        /// </summary>
        public override HHERR_CODE Disconnect()
        {
            try
            {
                base.Disconnect();

                // Incoming and outgoing audio are stopped only if each is currently enabled.
                if (isAudioEnabled)
                {
                    StopAudio();
                }

                if (isTalkEnabled)
                {
                    StopOutAudio();
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception e)
            {
                ExceptionManager.Publish(new CamDisconnectException(_conString, e));
            }

            try
            {
                // The camera source is removed even if the base disconnect or the audio stop
                // failed above.
                cameraSourceDelete();
            }
            catch (ThreadAbortException) { }
            catch (Exception e)
            {
                ExceptionManager.Publish(new CamDisconnectException(_conString, e));
            }

            try
            {
                alarmDisconnect();

            }
            catch (ThreadAbortException) { }
            catch (Exception e)
            {
                ExceptionManager.Publish(new CamDisconnectException(_conString, e));
            }

            try
            {
                // Clearing the security level and setting status to Disconnect happen last, after
                // the source and the alarms are gone.
                securityLevel = 0;
                status = ConStatus.Disconnect;
            }
            catch (ThreadAbortException) { }
            catch (Exception e)
            {
                ExceptionManager.Publish(new CamDisconnectException(_conString, e));
            }
            // The PTZ controller reference is dropped outside any try block, so this happens on
            // every call.
            _ptzCtrl = null;

            return HHERR_CODE.HHERR_NONE;
        }

        /// <summary>
        /// Sends restart_cgi to the device unless sendRequestToDevice is false. The
        /// disconnect-and-wait cycle starts only if the camera was ConnectOk on entry. A call made
        /// while status is Rebooting returns at once, so repeated calls do not send a second
        /// restart.
        /// </summary>
        public override void Reboot(TimeSpan rebootInterval, TimeSpan connectInterval, bool sendRequestToDevice = true)
        {
            if (status == ConStatus.Rebooting)
            {
                return;
            }

            // The connected state is captured before the request. The same value then decides both
            // isReconnecting and whether the availability wait starts.
            bool isNeedSendReconnectedStatus = status == ConStatus.ConnectOk;
            HttpWebRequest request = null;
            CameraResponse cameraResp = null;

            if (sendRequestToDevice)
            {
                try
                {
                    string RebootRequestURN = "http://" + _conString.HttpHost + "/cgi-bin/" + "restart_cgi";

                    request = HttpSource.GetWebRequest(RebootRequestURN, _conString, NetworkTimeouts);
                    cameraResp = new CameraResponse(request);
                }
                catch (ThreadAbortException) { }
                catch (Exception e)
                {
                    // The request is aborted only if it was created, then the error is rethrown as
                    // CameraRebootException and no disconnect is performed.
                    if (request != null) { request.Abort(cameraResp); }
                    throw (new CameraRebootException(_conString, e));
                }
            }


            // isReconnecting is also set to false when the camera was not connected, so the next
            // Connect reports Connecting rather than ReConnecting.
            isReconnecting = isNeedSendReconnectedStatus;
            if (isNeedSendReconnectedStatus)
            {
                base.DisconnectAndStartWaitingForAvialability(rebootInterval, connectInterval);
            }
        }

        /// <summary>
        /// Returns a new instance built by the copy constructor from this one.
        /// </summary>
        public override object Clone()
        {
            return new CameraZenroRelSlim(this);
        }
        #endregion
    }
}
