/*
 * Developer start screen that chooses a config source and starts the game. It also offers savegame
 * deletion, a language picker and buttons that toggle two other windows. Start fills the dropdown
 * and disables deletion when no savegame exists. StartGame closes this window, sets a config flag
 * from the dropdown index and then starts the game.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUIDevStartWindow : GUIBaseWindow
{
    [SerializeField]
    private Button buttonDeleteSavegame;

    [SerializeField]
    private TMP_Dropdown dropDownMenu;

    [SerializeField]
    private Toggle tutorialCheckbox;

    [SerializeField]
    private Button changeLanguageButton;

    [SerializeField]
    private Transform panel;

    public void DeleteSavegame()
    {
        // The button is disabled only when deletion reports success, so a failed delete can be
        // tried again.
        bool successful = SaveManager.Module.DeleteSavegame();
        if (successful)
        {
            buttonDeleteSavegame.interactable = false;
        }
    }

    void Awake()
    {
        // The original button opens the language panel and also serves as the template copied for
        // each language.
        changeLanguageButton.gameObject.SetActive(true);
        changeLanguageButton.onClick.RemoveAllListeners();
        changeLanguageButton.onClick.AddListener(() => { OpenChangeLanguagePanel(); });
    }

    void ClosePanel()
    {
        panel.gameObject.SetActive(false);
    }

    void OpenChangeLanguagePanel()
    {
        panel.gameObject.SetActive(true);

        // Existing children mean the buttons were already built, so a second open only shows the
        // panel.
        if (panel.childCount > 0)
        {
            return;
        }

        List<string> languages = TranslationManager.TranslationModuleInstance.GetAvailableLanguages();
        for (int i = 0; i < languages.Count; i++)
        {
            //Instantiate the (default) change language button copy.
            int tempIndex = i;
            // Each closure reads tempIndex, a fresh copy per iteration, because the for loop
            // variable i is shared by all iterations and would equal languages.Count by the time a
            // button is clicked. Copies inherit the template's listeners, so those are cleared
            // before adding the language change and the panel close.
            Button changeLanguageButtonCopy = Instantiate(changeLanguageButton);
            changeLanguageButtonCopy.transform.SetParent(panel);
            changeLanguageButtonCopy.onClick.RemoveAllListeners();
            changeLanguageButtonCopy.onClick.AddListener(() => { TranslationManager.TranslationModuleInstance.ChangeLanguage(languages[tempIndex]); });
            changeLanguageButtonCopy.onClick.AddListener(() => { ClosePanel(); });
            changeLanguageButtonCopy.GetComponentInChildren<Text>().text = languages[i];
        }
    }

    public void StartGame()
    {
        WindowManager.CloseWindow(this);

        // Index 0 keeps the embedded config, 1 sets the fileserver flag and 2 the webserver flag;
        // any other index leaves both flags unchanged.
        switch (this.dropDownMenu.value)
        {
            case 0:
                break;
            case 1:
                ConfigManager.UseFileserverConfig = true;
                break;
            case 2:
                ConfigManager.UseWebserverConfig = true;
                break;
            default:
                break;
        }

        GameManager.StartGame();
    }

    public void OpenAfterPayWindow()
    {
        // Works as a toggle: if the window is already open, this closes it instead.
        if (WindowManager.IsWindowOpen<GUIPresentInfo>())
        {
            WindowManager.GetActiveWindow<GUIPresentInfo>().OnClickClose();
            return;
        }
        else
        {
            // The opened window is moved under the object named "UI Root", placed at its position
            // and made its last sibling, so it draws above that object's other children.
            GUIPresentInfo window = WindowManager.OpenWindow<GUIPresentInfo>(true, false, true, false, false, true);
            window.transform.SetParent(GameObject.Find("UI Root").transform);
            window.transform.position = GameObject.Find("UI Root").transform.position;
            window.transform.SetAsLastSibling();
        }

    }

    /// <summary>
    /// Same toggle and placement as OpenAfterPayWindow, for the restart window.
    /// </summary>
    public void OpenRestartWindow()
    {
        if (WindowManager.IsWindowOpen<GUIRestartWindow>())
        {
            WindowManager.GetActiveWindow<GUIRestartWindow>().OnClickClose();
            return;
        }
        else
        {
            GUIRestartWindow window = WindowManager.OpenWindow<GUIRestartWindow>(true, false, true, false, false, true);
            window.transform.SetParent(GameObject.Find("UI Root").transform);
            window.transform.position = GameObject.Find("UI Root").transform.position;
            window.transform.SetAsLastSibling();
        }
    }

    // Start is called before the first frame update
    private void Start()
    {
        List<string> listItems = new System.Collections.Generic.List<string>() {
            TranslationManager.GetTranslation("embedded"),
            "Fileserver"
        };

        // The two options are appended to whatever the dropdown already holds.
        dropDownMenu.AddOptions(listItems);

        if (!SaveManager.Module.ExistsSavegame())
        {
            buttonDeleteSavegame.interactable = false;
        }
    }
}
