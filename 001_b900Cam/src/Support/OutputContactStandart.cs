using System;

namespace b900Cam.Support
{
    /// <summary>
    /// Класс, который описывает возможности отдельного контакта управления.
    /// </summary>
    public sealed class OutputContactStandart
    {
        #region Свойства

        /// <summary>
        /// Номер контакта.
        /// </summary>
        public int NumberContact { get; private set; }

        /// <summary>
        /// Состояние контакта со значением по умолчанию.
        /// </summary>
        public bool EnabledDefault { get; private set; }

        /// <summary>
        /// Продолжительность замыкания остального нормального состояния 
        /// контакта со значением по умолчанию(в мс.).
        /// </summary>
        public int DurationDefault { get; private set; }

        /// <summary>
        /// Минимальное значение продолжительности остального нормального
        /// состояния контакта (в секундах).
        /// </summary>        
        public int DurationMin { get; private set; }

        /// <summary>
        /// Максимальное значение продолжительности остального нормального
        /// состояния контакта (в секундах).
        /// </summary>
        public int DurationMax { get; private set; }

        /// <summary>
        /// Поддержка состояния контакта.
        /// </summary>
        public bool EnabledSupported { get; private set; }

        /// <summary>
        /// Поддержка продолжительности остального нормального состояния 
        /// контакта.
        /// </summary>
        public bool DurationSupported { get; private set; }
        #endregion

        #region Утановка значений
        /// <summary>
        /// Установить значения по умолчанию для контакта.
        /// </summary>
        /// <param name="enabled">Состояние контакта.</param>
        /// <param name="duration">Продолжительность остального 
        /// нормального состояния контакта (в секундах).</param>
        internal void SetDefaultValue(bool enabled, int duration)
        {
            this.EnabledDefault = enabled;
            this.DurationDefault = duration;
        }

        /// <summary>
        /// Установить доступные значения для контакта.
        /// </summary>     
        /// <param name="durationMin">Минимальное значение продолжительность остального
        /// нормального состояния контакта (в секундах).</param>
        /// <param name="durationMax">Максимальное значение продолжительность остального
        /// нормального состояния контакта (в секундах).</param>
        internal void SetAvailableValue(int durationMin, int durationMax)
        {           
            this.DurationMin = durationMin;
            this.DurationMax = durationMax;
        }

        /// <summary>
        /// Установить поддержку параметров контакта.
        /// </summary>     
        /// <param name="enabled">Состояние контакта.</param>
        /// <param name="duration">Продолжительность остального 
        /// нормального состояния.</param>
        internal void SetSupportedValue(bool enabled, bool duration)
        {
            this.EnabledSupported = enabled;
            this.DurationSupported = duration;
        }

        #endregion

        #region Распределение стандартных значений

        /// <summary>
        /// Стандартный набор настроек состояний для каждого контакта.
        /// </summary>
        /// <param name="typeController">Тип контроллера.</param>        
        public static OutputContactStandart[] Distribute(TypeController typeController)
        {
            // Array.Resize on a null array creates a new array of the given length. With count 0
            // the result is empty.
            OutputContactStandart[] outputContactStandart = null;
            int count = typeController.GetNumberOfOutputContacts();

            Array.Resize(ref outputContactStandart, count);

            for (int i = 0; i < outputContactStandart.Length; i++)
            {
                outputContactStandart[i] = new OutputContactStandart() { NumberContact = i };
                // Enabled is never supported here, so EnabledDefault = true is a fixed value, not
                // a user choice.
                outputContactStandart[i].SetSupportedValue(false, true);
                // The 1000 default falls inside the 0..10000 range set next. The doc comments mix
                // milliseconds and seconds for this value.
                outputContactStandart[i].SetDefaultValue(true, 1000);
                outputContactStandart[i].SetAvailableValue(0, 10000);
            }

            return outputContactStandart;
        }
        #endregion
    }
}
