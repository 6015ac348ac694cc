/*
 * Sets the labels of a customize-cards screen in the current language and keeps them in step with
 * language changes. Start loads the language, subscribes languageConfig to the change event and
 * then calls it once, and OnDestroy removes that subscription.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CustomizedCardsManager : MonoBehaviour
{
    void Start()
    {
        var currentLang = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(currentLang);
        // Subscribing here means every later language switch rewrites the labels again without
        // reloading the scene.
        LocalizationManager.Instance.OnLanguageChanged += languageConfig;
        
        languageConfig();
    }

    void OnDestroy()
    {
        // The null check lets teardown go ahead even when the localization singleton no longer
        // exists.
        if (LocalizationManager.Instance != null)
            LocalizationManager.Instance.OnLanguageChanged -= languageConfig;
    }

    void Update()
    {

    }

    public void LoadScene(string scene)
    {
        SceneManager.LoadScene(scene);
    }

    public void languageConfig()
    {
        // GameObject.Find returns only active objects, so all five labels must be active whenever
        // this runs.
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("title-game");
        GameObject.Find("CustomizeCardsSubTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customize-cards");
        GameObject.Find("ButtonCreateText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-create");
        GameObject.Find("ButtonEditDeleteText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-edit-delete");
        GameObject.Find("ButtonBackText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-back");
    }
    
}
