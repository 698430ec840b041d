/*
 * Static calls go to the auto-loaded singleton. It starts the serialized music clip only when
 * nothing is playing, first setting global listener volume to full, or it stops playback.
 */
using Framework;
using BRIBEVEL;
using UnityEngine;

public class MusicContainer : AutoLoadManager<MusicContainer>
{
    public static void PlayMusic()
    {
        MusicContainer.Instance.PlayGameMusic();
    }

    public static void StopMusic()
    {
        MusicContainer.Instance.StopGameMusic();
    }

    private void PlayGameMusic()
    {
        if (Music.Stopped)
        {
            AudioListener.volume = 1f;
            Music.Play(_music);
        }
    }

    private void StopGameMusic()
    {
        Music.Stop();
    }

    [SerializeField] private AudioClipInfo _music;
}
