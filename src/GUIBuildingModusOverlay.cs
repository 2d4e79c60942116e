/*
 * Runs the bottom overlay of building-edit mode. Opening it switches the grid into extend-island
 * mode, activates BuildingManager with this overlay, and wires the rotate, destroy and close
 * buttons to BuildingManager calls. The selected building decides which buttons show: with none
 * selected, rotate and destroy are hidden; a building that is not destroyable, is under a running
 * tutorial or has active production hides only destroy. Other code can toggle the buttons, or
 * switch the destroy action between a confirmation popup and an obstacle destruction window.
 * Closing undoes the mode step by step before the base close, and the fade overrides slide the
 * panel vertically.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// controls the gui ui in extension modus (mirror, rotate and close buttons)
/// </summary>
public class GUIBuildingModusOverlay : GUIBaseWindow
{
    private BuildingManager buildingManager;

    [SerializeField] private Button rotateCWButton;
    [SerializeField] private Button rotateCCWButton;
    [SerializeField] private Button destroyBuildingButton;
    [SerializeField] private Button deactivateBuildingModusButton;

    private void Start()
    {
        SoundManager.PlayUISound("popup_bottommenus_in");
        buildingManager = BuildingManager.Instance;
        GridManagerV2.Instance.EnableExtendIslandModus();
        BuildingManager.Instance.SetBuildingManagerActive(true, this);
        GameManager.OpenBuildMenu();

        // The listeners call through buildingManager, which is cached just above, so they act on
        // the instance that was current at Start.
        rotateCWButton.onClick.AddListener(delegate { buildingManager.RotateBuildingClockwise(); });
        rotateCCWButton.onClick.AddListener(delegate { buildingManager.RotateBuildingCounterClockwise(); });
        // Destroy opens a confirmation popup first, and DestroyBuilding runs only from that
        // popup's confirm callback.
        destroyBuildingButton.onClick.AddListener(delegate { WindowManager.OpenWindow<DestroyBuildingPopUp>(true, false, true, false, false, true).SetAsDestructionConfirmationPopUp(delegate { BuildingManager.Instance.DestroyBuilding(); });  });
        deactivateBuildingModusButton.onClick.AddListener(delegate { OnClickClose(); });

        AdviceManager.Instance.HideAdvice();

        // With nothing selected, rotate and destroy are hidden. Otherwise destroy alone is hidden
        // if any of the three blocking conditions holds.
        if(BuildingManager.SelectedBuilding == null)
        {
            rotateCCWButton.gameObject.SetActive(false);
            rotateCWButton.gameObject.SetActive(false);
            destroyBuildingButton.gameObject.SetActive(false);
        }
        else if(!ConfigManager.GetBuilding(BuildingManager.SelectedBuilding.BuildingID).DESTROYABLE || TutorialManager.tutorialRunning || ProductionManager.Instance.CheckForActiveProductions(BuildingManager.SelectedBuilding))
        {
            destroyBuildingButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// This only ever hides the destroy button and never shows it. A building must be selected,
    /// because SelectedBuilding.BuildingID is read without a null check.
    /// </summary>
    public void CheckForDestructability()
    {
        if (!ConfigManager.GetBuilding(BuildingManager.SelectedBuilding.BuildingID).DESTROYABLE || TutorialManager.tutorialRunning || ProductionManager.Instance.CheckForActiveProductions(BuildingManager.SelectedBuilding))
        {
            destroyBuildingButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Teardown runs in this order: sound, pins shown again, manager deactivated, grid taken out of
    /// extension mode. The base method then clears openMenu when isMenu is set and asks
    /// WindowManager to close the window.
    /// </summary>
    public override void OnClickClose()
    {
        SoundManager.PlayUISound("popup_bottommenus_out");
        PinManager.ShowAllPins();
        buildingManager.SetBuildingManagerInactive();
        GridManagerV2.Instance.EndExtensionModus();
        base.OnClickClose();
    }

    /// <summary>
    /// Both toggles also show the rotate buttons and differ only in whether destroy is visible.
    /// </summary>
    public void EnableDestructionButton()
    {
        rotateCCWButton.gameObject.SetActive(true);
        rotateCWButton.gameObject.SetActive(true);
        destroyBuildingButton.gameObject.SetActive(true);
    }

    public void DisableDestructionButton()
    {
        rotateCCWButton.gameObject.SetActive(true);
        rotateCWButton.gameObject.SetActive(true);
        destroyBuildingButton.gameObject.SetActive(false);
    }

    public void SetSimpleDestructionButton()
    {
        // Clearing first also drops the listener added in Start, so only one destroy action stays
        // bound.
        destroyBuildingButton.onClick.RemoveAllListeners();
        destroyBuildingButton.onClick.AddListener(delegate { WindowManager.OpenWindow<DestroyBuildingPopUp>(true, false, true, false, false, true).SetAsDestructionConfirmationPopUp(delegate { BuildingManager.Instance.DestroyBuilding(); }); });
    }

    public void SetDestructionBuyButton()
    {
        destroyBuildingButton.onClick.RemoveAllListeners();
        destroyBuildingButton.onClick.AddListener(delegate { BuildingManager.Instance.OpenObstacleDestructionWindow(BuildingManager.SelectedBuilding); });
    }

    /// <summary>
    /// Slides the panel from y = -715 to 0 over 0.5 s, with x and z held at 0; after 0.25 s, y is
    /// -357.5. Lerp clamps t, so an overshooting last frame still ends at 0.
    /// </summary>
    public override IEnumerator FadeIn()
    {
        float duration = 0;
        float maxDuration = 0.5f;
        Vector3 position = Vector3.zero;


        while (duration < maxDuration)
        {
            duration += Time.deltaTime;
            position.Set(position.x, Mathf.Lerp(-715f, 0f, duration / maxDuration), position.z);

            transform.localPosition = position;
            yield return new WaitForEndOfFrame();

        }
    }

    /// <summary>
    /// Mirrors FadeIn, going from 0 down to -715. The base Close destroys the object after 0.5 s,
    /// about when this slide ends.
    /// </summary>
    public override IEnumerator FadeOut()
    {
        float duration = 0;
        float maxDuration = 0.5f;
        Vector3 position = Vector3.zero;


        while (duration < maxDuration)
        {
            duration += Time.deltaTime;
            position.Set(position.x, Mathf.Lerp(0f, -715f, duration / maxDuration), position.z);

            transform.localPosition = position;
            yield return new WaitForEndOfFrame();

        }
    }
}
