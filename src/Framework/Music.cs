/*
 * Plays one looping music track through a single AudioSource. The AudioSource is created on the
 * first Play and kept across scene loads, and later calls reuse it and swap the clip. Volume comes
 * from the playing track's own Volume, or 0 while muted. It is applied again on each Play and on
 * each change to Mute, so muting never stops or restarts the track.
 */
using UnityEngine;

namespace Framework
{
    /// <summary>
    /// One looping music track, played by an AudioSource kept across scenes. Mute silences it
    /// without stopping it.
    /// </summary>
    public static class Music
    {
        private static AudioSource _source;
        private static AudioClipInfo _playing;
        private static bool _mute;

        public static bool Mute
        {
            get { return _mute; }
            set
            {
                _mute = value;
                ApplyVolume();
            }
        }

        public static bool Stopped
        {
            // Unity's bool check on the source also counts a destroyed AudioSource as missing, so
            // the music reads as stopped then too.
            get { return _playing == null || !_source; }
        }

        public static void Play(AudioClipInfo music)
        {
            if (!_source)
            {
                var go = new GameObject("Music");
                Object.DontDestroyOnLoad(go);
                _source = go.AddComponent<AudioSource>();
                _source.loop = true;
            }
            _playing = music;
            _source.clip = music;
            ApplyVolume();
            _source.Play();
        }

        public static void Stop()
        {
            _playing = null;
            if (_source)
            {
                _source.Stop();
            }
        }

        private static void ApplyVolume()
        {
            // Before the first Play, or after Stop, setting Mute only records the flag, and the
            // next Play applies it.
            if (_source && _playing != null)
            {
                // Example: a track with Volume 0.6 plays at 0.6; setting Mute makes it 0, and
                // clearing Mute brings back 0.6 while the clip keeps playing.
                _source.volume = _mute ? 0f : _playing.Volume;
            }
        }
    }
}
