/*
 * Sets the sibling UI Text to the translation of Key when the translation module raises
 * OnLanguageLoaded.
 */
using UnityEngine;
using UnityEngine.UI;
using Alvario.Modules.Core;
using Alvario.Modules.Translation;

[System.Serializable]
public class TranslationText: MonoBehaviour 
{
    public string Key;
    public string Translation;

    /// <summary>
    /// Removing before adding keeps one subscription even if Start runs again.
    /// </summary>
    void Start(){
        TranslationModule.OnLanguageLoaded -= SetText;
        TranslationModule.OnLanguageLoaded += SetText;
    }

    void SetText(){
        GetComponent<Text>().text = ModuleManager.GetModule<TranslationModule>().GetTranslation(Key);
    }

    /// <summary>
    /// Unsubscribes so the static event does not call into a destroyed component.
    /// </summary>
    void OnDestroy(){
        TranslationModule.OnLanguageLoaded -= SetText;
    }

}
