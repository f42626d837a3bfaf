/*
 * Searches the network for B-series devices and reports each one that answers. AsyncFind starts a
 * background thread that blocks in ExecNetClient.HHNET_SearchAllServer until the timeout. The
 * native search calls OnServerFind once for each reply. OnServerFind unmarshals the reply record
 * into a DeviceInfo, filters it by HostAddress and raises DeviceAdded. Both DeviceAdded and the
 * completed action therefore run on the search thread, not on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using Peldatro.BSeries.CamSettings;
using VideoSource;

namespace b900Cam
{
    public delegate void DeviceAddedHandler(DeviceInfo camInfo);

    /// <summary>
    /// Finds B-series devices through the net client's HHNET_SearchAllServer, one DeviceAdded per answering device.
    /// </summary>
    public class DeviceFinder
    {
        /// <summary>Reply record the search callback points at (the net client's server-find record).</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct SERVER_FIND_INFO
        {
            public DVS_MACHINE_TYPE DvsType;
            /// <summary>
            /// ByValTStr fields are fixed inline buffers, one byte per character under
            /// CharSet.Ansi. Field order and sizes must match the native record exactly, or every
            /// later field reads from a wrong offset.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string Name;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string IPAddress;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string Mask;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string Gateway;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string DNS;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string MulticastIPAddress;
            /// <summary>
            /// This is an inline array of exactly six bytes, copied out of the native record by
            /// PtrToStructure.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)] public byte[] MacAddress;
            public ushort DataPort;
            public ushort WebPort;
            public ushort MulticastPort;
            public int ChannelTotal;
            public int DeviceID;
        }

        /// <summary>
        /// Raised on the search thread, once for each reply that passes the HostAddress filter.
        /// </summary>
        public event DeviceAddedHandler DeviceAdded;

        /// <summary>Only devices in these addresses' /24 networks are reported; null reports all.</summary>
        public IPAddress[] HostAddress { get; set; }

        /// <summary>
        /// The delegate is kept in a field so it stays reachable while native code may still call
        /// it; a temporary delegate could be collected first. Each AsyncFind call replaces it.
        /// </summary>
        private CBServerFind callback;

        public void AsyncFind(uint timeOut, Action completed)
        {
            callback = OnServerFind;
            new Thread(() =>
            {
                try
                {
                    // Blocks this thread for the search; every reply arrives through callback
                    // before this returns.
                    ExecNetClient.HHNET_SearchAllServer(timeOut, callback);
                }
                catch (Exception exc)
                {
                    // The exception is published and not rethrown, so a failed search never ends
                    // the thread with an unhandled exception.
                    Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(exc);
                }
                finally
                {
                    // Running this in finally means completed fires after a normal end and after a
                    // failure alike; a null action is skipped.
                    if (completed != null)
                        completed();
                }
            }) { IsBackground = true, Name = "B-series search" }.Start();
        }

        private int OnServerFind(IntPtr pServerInfo)
        {
            var s = (SERVER_FIND_INFO)Marshal.PtrToStructure(pServerInfo, typeof(SERVER_FIND_INFO));
            var info = new DeviceInfo
            {
                DvsType = s.DvsType, Name = s.Name, IPAddress = s.IPAddress, Mask = s.Mask, Gateway = s.Gateway, DNS = s.DNS,
                MulticastIPAddress = s.MulticastIPAddress, MacAddress = s.MacAddress, DataPort = s.DataPort, WebPort = s.WebPort,
                MulticastPort = s.MulticastPort, ChannelTotal = s.ChannelTotal, DeviceID = s.DeviceID, AnswererIPAddress = s.IPAddress
            };
            if (InHostNetworks(info.IPAddress) && DeviceAdded != null)
                DeviceAdded(info);
            return 0;
        }

        private bool InHostNetworks(string ip)
        {
            IPAddress address;
            // A null or empty HostAddress disables filtering, so every reply is reported.
            if (HostAddress == null || HostAddress.Length == 0)
                return true;
            // A reply whose address does not parse is dropped.
            if (!IPAddress.TryParse(ip, out address))
                return false;
            byte[] a = address.GetAddressBytes();
            return HostAddress.Any(h => h.GetAddressBytes().Take(3).SequenceEqual(a.Take(3)));
        }
    }
}
