/*
 * Keeps a live list of devices found on the network by running several device searchers on a
 * repeating schedule and dropping devices that stop answering. A one-second timer starts each idle
 * searcher whose wait has passed, and then removes devices not seen within DeviceLoseTimeout.
 * Searchers report back through two callbacks: found devices are added to, or replace entries in,
 * the shared Devices list, and a completed search sets when that searcher may run again. The
 * Devices list and the disposed flag are guarded by one reader/writer lock. Callers must call
 * StartBackgroundSearch or ResumeBackgroundSearch before any search runs, and no public member
 * except Dispose may be used after disposal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Peldatro.CamManager;
using Peldatro.Net;

namespace Peldatro.CamSearch
{
    public class CamsBackgroundSearch : IDisposable
    {
        private const int checkSearchersTime = 1000;// interval for check searcher state and start search if it not starting
        public ReaderWriterLockSlim Locker
        {
            get { return locker; }
        }
        /// <summary>
        /// SupportsRecursion lets a thread that already holds this lock enter it again; the same
        /// lock is exposed through Locker.
        /// </summary>
        private ReaderWriterLockSlim locker = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        /// <summary>
        /// Holds one context per searcher with its running flag, next start time and count of new
        /// devices. Each searcher is also the key its callbacks use to find its context.
        /// </summary>
        private Dictionary<DeviceSearcher, SearcherContext> searchersContexts = new Dictionary<DeviceSearcher, SearcherContext>();
        /// <summary>
        /// Starts as true, so timer ticks and found-device callbacks do nothing until the search is
        /// started or resumed.
        /// </summary>
        private bool isBackgroundSearchDisabled = true;
        /// <summary>
        /// Holds at most one entry per MacAddressPresent value, because AddFoundDevice replaces an
        /// entry rather than adding a second one for a known MAC. It is read and written only under
        /// locker.
        /// </summary>
        private List<DeviceInfo> Devices { get; set; }
        public IPAddress[] Subnets
        {
            get
            {
                CheckDisposed();
                return subnets;
            }
        }
        public bool IsSubnetFilteringEnabled
        {
            get
            {
                CheckDisposed();
                return !isSubnetFilteringDisabled;
            }
        }
        private IPAddress[] subnets;
        /// <summary>
        /// Stored inverted: the constructor and UpdateSubnets take the opposite sense, and
        /// IsSubnetFilteringEnabled negates it back.
        /// </summary>
        private bool isSubnetFilteringDisabled;
        private Timer backgroundSearchTimer;

        #region Timeouts
        /// <summary>
        /// timeout for 1 search iteration for subnet
        /// </summary>
        public uint SearchTimeOut { get; private set; }
        /// <summary>
        /// interval between search iteration
        /// </summary>
        private uint InitSearchIterationsInterval { get; set; }
        /// <summary>
        /// timeout for delete device from cams list
        /// </summary>
        public uint DeviceLoseTimeout { get; set; }
        #endregion Timeouts

        public bool Enabled
        {
            get
            {
                CheckDisposed();
                return !isBackgroundSearchDisabled;
            }
        }

        public CamsBackgroundSearch(IPAddress[] subnets = null, bool isSubnetFilteringEnabled = false)
        {
            Devices = new List<DeviceInfo>();
            this.SearchTimeOut = 30 * 1000;
            this.InitSearchIterationsInterval = 10 * 1000;
            // With the defaults this is (30000 + 10000) * 3 = 120000 ms, so a device must go
            // unseen for about three full search cycles before the tick removes it.
            this.DeviceLoseTimeout = (this.SearchTimeOut + this.InitSearchIterationsInterval) * 3;
            this.subnets = subnets;
            this.isSubnetFilteringDisabled = !isSubnetFilteringEnabled;
            // The timer is created with a due time of Timeout.Infinite, so no tick runs until
            // StartBackgroundSearch or ResumeBackgroundSearch calls Change with 0; after that it
            // fires every checkSearchersTime (1000 ms).
            this.backgroundSearchTimer = new Timer(backgroundSearchTimer_Tick, null, Timeout.Infinite, checkSearchersTime);

            // All five searchers share these two callbacks. The searcher argument they receive
            // selects its own entry in searchersContexts.
            DeviceSearcher.DeviceFoundDelegate foundDeviceCallback = AddFoundDevice;
            DeviceSearcher.DeviceSearchCompleteDelegate completedDeviceSearchCallback = CompletedDeviceSearch;

            // Each context starts with the 10000 ms iteration interval, which
            // CompletedDeviceSearch adds to the completion time to schedule the next run.
            this.searchersContexts.Add(new BSeriesSearcher(foundDeviceCallback, completedDeviceSearchCallback, this.subnets, this.isSubnetFilteringDisabled), new SearcherContext(this.InitSearchIterationsInterval));
            this.searchersContexts.Add(new BDSeriesSearcher(foundDeviceCallback, completedDeviceSearchCallback, this.subnets, this.isSubnetFilteringDisabled), new SearcherContext(this.InitSearchIterationsInterval));
            this.searchersContexts.Add(new BSSeriesSearcher(foundDeviceCallback, completedDeviceSearchCallback, this.subnets, this.isSubnetFilteringDisabled), new SearcherContext(this.InitSearchIterationsInterval));


            this.searchersContexts.Add(new UPnPSearcher(foundDeviceCallback, completedDeviceSearchCallback, this.subnets, this.isSubnetFilteringDisabled), new SearcherContext(this.InitSearchIterationsInterval));
            this.searchersContexts.Add(new NVRSearcher(foundDeviceCallback, completedDeviceSearchCallback, this.subnets, this.isSubnetFilteringDisabled), new SearcherContext(this.InitSearchIterationsInterval));
        }

        #region Services
        public event SearchEventDelegate DeviceFound;
        private void OnDeviceFound(DeviceInfo deviceInfo)
        {
            SearchEventDelegate eventHandler = DeviceFound;
            if (eventHandler != null)
                eventHandler(this, deviceInfo);
        }
        /// <summary>
        /// on receive event need recheck camsStates for device.IsActive
        /// </summary>
        public event SearchEventDelegate DeviceRemoved;
        private void OnDeviceRemoved(DeviceInfo deviceInfo)
        {
            SearchEventDelegate eventHandler = DeviceRemoved;
            if (eventHandler != null)
                eventHandler(this, deviceInfo);
        }
        public event SearchEventDelegate DeviceUpdated;
        private void OnDeviceUpdated(DeviceInfo deviceInfo)
        {
            SearchEventDelegate eventHandler = DeviceUpdated;
            if (eventHandler != null)
                eventHandler(this, deviceInfo);
        }
        public event SearchEventDelegate DeviceForceUpdated;
        private void OnDeviceForceUpdated(DeviceInfo deviceInfo)
        {
            SearchEventDelegate eventHandler = DeviceForceUpdated;
            if (eventHandler != null)
                eventHandler(this, deviceInfo);
        }

        public event Action SearchStoped;
        private void OnSearchStoped()
        {
            Action eventHandler = SearchStoped;
            if (eventHandler != null)
                eventHandler();
        }
        public event Action SearchStarted;
        private void OnSearchStarted()
        {
            Action eventHandler = SearchStarted;
            if (eventHandler != null)
                eventHandler();
        }


        #endregion

        private void AddFoundDevice(DeviceSearcher searcher, DeviceInfo deviceInfo)
        {
            // Results that arrive while the search is paused, stopped or disposed are dropped, so
            // a search already running cannot refill the list that StopBackgroundSearch cleared.
            if (this.isBackgroundSearchDisabled || this.isDisposed)
                return;
            var devicesLocker = locker;

            // The lookup takes the read lock and the later change takes the write lock, so the two
            // steps run under separate lock holds.
            DeviceInfo foundDeviceInfo = GetDeviceInfoByMac(deviceInfo.MacAddressPresent);
            if (foundDeviceInfo == null)
            {
                using (new WriteLocker(devicesLocker))
                {
                    Devices.Add(deviceInfo);
                }
                OnDeviceFound(deviceInfo);
                // Counts only devices that were new to the list. The tick resets this to 0 at the
                // start of each iteration of this searcher.
                this.searchersContexts[searcher].FoundDevicesTotal++;
            }
            else
            {
                // Refreshing the stored entry's time keeps it from being removed by the tick's
                // lose-timeout sweep while the device keeps answering.
                foundDeviceInfo.LastDetectionTime = DateTime.Now;
                if (deviceInfo.Model != DeviceSearcher.UnknownModel && deviceInfo != foundDeviceInfo)//отправка событий только если модель известна и параметры изменились
                {
                    using (new WriteLocker(devicesLocker))
                    {
                        Devices.Remove(foundDeviceInfo);
                        Devices.Add(deviceInfo);
                    }
                    OnDeviceUpdated(deviceInfo);
                }
                // Raised on every repeat detection, including unknown-model results, whether or
                // not DeviceUpdated was raised.
                OnDeviceForceUpdated(deviceInfo);
            }
        }
        /// <summary>
        /// Returns the first entry with a matching MacAddressPresent, or null when none matches.
        /// </summary>
        private DeviceInfo GetDeviceInfoByMac(string mac)
        {
            DeviceInfo result;
            using (new ReadLocker(Locker))
            {
                result = Devices.FirstOrDefault(info => info.MacAddressPresent == mac);
            }
            return result;
        }

        /// <summary>
        /// Invoked by a searcher when its iteration ends. It clears the running flag and sets the
        /// next start to now plus the interval, for example 10000 ms later, which lets the tick
        /// start that searcher again.
        /// </summary>
        private void CompletedDeviceSearch(DeviceSearcher searcher)
        {
            lock (searchersContexts)
            {
                if (searchersContexts.ContainsKey(searcher))
                {
                    searchersContexts[searcher].IsSearchStarted = false;
                    searchersContexts[searcher].NextSearchIterationBeginTime = DateTime.Now.AddMilliseconds(searchersContexts[searcher].SearchIterationsInterval);
                }
            }
        }

        /// <summary>
        /// Passes the new subnets to every searcher, then drops known devices whose IP is outside
        /// them. DeviceRemoved is raised for each dropped device only after the lock is released.
        /// </summary>
        public virtual void UpdateSubnets(IPAddress[] newSubnets, bool isSubnetFilteringDisabled = false)
        {
            CheckDisposed();
            this.subnets = newSubnets;
            this.isSubnetFilteringDisabled = isSubnetFilteringDisabled;
            foreach (DeviceSearcher searcher in this.searchersContexts.Keys)
            {
                if (searcher != null)
                {
                    searcher.UpdateSubnets(newSubnets, isSubnetFilteringDisabled);
                }
            }
            List<DeviceInfo> list = new List<DeviceInfo>();
            using (new UpgradeableReadLocker(locker))
            {
                for (int i = 0; i < Devices.Count; i++)
                {
                    // When filtering is disabled nothing is removed. Otherwise
                    // NetUtils.IsValidInterfaceIP decides whether the device's address fits the
                    // new subnets.
                    if (!isSubnetFilteringDisabled && !NetUtils.IsValidInterfaceIP(Devices[i].IPAddress, newSubnets))
                    {
                        list.Add(Devices[i]);
                        using (new WriteLocker(locker))
                        {
                            Devices.Remove(Devices[i]);
                        }
                        // Removing shifts the next device into index i. Stepping back makes the
                        // loop check that device too: with devices [A, B] where A is removed, B
                        // moves to index 0 and is still tested.
                        i--;
                    }
                }
            }
            foreach (var deviceInfo in list)
            {
                OnDeviceRemoved(deviceInfo);
            }
        }
        /// <summary>
        /// Each tick has two phases: it starts due searchers, then removes devices whose last
        /// detection is older than DeviceLoseTimeout.
        /// </summary>
        private void backgroundSearchTimer_Tick(Object state)
        {
            try
            {
                if (!this.isBackgroundSearchDisabled)
                {
                    foreach (DeviceSearcher searcher in this.searchersContexts.Keys)
                    {
                        lock (this.searchersContexts[searcher])
                        {
                            // A searcher starts only when it is not already running and its next
                            // start time has passed.
                            if (searcher != null && !this.searchersContexts[searcher].IsSearchStarted && this.searchersContexts[searcher].NextSearchIterationBeginTime <= DateTime.Now)
                            {
                                this.searchersContexts[searcher].FoundDevicesTotal = 0;
                                this.searchersContexts[searcher].IsSearchStarted = true;
                                // MaxValue keeps the searcher from starting again until
                                // CompletedDeviceSearch sets a real time.
                                this.searchersContexts[searcher].NextSearchIterationBeginTime = DateTime.MaxValue;
                                searcher.Search(this.SearchTimeOut);
                            }
                        }
                    }

                    List<DeviceInfo> lostDevices = new List<DeviceInfo>();
                    using (new WriteLocker(locker))
                    {
                        // With the default 120000 ms timeout, a device last seen 121 s ago is
                        // collected here and removed by the next line under the same write lock.
                        lostDevices = Devices.Where(i => (DateTime.Now - i.LastDetectionTime).TotalMilliseconds > DeviceLoseTimeout).ToList();
                        Devices.RemoveAll(i => (DateTime.Now - i.LastDetectionTime).TotalMilliseconds > DeviceLoseTimeout);
                    }
                    foreach (DeviceInfo deviceInfo in lostDevices)
                    {
                        OnDeviceRemoved(deviceInfo);
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exc)
            {
                // Exceptions are published here rather than left to escape on the timer thread.
                Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new BackgroundSearchTimerTickException(exc));
            }
        }

        /// <summary>
        /// Change with a due time of 0 makes the first tick run at once and then every 1000 ms.
        /// </summary>
        public void StartBackgroundSearch()
        {
            this.CheckDisposed();
            OnSearchStarted();
            this.backgroundSearchTimer.Change(0, checkSearchersTime);
            this.isBackgroundSearchDisabled = false;
        }
        /// <summary>
        /// Stops the timer and clears the device list without raising DeviceRemoved. SearchStoped
        /// is raised only when the search was running, so repeated calls raise it once.
        /// </summary>
        public void StopBackgroundSearch()
        {
            this.CheckDisposed();
            backgroundSearchTimer.Change(Timeout.Infinite, checkSearchersTime);
            using (new WriteLocker(locker))
            {
                Devices.Clear();
            }
            if (!this.isBackgroundSearchDisabled)
            {
                isBackgroundSearchDisabled = true;
                OnSearchStoped();
            }
        }

        /// <summary>
        /// Unlike StopBackgroundSearch, this keeps the device list and raises no event, so
        /// ResumeBackgroundSearch can continue with the same devices.
        /// </summary>
        public void PauseBackgroundSearch()
        {
            this.CheckDisposed();
            this.backgroundSearchTimer.Change(Timeout.Infinite, checkSearchersTime);
            this.isBackgroundSearchDisabled = true;
        }

        /// <summary>
        /// Resets every device's detection time before restarting. Without this, a pause longer
        /// than DeviceLoseTimeout would make the first tick remove every device.
        /// </summary>
        public void ResumeBackgroundSearch()
        {
            this.CheckDisposed();
            using (new WriteLocker(locker))
            {
                Devices.ForEach(item => { item.LastDetectionTime = DateTime.Now; });
            }
            this.backgroundSearchTimer.Change(0, checkSearchersTime);
            this.isBackgroundSearchDisabled = false;
        }

        /// <summary>
        /// Reads the disposed flag under the read lock, pairing with the write-locked set at the
        /// end of Dispose(bool).
        /// </summary>
        private void CheckDisposed()
        {
            using (new ReadLocker(this.Locker))
            {
                if (this.isDisposed)
                {
                    throw new ObjectDisposedException(this.GetType().Name);
                }
            }
        }

        #region IDisposable Members
        /// <summary>
        /// Returns at once on a second call. Otherwise it disposes and suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            using (new ReadLocker(this.Locker))
            {
                if (this.isDisposed)
                {
                    return;
                }
            }

            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        private bool isDisposed = false;
        /// <summary>
        /// isDisposed is set last because StopBackgroundSearch calls CheckDisposed, which would
        /// throw if the flag were already true. Event handlers are cleared so that subscribers are
        /// no longer referenced.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                if (disposing)
                {
                    this.StopBackgroundSearch();
                    this.backgroundSearchTimer.Dispose();

                    this.DeviceFound = null;
                    this.DeviceRemoved = null;
                    this.DeviceUpdated = null;
                    this.SearchStoped = null;
                    this.SearchStarted = null;
                    
                    foreach (DeviceSearcher searcher in this.searchersContexts.Keys)
                    {
                        // Only searchers not running an iteration are disposed, and any exception
                        // they throw is swallowed so that disposal can finish.
                        if (searcher != null && !this.searchersContexts[searcher].IsSearchStarted)
                        {
                            try
                            {
                                searcher.Dispose();
                            }
                            catch
                            {
                                // ignored
                            }
                        }
                    }
                    this.searchersContexts.Clear();
                }
                using (new WriteLocker(this.Locker))
                {
                    this.isDisposed = true;
                }
            }
        }
    }
}
