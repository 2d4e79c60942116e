/*
 * Sets a legacy UI Text on the same object, once in Start, to the translation of an inspector key;
 * it does nothing when the key is empty or no Text is found.
 */
using UnityEngine;
using UnityEngine.UI;


public class TextTranslation : MonoBehaviour
{
    [SerializeField]
    private string translationKey;
    // Use this for initialization
    void Start()
    {
        if (!string.IsNullOrEmpty(translationKey) && GetComponent<Text>() != null)
        {
            GetComponent<Text>().text = TranslationManager.GetTranslation(translationKey);
        }

    }
}
