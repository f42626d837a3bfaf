/*
 * Picks a per-format helper. Only MJPEG frames yield a resolution and only H264 supports
 * empty-frame filling; any other format gets null or 0.
 */
namespace Peldatro.AudioVideoFormats
{
	using Peldatro.AudioVideoFormats.H264;
	using Peldatro.AudioVideoFormats.JPEG;
	using VideoSource;

	public abstract class Video
	{
		/// Retrieves video resolution from the stream frame
		public static VideoResolution GetResolution(StreamFormat format, byte[] frame)
		{
			switch (format)
			{
				case StreamFormat.MJPEG: return JPEGCore.GetResolution(frame);
			}
			return null;
		}

		public static int FillEmptyFrame(StreamFormat format, byte[] buffer, int length, int offset = -1)
		{
			switch (format)
			{
				case StreamFormat.H264: return H264Core.FillEmptyFrame(buffer, length, offset);
			}
			return 0;
		}
	}
}
