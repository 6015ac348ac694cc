/*
 * Tests the title screen, language switching, the configuration screen and the main menu through
 * the GameTest harness, starting the player in each test. The tests check localized labels and the
 * popups that ask before quitting. They also check that saved volumes survive a restart and that
 * LocalizationManager raises its change event only for a new language.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void TitleScreenLocalizesFloatsTheStartButtonAndConfirmsBeforeQuitting()
    {
        Player.Start();
        Assert.Equal("Empezar", Text("ButtonStartText"));
        Assert.Equal("Cada carta es una decisión", Text("GameScreenSubTitle"));
        // The quit modal stays hidden until it is asked for.
        Assert.False(Active("MainScene").transform.Find("modalNotificationCanvas").gameObject.activeSelf);

        RectTransform button = Script<MainScene>().startButtonTransform;
        float highest = 0f, lowest = 0f;
        // Over 200 frames the start button bobs up and down. Both extremes start at 0, so each
        // side must actually be reached, peaking between 2.5 and 3 and dipping to between -3 and
        // -2.5.
        for (int i = 0; i < 200; i++)
        {
            Host.Frame();
            highest = System.Math.Max(highest, button.localPosition.y);
            lowest = System.Math.Min(lowest, button.localPosition.y);
        }
        Assert.InRange(highest, 2.5f, 3f);
        Assert.InRange(lowest, -3f, -2.5f);

        // QuitGame only opens the confirmation. ClosePopup then hides it without quitting, and
        // only ConfirmQuit requests the quit.
        Run("call MainScene.QuitGame");
        MainScene title = Script<MainScene>();
        Assert.True(title.modalNotificationCanvas.activeSelf && title.closeButton.activeSelf && title.confirmQuitbutton.activeSelf);
        Assert.Equal("¿Seguro que quieres salir del juego?", title.popupMessage.text);
        Assert.Equal("Aceptar", Text("ButtonOKText"));

        Run("call MainScene.ClosePopup");
        Assert.False(title.modalNotificationCanvas.activeSelf);
        Assert.False(Host.QuitRequested);

        Run("call MainScene.ConfirmQuit");
        Assert.True(Host.QuitRequested);
        Assert.Equal("", Errors);
    }

    [Fact]
    public void LanguageChangeRelocalizesTheOpenScreenAndAMissingFileKeepsTheTexts()
    {
        Player.Start();
        Run("call SettingsManager.ChangeLanguage en");
        Assert.Equal("Every card is a decision", Text("GameScreenSubTitle"));
        Assert.Equal("Start", Text("ButtonStartText"));

        Run("call SettingsManager.ChangeLanguage es");
        Assert.Equal("Empezar", Text("ButtonStartText"));

        // No language file exists for fr, so the texts keep the last language and a message is
        // logged.
        Run("call SettingsManager.ChangeLanguage fr");
        Assert.Equal("Empezar", Text("ButtonStartText"));
        Assert.Contains("Archivo de idioma no encontrado en Resources: fr", log.ToString());
    }

    [Fact]
    public void ConfigurationShowsSavesAndAppliesBothVolumesThenReturns()
    {
        Player.Start();
        Run("call MainScene.GoToConfigurationScene", "wait 0.1");
        ConfigManager config = Script<ConfigManager>();
        // With no saved volumes, both sliders start at 0.5.
        Assert.Equal(0.5f, config.musicSlider.value);
        Assert.Equal(0.5f, config.soundSlider.value);
        Assert.Equal("Configuración", Text("ConfigurationScreenSubTitle"));

        config.musicSlider.value = 0.2f;
        config.soundSlider.value = 0.8f;
        // SaveSettings writes both values to PlayerPrefs and applies them at once to the
        // AudioManager sources.
        Run("call ConfigManager.SaveSettings");
        Assert.Equal(0.2f, PlayerPrefs.GetFloat("MusicVolume"));
        Assert.Equal(0.8f, PlayerPrefs.GetFloat("SoundEffectVolume"));
        Assert.Equal(0.2f, AudioManager.Instance.musicSource.volume);
        Assert.Equal(0.8f, AudioManager.Instance.soundEffectSource.volume);
        Assert.True(config.modalNotificationCanvas.activeSelf);
        Assert.Equal("Cambios guardados", config.popupMessage.text);

        // The configuration screen was opened from MainScene, so going back returns there.
        Run("call ConfigManager.OnButtonClick", "wait 0.1");
        Assert.Equal("MainScene", ActiveScene);

        // LoadPreviousScene follows the PreviousScene key, and with no key set it still goes to
        // MainMenu.
        PlayerPrefs.SetString("PreviousScene", "MainMenu");
        Run("scene Configuration", "call ConfigManager.LoadPreviousScene");
        Assert.Equal("MainMenu", ActiveScene);

        PlayerPrefs.DeleteKey("PreviousScene");
        Run("scene Configuration", "call ConfigManager.LoadPreviousScene");
        Assert.Equal("MainMenu", ActiveScene);

        // The next start: the engine begins again and AudioManager reads the saved volumes.
        Host.Reset();
        Player.Start();
        Host.Frame();
        Assert.Equal(0.2f, AudioManager.Instance.musicSource.volume);
        Assert.Equal(0.8f, AudioManager.Instance.soundEffectSource.volume);
        Assert.Equal("", Errors);
    }

    [Fact]
    public void MainMenuLocalizesHidesTheDeveloperButtonFromNobodyAndAsksBeforeQuitting()
    {
        Player.Start();
        Run("scene MainMenu");
        Assert.Equal("Nueva partida", Text("ButtonStartGameText"));
        Assert.Equal("Cargar partida", Text("ButtonLoadGameText"));
        // Active returns null here because the developer button is not active.
        Assert.Null(Active("ButtonMenuCustomize"));

        MainMenu menu = Script<MainMenu>();
        Assert.False(menu.modalNotificationCanvas.activeSelf);
        Run("call MainMenu.ShowPopup ConfirmQuit");
        Assert.True(menu.modalNotificationCanvas.activeSelf && menu.closeButton.activeSelf && menu.confirmQuitbutton.activeSelf);
        Assert.Equal("¿Seguro que quieres salir del juego?", menu.popupMessage.text);
        Run("call MainMenu.ClosePopup");
        Assert.False(menu.modalNotificationCanvas.activeSelf);
        // The hidden developer button's label is skipped on a language change.
        Run("call LocalizationManager.ChangeLanguage en");
        Assert.Equal("New game", Text("ButtonStartGameText"));
        Run("call MainMenu.ConfirmQuit");
        Assert.True(Host.QuitRequested);
        Assert.Equal("", Errors);
    }

    [Fact]
    public void AMissingKeyComesBackAsItselfAndTheLanguageInUseFiresNothing()
    {
        Player.Start();
        // An unknown key is returned unchanged.
        Assert.Equal("no-such-key", LocalizationManager.Instance.GetLocalizedText("no-such-key"));

        int fired = 0;
        LocalizationManager.Instance.OnLanguageChanged += () => fired++;
        // Spanish is already in use, so switching to it raises no event, while switching to
        // English raises it once.
        LocalizationManager.Instance.ChangeLanguage("es");
        Assert.Equal(0, fired);
        LocalizationManager.Instance.ChangeLanguage("en");
        Assert.Equal(1, fired);
    }
}
