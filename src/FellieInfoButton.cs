/*
 * Shows an info panel for each active fellie in the selected enclosure, with its level, experience
 * bar and level-up button, and keeps each panel over its fellie's pin on screen. Panels and their
 * RectTransforms sit in six-slot arrays indexed by fellie ID minus one, so IDs are expected to be
 * 1 to 6. OnButtonClick opens or closes all panels and swaps them with the fellie pins. While the
 * panels are open, FollowingInfo moves them every frame until infosShown turns false.
 * ShowFellieProgress shows a single panel and fades it out over two seconds, and the sparkle
 * effect mirrors whether the enclosure reports a fellie ready to level.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FellieInfoButton : MonoBehaviour
{
    [SerializeField] private GameObject sparklingParticles;
    [SerializeField] private RectTransform parentRect;
    /// <summary>
    /// Set only by SetSparklingParticles. OnButtonClick reads it to decide whether to rebuild the
    /// level buttons when opening.
    /// </summary>
    private bool anyFellieReadyToLevel = false;
    /// <summary>
    /// Open/closed state of all panels. FollowingInfo keeps running only while this is true.
    /// </summary>
    private bool infosShown = false;
    [SerializeField] private FellieInfoParts[] infos = new FellieInfoParts[6];
    /// <summary>
    /// Filled only for fellies that were active when AssignInfoRects last ran. ShowFellieProgress
    /// and FollowingInfo read it by the same ID-1 index.
    /// </summary>
    private RectTransform[] infoRects = new RectTransform[6];

    private Vector2 pinPosition = new Vector2();

    void Awake()
    {
        SetSparklingParticles();
        // Makes the panel container cover the whole screen, so a pin's screen point converts to a
        // local point inside it.
        parentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Screen.width);
        parentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Screen.height);
        Vector2 centerPosition;
        // A null camera suits a Screen Space Overlay canvas. Screen.width / 2 is integer division,
        // so an odd width rounds down.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(GetComponent<RectTransform>(), new Vector2(Screen.width / 2, Screen.height / 2), null, out centerPosition);
        // Puts the container's center on the screen center as seen in this object's local space.
        parentRect.anchoredPosition = centerPosition;
        AssignInfoRects();
    }

    public void AssignInfoRects()
    {
        foreach (Fellie f in FellieManager.Instance.SelectedEnclosure.ActiveFellies)
        {
            infoRects[f.Data.ID - 1] = infos[f.Data.ID - 1].GetComponent<RectTransform>();
        }
    }

    public void ShowFellieProgress(int fellieID)
    {
        // Stays -1 when no active fellie has the given ID, and then nothing is shown or faded.
        int foundIndex = -1;
        foreach (Fellie f in FellieManager.Instance.SelectedEnclosure.ActiveFellies)
        {
            if (f.Data.ID == fellieID)
            {
                foundIndex = (f.Data.ID - 1);
                infos[foundIndex].gameObject.SetActive(true);
                infos[foundIndex].CanvasGroup.alpha = 1;
                infos[foundIndex].LevelText.text = f.Data.Level.ToString();
                // Example: 30 experience toward a level needing 120 gives a fill of 0.25. The cast
                // to float avoids integer division, which would give 0. The highest level has no
                // next level, and its bar is full.
                infos[foundIndex].Progressbar.fillAmount = (float)f.Data.Experience / ConfigManager.GetFellieLevelUpgrade(f.Data.Level + 1)?.TOTAL_EXPERIENCE_FOR_LEVEL_UP ?? 1;
                // With 30 of 120 experience this gives "30/120". With no next level the lookup is
                // null and the text ends at "/".
                infos[foundIndex].ProgressText.text = f.Data.Experience.ToString() + "/" + ConfigManager.GetFellieLevelUpgrade(f.Data.Level + 1)?.TOTAL_EXPERIENCE_FOR_LEVEL_UP.ToString();
                // Converts the pin's world position to screen space with the main camera, then
                // into the container's local space, so the panel appears at the pin.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, RectTransformUtility.WorldToScreenPoint(Camera.main, f.PinTransform.position), null, out pinPosition);
                infoRects[foundIndex].anchoredPosition = pinPosition;
                break;
            }
        }
        if (foundIndex != -1)
        {
            // Starts the fade right away, so the panel goes from fully visible to invisible over
            // two seconds.
            StartCoroutine(FadeOutInfo(infos[foundIndex].GetComponent<CanvasGroup>()));
        }
    }

    IEnumerator FadeOutInfo(CanvasGroup toFade)
    {
        // Alpha follows the time left over two seconds. With 0.5 s left, normalizedTime is 0.25
        // and alpha is 0.25. Lerp clamps, so overshooting past zero gives 0.
        float duration = 2;
        while (duration > 0)
        {
            duration -= Time.deltaTime;
            float normalizedTime = duration / 2;
            toFade.alpha = Mathf.Lerp(0, 1, normalizedTime);
            yield return new WaitForEndOfFrame();
        }
    }

    void SetLevelButtons()
    {
        foreach (Fellie f in FellieManager.Instance.SelectedEnclosure.ActiveFellies)
        {
            // When the next level's config is null, the nullable comparison is false and the
            // upgrade image is hidden.
            if (f.Data.Experience >= ConfigManager.GetFellieLevelUpgrade(f.Data.Level + 1)?.TOTAL_EXPERIENCE_FOR_LEVEL_UP)
            {
                infos[f.Data.ID - 1].UpgradeImage.SetActive(true);
                infos[f.Data.ID - 1].CanvasGroup.alpha = 1;
                int levelAmount;
                // Both prices and the level count are computed now and captured by the click
                // handler below. They stay fixed until this method or RefreshInfos runs again.
                int nextLevelPrice = FellieManager.GetNextLevelPrice(f);
                int allLevelPrice = FellieManager.CalculateMaxFellieLevelPrice(f, out levelAmount);

                // Clears the previous handler so repeated calls leave only one popup per click.
                infos[f.Data.ID - 1].LevelButton.onClick.RemoveAllListeners();
                infos[f.Data.ID - 1].LevelButton.onClick.AddListener(() =>
                {
                    WindowManager.OpenWindow<PremiumPayPopUp>(true, false, true, false, false, true).SetAsLevelFelliePopUp(f, nextLevelPrice, levelAmount, allLevelPrice, this);
                });
            }
            //If the fellie is not ready for level up, then close the image off
            else
            {
                infos[f.Data.ID - 1].UpgradeImage.SetActive(false);
            }
        }
    }

    public void OnButtonClick(bool adviceCall = false)
    {
        // Summoning blocks only opening. Closing is always allowed.
        if (infosShown == false)
        {
            // Prohibit the panel from opening the infos when summoning mode is in
            if (FellieManager.Summoning)
                return;

            // Set level buttons if the button has got activated
            if (anyFellieReadyToLevel)
            {
                SetLevelButtons();
            }

            //Hide the pins
            PinManager.HideFelliePins();
            foreach (Fellie f in FellieManager.Instance.SelectedEnclosure.ActiveFellies)
            {
                infos[f.Data.ID - 1].gameObject.SetActive(true);
                infos[f.Data.ID - 1].CanvasGroup.alpha = 1;
                infos[f.Data.ID - 1].LevelText.text = f.Data.Level.ToString();
                infos[f.Data.ID - 1].Progressbar.fillAmount = (float)f.Data.Experience / ConfigManager.GetFellieLevelUpgrade(f.Data.Level + 1)?.TOTAL_EXPERIENCE_FOR_LEVEL_UP ?? 1;
                infos[f.Data.ID - 1].ProgressText.text = f.Data.Experience.ToString() + "/" + ConfigManager.GetFellieLevelUpgrade(f.Data.Level + 1)?.TOTAL_EXPERIENCE_FOR_LEVEL_UP.ToString();
            }
            // Must be true before FollowingInfo starts, or its loop would exit at once. Setting it
            // false on close ends that coroutine on its next frame.
            infosShown = true;
            //Start following the enclosure fellies
            StartCoroutine(FollowingInfo());
        }
        else
        {
            PinManager.ShowFelliePins(FellieManager.Instance.SelectedEnclosure);
            foreach (Fellie f in FellieManager.Instance.SelectedEnclosure.ActiveFellies)
            {
                infos[f.Data.ID - 1].gameObject.SetActive(false);
            }
            infosShown = false;
        }
        // Runs on both open and close, after the branch above has already changed the pins.
        if(adviceCall)
        {
            StartCoroutine(waitForPinsToHideThem());
        }
    }

    /// <summary>
    /// Waits until the fellie pins exist beside this button, then hides them.
    /// </summary>
    IEnumerator waitForPinsToHideThem()
    {         
        // Find checks only the parent's direct children, by exact name. It polls once per frame
        // with no time limit.
        while(transform.parent.Find("Fellie Pin(Clone)") == null)
        {
            yield return new WaitForEndOfFrame();
        }
        PinManager.HideFelliePins();
        yield break;
    }

    IEnumerator FollowingInfo()
    {
        while(infosShown)
        {
            foreach (Fellie f in FellieManager.Instance.SelectedEnclosure.ActiveFellies)
            {
                // Same screen-to-local conversion as ShowFellieProgress, repeated every frame so
                // panels follow moving fellies.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, RectTransformUtility.WorldToScreenPoint(Camera.main, f.PinTransform.position), null, out pinPosition);
                infoRects[f.Data.ID - 1].anchoredPosition = pinPosition;
            }
            yield return new WaitForEndOfFrame();
        }
    }

    public void RefreshInfos(bool newFellie = false)
    {
        SetSparklingParticles();
        // For a new fellie only the sparkle state is refreshed. The panels are left as they are.
        if (newFellie)
            return;
        foreach (Fellie f in FellieManager.Instance.SelectedEnclosure.ActiveFellies)
        {
            // Shows every active fellie's panel whether or not infosShown is true, and rebuilds
            // the level buttons without checking anyFellieReadyToLevel.
            infos[f.Data.ID - 1].gameObject.SetActive(true);
            infos[f.Data.ID - 1].CanvasGroup.alpha = 1;
            infos[f.Data.ID - 1].LevelText.text = f.Data.Level.ToString();
            infos[f.Data.ID - 1].Progressbar.fillAmount = (float)f.Data.Experience / ConfigManager.GetFellieLevelUpgrade(f.Data.Level + 1)?.TOTAL_EXPERIENCE_FOR_LEVEL_UP ?? 1;
            infos[f.Data.ID - 1].ProgressText.text = f.Data.Experience.ToString() + "/" + ConfigManager.GetFellieLevelUpgrade(f.Data.Level + 1)?.TOTAL_EXPERIENCE_FOR_LEVEL_UP.ToString();

            //Extra checks and prep for later level up when getting info off the bat
            if (f.Data.Experience >= ConfigManager.GetFellieLevelUpgrade(f.Data.Level + 1)?.TOTAL_EXPERIENCE_FOR_LEVEL_UP)
            {
                infos[f.Data.ID - 1].UpgradeImage.SetActive(true);
                infos[f.Data.ID - 1].CanvasGroup.alpha = 1;
                int levelAmount;
                int nextLevelPrice = FellieManager.GetNextLevelPrice(f);
                int allLevelPrice = FellieManager.CalculateMaxFellieLevelPrice(f, out levelAmount);

                infos[f.Data.ID - 1].LevelButton.onClick.RemoveAllListeners();
                infos[f.Data.ID - 1].LevelButton.onClick.AddListener(() =>
                {
                    WindowManager.OpenWindow<PremiumPayPopUp>(true, false, true, false, false, true).SetAsLevelFelliePopUp(f, nextLevelPrice, levelAmount, allLevelPrice, this);
                });
            }
            //If the fellie is not ready for level up, then close the image off
            else
            {
                infos[f.Data.ID - 1].UpgradeImage.SetActive(false);
            }
        }
    }

    private void SetSparklingParticles()
    {
        // The same result drives both the particles and the flag OnButtonClick checks.
        anyFellieReadyToLevel = FellieManager.Instance.SelectedEnclosure.IsFellieReadyToLevel();
        if (anyFellieReadyToLevel)
        {
            sparklingParticles.SetActive(true);
        }
        else
        {
            sparklingParticles.SetActive(false);
        }
    }
}
