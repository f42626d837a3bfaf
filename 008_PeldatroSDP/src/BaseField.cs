namespace Peldatro.SDP
{
	/// <summary>
	/// Summary description for BaseField.
	/// </summary>
	public abstract class BaseField
	{
		/// <summary>
		/// The kind of SDP line this object was parsed from, fixed by each subclass constructor.
		/// </summary>
		private FieldTypes	fieldType;

		public BaseField( FieldTypes fieldType )
		{
			this.fieldType = fieldType;
		}

		public FieldTypes FieldType
		{
			get{return fieldType;}
			set{fieldType=value;}
		}

		// function needs to be extended to output any object
		public override string ToString()
		{
			return "";
		}

		// parse SDP string representation
		public abstract bool Parse(string stringToParse);
	}
}
