using System;


namespace Peldatro.BSeries.CamSettings
{
	#region OutputContact

	/// <summary>
	/// Класс, инкапсулирующий параметры выходного контакта
	/// </summary>
	[Serializable()]
	public class OutputContact: ICloneable
	{
		#region Properties

		/// <summary>
		/// Номер выходного контакта
		/// </summary>
		public Int32 NumberContact { get; set; }

		/// <summary>
		/// Вкл/выкл выходной контакт
		/// </summary>
		public Boolean Enabled { get; protected set; }

		/// <summary>
		/// Длительность движения
		/// </summary>
		public UInt32 Duration { get; set; }

		#endregion

		#region Constructors

        /// <summary>
        /// Defaults to contact 0, enabled, duration 1000.
        /// </summary>
        public OutputContact() : this(0, 1000) { }

        /// <summary>
        /// Public constructors always create an enabled contact; only derived types can pass false.
        /// </summary>
        public OutputContact(Int32 numberContact, UInt32 duration) : this(numberContact, true, duration) { }

		/// <summary>
		/// Конструктор с аргументами
		/// </summary>
        protected OutputContact(Int32 numberContact, Boolean enabled, UInt32 duration)
		{
			this.NumberContact = numberContact;
			this.Enabled = enabled;
			this.Duration = duration;
		}

		#endregion

        #region ICloneable Members

		/// <summary>
		/// Клонирование объекта
		/// </summary>
		public object Clone()
		{
			// A shallow copy is enough, because every property is a value type.
			return this.MemberwiseClone();
		}

		#endregion
	}

	#endregion
}
