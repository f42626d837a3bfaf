namespace Peldatro.NVR
{
	/// <summary>
	/// Информация о канале устройства
	/// </summary>
	public class ChannelInfo
	{
		/// <summary>
		/// Порядковый номер канала
		/// </summary>
		public int SequenceNumber { get; set; }
		/// <summary>
		/// Название канала
		/// </summary>
		public string ChannelName { get; set; }
	}
}
