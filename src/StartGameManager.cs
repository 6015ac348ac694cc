/*
 * Picks a random game from the SQLite database and shows its localized intro with a typewriter
 * effect and a bobbing image, then creates a play for it. Start builds the connection string,
 * assigns the two AudioSources, subscribes LanguageConfig to language changes, and selects the
 * game and its ordered levels before the first LanguageConfig call, which needs gameSelected.
 * StartGame checks the play name, inserts a Plays row and one PlaysLevels row per level, stores
 * the new id in PlayerPrefs and moves to the StartLevel scene after the click sound. The typing
 * coroutine, isTyping and fullTypingText are shared by TypeText and SkipTypingEffect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using Mono.Data.Sqlite;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;

public class StartGameManager : MonoBehaviour
{
    private AudioSource audioSource;
    private AudioSource sfxAudioSource;
    public TMP_InputField gameNameInput;
    public GameObject modalNotificationCanvas;
    public TMP_Text popupMessage;
    public GameObject closeButton;
    /// <summary>
    /// Connection string built in Start; each query method opens and disposes its own connection
    /// with it.
    /// </summary>
    private string connection;

    public TMP_Text storyTitle;
    public TMP_Text storyDescription;
    public SpriteRenderer storyImage;
    /// <summary>
    /// Chosen at random in Start; its Id drives the level query and the inserted play, and
    /// LanguageConfig replays its intro.
    /// </summary>
    private GameInitialInfo gameSelected;
    /// <summary>
    /// True only while TypeText is still adding characters; SkipTypingEffect does nothing when it
    /// is false.
    /// </summary>
    private bool isTyping = false;
    /// <summary>
    /// Rest position of the image; Update adds an offset to it each frame instead of accumulating,
    /// so the image does not drift.
    /// </summary>
    private Vector3 originalImagePosition;
    private Coroutine typingCoroutine;

    private List<GameInitialInfo> games = new List<GameInitialInfo>();
    /// <summary>
    /// Levels of gameSelected sorted by LevelOrder; StartGame takes the first as the play's
    /// starting level.
    /// </summary>
    private List<LevelGameOrder> levels = new List<LevelGameOrder>();
    /// <summary>
    /// Complete text of the current typing run, kept so SkipTypingEffect can show all of it at
    /// once.
    /// </summary>
    string fullTypingText = "";
    void Start()
    {
        string path = Path.Combine(Application.streamingAssetsPath, "GalviTraDB.db");
        connection = "URI=file:" + path;
        
        modalNotificationCanvas.SetActive(false);
        closeButton.SetActive(false);

        // Order of the components matters: the first AudioSource is the looping typing sound, the
        // second the click effect.
        AudioSource[] sources = GetComponents<AudioSource>();

        if (sources.Length >= 2)
        {
            audioSource = sources[0];       
            sfxAudioSource = sources[1];    
        }
        // Looping keeps the sound going for the whole reveal; TypeText or SkipTypingEffect stops
        // it.
        audioSource.loop = true;
        audioSource.playOnAwake = false;
        audioSource.volume = 0.2f;
        
        sfxAudioSource.playOnAwake = false;
        sfxAudioSource.volume = 0.2f;
      
        var currentLang = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(currentLang);
        LocalizationManager.Instance.OnLanguageChanged += LanguageConfig;

        // Must run before LanguageConfig, because LanguageConfig passes gameSelected to
        // ShowGameIntro.
        gameSelected = getGameRandomized();
        levels = getGameLevels(gameSelected.Id);
    
        LanguageConfig();

        // Update runs only after Start returns, so this value is set before the first bobbing
        // frame.
        originalImagePosition = storyImage.transform.position;   
    }

    void Update()
    {
        if (storyImage != null)
        {
            // The offset ranges from -2 to +2 units with one cycle about every 6.28 seconds; at
            // Time.time = 1.57 the image sits 2 units above its rest point.
            float newY = Mathf.Sin(Time.time * 1f) * 2f;
            storyImage.transform.position = originalImagePosition + new Vector3(0, newY, 0);
        }
    }

    /// <summary>
    /// Runs at the end of Start and again on each language change; besides the labels it restarts
    /// the intro so the text is retyped in the new language.
    /// </summary>
    public void LanguageConfig()
    {
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("title-game");
        GameObject.Find("GameScreenSubTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("start-game");
        GameObject.Find("ButtonBackText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-back");
        GameObject.Find("ButtonStartText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-start");
        // The appended "* " sits next to the field that ValidateForm requires to be non-blank.
        GameObject.Find("PlayNameText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("start-game-name") + "* ";
        GameObject.Find("PlayNameInputPlaceholder").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("start-game-name");
        GameObject.Find("InfoPlayNameText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("customized-cards-name-info");

        ShowGameIntro(gameSelected);

        // While the close button is hidden its label is left alone; ShowPopup sets it when the
        // button next appears.
        if (closeButton.activeSelf)
        {  
            GameObject.Find("ButtonCloseText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-close");
        }     
    }
    void OnDestroy()
    { 
        LocalizationManager.Instance.OnLanguageChanged -= LanguageConfig;
    }

    void ShowGameIntro(GameInitialInfo game)
    {
        storyTitle.text = game.Name;
        // Any language code other than "en" shows the Spanish text.
        string textToShow = (LocalizationManager.Instance.CurrentLanguage == "en")
            ? game.TextEN
            : game.TextES;

        // Stopping the previous run keeps two coroutines from appending into the same text after a
        // language change.
        if (typingCoroutine != null)
        {
            StopCoroutine(typingCoroutine);
        }
        
        // Starts the looping typing sound; it stops when the last character is added or the effect
        // is skipped.
        audioSource.Play();
        // At 0.05 s per character, a 200-character text takes about 10 seconds to reveal.
        typingCoroutine = StartCoroutine(TypeText(textToShow, storyDescription, 0.05f));
    
        if (!string.IsNullOrEmpty(game.Imagen))
        {
            // A missing resource gives a null sprite rather than an exception; the catch logs
            // anything that does throw and keeps the previous sprite.
            try
            {
                storyImage.sprite = LoadSpriteFromPath(game.Imagen);
            }
            catch (Exception e)
            {
                Debug.LogWarning("No se pudo cargar la imagen: " + e.Message);
            }
        }
    }

    /// <summary>
    /// Refills games with every row of the Games table; clearing first keeps repeated calls from
    /// piling up duplicates.
    /// </summary>
    private void LoadGames()
    {
        games.Clear();
        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();
            using (IDbCommand dbCommand = dbConnection.CreateCommand())
            {
                dbCommand.CommandText = "SELECT Id, Name, TextEs, TextEn, Imagen FROM Games";

                using (IDataReader reader = dbCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Columns are read by position, so these indexes must follow the SELECT
                        // order: Id, Name, TextEs, TextEn, Imagen.
                        int id = reader.GetInt32(0);
                        string name = reader.GetString(1);
                        string textEs = reader.GetString(2);
                        string textEN = reader.GetString(3);
                        string imagen = reader.GetString(4);

                        games.Add(new GameInitialInfo(id, name, textEs, textEN, imagen));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reloads all games from the database on every call and picks one uniformly; returns null when
    /// the table is empty.
    /// </summary>
    public GameInitialInfo getGameRandomized()
    {
        LoadGames();

        if (games.Count == 0)
        {
            return null;
        }

        // Next(n) returns 0 to n-1, so with 3 games the index is 0, 1 or 2.
        int index = new System.Random().Next(games.Count);
        return games[index];
    }

    /// <summary>
    /// Returns the level ids of one game sorted by LevelOrder ascending, or an empty list when the
    /// game has no rows; the id goes in as a parameter, not as SQL text.
    /// </summary>
    public List<LevelGameOrder> getGameLevels(int gameSelectedId)
    {
        List<LevelGameOrder> levelsInfo = new List<LevelGameOrder>();

        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();
            using (IDbCommand dbCommand = dbConnection.CreateCommand())
            {
                dbCommand.CommandText = "SELECT IdLevel, LevelOrder FROM GamesLevels WHERE IdGame = @IdGame ORDER BY LevelOrder";
                dbCommand.Parameters.Add(new SqliteParameter("@IdGame", gameSelectedId));

                using (IDataReader reader = dbCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int idLevel = reader.GetInt32(0);
                        int levelOrder = reader.GetInt32(1);

                        levelsInfo.Add(new LevelGameOrder(idLevel, levelOrder));
                    }
                }
            }
        }
        return levelsInfo;
    }

    /// <summary>
    /// Button handler: on a valid form it writes the play and its level rows on a single connection
    /// and passes the new id to LoadGame.
    /// </summary>
    public void StartGame()
    {
        if (!ValidateForm()) 
        {
            return;
        }

        // Falls back to user id 1 when no LoggedInUserId has been stored.
        int idUser = PlayerPrefs.GetInt("LoggedInUserId", 1);
        string playName = gameNameInput.text;
        DateTime startDate = DateTime.Now;
        int playId = 0;
        // Because levels is ordered by LevelOrder, index 0 is the lowest-ordered level, saved as
        // the level where the play starts.
        int firstLevelId = levels[0].Id;
        
        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();

            using (IDbCommand cmd = dbConnection.CreateCommand())
            {
                // Both statements run in one command on one connection, so last_insert_rowid()
                // returns the Id of the row just inserted, which ExecuteScalar reads.
                cmd.CommandText = @"
                    INSERT INTO Plays (IdUser, IdGame, Name, CreatedAt, GameTime, IdCurrentLevel)
                    VALUES (@IdUser, @IdGame, @PlayName, @StartDate, @GameTime, @IdCurrentLevel);
                    SELECT last_insert_rowid();
                ";

                cmd.Parameters.Add(new SqliteParameter("@IdUser", idUser));
                cmd.Parameters.Add(new SqliteParameter("@IdGame", gameSelected.Id));
                cmd.Parameters.Add(new SqliteParameter("@PlayName", playName));
                // The start time is stored as text with a 24-hour clock, and GameTime starts at
                // "00:00:00".
                cmd.Parameters.Add(new SqliteParameter("@StartDate", startDate.ToString("yyyy-MM-dd HH:mm:ss")));
                cmd.Parameters.Add(new SqliteParameter("@GameTime", "00:00:00"));
                cmd.Parameters.Add(new SqliteParameter("@IdCurrentLevel", firstLevelId));

                int newPlayId = Convert.ToInt32(cmd.ExecuteScalar());
                playId = newPlayId;
                // Adds one PlaysLevels row for each level of the game, linking all of them to the
                // new play.
                foreach(var level in levels)
                {
                    // A new command per level keeps parameters from one iteration out of the next.
                    using (IDbCommand cmdPlayLevel = dbConnection.CreateCommand())
                    {
                        cmdPlayLevel.CommandText = @"
                            INSERT INTO PlaysLevels (IdPlay, IdLevel)
                            VALUES (@IdPlay, @IdLevel)
                        ";

                        cmdPlayLevel.Parameters.Add(new SqliteParameter("@IdPlay", newPlayId));
                        cmdPlayLevel.Parameters.Add(new SqliteParameter("@IdLevel", level.Id));
                        cmdPlayLevel.ExecuteNonQuery();
                    }
                }
            }
        }
        LoadGame(playId);
    }

    /// <summary>
    /// StartLevelManager reads the id back from PlayerPrefs under the same "CurrentPlayId" key.
    /// </summary>
    public void LoadGame(int playId)
    {
        Debug.Log("playId" + playId);
        PlayerPrefs.SetInt("CurrentPlayId", playId);
        LoadScene("StartLevel");
    }

    /// <summary>
    /// Checks in order and stops at the first failure: a blank name is rejected before any database
    /// query, then a name already used in Plays; each failure opens its popup.
    /// </summary>
    bool ValidateForm()
    {
        if (string.IsNullOrWhiteSpace(gameNameInput.text))
        {
            ShowPopup("ErrorEmptyFields");
            return false;
        }
        if (!IsPlayNameUnique(gameNameInput.text))
        {
            ShowPopup("ErrorPlayNameExists");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Uniqueness covers every row in Plays, regardless of user, and uses SQLite's = comparison on
    /// the stored name.
    /// </summary>
    private bool IsPlayNameUnique(string playName)
    {
        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();
            using (IDbCommand dbCommand = dbConnection.CreateCommand())
            {
                dbCommand.CommandText = "SELECT COUNT(*) FROM Plays WHERE Name = @PlayName";
                dbCommand.Parameters.Add(new SqliteParameter("@PlayName", playName));

                int count = Convert.ToInt32(dbCommand.ExecuteScalar());
                // A single existing row with this name makes it non-unique.
                return count == 0; 
            }
        }
    }

    /// <summary>
    /// An unknown type leaves the message empty, the color white and the close button hidden, but
    /// the modal still opens.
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
            case "ErrorPlayNameExists":
                message = LocalizationManager.Instance.GetLocalizedText("start-game-error-name-exists");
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
        
        // The canvas must be active before the close label below can be found.
        if (modalNotificationCanvas != null)
        {
            modalNotificationCanvas.SetActive(true);
        }

        // Set once the popup is shown, since Find skips inactive objects.
        if (closeButton.activeInHierarchy)
        {
            GameObject.Find("ButtonCloseText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-close");
        }
    }
    private void PlayButtonSound()
    {
        sfxAudioSource.Play();
    }

    /// <summary>
    /// Plays the click and hides the modal and its close button; nothing happens when the canvas
    /// reference is unset.
    /// </summary>
    public void ClosePopup()
    {
        if (modalNotificationCanvas != null)
        {
            PlayButtonSound();
            modalNotificationCanvas.SetActive(false);
            closeButton.SetActive(false);
        }
    }

    /// <summary>
    /// The scene load runs in a coroutine so the click sound can finish first.
    /// </summary>
    public void LoadScene(string scene)
    {
        StartCoroutine(PlaySoundAndLoadScene(scene));
    }
    private IEnumerator PlaySoundAndLoadScene(string sceneName)
    {
        if (sfxAudioSource != null)
        {
            sfxAudioSource.Play();
            // Waits the clip's full length in seconds; loading the new scene afterwards replaces
            // this one.
            yield return new WaitForSeconds(sfxAudioSource.clip.length);
        }
        SceneManager.LoadScene(sceneName);
    }
    /// <summary>
    /// The path is relative to a Resources folder and has no file extension, as Resources.Load
    /// expects.
    /// </summary>
    private Sprite LoadSpriteFromPath(string path)
    {
        return Resources.Load<Sprite>(path);
    }

    /// <summary>
    /// Adds one character every typingSpeed seconds, so the reveal time grows with text length;
    /// setting fullTypingText and isTyping first lets SkipTypingEffect finish the text at any
    /// moment.
    /// </summary>
    private IEnumerator TypeText(string fullText, TMP_Text targetText, float typingSpeed = 0.03f)
    {
        fullTypingText = fullText;
        isTyping = true;
        targetText.text = "";

        foreach (char letter in fullText.ToCharArray())
        {
            // Each += builds a new string and assigns it, so the label redraws with one more
            // character.
            targetText.text += letter;
            yield return new WaitForSeconds(typingSpeed);
        }

        isTyping = false;

        if (audioSource.isPlaying)
        {
            audioSource.Stop();
        }
    }

    /// <summary>
    /// Does nothing once typing has ended; otherwise it stops the coroutine, shows the whole text
    /// and stops the sound, giving the same end state as TypeText.
    /// </summary>
    public void SkipTypingEffect()
    {
        if (isTyping && typingCoroutine != null)
        {
            StopCoroutine(typingCoroutine);
            storyDescription.text = fullTypingText;
            
            isTyping = false;
            if (audioSource.isPlaying)
            {
                audioSource.Stop();
            }
        }
    }


}

/// <summary>
/// Data for one Games row: the intro text in Spanish and English and a Resources path for its
/// image.
/// </summary>
public class GameInitialInfo
{
    public int Id;
    public string Name;
    public string TextES;
    public string TextEN;
    public string Imagen;

    public GameInitialInfo(int id, string name, string textEs, string textEN, string imagen)
    {
        Id = id;
        Name = name;
        TextES = textEs;
        TextEN = textEN;
        Imagen = imagen;
    }
}
/// <summary>
/// Level id paired with its place in the game's order, as read from GamesLevels.
/// </summary>
public class LevelGameOrder
{
    public int Id;
    public int Order;

    public LevelGameOrder(int id, int order)
    {
        Id = id;
        Order = order;
    }
}
