/*
 * Reads and writes a camera's wireless-network and UPnP settings through its param CGI over HTTP.
 * The two getters request one parameter group, parse the reply into body lines keyed by lowercase
 * dotted names, copy each value they find into an options object, and collect the names of any
 * missing keys into a single reception exception. GetWifiConfig also stores its result in
 * cachedWifi and clears invalidateWifi. SetWifiConfig sends only the fields that differ from that
 * cache, so a successful GetWifiConfig must come first, and it sets invalidateWifi afterwards.
 * Both setters throw below security level 2047; otherwise they publish errors and return
 * HHERR_FAILURE instead of throwing.
 */
using System;
using System.Text;
using VideoSource;
using Peldatro.Camera;
using Peldatro.Player;
using Peldatro.CameraStream;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Threading;
using System.Net;
using System.Net.NetworkInformation;
using Peldatro.WebSourceView;
using Peldatro.WaveWrapper;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace Peldatro.NSeries
{
    public partial class Camera : BaseCamera
    {
        #region camera system functions


        #region wifi settings
        /// <summary>
        /// Lists the General.Network.Wireless group and maps every key it expects onto a
        /// WifiOptions, then caches it. Missing keys don't stop the parse: each adds a label to
        /// brokenParams, and the exception is thrown only after the request has been released.
        /// </summary>
        WifiOptions GetWifiConfig()
        {
            WifiOptions result = new WifiOptions();
            // Seeds IP with the connection address, so it stays as the fallback when the wireless
            // ipaddress key is absent; the ARP lookup below then uses that address.
            result.IP = conString.ip;
            HttpWebRequest web = null;
            // Holds a comma-separated list of labels for missing keys. For example, if only
            // bootproto and subnetmask are absent, it ends as "DHCP,Subnet". The length-zero test
            // on each append keeps a leading comma out.
            string brokenParams = "";
            try
            {
                web = HttpSource.GetWebRequest("http://" + conString.ip + ((conString.port > 0 && conString.port != 80) ? ":" + conString.port.ToString() : "") + "/cgi-bin/admin/param?action=list&group=General.Network.Wireless", conString, true, true);
                CameraResponse response = new CameraResponse(web);
                // Keys are matched in lowercase even though the group was requested as
                // General.Network.Wireless. This is the first check, so it assigns brokenParams
                // directly instead of appending.
                if (response.BodyLines.ContainsKey("root.general.network.wireless.enabled"))
                {
                    // Only the exact string "yes" counts as enabled; any other value, including
                    // "on", sets WifiOn to false.
                    if ((string)response.BodyLines["root.general.network.wireless.enabled"] == "yes")
                        result.WifiOn = true;
                    else result.WifiOn = false;
                }
                else brokenParams = "Enabled";

                // "dhcp" means DHCP; any other boot protocol, such as the "none" that
                // SetWifiConfig writes, clears DHCPOn.
                if (response.BodyLines.ContainsKey("root.general.network.wireless.bootproto"))
                {
                    if ((string)response.BodyLines["root.general.network.wireless.bootproto"] == "dhcp")
                        result.DHCPOn = true;
                    else result.DHCPOn = false;
                }
                else brokenParams = brokenParams.Length == 0 ? "DHCP" : brokenParams + ",DHCP";
                if (response.BodyLines.ContainsKey("root.general.network.wireless.ipaddress"))
                    result.IP = (string)response.BodyLines["root.general.network.wireless.ipaddress"];
                else brokenParams = brokenParams.Length == 0 ? "IP" : brokenParams + ",IP";

                if (response.BodyLines.ContainsKey("root.general.network.wireless.subnetmask"))
                    result.Subnet = (string)response.BodyLines["root.general.network.wireless.subnetmask"];
                else brokenParams = brokenParams.Length == 0 ? "Subnet" : brokenParams + ",Subnet";

                if (response.BodyLines.ContainsKey("root.general.network.wireless.defaultrouter"))
                    result.Gateway = (string)response.BodyLines["root.general.network.wireless.defaultrouter"];
                else brokenParams = brokenParams.Length == 0 ? "Gateway" : brokenParams + ",Gateway";


                if (response.BodyLines.ContainsKey("root.general.network.wireless.dnsserver1"))
                    result.DNS = (string)response.BodyLines["root.general.network.wireless.dnsserver1"];
                else brokenParams = brokenParams.Length == 0 ? "DNS" : brokenParams + ",DNS";

                if (response.BodyLines.ContainsKey("root.general.network.wireless.dnsserver2"))
                    result.DNS2 = (string)response.BodyLines["root.general.network.wireless.dnsserver2"];
                else brokenParams = brokenParams.Length == 0 ? "DNS2" : brokenParams + ",DNS2";

                // The MAC arrives colon-separated; stripping the colons leaves a plain hex string
                // for HexRepresentation2Byte.
                if (response.BodyLines.ContainsKey("root.general.network.wireless.macaddress"))
                    result.MAC = ToolsClass.HexRepresentation2Byte(((string)response.BodyLines["root.general.network.wireless.macaddress"]).Replace(":", ""));
                else // if has not wifi, try ARP
                {
                    // With ARP lookup disabled, or when it throws, MAC is left at its default and
                    // reported as missing, so the method as a whole throws.
                    if (EnableGetMacByARP)
                    {
                        try
                        {
                            // Queries ARP for result.IP, which is the wireless address if that key
                            // was present, otherwise the connection address.
                            result.MAC = ToolsClass.GetMacByARP(result.IP);
                        }
                        catch (Exception)
                        {
                            brokenParams = brokenParams.Length == 0 ? "MAC" : brokenParams + ",MAC";
                        }
                    }
                    else brokenParams = brokenParams.Length == 0 ? "MAC" : brokenParams + ",MAC";
                }

                if (response.BodyLines.ContainsKey("root.general.network.wireless.activesettingindex"))
                {
                    // "none" leaves SelectedAdapter at its default and is not treated as missing.
                    // Any other non-numeric value makes Convert.ToInt32 throw, which the general
                    // catch wraps as a WifiParams failure.
                    if ((string)response.BodyLines["root.general.network.wireless.activesettingindex"] != "none")
                        result.SelectedAdapter = Convert.ToInt32((string)response.BodyLines["root.general.network.wireless.activesettingindex"]);
                }
                else brokenParams = brokenParams.Length == 0 ? "SelectedAdapter" : brokenParams + ",SelectedAdapter";

                if (response.BodyLines.ContainsKey("root.general.network.wireless.w0.ssid"))
                    result.SSID = (string)response.BodyLines["root.general.network.wireless.w0.ssid"];
                else brokenParams = brokenParams.Length == 0 ? "SSID" : brokenParams + ",SSID";

                if (response.BodyLines.ContainsKey("root.general.network.wireless.w0.nettype"))
                {
                    if ((string)response.BodyLines["root.general.network.wireless.w0.nettype"] == "Managed")
                        result.ManagedType = true;
                    else result.ManagedType = false;
                }
                else brokenParams = brokenParams.Length == 0 ? "ManagedType" : brokenParams + ",ManagedType";

                if (response.BodyLines.ContainsKey("root.general.network.wireless.w0.authentication"))
                    result.AuthType = (string)response.BodyLines["root.general.network.wireless.w0.authentication"];
                else brokenParams = brokenParams.Length == 0 ? "Authentication" : brokenParams + ",Authentication";

                if (response.BodyLines.ContainsKey("root.general.network.wireless.w0.wpadataencrypt"))
                    result.WpaEncr = (string)response.BodyLines["root.general.network.wireless.w0.wpadataencrypt"];
                else brokenParams = brokenParams.Length == 0 ? "WpaEncrypt" : brokenParams + ",WpaEncrypt";

                if (response.BodyLines.ContainsKey("root.general.network.wireless.w0.wpagenmethod"))
                    result.WpaMethod = (string)response.BodyLines["root.general.network.wireless.w0.wpagenmethod"];
                else brokenParams = brokenParams.Length == 0 ? "WpaGenMethod" : brokenParams + ",WpaGenMethod";

                if (response.BodyLines.ContainsKey("root.general.network.wireless.w0.wpaphrase"))
                    result.WpaPhrase = (string)response.BodyLines["root.general.network.wireless.w0.wpaphrase"];
                else brokenParams = brokenParams.Length == 0 ? "WpaPhrase" : brokenParams + ",WpaPhrase";

                if (response.BodyLines.ContainsKey("root.general.network.wireless.w0.wpakey"))
                    result.WpaKey = (string)response.BodyLines["root.general.network.wireless.w0.wpakey"];
                else brokenParams = brokenParams.Length == 0 ? "WpaKey" : brokenParams + ",WpaKey";

                if (response.BodyLines.ContainsKey("root.general.network.wireless.w0.wepdataencrypt"))
                {
                    // Both "SharedKey" and "WEP" count as WEP enabled; these are the two spellings
                    // SetWifiConfig writes, depending on cameraSubtype.
                    if ((string)response.BodyLines["root.general.network.wireless.w0.wepdataencrypt"] == "SharedKey" || (string)response.BodyLines["root.general.network.wireless.w0.wepdataencrypt"] == "WEP")
                        result.WepEncr = true;
                    else result.WepEncr = false;
                }
                else brokenParams = brokenParams.Length == 0 ? "WepMode" : brokenParams + ",WepMode";

                // Only "128bit" sets WepLong; "64bit" or any other value clears it.
                if (response.BodyLines.ContainsKey("root.general.network.wireless.w0.wepkeylength"))
                {
                    if ((string)response.BodyLines["root.general.network.wireless.w0.wepkeylength"] == "128bit")
                        result.WepLong = true;
                    else result.WepLong = false;
                }
                else brokenParams = brokenParams.Length == 0 ? "WepLong" : brokenParams + ",WepLong";

                if (response.BodyLines.ContainsKey("root.general.network.wireless.w0.wepgenmethod"))
                {
                    if ((string)response.BodyLines["root.general.network.wireless.w0.wepgenmethod"] == "Hex")
                        result.WepHexMode = true;
                    else result.WepHexMode = false;
                }
                else brokenParams = brokenParams.Length == 0 ? "WepHex" : brokenParams + ",WepHex";

                // A non-numeric active key index throws here, and the whole read then fails as a
                // WifiParams error.
                if (response.BodyLines.ContainsKey("root.general.network.wireless.w0.wepactivekey"))
                    result.WepActiveKey = Convert.ToInt32((string)response.BodyLines["root.general.network.wireless.w0.wepactivekey"]);
                else brokenParams = brokenParams.Length == 0 ? "WepActiveKey" : brokenParams + ",WepActiveKey";

                if (response.BodyLines.ContainsKey("root.general.network.wireless.w0.weppassphrase"))
                    result.WepPass = (string)response.BodyLines["root.general.network.wireless.w0.weppassphrase"];
                else brokenParams = brokenParams.Length == 0 ? "WepPass" : brokenParams + ",WepPass";

                if (response.BodyLines.ContainsKey("root.general.network.wireless.w0.wepkey0"))
                    result.WepKey0 = (string)response.BodyLines["root.general.network.wireless.w0.wepkey0"];
                else brokenParams = brokenParams.Length == 0 ? "WepKey0" : brokenParams + ",WepKey0";

                if (response.BodyLines.ContainsKey("root.general.network.wireless.w0.wepkey1"))
                    result.WepKey1 = (string)response.BodyLines["root.general.network.wireless.w0.wepkey1"];
                else brokenParams = brokenParams.Length == 0 ? "WepKey1" : brokenParams + ",WepKey1";

                if (response.BodyLines.ContainsKey("root.general.network.wireless.w0.wepkey2"))
                    result.WepKey2 = (string)response.BodyLines["root.general.network.wireless.w0.wepkey2"];
                else brokenParams = brokenParams.Length == 0 ? "WepKey2" : brokenParams + ",WepKey2";

                if (response.BodyLines.ContainsKey("root.general.network.wireless.w0.wepkey3"))
                    result.WepKey3 = (string)response.BodyLines["root.general.network.wireless.w0.wepkey3"];
                else brokenParams = brokenParams.Length == 0 ? "WepKey3" : brokenParams + ",WepKey3";
            }
            catch (ThreadAbortException)
            { }
            catch (Exception exc)
            {
                // Any parse or transport error is wrapped as a WifiParams failure. Missing keys
                // alone do not reach here; they are reported after the finally.
                throw new CameraParamsReceptionException(_conString, "WifiParams", exc, "");
            }
            finally
            {
				// Aborts the request on every path once the response has been read, so the
				// connection is never left open.
				if (web != null)
					web.Abort();
            }
            // The cache is updated only when every expected key was present; otherwise the labels
            // collected above are thrown together.
            if(brokenParams.Length > 0)
                throw new CameraParamsReceptionException(_conString, brokenParams, "");
            // SetWifiConfig compares against this cache to decide which fields to send. Clearing
            // invalidateWifi marks it as current again.
            cachedWifi = result;
            invalidateWifi = false;
            // Returns a clone instead of the cached instance, so callers edit a separate object
            // from the one SetWifiConfig compares against.
            return (WifiOptions)result.Clone();
        }

        /// <summary>
        /// Sends a single update request containing only the values that differ from cachedWifi.
        /// With fullSetting false, only IP, subnet, gateway and the first DNS server are
        /// considered. Needs a prior successful GetWifiConfig, because every comparison reads
        /// cachedWifi.
        /// </summary>
        public HHERR_CODE SetWifiConfig(WifiOptions options, bool fullSetting)
        {
            // The permission check sits outside the try, so a low security level reaches the
            // caller as an exception rather than as HHERR_FAILURE.
            if ((long)securityLevel < 2047)
                throw new PermissionRestrictionException(_conString, securityLevel);
            // GetNetworkConfig runs before the update when no connection method is set yet;
            // ConnMethod is tested again after the request to decide whether local network
            // settings are refreshed.
            if(ConnMethod == ConnectionMethods.cmNone)
                GetNetworkConfig();

            HHERR_CODE result = HHERR_CODE.HHERR_SUCCESS;

            HttpWebRequest web = null;
            // Uses conString.Host here, unlike the getters, which build the address from ip and
            // port.
            string setCommand = "http://" + conString.Host + "/cgi-bin/admin/param?action=update";
            try
            {
                // Set before the request is sent, so it stays true even if nothing changes or the
                // request fails.
                NeedReboot = true;
                if (fullSetting)
                {
                    // Address fields are sent only when IsIPValid accepts them and they differ
                    // from the cache; an invalid entry is skipped silently instead of causing an
                    // error.
                    if (IsIPValid(options.IP) && cachedWifi.IP != options.IP)
                        setCommand += "&General.Network.Wireless.IPAddress=" + options.IP;
                    if (IsIPValid(options.Subnet) && cachedWifi.Subnet != options.Subnet)
                        setCommand += "&General.Network.Wireless.SubnetMask=" + options.Subnet;
                    if (IsIPValid(options.Gateway) && cachedWifi.Gateway != options.Gateway)
                        setCommand += "&General.Network.Wireless.DefaultRouter=" + options.Gateway;
                    // DNS entries that are empty or exactly "..." are never sent, on top of the
                    // usual difference check.
                    if (options.DNS != "" && options.DNS != "..." && cachedWifi.DNS != options.DNS)
                        setCommand += "&General.Network.Wireless.DNSServer1=" + options.DNS;
                    if (options.DNS2 != "" && options.DNS2 != "..." && cachedWifi.DNS2 != options.DNS2)
                        setCommand += "&General.Network.Wireless.DNSServer2=" + options.DNS2;
                    // Every comparison runs inside the try, so an exception here, for example from
                    // an unset cache, is published and returns HHERR_FAILURE.
                    if (cachedWifi.SelectedAdapter != options.SelectedAdapter)
                        setCommand += "&General.Network.Wireless.ActiveSettingIndex=" + options.SelectedAdapter.ToString();

                    if (cachedWifi.WifiOn != options.WifiOn)
                        setCommand += "&General.Network.Wireless.Enabled=" + (options.WifiOn ? "yes" : "no");
                    if (cachedWifi.DHCPOn != options.DHCPOn)
                        setCommand += "&General.Network.Wireless.BootProto=" + (options.DHCPOn ? "dhcp" : "none");
                    if (cachedWifi.DNSAuto != options.DNSAuto)
                        setCommand += "&General.Network.Wireless.DNSAuto=" + (options.DNSAuto ? "on" : "off");

                    // Free-text values such as the SSID go through EncodeQueryValue; the fixed
                    // keywords and addresses are added as they are.
                    if (cachedWifi.SSID != options.SSID)
                        setCommand += "&General.Network.Wireless.W0.SSID=" + EncodeQueryValue(options.SSID);
                    if (cachedWifi.ManagedType != options.ManagedType)
                        setCommand += "&General.Network.Wireless.W0.NetType=" + (options.ManagedType ? "Managed" : "Adhoc");
                    if (cachedWifi.AuthType != options.AuthType)
                        setCommand += "&General.Network.Wireless.W0.Authentication=" + options.AuthType;

                    if (cachedWifi.WpaEncr != options.WpaEncr)
                        setCommand += "&General.Network.Wireless.W0.WpaDataEncrypt=" + options.WpaEncr;
                    if (cachedWifi.WpaMethod != options.WpaMethod)
                        setCommand += "&General.Network.Wireless.W0.WpaGenMethod=" + options.WpaMethod;
                    if (cachedWifi.WpaPhrase != options.WpaPhrase)
                        setCommand += "&General.Network.Wireless.W0.WpaPhrase=" + EncodeQueryValue(options.WpaPhrase);
                    if (cachedWifi.WpaKey != options.WpaKey)
                        setCommand += "&General.Network.Wireless.W0.WpaKey=" + EncodeQueryValue(options.WpaKey);

                    if (cachedWifi.WepEncr != options.WepEncr)
                        setCommand += "&General.Network.Wireless.W0.WepDataEncrypt=" + (cameraSubtype == CameraSubtype.Megapixel ? (options.WepEncr ? "SharedKey" : "NoSecurity") : (options.WepEncr ? "WEP" : "NoSecurity"));
                    if (cachedWifi.WepLong != options.WepLong)
                        setCommand += "&General.Network.Wireless.W0.WepKeyLength=" + (options.WepLong ? "128bit" : "64bit");
                    if (cachedWifi.WepHexMode != options.WepHexMode)
                        setCommand += "&General.Network.Wireless.W0.WepGenMethod=" + (options.WepHexMode ? "Hex" : "Ascii");

                    if (cachedWifi.WepActiveKey != options.WepActiveKey)
                        setCommand += "&General.Network.Wireless.W0.WepActiveKey=" + options.WepActiveKey.ToString();
                    if (cachedWifi.WepPass != options.WepPass)
                        setCommand += "&General.Network.Wireless.W0.WepPassphrase=" + EncodeQueryValue(options.WepPass);
                    if (cachedWifi.WepKey0 != options.WepKey0)
                        setCommand += "&General.Network.Wireless.W0.WepKey0=" + EncodeQueryValue(options.WepKey0);
                    if (cachedWifi.WepKey1 != options.WepKey1)
                        setCommand += "&General.Network.Wireless.W0.WepKey1=" + EncodeQueryValue(options.WepKey1);
                    if (cachedWifi.WepKey2 != options.WepKey2)
                        setCommand += "&General.Network.Wireless.W0.WepKey2=" + EncodeQueryValue(options.WepKey2);
                    if (cachedWifi.WepKey3 != options.WepKey3)
                        setCommand += "&General.Network.Wireless.W0.WepKey3=" + EncodeQueryValue(options.WepKey3);
                }
                else
                {
                    if (IsIPValid(options.IP) && cachedWifi.IP != options.IP)
                        setCommand += "&General.Network.Wireless.IPAddress=" + options.IP;
                    if (IsIPValid(options.Subnet) && cachedWifi.Subnet != options.Subnet)
                        setCommand += "&General.Network.Wireless.SubnetMask=" + options.Subnet;
                    if (IsIPValid(options.Gateway) && cachedWifi.Gateway != options.Gateway)
                        setCommand += "&General.Network.Wireless.DefaultRouter=" + options.Gateway;
                    if (options.DNS != "" && options.DNS != "..." && cachedWifi.DNS != options.DNS)
                        setCommand += "&General.Network.Wireless.DNSServer1=" + options.DNS;
                }

                // SSID, passphrase and key values are URL-encoded. If nothing differs, the request
                // carries only action=update.
                web = HttpSource.GetWebRequest(setCommand, conString, true, true);
                CameraResponse response = new CameraResponse(web);

                // For cmSocketInformational connections, the new addresses are copied into the
                // local connection and NetworkSettings, so later requests go to the new IP. The
                // same IsIPValid and DNS filters are applied, but without the difference check.
                if (ConnMethod == ConnectionMethods.cmSocketInformational)
                {
                    if (IsIPValid(options.IP))
                    {
                        conString.ip = options.IP;
                        NetworkSettings.conString.ip = conString.ip;
                    }
                    if (IsIPValid(options.Subnet))
                        NetworkSettings.Mask = options.Subnet;
                    if (IsIPValid(options.Gateway))
                        NetworkSettings.Gateway = options.Gateway;
                    if (options.DNS != "" && options.DNS != "...")
                        NetworkSettings.DNS = options.DNS;
                    // Marks the local network settings as filled after they have been overwritten
                    // from options.
                    NetworkSettings.networkFilled = true;
                }
                // Marks cachedWifi as stale. The cache itself is not updated with the values that
                // were sent.
                invalidateWifi = true;
            }
            catch (ThreadAbortException)
            { }
            catch (Exception exc)
            {
                // Failures are published and reported by return code rather than thrown;
                // ThreadAbortException is caught separately above.
                ExceptionManager.Publish(new CameraParamsSetException(conString, "WifiParams", exc));

                result = HHERR_CODE.HHERR_FAILURE;
            }
            finally
            {
				if (web != null)
				web.Abort();
            }
            return result;
        }
        #endregion

        #region UPNP settings
        /// <summary>
        /// Lists the General.Network.UPnP group into a new UpnpOptions. Unlike the wireless read,
        /// this result is not cached. Missing keys are collected and thrown together in the same
        /// way.
        /// </summary>
        UpnpOptions GetUpnpConfig()
        {
            UpnpOptions result = new UpnpOptions();

            HttpWebRequest web = null;
            string brokenParams = "";
            try
            {
                web = HttpSource.GetWebRequest("http://" + conString.ip + ((conString.port > 0 && conString.port != 80) ? ":" + conString.port.ToString() : "") + "/cgi-bin/admin/param?action=list&group=General.Network.UPnP", conString, true, true);
                CameraResponse response = new CameraResponse(web);
                if (response.BodyLines.ContainsKey("root.general.network.upnp.enabled"))
                {
                    // Records the spelling as well as the value, so SetUpnpConfig can write back
                    // "yes/no" or "on/off" to match the camera. Any other string sets neither
                    // field and is not reported as missing.
                    switch((string)response.BodyLines["root.general.network.upnp.enabled"])
                    {
                        case "yes":
                            result.UpnpOpn = true;
                            result.UpnpOnFormat = BoolFormat.YesNo;
                            break;
                        case "no":
                            result.UpnpOpn = false;
                            result.UpnpOnFormat = BoolFormat.YesNo;
                            break;
                        case "on":
                            result.UpnpOpn = true;
                            result.UpnpOnFormat = BoolFormat.OnOff;
                            break;
                        case "off":
                            result.UpnpOpn = false;
                            result.UpnpOnFormat = BoolFormat.OnOff;
                            break;
                    }
                }
                else brokenParams = "Enabled";

                // The NAT traversal flag accepts only "yes" as true, with no on/off variant.
                if (response.BodyLines.ContainsKey("root.general.network.upnp.nattraversal.enabled"))
                {
                    if ((string)response.BodyLines["root.general.network.upnp.nattraversal.enabled"] == "yes")
                        result.UpnpNatOpn = true;
                    else result.UpnpNatOpn = false;
                }
                else brokenParams = brokenParams.Length == 0 ? "NATTraversal" : brokenParams + ",NATTraversal";

                // Convert.ToUInt16 throws on non-numeric text or values above 65535, and the whole
                // read then fails as UPNPParams.
                if (response.BodyLines.ContainsKey("root.general.network.upnp.nattraversal.httpport"))
                    result.UpnpHTTP = Convert.ToUInt16((string)response.BodyLines["root.general.network.upnp.nattraversal.httpport"]);
                else brokenParams = brokenParams.Length == 0 ? "HTTPPort" : brokenParams + ",HTTPPort";


                // Two key names are tried for each port, because SetUpnpConfig writes
                // HTTPSPort/RTSPPort on Megapixel cameras and HTTPViewerPortSSL/HTTPViewerPort3 on
                // others. A port counts as missing only when both names are absent.
                if (response.BodyLines.ContainsKey("root.general.network.upnp.nattraversal.httpsport"))
                    result.UpnpHTTPS = Convert.ToUInt16((string)response.BodyLines["root.general.network.upnp.nattraversal.httpsport"]);
                else if (response.BodyLines.ContainsKey("root.general.network.upnp.nattraversal.httpviewerportssl"))
                    result.UpnpHTTPS = Convert.ToUInt16((string)response.BodyLines["root.general.network.upnp.nattraversal.httpviewerportssl"]);
                else brokenParams = brokenParams.Length == 0 ? "HTTPSPort" : brokenParams + ",HTTPSPort";

                if (response.BodyLines.ContainsKey("root.general.network.upnp.nattraversal.rtspport"))
                    result.UpnpRTSP = Convert.ToUInt16((string)response.BodyLines["root.general.network.upnp.nattraversal.rtspport"]);
                else if (response.BodyLines.ContainsKey("root.general.network.upnp.nattraversal.httpviewerport3"))
                    result.UpnpRTSP = Convert.ToUInt16((string)response.BodyLines["root.general.network.upnp.nattraversal.httpviewerport3"]);
                else brokenParams = brokenParams.Length == 0 ? "RTSPPort" : brokenParams + ",RTSPPort";

            }
            catch (ThreadAbortException)
            { }
            catch (Exception exc)
            {
                // Wraps parse and transport errors as a UPNPParams reception failure; missing keys
                // are reported after the finally instead.
                throw new CameraParamsReceptionException(_conString, "UPNPParams", exc, "");
            }
            finally
            {
				// Aborts the request on every path once the response has been read.
				if (web != null)
					web.Abort();
            }
            if(brokenParams.Length > 0)
                throw new CameraParamsReceptionException(_conString, brokenParams, "");

            return result;
        }

        /// <summary>
        /// Writes all five UPnP values in one update request, with no comparison against earlier
        /// values.
        /// </summary>
        public HHERR_CODE SetUpnpConfig(UpnpOptions options)
        {
            // Uses the same level-2047 gate as SetWifiConfig, thrown outside the try.
            if ((long)securityLevel < 2047)
                throw new PermissionRestrictionException(_conString, securityLevel);
            HHERR_CODE result = HHERR_CODE.HHERR_SUCCESS;

            HttpWebRequest web = null;
            try
            {
                // For example, with format OnOff, UPnP on, NAT on, HTTP 80 and HTTPS 443 on a
                // Megapixel camera, the query contains
                // Enabled=on&...NATTraversal.Enabled=yes&...HTTPPort=80&...HTTPSPort=443. A
                // non-Megapixel camera gets the ViewerPort key names instead.
                web = HttpSource.GetWebRequest("http://" + conString.ip + ((conString.port > 0 && conString.port != 80) ? ":" + conString.port.ToString() : "") + 
                    "/cgi-bin/admin/param?action=update&General.Network.UPnP.Enabled=" + (options.UpnpOnFormat == BoolFormat.YesNo ? (options.UpnpOpn ? "yes" : "no") : (options.UpnpOpn ? "on" : "off")) +
                    "&General.Network.UPnP.NATTraversal.Enabled=" + (options.UpnpNatOpn ? "yes" : "no") +
                    "&General.Network.UPnP.NATTraversal.HTTPPort=" + options.UpnpHTTP.ToString() +
                    (cameraSubtype == CameraSubtype.Megapixel ? 
                        ("&General.Network.UPnP.NATTraversal.HTTPSPort=" + options.UpnpHTTPS.ToString()) : 
                        ("&General.Network.UPnP.NATTraversal.HTTPViewerPortSSL=" + options.UpnpHTTPS.ToString())) + 
                    (cameraSubtype == CameraSubtype.Megapixel ?
                        ("&General.Network.UPnP.NATTraversal.RTSPPort=" + options.UpnpRTSP.ToString()) :
                        ("&General.Network.UPnP.NATTraversal.HTTPViewerPort3=" + options.UpnpRTSP.ToString())),
                    conString, true, true);
                // The parsed response is not examined; only an exception while sending or parsing
                // sets the result to HHERR_FAILURE.
                CameraResponse response = new CameraResponse(web);
            }
            catch (ThreadAbortException)
            { }
            catch (Exception exc)
            {
                // The error is published instead of thrown, and the caller sees only the failure
                // code.
                ExceptionManager.Publish(new CameraParamsSetException(conString, "UPNPParams", exc));
                result = HHERR_CODE.HHERR_FAILURE;
            }
            finally
            {
				// Aborts the request on every path once it has completed, as the getters do.
				if (web != null)
				web.Abort();
            }
            return result;
        }
        #endregion
        #endregion
    }
}
