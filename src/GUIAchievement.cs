/*
 * Fills an achievement popup with translated texts, two icons and one reward row for each reward
 * type whose amount is above zero, for a given achievement name and level. SetAchievementWindow
 * does all the setup in one pass: it plays a sound, turns on the particle object, reads the
 * achievement config, then builds the reward rows under rewardParent. OpenAchievementWindow opens
 * the settings window with SetWindow(1) and then closes this popup through the base close path.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GUIAchievement : GUIBaseWindow
{
    [SerializeField] private TextMeshProUGUI headerText;
    [SerializeField] private TextMeshProUGUI congratulationsText;
    [SerializeField] private TextMeshProUGUI congratulationsDescription;
    [SerializeField] private TextMeshProUGUI rewardsText;
    [SerializeField] private TextMeshProUGUI buttonText;

    [SerializeField] private Image levelImage;
    [SerializeField] private Image icon;

    [SerializeField] private RectTransform rewardParent;

    [SerializeField] private GameObject infoPrefab;

    [SerializeField] private GameObject pSystem;

    public void SetAchievementWindow(string achievementName, int level)
    {
        SoundManager.PlayUISound("popup_congratulations");
        pSystem.SetActive(true);
        var achievement = ConfigManager.GetAchievement(achievementName, level);
        headerText.text = TranslationManager.GetTranslation("got_achievement");
        congratulationsText.text = TranslationManager.GetTranslation("congratulations");
        congratulationsDescription.text = TranslationManager.GetTranslation("achievement_window_description");
        // The description template is read first, then its %%achievement%% placeholder is replaced
        // by the translation of the key NAME_LEVELNAME. For example, NAME "builder" with
        // LEVEL_NAME "gold" looks up "builder_gold".
        congratulationsDescription.text = congratulationsDescription.text.Replace("%%achievement%%", TranslationManager.GetTranslation(achievement.NAME + "_" + achievement.LEVEL_NAME));
        rewardsText.text = TranslationManager.GetTranslation("rewards");
        buttonText.text = TranslationManager.GetTranslation("go_to_achievements");

        // Both sprites come from the same folder: the level image is found by LEVEL_NAME and the
        // main icon by NAME.
        levelImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/AchievementIcons/" + achievement.LEVEL_NAME);
        icon.sprite = SpriteTool.GetSprite("UI/Canvas Space/AchievementIcons/" + achievement.NAME);


        // Each reward type gets a row only when its value is positive, so a reward with only money
        // yields exactly one row. Rows are appended and not cleared here, so a second call adds
        // more rows.
        if (achievement.REWARD_EXP > 0)
        {
            var go = Instantiate(infoPrefab);
            // SetParent keeps world position by default and so changes local scale, which is why
            // the scale is set back to one.
            go.transform.SetParent(rewardParent);
            go.transform.localScale = Vector3.one;
            // This takes the second Image in the hierarchy, in depth-first order with the root
            // included, as the icon slot. A prefab with fewer than two Images throws here.
            go.GetComponentsInChildren<Image>()[1].sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_2");
            go.GetComponentInChildren<TextMeshProUGUI>().text = achievement.REWARD_EXP.ToString();
        }
        if (achievement.REWARD_MONEY > 0)
        {
            var go = Instantiate(infoPrefab);
            go.transform.SetParent(rewardParent);
            go.transform.localScale = Vector3.one;
            go.GetComponentsInChildren<Image>()[1].sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_0");
            go.GetComponentInChildren<TextMeshProUGUI>().text = achievement.REWARD_MONEY.ToString();
        }
        if (achievement.REWARD_PREMIUM > 0)
        {
            var go = Instantiate(infoPrefab);
            go.transform.SetParent(rewardParent);
            go.transform.localScale = Vector3.one;
            go.GetComponentsInChildren<Image>()[1].sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_1");
            go.GetComponentInChildren<TextMeshProUGUI>().text = achievement.REWARD_PREMIUM.ToString();
        }
    }

    // Is also called when close button is clicked
    public void OpenAchievementWindow()
    {
        // The settings window is opened before this popup is closed through
        // WindowManager.CloseWindow.
        WindowManager.OpenWindow<GUISettingsWindow>(true, false, true, false, false, true).SetWindow(1);
        OnClickClose();
    }
}
