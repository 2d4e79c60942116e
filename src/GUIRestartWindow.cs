using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// window that asks the player to restart the application.
/// </summary>
public class GUIRestartWindow : GUIBaseWindow
{
	/// <summary>
	/// reference to header text
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI headerText;

	/// <summary>
	/// reference to description text
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI descriptionText;

	/// <summary>
	/// reference to close button
	/// </summary>
	[SerializeField]
	private Button closeButton;

	public override void Open()
	{
		// Texts are set after base.Open so translations are refreshed on every open.
		base.Open();
		headerText.text = TranslationManager.GetTranslation("header_restart_window");
		descriptionText.text = TranslationManager.GetTranslation("description_restart_window");
	}
}
