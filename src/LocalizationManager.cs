/*
 * Loads a flat file of key-value strings from Resources for the chosen language and serves lookups
 * by key, persisting across scenes as a single instance. Subscribers to OnLanguageChanged are
 * notified after each successful load so they can redraw their text.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocalizationManager : MonoBehaviour
{
    public static LocalizationManager Instance { get; private set; }

    private Dictionary<string, string> localizedData;
    private string currentLanguage = "es";

    public event System.Action OnLanguageChanged;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void LoadLanguage(string language)
    {
        // The language is recorded even when its file is missing; in that case the previous
        // dictionary stays in use and no event fires.
        currentLanguage = language;
        TextAsset languageFile = Resources.Load<TextAsset>("Localization/" + language);

        if (languageFile != null)
        {
            string jsonString = languageFile.text;
            localizedData = ParseJsonToDictionary(jsonString);
            
            OnLanguageChanged?.Invoke();
        }
        else
        {
            Debug.LogError("Archivo de idioma no encontrado en Resources: " + language);
        }
    }
    // Método para parsear el JSON
    private Dictionary<string, string> ParseJsonToDictionary(string json)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();

        json = json.Trim(new char[] { '{', '}' }).Trim();
        
        string[] pairs = json.Split(',');   
        // Iterar sobre los pares clave-valor
        foreach (string pair in pairs)
        {
            // A pair is kept only if it splits into exactly two parts: "button-ok": "OK" gives key
            // button-ok and value OK, while a pair whose text holds another colon is skipped; a
            // repeated key keeps its last value.
            string[] keyValue = pair.Split(':');
            if (keyValue.Length == 2)
            {
                //eliminando las comillas y espacios
                string key = keyValue[0].Trim().Trim('\"');
                string value = keyValue[1].Trim().Trim('\"');

                //agregar al diccionario
                data[key] = value;
            }
        }

        return data;
    }

    // Método para obtener el texto localizado
    public string GetLocalizedText(string key)
    {
        if (localizedData != null && localizedData.ContainsKey(key))
        {
            return localizedData[key];
        }
        else
        {
            Debug.LogWarning($"Texto no encontrado para la clave: {key}");
            // A missing key returns the key itself, so untranslated labels show their key instead
            // of going blank.
            return key;
        }
    }

    public string CurrentLanguage
    {
        get { return currentLanguage; }
    }

    public void ChangeLanguage(string language)
    {
        // Reselecting the current language skips the reload and raises no event.
        if (currentLanguage != language)
        {
            LoadLanguage(language); 
        }
    }
}
