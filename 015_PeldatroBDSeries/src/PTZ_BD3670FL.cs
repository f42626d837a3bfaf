using System;
using System.Threading;
using Peldatro.Camera;
using Peldatro.WebSourceView;
using VideoSource;

namespace Peldatro.BDSeries
{
	internal class PTZ_BD3670FL : IAMBDPTZ
	{
		/// <summary>
		/// Degrees-style step applied per tick; up and right are negative, down and left positive.
		/// </summary>
		private const int RotationStep = 3;
		
		private EPTZCommandType currentCommand;
		/// <summary>
		/// Started in the constructor and runs until Dispose, so every instance owns one thread.
		/// </summary>
		private Thread ptzCommandThread;
		/// <summary>
		/// Set by Dispose to end the loop; with no volatile or lock, the loop may see the change
		/// late, and the Join timeout plus Abort covers that.
		/// </summary>
		private bool isGeneralStop;
		
		public delegate void DirectionChangedHandler(int rotation, EPTZFunction ePTZFunction);
		public delegate void ZoomChangedHandler(float zoom);
		public delegate void HomePositionHandler();
		
		/// <summary>
		/// Tick interval in ms. Move commands set 5000/speed (speed 1 gives 5000, 3 gives about
		/// 1666); zoom uses 100; stop resets to 50.
		/// </summary>
		private int sleepTime = 50;
		
		private DirectionChangedHandler directionChangedDelegate = null;
		private ZoomChangedHandler zoomChangedDelegate = null;
		private HomePositionHandler homePositionDelegate = null;
		
		/// <summary>
		///  The status of pan availability.
		/// </summary>
		public bool IsPanSupported { get { return _isPanSupported;} }
		protected bool _isPanSupported = false;
		
		/// <summary>
		///  The status of tilt availability.
		/// </summary>
		public bool IsTiltSupported { get { return _isTiltSupported;} }
		protected bool _isTiltSupported = false;
		
		/// <summary>
		///  The status of zoom availability.
		/// </summary>
		public bool IsZoomSupported { get { return _isZoomSupported;} }
		protected bool _isZoomSupported = false;
		
		public PTZ_BD3670FL()
		{
			_isPanSupported = true;
			_isTiltSupported = true;
			_isZoomSupported = true;
			ptzCommandThread = new Thread(ExecutePTZCommand);
			ptzCommandThread.Start();
		}
		
		/// <summary>
		/// Event for the Pan/Tilt direction
		/// </summary>
		public event DirectionChangedHandler DirectionChanged
		{
			// Lock-free add: retries Combine until CompareExchange succeeds, so concurrent
			// subscribers are not lost.
			add
			{
				DirectionChangedHandler wasDelegate;
				DirectionChangedHandler setDelegate = directionChangedDelegate;
				do
				{
					wasDelegate=setDelegate;
					DirectionChangedHandler  combinedDelegate= System.Delegate.Combine(wasDelegate, value) as DirectionChangedHandler;
					setDelegate = System.Threading.Interlocked.CompareExchange(ref directionChangedDelegate , combinedDelegate, wasDelegate);
				}
				while (setDelegate!=wasDelegate);
			}
			// Same retry loop as add, using Remove.
			remove
			{
				DirectionChangedHandler wasDelegate;
				DirectionChangedHandler setDelegate = directionChangedDelegate;
				do
				{
					wasDelegate=setDelegate;
					DirectionChangedHandler removedDelegate= System.Delegate.Remove(wasDelegate, value) as DirectionChangedHandler;
					setDelegate = System.Threading.Interlocked.CompareExchange(ref directionChangedDelegate, removedDelegate, wasDelegate);
				}
				while (setDelegate!=wasDelegate);
			}
		}
		
		protected virtual void OnDirectionChanged(int rotation, EPTZFunction ePTZFunction)
		{
			// Copy to a local first so an unsubscribe between the null check and the call cannot
			// cause a null reference.
			DirectionChangedHandler handler = directionChangedDelegate;
			if(handler != null)
				handler(rotation, ePTZFunction);
		}
		
		
		/// <summary>
		/// Event for the Zoom changed
		/// </summary>
		public event ZoomChangedHandler ZoomChanged
		{
			add
			{
				ZoomChangedHandler wasDelegate;
				ZoomChangedHandler setDelegate = zoomChangedDelegate;
				do
				{
					wasDelegate=setDelegate;
					ZoomChangedHandler  combinedDelegate= System.Delegate.Combine(wasDelegate, value) as ZoomChangedHandler;
					setDelegate = System.Threading.Interlocked.CompareExchange(ref zoomChangedDelegate , combinedDelegate, wasDelegate);
				}
				while (setDelegate!=wasDelegate);
			}
			remove
			{
				ZoomChangedHandler wasDelegate;
				ZoomChangedHandler setDelegate = zoomChangedDelegate;
				do
				{
					wasDelegate=setDelegate;
					ZoomChangedHandler removedDelegate= System.Delegate.Remove(wasDelegate, value) as ZoomChangedHandler;
					setDelegate = System.Threading.Interlocked.CompareExchange(ref zoomChangedDelegate, removedDelegate, wasDelegate);
				}
				while (setDelegate!=wasDelegate);
			}
		}
		
		protected virtual void OnZoomChanged(float zoom)
		{
			ZoomChangedHandler handler = zoomChangedDelegate;
			if(handler != null)
				handler(zoom);
		}
		
		
		/// <summary>
		/// Event for home position
		/// </summary>
		public event HomePositionHandler HomePosition
		{
			add
			{
				HomePositionHandler wasDelegate;
				HomePositionHandler setDelegate = homePositionDelegate;
				do
				{
					wasDelegate=setDelegate;
					HomePositionHandler  combinedDelegate= System.Delegate.Combine(wasDelegate, value) as HomePositionHandler;
					setDelegate = System.Threading.Interlocked.CompareExchange(ref homePositionDelegate , combinedDelegate, wasDelegate);
				}
				while (setDelegate!=wasDelegate);
			}
			remove
			{
				HomePositionHandler wasDelegate;
				HomePositionHandler setDelegate = homePositionDelegate;
				do
				{
					wasDelegate=setDelegate;
					HomePositionHandler removedDelegate= System.Delegate.Remove(wasDelegate, value) as HomePositionHandler;
					setDelegate = System.Threading.Interlocked.CompareExchange(ref homePositionDelegate, removedDelegate, wasDelegate);
				}
				while (setDelegate!=wasDelegate);
			}
		}
		
		protected virtual void OnHomePosition()
		{
			HomePositionHandler handler = homePositionDelegate;
			if(handler != null)
				handler();
		}
		
		private void ExecutePTZCommand()
		{
			// Clearing here means a Dispose that runs before the thread starts is overwritten and
			// the loop keeps running.
			isGeneralStop = false;
			
			try
			{
				while(!isGeneralStop)
				{
					// StopMoveCommand and any other value fall through the switch, so the thread
					// idles, waking once per sleepTime.
					switch (currentCommand)
					{
						case EPTZCommandType.StartUpCommand:
							OnDirectionChanged(-RotationStep, EPTZFunction.Tilt);
						break;
						case EPTZCommandType.StartDownCommand:
							OnDirectionChanged(RotationStep, EPTZFunction.Tilt);
						break;
						case EPTZCommandType.StartLeftCommand:
							OnDirectionChanged(RotationStep, EPTZFunction.Pan);
						break;
						case EPTZCommandType.StartRightCommand:
							OnDirectionChanged(-RotationStep, EPTZFunction.Pan);
						break;
						case EPTZCommandType.StartPlusZoomCommand:
							OnZoomChanged(0.1f);
						break;
						case EPTZCommandType.StartMinusZoomCommand:
							OnZoomChanged(-0.1f);
						break;
					}
					
					// A new sleepTime takes effect only after the current sleep ends, so after a
					// slow move a stop can take up to 5 s to be noticed.
					Thread.Sleep(sleepTime);
				}
			}
			catch (ThreadAbortException)
			{ }
		}
		
		/// <summary>
		/// The dispose.
		/// </summary>
		public void Dispose()
		{
			// Signals the loop, waits 200 ms, then aborts; an exception from Join or Abort is
			// ignored.
			isGeneralStop = true;
			try
			{
				if(ptzCommandThread != null && !ptzCommandThread.Join(200))
					ptzCommandThread.Abort();
			}
			catch (Exception ex)
			{}
		}
		
		/// <summary>
		/// Move the camera up
		/// </summary>
		/// <param name="speed">Speed range from 1 to 3</param>
		/// <returns>
		/// PTZ_OK = 0 Indicates the operation success 
        /// PTZ_ERROR = 1 Indicates the Operation fail 
        /// PTZ_UNSUPPORTED = 2 Indicates the operation unsupported
		/// </returns>
		public VideoSource.HHERR_CODE Up(int speed)
		{
			// A speed of 0 is ignored to avoid division by zero; a negative speed gives a negative
			// interval, which Thread.Sleep rejects.
			if(speed != 0)
			{
				sleepTime = 5000 / speed;
				currentCommand = EPTZCommandType.StartUpCommand;
			}
			
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}

		/// <summary>
		/// Move the camera down
		/// </summary>
		/// <param name="speed">Speed range from 1 to 3</param>
		/// <returns>
		/// PTZ_OK = 0 Indicates the operation success 
        /// PTZ_ERROR = 1 Indicates the Operation fail 
        /// PTZ_UNSUPPORTED = 2 Indicates the operation unsupported
		/// </returns>
		public VideoSource.HHERR_CODE Down(int speed)
		{
			if(speed != 0)
			{
				sleepTime = 5000 / speed;
				currentCommand = EPTZCommandType.StartDownCommand;
			}
			
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}

		/// <summary>
		/// Move the camera left
		/// </summary>
		/// <param name="speed">Speed range from 1 to 3</param>
		/// <returns>
		/// PTZ_OK = 0 Indicates the operation success 
        /// PTZ_ERROR = 1 Indicates the Operation fail 
        /// PTZ_UNSUPPORTED = 2 Indicates the operation unsupported
		/// </returns>
		public VideoSource.HHERR_CODE Left(int speed)
		{
			if(speed != 0)
			{
				sleepTime = 5000 / speed;
				currentCommand = EPTZCommandType.StartLeftCommand;
			}
			
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}

		/// <summary>
		/// Move the camera right
		/// </summary>
		/// <param name="speed">Speed range from 1 to 3</param>
		/// <returns>
		/// PTZ_OK = 0 Indicates the operation success 
        /// PTZ_ERROR = 1 Indicates the Operation fail 
        /// PTZ_UNSUPPORTED = 2 Indicates the operation unsupported
		/// </returns>
		public VideoSource.HHERR_CODE Right(int speed)
		{
			if(speed != 0)
			{
				sleepTime = 5000 / speed;
				currentCommand = EPTZCommandType.StartRightCommand;
			}
			
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}

		/// <summary>
		/// Stop move the camera up
		/// </summary>
		/// <returns>
		/// PTZ_OK = 0 Indicates the operation success 
        /// PTZ_ERROR = 1 Indicates the Operation fail 
        /// PTZ_UNSUPPORTED = 2 Indicates the operation unsupported
		/// </returns>
		public VideoSource.HHERR_CODE StopUp()
		{
			// All stop methods reset to the same idle state regardless of which movement is
			// running.
			sleepTime = 50;
			currentCommand = EPTZCommandType.StopMoveCommand;
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}

		/// <summary>
		/// Stop move the camera down
		/// </summary>
		/// <returns>
		/// PTZ_OK = 0 Indicates the operation success 
        /// PTZ_ERROR = 1 Indicates the Operation fail 
        /// PTZ_UNSUPPORTED = 2 Indicates the operation unsupported
		/// </returns>
		public VideoSource.HHERR_CODE StopDown()
		{
			sleepTime = 50;
			currentCommand = EPTZCommandType.StopMoveCommand;
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}

		/// <summary>
		/// Stop move the camera left
		/// </summary>
		/// <returns>
		/// PTZ_OK = 0 Indicates the operation success 
        /// PTZ_ERROR = 1 Indicates the Operation fail 
        /// PTZ_UNSUPPORTED = 2 Indicates the operation unsupported
		/// </returns>
		public VideoSource.HHERR_CODE StopLeft()
		{
			sleepTime = 50;
			currentCommand = EPTZCommandType.StopMoveCommand;
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}

		/// <summary>
		/// Stop move the camera right
		/// </summary>
		/// <returns>
		/// PTZ_OK = 0 Indicates the operation success 
        /// PTZ_ERROR = 1 Indicates the Operation fail 
        /// PTZ_UNSUPPORTED = 2 Indicates the operation unsupported
		/// </returns>
		public VideoSource.HHERR_CODE StopRight()
		{
			sleepTime = 50;
			currentCommand = EPTZCommandType.StopMoveCommand;
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}

		/// <summary>
		/// Zoom In
		/// </summary>
		/// <returns>
		/// PTZ_OK = 0 Indicates the operation success 
        /// PTZ_ERROR = 1 Indicates the Operation fail 
        /// PTZ_UNSUPPORTED = 2 Indicates the operation unsupported
		/// </returns>
		public VideoSource.HHERR_CODE ZoomPlus()
		{
			// Zoom ticks every 100 ms at 0.1 per tick, i.e. 1.0 per second.
			sleepTime = 100;
			currentCommand = EPTZCommandType.StartPlusZoomCommand;
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}

		/// <summary>
		/// Stop Zoom In
		/// </summary>
		/// <returns>
		/// PTZ_OK = 0 Indicates the operation success 
        /// PTZ_ERROR = 1 Indicates the Operation fail 
        /// PTZ_UNSUPPORTED = 2 Indicates the operation unsupported
		/// </returns>
		public VideoSource.HHERR_CODE StopZoomPlus()
		{
			sleepTime = 50;
			currentCommand = EPTZCommandType.StopMoveCommand;
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}

		/// <summary>
		/// Zoom Out
		/// </summary>
		/// <returns>
		/// PTZ_OK = 0 Indicates the operation success 
        /// PTZ_ERROR = 1 Indicates the Operation fail 
        /// PTZ_UNSUPPORTED = 2 Indicates the operation unsupported
		/// </returns>
		public VideoSource.HHERR_CODE ZoomMinus()
		{
			sleepTime = 100;
			currentCommand = EPTZCommandType.StartMinusZoomCommand;
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}

		/// <summary>
		/// Stop Zoom Out
		/// </summary>
		/// <returns>
		/// PTZ_OK = 0 Indicates the operation success 
        /// PTZ_ERROR = 1 Indicates the Operation fail 
        /// PTZ_UNSUPPORTED = 2 Indicates the operation unsupported
		/// </returns>
		public VideoSource.HHERR_CODE StopZoomMinus()
		{
			sleepTime = 50;
			currentCommand = EPTZCommandType.StopMoveCommand;
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}
		
		
		/// <summary>
		/// Preset a predefined position (pan/tilt/zoom)
		/// </summary>
		/// <param name="id">The predefined position Id</param>
		/// <returns>
		/// PTZ_OK = 0 Indicates the operation success 
        /// PTZ_ERROR = 1 Indicates the Operation fail 
        /// PTZ_UNSUPPORTED = 2 Indicates the operation unsupported
		/// </returns>
		public VideoSource.HHERR_CODE GoToPreset(int id)
		{
			// Ignores id: every preset request raises HomePosition.
			OnHomePosition();
			
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}
		
		/// <summary>
		/// Stop moving.
		/// </summary>
		public VideoSource.HHERR_CODE Stop()
		{
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}
		
		/// <summary>
		/// IrisPlus.
		/// </summary>
		public VideoSource.HHERR_CODE IrisPlus()
		{
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}
		
		/// <summary>
		/// IrisMinus.
		/// </summary>
		public VideoSource.HHERR_CODE IrisMinus()
		{
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}
		
		/// <summary>
		/// FocusPlus.
		/// </summary>
		public VideoSource.HHERR_CODE FocusPlus()
		{
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}
		
		/// <summary>
		/// FocusMinus.
		/// </summary>
		public VideoSource.HHERR_CODE FocusMinus()
		{
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}
		
		/// <summary>
		/// StopIrisPlus.
		/// </summary>
		public VideoSource.HHERR_CODE StopIrisPlus()
		{
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}
		
		/// <summary>
		/// StopIrisMinus.
		/// </summary>
		public VideoSource.HHERR_CODE StopIrisMinus()
		{
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}
		
		/// <summary>
		/// StopFocusPlus.
		/// </summary>
		public VideoSource.HHERR_CODE StopFocusPlus()
		{
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}
		
		/// <summary>
		/// StopFocusMinus.
		/// </summary>
		public VideoSource.HHERR_CODE StopFocusMinus()
		{
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}
		
		
		/// <summary>
		/// Turn on brush of the camera.
		/// </summary>
		/// <returns>
		/// PTZ_OK = 0 Indicates the operation success 
        /// PTZ_ERROR = 1 Indicates the Operation fail 
        /// PTZ_UNSUPPORTED = 2 Indicates the operation unsupported
		/// </returns>
		public VideoSource.HHERR_CODE BrushOn()
		{
			// The remaining operations do nothing here and report success so callers treat them as
			// done.
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}
		
		/// <summary>
		/// Turn off brush of the camera.
		/// </summary>
		/// <returns>
		/// PTZ_OK = 0 Indicates the operation success 
        /// PTZ_ERROR = 1 Indicates the Operation fail 
        /// PTZ_UNSUPPORTED = 2 Indicates the operation unsupported
		/// </returns>
		public VideoSource.HHERR_CODE BrushOff()
		{
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}

		/// <summary>
		/// Turn on lamp of the camera.
		/// </summary>
		/// <returns>
		/// PTZ_OK = 0 Indicates the operation success 
        /// PTZ_ERROR = 1 Indicates the Operation fail 
        /// PTZ_UNSUPPORTED = 2 Indicates the operation unsupported
		/// </returns>
		public VideoSource.HHERR_CODE LampOn()
		{
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}
		
		/// <summary>
		/// Turn off lamp of the camera.
		/// </summary>
		/// <returns>
		/// PTZ_OK = 0 Indicates the operation success 
        /// PTZ_ERROR = 1 Indicates the Operation fail 
        /// PTZ_UNSUPPORTED = 2 Indicates the operation unsupported
		/// </returns>
		public VideoSource.HHERR_CODE LampOff()
		{
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}
		
		/// <summary>
		/// Fast focus and white balance. (NEW-101 and after)
		/// </summary>
		/// <returns>
		/// PTZ_OK = 0 Indicates the operation success 
        /// PTZ_ERROR = 1 Indicates the Operation fail 
        /// PTZ_UNSUPPORTED = 2 Indicates the operation unsupported
		/// </returns>
		public VideoSource.HHERR_CODE AutoFocus()
		{
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}
		
		
		/// <summary>
		/// Preset a fixed position
		/// </summary>
		/// <param name="id">The fixed position Id</param>
		/// <returns>
		/// PTZ_OK = 0 Indicates the operation success 
        /// PTZ_ERROR = 1 Indicates the Operation fail 
        /// PTZ_UNSUPPORTED = 2 Indicates the operation unsupported
		/// </returns>
		public VideoSource.HHERR_CODE FixedPreset(int id)
		{
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}
		
		/// <summary>
		/// Remove a preset
		/// </summary>
		/// <param name="id">The preset Id</param>
		/// <returns>
		/// PTZ_OK = 0 Indicates the operation success 
        /// PTZ_ERROR = 1 Indicates the Operation fail 
        /// PTZ_UNSUPPORTED = 2 Indicates the operation unsupported
		/// </returns>
		public VideoSource.HHERR_CODE RemovePreset(int id)
		{
			return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
		}
	}
}
