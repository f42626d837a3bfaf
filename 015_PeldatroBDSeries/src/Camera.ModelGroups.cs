/*
 * Holds model-specific camera behaviour: static arrays that sort model names into capability
 * groups, parsed firmware version constants, and members that size and adjust stream profiles by
 * model and TV system. UpdateAvailableResolutions and IsPortraitModeSupported both pass the
 * enabled profiles' resolution descriptions to configurationOptions, which decides which
 * resolutions can coexist. The profile count limits are computed from CamModel and the current TV
 * system fields on every read, so they change when those fields do. The nested shutter speed
 * helper converts between the parameter's text form and an integer.
 */
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.Camera;
using Peldatro.Player;
using VideoSource;
using System.Windows.Forms;
using Peldatro.WebSourceView;
using System.Net;
using log4net;
using System;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.BDSeries
{
	public partial class Camera : BaseCamera, IJointUseElementProvider, System.Runtime.Serialization.ISerializable
	{
		/// <summary>
		/// Matches names that start with a word-character type, an underscore, a digit run, another
		/// underscore, a second digit run and ".avi", ignoring case. Only the start is anchored, so
		/// text after ".avi" is allowed. For "motion_123_456.avi" the groups are type "motion",
		/// date "123" and time "456".
		/// </summary>
		private static Regex fileNameFromFlashTemplate = new Regex(@"^(?<type>(\w+)){1}_(?<date>(\d+)){1}_(?<time>(\d+)){1}\.avi", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		private static readonly string[] EPTZResolutionSupported = new string[] { "2048x2048", "1408x1408", "960x960" };

		[NonSerialized]
		static readonly ILog log = LogManager.GetLogger(typeof(Camera));

		[NonSerialized]
		static FindCam searchAllCam_CallbackFindCamera = null;

		[NonSerialized]
		static Object searchAllCam_Param = null;

		public static readonly string[] Group25fpsOn1920x1080 = {BD4330DVH, BD4330H, BD4330H, BD4330RH, BD4330RVZH, BD4330DM, BD4330DS, BD3570RC,
																BD4370, BD4370D, BD4370DV, BD4370RV, BD3370, BD3270, BD3570, BD4680, BD4570, BD2570, BD2570DVZ, BD2570RVZ, BD3570RVZX,
																BD3570DVZ, BD3570DM, BD3570D, BD3570DR, BD3570DRZ, BD3370DRV, BD4680DRZ, BD4680RVZ, BD4680RV, BD4680DRV, BD4680DV, BD4680DVZ, BD133, BD135, BD135P};
		/// <summary>
		/// Each firmware constant is parsed once during type initialisation through
		/// FirmwareVersion_BD, so a string that fails to parse there makes the whole type fail to
		/// initialise.
		/// </summary>
		public static FirmwareVersion_BD FirmwareVersion_bw20120628NSA = new FirmwareVersion_BD("bw20120628NSA");
		public static readonly string[] FirmwareGroup_bw20120628NSA = new string[] { "bw20120628NSA", "bw20120704NSA" };
		public static FirmwareVersion_BD FirmwareVersion_bw20150915NSQ = new FirmwareVersion_BD("bw20150915NSQ");
		public static FirmwareVersion_BD FirmwareVersion_bw20120902NSA = new FirmwareVersion_BD("bw20120902NSA");
		public static FirmwareVersion_BD FirmwareVersion_bw20150601NSZ = new FirmwareVersion_BD("bw20150601NSZ");
		private static FirmwareVersion_BD FirmwareVersion_bw20140408NSZ = new FirmwareVersion_BD("bw20140408NSZ");
		private static FirmwareVersion_BD FirmwareVersion_bw20151029NSP = new FirmwareVersion_BD("bw20151029NSP");
		private static FirmwareVersion_BD FirmwareVersion_bw20141225NSZ = new FirmwareVersion_BD("bw20141225NSZ");
		private static FirmwareVersion_BD FirmwareVersion_bw20141112NSA = new FirmwareVersion_BD("bw20141112NSA");
		private static FirmwareVersion_BD FirmwareVersion_bw20150429NSA = new FirmwareVersion_BD("bw20150429NSA");
		public static string[] B89x32xx = new string[] { B89X_3218, B89R_3270Z18 };
		public static FirmwareVersion_BD FirmwareVersion_bw20140910NSA = new FirmwareVersion_BD("bw20140910NSA");
		public static FirmwareVersion_BD FirmwareVersion_bw20141111NSX = new FirmwareVersion_BD("bw20141111NSX");
		#region Collections multi streams

		/// <summary>
		/// Holds exactly the models of the five device groups declared below, so a model added to
		/// one of those groups is not in this list unless it is added here as well.
		/// </summary>
		public static readonly string[] IsBadMultiStreamDescriptions = { BD2070DV, BD2070DVH, BD75_5, BD4070DH, BD4070DV, BD4070R, BD4070H, BD4070, BD4070D, BD3070 };

		#endregion

		#region Device Collections

		public static readonly string[] BD2070Group = { BD2070DV, BD2070DVH };
		public static readonly string[] BD75_5Group = { BD75_5 };
		public static readonly string[] BD4070DHGroup = { BD4070DH, BD4070H };
		public static readonly string[] BD4070Group = { BD4070DV, BD4070R, BD4070, BD4070D };
		public static readonly string[] BD3070Group = { BD3070 };

		/*
		 * Камеры, без поддержки аудио
		 */
		public static readonly string[] NotAudioGroup = { BD4330DM, BD3570DM, BD3570RC, BD3570RCV, BD3570RCV2, BD4640RCV, BD4640RCV2, BD4640RC,
														 BD3570RCV2, B89X_3218, B89R_3270Z18, BD4630RCV2, BD4630RC };
		/*
		 * Обычная модель без сенсора
		 */
		public static readonly string[] NotSensorGroup = {BD4330DS, BD4330D, BD4330DM, BD3570RCV, BD3570RCV2, BD4640RCV, BD4640RCV2, BD4640RC, 
														 BD3570RC, BD4370D, BD4630RC, BD4630RCV2, BD4070D, BD4070DV};

		public static readonly string[] NotOutAudioGroup = {BD4330DS, BD3570RC, BD4330D, BD3570RCV, BD3570RCV2, BD4640RCV, BD4640RCV2, BD4640RC, BD4370D,
															BD4330DM, B89X_3218, B89R_3270Z18, BD4630RC, BD4630RCV2};
		#endregion

		#region ZoomAndFocus
		private static readonly string[] ZoomAndFocusSupportGroup = {BD4690RVZ, BD3570RVZ, BD3590Z30, BD3570DRZ, BD2570RVZ, BD4680DRZ, BD4680RVZ, BD4680DVZ};
		#endregion

		/*
		 * Камеры, работающие при частоте 15кадр/сек
		 */
		private static string[] Use15FpsForSaving = {BD4690RV, BD4690RVZ, BD3590Z30, BD46C, BD4640DR, BD4640RC, BD4640RCV, BD4640RCV2};

		/// <summary>
		/// Walks the enabled profiles in list order. Each one may choose only from the resolutions
		/// that configurationOptions allows next to those already taken by earlier enabled
		/// profiles, so list order decides which profile gets the wider choice. A profile is reset
		/// to its first available resolution and maximum framerate when its current resolution is
		/// not offered, or in every case when the operation is AddedProfile or Order. Returns true
		/// if any profile was reset, and every entry must be a BDProfileInfo or the loop cast
		/// throws.
		/// </summary>
		public bool UpdateAvailableResolutions(List<ProfileInfo> availableProfiles, AvailableProfileOperation operation) {
			configurationOptions.UpdateMultyStreamDescriptionsByStreamType(BDProfileInfo.GetAvailableStreamType(availableProfiles));

			bool result = false;
			List<string> availableResolutionsDescription;
			List<string> stringResolutionDescription = new List<string>();
			foreach (BDProfileInfo pi in availableProfiles)
			{
				if (pi.IsEnable)
				{
					pi.AvailableResolutionsDescription = configurationOptions.GetAvailableResolutionsDescription(stringResolutionDescription);
					availableResolutionsDescription = new List<string>(from r in pi.AvailableResolutionsDescription select r.ToString());

					// A profile with no resolution offered keeps its settings and adds nothing to
					// the taken list.
					if (availableResolutionsDescription.Count > 0)
					{
						if (!availableResolutionsDescription.Contains(pi.ResolutionDescription) || operation == AvailableProfileOperation.AddedProfile || operation == AvailableProfileOperation.Order)
						{
							pi.Resolution = pi.AvailableResolutions.First();
							pi.Framerate = pi.MaxFramerate;
							result = true;
						}
						// Recorded after any reset, so later profiles are constrained by the
						// resolution this profile ends up with.
						stringResolutionDescription.Add(pi.ResolutionDescription);
					}
				}
			}

			return result;
		}

		public bool IsPortraitModeSupported(List<ProfileInfo> availableProfiles) {
			// Each enabled profile is cast with as, so a profile of another type gives null and
			// reading ResolutionDescription throws. The query runs before the configurationOptions
			// check.
			List<String> resolutionDescription = (from p in availableProfiles where p.IsEnable select (p as BDProfileInfo).ResolutionDescription).ToList<String>();
			if (configurationOptions == null)
				return false;
			return configurationOptions.IsPortraitModeSupported(resolutionDescription);
		}

		/// <summary>
		/// Returns a clone bound to the given profile and moved up one channel, with a matching
		/// name suffix: with channel 1 and name "Cam", the copy gets channel 2 and name "Cam-ch2".
		/// The profile is looked up through this camera's GetProfilesByKey, using the profile
		/// number as its key string.
		/// </summary>
		public override IAMCamera GetCopyForProfile(int profile) {
			Camera cam = (Camera)Clone();

			cam.conString.ProfileKey = profile.ToString();
			cam.CurrentProfile = (BDProfileInfo)GetProfilesByKey(cam.conString.ProfileKey);

			cam.conString.channel++;
			cam.DeviceName += "-ch" + cam.conString.channel;

			return cam;
		}

		/// <summary>
		/// Starts from one less than the number of available profiles, then applies the model and
		/// TV system overrides in order, with each later match replacing the earlier value. A
		/// BD3590Z30 set to a two-shutter WDR mode therefore still ends at 3, and a BD3070 always
		/// ends at 2. Example: four available profiles and no matching override give 3.
		/// </summary>
		public int MaxActiveProfileCount {
			get {
				int count = AvailableProfiles.Count() - 1;
				if (CamModel == BD3670FL && curVideoOptions.FisheyeCorrection == FisheyeCorrection.Front)
					count = 2;
				if (CamModel.ContainsIn(B89x32xx)) {
					if (tVSystem_NSX == TVSystem_NSX.ntsc_60_autoiris || tVSystem_NSX == TVSystem_NSX.ntsc_wdr_60 ||
						   tVSystem_NSX == TVSystem_NSX.pal_50_autoiris || tVSystem_NSX == TVSystem_NSX.pal_wdr_50)
						count = 3;
				}
				if (IsNSX)
				{
					// Tests the enum name text, so any NSX TV system whose name contains 50 or 60
					// anywhere counts.
					if (tVSystem_NSX.ToString().Contains("50") || tVSystem_NSX.ToString().Contains("60"))
						count = 3;
				}
				if (CamModel == BD4690RV || CamModel == BD4690RVZ || CamModel == BD3590Z30)
				{
					if (tVSystem_NSZ == TVSystem_NSZ.ntsc_wdr_2shutter || tVSystem_NSZ == TVSystem_NSZ.pal_wdr_2shutter)
						count = 3;
				}
				if (CamModel == BD3590Z30 && tVSystem_NSZ != TVSystem_NSZ.pal_50)
					count = 3;
				
				if (CamModel == BD3070)
					count = 2;
				return count;
			}
		}

		public bool NonStandartProfileCombination {
			get {
				return CamModel.ContainsIn(new string[] { BD3070 });
			}
		}

		/// <summary>
		/// BD3070 has both a minimum and a maximum of 2, so exactly two profiles must be active for
		/// it.
		/// </summary>
		public int MinActiveProfileCount {
			get {
				int count = 1;
				if (CamModel == BD75_5 || CamModel == BD3070)
				{
					count = 2;
				}
				return count;
			}
		}

		/// <summary>
		/// Only the two B89 models send the washer request to their own host over HTTP. The
		/// CameraResponse object is created and then discarded, and every other model uses the base
		/// implementation.
		/// </summary>
		public override void StartWasherAndBrush() {
			switch (CamModel) {
				case B89X_3218:
				case B89R_3270Z18:
					HttpWebRequest wb = HttpSource.GetWebRequest(string.Format("http://{0}/cgi-bin/admin/startwasher.cgi", conString.Host), conString, true, true);
					new CameraResponse(wb, null, 0, true);
					break;
				default:
					base.StartWasherAndBrush();
					break;
			}
		}

		/// <summary>
		/// Maps between the minshutterspeed parameter's text and an integer. Tokens of the form
		/// "1_N" stand for N, and plain integers pass through. Both directions throw
		/// DontSupportParamValueException for values outside the listed set.
		/// </summary>
		private class ExtractMinShutterSpeed
		{
			private const string MinShutterSpeedParam = "root.imagesource.i0.sensor.exposure.minshutterspeed";

			public static int Extract(string value)
			{
				int speed;
				// Plain digit strings are accepted first, so "30" gives 30 and "250" gives 250
				// without using the table.
				if (int.TryParse(value, out speed))
					return speed;

				switch (value)
				{
					case "1_500": return 500;
					case "1_425": return 425;
					case "1_350": return 350;
					case "1_300": return 300;
					case "1_250": return 250;
					case "1_215": return 215;
					case "1_180": return 180;
					case "1_150": return 150;
					case "1_120": return 120;
					case "1_100": return 100;
					case "1_90": return 90;
					case "1_75": return 75;
					case "1_60": return 60;
					case "1_50": return 50;
					default:
						throw new DontSupportParamValueException(MinShutterSpeedParam, value);
				}
			}

			public static string Convert(int value)
			{
				// Values below 50, including zero and negatives, are written as plain digits. From
				// 50 upward only the listed values convert, so 250 gives "1_250" and 55 throws. As
				// a result, Extract("250") and Convert(250) do not produce the same text.
				if (value < 50)
					return value.ToString();

				switch (value)
				{
					case 500: return "1_500";
					case 425: return "1_425";
					case 350: return "1_350";
					case 300: return "1_300";
					case 250: return "1_250";
					case 215: return "1_215";
					case 180: return "1_180";
					case 150: return "1_150";
					case 120: return "1_120";
					case 100: return "1_100";
					case 90: return "1_90";
					case 75: return "1_75";
					case 60: return "1_60";
					case 50: return "1_50";
					default:
						throw new DontSupportParamValueException(MinShutterSpeedParam, value.ToString());
				}
			}
		}
	}
}
