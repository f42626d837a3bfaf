/*
 * Keeps a single process-wide client connection to the recording service over .NET remoting and
 * hands out its IControlInterface proxy. The static ServiceInterface getter is the entry point. It
 * drops the connection when the located Windows service is not running and pings the proxy with
 * GetStatus at most once a second. It creates a new context on demand and returns null rather than
 * throwing when that fails. The constructor tries an IPC channel first and falls back to TCP,
 * using connection strings from Items; Disable disposes and clears the shared instance, and
 * Dispose unregisters whichever channel was registered.
 */
using System;

using System.ServiceProcess;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using OEMResources;

namespace ControlInterface
{
    public class RecordServiceContext : IDisposable
    {
        #region Static fields and properties
        static RecordServiceContext instance = null;
        static DateTime lastAccessTime = DateTime.MinValue;

        public static IControlInterface ServiceInterface
        {
            get
            {
                // This check applies only when the service was found; if FindService returned
                // null, the ping below alone decides whether the connection is kept.
                if (instance != null && instance.recordServiceController != null && instance.recordServiceController.Status != ServiceControllerStatus.Running)
                {
                    if (IsContextEnabled)
                    {
                        Disable();
                    }
                    return null;
                }
                if (instance != null)
                {
                    // Throttle: within one second of the last successful contact the cached proxy
                    // is returned unchecked. Example: accesses at 0.4 s and 0.9 s skip the ping,
                    // and one at 1.2 s pings.
                    if (DateTime.Now.Subtract(lastAccessTime).TotalSeconds > 1)
                    {
                        try
                        {
                            instance.serviceInterface.GetStatus();
                            lastAccessTime = DateTime.Now;
                        }
                        catch (Exception)
                        {
                            // After Disable the instance is null, so the block below tries to
                            // reconnect within the same call.
                            Disable();
                        }
                    }
                }

                if (instance == null)
                {
                    try
                    {
                        // Construction errors are swallowed: the getter returns null and the next
                        // access tries again.
                        instance = new RecordServiceContext();
                    }
                    catch
                    {
                    }
                }

                return instance == null ? null : instance.serviceInterface;
            }
        }

        public static bool IsContextEnabled
        {
            get
            {
                return (instance != null);
            }
        }
        #endregion

        #region Instance fields

        private ServiceController recordServiceController;
        private IpcChannel channelIPC;
        private TcpChannel channelTCP;
        private IControlInterface serviceInterface;

        #endregion

        #region Constructors

        public RecordServiceContext()
        {
            // This may be null when no service of that name exists; the connection attempt still
            // goes ahead.
            recordServiceController = FindService();

            try
            {
                channelIPC = new IpcChannel();
                ChannelServices.RegisterChannel(channelIPC, false);
                // Activator.GetObject builds a proxy without contacting the server. The following
                // GetLifetimeService call goes to the remote object, so an unreachable endpoint
                // throws here and sends control to the TCP fallback.
                serviceInterface = (IControlInterface)Activator.GetObject(typeof(IControlInterface), Items.IPCConnectString);
                ((MarshalByRefObject)serviceInterface).GetLifetimeService();
            }
            catch (Exception)
            {
                // The failed IPC channel is unregistered before TCP is tried, so at most one
                // channel stays registered.
                if (channelIPC != null)
                {
                    try
                    {
                        ChannelServices.UnregisterChannel(channelIPC);
                    }
                    catch
                    {
                    }
                    finally
                    {
                        channelIPC = null;
                    }
                }
                try
                {
                    channelTCP = new TcpChannel();
                    ChannelServices.RegisterChannel(channelTCP, false);
                    serviceInterface = (IControlInterface)Activator.GetObject(typeof(IControlInterface), Items.TCPConnectString);
                    ((MarshalByRefObject)serviceInterface).GetLifetimeService();
                }
                catch (Exception)
                {
                    if (channelTCP != null)
                    {
                        try
                        {
                            ChannelServices.UnregisterChannel(channelTCP);
                        }
                        catch
                        {
                        }
                        finally
                        {
                            channelTCP = null;
                        }
                    }
                    serviceInterface = null;
                    // Rethrows after cleanup; the ServiceInterface getter turns this into a null
                    // result.
                    throw;
                }
            }
            // Reached only after one of the two channels produced a responsive proxy.
            lastAccessTime = DateTime.Now;
        }

        private ServiceController FindService()
        {
            ServiceController svc = null;
            try
            {
                ServiceController[] sca = ServiceController.GetServices();
                foreach (ServiceController sc in sca)
                {
                    // Names are compared case-insensitively by lowering both sides. The first
                    // match wins, and an error while enumerating services yields null.
                    if (sc.ServiceName.ToLower() == Items.RecordServiceName.ToLower())
                    {
                        svc = sc;
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            return svc;
        }

        #endregion

        /// <summary>
        /// Errors from Dispose are ignored, and the finally block clears the instance in every
        /// case.
        /// </summary>
        public static void Disable()
        {
            if (instance != null)
            {
                try
                {
                    instance.Dispose();
                }
                catch
                {
                }
                finally
                {
                    instance = null;
                }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Leaves the proxy and service controller fields as they are. A second call does nothing,
        /// because each channel field is nulled after unregistering.
        /// </summary>
        public void Dispose()
        {
            if (channelIPC != null)
            {
                try
                {
                    ChannelServices.UnregisterChannel(channelIPC);
                }
                catch
                {
                }
                finally
                {
                    channelIPC = null;
                }
            }

            if (channelTCP != null)
            {
                try
                {
                    ChannelServices.UnregisterChannel(channelTCP);
                }
                catch
                {
                }
                finally
                {
                    channelTCP = null;
                }
            }
        }

        #endregion
    }
}
