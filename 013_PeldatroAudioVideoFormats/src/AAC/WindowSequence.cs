/*
 * Lists the four window sequence kinds, stored as byte values 0 to 3.
 */
namespace Peldatro.AudioVideoFormats.AAC
{
	public enum WindowSequence : byte
	{
		ONLY_LONG_SEQUENCE,
		LONG_START_SEQUENCE,
		EIGHT_SHORT_SEQUENCE,
		LONG_STOP_SEQUENCE,
	}
}
