/*
 * Runs the main bottom HUD bar. When opened, it registers itself as WindowManager.mainHUD, docks
 * under the "UI Main - Bottom" object and wires the shop, building-mode and settings buttons. It
 * also keeps the shop button's shine and unseen badge in step with UnlockInfo.UnseenItem. The
 * badge check runs one second after opening and after every player level change while the bar is
 * open; Close and OnDisable drop that subscription, and Close also removes the shine. FadeIn and
 * FadeOut slide the bar vertically between off-screen and its resting place.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class GUIHUDWindow : GUIBaseWindow
{
	[SerializeField]
	private Button shopButton;

	[SerializeField]
	private Button buildingModusButton;

	[SerializeField]
	private Button settingsButton;

	[SerializeField]
	private Image unseenImage;

	private System.Collections.Generic.List<Button> buttons = new System.Collections.Generic.List<Button>();

	private GameObject[] questButtons = new GameObject[4];

	public override void Open()
	{
		base.Open();
		SoundManager.PlayUISound("popup_mainmenu_in", 0.9f);
		isMenu = true;
		WindowManager.mainHUD = this;
		base.transform.SetParent(GameObject.Find("UI Main - Bottom").transform);
		GetComponent<RectTransform>().anchoredPosition = new Vector3(0f, 0f, 0f);
		// Listeners are cleared before adding, so reopening the same instance does not stack
		// duplicate handlers on each button.
		shopButton.onClick.RemoveAllListeners();
		shopButton.onClick.AddListener(delegate
		{
			WindowManager.OpenMenu<GUIShopWindow>(true, false);
		});
		buildingModusButton.onClick.RemoveAllListeners();
		buildingModusButton.onClick.AddListener(delegate
		{
			WindowManager.OpenMenu<GUIBuildingModusOverlay>(true, false);
		});
		settingsButton.onClick.RemoveAllListeners();
		settingsButton.onClick.AddListener(delegate
		{
			WindowManager.OpenWindow<GUISettingsWindow>(true, false, true, false, false, true);
		});
		if (PinManager.Instance != null && BuildingManager.Instance.CurrentState == BuildingManager.BuildingManagerState.free)
		{
			PinManager.ShowAllPins();
		}
		// Removing first keeps the handler registered only once, even if Open runs twice without a
		// Close in between.
		PlayerManager.OnPlayerLevelChanged -= CheckForUnlock;
		PlayerManager.OnPlayerLevelChanged += CheckForUnlock;
		CheckForUnlock();
	}

	private void OnDisable()
	{
		PlayerManager.OnPlayerLevelChanged -= CheckForUnlock;
	}

	public override void Close()
	{
		base.Close();
		SoundManager.PlayUISound("popup_mainmenu_out", 0.9f);
		PinManager.HideAllPins();
		WindowManager.mainHUD = null;
		PlayerManager.OnPlayerLevelChanged -= CheckForUnlock;
		UnlockInfo.RemoveShinyMaterial(shopButton.GetComponent<Image>());
		UnlockInfo.LetItShine(shine: false);
	}

	public void CheckForUnlock()
	{
		// The check is delayed one second through Invoke by method name, so renaming
		// InvokedCheckForUnlock would silently stop the badge update.
		Invoke("InvokedCheckForUnlock", 1f);
	}

	private void InvokedCheckForUnlock()
	{
		if (UnlockInfo.UnseenItem)
		{
			UnlockInfo.SetShinyMaterial(shopButton.GetComponent<Image>());
			UnlockInfo.LetItShine(shine: true);
			unseenImage.enabled = true;
		}
		else
		{
			UnlockInfo.RemoveShinyMaterial(shopButton.GetComponent<Image>());
			UnlockInfo.LetItShine(shine: false);
			unseenImage.enabled = false;
		}
	}

	public override IEnumerator FadeIn()
	{
		float duration = 0f;
		float maxDuration = 0.5f;
		Vector3 position = Vector3.zero;
		while (duration < maxDuration)
		{
			duration += Time.deltaTime;
			// The y value runs from -715 to 0 over half a second, so at 0.25 s it is -357.5. Lerp
			// clamps its factor, so the last frame lands exactly on 0 even when duration
			// overshoots. x and z stay 0.
			position.Set(position.x, Mathf.Lerp(-715f, 0f, duration / maxDuration), position.z);
			base.transform.localPosition = position;
			yield return new WaitForEndOfFrame();
		}
	}

	public override IEnumerator FadeOut()
	{
		float duration = 0f;
		float maxDuration = 0.5f;
		Vector3 position = Vector3.zero;
		while (duration < maxDuration)
		{
			duration += Time.deltaTime;
			position.Set(position.x, Mathf.Lerp(0f, -715f, duration / maxDuration), position.z);
			base.transform.localPosition = position;
			yield return new WaitForEndOfFrame();
		}
	}
}
