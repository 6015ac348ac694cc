/*
 * Edits one existing level stored in the SQLite database under StreamingAssets. Start first fills
 * the card dropdown with the logged-in user's event cards. It then loads the level picked by the
 * EditingLevelId preference: its name, four texts and ordered card links. Each linked or added
 * card becomes a panel in contentPanel, tracked in addedCardPanels, and every panel's order
 * dropdown is rebuilt whenever the panel count changes. SaveLevel validates the form, then in one
 * transaction rewrites the level row and replaces its card links from the panels. Popups report
 * each outcome, and the tab methods switch panels and relabel them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Mono.Data.Sqlite;
using System.Data;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;

public class UpdateCustomizeLevelsManager : MonoBehaviour
{
    public TMP_InputField levelNameInput;
    public TMP_Dropdown cardDropdown;
   
    public GameObject cardPanelPrefab;
    public Transform contentPanel;
    public GameObject modalNotificationCanvas;
    public TMP_Text popupMessage;
    public GameObject closeButton;
    public Button addCardButton;
    public Button buttonTabCards;
    public Button buttonTabTexts;
    public GameObject tabCardsPanel;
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
    /// Cards the user may add, kept in the same order as cardDropdown's options, so a dropdown
    /// index is also an index into this list. SaveLevel also maps panel names back to ids through
    /// it.
    /// </summary>
    private List<EventCardForLevelsOrdered> availableCards = new List<EventCardForLevelsOrdered>();
    /// <summary>
    /// Panels currently shown, in creation order. Its count sets how many order options each panel
    /// offers, and SaveLevel writes one link row per entry.
    /// </summary>
    private List<GameObject> addedCardPanels = new List<GameObject>();
   
    /// <summary>
    /// SQLite connection string built in Start. Each database method opens its own short-lived
    /// connection from it.
    /// </summary>
    private string connection;
    /// <summary>
    /// Id of the level being edited, set in LoadLevelData. It is the key for the update, delete and
    /// inserts in SaveLevel.
    /// </summary>
    private int editingLevelId;
    
    /// <summary>
    /// Tab buttons take one of these two tints to mark which tab, and which language sub-tab, is
    /// showing.
    /// </summary>
    private Color32 activeTabColor = new Color32(0, 163, 236, 255);
    private Color32 inactiveTabColor = new Color32(0, 44, 236, 255);

    void Start()
    {
        // Hidden before languageConfig runs, which only looks up the close label while the close
        // button is active.
        closeButton.SetActive(false); 
        // The lambda passes no arguments, so AddCardToPanel takes the card from the dropdown
        // selection.
        addCardButton.onClick.AddListener(() => AddCardToPanel());

        string currentLanguage = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(currentLanguage);
        LocalizationManager.Instance.OnLanguageChanged += languageConfig;

        languageConfig();

        // The connection string must be set before the two loads below, which open it.
        string dataPath = Path.Combine(Application.streamingAssetsPath, "GalviTraDB.db");
        connection = "URI=file:" + dataPath;
        
        modalNotificationCanvas.SetActive(false);
        
        // Cards load before the level, so availableCards and the dropdown are filled before any
        // panel exists and before SaveLevel maps panel names back to ids.
        LoadEventCards();
        LoadLevelData();
    }


    /// <summary>
    /// The null check covers the localization singleton already being gone when this object is
    /// destroyed.
    /// </summary>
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
    /// Rewrites the labels from the current language. It runs once from Start and again on each
    /// OnLanguageChanged.
    /// </summary>
    public void languageConfig()
    {
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("title-game");
        GameObject.Find("CustomizeLevelsSubTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-levels-edit-title");
        GameObject.Find("LevelNameText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customize-levels-name") + "* ";
        GameObject.Find("LevelNameInputPlaceholder").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customize-levels-name");
        GameObject.Find("InfoLevelNameText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-name-info");
        GameObject.Find("ButtonBackText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-back");
        GameObject.Find("ButtonSaveText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-save");
        GameObject.Find("ButtonTabsCardsText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customize-cards");
        GameObject.Find("ButtonTabsTextsText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-texts");

        // Re-showing the active tab reapplies its labels. For the texts tab this also switches the
        // language sub-tab back to Spanish.
        if (tabCardsPanel.activeSelf)
        {
            ShowTab("cards");
        }
        if (tabTextsPanel.activeSelf)
        {
            ShowTab("texts");
        }
        if (closeButton.activeSelf)
        {
            GameObject.Find("ButtonCloseText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-close");
        }
    }

    /// <summary>
    /// Fills the form for the level whose id is in the EditingLevelId preference, defaulting to 1.
    /// It then creates one panel per linked card, in CardOrder order. If no Levels row has that id,
    /// the inputs keep their current text and only the card query adds panels.
    /// </summary>
    void LoadLevelData()
    {
        editingLevelId = PlayerPrefs.GetInt("EditingLevelId", 1);

        using (IDbConnection connectionChange = new SqliteConnection(connection))
        {
            connectionChange.Open();

            using (IDbCommand currentLevelCommand = connectionChange.CreateCommand())
            {
                currentLevelCommand.CommandText = "SELECT Name, TextES, TextEN, TextEndES, TextEndEN FROM Levels WHERE Id = @Id";
                currentLevelCommand.Parameters.Add(new SqliteParameter("@Id", editingLevelId));

                using (IDataReader reader = currentLevelCommand.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        levelNameInput.text = reader["Name"].ToString();
                        dialogueInputSpanish.text = reader["TextES"].ToString();
                        dialogueInputEnglish.text = reader["TextEN"].ToString();
                        dialogueInputSpanishEnd.text = reader["TextEndES"].ToString();
                        dialogueInputEnglishEnd.text = reader["TextEndEN"].ToString();
                    }
                }
            }

            using (IDbCommand query = connectionChange.CreateCommand())
            {
                query.CommandText = @"
                    SELECT EC.Id, EC.Name, LEC.CardOrder
                    FROM EventCards EC
                    JOIN LevelEventCards LEC ON EC.Id = LEC.IdCard
                    WHERE LEC.IdLevel = @IdLevel
                    ORDER BY LEC.CardOrder";
                query.Parameters.Add(new SqliteParameter("@IdLevel", editingLevelId));

                using (IDataReader reader = query.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int id = reader.GetInt32(0);
                        string name = reader.GetString(1);
                        int order = reader.GetInt32(2);

                        EventCardForLevelsOrdered card = new EventCardForLevelsOrdered(id, name, order);
                        // The stored CardOrder is passed on so the new panel's order dropdown can
                        // be set from it.
                        AddCardToPanel(card, order);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds availableCards and cardDropdown from the cards owned by the LoggedInUserId
    /// preference (default 1). Each entry gets Order 0, since a position only exists once a card is
    /// placed on a panel.
    /// </summary>
    void LoadEventCards()
    {
        availableCards.Clear();
        cardDropdown.ClearOptions();

        int loggedInUserId = PlayerPrefs.GetInt("LoggedInUserId", 1);

        using (IDbConnection connectionSelect = new SqliteConnection(connection))
        {
            connectionSelect.Open();

            using (IDbCommand command = connectionSelect.CreateCommand())
            {
                command.CommandText = "SELECT Id, Name FROM EventCards WHERE IdUser = @IdUser";
                command.Parameters.Add(new SqliteParameter("@IdUser", loggedInUserId));

                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int id = reader.GetInt32(0);
                        string name = reader.GetString(1);
                        
                        availableCards.Add(new EventCardForLevelsOrdered(id, name, 0));
                    }
                }
            }
        }

        // Options are added in list order, which keeps dropdown index and list index aligned.
        cardDropdown.AddOptions(availableCards.Select(card => card.Name).ToList());
    }

    
    /// <summary>
    /// Creates a card panel under contentPanel. LoadLevelData calls it with a card and its stored
    /// order. The add button calls it with nothing, and then the card selected in the dropdown is
    /// used. The panel is added to the list before UpdateOrderDropdowns runs, so every dropdown,
    /// this one included, gets one option per panel.
    /// </summary>
    public void AddCardToPanel(EventCardForLevelsOrdered card = null, int order = 0)
    {
        if (card == null)
        {
            // This is the button path; with no cards there is nothing to add.
            if (cardDropdown.options.Count == 0)
            {
                return;
            }
            int selectedIndex = cardDropdown.value;
            card = availableCards[selectedIndex];
        }

        GameObject cardPanel = Instantiate(cardPanelPrefab, contentPanel);
        // Passing false keeps the prefab's local layout values relative to contentPanel.
        cardPanel.transform.SetParent(contentPanel, false); 

        TMP_Text cardNameText = cardPanel.transform.Find("CardSelectedName").GetComponent<TMP_Text>();
        cardNameText.text = card.Name;

        TMP_Dropdown orderDropdown = cardPanel.transform.Find("DropdownOrder").GetComponent<TMP_Dropdown>();

        Button removeButton = cardPanel.transform.Find("ButtonRemoveCard").GetComponent<Button>();

        addedCardPanels.Add(cardPanel);
        UpdateOrderDropdowns();
        
        Debug.Log("orden: " + order.ToString());
        // An order inside the option range is used directly as the dropdown index. Anything else
        // selects the last option, which is the case for every card added from the button with
        // order 0. Example: with three panels, order 0 gives index 2.
        if (order > 0 && order <= orderDropdown.options.Count)
        {
            orderDropdown.value = order;
        }
        else
        {
            orderDropdown.value = orderDropdown.options.Count - 1;
        }

        // The panel is removed from the list before the dropdowns are rebuilt. Destroy only takes
        // effect at the end of the frame, while UpdateOrderDropdowns walks the list straight away.
        removeButton.onClick.AddListener(() =>
        {
            addedCardPanels.Remove(cardPanel);
            Destroy(cardPanel);
            UpdateOrderDropdowns();
        });
    }

    
    /// <summary>
    /// Gives each panel's order dropdown the labels "1" to N for N panels. A dropdown keeps its
    /// selected index while that index is still valid, and is clamped to the last option otherwise.
    /// Example: with three panels and one removed, N is 2, so a dropdown on index 2 moves to index
    /// 1 while one on index 0 stays.
    /// </summary>
    void UpdateOrderDropdowns()
    {
        int totalCards = addedCardPanels.Count;
    
        foreach (var panel in addedCardPanels)
        {
            TMP_Dropdown orderDropdown = panel.transform.Find("DropdownOrder").GetComponent<TMP_Dropdown>();

            int previousValue = orderDropdown.value;
        
            orderDropdown.ClearOptions();
        
            List<string> options = Enumerable.Range(1, totalCards).Select(x => x.ToString()).ToList();
            orderDropdown.AddOptions(options);

            if (previousValue < totalCards)
            {
                orderDropdown.value = previousValue;
            }
            else
            {
                orderDropdown.value = totalCards - 1; 
            }
        }
    }


    /// <summary>
    /// Writes the form back only after ValidateForm passes. It updates the level row, deletes all
    /// its card links, then inserts one link per panel. After a commit, the stored links match the
    /// panels on screen.
    /// </summary>
    public void SaveLevel()
    {
        if (!ValidateForm())
            return;

        using (IDbConnection connectionSave = new SqliteConnection(connection))
        {
            connectionSave.Open();
            // One transaction: it commits at the end, and a failure on the way rolls it back, so
            // the level keeps its old card links.
            using IDbTransaction transaction = connectionSave.BeginTransaction();

            using (IDbCommand updateLevelCommand = connectionSave.CreateCommand())
            {
                updateLevelCommand.CommandText = @"UPDATE Levels 
                SET Name = @LevelName, 
                    TextES = @TextES, 
                    TextEN = @TextEN, 
                    TextEndES = @TextEndES, 
                    TextEndEN = @TextEndEN 
                WHERE Id = @Id";

                updateLevelCommand.Parameters.Add(new SqliteParameter("@LevelName", levelNameInput.text));
                updateLevelCommand.Parameters.Add(new SqliteParameter("@TextES", dialogueInputSpanish.text));
                updateLevelCommand.Parameters.Add(new SqliteParameter("@TextEN", dialogueInputEnglish.text));
                updateLevelCommand.Parameters.Add(new SqliteParameter("@TextEndES", dialogueInputSpanishEnd.text));
                updateLevelCommand.Parameters.Add(new SqliteParameter("@TextEndEN", dialogueInputEnglishEnd.text));
                updateLevelCommand.Parameters.Add(new SqliteParameter("@Id", editingLevelId));
                updateLevelCommand.ExecuteNonQuery();
            }

            using (IDbCommand deleteCommand = connectionSave.CreateCommand())
            {
                deleteCommand.CommandText = "DELETE FROM LevelEventCards WHERE IdLevel = @IdLevel";
                deleteCommand.Parameters.Add(new SqliteParameter("@IdLevel", editingLevelId));
                deleteCommand.ExecuteNonQuery();
            }

            foreach (var panel in addedCardPanels)
            {
                string cardName = panel.transform.Find("CardSelectedName").GetComponent<TMP_Text>().text;

                // Cards are matched by display name. With duplicate names the first match wins,
                // and a name missing from availableCards makes First throw, which rolls the save
                // back.
                int cardId = availableCards.First(card => card.Name == cardName).Id;

                // The saved order is the selected option's label, a number from 1 to N, not the
                // dropdown index.
                int order = System.Convert.ToInt32(panel.transform.Find("DropdownOrder").GetComponent<TMP_Dropdown>().captionText.text);

                using (IDbCommand insertCommand = connectionSave.CreateCommand())
                {
                    insertCommand.CommandText = "INSERT INTO LevelEventCards (IdLevel, IdCard, CardOrder) VALUES (@IdLevel, @IdCard, @CardOrder)";
                    insertCommand.Parameters.Add(new SqliteParameter("@IdLevel", editingLevelId));
                    insertCommand.Parameters.Add(new SqliteParameter("@IdCard", cardId));
                    insertCommand.Parameters.Add(new SqliteParameter("@CardOrder", order));
                    insertCommand.ExecuteNonQuery();
                }
            }
            transaction.Commit();
        }

        // Reached only after Commit, so an exception during the save skips the success message.
        ShowPopup("LevelSaved");
    }


    /// <summary>
    /// Runs its checks in a fixed order and stops at the first failure, showing that failure's
    /// popup. The order is: required fields, length limits (50 characters for the name, 400 for
    /// each text), name uniqueness, at least one card, then distinct orders. The uniqueness check
    /// is the only one that queries the database.
    /// </summary>
    bool ValidateForm()
    {
        if (string.IsNullOrWhiteSpace(levelNameInput.text) ||
            string.IsNullOrWhiteSpace(dialogueInputSpanish.text) ||
            string.IsNullOrWhiteSpace(dialogueInputEnglish.text) ||
            string.IsNullOrWhiteSpace(dialogueInputSpanishEnd.text) ||
            string.IsNullOrWhiteSpace(dialogueInputEnglishEnd.text))
        {
            ShowPopup("ErrorEmptyFields");
            return false;
        }

        if (levelNameInput.text.Length > 50 ||
            dialogueInputSpanish.text.Length > 400 ||
            dialogueInputEnglish.text.Length > 400 ||
            dialogueInputSpanishEnd.text.Length > 400 ||
            dialogueInputEnglishEnd.text.Length > 400)
        {
            ShowPopup("ErrorMaxLengthExceeded");
            return false;
        }

        if (!IsLevelNameUnique(levelNameInput.text))
        {
            ShowPopup("ErrorLevelNameExists");
            return false;
        }

        if (addedCardPanels.Count == 0)
        {
            ShowPopup("ErrorNoCardsSelected");
            return false;
        }

        // Orders are compared by their visible labels. For example, labels 1, 2, 2 give two
        // distinct values for three panels, so validation fails.
        List<int> orders = addedCardPanels.Select(panel =>
            int.Parse(panel.transform.Find("DropdownOrder").GetComponent<TMP_Dropdown>().captionText.text)).ToList();

        if (orders.Distinct().Count() != orders.Count)
        {
            ShowPopup("ErrorDuplicateOrder");
            return false;
        }

        return true;
    }


    /// <summary>
    /// Counts levels that have the same name but a different id, so saving a level under its own
    /// current name passes. It re-reads the level id from preferences, using the same default of 1
    /// as LoadLevelData.
    /// </summary>
    bool IsLevelNameUnique(string levelName)
    {
        int editingLevelId = PlayerPrefs.GetInt("EditingLevelId", 1);
    
        using (IDbConnection connectionQuery = new SqliteConnection(connection))
        {
            connectionQuery.Open();
            using (IDbCommand command = connectionQuery.CreateCommand())
            {
                command.CommandText = "SELECT COUNT(*) FROM Levels WHERE Name = @LevelName AND Id != @LevelId";
                command.Parameters.Add(new SqliteParameter("@LevelName", levelName));
                command.Parameters.Add(new SqliteParameter("@LevelId", editingLevelId));

                return System.Convert.ToInt32(command.ExecuteScalar()) == 0; 
            }
        }
    }


    /// <summary>
    /// Maps a result key to a localized message and colour, green for success and red for errors,
    /// then shows the modal and its close button. A key not listed here leaves an empty white
    /// message. Empty fields and a missing card share one message.
    /// </summary>
    void ShowPopup(string type)
    {
        string message = "";
        Color messageColor = Color.white;

        switch (type)
        {
            case "LevelSaved":
                message = LocalizationManager.Instance.GetLocalizedText("customize-levels-save-ok");
                messageColor = Color.green;
                break;
            case "ErrorEmptyFields":
            case "ErrorNoCardsSelected":
                message = LocalizationManager.Instance.GetLocalizedText("register-form-errorFormatNull");
                messageColor = Color.red;
                break;
            case "ErrorDuplicateOrder":
                message = LocalizationManager.Instance.GetLocalizedText("customize-levels-error-duplicate-order");
                messageColor = Color.red;
                break;
            case "ErrorLevelNameExists":
                message = LocalizationManager.Instance.GetLocalizedText("customized-levels-error-name-exists");
                messageColor = Color.red;
                break;
            case "ErrorMaxLengthExceeded":
                message = LocalizationManager.Instance.GetLocalizedText("customized-levels-error-length");
                messageColor = Color.red;
                break;
        }

        popupMessage.text = message;
        popupMessage.color = messageColor;
        modalNotificationCanvas.SetActive(true);
        closeButton.SetActive(true);
    }

    public void ClosePopup()
    {
        modalNotificationCanvas.SetActive(false);
        closeButton.SetActive(false);
    }

    /// <summary>
    /// Shows one language panel of the texts tab and tints its button. Both panels are hidden and
    /// both tints reset first. The field labels are set only after their panel is activated,
    /// because GameObject.Find does not return inactive objects. A name other than "english" or
    /// "spanish" leaves both panels hidden.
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
            case "english":
                englishPanel.SetActive(true);
                englishButton.GetComponent<Image>().color = activeTabColor; 
              
                GameObject.Find("DialogeTextEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("text") + "* ";
                GameObject.Find("DialogeInputPlaceholderEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("text");
                break;

            case "spanish":
                spanishPanel.SetActive(true);
                spanishButton.GetComponent<Image>().color = activeTabColor; 
              
                GameObject.Find("DialogeTextSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("text") + "* ";
                GameObject.Find("DialogeInputPlaceholderSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("text");
                break;
        }
    }

    /// <summary>
    /// Switches between the cards and texts tabs the same way ShowTabLanguages switches languages.
    /// Opening texts always starts on the Spanish panel, and an unknown name hides both tabs.
    /// </summary>
    public void ShowTab(string tabName)
    {
        tabCardsPanel.SetActive(false);
        tabTextsPanel.SetActive(false);
        
        buttonTabCards.GetComponent<Image>().color = inactiveTabColor; 
        buttonTabTexts.GetComponent<Image>().color = inactiveTabColor; 

        switch (tabName)
        {
            case "cards":
                tabCardsPanel.SetActive(true);
                buttonTabCards.GetComponent<Image>().color = activeTabColor; 
                break;
            
            case "texts":
                tabTextsPanel.SetActive(true);
                buttonTabTexts.GetComponent<Image>().color = activeTabColor;
                ShowTabLanguages("spanish");
                break;
        }
    }
}

/// <summary>
/// Holds a card's id, display name and position in a level. Order is 0 for cards listed in the
/// dropdown, and the stored CardOrder for cards loaded from a level.
/// </summary>
public class EventCardForLevelsOrdered
{
    public int Id;
    public string Name;
    public int Order;

    public EventCardForLevelsOrdered(int id, string name, int order)
    {
        Id = id;
        Name = name;
        Order = order;
    }
}
