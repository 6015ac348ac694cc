using Mono.Data.Sqlite;
using System.Collections.Generic;
using System.Data;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Gestiona la visualización y eliminación de tarjetas de eventos personalizados desde Unity.
/// Carga las tarjetas desde la base de datos SQLite y muestra modales de confirmación y resultado.
/// </summary>
public class ListCustomizeCardsManager : MonoBehaviour
{
    public GameObject cardPrefab;
    public Transform contentPanel;
    public GameObject modalNotificationCanvas; // Canvas para el modal
    public TMP_Text popupMessage; // Texto del modal para editar el mensaje
    public GameObject closeButton; // Botón de cerrar
    public GameObject acceptButton; // Botón de aceptar
    private string connection;
    private List<EventCard> eventCards = new List<EventCard>();

    private void Start()
    {
        // Inicializar la conexión a la base de datos
        string dbPath = System.IO.Path.Combine(Application.streamingAssetsPath, "GalviTraDB.db");
        // Mono.Data.Sqlite connection string; the database file is read from StreamingAssets.
        connection = "URI=file:" + dbPath;

        // Configurar estado inicial del modal
        modalNotificationCanvas.SetActive(false);
        acceptButton.SetActive(false);
        closeButton.SetActive(false);

        // Reloading the current language before subscribing ensures that texts are available for
        // the first LanguageConfig call below.
        string currentLang = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(currentLang);
        // Unsubscribed in OnDestroy; the singleton outlives this scene and would otherwise call
        // into a destroyed object.
        LocalizationManager.Instance.OnLanguageChanged += LanguageConfig;

        //Traducción al cargar UI
        LanguageConfig();

        // Cargar las tarjetas de eventos desde la base de datos
        LoadEventCardsFromDatabase();
    }

    //Se traducen textos desde el archivo json
    public void LanguageConfig()
    {
        //Obtener texto traducido
        string textoTitulo = LocalizationManager.Instance.GetLocalizedText("title-game");
        string textoSubtitulo = LocalizationManager.Instance.GetLocalizedText("customized-cards-edit-delete-title");
        string textoBoton = LocalizationManager.Instance.GetLocalizedText("button-back");

        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = textoTitulo;
        GameObject.Find("CustomizeCardsSubTitle").GetComponent<TMP_Text>().text = textoSubtitulo;
        GameObject.Find("ButtonBackText").GetComponent<TMP_Text>().text = textoBoton;

        //Comprobar si esta activado traducir
        if (acceptButton.activeInHierarchy)
        {
            GameObject.Find("ButtonAcceptText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-ok");
        }

        //Comprobar si esta activado traducir
        if (closeButton.activeInHierarchy)
        {
            GameObject.Find("ButtonCloseText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-close");
        }

        //Recargar el contenido de text que haya
        LoadEventCardsFromDatabase();
    }

    /// <summary>
    /// Se desuscribe del evento OnLanguageChanged para evitar fugas de memoria cuando el objeto se destruya en escena.
    /// </summary>
    private void OnDestroy()
    {
        LocalizationManager.Instance.OnLanguageChanged -= LanguageConfig;
    }

    /// <summary>
    /// Carga las tarjetas de eventos desde la base de datos SQLite
    /// y las muestra en el panel
    /// </summary>
    private void LoadEventCardsFromDatabase()
    {
        // Both the cached list and the existing card objects are cleared first, because this
        // method runs on Start, on every language change and after each delete; without the clear,
        // cards would be duplicated.
        eventCards.Clear();

        // Limpiar contenido existente
        foreach (Transform child in contentPanel)
        {
            // Destroy is deferred to the end of the frame, so the old children still exist while
            // the new cards are instantiated in the same frame.
            Destroy(child.gameObject);
        }

        // Falls back to user id 1 when no login id has been stored, so the list then shows that
        // user's cards rather than an empty list.
        int loggedInUserId = PlayerPrefs.GetInt("LoggedInUserId", 1);

        using (IDbConnection conn = new SqliteConnection(connection))
        {
            conn.Open();
            using (IDbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT Id, Name FROM EventCards WHERE IdUser = @IdUser";
                cmd.Parameters.Add(new SqliteParameter("@IdUser", loggedInUserId));

                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int id = reader.GetInt32(0);
                        string name = reader.GetString(1);
                        eventCards.Add(new EventCard(id, name));
                    }
                }
            }
        }

        // Crear las tarjetas en la interfaz
        foreach (EventCard card in eventCards)
        {
            GameObject newCard = Instantiate(cardPrefab, contentPanel);
            newCard.transform.Find("CardNameText").GetComponent<TMP_Text>().text = card.Name;

            Button btnEdit = newCard.transform.Find("ButtonEdit").GetComponent<Button>();
            Button btnDelete = newCard.transform.Find("ButtonDelete").GetComponent<Button>();

            TMP_Text textButtonEdit = btnEdit?.GetComponentInChildren<TMP_Text>();
            TMP_Text textButtonDelete = btnDelete?.GetComponentInChildren<TMP_Text>();

            textButtonEdit.text = LocalizationManager.Instance.GetLocalizedText("button-edit");
            textButtonDelete.text = LocalizationManager.Instance.GetLocalizedText("button-delete");

            // Each lambda captures its own loop variable, so every button keeps the id of its own
            // card (C# 5 and later give foreach a fresh variable per iteration).
            btnEdit.onClick.AddListener(() => EditCard(card.Id));
            btnDelete.onClick.AddListener(() => ConfirmDeleteCard(card.Id, card.Name));
        }
    }

    /// <summary>
    /// Abre la escena de edición de la tarjeta seleccionada
    /// </summary>
    public void EditCard(int cardId)
    {
        // The edit scene reads this key to know which card to load.
        PlayerPrefs.SetInt("EditingCardId", cardId);
        SceneManager.LoadScene("UpdateCustomizeCards");
    }

    /// <summary>
    /// Carga la escena anterior al cargar la principal de tarjetas personalizadas
    /// </summary>
    public void LoadPreviousScene()
    {
        SceneManager.LoadScene("CustomizeCardsMain");
    }

    /// <summary>
    /// Muestra el modal de confirmación antes de eliminar una tarjeta
    /// </summary>
    private void ConfirmDeleteCard(int cardId, string cardName)
    {
        // The message is built as the localized question, the card name and a question mark.
        string message = LocalizationManager.Instance.GetLocalizedText("customized-cards-delete-question") + " " + cardName + "?";
        Color messageColor = Color.blue;

        closeButton.SetActive(true);
        acceptButton.SetActive(true);

        if (popupMessage != null)
        {
            popupMessage.text = message;
            popupMessage.color = messageColor;
        }

        if (modalNotificationCanvas != null)
        {
            modalNotificationCanvas.SetActive(true);
        }

        if (acceptButton.activeSelf)
        {
            // GameObject.Find only returns active objects, so the label is set after the button
            // and canvas have been activated.
            GameObject.Find("ButtonAcceptText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-ok");
        }

        if (closeButton.activeSelf)
        {
            GameObject.Find("ButtonCloseText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-close");
        }

        // Configurar el botón de aceptar para que ejecute la eliminación cuando sea presionado
        acceptButton.GetComponent<Button>().onClick.RemoveAllListeners(); // Limpiar listeners previos
        acceptButton.GetComponent<Button>().onClick.AddListener(() => DeleteCard(cardId));
    }

    /// <summary>
    /// Elimina la tarjeta seleccionada con la confirmación del modal de confirmación de eliminación
    /// </summary>
    private void DeleteCard(int cardId)
    {

        int loggedInUserId = PlayerPrefs.GetInt("LoggedInUserId", 1);

        using (IDbConnection conn = new SqliteConnection(connection))
        {
            conn.Open();
            using (IDbCommand cmd = conn.CreateCommand())
            {
                // The IdUser condition restricts the delete to the signed-in user's cards; zero
                // affected rows means the card is missing or owned by someone else, and both cases
                // are reported as a permission error.
                cmd.CommandText = "DELETE FROM EventCards WHERE Id = @CardId AND IdUser = @IdUser";
                cmd.Parameters.Add(new SqliteParameter("@CardId", cardId));
                cmd.Parameters.Add(new SqliteParameter("@IdUser", loggedInUserId));

                int rowsAffected = cmd.ExecuteNonQuery();
                if (rowsAffected > 0)
    			{
                    ShowPopup("CardDeleted");
    			}
    			else
    			{
                    ShowPopup("ErrorDeletePermission");			
    			}
            }
        }

        // The list is reloaded after the popup is shown so that a deleted card disappears; the
        // modal stays open because reloading does not touch it.
        LoadEventCardsFromDatabase();
    }

    /// <summary>
    /// Muestra popups según el caso solicitado (tarjeta eliminada, error de permisos de eliminación) a partir de cadenas de texto.
    /// </summary>
    private void ShowPopup(string type)
    {
        // An unknown type leaves the message empty, the colour white and the close button hidden,
        // so the modal opens without text and without a way to close it.
        string message = "";
        Color messageColor = Color.white;
        bool closeActive = false;

        // The result popup is informational only, so Accept is hidden and cannot trigger the last
        // delete again.
        acceptButton.SetActive(false);

        switch (type)
        {
        case "CardDeleted":
            message = LocalizationManager.Instance.GetLocalizedText("customized-cards-delete-ok");
            messageColor = Color.green;
            closeActive = true;
            break;

        case "ErrorDeletePermission":
            message = LocalizationManager.Instance.GetLocalizedText("customized-cards-error-delete-permission");
            messageColor = Color.red;
            closeActive = true;
            break;
        }

        //Actualizar UI del modal
        if (popupMessage != null)
        {
            popupMessage.text = message;
            popupMessage.color = messageColor;
        }

        if (closeButton != null)
        {    
            closeButton.SetActive(closeActive);
            // The close label is refreshed only when the button is active, since an inactive
            // object cannot be found by name.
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
    /// Llamado desde OnClickClose() del botón "Cerrar" del modal para ocultar el panel.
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
/// Representa los datos mínimos de una tarjeta de evento personalizada: su identificador y su nombre.
/// </summary>
public class EventCard
{
    public int Id;
    public string Name;

    public EventCard(int id, string name)
    {
        Id = id;
        Name = name;
    }
}
