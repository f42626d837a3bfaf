/*
 * Finds picture width and height by walking JPEG marker segments. It returns null when the data
 * does not start with 0xFF markers or when no frame header appears.
 */
namespace Peldatro.AudioVideoFormats.JPEG
{
	using VideoSource;

	public abstract class JPEGCore
	{
		/// Retrieves video resolution from jpeg picture
		public static VideoResolution GetResolution(byte[] frame)
		{
			VideoResolution resol = null;

			if (frame != null && frame.Length > 0x05)
			{
				int ptr = 0;

				while (ptr + 0x03 < frame.Length && frame[ptr++] == 0xFF)
				{
					byte sign;
					int size;

					sign = frame[ptr++];

					if (sign == 0xD8)
						size = 0;
					else
						size = (frame[ptr++] << 0x08) | (frame[ptr++]);

					if ((sign == 0xC0) || (sign == 0xC1) || (sign == 0xC2))
					{
						if (ptr + 0x04 >= frame.Length)
							break;

						ptr++;

						int h = (frame[ptr++] << 0x08) | (frame[ptr++]);
						int w = (frame[ptr++] << 0x08) | (frame[ptr++]);
						resol = new VideoResolution(w, h);
						break;
					}

					if (size > 0)
					{
						ptr += size - 0x02;
					}
				}
			}

			return resol;
		}
	}
}
