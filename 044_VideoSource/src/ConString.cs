/*
 * Describes how to reach a camera and checks whether it answers. ConString builds "host:port"
 * strings from the overridable HostName and compares instances over their address fields, with ==
 * going through Equals. Static helpers test reachability by ping or by a TCP connect bounded by a
 * timeout, and classify IPv4 addresses. UrlConString takes its host from a URL and resolves ip
 * through DNS on first read, dropping the cached ip whenever Url is set.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace VideoSource
{
    /// <summary>
    /// Camera address: host, data/HTTP/RTSP ports, login, password, channel and stream profile.
    /// Two instances are equal when every one of these matches.
    /// </summary>
    [Serializable]
    public class ConString : ICloneable
    {
        private string ipAddress = "";
        public ushort port;
        public ushort HttpPort = 80;
        public ushort RtspPort = 554;
        public string login = "";
        public string password = "";
        public uint channel;
        public string ProfileKey = "0";
        /// <summary>
        /// ConnectionChannel plays no part in Equals or GetHashCode.
        /// </summary>
        public int ConnectionChannel;

        public virtual string ip
        {
            get { return ipAddress; }
            set { ipAddress = value; }
        }

        /// <summary>
        /// Host with the data port, as used in the device's URLs.
        /// </summary>
        public string Host
        {
            get { return HostName + ":" + port; }
        }

        public string HttpHost
        {
            get { return HostName + ":" + HttpPort; }
        }

        protected virtual string HostName
        {
            get { return ip; }
        }

        public NetworkCredential GetCredentials()
        {
            return new NetworkCredential(login, password);
        }

        /// <summary>
        /// The address the device is registered under on this machine: the host's IP address.
        /// </summary>
        public string GetRegistrationIP()
        {
            // For UrlConString this read can trigger the DNS lookup.
            return ip;
        }

        /// <summary>
        /// True when the HTTP port answers within timeout ms.
        /// </summary>
        public bool IsAccessible(int timeout, bool isExceptionThrown)
        {
            // ip is read before the call, so for UrlConString a failed DNS lookup throws even when
            // isExceptionThrown is false.
            return IsHostAndPortAccessible(ip, HttpPort, timeout, AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp, isExceptionThrown);
        }

        public bool IsIpAndPortAccessible(int timeout, AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType)
        {
            return IsHostAndPortAccessible(ip, port, timeout, addressFamily, socketType, protocolType);
        }

        /// <summary>
        /// Pings the host; with isExceptionThrown false a failure of the ping itself gives false.
        /// </summary>
        public static bool IsHostAccessible(string host, int timeout, bool isExceptionThrown = true)
        {
            try
            {
                // Any status but Success, a timed-out reply included, gives false.
                using (var ping = new System.Net.NetworkInformation.Ping())
                    return ping.Send(host, timeout).Status == System.Net.NetworkInformation.IPStatus.Success;
            }
            catch
            {
                if (isExceptionThrown)
                    throw;
                return false;
            }
        }

        public static bool IsHostAndPortAccessible(string host, int port, int timeout)
        {
            return IsHostAndPortAccessible(host, port, timeout, AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }

        /// <summary>
        /// Opens a connection to the port within timeout ms. With isExceptionThrown false a
        /// failure gives false.
        /// </summary>
        public static bool IsHostAndPortAccessible(string host, int port, int timeout, AddressFamily addressFamily,
            SocketType socketType, ProtocolType protocolType, bool isExceptionThrown = true)
        {
            try
            {
                using (var socket = new Socket(addressFamily, socketType, protocolType))
                {
                    IAsyncResult result = socket.BeginConnect(host, port, null, null);
                    // A refused connect also signals the handle, hence the Connected check;
                    // EndConnect runs only on success, so a refusal gives false instead of
                    // throwing.
                    bool connected = result.AsyncWaitHandle.WaitOne(timeout) && socket.Connected;
                    if (connected)
                        socket.EndConnect(result);
                    return connected;
                }
            }
            catch
            {
                if (isExceptionThrown)
                    throw;
                return false;
            }
        }

        /// <summary>
        /// True for loopback, link-local and the private ranges 10/8, 172.16/12 and 192.168/16.
        /// </summary>
        public static bool IsIPLocal(string ipAddress)
        {
            IPAddress address;
            if (!IPAddress.TryParse(ipAddress, out address) || address.AddressFamily != AddressFamily.InterNetwork)
                return false;
            byte[] b = address.GetAddressBytes();
            // 172.20.x.x gives 20 & 0xF0 = 16 and is local; 172.32.x.x gives 32 and is not. IPv6
            // addresses have already returned false.
            return b[0] == 10 || b[0] == 127 || (b[0] == 172 && (b[1] & 0xF0) == 16)
                || (b[0] == 192 && b[1] == 168) || (b[0] == 169 && b[1] == 254);
        }

        public virtual object Clone()
        {
            // Shallow copy; a UrlConString copy keeps its url and any resolved ip.
            return MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            ConString other = obj as ConString;
            // Types must match exactly, so a ConString never equals a UrlConString; hosts compare
            // through HostName, which needs no DNS lookup.
            return other != null && other.GetType() == GetType()
                && string.Equals(HostName, other.HostName, StringComparison.OrdinalIgnoreCase) && port == other.port
                && HttpPort == other.HttpPort && RtspPort == other.RtspPort && channel == other.channel
                && login == other.login && password == other.password && ProfileKey == other.ProfileKey;
        }

        public override int GetHashCode()
        {
            // The shifted channel sits above the 16-bit port: port 80 with channel 1 contributes
            // 0x10050; channel bits above 15 are shifted out.
            return (HostName ?? "").ToLowerInvariant().GetHashCode() ^ port ^ (int)(channel << 16);
        }

        public static bool operator ==(ConString a, ConString b)
        {
            // Two nulls are equal; a null left side with a non-null right gives false.
            return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
        }

        public static bool operator !=(ConString a, ConString b)
        {
            return !(a == b);
        }
    }

    /// <summary>
    /// A camera given by URL or host name. ip is the first IPv4 address the name resolves to,
    /// looked up when first read.
    /// </summary>
    [Serializable]
    public class UrlConString : ConString
    {
        private string url = "";

        public string Url
        {
            get { return url; }
            set
            {
                url = value ?? "";
                // The next ip read then resolves the new URL.
                base.ip = "";
            }
        }

        public override string ip
        {
            get
            {
                // A directly set ip is kept; an empty or null one is resolved again.
                if (string.IsNullOrEmpty(base.ip))
                    base.ip = ResolveHost();
                return base.ip;
            }
            set { base.ip = value; }
        }

        protected override string HostName
        {
            get
            {
                Uri uri;
                return Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.Host.Length > 0 ? uri.Host : url;
            }
        }

        private string ResolveHost()
        {
            string host = HostName;
            // ip then stays empty, so each later read tries again.
            if (host.Length == 0)
                return "";
            IPAddress address;
            if (IPAddress.TryParse(host, out address))
                return address.ToString();
            try
            {
                // The first IPv4 address wins; lookup errors are wrapped with the URL, and a name
                // with no IPv4 address throws with no inner exception.
                foreach (IPAddress item in Dns.GetHostAddresses(host))
                    if (item.AddressFamily == AddressFamily.InterNetwork)
                        return item.ToString();
            }
            catch (Exception ex)
            {
                throw new FailedGetIpByDnsException(url, ex);
            }
            throw new FailedGetIpByDnsException(url);
        }
    }
}
