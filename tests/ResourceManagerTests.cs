/*
 * Checks ResourceManager's database work directly against the seeded data. It covers loading a
 * level's cards, loading and saving a play's scores, card and time, copying a play under a new
 * name, finding the next level, resetting a level, and the top-10 ranking. NewPlay gives each test
 * a play on level 2 with one row for each of the game's two levels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ResourceManagerTests : GameTest
{
    readonly ResourceManager resources;

    public ResourceManagerTests()
    {
        // xUnit builds a new instance for each test, so every test gets its own manager component.
        resources = new GameObject("ResourceManager").AddComponent<ResourceManager>();
    }

    /// <summary>A play of the seeded game (levels 2 and 3) on level 2, as StartGame makes it.</summary>
    static int NewPlay(string name)
    {
        Sql($"INSERT INTO Plays (IdUser, IdGame, Name, GameTime, IdCurrentLevel) VALUES (1, 1, '{name}', '00:01:00', 2)");
        // The new play's id is read back as the largest id, which holds because tests never run in
        // parallel.
        int play = Convert.ToInt32(Value("SELECT max(Id) FROM Plays"));
        // Only the ids are given, so the other columns take the table defaults, which the tests
        // below read as card 0 and scores of 50.
        Sql($"INSERT INTO PlaysLevels (IdPlay, IdLevel) VALUES ({play}, 2), ({play}, 3)");
        return play;
    }

    /// <summary>
    /// Reads one level's five stored scores in the order Align, Empower, Energize, Knowledge,
    /// Growing.
    /// </summary>
    static int[] Scores(int play, int level) => Sql($"SELECT ScoreAlign, ScoreEmpower, ScoreEnergize, ScoreKnowledge, ScoreGrowing FROM PlaysLevels WHERE IdPlay = {play} AND IdLevel = {level}")
        .Single().Select(Convert.ToInt32).ToArray();

    [Fact]
    public void TheSeededLevelsCardsLoadInTheirOrderWithTextsSpriteAndScores()
    {
        List<Card> cards = resources.LoadCardsForLevel(2);

        // Cards come back in their level's order, which is 4, 5, 6 for level 2.
        Assert.Equal(new[] { 4, 5, 6 }, cards.Select(c => c.cardID));
        Card first = cards[0];
        Assert.Equal("Reunión de bienvenida", first.cardName);
        Assert.Equal("Ana", first.characterName);
        Assert.Equal("Character1", first.sprite.name);
        Assert.Equal("Shall we hold a meeting to introduce you to the team?", first.cardTextEN);
        Assert.Equal("Claro, hoy mismo", first.rightQuoteES);
        Assert.Equal("Better next week", first.leftQuoteEN);
        Assert.Equal(new[] { -5, 0, -5, 0, 0 }, new[] { first.sAlignLeft, first.sEmpowerLeft, first.sEnergizerLeft, first.sKnowledgeLeft, first.sGrowingLeft });
        Assert.Equal(new[] { 10, 5, 0, 0, 0 }, new[] { first.sAlignRight, first.sEmpowerRight, first.sEnergizerRight, first.sKnowledgeRight, first.sGrowingRight });
        // A level with no cards yields an empty list, not null.
        Assert.Empty(resources.LoadCardsForLevel(99));
    }

    [Fact]
    public void AScoreThatIsNullOrNotANumberLoadsAsZero()
    {
        // Card 4's right Align score is set to NULL and its right Empower score to a word.
        Sql("UPDATE EventCards SET AlignScoreR = NULL, EmpowerScoreR = 'mucho' WHERE Id = 4");

        Card card = resources.LoadCardsForLevel(2)[0];

        Assert.Equal(0, card.sAlignRight);
        Assert.Equal(0, card.sEmpowerRight);
        // The card's other columns still load as stored.
        Assert.Equal(-5, card.sAlignLeft);
    }

    [Fact]
    public void APlayItsScoresAndSavingThemRoundTrip()
    {
        int play = NewPlay("Partida");
        Play loaded = resources.LoadCurrentPlay(play);
        Assert.Equal(("Partida", 2), (loaded.Name, loaded.IdCurrentLevel));
        // An unknown play id gives null.
        Assert.Null(resources.LoadCurrentPlay(999));
        Assert.Equal(50, resources.LoadCurrentScores(play, 2)["Knowledge"]);

        resources.SaveScores(play, 2, 5, 60, 55, 45, 70, 35, TimeSpan.FromSeconds(75));
        Dictionary<string, int> scores = resources.LoadCurrentScores(play, 2);
        Assert.Equal(new[] { 60, 55, 45, 70, 35 }, new[] { scores["Align"], scores["Empower"], scores["Energize"], scores["Knowledge"], scores["Growing"] });
        Assert.Equal(5, resources.GetCurrentCardId(play, 2));
        Assert.Equal(TimeSpan.FromSeconds(75), resources.GetCurrentLevelPlayTime(play, 2));

        // Saving the game also adds the level's time to the play's total.
        resources.SaveCurrentGame(play, 2, 6, 61, 56, 46, 71, 36, TimeSpan.FromSeconds(30));
        // The 00:01:00 from NewPlay plus the 30 seconds passed here gives 00:01:30. The 75 seconds
        // given to SaveScores were not added to the play's total.
        Assert.Equal("00:01:30", Value($"SELECT GameTime FROM Plays WHERE Id = {play}"));
        Assert.Equal(new[] { 61, 56, 46, 71, 36 }, Scores(play, 2));
        Assert.Equal(6, resources.GetCurrentCardId(play, 2));
    }

    [Fact]
    public void SavingUnderANewNameCopiesThePlayItsOtherLevelsTheCurrentScoresAndItsLogs()
    {
        int play = NewPlay("Original");
        Sql($"UPDATE PlaysLevels SET ScoreAlign = 80, IdCurrentCard = 7 WHERE IdPlay = {play} AND IdLevel = 3");
        string logs = Application.dataPath + "/Logs";
        Directory.CreateDirectory(logs);
        File.WriteAllText($"{logs}/Play_{play}_Level_1.txt", "level one");

        int copy = resources.SaveNewCurrentGame(play, "Copia", 2, 5, 65, 50, 50, 50, 50, TimeSpan.FromSeconds(20));

        Assert.NotEqual(play, copy);
        // The copy's total is the original's 00:01:00 plus the 20 seconds given, so 00:01:20.
        Assert.Equal(new object[] { 1L, 1L, "Copia", 2L, "00:01:20" }, Sql($"SELECT IdUser, IdGame, Name, IdCurrentLevel, GameTime FROM Plays WHERE Id = {copy}").Single());
        Assert.Equal(new[] { 65, 50, 50, 50, 50 }, Scores(copy, 2));
        Assert.Equal(5, resources.GetCurrentCardId(copy, 2));
        // Level 3 is copied as stored, with Align 80 at card 7.
        Assert.Equal(80, Scores(copy, 3)[0]);
        Assert.Equal(7, resources.GetCurrentCardId(copy, 3));
        Assert.Equal("level one", File.ReadAllText($"{logs}/Play_{copy}_Level_1.txt"));
        // The original play's level 2 keeps its starting 50s.
        Assert.Equal(new[] { 50, 50, 50, 50, 50 }, Scores(play, 2));
    }

    [Fact]
    public void TheNextLevelSkipsGapsInTheOrderAndThereIsNoneAfterTheLast()
    {
        int play = NewPlay("Saltos");
        // Level 3 now has order 5, leaving a gap in the order, yet it is still found as the next
        // level.
        Sql("UPDATE GamesLevels SET LevelOrder = 5 WHERE IdLevel = 3");
        Assert.Equal(3, resources.GetNextLevelId(play));

        Sql($"UPDATE Plays SET IdCurrentLevel = 3 WHERE Id = {play}");
        // From the last level there is no next one, which is returned as -1.
        Assert.Equal(-1, resources.GetNextLevelId(play));
    }

    [Fact]
    public void ResettingTheFirstLevelGoesBackToFiftiesAndALaterLevelTakesTheLevelBeforesScores()
    {
        int play = NewPlay("Reinicio");
        resources.SaveScores(play, 2, 5, 70, 65, 60, 55, 40, TimeSpan.FromMinutes(2));
        resources.SaveScores(play, 3, 8, 10, 20, 30, 40, 90, TimeSpan.FromMinutes(3));

        // A later level restarts from the scores stored for the level before it. Level 3 takes
        // level 2's 70, 65, 60, 55, 40, with card 0 and zero time.
        resources.ResetCurrentLevelProgress(play, 3);
        Assert.Equal(new[] { 70, 65, 60, 55, 40 }, Scores(play, 3));
        Assert.Equal(0, resources.GetCurrentCardId(play, 3));
        Assert.Equal(TimeSpan.Zero, resources.GetCurrentLevelPlayTime(play, 3));

        // The first level has no level before it, so it restarts with every score at 50.
        resources.ResetCurrentLevelProgress(play, 2);
        Assert.Equal(new[] { 50, 50, 50, 50, 50 }, Scores(play, 2));
        Assert.Equal(0, resources.GetCurrentCardId(play, 2));
        Assert.Equal(TimeSpan.Zero, resources.GetCurrentLevelPlayTime(play, 2));
    }

    [Fact]
    public void AScoreEntersTheTop10WhenFewerThanTenAreHigherAndIsSavedWithItsPlay()
    {
        int play = NewPlay("Ranking");
        // Saves scores 60, 70, 80 and 90, giving four rows for the same play.
        for (int score = 60; score <= 90; score += 10)
        {
            resources.SaveScoreToRanking(play, "00:10:00", score);
        }
        Assert.Equal(new object[] { 1L, "Ranking", 90L, "00:10:00" }, Sql("SELECT IdUser, NamePlay, Score, GameTime FROM Ranking ORDER BY Score DESC").First());
        Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), ((string)Value("SELECT CreatedAt FROM Ranking")).Substring(0, 10));
        // With only four rows, even a score of 0 is in the top 10.
        Assert.True(resources.IsScoreInTop10(0));

        // Six more rows of 55 make ten rows: four above 55 and six equal to it.
        for (int i = 0; i < 6; i++)
        {
            resources.SaveScoreToRanking(play, "00:10:00", 55);
        }
        // A score of 55 has only four higher scores, so ties do not push it out, while 54 has all
        // ten above it.
        Assert.True(resources.IsScoreInTop10(55));
        Assert.False(resources.IsScoreInTop10(54));
    }
}
