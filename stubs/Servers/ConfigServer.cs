// Stand-in for the remote config server (not rebuilt here): HTTPS on loopback, Basic credentials required,
// GET /config answers the contents of a JSON file.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace StandIns
{
	public class ConfigServer : LoopbackHttpServer
	{
		readonly string _jsonPath;
		readonly string _authorization;

		/// <summary>Path and query of the last request, e.g. "/config?platform=android&amp;abt%5Bx%5D=1".</summary>
		public string LastRequest { get; private set; }
		/// <summary>The client certificate the last request presented, or null.</summary>
		public X509Certificate2 LastClientCertificate { get; private set; }
		public int RequestCount { get; private set; }

		/// <param name="certificate">Server certificate with its private key (Servers/server.p12).</param>
		/// <param name="jsonPath">File served as the config; read on every request.</param>
		public ConfigServer(X509Certificate2 certificate, string jsonPath, string user = "rcuser", string password = "REMOTE_CONFIG_PASSWORD")
			: base(certificate, true)
		{
			_jsonPath = jsonPath;
			_authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
		}

		protected override (int status, string contentType, byte[] body) Handle(Request request)
		{
			lock (this)
			{
				LastRequest = request.Target;
				LastClientCertificate = request.ClientCertificate;
				RequestCount++;
			}
			if (!request.Headers.TryGetValue("Authorization", out var authorization) || authorization != _authorization)
				return (401, "text/plain", Encoding.UTF8.GetBytes("Unauthorized"));
			if (request.Method != "GET" || request.Path != "/config")
				return (404, "text/plain", Encoding.UTF8.GetBytes("Not Found"));
			return (200, "application/json", File.ReadAllBytes(_jsonPath));
		}
	}
}
