/*
 * Drives the card, random-card and dropdown-sample screens with Player commands as the admin, then
 * checks their labels, popups and the rows left in the database. Each form test fills every field
 * with valid values first and then overwrites one, so only one check can fail per save. Queries
 * after each save confirm what was or was not written.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class CardEditorTests : GameTest
{
    /// <summary>
    /// Every test runs as user 1, the admin, who owns the fixture cards the assertions count and
    /// edit.
    /// </summary>
    public CardEditorTests()
    {
        StartAsAdmin();
    }

    /// <summary>
    /// Valid values for every event-card input, each a field name and the text typed into it.
    /// Scores use the signed form the form demands, and AlignLeftInput -100 sits at the low end of
    /// the accepted range.
    /// </summary>
    static readonly string[] cardFields =
    {
        "cardNameInput Nueva", "characterNameInput Pepa", "dialogueInputES Hola", "dialogueInputEN Hello", "rightResponseInputES Si",
        "rightResponseInputEN Yes", "leftResponseInputES No", "leftResponseInputEN No", "GrowthRightInput +5", "GrowthLeftInput -5",
        "DevelopRightInput 0", "DevelopLeftInput 0", "EnergizeRightInput 0", "EnergizeLeftInput 0", "EmpowerRightInput 0",
        "EmpowerLeftInput 0", "AlignRightInput +10", "AlignLeftInput -100"
    };

    /// <summary>
    /// Valid values for every random-card input; the dice value 20 is the top of the 0 to 20 range.
    /// </summary>
    static readonly string[] randomFields =
    {
        "cardNameInput Dado", "textInputES Texto", "textInputEN Text", "optionOKInputES Bien", "optionOKInputEN Good",
        "optionKOInputES Mal", "optionKOInputEN Bad", "randomCardValueInput 20"
    };

    /// <summary>
    /// Reads the name label of each row under a list's content panel, in child order, so the list's
    /// length and contents can be asserted.
    /// </summary>
    static string[] Listed(Transform content) => content.Cast<Transform>().Select(row => row.Find("CardNameText").GetComponent<TMP_Text>().text).ToArray();

    [Fact]
    public void TheMenuScreensShowTheirLabelsAndOpenTheNextScreens()
    {
        Run("call MainMenu.LoadScene CustomizeMain", "wait 0.1");
        Assert.Equal("CustomizeMain", ActiveScene);
        Assert.Equal(new[] { "Menú desarrollador", "Juegos", "Niveles", "Cartas", "Cartas aleatorias" },
            new[] { "CustomizeSubTitle", "ButtonGamesText", "ButtonLevelsText", "ButtonCardsText", "ButtonRandomCardsText" }.Select(Text));

        Run("call CustomizedManager.LoadScene CustomizeCardsMain");
        Assert.Equal(new[] { "Cartas", "Crear", "Editar o borrar" }, new[] { "CustomizeCardsSubTitle", "ButtonCreateText", "ButtonEditDeleteText" }.Select(Text));
        Run("call CustomizedCardsManager.LoadScene ListCustomizeCards");
        Assert.Equal("ListCustomizeCards", ActiveScene);

        Run("scene RandomCardsMain");
        Assert.Equal(new[] { "Cartas aleatorias", "Crear", "Editar o borrar" }, new[] { "RandomCardsSubTitle", "ButtonCreateText", "ButtonEditDeleteText" }.Select(Text));
        Run("call RandomCardsManager.LoadScene CreateRandomCards");
        Assert.Equal("CreateRandomCards", ActiveScene);
        // Errors keeps only the logged lines that start with [Exception] or [Error], so an empty
        // string means none of the calls above logged one.
        Assert.Equal("", Errors);
    }

    [Fact]
    public void CreatingACardBrowsesTheSpritesShowsItsTabsAndSavesItForTheUser()
    {
        Run("scene CreateCustomizeCards");
        EventCardCreatorManager creator = Script<EventCardCreatorManager>();
        // Sprite browsing wraps both ways. From Character1, PrevSprite goes to Character4, and two
        // NextSprite calls then go 4 to 1 to 2, which makes a cycle of four sprites.
        Assert.Equal("Character1", creator.spritePreview.sprite.name);
        Run("call EventCardCreatorManager.PrevSprite");
        Assert.Equal("Character4", creator.spritePreview.sprite.name);
        Run("call EventCardCreatorManager.NextSprite", "call EventCardCreatorManager.NextSprite");
        Assert.Equal("Character2", creator.spritePreview.sprite.name);

        Assert.True(creator.charactersPanel.activeSelf);
        Run("call EventCardCreatorManager.ShowTab texts");
        Assert.True(creator.textsPanel.activeSelf && creator.spanishPanel.activeSelf && !creator.charactersPanel.activeSelf);
        Run("call EventCardCreatorManager.ShowTabLanguages english");
        Assert.True(creator.englishPanel.activeSelf && !creator.spanishPanel.activeSelf);
        Assert.Equal("Respuesta derecha* ", Text("AnswerRightTextEnglish"));
        Run("call EventCardCreatorManager.ShowTab scoring");
        Assert.True(creator.scoringPanel.activeSelf && !creator.textsPanel.activeSelf);
        Assert.Equal("Alinear* ", Text("AlignText"));

        Type(cardFields);
        Run("call EventCardCreatorManager.SaveEventCard");
        Assert.Equal("Carta guardada", creator.popupMessage.text);
        // The row belongs to user 1 and has SpriteID 2, from the Character2 preview chosen above.
        // Scores are stored as the typed strings with their signs, so -100 and +10 come back as
        // text.
        Assert.Equal(new object[] { 1L, "Pepa", 2L, "Hello", "No", "-100", "+10", "-5", "+5", "0" },
            Sql("SELECT IdUser, CharacterName, SpriteID, DialogueEN, AnswerLES, AlignScoreL, AlignScoreR, GrowthScoreL, GrowthScoreR, DevelopScoreR FROM EventCards WHERE Name = 'Nueva'").Single());
        Assert.Equal("", Errors);
    }

    [Fact]
    public void EachCardFormCheckShowsItsPopupAndSavesNothing()
    {
        // Create and update are held to the same checks. EditingCardId 4 gives the update screen
        // card 4 to load, and that card's name is checked after the loop.
        foreach (string scene in new[] { "CreateCustomizeCards", "UpdateCustomizeCards" })
        {
            PlayerPrefs.SetInt("EditingCardId", 4);
            Run("scene " + scene);
            Type(cardFields);
            string save = scene == "CreateCustomizeCards" ? "call EventCardCreatorManager.SaveEventCard" : "call UpdateCustomizeCardsManager.SaveUpdatedCard";
            TMP_Text popup = scene == "CreateCustomizeCards" ? Script<EventCardCreatorManager>().popupMessage : Script<UpdateCustomizeCardsManager>().popupMessage;
            // Each limit is probed one past its edge: 51 name characters, 251 dialogue characters
            // and 50 response characters fail. A score of 5 with no sign is refused, and Horario
            // flexible is the name of a fixture card.
            foreach ((string field, string message) in new[]
            {
                ("leftResponseInputEN  ", "Rellena todos los campos obligatorios"),
                ("characterNameInput " + new string('x', 51), "Los nombres admiten como mucho 50 caracteres"),
                ("dialogueInputES " + new string('x', 251), "El diálogo admite como mucho 250 caracteres"),
                ("rightResponseInputEN " + new string('x', 50), "Las respuestas admiten como mucho 49 caracteres"),
                ("EmpowerLeftInput 5", "Cada puntuación es 0 o un número con signo entre -100 y 100 como +5"),
                ("EmpowerLeftInput +100", "Cada puntuación es 0 o un número con signo entre -100 y 100 como +5"),
                ("cardNameInput Horario flexible", "Ya existe una carta con ese nombre"),
            })
            {
                // Retyping the valid values undoes the previous case's bad field, so only the
                // field typed next is wrong.
                Type(cardFields);
                Type(field);
                Run(save);
                Assert.Equal(message, popup.text);
            }
            // No card called Nueva exists after any rejected save. On the update pass, card 4
            // keeps its fixture name even though Nueva was typed over it.
            Assert.Equal(0L, Value("SELECT COUNT(*) FROM EventCards WHERE Name = 'Nueva'"));
            Assert.Equal("Reunión de bienvenida", Value("SELECT Name FROM EventCards WHERE Id = 4"));
        }
    }

    [Fact]
    public void TheUsersCardsAreListedEditedUnderTheirOwnNameAndDeletedAfterAsking()
    {
        // This card is owned by user 2, so the list must leave it out.
        Sql("INSERT INTO EventCards (IdUser, Name, CharacterName, SpriteID, DialogueES, DialogueEN, AnswerRES, AnswerREN, AnswerLES, AnswerLEN) VALUES (2, 'Ajena', 'X', 1, 'a', 'a', 'a', 'a', 'a', 'a')");
        // Opened with no card chosen, the edit screen says so and can be closed.
        Run("scene UpdateCustomizeCards", "wait 0.1");
        Assert.Equal("No se pudieron cargar los datos", Script<UpdateCustomizeCardsManager>().popupMessage.text);
        Assert.True(Script<UpdateCustomizeCardsManager>().closeButton.activeSelf);

        Run("scene ListCustomizeCards");
        ListCustomizeCardsManager list = Script<ListCustomizeCardsManager>();
        // The admin owns nine fixture cards, and the list shows only those.
        Assert.Equal(9, Listed(list.contentPanel).Length);
        Assert.DoesNotContain("Ajena", Listed(list.contentPanel));

        Run("press ButtonEdit#4", "wait 0.1");
        UpdateCustomizeCardsManager edit = Script<UpdateCustomizeCardsManager>();
        Assert.Equal("Reunión de bienvenida", edit.cardNameInput.text);
        Assert.Equal("+10", edit.AlignRightInput.text);
        Assert.Equal("Character1", edit.spritePreview.sprite.name);
        // NextSprite moves Character1 to Character2, so the saved SpriteID becomes 2. The
        // untouched name is written back unchanged.
        Run("call UpdateCustomizeCardsManager.NextSprite", "type AlignRightInput +20", "type dialogueInputEN Shall we meet?", "call UpdateCustomizeCardsManager.SaveUpdatedCard");
        Assert.Equal("Carta guardada", edit.popupMessage.text);
        Assert.Equal(new object[] { "Reunión de bienvenida", "+20", "Shall we meet?", 2L }, Sql("SELECT Name, AlignScoreR, DialogueEN, SpriteID FROM EventCards WHERE Id = 4").Single());

        // Pressing delete only asks a question that names the card; card 9 stays until
        // acceptButton is pressed.
        Run("call UpdateCustomizeCardsManager.LoadPreviousScene", "press ButtonDelete#9");
        Assert.Equal("¿Quieres borrar la carta Celebración?", Script<ListCustomizeCardsManager>().popupMessage.text);
        Assert.Equal(1L, Value("SELECT COUNT(*) FROM EventCards WHERE Id = 9"));
        Run("press acceptButton");
        Assert.Equal("Carta borrada", Script<ListCustomizeCardsManager>().popupMessage.text);
        Assert.Equal(0L, Value("SELECT COUNT(*) FROM EventCards WHERE Id = 9"));
        Assert.Equal(8, Listed(Script<ListCustomizeCardsManager>().contentPanel).Length);

        Run("press ButtonDelete#8");
        // The user changes after the question opens and before it is accepted. The refusal shows
        // that ownership is checked against the user logged in at accept time, and card 8 stays.
        PlayerPrefs.SetInt("LoggedInUserId", 2);
        Run("press acceptButton");
        Assert.Equal("No puedes borrar esta carta", Script<ListCustomizeCardsManager>().popupMessage.text);
        Assert.Equal(1L, Value("SELECT COUNT(*) FROM EventCards WHERE Id = 8"));
        Assert.Equal("", Errors);
    }

    [Fact]
    public void RandomCardsAreCreatedWithALocalizedPillarListedEditedAndDeleted()
    {
        Run("scene CreateRandomCards");
        RandomCardCreatorManager creator = Script<RandomCardCreatorManager>();
        Assert.True(creator.textsPanel.activeSelf && creator.spanishPanel.activeSelf);
        Run("call RandomCardCreatorManager.ShowTabLanguages english");
        Assert.True(creator.englishPanel.activeSelf && !creator.spanishPanel.activeSelf);
        Run("call RandomCardCreatorManager.ShowTab scoring");
        // The pillar options follow the current language: en relabels the same five options, and
        // es restores them before saving.
        Assert.Equal(new[] { "Alinear", "Empoderar", "Energizar", "Desarrollar", "Crecer" }, creator.pillarsDropdown.options.Select(o => o.text));
        LocalizationManager.Instance.ChangeLanguage("en");
        Assert.Equal(new[] { "Align", "Empower", "Energize", "Develop", "Growth" }, creator.pillarsDropdown.options.Select(o => o.text));
        LocalizationManager.Instance.ChangeLanguage("es");

        Type(randomFields);
        // In both saves of this test, PillarId is the dropdown index plus one: index 3,
        // Desarrollar, gives 4, and index 2 later gives 3.
        Run("pick pillarsDropdown 3", "call RandomCardCreatorManager.SaveRandomCard");
        Assert.Equal("Carta guardada", creator.popupMessage.text);
        Assert.Equal(new object[] { "Texto", "Bad", 4L, 20L }, Sql("SELECT TextES, OptionKOEN, PillarId, ValueDice FROM RandomCards WHERE Name = 'Dado'").Single());

        Run("scene ListRandomCards");
        // The table holds no other random cards, so the new card is the list's only row.
        Assert.Equal(new[] { "Dado" }, Listed(Script<ListRandomCardsManager>().contentPanel));
        Run("press ButtonEdit", "wait 0.1", "call UpdateRandomCardsManager.ShowTab scoring");
        UpdateRandomCardsManager edit = Script<UpdateRandomCardsManager>();
        Assert.Equal("Dado", edit.cardNameInput.text);
        Assert.Equal(3, edit.pillarsDropdown.value);
        Assert.Equal("Desarrollar", edit.pillarsDropdown.captionText.text);
        // The picked pillar stays picked through a language change.
        Run("pick pillarsDropdown 2", "call LocalizationManager.ChangeLanguage en", "call LocalizationManager.ChangeLanguage es");
        // The picked index 2 survives the language round trip and is saved as PillarId 3. A dice
        // value of 0, the bottom of the range, is accepted.
        Run("type randomCardValueInput 0", "type optionOKInputEN Fine", "call UpdateRandomCardsManager.SaveUpdatedCard");
        Assert.Equal("Carta guardada", edit.popupMessage.text);
        Assert.Equal(new object[] { "Dado", "Fine", 3L, 0L }, Sql("SELECT Name, OptionOKEN, PillarId, ValueDice FROM RandomCards").Single());

        Run("call UpdateRandomCardsManager.LoadPreviousScene", "scene ListRandomCards", "press ButtonDelete");
        Assert.Equal("¿Quieres borrar la carta Dado?", Script<ListRandomCardsManager>().popupMessage.text);
        // With the popup closed, a language change still relabels the rebuilt rows.
        Run("call ListRandomCardsManager.ClosePopup", "call LocalizationManager.ChangeLanguage en", "wait 0.1");
        Assert.Equal("Edit", Script<ListRandomCardsManager>().contentPanel.Cast<Transform>().Single().Find("ButtonEdit").GetComponentInChildren<TMP_Text>().text);
        Run("call LocalizationManager.ChangeLanguage es", "wait 0.1", "press ButtonDelete", "press acceptButton");
        Assert.Equal("Carta borrada", Script<ListRandomCardsManager>().popupMessage.text);
        Assert.Equal(0L, Value("SELECT COUNT(*) FROM RandomCards"));
        Assert.Equal("", Errors);
    }

    [Fact]
    public void EachRandomCardFormCheckShowsItsPopupAndSavesNothing()
    {
        // Existente supplies a name that is already taken. Otra, Id 2, is the card the update
        // screen loads through EditingRandomCardId.
        Sql("INSERT INTO RandomCards (Id, Name, TextES, TextEN, OptionOKES, OptionOKEN, OptionKOES, OptionKOEN, PillarId, ValueDice) VALUES (1, 'Existente', 'a', 'a', 'a', 'a', 'a', 'a', 1, 1), (2, 'Otra', 'a', 'a', 'a', 'a', 'a', 'a', 2, 2)");
        PlayerPrefs.SetInt("EditingRandomCardId", 2);
        foreach (string scene in new[] { "CreateRandomCards", "UpdateRandomCards" })
        {
            Run("scene " + scene, "call " + (scene == "CreateRandomCards" ? "RandomCardCreatorManager" : "UpdateRandomCardsManager") + ".ShowTab scoring");
            string save = scene == "CreateRandomCards" ? "call RandomCardCreatorManager.SaveRandomCard" : "call UpdateRandomCardsManager.SaveUpdatedCard";
            TMP_Text popup = scene == "CreateRandomCards" ? Script<RandomCardCreatorManager>().popupMessage : Script<UpdateRandomCardsManager>().popupMessage;
            // Each limit is probed one past its edge: 51 name, 251 text and 101 option characters
            // fail, and so do dice values 21 and -1. On the update pass, Existente belongs to a
            // card other than the one being edited.
            foreach ((string field, string message) in new[]
            {
                ("optionKOInputES  ", "Rellena todos los campos obligatorios"),
                ("cardNameInput " + new string('x', 51), "El nombre admite como mucho 50 caracteres"),
                ("textInputEN " + new string('x', 251), "El texto admite como mucho 250 caracteres"),
                ("optionOKInputES " + new string('x', 101), "Las opciones admiten como mucho 100 caracteres"),
                ("randomCardValueInput 21", "El valor es un número entero de 0 a 20"),
                ("randomCardValueInput -1", "El valor es un número entero de 0 a 20"),
                ("cardNameInput Existente", "Ya existe una carta con ese nombre"),
            })
            {
                Type(randomFields);
                Type(field);
                Run(save);
                Assert.Equal(message, popup.text);
            }
            // Both rows keep their names in Id order, so no rejected save renamed Otra or added a
            // card.
            Assert.Equal(new object[] { "Existente", "Otra" }, Sql("SELECT Name FROM RandomCards ORDER BY Id").Select(r => r[0]));
        }
    }

    [Fact]
    public void TheDropdownSampleShowsBothValuesOrAsksForASelection()
    {
        Run("scene DropdownSample", "call DropdownSample.OnButtonClick");
        Assert.Equal("Error: Please make a selection", Text("text"));
        // Index 0 counts as a selection even in the dropdown with a placeholder. The message lists
        // the index from dropdownWithoutPlaceholder first, then the one from
        // dropdownWithPlaceholder.
        Run("pick dropdownWithoutPlaceholder 2", "pick dropdownWithPlaceholder 0", "call DropdownSample.OnButtonClick");
        Assert.Equal("Selected values:\n2 - 0", Text("text"));
    }
}
