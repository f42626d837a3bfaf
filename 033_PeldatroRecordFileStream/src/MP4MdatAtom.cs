/*
 * Represents the media data atom, whose content is only skipped when reading; when writing, it is
 * counted in Size but not emitted by the inherited ToByteArray.
 */
namespace Peldatro.RecordFileStream
{
	using VideoSource;
	using CameraStream;

	#region Класс атома данных
	/// <summary>
	/// Класс атома данных.
	/// </summary>
	public class MP4MdatAtom : MP4Atom
	{
		/// <summary>
		/// Конструктор с параметрами.
		/// </summary>
		/// <param name="id">Идентификатор.</param>
		/// <param name="size">Размер атома.</param>
		/// <param name="position">Позиция атома в файле.</param>
		public MP4MdatAtom(string id, long size, long position)
			: base(id, size, position) { }

		/// <summary>
		/// Конструктор, устанавливает размер данных.
		/// </summary>
		/// <param name="movieSize">Размер данных.</param>
		public MP4MdatAtom(long movieSize)
		{
			// Size is the 8-byte header plus movieSize; for example, 5000 bytes of frames give
			// 5008, and Size - ContentSize is 8.
			id = "mdat";
			size = id.Length;
			size += 4;
			size += movieSize;
		}
	}
	#endregion
}
