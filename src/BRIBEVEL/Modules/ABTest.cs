/*
 * Tracks A/B tests: tests received from remote config are merged into a locally persisted list,
 * versions of unfinished tests go back as custom remote-config parameters, and trackable tests are
 * logged as attribution events. Initialize runs before the first scene with default config,
 * serializer and logger, and a later call can replace them. A registered serializer mirrors each
 * save by the default serializer, with a stored hash to detect a mismatch. Burning a test negates
 * its version, which stops its tracking while it is still reported.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BRIBEVEL.Modules
{
	public static class ABTest
	{
		#region DataStructures
		[Serializable]
		public class Config
		{
			public Test[] tests;
		}

		[Serializable]
		public class Test
		{
			public string name;
			public string group;
			public int version;
			public string state;
			/// <summary>
			/// Counts for analytics only with a positive version and a state other than
			/// "noanalytics" or "finished", so a burned test never does.
			/// </summary>
			public bool IsTrackable { get { return !("noanalytics".Equals(state) || "finished".Equals(state)) && version > 0; } }
			public bool IsFinished { get { return "finished".Equals(state); } }

			public string FormatedGroup
			{
				get
				{
					if (string.IsNullOrEmpty(group))
						return "(undef)";
					return group;
				}
			}

			public void Burn()
			{
				// Only positive versions flip, e.g. 3 becomes -3; burning again keeps it negative
				// and 0 stays 0.
				if (version > 0)
					version *= -1;
			}

			public override string ToString()
			{
				// Gives "name:version=group", e.g. "color:2=B"; CalculateHash concatenates these,
				// so changing the format changes stored hashes.
				return string.Format("{0}:{1}={2}", name, version, FormatedGroup);
			}
		}
		#endregion

		#region Abstraction interfaces
		public interface IConfig
		{
			Config Get();
			void AddCustomParameters(NameValueCollection customParameters, bool update);
		}

		public interface ITestSerializer
		{
			void Save(IEnumerable<Test> tests);
			Test[] Load();
			void Clear();
		}

		public interface IAnalyticsLogger
		{
			void LogEvent(string eventId, Dictionary<string, object> parameters) ;
		}
		#endregion

		#region Default Abstractions	
		private class DefaultConfig : IConfig
		{
			private const string remoteConfigRoot = "TFGABTests";

			public event Action Update { add { RemoteConfig.Changed += value; } remove { RemoteConfig.Changed -= value; } }
			
			public Config Get() => RemoteConfig.Get<Config>(remoteConfigRoot, null);

			public void AddCustomParameters(NameValueCollection customParameters, bool update)
			{
				RemoteConfig.AddCustomParameters(customParameters);
				// With update set, a remote-config refresh is forced so the new parameters go out
				// now.
				if(update) RemoteConfig.ForceUpdate();
			}
		}

		private class DefaultSerializer : ITestSerializer
		{
			private const string keyKnowTests = "ABTest.KnowTests";
			private const string keyLastSavedHash = "BRIBEVEL.ABTests.DefaultSerializer.LastSavedHash";

			public static int LastSavedHash => PlayerPrefs.GetInt(keyLastSavedHash, 0);
			
			public void Save(IEnumerable<Test> tests)
			{
				var json = JsonUtility.ToJson(new Config { tests = tests.ToArray() });
				var encode = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
				PlayerPrefs.SetString(keyKnowTests, encode);
				
				// When a remote serializer is registered it gets the same tests, and their hash is
				// kept so RegisterTestSaver can spot a mismatch later.
				if (remoteTestSerializer != null)
				{
					remoteTestSerializer.Save(tests);
					var currentHash = CalculateHash(tests);
					PlayerPrefs.SetInt(keyLastSavedHash, currentHash);
				}

				PlayerPrefs.Save();
			}

			public Test[] Load()
			{
				var encode = PlayerPrefs.GetString(keyKnowTests, string.Empty);
				if (!string.IsNullOrEmpty(encode))
				{
					// Bad Base64 or JSON lands in the catch, which wipes the stored list, remote
					// copy included, and falls through to an empty array.
					try
					{
						var bytes = Convert.FromBase64String(encode);
						var loaded = JsonUtility.FromJson<Config>(Encoding.UTF8.GetString(bytes));
						if (loaded != null && loaded.tests != null)
							return loaded.tests;
					}
					catch(Exception)
					{
						Clear();
					}
				}

				return new Test[0];
			}

			public void Clear()
			{
				PlayerPrefs.DeleteKey(keyKnowTests);
				if (remoteTestSerializer != null)
				{
					remoteTestSerializer.Clear();
				}
			}
		}
		
		private class DefaultLogger : IAnalyticsLogger
		{
			public void LogEvent(string eventId, Dictionary<string, object> parameters)
			{
				// The key is the event id plus each parameter value in enumeration order, e.g.
				// ABTestLogEventABTestAttributioncolor2B, so each distinct combination is flagged
				// once.
				var key = "ABTestLogEvent"+eventId;
				if(parameters != null) foreach (var value in parameters.Values) key += value;

				if (PlayerPrefs.HasKey(key)) 
					return;

				PlayerPrefs.SetInt(key, 1);
			}
		}
		#endregion

		#region Static members
		private static IConfig config;
		private static ITestSerializer remoteTestSerializer;
		private static ITestSerializer localTestSerializer;
		private static IAnalyticsLogger logger;

		private const string keyAbTestsDisableForUser = "BRIBEVEL.ABTests.DisableTestsForUser";
		/// <summary>
		/// Cleared by DisableNewTests; while false, tests first seen from remote config are burned
		/// on arrival.
		/// </summary>
		private static bool updateAllowed = true;

		public static void DisableNewTests()
		{
			PlayerPrefs.SetInt(keyAbTestsDisableForUser, 1);
			updateAllowed = false;
		}

		public static void ResetDisableNewTests()
		{
			PlayerPrefs.DeleteKey(keyAbTestsDisableForUser);
			updateAllowed = true;
		}

		/// <summary>
		/// Deshabilita tests específicos del sistema. Si el test no existe lo crea y lo deshabilita.
		/// Esto generalmente se utiliza cuando se necesita que un tests de otro jugador continue en este device.
		/// </summary>
		/// <param name="testName"></param>
		public static void DisableSpecificTest(string testName)
		{
			// Needs Initialize to have set the local serializer. A missing test is added at
			// version 1, so burning stores it at -1 and it is sent with that version.
			var tests = new List<Test>(localTestSerializer.Load());
			var test = tests.Find(t => t.name.Equals(testName));

			if (test == null)
			{
				test = new Test();
				test.name = testName;
				test.version = 1;
				test.group = string.Empty;
				tests.Add(test);
			}
			test.Burn();
			localTestSerializer.Save(tests);
		}

		public static void RegisterTestSaver(ITestSerializer serializer)
		{
			remoteTestSerializer = serializer;
			var localTests = remoteTestSerializer.Load();
			// Tests loaded from the new serializer are compared by hash with what the default
			// serializer last mirrored; on a mismatch they are pushed as parameters with a forced
			// refresh.
			if (DefaultSerializer.LastSavedHash != CalculateHash(localTests))
			{
				//si el hash no coincide, el destino no es similar y tenemos que guardar el local
				UpdateRemoteConfig(localTests, true);
			}
		}
		
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		private static void InitializeOnLoadMethod()
		{
			Initialize();
		}

		/// <summary>
		/// All three are replaced by the arguments only when something is already set, so while
		/// nothing is set the arguments are ignored; null arguments then fall back to defaults
		/// below.
		/// </summary>
		public static void Initialize(IConfig configCustom = null, ITestSerializer testSerializerCustom = null, IAnalyticsLogger loggerCustom = null)
		{
			//Si los singletons existen, y la instanciacion no es por defecto por las dudas no reinstancio ninguno, le aviso al programador que hay alguien mas de por medio
			if (config != null || localTestSerializer != null)
			{
				config = configCustom;
				localTestSerializer = testSerializerCustom;
				logger = loggerCustom;
			}

			if (config == null) config = new DefaultConfig();
			if (localTestSerializer == null) localTestSerializer = new DefaultSerializer();
			if (logger == null) logger = new DefaultLogger();
			updateAllowed = !PlayerPrefs.HasKey(keyAbTestsDisableForUser);
			
			// A custom config is refreshed through the handler the on-load default subscribed.
			if (config is DefaultConfig defaultConfig) defaultConfig.Update += ConfigUpdated;
			UpdateRemoteConfig(localTestSerializer.Load());
		}

		static void UpdateAnalytics(IEnumerable<Test> tests)
		{
			foreach (var test in tests)
				if(test.IsTrackable)
				{
					var eventId = "ABTestAttribution";
					var parameters = new Dictionary<string, object>();
					parameters.Add("name", test.name);
					parameters.Add("version", test.version);
					parameters.Add("group", test.FormatedGroup);

					logger.LogEvent(eventId, parameters);
				}
		}
		
		private static void UpdateRemoteConfig(IEnumerable<Test> tests, bool forceUpdate = false)
		{
			var testList = new List<Test>();
			if (tests != null) testList.AddRange(tests);

			var customParameters = new NameValueCollection();

			foreach (var test in testList)
			{
				// Finished tests are left out; others send their version, e.g. a burned test
				// "color" at -2 adds abt[color]=-2.
				if(!test.IsFinished)
					customParameters.Add("abt[" + test.name + "]", test.version.ToString());
			}
			
			config.AddCustomParameters(customParameters, forceUpdate);
		}

		static void ConfigUpdated()
		{
			var remoteTests = config.Get().tests;
			if (remoteTests == null) return;

			var knowedTests = new List<Test>(localTestSerializer.Load());
			var requiredUpdate = false;

			foreach (var test in remoteTests)
			{
				var knowedTest = knowedTests.Find(t => t.name.Equals(test.name));
				// A test not yet known is added as received; with new tests disabled it is burned
				// in place, so the saved copy is negative too, and a refresh is forced.
				if (knowedTest == null)
				{
					knowedTests.Add(test);
					if (!updateAllowed)
					{
						test.Burn();
						requiredUpdate = true;
					}
				}
				else
				{
					// Known tests take the remote version, group and state, replacing any local
					// burn.
					knowedTest.version = test.version;
					knowedTest.group = test.group;
					knowedTest.state = test.state;
				}
			}

			// The merged list is saved, then logged, then sent back; the refresh is forced only
			// when a new test was burned.
			localTestSerializer.Save(knowedTests);
			UpdateAnalytics(knowedTests);

			//Si encontré un test nuevo lo tengo que mandar incluso sin forzar el update
			UpdateRemoteConfig(knowedTests, requiredUpdate);
		}

		private static int CalculateHash(IEnumerable<Test> tests)
		{
			// Sorting a copy by ordinal name makes the hash independent of list order and leaves
			// the caller's list untouched.
			var testsCopy = new List<Test>(tests);
			//ordeno por nombre de cada test
			testsCopy.Sort((t1, t2) => string.CompareOrdinal(t1.name, t2.name));
			// The concatenated ToString texts are folded as hash*31 + char starting from 17, e.g.
			// text "a" (code 97) gives 17*31+97 = 624.
			var concatenatedList = testsCopy.Aggregate(string.Empty, (current, test) => current + test);
			
			// A hash of the characters, the same in every process, since this value is persisted.
			return concatenatedList.Aggregate(17, (hash, c) => hash * 31 + c);
		}

		#endregion
	}
}
