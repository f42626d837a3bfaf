/*
 * Wraps an inner exception with a message built from this type's ErrorMessages entry and the given
 * interface name, then marks its inherited publish variant as NotForSale.
 */
#region using

using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

#endregion

namespace Peldatro.NVR
{
	[Serializable]
	public class GetInterfaceImplementsTypesException : DifferentPublishException
	{
		public GetInterfaceImplementsTypesException(string interfaceName, Exception inner)
			: base(string.Format(ErrorMessages.GetInterfaceImplementsTypesException, interfaceName), inner)
		{
			publishVariant = PublishVariants.NotForSale;
		}


		/// <summary>
		/// Deserialization constructor: all state is restored by the base class, and publishVariant
		/// is not set here.
		/// </summary>
		protected GetInterfaceImplementsTypesException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
