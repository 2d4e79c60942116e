using UnityEngine;

/// <summary>
/// Lives in the scene. Once an exception is logged, saving stops, so that a broken game state is
/// not written over the save file, and GUIExceptionWindow shows the exception.
/// </summary>
public class ExceptionManager : MonoBehaviour
{
    public static bool SavingAllowed { get; private set; } = true;

    // Set by the log handler, which may run on the saving thread; the window opens in Update.
    private static string pendingException;

    private void OnEnable()
    {
        Application.logMessageReceived -= OnLogMessageReceived;
        Application.logMessageReceived += OnLogMessageReceived;
    }

    private void OnDisable()
    {
        Application.logMessageReceived -= OnLogMessageReceived;
    }

    /// <summary>
    /// Only the first exception is shown; later ones tend to follow from it.
    /// </summary>
    private void OnLogMessageReceived(string condition, string stackTrace, LogType type)
    {
        if (type != LogType.Exception || !SavingAllowed)
        {
            return;
        }
        SavingAllowed = false;
        pendingException = condition + "\n" + stackTrace;
    }

    private void Update()
    {
        if (pendingException == null)
        {
            return;
        }
        string exception = pendingException;
        pendingException = null;

        GUIExceptionWindow window = WindowManager.OpenWindow<GUIExceptionWindow>();
        if (window != null)
        {
            window.Initialize(exception);
        }
    }
}
