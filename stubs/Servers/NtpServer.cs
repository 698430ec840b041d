// Stand-in for an NTP server (not rebuilt here): UDP on 127.0.0.1, answers each client packet with a server
// packet (mode 4) whose timestamps hold a given time.
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace StandIns
{
	public class NtpServer : IDisposable
	{
		readonly int _port;
		UdpClient _udp;

		DateTime _time;
		readonly Stopwatch _sinceGiven = new Stopwatch();

		/// <summary>The time served (UTC): the time given, run on since it was given.</summary>
		public DateTime Time { get { return _time + _sinceGiven.Elapsed; } set { _time = value; _sinceGiven.Restart(); } }
		public int Port { get; private set; }

		public NtpServer(DateTime time, int port = 0)
		{
			Time = time;
			_port = port;
		}

		/// <summary>Listens on 127.0.0.1 at the given port (0: a free one) and returns it.</summary>
		public int Start()
		{
			_udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, _port));
			Port = ((IPEndPoint)_udp.Client.LocalEndPoint).Port;
			_ = Loop(_udp);
			return Port;
		}

		public void Stop()
		{
			_udp?.Dispose();
			_udp = null;
		}

		public void Dispose() => Stop();

		async Task Loop(UdpClient udp)
		{
			while (true)
			{
				UdpReceiveResult received;
				try { received = await udp.ReceiveAsync(); }
				catch (ObjectDisposedException) { return; }
				catch (SocketException) { if (udp.Client == null) return; continue; }
				var query = received.Buffer;
				if (query.Length < 48 || (query[0] & 7) != 3)
					continue;
				var reply = new byte[48];
				reply[0] = (byte)(query[0] & 0x38 | 4); // LI 0, the client's version, mode 4 (server)
				reply[1] = 1; // stratum: primary reference
				reply[2] = query[2];
				reply[3] = 0xEC; // precision 2^-20 s
				reply[12] = (byte)'L'; reply[13] = (byte)'O'; reply[14] = (byte)'C'; reply[15] = (byte)'L';
				var now = Timestamp(Time);
				Array.Copy(now, 0, reply, 16, 8); // reference
				Array.Copy(query, 40, reply, 24, 8); // originate = the client's transmit
				Array.Copy(now, 0, reply, 32, 8); // receive
				Array.Copy(now, 0, reply, 40, 8); // transmit
				try { await udp.SendAsync(reply, reply.Length, received.RemoteEndPoint); }
				catch (Exception) { }
			}
		}

		/// <summary>NTP timestamp: big-endian seconds since 1900-01-01 and a 32-bit fraction.</summary>
		static byte[] Timestamp(DateTime time)
		{
			long ticks = (time.ToUniversalTime() - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks;
			ulong seconds = (ulong)(ticks / TimeSpan.TicksPerSecond);
			ulong fraction = (ulong)(ticks % TimeSpan.TicksPerSecond) * 0x100000000UL / TimeSpan.TicksPerSecond;
			ulong value = seconds << 32 | fraction;
			var bytes = BitConverter.GetBytes(value);
			if (BitConverter.IsLittleEndian)
				Array.Reverse(bytes);
			return bytes;
		}
	}
}
