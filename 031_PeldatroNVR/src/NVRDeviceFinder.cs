/*
 * Declares a device search contract: an asynchronous search with found and completed events, and a
 * synchronous search returning a list.
 */
using System;
using System.Collections.Generic;

namespace Peldatro.NVR
{
    public delegate void DeviceFoundDelegate(NVRSearchInfo deviceInfo);

    public interface IDeviceFinder
    {
        event DeviceFoundDelegate DeviceFound;
        event Action SearchCompleted;
        void AsyncFind(uint searchTimeOut);
        List<NVRSearchInfo> SyncFind(uint searchTimeOut);
    }
}
