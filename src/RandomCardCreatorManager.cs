/*
 * Builds and saves a random card from a form that has a texts tab, with Spanish and English
 * sub-tabs, and a scoring tab with a pillar dropdown and a dice value. Start localizes the screen,
 * subscribes to language changes and sets the SQLite connection string that every query uses.
 * Opening the scoring tab loads the pillars into both the pillars list and the dropdown in the
 * same order. SaveRandomCard relies on that order to map the dropdown index back to a pillar Id.
 * Saving validates the form, inserts one row into RandomCards and reports each outcome through the
 * shared modal popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.IO;
using UnityEngine.UI;
using Mono.Data.Sqlite;
using UnityEngine.SceneManagement;
using System.Linq;
using System.Data;
using System.Text.RegularExpressions;

public class RandomCardCreatorManager : MonoBehaviour
{
    public TMP_InputField cardNameInput;

    /// <summary>
    /// Only one of textsPanel and scoringPanel is active at a time, which ShowTab enforces;
    /// LanguageConfig reads activeSelf to decide which tab to redraw.
    /// </summary>
    public GameObject textsPanel; //para saber las pestañas de textos y puntuaciones.
    public GameObject scoringPanel;

    /// <summary>
    /// ShowTabLanguages toggles these the same way, one visible at a time.
    /// </summary>
    public GameObject spanishPanel; //para mostrar el panel de textos en español y el de inglés.
    public GameObject englishPanel;


    public TMP_InputField textInputES;
    public TMP_InputField optionOKInputES;
    public TMP_InputField optionKOInputES;

    public TMP_InputField textInputEN;
    public TMP_InputField optionOKInputEN;
    public TMP_InputField optionKOInputEN;

    public TMP_Dropdown pillarsDropdown;
    public TMP_InputField randomCardValueInput;

    public GameObject modalNotificationCanvas;
    public TMP_Text popupMessage;
    public GameObject closeButton;

    /// <summary>
    /// Filled only by LoadPillars, in the row order the query returns, so index i here matches
    /// dropdown option i.
    /// </summary>
    private List<PillarInfo> pillars = new List<PillarInfo>();

    /// <summary>
    /// The selected tab button gets the lighter blue (0,163,236); ShowTab and ShowTabLanguages
    /// reset every button to the darker inactive blue first.
    /// </summary>
    private Color32 activeTabColor = new Color32(0, 163, 236, 255);
    private Color32 inactiveTabColor = new Color32(0, 44, 236, 255);
    /// <summary>
    /// Holds a Mono.Data.Sqlite connection string; it stays null until Start assigns it, and each
    /// database method opens its own connection from it.
    /// </summary>
    private string connection;

    //LIMITADORES DE CARACTERES
    private int maxNameLength = 50;
    /// <summary>
    /// Lengths are compared with string.Length, so these limits count UTF-16 characters of the raw
    /// input, including surrounding spaces.
    /// </summary>
    private int maxDialogueLength = 250;
    private int maxResponseLength = 100;


    public UnityEngine.UI.Button spanishButton;
    public UnityEngine.UI.Button englishButton;
    public UnityEngine.UI.Button textsButton;
    public UnityEngine.UI.Button scoringButton;


    private void Start()
    {
        // The current language is reloaded, and then LanguageConfig runs once directly, so the
        // labels are correct on the first frame and not only after the next language change.
        string currentLanguage = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(currentLanguage);
        LocalizationManager.Instance.OnLanguageChanged += LanguageConfig;
        LanguageConfig();

        // Establecemos la ruta de la base de datos
        string filePath = Path.Combine(UnityEngine.Application.streamingAssetsPath, "GalviTraDB.db");
        // The database file must sit in StreamingAssets under this exact name; the URI=file:
        // prefix is the form the Sqlite provider expects.
        connection = "URI=file:" + filePath;

        // Desactivamos el panel de errores si estuviera visible
        modalNotificationCanvas.SetActive(false);

        // The screen always opens on the texts tab, which in turn opens the Spanish sub-tab.
        ShowTab("texts");
    }

    /// <summary>
    /// Runs on every language change while this object exists, and once from Start. It redraws
    /// static labels and then the visible tab, because tab labels are only set inside ShowTab and
    /// ShowTabLanguages.
    /// </summary>
    public void LanguageConfig()
    {
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("title-game");
        GameObject.Find("RandomCardsSubTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("random-cards-create-title");
        GameObject.Find("ButtonBackText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-back");
        GameObject.Find("ButtonSaveText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-save");
        GameObject.Find("CardNameText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-name") + "* ";
        GameObject.Find("CardNameInputPlaceholder").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-name");
        GameObject.Find("InfoCardNameText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-name-info");
        GameObject.Find("ButtonTextsText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-texts");
        GameObject.Find("ButtonScoresText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-scores");

        if (textsPanel.activeSelf)
        {
            // The language sub-tab is reset to Spanish here, even if English was showing.
            ShowTab("texts");
        }
        if(scoringPanel.activeSelf)
        {
            // ShowTab("scoring") re-queries the database through LoadPillars, so
            // UpdatePillarsDropdown then rebuilds the same list a second time. The pillar the user
            // picked is kept.
            int selectedPillar = pillarsDropdown.value;
            ShowTab("scoring");
            UpdatePillarsDropdown();
            pillarsDropdown.value = selectedPillar;
        }
    }
    /// <summary>
    /// Unsubscribing prevents the singleton from calling LanguageConfig on a destroyed object after
    /// the scene unloads.
    /// </summary>
    private void OnDestroy()
    {
        LocalizationManager.Instance.OnLanguageChanged -= LanguageConfig;
    }

    /// <summary>
    /// Hides both panels and greys both buttons, then enables the requested one. Any tabName other
    /// than "texts" or "scoring" leaves both panels hidden.
    /// </summary>
    public void ShowTab(string tabName)
    {
        textsPanel.SetActive(false);
        scoringPanel.SetActive(false);
        textsButton.GetComponent<UnityEngine.UI.Image>().color = inactiveTabColor;
        scoringButton.GetComponent<UnityEngine.UI.Image>().color = inactiveTabColor;
        switch (tabName)
        {
            case "texts":
                textsPanel.SetActive(true);
                textsButton.GetComponent<UnityEngine.UI.Image>().color = activeTabColor;

                //al entrar en la pestaña de textos está seleccionado el español
                ShowTabLanguages("spanish");
                break;

            case "scoring":
                scoringPanel.SetActive(true);
                scoringButton.GetComponent<UnityEngine.UI.Image>().color = activeTabColor;

                // These labels can only be set after SetActive(true), because GameObject.Find does
                // not return inactive objects.
                GameObject.Find("RandomCardsInfo").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("random-cards-info");
                GameObject.Find("PillarsTitleText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("pillars-info-random-card");
                GameObject.Find("RandomCardValueText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("random-card-value");
                GameObject.Find("RandomCardValueInputPlaceholderSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("random-card-value");
                // Every visit to the scoring tab queries the database again and rebuilds the
                // dropdown, which puts it back on its first option.
                LoadPillars();
                break;
        }
    }

    /// <summary>
    /// Like ShowTab, this accepts only "english" or "spanish"; any other value leaves both language
    /// panels hidden. The button labels are set before the switch so that both are refreshed
    /// whichever side is chosen.
    /// </summary>
    public void ShowTabLanguages(string tabName)
    {
        spanishPanel.SetActive(false);
        englishPanel.SetActive(false);

        //tengo que cambiar el text y el color de los otros para que al cambiar de idioma me aparezca en el idioma correspondiente.
        GameObject.Find("ButtonTextSpanishText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-text-spanish");
        GameObject.Find("ButtonTextEnglishText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-text-english");
        spanishButton.GetComponent<UnityEngine.UI.Image>().color = inactiveTabColor;
        englishButton.GetComponent<UnityEngine.UI.Image>().color = inactiveTabColor;

        switch (tabName)
        {
            case "english":
                englishPanel.SetActive(true);
                englishButton.GetComponent<UnityEngine.UI.Image>().color = activeTabColor;

                GameObject.Find("TextEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("text-random-card") + "* ";
                GameObject.Find("TextInputPlaceholderEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("text-random-card");
                GameObject.Find("OptionOKTextEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("option1")+"* ";
                GameObject.Find("OptionOKInputPlaceholderEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("option1");
                GameObject.Find("OptionKOTextEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("option2")+"* ";
                GameObject.Find("OptionKOInputPlaceholderEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("option2");
                break;

            case "spanish":
                spanishPanel.SetActive(true);
                spanishButton.GetComponent<UnityEngine.UI.Image>().color = activeTabColor;

                GameObject.Find("TextSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("text-random-card")+"* ";
                GameObject.Find("TextInputPlaceholderSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("text-random-card");
                GameObject.Find("OptionOKTextSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("option1") + "* ";
                GameObject.Find("OptionOKInputPlaceholderSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("option1");
                GameObject.Find("OptionKOTextSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("option2") + "* ";
                GameObject.Find("OptionKOInputPlaceholderSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("option2");
                break;
        }
    }
    /// <summary>
    /// The list and the dropdown are cleared before the query so that repeated calls never
    /// duplicate entries.
    /// </summary>
    private void LoadPillars()
    {
        pillars.Clear();
        pillarsDropdown.ClearOptions();

        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();
            using (IDbCommand dbCommand = dbConnection.CreateCommand())
            {
                dbCommand.CommandText = "SELECT Id, Name FROM Pillars";

                using (IDataReader reader = dbCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int id = reader.GetInt32(0);
                        // Pillars.Name holds a localization key, not display text;
                        // GetLocalizedName turns it into the label shown.
                        string name = reader.GetString(1);
                        pillars.Add(new PillarInfo(id, name));
                    }
                }
            }
        }

        // Select keeps list order, which keeps the dropdown index equal to the pillars index.
        var pillarNames = pillars.Select(p => p.GetLocalizedName()).ToList();
        pillarsDropdown.AddOptions(pillarNames);
    }

    /// <summary>
    /// Saves only when every check in ValidateForm passes. The pillar comes from the dropdown
    /// index, so pillars must already have been loaded by showing the scoring tab.
    /// </summary>
    public void SaveRandomCard()
    {
        if (!ValidateForm())
            return;

        int pillarIndex = pillarsDropdown.value;
        PillarInfo selectedPillar = pillars[pillarIndex];

        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();
            using (IDbCommand dbCommand = dbConnection.CreateCommand())
            {
                // Named parameters carry all user text, so quotes or other SQL characters in the
                // card text are stored literally.
                dbCommand.CommandText = @"
                    INSERT INTO RandomCards 
                    (Name, TextES, TextEN, 
                    OptionOKES, OptionOKEN, OptionKOES, OptionKOEN, 
                    PillarId, ValueDice)
                    VALUES 
                    (@Name, @TextES, @TextEN, 
                    @optionOKES, @optionOKEN, @optionKOES, @optionKOEN, 
                    @PillarId, @ValueDice)";

                dbCommand.Parameters.Add(new SqliteParameter("@Name", cardNameInput.text));
                dbCommand.Parameters.Add(new SqliteParameter("@TextES", textInputES.text));
                dbCommand.Parameters.Add(new SqliteParameter("@TextEN", textInputEN.text));
                dbCommand.Parameters.Add(new SqliteParameter("@optionOKES", optionOKInputES.text));
                dbCommand.Parameters.Add(new SqliteParameter("@optionOKEN", optionOKInputEN.text));
                dbCommand.Parameters.Add(new SqliteParameter("@optionKOES", optionKOInputES.text));
                dbCommand.Parameters.Add(new SqliteParameter("@optionKOEN", optionKOInputEN.text));
                dbCommand.Parameters.Add(new SqliteParameter("@PillarId", selectedPillar.Id));
                // The dice value is bound as the input string, such as "12", after the regex has
                // limited it to 0–20.
                dbCommand.Parameters.Add(new SqliteParameter("@ValueDice", randomCardValueInput.text));

                dbCommand.ExecuteNonQuery();
            }
        }

        // The form is not cleared after a save, so saving again without changes fails the
        // name-uniqueness check.
        ShowPopup("CardSaved");
    }

    /// <summary>
    /// Runs every check instead of stopping at the first failure. Each failure calls ShowPopup,
    /// which overwrites the message, so only the last failing check is shown. For example, with
    /// every field empty, the empty-fields message is replaced by the score-format message because
    /// "" fails the regex.
    /// </summary>
    private bool ValidateForm()
    {
        bool allValid = true;
        
        if (string.IsNullOrWhiteSpace(cardNameInput.text) ||
            string.IsNullOrWhiteSpace(textInputES.text) || string.IsNullOrWhiteSpace(textInputEN.text) ||
            string.IsNullOrWhiteSpace(optionOKInputES.text) || string.IsNullOrWhiteSpace(optionOKInputEN.text) ||
            string.IsNullOrWhiteSpace(optionKOInputES.text) || string.IsNullOrWhiteSpace(optionKOInputEN.text) ||
            string.IsNullOrWhiteSpace(randomCardValueInput.text))
        {
            ShowPopup("ErrorEmptyFields");
            allValid = false;
        }
        // Only the name length is checked here; cards with an empty name are caught by the check
        // above.
        if(cardNameInput.text.Length > maxNameLength)
        {
            ShowPopup("ErrorNameLength");
            allValid = false;
        }
    
        if (textInputES.text.Length > maxDialogueLength || textInputEN.text.Length > maxDialogueLength)
        {
            ShowPopup("ErrorDialogueLength");
            allValid = false;
        }

        if (optionOKInputES.text.Length > maxResponseLength || optionOKInputEN.text.Length > maxResponseLength ||
            optionKOInputES.text.Length > maxResponseLength || optionKOInputEN.text.Length > maxResponseLength)
        {
            ShowPopup("ErrorResponseLength");
            allValid = false;
        }


        //Regex pattern para números del 0 al 20
        string pattern = @"^([0-9]|1[0-9]|20)$";

        if (!Regex.IsMatch(randomCardValueInput.text, pattern))
        {
            ShowPopup("ErrorInvalidScoreFormat");
            allValid = false;
        }
        // This database lookup runs even when earlier checks have already failed.
        if (!IsCardNameUnique(cardNameInput.text))
        {
            ShowPopup("ErrorCardNameExists");
            allValid = false;
        }
        return allValid;
    }
    /// <summary>
    /// Uses exact equality on Name; ExecuteScalar returns the row count, so the name is unique only
    /// when the count is 0.
    /// </summary>
    private bool IsCardNameUnique(string cardName)
    {
        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();

            using (IDbCommand dbCommand = dbConnection.CreateCommand())
            {
                dbCommand.CommandText = "SELECT COUNT(*) FROM RandomCards WHERE Name = @CardName";
                dbCommand.Parameters.Add(new SqliteParameter("@CardName", cardName));

                var result = Convert.ToInt32(dbCommand.ExecuteScalar());
                return result == 0;
            }
        }
    }
    /// <summary>
    /// Each case sets the text, its colour and whether the close button shows. An unknown type
    /// still opens the canvas with an empty white message and no close button.
    /// </summary>
    public void ShowPopup(string type)
    {
        string message = "";
        Color messageColor = Color.white;
        bool showCloseButton = false;

        switch (type)
        {
            case "ErrorEmptyFields":
                message = LocalizationManager.Instance.GetLocalizedText("register-form-errorFormatNull");
                messageColor = Color.red;
                showCloseButton = true;
                break;

            case "ErrorInvalidScoreFormat":
                message = LocalizationManager.Instance.GetLocalizedText("random-cards-error-invalid-value-format");
                messageColor = Color.red;
                showCloseButton = true;
                break;

            case "ErrorCardNameExists":
                message = LocalizationManager.Instance.GetLocalizedText("customized-cards-error-name-exists");
                messageColor = Color.red;
                showCloseButton = true;
                break;

            case "CardSaved":
                message = LocalizationManager.Instance.GetLocalizedText("customized-cards-form-OK");
                messageColor = Color.green;
                showCloseButton = true;
                break;
            case "Loading":
                message = LocalizationManager.Instance.GetLocalizedText("register-form-Loading");
                messageColor = Color.blue;
                // Without the close button, a Loading popup can only be dismissed by calling
                // ClosePopup from code.
                showCloseButton = false;
                break;
            case "ErrorNameLength":
                message = LocalizationManager.Instance.GetLocalizedText("random-cards-error-name-length");
                messageColor = Color.red;
                showCloseButton = true;
                break;
            case "ErrorDialogueLength":
                message = LocalizationManager.Instance.GetLocalizedText("random-cards-error-text-length");
                messageColor = Color.red;
                showCloseButton = true;
                break;
            case "ErrorResponseLength":
                message = LocalizationManager.Instance.GetLocalizedText("random-cards-error-option-length");
                messageColor = Color.red;
                showCloseButton = true;
                break;
        }

        // The null checks let the popup work with any of these references left unassigned in the
        // inspector.
        if (popupMessage != null)
        {
            popupMessage.text = message;
            popupMessage.color = messageColor;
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

    public void ClosePopup()
    {
        if (modalNotificationCanvas != null)
        {
            modalNotificationCanvas.SetActive(false);
        }
    }
    public void LoadPreviousScene()
    {
        SceneManager.LoadScene("RandomCardsMain");
    }
    /// <summary>
    /// Rebuilds the dropdown from the already loaded list without querying again, so pillar names
    /// pick up the new language. Clearing the options resets the selection, which is why
    /// LanguageConfig restores the saved value afterwards.
    /// </summary>
    private void UpdatePillarsDropdown()
    {
        pillarsDropdown.ClearOptions();
        var pillarNames = pillars.Select(p => p.GetLocalizedName()).ToList();
        pillarsDropdown.AddOptions(pillarNames);
    }
}

/// <summary>
/// Pairs a pillar's database Id with its Name, which serves as a localization key.
/// </summary>
public class PillarInfo
{
    public int Id;
    public string Name;

    public PillarInfo(int id, string name)
    {
        Id = id;
        Name = name;
    }

    public string GetLocalizedName()
    {
        // The lookup happens on each call, so the result follows the language active at that
        // moment.
        return LocalizationManager.Instance.GetLocalizedText(Name);
    }
}
