/*
 * Carries an SDK request as AsyncState along with a wait handle and the synchronous flag, all
 * fixed at construction; IsCompleted is the only property settable from outside.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using VideoSource;
using log4net;

namespace b900Cam.SDCard
{
	// SDK - Software Developer Kit
    internal class SDKAsyncResult : IAsyncResult
	{
		public SDKAsyncResult(SDKRequest request, WaitHandle waitHandle, bool completedSynchronously)
		{
			AsyncState = request;
			AsyncWaitHandle = waitHandle;
			CompletedSynchronously = completedSynchronously;
		}
		#region IAsyncResult Members

		public object AsyncState { get; private set; }

		public WaitHandle AsyncWaitHandle { get; private set; }

		public bool IsCompleted { get; set; }

		public bool CompletedSynchronously { get; private set; }

		#endregion
	}
}
