/*
 * Drives the random-cards menu scene: it localizes the title and the create, edit/delete and back
 * button labels on start and on every language change, and loads whatever scene a button passes by
 * name.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;


public class RandomCardsManager : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        string currentLanguage = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(currentLanguage);
        LocalizationManager.Instance.OnLanguageChanged += languageConfig;
        languageConfig();


    }
    private void OnDestroy()
    {
        // The null check covers the case where the localization singleton has already been
        // destroyed, for example while the application is quitting.
        if (LocalizationManager.Instance != null)
        {
            LocalizationManager.Instance.OnLanguageChanged -= languageConfig;
        }
    }
    
    private void Update()
    {
        
    }

    /// <summary>
    /// The scene name comes from the button's inspector setting and must match a scene included in
    /// the build.
    /// </summary>
    public void LoadScene(string scene)
    {
        SceneManager.LoadScene(scene);
    }

    public void languageConfig()
    {
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("title-game");
        GameObject.Find("RandomCardsSubTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("random-cards");
        GameObject.Find("ButtonCreateText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-create");
        GameObject.Find("ButtonEditDeleteText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-edit-delete");
        GameObject.Find("ButtonBackText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-back");
    }
}
