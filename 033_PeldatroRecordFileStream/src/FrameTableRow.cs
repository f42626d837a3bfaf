/*
 * Holds one frame's entry in a frame table: its FrameType, timestamp, byte size and stream
 * position, all public and set by the constructor.
 */
using Peldatro.CameraStream;

namespace Peldatro.RecordFileStream
{
	public class FrameTableRow
	{
		public FrameType type;
		public long timestamp;
		public int size;
		public long position;

		public FrameTableRow(FrameType type, long timestamp, int size, long position)
		{
			this.type = type;
			this.timestamp = timestamp;
			this.size = size;
			this.position = position;
		}
	}
}
