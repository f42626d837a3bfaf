/*
 * Forwards almost every tour, preset and data call unchanged to a wrapped PTZController, and adds
 * device-side handling only for washer settings. Washer reads first ask the wrapped controller for
 * a stored configuration. They then fetch the camera's Washer parameter group over HTTP and return
 * a configuration only if the device reports the washer enabled. Saves, creations and deletions go
 * through the wrapped controller and also send matching values to the device. Stored timings are
 * in milliseconds and device timings in whole seconds.
 */
using System;
using System.Collections.Generic;
using Peldatro.Camera;
using Peldatro.WebSourceView;
using Schedule;
using VideoSource;

namespace Peldatro.BDSeries
{
	public class PTZControllerB89X : IPTZController
	{
		private PTZController ptzController;
		/// <summary>
		/// Save and delete send their device request to this constructor camera, not to a camera
		/// taken from the configuration argument.
		/// </summary>
		private IAMCamera camera;
        /// <summary>
        /// The same fixed limits are returned for every camera by GetWasherConfigurationOptions and
        /// are passed into each newly created configuration.
        /// </summary>
        WasherConfigurationOptions washerConfigurationOptions = new WasherConfigurationOptions(true, 1,100, 1,1, true,1000,5000,1000,2000, true,1000,10000,1000,3000, false, 1,1,0, 1,   false,0,0,0,0,  true, 1000,5000,1000,2000, false,5000,5000,0,5000);
        
		public PTZControllerB89X(PTZController ptzController, IAMCamera camera)
		{
			this.ptzController = ptzController;
			this.camera = camera;
		}
        
		public void AutorunTour(Peldatro.Camera.IAMCamera cam)
		{
			ptzController.AutorunTour(cam);
		}
		
		public string CreateWasherActionID(Peldatro.Camera.WasherConfiguration washerOptions)
		{
			return ptzController.CreateWasherActionID(washerOptions);
		}

		public string dbPath
		{
			get
			{
				return ptzController.dbPath;
			}
			set
			{
				ptzController.dbPath = value;
			}
		}

		public List<int> GetAvalibleButtonForCamera(Peldatro.Camera.IAMCamera cam)
		{
			return ptzController.GetAvalibleButtonForCamera(cam);
		}

		public void GetData(System.Data.DataSet inDS, Peldatro.Camera.IAMCamera cam)
		{
			ptzController.GetData(inDS, cam);
		}

		public List<PresetDescription> GetPresetNameList(Peldatro.Camera.IAMCamera cam)
		{
			return ptzController.GetPresetNameList(cam);
		}

		public List<TourDescription> GetTourNameList(Peldatro.Camera.IAMCamera cam)
		{
			return ptzController.GetTourNameList(cam);
		}

		public void GoToDefaultPreset(Peldatro.Camera.IAMCamera cam)
		{
			ptzController.GoToDefaultPreset(cam);
		}

		public void GoToPreset(Peldatro.Camera.IAMCamera cam, int PresetNum)
		{
			ptzController.GoToPreset(cam, PresetNum);
		}

		public void GoToPresetFromButton(Peldatro.Camera.IAMCamera cam, int ButtonNum)
		{
			ptzController.GoToPresetFromButton(cam, ButtonNum);
		}

		public void SetData(System.Data.DataSet info, Peldatro.Camera.IAMCamera cam)
		{
			ptzController.SetData(info, cam);
		}

		public void StartDefaultTour(Peldatro.Camera.IAMCamera cam)
		{
			ptzController.StartDefaultTour(cam);
		}

		public void StartTour(Peldatro.Camera.IAMCamera cam, int tourNum)
		{
			ptzController.StartTour(cam, tourNum);
		}

		public void StopTour(Peldatro.Camera.IAMCamera cam)
		{
			ptzController.StopTour(cam);
		}

		public bool TourIsAvaliable(Peldatro.Camera.IAMCamera cam, int NumT)
		{
			return ptzController.TourIsAvaliable(cam, NumT);
		}

		public string WasherTableName
		{
			get
			{
				return ptzController.WasherTableName;
			}
		}
        
        private class OptionsCache
        {
            public OptionsCache(B89X3218WasherOptions options)
            {
                Options = options;
            }
            
            public B89X3218WasherOptions Options { get; set; }
        }
        
        /// <summary>
        /// These paths are used as written in update query strings. Lowercased and prefixed with
        /// "root.", they become keys into the list response, so "Washer.Enabled" is looked up as
        /// "root.washer.enabled".
        /// </summary>
        private const string EnabledOptionsPath = "Washer.Enabled";
        private const string WasherOnDelayOptionsPath = "Washer.WasherOnDelay";
        private const string WashingDurationOptionsPath = "Washer.WashingDuration";
        private const string WiperOnDelayOptionsPath = "Washer.WiperOnDelay";

		public Peldatro.Camera.WasherConfiguration GetWasherConfiguration(Peldatro.Camera.IAMCamera cam)
		{
            // Returns null when nothing is stored for the camera or when the device reports the
            // washer as not enabled; a null camera throws.
            if (cam == null) { throw new ArgumentNullException("cam"); };
            
            Peldatro.Camera.WasherConfiguration foundOption = ptzController.GetWasherConfiguration(cam);
			if (foundOption == null)
                return null;
			
			int wid = foundOption.WID;
            System.Net.HttpWebRequest webRequest = Peldatro.WebSourceView.HttpSource.GetWebRequest(String.Format("http://{0}/cgi-bin/admin/param.cgi?action=list&group=Washer", cam.conString.Host), cam.conString, true, true);
            Peldatro.WebSourceView.CameraResponse cmdResponse = new CameraResponse(webRequest);
            // The constructor takes its strings in the order Enabled, WasherOnDelay, WiperOnDelay,
            // WashingDuration, which differs from the order in the update query.
            B89X3218WasherOptions currentOptions = new B89X3218WasherOptions(cmdResponse.BodyLines[String.Format("root.{0}", EnabledOptionsPath.ToLower())].ToString(), cmdResponse.BodyLines[String.Format("root.{0}", WasherOnDelayOptionsPath.ToLower())].ToString(), cmdResponse.BodyLines[String.Format("root.{0}", WiperOnDelayOptionsPath.ToLower())].ToString(), cmdResponse.BodyLines[String.Format("root.{0}", WashingDurationOptionsPath.ToLower())].ToString());
            // A stored record alone is not enough; the device must also have its washer enabled.
            if (currentOptions.Enabled == B89X3218WasherOptionsEnabled.Yes)
            {
                return B89X3218WasherOptionsToWasherOptions(wid, currentOptions, foundOption.NumP, cam);
            }
			return null;
		}

		public void DellWasherOptions(Peldatro.Camera.WasherConfiguration opt)
		{
            if (opt == null) { throw new ArgumentNullException("opt"); };
            
            // The record is removed through the wrapped controller first; the device's
            // Washer.Enabled is then set to "no".
            ptzController.DellWasherOptions(opt);
            
            System.Net.HttpWebRequest webRequest = Peldatro.WebSourceView.HttpSource.GetWebRequest(String.Format("http://{0}/cgi-bin/admin/param.cgi?action=update&{1}=no", camera.conString.Host, EnabledOptionsPath), camera.conString, true, true);
            Peldatro.WebSourceView.CameraResponse cmdResponse = new CameraResponse(webRequest);
		}
        
		public Peldatro.Camera.WasherConfiguration CreateNewWasherOptions(Peldatro.Camera.IAMCamera cam)
		{
			// Defaults: NumP 1, WasherDelay 2500 ms, WasherDuration 500 ms, WasherQuanto 2,
			// WasherInterval 1000, BrushDelay 2500 ms, BrushDuration 1500. The device receives
			// 2500/1000 = 2 s, 500/1000 = 0 s and 2500/1000 = 2 s.
			return CreateNewWasherOptions(cam, 1, 2500, 500, 2, 1000, 2500, 1500);
		}
		
		public void SaveWasherOptions(Peldatro.Camera.WasherConfiguration opt)
		{
            if (opt == null) { throw new ArgumentNullException("opt"); };
            
            ptzController.SaveWasherOptions(opt);
            // Saving always marks the washer enabled on the device, whatever it was before.
            SendWasherOptionsToDevice(camera, B89X3218WasherOptionsEnabled.Yes, opt.WasherDelay, opt.WasherDuration, opt.BrushDelay);
		}
		
		public WasherConfigurationOptions GetWasherConfigurationOptions(Peldatro.Camera.IAMCamera cam)
		{
			return washerConfigurationOptions;
		}
		
		private Peldatro.Camera.WasherConfiguration B89X3218WasherOptionsToWasherOptions(int wid, B89X3218WasherOptions b89X3218WasherOptions, int numP,Peldatro.Camera.IAMCamera cam)
		{
			// Device seconds become milliseconds (2 s gives 2000). WasherQuanto is fixed at 1 and
			// WasherInterval and BrushDuration at 0, because only three timings are read from the
			// device.
			return new Peldatro.Camera.WasherConfiguration { WID = wid, NumP = numP, WasherDelay = b89X3218WasherOptions.WasherOnDelay * 1000, WasherDuration = b89X3218WasherOptions.WashingDuration * 1000, WasherQuanto = 1, WasherInterval = 0, BrushDelay = b89X3218WasherOptions.WiperOnDelay * 1000, BrushDuration = 0, MACADDRESS = ToolsClass.MacAddressToString(cam.MacAddress), CHANNEL = cam.conString.channel };
		}
        
        /// <summary>
        /// Maps the enabled flag to the "yes"/"no" text used in param.cgi updates; any other enum
        /// value throws.
        /// </summary>
        private string B89X3218WasherOptionsEnabledToRequestString(B89X3218WasherOptionsEnabled enabled)
        {
            switch (enabled)
            {
                case B89X3218WasherOptionsEnabled.Yes:
                    return "yes";
                case B89X3218WasherOptionsEnabled.No:
                    return "no";
                default:
                    throw new EnumValueIsUnexpectedException<B89X3218WasherOptionsEnabled>(enabled);
            }
        }

        private string B89X3218WasherOptionsEnabledToRequestStringNoAPI(B89X3218WasherOptionsEnabled enabled)
        {
            switch (enabled)
            {
                case B89X3218WasherOptionsEnabled.Yes:
                    return "1";
                case B89X3218WasherOptionsEnabled.No:
                    return "0";
                default:
                    throw new EnumValueIsUnexpectedException<B89X3218WasherOptionsEnabled>(enabled);
            }
        }
        
        private void SendWasherOptionsToDevice(IAMCamera cam, B89X3218WasherOptionsEnabled Enabled, int WasherOnDelay, int WashingDuration, int WiperOnDelay)
        {
            // Millisecond inputs are divided by 1000 with integer truncation, so 1500 becomes 1
            // and 999 becomes 0.
            string s = String.Format("http://{0}/cgi-bin/admin/param.cgi?action=update&{1}={2}&{3}={4}&{5}={6}&{7}={8}", cam.conString.Host,
                                  EnabledOptionsPath, B89X3218WasherOptionsEnabledToRequestString(Enabled),
                                  WasherOnDelayOptionsPath, WasherOnDelay / 1000,
                                  WashingDurationOptionsPath, WashingDuration / 1000,
                                  WiperOnDelayOptionsPath, WiperOnDelay / 1000);
            System.Net.HttpWebRequest webRequest = Peldatro.WebSourceView.HttpSource.GetWebRequest(s , cam.conString, true,true);
            Peldatro.WebSourceView.CameraResponse cmdResponse = new CameraResponse(webRequest);            
        }

		public Peldatro.Camera.WasherConfiguration CreateNewWasherOptions(Peldatro.Camera.IAMCamera cam, int NumP, int WasherDelay, int WasherDuration, int WasherQuanto, int WasherInterval, int BrushDelay, int BrushDuration)
		{
			if (cam == null) { throw new ArgumentNullException("cam"); };
            
            // The device update runs before the wrapped controller call, so if it throws, no new
            // configuration is created.
            SendWasherOptionsToDevice(cam, B89X3218WasherOptionsEnabled.Yes, WasherDelay, WasherDuration, BrushDelay);
            return ptzController.CreateNewWasherOptions(cam, NumP, WasherDelay, WasherDuration, WasherQuanto, WasherInterval, BrushDelay, BrushDuration, GetWasherConfigurationOptions(cam));
		}
	}
}
