using UnityEngine;

public class GUIPresentInfo : GUIBaseWindow
{
    [SerializeField]
    private TMPro.TextMeshProUGUI headerText;
    [SerializeField]
    private TMPro.TextMeshProUGUI descriptionText;
    [SerializeField]
    private TMPro.TextMeshProUGUI buttonText;

    public override void Open()
    {
        base.Open();

        headerText.text = TranslationManager.GetTranslation("header_present_info_window");
        descriptionText.text = TranslationManager.GetTranslation("description_present_info");
        buttonText.text = TranslationManager.GetTranslation("okay");
        // Moved to last sibling so it renders above other windows under the same parent.
        transform.SetAsLastSibling();
    }
}
