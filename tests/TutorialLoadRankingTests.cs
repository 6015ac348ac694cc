/*
 * Integration tests that drive the tutorial, the saved-game list and the ranking screens through
 * scripted Run commands (scene loads, drags, button presses, waits). Tests seed the database with
 * Sql, then check manager fields, UI texts, PlayerPrefs and row counts read back through Value.
 * Most tests end by asserting that Errors is empty.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class TutorialLoadRankingTests : GameTest
{
    /// <summary>
    /// Each test starts logged in through StartAsAdmin; the delete-refusal test later changes
    /// LoggedInUserId to another user.
    /// </summary>
    public TutorialLoadRankingTests()
    {
        StartAsAdmin();
    }

    /// <summary>
    /// Reads the five static tutorial scores in the fixed order align, empower, energizer,
    /// knowledge, growing, which is the order every expected array below uses.
    /// </summary>
    static int[] TutorialScores() => new[] { TutorialManager.scoreAlign, TutorialManager.scoreEmpower, TutorialManager.scoreEnergizer, TutorialManager.scoreKnowledge, TutorialManager.scoreGrowing }
        .Select(s => s.scoreValue).ToArray();

    /// <summary>
    /// Turns each direct child of a list container into one row holding its TMP_Text strings in
    /// GetComponentsInChildren order, so column indexes follow the row prefab's hierarchy.
    /// </summary>
    static string[][] Rows(Transform content) => content.Cast<Transform>()
        .Select(row => row.gameObject.GetComponentsInChildren<TMP_Text>().Select(t => t.text).ToArray()).ToArray();

    [Fact]
    public void TheTutorialPlaysItsCardsWithScreensOverItAndEndsOnANewGame()
    {
        Run("call MainMenu.LoadScene Tutorial", "wait 0.1");
        TutorialManager tutorial = TutorialManager.Instance;
        Assert.Equal("Tutorial", tutorial.levelName.text);
        Assert.Equal("Arrastra esta carta a la derecha para aceptar.", tutorial.cardText.text);
        Assert.Equal(new[] { 50, 50, 50, 50, 50 }, TutorialScores());

        Run("drag 3");
        // Accepting the first card raises only align from 50 to 55. The total shown is the
        // average, (55 + 4 × 50) / 5 = 51, and the align bar fills to 55 / 100 = 0.55.
        Assert.Equal(new[] { 55, 50, 50, 50, 50 }, TutorialScores());
        Assert.Equal("+5 Alinear", tutorial.historyRecordGood.text);
        Assert.StartsWith("Total: <color=#FFFF00>51</color>", Script<ScoreDisplayTutorial>().totalScoreText.text);
        Assert.Equal(0.55f, Script<InterfaceTutorialManager>().scoreAlign.fillAmount, 3);
        Run("call HoverUIHandlerTutorial.OnMouseEnter");
        Assert.Equal("Alinear: 55", Script<HoverUIHandlerTutorial>().displayText.text);

        // Opening a screen with LoadSceneNoQuit records the tutorial as PreviousScene and hides
        // the card. The screen's button then unloads it and shows the card again without resetting
        // scores.
        Run("call TutorialManager.LoadSceneNoQuit InformationGame", "wait 0.1");
        Assert.Equal("Tutorial", PlayerPrefs.GetString("PreviousScene"));
        Assert.False(tutorial.cardGameObject.activeSelf);
        Run("call InfoScreenManager.OnButtonClick", "wait 0.1");
        Assert.DoesNotContain("InformationGame", Host.LoadedScenes);
        Assert.True(tutorial.cardGameObject.activeSelf);
        Run("call TutorialManager.LoadSceneNoQuit Configuration", "wait 0.1", "call ConfigManager.OnButtonClick", "wait 0.1");
        Assert.DoesNotContain("Configuration", Host.LoadedScenes);
        Assert.True(tutorial.cardGameObject.activeSelf);

        // The leftward drag changes the second score instead, taking empower to 55 while align
        // stays at 55.
        Run("drag -3");
        Assert.Equal(new[] { 55, 55, 50, 50, 50 }, TutorialScores());
        Assert.Equal("Marta", tutorial.characterName.text);
        // Accepting the last card leaves for StartGame and clears the tutorial singleton.
        Run("drag 3", "wait 0.1");
        Assert.Equal("StartGame", ActiveScene);
        Assert.Null(TutorialManager.Instance);

        // Loaded again while it runs, the tutorial keeps its scores.
        Run("scene Tutorial", "wait 0.1", "drag 3", "scene Tutorial", "wait 0.1");
        Assert.Equal(new[] { 55, 50, 50, 50, 50 }, TutorialScores());
        Assert.Equal("", Errors);
    }

    [Fact]
    public void LoadGameListsTheUsersPlaysPlaysOneAndDeletesOneAfterAsking()
    {
        // Plays 1 and 2 belong to user 1 and play 3 to user 2, so the list must show two rows.
        // Level 3's row for play 1 stores card 8 and align 65 for the resume check.
        Sql("INSERT INTO Plays (Id, IdUser, IdGame, Name, GameTime, IdCurrentLevel) VALUES (1, 1, 1, 'Mia', '00:02:05', 3), (2, 1, 1, 'Borrable', '00:00:10', 2), (3, 2, 1, 'Ajena', '00:00:00', 2)");
        Sql("INSERT INTO PlaysLevels (IdPlay, IdLevel) VALUES (1, 2), (1, 3), (2, 2), (2, 3), (3, 2)");
        Sql("UPDATE PlaysLevels SET IdCurrentCard = 8, ScoreAlign = 65 WHERE IdPlay = 1 AND IdLevel = 3");
        Directory.CreateDirectory(Application.dataPath + "/Logs");
        File.WriteAllText(Application.dataPath + "/Logs/Play_2_Level_1.txt", "log");
        File.WriteAllText(Application.dataPath + "/Logs/Play_1_Level_1.txt", "log");

        Run("call MainMenu.LoadScene LoadGame", "wait 0.1");
        LoadGameManager load = Script<LoadGameManager>();
        string[][] rows = Rows(load.contentPanel);
        Assert.Equal(2, rows.Length);
        // The creation cell is cut to 21 characters, the 11-character label plus a 10-character
        // date, so the time of day is not compared.
        Assert.Equal(new[] { "Mia", "Tiempo de juego: 00:02:05", "Creada el: " + DateTime.Now.ToString("yyyy-MM-dd"), "Nivel actual: La entrega", "Jugar", "Borrar" },
            rows[0].Select((t, i) => i == 2 ? t.Substring(0, 21) : t));

        // The first press only opens a confirmation popup; the play is still in the table until
        // acceptButton is pressed.
        Run("press ButtonDelete#2");
        Assert.Equal("¿Quieres borrar Borrable?", load.popupMessage.text);
        Assert.True(load.acceptButton.activeSelf);
        Assert.Equal(1L, Value("SELECT COUNT(*) FROM Plays WHERE Id = 2"));
        Run("press acceptButton");
        Assert.Equal("Borrado correctamente", load.popupMessage.text);
        Assert.Equal(0L, Value("SELECT COUNT(*) FROM Plays WHERE Id = 2"));
        Assert.Equal(0L, Value("SELECT COUNT(*) FROM PlaysLevels WHERE IdPlay = 2"));
        // Deleting play 2 removes its log file but leaves play 1's log in place.
        Assert.False(File.Exists(Application.dataPath + "/Logs/Play_2_Level_1.txt"));
        Assert.True(File.Exists(Application.dataPath + "/Logs/Play_1_Level_1.txt"));
        Assert.Single(Rows(load.contentPanel));

        // Resuming sets CurrentPlayId and restores the saved level, card and align score from
        // PlaysLevels.
        Run("press ButtonPlay#1", "wait 0.1");
        Assert.Equal("MainGame", ActiveScene);
        Assert.Equal(1, PlayerPrefs.GetInt("CurrentPlayId"));
        Assert.Equal("La entrega", GameManager.Instance.levelName.text);
        Assert.Equal("Nueva herramienta", GameManager.currentCard.cardName);
        Assert.Equal(65, GameManager.scoreAlign.scoreValue);
        Assert.Equal("", Errors);
    }

    [Fact]
    public void DeletingAnotherUsersPlayIsRefusedAndItsLevelsStay()
    {
        Sql("INSERT INTO Plays (Id, IdUser, IdGame, Name, GameTime, IdCurrentLevel) VALUES (1, 1, 1, 'Mia', '00:00:00', 2)");
        Sql("INSERT INTO PlaysLevels (IdPlay, IdLevel) VALUES (1, 2), (1, 3)");
        Run("call MainMenu.LoadScene LoadGame", "wait 0.1", "press ButtonDelete");
        // The user id changes after the popup opens, so the accept step checks ownership against
        // the logged-in user and refuses.
        PlayerPrefs.SetInt("LoggedInUserId", 2);

        Run("press acceptButton");

        Assert.Equal("No tienes permiso para borrarlo", Script<LoadGameManager>().popupMessage.text);
        Assert.Equal(1L, Value("SELECT COUNT(*) FROM Plays"));
        Assert.Equal(2L, Value("SELECT COUNT(*) FROM PlaysLevels"));
    }

    [Fact]
    public void TheRankingsShowTheTopTenOfAllAndThePersonalOneOnlyTheUsersEntries()
    {
        Sql("INSERT INTO Users (Id, Name, Email, Password) VALUES (2, 'Bea', 'bea@example.com', 'x')");
        Sql("INSERT INTO Ranking (IdUser, NamePlay, Score, GameTime, CreatedAt) VALUES (1, 'A', 70, '00:10:00', '2026-01-02 10:00:00'), (2, 'B', 80, '00:12:00', '2026-01-03 10:00:00'), (2, 'C', 70, '00:05:00', '2026-01-04 10:00:00'), (1, 'D', 40, '00:01:00', '2026-01-05 10:00:00')");

        Run("call MainMenu.LoadScene Rankings", "wait 0.1");
        Assert.Equal("Mis puntuaciones", Text("ButtonRankingUserText"));
        Run("call RankingsMenuManager.OnButtonClick RankingTop10", "wait 0.1");
        RankingTop10Manager top = Script<RankingTop10Manager>();
        // Row columns are position, user, play, score, time and a day/month/year date.
        Assert.Equal(new[] { "1", "Bea", "B", "80", "00:12:00", "03/01/2026" }, Rows(top.rankingContent)[0]);
        // Scores sort descending and the tie at 70 goes to C, whose 00:05:00 is shorter than A's
        // 00:10:00.
        Assert.Equal(new[] { "B", "C", "A", "D" }, Rows(top.rankingContent).Select(r => r[2]));
        TMP_Text[] first = top.rankingContent.Cast<Transform>().First().gameObject.GetComponentsInChildren<TMP_Text>();
        TMP_Text[] fourth = top.rankingContent.Cast<Transform>().Last().gameObject.GetComponentsInChildren<TMP_Text>();
        // The name text in the first row is gold and in the fourth row a light blue.
        Assert.Equal(new Color(1f, 0.84f, 0f), first[1].color);
        Assert.Equal(new Color(0f, 0.9f, 1f), fourth[1].color);
        Assert.Equal("Puesto", Text("PosHeaderText"));

        Run("call RankingTop10Manager.OnButtonClick Rankings", "wait 0.1", "call RankingsMenuManager.OnButtonClick PersonalRanking", "wait 0.1");
        // The personal list keeps only user 1's plays, A at 70 before D at 40.
        Assert.Equal(new[] { "A", "D" }, Rows(Script<PersonalRankingManagerUserOnly>().rankingContent).Select(r => r[2]));
        Run("call PersonalRankingManagerUserOnly.OnButtonClick Rankings", "wait 0.1", "call RankingsMenuManager.OnButtonClick MainMenu", "wait 0.1");
        Assert.Equal("MainMenu", ActiveScene);
        Assert.Equal("", Errors);
    }

    [Fact]
    public void TheTopTenKeepsTheTenHighestScoresAndBreaksTiesByTheShorterTime()
    {
        for (int i = 0; i < 12; i++)
        {
            // Scores cycle 50, 55, ..., 75, so i = 5 and i = 11 both score 75 and i = 0 and i = 6
            // score 50. Times use i % 10, giving P11 00:01:00 and P5 00:05:00.
            Sql($"INSERT INTO Ranking (IdUser, NamePlay, Score, GameTime, CreatedAt) VALUES (1, 'P{i}', {50 + i % 6 * 5}, '00:0{i % 10}:00', '2026-01-01 10:00:00')");
        }

        Run("scene RankingTop10");

        string[][] rows = Rows(Script<RankingTop10Manager>().rankingContent);
        Assert.Equal(10, rows.Length);
        // Between the two 75s, P11's shorter time puts it first.
        Assert.Equal(new[] { "75 00:01:00", "75 00:05:00" }, rows.Take(2).Select(r => r[3] + " " + r[4]));
        Assert.Equal(rows.Select(r => int.Parse(r[3])).OrderByDescending(s => s), rows.Select(r => int.Parse(r[3])));
        // Twelve entries cut to ten drop exactly the two scores of 50.
        Assert.DoesNotContain(rows, r => r[3] == "50");
    }
}
