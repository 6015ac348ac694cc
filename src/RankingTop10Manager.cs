/*
 * Reads the ten best ranking rows from a SQLite database in the streaming assets folder and builds
 * one UI row per entry, with the top three positions coloured gold, silver and bronze. Awake
 * builds the connection string that GetTop10Ranking later uses, so the query in Start depends on
 * Awake having run first. The header labels are filled from LocalizationManager at start and again
 * whenever its OnLanguageChanged event fires, and OnDestroy removes that handler. Button clicks
 * play a sound and load the named scene only after the clip's length has passed. RankingEntry
 * carries each query row to the row builder.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using Mono.Data.Sqlite;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System.IO;

public class RankingTop10Manager : MonoBehaviour
{
    public GameObject entryRowPrefab;
    public Transform rankingContent;
    /// <summary>
    /// Set once in Awake to "URI=file:" plus the database path, and used by every query.
    /// </summary>
    private string connection;
    public AudioSource audioSource;
    public AudioClip buttonClickSound;

    void Awake()
    {
        string streamingAssetsPath = Path.Combine(Application.streamingAssetsPath, "GalviTraDB.db");
        connection = "URI=file:" + streamingAssetsPath;
    }

    void Start()
    {
        // Reloads the current language before subscribing, so the first languageConfig call below
        // already sees its texts.
        string language = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(language);
        // From here on, each language change re-runs languageConfig until OnDestroy removes the
        // handler.
        LocalizationManager.Instance.OnLanguageChanged += languageConfig; 

        LoadRanking();

        languageConfig();
    }

    /// <summary>
    /// Finds each header by GameObject name; GameObject.Find returns null for a missing or inactive
    /// object, and the GetComponent call that follows would then throw.
    /// </summary>
    public void languageConfig()
    {
        GameObject goQuitButtonText = GameObject.Find("ButtonQuitText");
        TMP_Text quitButtonText = goQuitButtonText.GetComponent<TMP_Text>();
        quitButtonText.text = LocalizationManager.Instance.GetLocalizedText("button-back"); 

        GameObject goPosHeaderText = GameObject.Find("PosHeaderText");
        TMP_Text posHeaderText = goPosHeaderText.GetComponent<TMP_Text>();
        posHeaderText.text = LocalizationManager.Instance.GetLocalizedText("position"); 

        GameObject goUserHeaderText = GameObject.Find("UserHeaderText");
        TMP_Text userHeaderText = goUserHeaderText.GetComponent<TMP_Text>();
        userHeaderText.text = LocalizationManager.Instance.GetLocalizedText("register-form-user"); 

        GameObject goPlayHeaderText = GameObject.Find("PlayHeaderText");
        TMP_Text playHeaderText = goPlayHeaderText.GetComponent<TMP_Text>();
        playHeaderText.text = LocalizationManager.Instance.GetLocalizedText("play"); 

        GameObject goScoreHeaderText = GameObject.Find("ScoreHeaderText");
        TMP_Text scoreHeaderText = goScoreHeaderText.GetComponent<TMP_Text>();
        scoreHeaderText.text = LocalizationManager.Instance.GetLocalizedText("total-score"); 

        GameObject goTimeHeaderText = GameObject.Find("TimeHeaderText");
        TMP_Text timeHeaderText = goTimeHeaderText.GetComponent<TMP_Text>();
        timeHeaderText.text = LocalizationManager.Instance.GetLocalizedText("play-time"); 

        GameObject goDateHeaderText = GameObject.Find("DateHeaderText");
        TMP_Text dateHeaderText = goDateHeaderText.GetComponent<TMP_Text>();
        dateHeaderText.text = LocalizationManager.Instance.GetLocalizedText("date"); 
    }

    void OnDestroy()
    {
        // Checked because the singleton may already be gone when this object is torn down.
        if (LocalizationManager.Instance != null)
        {
            LocalizationManager.Instance.OnLanguageChanged -= languageConfig; 
        }
    }

    void LoadRanking()
    {
        // The query runs synchronously, and an empty table simply produces no rows.
        List<RankingEntry> top10Ranking = GetTop10Ranking();
        int position = 1;

        foreach (var entry in top10Ranking)
        {
            GameObject row = Instantiate(entryRowPrefab, rankingContent);
            // The indexes 0 to 5 below follow the prefab's child order and need at least six
            // TMP_Text children.
            TMP_Text[] texts = row.GetComponentsInChildren<TMP_Text>();

            texts[0].text = position.ToString(); // Posição
            texts[1].text = entry.UserName;      // Usuário
            texts[2].text = entry.NamePlay;      // Nome da jogada
            texts[3].text = entry.Score.ToString(); // Pontuação
            texts[4].text = entry.GameTime;      // Tempo de jogo
            // DateTime.Parse uses the current culture and throws on text it cannot parse, which
            // would stop the remaining rows from being built.
            texts[5].text = DateTime.Parse(entry.CreatedAt).ToString("dd/MM/yyyy"); // Data
            
     
            Color goldColor = new Color(1f, 0.84f, 0f); // Dourado
            Color silverColor = new Color(0.75f, 0.75f, 0.75f); // Prateado
            Color bronzeColor = new Color(0.8f, 0.5f, 0.2f); // Bronze
            Color customPersonalizadoCor  = new Color(0f, 0.9f, 1f); 

            // Aplica a cor de acordo com a posição
            if (position == 1)
            {
                texts[0].color = goldColor;   // Número 1st
                texts[1].color = goldColor;   // Nome 1st
            }
            else if (position == 2)
            {
                texts[0].color = silverColor; // Número 2st
                texts[1].color = silverColor; // Nome 2st
            }
            else if (position == 3)
            {
                texts[0].color = bronzeColor; // Número 3st
                texts[1].color = bronzeColor; // Nome 3st
            }
            else
            {
                // Cor padrão para as demais posições
                texts[0].color = Color.white;  // Número
                // Positions 4 to 10 get a white number and a cyan name.
                texts[1].color = customPersonalizadoCor; // Nome
            }

            // Cor para "Total Pontos" e "Data"
            texts[3].color = customPersonalizadoCor;
            texts[5].color = Color.white;        // Data

            // Position counts rows in query order, so entries tied on both score and time still
            // get consecutive numbers.
            position++;
        }
    }

    public List<RankingEntry> GetTop10Ranking()
    {
        List<RankingEntry> ranking = new List<RankingEntry>();

        // The using blocks dispose the reader, command and connection even if a read throws.
        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();
            using (IDbCommand dbCommand = dbConnection.CreateCommand())
            {
                // Highest score first, with ties broken by GameTime ascending; GameTime is read as
                // a string, so it is compared as text. The INNER JOIN drops ranking rows whose
                // IdUser has no matching user.
                dbCommand.CommandText = @"
                    SELECT U.Name AS UserName, R.NamePlay, R.Score, R.GameTime, R.CreatedAt 
                    FROM Ranking R
                    INNER JOIN Users U ON R.IdUser = U.Id
                    ORDER BY R.Score DESC, R.GameTime ASC
                    LIMIT 10";

                using (IDataReader reader = dbCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Ordinals 0 to 4 must match the SELECT column order above.
                        RankingEntry entry = new RankingEntry(
                            reader.GetString(0), // UserName
                            reader.GetString(1), // NamePlay
                            reader.GetInt32(2),  // Score
                            reader.GetString(3), // GameTime
                            reader.GetString(4)  // CreatedAt
                        );

                        ranking.Add(entry);
                    }
                }
            }
        }

        return ranking;
    }

    public void OnButtonClick(string action)
    {
        // Runs as a coroutine so the click sound can finish before the scene change destroys this
        // object.
        StartCoroutine(PlayClickAndExecute(action));
    }

    private IEnumerator PlayClickAndExecute(string action)
    {
        audioSource.PlayOneShot(buttonClickSound);

        // WaitForSeconds uses scaled time, so with Time.timeScale at zero the scene load never
        // happens.
        yield return new WaitForSeconds(buttonClickSound.length);

        LoadScene(action);
    }

    public void LoadScene(string scene)
    {
        // The action string must name a scene included in the build.
        SceneManager.LoadScene(scene);
    }

}

/// <summary>
/// Read-only record of one ranking row, since only the constructor can set its properties.
/// </summary>
public class RankingEntry
{
    public string UserName { get; private set; }
    public string NamePlay { get; private set; }
    public int Score { get; private set; }
    public string GameTime { get; private set; }
    public string CreatedAt { get; private set; }

    public RankingEntry(string userName, string namePlay, int score, string gameTime, string createdAt)
    {
        UserName = userName;
        NamePlay = namePlay;
        Score = score;
        GameTime = gameTime;
        CreatedAt = createdAt;
    }
} 
