using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Screen for building a custom game from the signed-in user's own levels, with the game name, the
/// level order and four texts (Spanish/English, opening/closing).
/// </summary>
public class CreateCustomizeGamesManager : MonoBehaviour
{
    public TMP_InputField gameNameInput; // Campo para el nombre del juego
    public TMP_Dropdown levelDropdown; // Dropdown para seleccionar los niveles
    public GameObject levelPanelPrefab; // Prefab del panel del nivel
    public Transform contentPanel; // Panel donde se añaden los niveles
    public GameObject modalNotificationCanvas; // Canvas para notificaciones
    public TMP_Text popupMessage; // Texto del popup
    public GameObject closeButton; // Botón para cerrar el popup

    //Tabs
    public Button buttonTabLevels;
    public Button buttonTabTexts;
    public GameObject tabLevelsPanel;
    public GameObject tabTextsPanel;
    /// <summary>
    /// Both tab colors are shared by the levels/texts tabs and by the Spanish/English tabs.
    /// </summary>
    private Color32 activeTabColor = new Color32(0, 163, 236, 255);
    private Color32 inactiveTabColor = new Color32(0, 44, 236, 255);

    public GameObject spanishPanel;
    public GameObject englishPanel;
    public Button spanishButton;
    public Button englishButton;
    // Campos de entrada para los diálogos
    public TMP_InputField dialogueInputSpanish;
    public TMP_InputField dialogueInputEnglish;
    public TMP_InputField dialogueInputSpanishEnd;
    public TMP_InputField dialogueInputEnglishEnd;

    private List<LevelCustomized> availableLevels = new List<LevelCustomized>(); // Lista de niveles disponibles
    private List<GameObject> addedLevelPanels = new List<GameObject>(); // Lista de paneles de niveles añadidos
    private string connection;

    void Start()
    {
        closeButton.SetActive(false);
        string currentLanguage = LocalizationManager.Instance.CurrentLanguage;
        // The language is loaded before languageConfig runs, so the labels are filled in the
        // current language on the first frame.
        LocalizationManager.Instance.LoadLanguage(currentLanguage);
        // Every subscription here is removed in OnDestroy; without that, a language change after
        // leaving the scene would reach this destroyed object.
        LocalizationManager.Instance.OnLanguageChanged += languageConfig;

        languageConfig();

        // The database file lives in StreamingAssets, and all queries in this class open their own
        // connection with this string.
        string path = Path.Combine(Application.streamingAssetsPath, "GalviTraDB.db");
        connection = "URI=file:" + path;

        modalNotificationCanvas.SetActive(false);

        // Runs after the connection string is built, because LoadLevels opens a connection
        // straight away.
        LoadLevels(); // Cargar niveles disponibles
    }

    void OnDestroy()
    {
        if (LocalizationManager.Instance != null)
        {
            LocalizationManager.Instance.OnLanguageChanged -= languageConfig;
        }
    }

    public void LoadScene(string scene)
    {
        SceneManager.LoadScene(scene);
    }

    /// <summary>
    /// Runs at Start and on every language change. GameObject.Find only sees active objects, so
    /// each label named here must be active or the call returns null and throws.
    /// </summary>
    public void languageConfig()
    {
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("title-game");
        GameObject.Find("CustomizeGameSubTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("game-create-title");
        GameObject.Find("GameNameText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("start-game-name") + "* ";
        GameObject.Find("GameNameInputPlaceholder").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("start-game-name");
        GameObject.Find("InfoGameNameText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-name-info");
        GameObject.Find("ButtonBackText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-back");
        GameObject.Find("ButtonSaveText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-save");
        GameObject.Find("ButtonTabsLevelsText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customize-levels");
        GameObject.Find("ButtonTabsTextsText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-texts");
        // Reapplying the open tab refreshes its color, and for the texts tab it also refreshes the
        // labels inside the language panels, which are only set when the tab is shown.
        if (tabLevelsPanel.activeSelf)
        {
            ShowTab("levels");
        }
        if (tabTextsPanel.activeSelf)
        {
            ShowTab("texts");
        }
        // ButtonCloseText is only searched for while the popup's close button is showing, because
        // Find cannot reach it while it is hidden.
        if (closeButton.activeSelf) {
            GameObject.Find("ButtonCloseText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-close");
        }
    }

    // Método para cargar los niveles disponibles desde la BD
    private void LoadLevels()
    {
        // Limpiar la lista
        availableLevels.Clear();
        // Dropdown option i must match availableLevels[i]; both are cleared together and refilled
        // in the same order, and AddLevelToPanel depends on that.
        levelDropdown.ClearOptions(); // Limpiar las opciones anteriores del dropdown


        // If no user id is stored, the code falls back to user 1.
        int LoggedInUserId = PlayerPrefs.GetInt("LoggedInUserId", 1);
        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();
            using (IDbCommand dbCommand = dbConnection.CreateCommand())
            {
                dbCommand.CommandText = "SELECT Id, Name FROM Levels WHERE IdUser = @IdUser";
                dbCommand.Parameters.Add(new SqliteParameter("@IdUser", LoggedInUserId));

                using (IDataReader reader = dbCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int id = reader.GetInt32(0);
                        string name = reader.GetString(1);
                        availableLevels.Add(new LevelCustomized(id, name));
                    }
                }
            }
        }
        
        // Two levels with the same name become two options, but SaveGame finds level ids by name,
        // so it always takes the first of them.
        levelDropdown.AddOptions(availableLevels.Select(level => level.Name).ToList()); // Añadir los niveles al dropdown
    }

    // Método para añadir un nivel a la lista
    public void AddLevelToPanel()
    {
        // Verificar si la lista de niveles está vacía
        if (levelDropdown.options.Count == 0)
        {
            return; // No hacer nada si no hay niveles disponibles
        }

        // The dropdown index doubles as an index into availableLevels, which holds while both
        // lists were filled by LoadLevels.
        int selectedIndex = levelDropdown.value; // Índice del nivel seleccionado
        LevelCustomized selectedLevel = availableLevels[selectedIndex]; // Obtener el nivel seleccionado

        // Instanciar el prefab del panel de nivel
        GameObject levelPanel = Instantiate(levelPanelPrefab, contentPanel);

        // Configurar el nombre del nivel usando transform.Find
        levelPanel.transform.SetParent(contentPanel, false);
        // The name shown here is the key SaveGame later uses to find the level id, so it must stay
        // exactly the level's name.
        levelPanel.transform.Find("LevelSelectedName").GetComponent<TMP_Text>().text = selectedLevel.Name;

        // Obtener dropdown y botón de eliminar
        TMP_Dropdown dropdown = levelPanel.transform.Find("DropdownOrder").GetComponent<TMP_Dropdown>();
        Button deleteButton = levelPanel.transform.Find("ButtonRemoveCard").GetComponent<Button>();

        // Añadir el panel a la lista
        addedLevelPanels.Add(levelPanel);
        // Actualizar los dropdowns de todos los paneles
        UpdateOrderDropdowns();
        // Añadir listener al botón de eliminar
        deleteButton.onClick.AddListener(() =>
        {
            // The lambda captures this panel, so each delete button removes only its own panel.
            // After that, the order choices shrink to the new count.
            addedLevelPanels.Remove(levelPanel); // Eliminar el panel de la lista
            Destroy(levelPanel); // Destruir el panel
            UpdateOrderDropdowns(); // Actualizar los dropdowns de todos los paneles
        });

    }

    // Método para actualizar los dropdowns de orden en todos los paneles
    private void UpdateOrderDropdowns()
    {
        // Each order dropdown offers 1..count of added panels. For example, three panels give the
        // options "1", "2", "3" with values 0 to 2.
        int maxIndex = addedLevelPanels.Count; // Actualizar el índice máximo

        foreach (GameObject panel in addedLevelPanels)
        {
            TMP_Dropdown dropdown = panel.transform.Find("DropdownOrder").GetComponent<TMP_Dropdown>();
            // The value is read before ClearOptions so the choice can survive a rebuild.
            int previousValue = dropdown.value; // Guardar el valor seleccionado actual
            dropdown.ClearOptions(); // Limpiar las opciones anteriores del dropdown

            // Añadir las nuevas opciones al dropdown
            List<string> options = Enumerable.Range(1, maxIndex).Select(x => x.ToString()).ToList();
            dropdown.AddOptions(options);

            // Restaurar el valor seleccionado si es válido
            if (previousValue < maxIndex)
            {
                dropdown.value = previousValue; // Restaurar el valor seleccionado
            }
            else
            {
                dropdown.value = maxIndex - 1; // Establecer a la última de las nuevas opciones
            }
        }

    }

    /// <summary>
    /// Saves the game row and then one GamesLevels row per panel. These are separate statements
    /// with no transaction, so a failure partway leaves a game with only some of its levels.
    /// </summary>
    public void SaveGame()
    {
        // Validaciones
        if (!ValidateForm())
        {
            return; // No continuar si hay errores
        }

        int LoggedInUserId = PlayerPrefs.GetInt("LoggedInUserId", 1);

        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();
            using (IDbCommand dbCommand = dbConnection.CreateCommand())
            {
                // Insertar la información del juego
                dbCommand.CommandText = "INSERT INTO Games (IdUser, Name, TextES, TextEN, TextEndEs, TextEndEn) " +
                                        "VALUES (@IdUser, @Name, @TextES, @TextEN, @TextEndES, @TextEndEN); SELECT last_insert_rowid();";
                dbCommand.Parameters.Add(new SqliteParameter("@IdUser", LoggedInUserId));
                dbCommand.Parameters.Add(new SqliteParameter("@Name", gameNameInput.text));
                dbCommand.Parameters.Add(new SqliteParameter("@TextES", dialogueInputSpanish.text));
                dbCommand.Parameters.Add(new SqliteParameter("@TextEN", dialogueInputEnglish.text));
                dbCommand.Parameters.Add(new SqliteParameter("@TextEndES", dialogueInputSpanishEnd.text));
                dbCommand.Parameters.Add(new SqliteParameter("@TextEndEN", dialogueInputEnglishEnd.text));

                // ExecuteScalar returns a long for the rowid; Convert.ToInt32 throws if the id
                // ever exceeds the int range.
                int gameId = Convert.ToInt32(dbCommand.ExecuteScalar()); // Obtener el ID del juego insertado

                // Insertar los niveles seleccionados en la tabla GamesLevels
                foreach (GameObject panel in addedLevelPanels)
                {
                    string levelName = panel.transform.Find("LevelSelectedName").GetComponent<TMP_Text>().text;
                    // First throws if no loaded level has this name, for example if the level list
                    // changed after the panel was added.
                    int levelId = availableLevels.First(level => level.Name == levelName).Id; // Obtener el ID del nivel

                    // The order is taken from the caption text ("1", "2", ...), so it is stored
                    // 1-based, not as the 0-based dropdown value.
                    int selectedOrder = Convert.ToInt32(panel.transform.Find("DropdownOrder")
                               .GetComponent<TMP_Dropdown>().captionText.text);

                    // Insertar el nivel en la tabla GamesLevels con el orden correcto
                    using (IDbCommand levelCommand = dbConnection.CreateCommand())
                    {
                        levelCommand.CommandText = "INSERT INTO GamesLevels (IdLevel, IdGame, LevelOrder) " +
                                                   "VALUES (@IdLevel, @IdGame, @LevelOrder)";
                        levelCommand.Parameters.Add(new SqliteParameter("@IdLevel", levelId));
                        levelCommand.Parameters.Add(new SqliteParameter("@IdGame", gameId));
                        levelCommand.Parameters.Add(new SqliteParameter("@LevelOrder", selectedOrder));

                        levelCommand.ExecuteNonQuery();
                    }
                }
            }
        }

        ShowPopup("GameSaved"); // Mostrar mensaje de éxito
    }

    /// <summary>
    /// The checks run in this order and stop at the first failure, so only one message shows. The
    /// name is checked against the database before the cheaper level checks.
    /// </summary>
    private bool ValidateForm()
    {
        // Verificar campos vacíos
        if (string.IsNullOrWhiteSpace(gameNameInput.text) ||
            string.IsNullOrWhiteSpace(dialogueInputSpanish.text) ||
            string.IsNullOrWhiteSpace(dialogueInputEnglish.text) ||
            string.IsNullOrWhiteSpace(dialogueInputSpanishEnd.text) ||
            string.IsNullOrWhiteSpace(dialogueInputEnglishEnd.text))
        {
            ShowPopup("ErrorEmptyFields");
            return false;
        }

        // Validar longitud máxima de los campos
        if (gameNameInput.text.Length > 50 ||
            dialogueInputSpanish.text.Length > 400 ||
            dialogueInputEnglish.text.Length > 400 ||
            dialogueInputSpanishEnd.text.Length > 400 ||
            dialogueInputEnglishEnd.text.Length > 400)
        {
            ShowPopup("ErrorMaxLengthExceeded");
            return false;
        }

        // Verificar si el nombre del juego ya existe
        if (!IsGameNameUnique(gameNameInput.text))
        {
            ShowPopup("ErrorGameNameExists");
            return false;
        }

        // Verificar que haya al menos un nivel seleccionado
        if (addedLevelPanels.Count == 0)
        {
            ShowPopup("ErrorNoLevelsSelected");
            return false;
        }

        // Verificar números de orden duplicados
        List<int> selectedOrders = addedLevelPanels
            .Select(panel => int.Parse(panel.transform.Find("DropdownOrder").GetComponent<TMP_Dropdown>().captionText.text))
            .ToList();

        // Distinct count lower than total count means two panels picked the same position. For
        // example, orders [1, 2, 2] give 2 distinct against 3 panels.
        if (selectedOrders.Distinct().Count() != selectedOrders.Count)
        {
            ShowPopup("ErrorDuplicateOrder");
            return false;
        }

        return true; // Formulario válido
    }

    /// <summary>
    /// The name is checked against every row in Games, not only this user's games, so a name taken
    /// by any user is rejected.
    /// </summary>
    private bool IsGameNameUnique(string gameName)
    {
        // Consultar la base de datos para verificar si el nombre del juego ya existe
        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();
            using (IDbCommand dbCommand = dbConnection.CreateCommand())
            {
                // Matching uses SQLite's default case-sensitive comparison for '=', so "Game" and
                // "game" count as different names.
                dbCommand.CommandText = "SELECT COUNT(*) FROM Games WHERE Name = @GameName";
                dbCommand.Parameters.Add(new SqliteParameter("@GameName", gameName));

                int count = Convert.ToInt32(dbCommand.ExecuteScalar());
                return count == 0; // Retorna true si no hay juegos con ese nombre
            }
        }
    }

    /// <summary>
    /// An unknown type shows an empty white message. Empty fields and no levels share one message
    /// key.
    /// </summary>
    private void ShowPopup(string type)
    {
        Debug.Log("ShowPopup triggered with type: " + type);
        string message = "";
        Color color = Color.white;

        switch (type)
        {
            case "GameSaved":
                message = LocalizationManager.Instance.GetLocalizedText("customize-games-save-ok");
                color = Color.green; // Color verde para éxito
                break;
            case "ErrorEmptyFields":
            case "ErrorNoLevelsSelected":
                message = LocalizationManager.Instance.GetLocalizedText("register-form-errorFormatNull");
                color = Color.red; // Color rojo para error
                break;
            case "ErrorDuplicateOrder":
                message = LocalizationManager.Instance.GetLocalizedText("customize-levels-error-duplicate-order");
                color = Color.red; // Color rojo para error
                break;            
            case "ErrorGameNameExists":
                message = LocalizationManager.Instance.GetLocalizedText("start-game-error-name-exists");
                color = Color.red; // Color rojo para error
                break;
            case "ErrorMaxLengthExceeded":
                message = LocalizationManager.Instance.GetLocalizedText("customized-levels-error-length");
                color = Color.red; // Color rojo para error
                break;

        }

        popupMessage.text = message;
        popupMessage.color = color;
        modalNotificationCanvas.SetActive(true);

        // Showing the close button here is what lets languageConfig find and translate its label.
        closeButton.SetActive(true);

    }

    public void ClosePopup()
    {
        modalNotificationCanvas.SetActive(false);
        closeButton.SetActive(false);
    }

    /// <summary>
    /// Only one language panel is active at a time. The labels are set after activation, because
    /// Find cannot see objects inside an inactive panel.
    /// </summary>
    public void ShowTabLanguages(string tabName)
{
    // Resetear estado de los paneles y fondos
    spanishPanel.SetActive(false);
    englishPanel.SetActive(false);

    GameObject.Find("ButtonTextSpanishText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-text-spanish");
    GameObject.Find("ButtonTextEnglishText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-text-english");

    spanishButton.GetComponent<Image>().color = inactiveTabColor;
    englishButton.GetComponent<Image>().color = inactiveTabColor;

    switch (tabName)
    {
        case "spanish":
            spanishPanel.SetActive(true);
            spanishButton.GetComponent<Image>().color = activeTabColor;
            GameObject.Find("DialogeTextSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("text") + "* ";
            GameObject.Find("DialogeInputPlaceholderSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("text");
            GameObject.Find("DialogeInputPlaceholderSpanishEnd").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("text");
            break;

        case "english":
            englishPanel.SetActive(true);
            englishButton.GetComponent<Image>().color = activeTabColor;
            GameObject.Find("DialogeTextEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("text") + "* ";
            GameObject.Find("DialogeInputPlaceholderEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("text");
            GameObject.Find("DialogeInputPlaceholderEnglishEnd").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("text");
            break;
    }
}

    /// <summary>
    /// Every panel and tab color is reset first, so exactly one tab stays highlighted. An unknown
    /// name leaves both tabs hidden.
    /// </summary>
    public void ShowTab(string tabName)
    {
        tabLevelsPanel.SetActive(false);
        tabTextsPanel.SetActive(false);

        buttonTabLevels.GetComponent<Image>().color = inactiveTabColor;
        buttonTabTexts.GetComponent<Image>().color = inactiveTabColor;

        switch (tabName)
        {
            case "levels":
                tabLevelsPanel.SetActive(true);
                buttonTabLevels.GetComponent<Image>().color = activeTabColor;
                break;

            case "texts":
                tabTextsPanel.SetActive(true);
                buttonTabTexts.GetComponent<Image>().color = activeTabColor;
                // Opening the texts tab always switches to the Spanish panel, even if English was
                // shown last.
                ShowTabLanguages("spanish");
                break;
        }
    }

}


// Clases auxiliares
public class LevelCustomized
{
    public int Id;
    public string Name;

    public LevelCustomized(int id, string name)
    {
        Id = id;
        Name = name;
    }
}
