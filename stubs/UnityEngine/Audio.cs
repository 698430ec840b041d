// Stand-in for UnityEngine's AudioSource, AudioClip and AudioListener (the engine is not rebuilt here): they hold
// their values and play nothing; a source reports playing from Play until its clip's length has passed.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		// Blank placeholder; an asset may give its length in seconds.
		public float m_Length = 1f;
		public float length => m_Length;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f;
		public bool loop, mute;
		bool _playing;
		float _start;

		static float Now => Time.realtimeSinceStartup;

		public bool isPlaying => _playing && clip != null && (loop || Now - _start < clip.length);
		public float time { get => _playing ? System.Math.Max(0f, Now - _start) : 0f; set => _start = Now - value; }

		public void Play() { _playing = true; _start = Now; }
		public void PlayDelayed(float delay) { _playing = true; _start = Now + delay; }
		public void Stop() => _playing = false;
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
	}

	public static class AudioListener
	{
		public static bool pause;
		public static float volume = 1f;
	}
}
