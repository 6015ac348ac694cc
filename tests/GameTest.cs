using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using TMPro;
using UnityEngine;

/// <summary>
/// Each test works on its own copy of the built Assets folder (database, resources, PlayerPrefs
/// beside it) with the engine reset, and keeps what the scripts log.
/// </summary>
public abstract class GameTest : IDisposable
{
    readonly string root = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
    readonly TextWriter console = Console.Error;
    protected readonly StringWriter log = new StringWriter();

    protected GameTest()
    {
        Host.Reset();
        Copy(Path.Combine(AppContext.BaseDirectory, "Assets"), Path.Combine(root, "Assets"));
        Application.dataPath = Path.Combine(root, "Assets");
        Host.BuildScene = Scenes.Build;
        // A fresh run: LevelLogger numbers a play's logs by a counter kept in memory.
        ((System.Collections.IDictionary)typeof(LevelLogger).GetField("playLevelCounter", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
        Console.SetError(log);
    }

    public void Dispose()
    {
        Host.Reset();
        Console.SetError(console);
        Directory.Delete(root, true);
    }

    static void Copy(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (string file in Directory.GetFiles(from))
        {
            File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        }
        foreach (string folder in Directory.GetDirectories(from))
        {
            Copy(folder, Path.Combine(to, Path.GetFileName(folder)));
        }
    }

    protected static void Run(params string[] commands)
    {
        foreach (string command in commands)
        {
            Player.Run(command);
        }
    }

    /// <summary>Starts the game as the admin, at the main menu.</summary>
    protected static void StartAsAdmin()
    {
        Player.Start();
        PlayerPrefs.SetInt("LoggedInUserId", 1);
        Run("scene MainMenu");
    }

    protected static string ActiveScene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

    /// <summary>Each "NAME TEXT" typed into that input field.</summary>
    protected static void Type(params string[] fields) => Run(fields.Select(f => "type " + f).ToArray());

    /// <summary>The active object of that name, without making one as GameObject.Find would.</summary>
    protected static GameObject Active(string name) => Host.Objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

    protected static string Text(string name) => Active(name).GetComponent<TMP_Text>().text;

    protected static T Script<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    /// <summary>Runs SQL on the test's database; returns each row's values.</summary>
    protected static List<object[]> Sql(string sql)
    {
        using (SqliteConnection connection = new SqliteConnection("URI=file:" + Application.streamingAssetsPath + "/GalviTraDB.db"))
        {
            connection.Open();
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                List<object[]> rows = new List<object[]>();
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                return rows;
            }
        }
    }

    protected static object Value(string sql) => Sql(sql).Select(r => r[0]).FirstOrDefault();

    protected static int PlayId => PlayerPrefs.GetInt("CurrentPlayId");

    /// <summary>The five scores the running level holds.</summary>
    protected static int[] Scores() => new[] { GameManager.scoreAlign, GameManager.scoreEmpower, GameManager.scoreEnergizer, GameManager.scoreKnowledge, GameManager.scoreGrowing }
        .Select(s => s.scoreValue).ToArray();

    /// <summary>The five scores stored for a level of the current play.</summary>
    protected static int[] Stored(int level) => Sql($"SELECT ScoreAlign, ScoreEmpower, ScoreEnergize, ScoreKnowledge, ScoreGrowing FROM PlaysLevels WHERE IdPlay = {PlayId} AND IdLevel = {level}")
        .Single().Select(Convert.ToInt32).ToArray();

    protected string Errors => string.Join("\n", log.ToString().Split('\n').Where(l => l.StartsWith("[Exception]") || l.StartsWith("[Error]")));
}
