/*
 * Applies a list of setting descriptions to the camera, after a security-level check that only
 * accepts administrators. Items are grouped by group name. Each known group reads the current
 * configuration for its area, compares it with the template values and sets a change flag. A write
 * phase then sends every flagged configuration in a fixed order, with one retry pass. The
 * configuration objects and flags are locals shared by the two phases, so a category can only be
 * written after its group was read, apart from the record stream type that follows a chosen
 * resolution. Errors are collected under string keys instead of being thrown at once, and at the
 * end they are thrown together in one exception; the method returns 0 only when nothing was
 * recorded.
 */
using Peldatro.BSeries.CamSettings;
using Peldatro.BSeries.Interface;
using Peldatro.BSeries.PlayerSDK;
using Peldatro.Camera;
using Peldatro.Collections;
using Peldatro.DeviceStreamReceptionInterface;
using Peldatro.Diagnostics;
using Peldatro.MotionDetection;
using Peldatro.Player;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using VideoSource;

namespace b900Cam.ZenroRel
{
    #region new namespaces

    /// <summary>
    /// Peldatro ZenroRel slim family.
    /// </summary>
    public partial class CameraZenroRelSlim : BSeriesBaseCamera, Peldatro.ICheckDisposable, IDisposable 
    {
        /// <summary>
        /// Загрузить настройки с шаблона
        /// </summary>
        /// <param name="template"><seealso cref="Peldatro.Camera.SettingsItemDescription"/></param>
        /// <returns>Результат выполнения</returns>
        /// <seealso cref="Peldatro.Camera.SettingsItemDescription"/>
        public override VideoSource.HHERR_CODE LoadTemplate(List<SettingsItemDescription> template)
        {
            #region Check security level
            
            // Only administrators may apply a template. The predicate is passed to
            // CheckSecurityLevel before any camera traffic.
            CheckSecurityLevel(level => level == UserSecurityLevelType.Admin);
            
            #endregion

            #region Awaiting reconnecting
            
            // This is a 1 ms probe of whether a reconnect is expected. The result is passed to
            // every RebootDelay call and decides how the event is left at the end.
            var needReconnect = awaitReconnectEvent.Wait(1);
            
            #endregion
            
            #region Parsing Settings

            // Items are grouped by their group name, keeping the template order within each group.
            // Items with a null group are silently ignored.
            var categories = new Dictionary<string, List<SettingsItemDescription>>();
            // Any exception raised while grouping leaves the method before any camera traffic and
            // before the error dictionary exists. Iterating a null template is one such case. Such
            // an exception is not collected or wrapped like the later ones.
            try
            {
                // Duplicate items are all kept in their group, in template order. If a group has
                // two items with the same name, the later one is compared against the value the
                // earlier one already changed, so the last occurrence decides what is written.
                foreach (var item in template)
                {
                    // Group names are matched exactly and case-sensitively, both here and in the
                    // switch below. A group such as "time." forms its own category and matches no
                    // case, so its items are dropped without any error being recorded.
                    if (item.group == null) continue;
                    // A new group's list is created already holding its first item, so every list
                    // in the dictionary has at least one element.
                    if (!categories.ContainsKey(item.group))
                    {
                        var categoryItem = new List<SettingsItemDescription> { item };
                        categories.Add(item.group, categoryItem);
                    }
                    else categories[item.group].Add(item);
                }
            }
            catch (Exception ex)
            {
                // Rethrowing with "throw ex" resets the stack trace to this method.
                throw ex;
            }

            #endregion

            #region Declaration of the configuration objects and flags of changes

            //Resolution///////////
            var changedResolution = false;
            // The profile list starts empty rather than null. If the Video group is absent or its
            // read fails, the per-profile loops have nothing to visit and the video write is never
            // flagged.
            var avaliableProfiles = new List<ProfileInfo>();
            // Stays null unless a Resolution item parses. When it is non-null, the write phase
            // switches the current profile and adjusts the record stream type, even if the
            // template had no Record group.
            ProfileInfo lastProfile = null;
            //Image////////////////
            var toImageConfig = false;
            // Each configuration object below stays null until its group's read succeeds. Its flag
            // can only become true after that read, so the write phase does not send one of these
            // nulls.
            BSeriesImageOptions imageOther = null;
            //textOverlay//////////
            var toImageOverlay = false;
            // The value returned by GetOSDConfig is cast inside the read's try. A failed cast is
            // therefore stored under "get.textOverlay" and tested against the fatal predicate like
            // any read failure.
            VideoSource.TextOverlay textOverlay = null;
            //Audio////////////////
            var toAudio = false;
            BSeriesAudioOptions audio = null;
            //Motion///////////////
            var toMotion = false;
            MotionDetectorConfigExtended motionConfig = null;
            //NTP//////////////////
            var toNTPConfig = false;
            // The local has the same name as its type. Member accesses such as NTPConfig.TimeZone
            // below refer to this variable, which holds the configuration read from the camera.
            NTPConfig NTPConfig = null;
            //DateTime/////////////
            var toDateTime = false;
            // Starts at the default DateTime value. It is only replaced by the camera's time when
            // the Time group is read, and only sent when a template value differs and parses.
            DateTime dateTime = new DateTime();
            //ScheduleRecording////
            var toScheduleMotion = false;
            // The three schedules are independent. Each has its own flag, set only when the
            // matching item name appears in the Schedule group.
            CamSchedule scheduleMotion = null;
            var toScheduleInput = false;
            CamSchedule scheduleInput = null;
            var toSchedulePeriodic = false;
            CamSchedule schedulePeriodic = null;
            //NetworkStorage///////
            var toNetworkStorage = false;
            // Holds the network storage settings read from the camera. Only the fields named in
            // the template are changed before this object is written back whole.
            NetworkStorageConfig networkStorage = null;
            //LocalStorage/////////
            var toLocalStorage = false;
            // Holds the local storage settings read from the camera. The template can only change
            // the card-overwrite switch.
            LocalStorageConfig localStorageConfig = null;
            //RTSP/////////////
            var toRtspConfig = false;
            // Holds the RTSP settings read from the camera. Only the authorization switch is taken
            // from the template.
            RTSPConfig rtspConfig = null;
            //Record///////////////
            var toRecord = false; ///< Флаг показывает, что нужно записать изменившиеся параметры записи
            // Filled from the camera by the Record group, or created fresh in the write phase when
            // a resolution was chosen but no Record group was read.
            RecordConfig recordConfig = null;
            //RecordOnline/////////
            var toRecordOnline = false; 
            // Built new by the RecordOnline group rather than read from the camera.
            RecordOnlineConfig recordOnlineConfig = null;
            //users////////////////
            var toUser = false;
            // Holds the camera's user list, read in the Users group and edited in place by index.
            List<IAMUserOptions> userConfig = null;

            #endregion

            #region Flags and exceptions storage
            // The fatal flag is shared by both phases. A read failure or a write failure whose
            // exception matches the predicate sets it. Once it is set, no further category is
            // read, the write loop is skipped or left, and no summary error for non-zero results
            // is added.
            var isFatalError = false;
            
            #region predicates
            // A connection failure, or an unauthorized response anywhere in the inner-exception
            // chain, counts as fatal. Once that happens no further categories are read or written,
            // because the camera cannot be reached or the credentials are refused.
            Predicate<Exception> predEx = item =>
                (item is System.Net.WebException && ((System.Net.WebException) item).Status ==
                 System.Net.WebExceptionStatus.ConnectFailure || item is CameraUnauthorizedResponseException);         
            #endregion

            // Keys follow the forms "get.*", "set.*", "case.*" and "save.*". Each key holds one
            // exception, so a repeated failure for the same key overwrites the earlier one.
            var errors = new Dictionary<string, Exception>(); //includes names of the categories and exceptions
            #endregion

            #region Get Configs, Parse and Set

            // The categories are processed in the order their group first appears in the template.
            // A fatal error stops the remaining categories, and the write phase below is then
            // skipped as well.
            foreach (var categoryPairKeyValue in categories)
            {
                // The inner breaks after a failed read leave only the switch, so this check is
                // what actually stops the loop once a fatal error has been stored.
                if (isFatalError) break;
                // Each case handles one group. A group whose key has no case is skipped without
                // recording anything.
                switch (categoryPairKeyValue.Key)
                {
                    #region Time
                    // Group keys include the trailing dot, so "Time." matches but "Time" does not.
                    case "Time.":
                        // The outer try catches whatever the inner tries do not, such as a failure
                        // while iterating the group's items. It records the failure under
                        // "case.Time" and, unlike read failures, does not test it against the
                        // fatal predicate.
                        try
                        {
                            try
                            {
                                // The date and time are read before the NTP settings. If this read
                                // fails, the NTP settings are not read either, and no Time item is
                                // applied.
                                dateTime = GetDateTime();
                            }
                            catch (Exception ex)
                            {
                                errors["get.dateTime"] = ex;
                                // The flag is assigned rather than combined with its old value. It
                                // is always false here, because the loop stops as soon as it
                                // becomes true.
                                isFatalError = ex.CheckInnerException(predEx);
                                // This break leaves only the enclosing switch case. The rest of
                                // the Time group is skipped, and the loop continues with the next
                                // category unless the error was fatal.
                                break;
                            }
                            try
                            {
                                // This read is reached only after the date and time read
                                // succeeded. A failure here also skips every item in the group,
                                // including DateTime.
                                NTPConfig = GetNTPConfig();
                            }
                            catch (Exception ex)
                            {
                                errors["get.ntp"] = ex;
                                isFatalError = ex.CheckInnerException(predEx);
                                break;
                            }
                            foreach (var item in categoryPairKeyValue.Value)
                            {
                                // Item names are matched exactly. Unknown names within a known
                                // group are ignored without error.
                                switch (item.name)
                                {
                                    case "DateTime":
                                        try
                                        {
                                            // The camera time is compared as a culture-dependent
                                            // string. Any formatting difference counts as a
                                            // change, and the value is then parsed from the
                                            // template text.
                                            if (dateTime.ToString() != item.defstrval)
                                            {
                                                // Convert.ToDateTime parses with the current
                                                // culture. Text it cannot parse throws a
                                                // FormatException, which is stored under the key
                                                // below, and the date and time are then not written.
                                                dateTime = Convert.ToDateTime(item.defstrval);
                                                toDateTime = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.dateTime.DateTime"] = ex;
                                        }
                                        break;
                                    case "NTPTimeZone":
                                        try
                                        {
                                            // The selected index itself is used as the time zone
                                            // value, not the text at that index. Position n in the
                                            // template's list must therefore correspond to zone
                                            // value n on the camera.
                                            if (NTPConfig.TimeZone != item.selvalIndex)
                                            {
                                                NTPConfig.TimeZone = item.selvalIndex;
                                                toNTPConfig = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.ntp.TimeZone"] = ex;
                                        }
                                        break;
                                    case "SyncSource":
                                        try
                                        {
                                            // Any source other than "PC" or "No" enables NTP. For
                                            // example, a pool server name turns it on, while "PC"
                                            // turns it off.
                                            var value = item.values[item.selvalIndex] != "PC" && item.values[item.selvalIndex] != "No";
                                            // An index outside the values list throws while the
                                            // value is being computed. That exception is stored
                                            // under "set.ntp.On" and the NTP flag is left as it
                                            // was.
                                            if (NTPConfig.On != value)
                                            {
                                                NTPConfig.On = value;
                                                toNTPConfig = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.ntp.On"] = ex;
                                        }
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure at group level is stored under a "case.*" key. Any flags
                            // already set by earlier items in the group stay set, so those changes
                            // are still written.
                            errors["case.Time"] = ex;
                        }
                        break;
                    #endregion
                    #region Image: mode, lightning, etc.
                    case "Image.":
                        try
                        {
                            try
                            {
                                // Reading the current options first means that only fields present
                                // in the template are altered; everything else is written back
                                // unchanged.
                                imageOther = GetImageOtherOptions(null);
                            }
                            catch (Exception ex)
                            {
                                errors["get.imageOther"] = ex;
                                isFatalError = ex.CheckInnerException(predEx);
                                break;
                            }
                            foreach (var item in categoryPairKeyValue.Value)
                            {
                                switch (item.name)
                                {
                                    case "Lightning":
                                        try
                                        {
                                            // The template stores the enum name. If no
                                            // PowerFrequency value has that name, nothing changes
                                            // and no error is recorded.
                                            if (imageOther.PowerFreq.ToString() != item.values[item.selvalIndex])
                                            {
                                                // Enum.GetValues lists every PowerFrequency value.
                                                // The first value whose name equals the template
                                                // text is taken, and the break leaves only this
                                                // inner loop.
                                                foreach (PowerFrequency val in Enum.GetValues(typeof (PowerFrequency)))
                                                {
                                                    if (val.ToString() == item.values[item.selvalIndex])
                                                    {
                                                        imageOther.PowerFreq = val;
                                                        toImageConfig = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.imageOther.PowerFreq"] = ex;
                                        }
                                        break;
                                    case "LedIrLighting":
                                        try
                                        {
                                            // This compares a numeric template value with a byte.
                                            // Values above 255 make Convert.ToByte throw, and that
                                            // error is stored under this key.
                                            if (imageOther.IrLightingType != item.defval)
                                            {
                                                // Negative values also make Convert.ToByte throw, so
                                                // the range that can be written is 0 through 255.
                                                imageOther.IrLightingType = Convert.ToByte(item.defval);
                                                toImageConfig = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.imageOther.IrLightingType"] = ex;
                                        }
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            errors["case.Image"] = ex;
                        }

                        break;
                    #endregion
                    #region Video
                    case "Video.":
                        try
                        {
                            try
                            {
                                // If this read fails, the list stays empty, the Video items are
                                // skipped, and the video settings are not sent.
                                avaliableProfiles = GetAvaliableProfiles();
                            }
                            catch (Exception ex)
                            {
                                errors["get.video"] = ex;
                                isFatalError = ex.CheckInnerException(predEx);
                                break;
                            }
                            foreach (var item in categoryPairKeyValue.Value)
                            {
                                switch (item.name)
                                {
                                    case "VideoFormat":
                                        // The foreach inside this try casts every ProfileInfo to
                                        // BSeriesProfile. An element of another type throws an
                                        // InvalidCastException, which is stored under
                                        // "set.video.VideoFormat" and stops the format update for
                                        // the remaining profiles.
                                        try
                                        {
                                            // Each profile is checked separately, so the format is
                                            // applied to every profile that differs, not only the
                                            // current one.
                                            foreach (BSeriesProfile profile in avaliableProfiles)
                                            {
                                                var videoProfile = profile.ProfileOptions;
                                                // Both sides of this comparison use the GetName
                                                // extension, so the template must hold the GetName
                                                // text of the format, not the plain enum name.
                                                if (videoProfile.VideoFormat.GetName() != item.values[item.selvalIndex])
                                                {
                                                    // When no StreamFormat's GetName text equals the
                                                    // template text, the profile keeps its format and no
                                                    // flag is set.
                                                    foreach (StreamFormat val in Enum.GetValues(typeof (StreamFormat)))
                                                    {
                                                        if (val.GetName() == item.values[item.selvalIndex])
                                                        {
                                                            videoProfile.VideoFormat = val;
                                                            changedResolution = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.video.VideoFormat"] = ex;
                                        }                                      
                                        break;
                                    case "Resolution":
                                        try
                                        {
                                            VideoResolution resolution = null;
                                            // When the text does not parse as a resolution, the
                                            // item is skipped without an error, and lastProfile
                                            // keeps its earlier value.
                                            if (VideoResolution.TryParse(item.values[item.selvalIndex], out resolution))
                                            {
                                                // Asks which profiles support the parsed resolution.
                                                // The nested loops below intersect that answer with
                                                // the profiles read from the camera by ProfileKey.
                                                var suitableProfiles = GetProfilesByResolution(resolution);

                                                // For example, if keys "0" and "1" are suitable and
                                                // the camera has "0", "1" and "2", only profiles 0
                                                // and 1 get the new resolution text, and profile 2
                                                // keeps its own.
                                                foreach (BSeriesProfile suitableProfile in suitableProfiles)
                                                {
                                                    foreach (BSeriesProfile currentProfile in avaliableProfiles)
                                                    {
                                                        // Only profiles returned by both lists are updated.
                                                        // A profile already at the requested resolution is
                                                        // left as it is.
                                                        if (suitableProfile.ProfileKey != currentProfile.ProfileKey) continue;
                                                        var settings = currentProfile.ProfileOptions;
                                                        // This break ends only the inner search for the
                                                        // current suitable profile. The outer loop then
                                                        // continues with the next suitable profile.
                                                        if (settings.ResolutionRepresentation == item.values[item.selvalIndex]) break;
                                                        // The template text is stored exactly as it is, not
                                                        // the parsed VideoResolution object. The text must
                                                        // therefore be a representation that TryParse above
                                                        // accepts.
                                                        settings.ResolutionRepresentation = item.values[item.selvalIndex];
                                                        changedResolution = true;
                                                        break;
                                                    }
                                                }

                                                // The first profile that supports the resolution
                                                // becomes the active profile in the write phase. If
                                                // there is none, the active profile is cleared back
                                                // to null.
                                                lastProfile = suitableProfiles.FirstOrDefault();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.video.Resolution"] = ex;
                                        }
                                        break;
                                    case "Bitrate":
                                        // Like the other per-profile items, a conversion failure
                                        // on one profile stops this item for the remaining
                                        // profiles. Profiles already changed before the failure
                                        // keep the new value in memory.
                                        try
                                        {
                                            foreach (BSeriesProfile profile in avaliableProfiles)
                                            {
                                                var videoProfile = profile.ProfileOptions;
                                                // Bitrate, frame rate and key interval are applied
                                                // to all profiles alike. Negative template values
                                                // make Convert.ToUInt32 throw.
                                                if (videoProfile.Bitrate != item.defval)
                                                {
                                                    // Convert.ToUInt32 range-checks the value, so a
                                                    // value that cannot fit in an unsigned 32-bit number
                                                    // throws. The error is stored under
                                                    // "set.video.Bitrate".
                                                    videoProfile.Bitrate = Convert.ToUInt32(item.defval);
                                                    changedResolution = true;
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.video.Bitrate"] = ex;
                                        }
                                        break;
                                    case "FrameRate":
                                        try
                                        {
                                            foreach (BSeriesProfile profile in avaliableProfiles)
                                            {
                                                var videoProfile = profile.ProfileOptions;
                                                // The same comparison is repeated for every profile,
                                                // so profiles that already have this frame rate are
                                                // left untouched while the others are changed.
                                                if (videoProfile.FrameRate != item.defval)
                                                {
                                                    videoProfile.FrameRate = Convert.ToUInt32(item.defval);
                                                    changedResolution = true;
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.video.FrameRate"] = ex;
                                        }
                                        break;
                                    case "KeyInterval":
                                        try
                                        {
                                            foreach (BSeriesProfile profile in avaliableProfiles)
                                            {
                                                var videoProfile = profile.ProfileOptions;
                                                // Key interval follows the same rules as bitrate and
                                                // frame rate: it is applied to all profiles, and
                                                // negative values throw during conversion.
                                                if (videoProfile.KeyInterval != item.defval)
                                                {
                                                    videoProfile.KeyInterval = Convert.ToUInt32(item.defval);
                                                    changedResolution = true;
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.video.KeyInterval"] = ex;
                                        }
                                        break;
                                    case "RateControl":
                                        try
                                        {
                                            foreach (BSeriesProfile profile in avaliableProfiles)
                                            {
                                                var videoProfile = profile.ProfileOptions;
                                                // For example, if GetName and the lower-cased enum
                                                // name are both "cbr", a template value of "cbr"
                                                // matches. A value of "CBR" differs from GetName but
                                                // matches no lower-cased name, so nothing changes.
                                                if (videoProfile.RateControl.GetName() != item.values[item.selvalIndex])
                                                {
                                                    foreach (RateControl val in Enum.GetValues(typeof (RateControl)))
                                                    {
                                                        // Matching here uses the lower-cased enum name,
                                                        // while the check above uses GetName. If both forms
                                                        // differ from the template text, the flag never gets
                                                        // set.
                                                        if (val.ToString().ToLower() == item.values[item.selvalIndex])
                                                        {
                                                            videoProfile.RateControl = val;
                                                            changedResolution = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.video.RateControl"] = ex;
                                        }
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            errors["case.Video"] = ex;
                        }

                        break;
                    #endregion
                    #region OSD
                    case "OSD.":
                        try
                        {
                            try
                            {
                                // The OSD settings read from the camera are cast to
                                // VideoSource.TextOverlay for editing here, and cast to
                                // IAMTextOverlay again when they are written.
                                textOverlay = (VideoSource.TextOverlay) GetOSDConfig();
                            }
                            catch (Exception ex)
                            {
                                errors["get.textOverlay"] = ex;
                                isFatalError = ex.CheckInnerException(predEx);
                                break;
                            }
                            foreach (var item in categoryPairKeyValue.Value)
                            {
                                switch (item.name)
                                {
                                    case "OSDTime":
                                        try
                                        {
                                            // Check is compared directly with each visibility
                                            // flag, so a template item turns the time overlay on
                                            // or off, and a matching state sets no flag.
                                            if (textOverlay.IsVisibleTime != item.Check)
                                            {
                                                textOverlay.IsVisibleTime = item.Check;
                                                toImageOverlay = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.textOverlay.IsVisibleTime"] = ex;
                                        }
                                        break;
                                    case "OSDDate":
                                        try
                                        {
                                            if (textOverlay.IsVisibleDate != item.Check)
                                            {
                                                textOverlay.IsVisibleDate = item.Check;
                                                toImageOverlay = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.textOverlay.IsVisibleDate"] = ex;
                                        }
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            errors["case.OSD"] = ex;
                        }
                        break;
                    #endregion
                    #region Audio
                    case "Audio.":
                        try
                        {
                            try
                            {
                                // The cast to BSeriesAudioOptions happens inside the read's try,
                                // so a different audio options type is recorded as a read failure.
                                audio = (BSeriesAudioOptions)GetAudioOptions();
                            }
                            catch (Exception ex)
                            {
                                errors["get.audio"] = ex;
                                isFatalError = ex.CheckInnerException(predEx);
                                break;
                            }
                            foreach (var item in categoryPairKeyValue.Value)
                            {
                                switch (item.name)
                                {
                                    case "AudioOn":
                                        try
                                        {
                                            if (audio.AudioOn != item.Check)
                                            {
                                                audio.AudioOn = item.Check;
                                                toAudio = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.audio.AudioOn"] = ex;
                                        }
                                        break;
                                    case "AudioFormat":
                                        try
                                        {
                                            // Audio formats are matched against the same
                                            // StreamFormat enum and GetName text used for video
                                            // formats.
                                            if (audio.AudioFormat.GetName() != item.values[item.selvalIndex])
                                            {
                                                foreach (StreamFormat val in Enum.GetValues(typeof(StreamFormat)))
                                                {
                                                    if (val.GetName() == item.values[item.selvalIndex])
                                                    {
                                                        audio.AudioFormat = val;
                                                        break;
                                                    }
                                                }
                                                // The flag is set even when no StreamFormat name
                                                // matches. In that case the unchanged audio options
                                                // are still written back.
                                                toAudio = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.audio.AudioFormat"] = ex;
                                        }
                                        break;
                                    case "AudioInputGain":
                                        try
                                        {
                                            // Input gain is limited to 0 through 255 by
                                            // Convert.ToByte. Out-of-range values are recorded and
                                            // leave the gain unchanged.
                                            if (audio.AudioInVolume != item.defval)
                                            {
                                                audio.AudioInVolume = Convert.ToByte(item.defval);
                                                toAudio = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.audio.AudioInVolume"] = ex;
                                        }
                                        break;
                                    case "AudioOutputGain":
                                        try
                                        {
                                            // Output gain follows the same byte range and change
                                            // test as input gain.
                                            if (audio.AudioOutVolume != item.defval)
                                            {
                                                audio.AudioOutVolume = Convert.ToByte(item.defval);
                                                toAudio = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.audio.AudioOutVolume"] = ex;
                                        }
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            errors["case.Audio"] = ex;
                        }
                        break;
                    #endregion
                    #region Schedule
                    case "Schedule.":
                        try
                        {
                            // Schedules are not read from the camera; each one is fully replaced
                            // by the template object. A varObj that is not a CamSchedule fails the
                            // cast, and the error is caught at the group level, which stops the
                            // remaining schedule items.
                            scheduleMotion = new CamSchedule();
                            // These fresh objects only matter if their item is missing, and in
                            // that case their flag stays false and they are never sent. Each item
                            // found replaces its object with the template's own object.
                            scheduleInput = new CamSchedule();
                            schedulePeriodic = new CamSchedule();
                            foreach (var item in categoryPairKeyValue.Value)
                            {
                                switch (item.name)
                                {
                                    case "RecordAlarmSendSchedule":
                                        // Casting a null varObj succeeds in C#, so a null schedule
                                        // item still sets the flag, and null is what reaches
                                        // SetSchedule.
                                        scheduleMotion = (CamSchedule)item.varObj;
                                        toScheduleMotion = true;
                                        break;
                                    case "RecordInputSendSchedule":
                                        scheduleInput = (CamSchedule)item.varObj;
                                        toScheduleInput = true;
                                        break;
                                    case "RecordPeriodicSendSchedule":
                                        schedulePeriodic = (CamSchedule)item.varObj;
                                        toSchedulePeriodic = true;
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            errors["case.Schedule"] = ex;
                        }
                        break;
                    #endregion
                    #region NetworkStorage
                    case "NetworkStorage.":
                        try
                        {
                            try
                            {
                                // The cast to NetworkStorageConfig is part of the read. A mismatch
                                // is stored under "get.networkStorage".
                                networkStorage = ((NetworkStorageConfig)GetNetworkStorageConfig());
                            }
                            catch (Exception ex)
                            {
                                errors["get.networkStorage"] = ex;
                                isFatalError = ex.CheckInnerException(predEx);
                                break;
                            }
                            foreach (var item in categoryPairKeyValue.Value)
                            {
                                switch (item.name)
                                {
                                    case "NetStorPath":
                                        try
                                        {
                                            // Strings are compared exactly with the != operator,
                                            // so a difference in letter case alone counts as a
                                            // change and is written.
                                            if (networkStorage.Path != item.defstrval)
                                            {
                                                networkStorage.Path = item.defstrval;
                                                toNetworkStorage = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.networkStorage.Path"] = ex;
                                        }
                                        break;
                                    case "FSType":
                                        try
                                        {
                                            // The file-system type is taken as free text from the
                                            // template and is not checked against a list.
                                            if (networkStorage.Type != item.defstrval)
                                            {
                                                networkStorage.Type = item.defstrval;
                                                toNetworkStorage = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.networkStorage.Type"] = ex;
                                        }
                                        break;
                                    case "NetStorLogin":
                                        try
                                        {
                                            if (networkStorage.Login != item.defstrval)
                                            {
                                                networkStorage.Login = item.defstrval;
                                                toNetworkStorage = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.networkStorage.Login"] = ex;
                                        }
                                        break;
                                    case "NetStorPass":
                                        try
                                        {
                                            if (networkStorage.Password != item.defstrval)
                                            {
                                                networkStorage.Password = item.defstrval;
                                                toNetworkStorage = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.networkStorage.Password"] = ex;
                                        }
                                        break;
                                    case "NetStorWorkgroup":
                                        try
                                        {
                                            if (networkStorage.Workgroup != item.defstrval)
                                            {
                                                networkStorage.Workgroup = item.defstrval;
                                                toNetworkStorage = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.networkStorage.Workgroup"] = ex;
                                        }
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            errors["case.NetworkStorage"] = ex;
                        }
                        break;
                    #endregion
                    #region LocalStorage
                    case "LocalStorage.":
                        try
                        {
                            try
                            {
                                // The local storage settings are cast and read here. If the read
                                // fails, the overwrite switch is not applied.
                                localStorageConfig = ((LocalStorageConfig)GetLocalStorageConfig());
                            }
                            catch (Exception ex)
                            {
                                errors["get.localStorage"] = ex;
                                isFatalError = ex.CheckInnerException(predEx);
                                break;
                            }
                            foreach (var item in categoryPairKeyValue.Value)
                            {
                                switch (item.name)
                                {
                                    case "MemoryCardOverwrite":
                                        try
                                        {
                                            // Only the exact lowercase string "on" enables
                                            // overwriting. Any other text, including null,
                                            // disables it.
                                            var overwrite = item.defstrval == "on";
                                            // For example, "on" gives true and "On" gives false.
                                            // The flag is set only when the result differs from
                                            // the camera's current value.
                                            if (localStorageConfig.CleanDiskEnable != overwrite)
                                            {
                                                localStorageConfig.CleanDiskEnable = overwrite;
                                                toLocalStorage = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.localStorage.CleanDiskEnable"] = ex;
                                        }
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            errors["case.LocalStorage"] = ex;
                        }
                        break;
                    #endregion
                    #region RTSP

                    case "RTSP.":
                        try
                        {
                            try
                            {
                                // The RTSP settings are read whole so that only the authorization
                                // switch changes when they are written back.
                                rtspConfig = GetRTSPConfig();
                            }
                            catch (Exception ex)
                            {
                                errors["get.rtspConfig"] = ex;
                                isFatalError = ex.CheckInnerException(predEx);
                                break;
                            }
                            foreach (var item in categoryPairKeyValue.Value)
                            {
                                switch (item.name)
                                {
                                    case "RTSPAuth":
                                        try
                                        {
                                            var value = item.Check;
                                            if (rtspConfig.RTSPAuthorization != value)
                                            {
                                                rtspConfig.RTSPAuthorization = value;
                                                toRtspConfig = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.rtspConfig.RTSPAuthorization"] = ex;
                                        }
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            errors["case.RTSP"] = ex;
                        }
                        break;

                    #endregion
                    #region Record

                    case "Record.":
                        try
                        {
                            try
                            {
                                // A successful read here also supplies the object that the write
                                // phase may later give a stream type.
                                recordConfig = GetRecordConfig();
                            }
                            catch (Exception ex)
                            {
                                errors["get.recordConfig"] = ex;
                                isFatalError = ex.CheckInnerException(predEx);
                                break;
                            }
                            foreach (var item in categoryPairKeyValue.Value)
                            {
                                switch (item.name)
                                {
                                    case "NetStorRecordSize":
                                        try
                                        {
                                            // When the camera reports no package size, the setting
                                            // is left untouched, even if the template has a value.
                                            if (recordConfig.PackageSize.HasValue)
                                            {
                                                // The change test compares against the template
                                                // value, and the assignment below converts it with a
                                                // plain cast rather than Convert.ToUInt32.
                                                if (recordConfig.PackageSize.Value != item.defval)
                                                {
                                                    recordConfig.PackageSize = (uint)item.defval;
                                                    toRecord = true;
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.recordConfig.PackageSize"] = ex;
                                        }
                                        
                                        break;
                                    case "NetStorRecordTime":
                                        try
                                        {
                                            if (recordConfig.PackageTime.HasValue)
                                            {
                                                if (recordConfig.PackageTime.Value != item.defval)
                                                {
                                                    recordConfig.PackageTime = (uint)item.defval;
                                                    toRecord = true;
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.recordConfig.PackageTime"] = ex;
                                        }
                                        break;
                                    case "NetStorRecordLimitType":
                                        try
                                        {
                                            RecordLimitType value;
                                            // The limit type is always written when the name
                                            // parses, even if it equals the current value. A name
                                            // that does not parse is ignored without error.
                                            if (Enum.TryParse(item.defstrval, out value))
                                            {
                                                // Enum.TryParse as called here is case-sensitive and
                                                // also accepts a numeric string such as "1", which
                                                // yields the RecordLimitType whose value is 1.
                                                recordConfig.RecordLimitType = value;
                                                toRecord = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.recordConfig.RecordLimitType"] = ex;
                                        }
                                        
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            errors["case.Record"] = ex;
                        }

                        break;

                    #endregion
                    #region RecordOnline

                    case "RecordOnline.":
                        try
                        {
                            // A new config is built rather than read, so fields not present in the
                            // template keep their default values when it is sent.
                            recordOnlineConfig = new RecordOnlineConfig();
                            foreach (var item in categoryPairKeyValue.Value)
                            {
                                switch (item.name)
                                {
                                    case "Action":
                                        try
                                        {
                                            foreach (RecordOnlineState value in Enum.GetValues(typeof (RecordOnlineState)))
                                            {
                                                // Matching uses the lower-cased enum name against
                                                // the template text. If nothing matches, the config
                                                // is not marked for writing by this item.
                                                if (value.ToString().ToLower() == item.values[item.selvalIndex])
                                                {
                                                    // The first RecordOnlineState whose lower-cased name
                                                    // matches is stored. The break leaves only the enum
                                                    // loop.
                                                    recordOnlineConfig.State = value;
                                                    toRecordOnline = true;
                                                    break;
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.recordOnlineConfig.Action"] = ex;
                                        }
                                        break;
                                    case "Timeout":
                                        try
                                        {
                                            // Values outside 0..65535 make Convert.ToUInt16 throw.
                                            // The error is stored and the timeout is left at its
                                            // default.
                                            recordOnlineConfig.Timeout = Convert.ToUInt16(item.defval);
                                            toRecordOnline = true;
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.recordOnlineConfig.Timeout"] = ex;
                                        }
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            errors["case.RecordOnline"] = ex;
                        }

                        break;

                    #endregion
                    #region Motion

                    case "Motion.":
                        try
                        {
                            try
                            {
                                // The clearing below runs inside the read's try. A failure while
                                // clearing is therefore stored under "get.motion" and tested as a
                                // possible fatal error, and the Motion items are then skipped.
                                motionConfig = (MotionDetectorConfigExtended)GetMotionDetectorConfig();
                                // All monitored areas are cleared and their maximum count is
                                // zeroed before writing back. Applying a template therefore
                                // removes any motion areas configured on the camera.
                                motionConfig.MonitoredAreaMaxCount = 0;
                                // Together with the zeroed count above, this means a motion write
                                // always carries an empty area list, but the write happens only if
                                // some Motion item sets the flag.
                                motionConfig.MonitoredAreas.Clear();
                            }
                            catch (Exception ex)
                            {
                                errors["get.motion"] = ex;
                                isFatalError = ex.CheckInnerException(predEx);
                                break;
                            }
                            foreach (var item in categoryPairKeyValue.Value)
                            {
                                switch (item.name)
                                {
                                    case "NetStorAlarm":
                                        try
                                        {
                                            if (motionConfig.RecordSwitch != item.Check)
                                            {
                                                motionConfig.RecordSwitch = item.Check;
                                                toMotion = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.motion.RecordSwitch"] = ex;
                                        }
                                        break;
                                    // The same item name appears in the Record group. Because
                                    // items are dispatched by group first, here it sets the motion
                                    // MaxRecordTime, while under "Record." it sets PackageTime.
                                    case "NetStorRecordTime":
                                        try
                                        {
                                            if (motionConfig.MaxRecordTime != item.defval)
                                            {
                                                // The template value is assigned directly with no
                                                // conversion, unlike the record package fields.
                                                motionConfig.MaxRecordTime = item.defval;
                                                toMotion = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.motion.MaxRecordTime"] = ex;
                                        }
                                        break;
                                    case "NetStorAlarmRecordSize":
                                        try
                                        {
                                            if (motionConfig.MaxRecordSize != item.defval)
                                            {
                                                motionConfig.MaxRecordSize = item.defval;
                                                toMotion = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.motion.MaxRecordSize"] = ex;
                                        }
                                        break;
                                    case "NetStorRecordLimitType":
                                        try
                                        {
                                            RecordLimitType value;
                                            // Same parsing rules as the Record group: the value is
                                            // written whenever it parses, even if it matches the
                                            // current one.
                                            if (Enum.TryParse(item.defstrval, out value))
                                            {
                                                motionConfig.RecordLimitType = value;
                                                toMotion = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.motion.RecordLimitType"] = ex;
                                        }
                                        break;
                                    case "MemoryCardPreAlarm":
                                        try
                                        {
                                            // Pre-alarm and post-alarm times are taken as the
                                            // template's numeric values and are written only when
                                            // they differ.
                                            if (motionConfig.PreRecordTime != item.defval)
                                            {
                                                motionConfig.PreRecordTime = item.defval;
                                                toMotion = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.motion.PreRecordTime"] = ex;
                                        }
                                        break;
                                    case "MemoryCardPostAlarm":
                                        try
                                        {
                                            if (motionConfig.PostRecordTime != item.defval)
                                            {
                                                motionConfig.PostRecordTime = item.defval;
                                                toMotion = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.motion.PostRecordTime"] = ex;
                                        }
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            errors["case.Motion"] = ex;
                        }
                        break;

                    #endregion
                    #region User

                    case "Users.":
                        try
                        {
                            try
                            {
                                // The camera's user list decides how many template entries are
                                // read. Template entries beyond its count are ignored.
                                userConfig = GetUserConfig();
                            }
                            catch (Exception ex)
                            {
                                errors["get.users"] = ex;
                                isFatalError = ex.CheckInnerException(predEx);
                                break;
                            }
                            foreach (var item in categoryPairKeyValue.Value)
                            {
                                switch (item.name)
                                {
                                    case "UserList":
                                        try
                                        {
                                            // The template list must have at least as many entries
                                            // as the camera has users. Each entry is
                                            // "name:password:level", for example "admin:1234:0",
                                            // which gives level 0. A missing part or too few
                                            // entries throws, and no user changes are written.
                                            for (int i = 0; i < userConfig.Count; i++)
                                            {
                                                // A password that contains ':' splits into extra
                                                // parts. For example, "bob:a:b:2" gives password
                                                // "a", and the level is read from "b", which makes
                                                // Convert.ToInt32 throw.
                                                string[] values = item.values[i].Split(':');
                                                userConfig[i].username = values[0];
                                                userConfig[i].password = values[1];
                                                // A non-numeric level throws a FormatException.
                                                // Users before the failing index have already been
                                                // changed in memory, but the flag stays false, so
                                                // they are not sent.
                                                userConfig[i].level = Convert.ToInt32(values[2]);
                                            }
                                            toUser = true;
                                        }
                                        catch (Exception ex)
                                        {
                                            errors["set.users.UserList"] = ex;
                                        }
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            errors["case.Users"] = ex;
                        }
                        break;

                        #endregion
                }
            }
            #region Set configs
            // The whole write phase runs at most twice. Each flag is cleared only when its setter
            // returns 0, so the second pass retries only the categories that failed or returned
            // non-zero in the first pass. A category that succeeds on the first pass is not
            // written again.
            for (int i = 0, count = 2; i < count; ++i)
            {
                // Every write catch already leaves the loop on a fatal error, so this check mainly
                // covers a fatal error from the read phase, in which case nothing is written.
                if (isFatalError)
                    break;
                // Each category has its own try, so a non-fatal exception only records an error
                // and moves on to the next category in the same pass.
                try
                {
                    if (toNetworkStorage)
                    {
                        // The stale error from the previous pass is removed before retrying. If
                        // the retry succeeds, the category no longer appears in the final report,
                        // and only the latest failure per category is kept.
                        errors.Remove("save.networkStorage");
                        // Network storage is written first in this fixed sequence. Any reordering
                        // changes which categories still get written when a fatal error stops the
                        // loop early.
                        toNetworkStorage = !(SetNetworkStorageConfig(networkStorage) == 0);
                        // RebootDelay runs after the setter returns, whatever code it returned. It
                        // is skipped only when the setter throws. It receives the reconnect sample
                        // and the category name.
                        RebootDelay(needReconnect, "networkStorage");
                    }
                }
                catch (Exception ex)
                {
                    // The indexer overwrites any earlier entry, so a failure in the second pass
                    // replaces the one from the first pass.
                    errors["save.networkStorage"] = ex;
                    isFatalError = ex.CheckInnerException(predEx);
                    if (isFatalError)
                    {
                        // This break leaves the retry loop itself. The remaining categories and
                        // the second pass are both skipped.
                        break;
                    }
                }
                try
                {
                    if (toDateTime)
                    {
                        errors.Remove("save.dateTime");
                        // The date and time parsed from the template are written right after
                        // network storage and before the NTP settings.
                        toDateTime = !(SetDateTime(dateTime) == 0);
                        RebootDelay(needReconnect, "dateTime");
                    }
                }
                catch (Exception ex)
                {
                    errors["save.dateTime"] = ex;
                    isFatalError = ex.CheckInnerException(predEx);
                    if (isFatalError)
                    {
                        break;
                    }
                }
                try
                {
                    if (toNTPConfig)
                    {
                        errors.Remove("save.ntp");
                        // NTP settings, including the time zone and the sync switch, follow the
                        // date and time in the write order.
                        toNTPConfig = !(SetNTPConfig(NTPConfig) == 0);
                        RebootDelay(needReconnect, "ntp");
                    }
                }
                catch (Exception ex)
                {
                    errors["save.ntp"] = ex;
                    isFatalError = ex.CheckInnerException(predEx);
                    if (isFatalError)
                    {
                        break;
                    }
                }
                try
                {
                    if (toImageConfig)
                    {
                        errors.Remove("save.imageOther");
                        // The image options object is sent whole, including fields the template
                        // did not mention.
                        toImageConfig = !(SendImageOtherOptions2Camera(imageOther) == 0);
                        RebootDelay(needReconnect, "imageOther");
                    }
                }
                catch (Exception ex)
                {
                    errors["save.imageOther"] = ex;
                    isFatalError = ex.CheckInnerException(predEx);
                    if (isFatalError)
                    {
                        break;
                    }
                }
                try
                {
                    // When a resolution was chosen, the camera switches to the first matching
                    // profile. The recording stream is then aligned with it: profile key "0" maps
                    // to the main stream and any other key to the sub stream.
                    if (lastProfile != null)
                    {
                        // The profile is reassigned only when the keys differ, so an already
                        // active profile is not set again.
                        if (CurrentProfile.ProfileKey != lastProfile.ProfileKey)
                            CurrentProfile = lastProfile;

                        // For example, choosing a resolution whose first suitable profile has key
                        // "1" makes the recording use the sub stream.
                        var streamType = CurrentProfile.ProfileKey == "0" ? StreamType.MainStream : StreamType.SubStream;
                        // Record settings may never have been read if the template had no
                        // "Record." group. In that case a fresh config is created, carrying only
                        // the stream type. A new config has no StreamType value, so the condition
                        // below forces a write.
                        if (recordConfig == null) recordConfig = new RecordConfig();
                        // After a successful first pass the stream type already matches, so this
                        // block does not set the record flag again on the second pass.
                        if (!recordConfig.StreamType.HasValue || recordConfig.StreamType.Value != streamType)
                        {
                            recordConfig.StreamType = streamType;
                            toRecord = true;
                        }
                    }
                    if (toRecord)
                    {
                        errors.Remove("save.recordConfig");
                        // One write carries both the template's Record edits and the stream type
                        // chosen above.
                        toRecord = !(SetRecordConfig(recordConfig) == 0);
                        RebootDelay(needReconnect, "recordConfig");
                    }
                }
                catch (Exception ex)
                {
                    errors["save.recordConfig"] = ex;
                    isFatalError = ex.CheckInnerException(predEx);
                    if (isFatalError)
                    {
                        break;
                    }
                }
                try
                {
                    if (toRecordOnline)
                    {
                        errors.Remove("save.recordOnlineConfig");
                        // The online recording config holds only the state and timeout from the
                        // template, plus default values for everything else.
                        toRecordOnline = !(SetOnlineRecordConfig(recordOnlineConfig) == 0);
                        RebootDelay(needReconnect, "recordOnlineConfig");
                    }
                }
                catch (Exception ex)
                {
                    errors["save.recordOnlineConfig"] = ex;
                    isFatalError = ex.CheckInnerException(predEx);
                    if (isFatalError)
                    {
                        break;
                    }
                }
                try
                {
                    if (toImageOverlay)
                    {
                        errors.Remove("save.textOverlay");
                        // The overlay is cast back to IAMTextOverlay for the setter. An invalid
                        // cast would be recorded under "save.textOverlay".
                        toImageOverlay = !(SetOSDConfig((IAMTextOverlay)textOverlay) == 0);
                        RebootDelay(needReconnect, "textOverlay");
                    }
                }
                catch (Exception ex)
                {
                    errors["save.textOverlay"] = ex;
                    isFatalError = ex.CheckInnerException(predEx);
                    if (isFatalError)
                    {
                        break;
                    }
                }
                try
                {
                    if (toScheduleMotion)
                    {
                        errors.Remove("save.scheduleMotion");
                        // All three schedules use the same setter. They are told apart by the
                        // ScheduleTypesZenroRel value and are written in the order motion, input,
                        // periodic.
                        toScheduleMotion = !(SetSchedule(scheduleMotion, ScheduleTypesZenroRel.RecordMotionSend) == 0);
                        RebootDelay(needReconnect, "scheduleMotion");
                    }
                }
                catch (Exception ex)
                {
                    errors["save.scheduleMotion"] = ex;
                    isFatalError = ex.CheckInnerException(predEx);
                    if (isFatalError)
                    {
                        break;
                    }
                }
                try
                {
                    if (toScheduleInput)
                    {
                        errors.Remove("save.scheduleInput");
                        // The input schedule is written only when its own item was present,
                        // independently of the other two schedules.
                        toScheduleInput = !(SetSchedule(scheduleInput, ScheduleTypesZenroRel.RecordInputSend) == 0);
                        RebootDelay(needReconnect, "scheduleInput");
                    }
                }
                catch (Exception ex)
                {
                    errors["save.scheduleInput"] = ex;
                    isFatalError = ex.CheckInnerException(predEx);
                    if (isFatalError)
                    {
                        break;
                    }
                }
                try
                {
                    if (toSchedulePeriodic)
                    {
                        errors.Remove("save.schedulePeriodic");
                        // The periodic schedule is the last of the three schedule writes.
                        toSchedulePeriodic = !(SetSchedule(schedulePeriodic, ScheduleTypesZenroRel.RecordPeriodicSend) == 0);
                        RebootDelay(needReconnect, "schedulePeriodic");
                    }
                }
                catch (Exception ex)
                {
                    errors["save.schedulePeriodic"] = ex;
                    isFatalError = ex.CheckInnerException(predEx);
                    if (isFatalError)
                    {
                        break;
                    }
                }
                try
                {
                    if (toLocalStorage)
                    {
                        errors.Remove("save.localStorage");
                        // Local storage is written after the schedules and before motion, so a
                        // fatal error during the schedule writes means this change is not sent.
                        toLocalStorage = !(SetLocalStorageConfig(localStorageConfig) == 0);
                        RebootDelay(needReconnect, "localStorage");
                    }
                }
                catch (Exception ex)
                {
                    errors["save.localStorage"] = ex;
                    isFatalError = ex.CheckInnerException(predEx);
                    if (isFatalError)
                    {
                        break;
                    }
                }
                try
                {
                    if (toMotion)
                    {
                        errors.Remove("save.motion");
                        // As with the other setters, the flag is cleared only when the result is 0,
                        // so motion settings are retried on the second pass otherwise.
                        toMotion = !(SetMotionDetectorConfig((MotionDetectorConfig)motionConfig) == 0);
                        // The motion configuration is cast to MotionDetectorConfig for the setter,
                        // and this write always carries the cleared area list.
                        RebootDelay(needReconnect, "motion");
                    }
                }
                catch (Exception ex)
                {
                    errors["save.motion"] = ex;
                    isFatalError = ex.CheckInnerException(predEx);
                    if (isFatalError)
                    {
                        break;
                    }
                }
                try
                {
                    if (changedResolution)
                    {
                        errors.Remove("save.video");
                        // All available profiles are sent together, because the per-profile edits
                        // were made on their ProfileOptions in place.
                        changedResolution = !(SetVideoConfigAll(avaliableProfiles) == 0);
                        // Video settings are written late in the order, after recording and
                        // storage, so a fatal error earlier means the profile edits are not sent.
                        RebootDelay(needReconnect, "video");
                    }
                }
                catch (Exception ex)
                {
                    errors["save.video"] = ex;
                    isFatalError = ex.CheckInnerException(predEx);
                    if (isFatalError)
                    {
                        break;
                    }
                }
                try
                {
                    if (toAudio)
                    {
                        errors.Remove("save.audio");
                        // Audio options follow the video write and are sent whole.
                        toAudio = !(SetAudioOptions(audio) == 0);
                        RebootDelay(needReconnect, "audio");
                    }
                }
                catch (Exception ex)
                {
                    errors["save.audio"] = ex;
                    isFatalError = ex.CheckInnerException(predEx);
                    if (isFatalError)
                    {
                        break;
                    }
                }
                try
                {
                    if (toRtspConfig)
                    {
                        errors.Remove("save.rtspConfig");
                        // The RTSP authorization change is sent next to last.
                        toRtspConfig = !(SetRTSPConfig(rtspConfig) == 0);
                        RebootDelay(needReconnect, "rtspConfig");
                    }
                }
                catch (Exception ex)
                {
                    errors["save.rtspConfig"] = ex;
                    isFatalError = ex.CheckInnerException(predEx);
                    if (isFatalError)
                    {
                        break;
                    }
                }
                try
                {
                    if (toUser)
                    {
                        errors.Remove("save.users");
                        // Users are written last, so credential changes are applied only after
                        // every other category has been attempted in this pass.
                        toUser = !(SetUserConfig(userConfig) == 0);
                        RebootDelay(needReconnect, "users");
                    }
                }
                catch (Exception ex)
                {
                    errors["save.users"] = ex;
                    isFatalError = ex.CheckInnerException(predEx);
                    if (isFatalError)
                    {
                        break;
                    }
                }
            }
            // A setter that returns non-zero on both passes leaves its flag true and records no
            // error of its own, so this summary entry is the only report of it. For example, if
            // audio returns non-zero twice, errors holds only "save.result", which is then thrown
            // alone inside the wrapper.
            if (!isFatalError && (toNetworkStorage || toDateTime || toNTPConfig || toImageConfig || toRecord || toRecordOnline || toImageOverlay || toScheduleMotion || toScheduleInput || toSchedulePeriodic || toLocalStorage || toMotion || changedResolution || toAudio || toRtspConfig || toUser))
                errors["save.result"] = new InvalidOperationException("The camera returned a non-zero result code for one or more settings.");
            // The reconnect event is set again only if it was set on entry. The one-millisecond
            // Wait at the start only samples its state, and this line restores that state after
            // the writes.
            if (needReconnect) awaitReconnectEvent.Set();
            else awaitReconnectEvent.Reset();
            #endregion
            
            #region Error Processing
            // A fatal error was also stored in the dictionary, so that case reaches this throw
            // too, after the reconnect event has been restored.
            if (errors.Count != 0)
            {
                // A single error is wrapped as it is. Several errors go into an
                // AggregateException, and dictionary order follows insertion order in practice.
                var ex = errors.Count > 1 ? new AggregateException(errors.Values) : errors.First().Value;
                // The connection string is attached so the caller can tell which camera the
                // failures belong to. The method throws after all writes have been attempted, not
                // on the first error.
                throw new Peldatro.Camera.CameraTemplateLoadingException(_conString, ex);
            }
            #endregion

            #endregion
            // This is reached only when no read, parse, write or summary error was recorded.
            return 0;
        }
    }
    #endregion
}
