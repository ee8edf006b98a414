/*
 * A persistent singleton that owns the music AudioSource and the sound and music mute switches.
 * Mute states are stored as 1 or 0 through SaveManager and copied into static flags that other
 * code can read. The play methods still assign their clip while music is muted, so unmuting later
 * can resume the right track.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    public static AudioManager instance = null;
    private AudioSource musicAudioSource;
    private const string MUSICMUTED = "musicmuted";
    private const string SOUNDMUTED = "soundmuted";
    public AudioClip mainClip;
    public AudioClip minigameClip;
    public static bool soundMuted, musicMuted;

    void Awake()
    {
        if (instance == null)
            instance = this;
        else if (instance != this)
            Destroy(gameObject);

        musicAudioSource = GetComponent<AudioSource>();
        musicAudioSource.volume = 1;

        // Passing play = false applies the saved music state without starting a track at startup.
        MuteSound(IsSoundMuted());
        MuteMusic(IsMusicMuted(), false);

        DontDestroyOnLoad(gameObject);
    }

    public void PlayMainClip()
    {
        musicAudioSource.loop = true;
        musicAudioSource.volume = 0.5f;
        musicAudioSource.clip = mainClip;
        if (musicMuted)
        {
            musicAudioSource.volume = 0;
            return;

        }
        musicAudioSource.Play();
    }
    public void PlayMinigameClip()
    {
        musicAudioSource.loop = true;
        musicAudioSource.volume = 0.5f;
        musicAudioSource.clip = minigameClip;

        if (musicMuted)
        {
            musicAudioSource.volume = 0;
            return;
        }
        musicAudioSource.Play();
    }

    public void StopMusic()
    {
        // While muted, stopping only zeroes the volume and leaves the source as it is.
        if (musicMuted)
        {
            musicAudioSource.volume = 0;
            return;

        }
        musicAudioSource.Stop();
    }


    public void MuteSound(bool value)
    {
        SaveManager.SetInt(SOUNDMUTED, value ? 1 : 0);
        soundMuted = IsSoundMuted();

    }

    public bool IsSoundMuted()
    {
        // Any stored value above 0 counts as muted, and a missing key reads as 0, which means
        // unmuted.
        return SaveManager.GetInt(SOUNDMUTED, 0) > 0;
    }

    public void MuteMusic(bool value, bool play = true)
    {
        SaveManager.SetInt(MUSICMUTED, value ? 1 : 0);
        musicMuted = IsMusicMuted();
        if (musicMuted)
        {
            StopAllCoroutines();
            musicAudioSource.Pause();
        }
        else
        {
            StopAllCoroutines();
            // A nonzero time means a track was paused part way, so it is unpaused at volume 0.5.
            // Otherwise, when play is true, the last assigned clip restarts from the beginning.
            if (musicAudioSource.time != 0)
            {
                musicAudioSource.volume = 0.5f;
                musicAudioSource.UnPause();
            }
            else if (play)
            {
                if (musicAudioSource.clip == minigameClip) PlayMinigameClip();
                else PlayMainClip();
            }
        }
    }

    public bool IsMusicMuted()
    {
        return SaveManager.GetInt(MUSICMUTED, 0) > 0;
    }
}
