/*
 * Runs the title scene: it localizes the title labels, makes sure the persistent AudioManager's
 * sources are enabled, bobs the start button each frame and handles scene changes and a quit
 * confirmation modal. Start needs LocalizationManager.Instance and AudioManager.Instance to exist
 * already, since it uses both without null checks. Scene loads wait for the click sound, and only
 * the configuration route records PreviousScene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class MainScene : MonoBehaviour
{
    //ESTE script depende de que esté activo el AudioManager
    public GameObject modalNotificationCanvas;
    public TMP_Text popupMessage;     
    public GameObject confirmQuitbutton; 
    public GameObject closeButton; 

    [SerializeField] private AudioSource audioSource;
    public AudioClip buttonClickSound;

    public RectTransform startButtonTransform; //se usa en el efecto flotante del botón START
    /// <summary>
    /// Rest position captured in Start; Update offsets only its y from this value, so the bobbing
    /// never drifts.
    /// </summary>
    private Vector3 originalButtonPos;
    
    void Start()
    {
        //idioma actual
        string currentLanguage = LocalizationManager.Instance.CurrentLanguage;

        //cargar idioma actual
        LocalizationManager.Instance.LoadLanguage(currentLanguage);

        // Suscribirse al evento de cambio de idioma
        LocalizationManager.Instance.OnLanguageChanged += languageConfig;

        // Llamar inicialmente para establecer el texto en el idioma actual
        languageConfig();

        // Re-enables the persistent sources if they are disabled; their volume and playback are
        // left untouched here.
        if (!AudioManager.Instance.musicSource.enabled)
        {
            AudioManager.Instance.musicSource.enabled = true;
        }
        if (!AudioManager.Instance.soundEffectSource.enabled)
        {
            AudioManager.Instance.soundEffectSource.enabled = true;
        }

        //para el efecto de botón flotante
        if (startButtonTransform != null)
        {
            originalButtonPos = startButtonTransform.localPosition;
        }
    }

    private void OnDestroy()
    {
        if (LocalizationManager.Instance != null)
        {
            // Desuscribirse del evento cuando se destruye el objeto para evitar errores
            LocalizationManager.Instance.OnLanguageChanged -= languageConfig; 
        }
    }
     
    void Update()
    {
        if (startButtonTransform != null)
        {
            // Gives an offset of up to 3 units each way with a period of about 3.14 seconds; at
            // Time.time 0.785 the sine is about 1 and the button sits 3 units above its rest
            // position.
            float floatAmount = Mathf.Sin(Time.time * 2) * 3f;
            startButtonTransform.localPosition = new Vector3(
                originalButtonPos.x,
                originalButtonPos.y + floatAmount,
                originalButtonPos.z
            );
        }
    }

    // para escenas sin tanto botón
    public void GoToConfigurationScene()
    {
        // Records the fixed name "MainScene" as PreviousScene before the sound wait starts.
        PlayerPrefs.SetString("PreviousScene", "MainScene");
        PlayerPrefs.Save();        
        StartCoroutine(PlaySoundAndLoadScene("Configuration"));
    }

    // para escenas con mucho botón; entonces, no afectar los otros mismos
    public void LoadScene(string scene)
    {
        // Unlike GoToConfigurationScene, this route leaves PreviousScene unchanged.
        StartCoroutine(PlaySoundAndLoadScene(scene));
    }

    private IEnumerator PlaySoundAndLoadScene(string scene)
    {
        if (audioSource != null && buttonClickSound != null)
        {
            audioSource.PlayOneShot(buttonClickSound);
            yield return new WaitForSeconds(buttonClickSound.length);
        }
        SceneManager.LoadScene(scene);
    }

    public void languageConfig()
    {
        //gameTitle, gameSubtitle, etc son los nombres de las clases en el Hierarchy view y del JSON
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = 
            LocalizationManager.Instance.GetLocalizedText("title-game");

        GameObject.Find("GameScreenSubTitle").GetComponent<TMP_Text>().text = 
            LocalizationManager.Instance.GetLocalizedText("subtitle-game");

        // Labels are looked up by object name on every call, so all three must be active whenever
        // the language changes.
        GameObject.Find("ButtonStartText").GetComponent<TMP_Text>().text = 
            LocalizationManager.Instance.GetLocalizedText("button-start"); 
    }

    public void ShowPopup(string type)
    {
        string messagePopup = ""; 
        Color colorPopup = Color.white; 
        bool isCloseButtonVisible = false;        
        bool isConfirmQuitButtonVisible = false;        
        
        // Only "ConfirmQuit" is handled; other types show the modal with an empty white message
        // and no buttons.
        if (type == "ConfirmQuit")
        {
            messagePopup = LocalizationManager.Instance.GetLocalizedText("confirm-quit"); 
            colorPopup = new Color(0f,0.11f,1f); 
            isCloseButtonVisible = true; 
            isConfirmQuitButtonVisible = true; 
        }

        if (modalNotificationCanvas != null)
        {
            modalNotificationCanvas.SetActive(true); 
        }   
        
        if (popupMessage != null)
        {
            popupMessage.text = messagePopup; 
            popupMessage.color = colorPopup; 
        }

        if (closeButton != null)
        {
            // The button must be active before its label is found, since GameObject.Find skips
            // inactive objects.
            closeButton.SetActive(isCloseButtonVisible);
            if(isCloseButtonVisible)
            {
                GameObject.Find("ButtonCloseText").GetComponent<TMP_Text>().text =
                LocalizationManager.Instance.GetLocalizedText("button-close");
            }
        }

        if (confirmQuitbutton != null)
        {
            confirmQuitbutton.SetActive(isConfirmQuitButtonVisible);             
            if(isConfirmQuitButtonVisible)
            {
                GameObject.Find("ButtonOKText").GetComponent<TMP_Text>().text =
                LocalizationManager.Instance.GetLocalizedText("button-ok");
            }
        }
    }

    public void QuitGame()
    {
        PlayButtonSound();
        // The click sound plays while the modal opens; the game quits only through ConfirmQuit.
        ShowPopup("ConfirmQuit");
    }
    public void ConfirmQuit()
    {
        PlayButtonSound();
        Application.Quit();
    }

    private void PlayButtonSound()
    {
        if (audioSource != null && buttonClickSound != null)
        {
            audioSource.PlayOneShot(buttonClickSound);
        }
    }

    public void ClosePopup()
    {
        if (modalNotificationCanvas != null)
        {
            PlayButtonSound();
            // Only the canvas is hidden; the buttons keep their state until the next ShowPopup
            // sets them again.
            modalNotificationCanvas.SetActive(false);
        }
    }
}
