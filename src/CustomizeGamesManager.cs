/*
 * Sets localized texts for the title, subtitle and the create, edit-delete and back buttons of a
 * menu screen, refreshes them on every language change, and lets buttons switch scenes by name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class CustomizeGamesManager : MonoBehaviour
{
    void Start()
    {
        string currentLanguage = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(currentLanguage);
        // Subscribing before the first languageConfig call keeps the labels current on later
        // changes; OnDestroy removes the same handler once this object goes away.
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

    
    // Update is called once per frame
    void Update()
    {
        
    }

    public void LoadScene(string scene)
    {
        SceneManager.LoadScene(scene);
    }

    public void languageConfig()
    {
        // Each label is looked up by object name across the scene, so every named object must
        // exist and be active, or GetComponent is called on null and throws.
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("title-game");
        GameObject.Find("CustomizeGameSubTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("games");
        GameObject.Find("ButtonCreateText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-create");
        GameObject.Find("ButtonEditDeleteText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-edit-delete");
        GameObject.Find("ButtonBackText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-back");
    }

}
