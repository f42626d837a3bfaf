using System;

namespace Peldatro.Camera
{
    /// <summary>
    /// Класс реализует сущность запись программы управление выхдом устройства
    /// </summary>
    [Serializable]
    public class OutputContactProgram : IOutputContactProgram, ICloneable
    {
        #region Свойства
        /// <summary>Номер контакта</summary>
        public Int32 NumberContact { get; set; }

        /// <summary>Тип контакта</summary>
        public TypeContact Type { get; set; }

        protected string title;
        /// <summary>Подпись к контакту. Название могут быть нескольких языках.</summary>
        /// <remarks>В случае LocalizeDefaultTitle - при получении данного свойства,
        /// если подпись соответсвуют тайтлу, само свойство автоматически локализуется.</remarks>
        public string Title
        {
            get
            {
                // The local copy lets the stored title be returned unchanged when localisation is
                // off or the text is custom.
                string title = this.title;
                if (LocalizeDefaultTitle)
                {
                    var dictCultureTitle = TitledEnumExtensions.GetDictCultureTitle(Type);
                    // The stored title is replaced only when it matches the default title of Type
                    // in some culture, so user-entered titles survive.
                    if (dictCultureTitle.ContainsValue(this.title))
                    {
                        title = TitledEnumExtensions.GetTitle(Type);
                    }
                }
                return title;
            }
            set { this.title = value; }
        }

        /// <summary>true, если если при вызове Title, вернуть локализованную строку, false - напротив.
        /// Если свойство установлено true, при обращении к Title, если она соответсвует тайтлу, она будет локализовна </summary>
        public bool LocalizeDefaultTitle { get; set; }

        /// <summary>Признак включения программы</summary>
        public bool Enabled { get; set; }

        /// <summary>Запрашивать подтверждение перед замыканием.</summary>
        public bool ConfirmClosure { get; set; }

        /// <summary>True, если контакт замкнут.</summary>
        public bool Closure { get; set; }

        /// <summary>Время длительности замыкания</summary>
        public UInt32 DurationClosure { get; set; } 
        #endregion

        #region Конструкторы
        public OutputContactProgram()
            : this(0, false)
        {
        }

        public OutputContactProgram(int numberContact, bool enabled) :
            this(numberContact, enabled, TypeContact.Key)
        {
        }

        public OutputContactProgram(int numberContact, bool enabled, TypeContact type) :
            this(numberContact, enabled, type, 0)
        {
        }

        /// <summary>
        /// Duration is limited to UInt16 here although the property is UInt32, so larger values can
        /// be set only through the property.
        /// </summary>
        public OutputContactProgram(int numberContact, bool enabled, TypeContact type,
                                    UInt16 durationClosure)
        {
            /// Номер контакта
            NumberContact = numberContact;

            /// Вкючена ли програма
            Enabled = enabled;

            /// Тип реакции
            Type = type;

            /// Длительность реакции
            DurationClosure = durationClosure;

            /// Задание подписи 
            Title = type.GetTitle();

            // A new program always starts with the contact open.
            Closure = false;
        } 
        #endregion

        #region ICloneable members, etc
        /// <summary>
        /// Shallow copy; all members are values or strings, so clones do not share mutable state.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        } 
        #endregion
    }
}
