/*
 * Base for camera stream sources that receive media on their own worker thread and pass each frame
 * to subscribers. Start creates a thread that runs the subclass's WorkerThread, along with a stop
 * event that Stop and SignalToStop set. Stop waits up to two seconds for the thread and then
 * aborts it. Subclasses call OnNewFrame for each frame; it updates the shared StreamInfo counters,
 * records the time of the last video frame and keeps the ping timer running. Timer ticks go to the
 * subclass's abstract pingTimer_Elapsed, and state changes go out through
 * OnCameraStreamStateChanged.
 */
using System;
using System.Drawing.Imaging;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using Peldatro.Camera;
using Peldatro.CameraStream;
using log4net;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;

namespace Peldatro.WebSourceView
{
	public abstract class WebSource : IWebSource, IDisposable
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		protected string source = "";
		protected CameraEventHandler newFrame = null;
		protected StreamState curState = StreamState.Stopped;
		private CameraStreamStateChangedHandler cameraStreamStateChanged = null;
		/// <summary>
		/// Milliseconds; serves as the ping timer interval, and a value of zero or less keeps
		/// StartPingTimer from starting the timer.
		/// </summary>
		protected int videoLostTimeout = 10000; // 10 sec
		/// <summary>
		/// Reset whenever the timer starts and on every video frame; stays MinValue until one of
		/// these happens.
		/// </summary>
		protected DateTime lastSuccessReadTime = DateTime.MinValue;
		protected System.Timers.Timer pingTimer = new System.Timers.Timer();
		/// <summary>
		/// Set once StartPingTimer has attached the Elapsed handler, so it is attached only once;
		/// until then the VideoLostTimeout setter stores the value without starting the timer.
		/// </summary>
		private bool isPingTimerInit = false;
		protected ConString connectingParams = null;
		protected Thread thread = null;
		protected ManualResetEvent stopEvent = null;
		/// <summary>
		/// Makes concurrent Stop calls run one at a time, so only one caller signals, joins or
		/// aborts the thread.
		/// </summary>
		protected object stopSyncObj = new object();

		protected StreamInfo streamInfo = null;
		protected int lostVideoFrameCount = 0;
		protected int dropVideoFrameCount = 0;
		protected int dropAudioFrameCount = 0;
		protected Exception fatalError = null;
		protected bool isLostFrameAllowed = false;
		protected string streamStateChangeNote = "";
		protected string id = Guid.NewGuid().ToString();
		
		public event CameraEventHandler NewFrame
		{
			// Removing before adding keeps a delegate from being subscribed twice, so each handler
			// gets a frame once; Synchronized locks on the instance.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{ newFrame -= value; newFrame += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ newFrame -= value; }
		}

		public event CameraStreamStateChangedHandler CameraStreamStateChanged
		{
			// Unlike NewFrame, adding the same handler twice makes it run twice per change.
			add { cameraStreamStateChanged += value; }
			remove { cameraStreamStateChanged -= value; }
		}

		public int VideoLostTimeout
		{
			get{ return videoLostTimeout; }
			set 
			{ 
				// While the timer runs, a value of zero or less stops it; any other value is
				// passed straight to Interval.
				if (pingTimer.Enabled)
				{
					if (value <= 0)
						pingTimer.Stop();
					else
						pingTimer.Interval = value;
				}
				else if (value > 0 && isPingTimerInit)
				{
					// The timer is stopped but already wired, so restarting it with a fresh
					// last-read time keeps the first tick from seeing an old gap.
					pingTimer.Interval = value;
					lastSuccessReadTime = DateTime.Now;
					pingTimer.Start();
				}
				// Stored even when zero or less, which stops later StartPingTimer calls from
				// starting the timer.
				videoLostTimeout = value; 
			}
		}

		public StreamInfo StreamInfo
		{
			get { return streamInfo; }
		}
		
		/// <summary>
		/// длина очереди пришедших кадров с видео в буффере ФИЛЬТРА DirectShow
		/// </summary>
		public virtual int VideoBufferQueueLength
		{
			get { return 0;	}
		}
		
		/// <summary>
		/// длина очереди пришедших кадров с аудио в буффере ФИЛЬТРА DirectShow
		/// </summary>
		public virtual int AudioBufferQueueLength
		{
			get { return 0; }
		}

		/// <summary>
		/// длина очереди пакетов с видео
		/// </summary>
		public virtual int VideoPacketQueueLength
		{
			get { return 0; }
		}
		
		/// <summary>
		/// длина очереди пакетов с аудио
		/// </summary>
		public virtual int AudioPacketQueueLength
		{
			get { return 0; }
		}
		
		/// <summary>
		/// длина очереди декодированных кадров с видео
		/// </summary>
		public virtual int VideoFrameQueueLength
		{
			get { return 0; }
		}
		
		/// <summary>
		/// длина очереди декодированных кадров с аудио
		/// </summary>
		public virtual int AudioFrameQueueLength
		{
			get { return 0; }
		}

		/// <summary>
		/// суммарное количество принятых видео кадров
		/// </summary>
		public virtual int VideoFrameTotal
		{
			get
			{
				// streamInfo is null after the parameterless constructor.
				if (streamInfo==null) 
					return 0; 
				return streamInfo.VideoFrameCount; 
			}
		}
		
		/// <summary>
		/// суммарное количество принятых аудио кадров
		/// </summary>
		public virtual int AudioFrameTotal
		{
			get
			{
				if (streamInfo==null) 
					return 0; 
				return streamInfo.AudioFrameCount; 
			}
		}
		
		/// <summary>
		/// количество потерянных видеокадров
		/// </summary>
		public virtual int LostVideoFrameCount
		{
			get { return lostVideoFrameCount; }
		}
		
		/// <summary>
		/// количество сброшенных видеокадров
		/// </summary>
		public virtual int DropVideoFrameCount
		{
			get { return dropVideoFrameCount; }
		}
		
		/// <summary>
		/// количество сброшенных аудиокадров
		/// </summary>
		public virtual int DropAudioFrameCount
		{
			get { return dropAudioFrameCount; }
		}

		/// <summary>
		/// фатальная ошибка в потоке
		/// </summary>
		public Exception FatalError
		{
			get { return fatalError; }
		}

		/// <summary>
		/// текущее состояние камеры
		/// </summary>
		public virtual StreamState StreamState
		{
			get { return curState; }
		}

		/// <summary>
		/// разрешена ли потеря кадров
		/// </summary>
		public virtual bool IsLostFrameAllowed
		{
			get { return isLostFrameAllowed; }
			set { isLostFrameAllowed = value; }
		}

		/// <summary>
		/// разрешение видео потока
		/// </summary>
		public virtual VideoSource.VideoResolution Resolution
		{
			get { return null; }
		}
		
		/// <summary>
		/// текущая частота видео кадров
		/// </summary>
		public virtual int VideoFrameRate
		{
			get { return 0; }
		}

		/// <summary>
		/// битрейт, с которым получается аудио
		/// </summary>
		public virtual int AudioBitrate
		{
			get { return 0; }
		}

		public string ID
		{
			get { return id; }
		}

		/// <summary>
		/// Start and the log calls read connectingParams.ip, so connectingParams must be set before
		/// Start.
		/// </summary>
		public WebSource(string source, 
			ConString connectingParams, 
			StreamInfo streamInfo)
		{
			this.connectingParams = connectingParams;
			this.streamInfo = streamInfo;
			this.source = source;
		}

		public WebSource()
		{
		}

		protected abstract void WorkerThread();

		/// <summary>
		/// Attaches Elapsed only on the first call, and later calls only restart a stopped timer;
		/// for example, a timeout of 10000 gives a 10 s interval from now.
		/// </summary>
		protected void StartPingTimer()
		{
			if (videoLostTimeout > 0)
			{
				if (pingTimer != null && !isPingTimerInit)
				{
					pingTimer.Interval = videoLostTimeout;
					pingTimer.Elapsed += new ElapsedEventHandler(pingTimer_Elapsed);
					isPingTimerInit = true;
				}
				if (pingTimer != null && !pingTimer.Enabled)
				{
					lastSuccessReadTime = DateTime.Now;
					pingTimer.Start();
				}
			}
		}
		
		protected abstract void pingTimer_Elapsed(object sender, ElapsedEventArgs e);

		public virtual void Start()
		{
			// thread is cleared only by Dispose, so after the first call Start does nothing, even
			// once Stop has run.
			if ( thread == null )
			{
				stopEvent = new ManualResetEvent( false );
				thread = new Thread( new ThreadStart( WorkerThread ) );
				thread.CurrentCulture = thread.CurrentUICulture = Peldatro.ApplicationEnviroment.ApplicationEnviroment.AppCulture;
				thread.Name = "получение видео от " + connectingParams.ip + " " + source;
				
				if (log.IsDebugEnabled)
					log.Debug(string.Format(Messages.Log_SourceWorkerThreadStart, 
											connectingParams.ip, connectingParams.port));
				thread.Start( );
			}
		}

		/// <summary>
		/// Does not block: signals the worker and reports Stopped without waiting for the thread,
		/// and repeated calls send no second notification.
		/// </summary>
		public virtual void SignalToStop()
		{
			if (pingTimer != null)
				pingTimer.Stop();
			
			if (stopEvent != null)
				stopEvent.Set( );

			if (curState != StreamState.Stopped)
			{
				curState = StreamState.Stopped;
				OnCameraStreamStateChanged(curState, streamStateChangeNote);
			}
		}

		/// <summary>
		/// Blocking counterpart of SignalToStop; it leaves curState unchanged.
		/// </summary>
		public virtual void Stop()
		{
			if (pingTimer != null)
				pingTimer.Stop();
			
			bool bInvokeLog = false;
			lock (stopSyncObj)
			{
				if (stopEvent != null)
					stopEvent.Set( );

				bInvokeLog = (thread != null);
				// An unstarted thread is skipped because Join would throw on it; a worker that
				// ignores the stop event for 2000 ms is aborted.
				if (bInvokeLog					
					&& thread.ThreadState != ThreadState.Unstarted
					&& !thread.Join( 2000 ))
				{
					thread.Abort( );
				}
			}
			// Logging runs after the lock is released, and only when a thread existed.
			if (bInvokeLog && log.IsDebugEnabled)
				log.Debug(string.Format(Messages.Log_SourceWorkerThreadStop, connectingParams.ip, connectingParams.port));
		}

		public virtual void Pause()
		{
		}
		
		public virtual void Resume()
		{
		}

		protected virtual void OnNewFrame(StreamFrame frame)
		{
			// Only these four codecs count as video, and other frames count as audio when IsAudio
			// is set; for example, a 1500-byte audio frame adds one to AudioFrameCount, sets
			// AudioFrameLength to 1500 and adds 1500 to ByteCount.
			if (frame.Type == FrameType.VideoMJPG ||
				frame.Type == FrameType.VideoMPEG4 ||
				frame.Type == FrameType.VideoMPEG42 ||
				frame.Type == FrameType.VideoH264)
			{
				streamInfo.VideoFrameCount++;
			}
			else if (frame.IsAudio)
			{
				streamInfo.AudioFrameCount++;
				streamInfo.AudioFrameLength = frame.Length;
			}
			streamInfo.ByteCount += frame.Length;

			// This test uses IsVideo rather than the codec list above.
			if (frame.IsVideo)
				lastSuccessReadTime = DateTime.Now;

			// Restarts a timer that was stopped while the stream is not Stopped.
			if (!pingTimer.Enabled && curState != StreamState.Stopped) 
				pingTimer.Start();

			// Copying to a local keeps the delegate from going null between the check and the call
			// if a handler unsubscribes.
			CameraEventHandler handler = newFrame;
			if (handler != null)
			{
				// Subscriber exceptions are published and swallowed, so one bad handler does not
				// end the worker; ThreadAbortException is not published, and the runtime rethrows
				// it when the catch ends, so an abort from Stop still proceeds.
				try
				{
					handler(this, frame);
				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception err)
				{
					ExceptionManager.Publish(new NewFrameProcessingException(connectingParams, err));
				}
			}
		}

		protected void OnCameraStreamStateChanged(StreamState state, string note = "")
		{
			CameraStreamStateChangedHandler handler = cameraStreamStateChanged;
			if (handler != null)
			{
				try
				{
					handler(state, note);
				}
				catch (Exception err)
				{
					ExceptionManager.Publish(new OnCameraStreamStateChangedException(connectingParams, err));
				}
			}
		}

		/// <summary>
		/// Stop runs first so the worker ends before the timer and event are released; the newly
		/// created Elapsed delegate still detaches the original because delegate equality compares
		/// target and method.
		/// </summary>
		public virtual void Dispose()
		{
			try
			{
				Stop();

				if (pingTimer != null)
				{
					pingTimer.Elapsed -= new ElapsedEventHandler(pingTimer_Elapsed);
					pingTimer.Dispose();
					pingTimer = null;
				}

				thread = null;

				if (stopEvent != null)
				{
					stopEvent.Close();
					stopEvent = null;
				}
			}
			catch (Exception err)
			{
				ExceptionManager.Publish(err);
			}
		}
	}

}
