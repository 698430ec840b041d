/*
 * Tests the remote config download, the app's validated time and the A/B test parameters against
 * local servers that each test starts itself. Host names the game uses are redirected through
 * HostMap to loopback ports, and NtpClock's private server names and port are rewritten by
 * reflection. The constructor snapshots the server names and Dispose copies them back and clears
 * the map, so no redirection carries into the next test. Because the servers answer on their own
 * threads, Wait pumps game frames against the wall clock until a condition holds.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using BRIBEVEL;
using BRIBEVEL.Core.Ntp;
using BRIBEVEL.Modules;
using StandIns;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class RemoteConfigTests : GameTest
	{
		/// <summary>
		/// The JSON that ConfigServer serves, also the exact text expected in the PlayerPrefs
		/// cache.
		/// </summary>
		static readonly string ConfigFile = Path.Combine(AppContext.BaseDirectory, "Servers", "remote_config.json");
		static readonly FieldInfo NtpServers = typeof(NtpClock).GetField("srvs", BindingFlags.NonPublic | BindingFlags.Static);
		/// <summary>
		/// Copies the contents of the static array, since PointNtpAt writes host names into that
		/// same array in place.
		/// </summary>
		readonly string[] _ntpServers = ((string[])NtpServers.GetValue(null)).ToArray();
		readonly X509Certificate2 _serverCert;

		public RemoteConfigTests()
		{
			HostMap.Clear();
			// The file holds more than one certificate; the one with a private key serves TLS,
			// while the one without is what the HTTP clock test passes to HostMap.Trust.
			_serverCert = X509CertificateLoader.LoadPkcs12CollectionFromFile(Path.Combine(AppContext.BaseDirectory, "Servers", "server.p12"), "test").First(c => c.HasPrivateKey);
		}

		public override void Dispose()
		{
			// Writes the snapshot back into the array NtpClock holds instead of replacing the
			// field, so that array instance is kept.
			_ntpServers.CopyTo((string[])NtpServers.GetValue(null), 0);
			HostMap.Clear();
			base.Dispose();
		}

		/// <summary>Runs frames until cond holds, waiting on the wall clock for the servers' threads.</summary>
		static bool Wait(Func<bool> cond, double seconds = 20)
		{
			// Returns false on timeout instead of failing, so a test can assert either outcome, as
			// the no-server test does with a three-second limit; the sleep gives the server
			// threads time between frames.
			var clock = Stopwatch.StartNew();
			while (!cond())
			{
				if (clock.Elapsed.TotalSeconds > seconds)
					return false;
				Runner.Frame();
				Thread.Sleep(5);
			}
			return true;
		}

		/// <summary>
		/// Reads the private download flag of the live RemoteConfig object to tell when a download
		/// is still running.
		/// </summary>
		static bool Downloading => (bool)typeof(RemoteConfig).GetField("_downloading", BindingFlags.NonPublic | BindingFlags.Instance)
			.GetValue(UnityEngine.Object.FindObjectOfType<RemoteConfig>());

		ConfigServer StartServer(X509Certificate2 cert)
		{
			var server = new ConfigServer(cert, ConfigFile);
			// Start returns the listening port, and mapping the config host to it sends the game's
			// requests to this server.
			HostMap.Map("remote-config.example", "127.0.0.1:" + server.Start());
			return server;
		}

		/// <summary>Starts RemoteConfig as the game does and waits until its first download has ended.</summary>
		static void StartRemoteConfig()
		{
			RemoteConfig.Initialize();
			// Requiring frameCount above 1 lets at least one frame run, so the download has begun
			// before a false flag is taken to mean it has ended.
			Assert.True(Wait(() => Time.frameCount > 1 && !Downloading));
		}

		/// <summary>
		/// The downloaded config gives 3 here; with no download, as in the refused-server test, the
		/// value read is 1.
		/// </summary>
		static int MaxPopups() => RemoteConfigWrapper.GetAppRaterConfig(new AppRater.Config()).MaxPopupDisplay;

		[Fact]
		public void DownloadedConfig_IsServedAndCached()
		{
			using var server = StartServer(_serverCert);
			StartRemoteConfig();

			Assert.Equal(3, MaxPopups());
			Assert.Equal("planes_first", RemoteConfig.Get<ABTest.Config>("TFGABTests").tests[0].name);
			Assert.Equal(File.ReadAllText(ConfigFile), PlayerPrefs.GetString("RemoteConfig.CacheData"));
			Assert.NotNull(server.LastClientCertificate);
			Assert.Contains("platform=android", server.LastRequest);
			Assert.Contains("region=", server.LastRequest);
		}

		[Fact]
		public void ServerWithUnpinnedKey_IsRefused()
		{
			using var key = RSA.Create(2048);
			var request = new CertificateRequest("CN=remote-config.example", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
			// A certificate carrying the config host name but with a new key and issuer; the
			// asserts then require that no request reaches the server and nothing is cached.
			using var unsigned = request.Create(new X500DistinguishedName("CN=Other CA"), X509SignatureGenerator.CreateForRSA(key, RSASignaturePadding.Pkcs1),
				DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30), new byte[] { 1, 2, 3 });
			// Round-tripping through PFX yields a certificate whose private key the server can
			// use.
			using var unpinned = X509CertificateLoader.LoadPkcs12(unsigned.CopyWithPrivateKey(key).Export(X509ContentType.Pfx), null);
			using var server = StartServer(unpinned);
			StartRemoteConfig();

			Assert.Equal(0, server.RequestCount);
			Assert.Equal(1, MaxPopups());
			Assert.Equal("", PlayerPrefs.GetString("RemoteConfig.CacheData"));
		}

		[Fact]
		public void OfflineStart_KeepsCachedConfig()
		{
			// The first run caches the config while the server is up; after the server is disposed
			// and Restart, a start with nothing listening must still serve the cached values.
			using (StartServer(_serverCert))
				StartRemoteConfig();
			Restart();
			StartRemoteConfig();

			Assert.Equal(3, MaxPopups());
			Assert.Equal(File.ReadAllText(ConfigFile), PlayerPrefs.GetString("RemoteConfig.CacheData"));
		}

		/// <summary>Points NtpClock's server names at host and the clock created by AppDateTime at the port.</summary>
		static void PointNtpAt(string host, int port)
		{
			var servers = (string[])NtpServers.GetValue(null);
			for (int i = 0; i < servers.Length; i++)
				servers[i] = host;
			// The server names are static, while the port is an instance field of the clock that
			// AppDateTime holds, so each is set on its own target.
			typeof(NtpClock).GetField("m_port", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(AppDateTime.NtpClock, port);
		}

		[Fact]
		public void AppDateTime_ValidatesAgainstNtp()
		{
			var served = new DateTime(2031, 5, 6, 7, 8, 9, DateTimeKind.Utc);
			using var ntp = new NtpServer(served);
			// Points the HTTP clock host at port 1 on loopback, so only the NTP server can
			// validate the time.
			HostMap.Map("clock.example", "127.0.0.1:1");
			PointNtpAt("localhost", ntp.Start());

			Assert.True(Wait(() => AppDateTime.Validated));
			// The validated time follows the served instant rather than the machine clock, within
			// one minute.
			Assert.InRange(AppDateTime.UtcNow, served, served.AddMinutes(1));
		}

		[Fact]
		public void AppDateTime_ResumedAfterTheDeviceDateChanged_ValidatesAgain()
		{
			using var ntp = new NtpServer(new DateTime(2031, 5, 6, 7, 8, 9, DateTimeKind.Utc));
			HostMap.Map("clock.example", "127.0.0.1:1");
			PointNtpAt("localhost", ntp.Start());
			Assert.True(Wait(() => AppDateTime.Validated));

			// The device clock is set an hour on while the app is in the background.
			var bootTime = long.Parse(PlayerPrefs.GetString("DateChangedDetector_BootTime"));
			// Moving the stored boot time back an hour looks like a device date change made in the
			// background; the pause and resume that follow must lead to validation again.
			PlayerPrefs.SetString("DateChangedDetector_BootTime", (bootTime - TimeSpan.TicksPerHour).ToString());
			Runner.Broadcast("OnApplicationPause", true);
			Runner.Broadcast("OnApplicationPause", false);
			Assert.True(Wait(() => AppDateTime.Validated));
		}

		[Fact]
		public void AppDateTime_WithNoNtp_ValidatesAgainstTheHttpClock()
		{
			var served = new DateTime(2032, 1, 2, 3, 4, 5, DateTimeKind.Utc);
			var certificates = X509CertificateLoader.LoadPkcs12CollectionFromFile(Path.Combine(AppContext.BaseDirectory, "Servers", "server.p12"), "test");
			// Trusting the certificate without a private key from the same file lets the clock
			// server's TLS certificate be accepted.
			HostMap.Trust(certificates.First(c => !c.HasPrivateKey));
			using var clock = new ClockServer(_serverCert, served);
			HostMap.Map("clock.example", "127.0.0.1:" + clock.Start());
			// An unresolvable NTP name leaves the HTTP clock as the only source of time.
			PointNtpAt("ntp.invalid", 123);

			Assert.True(Wait(() => AppDateTime.Validated));
			Assert.InRange(AppDateTime.UtcNow, served, served.AddMinutes(1));
		}

		[Fact]
		public void AppDateTime_WithNoServer_StaysUnvalidated()
		{
			HostMap.Map("clock.example", "127.0.0.1:1");
			PointNtpAt("ntp.invalid", 123);

			// Three seconds are enough since nothing answers; Runner.Errors must stay empty, so
			// failed lookups are not logged as errors.
			Assert.False(Wait(() => AppDateTime.Validated, 3));
			Assert.Empty(Runner.Errors);
		}

		[Fact]
		public void EpochOfALocalTime_IsThatOfItsUtcTime()
		{
			var zone = Environment.GetEnvironmentVariable("TZ");
			Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
			TimeZoneInfo.ClearCachedData();
			try
			{
				// Under Tokyo's zone, UTC+9, converting 1900000000 to local time and back must
				// give 1900000000 again; setting TZ and clearing the cache makes .NET pick up the
				// zone, and the finally block restores it.
				Assert.Equal(1900000000, DateTimeExtensions.FromEpoch(1900000000).ToLocalTime().ToEpoch());
			}
			finally
			{
				Environment.SetEnvironmentVariable("TZ", zone);
				TimeZoneInfo.ClearCachedData();
			}
		}

		[Fact]
		public void ABTestInConfig_IsStoredAndSentBack()
		{
			using var server = StartServer(_serverCert);
			ABTest.Initialize();
			StartRemoteConfig();

			// The known tests are kept as Base64-encoded UTF-8 JSON.
			var stored = Encoding.UTF8.GetString(Convert.FromBase64String(PlayerPrefs.GetString("ABTest.KnowTests")));
			Assert.Contains("\"name\":\"planes_first\"", stored);
			Assert.True(PlayerPrefs.HasKey("ABTestLogEventABTestAttributionplanes_first2B"));

			Restart();
			ABTest.Initialize();
			StartRemoteConfig();
			// Both launches downloaded, and the second request sends the stored variant as
			// abt[planes_first]=2, with its brackets URL-encoded.
			Assert.Equal(2, server.RequestCount);
			Assert.Contains("abt%5Bplanes_first%5D=2", server.LastRequest);
		}

		class CustomABConfig : ABTest.IConfig
		{
			public NameValueCollection Sent;
			/// <summary>
			/// Get returns an empty config; the test only observes which parameters are passed to
			/// AddCustomParameters.
			/// </summary>
			public ABTest.Config Get() => new ABTest.Config();
			public void AddCustomParameters(NameValueCollection customParameters, bool update) => Sent = customParameters;
		}

		[Fact]
		public void ABTest_TakesACustomConfigAfterTheDefaultOne()
		{
			ABTest.Initialize();
			ABTest.DisableSpecificTest("planes_first");
			var custom = new CustomABConfig();
			ABTest.Initialize(custom);
			// A disabled test is sent as -1; the last Initialize puts the default config back for
			// later tests.
			Assert.Equal("-1", custom.Sent["abt[planes_first]"]);
			ABTest.Initialize();
		}
	}
}
