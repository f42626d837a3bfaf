using System;


namespace Peldatro.BSeries.CamSettings
{
	#region BSeriesOutputSensorConfig

	/// <summary>
	/// Класс, инкапсулирующий конфигурацию выходных контактов
	/// </summary>
	[Serializable()]
	public class BSeriesOutputSensorConfig : ICloneable
	{
		#region Fields

		/// <summary>
		/// Поле контроллера выходных контактов
		/// </summary>
		private TypeController typeController;
		/// <summary>
		/// Поле выходных контактов
		/// </summary>
		private OutputContact[] outputContacts;
		/// <summary>
		/// Поле вспомогательного звука.
		/// </summary>
		private bool playSound;

		#endregion

		#region Properties

		/// <summary>
		/// Свойство контроллера выходных контактов
		/// </summary>
		public TypeController TypeController
		{
			get
			{
				return this.typeController;
			}
			set
			{
				// Rejects values outside the enum, because the value is also used as an array
				// length when the contacts are rebuilt.
				if (!Enum.IsDefined(typeof(TypeController), value))
				{
					throw new ArgumentException("TypeController");
				}

				// The array is rebuilt only when the value really changes, so contacts keep their
				// settings when the same type is set again.
				if (this.typeController != value)
				{
					this.typeController = value;
					this.RefreshOutputContacts();
				}
			}
		}

		/// <summary>
		/// Свойство выходных контактов
		/// </summary>
		public OutputContact[] OutputContacts
		{
			get
			{
				return this.outputContacts;
			}
		}

		/// <summary>
		/// Свойство вспомогательного звука.
		/// </summary>
		public bool PlaySound
		{
			get
			{
				return this.playSound;
			}
			set
			{
				this.playSound = value;
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Конструктор копирования
		/// </summary>
		/// <param name="value">клонируемая конфигурация вывода</param>
		protected BSeriesOutputSensorConfig(BSeriesOutputSensorConfig value)
		{
			this.typeController = value.typeController;
			// The copy gets an array of the same length; null slots stay null, and the other
			// contacts are cloned so no instances are shared.
			this.outputContacts = new OutputContact[value.outputContacts.Length];
			for (int i = 0; i < value.outputContacts.Length; i++)
			{
				if (value.outputContacts[i] != null)
				{
					this.outputContacts[i] = (OutputContact) value.outputContacts[i].Clone();
				}
			}
			this.playSound = value.playSound;
		}

		/// <summary>
		/// Конструктор по умолчанию.
		/// </summary>
		public BSeriesOutputSensorConfig(TypeController typeController = TypeController.EmptyChannel)
		{
			this.typeController = typeController;
			this.RefreshOutputContacts();
		}

		#endregion

        #region Methods
		/// <summary>
		/// Обновление массива выходных контактов
		/// </summary>
		private void RefreshOutputContacts()
		{
			// The enum's numeric value is the number of contacts. For example, a value of 4
			// resizes the array to 4 slots. Existing contacts are kept; growing adds null slots
			// and shrinking drops the tail.
			Array.Resize(ref this.outputContacts, (int) this.typeController);
			for (int i = 0; i < this.outputContacts.Length; i++)
			{
				if (this.outputContacts[i] == null)
				{
                    // Only new slots get a default contact, numbered by its index, so existing
                    // ones keep their settings.
                    this.outputContacts[i] = new OutputContact { NumberContact = i };
				}
			}
		}

		#endregion

        #region ICloneable

		/// <summary>
		/// Клонирование объекта
		/// </summary>
		public object Clone()
		{
			return new BSeriesOutputSensorConfig(this);
		}

		#endregion
	}

	#endregion
}
