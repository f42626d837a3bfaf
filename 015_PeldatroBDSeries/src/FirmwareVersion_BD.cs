/*
 * Parses firmware version strings into three numeric levels plus the non-digit text before and
 * after them. Two versions count as comparable only when their suffixes match.
 */
using System;
using System.Text.RegularExpressions;
using Peldatro.Camera;

namespace Peldatro.BDSeries
{
	[Serializable()]
	public class FirmwareVersion_BD : FirmwareVersion
	{
		public static readonly string LevelsPattern = "\\d{8}";
		public static readonly Regex LevelsRegex = new Regex(LevelsPattern);
		public static readonly string PrefixPattern = "^\\D{0,}";
		public static readonly Regex PrefixRegex = new Regex(PrefixPattern);
		public static readonly string SuffixPattern = "\\D{0,}$";
		public static readonly Regex SuffixRegex = new Regex(SuffixPattern);

		public FirmwareVersion_BD(string firmwareVersionString) : base(firmwareVersionString)
		{
		}

		protected override bool OnParseString(string firmwareVersionString)
		{
			try
			{
				// A string containing "transition" in any letter case gets fixed levels, prefix
				// and suffix, and never reaches the digit parsing.
				if (firmwareVersionString.ToLower().Contains("transition"))
				{
					Levels = new uint[] { 2012, 6, 2 };
					Prefix = "bw";
					Suffix = "NSA";
					return true;
				}else {
					// The first run of eight digits is split four, two, two: "ab12345678CD" gives
					// levels 1234, 56 and 78, prefix "ab" and suffix "CD".
					string data = firmwareVersionString.Match("\\d{8}").Value;
					uint year = Convert.ToUInt32(data.Substring(0, 4));
					uint mouth = Convert.ToUInt32(data.Substring(4, 2));
					uint revision = Convert.ToUInt32(data.Substring(6, 2));

					Levels = new uint[] { year, mouth, revision };

					Prefix = firmwareVersionString.Match(PrefixRegex).Value;

					var suffix = firmwareVersionString.Match(SuffixRegex).Value;
					// The suffix pattern takes every trailing non-digit, so "NSA_WIFI" is matched
					// whole and folded into "NSA" so that it compares with plain NSA versions.
					Suffix = suffix == "NSA_WIFI" ? "NSA" : suffix;
					return true;
				}
			}
			catch (Exception ex)
			{
				// Any exception from the steps above is rethrown wrapped, together with the input
				// string and the parser type.
				throw new FirmwareVersionParseException(firmwareVersionString, this.GetType(), ex, DifferentPublishExceptions.PublishVariants.Full);
			}
		}

		public override bool IsComparable(FirmwareVersion other)
		{
			if (this.Suffix != other.Suffix)
			{
				return false;
			}
			else
			{
				return base.IsComparable(other);
			}
		}
	}
}
