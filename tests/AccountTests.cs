using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class AccountTests : GameTest
{
    static void Register(string user, string email, string password, string confirm)
    {
        Run("scene Register", "type username " + user, "type email " + email, "type password " + password,
            "type confPassword " + confirm, "call RegisterManager.RegisterButton");
    }

    /// <summary>
    /// Reads the RegisterManager popup when that script is found and otherwise the LoginManager
    /// one, so one property serves both scenes; it throws if neither script is present.
    /// </summary>
    static string Popup => Script<RegisterManager>()?.popupMessage.text ?? Script<LoginManager>().popupMessage.text;

    /// <summary>
    /// The cast unboxes, so it works only while COUNT(*) comes back as a boxed long, as the 0L and
    /// 1L comparisons below also expect.
    /// </summary>
    static long Users => (long)Value("SELECT COUNT(*) FROM Users");

    /// <summary>Runs with the mail server settings pointed at a port of this machine where nothing listens.</summary>
    static void WithoutMailServer(Action action)
    {
        string server = Environment.GetEnvironmentVariable("SMTP_SERVER"), port = Environment.GetEnvironmentVariable("SMTP_PORT");
        Environment.SetEnvironmentVariable("SMTP_SERVER", "localhost");
        Environment.SetEnvironmentVariable("SMTP_PORT", "1");
        try
        {
            action();
        }
        finally
        {
            // Restoring in finally puts the settings back even when the action throws; a variable
            // that was unset comes back unset, since setting it to null removes it.
            Environment.SetEnvironmentVariable("SMTP_SERVER", server);
            Environment.SetEnvironmentVariable("SMTP_PORT", port);
        }
    }

    [Fact]
    public void RegisteringSavesTheHashedPasswordAndSendsTheConfirmationEmail()
    {
        string maildir = Environment.GetEnvironmentVariable("SMTP_MAILDIR");
        Assert.False(maildir == null, "start the mail stand-in first: . stubs/smtp/start.sh");
        // Eight random hex digits make the address new to this run, so the Single calls below
        // cannot meet a row or a mail left by another run.
        string address = "ana" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";

        Register("Ana", address, "secreto", "secreto");

        Assert.Equal("Usuario registrado", Popup);
        Assert.Equal(new object[] { "Ana", RegisterManager.HashPassword("secreto"), 0L },
            Sql($"SELECT Name, Password, IsAdmin FROM Users WHERE Email = '{address}'").Single());
        string mail = Directory.GetFiles(Path.Combine(maildir, "new")).Select(File.ReadAllText).Single(m => m.Contains("To: " + address));
        Assert.Contains("Subject: Bienvenida al juego", mail);
        // The body begins after the first blank line of the stored mail and is checked as base64
        // of UTF-8 text.
        string body = mail.Substring(mail.IndexOf("\n\n") + 2);
        Assert.Equal("Tu cuenta está creada " + address + " - Ana", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(body)));

        // With no mail server reachable, the user is still saved exactly once, and the popup
        // reports only the failed mail.
        WithoutMailServer(() => Register("Beto", "beto@example.com", "clave", "clave"));
        Assert.Equal("No se pudo enviar el correo de confirmación", Popup);
        Assert.Equal(1L, Value("SELECT COUNT(*) FROM Users WHERE Email = 'beto@example.com'"));
        Assert.Equal("", Errors);
    }

    [Fact]
    public void TabMovesThroughTheRegisterFieldsAndReturnRegistersOnceAllAreFilled()
    {
        string address = "eva" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
        Run("scene Register", "type username Eva");
        RegisterManager register = Script<RegisterManager>();
        foreach (TMP_InputField next in new[] { register.email, register.password, register.confPassword })
        {
            Run("key Tab");
            Assert.True(next.isFocused);
        }

        // Return with confPassword still empty must register nothing; the same key registers once
        // the last field is filled.
        Run("type email " + address, "type password secreto", "key Return");
        Assert.Equal(0L, Value($"SELECT COUNT(*) FROM Users WHERE Email = '{address}'"));

        Run("type confPassword secreto", "key Return");
        Assert.Equal("Usuario registrado", Popup);
        Assert.Equal("Eva", Value($"SELECT Name FROM Users WHERE Email = '{address}'"));
        Assert.Contains(Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("SMTP_MAILDIR"), "new")), f => File.ReadAllText(f).Contains("To: " + address));
    }

    [Fact]
    public void EachRegisterCheckShowsItsPopupAndSavesNothing()
    {
        long before = Users;

        Register("Ana", "ana@example.com", "secreto", "");
        Assert.Equal("Rellena todos los campos obligatorios", Popup);

        Register("Ana", "ana.example.com", "secreto", "secreto");
        Assert.Equal("El correo no es válido", Popup);

        // This address already belongs to the admin account that the login test signs in with, so
        // it hits the duplicate check.
        Register("Ana", "admin@example.com", "secreto", "secreto");
        Assert.Equal("Ese correo ya está registrado", Popup);

        Register("Ana", "ana@example.com", "secreto", "otro");
        Assert.Equal("Las contraseñas no coinciden", Popup);

        Assert.Equal(before, Users);
    }

    [Fact]
    public void TheAdminAndANewUserLogInAndOnlyTheAdminSeesTheDeveloperMenu()
    {
        WithoutMailServer(() => Register("Nuevo", "nuevo@example.com", "clave", "clave"));

        Run("scene Login", "type email admin@example.com", "type password mala", "call LoginManager.LoginButton");
        Assert.Equal("El correo o la contraseña no son correctos", Popup);
        Assert.False(PlayerPrefs.HasKey("LoggedInUserId"));

        // The email is typed as empty while the wrong password stays, and the missing field is
        // reported instead of the bad credentials.
        Run("type email ", "call LoginManager.LoginButton");
        Assert.Equal("Rellena todos los campos obligatorios", Popup);

        Run("type email admin@example.com", "type password admin1234", "call LoginManager.LoginButton", "wait 0.1");
        Assert.Equal(1, PlayerPrefs.GetInt("LoggedInUserId"));
        Assert.NotNull(Script<MainMenu>());
        // The admin, stored with Id 1, must see ButtonMenuCustomize, and the new user below must
        // not.
        Assert.NotNull(Active("ButtonMenuCustomize"));

        Run("call MainMenu.logOut", "wait 0.1");
        Assert.NotNull(Script<LoginManager>());

        Run("type email nuevo@example.com", "type password clave", "call LoginManager.LoginButton", "wait 0.1");
        // The int from PlayerPrefs is widened to long because the query value is a boxed long, and
        // a boxed int would never equal it.
        Assert.Equal((long)PlayerPrefs.GetInt("LoggedInUserId"), Value("SELECT Id FROM Users WHERE Email = 'nuevo@example.com'"));
        Assert.NotNull(Script<MainMenu>());
        Assert.Null(Active("ButtonMenuCustomize"));
        Assert.Equal("", Errors);
    }
}
