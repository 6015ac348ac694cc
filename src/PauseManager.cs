/*
 * Runs the pause menu: resume, save, repeat level, exit to the main menu and additive loading of
 * other scenes over the paused game. Start clears duplicate audio listeners and event systems,
 * applies the current language, hides both modals and fills the save modal from GameManager.
 * Resume, repeat and scene loads play the click and wait for it in a coroutine before acting. The
 * notification modal is shared by the exit prompt and the save result, so its text and accept
 * button are switched to fit whichever it shows.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections;

public class PauseManager : MonoBehaviour
{
    public GameObject modalNotificationCanvas;
    public TMP_Text popupMessage;
    public Button closeButton;
    public Button acceptButton;

    public GameObject modalSaveCanvas;
    public TMP_InputField saveGameInputField;
    public TMP_Text currentLevelText;
    public TMP_Text currentScoreText;
    public TMP_Text elapsedTimeText;

    public AudioSource audioSource;
    public AudioClip buttonClickSound;

    void Start()
    {
        EnsureSingleInstance<AudioListener>();
        EnsureSingleInstance<UnityEngine.EventSystems.EventSystem>();
        
        string languageKey = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(languageKey);
        LocalizationManager.Instance.OnLanguageChanged += languageConfig;
        languageConfig();

        // Both modals start closed whatever state the scene was saved in.
        modalSaveCanvas.SetActive(false);
        modalNotificationCanvas.SetActive(false);

        // Filled once here, so level, score and play time are those at the moment this menu starts
        // unless UpdateSaveModal is called again.
        UpdateSaveModal();
    }

    void OnDestroy()
    {
        LocalizationManager.Instance.OnLanguageChanged -= languageConfig;
    }

    public void languageConfig()
    {
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("title-game");
        GameObject.Find("PauseTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("pause-title");

        GameObject.Find("ButtonResumeText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("resume-game");
        GameObject.Find("ButtonSaveText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("save-game");
        GameObject.Find("ButtonRepeatLevelText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("repeat-level-game");
        GameObject.Find("ButtonExitText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("main-menu");

        // The exit prompt is the modal's default text; SaveGame replaces it and OpenCloseModal
        // puts it back.
        popupMessage.text = LocalizationManager.Instance.GetLocalizedText("confirm-exit-message");
        acceptButton.GetComponentInChildren<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-ok");
        closeButton.GetComponentInChildren<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-close");
    }

    private void PlayButtonSound()
    {
        audioSource.PlayOneShot(buttonClickSound);
    }

    public void LoadPreviousScene() 
    {    
        StartCoroutine(PlayClickAndResumeGame());
    }

    /// <summary>
    /// After the click finishes, resumes through GameManager naming PauseMenu; with no GameManager
    /// only the sound plays.
    /// </summary>
    IEnumerator PlayClickAndResumeGame()
    {
        audioSource.PlayOneShot(buttonClickSound);
        yield return new WaitForSeconds(buttonClickSound.length);

        if (GameManager.Instance != null)
        {
            GameManager.Instance.ResumeGame("PauseMenu");
        }
    }

    public void OnButtonClick(string scene)
    {
        StartCoroutine(PlayClickAndExecute(scene));
    }

    IEnumerator PlayClickAndExecute(string scene)
    {
        audioSource.PlayOneShot(buttonClickSound);
        yield return new WaitForSeconds(buttonClickSound.length);

        LoadScene(scene);
    }

    public void LoadScene(string scene) 
    {
        // Additive mode adds the scene on top, leaving the pause menu and the game below it
        // loaded.
        SceneManager.LoadScene(scene, LoadSceneMode.Additive);

    }

    public void ButtonRepeatLevel()
    {
        StartCoroutine(PlayClickAndRestartLevel());
    }

    IEnumerator PlayClickAndRestartLevel()
    {
        audioSource.PlayOneShot(buttonClickSound);
        yield return new WaitForSeconds(buttonClickSound.length);
        
        if (GameManager.Instance != null)
        {
            GameManager.Instance.RestartLevel();
        }
    }

    public void OpenCloseModal(bool activeOrInactive)
    {
        PlayButtonSound();

        // Every open or close restores the accept button and the exit prompt that SaveGame swaps
        // out, so the modal always reopens as an exit confirmation.
        acceptButton.gameObject.SetActive(true);
        popupMessage.text = LocalizationManager.Instance.GetLocalizedText("confirm-exit-message");
        modalNotificationCanvas.SetActive(activeOrInactive);
    }

    public void OpenCloseSaveModal(bool activeOrInactive)
    {
        PlayButtonSound();
        modalSaveCanvas.SetActive(activeOrInactive);
    }

    /// <summary>
    /// Does nothing without a GameManager. Play time is looked up by the CurrentPlayId preference,
    /// which reads 0 when unset; the hh field is the hours part only, so 1 day 2 h 3 min 4 s prints
    /// 02:03:04.
    /// </summary>
    public void UpdateSaveModal()
    {
        if (GameManager.Instance != null)
        {
            string currentName = GameManager.Instance.GetCurrentPlayName();
            string currentLevel = GameManager.Instance.GetCurrentLevelName();
            string levelLabel = LocalizationManager.Instance.GetLocalizedText("level");
            string scoreLabel = LocalizationManager.Instance.GetLocalizedText("total-score");
            string playTimeLabel = LocalizationManager.Instance.GetLocalizedText("play-time");           

            saveGameInputField.text = currentName;
            currentLevelText.text = "" + levelLabel + ": " + currentLevel;
            currentScoreText.text = "" + scoreLabel + ": " + ScoreDisplay.totalScore;
            TimeSpan elapsedTime = GameManager.Instance.resourceManager.GetCurrentPlayTime(PlayerPrefs.GetInt("CurrentPlayId"));
            elapsedTimeText.text = "" + playTimeLabel + ": " + elapsedTime.ToString(@"hh\:mm\:ss");
        }
    }

    /// <summary>
    /// A blank or whitespace-only name falls back to the current play name. After saving, the save
    /// modal closes and the notification opens with the success text and no accept button, so only
    /// close remains; no click sound is played here.
    /// </summary>
    public void SaveGame()
    {
        string playName = saveGameInputField.text;

        if (string.IsNullOrWhiteSpace(playName))
        {
            playName = GameManager.Instance.GetCurrentPlayName();
        }

        GameManager.Instance.SaveCurrentGame(playName);
        modalSaveCanvas.SetActive(false);
        modalNotificationCanvas.SetActive(true);
        acceptButton.gameObject.SetActive(false);
        popupMessage.text = LocalizationManager.Instance.GetLocalizedText("save-game-success");
    }

    public void ConfirmExitToMainMenu()
    {
        PlayButtonSound();
        if (GameManager.Instance != null)
        {
            GameManager.Instance.ExitToMainMenu();
        }

        // OpenCloseModal plays the click again and resets the modal to the exit prompt while
        // closing it.
        OpenCloseModal(false);
    }

    /// <summary>
    /// Keeps index 0 of the active components found; later event systems have their whole object
    /// deactivated, while any other type loses only the component.
    /// </summary>
    void EnsureSingleInstance<T>() where T : Component
    {
        T[] components = FindObjectsOfType<T>();
        if (components.Length > 1)
        {
            for (int i = 1; i < components.Length; i++)
            {
                if (typeof(T) == typeof(UnityEngine.EventSystems.EventSystem))
                {
                    components[i].gameObject.SetActive(false);
                }
                else
                {
                    Destroy(components[i]);
                }
            }
        }
    } 
}
