using System;
using UnityEngine;

namespace Framework
{
    /// <summary>
    /// A clip with the volume it is played at. Converts to its AudioClip, so it can be passed where
    /// a clip is expected.
    /// </summary>
    [Serializable]
    public class AudioClipInfo
    {
        [SerializeField]
        private AudioClip _clip;
        [SerializeField]
        private float _volume = 1f;

        public AudioClip Clip
        {
            get { return _clip; }
        }

        public float Volume
        {
            get { return _volume; }
        }

        public static implicit operator AudioClip(AudioClipInfo info)
        {
            return info != null ? info._clip : null;
        }
    }
}
