/*
 * Creates 25 AudioSource children on Awake and hands them out in turn, so up to 25 sounds can
 * overlap before a source is reused.
 */
using UnityEngine;

public class AudioSourcePoolManager : MonoBehaviour
{
    public static AudioSourcePoolManager Instance { get; private set; }
    const int audioSourceAmount = 25;
    AudioSource[] audioSources = new AudioSource[audioSourceAmount];
    int currentAudioSource = 0;
	
	void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
        }

        Instance = this;

        StartPool();
    }

    void StartPool()
    {
        for  (int i = 0; i < audioSourceAmount; i++)
        {
            GameObject pool = new GameObject("audio pool " + i);
            pool.transform.SetParent(transform);
            audioSources[i] = pool.AddComponent<AudioSource>();
        }
    }

    public AudioSource Next()
    {
        // The index moves forward before it is read, so the first call returns source 1 and the
        // call after source 24 returns source 0.
        currentAudioSource++;
        if (currentAudioSource >= audioSourceAmount)
            currentAudioSource = 0;

        return audioSources[currentAudioSource];
    }
}
