/*
 * Wraps one camera object and passes its connection status changes, tour start/stop and alarm
 * signals on to the application-wide AppEvents bus and to subscribers of its own events. Both
 * constructors end by subscribing to the camera's status and tour events. Alarm handlers are
 * attached later, in the status handler, when the camera reports Conn and alarms are not disabled.
 * Each status change publishes a message event for that state and then notifies
 * ConnectionStateChanged subscribers. Dispose raises Disposing, disconnects and disposes the
 * camera, then drops it, so Status falls back to NoInit.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;
using Peldatro.ApplicationEnviroment;
using Peldatro.ApplicationLog;
using Peldatro.Camera;
namespace Peldatro.CamManager {
  public class CamConnection{
    #region Private fields
    private IAMCamera camera;
    #endregion
    #region Public properties
    /// <summary>
    /// Builds a new one-minute span on each read. Nothing in this class uses it; callers can pass
    /// it to Connect or ConnectWithVideoStream.
    /// </summary>
    public TimeSpan DefaultConnectionTimeOut { get { return new TimeSpan(0, 1, 0); } }
    public IAMCamera Camera { get { return camera; } }
    /// <summary>
    /// Reports NoInit whenever there is no camera, for example after Dispose or when a null camera
    /// was given.
    /// </summary>
    public ConStatus Status { get { return camera != null ? camera.status : ConStatus.NoInit; } }
    /// <summary>
    /// Read only when the camera reaches Conn. Changing it later does not detach alarm handlers
    /// that are already attached.
    /// </summary>
    public Boolean IsAlarmDisabled{get;set;}
    #endregion
    #region Events
    private ConnectionStateChangedHandler connectionStateChanged;
    /// <summary>
    /// Removing before adding keeps each handler in the list at most once, so subscribing twice
    /// still gives one call. Synchronized locks add and remove on this instance.
    /// </summary>
    public event ConnectionStateChangedHandler ConnectionStateChanged {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add {
        this.connectionStateChanged -= value;
        this.connectionStateChanged += value;
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove {
        this.connectionStateChanged -= value;
      }
    }


    private TourStartedHandler tourStarted;
    /// <summary>
    /// Same once-only subscription as ConnectionStateChanged.
    /// </summary>
    public event TourStartedHandler TourStarted {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add {
        this.tourStarted -= value;
        this.tourStarted += value;
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove {
        this.tourStarted -= value;
      }
    }
    private TourStopedHandler tourStoped;
    /// <summary>
    /// Same once-only subscription as ConnectionStateChanged.
    /// </summary>
    public event TourStopedHandler TourStoped {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add {
        this.tourStoped -= value;
        this.tourStoped += value;
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove {
        this.tourStoped -= value;
      }
    }
    private EventHandler disposing;
    /// <summary>
    /// Same once-only subscription as ConnectionStateChanged.
    /// </summary>
    public event EventHandler Disposing {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add {
        this.disposing -= value;
        this.disposing += value;
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove {
        this.disposing -= value;
      }
    }
    #endregion
    #region Contructors
    /// <summary>
    /// The camera comes from CamManager.CreateCam. SubscribeToCameraEvent tolerates a null result,
    /// in which case Reconnect and Disconnect do nothing.
    /// </summary>
    public CamConnection(CamType type, ConString conString, String camModel = null
                      , Boolean isAlarmDisabled = false) {
      IsAlarmDisabled = isAlarmDisabled;
      this.camera = CamManager.CreateCam(type, conString, camModel);
      SubscribeToCameraEvent(this.camera);
    }
    public CamConnection(IAMCamera cam, Boolean isAlarmDisabled = false) {
      IsAlarmDisabled = isAlarmDisabled;
      this.camera = cam;
      SubscribeToCameraEvent(cam);
    }
    #endregion
    #region Public methods

    public void Reconnect() {
      Reconnect(0);
    }
    /// <summary>
    /// The delay is in milliseconds and goes straight to ReconnectCam. Without a camera the call is
    /// ignored.
    /// </summary>
    public void Reconnect(Int32 delay) {
      if (this.camera != null) {
        this.camera.ReconnectCam(delay);
      }
    }
    public void Reconnect(TimeSpan delay) {
      // Convert.ToInt32 rounds the milliseconds, so 1.5 s becomes 1500. A span above
      // Int32.MaxValue ms (about 24.8 days) throws OverflowException.
      Reconnect(Convert.ToInt32(delay.TotalMilliseconds));
    }
    public void ConnectWithVideoStream(TimeSpan timeOut) {
      // Unlike Reconnect, there is no null check, so calling this without a camera, or after
      // Dispose, throws NullReferenceException.
      this.Camera.GetVideoStreamWithConnect(timeOut);
    }
    public void Connect(TimeSpan timeOut) {
      // Connects without any additional function. It has the same lack of null check as
      // ConnectWithVideoStream.
      this.Camera.ConnectWithAdditionalFunction(ConnectAdditionalFunction.None, timeOut);
    }
    /// <summary>
    /// Turns one switch pair and an on/off flag into a single application event. Nothing is raised
    /// when sender is not an IAMCamera. Param is always this connection's camera, not the sender.
    /// </summary>
    public void PublishAlarmSignal(Object sender, bool isMotionSwitch, bool isSensorSwitch, bool signalIsOn)
    {
    	 // Sets both cultures on the calling thread so the resource messages below are taken in
    	 // the application culture.
    	 Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
        IAMCamera cam=sender as IAMCamera;
        Boolean isRaise = false;
        Event appEvent = null;
        if (cam!=null) {
          try {
            // Each matching branch overwrites appEvent, so only the last one is raised. With both
            // switches true and the signal on, the sensor event replaces the motion event.
            if (isMotionSwitch) {
              if (signalIsOn) {
                String message = VideoSource.EventMessage.MotionDetectOn;
                appEvent = new Event(message, EventType.MotionAlarm, VideoSource.EventName.CamMotionDetectOn);
                appEvent.Param = this.camera;
                isRaise = true;
              }
            }
            if (isSensorSwitch) {
              if (signalIsOn) {
                String message = VideoSource.EventMessage.SensorAlarmOn;
                appEvent = new Event(message, EventType.SensorAlarm, VideoSource.EventName.CamSensorAlarmOn);
                appEvent.Param = this.camera;
                isRaise = true;
              }
            }
            if (isMotionSwitch&&(!signalIsOn)) {
              String message = VideoSource.EventMessage.MotionDetectOff;
              appEvent = new Event(message, EventType.MotionAlarm, VideoSource.EventName.CamMotionDetectOff);
              appEvent.Param = this.camera;
              isRaise = true;
            }
            if (isSensorSwitch&&(!signalIsOn)) {
              String message = VideoSource.EventMessage.SensorAlarmOff;
              appEvent = new Event(message, EventType.SensorAlarm, VideoSource.EventName.CamSensorAlarmOff);
              appEvent.Param = this.camera;
              isRaise = true;
            }
          } catch (ThreadAbortException) {
          } catch (Exception ex)
          {
            ExceptionManager.Publish(new AlarmEventsRegistrationException((camera.conString), ex));
          } finally {
            // Publishing sits in finally, so an event built before an exception in the try is
            // still raised.
            if (appEvent!=null) {
              if (isRaise) {
                AppEvents.OnAppEvent(appEvent);
              }
            }
          }
        }
    }
    public void Disconnect() {
      if (this.Camera != null) {
        this.Camera.Disconnect();
      }
    }
    #endregion
    
    #region Private methodsa
    /// <summary>
    /// Alarm events are not subscribed here; that waits until camera_CamStatusChanged sees Conn.
    /// </summary>
    private void SubscribeToCameraEvent(IAMCamera eventSource) {
      if (eventSource != null) {
        eventSource.CamStatusChanged += new StatusChanged(camera_CamStatusChanged);
        eventSource.TourStartedHandlers += new TourStartedHandler(camera_TourStartedHandlers);
        eventSource.TourStopedHandlers += new TourStopedHandler(camera_TourStopedHandlers);

      }
    }
    private void camera_CamStatusChanged(object sender, object status) {
      IAMCamera cam = sender as IAMCamera;
      // A null status throws here, before the try, so ConnectionStateChanged is not raised for it.
      ConStatus stat = (ConStatus)status;
      Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
      Thread.CurrentThread.CurrentCulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
      try {
        switch (stat) {
          case ConStatus.Conn:
            {
              // Runs on every transition to Conn, adding the alarm handler to the camera each
              // time.
              if (!this.IsAlarmDisabled) {
                if (cam.IsMotionDetectorSupport) {
                  cam.MotionDetectorAlarm += new AlarmStatusChangedHandler(camera_Alarm);
                }
                if (cam.IsSensorSupport) {
                  cam.InputAlarm += new AlarmStatusChangedHandler(camera_Alarm);
                }
              }
              // The login event and the tour autorun happen only while the video stream is not yet
              // known or only requested.
              if (cam.VideoStreamState==StreamState.Undefined||cam.VideoStreamState==StreamState.Added){
                  String message = String.Format(EventMessage.CamLogin, cam.conString.login);
                  Event appEvent = new Event(message, EventType.Info, EventName.CamLogin);
                  appEvent.Param = new CamInfoForEvent(cam.conString.ip,cam.MacAddress,cam.ChannelName);
                  AppEvents.OnAppEvent(appEvent);
                  try {
                    // Acts on this connection's camera, not on the sender.
                    this.Camera.PtzController.AutorunTour(this.Camera);
                  } catch (ThreadAbortException) {
                  } catch (System.Exception ex) {
                    Boolean skipPublish = false;
                    Exception ev;
                    // Walks the whole inner-exception chain. Any DllNotFoundException whose
                    // message contains "fbembed" suppresses publishing of the whole failure.
                    for (ev = ex; ev!=null;ev=ev.InnerException)
                    {
                      if (ev is DllNotFoundException && ev.Message.Contains("fbembed")) {
                        skipPublish = true;
                        break;
                      }
                    }
                    if (!skipPublish) {
                      ExceptionManager.Publish(new AutorunTourStartException(this.camera.conString, ex));
                    }
                  }
              }
            } break;
          case ConStatus.ConnError: {
              // The status note is appended in parentheses only when it is non-blank after
              // trimming; a note of "timeout" gives the message followed by " (timeout)".
              String message = EventMessage.CamConnectionErr + (cam.Note.CameraStatusChangeNote.Trim().Length > 0 ? " (" + cam.Note.CameraStatusChangeNote + ")" : "");
              Event appEvent = new Event(message, EventType.Error, EventName.CamConnectionErr);
              appEvent.Param = new CamInfoForEvent(cam.conString.ip,cam.MacAddress,cam.ChannelName);
              AppEvents.OnAppEvent(appEvent);
            } break;
          case ConStatus.Discon: {
              String message = EventMessage.CamLogout;
              Event appEvent = new Event(message, EventType.Info , EventName.CamLogout);
              appEvent.Param = new CamInfoForEvent(cam.conString.ip,cam.MacAddress,cam.ChannelName);
              AppEvents.OnAppEvent(appEvent);
            } break;
          case ConStatus.Reconnect: {
              String message = EventMessage.CamReconnect;
              // A reconnect is reported with the Error event type, not Info.
              Event appEvent = new Event(message, EventType.Error  , EventName.CamReconnect);
              appEvent.Param = new CamInfoForEvent(cam.conString.ip,cam.MacAddress,cam.ChannelName);
              AppEvents.OnAppEvent(appEvent);
            } break;
          case ConStatus.VideoLost: {
              String message = EventMessage.CamVideoLost + (cam.Note.CameraStatusChangeNote.Trim().Length > 0 ? " (" + cam.Note.CameraStatusChangeNote + ")" : "");
              Event appEvent = new Event(message, EventType.Error, EventName.CamVideoLost);
              appEvent.Param = new CamInfoForEvent(cam.conString.ip, cam.MacAddress,cam.ChannelName);
              AppEvents.OnAppEvent(appEvent);
            } break;
          case ConStatus.NoStream: {
              String message = EventMessage.GetVideoStreamErr + (cam.Note.CameraStatusChangeNote.Trim().Length > 0 ? " (" + cam.Note.CameraStatusChangeNote + ")" : "");
              // Uses the GetVideoStreamErr text but reuses the CamConnectionErr event name.
              Event appEvent = new Event(message, EventType.Error, EventName.CamConnectionErr);
              appEvent.Param = new CamInfoForEvent(cam.conString.ip, cam.MacAddress,cam.ChannelName);
              AppEvents.OnAppEvent(appEvent);
            } break;
        }
      } finally {
        // In finally, so subscribers are told of the new status even when publishing above throws,
        // and also for statuses the switch does not handle.
        OnConnectionStateChanged(this, stat);
      }
    }
    #endregion
    #region Hendlers
    private void camera_TourStopedHandlers(IAMCamera sender) {
      OnTourStoped(sender);
    }
    private void camera_TourStartedHandlers(IAMCamera sender, int tourNum) {
      OnTourStarted(sender, tourNum);
    }
    private void camera_Alarm(Object sender, AlarmStatusChangedArgs args){
      if (args.AlarmSource == AlarmType.MotionDetector) {
        this.PublishAlarmSignal(sender, true, false, args.IsAlarmOn);
      }
      if (args.AlarmSource == AlarmType.Sensor) {
        this.PublishAlarmSignal(sender, false, true, args.IsAlarmOn);
      }
    }

    #endregion
    #region OnEvents methods
    /// <summary>
    /// Calls each subscriber separately through reflection, so one throwing handler is published
    /// and the remaining handlers still run. Reflection wraps a handler's exception in
    /// TargetInvocationException, which becomes the inner exception that is published.
    /// </summary>
    private void OnConnectionStateChanged(CamConnection sender, ConStatus status) {
      if (connectionStateChanged != null)
        foreach (Delegate d in connectionStateChanged.GetInvocationList()) {
          try {
            d.Method.Invoke(d.Target, new Object[] { sender, status });
          } catch (ThreadAbortException) {
          }catch (Exception ex) {
            ExceptionManager.Publish(new CamConnectionStatusChangedProcessingException((sender.camera.conString),ex));
          }
        }
    }
    private void OnTourStarted(IAMCamera sender, Int32 tourNum)
    {
      // Uses a plain invoke: a throwing handler stops the later handlers, and the exception goes
      // back to the camera that raised the tour event.
      if (tourStarted!=null)
        tourStarted.Invoke(sender,tourNum);

    }
    private void OnTourStoped(IAMCamera sender)
    {
      if (tourStoped!=null)
        tourStoped.Invoke(sender);
    }
    private void OnDisposing(object sender, EventArgs e) {
      if (disposing != null)
        disposing.Invoke(sender, e);
    }

    #endregion
    #region Dispose
    /// <summary>
    /// A boxed Boolean serves both as the lock object and as the flag. The first Dispose call sets
    /// it to true, and later calls return at once.
    /// </summary>
    protected object isDisposed = false;
    public void Dispose() {
      lock (this.isDisposed) {
        if ((Boolean)this.isDisposed) {
          return;
        } else {
          this.isDisposed = true;
        }
      }
      // Raised before the camera is torn down, so handlers can still reach Camera. The EventArgs
      // passed is null.
      OnDisposing(this, null);
      if(this.camera!=null){
      		this.camera.CamStatusChanged -= new StatusChanged(camera_CamStatusChanged);
      		// Disconnect is skipped when the camera already reports Discon.
      		if(this.camera.status!=ConStatus.Discon) {
      			this.camera.Disconnect();
      		}
      		// Any exception from the cast or from the camera's Dispose is swallowed, and the
      		// camera is still set to null afterwards.
      		try {
      			((IDisposable)this.camera).Dispose();
      		} catch  {}
      		this.camera = null;
      }
    }
    #endregion
  }
}
