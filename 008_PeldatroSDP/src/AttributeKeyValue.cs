/*
 * Holds one key and value pair of SDP text; both start as empty strings, though the two-argument
 * constructor stores whatever it receives, null included.
 */
namespace Peldatro.SDP
{
	/// <summary>
	/// Summary description for AttributeKeyValue.
	/// </summary>
	public class AttributeKeyValue
	{
		public AttributeKeyValue()
		{}

		public AttributeKeyValue(string key, string value)
		{
			this.key = key;
			this.value = value;
		}

		private	string	key="";
		public	string	Key
		{
			get{return key;}
			set{key =value;}
		}

		private	string	value="";
		public	string	Value
		{
			get{return this.value;}
			set{this.value=value;}
		}
	}
}
