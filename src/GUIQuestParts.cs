using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// the individual quests shown on ui.
/// 
/// holds references to the texts and buttons.
/// this is a very basic shell of a script. 
/// </summary>
public class GUIQuestParts : MonoBehaviour
{
	/// <summary>
	/// reference to quest expeirence image that shows what the user will get on completion
	/// </summary>
	public GameObject ExpObject;

	/// <summary>
	/// reference to experience amount text, that exists in the center, on top of star
	/// </summary>
	public TextMeshProUGUI ExpAmountCenter;

	/// <summary>
	/// reference to quest description text
	/// </summary>
	public TextMeshProUGUI QuestDescription;

	/// <summary>
	/// reference to experience amount shown in the corner of the quest
	/// </summary>
	public TextMeshProUGUI ExpAmountCorner;

	/// <summary>
	/// reference to the star background image in the corner of the quest
	/// </summary>
	public GameObject ExpCornerImage;

	/// <summary>
	/// reference to solved image
	/// </summary>
	public GameObject SolvedImage;

	/// <summary>
	/// reference to image that is changed upon pushing the info button.
	/// </summary>
	public Image ChangeImage;

	/// <summary>
	/// reference to info button that changes image to quest description
	/// </summary>
	public Button InfoButton;

	/// <summary>
	/// reference to double button, button that grants double experience upon completion
	/// </summary>
	public Button DoubleButton;

	/// <summary>
	/// reference to double button background, that is changed in case player doesnt have enough gems
	/// </summary>
	public Image DoubleButtonImage;

	/// <summary>
	/// reference to double button text that shows amount of diamonds needed available to get doubled exp
	/// </summary>
	public TextMeshProUGUI DoubleButtonText;

	/// <summary>
	/// reference to image that is moved in case player is unable to get double experience due to lack of diamonds
	/// </summary>
	public RectTransform DoubleButtonExpImage;

	/// <summary>
	/// button that allows player to collect quest expeirence gained once it has been solved.
	/// </summary>
	public Button FinishButton;

	/// <summary>
	/// text used in the finish button
	/// </summary>
	public TextMeshProUGUI FinishButtonText;

	/// <summary>
	/// holder of the progress bar of the quest
	/// </summary>
	public GameObject FillbarBackground;

	/// <summary>
	/// reference to progress bar of the quest
	/// </summary>
	public Image FillbarImage;

	/// <summary>
	/// shows how far player has come to solving the quest
	/// </summary>
	public TextMeshProUGUI FillbarText;
}
