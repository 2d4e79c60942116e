/*
 * Holds inspector-set references to a present's icon, name, redeem button and label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PresentParts : MonoBehaviour {
    public Image PresentIcon;
    public TextMeshProUGUI PresentName;
    public Button RedeemButton;
    public TextMeshProUGUI ButtonText;
}
