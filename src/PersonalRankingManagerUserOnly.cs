/*
 * Shows the logged-in user's ten best ranking rows from the SQLite database in StreamingAssets as
 * rows in a scroll list, and moves to another scene after a button's click sound. Awake builds the
 * connection string. Start reads the user id from PlayerPrefs, fills the list, then localizes the
 * column headers. It also subscribes to language changes, and OnDestroy removes that subscription.
 * GetPersonalTop10Ranking runs the query, and LoadPersonalRanking turns each returned entry into a
 * prefab row coloured by its position.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Data;
using UnityEngine.UI;
using System.IO;
using Mono.Data.Sqlite;

public class PersonalRankingManagerUserOnly : MonoBehaviour
{
    public GameObject entryRowPrefab; // Prefab de la fila de ranking
    public Transform rankingContent;  // Content del scroll view donde se instanciarán las filas
    /// <summary>
    /// SQLite connection string in the form "URI=file:" plus the database path; it must be set in
    /// Awake, before Start runs any query.
    /// </summary>
    private string connection;
    private int currentUserId; // ID del usuario que inició sesión
    public AudioSource audioSource;
    public AudioClip buttonClickSound;

    private void Awake()
    {
        // Construir la ruta hacia el archivo de base de datos en StreamingAssets
        string dbPath = Path.Combine(Application.streamingAssetsPath, "GalviTraDB.db");
        // Cadena de conexión para Android
        connection = "URI=file:" + dbPath;
    }

    private void Start()
    {
        // Obtener idioma desde PlayerPrefs
        string storedLanguage = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(storedLanguage);
        LocalizationManager.Instance.OnLanguageChanged += languageConfig;

        // Falls back to 0 when no "LoggedInUserId" is stored; the query then matches only Ranking
        // rows whose IdUser is 0.
        currentUserId = PlayerPrefs.GetInt("LoggedInUserId", 0);

        // Must run after currentUserId is read, because the query filters on it.
        LoadPersonalRanking();

        languageConfig();
    }

    public void languageConfig()
    {
        // GameObject.Find only sees active objects, so each named header object must be active and
        // carry a TMP_Text, or the line throws.
        GameObject.Find("ButtonQuitText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-back");
        GameObject.Find("PosHeaderText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("position");
        GameObject.Find("UserHeaderText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("register-form-user");
        GameObject.Find("PlayHeaderText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("play");
        GameObject.Find("ScoreHeaderText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("total-score");
        GameObject.Find("TimeHeaderText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("play-time");
        GameObject.Find("DateHeaderText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("date");
    }

    private void OnDestroy()
    {
        if (LocalizationManager.Instance != null)
        {
            LocalizationManager.Instance.OnLanguageChanged -= languageConfig;
        }
    }

    private void LoadPersonalRanking()
    {
        List<RankingEntry> personalRanking = GetPersonalTop10Ranking();
        int position = 1;

        foreach (RankingEntry entry in personalRanking)
        {
            // Rows are appended under rankingContent and never cleared, so calling this again
            // would show every row twice.
            GameObject rowInstance = Instantiate(entryRowPrefab, rankingContent);
            // The indexes 0 to 5 assume the prefab has at least six TMP_Text children in this
            // order: position, user, play, score, time, date.
            TMP_Text[] rowTexts = rowInstance.GetComponentsInChildren<TMP_Text>();

            rowTexts[0].text = position.ToString();
            rowTexts[1].text = entry.UserName;
            rowTexts[2].text = entry.NamePlay;
            rowTexts[3].text = entry.Score.ToString();
            rowTexts[4].text = entry.GameTime;

            // DateTime.Parse reads the stored text with the current culture and throws on text it
            // cannot parse, which stops the loop for the remaining rows.
            DateTime createdAt = DateTime.Parse(entry.CreatedAt);
            rowTexts[5].text = createdAt.ToString("dd/MM/yyyy");

            // Colores de posiciones y elementos
            Color goldColor = new Color(1f, 0.84f, 0f);
            Color silverColor = new Color(0.75f, 0.75f, 0.75f);
            Color bronzeColor = new Color(0.8f, 0.5f, 0.2f);
            Color customColor = new Color(0f, 0.9f, 1f);
            Color fiveColor = new Color(0.4f, 0.4f, 0.4f);

            // Only the position and user name columns get podium colours. For example, the third
            // entry read turns bronze, and entries 4 to 10 turn white.
            if (position == 1)
            {
                rowTexts[0].color = goldColor;
                rowTexts[1].color = goldColor;
            }
            else if (position == 2)
            {
                rowTexts[0].color = silverColor;
                rowTexts[1].color = silverColor;
            }
            else if (position == 3)
            {
                rowTexts[0].color = bronzeColor;
                rowTexts[1].color = bronzeColor;
            }
            else
            {
                rowTexts[0].color = Color.white;
                rowTexts[1].color = Color.white;
            }

            rowTexts[3].color = customColor;
            rowTexts[5].color = fiveColor;

            // Position follows the query's order, so row 1 is the highest score.
            position++;
        }
    }

    public List<RankingEntry> GetPersonalTop10Ranking()
    {
        List<RankingEntry> personalRanking = new List<RankingEntry>();

        using (IDbConnection connectionDB = new SqliteConnection(connection))
        {
            connectionDB.Open();
            using (IDbCommand command = connectionDB.CreateCommand())
            {
                // Ties on Score are ordered by GameTime ascending, and LIMIT caps the result at 10
                // rows; a user with fewer rows gets a shorter list.
                command.CommandText = @"
                    SELECT U.Name AS UserName, R.NamePlay, R.Score, R.GameTime, R.CreatedAt 
                    FROM Ranking R
                    INNER JOIN Users U ON R.IdUser = U.Id
                    WHERE R.IdUser = @userId
                    ORDER BY R.Score DESC, R.GameTime ASC
                    LIMIT 10";

                command.Parameters.Add(new SqliteParameter("@userId", currentUserId));

                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Column indexes follow the SELECT order; GetString and GetInt32 throw if
                        // a selected column is NULL.
                        RankingEntry entry = new RankingEntry(
                            reader.GetString(0),
                            reader.GetString(1),
                            reader.GetInt32(2),
                            reader.GetString(3),
                            reader.GetString(4)
                        );
                        personalRanking.Add(entry);
                    }
                }
            }
        }

        return personalRanking;
    }

    public void OnButtonClick(string action)
    {
        StartCoroutine(PlayClickAndExecute(action));
    }

    private System.Collections.IEnumerator PlayClickAndExecute(string action)
    {
        audioSource.PlayOneShot(buttonClickSound);
        // Waits for the clip's length so the sound can finish; loading at once would replace this
        // scene and cut the sound off.
        yield return new WaitForSeconds(buttonClickSound.length);
        LoadScene(action);
    }

    public void LoadScene(string scene)
    {
        // Single-mode load: every open scene is replaced, including this manager.
        SceneManager.LoadScene(scene);
    }
}
