// Setting of the HTTP stand-ins (BestHTTP, UnityWebRequest): points the code's server names at loopback stand-ins
// and names extra trusted root certificates for default certificate validation.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace StandIns
{
	public static class HostMap
	{
		static readonly Dictionary<string, string> _map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		static readonly X509Certificate2Collection _roots = new X509Certificate2Collection();

		/// <summary>Loads "host=127.0.0.1:port;..." from the STANDINS_HOSTMAP environment variable.</summary>
		static HostMap()
		{
			foreach (var pair in (Environment.GetEnvironmentVariable("STANDINS_HOSTMAP") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
			{
				var kv = pair.Split('=', 2);
				if (kv.Length == 2)
					Map(kv[0].Trim(), kv[1].Trim());
			}
		}

		/// <summary>Connections to host (any port) go to hostAndPort ("127.0.0.1:5000"; no port keeps the URL's).</summary>
		public static void Map(string host, string hostAndPort)
		{
			lock (_map) _map[host] = hostAndPort;
		}

		/// <summary>Trusts a root certificate (e.g. the test CA) in default validation.</summary>
		public static void Trust(X509Certificate2 root)
		{
			lock (_map) _roots.Add(root);
		}

		public static void Clear()
		{
			lock (_map) { _map.Clear(); _roots.Clear(); }
		}

		/// <summary>The end point a connection to the URL's host and port really goes to.</summary>
		public static DnsEndPoint Resolve(Uri uri) => Resolve(uri.IdnHost, uri.Port);

		static DnsEndPoint Resolve(string host, int port)
		{
			string target;
			lock (_map)
				if (!_map.TryGetValue(host, out target))
					return new DnsEndPoint(host, port);
			int colon = target.LastIndexOf(':');
			return colon < 0 ? new DnsEndPoint(target, port) : new DnsEndPoint(target.Substring(0, colon), int.Parse(target.Substring(colon + 1)));
		}

		/// <summary>A handler whose connections follow the map; the request keeps its URL, Host header and TLS server name.</summary>
		public static SocketsHttpHandler CreateHandler()
		{
			var handler = new SocketsHttpHandler { UseProxy = false, UseCookies = false };
			handler.ConnectCallback = async (context, token) =>
			{
				var ep = Resolve(context.DnsEndPoint.Host, context.DnsEndPoint.Port);
				var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
				try
				{
					await socket.ConnectAsync(ep, token);
					return new NetworkStream(socket, true);
				}
				catch
				{
					socket.Dispose();
					throw;
				}
			};
			handler.SslOptions.RemoteCertificateValidationCallback = (s, c, ch, e) => DefaultValidate(c, e);
			return handler;
		}

		/// <summary>System validation, where a chain to a trusted root also passes.</summary>
		public static bool DefaultValidate(X509Certificate certificate, SslPolicyErrors errors)
		{
			if (errors == SslPolicyErrors.None)
				return true;
			if (errors != SslPolicyErrors.RemoteCertificateChainErrors || certificate == null)
				return false;
			using (var chain = new X509Chain())
			{
				chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
				chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
				lock (_map)
				{
					if (_roots.Count == 0)
						return false;
					chain.ChainPolicy.CustomTrustStore.AddRange(_roots);
				}
				return chain.Build(new X509Certificate2(certificate));
			}
		}
	}
}
