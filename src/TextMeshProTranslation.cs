/*
 * Replaces the text of a TextMeshProUGUI on the same object, once in Start, with the translation
 * for a key set in the inspector; an empty key or a missing component leaves the text unchanged.
 */
using TMPro;
using UnityEngine;

public class TextMeshProTranslation : MonoBehaviour
{
    [SerializeField]
    private string translationKey;

    // Use this for initialization
    void Start()
    {
        if (!string.IsNullOrEmpty(translationKey) && GetComponent<TextMeshProUGUI>() != null)
        {
            GetComponent<TextMeshProUGUI>().text = TranslationManager.GetTranslation(translationKey);
        }

    }
}
