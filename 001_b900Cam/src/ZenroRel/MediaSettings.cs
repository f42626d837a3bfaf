/*
 * Holds camera recording settings: RecordConfig for scheduled recording and RecordOnlineConfig for
 * continuous recording, each with a Clone method. RecordConfig copies its scalar values and
 * rebuilds WeeklySchedule by cloning every schedule element, so the copy's schedule can be edited
 * without touching the original. RecordOnlineConfig produces a member-wise copy of its two
 * properties.
 */
using Peldatro.DeviceStreamReceptionInterface;

namespace b900Cam.ZenroRel
{
    #region class RecordConfig
    /// <summary>
    /// Параметры ведения записи за период, у камеры соотвествует параметру "Record"
    /// </summary>
    public class RecordConfig
    {
        public StreamType? StreamType
        {
            get;
            set;
        }

        public RecordLimitType RecordLimitType
        {
            get;
            set;

        }

        public uint? PackageTime
        {
            get;
            set;
        }

        public uint? PackageSize
        {
            get;
            set;
        }

        public System.Collections.Hashtable WeeklySchedule
        {
            get;
            set;
        }

        /// <summary>
        /// Deep-copies WeeklySchedule by reading keys 0 through Count-1, so the source table must
        /// be keyed by consecutive integers from 0 with a ScheduleElement under each key. The copy
        /// uses the same keys. A null schedule stays null.
        /// </summary>
        protected RecordConfig(RecordConfig clone)
        {
            StreamType = clone.StreamType;
            RecordLimitType = clone.RecordLimitType;
            PackageTime = clone.PackageTime;
            PackageSize = clone.PackageSize;

            if (clone.WeeklySchedule != null)
            {
                WeeklySchedule = new System.Collections.Hashtable();
                for (int i = 0; i < clone.WeeklySchedule.Count; i++)
                {
                    var element = (VideoSource.ScheduleElement)clone.WeeklySchedule[i];
                    WeeklySchedule.Add(i, (VideoSource.ScheduleElement)element.Clone());
                }
            }
        }

        /// <summary>
        /// A new config starts with an empty schedule and every nullable setting unset.
        /// </summary>
        public RecordConfig()
        {
            WeeklySchedule = new System.Collections.Hashtable();
        }

        /// <summary>
        /// Virtual so that a subclass can override it and build its own copy through the protected
        /// copy constructor.
        /// </summary>
        public virtual object Clone()
        {
            return new RecordConfig(this);
        }
    }
    #endregion

    #region class RecordOnlineConfig 
    /// <summary>
    /// Параметры ведения непрерывной записи, у камеры соотвествует параметру "RecordOnline"
    /// </summary>
    public class RecordOnlineConfig : System.ICloneable
    {
        public RecordOnlineState State
        {
            get;
            set;
        }

        public ushort? Timeout
        {
            get;
            set;
        }

        public RecordOnlineConfig()
        {
        }

        #region ICloneable Members
        /// <summary>
        /// MemberwiseClone copies State and Timeout directly into a new object of the same runtime
        /// type.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
        #endregion
    }
    #endregion
}
