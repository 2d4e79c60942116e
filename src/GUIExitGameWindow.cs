using UnityEngine;

public class GUIExitGameWindow : GUIBaseWindow
{
    /// <summary>
    /// Called by clicking "Continue" button.
    /// </summary>
    public void OnClickExitGame()
    {
        // Has no effect in the editor.
        Application.Quit();
    }
}
