/*
 * Fills an update prompt with translated header, description and button texts, and makes the
 * button open a fixed market store page.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUIUpdateWindow : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI header;

    [SerializeField]
    private TextMeshProUGUI description;

    [SerializeField]
    private Button button;

    [SerializeField]
    private TextMeshProUGUI buttonText;

    private void Awake()
    {
        header.text = TranslationManager.GetTranslation("update_header");
        description.text = TranslationManager.GetTranslation("update_description");
        buttonText.text = TranslationManager.GetTranslation("update_button");
        // Clearing first leaves exactly these two handlers on the button.
        button.onClick.RemoveAllListeners();

        button.onClick.AddListener(() => Debug.Log("update?"));
        button.onClick.AddListener(() => Application.OpenURL("market://details?id=com.alvario.yummyisland"));
    }

}
