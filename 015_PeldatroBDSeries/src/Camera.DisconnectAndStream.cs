/*
 * Manages a camera's video stream, its disconnection and device discovery, and coordinates with
 * other camera objects that share one device through a joint-use element. Cameras sharing a device
 * exchange command and parameter messages; the received commands are tracked in
 * currentJointCommand so only one runs at a time. The shared parameters hold a single stream
 * source and a count of its users, and that source is disposed only when the last user lets go.
 * Every read or write of the shared parameters happens under jointUseElementLock. Discovery keeps
 * its callback and parameter in static fields from SearchAllCam until Camera_CameraSearchCompleted
 * clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Threading;
using Peldatro.Camera;
using Peldatro.CameraStream;
using Peldatro.MotionDetection;
using Peldatro.WebSourceView;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;
using System.Windows.Forms;

namespace Peldatro.BDSeries
{
  public partial class Camera : BaseCamera, IJointUseElementProvider, ISerializable 
  {
    /// <summary>
    /// Handles messages broadcast by another camera sharing the same joint-use element: commands
    /// are run locally, and parameter messages copy the sender's published values into this camera.
    /// </summary>
    private void jointUseCameraElement_ReceiveMessages(object sender, MessageEventArgs e)
    {
      // A camera receives its own broadcasts too, so messages it sent itself are ignored here.
      if (ReferenceEquals(e.Source, this))
        return;
       
      IJointUseElement element = (IJointUseElement)sender;
      // The cast yields null when the sender's parameters are not the BD type, and every parameter
      // case below then leaves its value unchanged.
      BDJointParameters elementParameters = element.Parameters as BDJointParameters;
      foreach (object message in (object[])e.Parameters)
      {
        if ((message is BDJointCommandsMessage))
        {

          // Only one joint command runs at a time, and none runs while disconnected; later
          // commands in the same batch are skipped, not queued.
          if (currentJointCommand != BDJointCommandsMessage.None || status == ConStatus.DISCONECTED)
            continue;

          // currentJointCommand is None at this point, so after the flag is set the switch sees
          // the single command just received and runs its action.
          this.currentJointCommand = this.currentJointCommand.SetFlag((BDJointCommandsMessage)message);
          switch (currentJointCommand)
          {
            case BDJointCommandsMessage.CloseVideoStream:
              this.CloseVideoStream();
              break;
            case BDJointCommandsMessage.GetVideoStream:
                GetVideoStreamWithConnect(new TimeSpan(0, 0, 30));
              break;
            case BDJointCommandsMessage.AlarmDisconnect:
              this.alarmDisconnect();
              break;
            case BDJointCommandsMessage.AlarmConnect:
              this.alarmConnect();
              break;
            case BDJointCommandsMessage.ReconnectDevice:
              base.ReconnectCam(0);
              break;
            case BDJointCommandsMessage.RebootDevice:
              base.RebootCam(this.RebootInterval);
              break;            
          }

         
        }
        else if ((message is BDJointParametersMessage))
        {
          // Each parameter message names one field to copy from the sender's parameters; unknown
          // values fall through and nothing changes.
          switch ((BDJointParametersMessage)message)
          {
            case BDJointParametersMessage.AvailableProfiles:
              if (elementParameters != null)
                this.availableProfiles = elementParameters.AvailableProfiles;
              break;

            case BDJointParametersMessage.AvailableProfilesOld:
              if (elementParameters != null)
                this.availableProfilesOld = elementParameters.AvailableProfilesOld;
              break;

            case BDJointParametersMessage.CurrentProfile:
              if (elementParameters != null)
                this.SetCurrentProfile(elementParameters.CurrentProfile);
              break;           
            case BDJointParametersMessage.ConfigurationOptions:
              if (elementParameters != null)
                this._configurationOptions = elementParameters.ConfigurationOptions;
              break;

            // Profile key changes are also raised as settings-changed events so listeners learn
            // about the new multi-screen or full-screen profile.
            case BDJointParametersMessage.DisplayOnMultyScreenProfileKey:
              if (elementParameters != null)
              {
                base.DisplayOnMultyScreenProfileKey = elementParameters.DisplayOnMultyScreenProfileKey;
                this.SendCameraSettingsChanged(new KeyValuePair<string, string>("MultyScreenProfile", elementParameters.DisplayOnMultyScreenProfileKey));
              }
              break;
            case BDJointParametersMessage.DisplayOnFullScreenProfileKey:
              if (elementParameters != null)
              {
                base.DisplayOnFullScreenProfileKey = elementParameters.DisplayOnFullScreenProfileKey;
                this.SendCameraSettingsChanged(new KeyValuePair<string, string>("FullScreenProfile", elementParameters.DisplayOnFullScreenProfileKey));   
              }
              break;
            case BDJointParametersMessage.NetworkSettings:
              if (elementParameters != null)
                this.networkSettings = elementParameters.NetworkSettings;
              break;
          }
        }        
      }
    }
    /// <summary>
    /// Turns ePTZ on or off according to how many cameras share the element: on when a registration
    /// leaves more than one user, off when fewer than two remain.
    /// </summary>
    private void jointUseCameraElement_RegStateDeviceChanged(object sender, SourceEventArgs e)
    {
      // Does nothing without an ePTZ wrapper, or when the user has switched ePTZ by hand, so an
      // automatic change never overrides the user's choice.
      if (ePTZWrapper == null || ePTZWrapper.EPTZSUserSwitched)
        return;
      int countUsing=0;
      JointUseElement jointUseCameraElement = (JointUseElement)sender;
      bool lockTaken = false;
      object syncRoot = null;
      try
      {
        // The element count is read under the element's own SyncRoot so it is consistent with
        // concurrent registrations; the decision below is made after the lock is released.
        Monitor.Enter(syncRoot = jointUseCameraElement.SyncRoot, ref lockTaken);        
        countUsing = jointUseCameraElement.CountElements; 
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(syncRoot);
      }
      // Worked example: a second camera registers (Exists, count 2), so ePTZ is enabled; one
      // unregisters leaving count 1, so it is disabled. A registration that leaves count 1 changes
      // nothing.
      if (e.State == RegistrationState.Exists)
      {
        if (countUsing > 1)
          ePTZEnabledChanged(true);
      }
      else
      {
        if (countUsing < 2)
          ePTZEnabledChanged(false);

      }
    }

    /// <summary>
    /// Tears the camera down in a fixed order: notify the other sharers, disconnect the base
    /// camera, stop PTZ, stop audio, release the stream source, stop alarms, then drop the joint
    /// parameters and mark the camera disconnected. Each step has its own try block, so a failure
    /// is published and the later steps still run; the method always returns HHERR_NOERROR.
    /// </summary>
    public override HHERR_CODE Disconnect()
    {
      bool lockTaken;
      object jointLock = null;

      try
      {
        lockTaken = false;
        try
        {
          Monitor.Enter(jointLock = this.jointUseElementLock, ref lockTaken);
          // A broadcast is sent only when the device is shared, the user did not ask for this
          // disconnect, and no joint command is already running, so a disconnect caused by a
          // received command does not echo back.
          if (this.jointParameters != null && !this.userDisconnectedFlag && currentJointCommand == BDJointCommandsMessage.None)
          {

            // A camera that needs a reboot or is in ERROR asks every sharer to reboot the device;
            // otherwise, when it only needs a reconnect, it asks them to reconnect. Reboot takes
            // precedence.
            if (this.NeedReboot || this.status == ConStatus.ERROR)
            {
              this.jointUseElement.Parameters = null;
              this.jointUseElement.SendMessage(this, new object[1]
              {
                BDJointCommandsMessage.RebootDevice
              });
            }
            else if (this.NeedReconnect)
            {
              this.jointUseElement.Parameters = null;
              this.jointUseElement.SendMessage(this, new object[1]
              {
                BDJointCommandsMessage.ReconnectDevice
              });
            }
          }
        }
        finally
        {
          if (lockTaken)
            Monitor.Exit(jointLock);
        }
      }
      catch (Exception ex)
      {
        ExceptionManager.Publish(new CamDisconnectException(this._conString, ex));
      }
      try
      {

        base.Disconnect();
        try
        {
        try
        {
            // Clearing isPTZChecking before disposing the PTZ control; _ptzCtrl is set to null in
            // the finally even if Dispose throws.
            isPTZChecking = false;
          if (_ptzCtrl != null)
            _ptzCtrl.Dispose();
        }
        catch
        {
        }
        }
        finally { _ptzCtrl =  null; }
      }
      catch (ThreadAbortException)
      {
      }
      catch (Exception ex)
      {
        ExceptionManager.Publish(new CamDisconnectException(this._conString, ex));
      }
      try
      {
        // Talk output and audio input are stopped only when they were started.
        if (this.isTalkEnabled)
          this.StopOutAudio();
        if (this.isAudioEnabled)
          this.StopAudio();
      }
      catch (ThreadAbortException)
      {
      }
      catch (Exception ex)
      {
        ExceptionManager.Publish(new CamDisconnectException(this._conString, ex));
      } 
      try
      {
        // Releases or hands back the shared stream source; see CameraSourceDisconnect for the
        // reference counting.
        this.CameraSourceDisconnect();
      }
      catch (ThreadAbortException)
      {
      }
      catch (Exception ex)
      {
        ExceptionManager.Publish(new CamDisconnectException(this._conString, ex));
      }
      try
      {
        this.alarmDisconnect();
      }
      catch (ThreadAbortException)
      {
      }
      catch (Exception ex)
      {
        ExceptionManager.Publish(new CamDisconnectException(this._conString, ex));
      }
      try
      {
        object jointLock2 = null;
        lockTaken = false;
        try
        {
          Monitor.Enter(jointLock2 = this.jointUseElementLock, ref lockTaken);
          // The joint parameters are dropped under the joint lock, after the source has been
          // released, so CameraSourceDisconnect could still decrement the shared count.
          this.jointParameters = null;
        }
        finally
        {
          if (lockTaken)
            Monitor.Exit(jointLock2);
        }

        this.status = VideoSource.ConStatus.DISCONECTED;
      }
      catch (ThreadAbortException)
      {
      }
      catch (Exception ex)
      {
        ExceptionManager.Publish(new CamDisconnectException(this._conString, ex));
      }
      // Models listed in B89x32xx also have their washer configuration reset on disconnect.
      if (CamModel.ContainsIn(B89x32xx))
          WasherConfigurationReset();
      
      return VideoSource.HHERR_CODE.HHERR_NOERROR;
    }

    /// <summary>
    /// Detaches this camera from its stream source, disposing the source only when no other sharer
    /// still uses it, then raises CONNECT_BREAK and clears the CloseVideoStream command flag.
    /// </summary>
    private void CameraSourceDisconnect()
    {
        bool removeJointParam, lockTaken2;
      bool lockTaken1 = false;
      object sourceLock = null;
      object jointLock = null;
      try
      {
        // cameraSourceDiscLockObj serialises concurrent disconnects of the source; the joint lock
        // is taken inside it, so the order is always source lock then joint lock.
        Monitor.Enter(sourceLock = this.cameraSourceDiscLockObj, ref lockTaken1);
        // The ePTZ wrapper is unhooked and cleared even when there is no source to release.
        if (this.ePTZWrapper != null)
        {
          this.ePTZWrapper.FrameDecoded -= new EPTZWrapper.FrameDecodedHandler(this.FrameDecoded);
          this.ePTZWrapper.ClearEPTZFields();
        }

        // No source means nothing to release, but the CloseVideoStream flag must still be cleared
        // or later joint commands would be skipped.
        if (this.cameraSource == null)
        {
            this.currentJointCommand = this.currentJointCommand.RemoveFlag(new BDJointCommandsMessage[] { BDJointCommandsMessage.CloseVideoStream });
          return;
        }

        this.sysOptions = null;
        // Handlers are removed before the source is released so no further frames or state changes
        // reach this camera.
        this.cameraSource.NewFrame -= new CameraEventHandler(this.NewFrameReceived);
        this.cameraSource.CameraStreamStateChanged -= new CameraStreamStateChangedHandler(this.cameraSource_CameraStreamStateChanged);
        lockTaken2 = false;

        try
        {
          Monitor.Enter(jointLock = this.jointUseElementLock, ref lockTaken2);
          // The source is disposed by default; it is kept only when it is the shared source and
          // other users remain. Example: the count goes from 2 to 1, so it is kept; from 1 to 0,
          // so it is stopped, disposed and removed from the shared parameters.
          removeJointParam = true;
          if (this.jointParameters != null && ReferenceEquals(this.jointParameters.CameraSource, this.cameraSource))
          {
            this.jointParameters.CountVideoStream -= 1;
            removeJointParam = jointParameters.CountVideoStream == 0;
            if (removeJointParam)
              this.jointParameters.CameraSource = null;
          }
          if (removeJointParam)
          {
            // Asking the source to stop, waiting 250 ms, then disposing it.
            this.cameraSource.SignalToStop();
            Thread.Sleep(250);
            this.cameraSource.Dispose();
          }                      
        }
        finally
        {
          if (lockTaken2)
            Monitor.Exit(jointLock);

        }
        // This camera's reference is dropped even when the shared source stays alive for the
        // others.
        this.cameraSource = null;
      }
      finally
      {
        if (lockTaken1)
          Monitor.Exit(sourceLock);
      }
      // isSourceDisconnected is true only while the CONNECT_BREAK notification runs, letting the
      // state handler tell this deliberate break from a stream failure.
      this.isSourceDisconnected = true;
      this.cameraSource_CameraStreamStateChanged(StreamState.CONNECT_BREAK, string.Empty);
      this.isSourceDisconnected = false;
      this.currentJointCommand = this.currentJointCommand.RemoveFlag(new BDJointCommandsMessage[] { BDJointCommandsMessage.CloseVideoStream });
    }

    /// <summary>
    /// Asks the camera's privacy page which rights the connection's login has: NONE when no IP is
    /// set or no matching account line is found, CONFIG_READ for a restricted or denied account,
    /// ALL when the account's third field is "1".
    /// </summary>
    public override UserSecurityLevelType GetUserSecurityLevel()
    {
      if (this._conString.ip == null)
        return UserSecurityLevelType.USER_SECURITY_LEVEL_NONE;
     
      UserSecurityLevelType lSecurityLevel = UserSecurityLevelType.USER_SECURITY_LEVEL_NONE;
      HttpWebRequest httpWebRequest = null;

      try
      {
        // The port is appended only when positive; with port 0 the URL has no ":port" part and
        // uses the HTTP default.
        string url = "http://" + this._conString.ip + (this._conString.port > 0 ? ":" + this._conString.port.ToString() : "") + "/cgi-bin/admin/privacy.cgi";
        
        httpWebRequest = Peldatro.WebSourceView.HttpSource.GetWebRequest(url, this._conString, true, true);

        CameraResponse cameraResponse = new CameraResponse(httpWebRequest, null, 0, true);        
        

        if (cameraResponse.ResponseCode == HttpStatusCode.OK)
        {
          // A "Permission denied" body means the login cannot read the account list, which is
          // treated as read-only configuration access.
          if (cameraResponse.BodyLines.ContainsKey("Permission denied"))
            lSecurityLevel = UserSecurityLevelType.USER_SECURITY_LEVEL_CONFIG_READ;
          else
            foreach (string key in cameraResponse.BodyLines.Keys)
            {
              // The first body line that starts with the login is taken as its account record.
              // Example with login "user": "user:x:1" gives ALL, "user:x:0" or "user:x" gives
              // CONFIG_READ. A line for a longer name such as "user2" also matches the prefix.
              if (this._conString.login.Length <= key.Length && key.Substring(0, this._conString.login.Length) == this._conString.login)
              {
                string[] keyParts = key.Split(':');
                lSecurityLevel = keyParts.Length <= 2 || keyParts[2] != "1" ? UserSecurityLevelType.USER_SECURITY_LEVEL_CONFIG_READ : UserSecurityLevelType.USER_SECURITY_LEVEL_ALL;
                break;
              }
            }
        }
        

        
      }
      catch (ThreadAbortException ex)
      {
        throw ex;
      }
      catch (Exception ex)
      {
        // An access-denied authentication response is raised as an authentication error; any other
        // failure is wrapped as a parameter reception error for "SecurityLevel".
        if (ex is CameraErrorResponseException && ex.Message.Contains("Authentication Error: Access denied, authentication error"))
          throw new CameraAuthException(this._conString, ex);
        else
          throw new CameraParamsReceptionException(this._conString, "SecurityLevel", ex, "");
      }
      finally
      {
       // The request is aborted in every case to release its connection.
       if (httpWebRequest!=null)  httpWebRequest.Abort();
      }
      return lSecurityLevel;
    }

    /// <summary>
    /// Restarts the stream and tells sharers to do the same: they close their streams, this camera
    /// reconnects, then they open theirs again, all while holding the joint lock.
    /// </summary>
    public override void ReconnectVideoStream(TimeSpan timeout)
    {     
      bool lockTaken = false;
      object jointLock = null;
      try
      {
        Monitor.Enter(jointLock = this.jointUseElementLock, ref lockTaken);

        // A close or open already in progress means a restart is under way, so this call returns
        // without doing anything.
        if (this.currentJointCommand.HasFlagOR(new BDJointCommandsMessage[2]
        {
          BDJointCommandsMessage.CloseVideoStream,
          BDJointCommandsMessage.GetVideoStream
        }))
          return;
        if (this.jointParameters != null)
          this.jointUseElement.SendMessage(this, new object[1]
          {
            BDJointCommandsMessage.CloseVideoStream
          });
        base.ReconnectVideoStream(timeout);
        // The joint parameters may be cleared during the base reconnect; in that case no
        // GetVideoStream message is sent.
        if (this.jointParameters == null)
          return;
        this.jointUseElement.SendMessage(this, new object[1]
        {
          BDJointCommandsMessage.GetVideoStream
        });
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(jointLock);
      }
    }

    /// <summary>
    /// Opens the video stream, either by joining the source already shared through the joint
    /// parameters or by creating an RTSP or HTTP source and publishing it for sharers. Any failure
    /// tears down the partial source and is rethrown as a stream receiving error.
    /// </summary>
    public override HHERR_CODE GetVideoStream()
    {
        // Waits up to 10 seconds for the stream lock; the finally releases it only if it was
        // acquired.
        bool lockTaken1 = Monitor.TryEnter(this.videoStreamLockObject, 10000);
        try
        {
          switch (status)
          {
              // WaitConfirm means the connection is not yet confirmed, so no stream is started.
              // INVALID, left by an earlier failed attempt, is reset to CONECTED to allow a retry.
              case ConStatus.WaitConfirm:                  
                  return HHERR_CODE.HHERR_NOCONNECTION;                  
              case ConStatus.INVALID:
                  status = ConStatus.CONECTED;
                  break;
          }
          if (status != ConStatus.CONECTED)
          {
            // _needGetVideoStreamFl records the pending request before the stream is closed and
            // the error is thrown.
            _needGetVideoStreamFl = true;
            CloseVideoStream();
            throw new GetVideoStreamFromUnconnectedDeviceException(this._conString);
          }
          // A camera that already has a source does not open a second one.
          if (this.cameraSource != null)
          {
            currentJointCommand = currentJointCommand.RemoveFlag(new BDJointCommandsMessage[] { BDJointCommandsMessage.GetVideoStream, }); 
            return VideoSource.HHERR_CODE.HHERR_NOERROR;
          }
          
            bool lockTaken2 = false;
            object jointLock = null;

            try
            {
              Monitor.Enter(jointLock = this.jointUseElementLock, ref lockTaken2);
              
              // Joining an existing shared source: the user count goes up, the shared video
              // options are published, and CONNECT_SUCCESS is raised on a pool thread, outside the
              // locks held here, with any error published there.
              if (this.jointParameters != null && this.jointParameters.CameraSource != null)
              {
                this.jointParameters.CountVideoStream += 1;
                this.SendCameraSettingsChanged(new object[1]
                  {
                    this.jointParameters.CurVideoOptions
                  });
                this.cameraSource = this.jointParameters.CameraSource;

                ThreadPool.QueueUserWorkItem((WaitCallback)(x =>
                {
                  try
                  {
                    this.cameraSource_CameraStreamStateChanged(StreamState.CONNECT_SUCCESS, string.Empty);
                  }
                  catch (Exception ex)
                  {
                    ExceptionManager.Publish(new OnCameraStreamStateChangedException(this.conString, ex));
                  }
                }
                ));

                  this.cameraSource.NewFrame += new CameraEventHandler(this.NewFrameReceived);                  
                  this.cameraSource.CameraStreamStateChanged += new CameraStreamStateChangedHandler(this.cameraSource_CameraStreamStateChanged);                                    

              }
              else
              {

                  // RTP over UDP is replaced with the options' default transport before the source
                  // is built.
                  if (curVideoOptions.TransportProtocolType == NET_PROTOCOL_TYPE.NET_PROTOCOL_RTP_UDP)
                  {
                      curVideoOptions.TransportProtocolType = curVideoOptions.DefaultTransportProtocolType;
                      
                  }
                  

                  if (this.isRTSPUsed)
                  {
                      this.cameraSource = (WebSource)new RTSPSource(CurrentProfile.Uri, this._conString, this.curVideoOptions.StreamInfo);                      
                  }
                  else
                    this.cameraSource = (WebSource)new HttpSource("", this._conString, this.curVideoOptions.StreamInfo);

                  // The video format the source reports overrides the stored one; when it stays
                  // UNKNOWN the stream cannot be decoded and an exception is thrown. Audio is
                  // checked the same way, but only when the camera supports audio.
                  if (this.cameraSource.StreamInfo.VideoFormat != StreamFormat.UNKNOWN)
                    this.curVideoOptions.VideoFormat = this.cameraSource.StreamInfo.VideoFormat;
                  if (this.cameraSource.StreamInfo.VideoFormat == StreamFormat.UNKNOWN)
                    throw new UnknownStreamVideoFormatException(this._conString);
                  if (this.cameraSource.StreamInfo.AudioFormat != StreamFormat.UNKNOWN)
                    this.curVideoOptions.AudioFormat = this.cameraSource.StreamInfo.AudioFormat;
                  if (this.IsAudioSupported && this.cameraSource.StreamInfo.AudioFormat == StreamFormat.UNKNOWN)
                        throw new UnknownStreamAudioFormatException(this._conString);

                  // An RTSP source reports its own frame rate and audio bitrate, which replace the
                  // stored values when non-zero, and switches the options to the RTSP port.
                  if (cameraSource is RTSPSource)
                  {
                      if (((RTSPSource)cameraSource).VideoFrameRate != 0)
                          curVideoOptions.StreamInfo.Fps = ((RTSPSource)cameraSource).VideoFrameRate;
                      if (((RTSPSource)cameraSource).AudioBitrate != 0)
                          curVideoOptions.StreamInfo.AudioBitrate = (uint)((RTSPSource)cameraSource).AudioBitrate;                     
                      curVideoOptions.Port = curVideoOptions.RtspPort;
                      curVideoOptions.RtspEnabled = true;                      
                  }

                  this.SendCameraSettingsChanged(new object[1]
                  {
                    this.curVideoOptions
                  });
                  // Handlers are attached and the timer initialised before Start, so the first
                  // frames and state changes are not lost.
                  this.cameraSource.NewFrame += new CameraEventHandler(this.NewFrameReceived);
                  this.cameraSource.CameraStreamStateChanged += new CameraStreamStateChangedHandler(this.cameraSource_CameraStreamStateChanged);

                  curVideoOptions.StreamInfo.InitTimer();
                  this.cameraSource.Start();

                  // A new source is registered in the joint parameters as the shared one, with
                  // this camera counted as a user.
                  if (this.jointParameters != null)
                  {
                    this.jointParameters.CameraSource = this.cameraSource;
                    this.jointParameters.CountVideoStream += 1;
                  }
              }
            }
            finally
            {
                if (lockTaken2)
                    Monitor.Exit(jointLock);
            }
         
        }
        catch (ThreadAbortException ex)
        {
          throw ex;
        }
        catch (Exception ex)
        {
          // On a failure while connected the status is marked INVALID and a partly built source is
          // torn down, so the next call starts again.
          if (this.status == ConStatus.CONECTED)
            this.status = ConStatus.INVALID;
          this.CameraSourceDisconnect();
          throw new CameraStreamReceivingException(this.conString, ex);
        }
        finally
        {
          currentJointCommand = currentJointCommand.RemoveFlag(new BDJointCommandsMessage[] { BDJointCommandsMessage.GetVideoStream, });
          if (lockTaken1)
            Monitor.Exit(this.videoStreamLockObject);
        }
      // The GetVideoStream flag is cleared on every path, in the finally block above as well as
      // here.
      currentJointCommand = currentJointCommand.RemoveFlag(new BDJointCommandsMessage[] { BDJointCommandsMessage.GetVideoStream, }); 
      return VideoSource.HHERR_CODE.HHERR_NOERROR;
    }

    /// <summary>
    /// Turns video options and profile key pairs into settings descriptions and raises one
    /// settings-changed event; nothing is raised when there are no listeners, no values, or nothing
    /// recognised.
    /// </summary>
    protected override void SendCameraSettingsChanged(params object[] values)
    {
      if (this.cameraSettingsChanged == null || values == null || ((ICollection<object>)values).Count == 0)
        return;
      List<SettingsItemDescription> csid = new List<SettingsItemDescription>();
      SettingsItemDescription settingsItemDescription = null;
      foreach (object value in values)
      {
        if (value is BDSeriesVideoOptions)
        {
          // Video options produce six items: resolution, frame rate, video format, transport,
          // firmware and camera model.
          BDSeriesVideoOptions lBeVO = (BDSeriesVideoOptions)value;
          settingsItemDescription = new SettingsItemDescription("Video.", "Resolution", SettingsItemTypes.STRING_TYPE);
          settingsItemDescription.defstrval = lBeVO.ResolutionRepresentation.ToString();
          csid.Add(settingsItemDescription);
          settingsItemDescription = new SettingsItemDescription("Video.", "FrameRate", SettingsItemTypes.STRING_TYPE);          
          settingsItemDescription.defstrval = lBeVO.FrameRate.ToString();
          csid.Add(settingsItemDescription);
          settingsItemDescription = new SettingsItemDescription("Video.", "VideoFormat", SettingsItemTypes.STRING_TYPE);
          settingsItemDescription.defstrval = lBeVO.VideoFormat.ToString();
          csid.Add(settingsItemDescription);
          settingsItemDescription = new SettingsItemDescription("Video.", "Transport", SettingsItemTypes.STRING_TYPE);
          // Example: RtspEnabled true with NET_PROTOCOL_RTP_UDP gives "RTSP (RTP_UDP)".
          settingsItemDescription.defstrval = (lBeVO.RtspEnabled ? "RTSP" : "HTTP") + " (" + lBeVO.TransportProtocolType.ToString().Replace("NET_PROTOCOL_", "") + ")";
          csid.Add(settingsItemDescription);
          settingsItemDescription = new SettingsItemDescription("System.", "FIRMWARE", SettingsItemTypes.STRING_TYPE);
          settingsItemDescription.defstrval = lBeVO.FwVersion;
          csid.Add(settingsItemDescription);
          settingsItemDescription = new SettingsItemDescription("System.", "CAMMODEL", SettingsItemTypes.STRING_TYPE);
          settingsItemDescription.defstrval = CamModel;
          csid.Add(settingsItemDescription);
        }
        else if (value is KeyValuePair<string, string>)
        {
          KeyValuePair<string, string> keyValue = (KeyValuePair<string, string>)value;
          // Only the two profile keys are reported, under the "Profile." group; any other key is
          // ignored.
          switch (keyValue.Key)
          {
            case "FullScreenProfile":

            case "MultyScreenProfile":

              settingsItemDescription = new SettingsItemDescription("Profile.", keyValue.Key, SettingsItemTypes.STRING_TYPE);
              settingsItemDescription.defstrval = keyValue.Value;
              csid.Add(settingsItemDescription);
              break;
          }
        }
      }
      if (csid.Count == 0)
        return;
      this.OnCameraSettingsChanged(this, csid);
    }

    /// <summary>
    /// Switches ePTZ on or off and restarts the stream so it takes effect; the PTZ control is
    /// disposed first, and nothing happens when the state is already as requested.
    /// </summary>
    public void ePTZEnabledChanged(bool switched)
    {
        if (ePTZWrapper == null || ePTZWrapper.EPTZSwitched == switched)
            return;

        try
        {
            isPTZChecking = false;
        if (_ptzCtrl != null)
            _ptzCtrl.Dispose();
        }
        catch { }
        finally { _ptzCtrl = null; }
                                         
        ePTZWrapper.EPTZSwitched = switched;
        // The base reconnect is called directly, with a 30-second timeout, so no joint close and
        // open messages are sent to the sharers.
        base.ReconnectVideoStream(new TimeSpan(0,0,30));        
    }

    /// <summary>
    /// Raises a single "Specific." settings item with value "1".
    /// </summary>
    protected void SendCameraEPTZSettingsChanged()
    {
      List<SettingsItemDescription> csid = new List<SettingsItemDescription>();
      SettingsItemDescription settingsItemDescription = new SettingsItemDescription("Specific.", "Specific", SettingsItemTypes.STRING_TYPE);
      settingsItemDescription.defstrval = "1";
      csid.Add(settingsItemDescription);
      this.OnCameraSettingsChanged(this, csid);
    }
     
    /// <summary>
    /// Passes each frame on, through the ePTZ queue when it accepts the frame, and copies video
    /// frames into the picture buffer while picture capture is on.
    /// </summary>
    public void NewFrameReceived(object sender, StreamFrame frame)
    {
        // Audio frames are dropped when neither audio input nor talk is enabled.
        if (frame.IsAudio && !isAudioEnabled && !isTalkEnabled)
            return;

      try
      {

        // Frames the ePTZ wrapper does not queue, or all frames when there is no wrapper, go
        // straight to the frame event.
        if (ePTZWrapper == null || !ePTZWrapper.AddFrameToQueue(frame))        
          OnFrameRecived(this, frame);
        
            
        if (isPictureCapturingOn && frame.IsVideo)
        {
          bool lockTaken = false;
          List<byte[]> lockedBuffer = null;
          
            try
            {
              Monitor.Enter(lockedBuffer = this.pictureBuffer, ref lockTaken);
              // An I-frame clears the buffer, so it always holds the latest I-frame and the frames
              // after it, enough to decode a picture.
              if (frame.Type == FrameType.I_FRAME && this.pictureBuffer.Count > 0)
                this.pictureBuffer.Clear();
              // The first frame.Length bytes are copied, so later reuse of the frame's content
              // does not change the buffered bytes.
              byte[] frameBytes = new byte[frame.Length];
              Array.Copy(frame.Content, frameBytes, frame.Length);
              this.pictureBuffer.Add(frameBytes);
            }
            finally
            {
              if (lockTaken)
                Monitor.Exit(lockedBuffer);
            }
          
        }
      }
      catch (ThreadAbortException)
      {
        return;
      }
      catch (Exception ex)
      {
        throw new FrameReceivingException(this._conString, ex);
      }
    }

    /// <summary>
    /// Starts an asynchronous search for cameras; each one found is passed to FindCamera with
    /// param, and endFindEvent runs when the search ends. ipList, when given, becomes the finder's
    /// host addresses.
    /// </summary>
    public static void SearchAllCam(uint oneSearchTimeOut, FindCam FindCamera, object param, Action endFindEvent, IPAddress[] ipList = null)
    {
      if (endFindEvent == null)
        throw new ArgumentNullException("endFindEvent");

      // The callback and parameter live in static fields shared by every search, so a later call
      // replaces those of an earlier one until Camera_CameraSearchCompleted clears them.
      searchAllCam_CallbackFindCamera = FindCamera;
      Camera.searchAllCam_Param = param;
      try
      {
        CameraFinder cameraFinder = new CameraFinder();
        cameraFinder.HostAddress = ipList;
        cameraFinder.CameraAdded += new CameraFinder.CameraAddedEventHandler(Camera_CameraAdded);
        cameraFinder.AsyncFind(oneSearchTimeOut, endFindEvent);
      }
      catch (Exception ex)
      {
        throw new GetAvailableCamerasListException(ex);
      }
    }

    private static void Camera_CameraAdded(CameraInfo addedCamInfo)
    {
      // The callback is read once into a local so clearing the static field during this call
      // cannot leave a null to invoke; after the search completes, found devices are ignored.
      FindCam lFindCamera = searchAllCam_CallbackFindCamera;
      if (lFindCamera == null)
        return;
      // NVR models are built through the NVR provider from the search result, and errors are
      // published rather than stopping the search; every other device becomes a BD-series camera.
      if (Peldatro.NVR.NVRProvider.IsNVRModel(addedCamInfo.ModelName))
      {
        try
        {
          Peldatro.NVR.IAMNVR lAddedNvr = Peldatro.NVR.NVRProvider.CreateNvr(new Peldatro.NVR.NVRSearchInfo()
          {
            DataPort = addedCamInfo.Port,
            Gateway = addedCamInfo.Gateway,
            IPAddress = addedCamInfo.IPAddress,
            MacAddress = ToolsClass.StringToMacAddress(addedCamInfo.MACAddress),
            MacAddressPresent = addedCamInfo.MACAddress,
            Model = addedCamInfo.ModelName,
            Name = addedCamInfo.UniqueDeviceName,
            Netmask = addedCamInfo.Netmask,
            WebPort = addedCamInfo.Port
          });
          if (lAddedNvr != null)
            lFindCamera((IAMCamera)lAddedNvr, Camera.searchAllCam_Param);
        }
        catch (ThreadAbortException)
        {
          return;
        }
        catch (Exception ex)
        {
          ExceptionManager.Publish(ex);
        }
      }
      else
      {
        Peldatro.BDSeries.Camera lAddedCamera = new Peldatro.BDSeries.Camera(addedCamInfo);
        if (lAddedCamera == null)
          return;
        lFindCamera(lAddedCamera, searchAllCam_Param);
      }
    }

    /// <summary>
    /// Clears the static callback and parameter at the end of a search.
    /// </summary>
    public static void Camera_CameraSearchCompleted()
    {
      searchAllCam_CallbackFindCamera = null;
      Camera.searchAllCam_Param = null;
    }
  }
}
