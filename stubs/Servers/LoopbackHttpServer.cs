// Base of the loopback server stand-ins tests start (remote config, HTTP clock): TcpListener on 127.0.0.1,
// optional TLS with a given certificate, one HTTP/1.1 request per connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace StandIns
{
	public abstract class LoopbackHttpServer : IDisposable
	{
		protected class Request
		{
			public string Method, Target;
			public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			public byte[] Body;
			public X509Certificate2 ClientCertificate;
			public string Path => Target.Split('?')[0];
		}

		readonly X509Certificate2 _certificate;
		readonly bool _askClientCertificate;
		TcpListener _listener;

		public int Port { get; private set; }

		/// <param name="certificate">With its private key: HTTPS; null: plain HTTP.</param>
		protected LoopbackHttpServer(X509Certificate2 certificate, bool askClientCertificate)
		{
			_certificate = certificate;
			_askClientCertificate = askClientCertificate;
		}

		/// <summary>Listens on 127.0.0.1 (port 0: a free one) and returns the port.</summary>
		public int Start(int port = 0)
		{
			_listener = new TcpListener(IPAddress.Loopback, port);
			_listener.Start();
			Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
			_ = AcceptLoop(_listener);
			return Port;
		}

		public void Stop()
		{
			_listener?.Stop();
			_listener = null;
		}

		public void Dispose() => Stop();

		protected abstract (int status, string contentType, byte[] body) Handle(Request request);

		async Task AcceptLoop(TcpListener listener)
		{
			while (true)
			{
				TcpClient client;
				try { client = await listener.AcceptTcpClientAsync(); }
				catch (Exception) { return; }
				_ = Serve(client);
			}
		}

		async Task Serve(TcpClient client)
		{
			using (client)
			{
				try
				{
					Stream stream = client.GetStream();
					X509Certificate2 clientCertificate = null;
					if (_certificate != null)
					{
						var ssl = new SslStream(stream, false);
						await ssl.AuthenticateAsServerAsync(new SslServerAuthenticationOptions
						{
							ServerCertificate = _certificate,
							ClientCertificateRequired = _askClientCertificate,
							RemoteCertificateValidationCallback = (s, c, ch, e) => true,
						});
						if (ssl.RemoteCertificate != null)
							clientCertificate = new X509Certificate2(ssl.RemoteCertificate);
						stream = ssl;
					}
					var request = await Read(stream);
					if (request == null)
						return;
					request.ClientCertificate = clientCertificate;
					var (status, contentType, body) = Handle(request);
					// The reason phrase is the HttpStatusCode enum name, so 404 is sent as
					// "NotFound" rather than the standard "Not Found".
					var head = "HTTP/1.1 " + status + " " + (HttpStatusCode)status + "\r\nContent-Type: " + contentType +
						"\r\nContent-Length: " + body.Length + "\r\n" + (status == 401 ? "WWW-Authenticate: Basic realm=\"stand-in\"\r\n" : "") +
						"Connection: close\r\n\r\n";
					await stream.WriteAsync(Encoding.ASCII.GetBytes(head));
					await stream.WriteAsync(body);
					await stream.FlushAsync();
				}
				catch (Exception)
				{
					// A client that refuses the certificate or drops the connection ends only this connection.
				}
			}
		}

		static async Task<Request> Read(Stream stream)
		{
			var buffer = new List<byte>();
			var one = new byte[1];
			while (buffer.Count < 4 || buffer[buffer.Count - 4] != '\r' || buffer[buffer.Count - 3] != '\n' || buffer[buffer.Count - 2] != '\r' || buffer[buffer.Count - 1] != '\n')
			{
				if (buffer.Count > 65536 || await stream.ReadAsync(one, 0, 1) == 0)
					return null;
				buffer.Add(one[0]);
			}
			var lines = Encoding.ASCII.GetString(buffer.ToArray()).Split("\r\n");
			var first = lines[0].Split(' ');
			if (first.Length < 3)
				return null;
			var request = new Request { Method = first[0], Target = first[1] };
			foreach (var line in lines[1..])
			{
				int colon = line.IndexOf(':');
				if (colon > 0)
					request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
			}
			// Only Content-Length sizes the body, so a request sent with chunked transfer encoding
			// has its body left unread, unlike a full HTTP/1.1 server.
			request.Body = new byte[request.Headers.TryGetValue("Content-Length", out var length) ? int.Parse(length) : 0];
			await stream.ReadExactlyAsync(request.Body);
			return request;
		}
	}
}
