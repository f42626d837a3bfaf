/*
 * Defines the application's log events, one class per occurrence: alarm detection and sensor
 * switching, recording and file writing, folder cleanup, disk space, and self-check. Each class
 * only fixes its text and category by passing a LogEventMessages entry, an EventType and an empty
 * third argument to the Peldatro.ApplicationLog.Event constructor. Camera-related events also
 * store the IAMCamera in Param, while the folder cleanup, general record and self-check events
 * take no camera. Some messages are built with String.Format from constructor arguments, so their
 * text is fixed at the moment the event object is created.
 */
using System;
using Peldatro.ApplicationLog;
using Peldatro.Camera;
using SelteVan;

namespace SelteVan
{
    #region Alarms

    /// <summary>
    /// Alarm events come in enable and disable pairs, by schedule or permanent, and every class in
    /// this region uses EventType.Information, so they are told apart only by their message text.
    /// </summary>
    public class AlarmDetectionEnableBySchedule : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public AlarmDetectionEnableBySchedule(IAMCamera camera) : base(LogEventMessages.AlarmDetectionEnableBySchedule_Message, EventType.Information, "")
        {
            // Param is assigned after the base constructor has set the message and type, and no
            // null check is made on camera here.
            this.Param = camera;
        }
        #endregion
    }

    public class AlarmDetectionDisableBySchedule : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public AlarmDetectionDisableBySchedule(IAMCamera camera) : base(LogEventMessages.AlarmDetectionDisableBySchedule_Message, EventType.Information, "")
        {
            this.Param = camera;
        }
        #endregion
    }

    public class AlarmDetectionEnablePermanent : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public AlarmDetectionEnablePermanent(IAMCamera camera) : base(LogEventMessages.AlarmDetectionEnablePermanent_Message, EventType.Information, "")
        {
            this.Param = camera;
        }
        #endregion
    }

    public class AlarmDetectionDisablePermanent : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public AlarmDetectionDisablePermanent(IAMCamera camera) : base(LogEventMessages.AlarmDetectionDisablePermanent_Message, EventType.Information, "")
        {
            this.Param = camera;
        }
        #endregion
    }

    public class AlarmSensorEnableBySchedule : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public AlarmSensorEnableBySchedule(IAMCamera camera) : base(LogEventMessages.AlarmSensorEnableBySchedule_Message, EventType.Information, "")
        {
            this.Param = camera;
        }
        #endregion
    }

    public class AlarmSensorDisableBySchedule : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public AlarmSensorDisableBySchedule(IAMCamera camera) : base(LogEventMessages.AlarmSensorDisableBySchedule_Message, EventType.Information, "")
        {
            this.Param = camera;
        }
        #endregion
    }

    public class AlarmSensorEnablePermanent : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public AlarmSensorEnablePermanent(IAMCamera camera) : base(LogEventMessages.AlarmSensorEnablePermanent_Message, EventType.Information, "")
        {
            this.Param = camera;
        }
        #endregion
    }

    public class AlarmSensorDisablePermanent : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public AlarmSensorDisablePermanent(IAMCamera camera) : base(LogEventMessages.AlarmSensorDisablePermanent_Message, EventType.Information, "")
        {
            this.Param = camera;
        }
        #endregion
    }



    /// <summary>
    /// The audio detection pair exists only in a permanent form; no by-schedule audio event is
    /// defined in this region.
    /// </summary>
    public class AlarmAudioDetectionEnablePermanent : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public AlarmAudioDetectionEnablePermanent(IAMCamera camera) : base(LogEventMessages.AlarmAudioDetectionEnablePermanent_Message, EventType.Information, "")
        {
            this.Param = camera;
        }
        #endregion
    }
    public class AlarmAudioDetectionDisablePermanent : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public AlarmAudioDetectionDisablePermanent(IAMCamera camera) : base(LogEventMessages.AlarmAudioDetectionDisablePermanent_Message, EventType.Information, "")
        {
            this.Param = camera;
        }
        #endregion
    }
    #endregion

    #region Write

    public class FileWriteBeginLogEvent : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        /// <summary>
        /// fileName is format argument 0 and the trigger text argument 1: motionDetect true picks
        /// LogEventMessages.MOTION_DETECT and false picks SCHEDULER_DETECT, so a file begun by
        /// motion and one begun by schedule differ only in that substituted word. String.Format
        /// throws FormatException if the message refers to an argument index above 1.
        /// </summary>
        public FileWriteBeginLogEvent(IAMCamera camera, string fileName, bool motionDetect) : base(String.Format(LogEventMessages.FileWriteBeginLogEvent_Message,
            fileName, motionDetect ? LogEventMessages.MOTION_DETECT : LogEventMessages.SCHEDULER_DETECT), EventType.Information, "")
        {
            this.Param = camera;
        }
        #endregion
    }

    public class FileWriteEndLogEvent : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        /// <summary>
        /// Only fileName is formatted in; the end event carries no trigger text, just the camera
        /// and fileName that also appear in the matching begin event.
        /// </summary>
        public FileWriteEndLogEvent(IAMCamera camera, string fileName) : base(String.Format(LogEventMessages.FileWriteEndLogEvent_Message, fileName), EventType.Information, "")
        {
            this.Param = camera;
        }
        #endregion
    }

    public class FolderCleanupStartLogEvent : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        /// <summary>
        /// Cleanup start and stop events name the directory but take no camera, so Param is not set
        /// by these constructors.
        /// </summary>
        public FolderCleanupStartLogEvent(string directoryName) : base(String.Format(LogEventMessages.FolderCleanupStartLogEvent_Message, directoryName), EventType.Information, "")
        {
        }
        #endregion
    }

    public class FolderCleanupStopLogEvent : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public FolderCleanupStopLogEvent(string directoryName) : base(String.Format(LogEventMessages.FolderCleanupStopLogEvent_Message, directoryName), EventType.Information, "")
        {
        }
        #endregion
    }

    public class HDDSpaceLimitExceededLogEvent : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        /// <summary>
        /// The camera goes into Param while only the directory name appears in the message, and the
        /// category stays Information although it reports a limit being exceeded.
        /// </summary>
        public HDDSpaceLimitExceededLogEvent(IAMCamera camera, string directoryName) : base(String.Format(LogEventMessages.HDDSpaceLimitExceededLogEvent_Message, directoryName), EventType.Information, "")
        {
            this.Param = camera;
        }
        #endregion
    }

    public class PermanentRecordStarted : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public PermanentRecordStarted(IAMCamera camera) : base(LogEventMessages.PermanentRecordStarted_Message, EventType.Information, "")
        {
            this.Param = camera;
        }
        #endregion
    }

    public class PermanentRecordSropped : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public PermanentRecordSropped(IAMCamera camera) : base(LogEventMessages.PermanentRecordSropped_Message, EventType.Information, "")
        {
            this.Param = camera;
        }
        #endregion
    }

    /// <summary>
    /// Schedule-driven start and stop use Information, unlike the trigger-driven events below,
    /// which carry a category named after their trigger.
    /// </summary>
    public class RecordStartedBySchedule : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public RecordStartedBySchedule(IAMCamera camera) : base(LogEventMessages.RecordStartedBySchedule_Message, EventType.Information, "")
        {
            this.Param = camera;
        }
        #endregion
    }

    public class RecordStoppedBySchedule : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public RecordStoppedBySchedule(IAMCamera camera) : base(LogEventMessages.RecordStoppedBySchedule_Message, EventType.Information, "")
        {
            this.Param = camera;
        }
        #endregion
    }

    public class RecordStartedByDuplexAudioOn : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        /// <summary>
        /// Start and stop events for one trigger share the same EventType (DuplexAudioOn here, then
        /// Motion, Sensor, IntercomButton and AudioDetector below), so the category alone does not
        /// say whether recording began or ended; only the message does.
        /// </summary>
        public RecordStartedByDuplexAudioOn(IAMCamera camera)
            : base(LogEventMessages.RecordStartedByDuplexAudioOn_Message, EventType.DuplexAudioOn, "")
        {
            this.Param = camera;
        }
        #endregion
    }

    public class RecordStartedByMotion : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public RecordStartedByMotion(IAMCamera camera)
            : base(LogEventMessages.RecordStartedByMotion_Message, EventType.Motion, "")
        {
            // The camera is kept in Param so the motion event can be tied to the device that saw
            // the motion, matching RecordStoppedByMotion below.
            this.Param = camera;
        }
        #endregion
    }

    public class RecordStartedBySensor : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public RecordStartedBySensor(IAMCamera camera)
            : base(LogEventMessages.RecordStartedBySensor_Message, EventType.Sensor, "")
        {
            this.Param = camera;
        }
        #endregion
    }

    public class RecordStartedByIntercomButton : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public RecordStartedByIntercomButton(IAMCamera camera)
            : base(LogEventMessages.RecordStartedByIntercomButton_Message, EventType.IntercomButton, "")
        {
            this.Param = camera;
        }
        #endregion
    }

    public class RecordStartedByAudioDetector : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        /// <summary>
        /// The class name ends in Detector while the message key used is
        /// RecordStartedByAudioDetection_Message; the stop class below uses the matching stop key.
        /// </summary>
        public RecordStartedByAudioDetector(IAMCamera camera)
            : base(LogEventMessages.RecordStartedByAudioDetection_Message, EventType.AudioDetector, "")
        {
            this.Param = camera;
        }
        #endregion
    }


    public class RecordStoppedByAudioDetector : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public RecordStoppedByAudioDetector(IAMCamera camera)
            : base(LogEventMessages.RecordStoppedByAudioDetection_Message, EventType.AudioDetector, "")
        {
            this.Param = camera;
        }
        #endregion
    }

    public class RecordStoppedByDuplexAudioOn : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public RecordStoppedByDuplexAudioOn(IAMCamera camera)
            : base(LogEventMessages.RecordStoppedByDuplexAudioOn_Message, EventType.DuplexAudioOn, "")
        {
            this.Param = camera;
        }
        #endregion
    }


    public class RecordStoppedByMotion : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public RecordStoppedByMotion(IAMCamera camera)
            : base(LogEventMessages.RecordStoppedByMotion_Message, EventType.Motion, "")
        {
            this.Param = camera;
        }
        #endregion
    }

    public class RecordStoppedBySensor : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public RecordStoppedBySensor(IAMCamera camera)
            : base(LogEventMessages.RecordStoppedBySensor_Message, EventType.Sensor, "")
        {
            this.Param = camera;
        }
        #endregion
    }

    public class RecordStoppedByIntercomButton : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public RecordStoppedByIntercomButton(IAMCamera camera)
            : base(LogEventMessages.RecordStoppedByIntercomButton_Message, EventType.IntercomButton, "")
        {
            this.Param = camera;
        }
        #endregion
    }

    /// <summary>
    /// RecordStarted, RecordStopped and RecordRestored take no arguments and set no Param, so they
    /// carry no per-camera reference.
    /// </summary>
    public class RecordStarted : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public RecordStarted() : base(LogEventMessages.RecordStarted_Message, EventType.Information, "")
        {
        }
        #endregion
    }

    public class RecordStopped : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public RecordStopped() : base(LogEventMessages.RecordStopped_Message, EventType.Information, "")
        {
        }
        #endregion
    }

    public class RecordRestored : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public RecordRestored() : base(LogEventMessages.RecordRestored_Message, EventType.Information, "")
        {
        }
        #endregion
    }

    /// <summary>
    /// All self-check events share EventType.SelfCheck: begin, interruption, end, and the two
    /// events for a lost frame and an incorrect camera status.
    /// </summary>
    public class SelfCheckBeginEvent : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public SelfCheckBeginEvent() : base(LogEventMessages.SelfCheckBeginEvent_Message, EventType.SelfCheck, "")
        {
        }
        #endregion
    }

    public class SelfCheckInterruptedEvent : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        public SelfCheckInterruptedEvent() : base(LogEventMessages.SelfCheckInterruptedEvent_Message, EventType.SelfCheck, "")
        {
        }
        #endregion
    }

    public class SelfCheckEndEvent : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        /// <summary>
        /// The outcome is chosen before formatting: isErrorFound true substitutes
        /// SELF_CHECK_ERROR_FOUND as argument 0, false substitutes SELF_CHECK_ERROR_NOT_FOUND, so
        /// one message template serves both results.
        /// </summary>
        public SelfCheckEndEvent(bool isErrorFound) : base(String.Format(LogEventMessages.SelfCheckEndEvent_Message,
            isErrorFound ? LogEventMessages.SELF_CHECK_ERROR_FOUND : LogEventMessages.SELF_CHECK_ERROR_NOT_FOUND), EventType.SelfCheck, "")
        {
        }
        #endregion
    }

    public class SelfCheckFrameLost : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        /// <summary>
        /// LogEventMessages.SelfCheckFrameLost is passed directly to the base constructor, without
        /// String.Format.
        /// </summary>
        public SelfCheckFrameLost() : base(LogEventMessages.SelfCheckFrameLost, EventType.SelfCheck, "")
        {
        }
        #endregion
    }

    public class SelfCheckCameraStatusIncorrect : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        /// <summary>
        /// cameraState is inserted as format argument 0; a null cameraState formats as an empty
        /// string rather than throwing.
        /// </summary>
        public SelfCheckCameraStatusIncorrect(string cameraState) : base(String.Format(LogEventMessages.SelfCheckCameraStatusIncorrect, cameraState), EventType.SelfCheck, "")
        {
        }
        #endregion
    }

    public class WriteRestoredLogEvent : Peldatro.ApplicationLog.Event
    {
        #region Constructors
        /// <summary>
        /// Takes the same arguments as HDDSpaceLimitExceededLogEvent, with the directory in the
        /// text, the camera in Param and the same Information category.
        /// </summary>
        public WriteRestoredLogEvent(IAMCamera camera, string directoryName) : base(String.Format(LogEventMessages.WriteRestoredLogEvent_Message, directoryName), EventType.Information, "")
        {
            this.Param = camera;
        }
        #endregion
    }
    #endregion
}
