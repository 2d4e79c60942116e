using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This window can be opened if an exception was thrown to catch it.
/// </summary>
public class GUIExceptionWindow : GUIBaseWindow
{
    [SerializeField]
    private TextMeshProUGUI headline;

    [SerializeField]
    private TextMeshProUGUI message;

    [SerializeField]
    private Scrollbar scrollbarHorizontal;

    [SerializeField]
    private Scrollbar scrollbarVertical;

    [SerializeField]
    private ScrollRect scrollRect;

    /// <summary>
    /// Called to initialize the screen. We inject the exception here.
    /// </summary>
    /// <param name="exceptionMessage"></param>
    public void Initialize(string exceptionMessage)
    {
        // Opens itself first, so callers only need to pass the message.
        this.Open();
        this.headline.text = TranslationManager.GetTranslation("error_headline");
        this.message.text = exceptionMessage;

        // Set both scroll values to 0
        this.scrollbarHorizontal.value = 0.0f;
        this.scrollbarVertical.value = 0.0f;
    }
}
