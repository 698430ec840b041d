// The start: the part the Unity player plays when the game launches, and no more.
// Usage: Start [persistentDataPath (default ./userdata)] [seconds to run (default 10)]
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	/// <summary>The scene the player opens at launch (the first scene of the build).</summary>
	const string FirstScene = "Main";

	static int Main(string[] args)
	{
		Application.persistentDataPath = Path.GetFullPath(args.Length > 0 ? args[0] : "./userdata");
		Directory.CreateDirectory(Application.persistentDataPath);
		float seconds = args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 10f;

		Assembly game = typeof(BRIBEVEL.Singleton<>).Assembly;
		RunInitializers(game, RuntimeInitializeLoadType.BeforeSceneLoad);
		SceneManager.LoadScene(FirstScene);
		// The load applies on the next frame; the scene is open before its objects wake.
		Runner.Frame();
		// The first scene's root object: App, loaded from Resources "App" as AutoLoadSingleton<App>.Create does.
		Type app = game.GetType("App");
		if (app != null)
		{
			typeof(BRIBEVEL.AutoLoadSingleton<>).MakeGenericType(app).GetMethod("Create").Invoke(null, null);
		}
		RunInitializers(game, RuntimeInitializeLoadType.AfterSceneLoad);

		Runner.RunSeconds(seconds);
		Runner.Quit();
		return 0;
	}

	/// <summary>Runs the game assembly's [RuntimeInitializeOnLoadMethod] methods of one load type.</summary>
	public static void RunInitializers(Assembly game, RuntimeInitializeLoadType when)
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
