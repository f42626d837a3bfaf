using System;
using System.Collections;
using VideoSource;


namespace Peldatro.BSeries.CamSettings
{
    /// <summary>
    /// Sensor settings with a weekly schedule and alarm linkage; Clone goes through the copy
    /// constructor, so schedule entries and the linkage are copied, not shared.
    /// </summary>
    public class BSeriesSensorConfig : ICloneable
    {
        #region Fields
        /// <summary>
        /// Поле, в котором хранится флаг включённости датчика
        /// </summary>
        private bool isSensorOn;
        /// <summary>
        /// Поле, в котором хранится тип датчика
        /// </summary>
        private SensorType sensorType;
        /// <summary>
        /// Поле, в котором хранится недельный график
        /// </summary>
        private Hashtable weeklySchedule;
        /// <summary>
        /// Поле, в котором хранится доп. время
        /// </summary>
        private int programSensorDelay;
        /// <summary>
        /// Поле, в котором хранятся настройки срабатывания
        /// </summary>
        private AlarmLinkage alarmLinkage;
        #endregion Fields

        #region Properties
        // <summary> 
        // Свойство, определяющее включен ли датчик
        /// </summary>
        public Boolean IsSensorOn
        {
            get
            {
                return this.isSensorOn;
            }
            set
            {
                this.isSensorOn = value;
            }
        }
        /// <summary>
        /// Свойство, определяющее какой тип датчика
        /// </summary>
        public SensorType SensorType
        {
            get
            {
                return this.sensorType;
            }
            set
            {
                this.sensorType = value;
            }
        }
        /// <summary>
        /// Свойство, определяющее недельный график
        /// </summary>
        public Hashtable WeeklySchedule
        {
            get
            {
                return this.weeklySchedule;
            }
            set
            {
                this.weeklySchedule = value;
            }
        }
        /// <summary>
        /// Свойство, определяющее доп. время
        /// </summary>
        public Int32 ProgramSensorDelay
        {
            get
            {
                return this.programSensorDelay;
            }
            set
            {
                this.programSensorDelay = value;
            }
        }
        /// <summary> 
        ///  Свойство, определяющее настройки срабатывания
        /// </summary>
        public AlarmLinkage AlarmLinkage
        {
            get
            {
                return this.alarmLinkage;
            }
            set
            {
                this.alarmLinkage = value;
            }
        }
        #endregion Properties
        #region Constructors
        /// <summary>
        /// Конструктор копирования
        /// </summary>
        /// <param name="clone">Клонируемый параметр</param>
        protected BSeriesSensorConfig(BSeriesSensorConfig clone)
        {
            // Value-type fields are copied as they are; only the schedule and the linkage need new
            // instances.
            this.isSensorOn = clone.isSensorOn;
            this.sensorType = clone.sensorType;
            this.programSensorDelay = clone.programSensorDelay;
            // A null schedule stays null in the copy, as it does when the two-argument constructor
            // made the source.
            if (clone.weeklySchedule != null)
            {
                this.weeklySchedule = new Hashtable();
                // Entries are read by integer keys 0 to Count-1, so keys must be those same
                // integers. With any other key the indexer returns null and the cast Clone call
                // throws.
                for (int i = 0; i < clone.weeklySchedule.Count; i++)
                {
                    ScheduleElement scheduleElement = ((ScheduleElement)clone.weeklySchedule[i]);
                    // Each element is cloned, so editing the copy's schedule leaves the source
                    // unchanged.
                    this.weeklySchedule.Add(i, (ScheduleElement)scheduleElement.Clone());
                }
            }
            // A null linkage also stays null in the copy.
            if (clone.alarmLinkage != null)
            {
                this.alarmLinkage = (AlarmLinkage)clone.alarmLinkage.Clone();
            }
        }

        public BSeriesSensorConfig()
        {
            this.weeklySchedule = new Hashtable();
            this.alarmLinkage = new AlarmLinkage();
        }

        /// <summary>
        /// This constructor leaves the schedule and the linkage null, unlike the parameterless one.
        /// Code that reads them must allow for null.
        /// </summary>
        public BSeriesSensorConfig(bool isSensorOn, SensorType sensorType)
        {
            this.isSensorOn = isSensorOn;
            this.sensorType = sensorType;
        }

        #endregion Constructors

        #region ICloneable Members
        //Клонирование объекта
        public virtual object Clone()
        {
            return new BSeriesSensorConfig(this);
        }
        #endregion ICloneable Members
    }
}
