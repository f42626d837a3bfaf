using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using UPNPLib;

namespace Peldatro.UPnP
{
	/// <summary>
	/// Searches UPnP root devices for oneSearchTimeOut milliseconds and reports each camera whose
	/// description can be read; the end of the search is reported when that time is up.
	/// </summary>
	public class CameraFinderNew : IUPnPCameraFinder
	{
		public event CameraAddedEventHandler CameraAdded;
		public event CameraSearchCompletedEventHandler CameraSearchCompleted;

		public bool IsDisposed { get; private set; }

		private readonly object syncObject = new object();

		private DeviceFinder finder;

		private Timer searchTimer;

		private List<string> modelNumbers;

		private bool isOnlyOur;

		private Action endFindEvent;

		/// <summary>
		/// With isOnlyOur set and a model list given, only cameras of those models are reported. A
		/// new call ends the search still running.
		/// </summary>
		public void AsyncFind(List<string> modelNumbers, bool isOnlyOur, uint oneSearchTimeOut, Action endFindEvent)
		{
			lock (syncObject)
			{
				StopSearch();
				this.modelNumbers = modelNumbers;
				this.isOnlyOur = isOnlyOur;
				this.endFindEvent = endFindEvent;
				finder = new DeviceFinder();
				finder.DeviceAdded += FinderDeviceAdded;
				finder.AsyncStart();
				searchTimer = new Timer(SearchTimeOut, finder, oneSearchTimeOut, Timeout.Infinite);
			}
		}

		private void FinderDeviceAdded(UPnPDevice device)
		{
			UPnPCameraInfo cameraInfo;
			try
			{
				cameraInfo = new UPnPCameraInfo(device);
			}
			catch (UPnPGetCameraInfoException ex)
			{
				// A device without a readable description is skipped; the search goes on.
				ExceptionManager.Publish(ex);
				return;
			}
			if (isOnlyOur && modelNumbers != null && !modelNumbers.Contains(cameraInfo.ModelNumber))
			{
				return;
			}
			if (CameraAdded != null)
			{
				CameraAdded(cameraInfo);
			}
		}

		private void SearchTimeOut(object searchFinder)
		{
			Action endFind;
			lock (syncObject)
			{
				// A later search or Dispose has already ended this one.
				if (searchFinder != finder)
				{
					return;
				}
				StopSearch();
				endFind = endFindEvent;
			}
			if (CameraSearchCompleted != null)
			{
				CameraSearchCompleted();
			}
			if (endFind != null)
			{
				endFind();
			}
		}

		private void StopSearch()
		{
			if (searchTimer != null)
			{
				searchTimer.Dispose();
				searchTimer = null;
			}
			if (finder != null)
			{
				try
				{
					finder.DeviceAdded -= FinderDeviceAdded;
					finder.Dispose();
				}
				catch (Exception ex)
				{
					ExceptionManager.Publish(new UPnPStopSearchException(ex));
				}
				finally
				{
					finder = null;
				}
			}
		}

		public void Dispose()
		{
			lock (syncObject)
			{
				IsDisposed = true;
				StopSearch();
			}
		}
	}
}
