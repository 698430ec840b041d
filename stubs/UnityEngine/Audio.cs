// Stand-in for UnityEngine's AudioSource, AudioClip and AudioListener (the engine is not rebuilt here): they hold
// their values and play nothing.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		// Blank placeholder; an asset may give its length in seconds.
		public float m_Length = 1f;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f;
		public bool loop;

		public void Play() { }
		public void PlayDelayed(float delay) { }
		public void Stop() { }
		public void PlayOneShot(AudioClip clip) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
	}

	public static class AudioListener
	{
		public static bool pause;
		public static float volume = 1f;
	}
}
