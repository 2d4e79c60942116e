using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// deco pin class for activatable decorations (e.g. all resource production buildings, Habitat
/// </summary>
public class DecoPin : Pin
{
    #region Private Serialize Fields

    [SerializeField]
    private GameObject cycleInfo;

    [SerializeField]
    private TextMeshProUGUI cycleText;

    public Button mainButton;

    [SerializeField]
    private Image mainPin;

    [SerializeField]
    private GameObject runningPinPart;

    [SerializeField]
    private Image runningPinBar;

    [SerializeField]
    private Image runningPinAlien;

    [SerializeField]
    private TextMeshProUGUI runningPinText;

    // call fast forward context menu
    public Button FastForwardButton;

    // production timer
    [SerializeField]
    private TextMeshProUGUI timerText;

    [SerializeField]
    private GameObject pSystem;

    #endregion
    #region Public Fields

    public bool showProgress = true;

    public bool getable = true;

    public bool isPaused;
    #endregion

    #region Private Fields

    private float countStartAmount;

    /// <summary>
    /// These values lie outside Color's 0 to 1 range; Lerp between them changes alpha by 255 per
    /// unit, so fading looks almost instant until near the end.
    /// </summary>
    private Color opaque = new Color(255f, 255f, 255f, 255f);

    private Color transparent = new Color(255f, 255f, 255f, 0f);

    private SpriteState activatable = new SpriteState();

    private SpriteState getCustomer = new SpriteState();

    private SpriteState dontGetCustomer = new SpriteState();

    private SpriteState broken = new SpriteState();

    #endregion

    #region Unity Methods

    private void Awake()
    {
        PinAnimator = GetComponent<Animator>();

        //needed for the pins to work!!
        PinAnimator.SetBool("isVisible", true);

        //button image for pressed state to provide highlighting

        activatable.pressedSprite = SpriteTool.GetSprite("UI/Canvas Space/Pins/DecoPinParts/pin_activatable_pressed");
        getCustomer.pressedSprite = SpriteTool.GetSprite("UI/Canvas Space/Pins/DecoPinParts/pin_get_customer_pressed");
        dontGetCustomer.pressedSprite = SpriteTool.GetSprite("UI/Canvas Space/Pins/DecoPinParts/pin_not_customer_pressed");
        broken.pressedSprite = SpriteTool.GetSprite("UI/Canvas Space/Pins/DecoPinParts/pin_broken_pressed");
    }
    #endregion
    /// <summary>
    /// set the pin as an activatable deco (only usable pin!!)
    /// </summary>
    public void SetAsActivatable(int cycles)
    {
        mainPin.sprite = SpriteTool.GetSprite("UI/Canvas Space/Pins/DecoPinParts/pin_activatable");
        mainButton.spriteState = activatable;

        pSystem.SetActive(false);

        mainButton.gameObject.SetActive(true);
        runningPinPart.SetActive(false);

        cycleInfo.gameObject.SetActive(true);

        // A negative cycle count hides the number and shows the cycle text's first child instead.
        if (cycles <= -1)
        {
            cycleText.text = string.Empty;
            cycleText.transform.GetChild(0).gameObject.SetActive(true);
        }
        else
        {
            cycleText.text = cycles.ToString();
        }
    }

    /// <summary>
    /// set a text below the resource producing pin
    /// </summary>
    public void SetRunningText(string text)
    {
        runningPinText.text = text;
    }

    /// <summary>
    /// set the pin as not usable because it is already running (all pins expect fading and producing cases)
    /// </summary>
    public void SetAsRunning()
    {
        // Stops any running fade so its ending can't reset showProgress or the button state set
        // here.
        StopAllCoroutines();
        FastForwardButton.enabled = true;

        pSystem.SetActive(false);

        mainButton.gameObject.SetActive(false);
        runningPinPart.SetActive(true);

        cycleInfo.SetActive(false);

        runningPinBar.raycastTarget = true;
        runningPinBar.color = opaque;
        runningPinAlien.color = opaque;
        runningPinText.color = opaque;

        showProgress = true;

        // During the tutorial the progress stays fully visible with no automatic fade.
        if (TutorialManager.tutorialRunning)
            return;

        // hide progress info (since it is unesthetic and unneeded) after 1 second
        Invoke("FadeOut", 1f);
    }

	/// <summary>
    /// set the pin as not usable because it is already running (all pins expect fading and producing cases)
    /// </summary>
    public void SetAsHiddenRunning()
    {
		StopAllCoroutines();

		pSystem.SetActive(false);

        mainButton.gameObject.SetActive(false);
        runningPinPart.SetActive(false);

        cycleInfo.SetActive(false);

        showProgress = false;
    }
	
    /// <summary>
    /// fade out progress text (after a second) to get an unobstructed view on field and pin art
    /// </summary>
    public void FadeOut()
    {
        // Coroutines can't start on an inactive object, so the call is skipped.
        if (!gameObject.activeInHierarchy)
            return;

        StopAllCoroutines();
        StartCoroutine(Fade(opaque, transparent, 2f, true));
    }

    /// <summary>
    /// A bar that is shown but not fully opaque is snapped to hidden; a fully opaque bar is faded
    /// out after 1 second.
    /// </summary>
    public void CheckOpacity()
    {
        if (runningPinBar.isActiveAndEnabled && runningPinBar.color.a < 1f)
        {
            runningPinBar.color = transparent;
            runningPinAlien.color = transparent;
            runningPinText.color = transparent;
            showProgress = false;
            FastForwardButton.enabled = false;
            runningPinBar.raycastTarget = false;
        }
        else if (runningPinBar.isActiveAndEnabled && runningPinBar.color.a >= 1f)
        {
            Invoke("FadeOut", 1f);
        }
    }
    /// <summary>
    /// fade in progress text (e.g. on preselecting the pin) to show progress
    /// </summary>
    public void FadeIn()
    {
        if (!gameObject.activeInHierarchy)
            return;
        StopAllCoroutines();
        StartCoroutine(Fade(transparent, opaque, 0.5f, false));
    }

    /// <summary>
    /// The flag names the final state: true means the pin ends hidden and can't be clicked, false
    /// means visible and clickable.
    /// </summary>
    private IEnumerator Fade(Color32 startColor, Color32 endColor, float duration, bool showProgress)
    {
        float startTime = Time.time;
        float timeElapsed = 0;

        while (timeElapsed < duration)
        {
            timeElapsed = Time.time - startTime;
            // Clamping makes the last frame land exactly on the end color even when the timing
            // overshoots.
            float normalisedTime = Mathf.Clamp(timeElapsed / duration, 0f, 1f);

            if (runningPinBar)
                runningPinBar.color = Color.Lerp(startColor, endColor, normalisedTime);

            if (runningPinAlien)
                runningPinAlien.color = Color.Lerp(startColor, endColor, normalisedTime);

            if (runningPinText)
                runningPinText.color = Color.Lerp(startColor, endColor, normalisedTime);

            yield return new WaitForEndOfFrame();
        }

        // This parameter hides the field, so the field is written through this.
        if (showProgress)
        {
            this.showProgress = false;
            FastForwardButton.enabled = false;
            runningPinBar.raycastTarget = false;
        }
        else
        {
            this.showProgress = true;
            FastForwardButton.enabled = true;
            runningPinBar.raycastTarget = true;
        }
    }

    /// <summary>
    /// decopin is getable (e.g. when resources are done or has to be placed [e.g. storage plant])
    /// </summary>
    public void SetAsGetableFinished()
    {
        StopAllCoroutines();
        mainPin.sprite = SpriteTool.GetSprite("UI/Canvas Space/Pins/DecoPinParts/pin_get_customer");
        mainButton.spriteState = getCustomer;

        pSystem.SetActive(true);

        mainButton.gameObject.SetActive(true);
        runningPinPart.SetActive(false);

        cycleInfo.SetActive(false);

        getable = true;
    }

    /// <summary>
    /// decopin is not getable (e.g. like Habitat)
    /// </summary>
    public void SetAsNotGetableFinished()
    {
        StopAllCoroutines();
        mainPin.sprite = SpriteTool.GetSprite("UI/Canvas Space/Pins/DecoPinParts/pin_not_customer");
        mainButton.spriteState = dontGetCustomer;

        pSystem.SetActive(false);


        mainButton.gameObject.SetActive(true);
        runningPinPart.SetActive(false);

        cycleInfo.SetActive(false);

        getable = false;
    }

    /// <summary>
    /// decopin is broken
    /// </summary>
    public void SetAsBroken()
    {
        mainPin.sprite = SpriteTool.GetSprite("UI/Canvas Space/Pins/DecoPinParts/pin_broken");
        mainButton.spriteState = broken;

        pSystem.SetActive(false);

        mainButton.gameObject.SetActive(true);
        runningPinPart.SetActive(false);

        cycleInfo.SetActive(false);
    }

    /// <summary>
    /// show production time e.g. above resource production pins (converted and processed statics)
    /// </summary>
    public void ShowProgressTimes(TimeSpan time)
    {
        if (runningPinPart != null && runningPinPart.activeInHierarchy)
        {
            // Runs of an hour or more add an hours field; days are not shown, so 25 hours shows as
            // 01.
            if (time.Hours < 1)
                timerText.text = string.Format("{0:D2}:{1:D2}", time.Minutes, time.Seconds);
            else
                timerText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", time.Hours, time.Minutes, time.Seconds);
        }
    }
}
