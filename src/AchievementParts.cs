using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Inspector references for the settings window's achievement tab. The window shows four
/// entries per page.
/// </summary>
public class AchievementParts : MonoBehaviour
{
    public TextMeshProUGUI showAllSolvedAchievementsText;
    public GameObject SolvedAchievementIndicator;
    public Button SolvedAchievementButton;

    public TextMeshProUGUI AchievementPage;
    public Button NextPageButton;
    public Button PreviousPageButton;

    public Transform AchievementContainer;
    public AchievementDisplayParts displayPrefab;
    public AchievementDisplayParts[] currentAchievements = new AchievementDisplayParts[4];
}
