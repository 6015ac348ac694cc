/*
 * Keeps one persistent pair of audio sources for music and sound effects across scene loads,
 * restores their volumes from PlayerPrefs on start and lets settings controls change and save
 * them. The first instance becomes the static Instance and survives scene changes; later copies
 * destroy themselves, so other scripts reach the sources through Instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance;

    public AudioSource musicSource;
    public AudioSource soundEffectSource;

    private float defaultMusicVolume;
    private float defaultSoundEffectVolume;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject); 
        }
        else
        {
            Destroy(gameObject);  
        }
    }

    private void Start()
    {
        // Unsaved keys fall back to 0.5, so a first run starts both sources at half volume.
        defaultMusicVolume = PlayerPrefs.GetFloat("MusicVolume", 0.5f);
        defaultSoundEffectVolume = PlayerPrefs.GetFloat("SoundEffectVolume", 0.5f);

        if (!musicSource.enabled)
        {
            musicSource.enabled = true;
        }

        if (!soundEffectSource.enabled)
        {
            soundEffectSource.enabled = true;
        }

        musicSource.volume = defaultMusicVolume;
        soundEffectSource.volume = defaultSoundEffectVolume;

        if (musicSource.clip != null && !musicSource.isPlaying)
        {
            musicSource.Play();
        }
    }

    public void SetMusicVolume(float volume)
    {
        if (!musicSource.enabled)
        {
            musicSource.enabled = true;
        }

        musicSource.volume = volume;
        if (!musicSource.isPlaying)
        {
            musicSource.Play();
        }
    }

    public void SetSoundEffectVolume(float volume)
    {
        if (!soundEffectSource.enabled)
        {
            soundEffectSource.enabled = true;
        }

        soundEffectSource.volume = volume;
        // The effect clip is replayed on every volume change, so the control gives an audible
        // preview at the new level.
        if (soundEffectSource.clip != null)
        {
            soundEffectSource.Play();
        }
        else
        {
            Debug.LogWarning("No se ha asignado un AudioClip al AudioSource de efectos de sonido.");
        }
    }

    public void SaveSettings()
    {
        // Stores the live source volumes rather than the values read in Start, so whatever the
        // setters last applied is what the next Start restores.
        PlayerPrefs.SetFloat("MusicVolume", musicSource.volume);
        PlayerPrefs.SetFloat("SoundEffectVolume", soundEffectSource.volume);
        PlayerPrefs.Save();
    }
}
