/*
 * Bridges the UPnP COM device finder to .NET events for one device type. AsyncStart creates and
 * starts an asynchronous search, passing this object as the callback, so the finder calls the
 * three explicit IUPnPDeviceFinderCallback methods, which raise DeviceAdded, DeviceRemoved and
 * SearchCompleted. Handler exceptions are wrapped in CallbackExecException and rethrown into the
 * callback. searchId is shared by AsyncStart and Dispose, so Dispose cancels a search only after
 * one was started.
 */
using System.Runtime.InteropServices;
using UPNPLib;

namespace Peldatro.UPnP
{
	internal class DeviceFinder : IUPnPDeviceFinderCallback, System.IDisposable
	{
		#region Ивенты

		public delegate void DeviceAddedEventHandler(UPnPDevice addedDevice);
		public event DeviceAddedEventHandler DeviceAdded;

		public delegate void DeviceRemovedEventHandler(string sUDN);
		public event DeviceRemovedEventHandler DeviceRemoved;

		public delegate void SearchCompletedEventHandler();
		public event SearchCompletedEventHandler SearchCompleted;
		#endregion

		private string deviceType;

		private UPnPDeviceFinderClass finder = new UPnPDeviceFinderClass();
		// идентификатор асинхронного поиска
		private int searchId = -1;

		public DeviceFinder()
		{
			// The default looks for root devices only.
			deviceType = "upnp:rootdevice";
		}

		public DeviceFinder(string deviceType)
		{
			this.deviceType = deviceType;
		}

		/// <summary>
		/// Uses the argument, not the stored deviceType, and waits for the finder to return the
		/// whole collection.
		/// </summary>
		public UPnPDevices SyncFind(string deviceType)
		{
			return finder.FindByType(deviceType, 0);
		}

		public void AsyncStart()
		{
			// CreateAsyncFind must run first because StartAsyncFind needs the id it returns; this
			// object becomes the callback target.
			searchId = finder.CreateAsyncFind(deviceType, 0, this);
			finder.StartAsyncFind(searchId);
		}

		#region Члены IUPnPDeviceFinderCallback

		int IUPnPDeviceFinderCallback.DeviceAdded(int lFindData, IUPnPDevice pDevice)
		{
			try
			{
				if (DeviceAdded != null)
				{
					// The COM device is cast to UPnPDevice because the event is typed with that
					// class.
					DeviceAdded((UPnPDevice)pDevice);
				}
			}
			catch (System.Exception ex)
			{
				throw new CallbackExecException(ex);
			}

			// With PreserveSig this int is returned to COM as the HRESULT, and 0 reports success.
			return 0;
		}

		int IUPnPDeviceFinderCallback.DeviceRemoved(int lFindData, string bstrUDN)
		{
			try
			{
				if (DeviceRemoved != null)
				{
					DeviceRemoved(bstrUDN);
				}
			}
			catch (System.Exception ex)
			{
				throw new CallbackExecException(ex);
			}

			return 0;
		}

		int IUPnPDeviceFinderCallback.SearchComplete(int lFindData)
		{
			try
			{
				if (SearchCompleted != null)
				{
					SearchCompleted();
				}
			}
			catch (System.Exception ex)
			{
				throw new CallbackExecException(ex);
			}
			return 0;
		}

		#endregion

		public void Dispose()
		{
			if (searchId != -1)
			{
				finder.CancelAsyncFind(searchId);
			}
		}
	}
	#region Вспомогательные классы

	/// <summary>
	/// Declared by hand so the finder can query this interface by its GUID; PreserveSig keeps the
	/// int returns as raw HRESULTs.
	/// </summary>
	[System.Runtime.InteropServices.ComImport]
	[System.Runtime.InteropServices.ComVisible(true)]
	[
		System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown),
		System.Runtime.InteropServices.Guid("415A984A-88B3-49F3-92AF-0508BEDF0D6C")
	]
	internal interface IUPnPDeviceFinderCallback
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		int DeviceAdded([System.Runtime.InteropServices.In] int lFindData, [System.Runtime.InteropServices.In] IUPnPDevice pDevice);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		int DeviceRemoved([System.Runtime.InteropServices.In] int lFindData, [System.Runtime.InteropServices.In] string bstrUDN);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		int SearchComplete([System.Runtime.InteropServices.In] int lFindData);
	}
	#endregion
}
