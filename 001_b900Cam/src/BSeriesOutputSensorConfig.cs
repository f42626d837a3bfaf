/*
 * Describes the output side of a sensor: which controller type is fitted, one OutputContact per
 * controller output, and whether a buzzer sounds. The contact array is sized from the controller
 * type through GetNumberOfOutputContacts and is rebuilt whenever TypeController changes to another
 * value, so the two stay in step. Clone deep-copies the contacts through the protected copy
 * constructor.
 */
namespace b900Cam
{
    using System;
    using VideoSource;

    [Serializable]
    public class BSeriesOutputSensorConfig : System.ICloneable
    {
        private TypeController typeController;
        private OutputContact[] outputContacts;
        /// <summary>
        /// Воспроизводить звуковой сигнал во время срабатывания датчика
        /// (Зуммер)
        /// </summary>
        private bool playSound;

        public TypeController TypeController
        {
            get { return this.typeController; }
            set
            {
                // Rejects numbers that are not named members of TypeController with an
                // ArgumentException before anything changes; setting the current value again
                // leaves the contacts untouched.
                if (Enum.IsDefined(typeof(TypeController), value) == false)
                    throw new ArgumentException("TypeController");

                if (this.typeController != value)
                {
                    this.typeController = value;
                    // При измении типа контроллера список элементов OutputContacts необходимо пересобрать
                    this.RefreshOutputContacts();
                }
            }
        }

        /// <summary>
        /// Продолжительность срабатывания контактов каждого выхода
        /// (Output duration)
        /// </summary>
        public OutputContact[] OutputContacts { get { return this.outputContacts; } }

        public bool PlaySound
        {
            get { return this.playSound; }
            set { this.playSound = value; }
        }

        protected BSeriesOutputSensorConfig(BSeriesOutputSensorConfig value)
        {
            this.typeController = value.typeController;
            // Each contact is cloned so the copy's durations can change independently; null slots
            // stay null.
            this.outputContacts = new OutputContact[value.outputContacts.Length];
            for (int i = 0; i < value.outputContacts.Length; i++)
            {
                if (value.outputContacts[i] != null)
                    this.outputContacts[i] = (OutputContact)value.outputContacts[i].Clone();
            }
            this.playSound = value.playSound;
        }

        //---------------------  Constructor  -----------------------
        public BSeriesOutputSensorConfig(TypeController typeController = TypeController.None)
        {
            this.typeController = typeController;
            this.RefreshOutputContacts();
        }

        #region Methods
        // Обновление списка контактов по числу выходов контроллера
        private void RefreshOutputContacts()
        {
            int numberOfContacts = typeController.GetNumberOfOutputContacts();
            // Array.Resize creates the array on first use and keeps existing contacts at their
            // indices, so going from OneChannel to ThreeChannel keeps contact 0 and adds contacts
            // 1 and 2, while going back truncates to contact 0; None and other unlisted types give
            // an empty array.
            Array.Resize(ref this.outputContacts, numberOfContacts);
            for (int numberContact = 0; numberContact < this.outputContacts.Length; numberContact++)
            {
                if (this.outputContacts[numberContact] == null)
                {
                    // New contacts get their index as NumberContact and the OutputContact
                    // defaults: enabled, with a duration of 1000.
                    this.outputContacts[numberContact] = new OutputContact()
                    {
                        NumberContact = numberContact
                    };
                }
            }
        }

        #region ICloneable Members
        public object Clone() { return new BSeriesOutputSensorConfig(this); }
        #endregion
        #endregion
    }
}
