using TMPro;
using UnityEngine;

/// <summary>
/// window that tells the player that the network or the store is not available.
/// </summary>
public class GUINoInternetWindow : GUIBaseWindow
{
    /// <summary>
    /// reference to description text
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI descriptionText;

    public override void Open()
    {
        base.Open();
        descriptionText.text = TranslationManager.GetTranslation("description_no_internet_window");
    }
}
