/*
 * A struct that pairs a key frame's timestamp with its position and is copied on assignment.
 */
namespace Peldatro.RecordFileStream
{
	public struct KeyFrameTableRow
	{
		public long timestamp;
		public long position;

		public KeyFrameTableRow(long timestamp, long position)
		{
			this.timestamp = timestamp;
			this.position = position;
		}
	}
}
