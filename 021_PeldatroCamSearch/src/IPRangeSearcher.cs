/*
 * Scans a list of IP addresses for cameras using two thread-pool workers joined by a queue and a
 * counting semaphore. ProcessPing pings each address, queues every one that replies and releases
 * the semaphore once per queued item. ProcessConnect waits on the semaphore, takes each address
 * and identifies it with CreateDevice, raising CamFound for every device it recognises. Every
 * address is eventually reported through AnotherIPAddressProcessed, whether or not it answered.
 * Once pinging ends, isPingEnded is set and one extra release wakes the consumer on an empty queue
 * so it can exit. CreateDevice and CreateDeviceAccelerated identify a device by type-specific HTTP
 * probes, run in sequence or in parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.NetworkInformation;

using VideoSource;
using Peldatro.NVR;
using Peldatro.Camera;

namespace Peldatro.CamSearch
{
  public class IPRangeSearcher : DeviceSearcher
  {
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(IPRangeSearcher));

    /// <summary>
    /// Raised exactly once per address when work on it ends: after a failed ping, after a ping
    /// exception, or after a connect attempt.
    /// </summary>
    public delegate void AnotherIPAddressProcessedDelegate(object sender, IPAddress address);

    #region Fields (8)

    /// <summary>
    /// The addresses to scan and the credentials used for every connection string that
    /// ProcessConnect builds; all are set once by the constructor.
    /// </summary>
    private List<IPAddress> devicesIPs = null;
    private string deviceLogin = "";
    private string devicePassword = "";

    public event CamFoundDelegate CamFound;

    public event AnotherIPAddressProcessedDelegate AnotherIPAddressProcessed;

    /// <summary>
    /// Addresses that answered a ping. It is locked on itself because the producer and the consumer
    /// run on different pool threads.
    /// </summary>
    private Queue<IPAddress> addressQueue = new Queue<IPAddress>();
    /// <summary>
    /// Starts at zero, so its count is the number of queued addresses plus one final release at the
    /// end of pinging. Dispose sets it to null under syncObject, which is why both workers check it
    /// under that same lock.
    /// </summary>
    private SemaphoreSlim addressQueueSemaphore = new SemaphoreSlim(0);

    /// <summary>
    /// Written by the ping worker and read by the connect worker to tell the final wake-up apart
    /// from a real queued address.
    /// </summary>
    private bool isPingEnded = false;

    #endregion Fields

    #region Constructors (1)

    public IPRangeSearcher(
      DeviceFoundDelegate deviceFindCallback,
      DeviceSearchCompleteDelegate deviceSearchCompleteCallback,
      List<IPAddress> ips,
      string login,
      string password)
      : base(deviceFindCallback, deviceSearchCompleteCallback, null, true)
    {
      devicesIPs = ips;
      deviceLogin = login;
      devicePassword = password;
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Starts the producer and consumer on the thread pool and returns at once; the end of the
    /// search is reported later through CompletedDeviceSearch.
    /// </summary>
    public override void Search(uint searchTimeOut)
    {
      ThreadPool.QueueUserWorkItem(x => this.ProcessPing());
      ThreadPool.QueueUserWorkItem(x => this.ProcessConnect());
    }

    /// <summary>
    /// Tries every CamType except unknown in parallel, one task per type. The first task that fully
    /// identifies its device stores it and cancels the others. The result is null when no type
    /// succeeds or when the caller cancels first.
    /// </summary>
    public static Peldatro.Camera.IAMCamera CreateDeviceAccelerated(
      VideoSource.ConString conString,
      CancellationToken cancellationToken = new CancellationToken())
    {
      IAMCamera deviceResult = null;
      object deviceLock = new object();

      List<CamType> allowableDeviceTypes = new List<CamType>();
      foreach (var deviceType in Enum.GetValues(typeof(CamType)))
      {
        if ((CamType)deviceType != CamType.unknown)
          allowableDeviceTypes.Add((CamType)deviceType);
      }

      CancellationTokenSource taskTokenSource = new CancellationTokenSource();
      // Links the caller's token to the internal source, so an outside cancel stops every task;
      // the winning task also uses this source to stop its siblings.
      cancellationToken.Register(() => taskTokenSource.Cancel());

      System.Threading.Tasks.Task[] tasks = new System.Threading.Tasks.Task[allowableDeviceTypes.Count];
      for (int i = 0; i < allowableDeviceTypes.Count; i++)
      {
        // Once the caller has cancelled, no further tasks are started.
        if (cancellationToken.IsCancellationRequested)
          break;

        // The type is passed as the task's state argument, so each task reads its own value and
        // not the shared loop variable.
        tasks[i] = System.Threading.Tasks.Task.Factory.StartNew(
          (obj) =>
          {
            if (taskTokenSource.IsCancellationRequested)
              return;

            IAMCamera device = null;
            CamType deviceType = (CamType)obj;

            try
            {
              // A cheap HTTP check rejects a type whose signature does not match before any camera
              // object is built.
              if (!CheckSpecificRequestSeriesByDeviceType(deviceType, conString))
                return;

              string nvrModel = string.Empty;
              // NVR creation needs a model string; an empty model means the host is not treated as
              // an NVR.
              if (deviceType == CamType.NVR)
              {
                nvrModel = NVRProvider.GetDeviceModel(conString);
                if (string.IsNullOrEmpty(nvrModel) || taskTokenSource.IsCancellationRequested)
                  return;
              }

              device = Peldatro.CamManager.CamManager.CreateCam(deviceType, conString, nvrModel);
              if (device == null || taskTokenSource.IsCancellationRequested)
                return;

              device.Connect();

              taskTokenSource.Token.ThrowIfCancellationRequested();

              // When the MAC is missing or formats as all zeros, FillCamInfo is called to read the
              // device details.
              if (device.MacAddress == null || VideoSource.ToolsClass.MacAddressToString(device.MacAddress, "") == "000000000000")
                device.FillCamInfo();

              // A device with no channels, no model or still no MAC counts as unidentified.
              // Throwing sends it to the catch block, which disposes it.
              if (
                device.ChannelNum == 0 || 
                device.IsCamModelEmpty ||
                device.MacAddress == null || VideoSource.ToolsClass.MacAddressToString(device.MacAddress, "") == "000000000000")
                throw new ArgumentException();

              taskTokenSource.Token.ThrowIfCancellationRequested();

              if (device.NetworkSettings.WebPort == 0)
                device.GetNetworkConfig();

              taskTokenSource.Token.ThrowIfCancellationRequested();

              device.Disconnect();

              // The lock makes check-and-store atomic, so only the first finisher stores its
              // device and then cancels the rest. A second finisher throws on the cancelled token
              // and disposes its own device.
              lock (deviceLock)
              {
                taskTokenSource.Token.ThrowIfCancellationRequested();
                deviceResult = device;
                taskTokenSource.Cancel();
              }
            }
            catch
            {
              // Losing and failing tasks dispose their devices. The winner's device is returned
              // undisposed, so the caller owns it.
              try { if (device != null) device.Dispose(); }
              catch { }
            }
          },
          allowableDeviceTypes[i],
          taskTokenSource.Token);
      }

      // WaitAll throws as soon as the winner cancels the source. That exception is swallowed, so
      // deviceResult, already set under the lock, is returned.
      try { System.Threading.Tasks.Task.WaitAll(tasks, taskTokenSource.Token); }
      catch { }

      return deviceResult;
    }

    /// <summary>
    /// Returns true when the device's HTTP reply matches the signature expected for the given type.
    /// Types without a probe return true, so they go straight to creation, and any exception yields
    /// false.
    /// </summary>
    private static bool CheckSpecificRequestSeriesByDeviceType(CamType deviceType, VideoSource.ConString conString, int timeout = 20000)
    {
      bool result = false;

      HttpWebRequest webRequest = null;
      Peldatro.WebSourceView.CameraResponse webResponse = null;

      try
      {
        switch (deviceType)
        {
          case CamType.b3000h:
            {
              webRequest = GetWebRequest(
                string.Format(
                  "http://{0}/cgi-bin/admin/param?action=list&group=General.UserID", 
                  conString.Host),
                conString);
              webRequest.Timeout = timeout;
              webResponse = new Peldatro.WebSourceView.CameraResponse(webRequest, null, 0, true);

              if (webResponse.ResponseCode == HttpStatusCode.OK)
              {
                foreach (string responseString in webResponse.BodyLines.Keys)
                {
                  // Lines containing "<p>" are skipped as markup. A match must start with the
                  // prefix plus the lowercased login; for example, login "Admin" needs a line
                  // starting "root.general.userid.admin".
                  if (!responseString.Contains("<p>") && 
                    responseString.IndexOf(string.Format("root.general.userid.{0}", conString.login.ToLower())) == 0)
                  {
                    result = true;
                    break;
                  }
                }
              }
            }
            break;
          case CamType.BD_SERIES:
            {
              webRequest = GetWebRequest(
                string.Format(
                  "http://{0}/cgi-bin/admin/privacy.cgi",
                  conString.Host),
                conString);
              webRequest.Timeout = timeout;
              webResponse = new Peldatro.WebSourceView.CameraResponse(webRequest, null, 0, true);

              if (webResponse.ResponseCode == HttpStatusCode.OK)
              {
                foreach (string responseString in webResponse.BodyLines.Keys)
                {
                  // Here a match is a line beginning with the lowercased login followed by a
                  // colon.
                  if (!responseString.Contains("<p>") && 
                    responseString.IndexOf(conString.login.ToLower() + ":") == 0)
                  {
                    result = true;
                    break;
                  }
                }
              }
            }
            break;
          case CamType.b2100p:
            {
              webRequest = GetWebRequest(
                string.Format(
                  "http://{0}/cgi-bin/pwdgrp_cgi?action=get&user={1}&pwd={2}",
                  conString.Host,
                  conString.login,
                  conString.password),
                conString);
              webRequest.Timeout = timeout;
              webResponse = new Peldatro.WebSourceView.CameraResponse(webRequest, null, 0, true);
              
              if (webResponse.ResponseCode == HttpStatusCode.OK)
              {
                // Counts leading lines of the form name:password:level with a level below 5,
                // stopping at the header line or at the first line that does not fit. Exactly five
                // such lines pass: five lines such as "a:b:1" followed by the header give 5 and
                // true, while six give 6 and false.
                int credentialsCount = 0;
                foreach (string responseString in webResponse.BodyLines.Keys)
                {
                  if (responseString == "Username:password:level")
                    break;

                  string[] credentials = responseString.Split(':');
                  byte level = 0;
                  if (credentials.Length == 3 && byte.TryParse(credentials[2], out level) && level < 5)
                    credentialsCount++;
                  else
                    break;
                }

                if (credentialsCount == 5)
                  result = true;
              }
            }
            break;
          default:
            result = true;
            break;
        }
      }
      catch { }
      finally
      {
        // The request is aborted on every path, success included, and the response is passed along
        // with it.
        if (webRequest != null)
          Peldatro.WebSourceView.HttpWebRequestExtensions.Abort(webRequest, webResponse);
      }

      return result;
    }

    /// <summary>
    /// Probes the types in a fixed order (BD_SERIES, b3000h, NVR, b2100p) and falls back to NORMAL;
    /// the first match creates the camera. Each later step is skipped once disposeTokenSource is
    /// cancelled. An identified device is connected, its details are filled in, and it is
    /// disconnected before being returned, so the caller gets a disconnected device to dispose. The
    /// result is null when nothing is identified, when the thread is aborted, or when the connect
    /// stage fails.
    /// </summary>
    public static Peldatro.Camera.IAMCamera CreateDevice(
      VideoSource.ConString conString,
      CancellationTokenSource disposeTokenSource = null)
    {
      HttpWebRequest webRequest = null;
      IAMCamera device = null;

      try
      {
        try
        {
          webRequest = GetWebRequest(
            string.Format(
              "http://{0}/cgi-bin/admin/param.cgi?action=list&group=Brand.ProdShortName",
              conString.Host),
            conString);

          Peldatro.WebSourceView.CameraResponse webResponse = new Peldatro.WebSourceView.CameraResponse(webRequest, null, 0, true);
          if (webResponse.ResponseCode == HttpStatusCode.OK)
          {
            foreach (string responseString in webResponse.BodyLines.Keys)
            {
              // Unlike the pre-check, any line containing the key identifies the device, not only
              // a line that starts with it.
              if (!responseString.Contains("<p>") && responseString.Contains("root.brand.prodshortname"))
              {
                device = Peldatro.CamManager.CamManager.CreateCam(CamType.BD_SERIES, conString);
                break;
              }
            }
          }
        }
        catch (System.Threading.ThreadAbortException ex) { return null; }
        catch { }

        if (device == null)
        {
          // A null token source means the probe sequence cannot be cancelled.
          if (disposeTokenSource == null || !disposeTokenSource.IsCancellationRequested)
          {
            try
            {
              webRequest = GetWebRequest(
                string.Format(
                  "http://{0}/cgi-bin/admin/param?action=list&group=General.UserID",
                  conString.Host),
                conString);

              Peldatro.WebSourceView.CameraResponse webResponse = new Peldatro.WebSourceView.CameraResponse(webRequest, null, 0, true);
              if (webResponse.ResponseCode == HttpStatusCode.OK)
              {
                foreach (string responseString in webResponse.BodyLines.Keys)
                {
                  if (!responseString.Contains("<p>") &&
                    responseString.IndexOf(string.Format("root.general.userid.{0}", conString.login.ToLower())) == 0)
                  {
                    device = Peldatro.CamManager.CamManager.CreateCam(CamType.b3000h, conString);
                    break;
                  }
                }
              }
            }
            catch (System.Threading.ThreadAbortException ex) { return null; }
            catch { }
          }
        }

        if (device == null)
        {
          if (disposeTokenSource == null || !disposeTokenSource.IsCancellationRequested)
          {
            try
            {
              string nvrModel = NVRProvider.GetDeviceModel(conString);
              if (!string.IsNullOrEmpty(nvrModel))
                device = Peldatro.CamManager.CamManager.CreateCam(CamType.NVR, conString, nvrModel);
            }
            catch (System.Threading.ThreadAbortException ex) { return null; }
            catch { }
          }
        }

        if (device == null)
        {
          if (disposeTokenSource == null || !disposeTokenSource.IsCancellationRequested)
          {
            try
            {
              webRequest = GetWebRequest(
                string.Format(
                  "http://{0}/cgi-bin/pwdgrp_cgi?action=get&user={1}&pwd={2}",
                  conString.Host,
                  conString.login,
                  conString.password),
                conString);

              Peldatro.WebSourceView.CameraResponse webResponse = new Peldatro.WebSourceView.CameraResponse(webRequest, null, 0, true);
              if (webResponse.ResponseCode == HttpStatusCode.OK)
              {
                int credentialsCount = 0;
                foreach (string responseString in webResponse.BodyLines.Keys)
                {
                  if (responseString == "Username:password:level")
                    break;

                  string[] credentials = responseString.Split(':');
                  byte level = 0;
                  // Unlike the pre-check, a line that does not fit throws, and the catch below
                  // turns that into "not b2100p".
                  if (credentials.Length == 3 && byte.TryParse(credentials[2], out level) && level < 5)
                    credentialsCount++;
                  else
                    throw new Exception();
                }

                if (credentialsCount == 5)
                  device = Peldatro.CamManager.CamManager.CreateCam(CamType.b2100p, conString);
              }
            }
            catch (System.Threading.ThreadAbortException ex) { return null; }
            catch { }
          }
        }

        if (device == null)
        {
          if (disposeTokenSource == null || !disposeTokenSource.IsCancellationRequested)
          {
            // NORMAL is created without a probe, so any host that reaches this point gets a device
            // unless CreateCam throws. Whether it is kept then depends on Connect.
            try { device = Peldatro.CamManager.CamManager.CreateCam(CamType.NORMAL, conString); }
            catch (System.Threading.ThreadAbortException ex) { return null; }
            catch { }
          }
        }

        if (device != null)
        {
          try
          {
            device.Connect();

            if (device.MacAddress == null || VideoSource.ToolsClass.MacAddressToString(device.MacAddress, "") == "000000000000")
              device.FillCamInfo();

            if (device.NetworkSettings.WebPort == 0)
              device.GetNetworkConfig();

            if (log.IsInfoEnabled)
              log.Info(string.Format("Устройство по адресу {0} идентифицировано как камера {1}", conString.ip, device.CamModel));

            // The finally block runs Disconnect before the caller receives the device. If Connect
            // or the info calls throw, the outer catch disposes the device and null is returned.
            return device;
          }
          finally { device.Disconnect(); }
        }

        if (log.IsInfoEnabled)
          log.Info(string.Format("Устройство по адресу {0} не идентифицировано как камера Peldatro", conString.ip));
      }
      catch
      {
        // Aborts the last request built, in case an exception left it open.
        if (webRequest != null)
          webRequest.Abort();

        if (device != null)
        {
          try { device.Dispose(); }
          catch { }
        }
      }

      return null;
    }

    /// <summary>
    /// Builds an HTTP/1.1 GET with 10-second timeouts. It sends a Basic authorization header made
    /// from login:password in the system default encoding on the first request, instead of waiting
    /// for a challenge. A WebProxy with no address makes the request connect directly.
    /// </summary>
    private static HttpWebRequest GetWebRequest(string url, VideoSource.ConString conString)
    {
      HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
      webRequest.ProtocolVersion = HttpVersion.Version11;
      webRequest.Method = "GET";
      webRequest.Proxy = new WebProxy();
      webRequest.Timeout = webRequest.ReadWriteTimeout = 10000;
      webRequest.Headers.Add("Authorization: Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(conString.login + ":" + conString.password)));

      return webRequest;
    }

    protected override void CompletedDeviceSearch()
    {
      if (log.IsDebugEnabled)
        log.Debug(string.Format(Messages.Log_EndSearch, "IPRangeSearcher"));

      base.CompletedDeviceSearch();
    }

    /// <summary>
    /// The handler is copied to a local so that an unsubscribe between the null check and the call
    /// cannot cause a null reference. Subscriber exceptions are swallowed so they cannot end a
    /// worker loop.
    /// </summary>
    private void OnAnotherIPAddressProcessed(IPAddress address)
    {
      AnotherIPAddressProcessedDelegate handler = AnotherIPAddressProcessed;
      if (handler != null)
      {
        try { handler.Invoke(this, address); }
        catch { }
      }
    }

    /// <summary>
    /// Same pattern as above. The device passed in is disposed by ProcessConnect as soon as the
    /// handlers return, so handlers must copy what they need.
    /// </summary>
    private void OnDeviceFound(Peldatro.Camera.IAMCamera device)
    {
      CamFoundDelegate handler = this.CamFound;
      if (handler != null)
      {
        try { handler.Invoke(device); }
        catch { }
      }
    }

    /// <summary>
    /// Sends each ping with TTL 99, the don't-fragment flag, a 24-byte zero buffer and a 5-second
    /// timeout. It stops early when disposeTokenSource is null or cancelled, checking under
    /// syncObject because Dispose may change the shared state.
    /// </summary>
    private void ProcessPing()
    {
      Ping ping = new Ping();
      PingOptions options = new PingOptions(99, true);

      int processedDevicesCount = 0;
      try
      {
        foreach (IPAddress deviceIP in devicesIPs)
        {
          try
          {
            lock (syncObject)
            {
              if (disposeTokenSource == null || disposeTokenSource.IsCancellationRequested)
                break;
            }

            if (ping.Send(deviceIP, 5000, new byte[24], options).Status == IPStatus.Success)
            {
              // Counts replying addresses; ProcessConnect consumes exactly these.
              processedDevicesCount++;
              lock (addressQueue)
                addressQueue.Enqueue(deviceIP);
              // The release comes after the enqueue, so a woken consumer always finds the item
              // already queued.
              addressQueueSemaphore.Release();

              if (log.IsDebugEnabled)
                log.Debug(string.Format("С адреса {0} отклик получен", deviceIP));
            }
            else
            {
              OnAnotherIPAddressProcessed(deviceIP);

              if (log.IsDebugEnabled)
                log.Debug(string.Format("С адреса {0} отклика не получено", deviceIP));
            }
          }
          catch (ThreadAbortException ex)
          {
            break;
          }
          catch (Exception ex)
          {
            Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(ex);
            OnAnotherIPAddressProcessed(deviceIP);
          }
        }
      }
      finally
      {
        // The flag is set before the final release, so the consumer woken by that release sees it,
        // finds the queue empty, and exits.
        isPingEnded = true;
        lock (syncObject)
        {
          if (addressQueueSemaphore != null)
            addressQueueSemaphore.Release();
        }

        // When no host replied, the consumer never processes an address and will not signal
        // completion, so it is signalled here instead.
        if (processedDevicesCount == 0)
          CompletedDeviceSearch();

        if (ping != null)
        {
          try { ping.Dispose(); }
          catch { }
          finally { ping = null; }
        }
      }

    }

    /// <summary>
    /// Consumes the queued addresses until the search's token is cancelled, the semaphore is
    /// removed, or pinging has ended and the queue is drained.
    /// </summary>
    private void ProcessConnect()
    {
      int processedDevicesCount = 0;

      IPAddress address = null;
      ConString conString;
      Peldatro.Camera.IAMCamera device = null;
      try
      {
        while (disposeTokenSource != null && !disposeTokenSource.IsCancellationRequested)
        {
          try
          {
            address = null;

            lock (syncObject)
            {
              if (addressQueueSemaphore == null || disposeTokenSource == null)
                break;
            }

            // Blocks until an address is queued or the final release arrives. Cancelling the token
            // makes Wait throw OperationCanceledException, which ends the loop.
            addressQueueSemaphore.Wait(Timeout.Infinite, disposeTokenSource.Token);
            lock (addressQueue)
            {
              if (addressQueue.Count > 0)
                address = addressQueue.Dequeue();
            }

            // An empty queue after pinging has ended can only come from the final release.
            // Otherwise the loop simply waits again.
            if (address == null && isPingEnded)
              break;

            if (address != null)
            {
              processedDevicesCount++;

              // Every address is probed on port 80 with the credentials given to the constructor.
              conString = new ConString
              {
                ip = address.AsString(),
                port = 80,
                login = deviceLogin,
                password = devicePassword
              };
              // Passing the search's token lets CreateDevice skip its remaining probes once the
              // search is cancelled.
              device = CreateDevice(conString, disposeTokenSource);

              if (device != null)
                OnDeviceFound(device);
            }
          }
          catch (ThreadAbortException ex)
          {
            break;
          }
          catch (OperationCanceledException ex)
          {
            break;
          }
          catch (Exception ex)
          {
            Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(ex);
          }
          finally
          {
            // Runs whether identification succeeded, failed or threw, so each dequeued address is
            // reported exactly once and every found device is disposed after CamFound.
            if (address != null)
              OnAnotherIPAddressProcessed(address);

            if (device != null)
            {
              try { device.Dispose(); device = null; }
              catch { }
            }
          }
        }
      }
      finally
      {
        // Completion is signalled here only when at least one address was handled, matching the
        // zero case in ProcessPing.
        if (processedDevicesCount > 0)
          CompletedDeviceSearch();
      }
    }

    /// <summary>
    /// The semaphore is disposed and set to null under syncObject, so both workers, which check it
    /// under the same lock, see either a usable semaphore or null.
    /// </summary>
    public override void Dispose()
    {
      base.Dispose();
      if (addressQueueSemaphore != null)
      {
        lock (syncObject)
        {
          addressQueueSemaphore.Dispose();
          addressQueueSemaphore = null;
        }
      }
      addressQueue.Clear();
    }


    #endregion Methods
  }
}
