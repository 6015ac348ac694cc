/*
 * Lists every row of the RandomCards table as a card panel with edit and delete buttons, and runs
 * a modal popup that confirms and reports deletions. Start builds the connection string, hides the
 * popup parts, subscribes LanguageConfig to language changes and loads the list. LanguageConfig
 * relabels the screen and also rebuilds the list. Deleting takes two clicks: a card's delete
 * button opens a confirmation that binds the OK button to that card's id, and OK runs the DELETE,
 * shows the outcome and rebuilds the list. Editing stores the id in PlayerPrefs and switches
 * scene.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ListRandomCardsManager : MonoBehaviour
{
    public GameObject cardPrefab;
    public Transform contentPanel;
    public GameObject modalNotificationCanvas; //Panel notificación modal
    public TMP_Text popupMessage; //Texto de la notificación
    public GameObject closeButton;
    public GameObject acceptButton; //Botón Ok
    /// <summary>
    /// Holds the rows read by the last load. It is cleared and refilled on each rebuild, and the
    /// button listeners capture entries from it.
    /// </summary>
    private List<RandomCard> randomCards = new List<RandomCard>();
    /// <summary>
    /// SQLite connection string built in Start. Each query opens its own short-lived connection
    /// from it.
    /// </summary>
    private string connection;

    void Start()
    {
        string dbPath = Path.Combine(Application.streamingAssetsPath, "GalviTraDB.db");
        connection = "URI=file:" + dbPath;
        // The popup and both of its buttons start hidden. Only ConfirmDeleteCard and ShowPopup
        // show them again.
        modalNotificationCanvas.SetActive(false);
        acceptButton.SetActive(false);
        closeButton.SetActive(false);
        string currentLanguage = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(currentLanguage);
        // Removed again in OnDestroy, so the singleton stops calling into this component once it
        // is destroyed.
        LocalizationManager.Instance.OnLanguageChanged += LanguageConfig;
        LanguageConfig();
        LoadRandomCardsFromDatabase();
    }
    /// <summary>
    /// Relabels the fixed texts in the current language and then rebuilds the card list, so the
    /// Edit and Delete labels on every card follow the new language too.
    /// </summary>
    public void LanguageConfig()
    {
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("title-game");
        GameObject.Find("RandomCardsSubTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("random-cards-edit-delete-title");
        GameObject.Find("ButtonBackText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-back");

        // GameObject.Find only returns active objects, so a button's label is looked up only while
        // that button is showing; otherwise Find would return null.
        if (acceptButton.activeInHierarchy)
        {
            GameObject.Find("ButtonAcceptText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-ok");
        }
        if (closeButton.activeInHierarchy)
        {
            GameObject.Find("ButtonCloseText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-close");
        }
        LoadRandomCardsFromDatabase();
    }
    private void OnDestroy()
    {
        LocalizationManager.Instance.OnLanguageChanged -= LanguageConfig;
    }
    /// <summary>
    /// Rebuilds the list from scratch. It clears the model, destroys the existing panels, reads Id
    /// and Name from every row and instantiates one prefab per card. An empty table leaves the
    /// panel empty.
    /// </summary>
    private void LoadRandomCardsFromDatabase()
    {

        // Limpiar la lista de cartas
        randomCards.Clear();

        // Eliminar instancias previas de los objetos en el contenedor
        foreach (Transform child in contentPanel)
        {
            // Destroy is deferred to the end of the frame, so the old panels still sit under
            // contentPanel while the new ones are being added.
            Destroy(child.gameObject);
        }

        using (IDbConnection connection = new SqliteConnection(this.connection))
        {
            connection.Open();
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT Id, Name FROM RandomCards";
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int id = reader.GetInt32(0);
                        // GetString expects Name to be a non-null text column. Rows come in
                        // whatever order SQLite returns, because the query has no ORDER BY.
                        string name = reader.GetString(1);

                        randomCards.Add(new RandomCard(id, name));
                    }
                }
            }
        }

        // Crear instancias para cada carta
        foreach (var card in randomCards)
        {
            GameObject newCard = Instantiate(cardPrefab, contentPanel);

            // Asignar los datos al panel
            newCard.transform.Find("CardNameText").GetComponent<TMP_Text>().text = card.Name;
            Button editButton = newCard.transform.Find("ButtonEdit").GetComponent<Button>();
            Button deleteButton = newCard.transform.Find("ButtonDelete").GetComponent<Button>();

            // Acceder al texto del botón "Editar"
            TMP_Text editButtonText = editButton?.GetComponentInChildren<TMP_Text>();
            TMP_Text deleteButtonText = deleteButton?.GetComponentInChildren<TMP_Text>();

            editButtonText.text = LocalizationManager.Instance.GetLocalizedText("button-edit");
            deleteButtonText.text = LocalizationManager.Instance.GetLocalizedText("button-delete");

            // foreach gives each iteration its own card variable, so every button's lambda
            // captures its own card's Id and Name.
            editButton.onClick.AddListener(() => EditCard(card.Id));
            deleteButton.onClick.AddListener(() => ConfirmDeleteCard(card.Id, card.Name));
        }
    }
    public void EditCard(int cardId)
    {
        // Guardar el identificador de la tarjeta en PlayerPrefs
        PlayerPrefs.SetInt("EditingRandomCardId", cardId);
        // Cargar la escena para editar la tarjeta
        SceneManager.LoadScene("UpdateRandomCards");
    }

    public void LoadPreviousScene()
    {
        // Cargar la escena principal de tarjetas aleatorias
        SceneManager.LoadScene("RandomCardsMain");
    }

    /// <summary>
    /// First step of a delete. It shows a blue confirmation question with OK and Close and points
    /// OK at DeleteCard for this id only.
    /// </summary>
    private void ConfirmDeleteCard(int cardId, string cardName)
    {

        Color color = Color.blue;
        string message = LocalizationManager.Instance.GetLocalizedText("customized-cards-delete-question") + " " + cardName + "?";

        closeButton.SetActive(true);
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
        // Both buttons were just activated, so these checks pass here, and the labels are
        // localized each time the popup opens.
        if (acceptButton.activeSelf)
        {
            GameObject.Find("ButtonAcceptText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-ok");
        }
        if (closeButton.activeSelf)
        {
            GameObject.Find("ButtonCloseText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-close");
        }
        // Old listeners must be cleared first. Otherwise OK would keep the delegate of every
        // earlier confirmation, and one click would delete every card confirmed before.
        acceptButton.GetComponent<Button>().onClick.RemoveAllListeners();
        acceptButton.GetComponent<Button>().onClick.AddListener(() => DeleteCard(cardId));
    }
    /// <summary>
    /// Runs the parameterized DELETE and reports the result by the affected row count. One or more
    /// rows gives the green success message. Zero rows, for example when the row is already gone,
    /// gives the red error. The list is rebuilt in both cases.
    /// </summary>
    private void DeleteCard(int cardId)
    {
        // Eliminar la carta de la base de datos
        using (IDbConnection connection = new SqliteConnection(this.connection))
        {
            connection.Open();
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "DELETE FROM RandomCards WHERE Id = @CardId";
                command.Parameters.Add(new SqliteParameter("@CardId", cardId));
                if (command.ExecuteNonQuery() > 0)
                {
                    ShowPopup("CardDeleted");
                }
                else
                {
                    ShowPopup("ErrorDeletePermission");
                }
            }
        }
        // Recargar las cartas
        LoadRandomCardsFromDatabase();
    }
    /// <summary>
    /// Reuses the confirmation popup to show a result. It hides OK and sets the text, color and
    /// Close visibility by type. An unmatched type leaves an empty white message with Close hidden.
    /// </summary>
    private void ShowPopup(string type)
    {
        string message = "";
        Color color = Color.white;
        bool closeButtonFlag = false;
        acceptButton.SetActive(false);

        switch (type)
        {
            case "CardDeleted":
                message = LocalizationManager.Instance.GetLocalizedText("customized-cards-delete-ok");
                color = Color.green;
                closeButtonFlag = true;
                break;
            case "ErrorDeletePermission":
                message = LocalizationManager.Instance.GetLocalizedText("customized-cards-error-delete-permission");
                color = Color.red;
                closeButtonFlag = true;
                break;
        }

        if (popupMessage != null)
        {
            popupMessage.text = message;
            popupMessage.color = color;
        }

        if (closeButton != null)
        {
            closeButton.SetActive(closeButtonFlag);
            if (closeButton.activeSelf)
            {
                GameObject.Find("ButtonCloseText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-close");
            }
        }

        if (modalNotificationCanvas != null)
        {
            modalNotificationCanvas.SetActive(true);
        }
    }
    /// <summary>
    /// Only hides the canvas. Button visibility is set again the next time the popup opens.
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
/// Data holder that pairs a RandomCards row id with its name.
/// </summary>
public class RandomCard
{
    public int Id;
    public string Name;

    public RandomCard(int id, string name)
    {
        Id = id;
        Name = name;
    }
}
