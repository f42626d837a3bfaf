using System.Collections.Generic;
using System.Text;

namespace Peldatro.SDP
{
	//RFC 2327 9. SDP GRAMMAR
	// media = media-field
	//         information-field
	//         *(connection-field)
	//         bandwidth-fields
	//         key-field
	//         *(attribute-field)
	//
	// media-field =  "m=" media space port ["/" integer] space proto 1*(space fmt) CRLF
	//
	// media       =  token
	// port        =  1*DIGIT
	// proto       =  token *("/" token)
	// fmt         =  token
	//

	public class SDPMedia : BaseField
	{
		/// <summary>
		/// Payload formats after the first; the first one goes into format.
		/// </summary>
		private	List<string>		fmtList = new List<string>();
		private string				media = "";
		private string				port = "";
		private	List<BaseField>		subFields = new List<BaseField>();
		private string				transport = "";
        private string format = "";

		public SDPMedia() : base( FieldTypes.Media ){}

		public string Media
		{
			get{ return media; }
			set{ media = value; }
		}

		public List<string> MediaFormats
		{
			get{ return fmtList; }
		}


		public string Port
		{
			get{ return port; }
			set{ port = value; }
		}

		public List<BaseField> SubFields
		{
			get{ return subFields; }
		}

		public string Transport
		{
			get{ return transport; }
			set{ transport = value; }
		}

        /// <summary>
        /// The first payload format only; ToString prints it before the others.
        /// </summary>
        public string Format
        {
            get { return format; }
            set { format = value; }
        }

		// find the specified attribute
		public SDPAttribute FindAttribute( string key )
		{
			foreach ( BaseField field in subFields )
			{
				if ( field is SDPAttribute )
				{
					SDPAttribute attr = (SDPAttribute) field;
					// Throws if an attribute in the list has KeyValue set to null.
					if ( attr.KeyValue.Key == key )
						return attr;
				}
			}
			return null;
		}

		// find the rtpmap attribute
		public SDPAttribute FindRtpMap(string mediaFormat)
		{
			foreach ( BaseField field in subFields )
			{
				if ( field is SDPAttribute )
				{
					SDPAttribute attr = (SDPAttribute) field;
					if ( ( !attr.IsProperty ) && 
						 ( attr.KeyValue.Key == "rtpmap" ) && 
						 ( ( attr.KeyValue.Value ?? "" ).Split( ' ' )[0] == mediaFormat ) )
						return attr;
				}
			}
			return null;
		}

		// parse it
		public override bool Parse ( string stringToParse )
		{
			string	sLine = ParserHelper.stripStringFromTerminationCharacters( stringToParse );
			int		offset = 0;

			// get the media
			media	= ParserHelper.NextStringByToken( sLine, ref offset, " " );
			// Each part is read only while text remains, so short lines leave the later fields
			// empty.
			if ( offset < sLine.Length )
				// get the port
				port	= ParserHelper.NextStringByToken( sLine, ref offset, " " );
			if ( offset < sLine.Length )
				// get the transport
				transport = ParserHelper.NextStringByToken( sLine, ref offset, " " );
			
			// get the formats
            if (offset < sLine.Length)
            {
                format = ParserHelper.NextStringByToken(sLine, ref offset, " ");
            } 
			while ( offset < sLine.Length )
            {
                fmtList.Add(ParserHelper.NextStringByToken(sLine, ref offset, " "));
            }
			
			return true;
		}

		// convert it back to SDP representation
		public override string ToString()
		{
			StringBuilder sdp = new StringBuilder("");

			// The first payload format is written before the ones in fmtList.
			sdp.AppendFormat( "m={0} {1} {2}", media, port, transport );
			if ( format != "" )
				sdp.AppendFormat( " {0}", format );
			for ( int i = 0; i < fmtList.Count; i++ )
				sdp.AppendFormat( " {0}", fmtList[i] );

			sdp.AppendFormat( "{0}",ParserHelper.CarriageReturnLineFeed );

			// and other subfileds
			foreach ( BaseField bf in subFields )
				sdp.Append( bf.ToString() );

			return sdp.ToString();
		}

	}
}
