/*
 * Shows the ending story of the game that the current play belongs to. Start builds a SQLite
 * connection string for the database in streaming assets and takes the first two AudioSource
 * components as the narration and effects players. It then resolves the play id stored in
 * PlayerPrefs to a game id through the Plays table and loads that game's row from Games into a
 * GameFinalInfo. LanguageConfig sets the localized headings and calls ShowGameIntro, which
 * restarts a coroutine that types the ending text one character at a time while narration loops,
 * and loads the ending sprite from Resources. Because LanguageConfig is subscribed to language
 * changes, a switch retypes the text in the new language; Continue plays the effects clip before
 * loading the ranking scene.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

public class EndGameManager : MonoBehaviour
{
    private AudioSource audioSource;
    private AudioSource sfxAudioSource;
    /// <summary>
    /// Set at the top of Start; getIdGame and getGameInfo each open their own connection with it,
    /// so both need Start to have reached them first.
    /// </summary>
    private string connection;
    public TMP_Text storyTitle;
    public TMP_Text storyDescription;
    public SpriteRenderer storyImage;

    // Variables para controlar el efecto de typing
    private bool isTyping = false;
    /// <summary>
    /// Resting position captured at the end of Start; Update offsets from this fixed point rather
    /// than from the current position, so the bobbing never drifts.
    /// </summary>
    private Vector3 originalImagePosition;
    private GameFinalInfo gameSelected;
    /// <summary>
    /// Kept so a later ShowGameIntro or SkipTypingEffect can stop the coroutine that is still
    /// typing.
    /// </summary>
    private Coroutine typingCoroutine;

    void Start()
    {
        string filepath = Path.Combine(Application.streamingAssetsPath, "GalviTraDB.db");
        connection = "URI=file:" + filepath;

        AudioSource[] speakers = GetComponents<AudioSource>();

        // The component order on the GameObject decides the roles: the first AudioSource narrates
        // and the second plays effects.
        if (speakers.Length >= 2)
        {
            audioSource = speakers[0];     // Primer AudioSource para la narración
            sfxAudioSource = speakers[1];    // Segundo AudioSource para los SFX
        }

        // Narration loops until TypeText or SkipTypingEffect stops it, so the clip length need not
        // match the typing time.
        audioSource.loop = true;
        audioSource.playOnAwake = false;
        audioSource.volume = 0.2f;

        sfxAudioSource.playOnAwake = false;
        sfxAudioSource.volume = 0.2f;
        
        string currentLanguage = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(currentLanguage);
        LocalizationManager.Instance.OnLanguageChanged += LanguageConfig;
        // The game is loaded before LanguageConfig runs, because LanguageConfig passes
        // gameSelected to ShowGameIntro.
        gameSelected = getGameInfo();
        LanguageConfig();
        
        originalImagePosition = storyImage.transform.position;
    }

    void Update()
    {
        // Efecto sutil de movimiento de la imagen
        if (storyImage != null)
        {
            // Sine of time at one radian per second, scaled by 2, gives an offset between -2 and
            // +2 units with a full cycle about every 6.28 s; at t = 1.57 s the image sits 2 units
            // above its start.
            float newY = Mathf.Sin(Time.time * 1.0f) * 2f;
            storyImage.transform.position = originalImagePosition + new Vector3(0f, newY, 0f);
        }
    }

    /// <summary>
    /// Runs from Start and on every language change; each call rereads the localized strings and
    /// restarts the typing from the first character.
    /// </summary>
    public void LanguageConfig()
    {
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("title-game");
        GameObject.Find("GameScreenSubTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("end-game");
        GameObject.Find("ButtonContinueText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("continue");
        ShowGameIntro(gameSelected);
    }

    private void OnDestroy()
    {
        // Removes the handler so the event no longer calls LanguageConfig on this destroyed
        // component.
        LocalizationManager.Instance.OnLanguageChanged -= LanguageConfig;
    }

    private void ShowGameIntro(GameFinalInfo game)
    {
        storyTitle.text = game.Name;
        // Only "en" selects the English ending; any other language code gets the Spanish text.
        string description = LocalizationManager.Instance.CurrentLanguage == "en" ? game.TextEndEN : game.TextEndES;
        
        // Detener corrutina anterior si existe
        if (typingCoroutine != null)
        {
            // Stopping the previous run keeps two coroutines from appending into the same text
            // field when the language changes mid-typing.
            StopCoroutine(typingCoroutine);
        }
        // Narration restarts with each typing run; TypeText stops it once the last character is
        // written.
        audioSource.Play();
        // Iniciar efecto de typing
        typingCoroutine = StartCoroutine(TypeText(description, storyDescription, 0.05f));
        
        // A null or empty image path leaves the sprite that is already assigned.
        if (!string.IsNullOrEmpty(game.ImagenEnd))
        {
            try
            {
                storyImage.sprite = LoadSpriteFromPath(game.ImagenEnd);
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("No se pudo cargar la imagen: " + e.Message);
            }
        }
    }

    /// <summary>
    /// Two lookups: getIdGame maps the stored play to its game id, then this reads that game's row.
    /// It returns the first matching row, or null when none matches.
    /// </summary>
    private GameFinalInfo getGameInfo()
    {
        int IdGame = getIdGame();
        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();

            using (IDbCommand dbCommand = dbConnection.CreateCommand())
            {
                string query = "SELECT Id, Name, TextEndEs, TextEndEn, ImagenEnd FROM Games WHERE Id = @IdGame";
                dbCommand.CommandText = query;

                dbCommand.Parameters.Add(new SqliteParameter("@IdGame", IdGame));

                using (IDataReader reader = dbCommand.ExecuteReader())
                {
                    // The loop returns on the first row, so at most one row is read.
                    while (reader.Read())
                    {
                        int id = reader.GetInt32(0);
                        string name = reader.GetString(1);
                        string textEndEs = reader.GetString(2);
                        string textEndEn = reader.GetString(3);
                        string imagenEnd = reader.GetString(4);

                        return new GameFinalInfo(id, name, textEndEs, textEndEn, imagenEnd);
                    }
                }
            }
        }
        return null;
    }


    /// <summary>
    /// PlayerPrefs.GetInt gives 0 when CurrentPlayId is unset; the method returns that play's
    /// IdGame, or 0 when no Plays row matches.
    /// </summary>
    private int getIdGame()
    {
        int playId = PlayerPrefs.GetInt("CurrentPlayId");
        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();

            using (IDbCommand dbCommand = dbConnection.CreateCommand())
            {
                string query = "SELECT IdGame FROM Plays where Id = @playId";
                dbCommand.CommandText = query;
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

    public void Continue()
    {
        LoadScene("EndGameRanking");
    }

    public void LoadScene(string scene)
    {
        StartCoroutine(PlaySoundAndLoadScene(scene));
    }

    IEnumerator PlaySoundAndLoadScene(string sceneName)
    {
        if (sfxAudioSource != null)
        {
            sfxAudioSource.Play();
            // Waits the full effects clip so the scene change does not cut the sound off; with no
            // effects source the scene loads at once.
            yield return new WaitForSeconds(sfxAudioSource.clip.length);
        }

        SceneManager.LoadScene(sceneName);
    }
    
    /// <summary>
    /// Resources.Load takes a path relative to a Resources folder, without file extension, and
    /// returns null when no asset matches.
    /// </summary>
    private Sprite LoadSpriteFromPath(string path)
    {
        return Resources.Load<Sprite>(path);
    }

    // Corrutina para el efecto de typing
    private System.Collections.IEnumerator TypeText(string fullText, TMP_Text targetText, float typingSpeed = 0.03f)
    {
        // Saved first so SkipTypingEffect can show the whole text if typing is cut short.
        fullTypingText = fullText;
        
        isTyping = true;
        targetText.text = "";

        // One character per step with typingSpeed seconds between them; ShowGameIntro passes 0.05,
        // so a 200-character text takes about 10 seconds.
        foreach (char letter in fullText)
        {
            targetText.text += letter;
            yield return new WaitForSeconds(typingSpeed);

        }

        isTyping = false;
        
        // Detener el audio cuando termine el typing
        if (audioSource.isPlaying) audioSource.Stop();
    }

    /// <summary>
    /// The last text handed to TypeText; empty until the first typing run starts.
    /// </summary>
    private string fullTypingText = "";

    // Completa el texto instantáneamente
    public void SkipTypingEffect()
    {
        // Acts only while typing; once TypeText has finished, isTyping is false and the call does
        // nothing.
        if (isTyping && typingCoroutine != null)
        {
            StopCoroutine(typingCoroutine);
            storyDescription.text = fullTypingText; // Usa el texto completo guardado
            isTyping = false;
            if (audioSource.isPlaying) audioSource.Stop();
        }
    }

}
