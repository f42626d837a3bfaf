/*
 * A settings holder for network storage, extending StorageConfig with fields and get/set
 * properties grouped into server, event-record and scheduled-record settings. It has no methods
 * beyond the accessors, and the setters store any value unchanged, so range checks are left to
 * whoever fills or reads it. The only derived value is IsEventExist, which is computed from the
 * event number list. That list is created once with the object and is never replaced. Callers
 * change it in place through EventsNumber rather than assigning a new list.
 */
using System.Collections.Generic;

namespace Peldatro.NSeries
{
    /// <summary>
    /// Adds only state to the base StorageConfig; nothing here reads or writes base members.
    /// </summary>
    public class NetworkStorageConfig : global::Peldatro.Camera.StorageConfig
    {
        #region Event Fields
        /// <summary>
        /// Default naming prefixes pair up: server and schedule both default to "s", media and
        /// event both default to "m".
        /// </summary>
        private string _serverPrifix = "s";
        private string _mediaPrefix = "m";
        private string _eventPrefix = "m";
        private string _schedulePrifix = "s";

        //server
        private bool _isEventServerExist = true;
        /// <summary>
        /// Defaults to 0 until a caller sets it.
        /// </summary>
        private int _serverNumber = 0;

        //event
        private List<int> eventsNumber = new List<int>();

        //scheduled
        private bool _isScheduledExist = true;
        /// <summary>
        /// Record and alarm schedule numbers are kept separately and both default to 0.
        /// </summary>
        private int scheduleNumberRecord = 0;
        private int scheduleNumberAlarm = 0;
        #endregion

        #region Additional Event Fields

        /// <summary>
        /// Defaults to "networkstorage" and can be overwritten through RequestType.
        /// </summary>
        private string requestType = "networkstorage";

        #endregion

        #region Server Fields

        /// <summary>
        /// Server fields start as false and null until assigned.
        /// </summary>
        private bool on;
        private string fsType;
        private string workgroup;
        #endregion

        #region Event Record Fields

        private bool videoRecord;
        private bool alarmReact;
        private string alarmFile;
        private string alarmSuffix;
        private bool alarmMotion;
        private bool alarmAudio;
        private bool alarmSensor;
        private bool alarmBuffer;
        /// <summary>
        /// Stored as a byte, so only 0 to 255 fit; a caller holding an int must cast, and a cast
        /// like (byte)300 yields 44.
        /// </summary>
        private byte recordTime;
        private bool periodical;

        #endregion

        #region Scheduled Fields

        private bool recordEnabled;
        private string recordFile;
        private string recordSuffix;
        /// <summary>
        /// Byte range 0 to 255, while recordFullSize beside it is an unsigned 32-bit value and
        /// cannot hold a negative.
        /// </summary>
        private byte recordSize;
        private uint recordFullSize;
        private bool recordPeriodical;
        /// <summary>
        /// preAlarm, postAlarm and interval are signed ints with no check, so negative values are
        /// stored as given.
        /// </summary>
        private int preAlarm;
        private int postAlarm;
        private int interval;
        private string triggerCondition;

        #endregion

        #region Event Properties

        public string ServerPrifix
        {
            get
            {
                return _serverPrifix;
            }
            set
            {
                _serverPrifix = value;
            }
        }
        public string MediaPrefix
        {
            get
            {
                return _mediaPrefix;
            }
            set
            {
                _mediaPrefix = value;
            }
        }
        public string EventPrefix
        {
            get
            {
                return _eventPrefix;
            }
            set
            {
                _eventPrefix = value;
            }
        }
        public string SchedulePrifix
        {
            get
            {
                return _schedulePrifix;
            }
            set
            {
                _schedulePrifix = value;
            }
        }
        public int ServerNumber
        {
            get
            {
                return _serverNumber;
            }
            set
            {
                _serverNumber = value;
            }
        }

        /// <summary>
        /// Returns the stored flag only; unlike IsEventExist it is not computed from other state.
        /// </summary>
        public bool IsEventServerExist
        {
            get
            {
                return _isEventServerExist;
            }
            set
            {
                _isEventServerExist = value;
            }
        }

        /// <summary>
        /// Read-only and recomputed on every read. For example, with an empty list it is false, and
        /// after EventsNumber.Add(3) it becomes true.
        /// </summary>
        public bool IsEventExist
        {
            get
            {
                return eventsNumber.Count > 0;
            }
        }

        /// <summary>
        /// Returns the live list instance, not a copy, so Add, Remove or Clear through it change
        /// IsEventExist immediately.
        /// </summary>
        public List<int> EventsNumber
        {
            get
            {
                return eventsNumber;
            }
        }

        /// <summary>
        /// Settable flag, not derived from ScheduleNumberRecord or ScheduleNumberAlarm.
        /// </summary>
        public bool IsScheduledExist
        {
            get
            {
                return _isScheduledExist;
            }
            set
            {
                _isScheduledExist = value;
            }
        }

        public int ScheduleNumberRecord
        {
            get
            {
                return scheduleNumberRecord;
            }
            set
            {
                scheduleNumberRecord = value;
            }
        }

        public int ScheduleNumberAlarm
        {
            get
            {
                return scheduleNumberAlarm;
            }
            set
            {
                scheduleNumberAlarm = value;
            }
        }
        #endregion

        #region Properties Requests

        /// <summary>
        /// Holds the request type string, defaulting to "networkstorage".
        /// </summary>
        public string RequestType
        {
            get
            {
                return requestType;
            }
            set
            {
                requestType = value;
            }
        }
        #endregion

        #region Server Properties

        public bool On
        {
            get
            {
                return on;
            }
            set
            {
                on = value;
            }
        }

        public string FsType
        {
            get
            {
                return fsType;
            }
            set
            {
                fsType = value;
            }
        }       

        public string Workgroup
        {
            get
            {
                return workgroup;
            }
            set
            {
                workgroup = value;
            }
        }

        #endregion
        #region Event Properties

        public bool VideoRecord
        {
            get
            {
                return videoRecord;
            }
            set
            {
                videoRecord = value;
            }
        }

        public bool AlarmReact
        {
            get
            {
                return alarmReact;
            }
            set
            {
                alarmReact = value;
            }
        }

        public string AlarmFile
        {
            get
            {
                return alarmFile;
            }
            set
            {
                alarmFile = value;
            }
        }

        public string AlarmSuffix
        {
            get
            {
                return alarmSuffix;
            }
            set
            {
                alarmSuffix = value;
            }
        }

        public bool AlarmMotion
        {
            get
            {
                return alarmMotion;
            }
            set
            {
                alarmMotion = value;
            }
        }

        public bool AlarmAudio
        {
            get
            {
                return alarmAudio;
            }
            set
            {
                alarmAudio = value;
            }
        }

        public bool AlarmSensor
        {
            get
            {
                return alarmSensor;
            }
            set
            {
                alarmSensor = value;
            }
        }

        public bool AlarmBuffer
        {
            get
            {
                return alarmBuffer;
            }
            set
            {
                alarmBuffer = value;
            }
        }

        /// <summary>
        /// Byte-typed like its field, so values above 255 cannot be assigned without an explicit
        /// cast.
        /// </summary>
        public byte RecordTime
        {
            get
            {
                return recordTime;
            }
            set
            {
                recordTime = value;
            }
        }

        public bool Periodical
        {
            get
            {
                return periodical;
            }
            set
            {
                periodical = value;
            }
        }

        #endregion

        #region Schedule Properties

        public bool RecordEnabled
        {
            get
            {
                return recordEnabled;
            }
            set
            {
                recordEnabled = value;
            }
        }

        public string RecordFile
        {
            get
            {
                return recordFile;
            }
            set
            {
                recordFile = value;
            }
        }

        public string RecordSuffix
        {
            get
            {
                return recordSuffix;
            }
            set
            {
                recordSuffix = value;
            }
        }

        /// <summary>
        /// Byte-typed; RecordFullSize next to it uses uint, so the two sizes have different ranges.
        /// </summary>
        public byte RecordSize
        {
            get
            {
                return recordSize;
            }
            set
            {
                recordSize = value;
            }
        }

        public uint RecordFullSize
        {
            get
            {
                return recordFullSize;
            }
            set
            {
                recordFullSize = value;
            }
        }        

        public bool RecordPeriodical
        {
            get
            {
                return recordPeriodical;
            }
            set
            {
                recordPeriodical = value;
            }
        }

        /// <summary>
        /// No validation: any int, including negatives, is stored as given, and the same holds for
        /// PostAlarm and Interval.
        /// </summary>
        public int PreAlarm
        {
            get
            {
                return preAlarm;
            }
            set
            {
                preAlarm = value;
            }
        }

        public int PostAlarm
        {
            get
            {
                return postAlarm;
            }
            set
            {
                postAlarm = value;
            }
        }

        public int Interval
        {
            get
            {
                return interval;
            }
            set
            {
                interval = value;
            }
        }

        public string TriggerCondition
        {
            get
            {
                return triggerCondition;
            }
            set
            {
                triggerCondition = value;
            }
        }

        #endregion
    }
}
