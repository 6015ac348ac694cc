/*
 * Drives the information screen, seven panels each paired with a button, where ShowTab keeps at
 * most one panel visible and highlighted and fills its body from LocalizationManager. Start
 * removes duplicate audio listeners and event systems, loads the current language, subscribes
 * languageConfig to language changes and opens the management panel; OnDestroy drops the
 * subscription. languageConfig relabels headings and buttons by scene object name, then redraws
 * the panel held in activeTab. The back button plays the click, waits out its length and leaves
 * through LoadPreviousScene, which reads the PreviousScene preference.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections;

public class InfoScreenManager : MonoBehaviour
{
    public GameObject controlsTab;
    public GameObject scoringTab;
    public GameObject classificationTab;
    public GameObject rankingTab;
    public GameObject charactersTab;
    public GameObject managementTab;
    public GameObject pillarsTab;

    public Button controlsButton;
    public Button scoringButton;
    public Button classificationButton;
    public Button rankingButton;
    public Button charactersButton;
    public Button managementButton;
    public Button pillarsButton;

    public AudioSource audioSource;
    public AudioClip buttonClickSound;

    /// <summary>
    /// Tint for the chosen tab's button; ShowTab resets every other button to defaultColor on each
    /// call.
    /// </summary>
    Color32 selectedColor = new Color32(0, 164, 255, 255);
    Color32 defaultColor = new Color32(0, 50, 255, 255);
    /// <summary>
    /// Panel currently shown, kept so languageConfig can redraw it; it starts as management, the
    /// panel Start opens.
    /// </summary>
    string activeTab = "management";

    void Start()
    {
        // Runs before any UI work so a scene holding several AudioListeners or EventSystems ends
        // up with one listener and one active event system.
        EnsureSingleInstance<AudioListener>();
        EnsureSingleInstance<UnityEngine.EventSystems.EventSystem>();

        string languageKey = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(languageKey);
        // Removed again in OnDestroy; otherwise a manager that outlives this scene would keep
        // calling languageConfig on the destroyed component.
        LocalizationManager.Instance.OnLanguageChanged += languageConfig;
        languageConfig();
        // languageConfig has already redrawn activeTab, which is management at this point; ShowTab
        // plays the click sound on each of these calls.
        ShowTab("management");
    }

    void OnDestroy()
    {
        LocalizationManager.Instance.OnLanguageChanged -= languageConfig;
    }

    public void languageConfig()
    {
        // GameObject.Find only returns active objects, so every named label must be active
        // whenever this runs, or GetComponent is called on null.
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("title-game");
        GameObject.Find("InformationScreenSubTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("info-title");
        GameObject.Find("ButtonBackText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-back");

        GameObject.Find("ControlsButtonText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("info-title-controls");
        GameObject.Find("ScoringButtonText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("info-title-scoring");
        GameObject.Find("ClassificationButtonText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("info-title-classification");
        GameObject.Find("RankingButtonText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("info-title-ranking");
        GameObject.Find("CharactersButtonText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-characters");
        GameObject.Find("PillarsButtonText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("pillars");
        GameObject.Find("ManagementButtonText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("info-title-management");

        // Panel body text is set only in ShowTab, so the open panel is redrawn to pick up the new
        // language.
        ShowTab(activeTab);
    }

    /// <summary>
    /// Hides all seven panels and resets every button tint before showing and highlighting the
    /// named one; a name matching no case leaves every panel hidden yet is still stored in
    /// activeTab. Each panel's text is fetched after SetActive(true) because Find skips inactive
    /// objects.
    /// </summary>
    public void ShowTab(string tabName)
    {
        PlayButtonSound();
        activeTab = tabName;

        controlsTab.SetActive(false);
        scoringTab.SetActive(false);
        classificationTab.SetActive(false);
        rankingTab.SetActive(false);
        charactersTab.SetActive(false);
        pillarsTab.SetActive(false);
        managementTab.SetActive(false);

        controlsButton.GetComponent<Image>().color = defaultColor;
        scoringButton.GetComponent<Image>().color = defaultColor;
        classificationButton.GetComponent<Image>().color = defaultColor;
        rankingButton.GetComponent<Image>().color = defaultColor;
        charactersButton.GetComponent<Image>().color = defaultColor;
        pillarsButton.GetComponent<Image>().color = defaultColor;
        managementButton.GetComponent<Image>().color = defaultColor;

        switch (tabName)
        {
            case "controls":
                controlsTab.SetActive(true);
                controlsButton.GetComponent<Image>().color = selectedColor;
                GameObject.Find("controlsTabText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("info-controls");
                break;
            case "scoring":
                scoringTab.SetActive(true);
                scoringButton.GetComponent<Image>().color = selectedColor;
                GameObject.Find("scoringTabText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("info-scoring");
                break;
            case "classification":
                classificationTab.SetActive(true);
                classificationButton.GetComponent<Image>().color = selectedColor;
                GameObject.Find("classificationTabText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("info-classification");
                break;
            case "ranking":
                rankingTab.SetActive(true);
                rankingButton.GetComponent<Image>().color = selectedColor;
                GameObject.Find("rankingTabText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("info-ranking");
                break;
            case "characters":
                charactersTab.SetActive(true);
                charactersButton.GetComponent<Image>().color = selectedColor;
                // The characters, pillars and management texts have each literal backslash-n pair
                // replaced with a real line break; the other panels show their text as returned.
                GameObject.Find("charactersTabText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("info-characters").Replace("\\n", "\n");
                break;
             case "pillars":
                pillarsTab.SetActive(true);
                pillarsButton.GetComponent<Image>().color = selectedColor;
                GameObject.Find("pillarsTabText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("info-pillars").Replace("\\n", "\n");
                break;
            case "management":
                managementTab.SetActive(true);
                managementButton.GetComponent<Image>().color = selectedColor;
                GameObject.Find("managementTabText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("info-management").Replace("\\n", "\n");
                break;
        }
    }

    void PlayButtonSound()
    {
        audioSource.PlayOneShot(buttonClickSound);
    }

    public void OnButtonClick()
    {
        StartCoroutine(PlayClickAndExecute());
    }

    /// <summary>
    /// Waits the clip's full length so the click is heard before leaving; WaitForSeconds counts
    /// scaled time, so it only finishes while Time.timeScale is above zero.
    /// </summary>
    IEnumerator PlayClickAndExecute()
    {
        audioSource.PlayOneShot(buttonClickSound);
        yield return new WaitForSeconds(buttonClickSound.length);

        LoadPreviousScene();
    }

    /// <summary>
    /// MainMenu or a missing key loads the main menu; Tutorial resumes through TutorialManager and
    /// any other value through GameManager, both passing InformationGame and falling back to the
    /// main menu when their singleton is null.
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
                    TutorialManager.Instance.ResumeGame("InformationGame");
                }
                else
                {
                    SceneManager.LoadScene("MainMenu");
                }
            }
            else
            {
                if (GameManager.Instance != null)
                {
                    GameManager.Instance.ResumeGame("InformationGame");
                }
                else
                {
                    SceneManager.LoadScene("MainMenu");
                }
            }
        } else {
            // With no key the main menu is assumed and recorded, so the next screen that reads
            // PreviousScene finds MainMenu.
            PlayerPrefs.SetString("PreviousScene", "MainMenu");
            PlayerPrefs.Save();
            SceneManager.LoadScene("MainMenu");
        }

    }

    /// <summary>
    /// Keeps the first instance returned and removes the rest; extra event systems are only
    /// deactivated, for other types only the component is destroyed, so the rest of its object
    /// stays.
    /// </summary>
    void EnsureSingleInstance<T>() where T : Component
    {
        // FindObjectsOfType skips inactive objects, so event systems switched off by an earlier
        // call are not counted again.
        T[] components = FindObjectsOfType<T>();
        if (components.Length > 1)
        {
            // Starting at 1 leaves index 0 in place; with zero or one result the loop never runs.
            for (int i = 1; i < components.Length; i++)
            {
                if (typeof(T) == typeof(UnityEngine.EventSystems.EventSystem))
                {
                    components[i].gameObject.SetActive(false);
                }
                else
                {
                    // Destroy takes effect at the end of the frame, so the extra listener still
                    // exists for the rest of this Start.
                    Destroy(components[i]);
                }
            }
        }
    }
}
