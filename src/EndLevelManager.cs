using System;
using System.IO;
using System.Data;
using UnityEngine;
using Mono.Data.Sqlite;
using UnityEngine.SceneManagement;
using TMPro;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Shows the closing story of the level the current play is on, then advances the play to the next
/// level of its game or ends the game.
/// </summary>
public class EndLevelManager : MonoBehaviour
{
    private AudioSource audioSource;   // Audio de fondo
    private AudioSource sfxAudioSource;
    private string fullTypingText = "";
    private string connection;           // Cadena de conexión a la BD
    public TMP_Text storyTitle;          // Título del nivel
    public TMP_Text storyDescription;    // Descripción del nivel
    public SpriteRenderer storyImage;

    private bool isTyping = false;       // Indica si el texto está escribiéndose
    private Vector3 originalImagePosition; // Para animar la imagen

    private LevelFinalInfo levelSelected;
    private Coroutine typingCoroutine; // Reiniciar el efecto de escritura si se cambia de nivel
    private bool isContinuing = false;   // Continue ya pulsado: la escena se está cargando
    /// <summary>
    /// Order matters here: the connection string must be set before getLevelInfo runs, and
    /// levelSelected must be loaded before LanguageConfig, which renders it.
    /// </summary>
    void Start()
    {
        // Inicializar la conexión a la base de datos
        string filePath = Path.Combine(Application.streamingAssetsPath, "GalviTraDB.db");
        connection = "URI=file:" + filePath;

        AudioSource[] audios = GetComponents<AudioSource>();
        // With fewer than two AudioSource components both fields stay null and the settings below
        // throw, so this object needs two sources: music first, effects second.
        if (audios.Length >= 2)
        {
            audioSource = audios[0];
            sfxAudioSource = audios[1];
        }

        audioSource.loop = true;
        audioSource.playOnAwake = false;
        audioSource.volume = 0.2f;
        sfxAudioSource.playOnAwake = false;
        sfxAudioSource.volume = 0.2f;

        string actualLanguage = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(actualLanguage);
        // LanguageConfig is subscribed here and removed in OnDestroy; a language change re-renders
        // the labels and restarts the typing effect.
        LocalizationManager.Instance.OnLanguageChanged += LanguageConfig;

        levelSelected = getLevelInfo();

        LanguageConfig();
        // The float animation in Update offsets from this stored position, so it has to be
        // captured before the first Update.
        originalImagePosition = storyImage.transform.position;
    }

    void Update()
    {
        if (storyImage != null)
        {
            // Vertical bob of plus or minus 2 world units, one cycle about every 6.28 seconds.
            float offset = Mathf.Sin(Time.time * 1f) * 2f;
            storyImage.transform.position = originalImagePosition + new Vector3(0, offset, 0);
        }
    }

    public void LanguageConfig()
    {
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("title-game");
        GameObject.Find("GameScreenSubTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("end-level");
        GameObject.Find("ButtonContinueText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("continue");

        ShowLevelIntro(levelSelected);
    }

    void OnDestroy()
    {
        LocalizationManager.Instance.OnLanguageChanged -= LanguageConfig;
    }


    /// <summary>
    /// Throws if level is null, which happens when getLevelInfo finds no row for the current level.
    /// </summary>
    void ShowLevelIntro(LevelFinalInfo level)
    {
        storyTitle.text = level.Name;

        // Verificar idioma actual
        string descriptionToShow = LocalizationManager.Instance.CurrentLanguage == "en"
                                    ? level.TextEndEN   // descripción en inglés
                                    : level.TextEndES;  // descripción en español

        // Si hay un efecto de escritura previo, detenerlo
        if (typingCoroutine != null)
        {
            // A language change calls this again mid-typing; without stopping the old coroutine,
            // two would append characters into the same text.
            StopCoroutine(typingCoroutine);
        }

        audioSource.Play();
        // At 0.05 s per character, a 400-character description takes about 20 seconds to type out.
        typingCoroutine = StartCoroutine(TypeText(descriptionToShow, storyDescription, 0.05f));


        // Cargar imagen desde Resources
        if (!string.IsNullOrEmpty(level.ImagenEnd))
        {
            // Resources.Load returns null instead of throwing for a missing asset, so in that case
            // the sprite is just cleared.
            try
            {
                storyImage.sprite = LoadSpriteFromPath(level.ImagenEnd);
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("No se pudo cargar la imagen: " + e.Message);
            }
        }
    }


    /// <summary>
    /// Returns null when the Levels table has no row for the play's current level id.
    /// </summary>
    private LevelFinalInfo getLevelInfo()
    {
        int idLevel = getIdLevel();
        using (IDbConnection conn = new SqliteConnection(connection))
        {
            conn.Open();
            using (IDbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT Id, Name, TextEndEs, TextEndEn, ImagenEnd FROM Levels WHERE Id = @IdLevel";
                cmd.Parameters.Add(new SqliteParameter("@IdLevel", idLevel));
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        int id = reader.GetInt32(0);
                        string name = reader.GetString(1);
                        string textEndEs = reader.GetString(2);
                        string textEndEN = reader.GetString(3);
                        // GetString throws on NULL columns, so every level row needs all four text
                        // fields filled.
                        string imagenEnd = reader.GetString(4);

                        LevelFinalInfo currentLevel = new LevelFinalInfo(id, name, textEndEs, textEndEN, imagenEnd);
                        return currentLevel;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns 0 when the play row does not exist, and 0 then matches no level.
    /// </summary>
    private int getIdLevel()
    {
        int playId = PlayerPrefs.GetInt("CurrentPlayId");
        using (IDbConnection conn = new SqliteConnection(connection))
        {
            conn.Open();
            using (IDbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"SELECT IdCurrentLevel FROM Plays where Id = @playId";
                cmd.Parameters.Add(new SqliteParameter("@playId", playId));
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return reader.GetInt32(0);
                    }
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// The next level id is computed before the play's current level is changed, because
    /// GetNextLevelId reads IdCurrentLevel from Plays. A second press while the scene loads does
    /// nothing, so the play moves on one level only.
    /// </summary>
    public void Continue()
    {
        if (isContinuing)
        {
            return;
        }
        isContinuing = true;

        // Obtenemos el id de la partida actual
        int playId = PlayerPrefs.GetInt("CurrentPlayId");

        // Buscamos el id del siguiente nivel en la BD usando la función GetNextLevelId
        int nextLevelId = GetNextLevelId(playId);

        // -1 means no level with a higher LevelOrder exists in this play's game.
        if (nextLevelId != -1)
        {
            // Obtenemos el id del nivel actual desde la BD
            int currentLevelId = getIdLevel();

            // Copiamos los scores del nivel actual al siguiente nivel
            CopyScoresToNextLevel(playId, currentLevelId, nextLevelId);

            // Actualizamos en la BD el campo IdCurrentLevel con el id del siguiente nivel
            UpdateCurrentLevel(playId, nextLevelId);

            // Cargamos la escena del inicio del nivel
            LoadScene("StartLevel");
        }
        else
        {
            // No hay siguiente nivel: se ha finalizado el juego
            PlayerPrefs.SetInt("GameFinished", 1);
            PlayerPrefs.Save();
            LoadScene("EndGame");
        }
    }

    public void LoadScene(string scene)
    {
        StartCoroutine(PlaySoundAndLoadScene(scene));
    }

    private IEnumerator PlaySoundAndLoadScene(string sceneName)
    {
        // Verifica si hay un sonido asignado
        if (sfxAudioSource != null)
        {
            sfxAudioSource.Play(); // Reproduce el sonido
            // Throws if the effects source has no clip assigned; the scene only loads after the
            // clip has finished.
            yield return new WaitForSeconds(sfxAudioSource.clip.length); // Espera a que el sonido termine
        }

        SceneManager.LoadScene(sceneName); // Luego carga la escena
    }

    private Sprite LoadSpriteFromPath(string path)
    {
        // La ruta es relativa a la carpeta Resources
        return Resources.Load<Sprite>(path);
    }

    /// <summary>
    /// Appends one character per step; fullTypingText keeps the whole string so SkipTypingEffect
    /// can show it at once.
    /// </summary>
    IEnumerator TypeText(string fullText, TMP_Text targetText, float typingSpeed = 0.03f)
    {
        fullTypingText = fullText;
        isTyping = true;
        targetText.text = ""; // Limpia el texto previo

        foreach (char c in fullText)
        {
            targetText.text += c;
            yield return new WaitForSeconds(typingSpeed);
        }

        isTyping = false;

        // Detener el sonido cuando termine
        if (audioSource.isPlaying)
        {
            audioSource.Stop();
        }

    }

    /// <summary>
    /// Does nothing once typing has finished, so a late skip does not overwrite the text.
    /// </summary>
    public void SkipTypingEffect()
    {
        if (isTyping && typingCoroutine != null)
        {
            StopCoroutine(typingCoroutine);
            storyDescription.text = fullTypingText;
            isTyping = false;

            // Detener el sonido si se interrumpe
            if (audioSource.isPlaying)
            {
                audioSource.Stop();
            }
        }
    }

    /// <summary>
    /// Devuelve el Id del siguiente nivel para la partida.
    /// Si no hay siguiente nivel, retorna -1.
    /// </summary>
    private int GetNextLevelId(int playId)
    {
        // All three queries share one open connection; each one depends on the results of the
        // previous one.
        using (IDbConnection conn = new SqliteConnection(connection))
        {
            conn.Open();
            int currentLevelId = 0, gameId = 0, currentOrder = 0;

            // Obtener el id del nivel actual de la partida y el id del juego
            using (IDbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT IdCurrentLevel, IdGame FROM Plays WHERE Id = @playId";
                cmd.Parameters.Add(new SqliteParameter("@playId", playId));
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        currentLevelId = reader.GetInt32(0);
                        gameId = reader.GetInt32(1);
                    }
                }
            }

            // Obtener el LevelOrder del nivel actual
            currentOrder = -1;
            using (IDbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT LevelOrder FROM GamesLevels WHERE IdGame = @gameId AND IdLevel = @levelId";
                cmd.Parameters.Add(new SqliteParameter("@gameId", gameId));
                cmd.Parameters.Add(new SqliteParameter("@levelId", currentLevelId));
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        currentOrder = reader.GetInt32(0);
                    }
                }
            }

            // Buscar el siguiente nivel en el mismo juego
            using (IDbCommand cmd = conn.CreateCommand())
            {
                // Order values need not be consecutive; the smallest LevelOrder greater than the
                // current one wins, for example 10 then 20.
                cmd.CommandText = @"SELECT IdLevel FROM GamesLevels WHERE IdGame = @gameId AND LevelOrder > @currentOrder ORDER BY LevelOrder ASC LIMIT 1";
                cmd.Parameters.Add(new SqliteParameter("@gameId", gameId));
                cmd.Parameters.Add(new SqliteParameter("@currentOrder", currentOrder));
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
    /// Copia los scores del nivel anterior al registro del siguiente nivel en PlaysLevels.
    /// </summary>
    private void CopyScoresToNextLevel(int playId, int currentLevelId, int nextLevelId)
    {
        using (IDbConnection conn = new SqliteConnection(connection))
        {
            conn.Open();
            // Primero se consultan los scores del nivel actual (ya actualizados)
            int sAlign = 0, sEmpower = 0, sEnergizer = 0, sKnowledge = 0, sGrowing = 0;
            using (IDbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"SELECT ScoreAlign, ScoreEmpower, ScoreEnergize, ScoreKnowledge, ScoreGrowing 
                                    FROM PlaysLevels 
                                    WHERE IdPlay = @playId AND IdLevel = @currentLevelId";
                cmd.Parameters.Add(new SqliteParameter("@playId", playId));
                cmd.Parameters.Add(new SqliteParameter("@currentLevelId", currentLevelId));
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    // With no row for the current level, all five scores stay 0 and the next level
                    // gets zeros.
                    if (reader.Read())
                    {
                        sAlign = reader.GetInt32(0);
                        sEmpower = reader.GetInt32(1);
                        sEnergizer = reader.GetInt32(2);
                        sKnowledge = reader.GetInt32(3);
                        sGrowing = reader.GetInt32(4);
                    }
                }
            }

            // Se actualiza el registro del siguiente nivel con los scores del nivel anterior
            using (IDbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = @"UPDATE PlaysLevels 
                                        SET ScoreAlign = @sAlign,
                                            ScoreEmpower = @sEmpower,
                                            ScoreEnergize = @sEnergizer,
                                            ScoreKnowledge = @sKnowledge,
                                            ScoreGrowing = @sGrowing
                                        WHERE IdPlay = @playId AND IdLevel = @nextLevelId";
                cmd.Parameters.Add(new SqliteParameter("@sAlign", sAlign));
                cmd.Parameters.Add(new SqliteParameter("@sEmpower", sEmpower));
                cmd.Parameters.Add(new SqliteParameter("@sEnergizer", sEnergizer));
                cmd.Parameters.Add(new SqliteParameter("@sKnowledge", sKnowledge));
                cmd.Parameters.Add(new SqliteParameter("@sGrowing", sGrowing));
                cmd.Parameters.Add(new SqliteParameter("@playId", playId));
                cmd.Parameters.Add(new SqliteParameter("@nextLevelId", nextLevelId));
                cmd.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Actualiza el campo IdCurrentLevel de la partida a nextLevelId.
    /// </summary>
    private void UpdateCurrentLevel(int playId, int nextLevelId)
    {
        using (IDbConnection conn = new SqliteConnection(connection))
        {
            conn.Open();
            // Se obtienen los tiempos registrados del nivel actual y del tiempo general
            TimeSpan playTime = TimeSpan.Zero, levelTime = TimeSpan.Zero;
            using (IDbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT GameTime FROM Plays WHERE Id = @playId";
                cmd.Parameters.Add(new SqliteParameter("@playId", playId));
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        TimeSpan.TryParse(reader.GetString(0), out playTime);
                    }
                }
            }

            // This opens its own second connection while this one is still open, and still reads
            // the old level id because Plays is updated only at the end.
            int currentLevelId = getIdLevel();
            using (IDbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT GameTime FROM PlaysLevels WHERE IdPlay = @playId AND IdLevel = @levelId";
                cmd.Parameters.Add(new SqliteParameter("@playId", playId));
                cmd.Parameters.Add(new SqliteParameter("@levelId", currentLevelId));
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        TimeSpan.TryParse(reader.GetString(0), out levelTime);
                    }
                }
            }

            // Se calcula el tiempo total de la partida
            TimeSpan timeAux = playTime + levelTime;

            // Se actualiza el campo IdCurrentLevel en la tabla Plays
            using (IDbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "UPDATE Plays SET IdCurrentLevel = @nextLevel, GameTime = @gameTime WHERE Id = @playId";
                cmd.Parameters.Add(new SqliteParameter("@nextLevel", nextLevelId));
                // TimeSpan.ToString writes the "c" format ([-][d.]hh:mm:ss[.fffffff]), which
                // TryParse reads back.
                cmd.Parameters.Add(new SqliteParameter("@gameTime", timeAux.ToString()));
                cmd.Parameters.Add(new SqliteParameter("@playId", playId));
                cmd.ExecuteNonQuery();
            }
        }
    }
}
