// Stand-in for BestHTTP's HTTPResponse (the SDK is not rebuilt here): status, body and headers of a finished request.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BestHTTP
{
	public class HTTPResponse
	{
		readonly Dictionary<string, List<string>> _headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
		string _text;

		public int StatusCode { get; private set; }
		public byte[] Data { get; private set; }
		public string DataAsText => Data == null ? string.Empty : _text ?? (_text = Encoding.UTF8.GetString(Data));

		internal HTTPResponse(int statusCode, byte[] data, IEnumerable<KeyValuePair<string, IEnumerable<string>>> headers)
		{
			StatusCode = statusCode;
			Data = data;
			foreach (var h in headers)
			{
				if (!_headers.TryGetValue(h.Key, out var values))
					_headers[h.Key] = values = new List<string>();
				values.AddRange(h.Value);
			}
		}

		public string GetFirstHeaderValue(string name) => _headers.TryGetValue(name, out var values) ? values.FirstOrDefault() : null;
	}
}
