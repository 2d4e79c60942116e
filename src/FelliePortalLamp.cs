/*
 * Controls a portal lamp made of a lamp Image and a glow Image. UpdateLamp sets both colors, shows
 * or hides the glow and picks the on or off sprite. LightUp blinks the glow four times per repeat,
 * a quarter second per blink, and then switches the lamp off with its current color.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The lamp above the fellie portal
/// </summary>
public class FelliePortalLamp : MonoBehaviour
{
    public Color ColorLamp { get { return color; } }
    [SerializeField] private Color color;
    [SerializeField] private Image glow;
    [SerializeField] private Image lamp;
    public void LightUp(int repeat = 1, float delay = 0, float duration = 0.2f)
    {
        StartCoroutine(LightUpCoroutine(repeat, delay, duration));
    }

    public void UpdateLamp(Color color, bool glow)
    {
        this.color = color;
        // Lamp and glow always share one color. The glow flag also selects the sprite.
        this.lamp.color = this.glow.color = color;
        this.glow.gameObject.SetActive(glow);
        lamp.sprite = glow ? SpriteTool.GetSprite("UI/Canvas Space/Misc/PortalLampOn") : SpriteTool.GetSprite("UI/Canvas Space/Misc/PortalLampOff");
    }

    IEnumerator LightUpCoroutine(int repeat, float delay, float duration)
    {
        yield return new WaitForSeconds(delay);
        for (int i = 0; i < repeat; i++)
        {
            for (int ii = 0; ii < 4; ii++)
            {
                glow.gameObject.SetActive(false);
                yield return new WaitForSeconds(0.125f);
                glow.gameObject.SetActive(true);
                yield return new WaitForSeconds(0.125f);
            }
            glow.gameObject.SetActive(false);
        }
        // After blinking, the lamp always ends in the off state, whatever it was before.
        UpdateLamp(color, false);
    }
}
