/*
 * Wraps a CameraFinder so that what it discovers reaches the generic DeviceSearcher callbacks. The
 * constructor subscribes AddFoundDevice to the finder's CameraAdded event. Search gives the finder
 * the registered subnets and starts an asynchronous find, with CompletedDeviceSearch as its
 * completion callback. Each camera found is turned into a DeviceInfo and passed to OnDeviceFound,
 * which applies the subnet filter. Dispose detaches the handler under syncObject before the base
 * class cancels its token.
 */
using System;
using System.Net;

using log4net;
using Peldatro.BDSeries;
using Peldatro.ExceptionHelpers;

using  Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.CamSearch
{
	/// <summary>
	/// BD-Series device search
	/// </summary>
	class BDSeriesSearcher: DeviceSearcher 
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BDSeriesSearcher));
		
        /// <summary>
		/// BD-series devices finder
		/// </summary>
		private CameraFinder finder;

		/// <summary>
		/// BD-Series cameras searcher
		/// </summary>
		/// <param name="deviceFindCallback">device found callback</param>
		/// <param name="deviceSearchCompleteCallback">device search complete callback</param>
		/// <param name="subnets">registered IPv4 addresses list</param>
		public BDSeriesSearcher(DeviceFoundDelegate deviceFindCallback, 
            DeviceSearchCompleteDelegate deviceSearchCompleteCallback, System.Net.IPAddress[] subnets, bool isSubnetFilteringDisabled = false)
			: base(deviceFindCallback, deviceSearchCompleteCallback, subnets, isSubnetFilteringDisabled)
		{
			finder = new CameraFinder();
			finder.CameraAdded += AddFoundDevice;
		}

		/// <summary>
		/// Search IP-cameras
		/// </summary>
		/// <param name="searchTimeOut">search timeout in msec</param>
		public override void Search(uint searchTimeOut)
		{
			// The subnets go to the finder unchanged, whatever isSubnetFilteringDisabled says; the
			// flag only takes effect later, in OnDeviceFound.
			finder.HostAddress = subnets;

			if (log.IsDebugEnabled) log.Debug(String.Format(Messages.Log_BeginSearch, "BDSeriesSearcher"));

			finder.AsyncFind(searchTimeOut, CompletedDeviceSearch);
		}

		/// <summary>
		/// Add found device
		/// </summary>
		private void AddFoundDevice(CameraInfo foundDeviceInfo)
		{
			if (deviceFoundCallback != null)
			{
				// A Project of exactly "NVR" marks the device as an NVR, and anything else as
				// BD-series. The single Port fills both DataPort and WebPort. The MAC text loses
				// its colons before hex conversion, so "00:1A:2B:3C:4D:5E" becomes "001A2B3C4D5E".
				var deviceInfo = new DeviceInfo()
									   {
										   Series = foundDeviceInfo.Project == "NVR" ? VideoSource.CamType.NVR : VideoSource.CamType.BDSeries,
                                           Name = foundDeviceInfo.UniqueDeviceName,
											DataPort = foundDeviceInfo.Port,
											WebPort = foundDeviceInfo.Port,
											Model = foundDeviceInfo.ModelName,
											MacAddress = VideoSource.ToolsClass.HexRepresentation2Byte(foundDeviceInfo.MACAddress.Replace(":", "")),
											IPAddress = foundDeviceInfo.IPAddress,
                                            Mask = foundDeviceInfo.Netmask,
                                            DNS = foundDeviceInfo.DNSAddress,
                                            Gateway = foundDeviceInfo.Gateway
									   };

				OnDeviceFound(deviceInfo);
			}
		}

        /// <summary>
        /// Окончание поиска устройств
        /// </summary>
        protected override void CompletedDeviceSearch()
        {
            if (log.IsDebugEnabled) log.Debug(String.Format(Messages.Log_EndSearch, "BDSeriesSearcher"));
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
                            // Failures while detaching are ignored, so the finder is still dropped
                            // and the base disposal still runs.
                            finder.CameraAdded -= AddFoundDevice;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    finally
                    {
                        finder = null;
                    }
                }
            }
            // Runs after the lock is released, so the base class's 500 ms wait after cancelling
            // the token does not hold syncObject.
            base.Dispose();
        }
    }
}
