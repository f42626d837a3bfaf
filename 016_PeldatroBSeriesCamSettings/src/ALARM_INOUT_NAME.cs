namespace Peldatro.BSeries.CamSettings
{
	/// <summary>
	/// Структура, инкапсулирующая имена тревожных входов и выходов
	/// </summary>
	public struct ALARM_INOUT_NAME
	{
		/// <summary>
		/// Marshalled as a fixed block of 72 bytes; the array must hold exactly 72 bytes when the
		/// structure is passed to native code.
		/// </summary>
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 72)]
		public byte[] alarmInName;

		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 72)]
		public byte[] alarmOutName;
	}
}
