namespace Peldatro.SDP
{
	// RFC 2327 9. SDP GRAMMAR
	// bandwidth-fields = *(%x62 "=" bwtype ":" bandwidth CRLF)
	// bwtype = token
	// bandwidth = 1*DIGIT
	public class SDPBandwidth : BaseField
	{
		protected	AttributeKeyValue	keyvalue;

		public SDPBandwidth():base(FieldTypes.Bandwidth)
		{}

		// return modifier string
		public string Modifier
		{
			get{ if ( keyvalue == null ) return ""; return keyvalue.Key;}
		}

		// get value, only since this class is read-only
		public string Value
		{
			get{ if ( keyvalue == null ) return ""; return keyvalue.Value;}
		}

		// parse it
		public override bool Parse ( string stringToParse )
		{
			// Parses "AS:64" into modifier "AS" and value "64"; with no ':' the modifier is the
			// whole line and the value is "".
			string	sLine = ParserHelper.stripStringFromTerminationCharacters( stringToParse );

			int		offset = 0;
			keyvalue = new AttributeKeyValue();
			// get the key
			keyvalue.Key = ParserHelper.NextStringByToken( sLine, ref offset, ":" );
			// get the value
			keyvalue.Value = sLine.Substring( offset );

			return true;
		}
	}
}
