// Stand-in for the HTTP clock server (not rebuilt here): on loopback, any GET answers the time as Unix epoch seconds.
using System;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace StandIns
{
	public class ClockServer : LoopbackHttpServer
	{
		DateTime _time;
		readonly Stopwatch _sinceGiven = new Stopwatch();

		/// <summary>The time served (UTC): the time given, run on since it was given.</summary>
		public DateTime Time { get { return _time + _sinceGiven.Elapsed; } set { _time = value; _sinceGiven.Restart(); } }

		/// <param name="certificate">With its private key for HTTPS (the clock URL is https), or null for plain HTTP.</param>
		public ClockServer(X509Certificate2 certificate, DateTime time) : base(certificate, false)
		{
			Time = time;
		}

		protected override (int status, string contentType, byte[] body) Handle(Request request)
		{
			long seconds = (long)Math.Floor((Time.ToUniversalTime() - DateTime.UnixEpoch).TotalSeconds);
			return (200, "text/plain", Encoding.ASCII.GetBytes(seconds.ToString()));
		}
	}
}
