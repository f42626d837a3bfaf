/*
 * Contract for a disposable camera finder whose AsyncFind takes model numbers, an isOnlyOur flag,
 * a per-search timeout and an end callback, and reports cameras and completion through events.
 */
using System;
using System.Collections.Generic;

namespace Peldatro.UPnP
{
	public delegate void CameraAddedEventHandler(UPnPCameraInfo addedCamera);
	public delegate void CameraSearchCompletedEventHandler();

	public interface IUPnPCameraFinder : IDisposable
	{
		bool IsDisposed { get; }

		event CameraAddedEventHandler CameraAdded;
		event CameraSearchCompletedEventHandler CameraSearchCompleted;

		void AsyncFind(List<string> modelNumbers, bool isOnlyOur, uint oneSearchTimeOut, Action endFindEvent);
	}
}
