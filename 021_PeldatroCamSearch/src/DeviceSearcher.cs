using System;
using System.Net;
using System.Threading;
using Peldatro.Net;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.CamSearch
{
	/// <summary>
	/// Device search
	/// </summary>
	public class DeviceSearcher: IDisposable
	{
		/// <summary>
		/// Delegate for DeviceFound event
		/// </summary>
		/// <param name="searcher">"this" object</param>
		/// <param name="deviceInfo">device information</param>
		public delegate void DeviceFoundDelegate(DeviceSearcher searcher, DeviceInfo deviceInfo);

		/// <summary>
		/// Delegate for DeviceSearchComplete event
		/// </summary>
		/// <param name="searcher">"this" object</param>
		public delegate void DeviceSearchCompleteDelegate(DeviceSearcher searcher);

		/// <summary>
		/// Declaring enclosing object for synchronized access
		/// </summary>
		protected object syncObject = new object();
		/// <summary>
		/// Guards the subnets array so UpdateSubnets and IsValidInterfaceIP do not interleave;
		/// syncObject is kept separate for dispose-time state.
		/// </summary>
		protected object syncSubnetsObject = new object();

		/// <summary>
		/// Device found callback
		/// </summary>
		protected DeviceFoundDelegate deviceFoundCallback;

		/// <summary>
		/// Device search complete callback
		/// </summary>
		protected DeviceSearchCompleteDelegate deviceSearchCompleteCallback;

		/// <summary>
		/// Registered subnets
		/// </summary>
		protected IPAddress[] subnets;

		/// <summary>
		/// Subnet filtering status flag
		/// </summary>
		protected bool isSubnetFilteringDisabled;

		/// <summary>
		/// Model given to a device whose model could not be found by querying it; BSeriesSearcher
		/// does not remember a MAC with this model.
		/// </summary>
		public const string UnknownModel = "unknown";

		/// <summary>
		/// Токен для обработки прерываний
		/// </summary>
		protected CancellationTokenSource disposeTokenSource;

		/// <summary>
		/// Device searcher
		/// </summary>
		/// <param name="deviceFoundCallback">device found callback</param>
		/// <param name="deviceSearchCompleteCallback">device search complete callback</param>
		/// <param name="subnets">registered IPv4 addresses list</param>
		public DeviceSearcher(DeviceFoundDelegate deviceFoundCallback, 
                              DeviceSearchCompleteDelegate deviceSearchCompleteCallback,
                              IPAddress[] subnets = null, bool isSubnetFilteringDisabled=false)
		{
            this.deviceFoundCallback = deviceFoundCallback;
			this.deviceSearchCompleteCallback = deviceSearchCompleteCallback;

			this.subnets = subnets;
            this.isSubnetFilteringDisabled = isSubnetFilteringDisabled;

			// The token source is cancelled and cleared in Dispose; background workers loop only
			// while it is non-null and not cancelled.
			disposeTokenSource = new CancellationTokenSource();
		}

		/// <summary>
		/// Update subnets
		/// </summary>
		/// <param name="newSubnets">new subnets</param>
		public virtual void UpdateSubnets(IPAddress[] newSubnets, bool isSubnetFilteringDisabled = false)
		{
            // The flag is written outside the lock, so a concurrent OnDeviceFound may see the new
            // flag with the old subnets.
            this.isSubnetFilteringDisabled = isSubnetFilteringDisabled;
			lock (syncSubnetsObject)
			{
				subnets = newSubnets;
			}
		}

		/// <summary>
		/// Search devices
		/// </summary>
		/// <param name="searchTimeOut">search timeout in msec</param>
		public virtual void Search(uint searchTimeOut)
		{
		}

		/// <summary>
		/// Occurs device found
		/// </summary>
		/// <param name="deviceInfo">device information</param>
		protected void OnDeviceFound(DeviceInfo deviceInfo)
		{
			// With no device-found callback nothing is reported, whatever the subnet filter says.
			if (deviceFoundCallback != null)
			{
                // When filtering is disabled every device is reported; otherwise only those whose
                // address passes the check against the registered subnets.
                if(isSubnetFilteringDisabled || IsValidInterfaceIP(deviceInfo.IPAddress))
                {
				    try
                    {
                        deviceFoundCallback(this, deviceInfo);
                    }
				    catch (Exception exception)
                    {
                        // An exception thrown by the callback is published and swallowed so it
                        // cannot stop the finder that raised the event.
                        ExceptionManager.Publish(new DeviceFoundCallbackException(exception));
                    }
                }
			}
		}

		protected bool IsValidInterfaceIP(string ip)
		{
			bool result;
			lock (syncSubnetsObject)
			{
                // Reads subnets under the same lock UpdateSubnets writes it with, so the check
                // sees one consistent array.
                result = NetUtils.IsValidInterfaceIP(ip, subnets);
			}
            return result;
		}

		/// <summary>
		/// Complete search callback
		/// </summary>
		protected virtual void CompletedDeviceSearch()
		{
			// Copies the delegate to a local so a null test and the call use the same value.
			var searchCompleteDelegate = deviceSearchCompleteCallback;
			if (searchCompleteDelegate != null)
            {
                try
                {
				    searchCompleteDelegate(this);
                }
                catch (Exception exception)
                {
                    // Callback exceptions are published instead of being rethrown into the
                    // finder's completion path.
                    ExceptionManager.Publish(new CompletedDeviceSearchCallbackException(exception));
                }
			}
		}
        
        /// <summary>
        /// Dispose resources
        /// </summary>
		public virtual void Dispose()
		{
			if (disposeTokenSource != null)
			{
				// Cancelling first lets background loops leave their waits before the source is
				// disposed.
				disposeTokenSource.Cancel();

				// Gives workers about half a second to notice cancellation before the token source
				// is disposed under the lock.
				Thread.Sleep(500);

				lock (syncObject)
				{
					// Checked again inside the lock so two Dispose calls do not dispose the source
					// twice.
					if (disposeTokenSource != null)
					{
						disposeTokenSource.Dispose();
						disposeTokenSource = null;
					}
				}
			}
		}
	}
}
