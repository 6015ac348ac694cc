/*
 * Lets the logged-in user build a new level from a name, Spanish and English opening and ending
 * texts, and an ordered list of their own event cards. Start localizes the labels, builds the
 * SQLite connection string, and then fills the card dropdown from the EventCards rows for the user
 * id stored in PlayerPrefs. Each added card gets a panel whose order dropdown is rebuilt to the
 * options 1..N whenever the panel list changes. SaveLevel validates the form, inserts a Levels
 * row, and then inserts one LevelEventCards row per panel under the new level id. The tab methods
 * switch between the cards and texts panels and the language sub-panels by showing one panel and
 * recoloring its button.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Mono.Data.Sqlite;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System;
using UnityEngine.UI;

public class CreateCustomizeLevelsManager : MonoBehaviour
{
    public TMP_InputField levelNameInput;
    public TMP_Dropdown cardDropdown;
    public GameObject cardPanelPrefab;
    public Transform contentPanel;
    public GameObject modalNotificationCanvas;
    public TMP_Text popupMessage;
    public GameObject closeButton;
    public UnityEngine.UI.Button buttonTabCards;
    public UnityEngine.UI.Button buttonTabTexts;
    public GameObject tabCardsPanel;
    public GameObject tabTextsPanel;
    public GameObject spanishPanel;
    public GameObject englishPanel;
    public UnityEngine.UI.Button spanishButton;
    public UnityEngine.UI.Button englishButton;
    public TMP_InputField dialogueInputSpanish;
    public TMP_InputField dialogueInputEnglish;
    public TMP_InputField dialogueInputSpanishEnd;
    public TMP_InputField dialogueInputEnglishEnd;
    /// <summary>
    /// Tab button Image colors: the selected tab gets activeTabColor and every other tab button is
    /// reset to inactiveTabColor.
    /// </summary>
    private Color32 activeTabColor = new Color32(0, 163, 236, 255);
    private Color32 inactiveTabColor = new Color32(0, 44, 236, 255);

    /// <summary>
    /// Set in Start, so the database methods only work after Start has run.
    /// </summary>
    private string connection;
    /// <summary>
    /// Filled in the same order as the dropdown options, so a dropdown index is also an index into
    /// this list.
    /// </summary>
    private List<EventCardForLevels> availableCards = new List<EventCardForLevels>();
    /// <summary>
    /// The card panels the user has added, in the order they were added; validation and saving read
    /// order and card name from these panels.
    /// </summary>
    private List<GameObject> addedCardPanels = new List<GameObject>();

    void Start()
    {
        // Hidden before languageConfig runs, so the close-label lookup there is skipped while no
        // popup is open.
        closeButton.SetActive(false);
        string savedLanguage = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(savedLanguage);
        // Removed again in OnDestroy, so a destroyed screen is not called on a later language
        // change.
        LocalizationManager.Instance.OnLanguageChanged += languageConfig;

        languageConfig();

        string databasePath = System.IO.Path.Combine(Application.streamingAssetsPath, "GalviTraDB.db");
		// Mono.Data.Sqlite connection string pointing at the database file in StreamingAssets.
		connection = "URI=file:" + databasePath;

        modalNotificationCanvas.SetActive(false);
        // Must come after the connection string is set, because it opens a connection with it.
        LoadEventCards();
    }

    void OnDestroy()
    {
        // Guards the case where the localization singleton is already gone during teardown.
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
    /// Sets the visible labels through GameObject.Find, which only finds active objects, so labels
    /// inside hidden panels are set later when their panel is shown. Re-showing the texts tab here
    /// also switches its language sub-panel back to Spanish.
    /// </summary>
    public void languageConfig (){
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("title-game");
        GameObject.Find("CustomizeLevelsSubTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customize-levels-create");
        GameObject.Find("LevelNameText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customize-levels-name") + "* ";
        GameObject.Find("LevelNameInputPlaceholder").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customize-levels-name");
        GameObject.Find("InfoLevelNameText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-name-info");
        GameObject.Find("ButtonBackText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-back");
        GameObject.Find("ButtonSaveText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-save");
        GameObject.Find("ButtonTabsCardsText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customize-cards");
        GameObject.Find("ButtonTabsTextsText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-texts");
        // If neither tab panel is active, no tab is re-shown and both buttons keep their colors.
        if(tabCardsPanel.activeSelf){
            ShowTab("cards");
        }
        if(tabTextsPanel.activeSelf){
            ShowTab("texts");
        }

        // The close label is only looked up while the popup's close button is active.
        if (closeButton.activeSelf) {
				GameObject.Find("ButtonCloseText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-close");
			}
    }

    /// <summary>
    /// Rebuilds availableCards and the dropdown together, so their indexes stay aligned.
    /// </summary>
    void LoadEventCards()
    {
        availableCards.Clear();
        cardDropdown.ClearOptions();
        // Falls back to user id 1 when no login id has been stored.
        int idUserSession = PlayerPrefs.GetInt("LoggedInUserId", 1);

        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();
            using (IDbCommand dbCommand = dbConnection.CreateCommand())
            {
                dbCommand.CommandText = "SELECT Id, Name FROM EventCards WHERE IdUser = @IdUser";
                dbCommand.Parameters.Add(new SqliteParameter("@IdUser", idUserSession));

                using (IDataReader reader = dbCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int id = reader.GetInt32(0);
                        string name = reader.GetString(1);
                        availableCards.Add(new EventCardForLevels(id, name));
                    }
                }
            }
        }

        // Names are added in the list's order, so dropdown option i names availableCards[i].
        cardDropdown.AddOptions(availableCards.Select(card => card.Name).ToList());
    }

    /// <summary>
    /// Does nothing when the user has no cards. No duplicate check is made, so the same card can be
    /// added twice, and each copy becomes its own panel and its own LevelEventCards row.
    /// </summary>
    public void AddCardToPanel()
    {
		if (cardDropdown.options.Count == 0) {
			return;
		}
        int selectedIndex = cardDropdown.value;
        // Valid because the dropdown options and availableCards were built in the same order.
        EventCardForLevels selectedCard = availableCards[selectedIndex];

        GameObject cardPanel = Instantiate(cardPanelPrefab, contentPanel);
        cardPanel.transform.SetParent(contentPanel, false);
        cardPanel.transform.Find("CardSelectedName").GetComponent<TMP_Text>().text = selectedCard.Name;
        TMP_Dropdown dropdownOrder = cardPanel.transform.Find("DropdownOrder").GetComponent<TMP_Dropdown>();
        Button removeButton = cardPanel.transform.Find("ButtonRemoveCard").GetComponent<Button>();

        // The new panel is added to the list before the refresh, so it gets the options 1..N too.
        // It keeps its prefab dropdown index if that index is in range.
        addedCardPanels.Add(cardPanel);
        UpdateOrderDropdowns();

        // The closure captures this panel, so each remove button removes only its own panel and
        // then reflows the options for the rest.
        removeButton.onClick.AddListener(() =>
        {
            addedCardPanels.Remove(cardPanel);
            Destroy(cardPanel);
            UpdateOrderDropdowns();
        });
    }

    /// <summary>
    /// Resets every order dropdown to 1..N and clamps the old selection. Example: three panels
    /// showing 1, 2 and 3 (indexes 0, 1, 2); remove the middle one, so N becomes 2. The first keeps
    /// index 0, and the last had index 2, which is not below 2, so it becomes index 1 and shows
    /// "2". Orders are never renumbered in any other way, so duplicates can appear and are rejected
    /// in ValidateForm.
    /// </summary>
    private void UpdateOrderDropdowns()
    {
        int totalCards = addedCardPanels.Count;
        foreach (var panel in addedCardPanels)
        {
            TMP_Dropdown dropdown = panel.transform.Find("DropdownOrder").GetComponent<TMP_Dropdown>();
            int currentValue = dropdown.value;

            dropdown.ClearOptions();
            List<string> options = Enumerable.Range(1, totalCards).Select(x => x.ToString()).ToList();
            dropdown.AddOptions(options);

            // Keeps the previous choice when it still fits; otherwise selects the last option N.
            if (currentValue < totalCards)
                dropdown.value = currentValue;
            else
                dropdown.value = totalCards - 1;
        }
    }

    public void SaveLevel()
    {
        // Nothing is written unless every check passes; a failing check has already shown its
        // popup.
        if (!ValidateForm()) return;

        int idUserSession = PlayerPrefs.GetInt("LoggedInUserId", 1);
        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();
            using (IDbCommand dbCommand = dbConnection.CreateCommand())
            {
                // Insertar el nivel
                dbCommand.CommandText = "INSERT INTO Levels (IdUser, Name, TextES, TextEN, TextEndEs, TextEndEn) VALUES (@IdUser, @Name, @TextES, @TextEN, @TextEndES, @TextEndEN); SELECT last_insert_rowid();";
                dbCommand.Parameters.Add(new SqliteParameter("@IdUser", idUserSession));
                dbCommand.Parameters.Add(new SqliteParameter("@Name", levelNameInput.text));
                dbCommand.Parameters.Add(new SqliteParameter("@TextES", dialogueInputSpanish.text));
                dbCommand.Parameters.Add(new SqliteParameter("@TextEN", dialogueInputEnglish.text));
                dbCommand.Parameters.Add(new SqliteParameter("@TextEndES", dialogueInputSpanishEnd.text));
                dbCommand.Parameters.Add(new SqliteParameter("@TextEndEN", dialogueInputEnglishEnd.text));
                // ExecuteScalar returns the value of the trailing SELECT last_insert_rowid(),
                // which is the id of the Levels row just inserted on this same connection.
                int idLevel = Convert.ToInt32(dbCommand.ExecuteScalar());

                // Insertar las tarjetas con su orden
                foreach (var cardPanel in addedCardPanels)
                {
                    // The card is identified by reading back the name shown on the panel.
                    string cardName = cardPanel.transform.Find("CardSelectedName").GetComponent<TMP_Text>().text;
                    // Takes the first card with that name, so if two of the user's cards share a
                    // name, the first one's id is stored.
                    int idCard = availableCards.First(card => card.Name == cardName).Id;
                    // The stored order is the 1-based caption text ("1".."N"), not the dropdown
                    // index.
                    int order = Convert.ToInt32(cardPanel.transform.Find("DropdownOrder").GetComponent<TMP_Dropdown>().captionText.text);

                    // A new command is created for each card, so each one gets a fresh parameter
                    // list.
                    using (IDbCommand cardCommand = dbConnection.CreateCommand())
                    {
                        cardCommand.CommandText = "INSERT INTO LevelEventCards (IdLevel, IdCard, CardOrder) VALUES (@IdLevel, @IdCard, @CardOrder)";
                        cardCommand.Parameters.Add(new SqliteParameter("@IdLevel", idLevel));
                        cardCommand.Parameters.Add(new SqliteParameter("@IdCard", idCard));
                        cardCommand.Parameters.Add(new SqliteParameter("@CardOrder", order));
                        cardCommand.ExecuteNonQuery();
                    }
                }
            }
        }

        // Runs after the connection is disposed. The form and panels are left as they are.
        ShowPopup("LevelSaved");
    }

    /// <summary>
    /// Runs the checks in order and stops at the first failure, showing that failure's popup. The
    /// name-uniqueness query only runs once the required and length checks have passed.
    /// </summary>
    private bool ValidateForm()
    {
        // Validar campos obligatorios llenos
        if (string.IsNullOrWhiteSpace(levelNameInput.text) || string.IsNullOrWhiteSpace(dialogueInputSpanish.text) || string.IsNullOrWhiteSpace(dialogueInputEnglish.text) || string.IsNullOrWhiteSpace(dialogueInputSpanishEnd.text) || string.IsNullOrWhiteSpace(dialogueInputEnglishEnd.text))
        {
            ShowPopup("ErrorEmptyFields");
            return false;
        }

        // Validar longitud máxima de los campos
        if (levelNameInput.text.Length > 50 || dialogueInputSpanish.text.Length > 400 || dialogueInputEnglish.text.Length > 400 || dialogueInputSpanishEnd.text.Length > 400 || dialogueInputEnglishEnd.text.Length > 400)
        {
            // Limits are 50 characters for the name and 400 for each of the four texts; for
            // example, a 51-character name fails here.
            ShowPopup("ErrorMaxLengthExceeded");
            return false;
        }

        // Validar que el nombre del nivel no esté duplicado
        if (!IsLevelNameUnique(levelNameInput.text))
        {
            // Uniqueness is checked against every level in the table, not only the current user's,
            // because the query has no IdUser filter.
            ShowPopup("ErrorLevelNameExists");
            return false;
        }

        // Validar que se hayan seleccionado cartas
        if (addedCardPanels.Count == 0)
        {
            ShowPopup("ErrorNoCardsSelected");
            return false;
        }

        // Validar que no haya conflictos en el orden de las cartas
        List<int> orders = addedCardPanels.Select(panel => int.Parse(panel.transform.Find("DropdownOrder").GetComponent<TMP_Dropdown>().captionText.text)).ToList();

        // Example: orders [1, 2, 2] give 2 distinct values against a count of 3, so the form is
        // rejected.
        if (orders.Distinct().Count() != orders.Count)
        {
            ShowPopup("ErrorDuplicateOrder");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Counts Levels rows whose Name exactly equals the given name and returns true only when that
    /// count is 0.
    /// </summary>
    private bool IsLevelNameUnique(string levelName)
    {
        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();
            using (IDbCommand dbCommand = dbConnection.CreateCommand())
            {
                dbCommand.CommandText = "SELECT COUNT(*) FROM Levels WHERE Name = @LevelName";
                dbCommand.Parameters.Add(new SqliteParameter("@LevelName", levelName));
                return Convert.ToInt32(dbCommand.ExecuteScalar()) == 0;
            }
        }
    }

    /// <summary>
    /// Maps a result key to a localized message and a color. The empty-fields and no-cards errors
    /// share one message. An unknown key shows an empty message in white.
    /// </summary>
    private void ShowPopup(string type)
    {
        string message = "";
        Color color = Color.white;

        switch (type)
        {
            case "LevelSaved":
                message = LocalizationManager.Instance.GetLocalizedText("customize-levels-save-ok");
                color = Color.green;
                break;
            case "ErrorEmptyFields":
            case "ErrorNoCardsSelected":
                message = LocalizationManager.Instance.GetLocalizedText("register-form-errorFormatNull");
                color = Color.red;
                break;
            case "ErrorDuplicateOrder":
                message = LocalizationManager.Instance.GetLocalizedText("customize-levels-error-duplicate-order");
                color = Color.red;
                break;
            case "ErrorLevelNameExists":
                message = LocalizationManager.Instance.GetLocalizedText("customized-levels-error-name-exists");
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
        // The close button is activated with the modal, so its label can be found while the popup
        // is open.
        closeButton.SetActive(true);
    }

    public void ClosePopup()
    {
        modalNotificationCanvas.SetActive(false);
        closeButton.SetActive(false);
    }
    /// <summary>
    /// Hides both language panels, relabels the language buttons and resets their colors, then
    /// shows only the named panel. An unknown name leaves both panels hidden. Field labels are set
    /// after their panel is activated because GameObject.Find skips inactive objects.
    /// </summary>
    public void ShowTabLanguages(string tabName)
    {
        // Ocultar todos los paneles
        spanishPanel.SetActive(false);
        englishPanel.SetActive(false);
        GameObject.Find("ButtonTextSpanishText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-text-spanish");
        GameObject.Find("ButtonTextEnglishText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-text-english");

        // Restaurar los colores de los borders
        spanishButton.GetComponent<Image>().color = inactiveTabColor;
        englishButton.GetComponent<Image>().color = inactiveTabColor;

        // Mostrar el panel correspondiente y cambiar el color del borde
        switch (tabName)
        {
            case "spanish":
                spanishPanel.SetActive(true);
                spanishButton.GetComponent<Image>().color = activeTabColor; // Color de borde activo
                GameObject.Find("DialogeTextSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("text") + "* ";
                GameObject.Find("DialogeInputPlaceholderSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("text");
                break;
            case "english":
                englishPanel.SetActive(true);
                englishButton.GetComponent<Image>().color = activeTabColor; // Color de borde activo
                GameObject.Find("DialogeTextEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("text") + "* ";
                GameObject.Find("DialogeInputPlaceholderEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("text");
                break;
        }
    }

    /// <summary>
    /// Hides both tab panels and resets both button colors, then shows the named tab. Choosing
    /// "texts" also opens the Spanish sub-panel. An unknown name leaves both tabs hidden.
    /// </summary>
    public void ShowTab(string tabName)
    {
        // Ocultar todos los paneles
        tabCardsPanel.SetActive(false);
        tabTextsPanel.SetActive(false);

        // Restaurar los colores de los borders
        buttonTabCards.GetComponent<Image>().color = inactiveTabColor; // Apaga un poco los colores activos
        buttonTabTexts.GetComponent<Image>().color = inactiveTabColor;

        // Mostrar el panel correspondiente y cambiar el color del border del seleccionado
        switch (tabName)
        {
            case "cards":
                tabCardsPanel.SetActive(true);
                buttonTabCards.GetComponent<Image>().color = activeTabColor; // Color de borde activo
                break;
            case "texts":
                tabTextsPanel.SetActive(true);
                buttonTabTexts.GetComponent<Image>().color = activeTabColor; // Color de borde activo
                ShowTabLanguages("spanish");
                break;
        }
    }
}

/// <summary>
/// Pairs an EventCards row id with its name, so a dropdown choice can be mapped back to an id when
/// saving.
/// </summary>
public class EventCardForLevels
{
    public int Id;
    public string Name;

    public EventCardForLevels(int id, string name)
    {
        Id = id;
        Name = name;
    }
}
