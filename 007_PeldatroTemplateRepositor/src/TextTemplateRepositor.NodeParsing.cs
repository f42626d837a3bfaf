/*
 * Turns a saved template parameter node back into a SettingsItemDescription. convertNode reads the
 * name, path and the two localized paths, then switches on the Value element's type attribute to
 * fill the matching typed fields. Multi-value types split the Value text on '|', and enumerations
 * also read their value lists from attributes through ReadValueNames. Schedules are rebuilt by
 * ParseSchedule and ParseTime. Parse failures surface as ParameterContentException carrying the
 * parameter name.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using Peldatro.Camera;
using VideoSource;

namespace Peldatro.TemplateRepositor
{
	public partial class TextTemplateRepositor
	{
		/// <summary>
		/// Reads back a "Parameters" node as SaveParamsAsTemplate writes it, its Value holding the
		/// template's value: Path is the group followed by the name.
		/// </summary>
		private SettingsItemDescription convertNode(XmlNode node)
		{
			string name = node.SelectSingleNode("Name").InnerText;
			string path = node.SelectSingleNode("Path").InnerText;
			// The group is the path with the trailing name cut off: Path "Video/Brightness" with
			// Name "Brightness" gives group "Video/". A path that does not end with the name is
			// used whole as the group.
			SettingsItemDescription item = new SettingsItemDescription(path.EndsWith(name) ? path.Substring(0, path.Length - name.Length) : path, name, SettingsItemTypes.str);
			item.SetPaths(node.SelectSingleNode("ru-RU").InnerText, node.SelectSingleNode("en-US").InnerText);

			XmlElement value = (XmlElement)node.SelectSingleNode("Value");
			string content = value.InnerText;
			// An empty Value gives an empty array rather than one empty element, so an empty
			// multi-value list parses to zero items instead of failing on int.Parse("").
			string[] parts = content == "" ? new string[0] : content.Split('|');
			try
			{
				switch (value.GetAttribute("type"))
				{
					case "enum":
						item.type = SettingsItemTypes.enumerated;
						ReadValueNames(item, value);
						// For enumerations the Value text is the selected index, not a value name.
						item.selvalIndex = int.Parse(content);
						break;
					case "int":
						item.type = SettingsItemTypes.integer;
						item.minval = int.Parse(value.GetAttribute("min"));
						item.maxval = int.Parse(value.GetAttribute("max"));
						item.defval = int.Parse(content);
						break;
					case "string":
						item.maxlen = int.Parse(value.GetAttribute("maxlen"));
						item.defstrval = content;
						break;
					case "checkbox":
						item.type = SettingsItemTypes.check;
						// bool.Parse accepts "True" or "False" in any letter case; other text
						// throws FormatException, which is wrapped below.
						item.Check = bool.Parse(content);
						break;
					case "mulEnum":
						item.type = SettingsItemTypes.mulEnum;
						ReadValueNames(item, value);
						item.multiSel = parts.Select(int.Parse).ToArray();
						break;
					case "mulInt":
						item.type = SettingsItemTypes.mulInt;
						item.minval = int.Parse(value.GetAttribute("min"));
						item.maxval = int.Parse(value.GetAttribute("max"));
						item.multiVal = parts.Select(int.Parse).ToArray();
						break;
					case "mulString":
						item.type = SettingsItemTypes.mulStr;
						item.maxlen = int.Parse(value.GetAttribute("maxlen"));
						item.multiStr = parts;
						break;
					case "mulCheck":
						item.type = SettingsItemTypes.mulCheck;
						item.multiCheck = parts.Select(bool.Parse).ToArray();
						break;
					case "schedule":
						item.type = SettingsItemTypes.schedule;
						item.varObj = ParseSchedule(content);
						break;
					case "mulSchedule":
						item.type = SettingsItemTypes.mulSchedule;
						item.multiVarObj = parts.Select(ParseSchedule).ToArray();
						break;
					default:
						throw new ParameterContentException(name);
				}
			}
			catch (FormatException error)
			{
				// A missing min, max or maxlen attribute reads as "" and makes int.Parse throw
				// FormatException, so it lands here too. OverflowException from an out-of-range
				// number is not caught and passes through unwrapped.
				throw new ParameterContentException(name, error);
			}
			return item;
		}

		private static void ReadValueNames(SettingsItemDescription item, XmlElement value)
		{
			// The three attribute lists are split on ',' independently, so value names and their
			// translations line up only by position.
			item.SetValues(value.GetAttribute("values").Split(','));
			item.ruValueNames = value.GetAttribute("ru-RU").Split(',');
			item.enValueNames = value.GetAttribute("en-US").Split(',');
		}

		/// <summary>
		/// The inverse of CamSchedule.ToString: Everyday and Monday..Sunday split by ';', intervals
		/// "HH:mm-HH:mm" split by ',', "none" for an inactive one.
		/// </summary>
		private static object ParseSchedule(string text)
		{
			CamSchedule schedule = new CamSchedule();
			// Index 0 is Everyday and 1 to 7 are Monday to Sunday, matching the order of the
			// ';'-separated text. Adding to these day collections fills the returned schedule.
			var days = new[] { schedule.Everyday, schedule.Monday, schedule.Tuesday, schedule.Wednesday, schedule.Thursday, schedule.Friday, schedule.Saturday, schedule.Sunday };
			string[] dayTexts = text.Split(';');
			// Day groups beyond eight are ignored, and missing trailing groups leave those days
			// empty.
			for (int d = 0; d < days.Length && d < dayTexts.Length; d++)
			{
				// Empty entries are dropped, so "" or ",," for a day adds no intervals.
				foreach (string interval in dayTexts[d].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				{
					if (interval == "none")
					{
						// An inactive entry keeps both times at DateTime.MinValue, with the active
						// flag false.
						days[d].Add(new ScheduleElement(DateTime.MinValue, DateTime.MinValue, false));
						continue;
					}
					string[] ends = interval.Split('-');
					// Times become offsets from DateTime.MinValue; "08:30-17:00" gives 08:30 and
					// 17:00 on that first day.
					days[d].Add(new ScheduleElement(DateTime.MinValue.Add(ParseTime(ends[0])), DateTime.MinValue.Add(ParseTime(ends[1])), true));
				}
			}
			return schedule;
		}

		private static TimeSpan ParseTime(string hhmm)
		{
			string[] t = hhmm.Split(':');
			// Seconds are always zero. An hour above 23 rolls over into days within the TimeSpan.
			return new TimeSpan(int.Parse(t[0], CultureInfo.InvariantCulture), int.Parse(t[1], CultureInfo.InvariantCulture), 0);
		}
	}
}
