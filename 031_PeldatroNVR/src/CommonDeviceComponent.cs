using System;
using System.Collections.Generic;
using VideoSource;

namespace Peldatro.NVR
{
	/// <summary>
	/// Компонент для хранения информации о сетевом IP-устройстве общий для всех его каналов
	/// </summary>
	[Serializable]
	public class CommonDeviceComponent
	{
		/// <summary>
		/// Starts closed; the constructor switches it to opening before any channel registers.
		/// </summary>
		private ConStatus connectionStatus = ConStatus.CON_ST_CLOSED;

		/// <summary>
		/// Параметры авторизации \ доступа для получения информации с устройства
		/// </summary>
		private Dictionary<string, string> authParams;
		/// <summary>
		/// The getter reads without the lock, so a caller may see the old dictionary while Reset
		/// replaces it.
		/// </summary>
		public Dictionary<string, string> AuthParams
		{
			get { return authParams; }
			set
			{
				lock (syncObject)
					authParams = value;
			}
		}

		/// <summary>
		/// Версия прошивки устройства
		/// </summary>
		public Peldatro.Camera.FirmwareVersion FirmwareVersion { get; set; }
		/// <summary>
		/// Версия вэб-сервера устройства
		/// </summary>
		public Peldatro.Camera.FirmwareVersion WebServerVersion { get; set; }
		/// <summary>
		/// Сетевые настройки устройства
		/// </summary>
		public NVRNetworkSettings NetworkSettings { get; set; }
		/// <summary>
		/// Статус подключения к устройству
		/// </summary>
		public ConStatus ConnectionStatus
		{
			get { return connectionStatus; }
			set
			{
				lock (syncObject)
					connectionStatus = value;
			}
		}
		/// <summary>
		/// Информация о состоянии устройства
		/// </summary>
		public SysOptions SysOptions { get; set; }
		/// <summary>
		/// Количество подключенных к устройству каналов
		/// </summary>
		public uint ChannelNum { get; set; }
		/// <summary>
		/// Параметры, специфичные для конкретного типа устройств
		/// </summary>
		[NonSerialized]
		private object deviceTypeParameters;
		public object DeviceTypeParameters
		{
			get { return deviceTypeParameters; }
			set
			{
				lock (syncObject)
					deviceTypeParameters = value;
			}
		}

		/// <summary>
		/// Not serialized: a copy made by deserialization starts with no channels.
		/// </summary>
		[NonSerialized]
		private List<ChannelListItem> channels = new List<ChannelListItem>();

		/// <summary>
		/// Also not serialized; a deserialized copy gets a new one.
		/// </summary>
		[NonSerialized]
		private object syncObject = new object();

		[System.Runtime.Serialization.OnDeserialized]
		private void RestoreNonSerializedFields(System.Runtime.Serialization.StreamingContext context)
		{
			channels = new List<ChannelListItem>();
			syncObject = new object();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CommonDeviceComponent"/> class.
		/// </summary>
		/// <param name="conString">The con string.</param>
		public CommonDeviceComponent(ConString conString)
		{
			ConnectionStatus = ConStatus.CON_ST_OPENING;
			NetworkSettings = new NVRNetworkSettings();
			// A clone, so later edits to the caller's connection string do not change the shared
			// record, and Reset can compare against it.
			NetworkSettings.conString = (ConString)conString.Clone();
			SysOptions = new SysOptions();
		}

		/// <summary>
		/// Перезаполняет данные о сетевом устройстве
		/// </summary>
		/// <param name="conString"></param>
		/// <returns></returns>
		public bool Reset(ConString conString)
		{
			bool networkChanged = false;

			// Status, auth and type parameters are reset together under one lock so no reader of
			// the setters sees a mixed state.
			lock (syncObject)
			{
				// Check and update connection settings of NVR
				if (conString != NetworkSettings.conString)
				{
					NetworkSettings.conString = (ConString)conString.Clone();
					ConnectionStatus = ConStatus.CON_ST_OPENING;
					// Cached login data and type parameters belong to the old address or
					// credentials, so they are dropped and must be fetched again.
					authParams = null;
					deviceTypeParameters = null;
					networkChanged = true;
				}
			}

			// Update channels connection settings
			if (networkChanged)
			{
				// Runs outside syncObject, so a concurrent Reset may interleave here; only the
				// network fields are copied and the channel keeps its own other settings.
				lock (channels)
					foreach (var client in channels)
					{
						client.Channel.conString.login = NetworkSettings.conString.login;
						client.Channel.conString.password = NetworkSettings.conString.password;
						client.Channel.conString.ip = NetworkSettings.conString.ip;
						client.Channel.conString.port = NetworkSettings.conString.port;
						client.Channel.conString.HttpPort = NetworkSettings.conString.HttpPort;
						client.Channel.conString.RtspPort = NetworkSettings.conString.RtspPort;
					}
			}

			return networkChanged;
		}

		/// <summary>
		/// Добавляет клиента - канал устройства
		/// </summary>
		/// <param name="channel"></param>
		/// <returns>Количество оставшихся клиентов</returns>
		public int AddChannel(IAMNVR channel)
		{
			// Items compare by channel reference, so adding the same channel twice keeps one
			// entry.
			var item = new ChannelListItem(channel);
			lock (channels)
			{
				if (!channels.Contains(item))
					channels.Add(item);
				return channels.Count;
			}
		}

		/// <summary>
		/// Удаляет клиента - канал устройства
		/// </summary>
		/// <param name="channel"></param>
		/// <returns>Количество оставшихся клиентов</returns>
		public int RemoveChannel(IAMNVR channel)
		{
			var item = new ChannelListItem(channel);
			lock (channels)
			{
				// Removing an unknown channel is a no-op and still returns the current count.
				if (channels.Contains(item))
					channels.Remove(item);
				return channels.Count;
			}
		}

		/// <summary>
		/// Класс хранения информации о регистрации канала устройства
		/// </summary>
		class ChannelListItem
		{
			/// <summary>
			/// Канал устройства (клиент)
			/// </summary>
			public IAMNVR Channel { get; private set; }
			/// <summary>
			/// Конструктор
			/// </summary>
			/// <param name="channel"></param>
			public ChannelListItem(IAMNVR channel)
			{
				this.Channel = channel;
			}

			/// <summary>
			/// Проверяет является ли указанный объект текущим объектом
			/// </summary>
			/// <param name="obj"></param>
			/// <returns></returns>
			public override bool Equals(object obj)
			{
				// Equal only when both wrap the same channel instance.
				if (obj is ChannelListItem)
					return object.ReferenceEquals(Channel, ((ChannelListItem)obj).Channel);
				return base.Equals(obj);
			}

			/// <summary>
			/// Возвращает хэш-код для этого экземпляра
			/// </summary>
			/// <returns>System.Int32. хэш-код для этого экземпляра</returns>
			public override int GetHashCode()
			{
				// Object identity hash, so two items wrapping the same channel may hash
				// differently; only List lookups, which use Equals, are reliable here.
				return base.GetHashCode();
			}
		}
	}
}
