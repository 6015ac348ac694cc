/*
 * Exercises the level and game editors as the admin. The tests build a level from cards; list,
 * edit and delete levels and games under owner checks; run every create and update form through
 * its validation popups; and play a newly built game through to its ranking row. Panels and Links
 * turn what a screen or a table shows into short strings, so a whole list fits in one assertion.
 * CheckForm drives one form's checks, and Snapshot proves that a rejected save wrote nothing.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LevelGameEditorTests : GameTest
{
    /// <summary>
    /// Every test runs as user 1, who owns the fixture's three levels and its game La nueva
    /// oficina.
    /// </summary>
    public LevelGameEditorTests()
    {
        StartAsAdmin();
    }

    /// <summary>
    /// Valid start and end texts in both languages, shared by the level and game forms.
    /// </summary>
    static readonly string[] texts =
    {
        "dialogueInputSpanish Empieza", "dialogueInputEnglish Start", "dialogueInputSpanishEnd Fin", "dialogueInputEnglishEnd End"
    };

    /// <summary>Each added panel's name and the order its dropdown shows.</summary>
    static string[] Panels(Transform content, string nameChild) => content.Cast<Transform>()
        .Select(p => p.Find(nameChild).GetComponent<TMP_Text>().text + " " + p.Find("DropdownOrder").GetComponent<TMP_Dropdown>().captionText.text).ToArray();

    /// <summary>
    /// Joins each row's values with spaces, so a link row reads like 9 1 for card 9 at order 1.
    /// </summary>
    static string[] Links(string sql) => Sql(sql).Select(r => string.Join(" ", r)).ToArray();

    [Fact]
    public void ALevelIsMadeFromTheUsersCardsWithTheirOrders()
    {
        Run("scene CreateCustomizeCards");
        Type("cardNameInput Nueva", "characterNameInput Pepa", "dialogueInputES Hola", "dialogueInputEN Hello", "rightResponseInputES Si", "rightResponseInputEN Yes",
            "leftResponseInputES No", "leftResponseInputEN No", "GrowthRightInput 0", "GrowthLeftInput 0", "DevelopRightInput 0", "DevelopLeftInput 0",
            "EnergizeRightInput 0", "EnergizeLeftInput 0", "EmpowerRightInput 0", "EmpowerLeftInput 0", "AlignRightInput +5", "AlignLeftInput -5");
        Run("call EventCardCreatorManager.SaveEventCard");

        Run("scene CustomizeLevelsMain", "call CustomizeLevelsManager.LoadScene CreateCustomizeLevels");
        CreateCustomizeLevelsManager create = Script<CreateCustomizeLevelsManager>();
        // The dropdown offers the admin's ten cards: nine from the fixture, with Nueva last at
        // index 9.
        Assert.Equal(10, create.cardDropdown.options.Count);
        Assert.Equal("Nueva", create.cardDropdown.options[9].text);
        Run("pick cardDropdown 9", "call CreateCustomizeLevelsManager.AddCardToPanel", "pick cardDropdown 4", "call CreateCustomizeLevelsManager.AddCardToPanel",
            "pick cardDropdown 0", "call CreateCustomizeLevelsManager.AddCardToPanel");
        // With three panels, each order dropdown offers one option per panel, 1 to 3.
        Assert.Equal(new[] { "1", "2", "3" }, create.contentPanel.Cast<Transform>().Last().Find("DropdownOrder").GetComponent<TMP_Dropdown>().options.Select(o => o.text));
        // Nueva gets index 2, order 3, and Horario flexible gets order 2. Removing the third panel
        // leaves two options, so Nueva's order 3 no longer exists and it shows 2, as the next
        // assertion confirms.
        Run("pick DropdownOrder#1 2", "pick DropdownOrder#2 1", "press ButtonRemoveCard#3", "wait 0.1");
        Assert.Equal(new[] { "Nueva 2", "Horario flexible 2" }, Panels(create.contentPanel, "CardSelectedName"));
        Assert.Equal(2, create.contentPanel.Cast<Transform>().First().Find("DropdownOrder").GetComponent<TMP_Dropdown>().options.Count);
        // Moving Horario flexible to order 1 puts it before Nueva in the saved links.
        Run("pick DropdownOrder#2 0", "call CreateCustomizeLevelsManager.ShowTab texts");
        Assert.True(create.tabTextsPanel.activeSelf && create.spanishPanel.activeSelf && !create.tabCardsPanel.activeSelf);
        Run("call CreateCustomizeLevelsManager.ShowTabLanguages english");
        Assert.True(create.englishPanel.activeSelf && !create.spanishPanel.activeSelf);

        Type(texts);
        Type("levelNameInput Mi nivel");
        Run("call CreateCustomizeLevelsManager.SaveLevel");
        Assert.Equal("Nivel guardado", create.popupMessage.text);
        long level = (long)Value("SELECT Id FROM Levels WHERE Name = 'Mi nivel'");
        Assert.Equal(new object[] { 1L, "Empieza", "Start", "Fin", "End" }, Sql($"SELECT IdUser, TextES, TextEN, TextEndEs, TextEndEn FROM Levels WHERE Id = {level}").Single());
        Assert.Equal(new[] { "Horario flexible", "Nueva" }, Links($"SELECT E.Name FROM LevelEventCards L JOIN EventCards E ON E.Id = L.IdCard WHERE L.IdLevel = {level} ORDER BY L.CardOrder"));
        Assert.Equal("", Errors);
    }

    [Fact]
    public void LevelsAreListedEditedInTheirOrderAndDeletedWithTheirCardsOnlyByTheirOwner()
    {
        // This level is owned by user 2, so the list must leave it out.
        Sql("INSERT INTO Levels (Id, IdUser, Name, TextES, TextEN, TextEndEs, TextEndEn) VALUES (4, 2, 'Ajeno', 'a', 'a', 'a', 'a')");
        Run("scene ListCustomizeLevels");
        ListCustomizeLevelsManager list = Script<ListCustomizeLevelsManager>();
        Assert.Equal(new[] { "Tutorial", "El primer día", "La entrega" }, list.contentPanel.Cast<Transform>().Select(r => r.Find("LevelNameText").GetComponent<TMP_Text>().text));

        // Editing level 2 loads its name, its end text and its three cards with their saved orders
        // 1 to 3.
        Run("press ButtonEdit#2", "wait 0.1");
        UpdateCustomizeLevelsManager edit = Script<UpdateCustomizeLevelsManager>();
        Assert.Equal("El primer día", edit.levelNameInput.text);
        Assert.Equal("Stories/StoryEnd", Value("SELECT ImagenEnd FROM Levels WHERE Id = 2"));
        Assert.Equal("El equipo ya te conoce y confía un poco más en ti.", edit.dialogueInputSpanishEnd.text);
        Assert.Equal(new[] { "Reunión de bienvenida 1", "Horario flexible 2", "Curso de formación 3" }, Panels(edit.contentPanel, "CardSelectedName"));

        // Adding Celebración makes four panels; it is set to order 1 and Reunión de bienvenida to
        // order 4. Removing Horario flexible leaves three options, so order 4 falls back to 3.
        Run("pick cardDropdown 8", "press addCardButton", "pick DropdownOrder#4 0", "pick DropdownOrder#1 3", "press ButtonRemoveCard#2", "wait 0.1");
        Assert.Equal(new[] { "Reunión de bienvenida 3", "Curso de formación 3", "Celebración 1" }, Panels(edit.contentPanel, "CardSelectedName"));
        // Curso de formación moves to order 2, so the saved links run Celebración, Curso de
        // formación, Reunión de bienvenida, which are card ids 9, 6 and 4.
        Run("pick DropdownOrder#2 1");
        Run("type levelNameInput Primer día", "call UpdateCustomizeLevelsManager.SaveLevel");
        Assert.Equal("Nivel guardado", edit.popupMessage.text);
        Assert.Equal("Primer día", Value("SELECT Name FROM Levels WHERE Id = 2"));
        Assert.Equal(new[] { "9 1", "6 2", "4 3" }, Links("SELECT IdCard, CardOrder FROM LevelEventCards WHERE IdLevel = 2 ORDER BY CardOrder"));

        // Deleting La entrega, level 3, also removes its card links.
        Run("scene ListCustomizeLevels", "press ButtonDelete#3");
        Assert.Equal("¿Quieres borrar el nivel La entrega?", Script<ListCustomizeLevelsManager>().popupMessage.text);
        Run("press acceptButton");
        Assert.Equal("Nivel borrado", Script<ListCustomizeLevelsManager>().popupMessage.text);
        Assert.Equal(0L, Value("SELECT COUNT(*) FROM Levels WHERE Id = 3"));
        Assert.Equal(0L, Value("SELECT COUNT(*) FROM LevelEventCards WHERE IdLevel = 3"));

        Run("press ButtonDelete#2");
        // The user changes between the question and the accept, so ownership is checked at accept
        // time and level 2 keeps its three links.
        PlayerPrefs.SetInt("LoggedInUserId", 2);
        Run("press acceptButton");
        Assert.Equal("No puedes borrar este nivel", Script<ListCustomizeLevelsManager>().popupMessage.text);
        Assert.Equal(3L, Value("SELECT COUNT(*) FROM LevelEventCards WHERE IdLevel = 2"));

        // With the popup closed, a language change still relabels the rebuilt rows.
        Run("call ListCustomizeLevelsManager.ClosePopup", "call LocalizationManager.ChangeLanguage en", "wait 0.1");
        Assert.Equal("Edit", Script<ListCustomizeLevelsManager>().contentPanel.Cast<Transform>().First().Find("ButtonEdit").GetComponentInChildren<TMP_Text>().text);
        Assert.Equal("", Errors);

        // Saved by a user who owns none of its cards, the level fails and keeps its cards.
        Run("scene UpdateCustomizeLevels", "call UpdateCustomizeLevelsManager.SaveLevel");
        // Errors was empty just before, so this exception text was logged by this save.
        Assert.Contains("Sequence contains no matching element", Errors);
        Assert.Equal(3L, Value("SELECT COUNT(*) FROM LevelEventCards WHERE IdLevel = 2"));
    }

    /// <summary>
    /// Dumps every row of the four level and game tables into one string, so two dumps differ only
    /// if something was written between them.
    /// </summary>
    static string Snapshot() => string.Join("|", new[] { "Levels", "LevelEventCards", "Games", "GamesLevels" }.SelectMany(t => Links("SELECT * FROM " + t)));

    /// <summary>Runs one form's checks in the order they stop at; a failing check saves nothing.</summary>
    static void CheckForm(string scene, string manager, string save, Func<TMP_Text> popup, string nameField, string takenName, string nameTaken, string add)
    {
        Run("scene " + scene);
        string before = Snapshot();
        string call = "call " + manager + "." + save;
        // A non-null add call marks a create form, which starts with no panels. An update form
        // starts from the panels it loaded.
        bool creating = add != null;
        if (creating)
        {
            Type(texts);
            Type(nameField + " Nuevo");
        }
        else
        {
            // The panel count is read before any removal, so pressing ButtonRemoveCard#1 that many
            // times empties the list, whatever its length.
            int panels = Host.Objects.Count(g => g.name == "DropdownOrder");
            // Setting the second panel to index 0 makes its order clash with the first panel's,
            // which the duplicate-order check reports.
            Run("pick DropdownOrder#2 0", call);
            Assert.Equal("Dos elementos tienen el mismo orden", popup().text);
            for (int i = 0; i < panels; i++)
            {
                Run("press ButtonRemoveCard#1");
            }
        }
        // With no panels at all, the save stops on the required-fields message.
        Run(call);
        Assert.Equal("Rellena todos los campos obligatorios", popup().text);
        if (creating)
        {
            // Two panels added in a row share an order, so the save now stops on the
            // duplicate-order message.
            Run(add, add, call);
            Assert.Equal("Dos elementos tienen el mismo orden", popup().text);
        }
        // The loop keeps whatever panels are left: two clashing ones when creating and none when
        // updating. Each case still gets its own field message, so the text, length and name
        // checks run before the panel checks. Names over 50 and texts over 400 share one message.
        foreach ((string field, string message) in new[]
        {
            ("dialogueInputEnglishEnd ", "Rellena todos los campos obligatorios"),
            (nameField + " " + new string('x', 51), "El nombre admite 50 caracteres y cada texto 400"),
            ("dialogueInputSpanish " + new string('x', 401), "El nombre admite 50 caracteres y cada texto 400"),
            (nameField + " " + takenName, nameTaken),
        })
        {
            // The valid texts and the name Nuevo are retyped, and then the case's field overrides
            // one of them.
            Type(texts);
            Type(nameField + " Nuevo", field);
            Run(call);
            Assert.Equal(message, popup().text);
        }
        // The tables match their state from before the form was filled, so no failing check saved
        // anything.
        Assert.Equal(before, Snapshot());
    }

    [Fact]
    public void EachLevelAndGameFormCheckShowsItsPopupAndSavesNothing()
    {
        // Otro juego gives the game update form a name already taken by a game other than game 1.
        Sql("INSERT INTO Games (IdUser, Name, TextES, TextEN, TextEndEs, TextEndEn) VALUES (1, 'Otro juego', 'a', 'a', 'a', 'a')");
        // These select what the update scenes load: level 2, for which La entrega is another
        // level's name, and game 1.
        PlayerPrefs.SetInt("EditingLevelId", 2);
        PlayerPrefs.SetInt("EditingGameId", 1);
        const string levelTaken = "Ya existe un nivel con ese nombre", gameTaken = "Ese nombre ya existe. Elige otro";
        // Passing an add call sends the create forms down the creating path; null sends the update
        // forms down the path that works on loaded panels.
        CheckForm("CreateCustomizeLevels", "CreateCustomizeLevelsManager", "SaveLevel", () => Script<CreateCustomizeLevelsManager>().popupMessage, "levelNameInput", "La entrega", levelTaken, "call CreateCustomizeLevelsManager.AddCardToPanel");
        CheckForm("UpdateCustomizeLevels", "UpdateCustomizeLevelsManager", "SaveLevel", () => Script<UpdateCustomizeLevelsManager>().popupMessage, "levelNameInput", "La entrega", levelTaken, null);
        CheckForm("CreateCustomizeGames", "CreateCustomizeGamesManager", "SaveGame", () => Script<CreateCustomizeGamesManager>().popupMessage, "gameNameInput", "La nueva oficina", gameTaken, "call CreateCustomizeGamesManager.AddLevelToPanel");
        CheckForm("UpdateCustomizeGames", "UpdateCustomizeGamesManager", "SaveGame", () => Script<UpdateCustomizeGamesManager>().popupMessage, "gameNameInput", "Otro juego", gameTaken, null);
    }

    [Fact]
    public void GamesAreMadeFromTheUsersLevelsListedEditedAndDeletedOnlyByTheirOwner()
    {
        // This level is owned by user 2, so the level dropdown must not offer it.
        Sql("INSERT INTO Levels (Id, IdUser, Name, TextES, TextEN, TextEndEs, TextEndEn) VALUES (4, 2, 'Ajeno', 'a', 'a', 'a', 'a')");
        Run("scene CustomizeGamesMain", "call CustomizeGamesManager.LoadScene CreateCustomizeGames");
        CreateCustomizeGamesManager create = Script<CreateCustomizeGamesManager>();
        Assert.Equal(new[] { "Tutorial", "El primer día", "La entrega" }, create.levelDropdown.options.Select(o => o.text));
        // La entrega, level 3, and Tutorial, level 1, are added. Giving the first panel order 2
        // puts Tutorial first, hence the links 1 1 and 3 2.
        Run("pick levelDropdown 2", "call CreateCustomizeGamesManager.AddLevelToPanel", "pick levelDropdown 0", "call CreateCustomizeGamesManager.AddLevelToPanel",
            "pick DropdownOrder#1 1", "call CreateCustomizeGamesManager.ShowTab texts");
        Assert.True(create.tabTextsPanel.activeSelf && create.spanishPanel.activeSelf && !create.tabLevelsPanel.activeSelf);
        Type(texts);
        Run("type gameNameInput Mi juego", "call CreateCustomizeGamesManager.SaveGame");
        Assert.Equal("Juego guardado", create.popupMessage.text);
        long game = (long)Value("SELECT Id FROM Games WHERE Name = 'Mi juego'");
        // Nothing sets an image, and Imagen comes back as an empty string.
        Assert.Equal(new object[] { 1L, "Empieza", "End", "" }, Sql($"SELECT IdUser, TextES, TextEndEn, Imagen FROM Games WHERE Id = {game}").Single());
        Assert.Equal(new[] { "1 1", "3 2" }, Links($"SELECT IdLevel, LevelOrder FROM GamesLevels WHERE IdGame = {game} ORDER BY LevelOrder"));

        // This game is owned by user 2, so the game list leaves it out.
        Sql("INSERT INTO Games (IdUser, Name, TextES, TextEN, TextEndEs, TextEndEn) VALUES (2, 'Juego ajeno', 'a', 'a', 'a', 'a')");
        Run("scene ListCustomizeGames");
        Assert.Equal(new[] { "La nueva oficina", "Mi juego" }, Script<ListCustomizeGamesManager>().contentPanel.Cast<Transform>().Select(r => r.Find("GameNameText").GetComponent<TMP_Text>().text));
        Run("press ButtonEdit#2", "wait 0.1");
        UpdateCustomizeGamesManager edit = Script<UpdateCustomizeGamesManager>();
        Assert.Equal("Mi juego", edit.gameNameInput.text);
        Assert.Equal(new[] { "Tutorial 1", "La entrega 2" }, Panels(edit.contentPanel, "LevelSelectedName"));
        // El primer día, level 2, is added and Tutorial removed. The second remaining panel, El
        // primer día, gets order 1, which leaves La entrega at 2, hence the links 2 1 and 3 2.
        Run("pick levelDropdown 1", "press addLevelButton", "press ButtonRemoveCard#1", "wait 0.1", "pick DropdownOrder#2 0", "type dialogueInputEnglish Begin", "call UpdateCustomizeGamesManager.SaveGame");
        Assert.Equal("Juego guardado", edit.popupMessage.text);
        Assert.Equal("Begin", Value($"SELECT TextEN FROM Games WHERE Id = {game}"));
        Assert.Equal(new[] { "2 1", "3 2" }, Links($"SELECT IdLevel, LevelOrder FROM GamesLevels WHERE IdGame = {game} ORDER BY LevelOrder"));

        Run("scene ListCustomizeGames", "press ButtonDelete#2");
        ListCustomizeGamesManager list = Script<ListCustomizeGamesManager>();
        Assert.Equal("¿Quieres borrar Mi juego?", list.popupMessage.text);
        Run("press acceptButton");
        Assert.Equal("Borrado correctamente", list.popupMessage.text);
        // After accepting, the notification canvas stays open to show the result.
        Assert.True(list.modalNotificationCanvas.activeSelf);
        Assert.Equal(0L, Value($"SELECT COUNT(*) FROM Games WHERE Id = {game}"));
        Assert.Equal(0L, Value($"SELECT COUNT(*) FROM GamesLevels WHERE IdGame = {game}"));

        Run("press ButtonDelete#1");
        // Switching to user 2 before accepting makes the delete of game 1 fail, and it keeps both
        // of its level links.
        PlayerPrefs.SetInt("LoggedInUserId", 2);
        Run("press acceptButton");
        Assert.Equal("No tienes permiso para borrarlo", list.popupMessage.text);
        Assert.Equal(2L, Value("SELECT COUNT(*) FROM GamesLevels WHERE IdGame = 1"));
        Assert.Equal("", Errors);
    }

    [Fact]
    public void AGameMadeHereIsPickedAndPlaysThroughItsLevelsToItsRanking()
    {
        Run("scene CreateCustomizeLevels", "pick cardDropdown 8", "call CreateCustomizeLevelsManager.AddCardToPanel", "type levelNameInput Corto");
        Type(texts);
        // Corto, the fourth level at index 3, and Tutorial make up the game. Giving the second
        // panel, Tutorial, order 2 makes Corto play first.
        Run("call CreateCustomizeLevelsManager.SaveLevel", "scene CreateCustomizeGames", "pick levelDropdown 3", "call CreateCustomizeGamesManager.AddLevelToPanel",
            "pick levelDropdown 0", "call CreateCustomizeGamesManager.AddLevelToPanel", "pick DropdownOrder#2 1", "type gameNameInput Mi juego");
        Type(texts);
        Run("call CreateCustomizeGamesManager.SaveGame");

        // StartGame is reloaded at most 50 times, until its title shows the new game. The
        // null-conditional covers the first check, made before any StartGameManager exists.
        for (int tries = 0; tries < 50 && Script<StartGameManager>()?.storyTitle.text != "Mi juego"; tries++)
        {
            Run("scene StartGame");
        }
        Run("call StartGameManager.SkipTypingEffect");
        Assert.Equal("Empieza", Script<StartGameManager>().storyDescription.text);
        // The typed play name is the one the ranking row stores at the end.
        Run("type gameNameInput Propia", "call StartGameManager.StartGame", "wait 0.1");
        Assert.Equal("Corto", Script<StartLevelManager>().storyTitle.text);
        Run("call StartLevelManager.StartGame", "wait 0.1");
        // Corto's single card shows its character, and one drag finishes the level.
        Assert.Equal("Luis", GameManager.Instance.characterName.text);
        Run("drag 3", "wait 0.1", "call LevelRankingManager.Continue", "call EndLevelManager.Continue", "wait 0.1");
        Assert.Equal("Tutorial", Script<StartLevelManager>().storyTitle.text);
        // Tutorial is played with three drags and then repeated. The running scores then equal
        // those stored for level 4, Corto, so a repeat starts again from the scores the previous
        // level ended with.
        Run("call StartLevelManager.StartGame", "wait 0.1", "drag 3", "drag 3", "drag 3", "wait 0.1", "call LevelRankingManager.OnButtonClick Repeat", "wait 0.1");
        Assert.Equal(Stored(4), Scores());
        // The replayed Tutorial ends the game, and its end screen carries the game's title.
        Run("drag 3", "drag 3", "drag 3", "wait 0.1", "call LevelRankingManager.Continue", "call EndLevelManager.Continue", "wait 0.1");
        Assert.Equal("Mi juego", Script<EndGameManager>().storyTitle.text);
        Run("call EndGameManager.Continue", "wait 0.1");
        Assert.Equal("EndGameRanking", ActiveScene);
        // The play leaves a single ranking row under the typed name, with its total score.
        Assert.Equal(new object[] { "Propia", 56L }, Sql("SELECT NamePlay, Score FROM Ranking").Single());
        Assert.Equal("", Errors);
    }
}
