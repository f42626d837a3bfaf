/*
 * Holds the session name from an s= line and writes it back as "s=", the name and CRLF.
 */
using System.Text;

namespace Peldatro.SDP
{
	// RFC 2327 9. SDP GRAMMAR
	// session    =  1*(token "=" text CRLF)
	// token        =  1*(alphanum / "-" / "_")
	// text         =  byte string
	// byte-string  =  1*(%x01-09/%x0B-0C/%x0E-FF)

	public class SDPSession : BaseField
	{
		private string	name;

		public SDPSession() : base ( FieldTypes.Session )
		{
		}

		public override bool Parse(string stringSession)
		{
			// Keeps only the text before the first CR or LF, and Parse always reports success.
			name = ParserHelper.stripStringFromTerminationCharacters( stringSession );
			return true;
		}

		public override string ToString()
		{
			StringBuilder sdp = new StringBuilder("");

			sdp.AppendFormat( "s={0}{1}", name, ParserHelper.CarriageReturnLineFeed );

			return sdp.ToString();
		}

		public string Name
		{
			get{return name;}
			set{name = value;}
		}
	}
}
