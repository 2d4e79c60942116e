/*
 * Fills a seven-day login reward strip and a weekly progress row, then wires one collect button to
 * grant today's reward. SetWindow works out today's position in the week and the number of
 * completed weeks from the streak. It draws each day up to today from the login bonus config, and
 * fills today's slot of the dailyRewards array when that reward is random or depends on the week.
 * Online, the button's listeners grant the reward, close the window and save the array with the
 * streak; offline, the button is disabled and CheckInternetConnection rebuilds the window once a
 * connection appears. Fluffy rewards go through FluffyReveal, which picks the creature, shows it
 * and then closes the window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using static ConfigManager;
using static WindowManager;

public class GUIDailyLogin : GUIBaseWindow
{
    [SerializeField]
    TMPro.TextMeshProUGUI headerText;

    [SerializeField]
    TMPro.TextMeshProUGUI subHeaderText;

    [SerializeField]
    Image[] dailyBackgrounds;

    [SerializeField]
    TMPro.TextMeshProUGUI[] dailyTexts;

    [SerializeField]
    Image[] dailyItems;

    [SerializeField]
    TMPro.TextMeshProUGUI[] dailyAmounts;

    [SerializeField]
    Button button;

    [SerializeField]
    Image buttonImage;

    [SerializeField]
    TMPro.TextMeshProUGUI buttonText;

    [SerializeField]
    TMPro.TextMeshProUGUI weeklyProgressText;

    [SerializeField]
    Image[] weeklyBackgrounds;

    [SerializeField]
    GameObject closeButtonDeco;

    [SerializeField]
    GameObject closeButton;

    [SerializeField]
    GameObject daySevenQuestionMark;

    /// <summary>
    /// Completed weeks, clamped to 0..5 in SetWindow; it picks the weekly background, the day-seven
    /// icon and the creature group used in FluffyReveal.
    /// </summary>
    int weeks;
    /// <summary>
    /// Zero-based index of today within the seven-day strip; the button listeners and FluffyReveal
    /// read this field when they run, not when they are added.
    /// </summary>
    int moduloStreak;

    /// <summary>
    /// Sets up the window
    /// </summary>
    /// <param name="rewardStreak">The current number of days the player can claim</param>
    public void SetWindow(int rewardStreak, int[] dailyRewards)
    {
        headerText.text = TranslationManager.GetTranslation("daily_login_header");
        subHeaderText.text = TranslationManager.GetTranslation("daily_login_description");

        string day = TranslationManager.GetTranslation("day");
        for (int i = 0; i < dailyTexts.Length; i++)
        {
            dailyTexts[i].text = day + " " + (i + 1);
        }

        // Example: a streak of 9 gives day index 2 and one completed week; a streak of 50 gives
        // index 1 and 7 weeks, clamped to 5.
        moduloStreak = rewardStreak % 7;
        weeks = Mathf.Clamp((rewardStreak / 7), 0, 5);

        List<ConfigSchemes.DataLoginBonus> loginBoni = ConfigManager.GetLoginBoni();
        // Only days up to and including today are drawn, and later slots are left untouched. Days
        // before today reuse the IDs already stored in dailyRewards, while today's slot is chosen
        // here for products, fluffy and deco.
        for (int i = 0; i <= moduloStreak; i++)
        {
            switch (loginBoni[i].TYPE)
            {
                case "money":

                    dailyItems[i].sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_0");
                    dailyAmounts[i].text = loginBoni[i].VALUE.ToString();
                    dailyAmounts[i].gameObject.SetActive(true);

                    break;

                case "premium":

                    dailyItems[i].sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_1");
                    dailyAmounts[i].text = loginBoni[i].VALUE.ToString();
                    dailyAmounts[i].gameObject.SetActive(true);

                    break;
                case "products":

                    if (i == moduloStreak)
                    {
                        // Today's product is drawn at random from items unlocked at the player's
                        // level; Random.Range with int bounds excludes the upper bound, so every
                        // index in the list is reachable.
                        List<ConfigSchemes.DataItem> items = GetItems().FindAll(x => x.MINIMUM_LEVEL <= PlayerManager.Level);
                        dailyRewards[i] = items[UnityEngine.Random.Range(0, items.Count)].ID;
                    }

                    dailyItems[i].sprite = SpriteTool.GetSprite($"UI/Canvas Space/ProductionWindowIcons/Icon_{dailyRewards[i]}");

                    // A MAX_WANTED of -1 skips the cap; otherwise the count is clamped. Example:
                    // VALUE 100 and PRICE_MONEY 30 give 3 by integer division, then clamped to
                    // 0..MAX_WANTED.
                    if (GetItem(dailyRewards[i]).MAX_WANTED != -1)
                    {
                        dailyAmounts[i].text = Mathf.Clamp((loginBoni[i].VALUE / GetItem(dailyRewards[i]).PRICE_MONEY), 0, GetItem(dailyRewards[i]).MAX_WANTED).ToString();
                    }
                    else
                    {
                        dailyAmounts[i].text = ((loginBoni[i].VALUE / GetItem(dailyRewards[i]).PRICE_MONEY)).ToString();
                    }

                    dailyAmounts[i].gameObject.SetActive(true);
                    break;

                case "fluffy":
                    
                    if (i == moduloStreak)
                    {
                        // The fluffy slot stores the week count, so its icon and the saved value
                        // follow the weekly progress.
                        dailyRewards[i] = weeks;
                    }

                    dailyItems[i].sprite = SpriteTool.GetSprite("UI/Canvas Space/FellieIcons/Icon_" + dailyRewards[i]);
                    dailyAmounts[i].gameObject.SetActive(false);

                    break;

                case "deco":

                    if (i == moduloStreak)
                    {
                        // Deco stores the config VALUE directly as the building ID that is shown
                        // and later granted.
                        dailyRewards[i] = loginBoni[i].VALUE;
                    }

                    dailyItems[i].sprite = SpriteTool.GetSprite("UI/Canvas Space/ShopButtons/Icon_b_" + dailyRewards[i]);
                    dailyAmounts[i].gameObject.SetActive(false);

                    break;
            }

            // Only today's background switches to the active sprite.
            if (i == moduloStreak)
            {
                dailyBackgrounds[i].sprite = SpriteTool.GetSprite("UI/Canvas Space/Misc/DailyLoginActive");
            }
        }

        weeklyProgressText.text = TranslationManager.GetTranslation("weekly_progress");
        // weeks is at most 5, so this index stays in 0..5. dailyItems[6] is then set to the week's
        // creature icon, whatever the loop above drew there.
        weeklyBackgrounds[weeks].sprite = SpriteTool.GetSprite("UI/Canvas Space/Misc/DailyLoginActive");
        dailyItems[6].sprite = SpriteTool.GetSprite("UI/Canvas Space/FellieIcons/Icon_" + weeks);

        // Remove all button listener
        button.onClick.RemoveAllListeners();

        // check the button possibility (due not available internet or not)
        if (!(Application.internetReachability == NetworkReachability.NotReachable))
        {
            // Online the close buttons are hidden, so the window can only be left by collecting.
            // Listeners were cleared just before, so a rebuild after reconnecting does not stack a
            // second set of grants.
            closeButtonDeco.SetActive(false);
            closeButton.SetActive(false);

            buttonImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ButtonParts/btn_blue");
            button.interactable = true;
            Debug.Log("buttonActiv:" + button.interactable);
            buttonText.text = TranslationManager.GetTranslation("collect");
            button.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 270f);

            // Listeners run in the order they are added, so for every other type the close is
            // queued before the reward grant. Fluffy instead closes itself at the end of
            // FluffyReveal.
            if (loginBoni[moduloStreak].TYPE != "fluffy")
            {
                // Default listener
                button.onClick.AddListener(OnClickClose);
            }

            switch (loginBoni[moduloStreak].TYPE)
            {
                case "money":

                    // Add specific money listener
                    button.onClick.AddListener(() => { AddMoney(loginBoni[moduloStreak].VALUE, dailyItems[moduloStreak].transform.position); });

                    break;

                case "premium":

                    // Add specific premium listener
                    button.onClick.AddListener(() => { AddPremium(loginBoni[moduloStreak].VALUE, dailyItems[moduloStreak].transform.position); });

                    break;

                case "products":

                    if (GetItem(dailyRewards[moduloStreak]).MAX_WANTED != -1)
                    {
                        // The amount uses the same formula as the label in the loop, so the
                        // granted count matches the one shown.
                        button.onClick.AddListener(() => { PresentManager.AddPresent(presentType.Resource, dailyRewards[moduloStreak], Mathf.Clamp((loginBoni[moduloStreak].VALUE / GetItem(dailyRewards[moduloStreak]).PRICE_MONEY), 0, GetItem(dailyRewards[moduloStreak]).MAX_WANTED)); });
                    }
                    else
                    {
                        button.onClick.AddListener(() => { PresentManager.AddPresent(presentType.Resource, dailyRewards[moduloStreak], (loginBoni[moduloStreak].VALUE / GetItem(dailyRewards[moduloStreak]).PRICE_MONEY)); });
                    }

                    break;

                // The reveal coroutine runs on this window, and the creature present is added
                // there, not in this listener.
                case "fluffy":

                    // Add specific fluffy listener
                    button.onClick.AddListener(() => { StartCoroutine(FluffyReveal()); });

                    break;

                case "deco":

                    button.onClick.AddListener(() => { PresentManager.AddPresent(presentType.Building, dailyRewards[moduloStreak], 1); });

                    break;

                default:
                    break;
            }

            // Added last for every type, this saves the whole dailyRewards array together with the
            // streak on click.
            button.onClick.AddListener(() => { GameManager.SaveLastLogin(dailyRewards, rewardStreak); });
        }
        else
        {
            // Offline the button is disabled and widened for the offline message, and the close
            // buttons are shown so the player can leave without collecting.
            buttonImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ButtonParts/btn_nonActiv");
            button.interactable = false;
            closeButtonDeco.SetActive(true);
            closeButton.SetActive(true);
            buttonText.text = TranslationManager.GetTranslation("daily_login_offline");
            button.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,600f);
            // The same arguments are passed on, so the window is rebuilt with the same streak and
            // stored rewards once online.
            StartCoroutine(CheckInternetConnection(rewardStreak, dailyRewards));
        }
    }

    /// <summary>
    /// Polls reachability once per frame. It ends only by calling SetWindow, which takes the online
    /// branch because reachability has changed.
    /// </summary>
    IEnumerator CheckInternetConnection(int rewardStreak, int[] dailyRewards)
    {
        while (Application.internetReachability == NetworkReachability.NotReachable)
        {
            yield return new WaitForEndOfFrame();
        }

        SetWindow(rewardStreak, dailyRewards);
    }

    /// <summary>
    /// Credits the money first, then spawns a flying-resource effect from the day's icon to the
    /// money display in the top bar; the amount is cast to short only for the effect.
    /// </summary>
    void AddMoney(int amount, Vector3 startPosition)
    {
        PlayerManager.AddMoney(amount);

        // spawn the flying resource particle effect
        GameObject particleEffect = GameObject.Instantiate(CachedResources.Load("UI/Canvas Space/FlyingResourcePrefab") as GameObject);
        particleEffect.GetComponent<FlyingResources>().SetParticleEffect(
            startPosition,
            UIMainTop.TransformMoney.position,
            (int)Currency.Money,
            (short)amount,
            true
        );
    }

    /// <summary>
    /// Works like AddMoney for premium currency, flying to the premium display with currency index
    /// 1.
    /// </summary>
    void AddPremium(int amount, Vector3 startPosition)
    {
        PlayerManager.AddPremium(amount);

        // spawn the flying resource particle effect
        GameObject particleEffect = GameObject.Instantiate(CachedResources.Load("UI/Canvas Space/FlyingResourcePrefab") as GameObject);
        particleEffect.GetComponent<FlyingResources>().SetParticleEffect(
            startPosition,
            UIMainTop.TransformPremium.position,
            1,
            (short)amount,
            true
        );
    }

    /// <summary>
    /// Clears the button's listeners first, so further presses do nothing during the reveal.
    /// </summary>
    IEnumerator FluffyReveal()
    {
        // remove listener
        button.onClick.RemoveAllListeners();

        // Particle effect
        RectTransform particles = GameObject.Instantiate(CachedResources.Load<RectTransform>("UI/Canvas Space/Misc/DailyParticles"));
        // The particles are parented to today's background, drawn above its other children and
        // reset to its centre at unit scale.
        particles.SetParent(dailyBackgrounds[moduloStreak].transform);
        particles.SetAsLastSibling();
        particles.localPosition = Vector3.zero;
        particles.localScale = Vector3.one;
        particles.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.5f);

        // choose Fellie
        List<ConfigSchemes.DataFellies> felliePool = ConfigManager.GetFellies().FindAll(x => x.MIN_LEVEL <= PlayerManager.Level && ((int)char.GetNumericValue(x.FELLIE_PORTAL_ID[2]) == weeks +1));

        // The pool keeps creatures unlocked at the player's level whose FELLIE_PORTAL_ID has the
        // digit weeks + 1 at character index 2. When none match, GetFellie(1, weeks + 1) supplies
        // the only entry.
        if(felliePool.Count == 0)
        {
            felliePool.Add(ConfigManager.GetFellie(1, weeks + 1));
        }

        string[] fellieIDs = felliePool[UnityEngine.Random.Range(0, felliePool.Count)].FELLIE_PORTAL_ID.Split('.');
        // An ID like "3.2" splits into 3 and 2 and becomes 3 * 10 + 2 = 32, the number used for
        // both the present and the icon.
        int fellieID = ((int)float.Parse(fellieIDs[0]) * 10) + (int)float.Parse(fellieIDs[1]);

        // add to presentManager
        PresentManager.AddPresent(presentType.Fellie, fellieID, 1);

        dailyItems[moduloStreak].sprite = SpriteTool.GetSprite("UI/Canvas Space/FellieIcons/Icon_" + fellieID);

        // Clean up
        dailyItems[moduloStreak].GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 170f);
        // The revealed icon is resized to 170 by 170 and centred, and the day-seven question mark
        // is hidden.
        dailyItems[moduloStreak].GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 170f);
        dailyItems[moduloStreak].transform.localPosition = Vector3.zero;
        daySevenQuestionMark.SetActive(false);

        // Keeps the revealed creature on screen for three seconds before closing the window.
        yield return new WaitForSeconds(3);

        // Button
        OnClickClose();
    }
}
