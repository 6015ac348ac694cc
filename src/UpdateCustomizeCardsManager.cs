/*
 * Loads one existing event card from the SQLite database into a tabbed edit form, lets the user
 * change its texts, sprite and scores, and writes the changes back with an UPDATE. Start builds
 * the connection string, fills spriteDictionary from the Sprites table, and then loads the card,
 * so that the card's SpriteID can be matched to a loaded sprite. ShowTab and ShowTabLanguages
 * switch the visible panels and write the localized labels inside them, and LanguageConfig re-runs
 * them whenever the language changes. SaveUpdatedCard saves only after ValidateForm has checked
 * empty fields, lengths, score format and name uniqueness, and every outcome is reported through
 * ShowPopup's modal canvas.
 */
using UnityEngine;
using System.Data;
using Mono.Data.Sqlite;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;

/// <summary>
/// The public fields are assigned in the Inspector. ShowPopup and ClosePopup check popupMessage,
/// closeButton and modalNotificationCanvas for null, but Start and the other methods use the fields
/// directly.
/// </summary>
public class UpdateCustomizeCardsManager : MonoBehaviour
{
    // InputField references for card details
    public TMP_InputField cardNameInput;
    public TMP_InputField characterNameInput;

    // Panels for different sections
    public GameObject charactersPanel;
    public GameObject textsPanel;
    public GameObject scoringPanel;

    // Panels for language-specific content
    public GameObject spanishPanel;
    public GameObject englishPanel;

    // Input fields for dialogue in Spanish and English
    public TMP_InputField dialogueInputES;
    public TMP_InputField rightResponseInputES;
    public TMP_InputField leftResponseInputES;

    public TMP_InputField dialogueInputEN;
    public TMP_InputField rightResponseInputEN;
    public TMP_InputField leftResponseInputEN;

    // Input fields for scoring
    public TMP_InputField GrowthRightInput;
    public TMP_InputField GrowthLeftInput;
    public TMP_InputField DevelopRightInput;
    public TMP_InputField DevelopLeftInput;
    public TMP_InputField EnergizeRightInput;
    public TMP_InputField EnergizeLeftInput;
    public TMP_InputField EmpowerRightInput;
    public TMP_InputField EmpowerLeftInput;
    public TMP_InputField AlignRightInput;
    public TMP_InputField AlignLeftInput;

    // Image component for displaying character sprite
    public Image spritePreview;
    /// <summary>
    /// Holds a Sprites table Id, which is a key of spriteDictionary, not a position in a list.
    /// SaveUpdatedCard writes this value to SpriteID, and NextSprite and PrevSprite move it.
    /// </summary>
    private int currentSpriteIndex;

    // Modal notification canvas and related components
    public GameObject modalNotificationCanvas;
    public TMP_Text popupMessage;
    public GameObject closeButton;

    // Colors for active and inactive tabs
    private Color32 activeTabColor = new Color32(0, 163, 236, 255);
    private Color32 inactiveTabColor = new Color32(0, 44, 236, 255);

    // Character limits for input fields
    private int maxNameLength = 50;
    private int maxDialogueLength = 250;
    private int maxResponseLength = 49;

    // Database connection string
    private string connection;
    public Button spanishButton;
    public Button englishButton;

    // Tab buttons
    public Button charactersButton;
    public Button textsButton;
    public Button scoringButton;

    // Dictionary to store sprites with their IDs
    private Dictionary<int, Sprite> spriteDictionary = new Dictionary<int, Sprite>();

    // Initialization of database path and UI components
    void Start()
    {
        // Cambiar idioma dinámicamente
        string currentLang = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(currentLang);

        // Suscribirse al evento de cambio de idioma
        LocalizationManager.Instance.OnLanguageChanged += LanguageConfig;

        // Llamar al método inicial para configurar el idioma actual
        LanguageConfig();

        // The database file is read from the StreamingAssets folder, and the "URI=file:" prefix
        // turns its path into the SQLite connection string.
        string dbPath = System.IO.Path.Combine(Application.streamingAssetsPath, "GalviTraDB.db");
        connection = "URI=file:" + dbPath;
        // Hidden before any data is loaded, because LoadCardData may open it again right away with
        // an error popup.
        modalNotificationCanvas.SetActive(false);

        // Load sprites from database before loading card data
        LoadSpritesFromDatabase();
        // Must come after LoadSpritesFromDatabase, since it looks the card's SpriteID up in
        // spriteDictionary. If that lookup fails, the preview and currentSpriteIndex keep the
        // first sprite chosen there.
        LoadCardData(); // Load card data to edit
        // LanguageConfig above may already have shown whichever panel was active in the scene;
        // this call settles on the characters tab regardless.
        ShowTab("characters"); // Show characters tab by default
    }

    /// <summary>
    /// Writes the fixed header, button and tab labels by finding objects by name. It then re-runs
    /// ShowTab for the panel that is showing, because labels inside a panel are written only by
    /// ShowTab. GameObject.Find returns only active objects, so labels in hidden panels can be set
    /// only once they are shown.
    /// </summary>
    public void LanguageConfig()
    {
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("title-game");
        GameObject.Find("CustomizeCardsSubTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-edit-title");
        GameObject.Find("ButtonBackText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-back");
        GameObject.Find("ButtonSaveText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-save");
        // Labels get "* " appended, while placeholders take the bare localized text.
        GameObject.Find("CardNameText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-name") + "* ";
        GameObject.Find("CardNameInputPlaceholder").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-name");
        GameObject.Find("InfoCardNameText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-name-info");
        GameObject.Find("ButtonCharactersText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-characters");
        GameObject.Find("ButtonTextsText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-texts");
        GameObject.Find("ButtonScoresText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-scores");

        // ShowTab hides every other panel, so the first active panel in the order characters,
        // texts, scoring wins. For example, if characters and texts are both active,
        // ShowTab("characters") hides texts, and the later two checks find nothing active.
        if (charactersPanel.activeSelf)
        {
            ShowTab("characters");
        }
        if (textsPanel.activeSelf)
        {
            ShowTab("texts");
        }
        if (scoringPanel.activeSelf)
        {
            ShowTab("scoring");
        }
    }

    /// <summary>
    /// Uses the same method group as the += in Start, so the matching delegate is removed. Without
    /// this, the event would keep calling LanguageConfig on this component after the scene is
    /// unloaded.
    /// </summary>
    void OnDestroy()
    {
        // Desuscribirse para evitar errores si la escena se destruye
        LocalizationManager.Instance.OnLanguageChanged -= LanguageConfig;
    }



    // Loads card data based on selected card ID
    void LoadCardData()
    {
        // -1 is the default returned when the key is missing, and it means there is no card to
        // edit. The form then keeps its empty fields and shows the loading error.
        int cardId = PlayerPrefs.GetInt("EditingCardId", -1);
        if (cardId == -1)
        {
            ShowPopup("ErrorLoadingData");
            return;
        }

        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();
            using (IDbCommand dbCommand = dbConnection.CreateCommand())
            {
                // The query is parameterized on the Id. Only the first row read is used, and when
                // no row matches, the else branch shows the same loading error as a missing key.
                dbCommand.CommandText = "SELECT * FROM EventCards WHERE Id = @Id";
                dbCommand.Parameters.Add(new SqliteParameter("@Id", cardId));

                using (IDataReader reader = dbCommand.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        cardNameInput.text = reader["Name"].ToString();
                        characterNameInput.text = reader["CharacterName"].ToString();
                        // SpriteID is read as an Int32 by ordinal. When no loaded sprite has that
                        // Id, currentSpriteIndex keeps the first loaded sprite's Id, and that is
                        // the value a later save writes.
                        int spriteId = reader.GetInt32(reader.GetOrdinal("SpriteID"));
                        if (spriteDictionary.ContainsKey(spriteId))
                        {
                            spritePreview.sprite = spriteDictionary[spriteId];
                            currentSpriteIndex = spriteId;
                        }
                        dialogueInputES.text = reader["DialogueES"].ToString();
                        dialogueInputEN.text = reader["DialogueEN"].ToString();
                        rightResponseInputES.text = reader["AnswerRES"].ToString();
                        rightResponseInputEN.text = reader["AnswerREN"].ToString();
                        leftResponseInputES.text = reader["AnswerLES"].ToString();
                        leftResponseInputEN.text = reader["AnswerLEN"].ToString();
                        // Scores are shown as the text of their stored values. ValidateForm later
                        // requires a sign on nonzero values below 100, so a value shown as "5"
                        // must read "+5" before a save passes.
                        DevelopRightInput.text = reader["DevelopScoreR"].ToString();
                        DevelopLeftInput.text = reader["DevelopScoreL"].ToString();
                        GrowthRightInput.text = reader["GrowthScoreR"].ToString();
                        GrowthLeftInput.text = reader["GrowthScoreL"].ToString();
                        EnergizeRightInput.text = reader["EnergizeScoreR"].ToString();
                        EnergizeLeftInput.text = reader["EnergizeScoreL"].ToString();
                        EmpowerRightInput.text = reader["EmpowerScoreR"].ToString();
                        EmpowerLeftInput.text = reader["EmpowerScoreL"].ToString();
                        AlignRightInput.text = reader["AlignScoreR"].ToString();
                        AlignLeftInput.text = reader["AlignScoreL"].ToString();
                    }
                    else
                    {
                        ShowPopup("ErrorLoadingData");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hides both language panels and dims both buttons, then activates one panel and writes its
    /// labels after SetActive(true), because Find sees only active objects. An unrecognised tabName
    /// leaves both panels hidden and both buttons inactive.
    /// </summary>
    public void ShowTabLanguages(string tabName)
    {
        spanishPanel.SetActive(false);
        englishPanel.SetActive(false);

        // Cambiamos texto de botones
        GameObject.Find("ButtonTextSpanishText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-text-spanish");
        GameObject.Find("ButtonTextEnglishText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-text-english");

        // Resetea colores de los botones
        spanishButton.GetComponent<Image>().color = inactiveTabColor;
        englishButton.GetComponent<Image>().color = inactiveTabColor;

        switch (tabName)
        {
            case "spanish":
                spanishPanel.SetActive(true);
                spanishButton.GetComponent<Image>().color = activeTabColor;
                // The names passed to GameObject.Find, including the "Dialoge" spelling, must
                // match the scene objects exactly; otherwise Find returns null and GetComponent
                // throws.
                GameObject.Find("DialogeTextSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-dialogue") + "* ";
                GameObject.Find("DialogeInputPlaceholderSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-dialogue");
                GameObject.Find("AnswerRightTextSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-right-answer") + "* ";
                GameObject.Find("AnswerRightInputPlaceholderSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-right-answer");
                GameObject.Find("AnswerLeftTextSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-left-answer") + "* ";
                GameObject.Find("AnswerLeftInputPlaceholderSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-left-answer");
                break;
            case "english":
                englishPanel.SetActive(true);
                englishButton.GetComponent<Image>().color = activeTabColor;
                GameObject.Find("DialogeTextEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-dialogue") + "* ";
                GameObject.Find("DialogeInputPlaceholderEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-dialogue");
                GameObject.Find("AnswerRightTextEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-right-answer") + "* ";
                GameObject.Find("AnswerRightInputPlaceholderEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-right-answer");
                GameObject.Find("AnswerLeftTextEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-left-answer") + "* ";
                GameObject.Find("AnswerLeftInputPlaceholderEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-left-answer");
                break;
        }
    }
    // Method to show a specific tab
    public void ShowTab(string tabName)
    {
        charactersPanel.SetActive(false);
        textsPanel.SetActive(false);
        scoringPanel.SetActive(false);

        charactersButton.GetComponent<Image>().color = inactiveTabColor;
        textsButton.GetComponent<Image>().color = inactiveTabColor;
        scoringButton.GetComponent<Image>().color = inactiveTabColor;

        switch (tabName)
        {
            case "characters":
                charactersPanel.SetActive(true);
                charactersButton.GetComponent<Image>().color = activeTabColor;
                GameObject.Find("CharacterNameText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-character-name") + "* ";
                GameObject.Find("CharacterNameInputPlaceholder").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-character-name");
                break;
            case "texts":
                textsPanel.SetActive(true);
                textsButton.GetComponent<Image>().color = activeTabColor;
                // The texts tab always opens on the Spanish sub-tab, whichever language was
                // showing before.
                ShowTabLanguages("spanish");
                break;
            case "scoring":
                scoringPanel.SetActive(true);
                scoringButton.GetComponent<Image>().color = activeTabColor;

                // These labels exist only in the scoring panel, so they are written here after the
                // panel is activated rather than in LanguageConfig.
                GameObject.Find("GrowthText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("management-growth") + "* ";
                GameObject.Find("DevelopText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("management-develop") + "* ";
                GameObject.Find("EnergizeText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("management-energize") + "* ";
                GameObject.Find("EmpowerText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("management-empower") + "* ";
                GameObject.Find("AlignText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("management-align") + "* ";
                GameObject.Find("SwapText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-scores-swap");
                GameObject.Find("SwapRightText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("right");
                GameObject.Find("SwapLeftText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("left");
                GameObject.Find("PillarsTitleText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("pillars-management");

                break;
        }
    }

    // Cycles to the next sprite in the dictionary
    public void NextSprite()
    {
        // Ids are taken in the order the dictionary's Keys enumerate them. The method requires at
        // least one loaded sprite, because Count is the divisor below.
        List<int> spriteIds = spriteDictionary.Keys.ToList();
        // IndexOf returns -1 when currentSpriteIndex is not a key, so the next step lands on
        // element 0.
        int currentIndex = spriteIds.IndexOf(currentSpriteIndex);
        // With Ids [3, 7, 9] and current Id 9: index 2, (2 + 1) % 3 = 0, so the new Id is 3.
        currentSpriteIndex = spriteIds[(currentIndex + 1) % spriteIds.Count];
        spritePreview.sprite = spriteDictionary[currentSpriteIndex];
    }

    // Cycles to the previous sprite in the dictionary
    public void PrevSprite()
    {
        List<int> spriteIds = spriteDictionary.Keys.ToList();
        int currentIndex = spriteIds.IndexOf(currentSpriteIndex);
        // Adding Count keeps the left operand non-negative, because C#'s % keeps the sign of the
        // dividend. With Ids [3, 7, 9] and current Id 3: (0 - 1 + 3) % 3 = 2, so the new Id is 9.
        currentSpriteIndex = spriteIds[(currentIndex - 1 + spriteIds.Count) % spriteIds.Count];
        spritePreview.sprite = spriteDictionary[currentSpriteIndex];
    }



    // Load sprites from the database into spriteDictionary
    void LoadSpritesFromDatabase()
    {
        // Clearing first means a second call rebuilds the dictionary instead of mixing old and new
        // entries.
        spriteDictionary.Clear(); // Clear any existing data

        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();
            using (IDbCommand dbCommand = dbConnection.CreateCommand())
            {
                // Columns are read by position below (0 = Id, 1 = Path), so this column order must
                // stay the same.
                dbCommand.CommandText = "SELECT Id, Path FROM Sprites";
                using (IDataReader reader = dbCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int id = reader.GetInt32(0);
                        string path = reader.GetString(1);
                        // Resources.Load takes a path relative to a Resources folder, without a
                        // file extension, and returns null when nothing of type Sprite is found
                        // there.
                        Sprite sprite = Resources.Load<Sprite>(path);
                        if (sprite != null)
                        {
                            // Assignment through the indexer means a repeated Id overwrites the
                            // earlier sprite instead of throwing.
                            spriteDictionary[id] = sprite;
                        }
                        else
                        {
                            Debug.LogError("Sprite no encontrado en: " + path);
                        }
                    }
                }
            }
        }

        if (spriteDictionary.Count > 0)
        {
            // Runs only when at least one sprite loaded. Otherwise currentSpriteIndex keeps its
            // previous value (0 for an untouched int) and the preview is unchanged.
            currentSpriteIndex = spriteDictionary.Keys.First(); // Select the first sprite dynamically
            spritePreview.sprite = spriteDictionary[currentSpriteIndex]; // Update the preview
        }
    }

    /// <summary>
    /// Validation runs first and shows its own popup on failure, then the Id check, then the
    /// UPDATE. "CardSaved" is shown only after ExecuteNonQuery returns without throwing.
    /// </summary>
    public void SaveUpdatedCard()
    {
        if (!ValidateForm())
        {
            return;
        }

        int cardId = PlayerPrefs.GetInt("EditingCardId", -1);
        if (cardId == -1)
        {
            ShowPopup("ErrorLoadingData");
            return;
        }

        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();
            using (IDbCommand dbCommand = dbConnection.CreateCommand())
            {
                // Parameters are bound by name, so the order of the Add calls below does not
                // matter, but every @name here needs a matching parameter.
                dbCommand.CommandText = @"
                    UPDATE EventCards SET 
                    Name = @Name, 
                    CharacterName = @CharacterName, 
                    SpriteID = @SpriteID, 
                    DialogueES = @DialogueES, 
                    DialogueEN = @DialogueEN, 
                    AnswerRES = @AnswerRES, 
                    AnswerREN = @AnswerREN, 
                    AnswerLES = @AnswerLES, 
                    AnswerLEN = @AnswerLEN, 
                    DevelopScoreR = @DevelopScoreR, 
                    DevelopScoreL = @DevelopScoreL,
                    GrowthScoreR = @GrowthScoreR,
                    GrowthScoreL = @GrowthScoreL,
                    EnergizeScoreR = @EnergizeScoreR,
                    EnergizeScoreL = @EnergizeScoreL,
                    EmpowerScoreR = @EmpowerScoreR,
                    EmpowerScoreL = @EmpowerScoreL,
                    AlignScoreR = @AlignScoreR,
                    AlignScoreL = @AlignScoreL
                    WHERE Id = @Id";
                dbCommand.Parameters.Add(new SqliteParameter("@Id", cardId));
                dbCommand.Parameters.Add(new SqliteParameter("@Name", cardNameInput.text));
                dbCommand.Parameters.Add(new SqliteParameter("@CharacterName", characterNameInput.text));
                // Saves the sprite Id currently selected through LoadCardData, NextSprite or
                // PrevSprite.
                dbCommand.Parameters.Add(new SqliteParameter("@SpriteID", currentSpriteIndex));
                dbCommand.Parameters.Add(new SqliteParameter("@DialogueES", dialogueInputES.text));
                dbCommand.Parameters.Add(new SqliteParameter("@DialogueEN", dialogueInputEN.text));
                dbCommand.Parameters.Add(new SqliteParameter("@AnswerRES", rightResponseInputES.text));
                dbCommand.Parameters.Add(new SqliteParameter("@AnswerREN", rightResponseInputEN.text));
                dbCommand.Parameters.Add(new SqliteParameter("@AnswerLES", leftResponseInputES.text));
                dbCommand.Parameters.Add(new SqliteParameter("@AnswerLEN", leftResponseInputEN.text));
                // Score values are passed as strings exactly as typed, after ValidateForm has
                // checked their format.
                dbCommand.Parameters.Add(new SqliteParameter("@DevelopScoreR", DevelopRightInput.text));
                dbCommand.Parameters.Add(new SqliteParameter("@DevelopScoreL", DevelopLeftInput.text));
                dbCommand.Parameters.Add(new SqliteParameter("@GrowthScoreR", GrowthRightInput.text));
                dbCommand.Parameters.Add(new SqliteParameter("@GrowthScoreL", GrowthLeftInput.text));
                dbCommand.Parameters.Add(new SqliteParameter("@EnergizeScoreR", EnergizeRightInput.text));
                dbCommand.Parameters.Add(new SqliteParameter("@EnergizeScoreL", EnergizeLeftInput.text));
                dbCommand.Parameters.Add(new SqliteParameter("@EmpowerScoreR", EmpowerRightInput.text));
                dbCommand.Parameters.Add(new SqliteParameter("@EmpowerScoreL", EmpowerLeftInput.text));
                dbCommand.Parameters.Add(new SqliteParameter("@AlignScoreR", AlignRightInput.text));
                dbCommand.Parameters.Add(new SqliteParameter("@AlignScoreL", AlignLeftInput.text));
                dbCommand.ExecuteNonQuery();
            }
        }
        ShowPopup("CardSaved");
    }

    // Valida que los campos de entrada de datos contengan texto y no excedan los límites de caracteres definidos
    private bool ValidateForm()
    {
        // Every check runs with no early return, and each failure calls ShowPopup, which
        // overwrites the previous message. The popup therefore shows the last failing check: with
        // an empty dialogue and a bad score, the score-format message remains. The uniqueness
        // query runs even when earlier checks fail.
        bool isValid = true;

        // IsNullOrWhiteSpace treats text made only of spaces as empty. Score fields are not
        // checked here, since the pattern below already rejects an empty string.
        if (string.IsNullOrWhiteSpace(cardNameInput.text) || string.IsNullOrWhiteSpace(characterNameInput.text) ||
            string.IsNullOrWhiteSpace(dialogueInputES.text) || string.IsNullOrWhiteSpace(dialogueInputEN.text) ||
            string.IsNullOrWhiteSpace(rightResponseInputES.text) || string.IsNullOrWhiteSpace(rightResponseInputEN.text) ||
            string.IsNullOrWhiteSpace(leftResponseInputES.text) || string.IsNullOrWhiteSpace(leftResponseInputEN.text))
        {
            ShowPopup("ErrorEmptyFields");
            isValid = false;
        }

        // Length counts UTF-16 code units, not what is shown on screen.
        if (cardNameInput.text.Length > maxNameLength || characterNameInput.text.Length > maxNameLength)
        {
            ShowPopup("ErrorNameLength");
            isValid = false;
        }

        if (dialogueInputES.text.Length > maxDialogueLength || dialogueInputEN.text.Length > maxDialogueLength)
        {
            ShowPopup("ErrorDialogueLength");
            isValid = false;
        }

        if (rightResponseInputES.text.Length > maxResponseLength || rightResponseInputEN.text.Length > maxResponseLength ||
            leftResponseInputES.text.Length > maxResponseLength || leftResponseInputEN.text.Length > maxResponseLength)
        {
            ShowPopup("ErrorResponseLength");
            isValid = false;
        }

        TMP_InputField[] scoreInputs = { GrowthRightInput, GrowthLeftInput, DevelopRightInput, DevelopLeftInput, EnergizeRightInput, EnergizeLeftInput,
                                         EmpowerRightInput, EmpowerLeftInput, AlignRightInput, AlignLeftInput };
        foreach (var input in scoreInputs)
        {
            // Accepts "0", "+1" to "+99", "-1" to "-99", "100" and "-100". Rejects, for example,
            // "5", "+0", "+100" and "007". Each failing field calls ShowPopup again, but only one
            // message is visible.
            if (!Regex.IsMatch(input.text, @"^(0|(\+|-)[1-9][0-9]?|100|-100)$"))
            {
                ShowPopup("ErrorInvalidScoreFormat");
                isValid = false;
            }
        }

        // The name is compared with the other cards only, so keeping the edited card's current
        // name passes.
        if (!IsCardNameUnique(cardNameInput.text))
        {
            ShowPopup("ErrorCardNameExists");
            isValid = false;
        }

        return isValid;
    }

    // Comprueba que el nombre de la carta sea único B.D.
    private bool IsCardNameUnique(string cardName)
    {
        // The same PlayerPrefs Id as in LoadCardData. Excluding it with Id != @CardId stops the
        // card from counting as a duplicate of itself.
        int cardId = PlayerPrefs.GetInt("EditingCardId", -1);
        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();
            using (IDbCommand dbCommand = dbConnection.CreateCommand())
            {
                dbCommand.CommandText = "SELECT COUNT(*) FROM EventCards WHERE Name = @CardName AND Id != @CardId";
                dbCommand.Parameters.Add(new SqliteParameter("@CardName", cardName));
                dbCommand.Parameters.Add(new SqliteParameter("@CardId", cardId));
                // ExecuteScalar returns the COUNT(*) value, which is converted to int. The name is
                // unique only when no other row has it.
                return System.Convert.ToInt32(dbCommand.ExecuteScalar()) == 0;
            }
        }
    }

    // Método para mostrar mensajes emergentes con colores específicos
    public void ShowPopup(string type)
    {
        // Maps a type key to a localized message, a color and close-button visibility. An unknown
        // key falls through with an empty message, white text and the close button hidden.
        // "Loading" is the only listed case that hides the close button.
        string message = "";
        Color color = Color.white;
        bool closeButtonActive = false;

        switch (type)
        {
            case "ErrorEmptyFields":
                message = LocalizationManager.Instance.GetLocalizedText("register-form-errorFormatNull");
                color = Color.red;
                closeButtonActive = true;
                break;
            case "ErrorInvalidScoreFormat":
                message = LocalizationManager.Instance.GetLocalizedText("customized-cards-error-invalid-score-format");
                color = Color.red;
                closeButtonActive = true;
                break;
            case "ErrorCardNameExists":
                message = LocalizationManager.Instance.GetLocalizedText("customized-cards-error-name-exists");
                color = Color.red;
                closeButtonActive = true;
                break;
            case "CardSaved":
                message = LocalizationManager.Instance.GetLocalizedText("customized-cards-form-OK");
                color = Color.green;
                closeButtonActive = true;
                break;
            case "Loading":
                message = LocalizationManager.Instance.GetLocalizedText("register-form-Loading");
                color = Color.blue;
                closeButtonActive = false;
                break;
            case "ErrorNameLength":
                message = LocalizationManager.Instance.GetLocalizedText("customized-cards-error-name-length");
                color = Color.red;
                closeButtonActive = true;
                break;
            case "ErrorDialogueLength":
                message = LocalizationManager.Instance.GetLocalizedText("customized-cards-error-dialogue-length");
                color = Color.red;
                closeButtonActive = true;
                break;
            case "ErrorResponseLength":
                message = LocalizationManager.Instance.GetLocalizedText("customized-cards-error-response-length");
                color = Color.red;
                closeButtonActive = true;
                break;
            case "ErrorLoadingData":
                message = LocalizationManager.Instance.GetLocalizedText("error-loading-data");
                color = Color.red;
                closeButtonActive = true;
                break;
        }

        // Each UI reference is null-checked, so a missing one skips only its own part and the rest
        // of the popup still shows.
        if (popupMessage != null)
        {
            popupMessage.text = message;
            popupMessage.color = color;
        }

        if (closeButton != null)
        {
            closeButton.SetActive(closeButtonActive);
        }

        if (modalNotificationCanvas != null)
        {
            modalNotificationCanvas.SetActive(true);
        }
    }

    // Metodo para cerrar el mensaje emergente
    public void ClosePopup()
    {
        // Only hides the canvas. The message text and color stay until the next ShowPopup
        // overwrites them.
        if (modalNotificationCanvas != null)
        {
            modalNotificationCanvas.SetActive(false);
        }
    }

    // Loads the previous scene
    public void LoadPreviousScene()
    {
        // Loads the scene by name, so it must be included in the build. Leaving this scene
        // destroys this component, which runs OnDestroy and removes the language handler.
        SceneManager.LoadScene("ListCustomizeCards");
    }
}
