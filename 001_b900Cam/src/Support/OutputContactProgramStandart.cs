using Peldatro.Camera;
using System;

namespace b900Cam.Support
{
    /// <summary>
    /// Класс, который описывает возможности отдельного контакта управления.
    /// </summary>
    public sealed class OutputContactProgramStandart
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
        /// Нормальное состояние контакта со значением по умолчанию.
        /// </summary>
        public TypeContact TypeContactDefault { get; private set; }

        /// <summary>
        /// Название контакта со значением по умолчанию.
        /// </summary>
        public string TitleDefault { get; private set; }

        /// <summary>
        /// Подтверждение замыкания контакта со значением по умолчанию.
        /// </summary>
        public bool ConfirmClosureDefault { get; private set; }

        /// <summary>
        /// Продолжительность замыкания контакта (в мс.) со значением по умолчанию.
        /// </summary>
        public int DurationClosureDefault { get; private set; }

        /// <summary>
        /// Максимальная длина строки названия контакта.
        /// </summary>
        public int TitleMaxLength { get; private set; }

        /// <summary>
        /// Минимальное значение продолжительности замыкания контакта (в мс.).
        /// </summary>
        public int DurationClosureMin { get; private set; }

        /// <summary>
        /// Максимальное значение продолжительности замыкания контакта (в мс.).
        /// </summary>
        public int DurationClosureMax { get; private set; }

        /// <summary>
        /// Поддержка состояния контакта.
        /// </summary>
        public bool EnabledSupported { get; private set; }

        /// <summary>
        /// Поддержка нормального состояния контакта.
        /// </summary>
        public bool TypeContactSupported { get; private set; }

        /// <summary>
        /// Поддержка названия контакта.
        /// </summary>
        public bool TitleSupported { get; private set; }

        /// <summary>
        /// Поддержка подтверждения замыкания контакта .
        /// </summary>
        public bool ConfirmClosureSupported { get; private set; }

        /// <summary>
        /// Поддержка продолжительности замыкания контакта.
        /// </summary>
        public bool DurationClosureSupported { get; private set; }
        #endregion

        #region Утановка значений
        /// <summary>
        /// Установить значения по умолчанию для контакта.
        /// </summary>
        /// <param name="enabled">Состояние контакта.</param>
        /// <param name="typeContact">Нормальное состояние контакта.</param>
        /// <param name="title">Название контакта.</param>
        /// <param name="confirmClosure">Подтверждение замыкания контакта.</param>
        /// <param name="durationClosure">Продолжительность замыкания контакта(в мс.).</param>
        internal void SetDefaultValue(bool enabled, TypeContact typeContact, string title, bool confirmClosure, int durationClosure)
        {
            this.EnabledDefault = enabled;
            this.TypeContactDefault = typeContact;
            this.TitleDefault = title;
            this.ConfirmClosureDefault = confirmClosure;
            this.DurationClosureDefault = durationClosure;
        }

        /// <summary>
        /// Установить доступные значения для контакта.
        /// </summary>    
        /// <param name="titleMaxLength">Максимальная длина строки названия контакта.</param>
        /// <param name="durationClosureMin">Минимальное значение продолжительности замыкания контакта (в мс.).</param>
        /// <param name="durationClosureMax">Максимальное значение продолжительности замыкания контакта (в мс.).</param>
        internal void SetAvailableValue(int titleMaxLength, int durationClosureMin, int durationClosureMax)
        {
            this.TitleMaxLength = titleMaxLength;
            this.DurationClosureMin = durationClosureMin;
            this.DurationClosureMax = durationClosureMax;
        }

        /// <summary>      
        /// Установить поддержку параметров контакта.
        /// </summary>     
        /// <param name="enabled">Состояние контакта.</param>      
        /// <param name="typeContact">Нормальное состояние контакта.</param>
        /// <param name="title">Название контакта.</param>   
        /// <param name="confirmClosure">Подтверждение замыкания контакта.</param>          
        /// <param name="durationClosure">Продолжительность замыкания контакта (в мс.).</param>
        internal void SetSupportedValue(bool enabled, bool typeContact, bool title, bool confirmClosure, bool durationClosure)
        {
            this.EnabledSupported = enabled;
            this.TypeContactSupported = typeContact;
            this.TitleSupported = title;
            this.ConfirmClosureSupported = confirmClosure;
            this.DurationClosureSupported = durationClosure;
        }
        #endregion

        #region Distribution values

        /// <summary>
        /// Стандартный набор настроек программ для каждого контакта.
        /// </summary>
        /// <param name="typeController">Тип контроллера.</param>        
        public static OutputContactProgramStandart[] Distribute(TypeController typeController)
        {
            // Array.Resize on a null array creates a new array of the given length. A count of 0
            // gives an empty array, and every per-index step below is skipped.
            OutputContactProgramStandart[] outputContactProgramStandart = null;
            int count = typeController.GetNumberOfOutputContacts();

            Array.Resize(ref outputContactProgramStandart, count);

            for (int i = 0; i < outputContactProgramStandart.Length; i++)
            {
                // NumberContact is zero-based and equals the array index.
                outputContactProgramStandart[i] = new OutputContactProgramStandart() { NumberContact = i };

                // Only ThreeChannelNC311P allows a closure duration of 0 ms. Every other
                // controller has a 1000 ms floor. The title is limited to 8 characters for all.
                if (typeController == TypeController.ThreeChannelNC311P)
                    outputContactProgramStandart[i].SetAvailableValue(8, 0, 10000);
                else 
                    outputContactProgramStandart[i].SetAvailableValue(8, 1000, 10000);

                // Contact 0 supports only the closure duration. Its other settings are fixed by
                // its defaults.
                if (typeController == TypeController.EmptyChannel)
                    outputContactProgramStandart[i].SetSupportedValue(false, false, false, false, false);
                else if (i == 0)
                    outputContactProgramStandart[i].SetSupportedValue(false, false, false, false, true);
                else
                    outputContactProgramStandart[i].SetSupportedValue(true, true, true, true, true);
            }

            // Defaults are given only for the first three contacts: index 0 closed, index 1 open,
            // index 2 virtual. Contacts from index 3 up keep the type defaults, for example a null
            // title and 0 duration.
            if (outputContactProgramStandart.Length > 0)
                outputContactProgramStandart[0].SetDefaultValue(true, TypeContact.NormallyClosed, TypeContact.NormallyClosed.GetTitle(), false, 1000);

            if (outputContactProgramStandart.Length > 1)
                outputContactProgramStandart[1].SetDefaultValue(false, TypeContact.NormallyOpened, TypeContact.NormallyOpened.GetTitle(), false, 1000);
            
            if(outputContactProgramStandart.Length > 2)
                outputContactProgramStandart[2].SetDefaultValue(false, TypeContact.Virtual, TypeContact.Virtual.GetTitle(), false, 1000);

            return outputContactProgramStandart;
        }
        #endregion
    }
}
