using UnityEngine;
using TMPro;

/// <summary>
/// Represents a little pop up window which displays a simple message to the player.
/// </summary>
public class GUISimplePopup : GUIBaseWindow
{
    [SerializeField]
    private TMP_Text textMessage;

    /// <summary>
    /// Initializes the pop up window.
    /// </summary>
    /// <param name="text">Holds the content to be displayed in the pop up window.</param>
    public void Initialize(string text)
    {
        // Replaces any earlier message, so calling this again shows only the newest text.
        textMessage.text = text;
    }
}
