/*
 * Holds a resource image and amount text reference for other code to fill.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OrderTileParts : MonoBehaviour
{
    public Image resourceImage;
    public TextMeshProUGUI amountText;
}
