// Stand-in for UPNPLib, the COM interop for Windows' upnp.dll: only the members this product calls.
// This host has no UPnP device finder, so searches find no device and never complete by themselves.
using System.Collections;

namespace UPNPLib
{
    public interface IUPnPDevice
    {
        string PresentationURL { get; }
        string ModelName { get; }
        string ModelNumber { get; }
        string SerialNumber { get; }
    }

    public interface UPnPDevice : IUPnPDevice
    {
    }

    public interface UPnPDevices : IEnumerable
    {
    }

    public class UPnPDeviceFinderClass
    {
        private int lastFindData;

        public UPnPDevices FindByType(string bstrTypeURI, int dwFlags)
        {
            return new NoDevices();
        }

        public int CreateAsyncFind(string bstrTypeURI, int dwFlags, object pDeviceFinderCallback)
        {
            return ++lastFindData;
        }

        public void StartAsyncFind(int lFindData)
        {
        }

        public void CancelAsyncFind(int lFindData)
        {
        }

        private class NoDevices : UPnPDevices
        {
            public IEnumerator GetEnumerator()
            {
                return new object[0].GetEnumerator();
            }
        }
    }
}
