using System;
using System.Collections.Generic;
using System.Data;
using TMPro;
using UnityEngine;
using Mono.Data.Sqlite;
using UnityEngine.UI;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.SceneManagement;
using System.IO;
using UnityEngine.EventSystems;

/// <summary>
/// Drives the tutorial deck: loads the "Tutorial" level and its cards from the SQLite file, moves
/// the card with the pointer, applies a left or right choice when it is released past fSideTrigger,
/// and leaves for "StartGame" after the last card.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later copies destroy themselves. Cleared before every
    /// self-destroy so a reloaded tutorial scene can claim it again.
    /// </summary>
    public static TutorialManager Instance { get; private set; }
    /// <summary>
    /// Static, so the values are shared by every script that reads them and are reset to new
    /// instances each time Awake runs InitializeScores.
    /// </summary>
    public static Score scoreAlign;
    public static Score scoreEmpower;
    public static Score scoreEnergizer;
    public static Score scoreKnowledge;
    public static Score scoreGrowing;
    public static int maxValue = 100;
    public static int minValue = 0;
    public GameObject cardGameObject;// GameObject with the card animations
    public CardTutorialController mainCardController;// Script that handles the dragging of the card
    public SpriteRenderer cardSpriteRender;
    public Vector2 defaultPositionCard;
    public SpriteRenderer actionBackground;
    public TMP_Text dialogue;
    public TMP_Text cardText;
    public TMP_Text levelName;
    public TMP_Text characterName;
    private List<CardTutorial> loadedCards = new List<CardTutorial>();
    private Level currentLevel;
    public static CardTutorial currentCard;
    private Dictionary<string, int> scores;
    public Color textColor;
    public Color actionBackgroundColor;
    public float fTransparency = 0.9f;
    public float fMovingSpeed;
    public float fSideTrigger;
    public float fSideMargin;
    public float divideValue;
    public float backgroundDivideValue;
    public float fRotationCoefficient;
    /// <summary>
    /// Written every frame by Update as "right", "left" or "none", and read by
    /// LogCurrentCardDecision to choose which side's values to list.
    /// </summary>
    public static string direction;

    // Nuevas variables para calcular el tiempo acumulado de juego
    private TimeSpan accTime;
    /// <summary>
    /// Start of the current unpaused stretch; the played time is accTime plus (now minus this).
    /// </summary>
    private DateTime lastUnpausedTime;
    private TimeSpan currentGameTime;
    // -------------------------
    // + General History Record
    // -------------------------
    public TMP_Text historyRecordGood;
    public TMP_Text historyRecordBad;
    // -------------------------
    // End General History Record

    public AudioSource audioSource;
    public AudioClip clickSound;
    public AudioClip goodDecisionSound;
    public AudioClip badDecisionSound;
    public AudioClip buttonClickSound;

    private Vector2 initialCardPosition;
    private string connection;
    private List<Sprite> loadedSprites = new List<Sprite>();

    private void Awake()
    {
        // Destroy only takes effect at the end of the frame, so the duplicate returns at once and
        // leaves the shared scores and card to the instance that stays.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        // Cuando se crea el objeto, guardar la hora actual de inicio (o de reanudación)
        lastUnpausedTime = DateTime.Now;

        // This object survives scene loads, so a newly loaded scene can bring a second listener or
        // EventSystem; the first one found is kept.
        EnsureSingleInstance<AudioListener>();
        EnsureSingleInstance<EventSystem>();
        // Obtener idioma desde PlayerPrefs
        string storedLanguage = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(storedLanguage);
        // Removed again in OnDestroy; without that the LocalizationManager would still call into a
        // destroyed manager.
        LocalizationManager.Instance.OnLanguageChanged += languageConfig;

        // Determinar la ruta del archivo db en StreamingAssets
        string dbPath = Path.Combine(Application.streamingAssetsPath, "GalviTraDB.db");
        // Armar la cadena de conexión para Android: "URI=file:" + ruta
        connection = "URI=file:" + dbPath;

        // Obtener el ID usando el nombre del nivel tutorial (con la nueva ruta de DB)
        int levelId = GetLevelIdByName("Tutorial");
        // Obtener el nivel tutorial por Id
        currentLevel = getLevel(levelId);
        // Cargar las cartas asociadas a ese nivel, la configuración
        loadedCards = LoadCardsForLevel(currentLevel.Id);
        // Inicializar los valores iniciales de los scores
        scores = new Dictionary<string, int>
        {
            { "Align", 50 },
            { "Empower", 50 },
            { "Energize", 50 },
            { "Knowledge", 50 },
            { "Growing", 50 },
        };
        // Inicializar lo scores en el manager
        InitializeScores();
        // Inicializar la primera carta del nivel
        currentCard = loadedCards[0];
        // LoadCard fills the card texts for the stored language. Until then cardText is empty,
        // because LoadCardsForLevel only sets the ES and EN fields.
        LoadCard(currentCard);
        levelName.text = currentLevel.Name;
        accTime = TimeSpan.Zero;
        historyRecordGood.text = "";
        historyRecordBad.text = "";
        // Keeps the drop position before the card is shown.
        initialCardPosition = cardGameObject.transform.position;
        cardGameObject.SetActive(true);
    }

    /// <summary>
    /// Desde el tutorial salimos a la escena "MainMenu"
    /// </summary>
    public void ExitToMainMenu()
    {
        // Cleared before Destroy so the next scene can set up a new instance.
        Instance = null;
        Destroy(gameObject);
        SceneManager.LoadScene("MainMenu");
    }

    /// <summary>
    /// Keeps the first component found and acts on every other one. EventSystems are only
    /// deactivated so their object stays alive; for the others only the component is destroyed.
    /// </summary>
    private void EnsureSingleInstance<T>() where T : Component
    {
        T[] instances = FindObjectsOfType<T>();
        if (instances.Length > 1)
        {
            for (int i = 1; i < instances.Length; i++)
            {
                // Solo desactivar EventSystem, destruir el resto normalmente
                if (typeof(T) == typeof(EventSystem))
                {
                    instances[i].gameObject.SetActive(false);
                }
                else
                {
                    Destroy(instances[i]);
                }
            }
        }
    }

    private void OnDestroy()
    {
        if (LocalizationManager.Instance != null)
        {
            LocalizationManager.Instance.OnLanguageChanged -= languageConfig;
        }
    }

     /// <summary>
    /// Reproduce el sonido de clic del botón.
    /// </summary>
    private void PlayButtonSound()
    {
        audioSource.PlayOneShot(buttonClickSound);
    }

    /// <summary>
    /// Cargar una escena sin cerrar la actual
    /// </summary>
    /// <param name="scene"></param>
    public void LoadSceneNoQuit(string scene)
    {
        PlayButtonSound();
        // Guardar la escena activa en PlayerPrefs
        PlayerPrefs.SetString("PreviousScene", SceneManager.GetActiveScene().name);
        PlayerPrefs.Save();

        // Desactivar el objeto y sus hijos en vez de destruirlo
        cardGameObject.SetActive(false);

        // Acumular el tiempo de juego de la sesión actual
        accTime += DateTime.Now - lastUnpausedTime;
        lastUnpausedTime = DateTime.Now;
        // Cargar el menú de ranking en modo aditivo, sin cerrar la escena de juego
        SceneManager.LoadScene(scene, LoadSceneMode.Additive);
        EnsureSingleInstance<AudioListener>();
        EnsureSingleInstance<EventSystem>();
    }

    public void ResumeGame(string scene)
    {
        // Reanudar el juego: registrar el tiempo en el que se reanuda y activar el objeto
        lastUnpausedTime = DateTime.Now;
        cardGameObject.SetActive(true);
        // Unloads asynchronously, so the overlay's listener or EventSystem may still exist when
        // the checks below run.
        SceneManager.UnloadSceneAsync(scene);
        EnsureSingleInstance<AudioListener>();
        EnsureSingleInstance<EventSystem>();
    }

    /*
     *
     * Cambiar el idioma del juego 
     *
     */
    public void languageConfig()
    {
        // ---------
        // Obtener los title
        // ---------
        scoreAlign.scoreName = LocalizationManager.Instance.GetLocalizedText("management-align");
        scoreEmpower.scoreName = LocalizationManager.Instance.GetLocalizedText("management-empower");
        scoreEnergizer.scoreName = LocalizationManager.Instance.GetLocalizedText("management-energize");
        scoreKnowledge.scoreName = LocalizationManager.Instance.GetLocalizedText("management-develop");
        scoreGrowing.scoreName = LocalizationManager.Instance.GetLocalizedText("management-growth");
        // Find returns null if "HistoryRecordTitle" is not active in a loaded scene, and the
        // GetComponent call then throws.
        GameObject.Find("HistoryRecordTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("last-movement");

        // ---------
        // Obtener los texto de las cartas
        // ---------
        string storedLanguage = LocalizationManager.Instance.CurrentLanguage;
        if (storedLanguage == "es")
        {
            // cardText and the quotes hold the active language. They must be set here before
            // LoadCard copies cardText into the UI.
            currentCard.cardText = currentCard.cardTextES;
            cardText.text = currentCard.cardTextES;
            currentCard.rightQuote = currentCard.rightQuoteES;
            currentCard.leftQuote = currentCard.leftQuoteES;
        }
        else if (storedLanguage == "en")
        {
            currentCard.cardText = currentCard.cardTextEN;
            cardText.text = currentCard.cardTextEN;
            currentCard.rightQuote = currentCard.rightQuoteEN;
            currentCard.leftQuote = currentCard.leftQuoteEN;
        }
    }

    // Funcion para inicializar las variables en el manager
    private void InitializeScores()
    {
        scoreAlign = ScriptableObject.CreateInstance<Score>();
        scoreAlign.scoreName = "";
        scoreAlign.scoreValue = scores["Align"];

        scoreEmpower = ScriptableObject.CreateInstance<Score>();
        scoreEmpower.scoreName = "";
        scoreEmpower.scoreValue = scores["Empower"];

        scoreEnergizer = ScriptableObject.CreateInstance<Score>();
        scoreEnergizer.scoreName = "";
        scoreEnergizer.scoreValue = scores["Energize"];

        scoreKnowledge = ScriptableObject.CreateInstance<Score>();
        scoreKnowledge.scoreName = "";
        scoreKnowledge.scoreValue = scores["Knowledge"];

        scoreGrowing = ScriptableObject.CreateInstance<Score>();
        scoreGrowing.scoreName = "";
        scoreGrowing.scoreValue = scores["Growing"];
    }

    /// <summary>
    /// Muestra la citacion respectiva de la carta a medida que se mueve
    /// </summary>
    private void UpdateDialogue()
    {
        dialogue.color = textColor;
        actionBackground.color = actionBackgroundColor;
        // The quote follows the card's side of the screen: x above 0 shows rightQuote, and
        // everything else, including exactly 0, shows leftQuote.
        if (cardGameObject.transform.position.x > 0)
        {
            dialogue.text = currentCard.rightQuote;
        }
        else
        {
            dialogue.text = currentCard.leftQuote;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // movimiento de la carta
        if (Input.GetMouseButton(0) && mainCardController.isMouseOver)
        {
            // Mover la carta hacia la posición del mouse
            Vector2 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // The card follows the pointer only while the press started over it. The check is made
            // every frame, so a fast drag that leaves the card's collider releases it.
            cardGameObject.transform.position = mousePosition;

            // Rotar la carta en función de su posición horizontal
            cardGameObject.transform.eulerAngles = new Vector3(0, 0, cardGameObject.transform.position.x * fRotationCoefficient);

            // Only true on the first frame of a press, so the click plays once per grab.
            if (Input.GetMouseButtonDown(0) && mainCardController.isMouseOver)
            {
                audioSource.PlayOneShot(clickSound);
            }
        }
        else
        {
            // Calcular la oscilación (sube y baja)
            float oscillation = Mathf.Sin(Time.time * 2f) * 2f; // 2f = velocidad, 2f = amplitud
            Vector2 finalPosition = new Vector2(defaultPositionCard.x, defaultPositionCard.y + oscillation);
            // Restaurar la carta a su posición inicial con movimiento
            cardGameObject.transform.position = Vector2.MoveTowards(cardGameObject.transform.position, finalPosition, fMovingSpeed);
            cardGameObject.transform.eulerAngles = new Vector3(0, 0, 0);
        }

        // movimiento de los textos y los backgrounds
        textColor.a = Math.Min((Math.Abs(cardGameObject.transform.position.x) - fSideMargin) / divideValue, 1f);
        actionBackgroundColor.a = Math.Min((Math.Abs(cardGameObject.transform.position.x) - fSideMargin) / backgroundDivideValue, fTransparency);

        // Movimiento emocional de la carta y ejecución de continuación de las escenas
        // Margen derecho de la carta
        if (cardGameObject.transform.position.x > fSideTrigger)
        {
            direction = "right";
            if (Input.GetMouseButtonUp(0))
            {
                // The card's own Right() runs first, then the same card's values are logged, and
                // only then does the next card become current.
                currentCard.Right();
                LogCurrentCardDecision();
                NextCard();
            }
        } // Margen derecho antes de considerarlo como derecha del todo
        else if (cardGameObject.transform.position.x > fSideMargin)
        {
            direction = "none";
        } // Zona central de la carta
        else if (cardGameObject.transform.position.x > -fSideMargin)
        {
            direction = "none";
            textColor.a = 0;
        } // Margen izquierdo antes de la izquierda
        else if (cardGameObject.transform.position.x > -fSideTrigger)
        {
            direction = "none";
        } // Margen izquierdo 
        else
        {
            direction = "left";
            if (Input.GetMouseButtonUp(0))
            {
                currentCard.Left();
                LogCurrentCardDecision();
                NextCard();
            }
        }

        UpdateDialogue();
    }

    public void LoadCard(CardTutorial card)
    {
        // Cambiar el lenguaje de los textos de las cartas
        languageConfig();

        cardSpriteRender.sprite = card.sprite;
        characterName.text = card.characterName;
        cardText.text = card.cardText;
    }

    //--------------------------------
    // Nuevos métodos para el tiempo
    //--------------------------------

    // Ahora, GetElapsedTime devuelve el tiempo acumulado hasta ahora
    public TimeSpan GetElapsedTime()
    {
        // Includes the stretch still running; while paused by LoadSceneNoQuit (the card hidden)
        // the played time is all in accTime.
        currentGameTime = accTime + (cardGameObject.activeSelf ? DateTime.Now - lastUnpausedTime : TimeSpan.Zero);
        return currentGameTime;
    }

    public void NextCard()
    {
        // Buscar la posición de la carta actual en la lista de cartas cargadas
        int currentIndex = loadedCards.IndexOf(currentCard);

        // Si no estamos en la última carta, avanzamos a la siguiente
        if (currentIndex < loadedCards.Count - 1)
        {
            currentCard = loadedCards[currentIndex + 1];
            LoadCard(currentCard);
        }
        else
        {
            // Last card: the tutorial object is torn down and the game scene replaces everything
            // loaded.
            cardGameObject.SetActive(false);

            // Fin del tutorial: pasar a la escena de inicio del juego
            Instance = null;
            Destroy(gameObject);
            SceneManager.LoadScene("StartGame");
        }
    }

    /// <summary>
    /// Registrar las decisiones de las cartas
    /// </summary>
    private void LogCurrentCardDecision()
    {
        // crea un diccionario para guardar los scores
        Dictionary<string, int> cardImpactScore = new Dictionary<string, int>();
        // Only values of exactly ±5 or ±10 reach these lists.
        List<string> positiveChanges = new List<string>();
        List<string> negativeChanges = new List<string>();

        // valida el lado de la carta
        if (direction == "right")
        {
            // Evalua cada variable de la carta y agrega los score al diccionario en la variable del indice correspondiente
            CheckAndAddScore(currentCard.sAlignRight, scoreAlign.scoreName, cardImpactScore, positiveChanges, negativeChanges);
            CheckAndAddScore(currentCard.sEmpowerRight, scoreEmpower.scoreName, cardImpactScore, positiveChanges, negativeChanges);
            CheckAndAddScore(currentCard.sEnergizerRight, scoreEnergizer.scoreName, cardImpactScore, positiveChanges, negativeChanges);
            CheckAndAddScore(currentCard.sKnowledgeRight, scoreKnowledge.scoreName, cardImpactScore, positiveChanges, negativeChanges);
            CheckAndAddScore(currentCard.sGrowingRight, scoreGrowing.scoreName, cardImpactScore, positiveChanges, negativeChanges);

        }// Es el mismo proceso de arriba pero para la direccion izquierda
        else if (direction == "left")
        {
            CheckAndAddScore(currentCard.sAlignLeft, scoreAlign.scoreName, cardImpactScore, positiveChanges, negativeChanges);
            CheckAndAddScore(currentCard.sEmpowerLeft, scoreEmpower.scoreName, cardImpactScore, positiveChanges, negativeChanges);
            CheckAndAddScore(currentCard.sEnergizerLeft, scoreEnergizer.scoreName, cardImpactScore, positiveChanges, negativeChanges);
            CheckAndAddScore(currentCard.sKnowledgeLeft, scoreKnowledge.scoreName, cardImpactScore, positiveChanges, negativeChanges);
            CheckAndAddScore(currentCard.sGrowingLeft, scoreGrowing.scoreName, cardImpactScore, positiveChanges, negativeChanges);
        }

        // Muestra cuales fueron las métricas modificadas en la decision pasada, las positivas y las negativas
        historyRecordGood.text = string.Join(", ", positiveChanges);
        historyRecordBad.text = string.Join(", ", negativeChanges);

        int totalScore = 0;
        // The sound uses the sum of all nonzero values. For example, +5 and -10 give -5, so the
        // bad sound plays. A sum of 0 plays nothing.
        foreach (int score in cardImpactScore.Values)
        {
            totalScore += score;
        }

        if (totalScore != 0)
        { // Suena solo si la suma de las utilidades en la decision fueron distintas de 0
            if (totalScore > 0)
            { // si las decision fueron positivas suena el feliz
                audioSource.PlayOneShot(goodDecisionSound);
            }
            else
            { // si las decision fueron negativas suena otra cosa
                audioSource.PlayOneShot(badDecisionSound);
            }
        }
    }

    /// <summary>
    /// The key is the localized score name, so two scores with the same name, such as both ""
    /// before languageConfig runs, would overwrite each other and drop one value from the sum.
    /// </summary>
    private void CheckAndAddScore(int value, string name, Dictionary<string, int> dict, List<string> pos, List<string> neg)
    {
        if (value != 0)
        {
            dict[name] = value;
            // Solo se muestran en el historial las decisiones extremas (+/-5 y +/-10)
            if (value == 5 || value == 10) pos.Add($"+{value} {name}");
            else if (value == -5 || value == -10) neg.Add($"{value} {name}");
        }
    }

    /// <summary>
    /// Obtiene el Id de un nivel por su Name. Si no lo encuentra, devuelves -1
    /// </summary>
    /// <param name="levelName"></param>
    /// <returns>ID del nivel segun la base de datos</returns>
    public int GetLevelIdByName(string levelName)
    {
        using (IDbConnection conn = new SqliteConnection(connection))
        {
            conn.Open();
            using (IDbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT Id FROM Levels WHERE Name = @name";
                cmd.Parameters.Add(new SqliteParameter("@name", levelName));
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return reader.GetInt32(0);
                    }
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Crea la instancia del nivel que se cargo del momento en la vaariable para llevar la configuración de este
    /// </summary>
    /// <param name="levelId"></param>
    /// <returns>Retorna el nivel respectivo o null si no existe</returns>
    public Level getLevel(int levelId)
    {
        Level level = null;

        using (IDbConnection conn = new SqliteConnection(connection))
        {
            conn.Open();
            using (IDbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT Name FROM Levels WHERE Id = @LevelId";
                cmd.Parameters.Add(new SqliteParameter("@LevelId", levelId));

                using (IDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // A NULL name becomes "Unnamed Level" instead of throwing.
                        string name = reader.IsDBNull(0) ? "Unnamed Level" : reader.GetString(0);
                        // Ajusta según tus campos
                        level = new Level(levelId, name);
                    }
                    else
                    {
                        Debug.LogWarning($"[ResourceManager] No se encontró el nivel con Id = {levelId}");
                    }
                }
            }
        }

        return level;
    }

    /// <summary>
    /// Carga desde la base de datos las cartas asociadas a un nivel, en su orden
    /// </summary>
    /// <param name="levelId"></param>
    /// <returns>Lista de cartas del nivel</returns>
    public List<CardTutorial> LoadCardsForLevel(int levelId)
    {
        // Clears and refills the same list object the field points to, so earlier references to it
        // see the new cards.
        loadedCards.Clear();

        string sql = @"
            SELECT E.Id, E.Name, E.CharacterName, E.SpriteID,
                E.DialogueES, E.DialogueEN, E.AnswerRES, E.AnswerREN, E.AnswerLES, E.AnswerLEN,
                E.AlignScoreL, E.AlignScoreR, E.EmpowerScoreL, E.EmpowerScoreR,
                E.EnergizeScoreL, E.EnergizeScoreR, E.DevelopScoreL, E.DevelopScoreR,
                E.GrowthScoreL, E.GrowthScoreR
            FROM EventCards E
            INNER JOIN LevelEventCards L ON E.Id = L.IdCard
            WHERE L.IdLevel = @LevelId
            ORDER BY L.CardOrder";

        // 1. Extraemos toda la información necesaria dentro del bloque using
        using (IDbConnection conn = new SqliteConnection(connection))
        {
            conn.Open();
            using (IDbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.Parameters.Add(new SqliteParameter("@LevelId", levelId));

                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        CardTutorial card = ScriptableObject.CreateInstance<CardTutorial>();

                        // Obtener datos directamente del reader sin consultas adicionales.
                        card.cardID = reader.GetInt32(0);
                        // These text columns are read without a NULL check, so a NULL here throws.
                        card.cardName = reader.GetString(1);
                        card.characterName = reader.GetString(2);
                        card.sprite = LoadSpriteById(reader.GetInt32(3));
                        card.cardTextES = reader.GetString(4);
                        card.cardTextEN = reader.GetString(5);
                        card.rightQuoteES = reader.GetString(6);
                        card.rightQuoteEN = reader.GetString(7);
                        card.leftQuoteES = reader.GetString(8);
                        card.leftQuoteEN = reader.GetString(9);

                        // Asignación de valores numéricos manejando correctamente NULL o campos inválidos
                        card.sAlignLeft = reader.IsDBNull(10) ? 0 : (int.TryParse(reader.GetString(10), out int sAlignLeft) ? sAlignLeft : 0);
                        card.sEmpowerLeft = reader.IsDBNull(12) ? 0 : (int.TryParse(reader.GetString(12), out int sEmpowerLeft) ? sEmpowerLeft : 0);
                        card.sEnergizerLeft = reader.IsDBNull(14) ? 0 : (int.TryParse(reader.GetString(14), out int sEnergizerLeft) ? sEnergizerLeft : 0);
                        card.sKnowledgeLeft = reader.IsDBNull(16) ? 0 : (int.TryParse(reader.GetString(16), out int sKnowledgeLeft) ? sKnowledgeLeft : 0);
                        card.sGrowingLeft = reader.IsDBNull(18) ? 0 : (int.TryParse(reader.GetString(18), out int sGrowingLeft) ? sGrowingLeft : 0);

                        card.sAlignRight = reader.IsDBNull(11) ? 0 : (int.TryParse(reader.GetString(11), out int sAlignRight) ? sAlignRight : 0);
                        card.sEmpowerRight = reader.IsDBNull(13) ? 0 : (int.TryParse(reader.GetString(13), out int sEmpowerRight) ? sEmpowerRight : 0);
                        card.sEnergizerRight = reader.IsDBNull(15) ? 0 : (int.TryParse(reader.GetString(15), out int sEnergizerRight) ? sEnergizerRight : 0);
                        card.sKnowledgeRight = reader.IsDBNull(17) ? 0 : (int.TryParse(reader.GetString(17), out int sKnowledgeRight) ? sKnowledgeRight : 0);
                        card.sGrowingRight = reader.IsDBNull(19) ? 0 : (int.TryParse(reader.GetString(19), out int sGrowingRight) ? sGrowingRight : 0);

                        loadedCards.Add(card);
                    }
                }
            }
        }

        return loadedCards;
    }
    private Sprite LoadSpriteById(int spriteId)
    {
        // Buscar en los caché 
        if (spriteId >= 0 && spriteId < loadedSprites.Count && loadedSprites[spriteId] != null)
        {
            return loadedSprites[spriteId];
        }

        // si no está en el cache, realiza el proceso para cargarlo y le da siempre una direccion 
        using (IDbConnection conn = new SqliteConnection(connection))
        {
            conn.Open();
            using (IDbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT Path FROM Sprites WHERE Id = @SpriteId";
                cmd.Parameters.Add(new SqliteParameter("@SpriteId", spriteId));

                using (IDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        string path = reader.GetString(0);
                        Sprite sprite = Resources.Load<Sprite>(path);

                        // Al encontrarlo lo almacena en el caché siguiento el orden por el ID que está en la db
                        if (sprite != null)
                        {
                            while (loadedSprites.Count <= spriteId)
                            {
                                loadedSprites.Add(null);
                            }

                            loadedSprites[spriteId] = sprite;
                            return sprite;
                        }
                        else
                        {
                            Debug.LogError("Sprite not found at path: " + path);
                        }
                    }
                }
            }
        }

        return null;
    }
}
