/*
 * Holds inspector references for the settings screen: sound and music toggles with their check
 * images, name change fields, avatar browsing buttons and image, and the legal and information
 * links with their texts.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class SettingsParts : MonoBehaviour
{
	public TextMeshProUGUI SoundHeader; 
	public TextMeshProUGUI SoundOptionText; 
	public TextMeshProUGUI MusicOptionText; 
	public TextMeshProUGUI ChangeNameText; 
	public TextMeshProUGUI GTCText; 
	public TextMeshProUGUI PrivacyText; 
	public TextMeshProUGUI LegalInfoText; 
	public TextMeshProUGUI InformationText; 

	public Selectable NameInputField; 
	public TextMeshProUGUI CurrentNameText; 
	public TextMeshProUGUI NameInput; 


	public Button NextAvatarButton; 
	public Button PreviousAvatarButton; 
	public Image CharacterImage; 
    /// <summary>
    /// Starts at 7 unless a different value is stored on the component in the scene.
    /// </summary>
    public int currentAvatar=7;

	public Button SoundButton; 
	public Button MusicButton;

	public GameObject SoundValidatorImage;
	public GameObject MusicValidatorImage;

	public Button ChangeNameButton; 

	public Button GTCBUtton; 
	public Button PrivacyButton; 
	public Button LegalInfoButton; 
	public Button AlvarioButton;

    public Button SystemSpecificButton;
    public Image GoogleServicesImage;
    public TextMeshProUGUI IOSText;
}
