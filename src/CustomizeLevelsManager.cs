/*
 * Holds the scripts for the customize-levels menu and for the edit/delete level list.
 * CustomizeLevelsManager only localizes the menu labels and loads scenes.
 * ListCustomizeLevelsManager reads the current user's levels from SQLite and builds one panel per
 * level with edit and delete buttons. It passes the chosen level id to the edit scene through
 * PlayerPrefs, and after a confirmation in a shared modal it deletes the level and its card links
 * in one transaction. The modal's accept button is rewired for each confirmation, and a language
 * change or a deletion rebuilds the whole list.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;
using UnityEngine.UI;
using System;
using System.IO;

public class CustomizeLevelsManager : MonoBehaviour
{
    void Start()
    {
        string savedLanguage = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(savedLanguage);
        // Removed again in OnDestroy, so a destroyed menu is not called on a later language
        // change.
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
    /// Each label is found by object name, so the named objects must be active when this runs.
    /// </summary>
    public void languageConfig (){
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("title-game");
        GameObject.Find("CustomizeLevelsSubTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customize-levels");
        GameObject.Find("ButtonCreateText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-create");
        GameObject.Find("ButtonEditDeleteText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-edit-delete");
        GameObject.Find("ButtonBackText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-back");

    }

}

/// <summary>
/// Screen listing the current user's levels, with edit and delete actions and a confirmation modal.
/// </summary>
public class ListCustomizeLevelsManager : MonoBehaviour
{
    public GameObject levelPrefab;
    public Transform contentPanel;
    public GameObject modalNotificationCanvas;
    public TMP_Text popupMessage;
    public GameObject closeButton;
    public GameObject acceptButton;
    /// <summary>
    /// Rebuilt from the database on every LoadLevels call; the row panels are created from it.
    /// </summary>
    private List<CustomLevel> levels = new List<CustomLevel>();
    private string connection;
    /// <summary>
    /// The connection string is set before LanguageConfig because LanguageConfig calls LoadLevels,
    /// so on start the list is loaded twice. The buttons are hidden first, so their label lookups
    /// are skipped.
    /// </summary>
    void Start()
    {
        string databasePath = Path.Combine(Application.streamingAssetsPath, "GalviTraDB.db");
        connection = "URI=file:" + databasePath;
        modalNotificationCanvas.SetActive(false);
        acceptButton.SetActive(false);
        closeButton.SetActive(false);
        string savedLanguage = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(savedLanguage);
        LocalizationManager.Instance.OnLanguageChanged += LanguageConfig;
        LanguageConfig();
        LoadLevels();
    }
    /// <summary>
    /// Also rebuilds the list, so each row's edit and delete labels take the new language.
    /// </summary>
    public void LanguageConfig (){
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("title-game");
        GameObject.Find("CustomizeLevelsSubTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-levels-edit-delete-title");
        GameObject.Find("ButtonBackText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-back");
        // Accept and close labels are only findable while their buttons and the popup are active.
        if(acceptButton.activeInHierarchy){
            GameObject.Find("ButtonAcceptText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-ok");
        }
		if (closeButton.activeInHierarchy) {
				GameObject.Find("ButtonCloseText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-close");
			}
        LoadLevels();
    }
    void OnDestroy()
    {
        // Desuscribirse del evento al destruir el GameObject
        LocalizationManager.Instance.OnLanguageChanged -= LanguageConfig;
    }
    /// <summary>
    /// Empties the data list and destroys the current row panels before querying again. Unity's
    /// Destroy takes effect at the end of the frame, so old panels stay until then.
    /// </summary>
    void LoadLevels()
    {
        levels.Clear();
        foreach (Transform child in contentPanel)
        {
            Destroy(child.gameObject);
        }

        // Falls back to user id 1 when no login id has been stored, so only that user's levels are
        // listed.
        int idUserSession = PlayerPrefs.GetInt("LoggedInUserId", 1);
        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();
            using (IDbCommand dbCommand = dbConnection.CreateCommand())
            {
                dbCommand.CommandText = "SELECT Id, Name FROM Levels WHERE IdUser = @IdUser";
                dbCommand.Parameters.Add(new SqliteParameter("@IdUser", idUserSession));

                using (IDataReader reader = dbCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int id = reader.GetInt32(0);
                        string name = reader.GetString(1);
                        levels.Add(new CustomLevel(id, name));
                    }
                }
            }
        }

        // In C# each foreach iteration has its own level variable, so each row's listeners keep
        // that row's id and name.
        foreach (var level in levels)
        {
            GameObject levelPanel = Instantiate(levelPrefab, contentPanel);
            levelPanel.transform.Find("LevelNameText").GetComponent<TMP_Text>().text = level.Name;

            var editButton = levelPanel.transform.Find("ButtonEdit").GetComponent<Button>();
            var deleteButton = levelPanel.transform.Find("ButtonDelete").GetComponent<Button>();
            TMP_Text textEdit = editButton?.GetComponentInChildren<TMP_Text>();
			TMP_Text textDelete = deleteButton?.GetComponentInChildren<TMP_Text>();
			textEdit.text = LocalizationManager.Instance.GetLocalizedText("button-edit");
			textDelete.text = LocalizationManager.Instance.GetLocalizedText("button-delete");
			editButton.onClick.AddListener(() => EditLevel(level.Id));
			deleteButton.onClick.AddListener(() => ConfirmDeleteLevel(level.Id, level.Name));
        }
    }

    /// <summary>
    /// Stores the id under "EditingLevelId" in PlayerPrefs so the edit scene can read which level
    /// to load.
    /// </summary>
    public void EditLevel(int levelId)
    {
        PlayerPrefs.SetInt("EditingLevelId", levelId);
        SceneManager.LoadScene("UpdateCustomizeLevels");
    }

    public void LoadPreviousScene(){
        SceneManager.LoadScene("CustomizeLevelsMain");
    }

    /// <summary>
    /// Shows a question naming the level, with both buttons active. The button labels are looked up
    /// after the modal is shown, because GameObject.Find skips inactive objects.
    /// </summary>
    private void ConfirmDeleteLevel(int levelId, string levelName)
    {
        // Mostrar modal y botones
        Color color = Color.blue;
        string LoadMessage = LocalizationManager.Instance.GetLocalizedText("customized-levels-delete-question") + " " + levelName + "?";
        closeButton.SetActive(true);
        acceptButton.SetActive(true);
        
        if (popupMessage != null)
        {
            popupMessage.text = LoadMessage;
            popupMessage.color = color;
        }

        if (modalNotificationCanvas != null)
        {
            modalNotificationCanvas.SetActive(true);
        }

        if (acceptButton.activeSelf)
        {
            GameObject.Find("ButtonAcceptText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-ok");
        }

        if (closeButton.activeSelf) {
            GameObject.Find("ButtonCloseText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-close");
        }

        // Cambiar la funcionalidad del botón accept temporalmente
        acceptButton.GetComponent<Button>().onClick.RemoveAllListeners();
        // With the old listeners cleared just above, accepting deletes only the level most
        // recently asked about.
        acceptButton.GetComponent<Button>().onClick.AddListener(() => DeleteLevel(levelId));
    }

    /// <summary>
    /// Deletes the card links first and then the level row, limited to the current user. It commits
    /// only if a level row was actually removed. Example: an id owned by another user deletes 0
    /// level rows, so the rollback also restores its links and ErrorDeletePermission is shown. The
    /// list is reloaded in every case.
    /// </summary>
    private void DeleteLevel(int levelId)
    {
        int idUserSession = PlayerPrefs.GetInt("LoggedInUserId", 1);
        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();
            using (IDbTransaction dbTransaction = dbConnection.BeginTransaction())
            {
                try
                {
                    using (IDbCommand dbCommand = dbConnection.CreateCommand())
                    {
                        // Borrar de LevelEventCards
                        dbCommand.CommandText = "DELETE FROM LevelEventCards WHERE IdLevel = @LevelId";
                        dbCommand.Parameters.Add(new SqliteParameter("@LevelId", levelId));
                        // The command is enlisted in the transaction, so this delete is undone if
                        // the transaction rolls back.
                        dbCommand.Transaction = dbTransaction;
                        dbCommand.ExecuteNonQuery();
                    }

                    using (IDbCommand dbCommand = dbConnection.CreateCommand())
                    {
                        // Borrar de Levels
                        dbCommand.CommandText = "DELETE FROM Levels WHERE Id = @LevelId AND IdUser = @IdUser";
                        dbCommand.Parameters.Add(new SqliteParameter("@LevelId", levelId));
                        dbCommand.Parameters.Add(new SqliteParameter("@IdUser", idUserSession));
                        dbCommand.Transaction = dbTransaction;

                        int rowsAffected = dbCommand.ExecuteNonQuery();
                        if (rowsAffected > 0)
                        {
                            dbTransaction.Commit();
                            ShowPopup("LevelDeleted");
                        }
                        else
                        {
                            dbTransaction.Rollback();
                            ShowPopup("ErrorDeletePermission");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from either delete rolls back both and reports the same
                    // permission error.
                    dbTransaction.Rollback();
                    Debug.LogError("Error al eliminar: " + ex.Message);
                    ShowPopup("ErrorDeletePermission");
                }
            }
        }

        LoadLevels(); // Recargar la lista luego de eliminar
    }

    /// <summary>
    /// Hides the accept button, so a result popup offers only close. An unknown key shows an empty
    /// white message with close hidden.
    /// </summary>
    private void ShowPopup(string type)
    {
        string message = "";
        Color color = Color.white;
        bool showClose = false;
        acceptButton.SetActive(false);

        switch (type)
        {
            case "LevelDeleted":
                message = LocalizationManager.Instance.GetLocalizedText("customized-levels-delete-ok");
                color = Color.green;
                showClose = true;
                break;
            case "ErrorDeletePermission":
                message = LocalizationManager.Instance.GetLocalizedText("customized-levels-error-delete-permission");
                color = Color.red;
                showClose = true;
                break;
        }

        if (popupMessage != null)
        {
            popupMessage.text = message;
            popupMessage.color = color;
        }

        if (closeButton != null)
        {
            closeButton.SetActive(showClose);
            if (closeButton.activeSelf) {
                GameObject.Find("ButtonCloseText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-close");
            }
        }

        if (modalNotificationCanvas != null)
        {
            modalNotificationCanvas.SetActive(true);
        }
    }

    /// <summary>
    /// Hides only the modal; the buttons stay as they are until the next popup sets them.
    /// </summary>
    public void ClosePopup()
    {
        if (modalNotificationCanvas != null)
        {
            modalNotificationCanvas.SetActive(false);
        }
    }
}

/// <summary>
/// Pairs a Levels row id with its name for one list row.
/// </summary>
public class CustomLevel
{
    public int Id;
    public string Name;

    public CustomLevel(int id, string name)
    {
        Id = id;
        Name = name;
    }
}
