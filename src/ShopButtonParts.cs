using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds inspector references to the parts of a building button in the shop. The price shows in
/// AmountText beside the coin for money, in levelText beside the diamond for premium; a locked
/// button shows neither currency and the lock of BlockStuff.
/// </summary>
public class ShopButtonParts : MonoBehaviour
{
    public Button Button;
    public TextMeshProUGUI Name;
    public TextMeshProUGUI AmountText;
    public TextMeshProUGUI levelText;
    public Image ChangeableImage;
    public Image BackgroundImage;
    public Image ExclamationImage;
    public Image MoneyImage;
    public Image PremiumImage;
    public GameObject BlockStuff;

    public void SetAsMoneyButton()
    {
        MoneyImage.gameObject.SetActive(true);
        PremiumImage.gameObject.SetActive(false);
    }

    public void SetAsPremiumButton()
    {
        MoneyImage.gameObject.SetActive(false);
        PremiumImage.gameObject.SetActive(true);
    }

    public void SetAsAtLevelButton()
    {
        MoneyImage.gameObject.SetActive(false);
        PremiumImage.gameObject.SetActive(false);
    }
}
