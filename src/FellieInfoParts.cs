/*
 * Holds the widgets of one fellie's info panel, which FellieInfoButton fills in and shows.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FellieInfoParts : MonoBehaviour
{
    public Image Progressbar;
    public TextMeshProUGUI LevelText;
    public TextMeshProUGUI ProgressText;
    public Button LevelButton;
    public GameObject UpgradeImage;
    public CanvasGroup CanvasGroup;
}
