/*
 * Aborts a non-null request only when the response is null or its IsCashed flag is false.
 */
using System.Net;

namespace Peldatro.WebSourceView
{
	public static class HttpWebRequestExtensions
	{
		
		public static void Abort(this HttpWebRequest request, CameraResponse response)
		{
			if (request.IsNull().Not())
			{
				if (response.IsNull() || response.IsNull().Not() && response.IsCashed.Not())
				{
					request.Abort();
				}
			}
		}
	}
}
