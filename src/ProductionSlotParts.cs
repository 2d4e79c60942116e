/*
 * Holds inspector references to the parts of one production slot (background, buttons, resource
 * image, timing and experience texts, video button and sparkle effect) so other code can reach
 * them.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class ProductionSlotParts : MonoBehaviour
{
    public GameObject[] BackgroundImages;
    public Button MainButton;

    public GameObject ProductionParts;

    public Image ResourceImage;
    public Button AbortButton;

    public Button ProgressBar;
    public GameObject productionInfos;
    public TextMeshProUGUI TimeInfo;
    public UnityEngine.UI.Image ResourceInfo;
    public TextMeshProUGUI ResourceInfoText;
    public TextMeshProUGUI ExpInfoText;
    public Button VideoButton;

    public ParticleSystem sparkles;

}
