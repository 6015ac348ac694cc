/*
 * Start must run before any login. It applies the current language's labels, subscribes
 * languageConfig so they follow later changes (OnDestroy unsubscribes), hides the popup and builds
 * the connection string for GalviTraDB.db in streaming assets. LoginButton validates the fields,
 * then FindUser opens a fresh SQLite connection from that string for each attempt. Errors go
 * through ShowPopup, keyed by a type string, and ClosePopup hides the popup again. Scene changes
 * go through LoadScene so the click sound can finish first.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Mono.Data.Sqlite;
using System.Data;
using System;
using TMPro;

/// <summary>
/// Login screen. The email and the SHA-256 hex of the password, as RegisterManager stores them, are
/// checked against Users; the user's Id is kept under "LoggedInUserId" and the main menu opens.
/// </summary>
public class LoginManager : MonoBehaviour {
    public TMP_InputField email;
    public TMP_InputField password;

    /// <summary>
    /// When this source or buttonClickSound is unset, every click is silent and LoadScene switches
    /// scenes without waiting.
    /// </summary>
    [SerializeField]
    private AudioSource audioSource;
    public AudioClip buttonClickSound;

    public GameObject modalNotificationCanvas;
    public TMP_Text popupMessage;
    public GameObject closeButton;

    private string connection;

    void Start() {
        string currentLanguage = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(currentLanguage);
        LocalizationManager.Instance.OnLanguageChanged += languageConfig;
        languageConfig();
        modalNotificationCanvas.SetActive(false);
        string filepath = System.IO.Path.Combine(Application.streamingAssetsPath, "GalviTraDB.db");
        connection = "URI=file:" + filepath;
    }

    private void OnDestroy() {
        if (LocalizationManager.Instance != null) {
            LocalizationManager.Instance.OnLanguageChanged -= languageConfig;
        }
    }

    public void languageConfig() {
        email.placeholder.GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("register-form-email");
        password.placeholder.GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("register-form-password");

        // GameObject.Find returns only active objects, so these labels must be active whenever the
        // language changes.
        GameObject.Find("GameScreenTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("title-game");
        GameObject.Find("LoginTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("login-title");
        GameObject.Find("UserEmail").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("register-form-email") + " *";
        GameObject.Find("PasswordLogin").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("register-form-password") + " *";
        GameObject.Find("ButtonLoginText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("login-title");
        GameObject.Find("ButtonRegisterText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("register-title");
    }

    public void LoginButton() {
        PlayButtonSound();

        // An empty field stops the login before any hashing or query; a field holding only spaces
        // still passes.
        if (string.IsNullOrEmpty(email.text) || string.IsNullOrEmpty(password.text)) {
            ShowPopup("errorFormatNull");
            return;
        }

        // The stored password is compared by string equality in SQL, so this hash must match
        // RegisterManager's stored form exactly.
        int userId = FindUser(email.text, RegisterManager.HashPassword(password.text));
        if (userId == -1) {
            ShowPopup("errorCredentials");
            return;
        }

        // Saving before the scene change keeps the Id on disk even if the program stops before the
        // next save.
        PlayerPrefs.SetInt("LoggedInUserId", userId);
        PlayerPrefs.Save();
        LoadScene("MainMenu");
    }

    private int FindUser(string email, string passwordHash) {
        using (IDbConnection dbConnection = new SqliteConnection(connection)) {
            dbConnection.Open();

            using (IDbCommand dbCommand = dbConnection.CreateCommand()) {
                // Values are bound as parameters, so quotes in an email cannot change the query
                // text. ExecuteScalar gives the first matching row's Id, or null when none
                // matches, which becomes -1.
                dbCommand.CommandText = "SELECT Id FROM Users WHERE Email = @Email AND Password = @Password";
                dbCommand.Parameters.Add(new SqliteParameter("@Email", email));
                dbCommand.Parameters.Add(new SqliteParameter("@Password", passwordHash));

                object id = dbCommand.ExecuteScalar();
                return id == null ? -1 : Convert.ToInt32(id);
            }
        }
    }

    public void LoadScene(string scene) {
        StartCoroutine(PlaySoundAndLoadScene(scene));
    }

    private IEnumerator PlaySoundAndLoadScene(string sceneName) {
        // A coroutine runs synchronously up to its first yield, so with no sound the scene load
        // happens inside the LoadScene call.
        if (audioSource != null && buttonClickSound != null) {
            audioSource.PlayOneShot(buttonClickSound);
            yield return new WaitForSeconds(buttonClickSound.length);
        }

        SceneManager.LoadScene(sceneName);
    }

    public void ShowPopup(string type) {
        // A type matching no case leaves an empty white message and hides the close button, but
        // the popup still opens.
        string message = "";
        Color textColor = Color.white;
        bool showCloseButton = false;

        switch (type) {
            case "errorFormatNull": {
                message = LocalizationManager.Instance.GetLocalizedText("register-form-errorFormatNull");
                textColor = Color.red;
                showCloseButton = true;
                break;
            }
            case "errorCredentials": {
                message = LocalizationManager.Instance.GetLocalizedText("login-form-errorCredentials");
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
                // The label is looked up after SetActive(true), since Find skips inactive objects.
                GameObject.Find("ButtonCloseText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("button-close");
            }
        }

        if (modalNotificationCanvas != null) {
            modalNotificationCanvas.SetActive(true);
        }
    }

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
