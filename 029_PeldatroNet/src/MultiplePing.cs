/*
 * Pings one address repeatedly through a single reused Ping until a reply succeeds or the overall
 * timeout runs out, and wraps every failure except thread aborts in MultiplePingSendException.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Peldatro.Net
{
  public class MultiplePing : IDisposable
  {
    private Ping ping;

    public MultiplePing()
    {
      ping = new Ping();
    }

    public PingReply Send(string hostAddress, int timeout, int pingTimeout = 0)
    {
      IPAddress address = null;
      try
      {
        address = IPAddress.Parse(hostAddress);
        return Send(address, timeout, pingTimeout);
      }
      catch (System.Threading.ThreadAbortException)
      {
        throw;
      }
      catch (MultiplePingSendException)
      {
        // Rethrown unchanged so an error already wrapped by the address overload isn't wrapped
        // again.
        throw;
      }
      catch(Exception ex)
      {
        throw new MultiplePingSendException(address, ex);
      }
    }

    public PingReply Send(IPAddress address, int timeout, int pingTimeout = 0)
    {
      try
      {
        DateTime startTime = DateTime.UtcNow;
        PingReply result = null;

        if (pingTimeout == 0)
        {
          // Timeouts over 2000 ms are split into attempts of at least 2000 ms. For example, 7000
          // gives count 3 and 2333 ms each, while 1500 stays 1500.
          pingTimeout = timeout;
          if (pingTimeout > 2000)
          {
            int count = timeout / 2000;
            pingTimeout = timeout / count;
          }
        }
        // The last reply is returned even if it was unsuccessful, and a negative timeout returns
        // null without pinging.
        while ((result == null || result.Status != IPStatus.Success) && (DateTime.UtcNow - startTime).TotalMilliseconds <= timeout)
        {
          result = ping.Send(address, pingTimeout);
        }

        return result;
      }
      catch (System.Threading.ThreadAbortException)
      {
        throw;
      }
      catch (Exception ex)
      {
        throw new MultiplePingSendException(address, ex);
      }
    }

    public void Dispose()
    {
      if (ping != null)
      {
        ping.Dispose();
        ping = null;
      }      
    }
  }
}
