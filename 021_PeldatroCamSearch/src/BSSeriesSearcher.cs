/*
 * Adapts a BS-series DeviceFinder to the generic DeviceSearcher callbacks. The constructor wires
 * the finder's CameraAdded event to AddFoundDevice. Search sets the host filter and starts an
 * asynchronous find that ends in CompletedDeviceSearch. Every device found is mapped to a
 * DeviceInfo before OnDeviceFound applies the subnet check. Dispose unhooks the event and drops
 * the finder before the base class cancels its token.
 */
using System;
using System.Net;
using Peldatro.BSSeries;
using log4net;

namespace Peldatro.CamSearch
{
	/// <summary>
	/// BS-series device search
	/// </summary>
	class BSSeriesSearcher: DeviceSearcher
	{
        private static readonly ILog log = LogManager.GetLogger(typeof(BSSeriesSearcher));
		
        /// <summary>
		/// BS-series devices finder
		/// </summary>
		private DeviceFinder finder;

		/// <summary>
		/// BS-series cameras searcher
		/// </summary>
		/// <param name="deviceFindCallback">device found callback</param>
		/// <param name="deviceSearchCompleteCallback">device search complete callback</param>
		/// <param name="subnets">registered IPv4 addresses list</param>
		public BSSeriesSearcher(DeviceFoundDelegate deviceFindCallback, 
            DeviceSearchCompleteDelegate deviceSearchCompleteCallback, 
            IPAddress[] subnets, bool isSubnetFilteringDisabled=false)
			: base(deviceFindCallback, deviceSearchCompleteCallback, subnets, isSubnetFilteringDisabled)
		{
			finder = new DeviceFinder();
			finder.CameraAdded += AddFoundDevice;
		}

		/// <summary>
		/// Search BS-series IP-cameras
		/// </summary>
		/// <param name="searchTimeOut">search timeout in msec</param>
		public override void Search(uint searchTimeOut)
		{
			// With filtering disabled the finder gets null instead of the subnet list; otherwise
			// it gets the current subnets.
			finder.HostAddress = isSubnetFilteringDisabled? null: subnets;
			if (log.IsDebugEnabled) log.Debug(String.Format(Messages.Log_BeginSearch, "BSSeriesSearcher"));
            finder.AsyncFind(searchTimeOut, CompletedDeviceSearch);
		}

		/// <summary>
		/// Add finded device
		/// </summary>
		private void AddFoundDevice(Peldatro.BSSeries.DeviceInfo foundDeviceInfo)
		{
			if (deviceFoundCallback != null)
			{
				// The finder's ModelName becomes the display Name, while Model is fixed to
				// "BS1114". The one Port serves as both data and web port, and the MAC string is
				// converted to bytes after its colons are removed.
				var deviceInfo = new DeviceInfo()
									   {
										   Series = VideoSource.CamType.BSSeries,
                                           Name = foundDeviceInfo.ModelName,
											DataPort = foundDeviceInfo.Port,
											WebPort = foundDeviceInfo.Port,
											Model = "BS1114",
											MacAddress = VideoSource.ToolsClass.HexRepresentation2Byte(foundDeviceInfo.MACAddress.Replace(":", "")),
											IPAddress = foundDeviceInfo.IPAddress,
                                            Mask = foundDeviceInfo.Netmask,
                                            DNS = foundDeviceInfo.DNSAddress,
                                            Gateway = foundDeviceInfo.Gateway,
											ChannelNum = foundDeviceInfo.ChannelCount
									   };

				OnDeviceFound(deviceInfo);
			}
		}

		/// <summary>
		/// This is the completion callback given to AsyncFind. It logs the end of the search, then
		/// the base class calls the subscriber's completion delegate and publishes any exception
		/// that delegate throws.
		/// </summary>
		protected override void CompletedDeviceSearch()
		{
			if (log.IsDebugEnabled) log.Debug(String.Format(Messages.Log_EndSearch, "BSSeriesSearcher"));
			base.CompletedDeviceSearch();
		}

        /// <summary>
        /// Dispose resources
        /// </summary>
        public override void Dispose()
        {
            lock (syncObject)
            {
                if (finder != null)
                {
                    try
                    {
                        try
                        {
                            finder.CameraAdded -= AddFoundDevice;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    finally
                    {
                        // Nulling in finally makes sure the finder reference is released even if
                        // unsubscribing failed.
                        finder = null;
                    }
                }
            }
            base.Dispose();
        }
    }
}
