/*
 * Runs one level of a card-swiping game. Awake restores the saved play, level, scores, current
 * card and play time through ResourceManager. Update then lets the player drag the card, and
 * commits a left or right choice when the card is released past fSideTrigger. Each choice is
 * logged and shown as good and bad history, and plays a sound when its total impact is not zero.
 * NextCard steps through the level's cards; after the last one it saves scores and time and loads
 * LevelRanking. Play time is accTime plus the running stretch since lastUnpausedTime, and
 * LoadSceneNoQuit and ResumeGame stop and restart that clock around an additive pause scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using System.Collections.Generic;
using System;
using UnityEngine.EventSystems;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake. ExitToMainMenu, ReloadLevel and NextCard clear it before destroying
    /// this object, so a GameManager in the next loaded scene finds the slot empty.
    /// </summary>
    public static GameManager Instance { get; private set; }

    void Awake()
    {
        // A second copy is destroyed and returns at once, so none of the steps below runs for it.
        if (Instance == null)
        {
            Instance = this;
            // DontDestroyOnLoad keeps this object across scene loads, which is why every exit path
            // destroys it by hand.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        // The clock starts here, so time spent in the rest of Awake already counts toward the
        // level.
        lastUnpausedTime = System.DateTime.Now;

        EnsureSingleInstance<AudioListener>();
        EnsureSingleInstance<EventSystem>();

        string savedLanguage = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(savedLanguage);

        // languageConfig re-runs on each language change; OnDestroy removes the handler again.
        LocalizationManager.Instance.OnLanguageChanged += languageConfig;

        resourceManager = FindObjectOfType<ResourceManager>();

        // With no saved key the play id defaults to 1.
        playId = PlayerPrefs.GetInt("CurrentPlayId", 1);
        currentPlay = resourceManager.LoadCurrentPlay(playId);
        currentLevel = resourceManager.getLevel(currentPlay.IdCurrentLevel);

        int nextLevelId = resourceManager.GetNextLevelId(playId);

        bool gameFinished = PlayerPrefs.GetInt("GameFinished", 0) == 1;
        // The current level's progress is reset only when there is no next level (-1) and the
        // GameFinished flag is 1. This happens before the cards, scores and card id are read
        // below, so they come from the reset data. In every other case both finish keys are
        // removed.
        if (nextLevelId == -1 && gameFinished)
        {
            resourceManager.ResetCurrentLevelProgress(playId, currentLevel.Id);
        }
        else
        {
            PlayerPrefs.DeleteKey("GameFinished");
            PlayerPrefs.DeleteKey("LastLevelTime");
        }

        // These loads all depend on currentLevel.Id, so currentLevel must be set first.
        loadedCards = resourceManager.LoadCardsForLevel(currentLevel.Id);

        scores = resourceManager.LoadCurrentScores(playId, currentLevel.Id);

        // Must run before LoadCard, because LoadCard's languageConfig call writes scoreName on
        // these Score objects.
        InitializeScores();

        int idCurrentCard = resourceManager.GetCurrentCardId(playId, currentLevel.Id);

        // A stored card id of 0 means start at the first card, and an id not found in the level
        // also falls back to it. Both cases need at least one loaded card.
        if (idCurrentCard == 0)
        {
            currentCard = loadedCards[0];
        }
        else
        {
            currentCard = loadedCards.Find(card => card.cardID == idCurrentCard);

            if (currentCard == null)
            {
                currentCard = loadedCards[0];
            }
        }

        // LoadCard's languageConfig call works on the static currentCard, which is assigned just
        // above.
        LoadCard(currentCard);
        levelName.text = currentLevel.Name;

        // The saved time is read after the clock started at the top of Awake, so GetElapsedTime
        // adds the saved time to the new stretch.
        accTime = resourceManager.GetCurrentLevelPlayTime(playId, currentLevel.Id);


        // overwrite: true makes this level's log file start afresh with the level name.
        LevelLogger.LogLevelStart(playId, currentLevel.Id, currentLevel.Name, overwrite: true);

        historyRecordGood.text = "";
        historyRecordBad.text = "";

        initialCardPosition = cardGameObject.transform.position;

        // GetElapsedTime counts live time only while this card object is active.
        cardGameObject.SetActive(true);
    }

    public void ExitToMainMenu()
    {
        Instance = null;
        Destroy(gameObject);

        // A non-additive load replaces every loaded scene, including an open pause scene.
        SceneManager.LoadScene("MainMenu");
    }

    /// <summary>
    /// Keeps only the first found component of type T. EventSystems are disabled rather than
    /// destroyed; other types lose only that component.
    /// </summary>
    private void EnsureSingleInstance<T>() where T : Component
    {
        T[] instances = FindObjectsOfType<T>();
        if (instances.Length > 1)
        {
            // Index 0 is kept; with one instance or none, nothing changes.
            for (int i = 1; i < instances.Length; i++)
            {
                if (typeof(T) == typeof(UnityEngine.EventSystems.EventSystem))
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

    public void RestartLevel()
    {
        // Progress is reset before the reload, so the new Awake reads the reset card and scores
        // rather than the saved ones.
        resourceManager.ResetCurrentLevelProgress(playId, currentLevel.Id);
        ReloadLevel();
    }
    
    public void ReloadLevel()
    {
        // Closes the additive pause scene; reloading the game scene then creates a fresh
        // GameManager.
        SceneManager.UnloadSceneAsync("PauseMenu");
        Instance = null;
        Destroy(gameObject);
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    void OnDestroy()
    {
        // LocalizationManager may already be destroyed here; the check avoids touching it then.
        if (LocalizationManager.Instance != null)
        {
            LocalizationManager.Instance.OnLanguageChanged -= languageConfig;
        }
    }

    private void PlayButtonSound()
    {
        audioSource.PlayOneShot(buttonClickSound);
    }

    public void LoadSceneNoQuit(string scene)
    {
        PlayButtonSound();

        PlayerPrefs.SetString("PreviousScene", SceneManager.GetActiveScene().name);

        PlayerPrefs.Save();
        // Hiding the card stops GetElapsedTime from adding live time while the pause scene is up.
        cardGameObject.SetActive(false);
        // Time played since the last resume is banked into accTime before the pause scene opens,
        // and its start moves to now so the stretch is not counted twice.
        accTime = System.DateTime.Now - lastUnpausedTime + accTime;
        lastUnpausedTime = System.DateTime.Now;
        // The load is additive, so this scene and its state stay loaded under the pause scene;
        // ResumeGame unloads it by name.
        SceneManager.LoadScene(scene, LoadSceneMode.Additive);

        EnsureSingleInstance<AudioListener>();
        EnsureSingleInstance<EventSystem>();
    }

    public void ResumeGame(string scene)
    {
        // Restarting the clock at now keeps pause time out of the count, since LoadSceneNoQuit
        // already banked the time before the pause.
        lastUnpausedTime = System.DateTime.Now;
        cardGameObject.SetActive(true);
        SceneManager.UnloadSceneAsync(scene);

        EnsureSingleInstance<AudioListener>();
        EnsureSingleInstance<EventSystem>();
    }

    /// <summary>
    /// Runs on every language change and from LoadCard. It fills the five score names from
    /// localization keys. For "es" or "en" it copies that language's text and quotes into
    /// currentCard's working fields; any other language leaves the card text unchanged. It needs an
    /// active object named HistoryRecordTitle that has a TMP_Text.
    /// </summary>
    public void languageConfig()
    {
        scoreAlign.scoreName = LocalizationManager.Instance.GetLocalizedText("management-align");
        scoreEmpower.scoreName = LocalizationManager.Instance.GetLocalizedText("management-empower");
        scoreEnergizer.scoreName = LocalizationManager.Instance.GetLocalizedText("management-energize");
        scoreKnowledge.scoreName = LocalizationManager.Instance.GetLocalizedText("management-develop");
        scoreGrowing.scoreName = LocalizationManager.Instance.GetLocalizedText("management-growth");

        GameObject.Find("HistoryRecordTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("last-movement");

        string currentLanguage = LocalizationManager.Instance.CurrentLanguage;
        if (currentLanguage == "es") {
            // Overwriting cardText and both quotes on the card object is what makes UpdateDialogue
            // and LoadCard show the chosen language.
            currentCard.cardText = currentCard.cardTextES;
            cardText.text = currentCard.cardTextES;
            currentCard.rightQuote = currentCard.rightQuoteES;
            currentCard.leftQuote = currentCard.leftQuoteES;
        } else if (currentLanguage == "en") {
            currentCard.cardText = currentCard.cardTextEN;
            cardText.text = currentCard.cardTextEN;
            currentCard.rightQuote = currentCard.rightQuoteEN;
            currentCard.leftQuote = currentCard.leftQuoteEN;
        }
    }

    /// <summary>
    /// Each score becomes a fresh runtime ScriptableObject that replaces the static one, so other
    /// scripts reading GameManager's statics see this level's values. The indexers need all five
    /// keys in scores, and the names stay empty until languageConfig fills them.
    /// </summary>
    private void InitializeScores() {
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

    private void UpdateDialogue() {
        dialogue.color = textColor;
        actionBackground.color = actionBackgroundColor;

        // The card's side picks the quote, with x of 0 counting as left; the alpha values set in
        // Update decide how visible it is.
        if (cardGameObject.transform.position.x > 0) {
            dialogue.text = currentCard.rightQuote;
        } else {
            dialogue.text = currentCard.leftQuote;
        }
    }

    void Update()
    {
    // While the left button is held over the card, the card follows the cursor; otherwise it
    // drifts back to its rest spot.
    if (Input.GetMouseButton(0) && mainCardController.isMouseOver)
    {
        Vector2 screenCoordinates = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        cardGameObject.transform.position = screenCoordinates;

        // Tilt grows with distance from x = 0: with fRotationCoefficient -5, x = 2 gives -10
        // degrees.
        cardGameObject.transform.eulerAngles = new Vector3(0f, 0f, cardGameObject.transform.position.x * fRotationCoefficient);

        if (Input.GetMouseButtonDown(0) && mainCardController.isMouseOver)
            {
                audioSource.PlayOneShot(clickSound);
            }
    }
    else
    {
        // Bobs by up to 2 units above and below the rest height, with a period of about 3.14
        // seconds (sin of 2t).
        float floatOffset = Mathf.Sin(Time.time * 2f) * 2f;

        Vector2 targetPosition = new Vector2(defaultPositionCard.x, defaultPositionCard.y + floatOffset);

        // fMovingSpeed is a distance per frame, because it is not scaled by Time.deltaTime.
        cardGameObject.transform.position = Vector2.MoveTowards(cardGameObject.transform.position, targetPosition, fMovingSpeed);

        cardGameObject.transform.eulerAngles = new Vector3(0f, 0f, 0f);
    }
        // Alpha rises from 0 at fSideMargin. With fSideMargin 1 and divideValue 2, x = 2 gives (2
        // - 1) / 2 = 0.5, and x = 4 is capped at 1. The background alpha is capped at
        // fTransparency instead.
        textColor.a = Math.Min((Math.Abs(cardGameObject.transform.position.x) - fSideMargin) / divideValue, 1);
        actionBackgroundColor.a = Math.Min((Math.Abs(cardGameObject.transform.position.x) - fSideMargin) / backgroundDivideValue, fTransparency);

        // The bands assume fSideTrigger > fSideMargin > 0. A choice commits only on the frame the
        // button is released beyond a trigger. On that frame the button is no longer held, so the
        // else branch above has already moved the card one step back toward rest before this test.
        if (cardGameObject.transform.position.x > fSideTrigger) {
            direction = "right";
            if (Input.GetMouseButtonUp(0)) {
                currentCard.Right();
                // Logging reads the static direction, which was set just above in this frame.
                LogCurrentCardDecision();
                NextCard();
            }
        } else if (cardGameObject.transform.position.x > fSideMargin) {
            direction = "none";
        } else if (cardGameObject.transform.position.x > -fSideMargin) {
            direction = "none";
            // Inside the central margin the computed alpha is negative, so it is forced to 0 here.
            textColor.a = 0;
        } else if (cardGameObject.transform.position.x > -fSideTrigger) {
            direction = "none";
        } else {
            direction = "left";
            if (Input.GetMouseButtonUp(0)) {
                currentCard.Left();
                LogCurrentCardDecision();
                NextCard();
            }
        }

        UpdateDialogue();
    }

    /// <summary>
    /// Sprite, name and text come from the parameter, but languageConfig works on the static
    /// currentCard, so callers set currentCard to the same card first.
    /// </summary>
    public void LoadCard (Card card) {
        languageConfig();

        cardSpriteRender.sprite = card.sprite;
        characterName.text = card.characterName;
        cardText.text = card.cardText; 
    }

    public TimeSpan GetElapsedTime()
    {
        // While paused (the card hidden by LoadSceneNoQuit) the played time is all in accTime.
        currentGameTime = accTime + (cardGameObject.activeSelf ? System.DateTime.Now - lastUnpausedTime : TimeSpan.Zero); //tiempo total transcurrido
        return currentGameTime;
    }

    public void NextCard() {
        // IndexOf returns -1 for a card not in the list, which then loads loadedCards[0].
        int currentIndex = loadedCards.IndexOf(currentCard);

        // With 10 cards, index 9 is the last one and ends the level.
        if (currentIndex < loadedCards.Count - 1)
        {
            currentCard = loadedCards[currentIndex + 1];
            LoadCard(currentCard);
        }
        else
        {
            TimeSpan currentTime = Instance.GetElapsedTime();

            // Final scores and time are saved through ResourceManager before this object is
            // destroyed.
            resourceManager.SaveScores(playId, currentLevel.Id, 0, scoreAlign.scoreValue, scoreEmpower.scoreValue, scoreEnergizer.scoreValue, scoreKnowledge.scoreValue, scoreGrowing.scoreValue, currentTime);

            // The "hh" format shows only the hours part of the TimeSpan, so whole days drop out:
            // 25 hours shows as 01.
            PlayerPrefs.SetString("LastLevelTime", currentTime.ToString(@"hh\:mm\:ss"));

            PlayerPrefs.Save();

            cardGameObject.SetActive(false);

            // Cleared before Destroy, as on the other exit paths.
            Instance = null;
            Destroy(gameObject);

            SceneManager.LoadScene("LevelRanking");
        }
    }

    public string GetCurrentLevelName()
    {
        if(currentLevel != null)
        {
            return currentLevel.Name;
        }
        // Fallback text is returned when no level has been loaded.
        return "Nivel Desconocido";
    }

    public string GetCurrentPlayName()
    {
        if(currentPlay != null)
        {
            return currentPlay.Name;
        }
        return "Partida Desconocida";
    }

    public void SaveCurrentGame(string saveName)
    {
        // Saving under the current play's name overwrites that play. Any other name creates a new
        // play through SaveNewCurrentGame, which becomes current both here and in PlayerPrefs, so
        // a later Awake loads it.
        if (saveName == currentPlay.Name)
        {
            resourceManager.SaveCurrentGame(playId, currentLevel.Id, currentCard.cardID, scoreAlign.scoreValue, scoreEmpower.scoreValue, scoreEnergizer.scoreValue, scoreKnowledge.scoreValue, scoreGrowing.scoreValue, GetElapsedTime());
        }
        else
        {
            int newPlayId = resourceManager.SaveNewCurrentGame(playId, saveName, currentLevel.Id, currentCard.cardID, scoreAlign.scoreValue, scoreEmpower.scoreValue, scoreEnergizer.scoreValue, scoreKnowledge.scoreValue, scoreGrowing.scoreValue, GetElapsedTime());

            PlayerPrefs.SetInt("CurrentPlayId", newPlayId);
            PlayerPrefs.Save();

            playId = newPlayId;
            currentPlay = resourceManager.LoadCurrentPlay(newPlayId);
        }
    }

    public string GetElapsedTimeFormatted()
    {
        TimeSpan elapsedTime = GetElapsedTime();
        // As with LastLevelTime, only the hours part is shown, so days drop out.
        return string.Format("{0:D2}:{1:D2}:{2:D2}", elapsedTime.Hours, elapsedTime.Minutes, elapsedTime.Seconds);
    }


    private void LogCurrentCardDecision()
    {
        string currentLanguage = LocalizationManager.Instance.CurrentLanguage;


        string answer = "";
        // This local dictionary shadows the scores field, so the level's loaded scores are not
        // touched. It gathers the chosen side's nonzero impacts, keyed by localized score name.
        Dictionary<string, int> scores = new Dictionary<string, int>();
        List<string> goodHistoryItems = new List<string>();
        List<string> badHistoryItems = new List<string>();

        if (direction == "right")
        {
            // The answer is read straight from the ES or EN quote; any language other than "es"
            // gets the English one.
            answer = currentLanguage == "es" ? currentCard.rightQuoteES : currentCard.rightQuoteEN;
            CheckAndAddScore(currentCard.sAlignRight, scoreAlign.scoreName, scores, goodHistoryItems, badHistoryItems);
            CheckAndAddScore(currentCard.sEmpowerRight, scoreEmpower.scoreName, scores, goodHistoryItems, badHistoryItems);
            CheckAndAddScore(currentCard.sEnergizerRight, scoreEnergizer.scoreName, scores, goodHistoryItems, badHistoryItems);
            CheckAndAddScore(currentCard.sKnowledgeRight, scoreKnowledge.scoreName, scores, goodHistoryItems, badHistoryItems);
            CheckAndAddScore(currentCard.sGrowingRight, scoreGrowing.scoreName, scores, goodHistoryItems, badHistoryItems); 
        }
        else if (direction == "left")
        {
            answer = currentLanguage == "es" ? currentCard.leftQuoteES : currentCard.leftQuoteEN;
            CheckAndAddScore(currentCard.sAlignLeft, scoreAlign.scoreName, scores, goodHistoryItems, badHistoryItems);
            CheckAndAddScore(currentCard.sEmpowerLeft, scoreEmpower.scoreName, scores, goodHistoryItems, badHistoryItems);
            CheckAndAddScore(currentCard.sEnergizerLeft, scoreEnergizer.scoreName, scores, goodHistoryItems, badHistoryItems);
            CheckAndAddScore(currentCard.sKnowledgeLeft, scoreKnowledge.scoreName, scores, goodHistoryItems, badHistoryItems);
            CheckAndAddScore(currentCard.sGrowingLeft, scoreGrowing.scoreName, scores, goodHistoryItems, badHistoryItems);
        }

        LevelLogger.LogCardEvent(playId, currentLevel.Id, currentCard.cardID, currentCard.cardText, answer, scores);

        // Each choice replaces the history text rather than adding to it.
        historyRecordGood.text = string.Join(", ", goodHistoryItems);
        historyRecordBad.text = string.Join(", ", badHistoryItems);

        // Example: +5 Align and -10 Energize sum to -5, so the bad-decision sound plays; a sum of
        // 0 plays nothing.
        int totalImpact = 0;
        foreach (var score in scores.Values)
        {
            totalImpact += score;
        }

        if (totalImpact != 0)
        {
            if (totalImpact > 0)
            {
                audioSource.PlayOneShot(goodDecisionSound);
            }
            else
            {
                audioSource.PlayOneShot(badDecisionSound);
            }
        }
    }

    /// <summary>
    /// Any nonzero value goes into dict, but only ±5 and ±10 appear in the history lists. A value
    /// such as 3 still counts toward the sound's total without being shown.
    /// </summary>
    private void CheckAndAddScore(int value, string name, Dictionary<string, int> dict, List<string> posList, List<string> negList)
    {
        if (value != 0)
        {
            dict[name] = value;
            if (value == 5 || value == 10)
            {
                // Positive values get an explicit "+", while negative ones already carry their
                // "-".
                posList.Add($"+{value} {name}");
            }
            else if (value == -5 || value == -10)
            {
                negList.Add($"{value} {name}");
            }
        }
    }

    /// <summary>
    /// maxValue is the divisor for the bar fills and, together with minValue, the clamp range for
    /// the averaged total.
    /// </summary>
    public static int maxValue = 100; 
    public static int minValue = 0;   
    /// <summary>
    /// The five Score objects and currentCard are static so other scripts can read them directly;
    /// InitializeScores replaces the Score objects.
    /// </summary>
    public static Score scoreAlign;      
    public static Score scoreEmpower;
    public static Score scoreEnergizer;
    public static Score scoreKnowledge;
    public static Score scoreGrowing;
    public GameObject cardGameObject;
    public CardController mainCardController;
    public SpriteRenderer cardSpriteRender;
    /// <summary>
    /// Rest position the card drifts back to when it is not being dragged.
    /// </summary>
    public Vector2 defaultPositionCard;
    public SpriteRenderer actionBackground;
    public ResourceManager resourceManager; 

    public TMP_Text dialogue; 
    public TMP_Text cardText; 
    public TMP_Text levelName; 
    public TMP_Text characterName; 
    private int playId; 
    private Level currentLevel;
    private Play currentPlay;

    private List<Card> loadedCards;
    static public Card currentCard;

    private Dictionary<string, int> scores;

    public Color textColor;
    public Color actionBackgroundColor;
    public float fMovingSpeed;
    /// <summary>
    /// An x beyond ±fSideTrigger selects a side; within ±fSideMargin the dialogue is hidden.
    /// </summary>
    public float fSideTrigger; 
    public float fSideMargin; 
    public float divideValue; 
    public float backgroundDivideValue; 
    public float fTransparency = 0.9f; 
    public float fRotationCoefficient; 
    /// <summary>
    /// Holds "right", "left" or "none", rewritten every Update and read by LogCurrentCardDecision
    /// and InterfaceManager.
    /// </summary>
    public static string direction; 
    private TimeSpan accTime;    //tiempo acumulado
    private DateTime lastUnpausedTime;  //ultimo tiempo que no estuvo en pausa
    private TimeSpan currentGameTime;   //tiempo total transcurrido
    
    public TMP_Text historyRecordGood; 
    public TMP_Text historyRecordBad; 

    public AudioSource audioSource;
    public AudioClip clickSound;
    public AudioClip goodDecisionSound;
    public AudioClip badDecisionSound;
    public AudioClip buttonClickSound;

    private Vector2 initialCardPosition;
}
