namespace Peldatro.NVR
{
	/// <summary>
	/// Информация о NVR, поступающая с NVR на запрос о поиске 
	/// </summary>
	public class NVRSearchInfo
	{
		/// <summary>
		/// Mac адрес устройства
		/// </summary>
		public virtual byte[] MacAddress { get; set; }

		/// <summary>
		/// Mac адрес устройства в строковом представлении
		/// </summary>
		public virtual string MacAddressPresent { get; set; }

		/// <summary>
		/// IP адрес устройства
		/// </summary>
		public virtual string IPAddress { get; set; }

		/// <summary>
		/// Сетевой порт устройства
		/// </summary>
		public virtual int DataPort { get; set; }

		/// <summary>
		/// Шлюз устройства
		/// </summary>
		public virtual string Gateway { get; set; }

		/// <summary>
		/// Маска сети устройства
		/// </summary>
		public virtual string Netmask { get; set; }

		/// <summary>
		/// Модель устройства
		/// </summary>
		public virtual string Model { get; set; }

		/// <summary>
		/// Серийный номер устройства
		/// </summary>
		public virtual int SerialNumber { get; set; }

		/// <summary>
		/// Количество каналов устройства
		/// </summary>
		public virtual int ChannelCount { get; set; }

		/// <summary>
		/// Порт веб-сервера устройства
		/// </summary>
		public virtual int WebPort { get; set; }

		/// <summary>
		/// IP адрес отвечающего с которым связано это устройство (прокси адрес)
		/// </summary>
		public virtual string AnswererIPAddress { get; set; }
		/// <summary>
		/// Display name of the device.
		/// </summary>
		public virtual string Name { get; set; }
	}
}
