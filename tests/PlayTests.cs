/*
 * Drives the game end to end through the GameTest harness, where Run feeds scripted steps such as
 * scene loads, method calls, typed text, card drags and waits. The tests then check the screen
 * objects, the Plays, PlaysLevels and Ranking tables, and the log files left behind. The
 * constructor starts the player and logs in user 1 before each test. PlayNewGame carries a fresh
 * play from the main menu to its first card. Together the tests follow a play's path: name check,
 * level intro, card choices, pause screens, level ranking, level end and the end-of-game ranking.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class PlayTests : GameTest
{
    public PlayTests()
    {
        Player.Start();
        // New plays are created for this user id, which is why the Plays rows checked below carry
        // IdUser 1.
        PlayerPrefs.SetInt("LoggedInUserId", 1);
    }

    /// <summary>From the main menu: a new game named so, through its level intro, into the card level.</summary>
    static void PlayNewGame(string name)
    {
        // Each wait 0.1 lets the scene load started by the call before it finish, so the next call
        // finds the new scene's script.
        Run("scene MainMenu", "call MainMenu.LoadScene StartGame", "wait 0.1", "type gameNameInput " + name,
            "call StartGameManager.StartGame", "wait 0.1", "call StartLevelManager.StartGame", "wait 0.1");
    }

    [Fact]
    public void ANewGameShowsTheStoryChecksTheNameAndMakesThePlayWithItsLevels()
    {
        Run("scene MainMenu", "call MainMenu.LoadScene StartGame", "wait 0.1");
        StartGameManager start = Script<StartGameManager>();
        Assert.Equal("La nueva oficina", start.storyTitle.text);
        string intro = "Te nombran responsable de un equipo en una oficina nueva. Tus decisiones marcarán su rumbo.";
        // Assert.StartsWith takes the expected prefix first, so here the text typed so far must be
        // a prefix of the full intro. The NotEqual that follows shows the typing is still under
        // way.
        Assert.StartsWith(start.storyDescription.text, intro);
        Assert.NotEqual(intro, start.storyDescription.text);
        Run("call StartGameManager.SkipTypingEffect");
        Assert.Equal(intro, start.storyDescription.text);

        Run("call StartGameManager.StartGame");
        // No name was typed yet, so StartGame stops at the required-field popup.
        Assert.Equal("Rellena todos los campos obligatorios", start.popupMessage.text);
        Sql("INSERT INTO Plays (IdUser, IdGame, Name, GameTime, IdCurrentLevel) VALUES (1, 1, 'Usada', '00:00:00', 2)");
        Run("type gameNameInput Usada", "call StartGameManager.StartGame");
        Assert.Equal("Ese nombre ya existe. Elige otro", start.popupMessage.text);
        // The count stays at 1, so a name already used by this user is refused before any insert.
        Assert.Equal(1L, Value("SELECT COUNT(*) FROM Plays"));

        Run("type gameNameInput Nueva", "call StartGameManager.StartGame", "wait 0.1");
        Assert.Equal("StartLevel", ActiveScene);
        // A new play starts at level 2, the first level of game 1, with zero time.
        Assert.Equal(new object[] { 1L, 1L, "Nueva", "00:00:00", 2L }, Sql($"SELECT IdUser, IdGame, Name, GameTime, IdCurrentLevel FROM Plays WHERE Id = {PlayId}").Single());
        // There is one PlaysLevels row for each level of the game (2 and 3), each at card 0 with
        // zero time. The min of ScoreAlign and the max of ScoreGrowing, both 50, show that both
        // rows start those scores at 50.
        Assert.Equal(new object[] { "2,3", 0L, 50L, 50L, "00:00:00" },
            Sql($"SELECT group_concat(IdLevel), max(IdCurrentCard), min(ScoreAlign), max(ScoreGrowing), max(GameTime) FROM PlaysLevels WHERE IdPlay = {PlayId}").Single());
        Assert.Equal("", Errors);
    }

    [Fact]
    public void TheLevelIntroShowsTheCurrentLevelAndStartOpensTheCards()
    {
        Run("scene MainMenu", "call MainMenu.LoadScene StartGame", "wait 0.1", "type gameNameInput Intro", "call StartGameManager.StartGame", "wait 0.1");
        StartLevelManager intro = Script<StartLevelManager>();
        Assert.Equal("El primer día", intro.storyTitle.text);
        Run("call StartLevelManager.SkipTypingEffect");
        Assert.Equal("Llegas a tu nuevo equipo. Todos esperan tus primeras decisiones.", intro.storyDescription.text);
        Assert.Equal("Nivel actual", Text("GameScreenSubTitle"));

        Run("call StartLevelManager.StartGame", "wait 0.1");
        Assert.Equal("MainGame", ActiveScene);
        Assert.Equal("El primer día", Script<GameManager>().levelName.text);
    }

    [Fact]
    public void DraggingPastTheTriggerAppliesTheCardLogsItAndTheLastCardSavesTheLevel()
    {
        PlayNewGame("Cartas");
        GameManager game = GameManager.Instance;
        Assert.Equal("¿Organizamos una reunión para presentarte al equipo?", game.cardText.text);
        Assert.Equal("Ana", game.characterName.text);
        Assert.Equal(new[] { 50, 50, 50, 50, 50 }, Scores());

        // A drag of 1 stays short of the trigger, so nothing is applied and the same card stays
        // up.
        Run("drag 1");
        Assert.Equal(new[] { 50, 50, 50, 50, 50 }, Scores());
        Assert.Equal("Ana", game.characterName.text);

        Run("drag 3");
        // The first card's right answer adds 10 to Align and 5 to Empower: 50+10=60 and 50+5=55.
        Assert.Equal(new[] { 60, 55, 50, 50, 50 }, Scores());
        Assert.Equal("+10 Alinear, +5 Empoderar", game.historyRecordGood.text);
        Assert.Equal("", game.historyRecordBad.text);
        Assert.Equal("Luis", game.characterName.text);
        // The total is the integer average of the five scores: (60+55+50+50+50)/5 = 53.
        Assert.StartsWith("Total: <color=#FFFF00>53</color>", Script<ScoreDisplay>().totalScoreText.text);
        // The log for the play's first level is named Level_1 even though that level's id is 2. It
        // records the level title, card id, card text, chosen answer and score changes.
        string log = File.ReadAllText(Application.dataPath + $"/Logs/Play_{PlayId}_Level_1.txt");
        Assert.Equal("El primer día\n\nCard 4:\n¿Organizamos una reunión para presentarte al equipo?\n\nAnswer: Claro, hoy mismo\n\nScores:\n* +10 Alinear\n* +5 Empoderar\n\n", log);

        Run("drag -3");
        // The second card's left answer gives +5 Align and -10 Empower: 60+5=65 and 55-10=45. The
        // negative change shows in historyRecordBad.
        Assert.Equal(new[] { 65, 45, 50, 50, 50 }, Scores());
        Assert.Equal("-10 Empoderar", game.historyRecordBad.text);

        // The third card is the level's last, so its answer saves the level 2 scores and moves to
        // LevelRanking, after which GameManager.Instance is null.
        Run("drag 3", "wait 0.1");
        Assert.Equal("LevelRanking", ActiveScene);
        Assert.Null(GameManager.Instance);
        // The last right answer adds 10 to Knowledge and 5 to Growing: 50+10=60 and 50+5=55.
        Assert.Equal(new[] { 65, 45, 50, 60, 55 }, Stored(2));
        // The level time is saved as text, and these scripted drags leave it at zero.
        Assert.Equal("00:00:00", PlayerPrefs.GetString("LastLevelTime"));
        Assert.Equal("", Errors);
    }

    [Fact]
    public void TheBarsFollowTheScoresTheMarkersFollowTheSideAndABarsHoverShowsItsValue()
    {
        PlayNewGame("Barras");
        InterfaceManager bars = Script<InterfaceManager>();
        Vector3 card = GameManager.Instance.cardGameObject.transform.position;
        // Pressing on the card and then moving right in 0.25 steps, one frame each, drags it as a
        // player would, past the right trigger.
        Host.Mouse(card, true);
        Host.Frame();
        for (float x = card.x; x < 2f; x += 0.25f)
        {
            Host.Mouse(new Vector3(x, card.y, 0f), true);
            Host.Frame();
        }
        Assert.Equal("right", GameManager.direction);
        // Only Align and Empower change on the first card's right answer (+10, +5), so only their
        // impact markers grow to a scale of 2, while the other three stay at 0.
        Assert.Equal(new[] { 2f, 2f, 0f, 0f, 0f }, new[] { bars.scoreAlignImpact, bars.scoreEmpowerImpact, bars.scoreEnergizerImpact, bars.scoreKnowledgeImpact, bars.scoreGrowingImpact }
            .Select(i => i.transform.localScale.x));
        // While the card is held on the right, the dialogue shows the right answer's quote.
        Assert.Equal("Claro, hoy mismo", GameManager.Instance.dialogue.text);

        // Releasing the mouse at x=0 ends the manual drag before the scripted one.
        Host.Mouse(new Vector3(0f, card.y, 0f), false);
        Run("drag 3");
        // Each bar fills to score/100, checked to three decimals: 60 gives 0.6 and 55 gives 0.55.
        Assert.Equal(0.6f, bars.scoreAlign.fillAmount, 3);
        Assert.Equal(0.55f, bars.scoreEmpower.fillAmount, 3);

        Run("call HoverUIHandler.OnMouseEnter");
        HoverUIHandler hover = Script<HoverUIHandler>();
        Assert.Equal("Alinear: 60", hover.displayText.text);
        Assert.True(hover.displayText.gameObject.activeSelf && hover.textBackground.activeSelf);
        Run("call HoverUIHandler.OnMouseExit");
        Assert.False(hover.displayText.gameObject.activeSelf || hover.textBackground.activeSelf);
    }

    [Fact]
    public void ThePauseMenuResumesSavesRestartsOpensScreensOverTheGameAndAsksBeforeExiting()
    {
        PlayNewGame("Pausa");
        // This is the play id before any save, kept to compare against the copy made by a save
        // under a new name.
        int first = PlayId;
        // LoadSceneNoQuit opens the pause menu on top of MainGame and hides the card while it is
        // open.
        Run("drag 3", "call GameManager.LoadSceneNoQuit PauseMenu");
        PauseManager pause = Script<PauseManager>();
        Assert.False(GameManager.Instance.cardGameObject.activeSelf);
        // Over the game, the pause scene keeps its camera and loses only its second listener.
        Run("wait 0.1");
        Assert.Equal(2, Host.Objects.Count(g => g.name == "Main Camera"));
        Assert.Single(UnityEngine.Object.FindObjectsOfType<AudioListener>());
        // While paused the play time stands still.
        TimeSpan paused = GameManager.Instance.GetElapsedTime();
        // A 20 ms sleep gives the clock time to move if it were running.
        System.Threading.Thread.Sleep(20);
        Assert.Equal(paused, GameManager.Instance.GetElapsedTime());
        // The save field starts with the play's current name.
        Assert.Equal("Pausa", pause.saveGameInputField.text);
        Assert.Equal("Nivel: El primer día", pause.currentLevelText.text);
        Run("call PauseManager.LoadPreviousScene", "wait 0.1");
        Assert.DoesNotContain("PauseMenu", Host.LoadedScenes);
        Assert.True(GameManager.Instance.cardGameObject.activeSelf);

        // Each screen opened from the pause menu loads on top of the game and closes with its own
        // manager's OnButtonClick, leaving MainGame active with the card shown. The pause menu is
        // then closed, so the next round opens it afresh.
        foreach (string screen in new[] { "InformationGame", "RecordGame", "Configuration" })
        {
            Run("call GameManager.LoadSceneNoQuit PauseMenu", "call PauseManager.OnButtonClick " + screen, "wait 0.1");
            Assert.Contains(screen, Host.LoadedScenes);
            Run($"call {(screen == "InformationGame" ? "InfoScreenManager" : screen == "RecordGame" ? "RecordScreenManager" : "ConfigManager")}.OnButtonClick", "wait 0.1");
            Assert.DoesNotContain(screen, Host.LoadedScenes);
            Assert.True(GameManager.Instance.cardGameObject.activeSelf);
            Assert.Equal("MainGame", ActiveScene);
            Run("call PauseManager.LoadPreviousScene", "wait 0.1");
        }

        Run("call GameManager.LoadSceneNoQuit PauseMenu", "call PauseManager.SaveGame");
        // Saving under the same name keeps the play id and stores the next card, 5, since card 4
        // was answered.
        Assert.Equal(5L, Value($"SELECT IdCurrentCard FROM PlaysLevels WHERE IdPlay = {first} AND IdLevel = 2"));
        Assert.Equal(new[] { 60, 55, 50, 50, 50 }, Stored(2));
        Assert.Equal("Partida guardada", Script<PauseManager>().popupMessage.text);

        // A new name makes SaveGame write a copy with a new id. The copy becomes the current play
        // and carries the scores and the log file.
        Run("type saveGameInputField Pausa 2", "call PauseManager.SaveGame");
        Assert.NotEqual(first, PlayId);
        Assert.Equal("Pausa 2", GameManager.Instance.GetCurrentPlayName());
        Assert.Equal(new[] { 60, 55, 50, 50, 50 }, Stored(2));
        Assert.True(File.Exists(Application.dataPath + $"/Logs/Play_{PlayId}_Level_1.txt"));

        // Repeating the level resets both the stored level 2 scores and the live ones to 50, goes
        // back to the first card and closes the pause menu.
        Run("call PauseManager.ButtonRepeatLevel", "wait 0.1");
        Assert.Equal(new[] { 50, 50, 50, 50, 50 }, Stored(2));
        Assert.Equal(new[] { 50, 50, 50, 50, 50 }, Scores());
        Assert.Equal("Ana", GameManager.Instance.characterName.text);
        Assert.DoesNotContain("PauseMenu", Host.LoadedScenes);

        // Opening the exit modal only asks the question, and the game scene stays until
        // ConfirmExitToMainMenu.
        Run("call GameManager.LoadSceneNoQuit PauseMenu", "call PauseManager.OpenCloseModal true");
        Assert.Equal("¿Salir al menú principal? Lo no guardado se perderá", Script<PauseManager>().popupMessage.text);
        Assert.Equal("MainGame", ActiveScene);
        Run("call PauseManager.ConfirmExitToMainMenu");
        Assert.Equal("MainMenu", ActiveScene);
        Assert.Equal("", Errors);
    }

    [Fact]
    public void TheInfoTabsShowOneAtATimeAndTheHistoryDisablesLevelsWithoutALog()
    {
        PlayNewGame("Info");
        Run("drag 3", "call GameManager.LoadSceneNoQuit PauseMenu", "call PauseManager.OnButtonClick InformationGame", "wait 0.1");
        InfoScreenManager info = Script<InfoScreenManager>();
        // The management tab is the one shown first.
        Assert.True(info.managementTab.activeSelf);
        Run("call InfoScreenManager.ShowTab characters");
        Assert.True(info.charactersTab.activeSelf);
        Assert.False(info.managementTab.activeSelf);
        Assert.Equal("Cada carta la presenta un personaje del equipo.\nEscucha lo que te pide y decide", Text("charactersTabText"));
        // The selected tab's button takes this highlight colour.
        Assert.Equal(new Color32(0, 164, 255, 255), info.charactersButton.GetComponent<Image>().color);

        Run("call InfoScreenManager.OnButtonClick", "wait 0.1", "call PauseManager.OnButtonClick RecordGame", "wait 0.1");
        RecordScreenManager history = Script<RecordScreenManager>();
        // Level 1 has a log from the answered card, so its tab shows that log and its button is
        // enabled.
        Assert.StartsWith("El primer día\n\nCard 4:", history.lvl1Text.text);
        Assert.True(history.lvl1Button.interactable);
        // Level 2 has no log yet, so its button is disabled and a placeholder text is shown, yet
        // ShowTab can still open its tab.
        Assert.False(history.lvl2Button.interactable);
        Assert.Equal("Aún no hay registro de este nivel", history.lvl2Text.text);
        Run("call RecordScreenManager.ShowTab lvl2");
        Assert.True(history.lvl2Tab.activeSelf && !history.lvl1Tab.activeSelf);
    }

    [Fact]
    public void TheLevelRankingShowsScoresTotalRankAndTimeAndRepeatPlaysTheLevelAgain()
    {
        PlayNewGame("Ranking");
        // Right, left, right on level 2 leaves the scores at 65, 45, 50, 60, 55, as in the drag
        // test.
        Run("drag 3", "drag -3", "drag 3", "wait 0.1");
        LevelRankingManager ranking = Script<LevelRankingManager>();
        Assert.Equal("Alinear: 65", ranking.scoreAlignText.text);
        Assert.Equal("Crecer: 55", ranking.scoreGrowingText.text);
        // The total is (65+45+50+60+55)/5 = 55, which ranks Bien and leaves Continue enabled.
        Assert.Equal("Puntuación total: 55", ranking.totalScoreText.text);
        Assert.Equal("Rango: Bien", ranking.rankText.text);
        Assert.Equal("Tiempo de juego: 00:00:00", ranking.levelTimeText.text);
        Assert.True(ranking.continueButton.interactable);

        // Repeat restarts the level at its first card with every score at 50.
        Run("call LevelRankingManager.OnButtonClick Repeat", "wait 0.1");
        Assert.Equal("MainGame", ActiveScene);
        Assert.Equal(new[] { 50, 50, 50, 50, 50 }, Scores());
        Assert.Equal("Ana", GameManager.Instance.characterName.text);
        Run("drag 3", "drag 3", "drag 3", "wait 0.1");
        Assert.Equal("LevelRanking", ActiveScene);
        Assert.Equal("Empoderar: 65", Script<LevelRankingManager>().scoreEmpowerText.text);
        Assert.Equal("", Errors);
    }

    [Fact]
    public void TheRankAndTheWayOnFollowTheIntegerAverageOfTheFiveScores()
    {
        PlayNewGame("Umbral");
        // Each case writes the five stored level 2 scores straight into the table and reloads
        // LevelRanking, which reads them back. The total truncates: 354/5 gives 70 (Excelente),
        // 349/5 gives 69 (Bien), 254/5 gives 50 (Bien) and 249/5 gives 49 (Insuficiente). The
        // cases therefore sit on either side of 70 and of 50.
        foreach ((int[] scores, int total, string rank, bool onward) in new[]
        {
            (new[] { 70, 70, 70, 70, 74 }, 70, "Excelente", true),
            (new[] { 70, 70, 70, 70, 69 }, 69, "Bien", true),
            (new[] { 50, 50, 50, 50, 54 }, 50, "Bien", true),
            (new[] { 50, 50, 50, 50, 49 }, 49, "Insuficiente", false),
        })
        {
            Sql($"UPDATE PlaysLevels SET ScoreAlign = {scores[0]}, ScoreEmpower = {scores[1]}, ScoreEnergize = {scores[2]}, ScoreKnowledge = {scores[3]}, ScoreGrowing = {scores[4]} WHERE IdPlay = {PlayId} AND IdLevel = 2");
            Run("scene LevelRanking");
            LevelRankingManager ranking = Script<LevelRankingManager>();
            Assert.Equal("Puntuación total: " + total, ranking.totalScoreText.text);
            Assert.Equal("Rango: " + rank, ranking.rankText.text);
            Assert.Equal(onward, ranking.continueButton.interactable);
            // Passing ranks show the info text in green and a failing rank shows it in red.
            Assert.Equal(onward ? Color.green : Color.red, ranking.levelRankingInfoText.color);
            // On a failing rank Continue leaves the scene as it is.
            Run("call LevelRankingManager.Continue");
            Assert.Equal(onward ? "EndLevel" : "LevelRanking", ActiveScene);
        }
    }

    [Fact]
    public void TheEndOfALevelMovesThePlayOnWithItsScoresAndTheLastLevelEndsTheGame()
    {
        PlayNewGame("Final");
        // Three right answers pass level 2, and Continue on the ranking opens that level's closing
        // story.
        Run("drag 3", "drag 3", "drag 3", "wait 0.1", "call LevelRankingManager.OnButtonClick Continue", "wait 0.1");
        EndLevelManager end = Script<EndLevelManager>();
        Assert.Equal("El primer día", end.storyTitle.text);
        Run("call EndLevelManager.SkipTypingEffect");
        Assert.Equal("El equipo ya te conoce y confía un poco más en ti.", end.storyDescription.text);

        // Pressed twice before the scene loads, the play still moves on one level.
        Host.Invoke(end, end.Continue);
        Run("call EndLevelManager.Continue", "wait 0.1");
        Assert.Equal("StartLevel", ActiveScene);
        // Level 2 is not the last, so GameFinished stays unset.
        Assert.False(PlayerPrefs.HasKey("GameFinished"));
        Assert.Equal(3L, Value($"SELECT IdCurrentLevel FROM Plays WHERE Id = {PlayId}"));
        // Level 3's stored scores start as a copy of level 2's final ones.
        Assert.Equal(Stored(2), Stored(3));
        Assert.Equal("La entrega", Script<StartLevelManager>().storyTitle.text);

        Run("call StartLevelManager.StartGame", "wait 0.1");
        // Starting level 3 loads those carried-over scores into the live ones.
        Assert.Equal(Stored(2), Scores());
        Run("drag 3", "drag 3", "drag 3", "wait 0.1", "call LevelRankingManager.OnButtonClick Continue", "wait 0.1", "call EndLevelManager.Continue", "wait 0.1");
        // Level 3 is the last, so finishing it goes to EndGame and sets GameFinished to 1.
        Assert.Equal("EndGame", ActiveScene);
        Assert.Equal(1, PlayerPrefs.GetInt("GameFinished"));
        Assert.Equal("", Errors);
    }

    [Fact]
    public void TheEndOfTheGameShowsTheClosingTextAndTheRankingSavesTheTotal()
    {
        PlayNewGame("Cierre");
        // Both levels are passed with right answers, taking Continue straight from each ranking.
        Run("drag 3", "drag 3", "drag 3", "wait 0.1", "call LevelRankingManager.Continue", "call EndLevelManager.Continue", "wait 0.1",
            "call StartLevelManager.StartGame", "wait 0.1", "drag 3", "drag 3", "drag 3", "wait 0.1", "call LevelRankingManager.Continue", "call EndLevelManager.Continue", "wait 0.1");
        EndGameManager end = Script<EndGameManager>();
        Assert.Equal("La nueva oficina", end.storyTitle.text);
        Run("call EndGameManager.SkipTypingEffect");
        Assert.Equal("Tu primer año como responsable termina. El equipo recordará cómo lo dirigiste.", end.storyDescription.text);

        Run("call EndGameManager.Continue", "wait 0.1");
        EndGameRankingManager ranking = Script<EndGameRankingManager>();
        Assert.Equal("Puntuación total: 64", ranking.totalScoreText.text);
        Assert.Equal("Rango: Bien", ranking.rankText.text);
        Assert.Equal("Empoderar: 70", ranking.scoreEmpowerText.text);
        Assert.Equal("¡Tu puntuación entra en el top 10!", ranking.clasificationTop10InfoText.text);
        // The ranking row holds the end total of 64 together with the user, the play's name and
        // zero time.
        Assert.Equal(new object[] { 1L, "Cierre", 64L, "00:00:00" }, Sql("SELECT IdUser, NamePlay, Score, GameTime FROM Ranking").Single());

        for (int i = 0; i < 10; i++)
        {
            // Ten higher scores of 90 fill the top 10, so on reload the play's 64 falls below all
            // of them.
            Sql("INSERT INTO Ranking (IdUser, NamePlay, Score, GameTime, CreatedAt) VALUES (1, 'Otra', 90, '00:01:00', '2026-01-01 10:00:00')");
        }
        Run("scene EndGameRanking");
        Assert.Equal("Tu puntuación no entra en el top 10", Script<EndGameRankingManager>().clasificationTop10InfoText.text);
        Assert.Equal("", Errors);
    }
}
