/*
 * Repeats the Example setup: ten seconds after being enabled, it reloads the active scene by build
 * index, so the scene's setup runs again each cycle.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Alvario.Modules.Payment.Test
{
    public class StressTest : Example.Example
    {
        private void OnEnable()
        {
            Debug.Log("Restarting Scene in 10 secounds");
            Invoke("RestartScene", 10f);
        }

        private void RestartScene()
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }
    }
}
