/*
 * Shows the intro of the active play's current level, then moves to the MainGame scene. Start
 * builds the connection string, assigns the two AudioSources, subscribes LanguageConfig to
 * language changes, and finds the level in two queries: the play id saved under "CurrentPlayId"
 * gives Plays.IdCurrentLevel, which gives the Levels row. LanguageConfig sets the labels and calls
 * ShowLevelIntro, which types the localized text with a looping sound and loads the image that
 * Update keeps bobbing.
 */
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine;
using System.IO;
using Mono.Data.Sqlite;
using System.Data;
using System.Collections;

public class StartLevelManager : MonoBehaviour
{
    private AudioSource audioSource;
    private AudioSource sfxAudioSource;
    private string connection;
    public TMP_Text storyTitle;
    public TMP_Text storyDescription;
    public SpriteRenderer storyImage;
    private bool isTyping = false;
    private Vector3 originalImagePosition;
    /// <summary>
    /// Loaded once in Start before the first LanguageConfig call; each language change replays its
    /// intro.
    /// </summary>
    private LevelInitialInfo levelSelected;
    private Coroutine typingCoroutine;
    /// <summary>
    /// Complete text of the current typing run; SkipTypingEffect writes it at once.
    /// </summary>
    string fullTypingText = "";

    void Start()
    {
        string path = Path.Combine(Application.streamingAssetsPath, "GalviTraDB.db");
        connection = "URI=file:" + path;

        // The first AudioSource loops during typing and the second plays on clicks, so their order
        // on the object matters.
        AudioSource[] sources = GetComponents<AudioSource>();

        if (sources.Length >= 2)
        {
            audioSource = sources[0];       
            sfxAudioSource = sources[1];    
        }
        
        audioSource.loop = true;
        audioSource.playOnAwake = false;
        audioSource.volume = 0.2f;
        
        sfxAudioSource.playOnAwake = false;
        sfxAudioSource.volume = 0.2f;

        var currentLang = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(currentLang);
        LocalizationManager.Instance.OnLanguageChanged += LanguageConfig;

        // Must come before LanguageConfig, which passes levelSelected to ShowLevelIntro.
        levelSelected = getLevelInfo();
        
        LanguageConfig();

        // Update starts only after Start returns, so this value is ready before the first bobbing
        // frame.
        originalImagePosition = storyImage.transform.position;  
    }
    void Update()
    {
        if (storyImage != null)
        {
            // The offset swings between -2 and +2 units around the rest position, one cycle about
            // every 6.28 seconds.
            float newY = Mathf.Sin(Time.time * 1f) * 2f;
            storyImage.transform.position = originalImagePosition + new Vector3(0, newY, 0);
        }
    }

    /// <summary>
    /// Runs at the end of Start and on every language change; restarting the intro retypes the
    /// description in the new language.
    /// </summary>
    public void LanguageConfig()
    {
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("title-game");
        GameObject.Find("GameScreenSubTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("play-current-level");
        GameObject.Find("ButtonStartText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-start");
        ShowLevelIntro(levelSelected);
    }

    void OnDestroy()
    {
        LocalizationManager.Instance.OnLanguageChanged -= LanguageConfig;
    }

    void ShowLevelIntro(LevelInitialInfo level)
    {
        storyTitle.text = level.Name;
        // Any language code other than "en" shows the Spanish text.
        string textToShow = (LocalizationManager.Instance.CurrentLanguage == "en")
            ? level.TextEN
            : level.TextES;

        // Stopping the previous run keeps two coroutines from appending into the same text.
        if (typingCoroutine != null)
        {
            StopCoroutine(typingCoroutine);
        }
   
        audioSource.Play();
        // At 0.05 s per character, a 100-character text takes about 5 seconds.
        typingCoroutine = StartCoroutine(TypeText(textToShow, storyDescription, 0.05f));
    
        if (!string.IsNullOrEmpty(level.Imagen))
        {
            // A missing resource gives a null sprite rather than an exception; the catch only logs
            // what does throw.
            try
            {
                storyImage.sprite = LoadSpriteFromPath(level.Imagen);
            }
            catch (Exception e)
            {
                Debug.LogWarning("No se pudo cargar la imagen: " + e.Message);
            }
        }
    }

    /// <summary>
    /// Returns the first Levels row whose Id matches the play's current level, or null when none
    /// matches.
    /// </summary>
    private LevelInitialInfo getLevelInfo()
    {
        int idLevel = getIdLevel();

        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();
            using (IDbCommand dbCommand = dbConnection.CreateCommand())
            {
                dbCommand.CommandText = "SELECT Id, Name, TextEs, TextEn, Imagen FROM Levels WHERE Id = @IdLevel";
                dbCommand.Parameters.Add(new SqliteParameter("@IdLevel", idLevel));

                using (IDataReader reader = dbCommand.ExecuteReader())
                {
                    // Returning inside the loop still closes the reader, command and connection
                    // through the using blocks.
                    while (reader.Read())
                    {
                        int id = reader.GetInt32(0);
                        string name = reader.GetString(1);
                        string textEs = reader.GetString(2);
                        string textEN = reader.GetString(3);
                        string imagen = reader.GetString(4);
                        return new LevelInitialInfo(id, name, textEs, textEN, imagen);
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the current level id of the saved play, or 0 when no Plays row has that id.
    /// </summary>
    int getIdLevel()
    {
        // GetInt gives 0 when no play id has been saved.
        int playId = PlayerPrefs.GetInt("CurrentPlayId");
        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();
            using (IDbCommand dbCommand = dbConnection.CreateCommand())
            {
                dbCommand.CommandText = "SELECT IdCurrentLevel FROM Plays where Id = @playId";
                dbCommand.Parameters.Add(new SqliteParameter("@playId", playId));

                using (IDataReader reader = dbCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        return reader.GetInt32(0);
                    }
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Button handler; the switch to MainGame waits for the click sound.
    /// </summary>
    public void StartGame()
    {
        LoadScene("MainGame");
    }

    public void LoadScene(string scene)
    {
        StartCoroutine(PlaySoundAndLoadScene(scene));
    }

    private IEnumerator PlaySoundAndLoadScene(string sceneName)
    {
        if (sfxAudioSource != null)
        {
            sfxAudioSource.Play();
            // Waits the clip's full length before the new scene replaces this one.
            yield return new WaitForSeconds(sfxAudioSource.clip.length);
        }
        SceneManager.LoadScene(sceneName);
    }
    /// <summary>
    /// The path is relative to a Resources folder and has no extension.
    /// </summary>
    private Sprite LoadSpriteFromPath(string path)
    {
        return Resources.Load<Sprite>(path);
    }

    /// <summary>
    /// Adds one character every typingSpeed seconds; fullTypingText and isTyping are set first so
    /// SkipTypingEffect can finish the text at any point.
    /// </summary>
    private IEnumerator TypeText(string fullText, TMP_Text targetText, float typingSpeed = 0.03f)
    {
        fullTypingText = fullText;
        isTyping = true;
        targetText.text = "";
        foreach (char letter in fullText.ToCharArray())
        {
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
    /// Does nothing once typing has ended; otherwise it shows the full text and stops the coroutine
    /// and the sound.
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
/// Data for one Levels row: name, Spanish and English intro text and a Resources path for its
/// image.
/// </summary>
public class LevelInitialInfo
{
    public int Id;
    public string Name;
    public string TextES;
    public string TextEN;
    public string Imagen;

    public LevelInitialInfo(int id, string name, string textEs, string textEN, string imagen)
    {
        Id = id;
        Name = name;
        TextES = textEs;
        TextEN = textEN;
        Imagen = imagen;
    }
}
