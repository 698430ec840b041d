/*
 * Sends JSON HTTP requests through BestHTTP with certificate pinning and optional
 * client-certificate and Basic authentication. The static constructor loads a client certificate
 * and the accepted server certificates from Resources once. Every public verb builds its request
 * with CreateRequest and passes it to GetResponse. GetResponse attaches the pinning validator and
 * client certificate, wraps the caller's callback and sends the request. Each rejection and each
 * completed request is logged to a monitor that is created on first use. Response wraps the status
 * code and body and caches text and texture views of the body.
 */
namespace BRIBEVEL.Modules
{
	using BestHTTP;
	using BestHTTP.Authentication;
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Linq;
	using System.Net.Cache;
	using System.Net.Security;
	using System.Security.Cryptography.X509Certificates;
	using System.Text;
	using System.Text.RegularExpressions;
	using UnityEngine;

	public static class SecureNetworking
	{
		private static string[] m_certificatesPaths = new string[] { "Certificates/bribevel.cer", "Certificates/bribevel_test_ca.cer"};
		/// <summary>
		/// Path to the ceertificate used for client authentication against the server.
		/// </summary>
		private const string m_certificatesClientPath = "Certificates/client.p12";

		private static Monitor _monitor = null;
		private static IList<X509Certificate> m_certificates; //Accepted server certificates
		private static X509Certificate m_certificatesClient; //Client certificate for server authentication

		static SecureNetworking ()
		{
			// Every asset must exist. A missing one makes the bytes read fail here, and the whole
			// class then cannot be used.
			m_certificatesClient = new X509Certificate(Resources.Load<TextAsset>(m_certificatesClientPath).bytes, "CLIENT_CERTIFICATE_PASSWORD", X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable);
			// ToArray reads the resources once here, instead of lazily on every validation.
			m_certificates = m_certificatesPaths.Select(cp => new X509Certificate (Resources.Load<TextAsset> (cp).bytes)).ToArray();
		}

		/// <summary>
		/// Sends a conecction to the requested url to receive data.
		/// </summary>
		public static void Get (string url, string path, string login = null, string password = null, Action<Response> callback = null, NameValueCollection queryParameters = null)
		{
			GetResponse(CreateRequest (url, path, HTTPMethods.Get, login, password, null, queryParameters), callback);
		}

		/// <summary>
		/// Sends a conecction to the requested url to create some from the given data.
		/// </summary>
		public static void Post (string url, string path, string login = null, string password = null, byte[] data = null, Action<Response> callback = null, NameValueCollection queryParameters = null)
		{
			var request = CreateRequest (url, path, HTTPMethods.Post, login, password, data, queryParameters);
			request.RawData = data;
			GetResponse(request, callback);
		}

		/// <summary>
		/// Sends a conecction to the requested url to modify some data.
		/// </summary>
		public static void Put (string url, string path, string login = null, string password = null, IDictionary<string, string> parameters = null, Action<Response> callback = null, NameValueCollection queryParameters = null)
		{
			// The dictionary becomes a flat JSON object body, and a null dictionary sends an empty
			// object.
			GetResponse(CreateRequest (url, path, HTTPMethods.Put, login, password, DictionaryToDataArray (parameters), queryParameters), callback);
		}

		/// <summary>
		/// Sends a conecction to the requested url to modify some data.
		/// </summary>
		public static void Patch (string url, string path, string login = null, string password = null, IDictionary<string, string> parameters = null, Action<Response> callback = null, NameValueCollection queryParameters = null)
		{
			GetResponse(CreateRequest (url, path, HTTPMethods.Patch, login, password, DictionaryToDataArray (parameters), queryParameters), callback);
		}

		/// <summary>
		/// Sends a conecction to the requested url to create some data from the given dictionary.
		/// </summary>
		public static void Post (string url, string path, string login = null, string password = null, IDictionary<string, string> parameters = null, Action<Response> callback = null, NameValueCollection queryParameters = null)
		{
			Post (url, path, login, password, DictionaryToDataArray (parameters), callback, queryParameters);
		}

		/// <summary>
		/// Builds one JSON object whose values are all strings. Example: name a"b and id 7 give
		/// {"name":"a\"b","id":"7"}. The emptiness check adds a comma only after the first pair,
		/// because every pair leaves at least its quotes.
		/// </summary>
		private static byte[] DictionaryToDataArray(IDictionary<string, string> parameters) {
			string parametersAsString = string.Empty;
			if (parameters != null) {
				foreach (var keyValue in parameters) {
					if (!string.IsNullOrEmpty (parametersAsString)) {
						parametersAsString += ",";
					}
					parametersAsString += "\"" + EscapeJson (keyValue.Key) + "\":\"" + EscapeJson (keyValue.Value) + "\"";
				}
			}
			return Encoding.UTF8.GetBytes ("{" + parametersAsString + "}");
		}

		/// <summary>
		/// Escapes backslash first, so the added escapes are not doubled, then double quote, then
		/// control characters as \uXXXX; a null key or value is concatenated as an empty string.
		/// </summary>
		private static string EscapeJson(string text) {
			if (text == null)
				return text;
			return Regex.Replace (text.Replace ("\\", "\\\\").Replace ("\"", "\\\""), "[\\u0000-\\u001f]", m => "\\u" + ((int)m.Value[0]).ToString ("x4"));
		}

		private static void GetResponse(HTTPRequest request, Action<Response> callback) {

			// With no server certificates loaded, the request is never sent. The exception reaches
			// the caller at once and callback is never invoked.
			if (m_certificates != null && m_certificates.Count > 0) {
					//Authentication by custom verification delegate
				request.CustomCertificationValidator += CustomCertificateValidator;
				if (m_certificatesClient != null) {
					request.ClientCertificate = m_certificatesClient;
				}

				// Taken before Send, so the logged duration covers the full round trip up to the
				// callback.
				DateTime sentTime = AppDateTime.UtcNow;
				request.Callback = (originalRequest, response) => {
					// A null response is passed on as a null Response. The caller's callback runs
					// before the monitor log, so an exception from it skips that log.
					if (callback != null)
						callback.Invoke (response != null ? new Response(response.StatusCode, response.Data) : null);

					// Log http call info
					var parameters = new Dictionary<string, string>
					{
						{ "url", originalRequest.Uri.AbsoluteUri },
						{ "method", originalRequest.MethodType.ToString() },
						{ "statusCode", response != null ? response.StatusCode.ToString() : "null" },
						{ "duration", ((int)(AppDateTime.UtcNow - sentTime).TotalMilliseconds).ToString() }
					};
					// contentLength is logged only for requests that carry a body.
					if (originalRequest.RawData != null) {
						parameters.Add ("contentLength", originalRequest.RawData.Length.ToString ());
					}
					LogMonitorEvent ("request", parameters);
				};
				request.Send();

			} else {
				LogMonitorEvent ("noServerCertificates");
				throw new Exception ("SecureNetwokring Exception: No server certificates found. Cannot verify server!");
			}
		}

		private static HTTPRequest CreateRequest(string url, string path, HTTPMethods method, string login = null, string password = null, byte[] content = null, NameValueCollection queryParameters = null) {

			// Example: url api with path /v1/items/ gives api/v1/items. A path without a leading
			// slash keeps any trailing slash.
			if (!url.EndsWith("/"))
				url += "/";

			if (path.StartsWith("/")) {
				path = path.TrimStart('/');
				path = path.TrimEnd('/');
			}
			if (queryParameters != null) {

				// Every value of every key is expanded, null or empty values are dropped, and keys
				// and values are percent-encoded. Example: q with values a b and an empty string,
				// plus n with 2, gives ?q=a%20b&n=2. If every value is dropped, a bare ? is still
				// appended.
				var parameters = queryParameters.AllKeys
					.SelectMany (key => queryParameters.GetValues(key) ?? new string[] {}, (key, value) => new { key, value })
					.Where (a => !string.IsNullOrEmpty (a.value))
					.Select (a => Uri.EscapeDataString (a.key) + "=" + Uri.EscapeDataString (a.value))
					.ToArray();

				path += "?" + string.Join ("&", parameters);
			}

			var request = new HTTPRequest (new Uri (url + path));
			request.MethodType = method;
			// The JSON content type is set on every request, GET requests included.
			request.SetHeader ("Content-Type", "application/json; charset=UTF-8");

			// Basic credentials are attached only when both login and password are non-empty.
			if (!string.IsNullOrEmpty (login) && !string.IsNullOrEmpty (password)) {
				request.Credentials = new Credentials (AuthenticationTypes.Basic, login, password);
			}

			if (content != null) {
				request.RawData = content;
			}

			return request;
		}

		/// <summary>
		/// Rejects a certificate whose subject and issuer common names are equal. Otherwise it
		/// accepts only a certificate whose public key bytes equal those of one of the loaded
		/// certificates.
		/// </summary>
		private static bool CustomCertificateValidator(HTTPRequest serverRequest, X509Certificate serverCertificate, X509Chain chain)
		{
			var serverSubject = GetSubjectCommonName(serverCertificate.Subject);
			var serverIssuer = GetSubjectCommonName(serverCertificate.Issuer);
			//Reject self signed certificate
			if (serverSubject == serverIssuer) {
				LogMonitorEvent ("selfSignedCertificate");
				return false;
			}

			var serverPublicKey = serverCertificate.GetPublicKey ();
			if (m_certificates != null && m_certificates.Any(c => serverPublicKey.SequenceEqual(c.GetPublicKey()))) {
				return true;
			}

			LogMonitorEvent ("certificateDenied");
			return false;
		}

		/// <summary>
		/// Takes the first comma-separated part that contains CN= and returns the text after its
		/// last equals sign. Example: CN=server, O=Org gives server.
		/// </summary>
		private static string GetSubjectCommonName(string subject) {
			var subjectParts = subject.Split (',');
			if (subjectParts.Length > 0) {
				return subjectParts.First (s => s.Contains ("CN=")).Split ('=').LastOrDefault ();
			}
			return null;
		}

		private static void LogMonitorEvent(string eventId, IDictionary<string, string> parameters = null)
		{
			// Created on the first event and reused for all later ones.
			if (_monitor == null)
				_monitor = new Monitor ("SecureNetworking");

			_monitor.LogEvent (eventId, parameters);
		}

		/// <summary>
		/// Fixed after construction, apart from the two caches the getters fill in.
		/// </summary>
		public class Response
		{
			private string dataAsText;
			private Texture2D texture;
			public byte[] Data { get; private set; }
			public int StatusCode { get; private set; }

			public bool IsSuccess
			{
				get
				{
					// Example: 200 and 204 succeed, and 304 also counts as success, while 301 and
					// 404 do not.
					return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304;
				}
			}

			public string DataAsText
			{
				get
				{
					if (Data == null)
						return string.Empty;

					// Empty decoded text is not cached, so an empty body is decoded again on every
					// read.
					if (!string.IsNullOrEmpty(dataAsText))
						return dataAsText;

					return dataAsText = Encoding.UTF8.GetString(Data, 0, Data.Length);
				}
			}

			public Texture2D DataAsTexture2D
			{
				get
				{
					if (Data == null)
						return null;

					if (texture != null)
						return texture;

					// The 0 by 0 size is a placeholder, since LoadImage resizes the texture to the
					// decoded image. Later reads return this same texture.
					texture = new Texture2D(0, 0, TextureFormat.ARGB32, false);
					texture.LoadImage(Data);
					return texture;
				}
			}

			public Response(int statusCode, byte[] data)
			{
				Data = data;
				StatusCode = statusCode;
			}
		}
	}
}
