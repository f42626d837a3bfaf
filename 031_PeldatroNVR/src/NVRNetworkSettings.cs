using System;

namespace Peldatro.NVR
{
	/// <summary>
	/// Сетевые настройки устройства
	/// </summary>
	[Serializable]
	public class NVRNetworkSettings : Camera.CameraNetworkSettings
	{
		public bool IsDHCPOn { get; set; }
		/// <summary>
		/// Secondary DNS; starts as an empty string rather than null.
		/// </summary>
		public string DNS2 = "";

		public NVRNetworkSettings() { }
		public NVRNetworkSettings(Camera.CameraNetworkSettings networkSettings)
		{
			// Copies the base settings into this instance; the extra fields keep their defaults.
			networkSettings.CopyTo(this);
		}

		/// <summary>
		/// Возвращает копию текущего экземпляра
		/// </summary>
		/// <returns></returns>
		public override object Clone()
		{
			// Shallow copy: reference fields such as conString are shared with the original.
			return MemberwiseClone();
		}
	}
}
