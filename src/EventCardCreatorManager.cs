/*
 * Drives a Unity screen where a user builds a custom event card: a name, a character, a sprite, a
 * dialogue and two answers in Spanish and English, and left/right scores for five pillars, then
 * stores it as one row in the EventCards table of a local SQLite file. Start wires localization,
 * builds the connection string, loads the selectable sprites from the Sprites table and opens the
 * characters tab. UI buttons call ShowTab, ShowTabLanguages, NextSprite/PrevSprite, SaveEventCard,
 * ClosePopup and LoadPreviousScene. SaveEventCard runs ValidateForm first, which may query the
 * database for name duplicates, and every outcome is reported through the shared modal popup.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using UnityEngine.EventSystems;
using TMPro;
using System.Text.RegularExpressions;

/// <summary>
/// MonoBehaviour whose public fields are assigned in the Inspector; most labels are instead located
/// by GameObject name at runtime, so renaming a scene object breaks the matching Find call with a
/// null reference.
/// </summary>
public class EventCardCreatorManager : MonoBehaviour
{
    public TMP_InputField cardNameInput;
    public TMP_InputField characterNameInput;
    public GameObject charactersPanel;
    public GameObject textsPanel;
    public GameObject scoringPanel;
    public GameObject spanishPanel;
    public GameObject englishPanel;

    /// <summary>
    /// Fill color for the button of the tab currently shown; ShowTab and ShowTabLanguages first
    /// paint every button with inactiveTabColor and then apply this one to the selected button.
    /// </summary>
    private Color32 activeTabColor = new Color32(0, 163, 236, 255);
    private Color32 inactiveTabColor = new Color32(0, 44, 236, 255);

    public TMP_InputField dialogueInputES;
    public TMP_InputField rightResponseInputES;
    public TMP_InputField leftResponseInputES;
    public TMP_InputField dialogueInputEN;
    public TMP_InputField rightResponseInputEN;
    public TMP_InputField leftResponseInputEN;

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

    public Image spritePreview;
    /// <summary>
    /// Holds a sprite Id from the Sprites table, not a position in a list, and that Id is what
    /// SaveEventCard writes as SpriteID.
    /// </summary>
    private int currentSpriteIndex = 0;
    /// <summary>
    /// Sprite Id to loaded Sprite; filled only by LoadSpritesFromDatabase, and
    /// NextSprite/PrevSprite cycle through its keys.
    /// </summary>
    private Dictionary<int, Sprite> spriteDictionary = new Dictionary<int, Sprite>();

    public GameObject modalNotificationCanvas;
    public TMP_Text popupMessage;
    public GameObject closeButton;

    // Límites de caracteres
    private int maxNameLength = 50;
    private int maxDialogueLength = 250;
    /// <summary>
    /// Upper bound, inclusive, on the length of each of the four answer texts; ValidateForm
    /// compares raw Length, so leading and trailing spaces count.
    /// </summary>
    private int maxResponseLength = 49;

    /// <summary>
    /// Mono.Data.Sqlite connection string built in Start; every database method opens and disposes
    /// its own connection with it, so it must be set before LoadSpritesFromDatabase runs.
    /// </summary>
    private string connection;

    void Start()
    {
        // Obtener el idioma actual y recargar los textos
        string selectedLanguage = LocalizationManager.Instance.CurrentLanguage;
        // Reloads the current language so GetLocalizedText returns up to date strings before
        // LanguageConfig fills the labels below.
        LocalizationManager.Instance.LoadLanguage(selectedLanguage);

        // Subscribed here and removed in OnDestroy, so a language switch relabels this screen
        // while it exists and the singleton keeps no handler on a destroyed object.
        LocalizationManager.Instance.OnLanguageChanged += LanguageConfig;
        // Runs before the connection string is built; that order works because LanguageConfig and
        // ShowTab touch only UI, never the database.
        LanguageConfig();


        string filePath = Path.Combine(Application.streamingAssetsPath, "GalviTraDB.db");
        connection = "URI=file:" + filePath;

        // Hides the modal at start so it only appears when ShowPopup activates it.
        modalNotificationCanvas.SetActive(false);

        // Cargar sprites
        LoadSpritesFromDatabase();

        // Mostrar la pestaña inicial
        ShowTab("characters");

    }

    public Button spanishButton;
    public Button englishButton;
    public Button charactersButton;
    public Button textsButton;
    public Button scoringButton;


    public void LanguageConfig()
    {
        // GameObject.Find returns only active objects, so each label named here must be active
        // whenever LanguageConfig runs, at Start and on every language change.
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("title-game");
        
        GameObject.Find("CustomizeCardsSubTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-create-title");
        
        GameObject.Find("ButtonBackText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-back");
        GameObject.Find("ButtonSaveText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-save");
        GameObject.Find("CardNameText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-name") + "* ";
        GameObject.Find("CardNameInputPlaceholder").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-name");
        GameObject.Find("InfoCardNameText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-name-info");
        

        GameObject.Find("ButtonCharactersText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-characters");
        GameObject.Find("ButtonTextsText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-texts");
        GameObject.Find("ButtonScoresText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-scores");

        // The tab-specific labels are written only by ShowTab, so the visible tab is shown again
        // to relocalize it. ShowTab deactivates the other panels, so after the first matching
        // branch the later activeSelf checks are false and at most one ShowTab call runs.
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

    void OnDestroy()
    {
        LocalizationManager.Instance.OnLanguageChanged -= LanguageConfig;
    }

    /// <summary>
    /// Switches the text tab between the Spanish and English input panels and writes the localized
    /// labels of the panel it shows; ShowTab calls it with "spanish" each time the texts tab opens.
    /// </summary>
    public void ShowTabLanguages(string tabName)
    {
        // Ocultar todos los paneles
        spanishPanel.SetActive(false);
        englishPanel.SetActive(false);


        // Cambiar el texto en el panel básico
        GameObject.Find("ButtonTextSpanishText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-text-spanish");
        GameObject.Find("ButtonTextEnglishText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-text-english");

        // Resetear colores de todos los botones
        spanishButton.GetComponent<Image>().color = inactiveTabColor;
        englishButton.GetComponent<Image>().color = inactiveTabColor;

        // Labels are written after SetActive(true) because Find cannot see objects in an inactive
        // panel. A tabName other than "english" or "spanish" leaves both panels hidden and both
        // buttons inactive.
        switch (tabName)
        {
            case "english":
                englishPanel.SetActive(true);
                englishButton.GetComponent<Image>().color = activeTabColor;

                // Cambiar el texto en el panel en inglés
                GameObject.Find("DialogeTextEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-dialogue") + "* ";
                GameObject.Find("DialogeInputPlaceholderEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-dialogue");

                GameObject.Find("AnswerRightTextEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-right-answer") + "* ";
                GameObject.Find("AnswerRightInputPlaceholderEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-right-answer");

                GameObject.Find("AnswerLeftTextEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-left-answer") + "* ";
                GameObject.Find("AnswerLeftInputPlaceholderEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-left-answer");
                break;
            case "spanish":
                spanishPanel.SetActive(true);
                spanishButton.GetComponent<Image>().color = activeTabColor;

                // Cambiar el texto en el panel en español
                GameObject.Find("DialogeTextSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-dialogue") + "* ";
                GameObject.Find("DialogeInputPlaceholderSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-dialogue");

                GameObject.Find("AnswerRightTextSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-right-answer") + "* ";
                GameObject.Find("AnswerRightInputPlaceholderSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-right-answer");

                GameObject.Find("AnswerLeftTextSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-left-answer") + "* ";
                GameObject.Find("AnswerLeftInputPlaceholderSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-left-answer");
                break;
        }
    }


    /// <summary>
    /// Shows one of three panels: characters, texts or scoring. Everything is reset first, so
    /// exactly one panel and button end up active for a known name, and none for an unknown one.
    /// </summary>
    public void ShowTab(string tabName)
    {
        // Ocultar todos los paneles
        charactersPanel.SetActive(false);
        textsPanel.SetActive(false);
        scoringPanel.SetActive(false);


        // Resetear colores de todos los botones
        charactersButton.GetComponent<Image>().color = inactiveTabColor;
        textsButton.GetComponent<Image>().color = inactiveTabColor;
        scoringButton.GetComponent<Image>().color = inactiveTabColor;

        switch (tabName)
        {
            case "characters":
                charactersPanel.SetActive(true);
                charactersButton.GetComponent<Image>().color = activeTabColor;

                // Cambiar el texto en el panel básico
                GameObject.Find("CharacterNameText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-character-name") + "* ";
                GameObject.Find("CharacterNameInputPlaceholder").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-character-name");
                break;

            case "texts":
                textsPanel.SetActive(true);
                textsButton.GetComponent<Image>().color = activeTabColor;

                // Opening the texts tab always lands on the Spanish panel, whichever language
                // panel was shown last.
                ShowTabLanguages("spanish");
                break;

            case "scoring":
                scoringPanel.SetActive(true);
                scoringButton.GetComponent<Image>().color = activeTabColor;

                // Cambiar el texto en el panel básico
                GameObject.Find("GrowthText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("management-growth") +"* ";
                GameObject.Find("DevelopText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("management-develop")+"* ";
                GameObject.Find("EnergizeText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("management-energize")+"* ";
                GameObject.Find("EmpowerText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("management-empower")+"* ";
                GameObject.Find("AlignText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("management-align")+"* ";

                GameObject.Find("SwapText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-scores-swap");
                GameObject.Find("SwapRightText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("right");
                GameObject.Find("SwapLeftText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("left");

                GameObject.Find("PillarsTitleText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("pillars-management");

                break;
        }
    }

    /// <summary>
    /// Advances to the next sprite Id in the dictionary's key order, wrapping at the end. With keys
    /// [3, 7, 9] and currentSpriteIndex 9: IndexOf gives 2, (2 + 1) % 3 = 0, so the preview shows
    /// Id 3.
    /// </summary>
    public void NextSprite()
    {
        List<int> idList = spriteDictionary.Keys.ToList();
        int currentListIndex = idList.IndexOf(currentSpriteIndex);

        // The result is a key, not a position, so currentSpriteIndex stays a valid sprite Id for
        // SaveEventCard.
        currentSpriteIndex = idList[(currentListIndex + 1) % idList.Count];
        spritePreview.sprite = spriteDictionary[currentSpriteIndex];
    }

    /// <summary>
    /// Steps back one sprite Id with wraparound; adding idList.Count before the modulo keeps the
    /// index from going negative. With keys [3, 7, 9] and currentSpriteIndex 3: IndexOf gives 0, (0
    /// - 1 + 3) % 3 = 2, so the preview shows Id 9.
    /// </summary>
    public void PrevSprite()
    {
        List<int> idList = spriteDictionary.Keys.ToList();
        int currentListIndex = idList.IndexOf(currentSpriteIndex);

        currentSpriteIndex = idList[(currentListIndex - 1 + idList.Count) % idList.Count];
        spritePreview.sprite = spriteDictionary[currentSpriteIndex];
    }

    /// <summary>
    /// Reads every row of Sprites, loads each Path through Resources.Load, and keeps only the
    /// sprites that load, keyed by their Id. The preview then starts on the first stored key.
    /// </summary>
    void LoadSpritesFromDatabase()
    {
        // Clearing first means a repeated call rebuilds the set instead of mixing stale entries
        // with new ones.
        spriteDictionary.Clear(); // Limpiar antes de llenar

        // The local variable shadows the field, hence this.connection to reach the connection
        // string.
        using (var connection = new SqliteConnection(this.connection))
        {
            connection.Open();
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT Id, Path FROM Sprites";
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int spriteId = reader.GetInt32(0);
                        string spritePath = reader.GetString(1);
                        // Resources.Load expects a path relative to a Resources folder without the
                        // file extension; a row whose Path does not resolve returns null.
                        Sprite sprite = Resources.Load<Sprite>(spritePath);

                        if (sprite != null)
                        {
                            // Indexer assignment, so a duplicate Id in the table overwrites the
                            // earlier sprite instead of throwing.
                            spriteDictionary[spriteId] = sprite;
                        }
                        else
                        {
                            // Missing sprites are logged and skipped, so their Ids can never be
                            // chosen or saved.
                            Debug.LogError("Sprite no encontrado en: " + spritePath);
                        }
                    }
                }
            }
        }

        // Asegurar que el sprite inicial se cargue correctamente
        if (spriteDictionary.Count > 0)
        {
            currentSpriteIndex = spriteDictionary.Keys.First(); // Primer ID válido
            spritePreview.sprite = spriteDictionary[currentSpriteIndex];
        }
    }

    /// <summary>
    /// Validates the form, then inserts one EventCards row with parameterized values and shows the
    /// success popup. When validation fails nothing is written, and the popup left on screen is
    /// whatever ValidateForm showed last.
    /// </summary>
    public void SaveEventCard()
    {
        if (!ValidateForm()) return;

        using (var connection = new SqliteConnection(this.connection))
        {
            connection.Open();
            using (var command = connection.CreateCommand())
            {
                // Insertar una nueva carta en EventCards
                command.CommandText = @"
                    INSERT INTO EventCards 
                    (IdUser, Name, CharacterName, SpriteID, DialogueES, DialogueEN, 
                    AnswerRES, AnswerREN, AnswerLES, AnswerLEN, 
                    DevelopScoreR, DevelopScoreL, GrowthScoreR, GrowthScoreL, 
                    EnergizeScoreR, EnergizeScoreL, EmpowerScoreR, EmpowerScoreL, 
                    AlignScoreR, AlignScoreL)
                    VALUES 
                    (@IdUser, @Name, @CharacterName, @SpriteID, @DialogueES, @DialogueEN, 
                    @AnswerRES, @AnswerREN, @AnswerLES, @AnswerLEN, 
                    @DevelopScoreR, @DevelopScoreL, @GrowthScoreR, @GrowthScoreL, 
                    @EnergizeScoreR, @EnergizeScoreL, @EmpowerScoreR, @EmpowerScoreL, 
                    @AlignScoreR, @AlignScoreL)";

                // Reads the logged-in user's Id from PlayerPrefs; if the key was never stored, the
                // card is attributed to user 1.
                int userId = PlayerPrefs.GetInt("LoggedInUserId", 1);

                command.Parameters.Add(new SqliteParameter("@IdUser", userId));
                command.Parameters.Add(new SqliteParameter("@Name", cardNameInput.text));
                command.Parameters.Add(new SqliteParameter("@CharacterName", characterNameInput.text));
                // Saves the sprite Id chosen with NextSprite/PrevSprite, which matches an Id from
                // the Sprites table.
                command.Parameters.Add(new SqliteParameter("@SpriteID", currentSpriteIndex));
                command.Parameters.Add(new SqliteParameter("@DialogueES", dialogueInputES.text));
                command.Parameters.Add(new SqliteParameter("@DialogueEN", dialogueInputEN.text));
                command.Parameters.Add(new SqliteParameter("@AnswerRES", rightResponseInputES.text));
                command.Parameters.Add(new SqliteParameter("@AnswerREN", rightResponseInputEN.text));
                command.Parameters.Add(new SqliteParameter("@AnswerLES", leftResponseInputES.text));
                command.Parameters.Add(new SqliteParameter("@AnswerLEN", leftResponseInputEN.text));
                // Score parameters are passed as the raw input text, already limited by
                // ValidateForm's pattern, and the database column decides how the value is stored.
                command.Parameters.Add(new SqliteParameter("@DevelopScoreR", DevelopRightInput.text));
                command.Parameters.Add(new SqliteParameter("@DevelopScoreL", DevelopLeftInput.text));
                command.Parameters.Add(new SqliteParameter("@GrowthScoreR", GrowthRightInput.text));
                command.Parameters.Add(new SqliteParameter("@GrowthScoreL", GrowthLeftInput.text));
                command.Parameters.Add(new SqliteParameter("@EnergizeScoreR", EnergizeRightInput.text));
                command.Parameters.Add(new SqliteParameter("@EnergizeScoreL", EnergizeLeftInput.text));
                command.Parameters.Add(new SqliteParameter("@EmpowerScoreR", EmpowerRightInput.text));
                command.Parameters.Add(new SqliteParameter("@EmpowerScoreL", EmpowerLeftInput.text));
                command.Parameters.Add(new SqliteParameter("@AlignScoreR", AlignRightInput.text));
                command.Parameters.Add(new SqliteParameter("@AlignScoreL", AlignLeftInput.text));

                // Inserts exactly one row; an exception here, such as a constraint failure,
                // propagates out and skips the success popup.
                command.ExecuteNonQuery();
            }
        }


        // Reached only after ExecuteNonQuery returns, so "CardSaved" confirms the insert
        // completed.
        ShowPopup("CardSaved");

    }

    /// <summary>
    /// Runs every check without stopping at the first failure, and each failing check calls
    /// ShowPopup. Each call overwrites the popup text, so the message the user sees belongs to the
    /// last failing check in this order: empty fields, name length, dialogue length, answer length,
    /// score format, duplicate name.
    /// </summary>
    bool ValidateForm()
    {
        bool isValid = true;

        // Validar campos vacíos
        if (string.IsNullOrWhiteSpace(cardNameInput.text) ||
            string.IsNullOrWhiteSpace(characterNameInput.text) ||
            string.IsNullOrWhiteSpace(dialogueInputES.text) ||
            string.IsNullOrWhiteSpace(dialogueInputEN.text) ||
            string.IsNullOrWhiteSpace(rightResponseInputES.text) ||
            string.IsNullOrWhiteSpace(rightResponseInputEN.text) ||
            string.IsNullOrWhiteSpace(leftResponseInputES.text) ||
            string.IsNullOrWhiteSpace(leftResponseInputEN.text))
        {
            ShowPopup("ErrorEmptyFields");
            isValid = false;
        }

        // Validar longitud de nombres y personajes
        if (cardNameInput.text.Length > maxNameLength || characterNameInput.text.Length > maxNameLength)
        {
            ShowPopup("ErrorNameLength");
            isValid = false;
        }

        // Validar longitud del diálogo
        if (dialogueInputES.text.Length > maxDialogueLength || dialogueInputEN.text.Length > maxDialogueLength)
        {
            ShowPopup("ErrorDialogueLength");
            isValid = false;
        }

        // Validar longitud de respuestas
        if (rightResponseInputES.text.Length > maxResponseLength || rightResponseInputEN.text.Length > maxResponseLength ||
            leftResponseInputES.text.Length > maxResponseLength || leftResponseInputEN.text.Length > maxResponseLength)
        {
            ShowPopup("ErrorResponseLength");
            isValid = false;
        }

        // Validar formato de puntuaciones
        TMP_InputField[] scoreFields = { GrowthRightInput, GrowthLeftInput, DevelopRightInput, DevelopLeftInput, EnergizeRightInput, EnergizeLeftInput, EmpowerRightInput, EmpowerLeftInput, AlignRightInput, AlignLeftInput };
        foreach (var field in scoreFields)
        {
            // Accepts "0", a sign followed by 1 to 99 with no leading zero (for example "+5" or
            // "-42"), "100" and "-100". "5", "+0", "05" and "+100" do not match. The popup is
            // shown once for each failing field, but with the same message.
            if (!Regex.IsMatch(field.text, @"^(0|(\+|-)[1-9][0-9]?|100|-100)$"))
            {
                ShowPopup("ErrorInvalidScoreFormat");
                isValid = false;
            }
        }

        // Validar duplicados en Name
        if (!IsCardNameUnique(cardNameInput.text))
        {
            ShowPopup("ErrorCardNameExists");
            isValid = false;
        }

        return isValid;
    }


    /// <summary>
    /// Counts EventCards rows whose Name equals cardName and reports true only for a count of 0.
    /// The query has no IdUser filter, so a name used by any user blocks the save.
    /// </summary>
    bool IsCardNameUnique(string cardName)
    {
        using (var connection = new SqliteConnection(this.connection))
        {
            connection.Open();
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT COUNT(*) FROM EventCards WHERE Name = @CardName";
                command.Parameters.Add(new SqliteParameter("@CardName", cardName));

                // ExecuteScalar returns COUNT(*) as a boxed integer, and Convert.ToInt32 turns it
                // into an int for the comparison.
                int count = Convert.ToInt32(command.ExecuteScalar());
                return count == 0; // Si es 0, no existe, es único
            }
        }
    }

    /// <summary>
    /// Fills the shared modal with a localized message and a color chosen by type, shows or hides
    /// the close button, then activates the modal. An unrecognized type falls through the switch
    /// and shows an empty white message with no close button.
    /// </summary>
    public void ShowPopup(string type)
    {
        string message = "";
        Color color = Color.white;
        bool showCloseButton = false;

        switch (type)
        {
            case "ErrorEmptyFields":
                message = LocalizationManager.Instance.GetLocalizedText("register-form-errorFormatNull");
                color = Color.red;
                showCloseButton = true;
                break;

            case "ErrorInvalidScoreFormat":
                message = LocalizationManager.Instance.GetLocalizedText("customized-cards-error-invalid-score-format");
                color = Color.red;
                showCloseButton = true;
                break;

            case "ErrorCardNameExists":
                message = LocalizationManager.Instance.GetLocalizedText("customized-cards-error-name-exists");
                color = Color.red;
                showCloseButton = true;
                break;

            case "CardSaved":
                message = LocalizationManager.Instance.GetLocalizedText("customized-cards-form-OK");
                color = Color.green;
                showCloseButton = true;
                break;

            // The only case that hides the close button, so the modal stays up until code calls
            // ClosePopup.
            case "Loading":
                message = LocalizationManager.Instance.GetLocalizedText("register-form-Loading");
                color = Color.blue;
                showCloseButton = false;
                break;

            case "ErrorNameLength":
                message = LocalizationManager.Instance.GetLocalizedText("customized-cards-error-name-length");
                color = Color.red;
                showCloseButton = true;
                break;

            case "ErrorDialogueLength":
                message = LocalizationManager.Instance.GetLocalizedText("customized-cards-error-dialogue-length");
                color = Color.red;
                showCloseButton = true;
                break;

            case "ErrorResponseLength":
                message = LocalizationManager.Instance.GetLocalizedText("customized-cards-error-response-length");
                color = Color.red;
                showCloseButton = true;
                break;

        }

        // Each UI reference is null-checked separately, so a missing text or button does not stop
        // the modal from opening.
        if (popupMessage != null)
        {
            popupMessage.text = message;
            popupMessage.color = color;
        }

        if (closeButton != null)
        {
            closeButton.SetActive(showCloseButton);
        }

        if (modalNotificationCanvas != null)
        {
            modalNotificationCanvas.SetActive(true);
        }
    }

    /// <summary>
    /// Hook for the popup's close button; it only hides the modal and leaves the form contents as
    /// they were.
    /// </summary>
    public void ClosePopup()
    {
        if (modalNotificationCanvas != null)
        {
            modalNotificationCanvas.SetActive(false);
        }
    }

    /// <summary>
    /// Leaves the creator without saving; Unity can load the scene by name only if it is included
    /// in the build's scene list.
    /// </summary>
    public void LoadPreviousScene()
    {
        SceneManager.LoadScene("CustomizeCardsMain");
    }

}
