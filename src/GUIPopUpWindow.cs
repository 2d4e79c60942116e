/*
 * Generic popup whose close button, and optionally its yes button, close it, with a background
 * blocker moved beside it to sit behind the window.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIPopUpWindow : GUIBaseWindow
{
    public Button YesButton;

    [SerializeField]
	private Button closeButton;

	[SerializeField]
	private RectTransform ResourceBar;

	[SerializeField]
	private RectTransform buttonBar;

	[SerializeField]
	private Image changeableImage;

	[SerializeField]
	private RectTransform imageSpaceRect;

	[SerializeField]
	private Text headerText;

	[SerializeField]
	private Text descriptionText;

	[SerializeField]
	private float resourceImageSize;

	private GameObject backgroundBlocker;

	private void Start()
	{
		closeButton.onClick.AddListener(delegate
		{
			OnClickClose();
		});
		GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
		// The blocker moves to the window's parent at the window's own sibling index, pushing the
		// window one place later so the blocker draws just behind it.
		backgroundBlocker = base.transform.Find("Blocker(Clone)").gameObject;
		backgroundBlocker.transform.SetParent(base.transform.parent);
		backgroundBlocker.transform.SetSiblingIndex(base.transform.GetSiblingIndex());
	}

	public void AssignMethodToYesButton(UnityEngine.Events.UnityAction yourMethod, bool closeOnYes)
	{
		if (closeOnYes)
		{
			// The close listener is added first, so the popup closes before yourMethod runs;
			// listeners add up on each call.
			YesButton.onClick.AddListener(delegate
			{
				OnClickClose();
			});
		}
		YesButton.onClick.AddListener(delegate
		{
			yourMethod();
		});
	}

	public void SetVisuals(int resourceID, int statusID)
	{
	}

	public void SetShopPopUp(int buildingID)
	{
		changeableImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ShopButtons/Icon_b_" + buildingID);
	}

	public override void OnClickClose()
	{
		// The blocker is no longer a child of the window, so it is destroyed here or it would
		// outlive the popup.
		Object.Destroy(backgroundBlocker);
		base.OnClickClose();
	}
}
