/*
 * Passes a language choice to the shared localization manager.
 */
using UnityEngine;

public class SettingsManager : MonoBehaviour
{
    public void ChangeLanguage(string language)
    {
        LocalizationManager.Instance.ChangeLanguage(language);

    }
} 
