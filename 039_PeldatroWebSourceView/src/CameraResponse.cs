using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using VideoSource;

namespace Peldatro.WebSourceView
{
	/// <summary>
	/// The reply to a camera CGI request, read when the object is made. A body line "key=value"
	/// goes into BodyLines under the lower-cased key (root.brand.prodshortname, rtspport); a line
	/// without '=' is a key of its own ("admin:pwd:1", "Permission denied"). The first line of a
	/// key wins; BodyLinesStr keeps the whole body.
	/// </summary>
	public class CameraResponse
	{
		public HttpStatusCode ResponseCode { get; private set; }
		public Dictionary<string, string> ResponseHeaders { get; private set; }
		public string BodyLinesStr { get; private set; }
		public Hashtable BodyLines { get; private set; }
		/// <summary>
		/// The body lines came from NetCache; no request was sent.
		/// </summary>
		public bool IsCashed { get; private set; }

		public string this[string key]
		{
			get { return BodyLines[key.ToLower()] as string; }
		}

		private CameraResponse()
		{
			ResponseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			BodyLinesStr = "";
			BodyLines = new Hashtable();
		}

		public CameraResponse(HttpWebRequest request)
			: this(request, null)
		{
		}

		/// <summary>
		/// Requests that fail with no reply, or with an error status, throw
		/// CameraErrorResponseException with the WebException inside. A 401 is
		/// CameraUnauthorizedResponseException when isAuthUsed; otherwise it is returned with its
		/// headers, so the caller can answer the WWW-Authenticate challenge. With requestLifetime
		/// above 0, a reply to the same address registered in NetCache within that many seconds is
		/// used instead of a new request.
		/// </summary>
		public CameraResponse(HttpWebRequest request, ConString conString, int requestLifetime = 0, bool isAuthUsed = true)
			: this()
		{
			if (requestLifetime > 0)
			{
				Hashtable cached = NetCache.GetBodyLines(request, requestLifetime);
				if (cached != null)
				{
					ResponseCode = HttpStatusCode.OK;
					BodyLines = (Hashtable)cached.Clone();
					IsCashed = true;
					return;
				}
			}

			try
			{
				Read(request, conString, isAuthUsed);
			}
			catch
			{
				if (requestLifetime > 0)
					NetCache.RegisterFailedResponse(request);
				throw;
			}

			if (requestLifetime > 0)
				NetCache.RegisterSuccessResponse(request, (Hashtable)BodyLines.Clone());
		}

		/// <summary>
		/// Sends the requests in turn (a long query cut by HttpSource.GetWebRequest) and gathers
		/// their lines; ResponseCode is that of the last one.
		/// </summary>
		public CameraResponse(HttpWebRequest[] requests)
			: this()
		{
			foreach (HttpWebRequest request in requests)
			{
				Read(request, null, true);
			}
		}

		private void Read(HttpWebRequest request, ConString conString, bool isAuthUsed)
		{
			string ip = (conString != null) ? conString.ip : request.Address.Host;
			HttpWebResponse response = null;

			try
			{
				try
				{
					response = (HttpWebResponse)request.GetResponse();
				}
				catch (WebException e)
				{
					response = e.Response as HttpWebResponse;

					if (response == null)
					{
						throw new CameraErrorResponseException(ip, e.Message, e);
					}

					ReadResponse(response);

					if (response.StatusCode == HttpStatusCode.Unauthorized)
					{
						if (isAuthUsed)
						{
							throw new CameraUnauthorizedResponseException(ip, "401 Unauthorized" + (BodyLinesStr.Trim().Length > 0 ? ": " + BodyLinesStr.Trim() : ""), e);
						}
						return;
					}

					throw new CameraErrorResponseException(ip, (int)response.StatusCode + " " + response.StatusDescription + (BodyLinesStr.Trim().Length > 0 ? ": " + BodyLinesStr.Trim() : ""), e);
				}

				ReadResponse(response);
			}
			finally
			{
				if (response != null)
				{
					response.Close();
				}
			}
		}

		private void ReadResponse(HttpWebResponse response)
		{
			ResponseCode = response.StatusCode;

			foreach (string key in response.Headers.AllKeys)
			{
				ResponseHeaders[key] = response.Headers[key];
			}

			string body;
			using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.Default))
			{
				body = reader.ReadToEnd();
			}

			BodyLinesStr += body;

			foreach (string rawLine in body.Split('\n'))
			{
				string line = rawLine.Trim();
				if (line.Length == 0)
					continue;

				int eq = line.IndexOf('=');
				string key = (eq > 0) ? line.Substring(0, eq).Trim().ToLower() : line;

				if (!BodyLines.ContainsKey(key))
				{
					BodyLines.Add(key, (eq > 0) ? line.Substring(eq + 1).Trim() : line);
				}
			}
		}
	}
}
