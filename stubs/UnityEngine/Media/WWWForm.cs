// Stand-in for the Unity engine: WWWForm, the fields of a form post.
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Fields of a form post, sent as application/x-www-form-urlencoded.
    /// </summary>
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Adds a text field.
        /// </summary>
        public void AddField(string fieldName, string value)
        {
            _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
        }

        /// <summary>
        /// Adds a number field, written in invariant form.
        /// </summary>
        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Headers the form needs when posted.
        /// </summary>
        internal Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
            }
        }

        /// <summary>
        /// The encoded body: name=value pairs joined by '&amp;', each part URL-escaped.
        /// </summary>
        public byte[] data
        {
            get
            {
                StringBuilder body = new StringBuilder();
                foreach (KeyValuePair<string, string> pair in _fields)
                {
                    if (body.Length > 0)
                    {
                        body.Append('&');
                    }
                    body.Append(WebUtility.UrlEncode(pair.Key)).Append('=').Append(WebUtility.UrlEncode(pair.Value));
                }
                return Encoding.UTF8.GetBytes(body.ToString());
            }
        }
    }
}
