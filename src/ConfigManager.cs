/*
 * Runs the settings screen. On start it leaves one AudioListener and one EventSystem, re-enables
 * the shared AudioManager sources, localizes the labels, subscribes to language changes, and loads
 * the saved music and effect volumes (0.5 when none are stored) into the sliders and the
 * AudioManager. Saving writes both slider values to PlayerPrefs, applies them and shows a
 * confirmation popup. The back button plays the click sound, waits for it to end, and returns to
 * the screen named in the "PreviousScene" PlayerPrefs key.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using System.Collections;

public class ConfigManager : MonoBehaviour
{
    [Header("Settings Sliders")]
    public Slider soundSlider;
    public Slider musicSlider;
    private float defaultVolume = 0.5f;

    [Header("Modal PopUp")]
    public GameObject modalNotificationCanvas;
    public TMP_Text popupMessage;
    public GameObject closeButton;

    [Header("Audio")]
    public AudioSource audioSource;
    public AudioClip buttonClickSound;

    void Start()
    {
        EnsureSingleInstance<AudioListener>();
        EnsureSingleInstance<UnityEngine.EventSystems.EventSystem>();

        if (!AudioManager.Instance.musicSource.enabled) { AudioManager.Instance.musicSource.enabled = true; }
        if (!AudioManager.Instance.soundEffectSource.enabled) { AudioManager.Instance.soundEffectSource.enabled = true; }
        string currentLanguage = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(currentLanguage);
        // OnDestroy removes this handler. LanguageConfig also runs once right away so the labels
        // are correct before any change event arrives.
        LocalizationManager.Instance.OnLanguageChanged += LanguageConfig;
        LanguageConfig();  

        float savedMusicVolume = PlayerPrefs.GetFloat("MusicVolume", defaultVolume);
        float savedSoundVolume = PlayerPrefs.GetFloat("SoundEffectVolume", defaultVolume);
        
        // The sliders and the AudioManager are set from the same stored values, so what is shown
        // matches what plays before Save is pressed.
        musicSlider.value = savedMusicVolume;
        soundSlider.value = savedSoundVolume;

        AudioManager.Instance.SetMusicVolume(savedMusicVolume);
        AudioManager.Instance.SetSoundEffectVolume(savedSoundVolume);

        modalNotificationCanvas.SetActive(false);
    }

    void OnDestroy()
    {
        LocalizationManager.Instance.OnLanguageChanged -= LanguageConfig;
    }

    public void LanguageConfig() 
    {
        // GameObject.Find only returns active objects, so each named label must be active in the
        // scene when this runs; otherwise GetComponent is called on null.
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("title-game");
        GameObject.Find("ConfigurationScreenSubTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("settings-title");   
        GameObject.Find("ButtonBackText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-back");
        GameObject.Find("ButtonSaveText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-save");
        GameObject.Find("SoundText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("settings-sound");
        GameObject.Find("MusicText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("settings-music");
    }

    /// <summary>
    /// PlayerPrefs.Save writes to disk at once instead of at quit. The key matches the one read in
    /// Start, and the value is applied live.
    /// </summary>
    public void SaveMusicChanges()
    {
        PlayerPrefs.SetFloat("MusicVolume", musicSlider.value);
        PlayerPrefs.Save();
        AudioManager.Instance.SetMusicVolume(musicSlider.value);  
    }

    public void SaveSoundChanges()
    {
        PlayerPrefs.SetFloat("SoundEffectVolume", soundSlider.value);
        PlayerPrefs.Save();
        AudioManager.Instance.SetSoundEffectVolume(soundSlider.value);
    }

    public void SaveSettings() 
    {
        PlayButtonSound();
        SaveMusicChanges();
        SaveSoundChanges();
        ShowPopup("SettingsSaved");
    }

    private void PlayButtonSound()
    {
        audioSource.PlayOneShot(buttonClickSound);
    }

    public void OnButtonClick()
    {
        StartCoroutine(PlayClickAndExecute());
    }

    /// <summary>
    /// Delays the scene change by the clip's length so the click is heard before LoadPreviousScene
    /// replaces this scene. For example, a 0.2 s clip gives a 0.2 s wait.
    /// </summary>
    private IEnumerator PlayClickAndExecute()
    {
        audioSource.PlayOneShot(buttonClickSound);
        yield return new WaitForSeconds(buttonClickSound.length);
        LoadPreviousScene();
    }

    /// <summary>
    /// "MainMenu" and "MainScene" are reloaded as scenes, with the key rewritten to the same value.
    /// "Tutorial" and any other stored value resume in place through TutorialManager or GameManager
    /// with "Configuration" as the source, and fall back to MainMenu when that manager is null. A
    /// missing key is stored as MainMenu and loads it.
    /// </summary>
    public void LoadPreviousScene()
    {
        if (PlayerPrefs.HasKey("PreviousScene"))
        {
            string previousScene = PlayerPrefs.GetString("PreviousScene");
            
            if (previousScene == "MainMenu")
            {
                PlayerPrefs.SetString("PreviousScene", "MainMenu");
                PlayerPrefs.Save();
                SceneManager.LoadScene("MainMenu");
            }
            else if (previousScene == "Tutorial")
            {
                if (TutorialManager.Instance != null)
                {
                    TutorialManager.Instance.ResumeGame("Configuration");
                }
                else
                {
                    SceneManager.LoadScene("MainMenu");
                }
            }
            else if (previousScene == "MainScene") 
            {
                PlayerPrefs.SetString("PreviousScene", "MainScene");
                PlayerPrefs.Save();
                SceneManager.LoadScene("MainScene");
            }
            else 
            {    
                if (GameManager.Instance != null)
                {
                    GameManager.Instance.ResumeGame("Configuration");
                }
                else
                {
                    SceneManager.LoadScene("MainMenu");
                }
            }
        }
        else
        {
            PlayerPrefs.SetString("PreviousScene", "MainMenu");
            PlayerPrefs.Save();
            SceneManager.LoadScene("MainMenu");
        }
    }

    /// <summary>
    /// Only "SettingsSaved" sets content: green localized text with the close button. Any other
    /// type opens the canvas with an empty white message and no close button. Each UI reference is
    /// null-checked on its own.
    /// </summary>
    public void ShowPopup(string type)
    {
        string message = "";
        Color color = Color.white;
        bool showCloseButton = false;

        if (type == "SettingsSaved")
        {
            message = LocalizationManager.Instance.GetLocalizedText("changes-form-OK");
            color = Color.green;
            showCloseButton = true;
        }

        if (popupMessage != null)
        {
            popupMessage.text = message;
            popupMessage.color = color;
        }

        if (closeButton != null)
        {
            closeButton.SetActive(showCloseButton);
        }

        if (modalNotificationCanvas != null)
        {
            modalNotificationCanvas.SetActive(true);
        }
    }

    public void ClosePopup()
    {
        if (modalNotificationCanvas != null)
        {
            PlayButtonSound();
            modalNotificationCanvas.SetActive(false);
        }
    }

    /// <summary>
    /// Keeps the first instance FindObjectsOfType returns and neutralizes the rest. For an
    /// EventSystem the whole GameObject is deactivated; for any other type only the component is
    /// destroyed. With zero or one instance nothing changes.
    /// </summary>
    private void EnsureSingleInstance<T>() where T : Component
    {
        T[] instances = FindObjectsOfType<T>();
        
        if (instances.Length > 1)
        {
            for (int i = 1; i < instances.Length; i++)
            {
                if (typeof(T) == typeof(UnityEngine.EventSystems.EventSystem))
                {
                    instances[i].gameObject.SetActive(false); 
                }
                else
                {
                    Destroy(instances[i]); 
                }
            }
        }
    }
}
