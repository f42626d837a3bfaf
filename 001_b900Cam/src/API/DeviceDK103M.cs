/*
 * Specializes the camera API for one device model: it picks the input-alarm listener by the
 * configured CGI protocol, sends alarm notifications to motion, input and output-contact events,
 * and closes output contacts. An input alarm with a nonzero number turns on a one-shot multi-user
 * mode. The next CloseOutputContact then opens a silent outgoing audio channel around the base
 * close and clears the mode afterwards.
 */
using System;
using b900Cam.Support;
using Peldatro;
using Peldatro.AlarmListeners;
using Peldatro.Camera;
using VideoSource;
using System.Runtime.Serialization;
using Peldatro.AlarmListeners.BSeries;
using System.Threading;
using Peldatro.DifferentPublishExceptions;
using Peldatro.NetworkDeviceInfo;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Linq;

namespace b900Cam.API
{
	public class DeviceDK103M : CameraAPI
	{
		private bool _isMultiUserMode = false;

		protected override BaseAlarmListener GetInputDetectorAlarmListener(InputDetectorProtocol protocol, BSeriesSensorConfig sensorConfig)
		{
			BaseAlarmListener hc = null;
			// The listener type follows CamSupportFunctions.InputDetectorProtocol. Any value other
			// than the three CGI variants throws, so a null listener is never returned.
			switch (CamSupportFunctions.InputDetectorProtocol)
			{
				case InputDetectorProtocol.CGIv2r1:
					hc = new SensorAlarmListenerCGIv2r1(
						_conString, Peldatro.Camera.AlarmType.Input, sensorConfig.ItemCount);
					break;
				case InputDetectorProtocol.CGIv1r2:
					hc = new AlarmListenerCGIv1r2(_conString, Peldatro.Camera.AlarmType.Input);
					break;
				case InputDetectorProtocol.CGIv1r1:
					hc = new AlarmListenerCGIv1r1(_conString, Peldatro.Camera.AlarmType.Input, false);
					break;
				default:
					throw new EnumValueIsUnexpectedException<InputDetectorProtocol>(CamSupportFunctions.InputDetectorProtocol);
			}
			return hc;
		}


		protected override void alarmOnOff(object sender, object message)
		{
			try
			{
				Peldatro.Camera.AlarmStatusChangedArgs args = (Peldatro.Camera.AlarmStatusChangedArgs)message;
				switch (args.AlarmSource)
				{
					case Peldatro.Camera.AlarmType.MotionDetector:
						OnMotionDetectorAlarm(this, args);
						break;
					case Peldatro.Camera.AlarmType.Input:
						// Every input alarm overwrites the mode before subscribers see the event:
						// a NumberID of 3 turns it on and 0 turns it off.
						_isMultiUserMode = args.NumberID != 0;
						OnInputAlarm(this, args);
						break;
					case Peldatro.Camera.AlarmType.Output:
                        // Contacts listed in closeOutputContactProcessing are skipped, so state
                        // reports that arrive during a close raise no event.
                        if (!closeOutputContactProcessing.Any(any => any.Key.NumberContact == args.NumberID))
                        {
                            var outputContactProgram = outputContactProgramList.FirstOrDefault(item => item.NumberContact == args.NumberID);
                            if (outputContactProgram != null)
                            {
                                // The event fires only when the cached Closure really changes, so
                                // repeated reports of the same state are dropped. Contacts missing
                                // from outputContactProgramList are ignored.
                                if (outputContactProgram.Closure != args.IsAlarmOn)
                                {
                                    outputContactProgram.Closure = args.IsAlarmOn;
                                    OnOutputContactStateChanged(new OutputContactStateChangedEventArgs(args.NumberID, args.IsAlarmOn, null));
                                }
                            }
                        }
						break;
				}
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				// Other failures are published instead of thrown. Thread aborts are swallowed
				// silently.
				ExceptionManager.Publish(new EventProcessingException("AlarmOnOff", _conString, ex));
			}
		}

		public override void CloseOutputContact(int numberContact = 0)
		{
			// The mode is captured at entry, so the finally block clears it only if this call
			// began in multi-user mode. The mode therefore applies to one close.
			bool isAuto = _isMultiUserMode;
			bool audioStartedHere = false;
			try
			{
				if (_isMultiUserMode && !isTalkEnabled)  // Для get-запроса нужно включить звук
				{
					// Only audio opened by this call is stopped after the close. An already
					// running talk session keeps going.
					audioStartedHere = true;
					StartOutAudio(true);
					Thread.Sleep(1000);
				}
				base.CloseOutputContact(numberContact);
				if (audioStartedHere)
					StopOutAudio();
			}
			finally
			{
				if (isAuto)
					_isMultiUserMode = false;
			}
		}

		private int StartOutAudio(bool silent = false)
		{
			// Silent mode starts the talk handler directly under audioLockObject. It returns -1
			// when disconnected, and returns 0 without starting when a reboot is pending or the
			// link is reconnecting.
			if (silent)
			{
				lock (audioLockObject)
				{
					if (status != ConStatus.Connected)
						return -1;
					RegulateAudioOnState();
					if (_needReboot || status == ConStatus.Reconnecting)
						return 0;
					// The handler is created and its error event subscribed once, then reused by
					// later calls.
					if (talkHandler == null)
					{
						talkHandler = new TalkHandlerSDK(conString, deviceName);
						talkHandler.AsyncError += new EventHandler<Peldatro.Camera.TalkHandler.TalkHandlerErrorEventArgs>(talkHandler_AsyncError);
					}
					talkHandler.Start(streamInfo);
					isTalkEnabled = true;
				}
			}
			else
				return base.StartOutAudio();
			return 0;
		}

		private void talkHandler_AsyncError(object sender, Peldatro.Camera.TalkHandler.TalkHandlerErrorEventArgs e)
		{
			// Asynchronous talk errors are wrapped with the connection string and passed to the
			// base async-exception path.
			base.OnAsyncCallException(this, new ExceptionDescription("talkHandler_Error", new Peldatro.Camera.TalkProcessException(conString, e.Error)));
		}

		#region Constructors

		public DeviceDK103M(ConString connectionString) : base(connectionString) { }
		public DeviceDK103M(DeviceInfo deviceInfo, uint channel) : base(deviceInfo, channel) { }
		public DeviceDK103M(ConString connectionString, uint channelNum, DVS_MACHINE_TYPE deviceType,
				 CameraNetworkSettings networkSettings, int deviceID) :
			base(connectionString, channelNum, deviceType, networkSettings, deviceID)
		{
		}
		public DeviceDK103M(SerializationInfo info, StreamingContext context) : base(info, context) { }
		#endregion
	}
}
