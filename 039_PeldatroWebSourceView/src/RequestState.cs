/*
 * Pairs an HttpWebRequest with an optional options object in one holder.
 */
using System.Net;

namespace Peldatro.WebSourceView
{
	public class RequestState
	{
		public HttpWebRequest request;
		/// <summary>
		/// Stays null unless the two-argument constructor sets it.
		/// </summary>
		public object options = null;
		public RequestState() {}
		public RequestState(HttpWebRequest request) { this.request = request; }
		public RequestState(HttpWebRequest request, object options) {
			this.request = request;
			this.options = options;
		}
	}
}
