using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// Finds BD-series devices on the local networks: the text "search" is broadcast to
    /// BDSeriesConstant.broadCastAddress:sendPort from each HostAddress (any address when none is
    /// given), and each device answers to the searching host's receivePort with "Key=Value" lines
    /// named as the CameraInfo properties (MACAddress, IPAddress, Port, DNSAddress, Gateway,
    /// Netmask, ModelName, Project, UniqueDeviceName). Every device is reported once a search.
    /// </summary>
    public class CameraFinder
    {
        public delegate void CameraAddedEventHandler(CameraInfo cameraInfo);

        public const string SearchRequest = "search";

        public event CameraAddedEventHandler CameraAdded;

        /// <summary>
        /// Local addresses to search from.
        /// </summary>
        public IPAddress[] HostAddress { get; set; }

        /// <summary>
        /// Searches for timeout ms on a background thread, then calls completed.
        /// </summary>
        public void AsyncFind(uint timeout, Action completed)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    Find(timeout);
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(ex);
                }
                finally
                {
                    if (completed != null)
                        completed();
                }
            });
            thread.IsBackground = true;
            thread.Name = "BD-series search";
            thread.Start();
        }

        public void Find(uint timeout)
        {
            BDSeriesConstant.CreateDefaultUDPClient();
            UdpClient receiver = BDSeriesConstant.DefaultUdpClient;
            byte[] request = Encoding.ASCII.GetBytes(SearchRequest);
            var target = new IPEndPoint(IPAddress.Parse(BDSeriesConstant.broadCastAddress), BDSeriesConstant.sendPort);
            foreach (IPAddress address in HostAddress != null && HostAddress.Length > 0 ? HostAddress : new[] { IPAddress.Any })
            {
                using (var sender = new UdpClient(new IPEndPoint(address, 0)))
                {
                    sender.EnableBroadcast = true;
                    sender.Send(request, request.Length, target);
                }
            }

            var found = new HashSet<string>();
            DateTime end = DateTime.Now.AddMilliseconds(timeout);
            for (TimeSpan left = end - DateTime.Now; left > TimeSpan.Zero; left = end - DateTime.Now)
            {
                receiver.Client.ReceiveTimeout = Math.Max(1, (int)left.TotalMilliseconds);
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] reply;
                try
                {
                    reply = receiver.Receive(ref from);
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut)
                {
                    break;
                }

                CameraInfo info;
                try
                {
                    info = ParseResponse(Encoding.ASCII.GetString(reply));
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(new ProcessSearchResponseException(from, ex));
                    continue;
                }
                if (info != null && found.Add(info.MACAddress))
                {
                    var handler = CameraAdded;
                    if (handler != null)
                        handler(info);
                }
            }
        }

        /// <summary>
        /// The device of a search answer; null for a datagram that is no answer (the search
        /// request itself, which the broadcast may bring back).
        /// </summary>
        public static CameraInfo ParseResponse(string response)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in response.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int separator = line.IndexOf('=');
                if (separator > 0)
                    values[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
            }
            if (values.Count == 0)
                return null;

            var info = new CameraInfo(values["MACAddress"], IPAddress.Parse(values["IPAddress"]).ToString());
            string value;
            info.Port = values.TryGetValue("Port", out value) ? Convert.ToInt32(value) : 80;
            info.DNSAddress = values.TryGetValue("DNSAddress", out value) ? value : "";
            info.Gateway = values.TryGetValue("Gateway", out value) ? value : "";
            info.Netmask = values.TryGetValue("Netmask", out value) ? value : "";
            info.ModelName = values.TryGetValue("ModelName", out value) ? value : "";
            info.Project = values.TryGetValue("Project", out value) ? value : "";
            info.UniqueDeviceName = values.TryGetValue("UniqueDeviceName", out value) ? value : "";
            return info;
        }
    }
}
