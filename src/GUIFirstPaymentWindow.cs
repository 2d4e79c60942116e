/*
 * Shows the first-purchase offer: on every Open it fills translated texts, loads the present icon
 * for the building ID taken from the payment manager, and wires the button to open and set up the
 * premium shop.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GUIFirstPaymentWindow : GUIBaseWindow
{
	[SerializeField]
	private TextMeshProUGUI headerText;

	[SerializeField]
	private TextMeshProUGUI subheaderText;

	[SerializeField]
	private TextMeshProUGUI description;
	
	[SerializeField]
	private TextMeshProUGUI valueText;

	[SerializeField]
	private TextMeshProUGUI buttonText;

	[SerializeField]
	private Image presentIcon;

	[SerializeField]
	private Button openPremiumShopButton;

	public override void Open()
	{
		base.Open();		
		SoundManager.PlayUISound("popup_open");
		SetWindow();
	}

	public override void OnClickClose()
	{
		base.OnClickClose();
		SoundManager.PlayUISound("popup_close", 0.8f);
	}

	void SetWindow()
	{
		headerText.text = TranslationManager.GetTranslation("first_payment_header");
		subheaderText.text = TranslationManager.GetTranslation("first_payment_subheader");
			
		description.text = TranslationManager.GetTranslation("first_payment_description");

		valueText.text = TranslationManager.GetTranslation("first_payment_valuetext");
		buttonText.text = TranslationManager.GetTranslation("first_payment_buttontext");

		presentIcon.sprite = SpriteTool.GetSprite("UI/Canvas Space/ShopButtons/Icon_b_" + PaymentManager.Instance.firstPaymentBuildingID.ToString());		
		// SetWindow runs on every Open, so old listeners are cleared first to keep the shop from
		// opening more than once per click.
		openPremiumShopButton.onClick.RemoveAllListeners();
		openPremiumShopButton.onClick.AddListener(() =>
		{
			var window = WindowManager.OpenWindow<GUIPremiumShop>();
			window.SetPremiumShopWindow();
		});
	}
}
