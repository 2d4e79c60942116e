/*
 * Shows a loading label that gains one trailing dot each second, up to three, until the game
 * manager reports initialized, then opens the HUD menu if no menu is open and destroys itself. If
 * initialization takes longer than a fifth of the auto-save timer, it restarts the game.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class LoadingScreen : MonoBehaviour
{

    [SerializeField]
    private TextMeshProUGUI loadingText;

    void Start()
    {
        GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Screen.height * 1.4f);

        StartCoroutine("LoadingDots");
    }

    IEnumerator LoadingDots()
    {
        float timer = 1f;
        int dotCounter = 0;
        string originText = string.Empty;

        if (Application.systemLanguage == SystemLanguage.German)
            originText = "Lädt";
        else
            originText = "Loading";

        loadingText.text = originText;

        float abortTimer = GameManager.Instance.autoSaveTimer / 5;
        // Waits while Initialized is still true, so the dot loop below only ends on a later change
        // back to true.
        while (GameManager.Instance.Initialized)
            yield return new WaitForEndOfFrame();
		
        while (!GameManager.Instance.Initialized)
        {
            timer -= Time.deltaTime;
            // you waited too long
            abortTimer -= Time.deltaTime;
            if (abortTimer <= 0)
                GameManager.RestartGame();

            if (timer < 0)
            {
                // Example: after three dots, the fourth tick resets the text to the bare word.
                if (dotCounter < 3)
                {
                    loadingText.text += ".";
                    dotCounter++;
                }
                else
                {
                    loadingText.text = originText;
                    dotCounter = 0;
                }

                timer = 1f;
            }

            yield return new WaitForEndOfFrame();
        }

        // show the menu in the background
        if (WindowManager.openMenu == null)
            WindowManager.OpenMenu<GUIHUDWindow>();

        Destroy(gameObject);
    }
}
