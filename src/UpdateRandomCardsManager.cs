/*
 * Edits an existing random card in the SQLite database under StreamingAssets; the card is picked
 * by the "EditingRandomCardId" PlayerPrefs value. Start localizes the labels, builds the
 * connection string, opens the texts tab and fills the form from the card's row. The scoring tab
 * loads every pillar into a dropdown whose indexes match the pillars list and preselects the
 * card's pillar. Saving validates the fields, checks the name against other cards, updates the row
 * and reports through a modal popup chosen by a type string. A language change re-localizes the
 * labels and rebuilds the visible tab.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UpdateRandomCardsManager : MonoBehaviour
{
    [Header("Fields")]
    public TMP_InputField cardNameInput;
    
    [Header("Panels")]
    public GameObject textsPanel;
    public GameObject scoringPanel;
    public GameObject spanishPanel;
    public GameObject englishPanel;

    [Header("Text Inputs")]
    public TMP_InputField textInputES;
    public TMP_InputField optionOKInputES;
    public TMP_InputField optionKOInputES;
    public TMP_InputField textInputEN;
    public TMP_InputField optionOKInputEN;
    public TMP_InputField optionKOInputEN; 

    [Header("Scoring Inputs")]
    public TMP_Dropdown pillarsDropdown; 
    public TMP_InputField randomCardValueInput;

    [Header("Modal PopUp")]
    public GameObject modalNotificationCanvas;
    public TMP_Text popupMessage;
    public GameObject closeButton;
    /// <summary>
    /// Active tab buttons get the lighter blue (green 163) and inactive ones the darker blue (green
    /// 44). ShowTab and ShowTabLanguages reset every button to inactive before coloring the chosen
    /// one.
    /// </summary>
    private Color32 activeTabColor = new Color32(0, 163, 236, 255);
    private Color32 inactiveTabColor = new Color32(0, 44, 236, 255);

    /// <summary>
    /// Set in Start before LoadCardData. Each database method opens its own connection from this
    /// string and disposes it through using.
    /// </summary>
    private string connection;
    public Button spanishButton;
    public Button englishButton;
    public Button textsButton;
    public Button scoringButton;

    /// <summary>
    /// LoadPillars fills this in query order. Dropdown option i always belongs to pillars[i], which
    /// SaveUpdatedCard relies on to map the selected index back to a pillar Id.
    /// </summary>
    private List<PillarInfo> pillars = new List<PillarInfo>();

    /// <summary>
    /// The card's pillar as read from the database. It preselects the dropdown and is saved when
    /// the selected index falls outside the pillars list.
    /// </summary>
    public int pillarId;

    /// <summary>
    /// Character limits checked by ValidateForm: 50 for the name, 250 for each card text and 100
    /// for each answer option.
    /// </summary>
    private int maxNameLength = 50;
    private int maxDialogueLength = 250;
    private int maxResponseLength = 100;

    void Start()
    {
        string currentLanguage = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(currentLanguage);
        LocalizationManager.Instance.OnLanguageChanged += LanguageConfig;
        LanguageConfig();  

        string dbPath = System.IO.Path.Combine(Application.streamingAssetsPath, "GalviTraDB.db");
        connection = "URI=file:" + dbPath;
        // Hidden before LoadCardData so that an ErrorLoadingData popup opened there stays visible.
        modalNotificationCanvas.SetActive(false);
        ShowTab("texts");   
        LoadCardData();  
    }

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
        
        // GameObject.Find only sees active objects, so labels inside the panels are refreshed by
        // re-running the tab now shown. Re-showing the texts tab also returns its language sub-tab
        // to Spanish.
        if (textsPanel.activeSelf) 
        {
            ShowTab("texts");
        }
        if (scoringPanel.activeSelf) 
        {
            // The pillar the user picked is kept across the rebuilt list.
            int selectedPillar = pillarsDropdown.value;
            // ShowTab reloads the pillars and selects the stored pillarId. UpdatePillarsDropdown
            // then rebuilds the options with the new language's names before the saved index is
            // put back.
            ShowTab("scoring");
            UpdatePillarsDropdown();
            pillarsDropdown.value = selectedPillar;
        }
    }

    void OnDestroy()
    {
        LocalizationManager.Instance.OnLanguageChanged -= LanguageConfig;
    }
   
    private void LoadCardData()
    {
        // -1 is the default when the key is absent, meaning no card was chosen. The form stays
        // empty and an error popup is shown.
        int cardId = PlayerPrefs.GetInt("EditingRandomCardId", -1);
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
                // The Id is bound as a parameter, not concatenated into the SQL. Columns are read
                // by name, so their order in the table does not matter, and a NULL text column
                // yields an empty string through DBNull.ToString.
                dbCommand.CommandText = "SELECT * FROM RandomCards WHERE Id = @Id";
                dbCommand.Parameters.Add(new SqliteParameter("@Id", cardId));
                using (IDataReader reader = dbCommand.ExecuteReader())
                {
                    if (reader.Read()) 
                    {
                        cardNameInput.text = reader["Name"].ToString();
                        textInputES.text = reader["TextES"].ToString(); 
                        textInputEN.text = reader["TextEN"].ToString(); 
                        optionOKInputES.text = reader["OptionOKES"].ToString();
                        optionOKInputEN.text = reader["OptionOKEN"].ToString();
                        optionKOInputES.text = reader["OptionKOES"].ToString();
                        optionKOInputEN.text = reader["OptionKOEN"].ToString(); 
                        // Kept for later: the pillar dropdown is only filled when the scoring tab
                        // opens, and LoadPillars then uses this value to select the matching
                        // entry.
                        pillarId = System.Convert.ToInt32(reader["PillarId"]);
                        randomCardValueInput.text = reader["ValueDice"].ToString();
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
    /// Hides both panels and resets both button colors, then activates only the requested one. Any
    /// name other than "texts" or "scoring" leaves both hidden. The texts tab always opens on the
    /// Spanish sub-tab.
    /// </summary>
    public void ShowTab(string tabName)
    {
        textsPanel.SetActive(false);
        scoringPanel.SetActive(false);
        
        textsButton.GetComponent<Image>().color = inactiveTabColor;
        scoringButton.GetComponent<Image>().color = inactiveTabColor;

        switch (tabName)
        {
            case "texts":
                textsPanel.SetActive(true);
                textsButton.GetComponent<Image>().color = activeTabColor;
                ShowTabLanguages("spanish");
                break;
            case "scoring":
                scoringPanel.SetActive(true);
                scoringButton.GetComponent<Image>().color = activeTabColor;
                // These labels sit inside the scoring panel, so they are set after
                // SetActive(true), when GameObject.Find can see them. LoadPillars re-queries the
                // database each time this tab opens.
                GameObject.Find("RandomCardsInfo").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("random-cards-info");
                GameObject.Find("PillarsTitleText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("pillars-info-random-card");            
                GameObject.Find("RandomCardValueText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("random-card-value"); 
                GameObject.Find("RandomCardValueInputPlaceholderSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("random-card-value");           
                LoadPillars();  
                break;
        }
    }

    /// <summary>
    /// Uses the same show-one pattern for the Spanish and English panels. The sub-tab captions are
    /// set on every call. Each language's labels are filled only after its panel is active, because
    /// GameObject.Find does not find inactive objects.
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
                GameObject.Find("TextSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("text-random-card") + "* ";
                GameObject.Find("TextInputPlaceholderSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("text-random-card");
                GameObject.Find("OptionOKTextSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("option1") + "* ";
                GameObject.Find("OptionOKInputPlaceholderSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("option1");
                GameObject.Find("OptionKOTextSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("option2") + "* ";
                GameObject.Find("OptionKOInputPlaceholderSpanish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("option2");
                break;
            case "english":
                englishPanel.SetActive(true);
                englishButton.GetComponent<Image>().color = activeTabColor;
                GameObject.Find("TextEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("text-random-card") + "* ";
                GameObject.Find("TextInputPlaceholderEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("text-random-card");
                GameObject.Find("OptionOKTextEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("option1") + "* ";
                GameObject.Find("OptionOKInputPlaceholderEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("option1");
                GameObject.Find("OptionKOTextEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("option2") + "* ";
                GameObject.Find("OptionKOInputPlaceholderEnglish").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("option2");
                break;
        }
    }

    /// <summary>
    /// The list and the dropdown are both cleared first so repeated tab opens do not duplicate
    /// entries. After filling, the card's pillarId is selected if it is among the loaded pillars.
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
                        // GetInt32 and GetString read by position, matching the order of Id and
                        // Name in the SELECT.
                        int id = reader.GetInt32(0);    
                        string name = reader.GetString(1); 
                        pillars.Add(new PillarInfo(id, name));
                    }
                }
            }
        }

        List<string> pillarName = pillars.Select(p => p.GetLocalizedName()).ToList();
        pillarsDropdown.AddOptions(pillarName);
        SetDropdownValueFromPillarId(pillarId);
    }

    /// <summary>
    /// Every check runs even after one fails, and each failure calls ShowPopup, which overwrites
    /// the previous message, so the last failing check is what the user sees. For example, an empty
    /// value field alone first shows the empty-fields popup, then the regex check replaces it with
    /// the invalid-format message. Returns false if any check failed.
    /// </summary>
    private bool ValidateForm()
    {
        bool isValid = true;
        
        if (string.IsNullOrWhiteSpace(cardNameInput.text) || 
            string.IsNullOrWhiteSpace(textInputES.text) || 
            string.IsNullOrWhiteSpace(textInputEN.text) ||
            string.IsNullOrWhiteSpace(optionOKInputES.text) || 
            string.IsNullOrWhiteSpace(optionOKInputEN.text) ||
            string.IsNullOrWhiteSpace(optionKOInputES.text) || 
            string.IsNullOrWhiteSpace(optionKOInputEN.text) || 
            string.IsNullOrWhiteSpace(randomCardValueInput.text))
        {
            ShowPopup("ErrorEmptyFields");
            isValid = false;
        }

        if (cardNameInput.text.Length > maxNameLength)
        {
            ShowPopup("ErrorNameLength");
            isValid = false;
        }

        if (textInputES.text.Length > maxDialogueLength || textInputEN.text.Length > maxDialogueLength)
        {
            ShowPopup("ErrorDialogueLength");
            isValid = false;
        }

        if (optionOKInputES.text.Length > maxResponseLength || optionOKInputEN.text.Length > maxResponseLength ||
            optionKOInputES.text.Length > maxResponseLength || optionKOInputEN.text.Length > maxResponseLength)
        {
            ShowPopup("ErrorResponseLength");
            isValid = false;
        }

        // Validar formato de número entero entre 0 y 20
        if (!Regex.IsMatch(randomCardValueInput.text, @"^([0-9]|1[0-9]|20)$"))
        {
            ShowPopup("ErrorInvalidScoreFormat");
            isValid = false;
        }

        // This queries the database even when earlier checks have already failed.
        if (!IsCardNameUnique(cardNameInput.text))
        {
            ShowPopup("ErrorCardNameExists");
            isValid = false;
        }

        return isValid;
    }

    /// <summary>
    /// Counts rows with the same name, leaving out the row being edited, so keeping the card's
    /// current name is not a conflict. For example, when editing card 4 named "Storm", only other
    /// cards called "Storm" count. With no edit Id, all rows are counted.
    /// </summary>
    private bool IsCardNameUnique(string cardName)
    {
        int cardId = PlayerPrefs.GetInt("EditingRandomCardId", -1);

        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();
            using (IDbCommand dbCommand = dbConnection.CreateCommand())
            {
                dbCommand.CommandText = cardId == -1 
                    ? "SELECT COUNT(*) FROM RandomCards WHERE Name = @CardName" 
                    : "SELECT COUNT(*) FROM RandomCards WHERE Name = @CardName AND Id != @ExcludeId";

                dbCommand.Parameters.Add(new SqliteParameter("@CardName", cardName));

                if (cardId != -1)
                {
                    dbCommand.Parameters.Add(new SqliteParameter("@ExcludeId", cardId));
                }

                int count = System.Convert.ToInt32(dbCommand.ExecuteScalar());
                return count == 0; 
            }
        }
    }

    // Funciones para manejar el popup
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
                message = LocalizationManager.Instance.GetLocalizedText("random-cards-error-invalid-value-format");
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
                
            case "Loading":
                message = LocalizationManager.Instance.GetLocalizedText("register-form-Loading");
                color = Color.blue;
                showCloseButton = false;
                break;

            case "ErrorNameLength":
                message = LocalizationManager.Instance.GetLocalizedText("random-cards-error-name-length");
                color = Color.red;
                showCloseButton = true;
                break;
            case "ErrorDialogueLength":
                message = LocalizationManager.Instance.GetLocalizedText("random-cards-error-text-length");
                color = Color.red;
                showCloseButton = true;
                break;
            case "ErrorResponseLength":
                message = LocalizationManager.Instance.GetLocalizedText("random-cards-error-option-length");
                color = Color.red;
                showCloseButton = true;
                break;
            case "ErrorLoadingData":
                message = LocalizationManager.Instance.GetLocalizedText("error-loading-data");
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

    // Cargar escena anterior
    public void LoadPreviousScene() 
    {
        // Always returns to the RandomCardsMain scene, whatever screen this one was opened from.
        SceneManager.LoadScene("RandomCardsMain");
    }

    /// <summary>
    /// Rebuilds only the option labels from the current pillars list, without querying again, so
    /// indexes still match pillars. The caller restores the selection.
    /// </summary>
    private void UpdatePillarsDropdown()
    {
        pillarsDropdown.ClearOptions();
        pillarsDropdown.AddOptions(pillars.Select(p => p.GetLocalizedName()).ToList());
    }

    public void SaveUpdatedCard()
    {
        // ValidateForm has already shown its own popup on failure, so nothing is written.
        if (!ValidateForm())
        {
            return;
        }

        int cardId = PlayerPrefs.GetInt("EditingRandomCardId", -1);
        if (cardId == -1) 
        {
            ShowPopup("ErrorLoadingData");
            return;
        }

        int selectedIndex = pillarsDropdown.value;
        // Uses the selected pillar's Id only when the index lies inside the pillars list;
        // otherwise it keeps the loaded pillarId. If the scoring tab was never opened, pillars is
        // empty (Count 0), so no index passes and the card keeps its original pillar.
        int selectedPillarId = selectedIndex >= 0 && selectedIndex < pillars.Count ? pillars[selectedIndex].Id : pillarId;

        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();
            using (IDbCommand dbCommand = dbConnection.CreateCommand())
            {
                dbCommand.CommandText = @"
                    UPDATE RandomCards SET 
                    Name = @Name, 
                    TextES = @TextES, 
                    TextEN = @TextEN, 
                    OptionOKES = @OptionOKES, 
                    OptionOKEN = @OptionOKEN, 
                    OptionKOES = @OptionKOES, 
                    OptionKOEN = @OptionKOEN, 
                    PillarId = @PillarId, 
                    ValueDice = @ValueDice
                    
                    WHERE Id = @Id";
                // ValueDice is bound as the input text, which ValidateForm has already limited to
                // 0–20.
                dbCommand.Parameters.Add(new SqliteParameter("@Id", cardId));
                dbCommand.Parameters.Add(new SqliteParameter("@Name", cardNameInput.text)); 
                dbCommand.Parameters.Add(new SqliteParameter("@TextES", textInputES.text)); 
                dbCommand.Parameters.Add(new SqliteParameter("@TextEN", textInputEN.text)); 
                dbCommand.Parameters.Add(new SqliteParameter("@optionOKES", optionOKInputES.text)); 
                dbCommand.Parameters.Add(new SqliteParameter("@optionOKEN", optionOKInputEN.text)); 
                dbCommand.Parameters.Add(new SqliteParameter("@optionKOES", optionKOInputES.text)); 
                dbCommand.Parameters.Add(new SqliteParameter("@optionKOEN", optionKOInputEN.text)); 
                dbCommand.Parameters.Add(new SqliteParameter("@PillarId", selectedPillarId)); 
                dbCommand.Parameters.Add(new SqliteParameter("@ValueDice", randomCardValueInput.text));
                dbCommand.ExecuteNonQuery();
            }
        }
        // Reached only after ExecuteNonQuery returns. An exception from the database call skips
        // this popup.
        ShowPopup("CardSaved");
    }

    /// <summary>
    /// FindIndex gives -1 when no loaded pillar has this Id, and then the dropdown value is left
    /// unchanged. RefreshShownValue makes the visible caption match the new index.
    /// </summary>
    private void SetDropdownValueFromPillarId(int pillarId)
    {
        int index = pillars.FindIndex(p => p.Id == pillarId);

        if (index != -1)
        {
            pillarsDropdown.value = index;
            pillarsDropdown.RefreshShownValue(); 
        }

    }
}
