/*
 * Drives the tutorial alien: SetCurrentStep shows a translated line in a speech bubble and sizes
 * it. It also picks the alien for a mood and can fade in a pulsing "tap to continue" hint or fly
 * the alien in. SetTextAndBubbleSize inserts line breaks based on the text's length and word
 * count, then sizes the bubble and indicator from the wrapped text's preferred size. Coroutines
 * handle the fades and moves, and Close triggers the fly-away animation before destroying the
 * object.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUITutorialOverlay : MonoBehaviour
{
    [SerializeField]
    private Sprite[] alienImages;

    [SerializeField]
    private TextMeshProUGUI tutorialText;

    [SerializeField]
    private GameObject alienParent;

    [SerializeField]
    private GameObject[] tutorialAliens;

    [SerializeField]
    private RectTransform speechBubbleRect;

    [SerializeField]
    private Image speechBubbleImage;

    [SerializeField]
    private Image speechIndicator;

    [SerializeField]
    private TextMeshProUGUI tabText;

    [SerializeField]
    private RectTransform alienPositionObject;

    /// <summary>
    /// Handle of the running hint coroutine, kept so the next step can stop it.
    /// </summary>
    private Coroutine tabOnScreenRoutine;
    private Animator animator;

    void Awake()
    {
        // The hint text stays hidden until a step asks for it.
        tabText.text = TranslationManager.GetTranslation("tab_to_continue");
        tabText.gameObject.SetActive(false);

        animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Wraps text at roughly even line lengths, then sizes the bubble. Texts over 100 characters
    /// aim for about 4 lines, over 60 for 3, over 35 for 2, and shorter texts aren't wrapped.
    /// </summary>
    private void SetTextAndBubbleSize(TextMeshProUGUI textObject, string text)
    {
        int maxLenght = 0;
        int textLenght = text.Length;
        bool shortText = false;

        int spaceAmount = 0;

        for (int i = 0; i < textLenght; i++)
        {
            if (char.IsWhiteSpace(text[i]))
            {
                spaceAmount++;
            }
        }
        // About the average word length minus one, clamped to at least 1 so the divisions below
        // never divide by zero. For example, 80 characters with 14 spaces gives 80 / 14 - 1 = 4.
        int tempWrapIndex = Mathf.Max(1, (textLenght / Mathf.Max(1, spaceAmount)) - 1);

        if (textLenght > 100)
        {
            maxLenght = textLenght / 4;
        }
        else if (textLenght > 60)
        {
            maxLenght = textLenght / 3;
        }
        else if (textLenght > 35)
        {
            maxLenght = textLenght / 2;
        }
        else
        {
            maxLenght = textLenght;
            shortText = true;
        }
        #region Wrapping 

        // Wrapping starts counting after the first existing line break, or from the start of the
        // text.
        int firstLineBreakIndex = text.IndexOf("\r\n", 0);
        if (firstLineBreakIndex == -1)
        {
            firstLineBreakIndex = 0;
        }

        int letterCount = 0;
        int safetyBreak = 0;
        // Each pass jumps maxLenght characters ahead and scans forward to the next whitespace.
        // With 80 characters, maxLenght is 26 and the give-up distance is 26 / 4 = 6.
        for (int i = firstLineBreakIndex + maxLenght; i < text.Length; i += maxLenght)
        {
            for (int j = 0; j < text.Length - i; j++)
            {
                letterCount++;
                if (char.IsWhiteSpace(text[i + j]))
                {
                    // The inserted newline pushes the whitespace one place right, and the Remove
                    // deletes it, so the space is replaced by the line break.
                    text = text.Insert(i + j, "\n");

                    if (text.Length > i + j + 1)
                    {
                        text = text.Remove(i + j + 1, 1);
                    }

                    letterCount = 0;
                    break;
                }
                else if (letterCount > (maxLenght / tempWrapIndex))
                {
                    // When no whitespace turns up within the give-up distance, the start point
                    // moves back by that distance and the scan restarts. After more than 5 such
                    // retreats, wrapping stops.
                    if (i - (maxLenght / tempWrapIndex) > 0)
                    {
                        i -= (maxLenght / tempWrapIndex);
                        j = 0;
                    }
                    letterCount = 0;
                    safetyBreak++;
                }
            }
            if (safetyBreak > 5)
            {
                break;
            }
        }
        textObject.text = text;
        #endregion

        #region Adjust Bubble Size
        // The bubble is sized from the wrapped text's preferred size. Text under 150 units wide
        // gets proportionally more horizontal padding.
        Vector2 size = textObject.GetPreferredValues(text);

        textObject.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
        textObject.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);

        textObject.transform.localPosition = new Vector3(0, 5, 0);

        if (size.x < 150)
        {
            speechBubbleRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, -size.x * 0.15f, size.x * 1.35f);
        }
        else
        {
            speechBubbleRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, -size.x * 0.35f, size.x * 1.15f);
        }

        if (!shortText)
        {
            speechBubbleRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, -size.y * 0.65f, size.y * 1.5f);
        }
        else
        {
            // Short texts use a positive top inset, which places the bubble differently than for
            // wrapped texts.
            speechBubbleRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, size.y * 2, size.y * 1.5f);
        }

        // The indicator is placed in the bubble's space, then moved under alienParent while
        // keeping its world position. As first sibling it is drawn before the other children.
        speechIndicator.transform.SetParent(speechBubbleRect);
        speechIndicator.transform.localPosition = new Vector3(size.x * 0.1f, -size.y * 0.85f, 0);
        speechIndicator.transform.SetParent(alienParent.transform, true);  // Sets the Indicator to a new parent setting the indicator under the alien
        speechIndicator.transform.SetAsFirstSibling();
        #endregion

    }

    /// <summary>
    /// Any running hint coroutine is stopped first, so only one pulse runs at a time. An empty tag
    /// hides the bubble and indicator but still sets the mood. SetAsLastSibling draws the overlay
    /// above its siblings.
    /// </summary>
    public void SetCurrentStep(string tag, alienMoods mood, bool newSequence = false, bool tabOnScreen = false)
    {
        if (tabOnScreenRoutine != null)
            StopCoroutine(tabOnScreenRoutine);

        tabText.gameObject.SetActive(false);

        if (!string.IsNullOrEmpty(tag)) // Deactivates the bubble and indicator if no speech is needed
        {
            speechBubbleRect.gameObject.SetActive(true);
            speechIndicator.gameObject.SetActive(true);

            SetTextAndBubbleSize(tutorialText, TranslationManager.GetTranslation(tag));
        }
        else
        {
            speechBubbleRect.gameObject.SetActive(false);
            speechIndicator.gameObject.SetActive(false);
        }

        SetAnimation(mood);

        if (tabOnScreen)
            tabOnScreenRoutine = StartCoroutine(FadeInTabInfo(5, 3));

        if (newSequence)
        {
            // The bubble stays transparent for 1.5 seconds, then fades in over 1 second.
            StartCoroutine(FadeSpeechBubble(1, 1.5f));
            // Any stale trigger is cleared before it is set. The animator picks it up on
            // its next update for the fly-in to play.
            animator.ResetTrigger("FlyIntoView");
            animator.SetTrigger("FlyIntoView");
        }
        transform.SetAsLastSibling();
    }

    /// <summary>
    /// Only the happy mood fires the Happy trigger; normal, irritated and checking all fire Idle.
    /// The alien shown is the array element at the mood's integer value. If that value is outside
    /// the array, all aliens are hidden.
    /// </summary>
    private void SetAnimation(alienMoods moods)
    {
        animator.ResetTrigger("Idle");
        animator.ResetTrigger("Happy");
        switch (moods)
        {
            case alienMoods.normal:
                animator.SetTrigger("Idle");
                break;
            case alienMoods.happy:
                animator.SetTrigger("Happy");
                break;
            case alienMoods.irritated:
                animator.SetTrigger("Idle");
                break;
            case alienMoods.checking:
                animator.SetTrigger("Idle");
                break;
        }

        for (int i = 0; i < tutorialAliens.Length; i++)
        {
            if ((int)moods == i)
            {
                tutorialAliens[i].SetActive(true);
            }
            else
            {
                tutorialAliens[i].SetActive(false);
            }
        }
    }

    IEnumerator FadeSpeechBubble(float duration, float delay)
    {
        speechBubbleImage.enabled = true;
        speechIndicator.enabled = true;
        tutorialText.enabled = true;

        float normalized = 0f;
        float durationControlValue = duration;
        Color32 transparent = new Color32(255, 255, 255, 0);
        Color32 blackTrans = new Color32(0, 0, 0, 0);
        Color32 opaque = new Color32(255, 255, 255, 255);
        // The text's current color is captured as the fade target before it is made transparent.
        Color32 blackOpaque = tutorialText.color;

        speechBubbleImage.color = transparent;
        speechIndicator.color = transparent;
        tutorialText.color = blackTrans;

        while (delay > 0)
        {
            delay -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        while (duration > 0)
        {
            duration -= Time.deltaTime;
            normalized = 1 - (duration / durationControlValue);
            // Color32.Lerp clamps its factor, so overshooting past 1 on the last frame lands
            // exactly on the target colors.
            speechBubbleImage.color = Color32.Lerp(transparent, opaque, normalized);
            speechIndicator.color = speechBubbleImage.color;
            tutorialText.color = Color32.Lerp(blackTrans, blackOpaque, normalized);
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// After the delay, the hint fades in, then pulses without end between about half and full
    /// opacity. It ends only when it is stopped or the object is destroyed.
    /// </summary>
    IEnumerator FadeInTabInfo(float countdown, float duration)
    {
        tabText.gameObject.SetActive(true);
        float normalized = 0f;
        float durationControlValue = duration;
        duration = 0;

        Color32 transparent = new Color32(255, 255, 255, 0);
        Color32 opaque = new Color32(255, 255, 255, 255);

        tabText.color = transparent;

        while (countdown > 0)
        {
            countdown -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        while (duration < durationControlValue)
        {
            duration += Time.deltaTime;
            normalized = duration / durationControlValue;
            tabText.color = Color32.Lerp(transparent, opaque, normalized);
            yield return new WaitForEndOfFrame();
        }

        bool fadeOutIn = true;
        // With a 3-second duration, each half of the pulse takes 1.5 seconds.
        float halfFade = durationControlValue / 2;
        while (true)
        {
            if (fadeOutIn)
            {
                duration -= Time.deltaTime;
                normalized = duration / durationControlValue;
                tabText.color = Color32.Lerp(transparent, opaque, normalized);
                if (duration < halfFade)
                {
                    fadeOutIn = false;
                }
                yield return new WaitForEndOfFrame();
            }
            else
            {
                duration += Time.deltaTime;
                normalized = duration / durationControlValue;
                tabText.color = Color32.Lerp(transparent, opaque, normalized);

                if (duration > durationControlValue)
                {
                    fadeOutIn = true;
                }
                yield return new WaitForEndOfFrame();
            }
        }

    }

    public void StartAlienMoveRoutine(Vector2 newPosition)
    {
        StartCoroutine(AlienMoveRoutine(newPosition));
    }

    IEnumerator AlienMoveRoutine(Vector2 newPosition)
    {
        float duration = 2;
        Vector2 originPosition = alienPositionObject.anchoredPosition;
        // The screen point is converted to local coordinates with no camera, as for a screen-space
        // overlay canvas.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(GetComponent<RectTransform>(), newPosition, null, out newPosition);
        Debug.Log(newPosition);
        while (alienPositionObject.anchoredPosition != newPosition)
        {
            duration -= Time.deltaTime;

            // The factor runs from 1 to 0 over 2 seconds. Vector2.Lerp clamps it, so the position
            // reaches newPosition exactly and the loop ends.
            alienPositionObject.anchoredPosition = Vector2.Lerp(newPosition, originPosition, duration / 2);

            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Hides the bubble at once; destruction follows either after one second, leaving time for the
    /// fly-away animation, or with no delay.
    /// </summary>
    public void Close(bool destroyImmediate = false)
    {
        animator.SetTrigger("FlyAway");
        speechBubbleImage.gameObject.SetActive(false);
        speechIndicator.gameObject.SetActive(false);
        if (!destroyImmediate)
        {
            Invoke("InvokableDestruction", 1f);
        }
        else
        {
            Invoke("InvokableDestruction", 0f);
        }
    }

    private void InvokableDestruction()
    {
        Destroy(gameObject);
    }

}
