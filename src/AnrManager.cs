/*
 * Adds an ANR supervisor component to the singleton's GameObject, initializes it with fixed
 * settings and starts a monitoring session.
 */
using UnityEngine;
using Framework;
using BRIBEVEL;
using BRIBEVEL.Core;
using BRIBEVEL.Modules;

public class AnrManager : AutoCreateManager<AnrManager>
{
	private AnrSupervisor _anrSupervisor;
	static public void Initialize()
	{
		Debug.Log("Initializing ANR Manager");
		var anrManager = Instance;
		anrManager._anrSupervisor = anrManager.gameObject.AddComponent<AnrSupervisor>();
		AnrSupervisor.Initialize(true, 6, 8, "anr");
		AnrSupervisor.StartSession();
	}

}
