using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Inspector references for one achievement entry in the settings window.
/// </summary>
public class AchievementDisplayParts : MonoBehaviour
{
    public TextMeshProUGUI HeaderText;
    public TextMeshProUGUI RewardText;
    public TextMeshProUGUI TaskText;

    public Image BackgroundImage;
    public Image Icon;
    public Image RewardIcon;
    public Image Fillbar;
}
