/*
 * Connects NVRProvider's discovery events to the DeviceSearcher callbacks. The constructor
 * subscribes AddFoundDevice to DeviceFound and CompletedDeviceSearch to SearchCompleted. Search
 * therefore only starts NVRProvider.AsyncFind, and completion arrives through the event rather
 * than through a callback argument. Found devices are mapped to DeviceInfo and pass through
 * OnDeviceFound's subnet check. Dispose removes both subscriptions before the base class cancels
 * its token.
 */
using System;
using Peldatro.NVR;
using log4net;

namespace Peldatro.CamSearch
{
	/// <summary>
	/// NVR search
	/// </summary>
	public class NVRSearcher : DeviceSearcher
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(NVRSearcher));

		/// <summary>
		/// NVR searcher
		/// </summary>
		/// <param name="deviceFindCallback">device found callback</param>
		/// <param name="deviceSearchCompleteCallback">device search complete callback</param>
		/// <param name="subnets">registered IPv4 addresses list</param>
		public NVRSearcher(DeviceFoundDelegate deviceFindCallback, 
            DeviceSearchCompleteDelegate deviceSearchCompleteCallback, 
            System.Net.IPAddress[] subnets, bool isSubnetFilteringDisabled=false)
			: base(deviceFindCallback, deviceSearchCompleteCallback, subnets, isSubnetFilteringDisabled)
		{
            NVRProvider.DeviceFound += new Peldatro.NVR.DeviceFoundDelegate(AddFoundDevice);
            NVRProvider.SearchCompleted += CompletedDeviceSearch;
		}

		/// <summary>
		/// Search IP-cameras
		/// </summary>
		/// <param name="searchTimeOut">search timeout in msec</param>
		public override void Search(uint searchTimeOut)
		{
			if (log.IsDebugEnabled) log.Debug(String.Format(Messages.Log_BeginSearch, "NVRSearcher"));
            
            // No subnet list is given to the provider; subnet filtering happens only in
            // OnDeviceFound.
            NVRProvider.AsyncFind(searchTimeOut);
		}

		private void AddFoundDevice(NVRSearchInfo foundDeviceInfo)
		{
            if (deviceFoundCallback != null)
            {
                // Only the fields the provider reports are copied; Name, DNS and channel count are
                // left unset.
                var deviceInfo = new DeviceInfo()
                                     {
                                         Series = VideoSource.CamType.NVR,
                                         DataPort = foundDeviceInfo.DataPort,
                                         WebPort = foundDeviceInfo.WebPort,
                                         Model = foundDeviceInfo.Model,
                                         MacAddress = foundDeviceInfo.MacAddress,
                                         IPAddress = foundDeviceInfo.IPAddress,
                                         Mask = foundDeviceInfo.Netmask,
                                         Gateway = foundDeviceInfo.Gateway
                                     };

                OnDeviceFound(deviceInfo);
			}
		}

        /// <summary>
        /// Handle CompletedDeviceSearch event
        /// </summary>
        protected override void CompletedDeviceSearch()
		{
			if (log.IsDebugEnabled) log.Debug(String.Format(Messages.Log_EndSearch, "NVRSearcher"));
			base.CompletedDeviceSearch();
		}

        /// <summary>
        /// Dispose resources
        /// </summary>
        public override void Dispose()
        {
            lock (syncObject)
            {
                try
                {
                    // Unsubscribing detaches this instance from the provider's events, so a
                    // disposed searcher no longer receives discoveries or completions. Errors here
                    // are ignored so that base disposal still runs.
                    NVRProvider.DeviceFound -= AddFoundDevice;
                    NVRProvider.SearchCompleted -= CompletedDeviceSearch;
                }
                catch
                {
                }
            }
            // Called after the lock is released, so the base 500 ms wait does not hold syncObject.
            base.Dispose();
		}
    }
}
