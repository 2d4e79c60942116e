/*
 * Holds inspector-assigned references to the images, button and text fields of a premium offer
 * button, with no behaviour of its own.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PremiumButtonParts : MonoBehaviour {
    public Image ItemImage;
    public Image AddtionalItemImage;
    public Image ResourceImage;
    public Button Button;
    public TextMeshProUGUI ButtonText;
    public TextMeshProUGUI ItemDescription;
    public TextMeshProUGUI DiamondAmount;
    public TextMeshProUGUI AdditionalDecoText;

}
