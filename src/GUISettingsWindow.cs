/*
 * Runs a three-tab window for general settings, achievements and advice/notification switches.
 * Open wires the tab buttons to SetWindow, which raises the chosen tab, shows its section, covers
 * the other tabs with overlays and then fills that section. Achievements are gathered into
 * currentList, either at their current level or as every earlier solved level, and shown four per
 * page by destroying and rebuilding card instances. Advice and push switches are GameObjects whose
 * active state is the on/off value; the toggle methods copy that state into the AdviceManager and
 * NotificationManager arrays and keep a master switch in step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class GUISettingsWindow : GUIBaseWindow
{
    /// <summary>
    /// Each of the three tabs pairs a Button with an overlay object; SetWindow hides the overlay of
    /// the selected tab and shows the other two.
    /// </summary>
    [SerializeField]
    TextMeshProUGUI header;
    [SerializeField]
    Button settingsTab;
    [SerializeField]
    GameObject settingsOverlay;
    [SerializeField]
    Button achievementTab;
    [SerializeField]
    GameObject achievementOverlay;
    [SerializeField]
    Button adviceTab;
    [SerializeField]
    GameObject adviceOverlay;

    [SerializeField]
    SettingsParts settingsSection;
    [SerializeField]
    AchievementParts achievementSection;
    [SerializeField]
    AdvicePushParts AdvicePushSection;

    /// <summary>
    /// Zero-based page of currentList on screen. SetAchievements reuses it, so reopening the tab
    /// returns to the last viewed page.
    /// </summary>
    int currentAchievementPage = 0;
    /// <summary>
    /// Zero-based index of the last page, so the label shows it plus one. For example, 9 entries
    /// give ceil(9 / 4) - 1 = 2, shown as "1 / 3".
    /// </summary>
    int maxAchievementsPages = 0;
    /// <summary>
    /// Entries the achievement tab pages through. Each filter method clears it before refilling, so
    /// entries never carry over between views.
    /// </summary>
    List<ConfigSchemes.DataAchievements> currentList = new List<ConfigSchemes.DataAchievements>();
    /// <summary>
    /// Stays false until the first SetWindow call, which Open makes, so only that first tab switch
    /// is silent.
    /// </summary>
    bool firstOpened = false;

    /// <summary>
    /// Adds the three tab listeners, then selects the settings tab.
    /// </summary>
    public override void Open()
    {
        base.Open();
        settingsTab.onClick.AddListener(() => { SetWindow(0); });
        achievementTab.onClick.AddListener(() => { SetWindow(1); });
        adviceTab.onClick.AddListener(() => { SetWindow(2); });

        SetWindow(0);

    }

    /// <summary>
    /// Stopping coroutines first ends a pending WaitForInput, so a name typed while the keyboard is
    /// still visible is not passed to PlayerManager after the window closes.
    /// </summary>
    public override void OnClickClose()
    {
        StopAllCoroutines();
        base.OnClickClose();
    }

    /// <summary>
    /// Switches tabs by index: 0 settings, 1 achievements, 2 notifications. Any other value falls
    /// to default and changes nothing, although the tab sound still plays once firstOpened is set.
    /// </summary>
    public void SetWindow(int tab = 0)
    {
        if (firstOpened)
            SoundManager.PlayUISound("popup_tabs", 1f);
        else
            firstOpened = true;
        switch (tab)
        {
            //Settings
            case 0:
                header.text = TranslationManager.GetTranslation("settings");
                // The selected tab becomes the last sibling so it draws above the other two. Those
                // two are moved to index 2, which puts them just below it.
                settingsTab.transform.SetAsLastSibling();
                achievementTab.transform.SetSiblingIndex(2);
                adviceTab.transform.SetSiblingIndex(2);
                settingsSection.gameObject.SetActive(true);
                achievementSection.gameObject.SetActive(false);
                AdvicePushSection.gameObject.SetActive(false);
                settingsOverlay.SetActive(false);
                achievementOverlay.SetActive(true);
                adviceOverlay.SetActive(true);
                // SetSettings runs on every switch to this tab, so labels, avatar and sign-in
                // state are read fresh each time.
                SetSettings();
                break;

            //Achievement
            case 1:
                header.text = TranslationManager.GetTranslation("achievements");
                achievementTab.transform.SetAsLastSibling();
                settingsTab.transform.SetSiblingIndex(2);
                adviceTab.transform.SetSiblingIndex(2);
                achievementSection.gameObject.SetActive(true);
                settingsSection.gameObject.SetActive(false);
                AdvicePushSection.gameObject.SetActive(false);
                achievementOverlay.SetActive(false);
                settingsOverlay.SetActive(true);
                adviceOverlay.SetActive(true);
                SetAchievements();
                break;
            case 2:
                header.text = TranslationManager.GetTranslation("notifications");
                adviceTab.transform.SetAsLastSibling();
                settingsTab.transform.SetSiblingIndex(2);
                achievementTab.transform.SetSiblingIndex(2);
                AdvicePushSection.gameObject.SetActive(true);
                achievementSection.gameObject.SetActive(false);
                settingsSection.gameObject.SetActive(false);
                adviceOverlay.SetActive(false);
                achievementOverlay.SetActive(true);
                settingsOverlay.SetActive(true);
                SetAdvicesAndPushes();
                break;
            default:
                break;
        }
    }


    /// <summary>
    /// Rebuilds the settings section from the current sound, player and sign-in state. All button
    /// listeners are removed first, so running it again does not stack handlers on the same
    /// buttons.
    /// </summary>
    void SetSettings()
    {

        settingsSection.PreviousAvatarButton.onClick.RemoveAllListeners();
        settingsSection.NextAvatarButton.onClick.RemoveAllListeners();
        settingsSection.ChangeNameButton.onClick.RemoveAllListeners();
        settingsSection.GTCBUtton.onClick.RemoveAllListeners();
        settingsSection.PrivacyButton.onClick.RemoveAllListeners();
        settingsSection.LegalInfoButton.onClick.RemoveAllListeners();
        settingsSection.AlvarioButton.onClick.RemoveAllListeners();
        settingsSection.SystemSpecificButton.onClick.RemoveAllListeners();

        settingsSection.SoundHeader.text = TranslationManager.GetTranslation("music_settings_header");
        settingsSection.SoundOptionText.text = TranslationManager.GetTranslation("sounds_enabled");
        settingsSection.MusicOptionText.text = TranslationManager.GetTranslation("music_enabled");
        // The check images mirror SoundManager flags here. From then on SetMusic and SetEffects
        // treat the images as the source of truth.
        settingsSection.MusicValidatorImage.SetActive(SoundManager.BGMEnabled);
        settingsSection.SoundValidatorImage.SetActive(SoundManager.EffectsEnabled);

        // The previous button passes true and the next button false; SetAvatarImage(bool) steps
        // down on true and up on false.
        settingsSection.PreviousAvatarButton.onClick.AddListener(() => { SetAvatarImage(true); });
        settingsSection.NextAvatarButton.onClick.AddListener(() => { SetAvatarImage(false); });

        settingsSection.CurrentNameText.text = PlayerManager.Name;
        // Seeds currentAvatar from the stored index so the arrow buttons step from the player's
        // avatar.
        SetAvatarImage(PlayerManager.AvatarIndex);

        settingsSection.ChangeNameText.text = TranslationManager.GetTranslation("change_name");
        settingsSection.ChangeNameButton.onClick.AddListener(() => { SetName(); });

        settingsSection.InformationText.text = TranslationManager.GetTranslation("informations");
        // Each information button opens a fixed web page through Application.OpenURL; only the
        // text labels come from translations.
        settingsSection.GTCBUtton.onClick.AddListener(() => { Application.OpenURL("https://alvario.com/terms"); });
        settingsSection.GTCText.text = TranslationManager.GetTranslation("gtc");
        settingsSection.PrivacyButton.onClick.AddListener(() => { Application.OpenURL("https://alvario.com/mprivacy"); });
        settingsSection.PrivacyText.text = TranslationManager.GetTranslation("privacy");
        settingsSection.LegalInfoButton.onClick.AddListener(() => { Application.OpenURL("https://alvario.com/imprint"); });
        settingsSection.LegalInfoText.text = TranslationManager.GetTranslation("legalinfo");
        settingsSection.AlvarioButton.onClick.AddListener(() => { OpenCouponWindow(); });
        // The platform text is hidden and the sign-in image shown; the image colour then reports
        // the state, green when signed in and red when not.
        settingsSection.IOSText.enabled = false;
        settingsSection.GoogleServicesImage.enabled = true;
        settingsSection.SystemSpecificButton.onClick.RemoveAllListeners();

        // Both branches add a second listener that calls SetSettings after the login or logout
        // call, so the button colour and action are rebuilt from the new IsSignedIn result.
        if (GoogleCloudSaver.Instance.IsSignedIn())
        {
            settingsSection.GoogleServicesImage.color = Color.green;
            settingsSection.SystemSpecificButton.onClick.AddListener(() => { GoogleCloudSaver.Instance.LogOut(); });
            settingsSection.SystemSpecificButton.onClick.AddListener(() => SetSettings());
        }
        else
        {
            settingsSection.GoogleServicesImage.color = Color.red;
            settingsSection.SystemSpecificButton.onClick.AddListener(() => { GoogleCloudSaver.Instance.LogIn(); });
            settingsSection.SystemSpecificButton.onClick.AddListener(() => SetSettings());
        }
    }

    /// <summary>
    /// Focuses the name field, then waits for the on-screen keyboard to close before saving the
    /// entered name.
    /// </summary>
    void SetName()
    {
        settingsSection.NameInputField.Select();
        StartCoroutine(WaitForInput());
    }

    /// <summary>
    /// Public entry to the same wait without selecting the field first.
    /// </summary>
    public void StartNameCoroutine()
    {
        StartCoroutine(WaitForInput());
    }
    /// <summary>
    /// The first frame wait gives the keyboard a chance to appear; without it, visible could read
    /// false at once and the old text would be saved immediately. While the keyboard stays open the
    /// loop checks again at the end of each frame.
    /// </summary>
    IEnumerator WaitForInput()
    {
        yield return new WaitForEndOfFrame();
        while (TouchScreenKeyboard.visible)
        {
            yield return new WaitForEndOfFrame();
        }
        PlayerManager.ChangePlayerName(settingsSection.NameInput.text);
    }

    /// <summary>
    /// Flips sound effects based on whether the check image is showing, not on
    /// SoundManager.EffectsEnabled. Turning them off stops both UI and world effects.
    /// </summary>
    public void SetEffects()
    {
        if (settingsSection.SoundValidatorImage.activeInHierarchy)
        {
            SoundManager.EffectsEnabled = false;
            SoundManager.StopSoundEffects();
            SoundManager.StopWorldSoundEffects();
            settingsSection.SoundValidatorImage.SetActive(false);
        }
        else
        {
            SoundManager.EffectsEnabled = true;
            SoundManager.EnableSoundEffects();
            SoundManager.EnableWorldSoundEffects();
            settingsSection.SoundValidatorImage.SetActive(true);
        }
    }


    /// <summary>
    /// Same pattern for background music: the check image decides the direction, then the flag, the
    /// playback and the image are updated together.
    /// </summary>
    public void SetMusic()
    {
        if (settingsSection.MusicValidatorImage.activeInHierarchy)
        {
            SoundManager.BGMEnabled = false;
            SoundManager.StopBGM();
            settingsSection.MusicValidatorImage.SetActive(false);
        }
        else
        {
            SoundManager.BGMEnabled = true;
            SoundManager.EnableBGM();
            settingsSection.MusicValidatorImage.SetActive(true);
        }
    }

    void OpenCouponWindow()
    {
        CouponManager.Instance.CouponModule.OpenCouponInputWindow();
    }

    /// <summary>
    /// Sets both the stored index and the sprite, loading "avatar_" plus the index from the avatar
    /// folder.
    /// </summary>
    void SetAvatarImage(int avatarIndex)
    {
        settingsSection.currentAvatar = avatarIndex;
        settingsSection.CharacterImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/Avatars/avatar_" + avatarIndex);
    }

    /// <summary>
    /// Steps through avatars 0 to 8 and wraps at both ends. For example, pressing previous at 0
    /// gives -1, which shows avatar_8 and stores 8, while pressing next at 8 gives 9, which shows
    /// avatar_0. The result is written to PlayerManager.AvatarIndex at once.
    /// </summary>
    void SetAvatarImage(bool previousOrNext)
    {
        if (previousOrNext)
        {
            settingsSection.currentAvatar--;
        }
        else
        {
            settingsSection.currentAvatar++;
        }

        if (settingsSection.currentAvatar < 0)
        {
            settingsSection.CharacterImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/Avatars/avatar_8");
            settingsSection.currentAvatar = 8;
        }
        else if (settingsSection.currentAvatar > 8)
        {
            settingsSection.CharacterImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/Avatars/avatar_0");
            settingsSection.currentAvatar = 0;
        }
        else
        {
            settingsSection.CharacterImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/Avatars/avatar_" + settingsSection.currentAvatar);
        }

        PlayerManager.AvatarIndex = settingsSection.currentAvatar;
    }

    /// <summary>
    /// Opens the achievement tab in its default view: the current level of every achievement, with
    /// the solved filter indicator off. The filter button's listener is replaced so repeated calls
    /// leave only one.
    /// </summary>
    void SetAchievements()
    {
        currentList.Clear();
        SetActiveAchievements();
        achievementSection.showAllSolvedAchievementsText.text = TranslationManager.GetTranslation("show_solved_achievements");
        achievementSection.SolvedAchievementIndicator.SetActive(false);
        achievementSection.SolvedAchievementButton.onClick.RemoveAllListeners();
        achievementSection.SolvedAchievementButton.onClick.AddListener(() => { SetSolvedAchievementFilter(); });
        ShowAchievements(currentAchievementPage);
    }

    /// <summary>
    /// Adds one config entry per tracked achievement, looked up by its name and current level.
    /// </summary>
    void SetActiveAchievements()
    {
        for (int i = 0; i < AchievementManager.Achievements.Count; i++)
        {
            currentList.Add(ConfigManager.GetAchievement(AchievementManager.Achievements[i].Name, AchievementManager.Achievements[i].Level));
        }
    }

    /// <summary>
    /// Adds every level below the current one for each achievement. For example, Level 3 adds
    /// levels 2 and then 1 (Level - j for j = 1, 2), while Level 1 or lower adds nothing.
    /// </summary>
    void SetSolvedAchievements()
    {
        for (int i = 0; i < AchievementManager.Achievements.Count; i++)
        {
            if (AchievementManager.Achievements[i].Level > 1)
            {
                for (int j = 1; j < AchievementManager.Achievements[i].Level; j++)
                {
                    currentList.Add(ConfigManager.GetAchievement(AchievementManager.Achievements[i].Name, AchievementManager.Achievements[i].Level - j));
                }
            }
        }
    }

    /// <summary>
    /// The indicator's active state records which view is shown. Each press rebuilds the list for
    /// the other view and jumps back to page 0.
    /// </summary>
    void SetSolvedAchievementFilter()
    {
        currentList.Clear();
        if (achievementSection.SolvedAchievementIndicator.activeInHierarchy)
        {
            SetActiveAchievements();
            achievementSection.SolvedAchievementIndicator.SetActive(false);
            ShowAchievements(0);
        }
        else
        {
            SetSolvedAchievements();
            achievementSection.SolvedAchievementIndicator.SetActive(true);
            ShowSolvedAchievements(0);
        }
    }

    /// <summary>
    /// Pages through solved levels. It matches ShowAchievements, except that every card shows a
    /// full bar and AMOUNT / AMOUNT, since a solved level has reached its target.
    /// </summary>
    void ShowSolvedAchievements(int page)
    {
        currentAchievementPage = page;
        // An empty list gives ceil(0) - 1 = -1, which Mathf.Max raises to 0, so the label reads "1
        // / 1" and neither page button appears.
        maxAchievementsPages = Mathf.Max(0, Mathf.CeilToInt(currentList.Count / 4f) - 1);
        achievementSection.AchievementPage.text = (currentAchievementPage + 1).ToString() + " / " + (maxAchievementsPages + 1).ToString();
        if (page < maxAchievementsPages)
        {
            achievementSection.NextPageButton.gameObject.SetActive(true);
            achievementSection.NextPageButton.onClick.RemoveAllListeners();
            // The lambda reads currentAchievementPage when clicked, not when added, so it always
            // steps from the page on screen.
            achievementSection.NextPageButton.onClick.AddListener(() => { ShowSolvedAchievements(currentAchievementPage + 1); });

        }
        else
        {
            achievementSection.NextPageButton.gameObject.SetActive(false);
        }
        if (page > 0)
        {
            achievementSection.PreviousPageButton.gameObject.SetActive(true);
            achievementSection.PreviousPageButton.onClick.RemoveAllListeners();
            achievementSection.PreviousPageButton.onClick.AddListener(() => { ShowSolvedAchievements(currentAchievementPage - 1); });
        }
        else
        {
            achievementSection.PreviousPageButton.gameObject.SetActive(false);
        }
        // firstIndexOnPage is the list index of the first card on the page. For example, page 2 shows entries 8
        // to 11.
        int firstIndexOnPage = currentAchievementPage * 4;
        // Clears the previous page's cards. DestroyImmediate removes them at once, so new cards
        // added to the same container in this call do not sit beside the old ones.
        if (achievementSection.currentAchievements[0] != null)
        {
            for (int x = 0; x < 4; x++)
            {
                if (achievementSection.currentAchievements[x] != null)
                {
                    DestroyImmediate(achievementSection.currentAchievements[x].gameObject);
                }
            }
        }
        for (int i = 0; i < 4; i++)
        {
            // The loop stops at the first empty slot, so the last page can show fewer than four
            // cards. For example, 9 entries on page 2 show only index 8.
            if (currentList.Count > i + firstIndexOnPage)
            {
                achievementSection.currentAchievements[i] = Instantiate(achievementSection.displayPrefab);
                // SetParent keeps world scale by default, so the scale is reset to one to match
                // the container.
                achievementSection.currentAchievements[i].transform.SetParent(achievementSection.AchievementContainer);
                achievementSection.currentAchievements[i].transform.localScale = Vector3.one;
                achievementSection.currentAchievements[i].HeaderText.text = TranslationManager.GetTranslation(currentList[i + firstIndexOnPage].NAME + "_" + currentList[i + firstIndexOnPage].LEVEL_NAME);
                achievementSection.currentAchievements[i].BackgroundImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/AchievementIcons/" + currentList[i + firstIndexOnPage].LEVEL_NAME);
                achievementSection.currentAchievements[i].Icon.sprite = SpriteTool.GetSprite("UI/Canvas Space/AchievementIcons/" + currentList[i + firstIndexOnPage].NAME);
                // The three reward checks run in order and each overwrites the text and icon, so
                // when several rewards are positive the last one wins: experience over premium
                // over money.
                if (currentList[i + firstIndexOnPage].REWARD_MONEY > 0)
                {
                    achievementSection.currentAchievements[i].RewardText.text = currentList[i + firstIndexOnPage].REWARD_MONEY.ToString();
                    achievementSection.currentAchievements[i].RewardIcon.sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_0");
                }
                if (currentList[i + firstIndexOnPage].REWARD_PREMIUM > 0)
                {
                    achievementSection.currentAchievements[i].RewardText.text = currentList[i + firstIndexOnPage].REWARD_PREMIUM.ToString();
                    achievementSection.currentAchievements[i].RewardIcon.sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_1");
                }
                if (currentList[i + firstIndexOnPage].REWARD_EXP > 0)
                {
                    achievementSection.currentAchievements[i].RewardText.text = currentList[i + firstIndexOnPage].REWARD_EXP.ToString();
                    achievementSection.currentAchievements[i].RewardIcon.sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_2");
                }
                achievementSection.currentAchievements[i].Fillbar.fillAmount = 1;
                achievementSection.currentAchievements[i].TaskText.text = currentList[i + firstIndexOnPage].AMOUNT + " / " + currentList[i + firstIndexOnPage].AMOUNT + " " + TranslationManager.GetTranslation(currentList[i + firstIndexOnPage].TASK + "");
            }
            else
            {
                return;
            }
        }

    }


    /// <summary>
    /// Shows one page of up to four achievements at their current level. It sets the page label and
    /// the previous/next buttons first, then rebuilds the cards.
    /// </summary>
    void ShowAchievements(int page)
    {
        currentAchievementPage = page;
        maxAchievementsPages = Mathf.Max(0, Mathf.CeilToInt(currentList.Count / 4f) - 1);
        achievementSection.AchievementPage.text = (currentAchievementPage + 1).ToString() + " / " + (maxAchievementsPages + 1).ToString();
        if (page < maxAchievementsPages)
        {
            achievementSection.NextPageButton.gameObject.SetActive(true);
            achievementSection.NextPageButton.onClick.RemoveAllListeners();
            achievementSection.NextPageButton.onClick.AddListener(() => { ShowAchievements(currentAchievementPage + 1); });

        }
        else
        {
            achievementSection.NextPageButton.gameObject.SetActive(false);
        }
        if (page > 0)
        {
            achievementSection.PreviousPageButton.gameObject.SetActive(true);
            achievementSection.PreviousPageButton.onClick.RemoveAllListeners();
            achievementSection.PreviousPageButton.onClick.AddListener(() => { ShowAchievements(currentAchievementPage - 1); });
        }
        else
        {
            achievementSection.PreviousPageButton.gameObject.SetActive(false);
        }
        int firstIndexOnPage = currentAchievementPage * 4;
        if (achievementSection.currentAchievements[0] != null)
        {
            for (int x = 0; x < 4; x++)
            {
                if (achievementSection.currentAchievements[x] != null)
                {
                    DestroyImmediate(achievementSection.currentAchievements[x].gameObject);
                }
            }
        }
        for (int i = 0; i < 4; i++)
        {
            if (currentList.Count > i + firstIndexOnPage)
            {
                achievementSection.currentAchievements[i] = Instantiate(achievementSection.displayPrefab);
                achievementSection.currentAchievements[i].transform.SetParent(achievementSection.AchievementContainer);
                achievementSection.currentAchievements[i].transform.localScale = Vector3.one;
                achievementSection.currentAchievements[i].HeaderText.text = TranslationManager.GetTranslation(currentList[i + firstIndexOnPage].NAME + "_" + currentList[i + firstIndexOnPage].LEVEL_NAME);
                achievementSection.currentAchievements[i].BackgroundImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/AchievementIcons/" + currentList[i + firstIndexOnPage].LEVEL_NAME);
                achievementSection.currentAchievements[i].Icon.sprite = SpriteTool.GetSprite("UI/Canvas Space/AchievementIcons/" + currentList[i + firstIndexOnPage].NAME);
                if (currentList[i + firstIndexOnPage].REWARD_MONEY > 0)
                {
                    achievementSection.currentAchievements[i].RewardText.text = currentList[i + firstIndexOnPage].REWARD_MONEY.ToString();
                    achievementSection.currentAchievements[i].RewardIcon.sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_0");
                }
                if (currentList[i + firstIndexOnPage].REWARD_PREMIUM > 0)
                {
                    achievementSection.currentAchievements[i].RewardText.text = currentList[i + firstIndexOnPage].REWARD_PREMIUM.ToString();
                    achievementSection.currentAchievements[i].RewardIcon.sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_1");
                }
                if (currentList[i + firstIndexOnPage].REWARD_EXP > 0)
                {
                    achievementSection.currentAchievements[i].RewardText.text = currentList[i + firstIndexOnPage].REWARD_EXP.ToString();
                    achievementSection.currentAchievements[i].RewardIcon.sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_2");
                }
                // The fill is the live counter divided by the level's AMOUNT. For example, a
                // counter of 3 against an amount of 10 fills 0.3, and the task text reads "3 / 10"
                // followed by the translated task.
                achievementSection.currentAchievements[i].Fillbar.fillAmount = ((float)AchievementManager.GetCurrentAchievementCounter(currentList[i + firstIndexOnPage].NAME)) / currentList[i + firstIndexOnPage].AMOUNT;
                achievementSection.currentAchievements[i].TaskText.text = AchievementManager.GetCurrentAchievementCounter(currentList[i + firstIndexOnPage].NAME) + " / " + currentList[i + firstIndexOnPage].AMOUNT + " " + TranslationManager.GetTranslation(currentList[i + firstIndexOnPage].TASK + "");
            }
            else
            {
                break;
            }
        }
    }
    /// <summary>
    /// Scrolls a text horizontally with a second copy, so the line loops without a gap. The rect is
    /// sized 1.3 times the preferred width, and both copies move from +1.2 to -1.2 times that
    /// width.
    /// </summary>
    IEnumerator ScrollingInfo(TextMeshProUGUI textObject, string text, float scrollSpeed = 0.2f)
    {

        textObject.text = text;
        textObject.ForceMeshUpdate();
        Vector2 size = textObject.GetPreferredValues(text);
        textObject.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x * 1.3f);
        textObject.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
        // The speed is divided by the character count over 12, so longer texts move more slowly.
        // For example, 24 characters turn the default 0.2 into 0.1, so one pass takes about 10
        // seconds.
        scrollSpeed /= (textObject.textInfo.characterCount / 12f);

        Vector2 startPosition = new Vector2(size.x * 1.2f, 0);
        Vector2 endPosition = new Vector2(-size.x * 1.2f, 0);
        float counter = 0;
        TextMeshProUGUI textClone = new TextMeshProUGUI();
        // Removes clones left by an earlier run one per frame, so only one object named
        // "textClone" exists before the new copy is made.
        while (textObject.transform.parent.Find("textClone") != null)
        {
            Transform clone = textObject.transform.parent.Find("textClone");
            Destroy(clone.gameObject);
            yield return new WaitForEndOfFrame();
        }
        textClone = Instantiate(textObject, textObject.transform.parent);
        textClone.name = "textClone";
        // The loop keeps running while the text is longer than six characters; once it is that
        // short or shorter, the text is put back at the origin.
        while (textObject.text.Length > 6)
        {
            counter += Time.deltaTime * scrollSpeed;
            textObject.transform.localPosition = Vector2.Lerp(startPosition, endPosition, counter);
            // Offsetting the clone by half a cycle, wrapped with % 1, puts one copy entering as
            // the other leaves. For example, counter 0.7 puts the clone at t = 0.2.
            textClone.transform.localPosition = Vector2.Lerp(startPosition, endPosition, (counter + 0.5f) % 1);
            textClone.text = textObject.text;
            if (counter > 1)
            {
                counter = 0;
            }
            yield return new WaitForEndOfFrame();
        }
        textObject.transform.localPosition = Vector2.zero;
    }

    /// <summary>
    /// Sets the sub-tab button labels and opens the advice list. The sub-tab buttons gain a
    /// listener each time this runs.
    /// </summary>
    void SetAdvicesAndPushes()
    {
        AdvicePushSection.AdviceButton.onClick.AddListener(() => { SetAdviceSubTab(0); });
        AdvicePushSection.PushButton.onClick.AddListener(() => { SetAdviceSubTab(1); });

        AdvicePushSection.AdviceButtonText.text = TranslationManager.GetTranslation("advices");
        AdvicePushSection.PushButtonText.text = TranslationManager.GetTranslation("push");
        SetAdviceSubTab(0);
    }

    /// <summary>
    /// Fills the labels of the chosen sub-tab, 0 for advice and 1 for push, and refreshes its
    /// switches. It then gives every label in that sub-tab the same font size.
    /// </summary>
    void SetAdviceSubTab(int tab = 0)
    {
        List<TextMeshProUGUI> allTexts = new List<TextMeshProUGUI>();
        // 100 caps the shared size: if every label's size is above 100, all are set to 100.
        float min = 100;
        switch (tab)
        {
            case 0:
                AdvicePushSection.AdvicesParent.SetActive(true);
                AdvicePushSection.PushParent.SetActive(false);
                AdvicePushSection.FeedFellieText.text = TranslationManager.GetTranslation("feed_fellie");
                allTexts.Add(AdvicePushSection.FeedFellieText);
                AdvicePushSection.CollectFellieText.text = TranslationManager.GetTranslation("collect_fellie");
                allTexts.Add(AdvicePushSection.CollectFellieText);
                AdvicePushSection.BuildEnclosureText.text = TranslationManager.GetTranslation("build_enclosure");
                allTexts.Add(AdvicePushSection.BuildEnclosureText);
                AdvicePushSection.ServeCustomerText.text = TranslationManager.GetTranslation("serve_customer");
                allTexts.Add(AdvicePushSection.ServeCustomerText);
                AdvicePushSection.SummonFellieText.text = TranslationManager.GetTranslation("summon_fellie");
                allTexts.Add(AdvicePushSection.SummonFellieText);
                AdvicePushSection.FreeFieldText.text = TranslationManager.GetTranslation("field_production");
                allTexts.Add(AdvicePushSection.FreeFieldText);
                AdvicePushSection.StartProductionText.text = TranslationManager.GetTranslation("start_production");
                allTexts.Add(AdvicePushSection.StartProductionText);
                AdvicePushSection.ActivateDecoText.text = TranslationManager.GetTranslation("activate_deco");
                allTexts.Add(AdvicePushSection.ActivateDecoText);
                AdvicePushSection.CollectDecoText.text = TranslationManager.GetTranslation("collect_deco");
                allTexts.Add(AdvicePushSection.CollectDecoText);
                AdvicePushSection.LevelFellie.text = TranslationManager.GetTranslation("level_fellie");
                allTexts.Add(AdvicePushSection.LevelFellie);
                CheckAdviceToggles();
                break;
            case 1:
                AdvicePushSection.PushParent.SetActive(true);
                AdvicePushSection.AdvicesParent.SetActive(false);
                AdvicePushSection.NewQuestText.text = TranslationManager.GetTranslation("new_quests_available");
                allTexts.Add(AdvicePushSection.NewQuestText);
                AdvicePushSection.CollectFellieProductText.text = TranslationManager.GetTranslation("collect_fellie_products");
                allTexts.Add(AdvicePushSection.CollectFellieProductText);
                AdvicePushSection.CollectProductText.text = TranslationManager.GetTranslation("collect_productions");
                allTexts.Add(AdvicePushSection.CollectProductText);
                AdvicePushSection.CustomerArrivedText.text = TranslationManager.GetTranslation("customer_arrived");
                allTexts.Add(AdvicePushSection.CustomerArrivedText);
                AdvicePushSection.PlayReminderText.text = TranslationManager.GetTranslation("play_reminder");
                allTexts.Add(AdvicePushSection.PlayReminderText);
                CheckPushToggles();
                break;
            default:
                break;
        }
        // ForceMeshUpdate lets auto-sizing settle before fontSize is read. Each label's size then
        // reflects its own text, and the smallest one is kept. For example, sizes 36, 28 and 30
        // give 28.
        for (int i = 0; i < allTexts.Count; i++)
        {
            allTexts[i].ForceMeshUpdate();
            if (allTexts[i].fontSize < min)
            {
                min = allTexts[i].fontSize;
            }
        }
        for (int i = 0; i < allTexts.Count; i++)
        {
            // Auto-sizing is turned off so the shared size is not changed again by each label's
            // own fit.
            allTexts[i].enableAutoSizing = false;
            allTexts[i].fontSize = min;
        }

    }

    void CheckPushToggles()
    {
        // onMinusOff is the count of enabled switches minus disabled ones. Zero or more means at least
        // half are on, so the master switch shows on and offers turning all off. For example, 3 on
        // and 2 off gives 1.
        int onMinusOff = 0;
        // Runs before the loop reads NotificationsAllowed. PushToggles is indexed by the same
        // positions, so it needs at least as many entries as that array.
        NotificationManager.CheckNotificationsAllowedArray();
        for (int i = 0; i < NotificationManager.NotificationsAllowed.Length; i++)
        {
            AdvicePushSection.PushToggles[i].SetActive(NotificationManager.NotificationsAllowed[i]);
            if (NotificationManager.NotificationsAllowed[i] == true)
            {
                onMinusOff++;
            }
            else
            {
                onMinusOff--;
            }
        }
        // A tie counts as on, so 2 on and 2 off shows the master switch on with the "turn all off"
        // text.
        if (onMinusOff >= 0)
        {
            AdvicePushSection.AllPushToggle.SetActive(true);
            AdvicePushSection.AllPushText.text = TranslationManager.GetTranslation("toggle_all_pushes_off");
        }
        else
        {
            AdvicePushSection.AllPushToggle.SetActive(false);
            AdvicePushSection.AllPushText.text = TranslationManager.GetTranslation("toggle_all_pushes_on");
        }
    }
    /// <summary>
    /// Same majority rule as CheckPushToggles, applied to AdviceSettings and the advice switches.
    /// </summary>
    void CheckAdviceToggles()
    {
        int onMinusOff = 0;
        for (int i = 0; i < AdviceManager.Instance.AdviceSettings.Length; i++)
        {
            AdvicePushSection.AdviceToggles[i].SetActive(AdviceManager.Instance.AdviceSettings[i]);
            if (AdviceManager.Instance.AdviceSettings[i] == true)
            {
                onMinusOff++;
            }
            else
            {
                onMinusOff--;
            }
        }
        if (onMinusOff >= 0)
        {
            AdvicePushSection.ManageAdviceToggle.SetActive(true);
            AdvicePushSection.ManageAdvicesText.text = TranslationManager.GetTranslation("toggle_all_advice_off");
        }
        else
        {
            AdvicePushSection.ManageAdviceToggle.SetActive(false);
            AdvicePushSection.ManageAdvicesText.text = TranslationManager.GetTranslation("toggle_all_advices_on");
        }
    }


    /// <summary>
    /// An index of -1 flips nothing and only syncs state. Otherwise the switch at that index is
    /// flipped first. Every switch's visible state is then copied into NotificationsAllowed.
    /// </summary>
    public void TogglePushSettings(int index = -1)
    {
        int toTrue = 0;
        int toFalse = 0;
        if (index != -1)
        {
            if (AdvicePushSection.PushToggles[index].activeInHierarchy)
            {
                AdvicePushSection.PushToggles[index].SetActive(false);
            }
            else
            {
                AdvicePushSection.PushToggles[index].SetActive(true);
            }
        }
        for (int i = 0; i < NotificationManager.NotificationsAllowed.Length; i++)
        {
            NotificationManager.NotificationsAllowed[i] = AdvicePushSection.PushToggles[i].activeInHierarchy;
            // activeInHierarchy is read, so a switch whose parent is inactive counts as off here.
            if (AdvicePushSection.PushToggles[i].activeInHierarchy)
            {
                toTrue++;
            }
            else
            {
                toFalse++;
            }
        }
        // The master switch and SendNotitifications change only when all switches agree. For
        // example, 3 of 5 on leaves both as they were.
        if (toTrue == NotificationManager.NotificationsAllowed.Length)
        {
            AdvicePushSection.AllPushToggle.SetActive(true);
            NotificationManager.SendNotitifications = true;
            AdvicePushSection.AllPushText.text = TranslationManager.GetTranslation("toggle_all_pushes_off");
        }

        if (toFalse == NotificationManager.NotificationsAllowed.Length)
        {
            AdvicePushSection.AllPushToggle.SetActive(false);
            NotificationManager.SendNotitifications = false;
            AdvicePushSection.AllPushText.text = TranslationManager.GetTranslation("toggle_all_pushes_on");
        }
    }

    /// <summary>
    /// Works like TogglePushSettings for advice. Only when all switches agree does it set
    /// AdviceManager.adviceNeeded and the master switch.
    /// </summary>
    public void ToggleAdviceSettings(int index = -1)
    {
        int toTrue = 0;
        int toFalse = 0;
        if (index != -1)
        {
            if (AdvicePushSection.AdviceToggles[index].activeInHierarchy)
            {
                AdvicePushSection.AdviceToggles[index].SetActive(false);
            }
            else
            {
                AdvicePushSection.AdviceToggles[index].SetActive(true);
            }
        }
        for (int i = 0; i < AdviceManager.Instance.AdviceSettings.Length; i++)
        {
            AdviceManager.Instance.AdviceSettings[i] = AdvicePushSection.AdviceToggles[i].activeInHierarchy;
            if (AdvicePushSection.AdviceToggles[i].activeInHierarchy)
            {
                toTrue++;
            }
            else
            {
                toFalse++;
            }
        }
        if (toTrue == AdviceManager.Instance.AdviceSettings.Length)
        {
            AdvicePushSection.ManageAdviceToggle.SetActive(true);
            AdviceManager.adviceNeeded = true;
            AdvicePushSection.ManageAdvicesText.text = TranslationManager.GetTranslation("toggle_all_advice_off");
        }

        if (toFalse == AdviceManager.Instance.AdviceSettings.Length)
        {
            AdvicePushSection.ManageAdviceToggle.SetActive(false);
            AdviceManager.adviceNeeded = false;
            AdvicePushSection.ManageAdvicesText.text = TranslationManager.GetTranslation("toggle_all_advices_on");
        }
        // Runs after the array has been written, so AdviceManager works from the updated settings.
        AdviceManager.Instance.CheckAdviceSettings();
    }

    /// <summary>
    /// If the master switch shows on, every switch is turned off; otherwise every switch is turned
    /// on. TogglePushSettings(-1) then writes the states back and updates the master switch and its
    /// text.
    /// </summary>
    public void ToggleAllPushes()
    {
        if (AdvicePushSection.AllPushToggle.activeInHierarchy)
        {
            for (int i = 0; i < AdvicePushSection.PushToggles.Length; i++)
            {
                AdvicePushSection.PushToggles[i].SetActive(false);
            }
        }
        else
        {
            for (int i = 0; i < AdvicePushSection.PushToggles.Length; i++)
            {
                AdvicePushSection.PushToggles[i].SetActive(true);
            }
        }
        TogglePushSettings(-1);
    }

    /// <summary>
    /// Same master pattern for advice, finishing through ToggleAdviceSettings(-1) so the settings
    /// array and AdviceManager are updated.
    /// </summary>
    public void ToggleAllAdvice()
    {
        if (AdvicePushSection.ManageAdviceToggle.activeInHierarchy)
        {
            for (int i = 0; i < AdvicePushSection.AdviceToggles.Length; i++)
            {
                AdvicePushSection.AdviceToggles[i].SetActive(false);
            }
        }
        else
        {
            for (int i = 0; i < AdvicePushSection.AdviceToggles.Length; i++)
            {
                AdvicePushSection.AdviceToggles[i].SetActive(true);
            }
        }
        ToggleAdviceSettings(-1);
    }



}
