/*
 * Shows a time-limited level challenge. Progress bars for levels 3 onward are filled from the
 * player's experience, and Update refreshes a countdown to GameManager.RewardTime about once a
 * minute. Two unlock info bubbles are sized to their text and toggled by ShowUnlockInfo.
 * RewardLevel grants premium, plus two presents at level 6, with a flying-resource effect from the
 * first level label to the premium counter. Closing removes the time icon only when the player's
 * level is exactly 6.
 */
using static ConfigSchemes;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// GUI represent time challenge pop-up. 
/// </summary>
public class GUITimeChallenge : GUIBaseWindow
{
    [SerializeField]
    private TextMeshProUGUI header;
    [SerializeField]
    private TextMeshProUGUI descriptionPart1;
    [SerializeField]
    private TextMeshProUGUI descriptionTime;
    [SerializeField]
    private TextMeshProUGUI descriptionPart2;
    [SerializeField]
    private TextMeshProUGUI progressText;

    [SerializeField]
    private TextMeshProUGUI[] levelTexts;
    [SerializeField]
    private Image[] fillbars;
    [SerializeField]
    private GameObject[] achievedImages;
    [SerializeField]
    private GameObject[] unlockInfos;

    /// <summary>
    /// Counter until next level up.
    /// </summary>
    private TimeSpan challengeTime;

    /// <summary>
    /// Counter for resetting challengeTime.
    /// </summary>
    private float counter;

    /// <summary>
    /// This method gets called upon initialize of the time challenge level_up pop-up.
    /// </summary>
    public override void Open()
    {
        base.Open();
        SetWindow();
    }

    /// <summary>
    /// Sets the window with its texts and banners.
    /// </summary>
    private void SetWindow()
    {
        header.text = TranslationManager.GetTranslation("header_time_challenge_window");
        descriptionPart1.text = TranslationManager.GetTranslation("description_one_time_challenge_window");
        descriptionPart2.text = TranslationManager.GetTranslation("description_two_time_challenge_window");
        progressText.text = TranslationManager.GetTranslation("progresstext_time_challenge_window");
        for (int i = 0; i < levelTexts.Length; i++)
        {
            // Label i names level i + 3, so index 0 reads as level 3, and the translation and
            // number are joined with no space.
            levelTexts[i].text = TranslationManager.GetTranslation("level") + (i + 3).ToString();
        }
        int playerEXP = PlayerManager.Experience;
        // Bars fill in order. Each bar whose level threshold is reached is full, and the first
        // unreached bar gets its share of the experience between the previous level and its own.
        // The loop then stops, leaving later bars as they were. For example, with levels 2 and 3
        // at 100 and 300 experience, 200 earned gives bar 0 a fill of 0.5.
        for (int i = 0; i < fillbars.Length; i++)
        {
            if (playerEXP >= ConfigManager.GetLevel(i + 3).EXPERIENCE)
            {
                fillbars[i].fillAmount = 1;
                // Only the first three bars have achieved markers switched here.
                if (i < 3)
                {
                    achievedImages[i].SetActive(true);
                }
            }
            else
            {
                fillbars[i].fillAmount = (float)(playerEXP - ConfigManager.GetLevel(i + 2).EXPERIENCE) / (float)(ConfigManager.GetLevel(i + 3).EXPERIENCE - ConfigManager.GetLevel(i + 2).EXPERIENCE);
                if (i < 3)
                {
                    achievedImages[i].SetActive(false);
                }
                break;
            }
        }
        unlockInfos[0].GetComponentInChildren<TextMeshProUGUI>().text = TranslationManager.GetTranslation("flower_roses_2");
        // Each bubble's text is set, stripped of hyphens and measured before the bubble is hidden,
        // so it opens already sized.
        SetUnlockInfo(unlockInfos[0].GetComponentInChildren<TextMeshProUGUI>(), unlockInfos[0]);
        unlockInfos[0].SetActive(false);
        unlockInfos[1].GetComponentInChildren<TextMeshProUGUI>().text = TranslationManager.GetTranslation("pink") + " " + TranslationManager.GetTranslation("bonbon") + " " + TranslationManager.GetTranslation("fellie");
        SetUnlockInfo(unlockInfos[1].GetComponentInChildren<TextMeshProUGUI>(), unlockInfos[1]);
        unlockInfos[1].SetActive(false);
    }

    /// <summary>
    /// This method gets called upon closing the challenge pop-up.
    /// </summary>
    public override void OnClickClose()
    {
        base.OnClickClose();
        if(UIMainRight.IsIconPresent(eIngameIcon.Time) == true && PlayerManager.Level == 6)
        {
            UIMainRight.RemoveIcon(eIngameIcon.Time);
        }
    }

    /// <summary>
    /// Mono behavior update.
    /// </summary>
    private void Update()
    {
        // counter starts at 0, so the first frame only subtracts deltaTime. The next frame finds
        // it negative, resets it to 60 and refreshes the text, which then repeats about every 60
        // seconds.
        if(counter < 0)
        {
            counter = 60;
        }
        else
        {
            counter -= Time.deltaTime;
            return;
        }
        // Remaining time is RewardTime minus the current UTC time converted to local time.
        challengeTime = GameManager.RewardTime.Subtract(System.DateTime.UtcNow.ToLocalTime());
        // With a day or more left the text shows days, hours and minutes; under a day it shows
        // hours and minutes only. For example, 1 day 3 hours 20 minutes left reads "1 days 3 hours
        // 20 minutes".
        if (challengeTime.Days >= 1)
        {
            descriptionTime.text = challengeTime.Days.ToString() + " " + TranslationManager.GetTranslation("days") + " " + challengeTime.Hours.ToString() + " " + TranslationManager.GetTranslation("hours") + " " + challengeTime.Minutes.ToString() + " " + TranslationManager.GetTranslation("minutes");
        }
        else
        {
            descriptionTime.text = challengeTime.Hours.ToString() + " " + TranslationManager.GetTranslation("hours") + " " + challengeTime.Minutes.ToString() + " " + TranslationManager.GetTranslation("minutes");
        }
    }

    /// <summary>
    /// Shows unlock information pop-up. Only one of the unlocking-items information will be shown at the same time.
    /// </summary>
    /// <param name="itemIndex">Index of the item, that all other unlock information pop-ups can be closed.</param>
    public void ShowUnlockInfo(int itemIndex)
    {
        for (int i = 0; i < unlockInfos.Length; i++)
        {
            // Works as a toggle: the requested bubble opens only if it was hidden, and every other
            // bubble closes. Calling again with an open bubble's index therefore closes all of
            // them.
            if (itemIndex == i && unlockInfos[i].activeInHierarchy == false)
            {
                unlockInfos[i].SetActive(true);
            }
            else
            {
                unlockInfos[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Dynamically changes the size of the unlock information pop-up related to its text.
    /// </summary>
    /// <param name="textObject">Text-object used for resizing.</param>
    /// <param name="unlockInfo">Unlock information pop-up object used for resizing.</param>
    private void SetUnlockInfo(TextMeshProUGUI textObject, GameObject unlockInfo)
    {
        textObject.text = textObject.text.Replace("-", string.Empty);
        Vector2 textPreferredValues = textObject.GetPreferredValues(textObject.text);
        // The text rect takes the text's preferred size, and the bubble becomes 1.6 times as wide,
        // so 200 units of text give a 320-unit bubble; the bubble's height is left unchanged.
        textObject.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, textPreferredValues.x);
        textObject.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, textPreferredValues.y);
        unlockInfo.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, textPreferredValues.x * 1.6f);
    }

    /// <summary>
    /// Awards the player reaching time challenge level with premium.
    /// </summary>
    /// <param name="level">Current level of the player</param>
    public void RewardLevel(int level)
    {
        // Levels below 3 return before the flying prefab is instantiated.
        if(level < 3)
        {
            return;
        }
        var flyingItem = Instantiate(CachedResources.Load("UI/Canvas Space/FlyingResourcePrefab") as GameObject);
        // Premium rises with level: 40, 60, 80 and 150 for levels 3 to 6, and every effect starts
        // at the first level label. Levels above 6 match no case, so they add no premium and set
        // up no effect.
        switch (level)
        {
            case 3:
                PlayerManager.AddPremium(40);
                flyingItem.GetComponent<FlyingResources>().SetParticleEffect(levelTexts[0].transform.position, UIMainTop.TransformPremium.position, 1, 40, false);
                break;
            case 4:
                PlayerManager.AddPremium(60);
                flyingItem.GetComponent<FlyingResources>().SetParticleEffect(levelTexts[0].transform.position, UIMainTop.TransformPremium.position, 1, 60, false);
                break;
            case 5:
                PlayerManager.AddPremium(80);
                flyingItem.GetComponent<FlyingResources>().SetParticleEffect(levelTexts[0].transform.position, UIMainTop.TransformPremium.position, 1, 80, false);
                break;
            case 6:
                PlayerManager.AddPremium(150);
                flyingItem.GetComponent<FlyingResources>().SetParticleEffect(levelTexts[0].transform.position, UIMainTop.TransformPremium.position, 1, 150, false);
                // Level 6 also queues one building present and one fellie present.
                PresentManager.AddPresent(presentType.Building, 119, 1);
                PresentManager.AddPresent(presentType.Fellie, 21, 1);
                break;
        }
    }
}
