/*
 * Lists the logged-in user's games from the local SQLite database as one prefab panel each, with
 * edit and delete buttons per panel. Start builds the connection string, hides the modal and its
 * buttons, hooks LanguageConfig to language changes and loads the list; LanguageConfig also
 * reloads the list so the per-panel button texts follow the language. Edit stores the game id in
 * PlayerPrefs and opens the edit scene. Delete first shows a confirmation whose accept button is
 * rebound to the chosen game. It then removes the game's GamesLevels rows and the game row in one
 * transaction and rebuilds the list. The confirmation, success and error popups all share one
 * modal, message text and button pair.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;
using System.IO;

public class ListCustomizeGamesManager : MonoBehaviour
{
    public GameObject gamePrefab; // Prefab para mostrar cada juego
    public Transform contentPanel; // Panel donde se cargarán los juegos
    public GameObject modalNotificationCanvas; // Referencia al ModalNotificationCanvas
    public TMP_Text popupMessage; // Texto dentro de ModalNotificationCanvas
    public GameObject closeButton; // Botón de cerrar el modal
    public GameObject acceptButton; // Botón de aceptar del modal

    /// <summary>
    /// Refilled from the database by each LoadGames call; panels are built from this list.
    /// </summary>
    private List<Game> games = new List<Game>();
    /// <summary>
    /// Set in Start; every query opens and disposes its own connection with this string.
    /// </summary>
    private string connection;
    void Start()
    {
        string path = Path.Combine(Application.streamingAssetsPath, "GalviTraDB.db");
        // The "URI=file:" prefix is the Mono.Data.Sqlite connection string form for a file path.
        connection = "URI=file:" + path;

        modalNotificationCanvas.SetActive(false);
        acceptButton.SetActive(false);
        // Both buttons stay hidden until a popup turns on the ones it needs.
        closeButton.SetActive(false);

        string currentLanguage = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(currentLanguage);
        LocalizationManager.Instance.OnLanguageChanged += LanguageConfig;

        LanguageConfig();

        LoadGames();

    }
    
    public void LanguageConfig()
    {
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("title-game");
        GameObject.Find("CustomizeGamesSubTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-games-edit-delete-title");
        GameObject.Find("ButtonBackText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-back");
        
        // GameObject.Find returns only active objects, so button texts are set only while their
        // buttons are shown.
        if(acceptButton.activeInHierarchy){
             GameObject.Find("ButtonAcceptText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-ok");
        }

         if(closeButton.activeInHierarchy){
            GameObject.Find("ButtonCloseText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-close");
        }

        // Rebuilding the panels is what re-localizes their edit and delete button texts.
        LoadGames();
    }

    void OnDestroy()
    {
        LocalizationManager.Instance.OnLanguageChanged -= LanguageConfig;
    }


    // Cargar los juegos desde la base de datos
    private void LoadGames()
    {
        // Clearing first keeps a reload from duplicating entries.
        games.Clear(); // Limpiar la lista antes de cargar

        // Eliminar elementos existentes del panel
        foreach (Transform child in contentPanel)
        {
            // Old panels are destroyed before new ones are added for the same games.
            Destroy(child.gameObject);
        }

    // Falls back to user id 1 when no id has been stored.
    int LoggedInUserId = PlayerPrefs.GetInt("LoggedInUserId", 1);

    // Conexión a la base de datos y cargar los juegos
    using (IDbConnection dbConnection = new SqliteConnection(connection))
    {
        dbConnection.Open();
        using (IDbCommand dbCommand = dbConnection.CreateCommand())
        {
            // Only games owned by this user are listed, matching the owner check in DeleteGame.
            dbCommand.CommandText = "SELECT Id, Name FROM Games WHERE IdUser = @IdUser";
            dbCommand.Parameters.Add(new SqliteParameter("@IdUser", LoggedInUserId));

            using (IDataReader reader = dbCommand.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Column indexes follow the SELECT order: 0 is Id, 1 is Name.
                    int id = reader.GetInt32(0);
                    string name = reader.GetString(1);
                    games.Add(new Game(id, name));
                }
            }
        }
    }

        // Instanciar un panel para cada juego
        foreach (Game game in games)
        {
            // Panels are parented to contentPanel, so the next LoadGames finds and destroys them.
            GameObject gamePanel = Instantiate(gamePrefab, contentPanel);

            // Configurar el nombre del juego
            gamePanel.transform.Find("GameNameText").GetComponent<TMP_Text>().text = game.Name;

            // Añadir listeners a los botones
            Button editButton = gamePanel.transform.Find("ButtonEdit").GetComponent<Button>();
            // The prefab must contain children named ButtonEdit and ButtonDelete.
            Button deleteButton = gamePanel.transform.Find("ButtonDelete").GetComponent<Button>();

            TMP_Text editButtonText = editButton?.GetComponentInChildren<TMP_Text>();
            TMP_Text deleteButtonText = deleteButton?.GetComponentInChildren<TMP_Text>();

            editButtonText.text = LocalizationManager.Instance.GetLocalizedText("button-edit");
            deleteButtonText.text = LocalizationManager.Instance.GetLocalizedText("button-delete");

            // Since C# 5, each foreach iteration has its own game variable, so each panel's
            // buttons capture their own game.
            editButton.onClick.AddListener(() => EditGame(game.Id));
            deleteButton.onClick.AddListener(() => ConfirmDeleteGame(game.Id, game.Name));
        }
    }

    // Acción para el botón "Editar"
    public void EditGame(int gameId)
    {
        // Guardar el ID del juego a editar
        PlayerPrefs.SetInt("EditingGameId", gameId);
        // The edit scene learns which game to load from the EditingGameId key, which is written
        // before the scene changes.
        SceneManager.LoadScene("UpdateCustomizeGames"); // Cargar la escena de edición
    }

    
    // Cambiar a la escena anterior
    public void LoadPreviousScene()
    {
        SceneManager.LoadScene("CustomizeGamesMain");
    }

    // Confirmar eliminación de juego
    private void ConfirmDeleteGame(int gameId, string gameName)
    {
        Color color = Color.blue;
        // For example, a game named Alpha yields the localized question, a space, then "Alpha?".
        string message = LocalizationManager.Instance.GetLocalizedText("play-delete-question") + ' ' +  gameName +"?";

        closeButton.SetActive(true);
        // Buttons are turned on before the Find lookups below, since Find skips inactive objects.
        acceptButton.SetActive(true);

        if (popupMessage != null)
        {
            popupMessage.text = message;
            popupMessage.color = color;
        }

        if (modalNotificationCanvas != null)
        {
            modalNotificationCanvas.SetActive(true);
        }

        if(acceptButton.activeSelf){
             GameObject.Find("ButtonAcceptText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-ok");
        }

         if(closeButton.activeSelf){
            GameObject.Find("ButtonCloseText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-close");
        }

        // Configurar acción al confirmar
       acceptButton.GetComponent<Button>().onClick.RemoveAllListeners();
       // Old listeners are removed first so that accept deletes only the game most recently asked
       // about, not every game confirmed earlier in this scene.
       acceptButton.GetComponent<Button>().onClick.AddListener(() => DeleteGame(gameId));

    }


    // Eliminar el juego y sus niveles asociados
    private void DeleteGame(int gameId)
    {
        int LoggedInUserId = PlayerPrefs.GetInt("LoggedInUserId", 1);
        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();
            // The transaction makes both deletes take effect together or not at all.
            using (IDbTransaction transaction = dbConnection.BeginTransaction())
            {
                try
                {
                    // Eliminar registros en GamesLevels asociados al juego
                    using (IDbCommand deleteLevelsCommand = dbConnection.CreateCommand())
                    {
                        // Level links are deleted first; this statement does not check the owner,
                        // so the owner check on the game row below decides whether the deletion is
                        // kept.
                        deleteLevelsCommand.CommandText = "DELETE FROM GamesLevels WHERE IdGame = @GameId";
                        deleteLevelsCommand.Parameters.Add(new SqliteParameter("@GameId", gameId));
                        deleteLevelsCommand.Transaction = transaction; // Pasar el objeto transaction
                        deleteLevelsCommand.ExecuteNonQuery();
                    }

                    // Eliminar el juego en sí
                    using (IDbCommand deleteGameCommand = dbConnection.CreateCommand())
                    {
                    // Matching on both Id and IdUser means a game owned by another user affects
                    // zero rows.
                    deleteGameCommand.CommandText = "DELETE FROM Games WHERE Id = @GameId AND IdUser = @IdUser";
                    deleteGameCommand.Parameters.Add(new SqliteParameter("@GameId", gameId));
                    deleteGameCommand.Parameters.Add(new SqliteParameter("@IdUser", LoggedInUserId));
                    deleteGameCommand.Transaction = transaction; // Pasar el objeto transaction

                    // If game 7 belongs to another user, zero rows are deleted, and the rollback
                    // also restores its GamesLevels rows.
                    if (deleteGameCommand.ExecuteNonQuery() > 0) // Verificar si se eliminó correctamente
                    {
                        transaction.Commit(); // Confirmar la eliminación
                        ShowPopup("GameDeleted"); // Mostrar mensaje de éxito
                    }
                    else
                    {
                        transaction.Rollback(); // Revertir si no cumple la clave IDUser
                        ShowPopup("ErrorDeletePermission");
                    }
                    }

                }
                catch (System.Exception ex)
                {
                    // Any exception undoes both deletes and shows the same permission popup as a
                    // failed owner check.
                    transaction.Rollback(); // Revertir en caso de error
                    Debug.LogError("Error al eliminar: " + ex.Message);
                    ShowPopup("ErrorDeletePermission");
                }
            }
        }

        // Runs after the connection is disposed and whatever the outcome, so the list shows the
        // current database state.
        LoadGames(); // Recargar la lista de juegos
    }

    // Método para mostrar popups
    private void ShowPopup(string type)
    {
        string message = "";
        Color color = Color.white;
        bool showCloseButton = false;
        // Result popups only inform the user, so the accept button from the confirmation is
        // hidden.
        acceptButton.SetActive(false);

        // An unmatched type leaves an empty white message with no close button.
        switch (type)
        {
            case "GameDeleted":
                message = LocalizationManager.Instance.GetLocalizedText("play-delete-ok");
                color = Color.green;
                showCloseButton = true;
                break;

            case "ErrorDeletePermission":
                message = LocalizationManager.Instance.GetLocalizedText("play-error-delete-permission");
                color = Color.red;
                showCloseButton = true;
                break;
        }

        if (popupMessage != null)
        {
            popupMessage.text = message;
            popupMessage.color = color;
        }

        if (closeButton != null)
        {
            closeButton.SetActive(showCloseButton);
            // The close text can only be set while the button is active, because Find skips
            // inactive objects.
            if(closeButton.activeSelf){
                GameObject.Find("ButtonCloseText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-close");
            }
        }

        if (modalNotificationCanvas != null)
        {
            modalNotificationCanvas.SetActive(true);
        }
    }

    /// <summary>
    /// Hides only the canvas; the button states stay as set until the next popup changes them.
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
/// Holds the Id and Name read from the Games table; Id drives edit and delete, and Name is shown on
/// the panel and in the confirmation message.
/// </summary>
public class Game
{
    public int Id;
    public string Name;

    public Game(int id, string name)
    {
        Id = id;
        Name = name;
    }
}
