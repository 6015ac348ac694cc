/*
 * Runs the account registration form. Update moves focus with Tab and copies the four fields into
 * private strings each frame; Enter or the register button calls RegisterButton. That shows a
 * loading popup, then validateForm checks for empty fields, email shape, an email already in
 * Users, and matching passwords, stopping at the first failure with an error popup. A valid form
 * is inserted into Users with a SHA-256 hex password hash, and a confirmation email goes out over
 * SMTP, ending on a success or email-error popup. Labels, placeholders and the email subject and
 * body are localized and refreshed whenever the language changes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using System.Net;
using System.Net.Mail;
using Mono.Data.Sqlite;
using System.Data;
using System;
using System.Security.Cryptography;
using System.Text;
using TMPro;

public class RegisterManager : MonoBehaviour {
    public TMP_InputField username;
    public TMP_InputField email;
    public TMP_InputField password;
    public TMP_InputField confPassword;

    private string Username;
    private string Email;
    private string Password;
    private string ConfPassword;
    /// <summary>
    /// Result of the last validateForm call; reset to true at its start and read by RegisterButton
    /// straight after.
    /// </summary>
    private bool isValid = true;

    [SerializeField]
    private AudioSource audioSource;
    public AudioClip buttonClickSound;

    public GameObject modalNotificationCanvas;
    public TMP_Text popupMessage;
    public GameObject closeButton;

    /// <summary>
    /// Set in Start after languageConfig; IsEmailUnique and SaveUser open their own connections
    /// with it.
    /// </summary>
    private string connection;
    private string contentEmail;
    private string titleEmail;

    void Start() {

        string currentLanguage = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(currentLanguage);
        // Suscribirse al evento para actualizarse cuando cambie el idioma
        LocalizationManager.Instance.OnLanguageChanged += languageConfig;
        // Runs here so the email subject and body are already set before any send.
        languageConfig();
        modalNotificationCanvas.SetActive(false);
        string filepath = System.IO.Path.Combine(Application.streamingAssetsPath, "GalviTraDB.db");
        connection = "URI=file:" + filepath;
    }
    private void OnDestroy() {
        // Desuscribirse del evento para evitar fugas de memoria
        if (LocalizationManager.Instance != null) {
            LocalizationManager.Instance.OnLanguageChanged -= languageConfig;
        }
    }
    public void languageConfig() {
        username.placeholder.GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("register-form-user");
        email.placeholder.GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("register-form-email");
        password.placeholder.GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("register-form-password");
        confPassword.placeholder.GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("register-form-confirm-password");

        GameObject.Find("UserRegister").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("register-form-user") + " *";
        GameObject.Find("UserEmail").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("register-form-email") + " *";
        GameObject.Find("PasswordRegister").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("register-form-password") + " *";
        GameObject.Find("ConfirmPassword").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("register-form-confirm-password") + " *";
        GameObject.Find("ButtonBackText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-back");
        GameObject.Find("ButtonOkText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-ok");
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("title-game");
        GameObject.Find("RegisterTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("register-title");

        contentEmail = LocalizationManager.Instance.GetLocalizedText("register-email-content");
        titleEmail = LocalizationManager.Instance.GetLocalizedText("register-email-title");
    }

    void Update() {
        // Tab only moves forward, from user to email to password to confirmation; from the
        // confirmation field or with no field focused it does nothing.
        if (Input.GetKeyDown(KeyCode.Tab)) {
            if (username.isFocused) {
                email.Select();
            }
            else if (email.isFocused){
                password.Select();
            }
            else if (password.isFocused) {
                confPassword.Select();
            }
        }

        // Checks the copies taken at the end of the previous Update, because the fields are copied
        // below this test.
        if (Input.GetKeyDown(KeyCode.Return) && !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Email) && !string.IsNullOrEmpty(Password) && !string.IsNullOrEmpty(ConfPassword)){
            RegisterButton();
        }

        // validateForm, RegisterButton and the Enter test read these copies, not the input fields
        // themselves.
        Username = username.text;
        Email = email.text;
        Password = password.text;
        ConfPassword = confPassword.text;
    }

    public void validateForm() {

        // Checks run in order and return at the first failure, so only one error popup shows, and
        // the database is queried only once the email format has passed.
        isValid = true;

        if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Email) || string.IsNullOrEmpty(Password) || string.IsNullOrEmpty(ConfPassword)) {

            ShowPopup("errorFormatNull");

            isValid = false;
            return;
        }

        if (!IsValidEmail(Email)){

            ShowPopup("errorFormatEmail");
            
            isValid = false;
            return;
        }

        if (!IsEmailUnique(Email)) {
            ShowPopup("errorEmailExists");

            isValid = false;
            return;
        }

        // Exact, case-sensitive string comparison.
        if (Password != ConfPassword) {

            ShowPopup("errorFormatPassword");
            
            isValid = false;
            return;
        }


    }

    public void RegisterButton() {
        PlayButtonSound();

        // The loading popup shows first; any later ShowPopup call overwrites its message in the
        // same canvas.
        ShowPopup("Loading");

        validateForm();

        if (isValid) {
            // The user is saved before the email is attempted, so a failed send still leaves the
            // new row in Users.
            SaveUser(Username, Email, Password);

            // Ends on the OK popup once the email is sent, or on the email error if it is not.
            SendConfirmationEmail(Email, Username);
        }
    }
    private IEnumerator PlaySoundAndLoadScene(string sceneName) {
        if (audioSource != null && buttonClickSound != null) {
            audioSource.PlayOneShot(buttonClickSound);
            yield return new WaitForSeconds(buttonClickSound.length);
        }

        SceneManager.LoadScene(sceneName);
    }

    public void LoadScene(string scene) {
        StartCoroutine(PlaySoundAndLoadScene(scene));
    }

    public bool IsValidEmail(string email) {
        string pattern = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";
        
        return Regex.IsMatch(email, pattern);
    }

    /// <summary>
    /// True when COUNT(*) finds no Users row with this exact email value.
    /// </summary>
    private bool IsEmailUnique(string email) {
        bool isUnique = true;

        using (IDbConnection dbConnection = new SqliteConnection(connection))
        {
            dbConnection.Open();

            using (IDbCommand dbCommand = dbConnection.CreateCommand())
            {
                string query = "SELECT COUNT(*) FROM Users WHERE Email = @Email";
                dbCommand.CommandText = query;

                dbCommand.Parameters.Add(new SqliteParameter("@Email", email));

                int count = Convert.ToInt32(dbCommand.ExecuteScalar());
                if (count > 0)
                {
                    isUnique = false; 
                }
            }
        }

        return isUnique;
    }

    private void SaveUser(string username, string email, string password) {
        // Only the hash reaches the database; the plain password is not stored.
        string passwordHash = HashPassword(password);

        using (IDbConnection dbConnection = new SqliteConnection(connection)) {

            dbConnection.Open();

            using (IDbCommand dbCommand = dbConnection.CreateCommand()) {
                string query = "INSERT INTO Users (Name, Email, Password) VALUES(@Name, @Email, @Password)";
                dbCommand.CommandText = query;
                dbCommand.Parameters.Add(new SqliteParameter("@Name", username));
                dbCommand.Parameters.Add(new SqliteParameter("@Email", email));
                dbCommand.Parameters.Add(new SqliteParameter("@Password", passwordHash));
                // The INSERT returns no rows, so the scalar result is ignored.
                dbCommand.ExecuteScalar();
                dbConnection.Close();
            }
        }

    }

    /// <summary>
    /// SHA-256 of the UTF-8 bytes, written as 64 lowercase hex characters, two per byte via "x2"
    /// (byte 10 becomes "0a"); the same input always gives the same string, so it can be compared
    /// later.
    /// </summary>
    public static string HashPassword(string password) {
        using (SHA256 sha256 = SHA256.Create()) {
            byte[] bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(password));

            StringBuilder builder = new StringBuilder();
            foreach (byte b in bytes) {
                builder.Append(b.ToString("x2"));
            }

            return builder.ToString();
        }
    }

    void SendConfirmationEmail(string recipientEmail, string userName) {
        string senderEmail = "game.notifications@mail.example";
        string senderPassword = "SMTP_PASSWORD_PLACEHOLDER";
        // The server comes from the settings SMTP_SERVER and SMTP_PORT, with these defaults.
        string smtpServer = Environment.GetEnvironmentVariable("SMTP_SERVER") ?? "smtp.gmail.com";
        // Falls back to 587 when SMTP_PORT is unset or not an integer.
        int smtpPort = int.TryParse(Environment.GetEnvironmentVariable("SMTP_PORT"), out int port) ? port : 587;

        string subject = this.titleEmail;
        // The body is the localized content, a space, the recipient address, " - " and the user
        // name.
        string body = this.contentEmail + " " + recipientEmail + " - " + userName;

        try {
            using MailMessage mail = new MailMessage();
            mail.From = new MailAddress(senderEmail);
            mail.To.Add(recipientEmail);
            mail.Subject = subject;
            mail.Body = body;

            using SmtpClient smtpClient = new SmtpClient(smtpServer, smtpPort) {
                Credentials = new NetworkCredential(senderEmail, senderPassword),
                EnableSsl = true
            };

            // Send blocks until the server accepts or fails; any exception in this block becomes
            // the email-error popup.
            smtpClient.Send(mail);
            ShowPopup("OK");
        } catch (Exception) {
            ShowPopup("errorEmail");
        }
    }
    /// <summary>
    /// Maps a type key to a localized message, a colour and close-button visibility, then shows the
    /// modal; an unknown key shows an empty white message with no close button.
    /// </summary>
    public void ShowPopup(string type) {

        string message = "";
        Color textColor = Color.white;
        bool showCloseButton = false;

        switch (type) {
            case "errorEmail": {
                message = LocalizationManager.Instance.GetLocalizedText("register-form-errorEmail");
                textColor = Color.red;
                showCloseButton = true;
                break;
            }
            case "errorEmailExists": {
                message = LocalizationManager.Instance.GetLocalizedText("register-form-errorEmailExists");
                textColor = Color.red;
                showCloseButton = true;
                break;
            }
            case "OK": {
                message = LocalizationManager.Instance.GetLocalizedText("register-form-OK");
                textColor = Color.green;
                showCloseButton = true;
                break;
            }
            case "Loading": {
                message = LocalizationManager.Instance.GetLocalizedText("register-form-Loading");
                textColor = new Color(0f, 0.11f, 1f);
                // Loading is the only case that hides the close button, so the modal cannot be
                // dismissed by it while registration runs.
                showCloseButton = false;
                break;
            }
            case "errorFormatEmail": {
                message = LocalizationManager.Instance.GetLocalizedText("register-form-errorFormatEmail");
                textColor = Color.red;
                showCloseButton = true;
                break;
            }
            case "errorFormatNull": {
                message = LocalizationManager.Instance.GetLocalizedText("register-form-errorFormatNull");
                textColor = Color.red;
                showCloseButton = true;
                break;
            }
            case "errorFormatPassword": {
                message = LocalizationManager.Instance.GetLocalizedText("register-form-errorFormatPassword");
                textColor = Color.red;
                showCloseButton = true;
                break;
            }
        }

        if (popupMessage != null) {
            popupMessage.text = message;
            popupMessage.color = textColor;
        }

        if (closeButton != null) {
            closeButton.SetActive(showCloseButton);
            if (showCloseButton) {
                // Looked up only once the button is active, because GameObject.Find returns only
                // active objects.
                GameObject.Find("ButtonCloseText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-close");
            }
        }

        if (modalNotificationCanvas != null) {
            modalNotificationCanvas.SetActive(true);
        }
    }

    /// <summary>
    /// Plays the click and hides the modal; the form fields keep their text.
    /// </summary>
    public void ClosePopup() {
        PlayButtonSound();
        if (modalNotificationCanvas != null) {
            modalNotificationCanvas.SetActive(false);
        }
    }

    private void PlayButtonSound() {
        if (audioSource != null && buttonClickSound != null) {
            audioSource.PlayOneShot(buttonClickSound);
        }
    }
}
