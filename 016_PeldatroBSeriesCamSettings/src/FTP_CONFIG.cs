using System.Runtime.InteropServices;


namespace Peldatro.BSeries.CamSettings
{
	/// <summary>
	/// Структура, инкапсулирующие настройки FTP
	/// </summary>
	public struct FTP_CONFIG
	{
		/// <summary>
		/// FTP сервер
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
		public byte[] ftpURL;
		
		/// <summary>
		/// Папка FTP
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
		public byte[] ftpPath;
		
		/// <summary>
		/// Порт сервера FTP
		/// </summary>
		public int ftpPort;
		
		/// <summary>
		/// Имя пользователя FTP
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public byte[] ftpUser;
		
		/// <summary>
		/// Пароль пользователя FTP
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public byte[] ftpPsw;

		/// <summary>
		/// Резервный FTP сервер
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
		public byte[] ftpURL2;
		
		/// <summary>
		/// Резервный каталог сервера FTP
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
		public byte[] ftpPath2;
		
		/// <summary>
		/// Резервный порт FTP
		/// </summary>
		public int ftpPort2;
		
		/// <summary>
		/// Имя пользователя FTP
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public byte[] ftpUser2;
		
		/// <summary>
		/// Пароль пользователя FTP
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public byte[] ftpPsw2;

		/// <summary>
		/// Зарезервированная структура
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public byte[] res;
	}
}
