using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.Camera;

namespace Peldatro.NVR
{
	/// <summary>
	/// Класс предназначенный для работы с NVR
	/// </summary>
	public static class NVRProvider
	{

        #region Private fields
        
        private static readonly ILog log = LogManager.GetLogger(typeof(NVRProvider));
		/// <summary>
		/// One shared component per IP and port, used by every channel of that device; access is
		/// locked on the dictionary.
		/// </summary>
		private static Dictionary<CommonDeviceComponentKey, CommonDeviceComponent> commonDevicesComponents =
			new Dictionary<CommonDeviceComponentKey, CommonDeviceComponent>();

		private static List<Type> _deviceFinderTypes = null;
		private static List<Type> deviceFinderTypes
		{
			get
			{
				// Lazy and unlocked, so two first callers may both scan; the abstract base finder
				// is excluded because it finds nothing itself.
				if (_deviceFinderTypes == null)
                    _deviceFinderTypes = TypeLoader.GetInterfaceImplementsTypes("Peldatro.NVR.IDeviceFinder").Where(x => x.FullName != "Peldatro.NVR.NVRBaseFinder").ToList();
                return _deviceFinderTypes;
			}
		}

		private static Dictionary<string, Type> _deviceTypes = null;
		private static object _deviceTypesLock = new object();
		private static Dictionary<string, Type> deviceTypes
		{
			get
			{
				lock (_deviceTypesLock)
					if (_deviceTypes == null)
                    {
						_deviceTypes = new Dictionary<string, Type>();
						// Only the two known driver types are mapped; any other IAMNVR
						// implementation is ignored.
						foreach (var deviceType in TypeLoader.GetInterfaceImplementsTypes("Peldatro.NVR.IAMNVR"))
						{
							switch (deviceType.FullName)
							{
								case "Peldatro.BSVKSeries.Device":
									// Add throws if two loaded types share this full name.
									_deviceTypes.Add("BSVK", deviceType);
									break;
								case "Peldatro.BDRSeries.Device":
									_deviceTypes.Add("BDR", deviceType);
									break;
							}
						}
                    }
				return _deviceTypes;
			}
		}
        #endregion

		#region Events
		/// <summary>
		/// Событие - обнаружено IP-устройство в сети
		/// </summary>
		public static event DeviceFoundDelegate DeviceFound;
		/// <summary>
		/// Событие - завершение операции поиска IP-устройств в сети
		/// </summary>
		public static event Action SearchCompleted;
        #endregion

        #region Public Methods

        /// <summary>
        /// Creates an instance of the model the device
        /// </summary>
        /// <param name="model">Model NVR</param>
        /// <returns>Instance of device model with type given in param</returns>
        public static IAMNVR CreateNvr(string model)
		{
            var nvrSubClass = GetDeviceType(model);
            if (nvrSubClass == null) 
                throw new ModelAssemblyNotFoundException(model);

            // The as cast returns null if the created type does not implement IAMNVR.
            return Activator.CreateInstance(nvrSubClass) as IAMNVR;
        }
        /// <summary>
        /// Creates an instance of the model the device
        /// </summary>
        /// <param name="searchInfo">Информация о NVR, полученная с сервера при поиске,
        /// используется для идентификации типа модели</param>
        /// <returns>Instance of device model with type given in param searchInfo</returns>
        public static IAMNVR CreateNvr(NVRSearchInfo searchInfo)
		{
            var nvrSubClass = GetDeviceType(searchInfo.Model);
            if (nvrSubClass == null) 
                throw new ModelAssemblyNotFoundException(searchInfo.Model);

            // The driver type must have a constructor taking NVRSearchInfo, or Activator throws.
            return Activator.CreateInstance(nvrSubClass, searchInfo) as IAMNVR;
        }
        /// <summary>
		/// Creates an instance of the model the device
		/// </summary>
		/// <param name="conString">Connection settings</param>
		/// <param name="channelNum">Channel number</param>
		/// <param name="networkSettings">Network settings with model NVR</param>
		/// <returns>Instance of device model with type given in params</returns>
		public static IAMNVR CreateNvr(VideoSource.ConString conString, uint channelNum,
                                       CameraNetworkSettings networkSettings)
		{
			var nvrSubClass = GetDeviceType(networkSettings.CameraModel);
            if (nvrSubClass == null)
                throw new ModelAssemblyNotFoundException(networkSettings.CameraModel);

            // Needs a constructor with exactly these three argument types.
            return Activator.CreateInstance(nvrSubClass, conString, channelNum, networkSettings) as IAMNVR;
        }
        /// <summary>
        /// Checks if the model is supported by the provider NVR
        /// </summary>
        /// <param name="model">Model NVR</param>
        /// <returns>Returns true if the model of the device are supported</returns>
        public static bool IsNVRModel(string model)
        {
            return GetDeviceType(model) != null;
        }

        /// <summary>
        /// Получение типа устройства
        /// </summary>
        /// <param name="conString">Информация о подключении</param>
        /// <returns>Тип устройства или Null</returns>
        public static string GetDeviceModel(VideoSource.ConString conString)
        {
			// Returns an empty string when no driver recognises the device.
			string deviceModel = "";

            foreach (var type in deviceTypes.Values)
                try
                {
                    // Each driver is tried in turn; a driver that throws is skipped and the next
                    // one is tried.
                    using (var device = Activator.CreateInstance(type) as IAMNVR)
                    {
                        deviceModel = device.GetDeviceModel(conString);
                        if (!string.IsNullOrEmpty(deviceModel))
                            break;
                    }
                }
                catch {}
            return deviceModel;
        }

        /// <summary>
        /// Создание компонента общего информации о сетевом устройстве для всех каналов
		/// или увеличение счетчика подключенных клиеентов к компоненту
        /// </summary>
        /// <param name="channel">Клиент утсройства</param>
        public static CommonDeviceComponent RegisterChannel(IAMNVR channel)
        {
            CommonDeviceComponent device = null;
            // The key is built from the channel's current connection string, so it must not change
            // between register and unregister.
            var componentKey = new CommonDeviceComponentKey(channel.conString);
			lock (commonDevicesComponents)
			{
				if (commonDevicesComponents.ContainsKey(componentKey))
					device = commonDevicesComponents[componentKey];
				else
				{
					device = new CommonDeviceComponent(channel.conString);
					commonDevicesComponents.Add(componentKey, device);
				}
				// Under the dictionary lock so a concurrent unregister cannot remove the component
				// between lookup and add.
				device.AddChannel(channel);
			}
			return device;
        }
        /// <summary>
        /// Удаление компонента общего информации о сетевом устройстве для всех каналов
        /// </summary>
        /// <param name="channel">Клиент устройства</param>
        /// <returns>Количество оставшихся клиентов или -1, если устройство не зарегистрировано</returns>
        public static int UnregisterChannel(IAMNVR channel)
        {
            int devicesCount = -1;
            var componentKey = new CommonDeviceComponentKey(channel.conString);
			lock (commonDevicesComponents)
				if (commonDevicesComponents.ContainsKey(componentKey))
				{
					devicesCount = commonDevicesComponents[componentKey].RemoveChannel(channel);
					// The last channel leaving drops the shared component; the next register
					// creates a fresh one.
					if (devicesCount == 0)
						commonDevicesComponents.Remove(componentKey);
				}
            return devicesCount;
        }
		/// <summary>
		/// Запускает поиск устройств в сети
		/// </summary>
        /// <param name="searchTimeOut">Таймаут поиска</param>
		/// <param name="findCamera">Метод нахождения устройства</param>
		/// <param name="param">Параметр метода нахождения устройства</param>
		/// <param name="endFindEvent">Метод по окончании поиска устройства</param>
        /// <param name="ipList">Список IP-адресов сетевых интерфейсов компьютера для поиска</param>
        public static void SearchAllCam(uint searchTimeOut, FindCam findCamera, object param, Action endFindEvent, System.Net.IPAddress[] ipList = null)
        {
            // The callback gets the found device, as its driver creates it, once the filter accepts its IP.
            DeviceFoundDelegate innerFindCamera = deviceInfo =>
            {
                // Сверяем полученный IP с таблицей роутинга ПК
                if ((ipList == null) || (ipList.Length == 0) || Net.NetUtils.IsValidInterfaceIP(deviceInfo.IPAddress, ipList))
				{
                    FindCam fc = findCamera;
                    if (fc != null)
                        fc(CreateNvr(deviceInfo), param);
                }
            };
            Action innerEndFindEvent = null;
            innerEndFindEvent = () =>
            {
                DeviceFound -= innerFindCamera;
                SearchCompleted -= innerEndFindEvent;
                Action eFind = endFindEvent;
                if (eFind != null)
                    eFind();
            };
            try
            {
                DeviceFound += innerFindCamera;
                SearchCompleted += innerEndFindEvent;

                // AsyncFind only queues work, so the handlers unsubscribe themselves when the
                // search completes.
                AsyncFind(searchTimeOut);
            }
            catch
            {
                DeviceFound -= innerFindCamera;
                SearchCompleted -= innerEndFindEvent;
                throw;
            }
        }
		/// <summary>
		/// Выполняет асинхронный поиск
		/// </summary>
		public static void AsyncFind(uint searchTimeOut)
		{
			// The lock target is the boxed value held in the field; assigning true stores a new
			// box, so later calls lock a different object.
			lock (isSearchInProgress)
			{
				// A search already running is silently ignored rather than throwing
				// SearchAlreadyInProgress.
				if ((bool)isSearchInProgress)
					return;
				isSearchInProgress = true;
			}
			// Thrown after the flag is set, so the flag is cleared first to allow later searches.
			if (DeviceFound == null)
			{
				isSearchInProgress = false;
				throw new MissingSearchEventSubcriberException("DeviceFound");
			}
            ThreadPool.QueueUserWorkItem(x =>
            {
                try
                {
                    // Pool threads do not inherit the application culture, which the resource
                    // strings and logging need.
                    Thread.CurrentThread.CurrentCulture =
                    Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
                    SyncFind(searchTimeOut);
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(ex);
                }
            });
        }
        #endregion

        #region Private Methods

		private static object isSearchInProgress = false;

        /// <summary>
        /// Определяет тип устройства по названию модели
        /// </summary>
        /// <param name="model">Model NVR</param>
        /// <returns>Тип устройства или Null</returns>
        private static Type GetDeviceType(string model)
        {
            if (string.IsNullOrEmpty(model))
                return null;

            // Matching is case-insensitive; each model maps to a driver family only when that
            // driver assembly was loaded.
            switch (model.ToLower())
            {
                case "bdr16v":
                case "bdr16vp":
                    if (deviceTypes.ContainsKey("BDR"))
                        return deviceTypes["BDR"];
                    break;
                case "bs1112":
                case "bs1232":
                    if (deviceTypes.ContainsKey("BSVK"))
                        return deviceTypes["BSVK"];
                    break;
            }
            return null;
        }

		/// <summary>
		/// Выполняет синхронный поиск.
		/// </summary>
		private static void SyncFind(uint searchTimeOut)
		{
			try
			{
				try
				{
					if (deviceFinderTypes != null)
					{
						// Filled from parallel workers, so every access is locked on the
						// dictionary itself.
						var completeSearchEvents = new Dictionary<Type, ManualResetEvent>(deviceFinderTypes.Count);
						var foundDevicesCount = new Dictionary<Type, int>(deviceFinderTypes.Count);
						System.Threading.Tasks.Parallel.ForEach(deviceFinderTypes, type =>
						{
							lock (completeSearchEvents)
								completeSearchEvents[type] = new ManualResetEvent(false);
							lock (foundDevicesCount)
								foundDevicesCount[type] = 0;
							var deviceFinder = Activator.CreateInstance(type) as IDeviceFinder;
							// Registered before AsyncFind so no early answer is missed.
							deviceFinder.DeviceFound += deviceInfo =>
							{
								lock (foundDevicesCount)
									foundDevicesCount[type]++;
								DeviceFoundDelegate tempDeviceFound = DeviceFound;
								if (tempDeviceFound != null)
								{
									try
									{
										// Invokes the event field again rather than
										// tempDeviceFound, so it can still see null if
										// unsubscribed meanwhile.
										DeviceFound(deviceInfo);
									}
									catch { }
								}
							};
							deviceFinder.SearchCompleted += () =>
							{
								lock (completeSearchEvents)
									completeSearchEvents[type].Set();
								if (log.IsDebugEnabled)
									lock (foundDevicesCount)
										log.Debug(string.Format(Messages.Log_FinishDevicesSearch, type, foundDevicesCount[type]));
							};
							if (log.IsDebugEnabled)
								log.Debug(string.Format(Messages.Log_StartDevicesSearch, type));
							// Each finder throws here if an event lacks a subscriber; both were
							// attached just above.
							deviceFinder.AsyncFind(searchTimeOut);
						});
						// WaitAll throws on an empty array, so it is skipped when no finder types
						// exist.
						if (foundDevicesCount.Count > 0)
						{
							// Wait until all finders complete the search
							WaitHandle.WaitAll(completeSearchEvents.Values.ToArray());
						}
					}
				}
				catch (ThreadAbortException) { }
				catch (Exception ex)
				{
					throw new NVRSyncFindException(ex);
				}
			}
			finally
			{
				// Always raised, even after a failure or abort, so callers are never left waiting.
				Action tempSearchCompleted = SearchCompleted;
				if (tempSearchCompleted != null)
				{
					try
					{
						tempSearchCompleted();
					}
					catch { }
				}
				// Cleared last so a new search cannot start before completion is reported.
				isSearchInProgress = false;
			}
		}
        #endregion
    }
}
