/*
 * Keeps one setting value per video stream, parsed from a comma-separated list. Each stream format
 * maps to a position that depends on which format names the camera reported: MJPEG is position 0,
 * MPEG4 takes position 1 only when listed, and H264 and h264_2 follow. EnabledChanels and ToString
 * read the same array the indexer writes.
 */
using System.Collections.Generic;
using System.Linq;

namespace Peldatro.BDSeries
{
	public class CameraSettingParam : System.ICloneable
	{
		private string[] values;
		public string[] Values
		{
			get { return values; }
		}

		private List<string> formates;

		/// <summary>
		/// With formats "mjpeg,h264" and values "a,b,c", H264 reads "b" and h264_2 reads "c".
		/// Listing "mpeg4" as well moves H264 and h264_2 up one position, and MJPEG is read from
		/// position 0 whatever the formats say.
		/// </summary>
		public string this[VideoSource.StreamFormat format]
		{
			get
			{
				if (format == VideoSource.StreamFormat.MJPEG) return values[0];
				if (format == VideoSource.StreamFormat.MPEG4) return IsMPEG4Support ? values[1] : "";
				if (format == VideoSource.StreamFormat.H264) return IsMPEG4Support ? values[2] : values[1];
				// h264_2 is read only when its index exists, and an empty string
				// comes back otherwise.
				if (format == VideoSource.StreamFormat.h264_2 && values.Count() > (IsMPEG4Support ? 3 : 2)) return IsMPEG4Support ? values[3] : values[2];
				return "";
			}
			set
			{
				// An MPEG4 write is dropped when MPEG4 is not listed.
				if (format == VideoSource.StreamFormat.MJPEG) values[0] = value;
				if (format == VideoSource.StreamFormat.MPEG4 && IsMPEG4Support) values[1] = value;
				if (format == VideoSource.StreamFormat.H264)
				{
					if (IsMPEG4Support)
						values[2] = value;
					else
						values[1] = value;
				}
				if (format == VideoSource.StreamFormat.h264_2)
				{
					if (IsMPEG4Support)
						values[3] = value;
					else
						values[2] = value;
				}
			}
		}

		public bool IsMJPEGSupport
		{ get { return formates.Contains("mjpeg"); } }
		public bool IsMPEG4Support
		{ get { return formates.Contains("mpeg4"); } }
		public bool IsH264Support
		{ get { return formates.Contains("h264"); } }
		public bool IsH264_2Support
		{ get { return formates.Contains("h264_2"); } }

		public static string DisableValue
		{
			get { return "disable"; }
		}

		public int EnabledChanels
		{
			get
			{
				int CurrentChannels = 0;
				foreach (string v in values)
				{
					// The comparison with "disable" is case-sensitive, so any other text,
					// including "Disable", counts as enabled.
					if (v != DisableValue) CurrentChannels++;
				}
				return CurrentChannels;
			}
		}

		public CameraSettingParam(string presentation, string formates)
		{
			// Empty entries are removed, so "a,,b" yields two values and "b" moves into position
			// 1.
			values = presentation.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
			this.formates = new List<string>(formates.ToLower().Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries));
			// When there are more values than format names, "h264_2" is assumed for the extra
			// value. It is added once, however large the gap.
			if (this.formates.Count < this.values.Length)
				this.formates.Add("h264_2");
		}

		public CameraSettingParam(string[] values, List<string> formates)
		{
			// The given array and list are stored as they are, so the caller and this object share
			// them.
			this.values = values;
			this.formates = formates;
		}

		public override string ToString()
		{
			// Empty or null values are skipped on output, so {"a", "", "b"} becomes "a,b".
			string value = this.values[0].IsNotNullOrEmpty() ? this.values[0] : string.Empty;
			for (int i = 1; i < this.values.Length; i++) {
				value += this.values[i].IsNotNullOrEmpty() ? "," + this.values[i] : string.Empty;
			}
			return value;
		}

		public object Clone()
		{
			// The copy gets its own array and list, so changes made through the copy leave the
			// original as it was.
			return new CameraSettingParam((string[])this.values.Clone(), new List<string>(this.formates));
		}
	}
}
