/*
 * Applies a list of template settings to the camera. LoadTemplate first sorts the entries into
 * lists keyed by their group text, then reads each known settings section from the camera and
 * edits fields whose template value differs, setting a pending flag per section, or per channel
 * and profile. Once every group has been read, the flagged sections are written back in a fixed
 * order over up to two passes. Per-channel reads and writes share state: they point
 * _conString.channel, and ProfileKey for video, at each target in turn and then restore the
 * caller's values. Progress goes out through paired template and file-upload events, and the call
 * ends with NOERROR or with CameraTemplateLoadingException.
 */
using Peldatro.Camera;
using Peldatro.BSeries.CamSettings;
using System;
using System.Collections.Generic;
using VideoSource;

namespace b900Cam.API
{
    public partial class CameraAPI : BSeriesBaseCamera, IAPITransmittedParameters, ITransmittedParameters
    {
        /// <summary>
        /// The work happens in two phases. First come all reads and in-memory edits, group by
        /// group, and no Set call is made until the whole template has been compared. Then the
        /// writes run. A settings section with no group in the template is neither read nor
        /// written. An empty template therefore reads nothing, writes nothing and ends with the
        /// finished events reporting true.
        /// </summary>
        public override HHERR_CODE LoadTemplate(List<SettingsItemDescription> template)
        {
            // Only an admin-level session may apply a template; this check runs before anything is
            // read from or written to the camera.
            CheckSecurityLevel(sl => sl == UserSecurityLevelType.admin);

            // Wait(1) only samples whether the reconnect event is already signalled, with a 1 ms
            // timeout. The result is passed to every rebootDelay call, and the event is put back
            // into this same state at the end of the method.
            bool wear = awaitReconnectEvent.Wait(1);

            // Template entries keyed by their group prefix, for example "Video.Profile1.". Each
            // group is then read from the camera once and edited in one pass.
            var groupedParams = new Dictionary<string, List<SettingsItemDescription>>();

            // Scratch reference to the list created for a group the first time that group appears.
            // Later entries of the same group are added through the dictionary lookup instead.
            List<SettingsItemDescription> val;

            // A null template makes the foreach throw NullReferenceException, and so does a null
            // element in the list when its group is read. Either lands in the catch below and
            // reaches the caller after only the 0 percent report.
            try
            {
                // Both progress events are always raised together with the same percentage, so the
                // template and file-upload listeners stay in step.
                OnTemplateLoadingInProgress(this, 0);
                // templateName is neither a parameter nor a local, so the upload events carry
                // whatever value it holds when this method runs.
                OnFileUploadInProgress(this, templateName, 0);

                // Builds one list per group string. For example, entries (System., CameraTitle),
                // (Time., NTPServer) and (System., X) give "System." → [CameraTitle, X] and
                // "Time." → [NTPServer]. Keys are compared exactly, so an entry whose group is
                // "system." forms its own key, matches no case in the later switch and has no
                // effect.
                foreach (var parm in template)
                {
                    // Entries with no group belong to no settings section and are skipped, so they
                    // never reach the camera.
                    if(parm.group == null)
                        continue;

                    // Within a group, entries keep the order they had in the template. A later
                    // duplicate name overwrites the value set by an earlier one.
                    if (!groupedParams.ContainsKey(parm.group))
                    {
                        val = new List<SettingsItemDescription>();
                        val.Add(parm);
                        // Dictionary.Add throws on a repeated key, so the ContainsKey check above
                        // routes every later entry of an existing group to the else branch.
                        groupedParams.Add(parm.group, val);
                    }
                    else
                        groupedParams[parm.group].Add(parm);
                }

                // Reported once grouping finishes, even when every entry was skipped for having no
                // group.
                OnTemplateLoadingInProgress(this, 5);
                OnFileUploadInProgress(this, templateName, 5);
            }
            catch (Exception ex)
            {
                // Any failure while grouping is passed on to the caller. At that point nothing has
                // been read from or written to the camera.
                throw ex;
            }

            // Holds the figure for the group currently being processed. It is assigned at the
            // start of each group and reported once that group ends.
            int progress;

            // The caller's channel is saved here. Reading and writing per-channel settings
            // repoints _conString.channel, and every such loop must restore it from this value.
            var chan = _conString.channel;
            {
                #region keys settings
                // Each section has a pending flag and the settings object read from the camera.
                // The flag becomes true only when a template value differs from the camera value,
                // and only flagged sections are written back.
                bool sysReboot = false;
                // Stays null when the template has no "System." group or the read throws.
                // sysReboot then stays false, so the write loop never passes null to SetSysConfig.
                SysOptions sysOptions = null;

                bool dtReboot = false;
                // MinValue is only a placeholder. dtReboot becomes true only after dateTime has
                // been read from the camera and then replaced by the parsed template value, so the
                // placeholder itself is never sent.
                DateTime dateTime = DateTime.MinValue;

                bool ntpReboot = false;
                // Kept apart from dtReboot so that a changed NTP server or time zone is sent with
                // SetNTPConfig without resending the date, and a changed date is sent without
                // resending the NTP settings.
                NTPConfig ntpConfig = null;

                bool netReboot = false;
                // Like sysOptions, this stays null unless a "Connection." group was read. The
                // pending flag guards its use in the write loop.
                NetworkOptions netOptions = null;

                bool rtspReboot = false;
                // In this method the RTSP group carries only the port. Any other RTSP entry name
                // falls to the default case and leaves rtspReboot false.
                RTSPConfig rtspConfig = null;

                // Two video profiles per channel, matching the "Video.Profile1." and
                // "Video.Profile2." groups. Profile index 0 is Profile1 and index 1 is Profile2.
                var profileCount = 2;
                // Indexed as [profile, channel]. Each slot marks one profile of one channel that
                // still needs writing, so a retry resends only those.
                bool[,] vidReboot = new bool[profileCount, channelNum];
                // Set only in the write loop, never while reading. It records that some
                // profile-and-channel write failed in the current pass, and it is the value the
                // loop-exit check and the final check use for video.
                bool vidConfigFail = false;
                // Set by the catch blocks of the "Time.", video, "Image." and "Users." groups. It
                // does not stop the write loop, so changes from other groups are still sent. It
                // does make the load fail at the end, even when every write succeeded.
                bool groupReadFail = false;
                // Keyed by profile index 0 or 1. Each value holds one options object per channel,
                // and the dictionary is filled the first time either video group is met.
                Dictionary<int,BSeriesVideoOptions[]> vidOptions = null;

                // Slots 0 to channelNum-1 are per-channel pending flags. The extra slot at index
                // channelNum is not a channel: it is the section-wide failure flag checked after
                // the write loop. With 4 channels, indices 0-3 are channels and index 4 is the
                // failure flag.
                bool[] imgReboot = new bool[channelNum + 1];
                // Filled with one entry per channel when an "Image." group is read. It stays null
                // otherwise, and the image write step then does nothing.
                BSeriesImageOptions[] imgOptions = null;

                // Same layout as imgReboot: one pending flag per overlay channel, then the overlay
                // failure slot at index channelNum.
                bool[] txtReboot = new bool[channelNum + 1];
                TextOverlay[] txtOptions = null;

                bool[] audReboot = new bool[channelNum + 1];
                // Null unless an "Audio." group was read. The audio write step checks this before
                // selecting any channel.
                BSeriesAudioOptions[] audOptions = null;

                // Unlike the other sections, the user flag does not come from a value comparison.
                // It is set once the whole user group has been processed without an exception.
                bool userReboot = false;
                // Holds the camera's own user objects, which are edited in place by position. The
                // same list is later passed whole to SetUserConfig.
                List<IAMUserOptions> userOptions = null;
                #endregion

                // With more than one channel, per-channel template arrays (multiVal, multiSel,
                // multiCheck, multiStr) are indexed by channel. With one channel, the single
                // values (defval, selvalIndex, Check, defstrval) apply to channel 0 only.
                var multi = channelNum > 1;

                // 10 percent marks the start of the per-group read phase. Each group then reports
                // 10 plus its own step.
                OnTemplateLoadingInProgress(this, 10);
                OnFileUploadInProgress(this, templateName, 10);

                // Groups are visited in dictionary enumeration order, not in a fixed section
                // order. Reading never writes, so the order does not affect what reaches the
                // camera.
                foreach (var groupName in groupedParams.Keys)
                {
                    // Progress is reset for every group, so the reported figure is 10 plus that
                    // one group's step (for example 30 after a video group), not a running total.
                    // It can go down from one group to the next.
                    progress = 10;
                    // Each case handles one group string exactly as written in the template,
                    // including the trailing dot. An unknown group reaches default, so its
                    // progress report is the plain 10.
                    switch (groupName)
                    {
                        // The system group is read with GetSysConfig. Among its entries only
                        // CameraTitle changes anything; every other name falls to default.
                        case "System.":
                            #region system settings
                            // A failure while reading or editing a group is swallowed. The
                            // section's flag keeps whatever value it had reached, so a partly
                            // edited object may still be written if its flag was already set.
                            try
                            {
                                // If this read throws, sysOptions stays null and sysReboot stays
                                // false, so the system section is not written.
                                sysOptions = (SysOptions)GetSysConfig();
                                // Entries are applied in template order. If CameraTitle appears
                                // twice, the second comparison runs against the title set by the
                                // first.
                                foreach (var param in groupedParams[groupName])
                                {
                                    switch (param.name)
                                    {
                                        // The title comes from defstrval. A null defstrval
                                        // compared with a non-null SysName counts as different, so
                                        // the title is then set to null and flagged.
                                        case "CameraTitle":
                                            // The camera title is rewritten only when it differs
                                            // exactly from the template string. The comparison is
                                            // ordinal and case-sensitive.
                                            if (sysOptions.SysName != param.defstrval)
                                            {
                                                sysOptions.SysName = param.defstrval;
                                                sysReboot = true;
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                // Reached only when the whole group completes. If the read or an
                                // entry throws, the catch skips this step and the group reports
                                // 10.
                                progress += 5;
                            }
                            catch { }
                            #endregion
                            break;
                        // Unlike the system group, a failure here sets groupReadFail. For example,
                        // a DateTime string that cannot be parsed makes the whole load fail after
                        // the other writes have run.
                        case "Time.":
                            #region datetime settings
                            try
                            {
                                // Both time objects are read before any entry is applied. A
                                // failure in either read skips the whole group and writes neither.
                                dateTime = GetDateTime();
                                ntpConfig = GetNTPConfig();
                                // The three entries write into two objects. DateTime changes
                                // dateTime and dtReboot, while NTPServer and Timezone change
                                // ntpConfig and ntpReboot. Each object is therefore sent only if
                                // one of its own entries differed.
                                foreach (var param in groupedParams[groupName])
                                {
                                    switch (param.name)
                                    {
                                        case "DateTime":
                                            // The camera time is compared through ToString, which
                                            // uses the current culture. The template string must
                                            // match that format exactly to count as unchanged;
                                            // otherwise it is parsed and sent. A string that
                                            // cannot be parsed throws and ends this group's
                                            // processing.
                                            if (dateTime.ToString() != param.defstrval)
                                            {
                                                // Convert.ToDateTime also parses with the current
                                                // culture. The same template can therefore give a
                                                // different time, or fail to parse, on a machine
                                                // with other regional settings.
                                                dateTime = Convert.ToDateTime(param.defstrval);
                                                dtReboot = true;
                                            }
                                            break;
                                        case "NTPServer":
                                            // The NTP server text is compared ordinally. A change
                                            // in letter case alone counts as a difference and
                                            // resends the NTP settings.
                                            if (ntpConfig.ServerURL != param.defstrval)
                                            {
                                                ntpConfig.ServerURL = param.defstrval;
                                                ntpReboot = true;
                                            }
                                            break;
                                        case "Timezone":
                                            // The time zone is stored as the template's selected
                                            // list index, not as an offset value.
                                            if (ntpConfig.TimeZone != param.selvalIndex)
                                            {
                                                // For example, if the template list has its fourth
                                                // entry selected, selvalIndex is 3 and TimeZone is
                                                // set to 3, whatever text that list entry shows.
                                                ntpConfig.TimeZone = param.selvalIndex;
                                                ntpReboot = true;
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                // Only a fully processed time group adds its 5 and reports 15.
                                progress += 5;
                            }
                            catch { groupReadFail = true; }
                            #endregion
                            break;
                        // Several template names map onto differently named NetworkOptions
                        // properties: Mask to Subnet, DomainName to DDNSDomainName, RegName to
                        // DDNSRegname, RegPwd to DDNSPass and DDNSPort to DDNSServerPort.
                        case "Connection.":
                            #region network settings
                            try
                            {
                                // All connection entries edit the same NetworkOptions object,
                                // which is sent in one call. A single differing field therefore
                                // resends the whole network configuration.
                                netOptions = (NetworkOptions)GetNetworkConfig();
                                foreach (var param in groupedParams[groupName])
                                {
                                    switch (param.name)
                                    {
                                        case "DHCPOn":
                                            // DHCPOn reads the template's boolean Check value
                                            // rather than a string or a number.
                                            if (netOptions.DHCPOn != param.Check)
                                            {
                                                netOptions.DHCPOn = param.Check;
                                                netReboot = true;
                                            }
                                            break;
                                        case "IP":
                                            // IP, Mask, Gateway, DNS and DNS2 are copied as text,
                                            // and this method does not parse them as addresses.
                                            // The first string that differs sets netReboot, and
                                            // later differences only edit the same object.
                                            if (netOptions.IP != param.defstrval)
                                            {
                                                netOptions.IP = param.defstrval;
                                                netReboot = true;
                                            }
                                            break;
                                        case "Mask":
                                            if (netOptions.Subnet != param.defstrval)
                                            {
                                                netOptions.Subnet = param.defstrval;
                                                netReboot = true;
                                            }
                                            break;
                                        case "Gateway":
                                            if (netOptions.Gateway != param.defstrval)
                                            {
                                                netOptions.Gateway = param.defstrval;
                                                netReboot = true;
                                            }
                                            break;
                                        case "DNS":
                                            if (netOptions.DNS != param.defstrval)
                                            {
                                                netOptions.DNS = param.defstrval;
                                                netReboot = true;
                                            }
                                            break;
                                        case "DNS2":
                                            if (netOptions.DNS2 != param.defstrval)
                                            {
                                                netOptions.DNS2 = param.defstrval;
                                                netReboot = true;
                                            }
                                            break;
                                        case "DataPort":
                                            // Ports are compared and assigned straight from the
                                            // integer default value, without any range check here.
                                            if (netOptions.DataPort != param.defval)
                                            {
                                                netOptions.DataPort = param.defval;
                                                netReboot = true;
                                            }
                                            break;
                                        case "WebPort":
                                            if (netOptions.WebPort != param.defval)
                                            {
                                                // WebPort follows DataPort: the numeric defval is
                                                // compared and assigned directly.
                                                netOptions.WebPort = param.defval;
                                                netReboot = true;
                                            }
                                            break;
                                        case "DDNSOn":
                                            // The DDNS switch uses Check like DHCPOn. The
                                            // provider, domain, registration name and password
                                            // that follow are separate string fields, and each one
                                            // sets the flag on its own.
                                            if (netOptions.DDNSOn != param.Check)
                                            {
                                                netOptions.DDNSOn = param.Check;
                                                netReboot = true;
                                            }
                                            break;
                                        case "DDNSProvider":
                                            if (netOptions.DDNSProvider != param.defstrval)
                                            {
                                                netOptions.DDNSProvider = param.defstrval;
                                                netReboot = true;
                                            }
                                            break;
                                        case "DomainName":
                                            if (netOptions.DDNSDomainName != param.defstrval)
                                            {
                                                netOptions.DDNSDomainName = param.defstrval;
                                                netReboot = true;
                                            }
                                            break;
                                        case "RegName":
                                            if (netOptions.DDNSRegname != param.defstrval)
                                            {
                                                netOptions.DDNSRegname = param.defstrval;
                                                netReboot = true;
                                            }
                                            break;
                                        case "RegPwd":
                                            if (netOptions.DDNSPass != param.defstrval)
                                            {
                                                // The DDNS password is compared and written like any
                                                // other string field.
                                                netOptions.DDNSPass = param.defstrval;
                                                netReboot = true;
                                            }
                                            break;
                                        case "DDNSPort":
                                            // The DDNS server port comes from defval, the integer
                                            // value, while the other DDNS fields use defstrval.
                                            if (netOptions.DDNSServerPort != param.defval)
                                            {
                                                netOptions.DDNSServerPort = param.defval;
                                                netReboot = true;
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                // Adds 5, so a completed connection group reports 15.
                                progress += 5;
                            }
                            catch { }
                            #endregion
                            break;
                        // The RTSP group is read with GetRTSPConfig. Its write uses SetRTSPConfig,
                        // and the write loop checks that call for NOERROR.
                        case "RTSP.":
                            #region rtsp settings
                            try
                            {
                                rtspConfig = GetRTSPConfig();
                                foreach (var param in groupedParams[groupName])
                                {
                                    switch (param.name)
                                    {
                                        case "RTSPPort":
                                            // The comparison uses the full integer value, but the
                                            // assignment truncates it to ushort. For example,
                                            // 70000 is stored as 4464, so the written port can
                                            // differ from the template.
                                            if (rtspConfig.RTSPPort != param.defval)
                                            {
                                                rtspConfig.RTSPPort = (ushort)param.defval;
                                                rtspReboot = true;
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                // Adds 5, so a completed RTSP group reports 15.
                                progress += 5;
                            }
                            catch { }
                            #endregion
                            break;
                        // Both profile groups share this block. The profile index p chosen below
                        // picks the vidOptions array and the vidReboot row that the entries edit.
                        case "Video.Profile1.":
                        case "Video.Profile2.":
                            #region video settings
                            try
                            {
                                // The two video groups share one read. Whichever profile group
                                // comes first reads both profiles for every channel, and the
                                // second group reuses that data.
                                if (vidOptions == null)
                                {
                                    // Keys 0 and 1 match the profile index p used here and the
                                    // ProfileKey text "0" and "1" set when writing.
                                    vidOptions = new Dictionary<int, BSeriesVideoOptions[]>();
                                    vidOptions.Add(0, new BSeriesVideoOptions[channelNum]);
                                    vidOptions.Add(1, new BSeriesVideoOptions[channelNum]);
                                    // For example, with channelNum 3 the loop reads channels 0, 1
                                    // and 2, filling slots [0][0..2] for Profile1 and [1][0..2]
                                    // for Profile2.
                                    for (uint i = 0; i < channelNum; i++)
                                    {
                                        // GetAvaliableProfiles reads for the current
                                        // _conString.channel, so the channel is switched per
                                        // iteration and restored afterwards. Slots [0] and [1] of
                                        // the result are taken as Profile1 and Profile2.
                                        _conString.channel = i;
                                        // A profile that is not a BSeriesProfile makes the cast
                                        // throw, and the group is then counted as failed through
                                        // groupReadFail.
                                        var profiles = GetAvaliableProfiles();
                                        vidOptions[0][i] = ((BSeriesProfile)profiles[0]).ProfileOptions;
                                        vidOptions[1][i] = ((BSeriesProfile)profiles[1]).ProfileOptions;
                                    }
                                    _conString.channel = chan;
                                }

                                // Any video group other than "Video.Profile1." is treated as
                                // profile index 1.
                                int p = groupName == "Video.Profile1." ? 0 : 1;

                                // Entries are applied in template order. A later entry for the
                                // same setting compares against values already edited by an
                                // earlier one.
                                foreach (var param in groupedParams[groupName])
                                {
                                    // Removes the profile prefix so both profiles share one set of
                                    // cases. For example, "Profile2.Bitrate" in group 2 becomes
                                    // "Bitrate". A name carrying the other profile's prefix
                                    // matches no case and is ignored.
                                    var pName = param.name.Replace("Profile" + (p + 1) + ".", "");
                                    // An entry named plainly "Bitrate" in either group also
                                    // matches, because Replace leaves a name without the prefix
                                    // unchanged. Replace also removes the prefix wherever it
                                    // occurs in the name, not only at its start.
                                    switch (pName)
                                    {
                                        case "VideoFormat":
                                            // multi was fixed from channelNum before the group
                                            // loop. In multi-channel mode the single-value fields
                                            // are ignored for video, and in single-channel mode
                                            // the per-channel arrays are ignored.
                                            if (multi)
                                            {
                                                // One template selection per channel. multiSel[j] is
                                                // an index into values, so it selects the wanted
                                                // name for channel j.
                                                for (int j = 0; j < vidOptions[p].Length; j++)
                                                {
                                                    // multiSel must have at least channelNum entries,
                                                    // and each must be a valid index into values.
                                                    // Otherwise indexing throws, the rest of this group
                                                    // is skipped and groupReadFail is set.
                                                    if (vidOptions[p][j].VideoFormat.GetName() != param.values[param.multiSel[j]])
                                                    {
                                                        // The enum value is found by matching its GetName
                                                        // text. If no value matches, nothing is assigned and
                                                        // the channel is not flagged, so the camera keeps
                                                        // its format.
                                                        foreach (StreamFormat sf in Enum.GetValues(typeof(StreamFormat)))
                                                        {
                                                            if (sf.GetName() == param.values[param.multiSel[j]])
                                                            {
                                                                // The value is assigned and the slot flagged only
                                                                // for a matched name. The break stops at the first
                                                                // enum value whose GetName text matches.
                                                                vidOptions[p][j].VideoFormat = sf;
                                                                vidReboot[p, j] = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // In single-channel mode only channel 0 is compared,
                                                // using the selected index into values.
                                                if (vidOptions[p][0].VideoFormat.GetName() != param.values[param.selvalIndex])
                                                {
                                                    // In single-channel mode selvalIndex must be a valid
                                                    // index into values, and only vidOptions[p][0] and
                                                    // vidReboot[p, 0] are touched.
                                                    foreach (StreamFormat sf in Enum.GetValues(typeof(StreamFormat)))
                                                    {
                                                        if (sf.GetName() == param.values[param.selvalIndex])
                                                        {
                                                            vidOptions[p][0].VideoFormat = sf;
                                                            vidReboot[p, 0] = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                        // Resolution is chosen from the list like the format, but
                                        // the chosen text is stored directly. Any text in values
                                        // is accepted, with no check against an enum.
                                        case "Resolution":
                                            if (multi)
                                            {
                                                for (int j = 0; j < vidOptions[p].Length; j++)
                                                {
                                                    // Resolution is kept as its text form, so it is
                                                    // copied as a string with no parsing.
                                                    if (vidOptions[p][j].ResolutionRepresentation != param.values[param.multiSel[j]])
                                                    {
                                                        vidOptions[p][j].ResolutionRepresentation = param.values[param.multiSel[j]];
                                                        vidReboot[p, j] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (vidOptions[p][0].ResolutionRepresentation != param.values[param.selvalIndex])
                                                {
                                                    vidOptions[p][0].ResolutionRepresentation = param.values[param.selvalIndex];
                                                    vidReboot[p, 0] = true;
                                                }
                                            }
                                            break;
                                        // Numeric video fields take multiVal per channel in
                                        // multi-channel mode and defval in single-channel mode,
                                        // not the selection list.
                                        case "Bitrate":
                                            if (multi)
                                            {
                                                for (int j = 0; j < vidOptions[p].Length; j++)
                                                {
                                                    // The comparison is numeric. Convert.ToUInt32 then
                                                    // throws for a negative value, and the exception
                                                    // ends processing of this group.
                                                    if (vidOptions[p][j].Bitrate != param.multiVal[j])
                                                    {
                                                        vidOptions[p][j].Bitrate = Convert.ToUInt32(param.multiVal[j]);
                                                        vidReboot[p, j] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // For example, a camera bitrate of 2048 and a defval
                                                // of 4096 differ, so Bitrate becomes 4096 and slot
                                                // [p, 0] is flagged. An equal value leaves the slot
                                                // as it was.
                                                if (vidOptions[p][0].Bitrate != param.defval)
                                                {
                                                    vidOptions[p][0].Bitrate = Convert.ToUInt32(param.defval);
                                                    vidReboot[p, 0] = true;
                                                }
                                            }
                                            break;
                                        // Frame rate follows the bitrate rule: it is compared
                                        // numerically and converted with Convert.ToUInt32, so a
                                        // negative template value throws and ends the group.
                                        case "FrameRate":
                                            if (multi)
                                            {
                                                for (int j = 0; j < vidOptions[p].Length; j++)
                                                {
                                                    if (vidOptions[p][j].FrameRate != param.multiVal[j])
                                                    {
                                                        vidOptions[p][j].FrameRate = Convert.ToUInt32(param.multiVal[j]);
                                                        vidReboot[p, j] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (vidOptions[p][0].FrameRate != param.defval)
                                                {
                                                    vidOptions[p][0].FrameRate = Convert.ToUInt32(param.defval);
                                                    vidReboot[p, 0] = true;
                                                }
                                            }
                                            break;
                                        // Key interval is handled the same way. Each changed
                                        // channel flags only its own [p, j] slot, so other
                                        // channels of the same profile are not resent.
                                        case "KeyInterval":
                                            if (multi)
                                            {
                                                for (int j = 0; j < vidOptions[p].Length; j++)
                                                {
                                                    if (vidOptions[p][j].KeyInterval != param.multiVal[j])
                                                    {
                                                        vidOptions[p][j].KeyInterval = Convert.ToUInt32(param.multiVal[j]);
                                                        vidReboot[p, j] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (vidOptions[p][0].KeyInterval != param.defval)
                                                {
                                                    vidOptions[p][0].KeyInterval = Convert.ToUInt32(param.defval);
                                                    vidReboot[p, 0] = true;
                                                }
                                            }
                                            break;
                                        case "Quality":
                                            if (multi)
                                            {
                                                for (int j = 0; j < vidOptions[p].Length; j++)
                                                {
                                                    // Quality is stored as a byte. Convert.ToByte throws
                                                    // for values outside 0-255 (for example 300), which
                                                    // ends processing of this group with any earlier
                                                    // changes kept.
                                                    if (vidOptions[p][j].Quality != param.multiVal[j])
                                                    {
                                                        vidOptions[p][j].Quality = Convert.ToByte(param.multiVal[j]);
                                                        vidReboot[p, j] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (vidOptions[p][0].Quality != param.defval)
                                                {
                                                    vidOptions[p][0].Quality = Convert.ToByte(param.defval);
                                                    vidReboot[p, 0] = true;
                                                }
                                            }
                                            break;
                                        case "RateControl":
                                            if (multi)
                                            {
                                                for (int j = 0; j < vidOptions[p].Length; j++)
                                                {
                                                    // Rate control is matched by name in the same way as
                                                    // video format. An unknown name leaves the channel
                                                    // unflagged.
                                                    if (vidOptions[p][j].RateControl.GetName() != param.values[param.multiSel[j]])
                                                    {
                                                        foreach (RateControl rc in Enum.GetValues(typeof(RateControl)))
                                                        {
                                                            if (rc.GetName() == param.values[param.multiSel[j]])
                                                            {
                                                                vidOptions[p][j].RateControl = rc;
                                                                vidReboot[p, j] = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // In single-channel mode rate control reads
                                                // selvalIndex. As with the format, channel 0 stays
                                                // unflagged when no RateControl name matches.
                                                if (vidOptions[p][0].RateControl.GetName() != param.values[param.selvalIndex])
                                                {
                                                    foreach (RateControl rc in Enum.GetValues(typeof(RateControl)))
                                                    {
                                                        if (rc.GetName() == param.values[param.selvalIndex])
                                                        {
                                                            vidOptions[p][0].RateControl = rc;
                                                            vidReboot[p, 0] = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                        // Unknown video names are ignored and do not count as a
                                        // group failure.
                                        default:
                                            break;
                                    }
                                }

                                // The video groups weigh more in the reported progress than the
                                // other groups.
                                progress += 20;
                            }
                            catch { groupReadFail = true; }
                            #endregion
                            break;
                        // Image options are one object per channel with no profile dimension, so
                        // imgReboot is a flat array indexed by channel.
                        case "Image.":
                            #region img settings
                            try
                            {
                                // Image options are read fresh from every channel each time an
                                // "Image." group is met. The array index equals the channel
                                // number.
                                imgOptions = new BSeriesImageOptions[channelNum];
                                // For example, with channelNum 2, channel 0 and then channel 1 is
                                // selected and read, and the caller's channel is put back once
                                // both reads succeed.
                                for (uint i = 0; i < channelNum; i++)
                                {
                                    _conString.channel = i;
                                    imgOptions[i] = (BSeriesImageOptions)GetImageOptions();
                                }
                                _conString.channel = chan;

                                foreach (var param in groupedParams[groupName])
                                {
                                    switch (param.name)
                                    {
                                        // In multi-channel mode multiVal must hold at least
                                        // channelNum values. A shorter array throws and sets
                                        // groupReadFail.
                                        case "Brightness":
                                            if (multi)
                                            {
                                                for (int i = 0; i < imgOptions.Length; i++)
                                                {
                                                    // Every image field is a byte. The same 0-255 limit
                                                    // applies, and an out-of-range value ends the group.
                                                    if (imgOptions[i].Brightness != param.multiVal[i])
                                                    {
                                                        imgOptions[i].Brightness = Convert.ToByte(param.multiVal[i]);
                                                        imgReboot[i] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Single-channel mode compares defval with channel 0
                                                // only. For example, defval 128 against a camera
                                                // value of 100 sets Brightness to 128 and flags
                                                // imgReboot[0].
                                                if (imgOptions[0].Brightness != param.defval)
                                                {
                                                    imgOptions[0].Brightness = Convert.ToByte(param.defval);
                                                    imgReboot[0] = true;
                                                }
                                            }
                                            break;
                                        // Hue, Saturation, Contrast, Acutance and Gamma repeat the
                                        // Brightness pattern. Each entry flags only the channels
                                        // whose own value differs.
                                        case "Hue":
                                            if (multi)
                                            {
                                                for (int i = 0; i < imgOptions.Length; i++)
                                                {
                                                    if (imgOptions[i].Hue != param.multiVal[i])
                                                    {
                                                        imgOptions[i].Hue = Convert.ToByte(param.multiVal[i]);
                                                        imgReboot[i] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (imgOptions[0].Hue != param.defval)
                                                {
                                                    imgOptions[0].Hue = Convert.ToByte(param.defval);
                                                    imgReboot[0] = true;
                                                }
                                            }
                                            break;
                                        case "Saturation":
                                            if (multi)
                                            {
                                                for (int i = 0; i < imgOptions.Length; i++)
                                                {
                                                    if (imgOptions[i].Saturation != param.multiVal[i])
                                                    {
                                                        imgOptions[i].Saturation = Convert.ToByte(param.multiVal[i]);
                                                        imgReboot[i] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (imgOptions[0].Saturation != param.defval)
                                                {
                                                    imgOptions[0].Saturation = Convert.ToByte(param.defval);
                                                    imgReboot[0] = true;
                                                }
                                            }

                                            break;
                                        case "Contrast":
                                            if (multi)
                                            {
                                                for (int i = 0; i < imgOptions.Length; i++)
                                                {
                                                    if (imgOptions[i].Contrast != param.multiVal[i])
                                                    {
                                                        imgOptions[i].Contrast = Convert.ToByte(param.multiVal[i]);
                                                        imgReboot[i] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (imgOptions[0].Contrast != param.defval)
                                                {
                                                    imgOptions[0].Contrast = Convert.ToByte(param.defval);
                                                    imgReboot[0] = true;
                                                }
                                            }
                                            break;
                                        case "Acutance":
                                            if (multi)
                                            {
                                                for (int i = 0; i < imgOptions.Length; i++)
                                                {
                                                    if (imgOptions[i].Acutance != param.multiVal[i])
                                                    {
                                                        imgOptions[i].Acutance = Convert.ToByte(param.multiVal[i]);
                                                        imgReboot[i] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (imgOptions[0].Acutance != param.defval)
                                                {
                                                    imgOptions[0].Acutance = Convert.ToByte(param.defval);
                                                    imgReboot[0] = true;
                                                }
                                            }
                                            break;
                                        case "Gamma":
                                            if (multi)
                                            {
                                                for (int i = 0; i < imgOptions.Length; i++)
                                                {
                                                    if (imgOptions[i].Gamma != param.multiVal[i])
                                                    {
                                                        imgOptions[i].Gamma = Convert.ToByte(param.multiVal[i]);
                                                        imgReboot[i] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (imgOptions[0].Gamma != param.defval)
                                                {
                                                    imgOptions[0].Gamma = Convert.ToByte(param.defval);
                                                    imgReboot[0] = true;
                                                }
                                            }
                                            break;
                                        // The template names Red, Green and Blue map onto the
                                        // white-balance fields WBRed, WBGreen and WBBlue.
                                        case "Red":
                                            if (multi)
                                            {
                                                for (int i = 0; i < imgOptions.Length; i++)
                                                {
                                                    if (imgOptions[i].WBRed != param.multiVal[i])
                                                    {
                                                        imgOptions[i].WBRed = Convert.ToByte(param.multiVal[i]);
                                                        imgReboot[i] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (imgOptions[0].WBRed != param.defval)
                                                {
                                                    imgOptions[0].WBRed = Convert.ToByte(param.defval);
                                                    imgReboot[0] = true;
                                                }
                                            }
                                            break;
                                        case "Green":
                                            if (multi)
                                            {
                                                for (int i = 0; i < imgOptions.Length; i++)
                                                {
                                                    if (imgOptions[i].WBGreen != param.multiVal[i])
                                                    {
                                                        imgOptions[i].WBGreen = Convert.ToByte(param.multiVal[i]);
                                                        imgReboot[i] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (imgOptions[0].WBGreen != param.defval)
                                                {
                                                    imgOptions[0].WBGreen = Convert.ToByte(param.defval);
                                                    imgReboot[0] = true;
                                                }
                                            }
                                            break;
                                        case "Blue":
                                            if (multi)
                                            {
                                                for (int i = 0; i < imgOptions.Length; i++)
                                                {
                                                    if (imgOptions[i].WBBlue != param.multiVal[i])
                                                    {
                                                        imgOptions[i].WBBlue = Convert.ToByte(param.multiVal[i]);
                                                        imgReboot[i] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (imgOptions[0].WBBlue != param.defval)
                                                {
                                                    imgOptions[0].WBBlue = Convert.ToByte(param.defval);
                                                    imgReboot[0] = true;
                                                }
                                            }
                                            break;
                                        case "Flip":
                                            if (multi)
                                            {
                                                for (int i = 0; i < imgOptions.Length; i++)
                                                {
                                                    // Flip and Mirror take their per-channel values from
                                                    // multiCheck, and in single-channel mode from Check.
                                                    if (imgOptions[i].Flip != param.multiCheck[i])
                                                    {
                                                        imgOptions[i].Flip = param.multiCheck[i];
                                                        imgReboot[i] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (imgOptions[0].Flip != param.Check)
                                                {
                                                    imgOptions[0].Flip = param.Check;
                                                    imgReboot[0] = true;
                                                }
                                            }
                                            break;
                                        case "Mirror":
                                            if (multi)
                                            {
                                                for (int i = 0; i < imgOptions.Length; i++)
                                                {
                                                    if (imgOptions[i].Mirror != param.multiCheck[i])
                                                    {
                                                        imgOptions[i].Mirror = param.multiCheck[i];
                                                        imgReboot[i] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (imgOptions[0].Mirror != param.Check)
                                                {
                                                    imgOptions[0].Mirror = param.Check;
                                                    imgReboot[0] = true;
                                                }
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                // A completed image group adds 10, so it reports 20.
                                progress += 10;
                            }
                            catch { groupReadFail = true; }
                            #endregion
                            break;
                        // Template names map onto the overlay visibility switches: OSDBitrate to
                        // IsVisibleBitrate, OSDDate to IsVisibleDate, OSDTime to IsVisibleTime,
                        // OSDTitle to IsVisibleTitle and OSDWeek to IsVisibleWeek. Title sets the
                        // overlay text itself.
                        case "OSD.":
                            #region osd settings
                            try
                            {
                                // Overlay settings are read per channel in the same way as image
                                // settings. txtOptions[j] belongs to channel j.
                                txtOptions = new TextOverlay[channelNum];
                                // With channelNum 4 this loop makes four reads, channels 0 to 3,
                                // before any template entry is compared.
                                for (uint i = 0; i < channelNum; i++)
                                {
                                    _conString.channel = i;
                                    txtOptions[i] = (TextOverlay)GetOSDConfig();
                                }
                                _conString.channel = chan;

                                foreach (var param in groupedParams[groupName])
                                {
                                    switch (param.name)
                                    {
                                        // Visibility switches read multiCheck per channel, which
                                        // must have at least channelNum entries, or Check for the
                                        // single channel.
                                        case "OSDBitrate":
                                            if (multi)
                                            {
                                                for (int j = 0; j < txtOptions.Length; j++)
                                                {
                                                    if (txtOptions[j].IsVisibleBitrate != param.multiCheck[j])
                                                    {
                                                        txtOptions[j].IsVisibleBitrate = param.multiCheck[j];
                                                        txtReboot[j] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (txtOptions[0].IsVisibleBitrate != param.Check)
                                                {
                                                    txtOptions[0].IsVisibleBitrate = param.Check;
                                                    txtReboot[0] = true;
                                                }
                                            }
                                            break;
                                        case "OSDDate":
                                            if (multi)
                                            {
                                                for (int j = 0; j < txtOptions.Length; j++)
                                                {
                                                    if (txtOptions[j].IsVisibleDate != param.multiCheck[j])
                                                    {
                                                        txtOptions[j].IsVisibleDate = param.multiCheck[j];
                                                        txtReboot[j] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (txtOptions[0].IsVisibleDate != param.Check)
                                                {
                                                    txtOptions[0].IsVisibleDate = param.Check;
                                                    txtReboot[0] = true;
                                                }
                                            }
                                            break;
                                        case "OSDTime":
                                            if (multi)
                                            {
                                                for (int j = 0; j < txtOptions.Length; j++)
                                                {
                                                    if (txtOptions[j].IsVisibleTime != param.multiCheck[j])
                                                    {
                                                        txtOptions[j].IsVisibleTime = param.multiCheck[j];
                                                        txtReboot[j] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (txtOptions[0].IsVisibleTime != param.Check)
                                                {
                                                    txtOptions[0].IsVisibleTime = param.Check;
                                                    txtReboot[0] = true;
                                                }
                                            }
                                            break;
                                        case "OSDTitle":
                                            if (multi)
                                            {
                                                for (int j = 0; j < txtOptions.Length; j++)
                                                {
                                                    if (txtOptions[j].IsVisibleTitle != param.multiCheck[j])
                                                    {
                                                        txtOptions[j].IsVisibleTitle = param.multiCheck[j];
                                                        txtReboot[j] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (txtOptions[0].IsVisibleTitle != param.Check)
                                                {
                                                    txtOptions[0].IsVisibleTitle = param.Check;
                                                    txtReboot[0] = true;
                                                }
                                            }
                                            break;
                                        case "OSDWeek":
                                            if (multi)
                                            {
                                                for (int j = 0; j < txtOptions.Length; j++)
                                                {
                                                    if (txtOptions[j].IsVisibleWeek != param.multiCheck[j])
                                                    {
                                                        txtOptions[j].IsVisibleWeek = param.multiCheck[j];
                                                        txtReboot[j] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (txtOptions[0].IsVisibleWeek != param.Check)
                                                {
                                                    txtOptions[0].IsVisibleWeek = param.Check;
                                                    txtReboot[0] = true;
                                                }
                                            }
                                            break;
                                        case "Title":
                                            if (multi)
                                            {
                                                for (int j = 0; j < txtOptions.Length; j++)
                                                {
                                                    // In multi-channel mode each channel's overlay title
                                                    // comes from multiStr; in single-channel mode it
                                                    // comes from defstrval.
                                                    if (txtOptions[j].Title != param.multiStr[j])
                                                    {
                                                        txtOptions[j].Title = param.multiStr[j];
                                                        txtReboot[j] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // The comparison is ordinal, so a template title
                                                // that differs only in letter case still counts as a
                                                // change and flags txtReboot[0].
                                                if (txtOptions[0].Title != param.defstrval)
                                                {
                                                    txtOptions[0].Title = param.defstrval;
                                                    txtReboot[0] = true;
                                                }
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }

                                // A completed overlay group adds 5, so it reports 15.
                                progress += 5;
                            }
                            catch { }
                            #endregion
                            break;
                        // Audio reads follow the same channel-by-channel pattern. Each entry then
                        // sets audReboot only for channels whose values it changed or, for format
                        // and source, whose names differed.
                        case "Audio.":
                            #region audio settings
                            try
                            {
                                // Audio options are read per channel. audOptions[j] belongs to
                                // channel j.
                                audOptions = new BSeriesAudioOptions[channelNum];
                                for (uint i = 0; i < channelNum; i++)
                                {
                                    _conString.channel = i;
                                    audOptions[i] = (BSeriesAudioOptions)GetAudioOptions();
                                }
                                _conString.channel = chan;

                                foreach (var param in groupedParams[groupName])
                                {
                                    switch (param.name)
                                    {
                                        // AudioOn takes multiCheck or Check, like the image Flip
                                        // and Mirror switches.
                                        case "AudioOn":
                                            if (multi)
                                            {
                                                for (int j = 0; j < audOptions.Length; j++)
                                                {
                                                    if (audOptions[j].AudioOn != param.multiCheck[j])
                                                    {
                                                        audOptions[j].AudioOn = param.multiCheck[j];
                                                        audReboot[j] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (audOptions[0].AudioOn != param.Check)
                                                {
                                                    audOptions[0].AudioOn = param.Check;
                                                    audReboot[0] = true;
                                                }
                                            }
                                            break;
                                        case "AudioFormat":
                                            if (multi)
                                            {
                                                for (int j = 0; j < audOptions.Length; j++)
                                                {
                                                    // Unlike video, the channel is flagged whenever the
                                                    // current name differs, even when no enum name
                                                    // matches. In that case the unchanged options are
                                                    // still written.
                                                    if (audOptions[j].AudioFormat.GetName() != param.values[param.multiSel[j]])
                                                    {
                                                        foreach (StreamFormat sf in Enum.GetValues(typeof(StreamFormat)))
                                                        {
                                                            if (sf.GetName() == param.values[param.multiSel[j]])
                                                            {
                                                                audOptions[j].AudioFormat = sf;
                                                                break;
                                                            }
                                                        }
                                                        audReboot[j] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (audOptions[0].AudioFormat.GetName() != param.values[param.selvalIndex])
                                                {
                                                    foreach (StreamFormat sf in Enum.GetValues(typeof(StreamFormat)))
                                                    {
                                                        if (sf.GetName() == param.values[param.selvalIndex])
                                                        {
                                                            audOptions[0].AudioFormat = sf;
                                                            break;
                                                        }
                                                    }
                                                    audReboot[0] = true;
                                                }
                                            }
                                            break;
                                        case "SampleRate":
                                            if (multi)
                                            {
                                                for (int j = 0; j < audOptions.Length; j++)
                                                {
                                                    // The sample rate text is parsed on both sides of
                                                    // the comparison. A non-numeric entry throws and
                                                    // ends this group.
                                                    if (audOptions[j].SamplingFreq != Convert.ToInt32(param.values[param.multiSel[j]]))
                                                    {
                                                        audOptions[j].SamplingFreq = Convert.ToInt32(param.values[param.multiSel[j]]);
                                                        audReboot[j] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // In single-channel mode the selected text is parsed
                                                // twice, once to compare and once to assign. For
                                                // example, values[selvalIndex] of "16000" against a
                                                // SamplingFreq of 8000 sets 16000 and flags
                                                // audReboot[0].
                                                if (audOptions[0].SamplingFreq != Convert.ToInt32(param.values[param.selvalIndex]))
                                                {
                                                    audOptions[0].SamplingFreq = Convert.ToInt32(param.values[param.selvalIndex]);
                                                    audReboot[0] = true;
                                                }
                                            }
                                            break;
                                        case "Source":
                                            if (multi)
                                            {
                                                for (int j = 0; j < audOptions.Length; j++)
                                                {
                                                    // Audio source follows the audio format rule: the
                                                    // channel is flagged on any name difference, whether
                                                    // or not a matching enum value was found.
                                                    if (audOptions[j].Source.GetName() != param.values[param.multiSel[j]])
                                                    {
                                                        foreach (AudioSource au in Enum.GetValues(typeof(AudioSource)))
                                                        {
                                                            if (au.GetName() == param.values[param.multiSel[j]])
                                                            {
                                                                audOptions[j].Source = au;
                                                                break;
                                                            }
                                                        }
                                                        audReboot[j] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (audOptions[0].Source.GetName() != param.values[param.selvalIndex])
                                                {
                                                    foreach (AudioSource au in Enum.GetValues(typeof(AudioSource)))
                                                    {
                                                        if (au.GetName() == param.values[param.selvalIndex])
                                                        {
                                                            audOptions[0].Source = au;
                                                            break;
                                                        }
                                                    }
                                                    audReboot[0] = true;
                                                }
                                            }
                                            break;
                                        case "AudioBitrate":
                                            if (multi)
                                            {
                                                for (int j = 0; j < audOptions.Length; j++)
                                                {
                                                    // The bitrate is compared as decimal text and
                                                    // written as a parsed uint. "64" and "064" therefore
                                                    // count as different and cause a write of the same
                                                    // value.
                                                    if (audOptions[j].AudioBitrate.ToString() != param.values[param.multiSel[j]])
                                                    {
                                                        // Convert.ToUInt32 throws on negative or non-numeric
                                                        // text. That ends the audio group, and channels
                                                        // already edited keep their changes.
                                                        audOptions[j].AudioBitrate = Convert.ToUInt32(param.values[param.multiSel[j]]);
                                                        audReboot[j] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (audOptions[0].AudioBitrate.ToString() != param.values[param.selvalIndex])
                                                {
                                                    audOptions[0].AudioBitrate = Convert.ToUInt32(param.values[param.selvalIndex]);
                                                    audReboot[0] = true;
                                                }
                                            }
                                            break;
                                        // Volume entries take the numeric multiVal or defval, not
                                        // the selection list used by format, source, sample rate
                                        // and bitrate.
                                        case "AudioInVolume":
                                            if (multi)
                                            {
                                                for (int j = 0; j < audOptions.Length; j++)
                                                {
                                                    if (audOptions[j].AudioInVolume != param.multiVal[j])
                                                    {
                                                        // Volumes are bytes and limited to 0-255 like the
                                                        // image fields.
                                                        audOptions[j].AudioInVolume = Convert.ToByte(param.multiVal[j]);
                                                        audReboot[j] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (audOptions[0].AudioInVolume != param.defval)
                                                {
                                                    audOptions[0].AudioInVolume = Convert.ToByte(param.defval);
                                                    audReboot[0] = true;
                                                }
                                            }
                                            break;
                                        case "AudioOutVolume":
                                            if (multi)
                                            {
                                                for (int j = 0; j < audOptions.Length; j++)
                                                {
                                                    if (audOptions[j].AudioOutVolume != param.multiVal[j])
                                                    {
                                                        audOptions[j].AudioOutVolume = Convert.ToByte(param.multiVal[j]);
                                                        audReboot[j] = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // For example, defval 80 against a camera out volume
                                                // of 50 sets 80 and flags audReboot[0], while a
                                                // defval of 256 throws instead.
                                                if (audOptions[0].AudioOutVolume != param.defval)
                                                {
                                                    audOptions[0].AudioOutVolume = Convert.ToByte(param.defval);
                                                    audReboot[0] = true;
                                                }
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                // A completed audio group adds 10, so it reports 20.
                                progress += 10;
                            }
                            catch { }
                            #endregion
                            break;
                        // Entries other than UserList match no case here and are ignored, yet they
                        // still lead to the user list being written once the group completes.
                        case "Users.":
                            #region user settings
                            try
                            {
                                // The camera's user list sets how many template entries are used.
                                // Entry j replaces user j in place, so users are matched by
                                // position, not by name.
                                userOptions = GetUserConfig();
                                foreach (var param in groupedParams[groupName])
                                {
                                    switch (param.name)
                                    {
                                        case "UserList":
                                            // The loop count is the camera's user count, not the
                                            // template's. For example, three camera users and five
                                            // template values use values 0 to 2 and ignore the
                                            // rest.
                                            for (int j = 0; j < userOptions.Count; j++)
                                            {
                                                // Each entry must have the form name:password:level.
                                                // For example, "op:secret:2" sets level 2. Fewer
                                                // than three parts, a non-numeric level, or fewer
                                                // template values than camera users throws,
                                                // leaves userReboot false and fails the load.
                                                var data = param.values[j].Split(':');
                                                // Splitting on ':' means a password that contains a
                                                // colon shifts the level. For example, "op:a:b:2"
                                                // gives level text "b", and Convert.ToInt32 throws.
                                                // Parts after the third are ignored.
                                                userOptions[j].username = data[0];
                                                userOptions[j].password = data[1];
                                                userOptions[j].level = Convert.ToInt32(data[2]);
                                            }
                                            break;
                                    }
                                }
                                // Once the user list is processed without error, it is always
                                // written, even when every entry matched the camera.
                                userReboot = true;
                                // Adds 5, so a completed user group reports 15.
                                progress += 5;
                            }
                            catch { groupReadFail = true; }
                            #endregion
                            break;
                        // Groups with no case here are not read and not written, so their entries
                        // have no effect.
                        default:
                            break;
                    }
                    // Progress is reported after every group, including unknown and failed ones,
                    // with the value that group reached.
                    OnTemplateLoadingInProgress(this, progress);
                    OnFileUploadInProgress(this, templateName, progress);
                }

                // At most two passes. Each section clears its own flag on success, so the second
                // pass resends only what failed in the first.
                for (int attempt = 0; attempt < 2; attempt++)
                {
                    // Sections are written in a fixed order, independent of the order in which
                    // groups were read: system, date, NTP, network, RTSP, video, image, audio,
                    // overlay, users. Each section has its own try, so a failure in one does not
                    // skip the ones after it.
                    try 
                    {
                        if (sysReboot)
                        {
                            // Success here means no exception was thrown. For time, NTP, RTSP and
                            // users, success means the call returned NOERROR.
                            SetSysConfig(sysOptions);
                            // The flag is cleared before rebootDelay. If rebootDelay throws, the
                            // catch sets the flag again and the system settings are resent on the
                            // next pass, even though SetSysConfig itself returned.
                            sysReboot = false;
                            rebootDelay(wear, "system");
                        }
                    }
                    catch { sysReboot = true; }

                    // The fixed figures from 82 to 100 are reported on every pass, so a second
                    // pass makes the reported progress drop from 100 back to 82.
                    OnTemplateLoadingInProgress(this, 82);
                    OnFileUploadInProgress(this, templateName, 82);

                    try 
                    {
                        if (dtReboot)
                        {
                            // The flag is cleared only on NOERROR, so another error code makes the
                            // next pass try again.
                            dtReboot = !(SetDateTime(dateTime) == HHERR_CODE.NOERROR);
                            // rebootDelay runs after SetDateTime whether or not the call returned
                            // NOERROR, as long as the call did not throw.
                            rebootDelay(wear, "dateTime");
                        }
                    }
                    catch { dtReboot = true; }

                    OnTemplateLoadingInProgress(this, 84);
                    OnFileUploadInProgress(this, templateName, 84);

                    try 
                    {
                        if (ntpReboot)
                        {
                            // For example, if SetNTPConfig returns a code other than NOERROR on
                            // the first pass, ntpReboot stays true and the same ntpConfig object
                            // is sent again on the second pass.
                            ntpReboot = !(SetNTPConfig(ntpConfig) == HHERR_CODE.NOERROR);
                            rebootDelay(wear, "ntp");
                        }
                    }
                    catch { ntpReboot = true; }

                    OnTemplateLoadingInProgress(this, 86);
                    OnFileUploadInProgress(this, templateName, 86);

                    try 
                    {
                        if (netReboot)
                        {
                            // Network settings are sent after system and time and before streaming
                            // settings. rebootDelay is given the sampled reconnect state after
                            // every write.
                            SetNetworkConfig(netOptions);
                            // As with the system settings, the flag is cleared before rebootDelay,
                            // so a throwing rebootDelay makes the network settings go out again on
                            // the next pass.
                            netReboot = false;
                            rebootDelay(wear, "network");
                        }
                    }
                    catch { netReboot = true; }

                    OnTemplateLoadingInProgress(this, 88);
                    OnFileUploadInProgress(this, templateName, 88);

                    try 
                    {
                        if (rtspReboot)
                        {
                            // RTSP follows the NOERROR rule. The port value already truncated
                            // while reading is what gets sent on both passes.
                            rtspReboot = !(SetRTSPConfig(rtspConfig) == HHERR_CODE.NOERROR);
                            rebootDelay(wear, "rtsp");
                        }
                    }
                    catch { rtspReboot = true; }

                    OnTemplateLoadingInProgress(this, 90);
                    OnFileUploadInProgress(this, templateName, 90);

                    try 
                    {
                        // The video failure flag is reset on each pass. Per-slot flags in
                        // vidReboot keep track of which profile and channel pairs still need
                        // sending.
                        vidConfigFail = false;
                        // vidOptions is non-null once any video group was met, but only slots with
                        // vidReboot set are written, so an unchanged profile or channel is not
                        // resent.
                        if (vidOptions != null)
                        {
                            // The caller's profile key is saved because each write selects a
                            // profile through ProfileKey ("0" or "1") and a channel through
                            // _conString.channel.
                            var profileKey = _conString.ProfileKey;
                            // For example, with two channels where only Profile2 of channel 1
                            // changed, the only video write uses ProfileKey "1" and channel 1.
                            for (int p = 0; p < profileCount; p++)
                            {
                                for (uint j = 0; j < vidOptions[p].Length; j++)
                                {
                                    if (vidReboot[p, j])
                                    {
                                        // The channel and profile key are both set before each
                                        // write, so the target matches the slot being sent.
                                        _conString.channel = j;
                                        _conString.ProfileKey = p.ToString();
                                        try
                                        {
                                            // The slot's flag is cleared only after both the write
                                            // and rebootDelay return without error. A failure
                                            // marks the section failed but does not stop the other
                                            // channels.
                                            SetVideoConfig(vidOptions[p][j]);
                                            rebootDelay(wear, "video");
                                            // The slot is cleared last, so a throwing rebootDelay
                                            // leaves it pending even though SetVideoConfig
                                            // returned, and the second pass resends it.
                                            vidReboot[p, j] = false;
                                        }
                                        catch { vidConfigFail = true; }
                                    }
                                }
                                // The profile key and channel are restored after each profile, not
                                // only at the end, so they are correct between profiles.
                                _conString.ProfileKey = profileKey;
                                // A failing write is caught inside the inner loop, so these
                                // restores still run after every profile.
                                _conString.channel = chan;
                            }
                        }

                    }
                    catch { vidConfigFail = true; }

                    OnTemplateLoadingInProgress(this, 92);
                    OnFileUploadInProgress(this, templateName, 92);

                    try 
                    {
                        // The failure slot at index channelNum is reset on each pass. Only
                        // per-channel flags that are still set cause a new write.
                        imgReboot[channelNum] = false;
                        // Null when the template had no "Image." group. If the image read failed
                        // part way, the array exists but no channel was flagged, so nothing is
                        // written.
                        if (imgOptions != null)
                        {
                            // For example, with imgReboot holding false, true, false for three
                            // channels, only channel 1 is selected and written.
                            for (uint i = 0; i < imgOptions.Length; i++)
                            {
                                if (imgReboot[i])
                                {
                                    _conString.channel = i;
                                    try
                                    {
                                        // Image options are written per channel. A failing channel
                                        // sets the section failure slot and leaves its own flag
                                        // set for the next pass.
                                        SetImageOptions(imgOptions[i]);
                                        rebootDelay(wear, "image");
                                        // The channel's flag is cleared only after rebootDelay
                                        // also returns, so a failure in either call leaves that
                                        // channel pending for the second pass.
                                        imgReboot[i] = false;
                                    }
                                    catch { imgReboot[channelNum] = true; }
                                }
                            }
                            // Restored after the loop. The per-channel try keeps a failing channel
                            // from skipping this restore.
                            _conString.channel = chan;
                        }
                    }
                    catch { imgReboot[channelNum] = true; }

                    OnTemplateLoadingInProgress(this, 94);
                    OnFileUploadInProgress(this, templateName, 94);

                    try
                    {
                        // Resets the audio failure slot for this pass. A channel that failed in
                        // the first pass and succeeds in the second leaves the slot false, so
                        // audio then counts as done.
                        audReboot[channelNum] = false;
                        if (audOptions != null)
                        {
                            // Audio is written before overlay settings; the write order here is
                            // image, audio, overlay.
                            for (uint i = 0; i < audOptions.Length; i++)
                            {
                                if (audReboot[i])
                                {
                                    _conString.channel = i;
                                    try
                                    {
                                        // Audio options follow the same per-channel
                                        // write-and-retry rule as image options.
                                        SetAudioOptions(audOptions[i]);
                                        rebootDelay(wear, "audio");
                                        audReboot[i] = false;
                                    }
                                    catch { audReboot[channelNum] = true; }
                                }
                            }
                            _conString.channel = chan;
                        }
                    }
                    catch { audReboot[channelNum] = true; }

                    OnTemplateLoadingInProgress(this, 96);
                    OnFileUploadInProgress(this, templateName, 96);

                    try 
                    {
                        // Same reset as for image and audio. Only channels still flagged from
                        // reading, or from a failed first-pass write, are sent now.
                        txtReboot[channelNum] = false;
                        if (txtOptions != null)
                        {
                            for (uint i = 0; i < txtOptions.Length; i++)
                            {
                                if (txtReboot[i])
                                {
                                    _conString.channel = i;
                                    try
                                    {
                                        // Overlay settings follow the same per-channel
                                        // write-and-retry rule as image options.
                                        SetOSDConfig(txtOptions[i]);
                                        rebootDelay(wear, "textOverlay");
                                        txtReboot[i] = false;
                                    }
                                    catch { txtReboot[channelNum] = true; }
                                }
                            }
                            _conString.channel = chan;
                        }
                    }
                    catch { txtReboot[channelNum] = true; }

                    OnTemplateLoadingInProgress(this, 98);
                    OnFileUploadInProgress(this, templateName, 98);

                    try 
                    {
                        // Users are written last, after every other section, and only when the
                        // user group was processed in full.
                        if (userReboot)
                        {
                            // The user list is sent as one call. Anything other than NOERROR keeps
                            // it pending for the next pass.
                            userReboot = !(SetUserConfig(userOptions) == HHERR_CODE.NOERROR);
                            // rebootDelay runs after SetUserConfig whatever its result code,
                            // unless the call threw.
                            rebootDelay(wear, "users");
                        }
                    }
                    catch { userReboot = true; }

                    OnTemplateLoadingInProgress(this, 100);
                    OnFileUploadInProgress(this, templateName, 100);

                    // The loop stops early once no section is pending. The image, overlay and
                    // audio sections are judged only by their failure slot at index channelNum.
                    if (!sysReboot && !dtReboot && !ntpReboot && !netReboot && !rtspReboot && !vidConfigFail && !imgReboot[channelNum] && !txtReboot[channelNum] && !audReboot[channelNum] && !userReboot)
                        break;
                }

                // Makes sure later calls use the caller's channel, whatever the write loops last
                // selected.
                _conString.channel = chan;

                // Puts the reconnect event back into the state sampled on entry.
                if (wear)
                    awaitReconnectEvent.Set();
                else
                    awaitReconnectEvent.Reset();

                // After both passes, any section that is still pending, or a time, video, image
                // or user group that could not be fully processed, makes the load fail.
                // Listeners receive false before the exception is thrown, and progress has already
                // reached 100.
                if (sysReboot || dtReboot || ntpReboot || netReboot || rtspReboot || vidConfigFail || imgReboot[channelNum] || txtReboot[channelNum] || audReboot[channelNum] || userReboot || groupReadFail)
                {
                    OnTemplateLoadingFinished(this, false);
                    OnFileUploadFinished(this, templateName, false);
                    // The exception carries _conString, whose channel has already been restored to
                    // the caller's value.
                    throw new CameraTemplateLoadingException(_conString);
                }

                // Reached only when every section flag, every failure slot and groupReadFail are
                // clear after at most two passes.
                OnTemplateLoadingFinished(this, true);
                OnFileUploadFinished(this, templateName, true);

                // This is the method's only return value. Every failure path ends in an exception
                // instead.
                return HHERR_CODE.NOERROR;
            }
        }
    }
}
