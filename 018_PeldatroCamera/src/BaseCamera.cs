/*
 * Defines the shared base for every network camera type. It holds the connection settings and
 * connection status, raises status, stream and frame events, and supplies default behaviour that
 * concrete camera classes override. Motion, input and audio alarms share one pattern: a detector
 * report changes a raw flag, a poll timer asks CheckAlarmStatus again while the alarm lasts, and a
 * per-source delay timer postpones the "off" notification, which subscribers receive
 * asynchronously. Frames pass through a time-sorted pre-buffer: RecieveFrame stores a copy and
 * releases a semaphore, a sender thread forwards frames in time order, and a cleaner thread, woken
 * by each key frame, drops whole old groups and recycles the frame objects. Connecting runs on one
 * background thread that retries until success, deadline or disposal, and reboots and reconnects
 * are routed through it, while PTZ tours step through preset rows on a timer.
 */
namespace Peldatro.Camera {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Windows.Forms;
    using log4net;
    using Microsoft.ApplicationBlocks.ExceptionManagement;
    using Peldatro.ApplicationEnviroment;
    using Peldatro.AudioFilter;
    using Peldatro.CameraStream;
    using Peldatro.DirectShowFilterInterfaces;
    using Peldatro.FFmpegWrapper;
    using static Peldatro.FFmpegWrapper.FFmpeg52;
    using Peldatro.MotionDetection;
    using Peldatro.Player;
    using Peldatro.RecordFileStream;
    using VideoSource;
    using Timer = System.Timers.Timer;

    /// <summary>
    /// Instances are serialized with the binary formatter. Fields without NonSerialized travel with
    /// the object. NonSerialized fields come back as null, false or zero, because field
    /// initializers do not run during deserialization, and RestoreNonSerializedFields puts back
    /// only two of them.
    /// </summary>
    [Serializable]
    public abstract class BaseCamera : IAMCamera, IDisposable, ICloneable {
        private static readonly ILog log = LogManager.GetLogger(typeof(BaseCamera));

        #region константы

        /// <summary>
        /// Lower bounds, in seconds, for the alarm-off delays. The ProgramMotionDetectionDelay,
        /// ProgramInputDetectionDelay and ProgramAudioDetectionDelay setters raise any smaller
        /// value to these, so assigning 2 stores 5.
        /// </summary>
        public const ushort ProgramMotionDetectionDelayMin = 5;
        public const ushort ProgramInputDetectionDelayMin = 5;
        public const ushort ProgramAudioDetectionDelayMin = 5;
        /// <summary>
        /// Lower bound used by CommonProgramDelay. Because it is zero, the comparison there cannot
        /// change a ushort value.
        /// </summary>
        protected const ushort commonProgramDelayMin = 0;
        public const ushort DurationClosureOutputContactDefault = 6000;

        #endregion

        #region статичные поля

        /// <summary>
        /// These counters are static, so every camera instance shares them. Each timer handler
        /// increments its counter on entry and decrements it in a finally block. A value therefore
        /// shows how many calls of that handler are running at that moment across the whole
        /// process, and it returns to zero once they all finish.
        /// </summary>
        public  static int RebootTimeFinishedTimerElapsedTotal           = 0;
        public  static int CheckMotionAlarmTimerElapsedCount             = 0;
        public  static int ProgramMotionDelayTimerElapsedCount           = 0;
        public  static int CheckInputAlarmTimerElapsedCount              = 0;
        public  static int ProgramInputDelayTimerElapsedCount            = 0;
        public  static int CheckAudioAlarmTimerElapsedCount              = 0;
        public  static int ProgramAudioDelayTimerElapsedCount            = 0;
        public static int OutPinsOpenTimerElapsedCount                  = 0;
        #endregion

        #region поля

        #region полями Нетрегестрированные конструкторов

        /// <summary>
        /// Seconds between alarm-status polls while an alarm is on. The poll timers are built with
        /// an interval of 3 * 1000 + 1 = 3001 ms.
        /// </summary>
        protected readonly  uint                      checkAlarmTimerInterval       = 3;//интервал таймера проверки статуса тревог (в секундах)
        /// <summary>
        /// There is one lock per alarm source. The detector handler, the poll handler and the delay
        /// handler for that source all run under it, so a report, a poll and a deferred "off" for
        /// the same source never interleave. The lock is reentrant, which lets a poll handler call
        /// the detector handler while already holding it.
        /// </summary>
        [NonSerialized]
        private  object                               motionDetectorAlarmLock       = new object();
        [NonSerialized]
        protected DateTime                            lastMotionDetectionAlarmTime  = DateTime.MinValue;
        [NonSerialized]
        private object                                inputDetectionAlarmLock       = new object();
        [NonSerialized] 
        protected DateTime                            lastInputDetectionAlarmTime   = DateTime.MinValue;
        [NonSerialized]
        private object                                audioDetectorAlarmLock        = new object();
        [NonSerialized] 
        protected DateTime                            lastAudioDetectionAlarmTime   = DateTime.MinValue;
        /// <summary>
        /// ожидание (в секундах), после которого сбрасывается тревога детектора движения
        /// </summary>  
        protected List<ushort> programMotionDetectionDelayList =new List<ushort>()
                                                                    { ProgramMotionDetectionDelayMin};
        /// <summary>
        /// A single delay covers every input number, unlike motion, which keeps one delay per
        /// detector number.
        /// </summary>
        protected ushort programInputDetectionDelay = ProgramInputDetectionDelayMin;     // ожидание (в секундах), после которого сбрасывается тревога датчика
        protected ushort programAudioDetectionDelay = ProgramAudioDetectionDelayMin;     // ожидание (в секундах), после которого сбрасывается тревога детектора звука
        /// <summary>
        /// CloseOutputContact looks up programs here by NumberContact. While the array is empty,
        /// every call there throws ArgumentOutOfRangeException.
        /// </summary>
        protected OutputContactProgram[] outputContactProgramList = new OutputContactProgram[0];

        /// <summary>
        /// Raw state from the latest motion report. It is compared with each incoming report to
        /// tell the start, end or continuation of an alarm apart.
        /// </summary>
        [NonSerialized]
        protected bool                                isMotionDetectionAlarmOn;
        /// <summary>
        /// True from the moment an "on" notification is sent until the matching "off" is sent,
        /// whether at once or from the delay timer. It keeps subscribers from getting two "on" or
        /// two "off" notifications in a row.
        /// </summary>
        [NonSerialized]
        protected bool                                isMotionDetectionAlarmOnRaised;
        /// <summary>
        /// One-shot poll timer, created on the first motion alarm and reused afterwards. While the
        /// alarm stays on, it has CheckAlarmStatus asked for the current state every 3001 ms.
        /// </summary>
        [NonSerialized]
        protected Timer                               checkMotionDetectionAlarmTimer;
        [NonSerialized]
        protected bool                                isInputDetectionAlarmOn;
        [NonSerialized]
        protected bool                                isInputDetectionAlarmOnRaised;
        [NonSerialized]
        protected Timer                               checkInputDetectionAlarmTimer;
        [NonSerialized]
        protected bool                                isAudioDetectionAlarmOn;
        [NonSerialized]
        protected bool                                isAudioDetectionAlarmOnRaised;
        [NonSerialized]
        protected Timer                               checkAudioDetectionAlarmTimer;
        /// <summary>
        /// One-shot timer that defers the "off" notification by the configured delay. The deferred
        /// notification uses the callback and the sender and arguments stored in the fields next to
        /// it.
        /// </summary>
        [NonSerialized]
        protected Timer                               programMotionDetectionDelayTimer;
        /// <summary>
        /// Copy of the subscriber delegate taken when the "off" report arrived. Handlers added or
        /// removed during the delay therefore do not change who receives that deferred "off".
        /// </summary>
        [NonSerialized]
        protected AlarmStatusChangedHandler           programMotionDetectionDelayCallback;
        [NonSerialized]
        protected ProgramDelayParam                   programMotionDetectionDelayParam;
        [NonSerialized]
        protected Timer                               programInputDetectionDelayTimer;
        [NonSerialized]
        protected AlarmStatusChangedHandler           programInputDetectionDelayCallback;
        [NonSerialized]
        protected ProgramDelayParam                   programInputDetectionDelayParam;
        [NonSerialized]
        protected Timer                               programAudioDetectionDelayTimer;
        [NonSerialized]
        protected AlarmStatusChangedHandler           programAudioDetectionDelayCallback;
        [NonSerialized]
        protected ProgramDelayParam                   programAudioDetectionDelayParam;
        #endregion

        private readonly    bool          isDebug;
        private             bool          disposed            = false;
        protected           ConnectionMethods
                            ConnMethod;
        /// <summary>
        /// Extra work the connect thread performs after connecting. ConnectWithAdditionalFunction
        /// only ORs flags into it, so once VideoStream has been requested, it stays requested for
        /// later connect loops run by this class.
        /// </summary>
        [NonSerialized]
        protected ConnectAdditionalFunction
                    connectAdditionalFunction                   = ConnectAdditionalFunction.None;
        [NonSerialized]
        protected           bool          _isCameraMoving     = false;
        [NonSerialized]
        protected           object             videoStreamLockObject = new object();
        /// <summary>
        /// Set when a reboot or a DoReconnect status interrupts a session. RebootTimeFinished reads
        /// both flags to decide whether to reconnect and whether to reopen the video stream, then
        /// clears them.
        /// </summary>
        [NonSerialized]
        protected           bool               _needConnectFl        = false;
        [NonSerialized]
        protected           bool               _needGetVideoStreamFl = false;
                                                                  
        protected           bool               _needReconnect        = false;
        protected           bool               _needReboot           = false;
        [NonSerialized]
        protected           bool               userDisconnectedFlag  = false;
        protected           int                cameraID;

        /// <summary>
        /// Only one connect thread runs at a time. ConnectWithAdditionalFunction starts a new one
        /// only while this is null, and the thread sets it back to null in its finally block.
        /// </summary>
        [NonSerialized]
        private             Thread             ConnectThread         = null;
        [NonSerialized]
        protected           ManualResetEventSlim
                                               awaitReconnectEvent   = new ManualResetEventSlim(false);
        [NonSerialized]
        protected           string             templateName          = "";
        [NonSerialized]
        protected           int                _uploadPercent        = 0;
        [NonSerialized]
        protected           string             _uploadPath           = "";
        /// <summary>
        /// Starts signalled. ConnectThreadAbort holds it for the whole abort, so concurrent aborts
        /// of the connect thread run one after another.
        /// </summary>
        [NonSerialized]
        private             AutoResetEvent     connectTreadBusy      = new AutoResetEvent(true);
        /// <summary>
        /// Deadline checked at the top of each connect attempt. DateTime.MaxValue means there is no
        /// limit.
        /// </summary>
        [NonSerialized]
        private             DateTime           finishConnectTime     = default(DateTime);

        /// <summary>
        /// Created on the first GetPicture call from the resolution at that moment. It is kept
        /// until picture capturing is turned off.
        /// </summary>
        [NonSerialized]                         
        private             VideoDecoder       videoDecoder;
        [NonSerialized]                         
        protected           UserSecurityLevelType
                                               securityLevel;
        protected           ConStatus          _beforeRebootStatus   = ConStatus.Disconnect;
        /// <summary>
        /// Encoded video frames that GetPicture decodes together into one still image. The list is
        /// copied and cleared under a lock on the list itself.
        /// </summary>
        [NonSerialized]
        protected           List<byte[]>       pictureBuffer         = new List<byte[]>();
        protected           FirmwareVersion    _FirmwareVersion;
        [NonSerialized]
        private             FirmwareVersion    _WebServerVersion;
        [NonSerialized]
        private             FirmwareVersion    _ActivexVersion;

        /// <summary>
        /// Starts signalled and acts as a mutex around ConnectWithAdditionalFunction, so concurrent
        /// callers update the deadline and the flags one at a time.
        /// </summary>
        [NonSerialized]
        private             AutoResetEvent     getVideoStreamWaitEvent      = new AutoResetEvent(true);
        /// <summary>
        /// Serialized with the camera, and also stored separately through WriteCameraTypeParameters
        /// and ReadCameraTypeParameters.
        /// </summary>
        private             CameraSpecialParams
                                               specialParams                  = new CameraSpecialParams();
        /// <summary>
        /// Placeholder controller used until another is assigned through PtzController.
        /// WasherConfiguration and the washer helpers call whatever controller is stored here.
        /// </summary>
        [NonSerialized]
        protected           IPTZController     ptzController                  = new PTZControllerDummy();
        [NonSerialized]
        private             WasherConfiguration
                                               washerConfiguration;
        /// <summary>
        /// A separate flag means a null configuration is cached too. Once the controller has been
        /// asked, the getter does not ask again until WasherConfigurationReset clears the flag.
        /// </summary>
        [NonSerialized]
        private             bool               washerConfigurationIsInit      = false;

        /// <summary>
        /// Both fields are created again because, after binary deserialization, NonSerialized
        /// fields hold null instead of their initializer values.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        private void RestoreNonSerializedFields(System.Runtime.Serialization.StreamingContext context)
        {
            videoStreamLockObject = new object();
            ptzController = new PTZControllerDummy();
        }
        #region PTZ

        /// <summary>
        /// Drives a preset tour. It is null when no tour has been started, and again after StopTour
        /// closes it.
        /// </summary>
        [NonSerialized]
        protected           Timer              PTZ_Timer                      = null;
        /// <summary>
        /// Rows of the current tour. Each row needs integer NumP and waitTime columns, which
        /// PTZ_Timer_Elapsed reads.
        /// </summary>
        [NonSerialized]
        protected           DataRow[]          inTourInfo                     = null;
        [NonSerialized]
        protected           int                curPresetNum                   = 0;
        [NonSerialized] 
        private int                            _defaultTour                   = 0;

        /// <summary>
        /// Number of the running tour, or -1 when there is none. UserPTZLastTimeAction uses -1 to
        /// decide whether a manual action interrupts a tour.
        /// </summary>
        [NonSerialized]
        private int							   _tourStarted					= -1;
        [NonSerialized]
        private DateTime                       _UserPTZLastTimeAction;
        [NonSerialized]
        protected           DataSet            _PresetConfig;
        [NonSerialized]
        protected           PTZAction          _ActionOnPTZEvent;
        #endregion

        #region volumes
        /// <summary>
        /// Last lamp and brush states sent to the PTZ controller. The setters compare against
        /// these, so a command is sent only when the state changes.
        /// </summary>
        bool                                   lamp;
        bool                                   brush;
		#endregion 
        #region working fa
        [NonSerialized]
                            StreamState        videoStreamState               = StreamState.Undefined;
        #endregion working fa

        #region Registered4Constructor

        /// <summary>
        /// Exposed through ptzCtrl and used by Lamp, Brush and the tour timer. Disconnect disposes
        /// it and sets it to null.
        /// </summary>
        [NonSerialized]
        protected           IAMPTZ             _ptzCtrl;
        protected           ConString          _conString                     = new ConString();
        /// <summary>
        /// Clone of the connection string taken at each Connect, kept apart from the live
        /// conString.
        /// </summary>
        [NonSerialized]
                            ConString          oldConString                   = new ConString();
        /// <summary>
        /// Changed through the status property, so every change raises CamStatusChanged. Dispose
        /// leaves it at ConStatus.Dispose, which also ends the connect loop.
        /// </summary>
        protected           ConStatus          _status                        = ConStatus.Disconnect;
        protected           CameraNetworkSettings
                                               networkSettings                = new CameraNetworkSettings();
        protected           object             _CamID                         = new object();
        protected           CamType            _type;
        protected           string             deviceName                     = string.Empty;
        protected           string             channelName                    = null;
        protected           string             _deviceGroup                   = "";
        /// <summary>
        /// Six bytes. RestoreFromRepository fills it from a hex string with the dashes removed, and
        /// the equality operator compares it with ToolsClass.CompareMac.
        /// </summary>
        protected           byte[]             _macAddress                    = new byte[6];
        protected           uint               channelNum                     = 0;
        /// <summary>
        /// Returned by RebootInterval. RebootTimeFinished gives the connect that follows twice this
        /// value, which is 50 seconds for the default 25.
        /// </summary>
        protected           TimeSpan           _rebootInterval                = new TimeSpan(0, 0, 25);
        protected           NET_PROTOCOL_TYPE  _protocol;
        protected           string             _camModel                      = "";
        [NonSerialized]
        protected           CameraNote         cameraNote;
        #region Процедуры/буфера приёма кадров

        /// <summary>
        /// Thread that runs FrameSenderMethod. It and frameBufCleanThread exist from
        /// CreateFrameBuffer until DisposeFrameBuffer.
        /// </summary>
        [NonSerialized]
        protected           Thread             frameBufActionThread           = null;
        [NonSerialized]
        private             Thread             frameBufCleanThread            = null;
        [NonSerialized]
        protected           Queue<object>      frameBuffer                    = new Queue<object>();
        /// <summary>
        /// Set by DisposeFrameBuffer. As soon as they see it, RecieveFrame stops buffering and
        /// FrameSenderMethod stops forwarding.
        /// </summary>
        [NonSerialized]
        private             bool               isFrameBufDisposing;
        /// <summary>
        /// Manual-reset signal; once it is set, both frame-buffer thread loops end.
        /// </summary>
        [NonSerialized]
        private             ManualResetEvent   disposeFrameBufferEvent        = null;
        /// <summary>
        /// Counts frames waiting to be forwarded, with room for 1000 pending frames. RecieveFrame
        /// releases once per buffered frame and FrameSenderMethod waits once per forwarded frame.
        /// RemoveFrame takes back the count of a frame dropped before it was forwarded.
        /// </summary>
        [NonSerialized]
        protected           Semaphore          frameSemaphore                 = null;
        /// <summary>
        /// RecieveFrame sets it for each key frame, and the cleaner resets it when it finds nothing
        /// more to remove. The cleaner therefore runs only after a new group of pictures has
        /// started.
        /// </summary>
        [NonSerialized]
        private             ManualResetEvent   awaitPreBufferCleaningEvent    = null;
        #endregion Процедуры/буфера приёма кадров
        #endregion

        #region DirectControlCamera special fields

        /// <summary>
        /// Buffered copies of received frames, sorted by frame time. Each key must be unique, which
        /// EnqueueFrame ensures by moving a repeated time forward one tick at a time.
        /// </summary>
        [NonSerialized]
        private             SortedList<DateTime, BaseFrame>
                                               preBuffer                      = new SortedList<DateTime, BaseFrame>();
        /// <summary>
        /// How long frames stay in preBuffer after their frame time. With the default of zero,
        /// every older group can be removed as soon as the next key frame arrives.
        /// </summary>
        private             TimeSpan           bufferDepth                    = new TimeSpan(0, 0, 0);
        /// <summary>
        /// Extra time that a frame not yet processed by every subscriber is kept beyond
        /// bufferDepth. For example, a depth of 10 s with 5 s here keeps such a frame for 15 s.
        /// </summary>
        private             TimeSpan           nonProcessedStoreTime          = new TimeSpan(0, 0, 0);
        [NonSerialized]
        private             Stack<BaseFrame>   freeFrames                     = new Stack<BaseFrame>();
        /// <summary>
        /// Time of the last frame the cleaner examined. The next examination starts at the frame
        /// after it.
        /// </summary>
        private             DateTime           lastCheckedFrame               = DateTime.MinValue;
        /// <summary>
        /// How many times a frame must be marked processed through IsProcessed before the cleaner
        /// treats it as fully processed. GetFrame and OnFrameRecived each add one.
        /// </summary>
        private             int                subscribers                    = 1;

        /// <summary>
        /// Time of the last frame handed to FrameRecived subscribers. The sender thread resumes
        /// from the frame after it.
        /// </summary>
        private             DateTime           lastReadFrame                  = DateTime.MinValue;
        /// <summary>
        /// Frame time of the most recent key frame received, which is where the current group of
        /// pictures starts.
        /// </summary>
        [NonSerialized]
        public              DateTime           groupStart                     = DateTime.MinValue;

        [NonSerialized]
                            Timer              outPinsOpenTimer               = null;

        #region FrameBufProcParams
        /// <summary>
        /// Diagnostic counters that the frame-buffer methods update without locks. None of them
        /// affects any buffering decision.
        /// </summary>
        [NonSerialized]
        public              int                inBuf                          = 0;
        [NonSerialized]
        public              int                frees                          = 0;
        [NonSerialized]
        public              int                framesAdded                    = 0;
        [NonSerialized]
        public              int                framesRemoved                  = 0;
        [NonSerialized]
        public              int                cleansStarted                  = 0;
        [NonSerialized]
        public              int                cleansDid                      = 0;
        [NonSerialized]
        public              int                nullFrames                     = 0;
        [NonSerialized]
        public              int                oldFrames                      = 0;
        [NonSerialized]
        public              int                framesP                        = 0;
        [NonSerialized]
        public              int                framesA                        = 0;
        [NonSerialized]
        public              int                framesI                        = 0;
        [NonSerialized]
        public              int                cloned                         = 0;
        [NonSerialized]
        public              int                copied                         = 0;
        [NonSerialized]
        public              int                maxFrees                       = 0;
        [NonSerialized]
        public              int                maxGopLen                      = 0;
        [NonSerialized]
        public              int                maxBuf                         = 0;
        [NonSerialized]
        public              int                gopLen                         = 0;
        [NonSerialized]
        public              int                lastGop                        = 0;
        [NonSerialized]
        public              int                framesStacked                  = 0;
        [NonSerialized]
        public              int                outOfTime                      = 0;
        [NonSerialized]
        public              int                gopInBuf                       = 0;
        [NonSerialized]
        public              int                procDelay                      = 0;
        #endregion FrameBufProcParams

        #endregion

        /// <summary>
        /// While IsAudioDetectorEnable is true, it receives every forwarded frame. It reports
        /// alarms and signals through the handlers attached in StartAudioDetector.
        /// </summary>
        protected           AudioDetectorController
                                               audioDetector                  = new AudioDetectorController();

        #region events

        protected           TourStartedHandler             tourStartedHandlers;
        protected           TourStopedHandler              tourStopedHandlers;
        protected           FrameRecivedHandler            _FrameRecived;
        protected           AsyncCallExceptionHandler      asyncCallException;
        [NonSerialized]
        protected           StatusChanged                  _CamStatusChanged;
        protected           CameraSettingsChangedHandler   cameraSettingsChanged;
        private   EventHandler<ChangeStateOutputContactEventArgs>
                                                           changeStateOutputContact;
        protected           ExternalEventRaiseHandler      externalEventRaise;
        protected           FrameRecivedHandler            captureAudioFrameRecived;
        
        #endregion events

        #region alarm (events)

        [NonSerialized]
        protected AlarmStatusChangedHandler motionDetectorAlarm;
        [NonSerialized]
        protected MotionDetectorPacketReceivedHandler motionDetectorPacketReceived;
        [NonSerialized]
        protected AlarmStatusChangedHandler inputAlarm;
        [NonSerialized]
        protected AlarmStatusChangedHandler audioDetectorAlarm;
        protected AudioDetectorSignalGetHandler audioDetectorPacketReceived;

        /// <summary>
        /// тревога детектора движения
        /// </summary>
        public virtual event AlarmStatusChangedHandler MotionDetectorAlarm
        {
            // Removing before adding makes subscribing idempotent: adding the same handler twice
            // leaves a single entry, so it runs once per event. Synchronized accessors lock on the
            // camera instance, so they share a lock with every other synchronized accessor of this
            // object.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                motionDetectorAlarm -= value;
                motionDetectorAlarm += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                motionDetectorAlarm -= value;
            }
        }
        /// <summary>
        /// получен пакет детектора движения
        /// </summary>
        public virtual event MotionDetectorPacketReceivedHandler MotionDetectorPacketReceived
        {
            // Raised through OnMotionDetectorPacketReceived, which calls the subscribers in
            // parallel.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                motionDetectorPacketReceived -= value;
                motionDetectorPacketReceived += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                motionDetectorPacketReceived -= value;
            }
        }

        /// <summary>
        /// тревога по датчику
        /// </summary>
        public virtual event AlarmStatusChangedHandler InputAlarm
        {
            // Fed by OnInputAlarm and the input timers. Subscribers get "on" and "off"
            // asynchronously through delegateBeginInvoke.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                inputAlarm -= value;
                inputAlarm += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                inputAlarm -= value;
            }
        }

        /// <summary>
        /// тревога детектора звука
        /// </summary>
        public virtual event AlarmStatusChangedHandler AudioDetectorAlarm
        {
            // Fed by OnAudioDetectorAlarm, which takes reports both from audioDetector and from
            // the audio poll timer.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                audioDetectorAlarm -= value;
                audioDetectorAlarm += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                audioDetectorAlarm -= value;
            }
        }

        /// <summary>
        /// Распознавание звука
        /// </summary>
        public virtual event AudioDetectorSignalGetHandler AudioDetectorPacketReceived
        {
            // Raised directly from audioDetector_AudioDetectorSignalGet, with the detector's
            // signal arguments.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                audioDetectorPacketReceived -= value;
                audioDetectorPacketReceived += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                audioDetectorPacketReceived -= value;
            }
        }

        /// <summary>
        /// Событие изменения типа плеера
        /// </summary>
        protected PlayerTypeChangedHandler playerTypeChanged;

        /// <summary>
        /// Событие изменения типа плеера
        /// </summary>
        public virtual event PlayerTypeChangedHandler PlayerTypeChanged
        {
            // Raised by OnPlayerTypeChanged. Subscribers are called synchronously and their
            // exceptions reach the caller.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                playerTypeChanged -= value;
                playerTypeChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                playerTypeChanged -= value;
            }
        }
        #endregion

        #region videostream (events)

        /// <summary>
        /// Событие изменения состояния видеопотока плеера
        /// </summary>
        protected StreamStateChangedHandler streamStateChanged;

        /// <summary>
        /// Событие изменения состояния видеопотока плеера
        /// </summary>
        public virtual event StreamStateChangedHandler StreamStateChanged
        {
            // Raised only when VideoStreamState actually changes value.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                streamStateChanged -= value;
                streamStateChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                streamStateChanged -= value;
            }
        }
        #endregion

        #region Register4Events

        [NonSerialized]
        protected FileUploadFinishedHandler fileUploadFinished;
        [NonSerialized]
        protected FileUploadInProgressHandler fileUploadInProgress;
        [NonSerialized]
        protected GetFrameStreamsInProgressHandler getFrameStreamsInProgress;
        [NonSerialized]
        protected TemplateLoadingFinishedHandler templateLoadingFinished;
        [NonSerialized]
        protected TemplateLoadingInProgressHandler templateLoadingInProgress;

        public virtual event FileUploadFinishedHandler FileUploadFinished
        {
            // Raised by OnFileUploadFinished with the uploaded path and a success flag.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                fileUploadFinished -= value;
                fileUploadFinished += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                fileUploadFinished -= value;
            }
        }

        public virtual event FileUploadInProgressHandler FileUploadInProgress
        {
            // Raised by OnFileUploadInProgress with the path and a percentage.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                fileUploadInProgress -= value;
                fileUploadInProgress += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                fileUploadInProgress -= value;
            }
        }

        public virtual event GetFrameStreamsInProgressHandler GetFrameStreamsInProgress
        {
            // OnGetFrameStreamsInProgress calls the subscribers one at a time. A subscriber that
            // fails is published and the rest still run.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                getFrameStreamsInProgress -= value;
                getFrameStreamsInProgress += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                getFrameStreamsInProgress -= value;
            }
        }

        public virtual event TemplateLoadingFinishedHandler TemplateLoadingFinished
        {
            // Raised by OnTemplateLoadingFinished. Subscribers are called directly, so an
            // exception stops later subscribers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                templateLoadingFinished -= value;
                templateLoadingFinished += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                templateLoadingFinished -= value;
            }
        }

        public virtual event TemplateLoadingInProgressHandler TemplateLoadingInProgress
        {
            // Raised by OnTemplateLoadingInProgress with a percentage, calling subscribers
            // directly.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                templateLoadingInProgress -= value;
                templateLoadingInProgress += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                templateLoadingInProgress -= value;
            }
        }

        #endregion

        #region вставка ручного захвата звука
        protected bool isAudioOn;
        protected bool isTalkOn;

		#endregion

        #endregion

        #region constructors

        /// <summary>
        /// Parameterless constructor for derived classes. All setup happens in the field
        /// initializers.
        /// </summary>
        protected BaseCamera() { }

        #endregion

        #region абстрактные члены

        public abstract bool isPanSupported { get; }
        public abstract bool isTiltSupported { get; }
        public abstract bool isZoomSupported { get; }
        public abstract bool isFocusSupported { get; }
        public abstract bool isBrushSupported { get; }
        public abstract bool isLampSupported { get; }
        public abstract bool isEPTZSupported { get; }
        public abstract void RefreshAvailableProfiles();
        public abstract bool IsSensorSupport { get; }
        public abstract bool IsMotionDetectorSupport { get; }
        public abstract IAMImageOptions GetImageOptions();
        public abstract HHERR_CODE SetImageOptions(IAMImageOptions opt);
        public abstract HHERR_CODE SaveImageOptions();
        public abstract HHERR_CODE RollBackImageOptions();
        public abstract IAMNetworkOptions GetNetworkConfig();
        public abstract HHERR_CODE SetNetworkConfig(IAMNetworkOptions opt);
        public abstract List<IAMUserOptions> GetUserConfig();
        public abstract HHERR_CODE SetUserConfig(List<IAMUserOptions> opt);
        public abstract IAMSysOptions GetSysConfig();
        public abstract HHERR_CODE SetSysConfig(IAMSysOptions opt);
        public abstract IAMVideoOptions GetVideoConfig();
        public abstract HHERR_CODE SetVideoConfig(IAMVideoOptions opt);
        public abstract HHERR_CODE SetOSDConfig(IAMTextOverlay opt);
        public abstract IAMTextOverlay GetOSDConfig();
        protected abstract void SendCameraSettingsChanged(params object[] values);
        public abstract HHERR_CODE SetDateTime(DateTime dt);
        public abstract HHERR_CODE GetVideoStream();
        public abstract HHERR_CODE FillCamInfo();
        public abstract IAMImageOptions SetDefaultImageSet();
        public abstract bool IsAudioEnabled { get; }
        public abstract bool IsTalkEnabled { get; }

        #endregion

        #region свойства

        #region тревоги

        /// <summary>
        /// Флаг сработки датчика движения
        /// </summary>
        public bool IsMotionDetectionAlarmOnRaised 
        {
            get
            { 
                return isMotionDetectionAlarmOnRaised; 
            }
        }

        /// <summary>
        /// Время последней сработки датчика движения
        /// </summary>
        public DateTime LastMotionDetectionAlarmTime
        {
            get
            {
                return lastMotionDetectionAlarmTime;
            }
        }

        /// <summary>
        /// Флаг сработки датчика
        /// </summary>
        public bool IsInputDetectionAlarmOnRaised 
        {
            get
            { 
                return isInputDetectionAlarmOnRaised; 
            }
        }

        /// <summary>
        /// Время последней сработки датчика
        /// </summary>
        public DateTime LastInputDetectionAlarmTime
        {
            get
            {
                return lastInputDetectionAlarmTime;
            }
        }

        /// <summary>
        /// Флаг сработки детектора звука
        /// </summary>
        public bool IsAudioDetectionAlarmOnRaised
        {
            get
            {
                return isAudioDetectionAlarmOnRaised;
            }
        }

        /// <summary>
        /// Время последней сработки детектора звука
        /// </summary>
        public DateTime LastAudioDetectionAlarmTime
        {
            get { return lastAudioDetectionAlarmTime; }
        }

        /// <summary>
        ///Ожидание (в секундах) перед сбросом тревоги детектора движения
        /// </summary>
        public virtual ushort ProgramMotionDetectionDelay
        {
            // Reads only the first entry of the list. The list setter guarantees that entry
            // exists.
            get { return programMotionDetectionDelayList[0]; }
            // Writes only entry 0 and clamps it to at least 5. Entries for other detector numbers
            // are left unchanged.
            set { programMotionDetectionDelayList[0] = (value < ProgramMotionDetectionDelayMin) ? ProgramMotionDetectionDelayMin : value; }
        }
        /// <summary>
        ///Ожидание (в секундах) перед сбросом тревоги детектора движения
        /// </summary>
        public virtual List<ushort> ProgramMotionDetectionDelayList
        {
            // Returns the live list, so edits made by callers take effect directly.
            get { return programMotionDetectionDelayList; }
            set 
            {
                // A null or empty list is replaced by a one-element list holding the minimum
                // delay. This keeps entry 0 valid for the single-value property and for the
                // fallback in OnMotionDetectorAlarm. A non-empty list is stored as given, without
                // clamping, so { 0, 10 } keeps a zero delay for detector 0, which then sends "off"
                // at once.
                if (value == null || value.Count == 0)
                {
                    programMotionDetectionDelayList = new List<ushort>() { ProgramMotionDetectionDelayMin };
                    return;
                }
                programMotionDetectionDelayList = value; 
            }
        }
        /// <summary>
        /// флаг запуска программной задержки детектора движения
        /// </summary>
        public bool ProgramMotionDetectionDelayStarted
        {
            get
            {
                // True only while the one-shot delay timer is counting down, that is, between an
                // "off" report and the deferred "off" notification.
                return programMotionDetectionDelayTimer != null &&
                    programMotionDetectionDelayTimer.Enabled;
            }
        }

        /// <summary>
        ///Ожидание (в секундах) перед сбросом тревоги детекторе датчика
        /// </summary>
        public virtual ushort ProgramInputDetectionDelay
        {
            get { return programInputDetectionDelay; }
            set { programInputDetectionDelay = ((value < ProgramInputDetectionDelayMin) ? ProgramInputDetectionDelayMin : value); }
        }

        /// <summary>
        /// флаг запуска программной задержки детектора датчика
        /// </summary>
        public bool ProgramInputDetectionDelayStarted
        {
            get
            {
                return programInputDetectionDelayTimer != null &&
                    programInputDetectionDelayTimer.Enabled;
            }
        }

        /// <summary>
        ///Ожидание (в секундах) перед сбросом тревоги детектора звука
        /// </summary>
        public virtual ushort ProgramAudioDetectionDelay
        {
            get { return programAudioDetectionDelay; }
            set { programAudioDetectionDelay = ((value < ProgramAudioDetectionDelayMin) ? ProgramAudioDetectionDelayMin : value); }
        }

        /// <summary>
        /// флаг запуска программной задержки детектора звука
        /// </summary>
        public bool ProgramAudioDetectionDelayStarted
        {
            get
            {
                return programAudioDetectionDelayTimer != null &&
                    programAudioDetectionDelayTimer.Enabled;
            }
        }

        /// <summary>
        /// One value for all three delays, and reading it returns the motion delay. Setting 0 gives
        /// motion 5, through its clamping setter, but input 0 and audio 0, because those two fields
        /// are written directly without their clamps.
        /// </summary>
        public virtual ushort CommonProgramDelay 
        {
            get { return ProgramMotionDetectionDelay; }
            set
            {
                var newProgramDelay = (value < commonProgramDelayMin) ? commonProgramDelayMin : value;
                ProgramMotionDetectionDelay = newProgramDelay;
                programInputDetectionDelay = newProgramDelay;
                programAudioDetectionDelay = newProgramDelay;
            }
        }

        /// <summary>
        /// Returns the internal array itself. Array covariance lets it be typed as the interface
        /// array without copying.
        /// </summary>
        public IOutputContactProgram[] OutputContactProgramList
        {
            get 
            {
                return outputContactProgramList; 
            }
        }

        public virtual bool IsHardwareTitleUsing
        {
            get 
            { 
                return false; 
            }
        }

        #endregion

        #region интерфейсные свойства

        /// <summary>
        /// The same event object that RebootCam resets and that the reboot timer and connect thread
        /// set.
        /// </summary>
        public virtual ManualResetEventSlim AwaitReconnectEvent 
        { 
            get { return awaitReconnectEvent; } 
        }

        #region свойства driver-ориентированных реализаций камер
        /// <summary>
        /// Флаг совершения поворота
        /// </summary>
        public bool isCameraMoving
        {
            get { return _isCameraMoving; }
            set { _isCameraMoving = value; }
        }
        /// <summary>
        /// Флаг ручного отключения камеры
        /// </summary>
        public bool UserDisconnectedFlag
        {
            get { return userDisconnectedFlag; }
            set { userDisconnectedFlag = value; }
        }
        /// <summary>
        /// конечное время для таймаута
        /// </summary>
        protected DateTime FinishConnectTime 
        {
            get { return finishConnectTime; }
        }
        #endregion

        #region главные свойства
        /// <summary>
        /// Уникальный идентификатор камеры
        /// </summary>
        public virtual int CameraID
        {
            set { cameraID = value; }
            get
            {
                return cameraID;
            }
        }
        /// <summary>
        /// FPS В секунду
        /// </summary>
        public virtual int FPS
        {
            // Zero in the base class. goPPS treats zero as unknown and returns 1.
            get { return 0; }
        }
        /// <summary>
        /// Максимально возможный FPS
        /// </summary>
        public virtual int MaxFPS
        {
            get { return 30; }
        }
        /// <summary>
        /// необходимо ли для данного устройства использовать макс. разрешение
        /// </summary>
        public virtual bool IsMaxResolution
        {
            get { return false; }
        }
        /// <summary>
        /// Тип видеопотока
        /// </summary>
        protected virtual StreamFormat VideoFormat
        {
            get { return StreamFormat.Undefined; }
        }

        /// <summary>
        /// Заголовок камеры
        /// </summary>
        public virtual string CameraTitle
        {
            get { return ""; }
        }

        /// <summary>
        /// Идент. профиля камеры, используемого при многооконном просмотре
        /// </summary>
        public virtual string DisplayOnMultyScreenProfileKey
        {
            get;
            set;
        }

        /// <summary>
        /// Идент. профиля камеры, используемого при полноэкранном просмотре
        /// </summary>
        public virtual string DisplayOnFullScreenProfileKey
        {
            get;
            set;
        }

        /// <summary>
        /// Специальные параметры камеры
        /// </summary>
        public virtual CameraSpecialParams SpecialParams
        {
            set
            {
                specialParams = value;
            }
            get
            {
                return specialParams;
            }
        }

        /// <summary>
        /// Уровень доступа для данного устройства
        /// </summary>
        public virtual UserSecurityLevelType SecurityLevel
        {
            get { return securityLevel; }
        }

        #region Информация о камере. Прошивки, веб-сервер, ActiveX.
        /// <summary>
        /// Версия прошивки данного устройства
        /// </summary>
        public virtual FirmwareVersion FirmwareVersion
        {
            set { _FirmwareVersion = value; }
            get { return _FirmwareVersion; }
        }
        /// <summary>
        /// Версия веб-сервера данного устройства
        /// </summary>
        public virtual FirmwareVersion WebServerVersion
        {
            set { _WebServerVersion = value; }
            get { return _WebServerVersion; }
        }

        /// <summary>
        /// Версия ActiveX данного устройства
        /// </summary>
        public virtual FirmwareVersion ActivexVersion
        {
            protected set { _ActivexVersion = value; }
            get { return _ActivexVersion; }
        }

        #endregion

        public virtual IEnumerable<MotionDetectorState> AvailableStates
        {
            get
            {
                return new MotionDetectorState[] {
                    MotionDetectorState.MovingState,
                    MotionDetectorState.MovingOdsState
                };
            }
        }
        
        /// <summary>
        /// доступные камере профили
        /// </summary>
        public virtual List<ProfileInfo> AvailableProfiles { 
            // Builds a new list on every read, one ProfileInfo per key from AvaliableKeys. The
            // setter discards its value.
            get
            {
                var result = new List<ProfileInfo>();
                foreach (var profileKey in AvaliableKeys)
                {
                    result.Add(new ProfileInfo(profileKey));
                }
                return result; 
            }
            set { }
        }

        /// <summary>
        /// доступные камере профили
        /// </summary>
        protected virtual IEnumerable<string> AvaliableKeys
        {
            get
            {
                // Produces the keys "0", "1", "2" and "3".
                return Enumerable.Range(0, 4).Select(i => i.ToString());
            }
        }

        /// <summary>
        /// возвращает профиль по ключу
        /// </summary>
        /// <param name="profileKey">ключ профиля</param>
        /// <returns>профиль</returns>
        public virtual ProfileInfo GetProfilesByKey(string profileKey)
        {
            // Returns the first profile whose key matches. When none matches, it falls back to the
            // first available profile, and returns null only when there are no profiles. Each pass
            // rebuilds AvailableProfiles.
            foreach (var profile in AvailableProfiles)
            {
                if (profile.ProfileKey == profileKey)
                {
                    return profile;
                }
            }
            return AvailableProfiles.FirstOrDefault();
        }

        /// <summary>
        /// текущий установленный профиль.
        /// если используется profileKey = -1, то значения профилей и конечной даты действия пароля отсутствуют в БД 
        /// </summary>
        public virtual ProfileInfo CurrentProfile
        {
            get
            {
                // Always looks the profile up by the default key, and the setter ignores
                // assignments, so the base class offers no way to change the current profile.
                return GetProfilesByKey(ProfileInfo.DefaultProfileKey);
            }
            set
            {

            }
        }
        /// <summary>
        /// признак подержки функции камеры интерком
        /// </summary>
        public virtual bool IsIntercom 
        {
            get { return false; }
        }
        /// <summary>
        /// Класс работы с поворотными функциями камеры
        /// </summary>
        public virtual IPTZController PtzController
        {
            set { ptzController = value; }
            get { return ptzController; }
        }
        /// <summary>
        /// Признак автоматического перезагрузки камеры после сброса настроек к заводским 
        /// </summary>
        public bool IsAutoRebootAfterDefaultReset
        {
            get { return true; }
        }

        public virtual WasherConfiguration WasherConfiguration
        {
            // Asks the controller at most once until WasherConfigurationReset is called. A null
            // reply is cached as well, because the flag is set in either case.
            get 
            {
                if (!washerConfigurationIsInit)
                {
                    washerConfiguration = ptzController.GetWasherConfiguration(this);
                }
                washerConfigurationIsInit = true;
                return washerConfiguration; 
            }
            protected set
            {
                washerConfiguration = value;
                washerConfigurationIsInit = true;
            }
        }

        /// <summary>
        /// Makes the next WasherConfiguration read ask the PTZ controller again.
        /// </summary>
        protected void WasherConfigurationReset()
        {
            washerConfigurationIsInit = false;
            washerConfiguration = null;
        }

        protected void SaveWasherOptions()
        {
            ptzController.SaveWasherOptions(WasherConfiguration);
        }

        protected void DellWasherOptions()
        {
            // Assigning null through the setter also marks the configuration as loaded, so later
            // reads return null without asking the controller.
            ptzController.DellWasherOptions(WasherConfiguration);
            WasherConfiguration = null;
        }

        protected void CreateNewWasherOptions(int NumP, int WasherDelay, int WasherDuration, int WasherQuanto,
                                              int WasherInterval, int BrushDelay, int BrushDuration)
        {
            // The controller builds the configuration from the raw values, and the setter caches
            // it.
            WasherConfiguration = ptzController.CreateNewWasherOptions(this, NumP, WasherDelay, WasherDuration,
                                                                       WasherQuanto, WasherInterval, BrushDelay,
                                                                       BrushDuration);
        }

        public virtual bool IsAudioSupported
        {
            get { return true; }
        }

        public virtual bool IsOutAudioSupported
        {
            get { return true; }
        }

        /// <summary>
        /// Возможность обновить PTZ-протокол на камере
        /// </summary>
        public virtual bool IsUpdatePTZProtocolSupported 
        {
            get { return false; }
        }

        public virtual bool IsZenrorelGroup
        {
            get { return false; }
        }

        public virtual bool IsAutoStopPTZBrush
        {
            get { return false; }
        }
        #endregion

        #region интерфейсные элементы PTZ

        /// <summary>
        /// Стандартная последовательность PTZ  (DayVisitor)
        /// </summary>
        protected virtual int DefaultTour	
        {
            get { return _defaultTour; }
        }

        /// <summary>
        /// номер запущенного обхода по пресетам
        /// </summary>
        public virtual int TourStarted
        {
            get { return _tourStarted;  }
			protected set { _tourStarted = value; }
        }

        /// <summary>
        /// время последнего ручного действия с РТZ
        /// </summary>
        public virtual DateTime UserPTZLastTimeAction
        {
            get { return _UserPTZLastTimeAction; }
            // Recording a manual PTZ action interrupts a running tour. BreakTour then either
            // pauses the tour for ActionOnPTZEvent.PauseIfTourStoped seconds or stops it.
            set {
                _UserPTZLastTimeAction = value;
                if(TourStarted != -1)
                    BreakTour();
            }
        }

        public DataSet PresetConfig
        {
            get
            {
                return _PresetConfig;
            }
            set
            {
                _PresetConfig = value;
            }
        }

        /// <summary>
        /// Действие при выяолнении некоторых событий
        /// </summary>
        public virtual PTZAction ActionOnPTZEvent
        {
            // Rebuilt by RestoreFromRepository. A null value makes BreakTour stop the tour instead
            // of pausing it.
            get { return _ActionOnPTZEvent; }
            set { _ActionOnPTZEvent = value; }
        }

        #endregion

        #region PTZcontactsControlling

        /// <summary>
        /// Управление лампой
        /// </summary>
        public bool Lamp
        {
            get 
            {
                return lamp;
            }
            set
            {
                // The value is compared first, then stored before the command is sent. If LampOn
                // or LampOff throws, the stored value already reflects the request.
                if (lamp != value) 
                {
                    lamp = value;
                    if (lamp)
                    {
                        ptzCtrl.LampOn();
                    }
                    else
                    {
                        ptzCtrl.LampOff();
                    }
                }
            }
        }
  
        /// <summary>
        /// Управление очистителем
        /// </summary>
        public bool Brush
        {
            get
            {
                return brush;
            }
            set 
            {
                // Same pattern as Lamp: a command is sent only on change, and the field is updated
                // before BrushOn or BrushOff runs. StartWasherAndBrush and Disconnect switch the
                // brush through this property.
                if (brush != value)
                {
                    brush = value;
                    if (brush) 
                    {
                        ptzCtrl.BrushOn();
                    }
                    else
                    {
                        ptzCtrl.BrushOff();
                    }
                }
            }
        }

		#endregion volumes

		#region видео поток
		/// <summary>
		/// Текущий статус видеопотока
		/// </summary>
		public virtual StreamState VideoStreamState
        {
			get { return videoStreamState; }
            protected set
            {
                // Raises StreamStateChanged only on a real change, so setting the same state twice
                // notifies once.
                if (videoStreamState != value)
                {
                    videoStreamState = value;
                    OnStreamStateChanged(this, videoStreamState);
                }
            }
        }

        #endregion видеопоток

        /// <summary>
        /// Возможность работы с портом реле
        /// </summary>
        public virtual bool IsOutputSensorSupported
        {
            // Output relay support follows sensor support unless a derived class overrides it.
            // CloseOutputContact does nothing when this is false.
            get { return IsSensorSupport; }
        }
        
        /// <summary>
        /// Контроллер камеры
        /// </summary>
        public virtual IAMPTZ ptzCtrl
        {
            get { return _ptzCtrl; }
        }


        /// <summary>
        /// Разрешение, в котором осуществляется захват видеопотока
        /// (текущее установленное разрешение для камеры или разрешение из DirectShow-фильтра, если при
        /// получении информации о текущем устанвленном разрешении возникла ошибка)
        /// </summary>
        public virtual VideoResolution CamResolution
        {
            get
            {
                // 1. Попытка получить текущую информацию о захвате

                try
                {
                    // Live stream information is used only while the stream is started. Any
                    // exception here falls through to the configured resolution.
                    if (StreamInfo != null && videoStreamState == StreamState.Started)
                    {
                        return StreamInfo.Resolution;
                    }
                }
                catch { }

                // 2. Попытка получить информацию о текущем установленном разрешении

                try
                {
                    // A null configuration skips straight to the zero result. The
                    // stream-information fallback below runs only when GetVideoConfig throws.
                    var imgInfo = GetVideoConfig();
                    if (imgInfo != null)
                    {
                        return new VideoResolution(imgInfo.ResolutionRepresentation);
                    }
                }
                catch
                {
                    // 3. Информация о текущем установленном разрешении недоступна
                    // Используем информацию о видеопотоке

                    if (StreamInfo != null)
                    {
                        return StreamInfo.Resolution;
                    }
                }

                // 4. Информация о видеопотоке недоступна

                return new VideoResolution(0, 0);
            }
        }
 
        /// <summary>
        /// Константная строка подключения для данной видеокамеры
        /// </summary>
        public virtual ConString conString 
        {
            get { return _conString; }
            set { _conString = value; }
        }

        /// <summary>
        /// Прежняя константная строка подключения для данной видеокамеры
        /// </summary>
        protected virtual ConString OldConString 
        {
            get { return oldConString; }
            set { oldConString = value; } 
        }

        /// <summary>
        /// Статус подключения к видеокамере
        /// </summary>
        public virtual ConStatus status
        {
            get { return _status; }
            // Raises CamStatusChanged only when the value changes. The call blocks until every
            // subscriber has run, because OnStatusChanged waits for its parallel calls to finish.
            set
            {
                if (value != _status) 
                {
                    _status = value; 
                    OnStatusChanged(this, _status);
                }
            }
        } 
        /// <summary>
        /// Сетевые параметры для данной видеокамеры
        /// </summary>
        public virtual CameraNetworkSettings NetworkSettings
        {
            // Each read refreshes the settings object's connection string with a new clone of
            // conString. Changes made through the returned clone therefore do not reach the
            // camera.
            get { networkSettings.conString = (ConString)conString.Clone(); return networkSettings; }
            set
            {
                if (networkSettings != value) 
                {
                    networkSettings = value;
                }
            }
        }
        /// <summary>
        /// Тип камеры
        /// </summary>
        public virtual CamType type 
        {
            get { return _type; }
        }
        /// <summary>
        /// Уникальный идентификатор данной видеокамеры
        /// </summary>
        public virtual object CamID 
        {
            get { return _CamID; }
            set { _CamID = value; }
        }
        /// <summary>
        /// Отображаемое имя устройства
        /// </summary>
        public virtual string DeviceName 
        {
            get { return deviceName; }
            // Slashes and backslashes become dots, so "Gate/North" is stored as "Gate.North". A
            // null value throws.
            set { deviceName = value.Replace("\\", ".").Replace("/", "."); }
        }
        /// <summary>
        /// Канал
        /// </summary>
        public virtual string ChannelName 
        {
            get 
            {
                // When no channel name has been set, a suffix is added for multi-channel devices
                // or a non-zero channel. Device "Gate" on channel 2 gives "Gate-ch2", ChannelNum 4
                // on channel 0 gives "Gate-ch0", and ChannelNum 1 on channel 0 gives "Gate". An
                // empty device name is returned unchanged.
                if (channelName == null)
                {
                    if (!string.IsNullOrEmpty(deviceName))
                    {
                        if (channelNum > 1 || (_conString != null && _conString.channel != 0))
                        {
                            return string.Format(
                                "{0}-ch{1}",
                                deviceName,
                                _conString != null ? _conString.channel : 0);
                        }
                    }

                    return deviceName;
                }
                else
                {
                    return channelName;
                }
            }
            set
            {
                // Applies the same slash replacement as DeviceName. Once set, this value replaces
                // the generated name.
                channelName = value.Replace("\\", ".").Replace("/", ".");
            }
        }
        /// <summary>
        /// Логическая группа девайса
        /// </summary>
        public virtual string DeviceGroup 
        {
            get { return _deviceGroup; }
        }
        /// <summary>
        /// МАС-адрес камеры
        /// </summary>
        public virtual byte[] MacAddress 
        {
            get { return _macAddress; }
            // Stores the given array itself, not a copy.
            set { _macAddress = value; }
        }
        /// <summary>
        /// Кол-во каналов
        /// </summary>
        public virtual uint ChannelNum 
        {
            get { return channelNum; }
            set { channelNum = value; }
        }

        /// <summary>
        /// Реконнект
        /// </summary>
        public virtual bool NeedReconnect
        {
            get { return _needReconnect; }
            set { _needReconnect = value; }
        }

        /// <summary>
        /// Needing reboot switch
        /// </summary>
        public virtual bool NeedReboot
        {
            get { return _needReboot; }
            protected set { _needReboot = value; }
        }

        public virtual TimeSpan RebootInterval
        {
            get { return _rebootInterval; }
        }

        /// <summary>
        /// Протокол, использующий данная камера для работы
        /// </summary>
        public virtual NET_PROTOCOL_TYPE Protocol 
        {
            set { _protocol = value; }
            get { return _protocol; }
        }
        /// <summary>
        /// Модель камеры
        /// </summary>
        public virtual string CamModel 
        {
            set { _camModel = value; }
            get { return _camModel; }
        }

        /// <summary>
        /// Проверка на незаполненность  _camModel
        /// </summary>
        public virtual bool IsCamModelEmpty
        {
            get { return string.IsNullOrEmpty(_camModel); }
        }

        /// <summary>
        /// Заметка о камере
        /// </summary>
        public virtual CameraNote Note
        {
            // Created on first access, and not serialized.
            get 
            {
                if (cameraNote == null)
                {
                    cameraNote = new CameraNote();
                }
                return cameraNote; 
            }
        }

        #endregion

        #endregion

        #region пользователи и PTZ-протокол

        protected virtual void UpdateUserOptionsInConString(IAMUserOptions opt)
        {
            // Keeps the stored connection credentials in step with the user options just applied.
            conString.login = opt.username;
            conString.password = opt.password;
        }

        public virtual HHERR_CODE SetUserConfig(IAMUserOptions opt)
        {
            // Wraps the single user in a list and passes it to the abstract list overload.
            return SetUserConfig(new List<IAMUserOptions> { opt });
        }

        public virtual UserSecurityLevelType GetUserSecurityLevel()
        {
            return securityLevel;
        }

        public virtual PTZProtocolConfig GetPTZProtocolConfig()
        {
            return null;
        }

        public virtual HHERR_CODE SetPTZProtocolConfig(PTZProtocolConfig info)
        {
            return HHERR_CODE.HHERR_SUCCESS;
        }

        public virtual HHERR_CODE UploadPTZProtocol(string path)
        {
            return HHERR_CODE.HHERR_SUCCESS;
        }

        #endregion

        #region методы PTZ

        public virtual void StartTour(DataRow[] inPresetOpt, int number)
        {
            // A null row array leaves the current tour untouched.
            if (inPresetOpt == null) return;

            inTourInfo = inPresetOpt;
            _tourStarted = number;
            curPresetNum = 0;

            // The timer is created only when none exists. If a paused tour still holds a timer,
            // the new rows and number replace the old ones and that timer keeps its current
            // schedule.
            if (PTZ_Timer == null)
            {
                PTZ_Timer = new Timer();               
                PTZ_Timer.AutoReset = false;
                PTZ_Timer.Elapsed += PTZ_Timer_Elapsed;
                // The interval must be positive, so the smallest positive double is used to fire
                // the first step almost at once. Each step then sets the next interval from its
                // own row.
                PTZ_Timer.Interval = double.Epsilon; 
                PTZ_Timer.Start();
            }
            if (tourStartedHandlers != null)
                tourStartedHandlers(this, _tourStarted);
        }

        private void PTZ_Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Each tick visits one preset and schedules the next tick. Rows with waitTime 10 and
            // 20 go to the first preset, wait 10 s, go to the second, wait 20 s, and the tick
            // after that finds the end of the list. StartWasherAndBrush waits for both of its
            // tasks, so a washing preset holds the camera for the washing time plus its waitTime.
            lock (PTZ_Timer)
            {
                // At the end of the rows, BreakTour either restarts the timer after the configured
                // pause or stops the tour. Resetting the index to 0 here makes a paused tour start
                // again from the first preset.
                if (curPresetNum >= inTourInfo.Length)
                {
                    BreakTour();
                    curPresetNum = 0;
                    return;
                }

                if (inTourInfo == null && PTZ_Timer != null) // проверка на состояние "обход остановлен"
                {
                    PTZ_Timer.Stop(); // остановка обхода
                    return;
                }

                DataRow presetData = inTourInfo[curPresetNum];

                #region Выполнение задачи для пресета

                try
                {
                    // NumP and waitTime must hold ints. Any other type, or a failing controller
                    // call, is rethrown as PresetCallException before the timer is restarted, so
                    // the tour stops at that preset.
                    int presetNum = (int)presetData["NumP"];
                    ptzCtrl.GoToPreset(presetNum);

                    // The washer runs when the tour reaches the preset named in the washer
                    // configuration.
                    if (WasherConfiguration != null && presetNum == WasherConfiguration.NumP)
                    {
                        StartWasherAndBrush();
                    }
                    curPresetNum++;
                    // waitTime is in seconds, so 15 becomes 15000 ms.
                    PTZ_Timer.Interval = ((int)presetData["waitTime"]) * 1000;
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    throw new PresetCallException(ex);
                }

                #endregion
              
                PTZ_Timer.Start();
            }
        }

		public virtual event TourStartedHandler TourStartedHandlers
		{
			// StartTour raises this with the tour number, including when an existing timer is
			// reused.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				tourStartedHandlers -= value;
				tourStartedHandlers += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				tourStartedHandlers -= value;
			}
		}

        /// <summary>
        /// Unhooks and closes the timer, puts the index, rows and tour number back to idle, and
        /// notifies TourStopedHandlers. With no timer it does nothing and raises no event.
        /// </summary>
        public virtual void StopTour()
        {
            if (PTZ_Timer != null)
            {
                PTZ_Timer.Stop();
                PTZ_Timer.Elapsed -= PTZ_Timer_Elapsed;
                PTZ_Timer.Close();
                PTZ_Timer = null;
                curPresetNum = 0;
                inTourInfo = null;
                _tourStarted = -1;
            
                //уведомляем всех пописчиков на событие, что обход завершен
                if (tourStopedHandlers != null)
                    tourStopedHandlers(this);
            }
        }

		public virtual event TourStopedHandler TourStopedHandlers
		{
			// Raised only from StopTour, and only when a tour timer existed.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				tourStopedHandlers -= value;
				tourStopedHandlers += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				tourStopedHandlers -= value;
			}
		}

        public virtual void BreakTour()
        {
            if (PTZ_Timer != null)
                PTZ_Timer.Stop();
            
            // A positive PauseIfTourStoped restarts the timer with that many seconds as its
            // interval, so the tour resumes afterwards. Zero, a negative value or no PTZAction
            // ends the tour through StopTour.
            if (ActionOnPTZEvent != null)
            {
                if (ActionOnPTZEvent.PauseIfTourStoped > 0)//пауза обхода
                {
                    if (PTZ_Timer != null)
                    {
                        PTZ_Timer.Interval = ActionOnPTZEvent.PauseIfTourStoped * 1000;
                        PTZ_Timer.Start();
                    }
                }
                else//прекратить обход
                {
                    StopTour();
                }
            }
            else
            {
                StopTour();
            }
        }

        /// <summary>
        /// Runs brush and washer at the same time and returns only when both finish. The times come
        /// from WasherConfiguration and are passed to Thread.Sleep, so they are milliseconds. A
        /// failure is published and leaves the brush off or output contact 0 open.
        /// </summary>
        public virtual void StartWasherAndBrush()
        {
             var brushTask = Task.Factory.StartNew(() =>
                                                     {
                                                         try
                                                         {
                                                             if(WasherConfiguration == null)
                                                             {
                                                                 return;
                                                             }
                                                             // The brush waits BrushDelay, runs for
                                                             // BrushDuration, then switches off through the Brush
                                                             // property, which sends commands only on change.
                                                             Thread.Sleep(WasherConfiguration.BrushDelay);
                                                             Brush = true;
                                                             Thread.Sleep(WasherConfiguration.BrushDuration);
                                                             Brush = false;
                                                         }
                                                         catch (ThreadAbortException)
                                                         {
                                                             Thread.ResetAbort();
                                                             Brush = false;
                                                         }
                                                         catch (Exception ex)
                                                         {
                                                             ExceptionManager.Publish(ex);
                                                             Brush = false;
                                                         }
                                                     });
            var washerTask = Task.Factory.StartNew(() =>
                                                     {
                                                         try
                                                         {
                                                             if (WasherConfiguration == null)
                                                             {
                                                                 return;
                                                             }
                                                             Thread.Sleep(WasherConfiguration.WasherDelay);
                                                             // Pulses output contact 0 WasherQuanto times. With
                                                             // quantity 3, duration 500 and interval 1000, the
                                                             // contact is on 500 then off 1000, three times,
                                                             // finishing 4500 ms after WasherDelay. With quantity
                                                             // 1 there is no interval wait.
                                                             for (int i = 0; i < WasherConfiguration.WasherQuanto; i++)
                                                             {
                                                                 SetOutputPinState(true, 0);
                                                                 Thread.Sleep(WasherConfiguration.WasherDuration);
                                                                 SetOutputPinState(false, 0);
                                                                 if (WasherConfiguration.WasherQuanto > 1)
                                                                 {
                                                                     Thread.Sleep(WasherConfiguration.WasherInterval);
                                                                 }
                                                             }
                                                         }
                                                         catch (ThreadAbortException)
                                                         {
                                                             Thread.ResetAbort();
                                                             SetOutputPinState(false, 0);
                                                         }
                                                         catch (Exception ex)
                                                         {
                                                             ExceptionManager.Publish(ex);
                                                             SetOutputPinState(false, 0);
                                                         }
                                                     });
            Task.WaitAll(brushTask, washerTask);
        }
        #endregion

        #region методы

        #region главные методы
        /// <summary>
        /// Загрузка шаблона
        /// </summary>
        /// <param name="template">Шаблон</param>
        /// <returns>статус загрузки шаблона</returns>
        public virtual HHERR_CODE LoadTemplate(List<SettingsItemDescription> template)
        {
            // The base accepts any template without applying it.
            return HHERR_CODE.HHERR_SUCCESS;
        }
        /// <summary>
        /// Получить шаблон
        /// </summary>
        /// <returns>шаблон</returns>
        public virtual List<SettingsItemDescription> GetTemplate()
        {
            return null;
        }

        /// <summary>
        /// Процент загрузки файла
        /// </summary>
        /// <param name="path">Путь загрузки</param>
        /// <returns>Процент загрузки</returns>
        public virtual int GetUploadProgress(string path)
        {
            // The path is ignored; the value comes from the single _uploadPercent field.
            return _uploadPercent;
        }
        /// <summary>
        /// Общие параметры изображения
        /// </summary>
        /// <param name="parent">HWND родительского окна UserControl</param>
        /// <returns>Статус выполнения окна</returns>
        public virtual DialogResult ConfigureVideo(IntPtr parent)
        {
            return DialogResult.No;
        }
        /// <summary>
        /// Конфигурация датчика
        /// </summary>
        /// <param name="parent">HWND родительского окна UserControl</param>
        /// <returns>Статус окончания выполнения</returns>
        public virtual HHERR_CODE ConfigureSensor(IntPtr parent)
        {
            return HHERR_CODE.HHERR_BAD_EXECUTE;
        }

        /// <summary>
        /// Подключиться к устройству
        /// </summary>
        /// <returns></returns>
        public virtual HHERR_CODE Connect()
        {
            return Connect(conString);
        }

        /// <summary>
        /// Подключиться к устройству с конкретной строкой подключения
        /// </summary>
        /// <param name="conString"></param>
        /// <returns></returns>
        public virtual HHERR_CODE Connect(ConString conString)
        {
            // The base connect only prepares alarm handling. It attaches the audio detector when
            // enabled, keeps a clone of the given connection string, and reports any alarm already
            // active so subscribers learn of it at once.
            if (IsAudioDetectorEnable) 
                StartAudioDetector();

            this.oldConString = (ConString)conString.Clone();
            CheckAndRaisedAlarmStatus();

            return HHERR_CODE.HHERR_SUCCESS; 
        }

        /// <summary>
        /// Отключиться от устройства
        /// </summary>
        /// <returns></returns>
        public virtual HHERR_CODE Disconnect()
        {
            // The order of teardown matters. The connect thread is stopped before anything else is
            // released, and the brush, lamp and washer contact are switched off while the PTZ
            // controller still exists, since those setters send commands through it.
            if (IsAudioDetectorEnable) 
                StopAudioDetector();

            if (ConnectThread != null)
            { 
                ConnectThreadAbort(); 
            }

            if (isAudioOn) StopAudio();
            if (isTalkOn) StopOutAudio();
            Brush = false;
            Lamp = false;

            // Reading WasherConfiguration here may be the first time the controller is asked for
            // it.
            if (WasherConfiguration != null)
            {
                SetOutputPinState(false);
            }
            
            if (_ptzCtrl != null)
            {
                _ptzCtrl.Dispose();
                _ptzCtrl = null;
            }

            #region остановка таймеров

            // The timers are only stopped here, not disposed, so the next alarm after reconnecting
            // reuses them.
            if (checkMotionDetectionAlarmTimer != null)
            {
                checkMotionDetectionAlarmTimer.Stop();
            }
            if (checkInputDetectionAlarmTimer != null)
            {
                checkInputDetectionAlarmTimer.Stop();
            }
            if (checkAudioDetectionAlarmTimer != null)
            {
                checkAudioDetectionAlarmTimer.Stop();
            }
            if (programMotionDetectionDelayTimer != null)
            {
                programMotionDetectionDelayTimer.Stop();
            }
            if (programInputDetectionDelayTimer != null)
            {
                programInputDetectionDelayTimer.Stop();
            }
            if (programAudioDetectionDelayTimer != null)
            {
                programAudioDetectionDelayTimer.Stop();
            }

            // Drops the stored callbacks and arguments of any pending deferred "off" along with
            // the stopped timers.
            programMotionDetectionDelayCallback = null;
            programInputDetectionDelayCallback = null;
            programAudioDetectionDelayCallback = null;
            programMotionDetectionDelayParam = null;
            programInputDetectionDelayParam = null;
            programAudioDetectionDelayParam = null;

            #endregion

            #region установка переменных состояния и таймеров тревог в начальное состояние

            // The alarm flags return to idle without sending "off" notifications. A subscriber
            // that saw an "on" therefore gets no matching "off" because of a disconnect.
            isMotionDetectionAlarmOnRaised = false;
            isInputDetectionAlarmOnRaised = false;
            isAudioDetectionAlarmOnRaised = false;

            isMotionDetectionAlarmOn = false;
            isInputDetectionAlarmOn = false;
            isAudioDetectionAlarmOn = false;

            #endregion

            return HHERR_CODE.HHERR_SUCCESS; 
        }

        /// <summary>
        /// Закрыть видеопоток
        /// </summary>
        public virtual void CloseVideoStream() { }

        /// <summary>
        /// информация о потоке для данной камеры
        /// </summary>
        public virtual StreamInfo StreamInfo
        {
            get { return null; }
        }

        #region создание/очистка FrameBuffer
        /// <summary>
        /// Each part is created only if missing, so repeated calls start at most one sender and one
        /// cleaner thread. The semaphore starts at zero with room for 1000 pending frames, and the
        /// thread names carry the camera IP.
        /// </summary>
        protected virtual void CreateFrameBuffer()
        {
            if (disposeFrameBufferEvent == null)
                disposeFrameBufferEvent = new ManualResetEvent(false);

            if (frameBufActionThread == null)
            {
                if (frameSemaphore == null)
                    frameSemaphore = new Semaphore(0, 1000);

                frameBufActionThread = new Thread(FrameSenderMethod);
                frameBufActionThread.Name = "Frame buffer action thread " + _conString.ip;
                frameBufActionThread.Start();
            }

            if (frameBufCleanThread == null)
            {
                if (awaitPreBufferCleaningEvent == null)
                    awaitPreBufferCleaningEvent = new ManualResetEvent(false);

                frameBufCleanThread = new Thread(CleanPreBufferMethod);
                frameBufCleanThread.Name = "Frame buffer cleaner thread " + _conString.ip;
                frameBufCleanThread.Start();
            }
        }

        /// <summary>
        /// Frames must be BaseFrame instances; the cast throws for anything else.
        /// </summary>
        protected virtual void AddFrameToFrameBuf(object frame)
        {
            RecieveFrame((BaseFrame)frame);
        }

        /// <summary>
        /// Wakes both threads by setting the stop event, releasing the semaphore once and
        /// signalling the cleaning event. It then waits up to one second for each thread before
        /// aborting it. As they exit, the sender disposes the semaphore and the cleaner disposes
        /// the cleaning event and empties the buffers.
        /// </summary>
        protected virtual void DisposeFrameBuffer()
        {
            isFrameBufDisposing = true;
            if (frameBufActionThread != null)
            {
                disposeFrameBufferEvent.Set();
                frameSemaphore.Release();

                if (!frameBufActionThread.Join(1000))
                {
                    frameBufActionThread.Abort();
                }
                frameBufActionThread = null;
            }

            if (frameBufCleanThread != null)
            {
                disposeFrameBufferEvent.Set();
                awaitPreBufferCleaningEvent.Set();

                if (!frameBufCleanThread.Join(1000))
                {
                    frameBufCleanThread.Abort();
                }
                frameBufCleanThread = null;
            }
        }

        protected virtual int DetermineDropFrameCount()
        {
            return 0;
        }
        #endregion
        #region спрятанные методы

        /// <summary>
        /// Конфигурация параметров изображения
        /// </summary>
        public virtual void ConfigureImage(IntPtr parent)
        {
            // Shows the image settings dialog modally, placed 100 pixels right of and 80 pixels
            // below the parent's location. A handle that does not belong to a control leaves
            // parentControl null, and the resulting exception is published rather than thrown.
            var imageForm = new ImageSettingsForm(this);
            imageForm.StartPosition = FormStartPosition.Manual;
            var parentControl = Control.FromHandle(parent);
            try
            {
                imageForm.Location = new Point(parentControl.Location.X + 100, parentControl.Location.Y + 80);
                imageForm.ShowDialog(parentControl);
            }
            catch (Exception ex) 
            {
                ExceptionManager.Publish(ex);
            }
        }
        /// <summary>
        /// Перезагрузить камеру
        /// </summary>
        /// <remarks>
        /// Данная реализация возвращает в исходное состояние
        /// на время перезагрузки
        /// videoStreamState и status
        /// </remarks>
        public virtual HHERR_CODE RebootCam(TimeSpan rebootInterval)
        {
            try
            {
                // From here, waiters on AwaitReconnectEvent block until RebootTimeFinished or the
                // connect thread signals it again.
                awaitReconnectEvent.Reset();
                _beforeRebootStatus = status;

                //если необходим коннект, то установим статус "переподключения"                           
                if (status == ConStatus.Open2Connect) 
                {
                    // A connected camera is disconnected for the reboot and flagged for
                    // reconnection. It is also flagged to reopen the stream if the stream was
                    // running. RebootTimeFinished acts on these flags.
                    status = ConStatus.DoReconnect;
                    _needConnectFl = true;
                    if (videoStreamState == StreamState.Started)
                        _needGetVideoStreamFl = true;

                    Disconnect();
                }

                // The timer fires after rebootInterval, and RebootTimeFinished disposes it on the
                // first tick, so it runs once. A 25 s interval on a connected camera with a
                // running stream reconnects with the stream after 25 s and allows that connect 50
                // s.
                var timer = new Timer();
                timer.Interval = rebootInterval.TotalMilliseconds;
                timer.Elapsed += RebootTimeFinished;
                // DoReconnect holds for the whole wait. A connect thread that sees it hands over
                // to RebootTimeFinished by setting both need flags and exiting.
                status = ConStatus.DoReconnect;
                timer.Start();

                return HHERR_CODE.HHERR_SUCCESS;
            }
            catch (ThreadAbortException)
            {
                return HHERR_CODE.HHERR_BAD_EXECUTE;
            }
            catch (Exception ex) 
            {
                ExceptionManager.Publish(new CameraRebootException(conString, ex));
                return HHERR_CODE.HHERR_BAD_EXECUTE;
            }
        }
        /// <summary>
        /// Пересоединить камеру
        /// </summary>
        /// <param name="delay"></param>
        public void ReconnectCam(int delay)
        {
            // Decided before Disconnect, so it reflects whether the camera was connected with a
            // running stream when the reconnect was requested.
            bool isNeedReconnectVideoStream = IsNeedReconnectVideoStream();

            Disconnect();
            status = ConStatus.Reconnect;
            delay = ChangeReconnectDelayIfNeed(delay);
            // Blocks the calling thread for the delay in milliseconds. It then hands the
            // connection to the background thread with a 30 s limit and returns without waiting.
            Thread.Sleep(delay);

            ConnectAdditionalFunction connectFunctions = ConnectAdditionalFunction.None;
            if (isNeedReconnectVideoStream)
            {
                connectFunctions |= ConnectAdditionalFunction.VideoStream;
            }

            ConnectWithAdditionalFunction(connectFunctions, new TimeSpan(0, 0, 30));
        }

        protected virtual int ChangeReconnectDelayIfNeed(int delay)
        {
            return delay;
        }

        protected virtual bool IsNeedReconnectVideoStream()
        {
            // Reopening the stream only makes sense when the camera is connected and the stream
            // was started.
            return status == ConStatus.Open2Connect && VideoStreamState == StreamState.Started;
        }

        public virtual void ReconnectVideoStreamDelay() { }

        /// <summary>
        /// Closes and reopens the stream in place. If reopening throws, the background connect
        /// thread is asked to restore the stream within the given timeout.
        /// </summary>
        public virtual void ReconnectVideoStream(TimeSpan timeout)
        {
            if (!IsNeedReconnectVideoStream())
            {
                return;
            }

            CloseVideoStream();
            ReconnectVideoStreamDelay();

            try
            {
                GetVideoStream();
            }
            catch (ThreadAbortException) { }
            catch
            {
                GetVideoStreamWithConnect(timeout);
            }
        }

        #region Release 3.4. Cката с 3.4.23 до 3.4.10

        public virtual event FrameRecivedHandler FrameRecived
        {
            // Whether anyone is subscribed here decides both whether OnFrameRecived delivers
            // frames and what IsNeedCloseVideoStream returns.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _FrameRecived -= value;
                _FrameRecived += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _FrameRecived -= value;
            }
        }

        public virtual bool IsNeedCloseVideoStream()
        {
            // True when no frame subscribers remain and the display state says the stream is kept
            // open only while playing.
            return _FrameRecived == null && specialParams.StreamDisplayState.HasFlag(VideoStreamDisplayState.ConnectionWhenPlaying);
        }

        #endregion

        public virtual event AsyncCallExceptionHandler AsyncCallException
        {
            // Receives errors from the connect loop, reported through OnAsyncCallException.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                asyncCallException -= value;
                asyncCallException += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                asyncCallException -= value;
            }
        }
        public virtual event StatusChanged CamStatusChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                // Delegate.Remove followed by Combine is the explicit form of -= followed by +=,
                // so a handler is registered at most once.
                _CamStatusChanged = (StatusChanged)Delegate.Remove(_CamStatusChanged, value);
                _CamStatusChanged = (StatusChanged)Delegate.Combine(_CamStatusChanged, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _CamStatusChanged = (StatusChanged)Delegate.Remove(_CamStatusChanged, value);
            }
        }
        public virtual event CameraSettingsChangedHandler CameraSettingsChanged
        {
            // Subscribers are called one at a time by OnCameraSettingsChanged.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                cameraSettingsChanged -= value;
                cameraSettingsChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                cameraSettingsChanged -= value;
            }
        }

        /// <summary>
        /// internal event call
        /// </summary>
        /// <param name="args">Change State обхдных контактах</param>
        protected virtual void OnChangeStateOutputContact(ChangeStateOutputContactEventArgs args)
        {
            // The delegate is copied to a local first. An unsubscribe on another thread between
            // the null test and the call then cannot cause a call on null.
            var subscribers = changeStateOutputContact;
            if (subscribers != null)
            {
                subscribers(this, args);
            }
        }
        /// <summary>
        /// Событие изменения состояний выходных контактов
        /// </summary>
        public event EventHandler<ChangeStateOutputContactEventArgs> ChangeStateOutputContact
        {
            // Subscribing without a lock: the combined delegate is published with
            // Interlocked.CompareExchange only if the field still holds the delegate it was built
            // from. Otherwise the loop rebuilds from the newer value and tries again.
            add
            {
                EventHandler<ChangeStateOutputContactEventArgs> original;
                EventHandler<ChangeStateOutputContactEventArgs> current = changeStateOutputContact;
                EventHandler<ChangeStateOutputContactEventArgs> desired;

                do
                {
                    original = current;
                    desired = (EventHandler<ChangeStateOutputContactEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(
                        ref changeStateOutputContact,
                        desired,
                        original);
                }
                while (current != original);
            }
            // The same compare-and-swap retry as add, using Delegate.Remove.
            remove
            {
                EventHandler<ChangeStateOutputContactEventArgs> original;
                EventHandler<ChangeStateOutputContactEventArgs> current = changeStateOutputContact;
                EventHandler<ChangeStateOutputContactEventArgs> desired;

                do
                {
                    original = current;
                    desired = (EventHandler<ChangeStateOutputContactEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(
                        ref changeStateOutputContact,
                        desired,
                        original);
                }
                while (current != original);
            }
        }
        #endregion

        #region освобождение ресурсов

        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed because Dispose(true) has already released everything the
            // finalizer would.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs the same steps whether called from Dispose or from the finalizer. It disconnects
        /// first if needed, stops the frame-buffer threads and sets status to Dispose. It then
        /// unhooks and disposes every timer and wait handle. Any exception is published and the
        /// remaining steps are skipped, but the object is still marked disposed, so a second call
        /// returns at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            try
            {
                if (_status != ConStatus.Disconnect)
                {
                    Disconnect();
                }

                DisposeFrameBuffer();
                // Setting Dispose after the buffer threads stop raises CamStatusChanged and makes
                // TreadConnectWithTimeout leave its loop at its next check.
                status = ConStatus.Dispose;

                if (pictureBuffer != null && pictureBuffer.Count > 0)
                {
                    pictureBuffer.Clear();
                }

                // Each timer is stopped before its handler is unhooked, then disposed and set to
                // null, so later null checks treat it as absent.
                if (checkMotionDetectionAlarmTimer != null)
                {
                    checkMotionDetectionAlarmTimer.Stop();
                    checkMotionDetectionAlarmTimer.Elapsed -= checkMotionAlarmTimer_Elapsed;
                    checkMotionDetectionAlarmTimer.Dispose();
                    checkMotionDetectionAlarmTimer = null;
                }
                if (checkInputDetectionAlarmTimer != null)
                {
                    checkInputDetectionAlarmTimer.Stop();
                    checkInputDetectionAlarmTimer.Elapsed -= checkInputAlarmTimer_Elapsed;
                    checkInputDetectionAlarmTimer.Dispose();
                    checkInputDetectionAlarmTimer = null;
                }
                if (checkAudioDetectionAlarmTimer != null)
                {
                    checkAudioDetectionAlarmTimer.Stop();
                    checkAudioDetectionAlarmTimer.Elapsed -= checkAudioAlarmTimer_Elapsed;
                    checkAudioDetectionAlarmTimer.Dispose();
                    checkAudioDetectionAlarmTimer = null;
                }
                if (programMotionDetectionDelayTimer != null)
                {
                    programMotionDetectionDelayTimer.Stop();
                    programMotionDetectionDelayTimer.Elapsed -= programMotionDelayTimer_Elapsed;
                    programMotionDetectionDelayTimer.Dispose();
                    programMotionDetectionDelayTimer = null;
                }
                if (programInputDetectionDelayTimer != null)
                {
                    programInputDetectionDelayTimer.Stop();
                    programInputDetectionDelayTimer.Elapsed -= programInputDelayTimer_Elapsed;
                    programInputDetectionDelayTimer.Dispose();
                    programInputDetectionDelayTimer = null;
                }
                if (programAudioDetectionDelayTimer != null)
                {
                    programAudioDetectionDelayTimer.Stop();
                    programAudioDetectionDelayTimer.Elapsed -= programAudioDelayTimer_Elapsed;
                    programAudioDetectionDelayTimer.Dispose();
                    programAudioDetectionDelayTimer = null;
                }
                if (outPinsOpenTimer != null)
                {
                    outPinsOpenTimer.Stop();
                    outPinsOpenTimer.Elapsed -= outPinsOpenTimer_Elapsed;
                    outPinsOpenTimer.Dispose();
                    outPinsOpenTimer = null;
                }

                // Setting the handles to null makes ConnectWithAdditionalFunction and
                // ConnectThreadAbort skip them, since both test for null before use.
                if (getVideoStreamWaitEvent != null)
                {
                    getVideoStreamWaitEvent.Dispose();
                    getVideoStreamWaitEvent = null;
                }
                if (connectTreadBusy != null)
                {
                    connectTreadBusy.Dispose();
                    connectTreadBusy = null;
                }
                if (awaitReconnectEvent != null)
                {
                    awaitReconnectEvent.Dispose();
                }

                if (PTZ_Timer != null)
                {
                    PTZ_Timer.Stop();
                    PTZ_Timer.Elapsed -= PTZ_Timer_Elapsed;
                    PTZ_Timer.Close();
                    PTZ_Timer = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }

            disposed = true;
        }

        ~BaseCamera()
        {
            // The finalizer performs the full teardown, including Disconnect and the thread joins.
            Dispose(false);
        }

        #endregion

        #region звук

        /// <summary>
        /// The base audio stubs return 0 and leave isAudioOn and isTalkOn unchanged.
        /// </summary>
        public virtual int StartAudio()
        {
            return 0;
        }

        public virtual int StopAudio()
        {
            return 0;
        }

        public virtual bool IsAudioOn
        {
            get { return isAudioOn; }
            set { isAudioOn = value; }
        }

        public bool IsTalkOn
        {
            get { return isTalkOn; }
            set { isTalkOn = value; }
        }

        public virtual int StartOutAudio()
        {
            return 0;
        }

        public virtual int StopOutAudio()
        {
            return 0;
        }

        #endregion

        #region плеер, запись, детектор движения

        public virtual IAMPlayer GetVideoPlayer()
        {
            return null;
        }

        public virtual IAMRecorder GetRecorder()
        {
            // A new Recorder for this camera is created on every call.
            return new Recorder(this);
        }

        public virtual MotionDetectorConfig GetMotionDetectorConfig()
        {
            return null;
        }

        public virtual void SetMotionDetectorConfig(MotionDetectorConfig config) { }

        public virtual List<MotionDetectorConfig> GetMotionDetectorConfigList()
        {
            // The base wraps the single configuration, which may be null, into a one-item list.
            var result = new List<MotionDetectorConfig>();
            result.Add(GetMotionDetectorConfig());
            return result;
        }

        public virtual void SetMotionDetectorConfigList(List<MotionDetectorConfig> configList)
        {
            // Passes each configuration to SetMotionDetectorConfig in list order. A null list
            // throws.
            foreach (var config in configList)
            {
                SetMotionDetectorConfig(config);
            }
        }

        #endregion

        #region копии камеры

        public virtual IAMCamera GetCopyForChannel(uint channel)
        {
            // Depends on Clone, which throws MethodNotImplementationException unless a derived
            // class overrides it. The channel is then set on the copy's connection string.
            var copy = (IAMCamera)Clone();
            if (copy.conString != null)
            {
                copy.conString.channel = channel;
            }
            return copy;
        }

        public virtual IAMCamera GetCopyForProfile(int profile)
        {
            throw new MethodNotImplementationException(_conString, "GetCopyForProfile()");
        }

        #endregion

        #region параметры типа камеры

        public virtual void ReadCameraTypeParameters(MemoryStream stream)
        {
            // An empty stream keeps the current parameters.
            if (stream.Length == 0)
            {
                return;
            }

            var formatter = new BinaryFormatter();
            long startPosition = stream.Position;
            try
            {
                // An undefined crop setting is changed to Disabled. Unreadable data resets the
                // parameters to defaults and rewinds the stream to where reading began, so the
                // caller can still read it from that position.
                specialParams = (CameraSpecialParams)formatter.Deserialize(stream);
                if (specialParams.IsImageCropEnabled == ImageCrop.Undefined)
                {
                    specialParams.IsImageCropEnabled = ImageCrop.Disabled;
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception)
            {
                specialParams = new CameraSpecialParams();
                stream.Seek(startPosition, SeekOrigin.Begin);
            }
        }

        public virtual void WriteCameraTypeParameters(MemoryStream stream)
        {
            // Nothing is written when there are no parameters. If the stream stays empty,
            // ReadCameraTypeParameters later treats it as an empty stream.
            if (specialParams != null)
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, specialParams);
            }
        }

        #endregion

        #region захват изображения

        public virtual Bitmap GetPicture()
        {
            try
            {
                // Returns null unless picture capturing is on, the derived class reports a stream
                // format and the camera is connected. An empty picture buffer also gives null.
                if (!isPictureCapturingOn || VideoFormat == StreamFormat.Undefined || status != ConStatus.Open2Connect)
                {
                    return null;
                }

                if (pictureBuffer.Count == 0)
                {
                    return null;
                }

                // The decoder is created once for the resolution at that moment and reused until
                // capturing is turned off. Only H264 and MPEG4 get a decoder; any other format
                // leaves it null and the method returns null. A zero width or height throws.
                if (videoDecoder == null)
                {
                    var resolution = CamResolution;
                    if (resolution.Width == 0 || resolution.Height == 0)
                    {
                        throw new CameraParamsReceptionException(_conString, "video resolution", "");
                    }

                    if (VideoFormat == StreamFormat.H264)
                    {
                        videoDecoder = new VideoDecoder(CodecID.CODEC_ID_H264, resolution.Width, resolution.Height, true);
                    }
                    else if (VideoFormat == StreamFormat.MPEG4)
                    {
                        videoDecoder = new VideoDecoder(CodecID.CODEC_ID_MPEG4, resolution.Width, resolution.Height, true);
                    }
                }

                if (videoDecoder != null)
                {
                    // Frames are copied under the lock and decoded outside it, so new frames can
                    // be buffered during decoding. Reset makes each picture come from the copied
                    // frames alone.
                    var frames = new List<byte[]>();
                    lock (pictureBuffer)
                    {
                        frames.AddRange(pictureBuffer);
                    }
                    videoDecoder.Reset();
                    return videoDecoder.DecodeFrame(frames);
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the missing resolution, reaches the caller wrapped in
                // GetPictureException.
                throw new GetPictureException(_conString, ex);
            }

            return null;
        }

        /// <summary>
        /// The picture of the video stream (GetPicture) in imageFormat, JPEG when null.
        /// </summary>
        public virtual int GetImage(ref byte[] imageData, ImageFormat imageFormat = null)
        {
            // The decoded bitmap is disposed after encoding. It returns ErrorUnkn when no picture
            // is available and lets GetPictureException propagate.
            using (var picture = GetPicture())
            {
                if (picture == null)
                {
                    return (int)HHERR_CODE.ErrorUnkn;
                }
                using (var stream = new MemoryStream())
                {
                    picture.Save(stream, imageFormat ?? ImageFormat.Jpeg);
                    imageData = stream.ToArray();
                }
            }
            return (int)HHERR_CODE.HHERR_SUCCESS;
        }

        public virtual bool IsPictureCapturingOn
        {
            get { return isPictureCapturingOn; }
            // Turning capturing off releases the decoder and empties the picture buffer. The next
            // GetPicture after turning it on builds a new decoder for the current resolution.
            set
            {
                isPictureCapturingOn = value;

                if (!isPictureCapturingOn && videoDecoder != null)
                {
                    try
                    {
                        videoDecoder.Dispose();
                    }
                    catch { }
                    finally
                    {
                        videoDecoder = null;
                    }
                }

                if (!isPictureCapturingOn && pictureBuffer.Count > 0)
                {
                    lock (pictureBuffer)
                    {
                        pictureBuffer.Clear();
                    }
                }
            }
        }

        #endregion

        #region буфер кадров

        /// <summary>
        /// The cleaner reads this on every pass, so a change takes effect from the next key frame.
        /// </summary>
        public TimeSpan BufferDepth
        {
            get { return bufferDepth; }
            set { bufferDepth = value; }
        }

        /// <summary>
        /// Read by the cleaner on every pass, and added to bufferDepth only for frames not yet
        /// fully processed.
        /// </summary>
        public TimeSpan NonProcessedStoreTime
        {
            get { return nonProcessedStoreTime; }
            set { nonProcessedStoreTime = value; }
        }

        /// <summary>
        /// Read without locking, so the count is only a snapshot.
        /// </summary>
        public int curFree
        {
            get { return freeFrames.Count; }
        }

        /// <summary>
        /// Group length in frames divided by the frame rate, in integer arithmetic. A last group of
        /// 50 frames at 25 fps gives 2, and 30 frames at 25 fps gives 1. With FPS zero it returns
        /// 1.
        /// </summary>
        public float goPPS
        {
            get
            {
                if (FPS != 0)
                {
                    return lastGop / FPS;
                }
                return 1f;
            }
        }

        /// <summary>
        /// Takes preBuffer, then freeFrames, the same order the cleaner uses, so the two threads
        /// cannot each wait on the other. A time already present is moved forward a tick at a time,
        /// so three frames stamped T become T, T+1 tick and T+2 ticks. The caller's frame has its
        /// time changed but is not stored; a copy is.
        /// </summary>
        private void EnqueueFrame(BaseFrame frame)
        {
            lock (preBuffer)
            {
                lock (freeFrames)
                {
                    while (preBuffer.ContainsKey(frame.FrameTime))
                    {
                        frame.FrameTime = frame.FrameTime.AddTicks(1);
                    }

                    BaseFrame bufferedFrame;
                    // A recycled frame is reused by copying into it; otherwise a clone is made.
                    // Either way the buffer never keeps the caller's own object.
                    if (freeFrames.Count > 0)
                    {
                        bufferedFrame = freeFrames.Pop();
                        frame.CopyTo(bufferedFrame);
                        copied++;
                    }
                    else
                    {
                        bufferedFrame = (BaseFrame)frame.Clone();
                        cloned++;
                    }

                    if (bufferedFrame != null)
                    {
                        preBuffer.Add(bufferedFrame.FrameTime, bufferedFrame);
                        framesAdded++;
                        if (maxBuf < preBuffer.Count)
                        {
                            maxBuf = preBuffer.Count;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The caller must hold the preBuffer and freeFrames locks. A frame the sender has not yet
        /// taken a semaphore count for still owns one, which is taken back here with a 1 ms wait so
        /// the count matches the frames left to send. Locking the frame waits for any forward in
        /// progress before the frame is disposed and recycled.
        /// </summary>
        private void RemoveFrame(int frameIndex)
        {
            var frame = preBuffer.Values[frameIndex];
            if (frame != null && !frame.SemaphoreSet && frameSemaphore != null)
            {
                frameSemaphore.WaitOne(1);
            }

            if (frame != null)
            {
                lock (frame)
                {
                    frame.Dispose();
                    preBuffer.RemoveAt(frameIndex);
                    framesRemoved++;
                    freeFrames.Push(frame);
                    framesStacked++;
                    frees = freeFrames.Count;
                    if (frees > maxFrees)
                    {
                        maxFrees = frees;
                    }
                }
            }
        }

        /// <summary>
        /// For a key request, returns the key frame that starts the group holding the first frame
        /// later than frameTime, or the newest key frame if no frame is later. With I10 P11 P12 I13
        /// P14, time 11 gives I10 and time 12 gives I13. With no key frame buffered it returns
        /// null.
        /// </summary>
        public BaseFrame GetFrame(DateTime frameTime, bool isKey)
        {
            BaseFrame result = null;

            lock (preBuffer)
            {
                try
                {
                    if (isKey)
                    {
                        DateTime keyFrameTime = DateTime.MinValue;
                        foreach (var frame in preBuffer.Values)
                        {
                            if (frame.Type == FrameType.IFrame)
                            {
                                keyFrameTime = frame.FrameTime;
                            }

                            if (keyFrameTime != DateTime.MinValue
                                && (frame.FrameTime > frameTime || preBuffer.IndexOfKey(frame.FrameTime) + 1 == preBuffer.Count))
                            {
                                result = preBuffer[keyFrameTime];
                                break;
                            }
                        }
                    }
                    else
                    {
                        // A non-key request returns the frame right after frameTime. A time not in
                        // the buffer gives index -1 + 1 = 0, which returns the oldest frame. The
                        // returned frame's IsProcessed count goes up by one, counting toward the
                        // cleaner's subscriber threshold.
                        int index = preBuffer.IndexOfKey(frameTime) + 1;
                        if (index < preBuffer.Count)
                        {
                            result = preBuffer.Values[index];
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new RequestFrameException(_conString, frameTime, ex);
                }
            }

            if (result != null)
            {
                result.IsProcessed += 1;
            }
            return result;
        }

        /// <summary>
        /// Runs on the cleaner thread. Each pass examines the frame after lastCheckedFrame; when
        /// that frame is an old enough key frame, every frame before it is removed and the key
        /// frame becomes the new head. The thread sleeps again once it meets a frame still inside
        /// bufferDepth, or inside the extra grace for frames not fully processed. On exit it
        /// disposes all buffered frames and empties both collections.
        /// </summary>
        private void CleanPreBufferMethod()
        {
            try
            {
                BaseFrame frame = null;
                while (!disposeFrameBufferEvent.WaitOne(0, true))
                {
                    // Blocks until a key frame arrives or the buffer is being disposed. The event
                    // stays set while there is work, so passes repeat until one of the resets
                    // below.
                    awaitPreBufferCleaningEvent.WaitOne();
                    if (disposeFrameBufferEvent.WaitOne(0, true))
                    {
                        break;
                    }

                    lock (preBuffer)
                    {
                        lock (freeFrames)
                        {
                            try
                            {
                                if (lastCheckedFrame == DateTime.MinValue)
                                {
                                    if (preBuffer.Count == 0)
                                    {
                                        awaitPreBufferCleaningEvent.Reset();
                                        continue;
                                    }
                                    frame = preBuffer.Values[0];
                                }
                                else
                                {
                                    int index = preBuffer.IndexOfKey(lastCheckedFrame) + 1;
                                    if (index < preBuffer.Count)
                                    {
                                        frame = preBuffer.Values[index];
                                    }
                                }

                                if (frame == null)
                                {
                                    nullFrames++;
                                    awaitPreBufferCleaningEvent.Reset();
                                    continue;
                                }

                                // At 12:00:20 with a depth of 10 s, a processed frame stamped
                                // 12:00:09 may go. An unprocessed frame stamped 12:00:07 with 5 s
                                // of grace stays, because its border moves back to 12:00:05, and
                                // it can only go once the clock passes 12:00:22.
                                DateTime borderTime = DateTime.Now.Subtract(bufferDepth);
                                if (frame.FrameTime >= borderTime)
                                {
                                    nullFrames++;
                                    awaitPreBufferCleaningEvent.Reset();
                                    continue;
                                }

                                if (frame.IsProcessed < subscribers)
                                {
                                    borderTime = borderTime.Subtract(nonProcessedStoreTime);
                                    outOfTime++;
                                    if (frame.FrameTime >= borderTime)
                                    {
                                        nullFrames++;
                                        awaitPreBufferCleaningEvent.Reset();
                                        continue;
                                    }
                                    oldFrames++;
                                }

                                lastCheckedFrame = frame.FrameTime;
                                // Only key frames trigger removal, so groups of pictures are
                                // dropped whole and the buffer then starts at a key frame. With I1
                                // P2 P3 I4, reaching an old enough I4 removes three frames.
                                if (frame.Type == FrameType.IFrame)
                                {
                                    int framesToRemove = preBuffer.IndexOfKey(frame.FrameTime);
                                    frame = null;
                                    for (int i = 0; i < framesToRemove; i++)
                                    {
                                        RemoveFrame(0);
                                    }
                                    cleansDid++;
                                    gopInBuf--;
                                    // A full garbage collection follows every group removed.
                                    GC.Collect();
                                }
                                frame = null;
                            }
                            catch (ThreadAbortException) { }
                            catch (Exception ex)
                            {
                                ExceptionManager.Publish(new FrameBufferCleaningException(_conString, ex));
                            }
                        }
                    }
                }
            }
            finally
            {
                // The cleaning event is disposed whether the loop ended normally or by an
                // exception. The buffered frames are then disposed under their own locks before
                // both collections are cleared.
                if (awaitPreBufferCleaningEvent != null)
                {
                    awaitPreBufferCleaningEvent.Dispose();
                    awaitPreBufferCleaningEvent = null;
                }
            }

            try
            {
                lock (preBuffer)
                {
                    if (preBuffer.Count > 0)
                    {
                        foreach (var bufferedFrame in preBuffer.Values)
                        {
                            lock (bufferedFrame)
                            {
                                bufferedFrame.Dispose();
                            }
                        }
                        preBuffer.Clear();
                    }
                }

                lock (freeFrames)
                {
                    if (freeFrames.Count > 0)
                    {
                        freeFrames.Clear();
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new FrameBufferClearException(_conString, ex));
            }

            GC.Collect();
        }

        /// <summary>
        /// Runs on the sender thread and forwards frames in time order, one per semaphore count. It
        /// resumes after lastReadFrame; if that frame has already been removed, IndexOfKey gives -1
        /// and forwarding restarts at the oldest frame. Errors are published and the loop continues
        /// until the stop event is set.
        /// </summary>
        private void FrameSenderMethod()
        {
            try
            {
                BaseFrame frame = null;
                while (!disposeFrameBufferEvent.WaitOne(0, true))
                {
                    frameSemaphore.WaitOne();
                    if (isFrameBufDisposing)
                    {
                        break;
                    }

                    try
                    {
                        lock (preBuffer)
                        {
                            if (preBuffer.Count > 0)
                            {
                                if (lastReadFrame == DateTime.MinValue)
                                {
                                    frame = preBuffer.Values[0];
                                }
                                else
                                {
                                    int index = preBuffer.IndexOfKey(lastReadFrame) + 1;
                                    if (index < preBuffer.Count)
                                    {
                                        frame = preBuffer.Values[index];
                                    }
                                }
                            }
                        }

                        if (frame != null)
                        {
                            try
                            {
                                // Holding the frame's lock during delivery keeps RemoveFrame from
                                // disposing it in mid-call. SemaphoreSet records that this frame's
                                // count has been used, so RemoveFrame does not take it again.
                                // Empty frames and frames without a time are not forwarded.
                                lock (frame)
                                {
                                    frame.SemaphoreSet = true;
                                    if (!isFrameBufDisposing && frame.Length > 0 && frame.FrameTime != DateTime.MinValue)
                                    {
                                        lastReadFrame = frame.FrameTime;
                                        OnFrameRecived(this, frame);
                                    }
                                }
                            }
                            catch (ThreadAbortException) { }
                            catch (Exception ex)
                            {
                                throw new FrameProcessingException(conString, ex);
                            }
                        }
                    }
                    catch (ThreadAbortException) { }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(new FrameBufferDequeueException(_conString, ex));
                    }
                }
            }
            finally
            {
                // The semaphore lives only as long as this thread and is disposed here.
                // CreateFrameBuffer creates a new one the next time it starts the sender.
                if (frameSemaphore != null)
                {
                    frameSemaphore.Dispose();
                    frameSemaphore = null;
                }
            }
        }

        private void RecieveFrame(BaseFrame frame)
        {
            try
            {
                // Frames are dropped silently unless both buffer threads and the semaphore exist
                // and disposal has not begun.
                if (!isFrameBufDisposing && frameBufActionThread != null && frameBufCleanThread != null && frameSemaphore != null)
                {
                    EnqueueFrame(frame);

                    try
                    {
                        // Releasing beyond 1000 pending frames throws SemaphoreFullException. The
                        // frame stays buffered without a count of its own, and the overflow is
                        // published.
                        frameSemaphore.Release();
                    }
                    catch (SemaphoreFullException)
                    {
                        ExceptionManager.Publish(new VideobufferSemaphoreFullException(conString));
                    }
                    catch { }

                    switch (frame.Type)
                    {
                        case FrameType.IFrame:
                            framesI++;
                            gopInBuf++;
                            lastGop = gopLen;
                            gopLen = 1;
                            groupStart = frame.FrameTime;
                            break;
                        case FrameType.Audio:
                            framesA++;
                            break;
                        default:
                            framesP++;
                            gopLen++;
                            break;
                    }

                    if (gopLen > maxGopLen)
                    {
                        maxGopLen = gopLen;
                    }
                    inBuf = preBuffer.Count;

                    // Each key frame wakes the cleaner, because only a key frame can close a group
                    // that may now be old enough to drop.
                    if (frame.Type == FrameType.IFrame)
                    {
                        cleansStarted++;
                        if (awaitPreBufferCleaningEvent != null)
                        {
                            awaitPreBufferCleaningEvent.Set();
                        }
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new FrameReceivingException(conString, ex));
            }
        }

        #endregion

        /// <summary>
        /// Окончание ожидания перезагрузки камеры
        /// </summary>
        protected virtual void RebootTimeFinished(object sender, ElapsedEventArgs e)
        {
            try
            {
                Interlocked.Increment(ref RebootTimeFinishedTimerElapsedTotal);

                // The reboot timer is used once: it is unhooked and disposed on its first tick.
                var timer = sender as Timer;
                timer.Elapsed -= RebootTimeFinished;
                timer.Dispose();

                // Timer callbacks run on pool threads, so the application culture is set here for
                // any text produced during the reconnect.
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.AppCulture;

                // When there is nothing to redo, the status from before the reboot is restored and
                // the waiters are released. Otherwise a connect starts with twice RebootInterval
                // as its limit, and the connect thread releases the waiters when it ends.
                if (!_needConnectFl && !_needGetVideoStreamFl)
                {
                    status = _beforeRebootStatus;
                    awaitReconnectEvent.Set();
                    return;
                }

                // Both flags together are served by one connect with the VideoStream option. The
                // early return keeps the later branches from starting a second request.
                if (_needConnectFl && _needGetVideoStreamFl)
                {
                    status = ConStatus.Connecting;
                    ConnectWithAdditionalFunction(ConnectAdditionalFunction.VideoStream, new TimeSpan(RebootInterval.Ticks * 2));
                    _needGetVideoStreamFl = false;
                    _needConnectFl = false;
                    return;
                }

                if (_needConnectFl)
                {
                    status = ConStatus.Connecting;
                    ConnectWithAdditionalFunction(ConnectAdditionalFunction.None, new TimeSpan(RebootInterval.Ticks * 2));
                    _needConnectFl = false;
                }

                // With only the stream flag, the status is left as it is and the stream is
                // requested through the connect thread.
                if (_needGetVideoStreamFl)
                {
                    ConnectWithAdditionalFunction(ConnectAdditionalFunction.VideoStream, new TimeSpan(RebootInterval.Ticks * 2));
                    _needGetVideoStreamFl = false;
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new CameraRebootException(conString, ex));
            }
            finally
            {
                Interlocked.Decrement(ref RebootTimeFinishedTimerElapsedTotal);
            }
        }

        #region события

        #region вызовы событий

        /// <summary>
        /// Calls every subscriber through PLINQ, so handlers may run at the same time on several
        /// threads in no fixed order, and the call returns only when all are done. Calling by
        /// reflection wraps handler exceptions; each is published separately, so one failing
        /// subscriber does not stop the others.
        /// </summary>
        protected virtual void OnStatusChanged(object sender, object status)
        {
            var subscribers = _CamStatusChanged;
            if (subscribers != null)
            {
                IEnumerable<Delegate> paralledSubscribers = subscribers.GetInvocationList().AsParallel();
                Action<Delegate> handler = subscriber =>
                                               {
                                                   try
                                                   {
                                                       subscriber.Method.Invoke(subscriber.Target, new[] { sender, status });
                                                   }
                                                   catch (ThreadAbortException)
                                                   {
                                                       Thread.ResetAbort();
                                                   }
                                                   catch (Exception ex)
                                                   {
                                                       ExceptionManager.Publish(new CameraStatusChangedProcessingException(_conString, ex));
                                                   }
                                               };
                paralledSubscribers.ForAll(handler);
            }
        }

        /// <summary>
        /// The sequential counterpart of OnStatusChanged: subscribers run in order on the caller's
        /// thread, each with its own error handling.
        /// </summary>
        protected virtual void OnStreamStateChanged(IAMCamera sender, StreamState status)
        {
            if (streamStateChanged != null)
            {
                foreach (var subscriber in streamStateChanged.GetInvocationList())
                {
                    try
                    {
                        subscriber.Method.Invoke(subscriber.Target, new object[] { sender, status });
                    }
                    catch (ThreadAbortException) { }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(new StreamStateChangedProcessingException(_conString, ex));
                    } 
                }
            }
        }

        protected virtual void OnFrameRecived(object sender, object frameData)
        {
            // Frames are delivered only while the camera is connected and has subscribers, and
            // IsProcessed then goes up in the finally block even if a subscriber throws. Frames
            // that are not delivered are not counted, so the cleaner keeps them for the extra
            // nonProcessedStoreTime.
            if (_FrameRecived != null && status == ConStatus.Open2Connect)
            {
                try
                {
                    #region проверка на шум и т.п.

                    try
                    {
                        // The audio detector sees each frame before the subscribers do. Its errors
                        // are published and delivery continues.
                        if (audioDetector != null && IsAudioDetectorEnable)
                        {
                            audioDetector.ProcessFrame(frameData);
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(new NewFrameProcessingException(_conString, ex));
                    }

                    #endregion

                    _FrameRecived(sender, frameData);
                }
                catch (NewFrameProcessingException npex)
                {
                    ExceptionManager.Publish(npex);
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(new NewFrameProcessingException(_conString, ex));
                }
                finally
                {
                    ((BaseFrame)frameData).IsProcessed += 1;
                }
            }
        }

        /// <summary>
        /// Calls subscribers directly. Unlike the stream and settings raisers, an exception from a
        /// subscriber propagates to the caller and stops later subscribers.
        /// </summary>
        protected virtual void OnFileUploadFinished(IAMCamera sender, string path, bool status)
        {
            if (fileUploadFinished != null)
            {
                fileUploadFinished(sender, path, status);
            }
        }

        protected virtual void OnFileUploadInProgress(IAMCamera sender, string path, int percent)
        {
            if (fileUploadInProgress != null)
            {
                fileUploadInProgress(sender, path, percent);
            }
        }

        protected virtual void OnGetFrameStreamsInProgress(IAMCamera sender, GetFrameStreamsInProgressArgs args)
        {
            if (getFrameStreamsInProgress != null)
            {
                foreach (var subscriber in getFrameStreamsInProgress.GetInvocationList())
                {
                    try
                    {
                        subscriber.Method.Invoke(subscriber.Target, new object[] { sender, args });
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(new OnGetFrameStreamsInProgressException(conString, subscriber.Method.Name, ex));
                    }    
                }
            }
        }

        protected virtual void OnTemplateLoadingFinished(IAMCamera sender, bool status)
        {
            if (templateLoadingFinished != null)
            {
                templateLoadingFinished(sender, status);
            }
        }

        protected virtual void OnTemplateLoadingInProgress(IAMCamera sender, int percent)
        {
            if (templateLoadingInProgress != null)
            {
                templateLoadingInProgress(sender, percent);
            }
        }

        /// <summary>
        /// Возникновение события: параметры камеры(настройки) изменились
        /// </summary>
        /// <param name="settings"></param>
        protected virtual void OnCameraSettingsChanged(IAMCamera sender, List<SettingsItemDescription> settings)
        {
            // Each subscriber is isolated, and a failure is published as
            // CameraSettingsChangedException.
            if (cameraSettingsChanged != null)
            {
                foreach (var subscriber in cameraSettingsChanged.GetInvocationList())
                {
                    try
                    {
                        subscriber.Method.Invoke(subscriber.Target, new object[] { sender, settings });
                    }
                    catch (ThreadAbortException) { }
                    catch (Exception ex) 
                    {
                        ExceptionManager.Publish(new CameraSettingsChangedException(_conString, ex));
                    }    
                }
            }
        }

        #endregion

        #region обработка событий

        /// <summary>
        /// State machine for one alarm source. Off to on starts the 3001 ms poll timer and sends
        /// "on" once. On to off stops polling and sends "off" either now or after the per-detector
        /// delay. On to on keeps the poll timer running, and off to off does nothing. Reports from
        /// other sources are ignored, and nothing happens after disposal.
        /// </summary>
        protected virtual void OnMotionDetectorAlarm(object sender, AlarmStatusChangedArgs args)
        {
            try
            {
                if (args.AlarmSource == AlarmType.MotionDetector)
                {
                    lock(motionDetectorAlarmLock)
                    {
                        if (disposed)
                        {
                            return;
                        }

                        bool previousStatus = isMotionDetectionAlarmOn;
                        isMotionDetectionAlarmOn = args.IsAlarmOn;

                        var callBackEvent = motionDetectorAlarm;

                        #region обработка состояния (Тревоги вкл/выкл) - тревога вкл

                        // With the base CheckAlarmStatus, which always reports off, an "on" at t=0
                        // with no further reports is polled at 3.001 s. That poll counts as an
                        // "off" report, so with the default 5 s delay subscribers get "off" at
                        // about 8.002 s.
                        if (!previousStatus && args.IsAlarmOn)
                        {
                            #region задержка таймера проверки состояния тревоги

                            if (checkMotionDetectionAlarmTimer == null)
                            {
                                checkMotionDetectionAlarmTimer = new Timer();
                                checkMotionDetectionAlarmTimer.Elapsed += checkMotionAlarmTimer_Elapsed;
                                checkMotionDetectionAlarmTimer.Interval = checkAlarmTimerInterval * 1000 + 1;
                                checkMotionDetectionAlarmTimer.AutoReset = false;
                            }

                            checkMotionDetectionAlarmTimer.Start();

                            #endregion

                            #region генерация события открытия тревоги

                            // Raised stays true across an "off" whose notification is still
                            // delayed. A new "on" during the delay therefore neither resends "on"
                            // nor moves the alarm start time, so subscribers see one continuous
                            // alarm.
                            if (!isMotionDetectionAlarmOnRaised)
                            {
                                isMotionDetectionAlarmOnRaised = true;
                                lastMotionDetectionAlarmTime = DateTime.Now;
                                delegateBeginInvoke(callBackEvent, sender, args, "MotionDetectorAlarmOn");
                            }

                            #endregion
                        }

                        #endregion
                        #region обработка состояния (Тревоги вкл/выкл) - тревога выкл

                        else if (previousStatus && !args.IsAlarmOn)
                        {
                            // Once the detector reports off there is nothing left to poll, so the
                            // poll timer is stopped before the "off" is scheduled or sent.
                            if (checkMotionDetectionAlarmTimer != null)
                            {
                                checkMotionDetectionAlarmTimer.Stop();
                            }//остановка таймера, по которому определяется состояние тревоги

                            #region настройка задержки программной реализации

                            // The delay is chosen by detector number, falling back to entry 0.
                            // With delays { 5, 10 }, NumberID 1 waits 10001 ms and NumberID 3
                            // waits 5001 ms.
                            ushort delay = programMotionDetectionDelayList.Count > args.NumberID
                                               ? programMotionDetectionDelayList[args.NumberID]
                                               : programMotionDetectionDelayList[0];

                            if (delay > 0)
                            {
                                programMotionDetectionDelayCallback = callBackEvent;
                                programMotionDetectionDelayParam = new ProgramDelayParam()
                                                    {
                                                        Sender = sender,
                                                        Args = args
                                                    };

                                if (programMotionDetectionDelayTimer != null)
                                {
                                    // Any pending delay is cancelled and a new one started, so the
                                    // "off" carries the latest report's sender and arguments.
                                    programMotionDetectionDelayTimer.Stop();
                                }
                                if (programMotionDetectionDelayTimer == null)
                                {
                                    programMotionDetectionDelayTimer = new Timer();
                                    programMotionDetectionDelayTimer.Elapsed += programMotionDelayTimer_Elapsed;
                                    programMotionDetectionDelayTimer.AutoReset = false;
                                }

                                programMotionDetectionDelayTimer.Interval = delay * 1000 + 1;
                                programMotionDetectionDelayTimer.Start();
                            }

                            #endregion
                            #region генерация события закрытия тревоги

                            else if (isMotionDetectionAlarmOnRaised)
                            {
                                // With a zero delay, "off" is sent at once, but only if an "on"
                                // was sent before.
                                isMotionDetectionAlarmOnRaised = false;
                                delegateBeginInvoke(callBackEvent, sender, args, "MotionDetectorAlarmOff");
                            }

                            #endregion
                        }

                        #endregion
                        #region обработка состояния (Тревоги вкл/выкл) - продолжение тревоги

                        else if (previousStatus && args.IsAlarmOn && checkMotionDetectionAlarmTimer != null)
                        {
                            // The poll handler feeds its result back into this method, so polling
                            // continues for as long as CheckAlarmStatus keeps reporting on.
                            checkMotionDetectionAlarmTimer.Start();//остановка и запуск (рестарт) таймера, по которому определяется состояние тревоги
                        }

                        #endregion
                       
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex) 
            {
                throw new EventProcessingException("MotionDetectorAlarm", _conString, ex);
            }
        }

        /// <summary>
        /// Parallel delivery as in OnStatusChanged. Handlers receive this camera as the sender,
        /// whatever raised the packet.
        /// </summary>
        protected virtual void OnMotionDetectorPacketReceived(MotionDetectorPacket packet)
        {
            var subscribers = motionDetectorPacketReceived;
            if (subscribers != null)
            {
                IEnumerable<Delegate> paralledSubscribers = subscribers.GetInvocationList().AsParallel();
                Action<Delegate> handler = subscriber =>
                                               {
                                                   try
                                                   {
                                                       subscriber.Method.Invoke(subscriber.Target, new object[] { this, packet });
                                                   }
                                                   catch (ThreadAbortException) { }
                                                   catch (Exception ex)
                                                   {
                                                       ExceptionManager.Publish(new EventProcessingException("MotionDetectorPacketReceived", _conString, ex));
                                                   }
                                               };
                paralledSubscribers.ForAll(handler);
            }
        }

        #region обработка checkAlarmTimer для тревоги детектора движения

        /// <summary>
        /// Если тревога не снялась, то необходимо установить таймер, чтобы тревога снялась физически
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkMotionAlarmTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Polls only while the raw state is on. The result comes back as a motion report with
            // NumberID 0, so an "off" produced here uses the first delay in the list, whichever
            // detector raised the alarm.
            try
            {
                Interlocked.Increment(ref CheckMotionAlarmTimerElapsedCount);

                lock(motionDetectorAlarmLock)
                {
                    if (disposed || !isMotionDetectionAlarmOn)
                    {
                        return;
                    }

                    bool isMotionAlarmOn;
                    bool isInputAlarmOn;
                    bool isAudioAlarmOn;
                    CheckAlarmStatus(out isMotionAlarmOn, out isInputAlarmOn, out isAudioAlarmOn);
                    OnMotionDetectorAlarm(this, new AlarmStatusChangedArgs(AlarmType.MotionDetector, isMotionAlarmOn, 0));
                }
              
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new EventProcessingException("CheckMotionAlarmTimer", _conString, ex)); 
            }
            finally
            {
                Interlocked.Decrement(ref CheckMotionAlarmTimerElapsedCount);
            }
        }
        #endregion

        #region обработка programDelayTimer

        #region программная задержка детектора движения

        private void programMotionDelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                Interlocked.Increment(ref ProgramMotionDelayTimerElapsedCount);

                lock(motionDetectorAlarmLock)
                {
                    // Does nothing if the alarm came back on during the delay, since the "on" path
                    // has already restarted polling. Otherwise it sends "off" only if "on" was
                    // sent, using the sender and arguments saved when the delay began.
                    if (disposed || isMotionDetectionAlarmOn)
                    {
                        return;
                    }

                    //осуществляем отправку события закрытия тревоги, только если она была открыта
                    if (isMotionDetectionAlarmOnRaised)
                    {
                        isMotionDetectionAlarmOnRaised = false;
                        AlarmStatusChangedHandler callback = programMotionDetectionDelayCallback;
                        ProgramDelayParam args = programMotionDetectionDelayParam;
                        delegateBeginInvoke(
                            callback,
                            args.Sender,
                            args.Args,
                            "MotionDetectorAlarmOff");
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new EventProcessingException("ProgramMotionDelayTimer", _conString, ex));
            }
            finally
            {
                Interlocked.Decrement(ref ProgramMotionDelayTimerElapsedCount);
            }
        }  
        #endregion

        #endregion
        #region обработка inputAlarm
        /// <summary>
        /// The same state machine as the motion handler, for input sensors, with a single delay for
        /// all inputs.
        /// </summary>
        protected virtual void OnInputAlarm(object sender, AlarmStatusChangedArgs args)
        {
            try
            {
                if (args.AlarmSource == AlarmType.InputDetector)
                {
                    lock(inputDetectionAlarmLock)
                    {
                        if (disposed)
                        {
                            return;
                        }

                        bool previousStatus = isInputDetectionAlarmOn;
                        isInputDetectionAlarmOn = args.IsAlarmOn;
                        var callBackEvent = inputAlarm;

                        #region обработка состояния (Тревоги вкл/выкл) - тревога вкл

                        if (!previousStatus && args.IsAlarmOn)
                        {
                            #region задержка таймера проверки состояния тревоги

                            if (checkInputDetectionAlarmTimer == null)
                            {
                                checkInputDetectionAlarmTimer = new Timer();
                                checkInputDetectionAlarmTimer.Elapsed += checkInputAlarmTimer_Elapsed;
                                checkInputDetectionAlarmTimer.Interval = checkAlarmTimerInterval * 1000 + 1;
                                checkInputDetectionAlarmTimer.AutoReset = false;
                            }

                            checkInputDetectionAlarmTimer.Start();

                            #endregion

                            #region генерация события открытия тревоги

                            if (!isInputDetectionAlarmOnRaised)
                            {
                                isInputDetectionAlarmOnRaised = true;
                                lastInputDetectionAlarmTime = DateTime.Now;
                                delegateBeginInvoke(callBackEvent, sender, args, "InputAlarmOn");
                            }

                            #endregion
                        }

                        #endregion
                        #region обработка состояния (Тревоги вкл/выкл) - тревога выкл

                        else if (previousStatus && !args.IsAlarmOn)
                        {
                            if (checkInputDetectionAlarmTimer != null)
                            {
                                checkInputDetectionAlarmTimer.Stop();
                            }//остановка таймера, по которому определяется состояние тревоги

                            #region настройка задержки программной реализации

                            // The delay can be zero only through CommonProgramDelay, and then
                            // "off" is sent at once. The default 5 s delay fires after 5001 ms.
                            if (programInputDetectionDelay > 0)
                            {
                                programInputDetectionDelayCallback = callBackEvent;
                                programInputDetectionDelayParam = new ProgramDelayParam()
                                                    {
                                                        Sender = sender,
                                                        Args = args
                                                    };

                                if (programInputDetectionDelayTimer != null)
                                {
                                    programInputDetectionDelayTimer.Stop();
                                }
                                if (programInputDetectionDelayTimer == null)
                                {
                                    programInputDetectionDelayTimer = new Timer();
                                    programInputDetectionDelayTimer.Elapsed += programInputDelayTimer_Elapsed;
                                    programInputDetectionDelayTimer.AutoReset = false;
                                }

                                programInputDetectionDelayTimer.Interval = programInputDetectionDelay * 1000 + 1;
                                programInputDetectionDelayTimer.Start();
                            }

                            #endregion
                            #region генерация события закрытия тревоги

                            else if (isInputDetectionAlarmOnRaised)
                            {
                                isInputDetectionAlarmOnRaised = false;
                                delegateBeginInvoke(callBackEvent, sender, args, "InputAlarmOff");
                            }

                            #endregion
                        }

                        #endregion
                        #region обработка состояния (Тревоги вкл/выкл) - продолжение тревоги

                        else if (previousStatus && args.IsAlarmOn && checkInputDetectionAlarmTimer != null)
                        {
                            checkInputDetectionAlarmTimer.Start();//остановка и запуск (рестарт) таймера, по которому определяется состояние тревоги
                        }

                        #endregion
                       
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                throw new EventProcessingException("InputAlarm", _conString, ex);
            }
        }
        /// <summary>
        /// Если тревога не снялась, то необходимо установить таймер, чтобы тревога снялась физически
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkInputAlarmTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Works like the motion poll: the result returns to OnInputAlarm as a report with
            // NumberID 0.
            try
            {
                Interlocked.Increment(ref CheckInputAlarmTimerElapsedCount);

                lock(inputDetectionAlarmLock)
                {
                    if (disposed || !isInputDetectionAlarmOn)
                    {
                        return;
                    }

                    bool isMotionAlarmOn, isInputAlarmOn, isAudioAlarmOn;
                    CheckAlarmStatus(out isMotionAlarmOn, out isInputAlarmOn, out isAudioAlarmOn);
                    OnInputAlarm(this, new AlarmStatusChangedArgs(AlarmType.InputDetector, isInputAlarmOn, 0));
                }
               
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new EventProcessingException("CheckInputAlarmTimer", _conString, ex));
            }
            finally
            {
                Interlocked.Decrement(ref CheckInputAlarmTimerElapsedCount);
            }
        }
        /// <summary>
        /// программная задержка тревоги входа
        /// </summary>
        private void programInputDelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Deferred input "off"; it does nothing if the input alarm came back on during the
            // delay.
            try
            {
                Interlocked.Increment(ref ProgramInputDelayTimerElapsedCount);

                lock(inputDetectionAlarmLock)
                {
                    if (disposed || isInputDetectionAlarmOn)
                    {
                        return;
                    }

                    //осуществляем отправку события закрытия тревоги, только если она была открыта
                    if (isInputDetectionAlarmOnRaised)
                    {
                        isInputDetectionAlarmOnRaised = false;
                        AlarmStatusChangedHandler callback = programInputDetectionDelayCallback;
                        ProgramDelayParam args = programInputDetectionDelayParam;
                        delegateBeginInvoke(
                            callback,
                            args.Sender,
                            args.Args,
                            "InputAlarmOff");
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new EventProcessingException("ProgramInputDelayTimer", _conString, ex));
            }
            finally
            {
                Interlocked.Decrement(ref ProgramInputDelayTimerElapsedCount);
            }
        }  
        #endregion

        #region обработка audioAlarm

        /// <summary>
        /// The same state machine for the audio detector. Reports arrive from
        /// audioDetector_AudioDetectionAlarm and from the audio poll.
        /// </summary>
        protected virtual void OnAudioDetectorAlarm(object sender, AlarmStatusChangedArgs args)
        {
            try
            {
                if (args.AlarmSource == AlarmType.AudioDetector)
                {
                    lock(audioDetectorAlarmLock)
                    {
                        if (disposed)
                        {
                            return;
                        }

                        bool previousStatus = isAudioDetectionAlarmOn;
                        isAudioDetectionAlarmOn = args.IsAlarmOn;
                        var callBackEvent = audioDetectorAlarm;

                        #region обработка состояния (Тревоги вкл/выкл) - тревога вкл

                        if (!previousStatus && args.IsAlarmOn)
                        {
                            #region задержка таймера проверки состояния тревоги

                            if (checkAudioDetectionAlarmTimer == null)
                            {
                                checkAudioDetectionAlarmTimer = new Timer();
                                checkAudioDetectionAlarmTimer.Elapsed += checkAudioAlarmTimer_Elapsed;
                                checkAudioDetectionAlarmTimer.Interval = checkAlarmTimerInterval * 1000 + 1;
                                checkAudioDetectionAlarmTimer.AutoReset = false;
                            }

                            checkAudioDetectionAlarmTimer.Start();

                            #endregion

                            #region генерация события открытия тревоги

                            if (!isAudioDetectionAlarmOnRaised)
                            {
                                isAudioDetectionAlarmOnRaised = true;
                                lastAudioDetectionAlarmTime = DateTime.Now;
                                delegateBeginInvoke(callBackEvent, sender, args, "AudioDetectorAlarmOn");
                            }

                            #endregion
                        }

                        #endregion
                        #region обработка состояния (Тревоги вкл/выкл) - тревога выкл

                        else if (previousStatus && !args.IsAlarmOn)
                        {
                            if (checkAudioDetectionAlarmTimer != null)
                            {
                                checkAudioDetectionAlarmTimer.Stop();
                            }//остановка таймера, по которому определяется состояние тревоги

                            #region настройка задержки программной реализации

                            // Zero is reachable through CommonProgramDelay and gives an immediate
                            // "off".
                            if (programAudioDetectionDelay > 0)
                            {
                                programAudioDetectionDelayCallback = callBackEvent;
                                programAudioDetectionDelayParam = new ProgramDelayParam()
                                {
                                    Sender = sender,
                                    Args = args
                                };

                                if (programAudioDetectionDelayTimer != null)
                                {
                                    programAudioDetectionDelayTimer.Stop();
                                }
                                if (programAudioDetectionDelayTimer == null)
                                {
                                    programAudioDetectionDelayTimer = new Timer();
                                    programAudioDetectionDelayTimer.Elapsed += programAudioDelayTimer_Elapsed;
                                    programAudioDetectionDelayTimer.AutoReset = false;
                                }

                                programAudioDetectionDelayTimer.Interval = programAudioDetectionDelay * 1000 + 1;
                                programAudioDetectionDelayTimer.Start();
                            }

                            #endregion
                            #region генерация события закрытия тревоги

                            else if (isAudioDetectionAlarmOnRaised)
                            {
                                isAudioDetectionAlarmOnRaised = false;
                                delegateBeginInvoke(callBackEvent, sender, args, "AudioDetectorAlarmOff");
                            }

                            #endregion
                        }

                        #endregion
                        #region обработка состояния (Тревоги вкл/выкл) - продолжение тревоги

                        else if (previousStatus && args.IsAlarmOn && checkAudioDetectionAlarmTimer != null)
                        {
                            checkAudioDetectionAlarmTimer.Start();//остановка и запуск (рестарт) таймера, по которому определяется состояние тревоги
                        }

                        #endregion

                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                throw new EventProcessingException("AudioDetectorAlarm", _conString, ex);
            }
        }
        /// <summary>
        /// Если тревога не снялась, то необходимо установить таймер, чтобы тревога снялась физически
        /// </summary>
        private void checkAudioAlarmTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Polls only while the raw audio state is on, and feeds the result back as audio
            // report number 0.
            try
            {
                Interlocked.Increment(ref CheckAudioAlarmTimerElapsedCount);

                lock (audioDetectorAlarmLock)
                {
                    if (disposed || !isAudioDetectionAlarmOn)
                    {
                        return;
                    }

                    bool isMotionAlarmOn, isInputAlarmOn, isAudioAlarmOn;
                    CheckAlarmStatus(out isMotionAlarmOn, out isInputAlarmOn, out isAudioAlarmOn);
                    OnAudioDetectorAlarm(this, new AlarmStatusChangedArgs(AlarmType.AudioDetector, isAudioAlarmOn, 0));
                }

            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new EventProcessingException("CheckAudioAlarmTimer", _conString, ex));
            }
            finally
            {
                Interlocked.Decrement(ref CheckAudioAlarmTimerElapsedCount);
            }
        }
        /// <summary>
        /// программная задержка тревоги детектора звука
        /// </summary>
        private void programAudioDelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Deferred audio "off", sent with the arguments saved at the "off" report; it does
            // nothing if the audio alarm came back on.
            try
            {
                Interlocked.Increment(ref ProgramAudioDelayTimerElapsedCount);

                lock (audioDetectorAlarmLock)
                {
                    if (disposed || isAudioDetectionAlarmOn)
                    {
                        return;
                    }

                    //осуществляем отправку события закрытия тревоги, только если она была открыта
                    if (isAudioDetectionAlarmOnRaised)
                    {
                        isAudioDetectionAlarmOnRaised = false;
                        AlarmStatusChangedHandler callback = programAudioDetectionDelayCallback;
                        ProgramDelayParam args = programAudioDetectionDelayParam;
                        delegateBeginInvoke(
                            callback,
                            args.Sender,
                            args.Args,
                            "AudioDetectorAlarmOff");
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new EventProcessingException("ProgramAudioDelayTimer", _conString, ex));
            }
            finally
            {
                Interlocked.Decrement(ref ProgramAudioDelayTimerElapsedCount);
            }
        }  
        #endregion

        #endregion

        #region определение/установка параметров детектора

        /// <summary>
        /// Получить параметры и настройки детектора звука для данной камеры
        /// </summary>
        public virtual AudioDetectorSettings AudioDetectorSettings
        {
            // The settings live in the detector object; the camera only passes them through.
            get { return audioDetector.Settings; }
            set { audioDetector.Settings = value; }
        }

        /// <summary>
        /// Признак разрешения работы детектора звука
        /// </summary>
        public virtual bool IsAudioDetectorEnable
        {
            // Read by Connect, by Disconnect and for every forwarded frame. It decides whether the
            // detector is attached and whether frames reach it.
            get;
            set;
        }

        #endregion

        #region реализация детектора звука
        /// <summary>
        /// Запускается детектор звука
        /// </summary>
        private void StartAudioDetector()
        {
            // Gives the detector the current stream description and attaches both handlers. Errors
            // become AudioDetectorStartException.
            try
            {
                audioDetector.StreamInfo = StreamInfo;

                audioDetector.AudioDetectionAlarm += audioDetector_AudioDetectionAlarm;
                audioDetector.AudioDetectorSignalGet += audioDetector_AudioDetectorSignalGet;
            }
            catch (Exception ex)
            {
                throw new AudioDetectorStartException(conString, ex);
            }
        }

        /// <summary>
        /// Останавливается детектор звука
        /// </summary>
        private void StopAudioDetector()
        {
            // Detaches both handlers and sets NeedAudioDecoder on the detector. Errors become
            // AudioDetectorStopException.
            try
            {
                audioDetector.AudioDetectionAlarm -= audioDetector_AudioDetectionAlarm;
                audioDetector.AudioDetectorSignalGet -= audioDetector_AudioDetectorSignalGet;

                audioDetector.NeedAudioDecoder = true;
            }
            catch (Exception ex)
            {
                throw new AudioDetectorStopException(conString, ex);
            }
        }

        /// <summary>
        /// Событие по тревоге детектора звука
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void audioDetector_AudioDetectionAlarm(object sender, AudioDetectionHandlerArgs args)
        {
            // Detector reports are treated as audio alarm number 0 from this camera.
            OnAudioDetectorAlarm(this, new AlarmStatusChangedArgs(AlarmType.AudioDetector, args.IsAlarmOn, 0));
        }

        /// <summary>
        /// Событие по распознаванию звука
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="signal"></param>
        private void audioDetector_AudioDetectorSignalGet(object sender, AudioDetectionSignalGetArgs signal)
        {
            // Subscriber errors are published instead of reaching the detector.
            try
            {
                if (audioDetectorPacketReceived != null)
                    audioDetectorPacketReceived(this, signal);
            }
            catch (Exception ex)
            { 
                ExceptionManager.Publish(new AudioDetectorPacketReceivedException(conString, ex)); 
            }
        }

        /// <summary>
        /// Вызывает событие AlarmStatusChanged
        /// </summary>
        protected virtual void CheckAndRaisedAlarmStatus()
        {
            // Only active alarms are passed on. Connecting therefore announces alarms that are
            // already on, but sends nothing for inactive sources.
            bool isMotionAlarmOn, isInputAlarmOn, isAudioAlarmOn;
            CheckAlarmStatus(out isMotionAlarmOn, out isInputAlarmOn, out isAudioAlarmOn);
            if (isMotionAlarmOn)
            {
                OnMotionDetectorAlarm(this, new AlarmStatusChangedArgs(AlarmType.MotionDetector, isMotionAlarmOn, 0));
            }
            if (isInputAlarmOn)
            {
                OnInputAlarm(this, new AlarmStatusChangedArgs(AlarmType.InputDetector, isInputAlarmOn, 0));
            }
            if (isAudioAlarmOn)
            {
                OnAudioDetectorAlarm(this, new AlarmStatusChangedArgs(AlarmType.AudioDetector, isAudioAlarmOn, 0));
            }

        }

        /// <summary>
        /// для каждой камеры свой способ определения тревоги
        /// </summary>
        /// <param name="isMotionAlarmOn"></param>
        /// <param name="isInputAlarmOn"></param>
        /// <param name="isAudioAlarmOn"></param>
        protected virtual void CheckAlarmStatus(out bool isMotionAlarmOn, out bool isInputAlarmOn, out bool isAudioAlarmOn)
        {
            // Base devices report no alarms, so the poll timers turn every alarm off at the first
            // poll unless a derived class reports the real state.
            isMotionAlarmOn = false;
            isInputAlarmOn = false;
            isAudioAlarmOn = false;
        }

        /// <summary>
        /// Sends an alarm notification without waiting, and does nothing unless the callback,
        /// sender and args are all present. Each subscriber in the invocation list is started
        /// separately with BeginInvoke and ended in its completion callback, so one slow handler
        /// does not hold up the others. A failure to start one is published under the action name.
        /// </summary>
        private void delegateBeginInvoke(AlarmStatusChangedHandler value, object sender, AlarmStatusChangedArgs args, string action = "")
        {
            if (value != null && sender != null && args != null)
            {
                var subscribers = value.GetInvocationList();
                Action<Delegate> handler = subscriberReference =>
                {
                    try
                    {
                        ((AlarmStatusChangedHandler)subscriberReference).BeginInvoke(
                            sender,
                            args,
                            ar => ((AlarmStatusChangedHandler)subscriberReference).EndInvoke(ar),
                            null);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(new EventProcessingException(action, _conString, ex));
                    }
                };
                subscribers.ForAll(handler);
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Subscribers run in order on the calling thread, each isolated. Failures are published
        /// with the method name taken from the description.
        /// </summary>
        protected virtual void OnAsyncCallException(IAMCamera sender, ExceptionDescription description)
        {
            if (asyncCallException != null)
            {
                foreach (var subscriber in asyncCallException.GetInvocationList())
                {
                    try
                    {
                        subscriber.Method.Invoke(subscriber.Target, new object[] { sender, description });
                    }
                    catch (ThreadAbortException) { }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(new AsyncCallProcessingException(_conString, description.MethodName, ex));
                    } 
                }
            }
        }

        public virtual event ExternalEventRaiseHandler ExternalEventRaise
        {
            // Receives every external event except hotkeys, which OnExternalEventRaise handles
            // itself.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                externalEventRaise -= value;
                externalEventRaise += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                externalEventRaise -= value;
            }
        }

        #region Новый рекординг звука с камеры

        public virtual event FrameRecivedHandler CapitureAudioFrameRecived
        {
            // Raised by OnCapitureAudioFrameRecived, one subscriber after another.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                captureAudioFrameRecived -= value;
                captureAudioFrameRecived += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                captureAudioFrameRecived -= value;
            }
        }

        #endregion

        #endregion

        #region вспомогательные методы

        public virtual object Clone()
        {
            // Base cameras cannot be cloned. This always throws, which also makes
            // GetCopyForChannel throw unless a derived class overrides it.
            throw new MethodNotImplementationException(_conString, "Clone()");
        }

        /// <summary>
        /// Shorthand for a background connect that also opens the video stream.
        /// </summary>
        public virtual void GetVideoStreamWithConnect(TimeSpan timeout)
        {
            ConnectWithAdditionalFunction(ConnectAdditionalFunction.VideoStream, timeout);
        }

        /// <summary>
        /// Соединиться с камерой с возможностью указания ограничений по времени.
        /// </summary>
        /// <param name="functions">Необходимый функционал. Если необходимо только соединиться, указывается ConnectAdditionalFunction.None.</param>
        /// <param name="timeout">Время после истечения, которого соединение прекращается. 
        /// Если необходимо отключить ограничения по времени, передаётся TimeSpan.Zero
        /// </param>
        public virtual void ConnectWithAdditionalFunction(ConnectAdditionalFunction functions, TimeSpan timeout)
        {
            // Returns without waiting for the connection. A 30 s timeout at 12:00:00 sets the
            // deadline to 12:00:30, and TimeSpan.Zero means no deadline. If a connect thread is
            // already running, no second thread starts; the running one reads the new deadline and
            // flags on its next pass, if it makes one.
            try
            {
                if (getVideoStreamWaitEvent != null)
                {
                    getVideoStreamWaitEvent.WaitOne();
                }

                finishConnectTime = DateTime.Now + timeout;

                connectAdditionalFunction |= functions;
               
                if (timeout == TimeSpan.Zero)
                {
                    finishConnectTime = DateTime.MaxValue;
                }

                if (ConnectThread == null)
                {
                    ConnectThread = new Thread(TreadConnectWithTimeout);
                    ConnectThread.CurrentCulture = ConnectThread.CurrentUICulture = ApplicationEnviroment.AppCulture;
                    ConnectThread.Name = "Connect thread " + _conString.ip;
                    ConnectThread.Start();
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                throw new CameraConnectionException(conString.ip, conString.login, ex);
            }
            finally
            {
                if (getVideoStreamWaitEvent != null)
                {
                    getVideoStreamWaitEvent.Set();
                }
            }
        }

        private void ConnectThreadAbort()
        {
            // The busy event is held for the whole abort and released in finally, even if aborting
            // throws.
            if (connectTreadBusy != null)
            {
                connectTreadBusy.WaitOne(Timeout.Infinite, true);
            }

            try
            {
                if (ConnectThread != null)
                {
                    // Joins for at most 100 ms, then clears the field so the next connect request
                    // creates a fresh thread.
                    ConnectThread.Abort();
                    if (ConnectThread.ThreadState != System.Threading.ThreadState.Unstarted)
                    {
                        ConnectThread.Join(100);
                    }
                    ConnectThread = null;
                }
            }
            catch { }
            finally
            {
                if (connectTreadBusy != null)
                {
                    connectTreadBusy.Set();
                }
            }
        }

        /// <summary>
        /// Реализация работы потока соединения с камерой
        /// </summary>
        private void TreadConnectWithTimeout()
        {
            // Background connect loop. It retries only when an attempt throws, pausing one second
            // between attempts; a non-success return code from Connect still ends the loop. It
            // also stops at the deadline, on disposal, or when the status turns DoReconnect, in
            // which case the reboot timer takes over.
            try
            {
                Exception lastError = null;

                // A camera waiting for reconnection is set back to Disconnect so that the first
                // pass calls Connect.
                if (status == ConStatus.WaitReconnect)
                {
                    status = ConStatus.Disconnect;
                }

                bool callCompleted = false;
                bool isAsyncExceptionWasCalled = false;
                var wait = 2;

                while (callCompleted == false && _status != ConStatus.Dispose && disposed == false)
                {
                    try
                    {
                        HHERR_CODE ret = HHERR_CODE.HHERR_BAD_EXECUTE;

                        if (DateTime.Compare(DateTime.Now, finishConnectTime) >= 0)
                        {
                            break;
                        }

                        // A reboot is under way: both need flags are set so RebootTimeFinished
                        // reconnects with the stream, and the thread exits.
                        if(status == ConStatus.DoReconnect)
                        {
                            _needConnectFl = true;
                            _needGetVideoStreamFl = true;
                            return;
                        }
                        if(status == ConStatus.Dispose)
                            return;

                        // Connect is called only when the camera is neither connected nor waiting.
                        // A connected camera counts as success, so only the stream step runs.
                        if (status != ConStatus.WaitReconnect && status != ConStatus.Open2Connect)
                        {
                            callCompleted = false;
                            ret = Connect();
                            callCompleted = true;
                        }
                        else
                        {
                            callCompleted = true;
                            ret = HHERR_CODE.HHERR_SUCCESS;
                        }

                        // The stream is opened only when it was requested, the connect succeeded,
                        // the stream is not already started and the camera is not being disposed.
                        if (ret == HHERR_CODE.HHERR_SUCCESS
                            && connectAdditionalFunction.HasFlag(ConnectAdditionalFunction.VideoStream)
                            && videoStreamState != StreamState.Started
                            && status != ConStatus.Dispose)
                        {
                            callCompleted = false;
                            GetVideoStream();
                            callCompleted = true;
                        }

                        if (status == ConStatus.Open2Connect && wait <= 0 && (connectAdditionalFunction & ConnectAdditionalFunction.VideoStream) != ConnectAdditionalFunction.VideoStream)
                            break;
                        if (status == ConStatus.Open2Connect && wait <= 0 && videoStreamState == StreamState.Started)
                            break;
                    }
                    catch (ThreadAbortException) { }
                    catch (Exception ex)
                    {
                        lastError = ex;
                        // With no deadline the loop could retry forever, so the first error is
                        // reported at once and later errors are only retried. With a deadline,
                        // errors are reported once, after the loop.
                        if (finishConnectTime == DateTime.MaxValue && isAsyncExceptionWasCalled == false)
                        {
                            isAsyncExceptionWasCalled = true;
                            if (asyncCallException != null && lastError != null)
                            {
                                var description = new ExceptionDescription("TreadConnectWithTimeout", lastError);
                                OnAsyncCallException(this, description);
                            }
                            else
                            {
                                ExceptionManager.Publish(new CameraConnectWithTimeoutException(_conString, lastError));
                            }
                        }
                        Thread.Sleep(1000);
                    }
                }

                // Reached after the deadline or on disposal with the last call unfinished. The
                // last error goes to AsyncCallException subscribers if there are any; otherwise it
                // is published. If the deadline had already passed before any attempt, lastError
                // is null.
                if (!callCompleted && !disposed)
                {
                    if (asyncCallException != null && lastError != null)
                    {
                        var description = new ExceptionDescription("TreadConnectWithTimeout", lastError);
                        OnAsyncCallException(this, description);
                    }
                    else
                    {
                        ExceptionManager.Publish(new CameraConnectWithTimeoutException(_conString, lastError));
                    }
                }
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
            finally
            {
                // Clearing the field lets the next ConnectWithAdditionalFunction start a new
                // thread. Setting the event ends any reboot or reconnect wait.
                ConnectThread = null;
                if (AwaitReconnectEvent != null)
                {
                    AwaitReconnectEvent.Set();
                }
            }
        }
        /// <summary>
        /// Закрыть выходной контакт
        /// </summary>
        /// <param name="numberContact">Номер контакта на устройстве</param>
        /// <remarks>метод вызывается извне | обработка событий в других классах)</remarks>
        public virtual void CloseOutputContact(int numberContact = 0)
        {
            // Pulses one output contact: it marks the contact's program closed and notifies,
            // closes the contact, holds it for DurationClosure milliseconds on the calling thread,
            // then opens it. Each pin call is retried once if it throws. A DurationClosure of 6000
            // keeps the contact closed for six seconds.
            if (!IsOutputSensorSupported)
            {
                return;
            }
            
            var program = outputContactProgramList.FirstOrDefault(item => item.NumberContact == numberContact);

            if (program == null)
            {
                throw new ArgumentOutOfRangeException(numberContact.ToString());
            }

            // Marking the program before notifying means handlers of the "closed" event already
            // see Closure set.
            program.Closure = true;// НЕ ИЗМЕНЯТЬ ПОСЛЕДОВАТЕЛЬНОСТЬ!!!

            OnChangeStateOutputContact(new ChangeStateOutputContactEventArgs(numberContact, true));

            try
            {
                try
                {
                    try
                    {
                        //Контакт камеры принимает значения: 0 - Закрыт, 1 - открыт
                        SetOutputPinState(true, numberContact);
                    }
                    catch (Exception) 
                    {
                        SetOutputPinState(true, numberContact);
                    }
                    Thread.Sleep((int)program.DurationClosure);
                    try
                    {
                        SetOutputPinState(false, numberContact);
                    }
                    catch (Exception) 
                    {
                        SetOutputPinState(false, numberContact);
                    }
                }
                catch (Exception ex)
                {
                    throw new CloseOutputContactException(_conString, numberContact, ex);
                }
            }
            finally
            {
                // Runs even when closing or opening failed. The program is always marked open
                // again, and subscribers always get the "open" notification after the "closed"
                // one.
                program.Closure = false;// НЕ ИЗМЕНЯТЬ ПОСЛЕДОВАТЕЛЬНОСТЬ!!!
                OnChangeStateOutputContact(new ChangeStateOutputContactEventArgs(numberContact, false));
            }
        }

        /// <summary>
        /// Base devices have no output pins, so the result here is always HHERR_BAD_EXECUTE.
        /// </summary>
        public virtual HHERR_CODE SetOutputPinState(bool close, int numberContact = 0)
        {
            return HHERR_CODE.HHERR_BAD_EXECUTE;
        }
 
        /// <summary>
        /// Восстановление камеры из репозитория
        /// </summary>
        /// <param name="camInfo">Информация о камере</param>
        public virtual void RestoreFromRepository(DataRow camInfo)
        {
            // Reloads the camera from a repository row. It disconnects unless the camera is
            // disposed, rewrites the connection and descriptive fields from the columns,
            // reconnects only if the camera was connected before, and fills in the profile keys.
            // Any failure is rethrown as RestoringFromRepositoryException, possibly after some
            // fields have already changed.
            ConStatus beforeRenewStatus = _status;

            if (beforeRenewStatus != ConStatus.Dispose)
            {
                Disconnect();
            }

            #region Обновление общих свойств

            try
            {
                //Обновим поля подключения
                cameraID = Convert.ToInt32(camInfo["CameraID"]);
                // A non-empty URL column replaces the connection string with a new UrlConString,
                // so fields of the old one survive only where they are set again below. Otherwise
                // only the IP of the current connection string changes.
                if (!string.IsNullOrEmpty(camInfo["URL"].AsString()))
                {
                    conString = new UrlConString { Url = camInfo["URL"].AsString() };
                }
                else
                {
                    conString.ip = camInfo["IP"].ToString();
                }
                conString.port = Convert.ToUInt16(camInfo["PORT"]);
                // A missing HTTP port defaults to 80, and a missing RTSP port leaves the current
                // value.
                conString.HttpPort = (camInfo["HTTP"] != DBNull.Value) ? Convert.ToUInt16(camInfo["HTTP"]) : (ushort)80;
                if (camInfo["RTSPPORT"] != DBNull.Value)
                {
                    conString.RtspPort = Convert.ToUInt16(camInfo["RTSPPORT"]);
                }
                conString.login = camInfo["Login"].ToString();
                conString.password = camInfo["Pass"].ToString();
                conString.channel = Convert.ToUInt16(camInfo["Channel"]);
                if (camInfo["Name"] != DBNull.Value)
                {
                    deviceName = camInfo["Name"].ToString();
                    // The channel suffix is removed from the stored name so that ChannelName can
                    // add it back: "Gate-ch2" on channel 2 becomes "Gate". LastIndexOf finds the
                    // suffix anywhere in the name, so "Gate-ch2 east" becomes "Gate east". A name
                    // that is only the suffix is kept as it is.
                    string channelSuffix = String.Concat("-ch", conString.channel.ToString()); // "-chХ", где Х - номер канала
                    int suffixIndex = deviceName.LastIndexOf(channelSuffix);
                    if ((deviceName.Length > channelSuffix.Length) && (suffixIndex != -1))
                    {
                        deviceName = deviceName.Remove(suffixIndex, channelSuffix.Length);
                    }

                }
                // The MacAddress column must hold a string. Its dashes are removed before it is
                // converted from hex to bytes.
                MacAddress = ToolsClass.HexRepresentation2Byte(((string)camInfo["MacAddress"]).Replace("-", ""));

                #region Original

                // The CamModel column is optional, and a null value becomes an empty string.
                if (camInfo.Table.Columns.Contains("CamModel"))
                {
                    if (camInfo["CamModel"] is DBNull)
                    {
                        _camModel = "";
                    }
                    else
                    {
                        _camModel = (string)camInfo["CamModel"];
                    }
                }

                // Missing values give 0 and PresetTour.None. A non-empty alarm type must match a
                // PresetTour name exactly, or Enum.Parse throws.
                _ActionOnPTZEvent = new PTZAction()
                {
                    PauseIfTourStoped = camInfo["PauseIfTourStoped"] == DBNull.Value ? 0 : (int)camInfo["PauseIfTourStoped"],
                    GoToIfAlarmNum = camInfo["GoToIfAlarmNum"] == DBNull.Value ? 0 : (int)camInfo["GoToIfAlarmNum"],
                    GoToIfAlarmType = camInfo["GoToIfAlarmType"] == DBNull.Value || (string)camInfo["GoToIfAlarmType"] == "" ? PresetTour.None : (PresetTour)Enum.Parse(typeof(PresetTour), (string)camInfo["GoToIfAlarmType"])
                };

                userDisconnectedFlag = camInfo["UserDisconnectedFlag"] != DBNull.Value && Convert.ToBoolean(camInfo["UserDisconnectedFlag"]);

                #endregion

                #region параметры типа камеры

                if (camInfo["CameraTypeParameters"] != DBNull.Value)
                {
                    using (var stream = new MemoryStream((byte[])camInfo["CameraTypeParameters"]))
                    {
                        ReadCameraTypeParameters(stream);
                    }
                }
                #endregion

                // Reconnects with the new settings only if the camera was connected before the
                // reload.
                if (beforeRenewStatus == ConStatus.Open2Connect)
                {
                    Connect();
                }

                #region Установка профиля по умолчанию.

                // An empty profile column is filled from the connection string's profile key,
                // which writes back into the caller's row. A stored key is applied to the display
                // property instead.
                if (camInfo["MultyScreenProfile"] == DBNull.Value || (string)camInfo["MultyScreenProfile"] == "")
                {
                    camInfo["MultyScreenProfile"] = conString.ProfileKey;
                }
                else
                {
                    DisplayOnMultyScreenProfileKey = (string)camInfo["MultyScreenProfile"];
                }

                if (camInfo["FullScreenProfile"] == DBNull.Value || (string)camInfo["FullScreenProfile"] == "")
                {
                    camInfo["FullScreenProfile"] = conString.ProfileKey;
                }
                else
                {
                    DisplayOnFullScreenProfileKey = (string)camInfo["FullScreenProfile"];
                }

                #endregion
            }
            catch (Exception ex)
            {
                throw new RestoringFromRepositoryException(conString, ex);
            }

            #endregion
        }
        /// <summary>
        /// Проверка наименования камеры на валидность
        /// </summary>
        /// <param name="title">имя камеры</param>
        /// <param name="allowRule">запрещенные в имени словарь</param>
        /// <param name="restrictedChar">запрещенные в имени знаки</param>
        /// <returns>признак валидности имени камеры</returns>
        public virtual bool CheckTitle(string title, ref string allowRule, ref string restrictedChar)
        {
            // The base accepts any title and clears both output strings.
            allowRule = restrictedChar = "";
            return true;
        }

        protected virtual void OnPlayerTypeChanged(IAMCamera sender)
        {
            if (playerTypeChanged != null)
            {
                playerTypeChanged(sender);
            }
        }

        #region функции обновления прошивки камер

        /// <summary>
        /// Получить все типы прошивок, под которые можно обновиться
        /// </summary>
        /// <returns></returns>
        public virtual FirmwareType[] GetFirmwareTypes()
        {
            return null;
        }

        /// <summary>
        /// Обновить прошивку камеры. (Синхронный метод)
        /// </summary>
        /// <param name="file">файл с прошивкой, обязательно должен существовать</param>
        public virtual void UpdateFirmware(string file)
        {
            throw new MethodNotImplementationException(_conString, "UpdateFirmware()");
        }
  
        /// <summary>
        /// NonSerialized, so picture capturing is off after deserialization.
        /// </summary>
        [NonSerialized]
        protected bool isPictureCapturingOn;

        /// <summary>
        /// Признак возможности проверки прошивки
        /// </summary>
        public bool IsFirmwareVersionCheck
        {
            get { return isFirmwareVersionCheck; }
            set { isFirmwareVersionCheck = value; }
        }

        /// <summary>
        /// Serialized with the camera; when false, CheckFirmwareFile skips the version check.
        /// </summary>
        protected bool isFirmwareVersionCheck = true;

        /// <summary>
        /// проверить файл прошивки
        /// </summary>
        /// <param name="file">Путь к файлу</param>
        /// <returns></returns>
        public virtual CheckFirmwareStates CheckFirmwareFile(string file)
        {
            // A missing file gives Uncompatible. Otherwise the model and version results are
            // combined by taking the larger enum value, so the outcome depends on the declared
            // order of CheckFirmwareStates. With the version check off, the version result counts
            // as Compatible.
            var resultVersion = CheckFirmwareStates.Compatible;
            var resultCommon = CheckFirmwareStates.Uncompatible;

            if (File.Exists(file))
            {
                var resultModel = CheckFirmwareModel(file);
                if (isFirmwareVersionCheck)
                {
                    resultVersion = CheckFirmwareVersion(file);
                }

                resultCommon = (resultModel > resultVersion) ? resultModel : resultVersion;
            }

            return resultCommon;
        }
        /// <summary>
        /// проверить файл прошивки на сопоставление модели
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public virtual CheckFirmwareStates CheckFirmwareModel(string file)
        {
            return CheckFirmwareStates.Unknown;
        }
        /// <summary>
        /// проверить файл прошивки на сопоставление версии
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public virtual CheckFirmwareStates CheckFirmwareVersion(string file)
        {
            return CheckFirmwareStates.Unknown;
        }
        /// <summary>
        /// проверить параметры доступа к камере на правильность ввода
        /// </summary>
        /// <param name="conStr"></param>
        /// <returns></returns>
        public virtual bool AuthorizationParamValidate(ConString conStr)
        {
            return true;
        }

        public virtual void SetDefaultParameter(bool isNetworkSettingsNotChange = false)
        {
            throw new MethodNotImplementationException(_conString, "SetDefaultParameter()");
        }
        #endregion

        /// <summary>
        /// Hotkey events are handled here and never reach ExternalEventRaise subscribers. A match
        /// with OutPinsCloseHotKey returns true even when the camera is offline, while a mismatch
        /// or an error returns false. Other event types go to subscribers in order and the result
        /// is null; a thread abort stops the remaining subscribers.
        /// </summary>
        public virtual object OnExternalEventRaise(object sender, ExternalEventType eventType, object[] param)
        {
            if (eventType == ExternalEventType.ExternalEventHotkey)
            {
                try
                {
                    // The first parameter is compared as a string. An empty array or a null
                    // parameter throws, and the error is published.
                    if (specialParams != null &&
                        specialParams.OutPinsCloseHotKey == param[0].ToString())
                    {
                        if (status == ConStatus.Open2Connect)
                        {
                            // Closes output pin 0. With a non-zero timeout, a timer opens it again
                            // after that many seconds; with a timeout of 10, the pin opens 10 s
                            // after the last key press, because a repeated press stops and
                            // restarts the timer.
                            SetOutputPinState(true, 0);

                            if (specialParams.OutPinsCloseTimeout != 0)
                            {
                                if (outPinsOpenTimer == null)
                                {
                                    outPinsOpenTimer = new Timer();
                                    outPinsOpenTimer.Elapsed += outPinsOpenTimer_Elapsed;
                                }
                                outPinsOpenTimer.Interval = specialParams.OutPinsCloseTimeout * 1000;
                                if (outPinsOpenTimer.Enabled)
                                {
                                    outPinsOpenTimer.Stop();
                                }
                                outPinsOpenTimer.Start();
                            }
                        }
                        return true;
                    }
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(new ExternalEventProcessingException(_conString, ex));
                }

                return false;
            }

            if (externalEventRaise != null)
            {
                foreach (var subscriber in externalEventRaise.GetInvocationList())
                {
                    try
                    {
                        subscriber.Method.Invoke(subscriber.Target, new object[] { this, eventType, param });
                    }
                    catch (ThreadAbortException) { break; }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(new ExternalEventProcessingException(_conString, ex));
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The timer resets itself by default, so it is stopped here to act only once. The pin is
        /// opened only if the camera is still connected.
        /// </summary>
        private void outPinsOpenTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                Interlocked.Increment(ref OutPinsOpenTimerElapsedCount);

                outPinsOpenTimer.Stop();
                if (status == ConStatus.Open2Connect)
                {
                    SetOutputPinState(false, 0);
                }
            }
            finally
            {
                Interlocked.Decrement(ref OutPinsOpenTimerElapsedCount);
            }
        }

        /// <summary>
        /// The base returns a default parameter object.
        /// </summary>
        public virtual AudioVideoStreamParameters GetCapitureAudioSettings()
        {
            return new AudioVideoStreamParameters();
        }

        /// <summary>
        /// Sequential delivery with this camera as the sender. A thread abort stops the remaining
        /// subscribers.
        /// </summary>
        protected void OnCapitureAudioFrameRecived(object sender, object frameData)
        {
            var subscribers = captureAudioFrameRecived;
            if (subscribers != null)
            {
                foreach (var subscriber in subscribers.GetInvocationList())
                {
                    try
                    {
                        subscriber.Method.Invoke(subscriber.Target, new object[] { this, frameData });
                    }
                    catch (ThreadAbortException) { break; }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(new CapituredAudioFrameProcessingException(_conString, ex));
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new set of factory connection defaults on every call: a fixed address, port 80
        /// and a fixed login and password. Being virtual, it lets each device type supply its own.
        /// </summary>
        public virtual IAMDefaultConnectOptions GetDefaultConnectOptions()
        {
            //Default connection settings of a camera
            ConString defaultConString = new ConString();
            defaultConString.ip = "192.168.0.99";
            defaultConString.port = 80;
            defaultConString.login = "admin";
            defaultConString.password = "admin";

            IAMDefaultConnectOptions result = new DefaultConnectOptions();
            result.DefaultConString = defaultConString;

            return result;
        }

        /// <summary>
        /// Метод, возвращающий описание архива видео, без открытия потока
        /// </summary>
        /// <remarks>
        /// Базовая реализация возвращает пустой список потоков и таблицу-описатель с набором колонок
        /// </remarks>
        public virtual HHERR_CODE GetFrameStreams(TimeSpanBound interval, 
            out List<FrameStream> streams, out System.Data.DataTable descriptor, bool snapshot)
        {
            // streams comes back null rather than as a list, so callers must check it. The table
            // has the archive columns but no rows.
            streams = null;
            descriptor = new System.Data.DataTable();

            descriptor.Columns.Add("TIMETAG", typeof(DateTime));
            descriptor.Columns.Add("DESTINATION");
            descriptor.Columns.Add("FILENAME");
            descriptor.Columns.Add("FILESIZE", typeof(Int32));
            descriptor.Columns.Add("DEVICEIP");
            descriptor.Columns.Add("DEVICETYPE");
            descriptor.Columns.Add("MOTIONDETECTION", typeof(Int16));
            descriptor.Columns.Add("CLOSE_TIMETAG", typeof(DateTime));
            descriptor.Columns.Add("CHANNEL", typeof(Int16));
            
            return HHERR_CODE.HHERR_SUCCESS;
        }

        /// <summary>
        /// Starts a new thread on every call, with the application culture, and returns at once.
        /// Completion is not reported here, and AsyncTemplateLoader publishes any error.
        /// </summary>
        public void AsyncLoadTemplate(List<SettingsItemDescription> settings)
        {
            var thread = new Thread(AsyncTemplateLoader);
            thread.CurrentCulture = thread.CurrentUICulture = ApplicationEnviroment.AppCulture;
            thread.Start(settings);
        }

        public void AsyncTemplateLoader(object settings)
        {
            try
            {
                LoadTemplate((List<SettingsItemDescription>)settings);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        /// <summary>
        /// Value equality. Two nulls are equal and one null is not. Otherwise the device name, the
        /// group, the connection string, compared with its own == operator, and the MAC address
        /// must all match; the two references need not be the same object.
        /// </summary>
        public static bool operator ==(BaseCamera cam1, BaseCamera cam2)
        {
            if (Equals(cam1, null) || Equals(cam2, null))
            {
                return Equals(cam1,cam2);
            }

            return cam1.DeviceName == cam2.DeviceName
                         && cam1._deviceGroup == cam2._deviceGroup
                         && cam1.conString == cam2.conString
                         && ToolsClass.CompareMac(cam1._macAddress, cam2._macAddress);
        }
        public static bool operator !=(BaseCamera cam1, BaseCamera cam2)
        {
            // Defined as the negation of ==.
            if (cam1 == cam2)
                return false;
            else
                return true;
        }

        #region - операторы сравнения - (переопределение)
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        /// <summary>
        /// Delegates to the == operator, so Equals and == agree for cameras. Objects that are not
        /// cameras are never equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var cam = obj as BaseCamera;
            if (cam != null)
            {
                return cam == this;
            }

            return false;
        }
        #endregion - операторы сравнения - (переопределение)

        public bool EnableGetMacByARP { get; set; }

        #endregion

        /// <summary>
        /// Opens the camera's web page in the browser named in the call. HTTP MJPEG readers use the
        /// HTTP host and other types use the main host. With no connection string the browser
        /// starts with an empty address, and failures are published.
        /// </summary>
        public void OpenWithIE()
        {
            try
            {
                string url = string.Empty;

                if (conString != null)
                {
                    string host = (type == CamType.HttpMJpegReader)
                                      ? conString.HttpHost
                                      : conString.Host;
                    url = "http://{0}/".Set(host);
                }

                Process.Start("IExplore.exe", url);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        public bool DoorIsOpenning { get; set; }

        /// <summary>
        /// Applies washer settings from the dialog. An existing configuration is updated and saved
        /// when the washer is active, or deleted when it is inactive. Without an existing
        /// configuration, an active setting creates one and an inactive setting does nothing.
        /// </summary>
        protected void SaveWasherOptions(WasherOptionsGUI washerOptionsGUI)
        {
            if (this.WasherConfiguration != null)
            {
                if (washerOptionsGUI.WasherIsActive)
                {
                    WasherConfiguration.BrushDelay = washerOptionsGUI.BrushDelay;
                    WasherConfiguration.BrushDuration = washerOptionsGUI.BrushDuration;
                    WasherConfiguration.NumP = washerOptionsGUI.WasherNumP;
                    WasherConfiguration.WasherDelay = washerOptionsGUI.WasherDelay;
                    WasherConfiguration.WasherDuration = washerOptionsGUI.WasherDuration;
                    WasherConfiguration.WasherInterval = washerOptionsGUI.WasherInterval;
                    WasherConfiguration.WasherQuanto = washerOptionsGUI.WasherQuanto;
                    SaveWasherOptions();
                }
                else
                {
                    DellWasherOptions();
                }
            }
            else
            {
                if (washerOptionsGUI.WasherIsActive)
                {
                    CreateNewWasherOptions(washerOptionsGUI.WasherNumP, washerOptionsGUI.WasherDelay, washerOptionsGUI.WasherDuration,
                                           washerOptionsGUI.WasherQuanto, washerOptionsGUI.WasherInterval,
                                           washerOptionsGUI.BrushDelay, washerOptionsGUI.BrushDuration);
                }
            }
        }

        #endregion
    }
}
