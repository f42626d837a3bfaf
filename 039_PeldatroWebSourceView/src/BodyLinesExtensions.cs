using System.Collections;
using System.Linq;

namespace Peldatro.WebSourceView
{
	public static class BodyLinesExtensions
	{
		/// <summary>
		/// True when each of the keys is in the reply lines with one of the values.
		/// </summary>
		public static bool ContainsValuesByKeys(this Hashtable bodyLines, string[] keys, string[] values)
		{
			return keys.All(key => bodyLines.ContainsKey(key) && values.Contains(bodyLines[key] as string));
		}
	}
}
