/*
 * Handles the 'iods' atom. After the base header parse, the first tag byte decides whether an
 * ObjectDescriptor or an InitialObjectDescriptor is built from the rest of the buffer. Serialising
 * copies the bytes produced by the base atom into a new array.
 */
using System.IO;

namespace Peldatro.RecordFileStream
{
	/// <summary>
	/// Является родительским атомом элементарных потоков и 
	/// описателей сущностей начальных объектов; он включает в себя опциональные расширения.
	/// </summary>
	public class MP4IodsAtom : MP4Atom
	{
		#region Fields.

		/// <summary>
		/// The object descriptor.
		/// </summary>
		private ObjectDescriptor objectDescriptor;
		
		/// <summary>
		/// The initial object descriptor.
		/// </summary>
		private InitialObjectDescriptor initialObjectDescriptor;

		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="id">Identifier string.</param>
		/// <param name="size">Size of block in the file.</param>
		/// <param name="position">Position of block in the file.</param>
		public MP4IodsAtom(string id, long size, long position)
			: base(id, size, position)
		{

		}

		/// <summary>
		/// Creates an 'iods' atom for writing, with neither descriptor set.
		/// </summary>
		public MP4IodsAtom()
			: base("iods")
		{
		}

		protected override void Parse(byte[] buffer, string streamName)
		{
			int offset = 0;

			// The offset that the base Parse leaves is taken as the position of the descriptor tag
			// byte.
			Parse(buffer, ref offset);

			// The tag is only peeked, not consumed, so offset stays on it and the descriptor
			// constructor reads the tag again itself. Tags other than the four listed leave both
			// descriptor fields null.
			int objectType = buffer[offset];
			switch (objectType)
			{
				case 0x01:
				case 0x11:
					objectDescriptor = new ObjectDescriptor(buffer, ref offset);
					break;

				case 0x02:
				case 0x10:
					initialObjectDescriptor = new InitialObjectDescriptor(buffer, ref offset);
					break;
			}
		}

		public override byte[] ToByteArray()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				byte[] buffer = base.ToByteArray();
				stream.Write(buffer, 0, buffer.Length);

				return stream.ToArray();
			}
		}
	}
}
