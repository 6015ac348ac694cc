/*
 * Drives the main menu: it localizes the menu labels, shows the developer menu button only to
 * admins, sends buttons to other scenes after the click sound and offers a quit confirmation
 * modal. Start subscribes languageConfig to language changes, hides the modal and then queries the
 * SQLite database for the logged-in user's admin flag. Scene changes record the current scene name
 * in PlayerPrefs as PreviousScene before loading.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Mono.Data.Sqlite;
using UnityEngine.UI;
using System.Data;
using System.IO;

public class MainMenu : MonoBehaviour
{
    public GameObject modalNotificationCanvas;
    public TMP_Text popupMessage;
    public GameObject closeButton; 
    public GameObject confirmQuitbutton; 
    
    [SerializeField] private AudioSource audioSource;
    public AudioClip buttonClickSound;
    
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

        //desactivar popup notification al entrar a esta escena
        modalNotificationCanvas.SetActive(false);

        // Habilitar o deshabilitar el botón Menú Desarrollador
        GameObject buttonMenuCustomize = GameObject.Find("ButtonMenuCustomize");
        if (buttonMenuCustomize != null)
        {
            // This runs after languageConfig, so the first call still finds and labels the button
            // before it is hidden from non-admins.
            buttonMenuCustomize.SetActive(IsUserAdmin());
        }
    }

    private void OnDestroy()
    {
        // Skips unsubscribing when the persistent manager is already gone, as when both are torn
        // down together.
        if (LocalizationManager.Instance != null)
        {
            // Desuscribirse del evento cuando se destruye el objeto para evitar errores
            LocalizationManager.Instance.OnLanguageChanged -= languageConfig; 
        }
    }

    void Update()
    {
        
    }
    
    public void LoadScene(string scene)
    {
        // Started as a coroutine so the scene loads only after the click sound has played.
        StartCoroutine(PlaySoundAndLoadScene(scene));
    }

    private IEnumerator PlaySoundAndLoadScene(string scene)
    {
        if (audioSource != null && buttonClickSound != null)
        {
            audioSource.PlayOneShot(buttonClickSound);
            yield return new WaitForSeconds(buttonClickSound.length);
        }
        // Saved after the sound wait but before the load, so the name recorded is still this menu
        // scene's.
        PlayerPrefs.SetString("PreviousScene", SceneManager.GetActiveScene().name);
        PlayerPrefs.Save();
        SceneManager.LoadScene(scene);
    }
    
    public void languageConfig()
    {
        // Labels are found by object name on every call, so each must be active when this runs.
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = 
            LocalizationManager.Instance.GetLocalizedText("title-game");

        GameObject.Find("GameScreenSubTitle").GetComponent<TMP_Text>().text = 
            LocalizationManager.Instance.GetLocalizedText("subtitle-game");

        GameObject.Find("ButtonStartGameText").GetComponent<TMP_Text>().text = 
            LocalizationManager.Instance.GetLocalizedText("start-game"); 
        
        GameObject.Find("ButtonLoadGameText").GetComponent<TMP_Text>().text = 
            LocalizationManager.Instance.GetLocalizedText("load-game"); 

        // Hidden from non-admins, the button's label can no longer be found.
        GameObject buttonMenuCustomizeText = GameObject.Find("ButtonMenuCustomizeText");
        if (buttonMenuCustomizeText != null)
        {
            buttonMenuCustomizeText.GetComponent<TMP_Text>().text = 
                LocalizationManager.Instance.GetLocalizedText("develop-menu"); 
        }
    }

    public void ShowPopup(string type)
    {
        string messagePopup = ""; 
        Color colorPopup = Color.white; 
        bool isCloseButtonVisible = false;        
        bool isConfirmQuitButtonVisible = false;        
        
        // Only "ConfirmQuit" fills the popup; any other type opens the modal with an empty white
        // message and both buttons hidden.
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
            // Each button is activated before its label is looked up, because GameObject.Find only
            // returns active objects.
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
            modalNotificationCanvas.SetActive(false);
        }
    }

    public void ConfirmQuit()
    {
        PlayButtonSound();
        // Application.Quit has no effect while running inside the Unity editor.
        Application.Quit();
    }

    public void logOut()
    {
        // Uses the same coroutine, so PreviousScene is set to this menu before the login scene
        // loads.
        LoadScene("Login");        
    }

    private bool IsUserAdmin()
    {
        // -1 marks no logged-in user, and the method returns false without opening the database.
        int loggedInUserId = PlayerPrefs.GetInt("LoggedInUserId", -1);
        if (loggedInUserId == -1)
        {
            return false;            
        }

        string connection = "URI=file:" + Path.Combine(Application.streamingAssetsPath, "GalviTraDB.db");
        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();
            using (IDbCommand dbCmd = dbConnection.CreateCommand())
            {
                dbCmd.CommandText = "SELECT IsAdmin FROM Users WHERE Id = @Id";
                dbCmd.Parameters.Add(new SqliteParameter("@Id", loggedInUserId));

                using (IDataReader reader = dbCmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // Only an IsAdmin value of exactly 1 counts; a missing user row falls
                        // through to false.
                        return reader.GetInt32(0) == 1;
                    }
                }
            }
        }
        return false;
    }
}
