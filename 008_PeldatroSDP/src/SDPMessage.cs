using System;
using System.Collections.Generic;

namespace Peldatro.SDP
{
	/// <summary>
	/// Summary description for SDPMessage.
	/// </summary>
	public class SDPMessage
	{
		private List<BaseField> fields = new List<BaseField>();

		public List<BaseField> Fields
		{
			get{return fields;}
			set{fields = value;}
		}

		// find the specified attribute
		public SDPAttribute FindAttribute( string key )
		{
			foreach ( BaseField field in fields )
			{
				if ( ( field.FieldType == FieldTypes.Attribute ) && ( ((SDPAttribute)field).KeyValue.Key == key ) )
					return (SDPAttribute)field;
			}
			return null;
		}

		// find the media
		public SDPMedia FindMedia( string mediaType )
		{
			foreach ( BaseField field in fields )
			{
				if ( ( field.FieldType == FieldTypes.Media ) && ( ((SDPMedia)field).Media == mediaType ) )
					return (SDPMedia)field;
			}
			return null;
		}

		// Type decider
		Type GetTypeByFieldName( char f )
		{
			switch( f )
			{
				case 'a': return typeof( SDPAttribute );
				case 'm': return typeof( SDPMedia );
				case 's': return typeof( SDPSession );
				case 'b': return typeof( SDPBandwidth );
			}
			return null;
		}

		// parse the SDP we have just received
		public bool Parse( string stringMessage )
		{
			string	stringToParse;
			Type	objectType	= null;
			SDPMedia currentMedia = null;

			int nOffset = 0;
			// start enumeration
			while ( nOffset < stringMessage.Length )
			{
				objectType = null;
				// try to enumerate all strings, until we recognize at least one
				// some SDPs have "i=..., k=..."
				do
				{
					stringToParse = ParserHelper.NextStringByToken( stringMessage, ref nOffset, ParserHelper.LineFeed );
					// Lines are split on LF only; Trim removes the CR.
					if ( ( stringToParse != null ) && ( stringToParse.Length > 0 ) )
					{
						stringToParse = stringToParse.Trim();
						if( stringToParse.Length != 0 )
							objectType = GetTypeByFieldName( stringToParse[0] );
					}
				}
				while ( ( objectType == null ) && ( nOffset < stringMessage.Length ) );

				// If the text ends on unknown lines, objectType stays null and the loop ends.
				if ( objectType != null )
				{
					BaseField newField = (BaseField)( Activator.CreateInstance(objectType) );

					// Substring(2) drops the "x=" prefix and throws when the line is shorter than
					// two characters.
					if ( newField.Parse( stringToParse.Substring(2) ) )
					{
						if ( newField.FieldType == FieldTypes.Media )
						{
							fields.Add(newField);
							currentMedia = (SDPMedia)newField;
						}
						else
							// if newly created field is SDP subtype (attribute, bandwitch,...)
							// then add it to the media object if we have one
							if( currentMedia != null )
								currentMedia.SubFields.Add( newField );
							else
								fields.Add( newField );
					}
				}
			}

			return true;
		}

		// creates new SDP message with specific fields
        public static SDPMessage NewMessage(bool isVideoUsed, bool isAudioUsed)
		{
			SDPMessage SDPMsg	= new SDPMessage();
			
			// add some attributes 
			SDPMsg.fields.Add( SDPAttribute.CreateAttribute("control","*") );
			SDPMsg.fields.Add( SDPAttribute.CreateAttribute("range","0-"));
            

            if (isVideoUsed)
            {
                SDPMedia mediaVideo = new SDPMedia();
                mediaVideo.Transport = "RTP/AVP";
                mediaVideo.Media = "video";
                mediaVideo.Port = "0";
                // Both sections use dynamic payload numbers, 96 for video and 97 for audio, with
                // port 0.
                mediaVideo.MediaFormats.Add("96");

                SDPMsg.fields.Add(mediaVideo);
            }

            if (isAudioUsed)
            {
                SDPMedia mediaAudio = new SDPMedia();
                mediaAudio.Transport = "RTP/AVP";
                mediaAudio.Media = "audio";
                mediaAudio.Port = "0";
                mediaAudio.MediaFormats.Add("97");
                SDPMsg.fields.Add(mediaAudio);
            }

			return SDPMsg;
		}

		// build SDP message and return it as string
		public override string ToString()
		{
			string stringResult = "";
                // Writes fields in list order; each field adds its own CR LF.
                foreach (BaseField bf in fields)
                    stringResult += bf.ToString();
			return stringResult;
		}
	}
}
