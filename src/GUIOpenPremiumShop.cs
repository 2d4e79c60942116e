/*
 * Confirm closes this popup and every other window, then opens GUICheatWindow.
 */
using TMPro;
using UnityEngine;

public class GUIOpenPremiumShop : GUIBaseWindow
{
	public void OnClickConfirm()
	{
		OnClickClose();
		WindowManager.CloseAllWindows();
		WindowManager.OpenWindow<GUICheatWindow>(true, false, true, false, false, true);
	}
}
