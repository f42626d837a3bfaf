using System;
using System.Collections.Generic;
using System.Text;

namespace Peldatro.SDP
{

	//RFC 2327 9. SDP GRAMMAR
	//
	// attribute    =  (att-field ":" att-value) / att-field
	//
	// att-field    =  token
	// att-value    =  byte-string

	public class SDPAttribute : BaseField
	{
		/// <summary>
		/// True when the line has no ':' value part (for example "a=recvonly"); then Value returns
		/// the key.
		/// </summary>
		protected bool	isProperty = true;
		protected AttributeKeyValue		keyvalue;
		protected List<AttributeKeyValue>	optionalAttributes = new List<AttributeKeyValue>();

		public bool IsProperty
		{
			get{return isProperty;}
			set{isProperty = value;}
		}

		public AttributeKeyValue KeyValue
		{
			get{return keyvalue;}
			set{keyvalue = value;}
		}

		public string Key
		{
			// Returns "" before Parse or CreateAttribute has set keyvalue.
			get{ if (keyvalue == null ) return ""; return keyvalue.Key;}
		}

		public string Value
		{
			get{ if (keyvalue == null ) return ""; if (isProperty) return keyvalue.Key; return keyvalue.Value;}
		}

		public List<AttributeKeyValue> OptionalAttributes
		{
			get{return optionalAttributes;}
		}


		public SDPAttribute():base(FieldTypes.Attribute)
		{}

		/// <summary>
		/// Builds a key:value attribute with no optional parameters, e.g. ("range","0-") prints
		/// "a=range:0-".
		/// </summary>
		public static SDPAttribute CreateAttribute(string key, string value)
		{
			SDPAttribute attr = new SDPAttribute();
			attr.isProperty = false;
			attr.keyvalue = new AttributeKeyValue(key,value);

			return attr;
		}

		// get optional attribute value
		public AttributeKeyValue FindOptionalAttribut(string key)
		{
			// Returns the first match and compares case-sensitively.
			foreach ( AttributeKeyValue kv in optionalAttributes )
			{
				if ( kv.Key == key )
					return kv;
			}
			return null;
		}

		// try to parse content as attribute content
		public override bool Parse ( string stringToParse )
		{
			if (keyvalue == null )
				keyvalue = new AttributeKeyValue();

			// Only the first line is parsed; anything after CR or LF is dropped.
			string	sLine = ParserHelper.stripStringFromTerminationCharacters( stringToParse );

			// check if this attribute has no value field (key == property)
			isProperty = ( sLine.IndexOf( ":" ) == -1 ) ? true : false;

			if ( isProperty )
			{
				// Uses the stripped first line, so no trailing CR or LF stays in the key.
				keyvalue.Key = sLine;
			}
			else
			{
				int offset = 0;
				// get the key
				keyvalue.Key = ParserHelper.NextStringByToken( sLine, ref offset, ":" );

				// check if there are optional parameters
				if ( sLine.Substring( offset ).IndexOf( ";" ) == -1 )
				{
					keyvalue.Value = sLine.Substring( offset );
				}
				else
				{
					// get the value(xxx tcp 3i...)/image/.. etc
					string	sDelimiter = keyvalue.Key[0] == 'x' ? ParserHelper.CarriageReturn : " ";
					keyvalue.Value = ParserHelper.NextStringByToken( sLine, ref offset, sDelimiter );

					// parse the rest as optional
					while( offset < sLine.Length )
					{
						// Keys are trimmed but values are not.
						string key		= ParserHelper.NextStringByToken( sLine, ref offset, "=" ).Trim();
						string value	= ParserHelper.NextStringByToken( sLine, ref offset, ";" );

						optionalAttributes.Add( new AttributeKeyValue( key, value ) );
					}
				}
			}
			// parse additional info from rtpmap attribute
			switch ( keyvalue.Key )
			{
				// For "96 mpeg4-generic/16000/2" this adds payload-type 96, encoding-name
				// mpeg4-generic, clock-rate 16000 and encoding-parameters 2.
				case "rtpmap":
					// These are appended after any parsed parameters; ToString does not write them
					// back out.
					if ( Value.Length > 0 )
					{
						string[] str = Value.Split( new char[2] { ' ', '/'}, StringSplitOptions.RemoveEmptyEntries );
						if ( ( str.Length > 0 ) && ( str[0] != null ) )
							optionalAttributes.Add( new AttributeKeyValue( "payload-type", str[0] ) );

						if ( ( str.Length > 1 ) && ( str[1] != null ) )
							optionalAttributes.Add( new AttributeKeyValue( "encoding-name", str[1] ) );

						if ( ( str.Length > 2 ) && ( str[2] != null ) )
							optionalAttributes.Add( new AttributeKeyValue( "clock-rate", str[2] ) );

						if ( ( str.Length > 3 ) && ( str[3] != null ) )
							optionalAttributes.Add( new AttributeKeyValue( "encoding-parameters", str[3] ) );
						
					}
					break;				

			}

			// Always returns true, so every 'a=' line is kept.
			return true;
		}
				
		public override string ToString()
		{
			StringBuilder sdp = new StringBuilder( "a=" );
			if ( isProperty )
			{
				sdp.AppendFormat( "{0}{1}", Value, ParserHelper.CarriageReturnLineFeed );
				return sdp.ToString();
			}

			// Parameters are written as key=value, separated by ';'.
			sdp.AppendFormat( "{0}:{1}", keyvalue.Key, keyvalue.Value );

			List<AttributeKeyValue> printed = new List<AttributeKeyValue>();
			foreach ( AttributeKeyValue kv in optionalAttributes )
			{
				if ( keyvalue.Key != "rtpmap" || !IsRtpmapDerivedKey( kv.Key ) )
					printed.Add( kv );
			}

			if ( printed.Count != 0 )
				sdp.Append(" ");

			int i = 0;
			foreach ( AttributeKeyValue keyval in printed )
			{
				sdp.AppendFormat("{0}", keyval.Key) ;
				if ((keyval.Value != null) &&(keyval.Value.Length > 0))
                    sdp.AppendFormat("={0}", keyval.Value);
				i++;
				if ( i < printed.Count )
					sdp.Append(";");
			}
			sdp.AppendFormat("{0}", ParserHelper.CarriageReturnLineFeed);
			return sdp.ToString();
		}

		private static bool IsRtpmapDerivedKey( string key )
		{
			return key == "payload-type" || key == "encoding-name" || key == "clock-rate" || key == "encoding-parameters";
		}


	}
}
