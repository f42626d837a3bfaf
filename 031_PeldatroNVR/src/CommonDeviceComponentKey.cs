using System;
using VideoSource;

namespace Peldatro.NVR
{
	/// <summary>
	/// Ключ компонента для хранения информации о сетевом IP-устройстве общий для всех экземпляров одного устройства
	/// </summary>
	public class CommonDeviceComponentKey
	{
		/// <summary>
		/// IP-адрес устройства
		/// </summary>
		public string IP { get; private set; }
		/// <summary>
		/// Порт подключения устройства
		/// </summary>
		public ushort Port { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="CommonDeviceComponentKey"/> class.
		/// </summary>
		/// <param name="conString">The con string.</param>
		public CommonDeviceComponentKey(ConString conString)
		{
			// IP plus port identify one physical device shared by all its channels; login and
			// password are not part of the key.
			IP = conString.ip;
			Port = conString.port;
		}

		/// <summary>
		/// Выполняет проверку на равенство
		/// </summary>
		///<param name="left">Проверяемый слева объект</param>
		/// <param name="right">Проверяемый справа объект</param>
		/// <returns></returns>
		public static bool operator ==(CommonDeviceComponentKey left, CommonDeviceComponentKey right)
		{
			// Equals(object, object) avoids recursing into this operator; two nulls are equal, one
			// null is not.
			if (Equals(left, null) || Equals(right, null))
				return Equals(left, right);
			return left.IP == right.IP && left.Port == right.Port;
		}

		/// <summary>
		/// Выполняет проверку на неравенство
		/// </summary>
		/// <param name="left">Проверяемый слева объект</param>
		/// <param name="right">Проверяемый справа объект</param>
		/// <returns></returns>
		public static bool operator !=(CommonDeviceComponentKey left, CommonDeviceComponentKey right)
		{
			return !(left == right);
		}

		/// <summary>
		/// Проверяет является ли указанный объект текущим объектом
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			if (obj is CommonDeviceComponentKey)
				return this == (CommonDeviceComponentKey)obj;
			return base.Equals(obj);
		}

		/// <summary>
		/// Возвращает хэш-код для этого экземпляра
		/// </summary>
		/// <returns>System.Int32. хэш-код для этого экземпляра</returns>
		public override int GetHashCode()
		{
			// Consistent with equality: equal IP and port give equal hashes; a null IP hashes as
			// 0.
			return (IP != null ? IP.GetHashCode() : 0) ^ Port.GetHashCode();
		}
    }
}
