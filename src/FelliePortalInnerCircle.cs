/*
 * Animates a circular Image fill and its rotation toward new values, and can briefly brighten its
 * color. UpdateValue stores the base color and replaces any running value animation with a
 * one-second ease-in-out from the current fill and rotation to the targets. LightUp brightens each
 * color channel by half and then returns it to the stored color, as many times as asked. Value and
 * ColorCircle expose the current fill and base color to other code.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The little bar wherever fellies are gonna appear in their portals
/// </summary>
public class FelliePortalInnerCircle : MonoBehaviour
{
    public Color ColorCircle { get { return originalColor; } }
    public float Value { get { return currentValue; } }
    private float currentRotation = 0;
    /// <summary>
    /// Updated every frame of the value animation, so Value reports the in-between fill.
    /// </summary>
    private float currentValue = 0;
    private Color originalColor;
    private Coroutine updateValueCoroutine;

    public void LightUp(int repeat = 1, float delay = 0, float duration = 0.2f)
    {
        StartCoroutine(LightUpCoroutine(repeat, delay, duration));
    }

    public void UpdateValue(float newValue, float newRotation, Color originalColor)
    {
        this.originalColor = originalColor;
        GetComponent<Image>().color = originalColor;
        // Stopping the previous coroutine keeps two animations from writing fill and rotation at
        // once. The new one starts from wherever the old one stopped.
        if (updateValueCoroutine != null)
            StopCoroutine(updateValueCoroutine);
        updateValueCoroutine = StartCoroutine(UpdateValueCoroutine(GetComponent<Image>().fillAmount, newValue, currentRotation, newRotation, originalColor));
    }

    IEnumerator LightUpCoroutine(int repeat, float delay, float duration)
    {
        yield return new WaitForSeconds(delay);
        float colorAnimDuration = duration * 0.5f;
        // Curves are built once from the color at start, rising to 1.5 times each channel. For
        // example, red 0.4 peaks at 0.6.
        AnimationCurve colorCurveR = AnimationCurve.EaseInOut(
           0, originalColor.r, colorAnimDuration, originalColor.r + originalColor.r * 0.5f);
        AnimationCurve colorCurveG = AnimationCurve.EaseInOut(
          0, originalColor.g, colorAnimDuration, originalColor.g + originalColor.g * 0.5f);
        AnimationCurve colorCurveB = AnimationCurve.EaseInOut(
          0, originalColor.b, colorAnimDuration, originalColor.b + originalColor.b * 0.5f);
        for (int i = 0; i < repeat; i++)
        {
            float currentTime = 0;
            while (currentTime < colorAnimDuration)
            {
                GetComponent<Image>().color = new Color(colorCurveR.Evaluate(currentTime), colorCurveG.Evaluate(currentTime), colorCurveB.Evaluate(currentTime));
                currentTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            currentTime = 0;
            while (currentTime < colorAnimDuration)
            {
                GetComponent<Image>().color = new Color(colorCurveR.Evaluate(colorAnimDuration - currentTime), colorCurveG.Evaluate(colorAnimDuration - currentTime), colorCurveB.Evaluate(colorAnimDuration - currentTime));
                // The fade back advances at half speed. With duration 0.2, brightening takes 0.1 s
                // and dimming takes about 0.2 s.
                currentTime += Time.deltaTime * 0.5f;
                yield return new WaitForEndOfFrame();
            }
            // Snaps to the exact base color, since the last curve sample stops short of the end.
            GetComponent<Image>().color = originalColor;
        }
    }

    IEnumerator UpdateValueCoroutine(float fromValue, float toValue, float fromRotation, float toRotation, Color originalColor)
    {
        float colorAnimDuration = 0.25f;
        float circleAnimDuration = 1;
        AnimationCurve valueCurve = AnimationCurve.EaseInOut(
           0, fromValue, circleAnimDuration, toValue);
        AnimationCurve rotationCurve = AnimationCurve.EaseInOut(
           0, fromRotation, circleAnimDuration, toRotation);
        AnimationCurve colorCurveR = AnimationCurve.EaseInOut(
           0, originalColor.r, colorAnimDuration, Color.white.r);
        AnimationCurve colorCurveG = AnimationCurve.EaseInOut(
          0, originalColor.g, colorAnimDuration, Color.white.g);
        AnimationCurve colorCurveB = AnimationCurve.EaseInOut(
          0, originalColor.b, colorAnimDuration, Color.white.b);
        float currentTime = 0;
        while (currentTime < circleAnimDuration)
        {
            currentValue = valueCurve.Evaluate(currentTime);
            GetComponent<Image>().fillAmount = currentValue;
            currentRotation = rotationCurve.Evaluate(currentTime);
            // Negated so that a growing rotation turns the circle clockwise, since positive Z in
            // Unity is counterclockwise.
            GetComponent<Image>().rectTransform.localRotation = Quaternion.Euler(0, 0, -currentRotation);
            currentTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        // Final values are set outright, because the loop ends before sampling the curve's end
        // point.
        currentValue = toValue;
        GetComponent<Image>().fillAmount = toValue;
        currentRotation = toRotation;
        GetComponent<Image>().rectTransform.localRotation = Quaternion.Euler(0, 0, -toRotation);
    }
}
