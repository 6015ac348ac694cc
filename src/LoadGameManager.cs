/*
 * Lists the logged-in user's saved plays from the SQLite database in StreamingAssets as prefab
 * panels, and lets each one be resumed or deleted. Start builds the connection string, hides the
 * modal, subscribes to language changes and builds the list; every language change rebuilds the
 * panels so their localized labels follow. Resuming stores the play id in PlayerPrefs and loads
 * the main game scene after the click sound. Deleting goes through a confirmation modal whose
 * accept button is rewired for each play, then a transaction, log file cleanup, a result popup and
 * another rebuild.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mono.Data.Sqlite;
using System.Data;
using UnityEngine.SceneManagement;
using System.IO;

public class LoadGameManager : MonoBehaviour
{
    /// <summary>
    /// Holds the panels built by the latest LoadPlays; it is cleared together with the content
    /// children on each rebuild.
    /// </summary>
    private List<GameObject> playPanels = new List<GameObject>(); 
    public GameObject playPrefab;
    public Transform contentPanel;

    public GameObject modalNotificationCanvas;
    public TMP_Text popupMessage;
    public GameObject closeButton;
    public GameObject acceptButton; 
    /// <summary>
    /// SQLite connection string built in Start; LoadPlays and DeletePlay each open a fresh
    /// connection from it.
    /// </summary>
    private string connection;   
    
    [SerializeField] private AudioSource audioSource;
    public AudioClip buttonClickSound;

    void Start()
    {
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }
        string path = Path.Combine(Application.streamingAssetsPath, "GalviTraDB.db");
        connection = "URI=file:" + path;

        // The modal and both of its buttons start hidden, so LanguageConfig skips their labels
        // until a popup shows them.
        modalNotificationCanvas.SetActive(false);
        acceptButton.SetActive(false);
        closeButton.SetActive(false);
        
        //idioma actual
        string currentLanguage = LocalizationManager.Instance.CurrentLanguage;

        //cargar idioma actual
        LocalizationManager.Instance.LoadLanguage(currentLanguage);

        // Suscribirse al evento de cambio de idioma
        LocalizationManager.Instance.OnLanguageChanged += LanguageConfig;

        // Llamar inicialmente para establecer el texto en el idioma actual
        LanguageConfig();

        // LanguageConfig above already built the list once, so this call clears it and builds it a
        // second time.
        LoadPlays();
    }

    public void LanguageConfig()
    {
        // GameObject.Find searches only active objects by name, so these labels must be active in
        // the scene or GetComponent is called on a null result.
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text =
            LocalizationManager.Instance.GetLocalizedText("title-game");

        GameObject.Find("LoadGameSubTitle").GetComponent<TMP_Text>().text =
            LocalizationManager.Instance.GetLocalizedText("load-game");

        GameObject.Find("ButtonBackText").GetComponent<TMP_Text>().text =
            LocalizationManager.Instance.GetLocalizedText("button-back");

            // The modal button labels are looked up only while their objects are active, because
            // GameObject.Find cannot see inactive objects.
            if (acceptButton.activeSelf)
            {
                GameObject.Find("ButtonAcceptText").GetComponent<TMP_Text>().text = 
                LocalizationManager.Instance.GetLocalizedText("button-ok");
            }
            if (closeButton.activeSelf)
            {
                GameObject.Find("ButtonCloseText").GetComponent<TMP_Text>().text = 
                LocalizationManager.Instance.GetLocalizedText("button-close");
            }
        // Rebuilding the panels reapplies the localized prefixes and button texts that LoadPlays
        // writes into each one.
        LoadPlays();
    }

    /// <summary>
    /// Unsubscribing keeps the persistent LocalizationManager from calling LanguageConfig on this
    /// destroyed object after a scene change.
    /// </summary>
    private void OnDestroy()
    {
        // Desuscribirse del evento cuando se destruye el objeto para evitar errores
        LocalizationManager.Instance.OnLanguageChanged -= LanguageConfig; 
    }



    private void LoadPlays()
    {
        playPanels.Clear();
   
        //para eliminar los paneles viejos
        foreach (Transform child in contentPanel)
        {
            // Destroy takes effect at the end of the frame, so the old panels are still children
            // while the new ones are instantiated below.
            Destroy(child.gameObject);
        }     
        
        // With no stored id, the plays of user id 1 are listed.
        int loggedInUserId = PlayerPrefs.GetInt("LoggedInUserId", 1);

        using (IDbConnection dbConnection = new Mono.Data.Sqlite.SqliteConnection(connection))
        {
            dbConnection.Open();
            using (IDbCommand dbCmd = dbConnection.CreateCommand())
            {
                dbCmd.CommandText = "SELECT Id, Name, GameTime, CreatedAt, IdCurrentLevel FROM Plays WHERE IdUser = @IdUser";
                dbCmd.Parameters.Add(new SqliteParameter("@IdUser", loggedInUserId));

                using (IDataReader reader = dbCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int playId = reader.GetInt32(0);
                        string playName = reader.GetString(1);
                        string gameTime = reader.GetString(2);
                        string createdAt = reader.GetString(3);
                        int currentLevelId = reader.GetInt32(4);

                        //datos de currentLevel
                        string currentLevelName = GetLevelName(dbConnection, currentLevelId);
                        
                        // Each panel is parented under contentPanel; transform.Find with a plain
                        // name searches only the panel's direct children, so renaming a child in
                        // the prefab breaks the lookups below.
                        GameObject newPlay = Instantiate(playPrefab, contentPanel);                   
                   
                       
                        // Referencias dinámicas para cada avance guardado   
                        newPlay.transform.Find("PlayNameText").GetComponent<TMP_Text>().text = playName;
                        newPlay.transform.Find("PlayTimeText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("play-time") + ": " + gameTime;
                        newPlay.transform.Find("CreatedAtText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("play-created-at") + ": " + createdAt;
                        newPlay.transform.Find("CurrentLevelText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("play-current-level") + ": " + currentLevelName;

                        // Referencias a los botones                       
                        Button btnLoad = newPlay.transform.Find("ButtonPlay").GetComponent<Button>();
                        Button btnDelete = newPlay.transform.Find("ButtonDelete").GetComponent<Button>();

                        TMP_Text btnLoadText = btnLoad?.GetComponentInChildren<TMP_Text>();
                        TMP_Text btnDeleteText = btnDelete?.GetComponentInChildren<TMP_Text>();

                        btnLoadText.text = LocalizationManager.Instance.GetLocalizedText("button-play");
                        btnDeleteText.text = LocalizationManager.Instance.GetLocalizedText("button-delete"); 
                       
                        // Asignar acciones a los botones                      
                        btnLoad.onClick.AddListener(() => 
                        {
                            PlayButtonSound();
                            // The id is saved and flushed before the scene change starts, so it is
                            // already in PlayerPrefs when the next scene loads.
                            PlayerPrefs.SetInt("CurrentPlayId", playId); 
                            PlayerPrefs.Save();                           
                            // The click sound plays here and again inside the scene-loading
                            // coroutine, which waits for the clip length before loading.
                            LoadScene("MainGame");
                        });

                        btnDelete.onClick.AddListener(() => 
                        {
                            PlayButtonSound();
                            ConfirmDeletePlay(playId, playName);
                        });

                        playPanels.Add(newPlay);
                    }
                }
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

    /// <summary>
    /// Looks up a level name on the caller's open connection while the outer reader is still
    /// reading; ExecuteScalar yields null when no level has that id, so the panel shows "-".
    /// </summary>
    private string GetLevelName(IDbConnection dbConnection, int levelId)
    {
        string levelName = "-";
        using (IDbCommand dbCmd = dbConnection.CreateCommand())
        {
            dbCmd.CommandText = "SELECT Name FROM Levels WHERE Id = @LevelId";
            dbCmd.Parameters.Add(new SqliteParameter("@LevelId", levelId));
            object result = dbCmd.ExecuteScalar();
            if (result != null)
            {
                levelName = result.ToString();
            }
        }
        return levelName;
    }

    public void LoadScene(string scene)
    {
        LoadSceneWithSound(scene);            
    }
    public void LoadSceneWithSound(string sceneName)
    {
        // The load runs as a coroutine so it can wait for the click sound to finish; the coroutine
        // stops if this component's object is deactivated before then.
        StartCoroutine(PlaySoundAndLoadScene(sceneName));
    }

    private System.Collections.IEnumerator PlaySoundAndLoadScene(string sceneName)
    {
        if (audioSource != null && buttonClickSound != null)
        {
            audioSource.PlayOneShot(buttonClickSound);
            // Waits for the clip's full length so the sound is not cut off by the scene change;
            // without a source or clip the scene loads at once.
            yield return new WaitForSeconds(buttonClickSound.length);
        }
        SceneManager.LoadScene(sceneName);
    }

    private void ConfirmDeletePlay(int playId, string playName)
    {
        Color colorPopup = Color.blue;
        string messagePopup = LocalizationManager.Instance.GetLocalizedText("play-delete-question") + " " + playName + "?";
               
        closeButton.SetActive(true);
        acceptButton.SetActive(true);

        if (popupMessage != null)
        {
            popupMessage.text = messagePopup;
            popupMessage.color = colorPopup;
        }
        if (modalNotificationCanvas != null)
        {
            modalNotificationCanvas.SetActive(true);
        }
        // Clearing old listeners first makes accept delete only the play chosen last; without it,
        // every play opened in this modal would be deleted together.
        acceptButton.GetComponent<Button>().onClick.RemoveAllListeners();
        acceptButton.GetComponent<Button>().onClick.AddListener(() => 
        {
            PlayButtonSound(); 
            DeletePlay(playId);
        });
    }

    void DeletePlay(int playId)
    {
        int loggedInUserId = PlayerPrefs.GetInt("LoggedInUserId", 1);

        using (IDbConnection dbConnection = new Mono.Data.Sqlite.SqliteConnection(connection))
        {
            dbConnection.Open();
            // The PlaysLevels rows go first and the Plays row second in one transaction; the Plays
            // delete also requires the row to belong to the logged-in user.
            using (IDbTransaction transaction = dbConnection.BeginTransaction())
            {
                try
                {
                    // Eliminar de PlaysLevels
                    using (IDbCommand dbCmd = dbConnection.CreateCommand())
                    {
                        dbCmd.CommandText = "DELETE FROM PlaysLevels WHERE IdPlay = @playId;";
                        dbCmd.Parameters.Add(new SqliteParameter("@playId", playId));
                        dbCmd.Transaction = transaction;
                        dbCmd.ExecuteNonQuery();
                    }

                    // Eliminar de Plays
                    using (IDbCommand dbCmd = dbConnection.CreateCommand())
                    {
                        dbCmd.CommandText = "DELETE FROM Plays WHERE Id = @playId AND IdUser = @IdUser";
                        dbCmd.Parameters.Add(new SqliteParameter("@playId", playId));
                        dbCmd.Parameters.Add(new SqliteParameter("@IdUser", loggedInUserId));
                        dbCmd.Transaction = transaction;                        

                        // Zero affected rows means no play with this id belongs to the user, and
                        // the rollback also restores the PlaysLevels rows removed above.
                        if (dbCmd.ExecuteNonQuery() > 0)
                        {
                            transaction.Commit();
                            // Log files are removed only after the commit has succeeded.
                            DeleteLogFiles(playId);
                            ShowPopup("PlayDeleted");
                        }
                        else
                        {
                            transaction.Rollback();
                            ShowPopup("ErrorDeletePermission");
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // An exception in either command undoes the whole transaction and is reported
                    // with the same permission message.
                    transaction.Rollback();
                    Debug.LogError("Error al eliminar: " + ex.Message);
                    ShowPopup("ErrorDeletePermission");
                }
            }
        }
        // The list is rebuilt whatever the outcome, behind the result popup.
        LoadPlays();
    }

    void DeleteLogFiles(int playId)
    {
        string logFolderPath = Application.dataPath + "/Logs";

        if (!Directory.Exists(logFolderPath))
            return;

        // The pattern keeps the literal underscore after the id, so for play 7 it matches
        // Play_7_Level_2.txt but not Play_17_Level_2.txt.
        string[] logFiles = Directory.GetFiles(logFolderPath, $"Play_{playId}_Level_*.txt");

        foreach (string file in logFiles)
        {
            try
            {
                // A file that cannot be deleted is logged and skipped, so the remaining files are
                // still tried.
                File.Delete(file);
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning($"No se pudo eliminar el archivo de log: {file}. Error: {ex.Message}");
            }
        }
    }

    private void ShowPopup(string type)
    {
        string messagePopup = ""; 
        Color colorPopup = Color.white; 
        bool isMessageImportant = false;       
        
        // Result popups never offer accept; only the close button, when shown, dismisses them.
        acceptButton.SetActive(false);

        // A type other than the two handled leaves an empty white message with the close button
        // hidden.
        switch (type)
        {
            case "PlayDeleted":
                messagePopup = LocalizationManager.Instance.GetLocalizedText("play-delete-ok"); 
                colorPopup = Color.green; 
                isMessageImportant = true; 
                break;

            case "ErrorDeletePermission":
                messagePopup = LocalizationManager.Instance.GetLocalizedText("play-error-delete-permission"); 
                colorPopup = Color.red; 
                isMessageImportant = true; 
                break;           
        }

        if (popupMessage != null)
        {
            popupMessage.text = messagePopup; 
            popupMessage.color = colorPopup; 
        }

        if (closeButton != null)
        {
            closeButton.SetActive(isMessageImportant);             
        }
        
        if (modalNotificationCanvas != null)
        {
            modalNotificationCanvas.SetActive(true); 
        }
    }

    public void ClosePopup()
    {
        if (modalNotificationCanvas != null)
        {
            PlayButtonSound();
            modalNotificationCanvas.SetActive(false);
            // Both buttons are hidden again so the next ConfirmDeletePlay or ShowPopup starts from
            // the same state.
            closeButton.SetActive(false);
            acceptButton.SetActive(false);
        }
    }
}
