/*
 * Discovers B-series devices through b900Cam.DeviceFinder and fills in each device's model before
 * reporting it. A device whose MAC address is already in the deviceModels cache with a matching
 * device type is reported at once. The rest are queued in unmodelsDevices and counted on a
 * semaphore. A worker started from the thread pool in the constructor waits on that semaphore,
 * asks each device for its model, caches known models by MAC and reports the device. The cache and
 * the queue are each guarded by locking on themselves, and Dispose cancels the shared token before
 * disposing the semaphore the worker waits on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Threading;
using log4net;

using b900Cam;

using Peldatro.ExceptionHelpers;
using Peldatro.ApplicationEnviroment;

using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;

namespace Peldatro.CamSearch
{
	/// <summary>
	/// B-series and BE-series device search
	/// </summary>
	class BSeriesSearcher: DeviceSearcher
	{
        private static readonly ILog log = LogManager.GetLogger(typeof(BSeriesSearcher));
		
        /// <summary>
		/// B-series devices finder
		/// </summary>
		private b900Cam.DeviceFinder finder;
        /// <summary>
        /// Model cache keyed by MacAddressPresent. It persists across searches, so a device
        /// identified once is reported at once in later searches.
        /// </summary>
        private Dictionary<string, IdentDevice> deviceModels = new Dictionary<string, IdentDevice>();
        struct IdentDevice
        {
            public string Model;
            public DVS_MACHINE_TYPE DeviceType;

            public IdentDevice(string model, VideoSource.DVS_MACHINE_TYPE deviceType)
            {
                Model = model;
                DeviceType = deviceType;
            }
        }

        /// <summary>
        /// Devices waiting for model detection. Each Enqueue is paired with one semaphore Release,
        /// so the worker's Wait count matches the queued items. The semaphore starts at 0 and
        /// allows at most 1000 pending releases; a Release beyond that throws
        /// SemaphoreFullException.
        /// </summary>
        private Queue<DeviceInfo> unmodelsDevices = new Queue<DeviceInfo>();
        private SemaphoreSlim unmodelsDevicesSemaphore = new SemaphoreSlim(0,1000);


		/// <summary>
		/// B-series device searcher
		/// </summary>
		/// <param name="deviceFindCallback">device found callback</param>
		/// <param name="deviceSearchCompleteCallback">device search complete callback</param>
		/// <param name="subnets">registered IPv4 addresses list</param>
		public BSeriesSearcher(DeviceFoundDelegate deviceFindCallback, 
            DeviceSearchCompleteDelegate deviceSearchCompleteCallback, 
            IPAddress[] subnets, bool isSubnetFilteringDisabled=false)
			: base(deviceFindCallback, deviceSearchCompleteCallback, subnets, isSubnetFilteringDisabled)
		{
			finder = new b900Cam.DeviceFinder();
			finder.DeviceAdded += deviceFinder_DeviceAdded;
			// The worker runs for the life of the searcher, not once per search. It stops only
			// when the dispose token is cancelled or the semaphore is gone.
			ThreadPool.QueueUserWorkItem(ProcessUnmodelsDevices);
		}

		/// <summary>
		/// Search B-series IP-cameras
		/// </summary>
		/// <param name="searchTimeOut">search timeout in msec</param>
		[HandleProcessCorruptedStateExceptions]
		public override void Search(uint searchTimeOut)
		{
			if (log.IsDebugEnabled) log.Debug(String.Format(Messages.Log_BeginSearch, "BSeriesSearcher"));
			finder.HostAddress = isSubnetFilteringDisabled ? null : subnets;
			finder.AsyncFind(searchTimeOut, CompletedDeviceSearch);
		}

		/// <summary>
		/// Announce cameras indlude BE and BD-people counter series
		/// </summary>
		/// <param name="camInfo">camera information</param>
		private void deviceFinder_DeviceAdded(b900Cam.DeviceInfo camInfo)
		{
			if(this.deviceFoundCallback != null)
            {
                var deviceInfo = new CamSearch.DeviceInfo()
                                      {
                                          Series = VideoSource.CamType.BSeries,
										  Name = camInfo.Name,
                                          DataPort = camInfo.DataPort,
                                          MacAddress = camInfo.MacAddress,
                                          IPAddress = camInfo.IPAddress,
                                          Mask = camInfo.Mask,
                                          WebPort = camInfo.WebPort,
                                          Gateway = camInfo.Gateway,
                                          DNS = camInfo.DNS,
                                          MulticastIPAddress = camInfo.MulticastIPAddress,
                                          MulticastPort = camInfo.MulticastPort,
                                          DeviceType = camInfo.DvsType,
                                          ChannelNum = camInfo.ChannelTotal,
                                          DeviceID = camInfo.DeviceID
                                      };

                // Devices reported without an IP address are dropped without any notification.
                if (string.IsNullOrEmpty(deviceInfo.IPAddress)) return;
                lock (deviceModels)
                {
                    // A cached model is reused only when the cached device type equals the
                    // reported one. A MAC seen with a different type falls through to fresh
                    // detection.
                    if (deviceModels.ContainsKey(deviceInfo.MacAddressPresent))
                    {
                        var deviceType = deviceModels[deviceInfo.MacAddressPresent].DeviceType;
                        // определяем по MAC-адресу
                        if (deviceType == deviceInfo.DeviceType)
                        {
                            deviceInfo.Model = deviceModels[deviceInfo.MacAddressPresent].Model;
                        }
                    }
                }
                if(!string.IsNullOrEmpty(deviceInfo.Model))
                {
                    OnDeviceFound(deviceInfo);
                    return;
                }
                
                lock (unmodelsDevices)
                {
                    unmodelsDevices.Enqueue(deviceInfo);
                }
                // Wakes the worker for exactly one queued device.
                unmodelsDevicesSemaphore.Release();
			}
		}

        private void ProcessUnmodelsDevices(object state)
        {
            CultureInfo ci = null;
            try
            {
                ci = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
                // The worker sets both culture properties of its thread to the application
                // culture. A failure is published with the culture name, or "---" if none was
                // read, and the loop still starts.
                Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture = ci;
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new CultureChangeException((ci == null) ? "---" : ci.ToString(), ex));
            }

            DeviceInfo deviceInfo = null;

            // disposeTokenSource is nulled by the base Dispose, so the loop ends either on
            // cancellation or once the source is gone.
            while (disposeTokenSource != null 
                && !disposeTokenSource.IsCancellationRequested)
            {
                try
                {
                    deviceInfo = null;
                    lock (syncObject)
                    {
                        // Checked under syncObject, the same lock Dispose uses when disposing and
                        // nulling these, so the loop exits instead of waiting on a disposed
                        // semaphore.
                        if (unmodelsDevicesSemaphore == null || disposeTokenSource == null) break;
                    }

                    // Blocks until a device is queued. Cancelling the dispose token makes Wait
                    // throw OperationCanceledException, which the outer handler turns into a loop
                    // exit.
                    unmodelsDevicesSemaphore.Wait(Timeout.Infinite, disposeTokenSource.Token);
                    lock (unmodelsDevices)
                        if (unmodelsDevices.Count > 0) deviceInfo = unmodelsDevices.Dequeue();
                    
                    if (deviceInfo != null)
                    {
                        try
                        {
                            var conString = new ConString
                                                {
                                                    ip = deviceInfo.IPAddress,
                                                    port = (ushort)deviceInfo.DataPort,
                                                    channel = 0,
                                                    HttpPort = (ushort)deviceInfo.WebPort,
                                                    login = "admin",
                                                    password = "admin"
                                                };

                            try
                            {
                                // Any detection error is swallowed here and leaves Model empty,
                                // which the next step turns into UnknownModel. This includes a
                                // null DeviceType making .Value throw.
                                deviceInfo.Model = B900Cam.CalculateCamModel(deviceInfo.DeviceType.Value, conString, (uint)deviceInfo.ChannelNum);
                            }
                            catch { }

                            if (string.IsNullOrEmpty(deviceInfo.Model)) 
                                deviceInfo.Model = UnknownModel;

                            // Only real models are cached; unknown ones are retried the next time
                            // the device is seen. An existing entry for the MAC is overwritten
                            // with the new model and type.
                            if (deviceInfo.Model != UnknownModel)
                            {
                                lock (deviceModels)
                                {
                                    if (!deviceModels.ContainsKey(deviceInfo.MacAddressPresent))
                                    {
                                        deviceModels.Add(deviceInfo.MacAddressPresent,
                                        new IdentDevice(deviceInfo.Model, deviceInfo.DeviceType.Value));
                                    }
                                    else
                                    {
                                        deviceModels[deviceInfo.MacAddressPresent]
                                            = new IdentDevice(deviceInfo.Model, deviceInfo.DeviceType.Value);
                                    }
                                }
                            }

                        }
                        catch (ThreadAbortException)
                        {
                            throw;
                        }
                        catch (OperationCanceledException)
                        {
                            throw;
                        }
                        catch (Exception)
                        {
                            // Model is set to "error" before rethrowing, so the finally block
                            // still reports the device and the outer handler publishes the
                            // exception with its MAC.
                            deviceInfo.Model = "error";
                            throw;
                        }
                        finally
                        {
                            // Runs on every path, including cancellation, so each dequeued device
                            // is reported once, subject to the base class's subnet filter.
                            OnDeviceFound(deviceInfo);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception exception)
                {
                    // Other failures are published and the loop goes on to the next device. The
                    // failure is identified by the device's MAC, or by "---" when nothing was
                    // dequeued.
                    ExceptionManager.Publish(new DeviceModelFindingException(
                        (deviceInfo == null)?"---":deviceInfo.MacAddressPresent,exception));
                }
            }
        }


        /// <summary>
        /// Окончание поиска устройств
        /// </summary>
        protected override void CompletedDeviceSearch()
        {
            if (log.IsDebugEnabled) log.Debug(String.Format(Messages.Log_EndSearch, "BSeriesSearcher"));
            base.CompletedDeviceSearch();
        }

        /// <summary>
        /// Dispose resources
        /// </summary>
        public override void Dispose()
        {
            // The base class cancels the token first, which releases the worker from Wait. It then
            // sleeps 500 ms before the semaphore is disposed under syncObject.
            base.Dispose();
            if (unmodelsDevicesSemaphore != null)
            {
                lock (syncObject)
                {
                    unmodelsDevicesSemaphore.Dispose();
                    unmodelsDevicesSemaphore = null;
                }
            }
        }
    }
}
