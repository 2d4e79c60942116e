using System.Collections;
using UnityEngine;

/// <summary>
/// base class for window UI elements. contains window open and close logic.
/// </summary>
public class GUIBaseWindow : MonoBehaviour {

    // set to true to highlight this window as the menu that's currently open
	public bool isMenu;
    private bool isOpen;
    private Animator windowAnimator;
    private CanvasGroup canvasGroup;
    [SerializeField] private AnimationCurve sizeCurve;

    /// <summary>
    /// Is this window currently open?
    /// </summary>
    public bool IsOpen
    {
        get { return isOpen; }
    }

    /// <summary>
    /// close window and destroy UI element (with fadeout)
    /// </summary>
    public virtual void Close()
    {
        isOpen = false;

        // The blocker is turned off at once so input is free again during the fade-out.
        if(GetComponentInChildren<GUIBlocker>() != null)
        {
            GetComponentInChildren<GUIBlocker>().gameObject.SetActive(false);
        }
        // With multiTouch on there is no fade, and the window is destroyed after the 0.5 s delay
        // anyway.
        if (!WindowManager.multiTouch)
            StartCoroutine(FadeOut());

        // 0.5 s is longer than the 0.09 s base fade-out, but the building overlay's 0.5 s slide
        // may be cut short.
        Destroy(gameObject, 0.5f);
    }

    /// <summary>
    /// called when the close button is clicked. Overwrite to modify behaviour.
    /// </summary>
    public virtual void OnClickClose()
    {
        if(isMenu)
        {
            WindowManager.openMenu = null;
        }

        WindowManager.CloseWindow(this);
    }

    /// <summary>
    /// open this window (with fade animation)
    /// </summary>
    public virtual void Open()
    {
        isOpen = true;

        if(!WindowManager.multiTouch)
        {
            gameObject.SetActive(true);
            StartCoroutine(FadeIn());
        }
        else
        {
            // With multiTouch on, the window is set transparent and is not activated here.
            GetComponent<CanvasGroup>().alpha = 0f;
        }

        if(isMenu)
        {
            WindowManager.openMenu = this;
        }
    }


    public virtual void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        // Windows start inactive; Open activates them, except when multiTouch is on.
        gameObject.SetActive(false);
    }

    public virtual IEnumerator FadeIn()
    {
        float duration = 0;
        float maxDuration = 0.15f;
        Vector3 currentScale = Vector3.zero;
        float scaleValue = 0;

        if (canvasGroup == null)
        {
            // The canvas group is fetched again in case FadeIn runs before Awake has stored it.
            canvasGroup = GetComponent<CanvasGroup>();
        }

        while (duration < maxDuration)
        {
            duration += Time.deltaTime;
            canvasGroup.alpha = Mathf.Lerp(0, 1f, duration / maxDuration);

            // The scale follows the curve by alpha, so the curve's values from 0 to 1 set the
            // pop-in size.
            scaleValue = sizeCurve.Evaluate(canvasGroup.alpha);
            currentScale.Set(scaleValue, scaleValue, scaleValue);
            transform.localScale = currentScale;
            yield return new WaitForEndOfFrame();

        }
    }

    public virtual IEnumerator FadeOut()
    {
        float duration = 0;
        float maxDuration = 0.09f;
        Vector3 currentScale = Vector3.one;
        float scaleValue = 0;
        while (duration < maxDuration)
        {
            duration += Time.deltaTime;
            canvasGroup.alpha = Mathf.Lerp(1f, 0, duration / maxDuration);

            scaleValue = sizeCurve.Evaluate(canvasGroup.alpha);
            currentScale.Set(scaleValue, scaleValue, scaleValue);
            transform.localScale = currentScale;
            yield return new WaitForEndOfFrame();

        }
    }
}
