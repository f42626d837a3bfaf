namespace Peldatro.RecordFileStream
{
	using System;
	using System.IO;
	using System.Text;
	using System.Threading;
	using System.Collections.Generic;

	using VideoSource;
	using CameraStream;

	#region Класс атома MP4 файла
	/// <summary>
	/// Класс атома MP4 файла.
	/// </summary>
	public class MP4Atom
	{

		#region Внутренние переменные
		
		/// <summary>
		/// Идентификатор.
		/// </summary>
		protected string id = "";

		/// <summary>
		/// Размер непосредственно самого атома.
		/// </summary>
		protected long size;

		/// <summary>
		/// Позиция размещения атома в файле.
		/// </summary>
		protected long position;

		/// <summary>
		/// Версия.
		/// </summary>
		protected byte version;

		/// <summary>
		/// Флаги.
		/// </summary>
		protected int flags;

		/// <summary>
		/// Список атомов-потомков.
		/// </summary>
		protected List<MP4Atom> children;

		#endregion

		#region Публичные свойства

		/// <summary>
		/// Идентификатор.
		/// </summary>
		public string Id { get { return id; } }

		/// <summary>
		/// Размер непосредственно самого атома.
		/// </summary>
		public long Size { get { return size; } }

		/// <summary>
		/// Размер только содержимого атома, за исключением заголовка.
		/// </summary>
		public long ContentSize { get { return Math.Max(size - 8, 0); } }

		/// <summary>
		/// Позиция размещения атома в файле.
		/// </summary>
		public long Position { get { return position; } }

		/// <summary>
		/// Версия.
		/// </summary>
		public int Version { get { return version; } }

		/// <summary>
		/// Точка отчета для времени создания метаданных - 1904 г.
		/// </summary>
		protected static DateTime initDate = new DateTime(1904, 1, 1);

		#endregion

		#region Конструкторы

		/// <summary>
		/// Конструктор по умолчанию.
		/// </summary>
		public MP4Atom() { }

		/// <summary>
		/// Конструктор с параметрами.
		/// </summary>
		/// <param name="id">Идентификатор.</param>
		/// <param name="size">Размер атома.</param>
		/// <param name="position">Позиция атома в файле.</param>
		public MP4Atom(string id, long size, long position)
		{
			this.id = id;
			this.size = size;
			this.position = position;
		}

		/// <summary>
		/// Конструктор, устанавливает идентификатор и размер файла.
		/// </summary>
		/// <param name="id">Идентификатор.</param>
		public MP4Atom(string id)
		{
			this.id = id;
			size = this.id.Length;			// размер заголовка
			size += 4;						// размер заполняющего поля
		}

		/// <summary>
		/// Конструктор, устанавливает идентификатор, версию и размер файла.
		/// </summary>
		/// <param name="id">Идентификатор.</param>
		/// <param name="version">Версия.</param>
		/// <param name="flags">Флаг.</param>
		public MP4Atom(string id, byte version, int flags)
			: this(id)
		{
			this.version = version;
			++size;		// увеличиваем размер на размер версии
			this.flags = flags;
			size += 3;	// увеличиваем размер на размер пустого места
		}

		#endregion

		#region Публичные методы

		/// <summary>
		/// Читает атом из указанного потока.
		/// </summary>
		/// <param name="stream">Входной поток данных.</param>
		/// <returns>Возвращает разобранный фрейм, или null, если поток пуст.</returns>
		public static MP4Atom Parse(FileStream stream)
		{
			MP4Atom atom = null;

			try
			{
				long position = stream.Position;
				byte[] buffer = new byte[8];
				if (stream.Read(buffer, 0, buffer.Length) == buffer.Length)
				{
					int n = 0;
					long size = ToolsClass.ReadBytes(buffer, ref n, 4);
					string id = Encoding.ASCII.GetString(buffer, n, 4);

					if (size == 1)
					{
						// The 64-bit size counts a head of 16 bytes; the atom is kept with the 8-byte
						// head that ContentSize takes off, so the content is read and skipped whole.
						if (stream.Read(buffer, 0, buffer.Length) == buffer.Length)
							size = ToolsClass.ReadBytes(buffer, 8) - 8;
						else
							throw new MP4AtomHeadReadException();
					}

					switch (id)
					{
						case "ftyp":
							atom = new MP4FtypAtom(id, size, position);
							ReadAtomDetail(stream, atom);
							break;

						case "mdat":
							atom = new MP4MdatAtom(id, size, position);
							stream.Seek(atom.ContentSize, SeekOrigin.Current);
							break;

						case "moov":
							atom = new MP4MoovAtom(id, size, position);
							ReadAtomChildren(stream, atom);
							break;

						case "mvhd":
							atom = new MP4MvhdAtom(id, size, position);
							ReadAtomDetail(stream, atom);
							break;

						case "trak":
							atom = new MP4TrakAtom(id, size, position);
							ReadAtomChildren(stream, atom);
							break;

						case "udta":
							atom = new MP4UdtaAtom(id, size, position);
							ReadAtomDetail(stream, atom);
							break;

						case "mdia":
							atom = new MP4MdiaAtom(id, size, position);
							ReadAtomChildren(stream, atom);
							break;

						case "minf":
							atom = new MP4MinfAtom(id, size, position);
							ReadAtomChildren(stream, atom);
							break;

						case "stbl":
							atom = new MP4StblAtom(id, size, position);
							ReadAtomChildren(stream, atom);
							break;

						case "dinf":
							atom = new MP4DinfAtom(id, size, position);
							ReadAtomChildren(stream, atom);
							break;

						case "dref":
							atom = new MP4DrefAtom(id, size, position);
							ReadAtomDetail(stream, atom);
							break;

						case "mdhd":
							atom = new MP4MdhdAtom(id, size, position);
							ReadAtomDetail(stream, atom);
							break;

						case "tkhd":
							atom = new MP4TkhdAtom(id, size, position);
							ReadAtomDetail(stream, atom);
							break;

						case "hdlr":
							atom = new MP4HdlrAtom(id, size, position);
							ReadAtomDetail(stream, atom);
							break;

						case "vmhd":
							atom = new MP4VmhdAtom(id, size, position);
							ReadAtomDetail(stream, atom);
							break;

						case "smhd":
							atom = new MP4SmhdAtom(id, size, position);
							ReadAtomDetail(stream, atom);
							break;

						case "stsd":
							atom = new MP4StsdAtom(id, size, position);
							ReadAtomDetail(stream, atom);
							break;

						case "stts":
							atom = new MP4SttsAtom(id, size, position);
							ReadAtomDetail(stream, atom);
							break;

						case "ctts":
							atom = new MP4CttsAtom(id, size, position);
							ReadAtomDetail(stream, atom);
							break;

						case "stss":
							atom = new MP4StssAtom(id, size, position);
							ReadAtomDetail(stream, atom);
							break;

						case "stsc":
							atom = new MP4StscAtom(id, size, position);
							ReadAtomDetail(stream, atom);
							break;

						case "stsz":
							atom = new MP4StszAtom(id, size, position);
							ReadAtomDetail(stream, atom);
							break;

						case "stco":
							atom = new MP4StcoAtom(id, size, position);
							ReadAtomDetail(stream, atom);
							break;

						case "tref":
							atom = new MP4TrefAtom(id, size, position);
							ReadAtomChildren(stream, atom);
							break;

						case "sync":
							atom = new MP4SyncAtom(id, size, position);
							ReadAtomDetail(stream, atom);
							break;

						case "iods":
							atom = new MP4IodsAtom(id, size, position);
							ReadAtomDetail(stream, atom);
							break;

						default:
							atom = new MP4Atom(id, size, position);
							stream.Seek(atom.ContentSize, SeekOrigin.Current);
							break;
					}
				}
			}
			catch (ThreadAbortException)
			{
				return null;
			}
			catch (Exception ex)
			{
				throw new FrameStreamMetadataParsingException(".mp4", ex);
			}

			return atom;
		}

		/// <summary>
		/// Производит интерпретацию содержимого на основе массива байт, полученных синхронизацией на заданный файл потока.
		/// </summary>
		/// <param name="buffer">Буфер, содержащий содержимое.</param>
		/// <param name="streamFile">Файл-источник.</param>
		protected virtual void Parse(byte[] buffer, string streamFile) { }

		/// <summary>
		/// Производит интерпретацию содержимого на основе массива байт, полученных синхронизацией на заданный файл потока.
		/// </summary>
		/// <param name="buffer">Буфер, содержащий содержимое.</param>
		/// <param name="offset">Смещение до значения атрибута.</param>
		protected virtual void Parse(byte[] buffer, ref int offset)
		{
			version = buffer[offset++];
			flags = (int)ToolsClass.ReadBytes(buffer, ref offset, 3);
		}

		/// <summary>
		/// Читает блок.
		/// </summary>
		/// <param name="buffer">Буфер, содержащий содержимое.</param>
		/// <param name="offset">Смещение до значения атрибута.</param>
		/// <param name="block">Нужный блок..</param>
		public static void ReadBlock(byte[] buffer, ref int offset, byte[] block)
		{
			Buffer.BlockCopy(buffer, offset, block, 0, block.Length);
			offset += block.Length;
		}

		/// <summary>
		/// Читает детальную информацию атома.
		/// </summary>
		/// <param name="stream">Поток с аттомами.</param>
		/// <param name="atom">Атом.</param>
		private static void ReadAtomChildren(FileStream stream, MP4Atom atom)
		{
			long start = stream.Position;

			MP4Atom child = null;

			while ((child = MP4Atom.Parse(stream)) != null)
			{
				atom.AddChild(child);

				if (stream.Position >= start + atom.ContentSize)
					return;
			}
		}

		/// <summary>
		/// Читает детальную информацию атома.
		/// </summary>
		/// <param name="stream">Поток с аттомами.</param>
		/// <param name="atom">Атом.</param>
		private static void ReadAtomDetail(FileStream stream, MP4Atom atom)
		{
			if (atom.ContentSize > stream.Length - stream.Position)
			{
				stream.Seek(0, SeekOrigin.End);
				return;
			}

			byte[] buffer = new byte[atom.ContentSize];
			if (stream.Read(buffer, 0, buffer.Length) == buffer.Length)
				atom.Parse(buffer, stream.Name);
		}

		/// <summary>
		/// Добавляет атом-потомок.
		/// </summary>
		/// <param name="child">Атом-потомок.</param>
		public virtual void AddChild(MP4Atom child)
		{
			if (children == null)
				children = new List<MP4Atom>();

			lock (children)
				children.Add(child);
		}

		/// <summary>
		/// Создает массив байт MP4 атома.
		/// </summary>
		/// <returns>Возвращает массив байт MP4 атома.</returns>
		public virtual byte[] ToByteArray()
		{
			using (MemoryStream ms = new MemoryStream())
			{
				byte[] buffer = new byte[8];
				int offset = 0;
				ToolsClass.WriteBytes(size, buffer, ref offset, 4);
				Buffer.BlockCopy(Encoding.Default.GetBytes(id), 0, buffer, offset, id.Length);
				offset += id.Length;
				ms.Write(buffer, 0, buffer.Length);

				return ms.ToArray();
			}
		}

		/// <summary>
		/// Создает массив байт MP4 атома  вместе с версией и флагом.
		/// </summary>
		/// <returns>Возвращает массив байт MP4 атома вместе с версией и флагом.</returns>
		public virtual byte[] ToByteArrayWithFlags()
		{
			using (MemoryStream ms = new MemoryStream())
			{
				byte[] buffer = new byte[12];
				int offset = 0;
				ToolsClass.WriteBytes(size, buffer, ref offset, 4);
				Buffer.BlockCopy(Encoding.Default.GetBytes(id), 0, buffer, offset, id.Length);
				offset += id.Length;
				buffer[offset++] = version;
				ToolsClass.WriteBytes(flags, buffer, ref offset, 3);
				ms.Write(buffer, 0, buffer.Length);

				return ms.ToArray();
			}
		}

		#endregion
	}
	#endregion
}
