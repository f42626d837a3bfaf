using log4net;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Peldatro.Net;

namespace Peldatro.NVR
{
	/// <summary>
	/// Базовый класс поиска IP-устройств
	/// </summary>
	public class NVRBaseFinder : IDeviceFinder
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(NVRBaseFinder));

		/// <summary>
		/// Событие при завершении поиска устройств
		/// </summary>
		public event Action SearchCompleted;

		private DeviceFoundDelegate deviceFound;
		/// <summary>
		/// Событие при нахождении устройства в сети
		/// </summary>
		public event DeviceFoundDelegate DeviceFound
		{
			// Lock-free add: retries the swap until no other thread changed the delegate in
			// between.
			add
			{
				DeviceFoundDelegate temp = deviceFound, target;
				do
				{
					target = temp;
					DeviceFoundDelegate next = (DeviceFoundDelegate)DeviceFoundDelegate.Combine(target, value);
					temp = Interlocked.CompareExchange(ref deviceFound, next, target);
				} while (!ReferenceEquals(temp, target));
			}
			// Same retry loop as add, so concurrent subscribe and unsubscribe never lose a
			// handler.
			remove
			{
				DeviceFoundDelegate temp = deviceFound, target;
				do
				{
					target = temp;
					DeviceFoundDelegate next = (DeviceFoundDelegate)Delegate.Remove(target, value);
					temp = Interlocked.CompareExchange(ref deviceFound, next, target);
				} while (!ReferenceEquals(temp, target));
			}
		}

		/// <summary>
		/// IP-адреса сетевых интерфейсов компьютера
		/// </summary>
		protected IPAddress[] hostAddress;

		/// <summary>
		/// IP-адреса сетевых интерфейсов компьютера
		/// </summary>
		public IPAddress[] HostAddress
		{
			get
			{
				// Not cached: without an explicit list the host name is resolved on every read.
				if (hostAddress == null)
					return Dns.GetHostEntry(Dns.GetHostName()).AddressList;
				return hostAddress;
			}
			set { hostAddress = value; }
		}

        /// <summary>
        /// Список найденных камер
        /// </summary>
		protected List<NVRSearchInfo> deviceList = new List<NVRSearchInfo>();

		/// <summary>
		/// Запускает поиск устройств в сети
		/// </summary>
		/// <param name="searchTimeOut">Таймаут поиска</param>
		public void AsyncFind(uint searchTimeOut)
		{
            // Both events must have subscribers before the search starts, otherwise results would
            // be lost.
            if (SearchCompleted == null)
                throw new MissingSearchEventSubcriberException("SearchCompleted");
            if (deviceFound == null)
                throw new MissingSearchEventSubcriberException("DeviceFound");

            // Errors on the pool thread are published rather than rethrown, since nobody can catch
            // them there.
            ThreadPool.QueueUserWorkItem(x =>
			{
                try
                {
                    SyncFind(searchTimeOut);
                }
				catch (Exception ex)
				{
					ExceptionManager.Publish(ex);
				}
			});
		}
		/// <summary>
		/// Запускает поиск и собирает статистику по найденным устройствам
		/// </summary>
		/// <returns>Список найденных устройств</returns>
		public virtual List<NVRSearchInfo> SyncFind(uint searchTimeOut)
		{
			// Очищаем список найденных устройств
			lock (deviceList)
				deviceList.Clear();

			return deviceList;
		}

		/// <summary>
		/// Поставляет событие завершения поиска устройств
		/// </summary>
		protected void OnSearchComplete()
		{
			// Copy first so an unsubscribe on another thread between the check and the call cannot
			// cause a null call.
			var tempSearchCompleted = SearchCompleted;
			if (tempSearchCompleted != null)
			{
				try
				{
					tempSearchCompleted();
				}
				catch { }
			}
		}

		/// <summary>
		/// Добавляет информацию о найденном устройстве в список найденных устройств
		/// </summary>
        /// <param name="deviceInfo">Информация о найденном устройстве</param>
		protected void OnDeviceFinded(NVRSearchInfo deviceInfo)
		{
		    // The filter applies only when hostAddress was set explicitly; the resolved
		    // HostAddress getter is not used here.
		    if (hostAddress != null && hostAddress.Length > 0 &&
        	    !NetUtils.IsValidInterfaceIP(deviceInfo.IPAddress, hostAddress))
			    return;

		    bool isAdded = false;
			// Добавляем камеру в список найденных камер
		    lock (deviceList)
		    {
		        // Duplicates are judged by the MAC string, so a device answering twice is reported
		        // once; two devices with null MAC strings also count as one.
		        isAdded = !deviceList.Any(info => info.MacAddressPresent == deviceInfo.MacAddressPresent);
		        if (isAdded)
                    deviceList.Add(deviceInfo);
		    }
            // The event fires outside the lock so a slow handler does not block other answers.
            if (isAdded)
                if (deviceFound != null)
                {
                    try
                    {
                        deviceFound(deviceInfo);
                    }
                    catch { }
                }
		}
	}
}
