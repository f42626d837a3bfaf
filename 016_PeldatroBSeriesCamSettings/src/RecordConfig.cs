using System;
using System.Collections;
using VideoSource;


namespace Peldatro.BSeries.CamSettings
{
    /// <summary>
    /// Класс, инкапсулирующий конфигурацию записи
    /// </summary>
    public class RecordConfig
    {
        #region Fields
        /// <summary>
        /// Поле, в котором хранится время записи 
        /// </summary>
        private UInt32 packageTime;
        /// <summary>
        /// Поле, в котором хранится размер архива
        /// </summary>
        private UInt32 packageSize;
        /// <summary>
        /// Поле, в котором хранится расписание записи
        /// </summary>
        private Hashtable weeklySchedule;
        #endregion

        #region Properties
        /// <summary>
        /// Свойство, определяющее время записи 
        /// </summary>
        public UInt32 PackageTime
        {
            get { return this.packageTime; }
            set { this.packageTime = value; }
        }
        /// <summary>
        /// Свойство, определяющее размер архива  
        /// </summary>
        public UInt32 PackageSize
        {
            get { return this.packageSize; }
            set { this.packageSize = value; }
        }
        /// <summary>
        /// Свойство, определяющее расписание записи 
        /// </summary>
        public Hashtable WeeklySchedule
        {
            get { return this.weeklySchedule; }
            set { this.weeklySchedule = value; }
        }

        #endregion Properties
        #region Constructors
        /// <summary>
        /// Конструктор копирования
        /// </summary>
        /// <param name="clone">Клонируемый параметр</param>
        protected RecordConfig(RecordConfig clone)
        {
            // Same copying rules as the sensor configuration: the schedule must use keys 0 to
            // Count-1, each element is cloned, and a null schedule stays null.
            this.packageTime = clone.packageTime;
            this.packageSize = clone.packageSize;
            if (clone.weeklySchedule != null)
            {
                this.weeklySchedule = new Hashtable();
                // If a key is missing, the indexer returns null and the Clone call throws.
                for (int i = 0; i < clone.weeklySchedule.Count; i++)
                {
                    ScheduleElement scheduleElement = ((ScheduleElement)clone.weeklySchedule[i]);
                    this.weeklySchedule.Add(i, (ScheduleElement)scheduleElement.Clone());
                }
            }
        }

        /// <summary>
        /// Starts with an empty schedule, so a new instance never holds null until it is replaced
        /// through the property.
        /// </summary>
        public RecordConfig()
        {
            this.weeklySchedule = new Hashtable();
        }

        #endregion Constructors

        #region ICloneable Members
        //Клонирование объекта
        public virtual object Clone()
        {
            // Clone is declared here, but the class does not implement ICloneable, so only callers
            // that know the type can use it.
            return new RecordConfig(this);
        }
        #endregion ICloneable Members
    }
}
