/*
 * Plays interface and game sounds. Each public method passes its serialized clip to Play. Play
 * returns without sound when sound is muted or the clip is unassigned. Otherwise it puts the clip
 * on the next source from AudioSourcePoolManager and starts it.
 */
using UnityEngine;

public class SfxManager : MonoBehaviour
{
    public static SfxManager Instance { get; private set; }

    [SerializeField]
    private AudioClip guiTouch, sliderTouch, error, openCash, hammerHit, magicItem, scoreSound, dump, dump2;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    private void Play(AudioClip clip)
    {
        if (AudioManager.soundMuted || clip == null)
        {
            return;
        }
        AudioSource source = AudioSourcePoolManager.Instance.Next();
        source.clip = clip;
        source.Play();
    }

    public void PlayGUITouch() { Play(guiTouch); }
    public void PlaySliderTouch() { Play(sliderTouch); }
    public void PlayErrorSound() { Play(error); }
    public void PlayOpenCashSound() { Play(openCash); }
    public void PlayHammerHit() { Play(hammerHit); }
    public void PlayMagicItemSound() { Play(magicItem); }
    public void PlayScoreSound() { Play(scoreSound); }
    public void PlayDumpSound() { Play(dump); }
    public void PlayDump2Sound() { Play(dump2); }
}
