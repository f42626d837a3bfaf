/*
 * Builds the Authorization header value for HTTP requests to the recorder. The caller parses a
 * WWW-Authenticate header once with ParseWWWAuthenticateHead, keeps the dictionary, and passes it
 * to GetAuthorizationHeadValue for each request. The digest path writes the running nonce count
 * back into that same dictionary, so repeated calls send increasing nc values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using VideoSource;

namespace Peldatro.BDRSeries
{
    /// <summary>
    /// Answers the recorder's WWW-Authenticate challenge: Basic, or Digest (RFC 2617, MD5, qop auth).
    /// The parsed challenge is kept in the device's shared AuthParams.
    /// </summary>
    internal static class HttpAuthentication
    {
        private const string SchemeKey = "scheme";
        private const string CountKey = "nc";

        /// <summary>
        /// "Digest realm="x", nonce="y", qop="auth"" gives scheme=digest, realm=x, nonce=y, qop=auth.
        /// </summary>
        public static Dictionary<string, string> ParseWWWAuthenticateHead(string head)
        {
            var result = new Dictionary<string, string>();
            head = head.Trim();
            int space = head.IndexOf(' ');
            // The scheme is lowercased so the comparisons with "basic" and "digest" below ignore
            // case. A header with no space is all scheme and has no parameters.
            result[SchemeKey] = (space < 0 ? head : head.Substring(0, space)).ToLower();

            int i = space < 0 ? head.Length : space;
            while (i < head.Length)
            {
                int eq = head.IndexOf('=', i);
                if (eq < 0)
                    break;
                // Separators left over from the previous pair are trimmed off the key. Keys are
                // lowercased, and values are kept as sent.
                string key = head.Substring(i, eq - i).Trim(' ', ',').ToLower();
                string value;
                i = eq + 1;
                if (i < head.Length && head[i] == '"')
                {
                    // A quoted value runs to the next quote, with no escape handling. An
                    // unterminated quote takes the rest of the header.
                    int end = head.IndexOf('"', i + 1);
                    if (end < 0)
                        end = head.Length;
                    value = head.Substring(i + 1, end - i - 1);
                    i = end + 1;
                }
                else
                {
                    int end = head.IndexOf(',', i);
                    if (end < 0)
                        end = head.Length;
                    value = head.Substring(i, end - i).Trim();
                    i = end;
                }
                // A repeated key overwrites the earlier value.
                result[key] = value;
            }
            return result;
        }

        public static string GetAuthorizationHeadValue(Dictionary<string, string> authParams, ConString conString, string uri, string method)
        {
            string scheme;
            authParams.TryGetValue(SchemeKey, out scheme);

            if (scheme == "basic")
                return "Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(conString.login + ":" + conString.password));
            // Any other scheme, or none, yields null, meaning no header is sent.
            if (scheme != "digest")
                return null;

            string realm, nonce, qop, opaque;
            authParams.TryGetValue("realm", out realm);
            authParams.TryGetValue("nonce", out nonce);
            authParams.TryGetValue("qop", out qop);
            authParams.TryGetValue("opaque", out opaque);

            string ha1 = Md5(conString.login + ":" + realm + ":" + conString.password);
            string ha2 = Md5(method + ":" + uri);
            var value = new StringBuilder();
            value.AppendFormat("Digest username=\"{0}\", realm=\"{1}\", nonce=\"{2}\", uri=\"{3}\"", conString.login, realm, nonce, uri);

            // qop may list several options such as "auth,auth-int"; the counted response form is
            // used only when auth is among them.
            if (qop != null && qop.Split(',').Any(q => q.Trim() == "auth"))
            {
                string count;
                authParams.TryGetValue(CountKey, out count);
                // nc is stored as eight hex digits and parsed back in base 16: a stored 00000009
                // becomes 0000000a on the next call. A missing count starts at 00000001.
                count = ((count == null ? 0 : Convert.ToInt32(count, 16)) + 1).ToString("x8");
                authParams[CountKey] = count;
                // A fresh client nonce per request: a GUID as 32 hex characters without dashes.
                string cnonce = Guid.NewGuid().ToString("N");
                value.AppendFormat(", qop=auth, nc={0}, cnonce=\"{1}\", response=\"{2}\"", count, cnonce,
                    Md5(ha1 + ":" + nonce + ":" + count + ":" + cnonce + ":auth:" + ha2));
            }
            else
            {
                // Without an auth qop, the response hashes only HA1, the nonce and HA2.
                value.AppendFormat(", response=\"{0}\"", Md5(ha1 + ":" + nonce + ":" + ha2));
            }

            // opaque is echoed back unchanged when the challenge carried one.
            if (opaque != null)
                value.AppendFormat(", opaque=\"{0}\"", opaque);
            return value.ToString();
        }

        private static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                var hex = new StringBuilder();
                // Lowercase hex of the 16-byte hash, two characters per byte.
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
                    hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }
    }
}
