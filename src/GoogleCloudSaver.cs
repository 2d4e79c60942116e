using System;
using UnityEngine;

/// <summary>
/// Signs in to the platform's game service for the cloud copy of the save. A cloud copy would be
/// placed beside the save file as gameState.datcloud, where the save module looks for it. The
/// engine's Social API signs in but holds no saved games, so no copy is fetched or sent and the
/// local save is used.
/// </summary>
public class GoogleCloudSaver
{
    public static GoogleCloudSaver Instance { get; private set; }

    private bool signedIn;

    /// <summary>
    /// The boot step after the version check: signs in, then loads the configuration, which goes
    /// on to GameManager.Initialize and the loading of the save.
    /// </summary>
    public static void Load()
    {
        if (Instance == null)
        {
            Instance = new GoogleCloudSaver();
        }
        Instance.Authenticate(success => ConfigManager.LoadConfig());
    }

    /// <summary>
    /// Called after a good local save, possibly on the saving thread.
    /// </summary>
    public static void Save()
    {
        if (Instance == null || !Instance.signedIn)
        {
            return;
        }
        Debug.Log("No cloud storage for saved games; the save stays local");
    }

    public bool IsSignedIn()
    {
        return signedIn;
    }

    public void LogIn()
    {
        Authenticate(null);
    }

    public void LogOut()
    {
        signedIn = false;
    }

    private void Authenticate(Action<bool> onDone)
    {
        Social.localUser.Authenticate(success =>
        {
            signedIn = success;
            Debug.Log(success ? "Signed in to the game service" : "Sign-in to the game service failed; using the local save");
            if (onDone != null)
            {
                onDone(success);
            }
        });
    }
}
