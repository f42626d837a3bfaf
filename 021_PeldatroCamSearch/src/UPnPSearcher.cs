using System.Net;
using System.Net.Sockets;
using System.Timers;
using VideoSource;
using UPn = Peldatro.UPnP;
using log4net;

namespace Peldatro.CamSearch
{
    /// <summary>
    /// Поисковик устройств с помощью UPnP протокола
    /// </summary>
    internal class UPnPSearcher : DeviceSearcher
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(UPnPSearcher)); // Логгирование

        /// <summary>
        /// Искатель устройств по UPnP
        /// </summary>
        private UPn.IUPnPCameraFinder finder;

        /// <summary>
        /// Конструктор поисковика устройств по UPnP
        /// </summary>
        /// <param name="deviceFindCallback">Делегат вызывается при обнаружении устройства</param>
        /// <param name="deviceSearchCompleteCallback">Делегат, вызывается при завершении поиска устройств</param>
        /// <param name="subnets">Подсети, в которых осуществлять поиск</param>
        public UPnPSearcher(DeviceFoundDelegate deviceFindCallback, DeviceSearchCompleteDelegate deviceSearchCompleteCallback
            , IPAddress[] subnets, bool isSubnetFilteringDisabled = false)
            : base(deviceFindCallback, deviceSearchCompleteCallback, subnets, isSubnetFilteringDisabled)
        {           
            this.finder = new UPn.CameraFinderNew();
            this.finder.CameraAdded += new UPn.CameraAddedEventHandler(AddFoundDevice);
        }

        /// <summary>
        /// Поиск устройств
        /// </summary>
        /// <param name="searchTimeOut">Таймаут поиска (в миллисекундах)</param>
        public override void Search(uint searchTimeOut)
        {
            this.subnets = subnets;
      
            if (log.IsDebugEnabled) log.Debug(string.Format(Messages.Log_BeginSearch, "UPnPSearcher"));
            // Completion is reported through CompletedDeviceSearch after searchTimeOut
            // milliseconds, measured by the finder.
            this.finder.AsyncFind(null, false, searchTimeOut, CompletedDeviceSearch);
        }

        /// <summary>
        /// Обработка получения сообщения о новом устройстве
        /// </summary>
        /// <param name="foundDeviceInfo"></param>
        private void AddFoundDevice(UPn.UPnPCameraInfo foundDeviceInfo)
        {
            // With no found-device callback the camera is dropped without building a DeviceInfo.
            if (deviceFoundCallback != null)
            {
                DeviceInfo deviceInfo = new DeviceInfo();
                deviceInfo.Series = CamType.PELDATRO;
                deviceInfo.IPAddress = foundDeviceInfo.IPAddress;
                deviceInfo.Name = foundDeviceInfo.ModelName;
                // A port of zero or less from the camera falls back to 80; the same value is used
                // for both the data and web ports.
                deviceInfo.DataPort = foundDeviceInfo.Port > 0 ? foundDeviceInfo.Port : 80;
                deviceInfo.WebPort = foundDeviceInfo.Port > 0 ? foundDeviceInfo.Port : 80;
                deviceInfo.Model = (!string.IsNullOrEmpty(foundDeviceInfo.ModelNumber)) ? foundDeviceInfo.ModelNumber : UnknownModel;
                // The hardware address is parsed from the serial number string rather than
                // reported separately by the camera.
                deviceInfo.MacAddress = ToolsClass.HexRepresentation2Byte(foundDeviceInfo.SerialNumber);
                // Network settings that UPnP discovery does not supply stay null, and a multicast
                // port of -1 marks it as absent.
                deviceInfo.Mask = null;
                deviceInfo.DNS = null;
                deviceInfo.Gateway = null;
                deviceInfo.MulticastIPAddress = null;
                deviceInfo.MulticastPort = -1;

                // Series was set to PELDATRO just above, so this branch always runs and Model
                // always goes through the marketing-name mapping, including when it holds
                // UnknownModel.
                if (deviceInfo.Series == CamType.PELDATRO)
                {
                    deviceInfo.Model = NSeries.Camera.GetMarketingModel(deviceInfo.Model);
                }

                base.OnDeviceFound(deviceInfo);
            }
        }

        /// <summary>
        /// Окончание поиска устройств
        /// </summary>
        protected override void CompletedDeviceSearch()
        {
            if (log.IsDebugEnabled)
                log.Debug(string.Format(Messages.Log_EndSearch, "UPnPSearcher"));

            base.CompletedDeviceSearch();
        }

        /// <summary>
        /// Runs under syncObject so a second Dispose finds finder already null and skips it; errors
        /// while detaching or disposing the finder are swallowed so base.Dispose still runs.
        /// </summary>
        public override void Dispose()
        {
            lock (syncObject)
            {
                if (finder != null)
                {
                    try
                    {
                        // A new delegate built from the same method equals the one attached in the
                        // constructor, so this removes that handler.
                        finder.CameraAdded -= new UPn.CameraAddedEventHandler(AddFoundDevice);
                        finder.Dispose();
                    }
                    catch { }
                    finally
                    {
                        finder = null;
                    }
                }
            }

            base.Dispose();
        }

    }
}
