/*
 * Drives the top bar. Counters for experience, level, money and premium react to PlayerManager
 * events, and a next-customer label shows either a countdown or a scrolling no-space notice. A
 * single static instance, set in Awake, backs the static API and the Transform getters. On each
 * value change, the running counting coroutine for that value is stopped and a new one counts from
 * the last shown number to the new one; the new number is then stored as the next starting point.
 * Text too long for its slot scrolls as a ticker, using a sibling clone so it wraps around.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Purpose: Manages the top UI
/// </summary>
public class UIMainTop : MonoBehaviour
{
    /// <summary>
    /// These getters read the static instance, so they throw until Awake has run.
    /// </summary>
    public static Transform TransformExperience
    {
        get
        {
            return instance.textExperience.transform;
        }
    }

    public static Transform TransformMoney
    {
        get
        {
            return instance.textMoney.transform;
        }
    }

    public static Transform TransformPremium
    {
        get
        {
            return instance.textPremium.transform;
        }
    }

    public static Transform TransformVisitors
    {
        get
        {
            return instance.nextCustomerText.transform;
        }
    }
    // instance variable
    static UIMainTop instance;

    // fillbar reference
    [SerializeField] Image fillbarExperience;

    // other variables
    int lastExperienceValue;
    int lastLevelValue;
    int lastMoneyValue;
    int lastPremiumValue;

    // text references
    [SerializeField] TextMeshProUGUI nextCustomerText = null;
    [SerializeField] TextMeshProUGUI textExperience = null;
    [SerializeField] TextMeshProUGUI textLevel = null;
    [SerializeField] TextMeshProUGUI textMoney = null;
    [SerializeField] TextMeshProUGUI textPremium = null;

    // animation curve and factor for particle counter animation (variable, because sometimes slower needed, cutting effect depending on time otherwise)
    [SerializeField] AnimationCurve textSlowDownCurve = null;
    /// <summary>
    /// This scales the curve value into the wait between counting steps; with 0, no extra wait is
    /// added.
    /// </summary>
    [SerializeField] float textSlowDownFactor = 0;

    // updating coroutines
    Coroutine updateExperienceCoroutine;
    Coroutine updateMoneyCoroutine;
    Coroutine updatePremiumCoroutine;
    Coroutine updateNextCustomerCoroutine;

    // scrolling infos coroutines
    Coroutine scrollCustomerPointsRoutine;
    Coroutine scrollExpRoutine;
    TextMeshProUGUI textCloneCustomerPoints;

    #region API

    public static void Hide()
    {
        // Resetting the opposite trigger first stops a still-pending Show from firing after Hide,
        // and the same applies the other way round in Show.
        instance.GetComponent<Animator>().ResetTrigger("Show");
        instance.GetComponent<Animator>().SetTrigger("Hide");
    }

    public static void Show()
    {
        instance.GetComponent<Animator>().ResetTrigger("Hide");
        instance.GetComponent<Animator>().SetTrigger("Show");
    }

    /// <summary>
    /// Enables the coroutine that calculates to the next customer. Is called after open parking space has been found
    /// </summary>
    public static void StartCustomerCounterCoroutine()
    {
        // Stopping the previous run keeps a single coroutine writing nextCustomerText. This method
        // is also the handler for CustomerManager.OnFreeingParkingSpace.
        if (instance.updateNextCustomerCoroutine != null)
        {
            instance.StopCoroutine(instance.updateNextCustomerCoroutine);
        }
        instance.updateNextCustomerCoroutine = instance.StartCoroutine(instance.CustomerCounter());
    }

    /// <summary>
    /// Disables the coroutine that calculates the next customer. Is called after no open parking spaces are available
    /// </summary>
    public static void StopCustomerCounterCoroutine()
    {
        if (instance.updateNextCustomerCoroutine != null)
        {
            instance.StopCoroutine(instance.updateNextCustomerCoroutine);
        }
        instance.nextCustomerText.text = TranslationManager.GetTranslation("no_space");
        // The notice reuses the countdown's coroutine slot, so a later start stops the scroll. Any
        // clone left behind is removed at the start of CustomerCounter.
        instance.updateNextCustomerCoroutine = instance.StartCoroutine(instance.ScrollingInfo(instance.nextCustomerText, TranslationManager.GetTranslation("no_space"), 0.2f));
    }

    #endregion

    #region button events (used via animation event)

    public void OnClickMoney()
    {
    }

    public void OnClickPremium()
    {       

        // The premium shop opens only when a payment module exists and reports its products ready;
        // otherwise the no-internet window opens.
        if(Alvario.Modules.Core.ModuleManager.GetModule<Alvario.Modules.Payment.IPaymentModule>() != null && Alvario.Modules.Core.ModuleManager.GetModule<Alvario.Modules.Payment.IPaymentModule>().AreProductsReady())
        {
            WindowManager.OpenWindow<GUIPremiumShop>(true, false, true, false, false, true).SetPremiumShopWindow();
        }
        else
        {
            WindowManager.OpenWindow<GUINoInternetWindow>(true, false, true, false, false, true);
        }
    }

    public void OnClickExperience()
    {
    }

    public void OnClickVisitors()
    {

        if (CustomerManager.ParkingSpaceAvailable)
        {
            string str = TranslationManager.GetTranslation("advice_time_until_customer");
            // The countdown currently shown on the label is placed into %%time%%, so the advice
            // matches what the player sees.
            str = str.Replace("%%time%%", nextCustomerText.text);
            AdviceManager.GiveAnotherAdvice(str, 7);
        }
        else
        {
            string str = TranslationManager.GetTranslation("advice_no_parking_space");
            AdviceManager.GiveAnotherAdvice(str, 7);
        }
    }
    #endregion

    #region unity builtins

    // link instance
    void Awake()
    {
        instance = this;

        // Removing before adding ensures the handler is subscribed once, even if it was already
        // registered.
        PlayerManager.OnPlayerExperienceChanged -= OnPlayerExperienceChanged;
        PlayerManager.OnPlayerExperienceChanged += OnPlayerExperienceChanged;

        PlayerManager.OnPlayerPremiumChanged -= OnPlayerPremiumChanged;
        PlayerManager.OnPlayerPremiumChanged += OnPlayerPremiumChanged;

        PlayerManager.OnPlayerMoneyChanged -= OnPlayerMoneyChanged;
        PlayerManager.OnPlayerMoneyChanged += OnPlayerMoneyChanged;

        PlayerManager.OnPlayerLevelChanged -= OnPlayerLevelChanged;
        PlayerManager.OnPlayerLevelChanged += OnPlayerLevelChanged;

        CustomerManager.OnFreeingParkingSpace -= StartCustomerCounterCoroutine;
        CustomerManager.OnFreeingParkingSpace += StartCustomerCounterCoroutine;
    }

    IEnumerator ScrollingInfo(TextMeshProUGUI textObject, string text, float scrollSpeed = 0.2f)
    {
        textObject.text = text;
        textObject.ForceMeshUpdate();

        Vector2 size = textObject.GetPreferredValues(text);

        // The rect is made 1.3 times as wide as the text's preferred width and as tall as its
        // preferred height.
        textObject.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x * 1.3f);
        textObject.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);

        // Speed falls in proportion to length in units of 12 characters. With 24 characters and a
        // speed of 0.2, speed becomes 0.1, so counter takes 10 s to cross from 0 to 1.
        scrollSpeed = scrollSpeed / (textObject.textInfo.characterCount / 12f);
        // Start and end lie 1.2 text widths to the right and left of the origin, so the text fully
        // enters and leaves.
        Vector2 startPosition = new Vector2(size.x * 1.2f, 0);
        Vector2 endPosition = new Vector2(-size.x * 1.2f, 0);

        float counter = 0;

        Transform clone;
        //Clears the textClone when its started again while already running.
        while ((clone = textObject.transform.parent.Find("textClone")) != null)
        {
            Destroy(clone.gameObject);
            yield return new WaitForEndOfFrame();
        }

        // The clone is a sibling named textClone, which is the name both clean-up loops search
        // for.
        TextMeshProUGUI textClone = Instantiate(textObject, textObject.transform.parent);
        textClone.name = "textClone";
        
        // This loop changes neither text, so it runs until the coroutine is stopped or something
        // else shortens the label to six characters or fewer.
        while (textObject.text.Length > 6)
        {
            counter += Time.deltaTime * scrollSpeed;

            textObject.transform.localPosition = Vector2.Lerp(startPosition, endPosition, counter);
            // The clone runs half a cycle offset: at counter 0.7, the original is 70% along and
            // the clone is at 20%, which gives a seamless ticker.
            textClone.transform.localPosition = Vector2.Lerp(startPosition, endPosition, (counter + 0.5f) % 1);

            textClone.text = textObject.text;

            // After passing 1, the counter restarts at 0. Lerp clamps, so the original rests at
            // the end position on that frame.
            if (counter > 1)
            {
                counter = 0;
            }

            yield return new WaitForEndOfFrame();
        }


        // When the text is short enough, the original is moved back to the origin and the clone is
        // removed.
        textObject.transform.localPosition = Vector2.zero;
        Destroy(textClone.gameObject);
    }

    IEnumerator refreshCustomerText()
    {
        while (instance.nextCustomerText.text.Contains("translation"))
        {
            instance.nextCustomerText.text = TranslationManager.GetTranslation("no_space");
            yield return new WaitForEndOfFrame();
        }
    }

    IEnumerator CustomerCounter()
    {
        // The position ScrollingInfo moved is reset, and leftover clones are removed, before
        // counting begins.
        instance.nextCustomerText.transform.localPosition = new Vector3(45f, 0.5f, 0f);
        Transform textClone;
        //Clears the textClone when its started again while already running.
        while ((textClone = nextCustomerText.transform.parent.Find("textClone")) != null)
        {
            Destroy(textClone.gameObject);
            yield return new WaitForEndOfFrame();
        }
        

        // The label is rewritten every frame while a space is free, and the loop ends on its own
        // once none is free.
        while (CustomerManager.ParkingSpaceAvailable)
        {
            TimeSpan time = TimeSpan.FromSeconds(CustomerManager.NextCustomerTimer);
            // Under an hour, time shows as mm:ss, so 125 s shows 02:05; otherwise it shows
            // hh:mm:ss, so 3725 s shows 01:02:05. Only the Hours part is used, so 90000 s shows
            // 01:00:00.
            if(time.Hours < 1)
            {
                instance.nextCustomerText.text = string.Format("{0:D2}:{1:D2}", time.Minutes, time.Seconds);
            }
            else
            {
                instance.nextCustomerText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", time.Hours, time.Minutes, time.Seconds);
            }
            yield return null;
        }
    }

    void OnDisable()
    {
        PlayerManager.OnPlayerExperienceChanged -= OnPlayerExperienceChanged;
        PlayerManager.OnPlayerPremiumChanged -= OnPlayerPremiumChanged;
        PlayerManager.OnPlayerMoneyChanged -= OnPlayerMoneyChanged;
        PlayerManager.OnPlayerLevelChanged -= OnPlayerLevelChanged;
    }

    // Refresh experience texts and fillbar
    void OnPlayerExperienceChanged()
    {
        if (updateExperienceCoroutine != null)
            StopCoroutine(updateExperienceCoroutine);

        // totalProgress is the experience span of the current level and levelProgress the part
        // already earned. With a level start of 100, a next threshold of 300 and experience of
        // 250, this gives 200, 150 and a fill of 75. When both thresholds are equal, the fill is
        // 100.
        int totalProgress = PlayerManager.GetExperienceForNextLevel() - PlayerManager.GetExperienceForLevel(PlayerManager.Level);
        int levelProgress = totalProgress - (PlayerManager.GetExperienceForNextLevel() - PlayerManager.Experience);
        float fillbarModificator = (PlayerManager.GetExperienceForLevel(PlayerManager.Level) == PlayerManager.GetExperienceForNextLevel()) ? 100f : levelProgress * 100f / totalProgress;


        // Counting starts from the last shown value, which is 0 before the first change.
        updateExperienceCoroutine = StartCoroutine(TextChangeCoroutine(lastExperienceValue, PlayerManager.Experience, textExperience, true, false, fillbarExperience, fillbarModificator / 100));

        lastExperienceValue = PlayerManager.Experience;

        // Text longer than 12 characters starts a scroll, and TextChangeCoroutine repeats this
        // check once it finishes.
        if (textExperience.text.Length > 12)
        {
            if (scrollExpRoutine != null)
            {
                StopCoroutine(scrollExpRoutine);
            }
            scrollExpRoutine = StartCoroutine(ScrollingInfo(textExperience, textExperience.text, 0.2f));
        }
    }

    // Refresh level texts
    void OnPlayerLevelChanged()
    {
        textLevel.text = PlayerManager.Level.ToString();
        lastLevelValue = PlayerManager.Level;
    }

    // Refresh money texts
    void OnPlayerMoneyChanged()
    {
        if (updateMoneyCoroutine != null)
            StopCoroutine(updateMoneyCoroutine);

        updateMoneyCoroutine = StartCoroutine(TextChangeCoroutine(lastMoneyValue, PlayerManager.Money, textMoney));

        lastMoneyValue = PlayerManager.Money;
    }

    // Refrwh premium texts
    void OnPlayerPremiumChanged()
    {
        if (updatePremiumCoroutine != null)
            StopCoroutine(updatePremiumCoroutine);

        updatePremiumCoroutine = StartCoroutine(TextChangeCoroutine(lastPremiumValue, PlayerManager.Premium, textPremium));

        lastPremiumValue = PlayerManager.Premium;
    }

    /// <summary>
    /// Coroutine which increment or decrements a texts number value
    /// </summary>
    /// <param name="fromValue">Initial number value</param>
    /// <param name="toValue">Value that increments or decrements the number</param>
    /// <param name="textUIElement">UI Element where the value is displayed</param>
    /// <param name="isExperience">Boolean value that check whether the element belongs to the experience system or not</param>
    /// <param name="isVisitor">Boolean value that check whether the element belongs to the visitor information or not</param>
    /// <param name="fillbar">Fillbar UI Element that indicates the progress of the experience point system</param>
    /// <param name="fillbarValueModificator">The fillbar progress value modificator</param>
    IEnumerator TextChangeCoroutine(int fromValue, int toValue, TextMeshProUGUI textUIElement, bool isExperience = false, bool isVisitor = false, Image fillbar = null, float fillbarValueModificator = 0)
    {
        float from = fromValue;
        float to = toValue;

        // The distance is split into 50 steps. Because each frame adds step*deltaTime*50, the
        // count crosses the whole distance in about one second of frame time, plus the waits.
        // Going from 100 to 350, step is 5.
        float step = (to - from) / 50;

        bool finished = false;

        float slowDownValue = 0;
        float curveTimeIndex = 0;

        // A bar already past its target, as happens after a level rise, first fills to 1 at one
        // unit per second, resets to 0 and fills to the target. fillAmount is clamped to 0..1, so
        // both loops end. The bar is then set to null so that the steps below leave it alone.
        if (fillbar != null && fillbar.fillAmount > fillbarValueModificator)
        {
            float initialAmount = fillbar.fillAmount;

            while (fillbar.fillAmount < 1)
            {
                fillbar.fillAmount += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            fillbar.fillAmount = 0;

            while (fillbar.fillAmount < fillbarValueModificator)
            {
                fillbar.fillAmount += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            fillbar = null;
        }

        while (!finished)
        {
            from += step * Time.deltaTime * 50;

            // The value snaps to the target once it passes it in the direction of travel.
            if ((step < 0 && from <= to) || (step > 0 && from >= to))
            {
                from = to;
                finished = true;
            }
 
            if (isExperience)
            {
                // Experience is shown as the current value over the next level's threshold.
                textUIElement.text = ((int)from).ToString() + " / " + PlayerManager.GetExperienceForNextLevel().ToString();
            }
            else
            {
                textUIElement.text = ((int)from).ToString();
            }

            if (fillbar != null)
            {
                // The fill grows in step with the counted value: at 100 of 200 with a target of
                // 0.75, it is 0.375.
                fillbar.fillAmount = from / to * fillbarValueModificator;
            }

            slowDownValue = textSlowDownCurve.Evaluate(curveTimeIndex) * textSlowDownFactor;
            curveTimeIndex += 0.02f * Time.deltaTime * 50;

            // The wait is curve(t)*factor*deltaTime*100, and t grows by 0.02*deltaTime*50, which
            // is deltaTime per frame.
            yield return new WaitForSeconds(slowDownValue * Time.deltaTime * 100);
        }

        // Experience keeps the last text written by the loop, while the other counters are set to
        // the exact integer target.
        if (isExperience)
        {
            if (textExperience.textInfo.characterCount > 12 || textExperience.textInfo.lineCount > 1)
            {
                if (scrollExpRoutine != null)
                {
                    StopCoroutine(scrollExpRoutine);
                }
                scrollExpRoutine = StartCoroutine(ScrollingInfo(textExperience, textExperience.text, 0.2f));
            }          
        }
        else
        {
            textUIElement.text = toValue.ToString();
        }

        if (fillbar != null)
        {
            fillbar.fillAmount = (from / toValue * fillbarValueModificator);
        }
    }
    #endregion
}
