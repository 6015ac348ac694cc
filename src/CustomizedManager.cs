/*
 * Drives a customization menu screen. It loads the current language and fills the title, subtitle
 * and button labels with localized text. It refills them on each language change until the object
 * is destroyed. LoadScene switches scenes by name.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class CustomizedManager : MonoBehaviour
{
    void Start()
    {
        string currentLanguage = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(currentLanguage);
        // Subscribing here lets later language changes refill the labels. OnDestroy removes the
        // handler so the singleton does not call into a destroyed object.
        LocalizationManager.Instance.OnLanguageChanged += languageConfig;

        languageConfig();
    }

    void OnDestroy()
    {
        if (LocalizationManager.Instance != null)
        {
            LocalizationManager.Instance.OnLanguageChanged -= languageConfig;
        }
    }

    void Update()
    {

    }

    public void LoadScene(string scene)
    {
        SceneManager.LoadScene(scene);
    }

    /// <summary>
    /// Each label is looked up by object name. If an object is renamed or inactive, GameObject.Find
    /// returns null and the GetComponent call throws.
    /// </summary>
    public void languageConfig()
    {
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("title-game");
        GameObject.Find("CustomizeSubTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("develop-menu");
        GameObject.Find("ButtonGamesText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("games");
        GameObject.Find("ButtonLevelsText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customize-levels");
        GameObject.Find("ButtonCardsText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customize-cards");
        GameObject.Find("ButtonRandomCardsText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("random-cards");
        GameObject.Find("ButtonBackText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-back");
    }
}
