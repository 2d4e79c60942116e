/*
 * Gives an enclosure's portal its own click target: a mouse ray that hits this object opens the
 * portal window for the linked enclosure, moves the camera to lookFromPoint and hides the main
 * right icons. Deactivation shows the icons again and either returns the camera or hands over to
 * the enclosure view. Initialize hooks the click handler and makes sure portal data exists.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class FelliePortal : BaseBuilding
{
    private static FelliePortal instance;
    [SerializeField]
    private FellieEnclosure fellieEnclosure;
    [SerializeField]
    private Transform lookFromPoint;

    /// <summary>
    /// The camera moves in 0.5 s, half the time the enclosure view uses.
    /// </summary>
    public void ActivatePortal(bool storeCameraTransform = true)
    {
        FellieManager.Instance.SelectedEnclosure = this.fellieEnclosure;
        Transform point = this.lookFromPoint;
        if (storeCameraTransform)
        {
            CameraManager.StorePosition();
        }
        CameraManager.MoveToPoint(point.position, point.rotation, 0.5f, true, 28.9f, false);
        WindowManager.OpenWindow<GUIFelliePortal>().Initialize(this.fellieEnclosure.Data.PortalData);
        UIMainRight.SetIconVisibility(false);
        UIMainTop.Show();
    }

    /// <summary>
    /// Without a camera reset, the view goes straight to the linked enclosure without storing the
    /// camera again.
    /// </summary>
    public void DeactivatePortal(bool resetCamera = true)
    {
        UIMainRight.SetIconVisibility(true);
        if (resetCamera)
        {
            CameraManager.MoveToStoredPosition(1f, false);
        }
        else
        {
            FellieManager.ActivateEnclosure(this.fellieEnclosure.Data.ID, false);
        }
    }

    /// <summary>
    /// Called from FellieEnclosure.Initialize after the enclosure's Data exists. It fills in
    /// minimal portal data (portal ID = enclosure ID + 1) only when none is present.
    /// </summary>
    public void Initialize()
    {
        InputManager.Click -= this.OnClickPortal;
        InputManager.Click += this.OnClickPortal;
        if (this.fellieEnclosure.Data.PortalData == null)
        {
            this.fellieEnclosure.Data.PortalData = new FelliePortalData { EnclosureID = this.fellieEnclosure.Data.ID, PortalID = this.fellieEnclosure.Data.ID + 1 };
        }
    }

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        InputManager.Click -= this.OnClickPortal;
    }

    /// <summary>
    /// Uses the same click test as the enclosure: ignored in the building manager's active state,
    /// and only a ray hit on this object opens the portal.
    /// </summary>
    private void OnClickPortal(Vector3 pos)
    {
        if (BuildingManager.Instance.CurrentState != BuildingManager.BuildingManagerState.active)
        {
            bool hitSelf = false;
            RaycastHit hitInfo = new RaycastHit();
            Ray ray = CameraManager.GameCamera.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hitInfo, 10000f, 1 << base.gameObject.layer) && (hitInfo.transform.gameObject == base.gameObject))
            {
                hitSelf = true;
            }
            if (!hitSelf)
            {
                return;
            }
            this.ActivatePortal(true);
        }
    }
}
