/*
 * Shows one fellie slot inside a portal: its icon, produced item, color and premium price, all
 * looked up from the portal and slot IDs given to Initialize. LightUp runs the same
 * brighten-then-dim animation on the button and slot circles, using the fellie color. Clicking
 * opens the premium popup for raising that slot's chance, unless summoning is active.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The slot where the fellies are gonna appear in their portals
/// </summary>
public class FelliePortalSlot : MonoBehaviour
{
    public Button theButton;
    public GameObject BlockImage;
    public TextMeshProUGUI BlockText;

    private Color fellieColor; //Not the same as the slot color, but the fellie color
    [SerializeField] private Image imageButtonCircle;
    [SerializeField] private Image imageFellie;
    [SerializeField] private Image imageItem;
    [SerializeField] private Image imageSlotCircle;
    private int portalID;
    private int slotID;
    [SerializeField] private TextMeshProUGUI textCost;

    /// <summary>
    /// Must run before LightUp or a click, which use the stored IDs and color.
    /// </summary>
    public void Initialize(int portalID, int slotID)
    {
        this.portalID = portalID;
        this.slotID = slotID;
        fellieColor = FellieManager.GetFellieColor(portalID, slotID, 4);
        // Joins the two IDs without a separator. Portal 2, slot 3 loads "Icon_23".
        imageFellie.sprite = SpriteTool.GetSprite("UI/Canvas Space/FellieIcons/Icon_" + portalID.ToString() + slotID.ToString());
        imageButtonCircle.color = fellieColor;
        imageSlotCircle.color = fellieColor;
        imageItem.sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_" + ConfigManager.GetFellie(portalID, slotID).PRODUCED_ITEM);
        textCost.text = ConfigManager.GetFelliePortal(portalID, slotID).RAISE_CHANCE_PREMIUM_PRICE.ToString();
    }

    public void LightUp(int repeat = 1, float delay = 0, float duration = 0.2f)
    {
        StartCoroutine(LightUpCoroutine(repeat, delay, duration));
    }

    IEnumerator LightUpCoroutine(int repeat, float delay, float duration)
    {
        yield return new WaitForSeconds(delay);
        float colorAnimDuration = duration * 0.5f;
        // Each channel rises to 1.5 times the fellie color. The fade back runs at half speed, so
        // it takes twice as long as the brightening.
        AnimationCurve colorCurveR = AnimationCurve.EaseInOut(
           0, fellieColor.r, colorAnimDuration, fellieColor.r + fellieColor.r * 0.5f);
        AnimationCurve colorCurveG = AnimationCurve.EaseInOut(
            0, fellieColor.g, colorAnimDuration, fellieColor.g + fellieColor.g * 0.5f);
        AnimationCurve colorCurveB = AnimationCurve.EaseInOut(
            0, fellieColor.b, colorAnimDuration, fellieColor.b + fellieColor.b * 0.5f);
        for (int i = 0; i < repeat; i++)
        {
            float currentTime = 0;
            while (currentTime < colorAnimDuration)
            {
                Color c = new Color(colorCurveR.Evaluate(currentTime), colorCurveG.Evaluate(currentTime), colorCurveB.Evaluate(currentTime));
                imageSlotCircle.color = imageButtonCircle.color = c;
                currentTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            currentTime = 0;
            while (currentTime < colorAnimDuration)
            {
                Color c = new Color(colorCurveR.Evaluate(colorAnimDuration - currentTime), colorCurveG.Evaluate(colorAnimDuration - currentTime), colorCurveB.Evaluate(colorAnimDuration - currentTime));
                imageSlotCircle.color = imageButtonCircle.color = c;
                currentTime += Time.deltaTime * 0.5f;
                yield return new WaitForEndOfFrame();
            }
            // Snaps both circles back to the exact fellie color at the end of each repeat.
            imageSlotCircle.color = imageButtonCircle.color = fellieColor;
        }
    }

    public void OnClickButton()
    {
        //Prohibit popup during summoning mode
        if (FellieManager.Summoning)
            return;

        // The popup gets this slot's IDs and the RaiseChance action. The sound plays only when the
        // popup opens.
        WindowManager.OpenWindow<GUIPortalPremiumPopup>(true, false, true, false, false, true).Initialize(portalID, slotID, GUIPortalPremiumPopup.PortalPremiumPopupAction.RaiseChance);
        SoundManager.PlayUISound("button_diamond", 1f);
    }

    public void SetButtonState(bool enabled)
    {
        theButton.interactable = enabled;
    }
}
