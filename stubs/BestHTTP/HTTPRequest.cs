// Stand-in for BestHTTP's HTTPRequest (the SDK is not rebuilt here): the request src/ builds, sent with HttpClient
// through StandIns.HostMap; the callback runs on the frame loop (UnityEngine.Runner.Post).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using BestHTTP.Authentication;
using StandIns;

namespace BestHTTP
{
	public enum HTTPMethods { Get, Post, Put, Patch }

	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	public class HTTPRequest
	{
		readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public Uri Uri { get; private set; }
		public HTTPMethods MethodType { get; set; }
		public byte[] RawData { get; set; }
		public Credentials Credentials { get; set; }
		public X509Certificate ClientCertificate { get; set; }
		public OnRequestFinishedDelegate Callback { get; set; }
		/// <summary>Replaces default validation: every handler must accept the server's certificate.</summary>
		public event Func<HTTPRequest, X509Certificate, X509Chain, bool> CustomCertificationValidator;

		public HTTPRequest(Uri uri)
		{
			Uri = uri;
		}

		public void SetHeader(string name, string value)
		{
			_headers[name] = value;
		}

		public void Send()
		{
			// Send returns nothing in this stub, unlike BestHTTP, whose Send returns the request
			// so that calls can be chained.
			Task.Run(SendAsync);
		}

		async Task SendAsync()
		{
			HTTPResponse response = null;
			try
			{
				var handler = HostMap.CreateHandler();
				handler.ConnectTimeout = TimeSpan.FromSeconds(20);
				var validators = CustomCertificationValidator;
				if (validators != null)
					handler.SslOptions.RemoteCertificateValidationCallback = (sender, cert, chain, errors) => cert != null &&
						validators.GetInvocationList().All(v => ((Func<HTTPRequest, X509Certificate, X509Chain, bool>)v)(this, cert, chain));
				if (ClientCertificate != null)
					handler.SslOptions.ClientCertificates = new X509CertificateCollection { ClientCertificate };
				using (var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(60) })
				using (var message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri))
				{
					if (RawData != null)
						message.Content = new ByteArrayContent(RawData);
					foreach (var h in _headers)
						if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null)
						{
							message.Content.Headers.Remove(h.Key);
							message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
					if (Credentials != null && Credentials.Type == AuthenticationTypes.Basic)
						message.Headers.Authorization = new AuthenticationHeaderValue("Basic",
							Convert.ToBase64String(Encoding.UTF8.GetBytes(Credentials.UserName + ":" + Credentials.Password)));
					using (var reply = await client.SendAsync(message))
					{
						var data = await reply.Content.ReadAsByteArrayAsync();
						response = new HTTPResponse((int)reply.StatusCode, data, reply.Headers.Concat(reply.Content.Headers));
					}
				}
			}
			catch (Exception e)
			{
				// A failure is only logged here and the callback gets a null response, unlike
				// BestHTTP, which also keeps the exception on the request and marks its state as
				// an error.
				UnityEngine.Debug.LogWarning("HTTPRequest " + Uri + " failed: " + e.GetBaseException().Message);
			}
			UnityEngine.Runner.Post(() => Callback?.Invoke(this, response));
		}
	}
}
