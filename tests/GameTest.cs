using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Base of every test: a fresh engine stand-in (no objects, time at zero) and an empty data folder.
	/// </summary>
	public abstract class GameTest : IDisposable
	{
		protected readonly string DataPath;

		protected GameTest()
		{
			Runner.Reset();
			DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DataPath);
			Application.persistentDataPath = DataPath;
		}

		/// <summary>Destroys every object and starts again on the same data folder, as a restart of the game.</summary>
		protected void Restart()
		{
			Runner.Reset();
			Application.persistentDataPath = DataPath;
		}

		public virtual void Dispose()
		{
			Runner.Reset();
			try { Directory.Delete(DataPath, true); } catch (IOException) { }
		}
	}
}
