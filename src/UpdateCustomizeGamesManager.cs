/*
 * Edits an existing game: its name, four dialogue texts and the ordered list of levels linked to
 * it in GamesLevels. Start subscribes to language changes and builds the connection string. It
 * then loads the logged-in user's levels into the dropdown and fills the form from the game whose
 * id is stored in PlayerPrefs. Each chosen level becomes a panel with an order dropdown, and
 * UpdateOrderDropdowns keeps every panel's options at 1 to the panel count. SaveGame validates the
 * form, then in one transaction updates the Games row, deletes the game's links and reinserts one
 * link per panel, finding level ids by displayed name in availableLevels.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UpdateCustomizeGamesManager : MonoBehaviour
{
    public TMP_InputField gameNameInput;
    public TMP_Dropdown levelDropdown;
    public GameObject levelPanelPrefab;
    public Transform contentPanel;
    public GameObject modalNotificationCanvas;
    public TMP_Text popupMessage;
    public GameObject closeButton;
    public Button addLevelButton;
    public Button buttonTabLevels;
    public Button buttonTabTexts;
    public GameObject tabLevelsPanel;
    public GameObject tabTextsPanel;
    public GameObject spanishPanel;
    public GameObject englishPanel;
    public Button spanishButton;
    public Button englishButton;
    public TMP_InputField dialogueInputSpanish;
    public TMP_InputField dialogueInputEnglish;
    public TMP_InputField dialogueInputSpanishEnd;
    public TMP_InputField dialogueInputEnglishEnd;

    /// <summary>
    /// Background colors for the selected and unselected tab buttons, shared by ShowTab and
    /// ShowTabLanguages.
    /// </summary>
    private Color32 activeTabColor = new Color32(0, 163, 236, 255);
    private Color32 inactiveTabColor = new Color32(0, 44, 236, 255);

    /// <summary>
    /// The current user's levels, in the same order as the dropdown options, so a dropdown index
    /// maps straight to an entry. SaveGame also looks up panel names here.
    /// </summary>
    private List<LevelCustomized> availableLevels = new List<LevelCustomized>();
    /// <summary>
    /// Panels currently shown, in the order they were added. Their count sets the number of order
    /// options, and SaveGame writes one link per entry.
    /// </summary>
    private List<GameObject> addedLevelPanels = new List<GameObject>();
    private string connection;
    /// <summary>
    /// Read again from PlayerPrefs (default 1) in LoadGameData, IsGameNameUnique and SaveGame, so
    /// each one uses the value stored at the moment it runs.
    /// </summary>
    private int editingGameId;

    void Start()
    {
        closeButton.SetActive(false);
        // Añadir escuchador al botón "Añadir Nivel"
        addLevelButton.onClick.AddListener(() => AddLevelToPanel());
        string currentLanguage = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(currentLanguage);
        LocalizationManager.Instance.OnLanguageChanged += languageConfig;
        // Runs before the connection string is set. languageConfig only changes UI text and does
        // not query the database.
        languageConfig();

        // Configurar la conexión a la base de datos
        string dbPath = Path.Combine(Application.streamingAssetsPath, "GalviTraDB.db");
        connection = "URI=file:" + dbPath;

        // Desactivar el canvas de notificación inicialmente
        modalNotificationCanvas.SetActive(false);

        // Cargar niveles y datos de la partida
        LoadLevels();
        LoadGameData();
    }

    private void OnDestroy()
    {
        // The null check lets teardown go ahead when the localization singleton no longer exists.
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
    /// Relabels the static texts, then reapplies whichever tab is showing so its labels follow the
    /// new language. Reapplying the texts tab also resets the language sub-tab to Spanish.
    /// </summary>
    public void languageConfig()
    {
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("title-game");
        GameObject.Find("CustomizeGameSubTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("game-create-title");

        // The trailing asterisk marks the name as required, which ValidateForm enforces.
        GameObject.Find("GameNameText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("start-game-name") + "* ";
        GameObject.Find("GameNameInputPlaceholder").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("start-game-name");
        GameObject.Find("InfoGameNameText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-name-info");

        GameObject.Find("ButtonBackText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-back");
        GameObject.Find("ButtonSaveText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-save");
        GameObject.Find("ButtonTabsLevelsText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customize-levels");
        GameObject.Find("ButtonTabsTextsText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-texts");


        if (tabLevelsPanel.activeSelf)
        {
            ShowTab("levels");
        }
        if (tabTextsPanel.activeSelf)
        {
            ShowTab("texts");
        }
        // Find only sees active objects, so the Close label is updated only while the button is
        // showing.
        if (closeButton.activeSelf)
        {
            GameObject.Find("ButtonCloseText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-close");
        }

    }

    /// <summary>
    /// Rebuilds availableLevels and the dropdown from the Levels rows owned by the user stored in
    /// PlayerPrefs. With no rows the dropdown ends up empty, and AddLevelToPanel then returns
    /// without adding anything.
    /// </summary>
    private void LoadLevels()
    {
        availableLevels.Clear();
        levelDropdown.ClearOptions();

        int userId = PlayerPrefs.GetInt("LoggedInUserId", 1); // Fallback si no hay un usuario cargado

        using (IDbConnection connection = new SqliteConnection(this.connection))
        {
            connection.Open();
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT Id, Name FROM Levels WHERE IdUser = @IdUser";
                command.Parameters.Add(new SqliteParameter("@IdUser", userId));
                using (IDataReader reader = command.ExecuteReader())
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

        // Actualizar el dropdown de niveles con nombres
        levelDropdown.AddOptions(availableLevels.Select(level => level.Name).ToList());
    }

    /// <summary>
    /// Adds one level panel. From the Add button it uses the dropdown selection; LoadGameData
    /// passes the stored level and its order instead. The panel is appended to the list and every
    /// order dropdown is rebuilt. Only then is this panel's order set and its remove button wired.
    /// </summary>
    public void AddLevelToPanel(LevelCustomized level = null, int order = 0)
    {

        if (level == null)
        {
            // Nothing to add when the user has no levels.
            if (levelDropdown.options.Count == 0)
            {
                return;
            }
            // Valid because LoadLevels filled the options and availableLevels together.
            int selectedIndex = levelDropdown.value;
            level = availableLevels[selectedIndex];
        }

        // Crear el panel a partir del prefab
        GameObject levelPanel = Instantiate(levelPanelPrefab, contentPanel);

        levelPanel.transform.SetParent(contentPanel, false);

        // Obtener el texto del nivel seleccionado
        TMP_Text levelNameText = levelPanel.transform.Find("LevelSelectedName").GetComponent<TMP_Text>();
        levelNameText.text = level.Name;

        // Obtener el dropdown del orden
        TMP_Dropdown orderDropdown = levelPanel.transform.Find("DropdownOrder").GetComponent<TMP_Dropdown>();

        // Obtener el botón de eliminar
        Button removeButton = levelPanel.transform.Find("ButtonRemoveCard").GetComponent<Button>();

        // Agregar el panel a la lista de paneles añadidos
        addedLevelPanels.Add(levelPanel);

        // Actualizar los dropdowns de orden en todos los paneles
        UpdateOrderDropdowns();
        // Ajustar el valor del dropdown 
        if (order > 0 && order <= orderDropdown.options.Count)
        {
            // The options were just rebuilt for the new panel count, and a positive order within
            // range is used as the dropdown index as it stands.
            orderDropdown.value = order;
        }
        else
        {
            // Otherwise the new panel takes the last option, the highest order. Example: adding a
            // third panel gives options 1, 2, 3 and index 2, which shows 3.
            orderDropdown.value = orderDropdown.options.Count - 1;
        }

        // Añadir funcionalidad al botón de eliminar
        removeButton.onClick.AddListener(() =>
        {
            // The panel leaves the list before Destroy. Destroy is deferred, and
            // UpdateOrderDropdowns counts the list, so the removed panel no longer takes an order
            // slot.
            addedLevelPanels.Remove(levelPanel);
            Destroy(levelPanel);
            UpdateOrderDropdowns(); // Actualizar los dropdowns
        });
    }

    /// <summary>
    /// Rebuilds every panel's order options as 1 to n for n panels and keeps each panel's index
    /// where it still fits. Example: three panels at indices 0, 1, 2; removing the second leaves 0
    /// and 2. Index 2 no longer fits two options, so it becomes 1, which shows 2.
    /// </summary>
    private void UpdateOrderDropdowns()
    {
        // Calcular el número total de niveles
        int totalLevels = addedLevelPanels.Count;

        foreach (var panel in addedLevelPanels)
        {
            TMP_Dropdown orderDropdown = panel.transform.Find("DropdownOrder").GetComponent<TMP_Dropdown>();

            // Guardar el valor actual seleccionado
            int currentValue = orderDropdown.value;

            // Limpiar las opciones
            orderDropdown.ClearOptions();

            // Generar las opciones según el número total de niveles
            List<string> options = Enumerable.Range(1, totalLevels).Select(x => x.ToString()).ToList();
            orderDropdown.AddOptions(options);

            // Restaurar el valor seleccionado si sigue siendo válido
            if (currentValue < totalLevels)
            {
                orderDropdown.value = currentValue;
            }
            else
            {
                // Si el valor actual ya no es válido, seleccionar la última opción
                orderDropdown.value = totalLevels - 1;
            }
        }
    }
    /// <summary>
    /// Saves only after ValidateForm passes. The success popup runs only if every statement
    /// succeeded, because an exception leaves the method before it.
    /// </summary>
    public void SaveGame()
    {
        if (!ValidateForm())
        {
            return; // Detener el proceso si la validación falla
        }

        // Obtener el Id de la partida seleccionada
        editingGameId = PlayerPrefs.GetInt("EditingGameId", 1);

        // All form values are read before the connection opens, so every statement uses the same
        // values.
        string gameName = gameNameInput.text;
        string textES = dialogueInputSpanish.text;
        string textEN = dialogueInputEnglish.text;
        string textEndES = dialogueInputSpanishEnd.text;
        string textEndEN = dialogueInputEnglishEnd.text;
        int userId = PlayerPrefs.GetInt("LoggedInUserId", 1); // Fallback si no hay un usuario cargado

        using (IDbConnection connection = new SqliteConnection(this.connection))
        {
            connection.Open();
            // One transaction: it commits at the end, and a failure on the way rolls it back, so
            // the game keeps its old levels.
            using IDbTransaction transaction = connection.BeginTransaction();

            // Actualizar los datos de la partida en la tabla Games
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = @"
                UPDATE Games SET 
                    Name = @Name, 
                    TextES = @TextES, 
                    TextEN = @TextEN, 
                    TextEndES = @TextEndES, 
                    TextEndEN = @TextEndEN
                WHERE Id = @GameId";

                command.Parameters.Add(new SqliteParameter("@IdUser", userId));
                command.Parameters.Add(new SqliteParameter("@Name", gameName));
                command.Parameters.Add(new SqliteParameter("@TextES", textES));
                command.Parameters.Add(new SqliteParameter("@TextEN", textEN));
                command.Parameters.Add(new SqliteParameter("@TextEndES", textEndES));
                command.Parameters.Add(new SqliteParameter("@TextEndEN", textEndEN));
                command.Parameters.Add(new SqliteParameter("@GameId", editingGameId));

                command.ExecuteNonQuery();
            }

            // Eliminar niveles asociados existentes para actualizar los niveles
            using (IDbCommand deleteCommand = connection.CreateCommand())
            {
                // Existing links are deleted first and then reinserted, so the stored set always
                // matches the panels.
                deleteCommand.CommandText = "DELETE FROM GamesLevels WHERE IdGame = @GameId";
                deleteCommand.Parameters.Add(new SqliteParameter("@GameId", editingGameId));
                deleteCommand.ExecuteNonQuery();
            }

            // Obtener los datos de los paneles añadidos
            foreach (var levelPanel in addedLevelPanels)
            {
                // Obtener el nombre del nivel y el Id correspondiente
                string levelName = levelPanel.transform.Find("LevelSelectedName").GetComponent<TMP_Text>().text;
                // The level is looked up by its displayed name. If two levels share a name, this
                // takes the first, and a name missing from availableLevels throws, which rolls the
                // save back.
                int levelId = availableLevels.First(level => level.Name == levelName).Id;
                // The order comes from the visible caption, the 1-based number shown, not from the
                // dropdown index.
                int levelOrder = Convert.ToInt32(levelPanel.transform.Find("DropdownOrder").GetComponent<TMP_Dropdown>().captionText.text);

                // Insertar la relación con el Id de la partida
                using (IDbCommand insertLevelCommand = connection.CreateCommand())
                {
                    insertLevelCommand.CommandText = "INSERT INTO GamesLevels (IdLevel, IdGame, LevelOrder) VALUES (@IdLevel, @IdGame, @LevelOrder)";
                    insertLevelCommand.Parameters.Add(new SqliteParameter("@IdLevel", levelId));
                    insertLevelCommand.Parameters.Add(new SqliteParameter("@IdGame", editingGameId));
                    insertLevelCommand.Parameters.Add(new SqliteParameter("@LevelOrder", levelOrder));
                    insertLevelCommand.ExecuteNonQuery();
                }
            }
            transaction.Commit();
        }

        //Notificación de Ok
        ShowPopup("GameSaved");
    }
    /// <summary>
    /// Runs the checks in a fixed order and stops at the first failure, which picks the popup:
    /// required texts, lengths (name up to 50 characters, each dialogue up to 400), name
    /// uniqueness, at least one level, then distinct orders. Only the uniqueness check touches the
    /// database.
    /// </summary>
    private bool ValidateForm()
    {
        //Validar que los campos obligatorios están rellenos
        if (string.IsNullOrWhiteSpace(gameNameInput.text) ||
        string.IsNullOrWhiteSpace(dialogueInputSpanish.text) ||
        string.IsNullOrWhiteSpace(dialogueInputEnglish.text) ||
        string.IsNullOrWhiteSpace(dialogueInputSpanishEnd.text) ||
        string.IsNullOrWhiteSpace(dialogueInputEnglishEnd.text))
        {
            ShowPopup("ErrorEmptyFields");
            return false;
        }

        //Validar campos de entrada
        if (gameNameInput.text.Length > 50 ||
        dialogueInputSpanish.text.Length > 400 ||
        dialogueInputEnglish.text.Length > 400 ||
        dialogueInputSpanishEnd.text.Length > 400 ||
        dialogueInputEnglishEnd.text.Length > 400)
        {
            ShowPopup("ErrorMaxLengthExceeded");
            return false;
        }
        //Comprobar que no exista un juego con el mismo nombre
        if (!IsGameNameUnique(gameNameInput.text))
        {
            ShowPopup("ErrorGameNameExists");
            return false;
        }
        //Validar que se ha añadido al menos un nivel
        if (addedLevelPanels.Count == 0)
        {
            ShowPopup("ErrorNoLevelsSelected");
            return false;
        }

        //Validar que los ordenes seleccionados son distintos
        List<int> selectedOrders = addedLevelPanels.Select(panel => int.Parse(panel.transform.Find("DropdownOrder").GetComponent<TMP_Dropdown>().captionText.text)).ToList();
        // Example: captions 1, 2, 2 give three orders but only two distinct ones, so the save is
        // refused.
        if (selectedOrders.Distinct().Count() != selectedOrders.Count)
        {
            ShowPopup("ErrorDuplicateOrder"); // Mostrar popup si hay órdenes repetidos
            return false;
        }

        return true;

    }
    /// <summary>
    /// Counts other games with the same name. The game's own row is excluded by id, so saving again
    /// under an unchanged name passes. Example: while editing game 4 named X, a game 7 also named X
    /// gives a count of 1 and returns false.
    /// </summary>
    private bool IsGameNameUnique(string gameName)
    {
        // Obtener el Id de la partida seleccionada
        editingGameId = PlayerPrefs.GetInt("EditingGameId", 1);

        using (IDbConnection connection = new SqliteConnection(this.connection))
        {
            connection.Open();
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT COUNT(*) FROM Games WHERE Name = @GameName AND Id != @GameId";
                command.Parameters.Add(new SqliteParameter("@GameName", gameName));
                command.Parameters.Add(new SqliteParameter("@GameId", editingGameId));

                // ExecuteScalar returns the single COUNT value, which SQLite gives as a 64-bit
                // integer. Convert.ToInt32 turns it into an int.
                int count = Convert.ToInt32(command.ExecuteScalar());
                return count == 0;
            }
        }
    }

    /// <summary>
    /// Sets the popup text and color for a result type and shows the popup with Close. Only
    /// GameSaved is green and every error is red. ErrorNoLevelsSelected reuses the empty-fields
    /// message. An unmatched type shows an empty white message.
    /// </summary>
    private void ShowPopup(string type)
    {
        string message = "";
        Color color = Color.white;

        switch (type)
        {
            case "GameSaved":
                message = LocalizationManager.Instance.GetLocalizedText("customize-games-save-ok");
                color = Color.green;
                break;
            case "ErrorEmptyFields":
                message = LocalizationManager.Instance.GetLocalizedText("register-form-errorFormatNull");
                color = Color.red;
                break;
            case "ErrorDuplicateOrder":
                message = LocalizationManager.Instance.GetLocalizedText("customize-levels-error-duplicate-order");
                color = Color.red;
                break;
            case "ErrorNoLevelsSelected":
                message = LocalizationManager.Instance.GetLocalizedText("register-form-errorFormatNull");
                color = Color.red;
                break;
            case "ErrorGameNameExists":
                message = LocalizationManager.Instance.GetLocalizedText("start-game-error-name-exists");
                color = Color.red;
                break;
            case "ErrorMaxLengthExceeded":
                message = LocalizationManager.Instance.GetLocalizedText("customized-levels-error-length");
                color = Color.red;
                break;
        }

        popupMessage.text = message;
        popupMessage.color = color;

        modalNotificationCanvas.SetActive(true);
        closeButton.SetActive(true);
    }
    /// <summary>
    /// Hides both the canvas and Close, which ShowPopup always shows together.
    /// </summary>
    public void ClosePopup()
    {

        modalNotificationCanvas.SetActive(false);
        closeButton.SetActive(false);
    }

    /// <summary>
    /// Shows one language panel of the texts tab. It hides both panels, resets both button colors,
    /// then activates and highlights the chosen one. An unmatched name leaves both panels hidden.
    /// </summary>
    public void ShowTabLanguages(string tabName)
    {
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
                // Find ignores inactive objects, so these label lookups rely on the objects being
                // active at this point, after the panel was activated.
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
    /// Switches between the levels and texts tabs by hiding both, resetting both colors and
    /// activating one. Opening the texts tab always starts on the Spanish sub-tab. An unmatched
    /// name hides both tabs.
    /// </summary>
    public void ShowTab(string tabName)
    {
        // Desactivar todos los paneles
        tabLevelsPanel.SetActive(false);
        tabTextsPanel.SetActive(false);

        // Actualizar los colores de los botones
        buttonTabLevels.GetComponent<Image>().color = inactiveTabColor;
        buttonTabTexts.GetComponent<Image>().color = inactiveTabColor;

        // Habilitar el panel y estilo del botón activo
        switch (tabName)
        {
            case "levels":
                tabLevelsPanel.SetActive(true);
                buttonTabLevels.GetComponent<Image>().color = activeTabColor;
                break;
            case "texts":
                tabTextsPanel.SetActive(true);
                buttonTabTexts.GetComponent<Image>().color = activeTabColor;
                ShowTabLanguages("spanish");

                break;
        }
    }

    /// <summary>
    /// Fills the form from the Games row with the stored id (default 1) and rebuilds one panel per
    /// linked level, in LevelOrder order. If no Games row matches, the inputs keep their current
    /// text, but level panels are still added from GamesLevels.
    /// </summary>
    private void LoadGameData()
    {
        // Obtener el Id de la partida seleccionada
        editingGameId = PlayerPrefs.GetInt("EditingGameId", 1);

        using (IDbConnection connection = new SqliteConnection(this.connection))
        {
            connection.Open();

            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT Name, TextES, TextEN, TextEndES, TextEndEN FROM Games WHERE Id = @Id";
                command.Parameters.Add(new SqliteParameter("@Id", editingGameId));

                using (IDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // Cargar datos básicos del juego
                        gameNameInput.text = reader["Name"].ToString();
                        dialogueInputSpanish.text = reader["TextES"].ToString();
                        dialogueInputEnglish.text = reader["TextEN"].ToString();
                        dialogueInputSpanishEnd.text = reader["TextEndES"].ToString();
                        dialogueInputEnglishEnd.text = reader["TextEndEN"].ToString();
                    }
                }
            }
            // Cargar niveles asociados
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = @"
                    SELECT L.Id, L.Name, GL.LevelOrder
                    FROM Levels L
                    JOIN GamesLevels GL ON GL.IdLevel = L.Id
                    WHERE GL.IdGame = @IdGame
                    ORDER BY GL.LevelOrder";
                command.Parameters.Add(new SqliteParameter("@IdGame", editingGameId));

                using (IDataReader levelReader = command.ExecuteReader())
                {
                    while (levelReader.Read())
                    {
                        int levelId = levelReader.GetInt32(0);
                        string levelName = levelReader.GetString(1);
                        int levelOrder = levelReader.GetInt32(2);

                        // Añadir el panel del nivel con el orden correspondiente
                        LevelCustomized level = new LevelCustomized(levelId, levelName);
                        // Panels are added in ascending LevelOrder. Each call rebuilds all the
                        // order dropdowns, so earlier panels keep their index while the option
                        // count grows.
                        AddLevelToPanel(level, levelOrder);
                    }
                }
            }
        }
    }
}
