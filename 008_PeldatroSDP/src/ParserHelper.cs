using System;

namespace Peldatro.SDP
{
	/// <summary>
	/// Summary description for ParserHelper.
	/// </summary>
	public class ParserHelper
	{
		/// <summary>
		/// Searches from the start of the string; the value ends at the next ';' or at the end of
		/// the string.
		/// </summary>
		public static string FindKeyValue(string stringToSearch, string key)
		{
			int offset = 0;
			return FindKeyValue(stringToSearch, ref offset, key);
		}

		/// <summary>
		/// On success offset points just past the value's ';'. If the key is missing or ends the
		/// string, "" comes back and offset is left unchanged.
		/// </summary>
		public static string FindKeyValue(string stringToSearch, ref int offset, string key)
		{
			// return empty string if input parameters are invalid
			if ( ( stringToSearch == null ) || (stringToSearch.Length == 0) )
				return "";

			// find position of the key
			int nPos = stringToSearch.IndexOf( key, offset );
			// if not found return empty string
			if ( ( nPos == -1 ) || ( nPos + key.Length == stringToSearch.Length ) )
				return "";

			// adjust offset to point after founded key
			offset = nPos + key.Length;

			// valid key syntax is key=value
			if ( stringToSearch[offset] != '=' )
				return "";

			// adjust offset to the begining of value
			offset += 1;

			// For "a=1;b=2" and key "b" this gives "2".
			return NextStringByToken( stringToSearch, ref offset, ";" );
		}

        public static bool isCarriageReturnLineFeed(char token)
        {
            // Only checks for '\n'; a lone '\r' does not count.
            return token == '\n';
        }

		/// <summary>
		/// Returns the text from offset up to the token, and moves offset to one past the token's
		/// first character, so only one-character tokens are fully skipped.
		/// </summary>
		public static string NextStringByToken(string stringToSearch, ref int offset, string token)
		{
			// return empty string if input parameters are invalid
			if ( ( stringToSearch == null ) || (stringToSearch.Length == 0) )
				return "";

			// return empty string if offset more that length of our string
			if ( offset >= stringToSearch.Length )
				return "";

			// vars
			string	sNextString = "";

			// search for token
			int nPos = stringToSearch.IndexOf( token, offset );
			// if token was not found, return rest of the string
			if ( nPos == -1 )
			{
				// With no token left, the rest of the string is returned and offset moves to the
				// end, which ends callers' loops.
				sNextString = stringToSearch.Substring( offset, stringToSearch.Length - offset );
				offset = stringToSearch.Length;
				return sNextString;
			}

			// take next string
			sNextString = stringToSearch.Substring( offset, nPos - offset );
			// update offset
			offset = nPos + 1;

			// return next string
			return sNextString;
		}

		/// <summary>
		/// Cuts at whichever comes first, CR or LF; "abc\r\n" gives "abc". Throws on null.
		/// </summary>
		public static string stripStringFromTerminationCharacters(string stringToStrip)
		{
            int cr = stringToStrip.IndexOf(ParserHelper.CarriageReturn);
            int lf = stringToStrip.IndexOf(ParserHelper.LineFeed);
            // Takes the earlier of the two positions, ignoring a -1 from the one that is not
            // found.
            int nl = (cr == -1) ? lf : ((lf == -1) ? cr : Math.Min(cr, lf));
            if (nl == -1)
                return stringToStrip;

			return stringToStrip.Substring(0, nl);
		}

		public static string CarriageReturn { get { return "\r"; } }
		public static char CarriageReturnChar { get { return '\r'; } }
		/// <summary>
		/// Every line this library writes ends with CR LF.
		/// </summary>
		public static string CarriageReturnLineFeed { get { return "\r"+ParserHelper.LineFeed; } }
		public static string LineFeed { get { return "\n"; } }
	}
}
