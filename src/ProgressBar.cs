/*
 * Grows a bar's width from empty to the full sprite width as a countdown runs. StartCountDown
 * records the total time and time remaining and starts a coroutine that, each frame, subtracts the
 * time elapsed since the last frame and resizes the rect from the fraction done. Awake must run
 * first, since it caches the RectTransform, the Image and the sprite's pixel width.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour {

    private float imageSize;
	private float endImageSize;
	private float completionTime;
	private float timeLeft;
	private float counter;
	private float startTime;

    [SerializeField]
    private Sprite toFillImage;

    [SerializeField]
    private Sprite endImage;
    private Vector2 endImagePosition;
	private Vector2 fillCenter;
	private float fillAmount;

    private RectTransform rectT;

    private Image fillImage;
    private RectTransform fillRect;

   
    private float sizeRelation;

    void Awake()
    {
       
        fillRect = this.GetComponent<RectTransform>();
        fillImage = this.GetComponent<Image>();
        // Full bar width in sprite pixels; the bar reaches it when no time remains.
        imageSize = fillImage.sprite.rect.size.x;
        
        fillCenter = fillRect.rect.center;
    }

    public void StartCountDown(float completeTime, float timeLeft)
    {
        startTime = Time.time;
        this.completionTime = completeTime;
        this.timeLeft = timeLeft;
        // Started by name, so it can only be stopped by that same name.
        this.StartCoroutine("CountingDown");
    }

    
    
    public IEnumerator CountingDown () {

        var onePercentTime = completionTime / 100;

		while (timeLeft > 0)
        {
            // Subtracts just the time since the previous frame, because startTime moves forward
            // each pass.
            timeLeft -= (Time.time - startTime);
            startTime = Time.time;

            // Width equals imageSize * (1 - timeLeft / completionTime); with completionTime 60 and
            // timeLeft 15 the bar shows 75% of imageSize.
            fillRect.sizeDelta = new Vector2(imageSize*(1- ((timeLeft / onePercentTime) / 100)),fillRect.rect.height);

            // Sets x to half the current width, so the centre follows the bar as it widens.
            fillRect.anchoredPosition = new Vector2(fillRect.rect.width / 2, fillRect.anchoredPosition.y);
            


            yield return null;
        }
        yield break;
	}


}
