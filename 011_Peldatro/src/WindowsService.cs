/*
 * Controls Windows services by name. Get wraps a new ServiceController. Start starts a service
 * only when it reports Stopped or StopPending. SetValue invokes a named WMI method on the matching
 * Win32_Service object with one string argument, and SetAutomaticMode uses it to call
 * ChangeStartMode with Automatic.
 */
using System.ServiceProcess;
using System.Management;

namespace Peldatro
{
    public static class WindowsService
    {
        public static string WindowsAudio
        {
            get
            {
                // Audiosrv is the service name of Windows Audio.
                return "Audiosrv";
            }
        }

        public static void Start(string serviceName)
        {
            var service = Get(serviceName);
            if(service.Status == ServiceControllerStatus.Stopped ||
               service.Status == ServiceControllerStatus.StopPending)
               {
                service.Start();
            }
        }

        public static ServiceController Get(string serviceName)
        {
            return new ServiceController(serviceName);
        }

        public static void SetValue(string serviceName, string key, string value)
        {
            var managementPath = "Win32_Service.Name='{0}'".Set(serviceName);

            ManagementObject managementObject = new ManagementObject(managementPath);
            // Here key is a WMI method name, not a property, and value is passed as its only
            // argument.
            managementObject.InvokeMethod(key, new string[] { value });
        }

        public static void SetAutomaticMode(string serviceName)
        {
            SetValue(serviceName, "ChangeStartMode", "Automatic");
        }
    }
}
