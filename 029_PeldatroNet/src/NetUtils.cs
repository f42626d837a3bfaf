/*
 * Keeps a process-wide table of reserved port numbers and hands out runs of consecutive UDP ports
 * that are both unreserved and bindable. It also finds a network interface by address, compares
 * IPv4 prefixes and fetches the external IP. busyPortListFree is an AutoResetEvent that starts
 * signalled and acts as a lock with a timeout: each method that changes busyPorts waits on it,
 * does its work, then sets it again in finally. Reserved ports stay reserved until ReleasePort or
 * ReleasePorts removes them, and CapturePort reserves a known number directly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using log4net;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.Net
{
  public class NetUtils
  {
    private static readonly ILog log = LogManager.GetLogger(typeof(NetUtils));

    /// <summary>
    /// Counts ports that failed the bind test during searches; it is logged and reset at most once
    /// every five minutes.
    /// </summary>
    private static int errorGetUDPPortTryesCount = 0;
    private static DateTime lastUDPPortGetErrorsLogTime = DateTime.Now;
    
    /// <summary>
    /// Maps each reserved port to the local time it was reserved, ordered by port number.
    /// </summary>
    private static SortedDictionary<int, DateTime> busyPorts = new SortedDictionary<int, DateTime>();
    private static AutoResetEvent busyPortListFree = new AutoResetEvent(true);
    
    public static int BusyPortsCount
    {
      get { return busyPorts.Count; }
    }

    /// <summary>
    /// Returns the first IPv4-capable interface that lists the address among its unicast addresses,
    /// comparing text forms, or null when none matches.
    /// </summary>
    public static NetworkInterface GetNetworkIntreface(IPAddress address)
    {
      foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
      {
        if (networkInterface.Supports(NetworkInterfaceComponent.IPv4))
        {
          IPInterfaceProperties adapterProperties = networkInterface.GetIPProperties();
          foreach (UnicastIPAddressInformation uniIpAddrInfo in adapterProperties.UnicastAddresses)
          {
            if (uniIpAddrInfo.Address.ToString() == address.ToString())
            {
              return networkInterface;
            }
          }
        }
      }

      return null;
    }

    public static bool IsValidInterfaceIP(string ip, IPAddress[] subnets)
    {
      if(subnets == null || subnets.Length == 0)
      {
        return true;
      }

      if(string.IsNullOrEmpty(ip))
      {
        return false;
      }

      string ipSubNet = ip.Substring(0, ip.LastIndexOf("."));
      
      foreach (var item in subnets)
      {
        string subnetAddress = item.ToString();
        if (ipSubNet == subnetAddress.Substring(0, subnetAddress.LastIndexOf(".")))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Reserves and returns one port below stopPort; this is the same search as the other overload
    /// with count 1 and no alignment.
    /// </summary>
    public static int GetFreePorts(int startPort, int stopPort)
    {
        // If the lock isn't obtained within Constants.BusyPortListFreeTimeout, the call fails with
        // the current reservation count and no search is made.
        if(!busyPortListFree.WaitOne(Constants.BusyPortListFreeTimeout, false))
        {
          throw new GetFreePortTimeoutException(busyPorts.Count);
        }

        try
        {
          return GetNearbyFreePorts(startPort, stopPort, 1, 1);
        }
        catch(Exception ex)
        {
          // Any search failure, including NotFreePortException, reaches the caller wrapped in
          // GetFreePortException.
          throw new GetFreePortException(ex);
        }
        finally
        {
          busyPortListFree.Set();
        }
    }

    /// <summary>
    /// Returns the first of count consecutive ports, all of them now reserved. firstPortMultiple
    /// forces that first port to be a multiple of the given value.
    /// </summary>
    public static int GetFreePorts(int startPort, int stopPort, int count, int firstPortMultiple=1)
    {
      if(!busyPortListFree.WaitOne(Constants.BusyPortListFreeTimeout, false))
      {
        throw new GetFreePortTimeoutException(busyPorts.Count);
      }

      try
      {
        return GetNearbyFreePorts(startPort, stopPort, count, firstPortMultiple);
      }
      catch(Exception ex)
      {
        throw new GetFreePortException(ex);
      }
      finally
      {
        busyPortListFree.Set();
      }
    }

    /// <summary>
    /// Must run with busyPortListFree held. It scans upward from startPort, clamped to 0..65535,
    /// for count consecutive ports that are neither reserved nor failing a bind, then reserves them
    /// all and returns the first.
    /// </summary>
    private static int GetNearbyFreePorts(int startPort, int stopPort, int count, int firstPortMultiple=1)
    {
      int freePort = Math.Max(startPort, 0); 
      int stopPortNr = Math.Min(stopPort, 65535);
      firstPortMultiple = Math.Max(firstPortMultiple, 1);
      if(firstPortMultiple > 1)
      {
        // Rounds the start up to the alignment: start 10001 with multiple 4 gives ceil(2500.25)*4
        // = 10004.
        freePort = (int)Math.Ceiling((double)freePort/firstPortMultiple)*firstPortMultiple;
      }
      while(freePort < stopPortNr)
      {
        if(busyPorts.ContainsKey(freePort))
        {
          // A reserved start port moves on to the next aligned candidate with no bind test.
          freePort += firstPortMultiple; 
        }
        else
        {
          int portsCountPassed = 0;
          for(int i=freePort; i<freePort+ count; i++)
          {
            // A run reaching past stopPort ends the whole search, since every later candidate
            // would start higher still.
            if(i > stopPortNr)
            {
              throw new NotFreePortException();
            }
            
            if(IsUDPPortFree(i))
            {
              portsCountPassed++;
            }
            else
            {
              errorGetUDPPortTryesCount++;
              // Restarts after the failing port: with multiple 4, a failure at 10006 moves the
              // next try to 10008.
              freePort = i+1;
              if(firstPortMultiple > 1)
              {
                freePort = (int)Math.Ceiling((double)freePort/firstPortMultiple)*firstPortMultiple;
              }

              break;
            }
          }

          if(portsCountPassed == count)
          {
            // Only a fully passed run is reserved, each port stamped with the current time; a
            // partial run reserves nothing.
            for(int i=freePort; i<freePort+ count; i++)
            {
              busyPorts.Add(i, DateTime.Now);
            }

            break;
          }
        }
      }

      if (errorGetUDPPortTryesCount > 0)
      {
        if((DateTime.Now - lastUDPPortGetErrorsLogTime).TotalMinutes >= 5)
        {
          // Logs the accumulated failure count together with the port just past the run, then
          // resets both the counter and the timer.
          log.Debug(string.Format(Messages.Log_GetUdpPortErrorStatistic, errorGetUDPPortTryesCount, freePort + count));
          lastUDPPortGetErrorsLogTime = DateTime.Now;
          errorGetUDPPortTryesCount = 0;
        }
      }
      // When no run is found before stopPort, the loop ends and no port is reserved.
      if(freePort >= stopPortNr)
      {
        throw new NotFreePortException();
      }
      return freePort;
    }

    private static bool IsUDPPortFree(int port)
    {
      // A port counts as free only if it isn't reserved and a UdpClient can bind it; the test
      // socket is closed straight away.
      bool portIsFree = true;
      if(busyPorts.ContainsKey(port))
      {
        portIsFree = false;
      }
      else
      {
        UdpClient udp = null;
        try
        {
          udp = new UdpClient(port);
        }
        catch (System.Threading.ThreadAbortException)
        {
          throw;
        }
        catch
        {
          // Any bind error, such as the port already being in use, marks the port as busy.
          portIsFree = false;
        }
        finally
        {
          if (udp != null)
          {
            udp.Close();
          }
        }
      }
      
      return portIsFree;
    }

    /// <summary>
    /// Reserves a specific port and returns true. It returns false when the port is already
    /// reserved or the lock times out.
    /// </summary>
    public static bool CapturePort(int port)
    {
      // Unlocked pre-check; the same test is repeated under the lock because another thread may
      // reserve the port in between.
      if (busyPorts.ContainsKey(port))
      {
        return false;
      }
      else
      {
        if(!busyPortListFree.WaitOne(Constants.BusyPortListFreeTimeout, false))
        {
          return false;
        }
        try
        {
          if (busyPorts.ContainsKey(port))
          {
            return false;
          }
          busyPorts.Add(port, DateTime.Now);
          return true;
        }
        finally
        {
          busyPortListFree.Set();
        }
      }
    }

    /// <summary>
    /// Removes one reservation. A lock timeout is published through ExceptionManager instead of
    /// thrown, and the port stays reserved. Releasing a port that isn't reserved only writes a
    /// debug entry.
    /// </summary>
    public static void ReleasePort(int port)
    {
      if (busyPorts.ContainsKey(port))
      {
        if(busyPortListFree.WaitOne(Constants.BusyPortListFreeTimeout, false))
        {
          try
          {
            busyPorts.Remove(port);
          }
          finally
          {
            busyPortListFree.Set();
          }
        }
        else
        {
          ExceptionManager.Publish(new ReleasePortTimeoutException(busyPorts.Count));
        }
      }
      else
      {
        log.Debug(string.Format(Messages.Log_ReleaseNonBusyPort, port, busyPorts.Count));
      }
    }

    /// <summary>
    /// Removes several reservations under one lock acquisition. Zero and negative numbers are
    /// skipped, and ports that aren't reserved are ignored by Remove.
    /// </summary>
    public static void ReleasePorts(IEnumerable<int> ports)
    {
      if(busyPortListFree.WaitOne(Constants.BusyPortListFreeTimeout, false))
      {
        try
        {
          foreach (var port in ports)
          {
            if(port > 0)
            {
              busyPorts.Remove(port);
            }
          }
        }
        finally
        {
          busyPortListFree.Set();
        }
      }
      else
      {
        ExceptionManager.Publish(new ReleasePortTimeoutException(busyPorts.Count));
      }
    }

    /// <summary>
    /// Requests an external HTTP/1.1 endpoint and returns the response body as ASCII text, which is
    /// expected to be this machine's public address.
    /// </summary>
    public static string GetMyIP()
    {
      string html = "";
      HttpWebRequest request = null;
      try
      {
        request = (HttpWebRequest)HttpWebRequest.Create("http://www.trackip.net/ip");
        request.ProtocolVersion = HttpVersion.Version11;
        request.Method = "GET";
        // An empty WebProxy has no address, so the request goes straight to the server instead of
        // through the system proxy.
        request.Proxy = new WebProxy();

        using(HttpWebResponse response = (HttpWebResponse)request.GetResponse())
        {
          if (response.StatusCode == HttpStatusCode.OK)
          {
            using(Stream stream = response.GetResponseStream())
            {
              using (StreamReader sr = new StreamReader(stream, Encoding.ASCII))
              {
                html = sr.ReadToEnd();
              }              
            }
          }
          else
          {
            // Any status other than 200 is reported together with the body text.
            string responseContent = "";
            using(Stream stream = response.GetResponseStream())
            {
              using (StreamReader sr = new StreamReader(stream, Encoding.ASCII))
              {
                responseContent = sr.ReadToEnd();
              }
            }

            throw new InvalidStatusCodeRequestMyIPException(response.StatusCode, responseContent);
          }
        }

        return html;
      }
      catch(Exception ex)
      {
        // Aborts the request on any failure and wraps the error, including the status-code
        // exception above, in GetMyIPException.
        if(request != null)
        {
          request.Abort();
        }

        throw new GetMyIPException(ex);
      }
    }
  }
}
