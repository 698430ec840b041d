// The start: the part the Unity player plays when the game launches, and no more.
// Usage: Start [persistentDataPath (default ./userdata)] [seconds to run (default 10)]
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using BRIBEVEL;
using BRIBEVEL.Core.Ntp;
using StandIns;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	/// <summary>The scene the player opens at launch (the first scene of the build).</summary>
	const string FirstScene = "Main";
	/// <summary>The bundle identifier of the player settings, in the family of the app-store product ids.</summary>
	const string BundleIdentifier = "com.bribevel.flight";

	static int Main(string[] args)
	{
		Application.persistentDataPath = Path.GetFullPath(args.Length > 0 ? args[0] : "./userdata");
		Directory.CreateDirectory(Application.persistentDataPath);
		float seconds = args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 10f;

		// The device's world holds the game's servers: their loopback stand-ins, the game's names pointed at them.
		string servers = Path.Combine(AppContext.BaseDirectory, "Servers");
		var certificates = X509CertificateLoader.LoadPkcs12CollectionFromFile(Path.Combine(servers, "server.p12"), "test");
		var certificate = certificates.First(c => c.HasPrivateKey);
		HostMap.Trust(certificates.First(c => !c.HasPrivateKey));
		using var config = new ConfigServer(certificate, Path.Combine(servers, "remote_config.json"));
		HostMap.Map("remote-config.example", "127.0.0.1:" + config.Start());
		using var clock = new ClockServer(certificate, DateTime.UtcNow);
		HostMap.Map("clock.example", "127.0.0.1:" + clock.Start());
		using var ntp = new NtpServer(DateTime.UtcNow);
		Array.Fill((string[])typeof(NtpClock).GetField("srvs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null), "localhost");

		Launch();
		// The clock made at launch syncs in the first frame: on the NTP responder's port.
		typeof(NtpClock).GetField("m_port", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(AppDateTime.NtpClock, ntp.Start());
		// The frames at the player's pace: each waits for its time on the wall clock, on which the servers answer.
		var wallClock = System.Diagnostics.Stopwatch.StartNew();
		for (int frame = 1; frame <= Math.Ceiling(seconds / Runner.FrameTime); frame++)
		{
			Runner.Frame();
			var wait = TimeSpan.FromSeconds(frame * Runner.FrameTime) - wallClock.Elapsed;
			if (wait > TimeSpan.Zero) Thread.Sleep(wait);
		}
		Debug.Log(AppDateTime.Validated ? "Server time validated: " + AppDateTime.UtcNow.ToString("u") : "Server time not validated");
		Runner.Quit();
		return 0;
	}

	/// <summary>
	/// Unity's launch order: the player settings' identifier set, the BeforeSceneLoad initializers, the first
	/// scene loaded with its root object (App, from Resources "App" as AutoLoadSingleton&lt;App&gt;.Create does)
	/// awake, then the AfterSceneLoad initializers. No frame runs yet: the first one calls Start.
	/// </summary>
	public static void Launch()
	{
		Application.identifier = BundleIdentifier;
		Assembly game = typeof(BRIBEVEL.Singleton<>).Assembly;
		RunInitializers(game, RuntimeInitializeLoadType.BeforeSceneLoad);
		Runner.LoadFirstScene(FirstScene);
		Type app = game.GetType("App");
		if (app != null)
		{
			typeof(BRIBEVEL.AutoLoadSingleton<>).MakeGenericType(app).GetMethod("Create").Invoke(null, null);
		}
		RunInitializers(game, RuntimeInitializeLoadType.AfterSceneLoad);
	}

	/// <summary>Runs the game assembly's [RuntimeInitializeOnLoadMethod] methods of one load type.</summary>
	static void RunInitializers(Assembly game, RuntimeInitializeLoadType when)
	{
		var methods = game.GetTypes()
			.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			.Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == when);
		foreach (var method in methods)
		{
			method.Invoke(null, null);
		}
	}
}
