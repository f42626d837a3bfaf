using System.Runtime.InteropServices;


namespace Peldatro.BSeries.CamSettings
{
	/// <summary>
	/// Структура конфигурации пользователя
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct DD_USER_CONFIG
	{
		/// <summary>
		/// Уровень доступа пользователя
		/// </summary>
		public int Level;

        /// <summary>
        /// Имя пользователя
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
        public byte[] Name;
		
        /// <summary>
        /// Пароль пользователя
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
        public byte[] Password;
	}
}
