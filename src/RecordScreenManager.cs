/*
 * Shows the current play's per-level logs in five tabs. Start clears duplicate audio listeners and
 * event systems, reads CurrentPlayId, applies the language, loads each level's log file into its
 * text and enables that level's button only when the file exists, then opens level 1. ShowTab
 * keeps at most one tab visible and highlighted and stores it in activeTab for languageConfig to
 * redraw. The back button waits for the click sound, then returns to the main menu or resumes the
 * game through GameManager.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System.IO;
using System.Collections;

public class RecordScreenManager: MonoBehaviour
{
    public GameObject lvl1Tab;
    public GameObject lvl2Tab;
    public GameObject lvl3Tab;
    public GameObject lvl4Tab;
    public GameObject lvl5Tab;

    public Button lvl1Button;
    public Button lvl2Button;
    public Button lvl3Button;
    public Button lvl4Button;
    public Button lvl5Button;

    public TMP_Text lvl1Text;
    public TMP_Text lvl2Text;
    public TMP_Text lvl3Text;
    public TMP_Text lvl4Text;
    public TMP_Text lvl5Text;

    public AudioSource audioSource;
    public AudioClip buttonClickSound;

    /// <summary>
    /// Same tints as the information screen: the selected button is lighter, and every other one is
    /// reset to defaultColor.
    /// </summary>
    Color32 selectedColor = new Color32(0, 164, 255, 255);
    Color32 defaultColor = new Color32(0, 50, 255, 255);
    string activeTab = "lvl1";
    /// <summary>
    /// Set in Start from the CurrentPlayId preference, defaulting to 1 when the key is missing;
    /// chooses which play's log files are read.
    /// </summary>
    private int currentPlayId;

    void Start()
    {
        EnsureSingleInstance<AudioListener>();
        EnsureSingleInstance<UnityEngine.EventSystems.EventSystem>();
        currentPlayId = PlayerPrefs.GetInt("CurrentPlayId", 1);

        string languageKey = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(languageKey);
        LocalizationManager.Instance.OnLanguageChanged += languageConfig;
        languageConfig();

        // Parallel arrays: index i pairs level i+1 with its text and button, so i = 2 gives level
        // 3, lvl3Text and lvl3Button; all three must keep the same order and length, as the loop
        // is bounded by levelIds alone.
        int[] levelIds = { 1, 2, 3, 4, 5 };
        TMP_Text[] targetTexts = { lvl1Text, lvl2Text, lvl3Text, lvl4Text, lvl5Text };
        Button[] targetButtons = { lvl1Button, lvl2Button, lvl3Button, lvl4Button, lvl5Button };

        for (int i = 0; i < levelIds.Length; i++)
        {
            LoadLogForLevel(currentPlayId, levelIds[i], targetTexts[i], targetButtons[i]);
        }

        // Level 1 opens even when its log is missing and its button disabled; the tab then shows
        // the not-found text.
        ShowTab("lvl1");
    }

    void OnDestroy()
    {
        LocalizationManager.Instance.OnLanguageChanged -= languageConfig;
    }

    public void languageConfig()
    {
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("title-game");
        GameObject.Find("RecordScreenSubTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("history-game");
        GameObject.Find("ButtonBackText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-back");

        // Each label joins the localized level word, a space and the number, so a lookup returning
        // Level gives Level 3 for the third button.
        GameObject.Find("Lvl1ButtonText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("level") + " " + 1;
        GameObject.Find("Lvl2ButtonText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("level") + " " + 2;
        GameObject.Find("Lvl3ButtonText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("level") + " " + 3;
        GameObject.Find("Lvl4ButtonText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("level") + " " + 4;
        GameObject.Find("Lvl5ButtonText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("level") + " " + 5;

        // Only visibility and highlight are redrawn; log texts were set once in Start, so a
        // not-found message stays in the language active then.
        ShowTab(activeTab);
    }

    /// <summary>
    /// Plays the click, records the tab, hides all five panels and resets every tint, then shows
    /// and highlights the match; any other name leaves all hidden.
    /// </summary>
    public void ShowTab(string tabName)
    {
        PlayButtonSound();
        activeTab = tabName;

        lvl1Tab.SetActive(false);
        lvl2Tab.SetActive(false);
        lvl3Tab.SetActive(false);
        lvl4Tab.SetActive(false);
        lvl5Tab.SetActive(false);

        lvl1Button.GetComponent<Image>().color = defaultColor;
        lvl2Button.GetComponent<Image>().color = defaultColor;
        lvl3Button.GetComponent<Image>().color = defaultColor;
        lvl4Button.GetComponent<Image>().color = defaultColor;
        lvl5Button.GetComponent<Image>().color = defaultColor;

        switch (tabName)
        {
            case "lvl1":
                lvl1Tab.SetActive(true);
                lvl1Button.GetComponent<Image>().color = selectedColor;
                break;
            case "lvl2":
                lvl2Tab.SetActive(true);
                lvl2Button.GetComponent<Image>().color = selectedColor;
                break;
            case "lvl3":
                lvl3Tab.SetActive(true);
                lvl3Button.GetComponent<Image>().color = selectedColor;
                break;
            case "lvl4":
                lvl4Tab.SetActive(true);
                lvl4Button.GetComponent<Image>().color = selectedColor;
                break;
            case "lvl5":
                lvl5Tab.SetActive(true);
                lvl5Button.GetComponent<Image>().color = selectedColor;
                break;
        }
    }

    private void PlayButtonSound()
    {
        audioSource.PlayOneShot(buttonClickSound);
    }

    public void OnButtonClick()
    {
        StartCoroutine(PlayClickAndExecute());
    }

    IEnumerator PlayClickAndExecute()
    {
        audioSource.PlayOneShot(buttonClickSound);
        yield return new WaitForSeconds(buttonClickSound.length);

        LoadPreviousScene();
    }

    /// <summary>
    /// Unlike the information screen there is no tutorial branch: any value other than MainMenu
    /// resumes through GameManager with RecordGame, falling back to the main menu when there is
    /// none; a missing key loads the main menu and stores MainMenu.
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
            } else {
                if (GameManager.Instance != null)
                {
                    GameManager.Instance.ResumeGame("RecordGame");
                }
                else {
                    SceneManager.LoadScene("MainMenu");
                }
            }
        } else {
            PlayerPrefs.SetString("PreviousScene", "MainMenu");
            PlayerPrefs.Save();
            SceneManager.LoadScene("MainMenu");
        } 

    }

    /// <summary>
    /// Keeps the first instance found; extra event systems are deactivated, other duplicate
    /// components destroyed.
    /// </summary>
    void EnsureSingleInstance<T>() where T : Component
    {
        // Only active objects are returned, so event systems already switched off are not counted
        // again.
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

    /// <summary>
    /// Reads a file in the Logs folder under Application.dataPath named from the play and level
    /// ids, so play 2, level 3 reads Play_2_Level_3.txt. An existing file's whole text is shown as
    /// is and its button enabled; otherwise the not-found text appears and the button is disabled,
    /// so that tab cannot be chosen by clicking.
    /// </summary>
    void LoadLogForLevel(int playId, int levelId, TMP_Text targetText, Button targetButton)
    {
        string filePath = Application.dataPath + "/Logs/" + "Play_" + playId + "_Level_" + levelId + ".txt";
        if (File.Exists(filePath))
        {
            string content = File.ReadAllText(filePath);
            targetText.text = content;
            targetButton.interactable = true;
        } else {
            targetText.text = LocalizationManager.Instance.GetLocalizedText("log-not-found");
            targetButton.interactable = false;
        }
    }
}
