/*
 * Drives the rankings menu. Start applies localized text to the title and two buttons and
 * subscribes to later language changes, and OnDestroy unsubscribes. A button click plays the click
 * sound, waits for the clip's length, then loads the scene named by the button's string argument,
 * replacing the open scenes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class RankingsMenuManager : MonoBehaviour
{
    public AudioSource audioSource;
    public AudioClip buttonClickSound;

    private void Start()
    {
        // Obtener idioma desde PlayerPrefs
        string storedLanguage = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(storedLanguage);
        LocalizationManager.Instance.OnLanguageChanged += languageConfig;

        languageConfig(); // Se aplica cambio de idioma al inicio del juego
    }

    private void OnDestroy()
    {
        // Cancelar la suscripción al cambio de idioma
        if (LocalizationManager.Instance != null)
        {
            LocalizationManager.Instance.OnLanguageChanged -= languageConfig;
        }
    }

    private void Update()
    {

    }

    public void OnButtonClick(string action)
    {
        StartCoroutine(PlayClickAndExecute(action));
    }

    private System.Collections.IEnumerator PlayClickAndExecute(string action)
    {
        audioSource.PlayOneShot(buttonClickSound);
        yield return new WaitForSeconds(buttonClickSound.length);
        LoadScene(action);
    }

    public void LoadScene(string scene)
    {
        SceneManager.LoadScene(scene);
    }

    // ---------------------------
    // Nuevas Funciones Locatización
    // ---------------------------
    public void languageConfig()
    {
        // Each named object must be active and hold a TMP_Text; otherwise Find returns null and
        // the line throws.
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("title-game");
        GameObject.Find("ButtonRankingUserText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("ranking-user-title");
        GameObject.Find("ButtonBackText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-back");
    }
}
