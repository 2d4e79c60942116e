/*
 * Sets up an inherited pop-up to report missing space for a building and offer a way to place it.
 * The right button closes the given shop window (if any) and this pop-up, re-enables the building
 * manager, then opens the building overlay and the build menu. The left button only closes the
 * pop-up.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotEnoughSpacePopUp : PremiumPayPopUp {
    [SerializeField]
    private Image headerImage;
    
    public void SetAsNotEnoughSpaceIslandExtensionPopUp(GUIShopWindow window, int buildingID) {
        // Listeners are cleared first so that reusing this pop-up does not stack handlers from an
        // earlier setup.
        LeftButton.onClick.RemoveAllListeners();
        RightButton.onClick.RemoveAllListeners();

        if (window != null) {
            RightButton.onClick.AddListener(() => window.OnClickClose());
        }
        RightButton.onClick.AddListener(() => OnClickClose());
        RightButton.onClick.AddListener(() => BuildingManager.Instance.SetBuildingManagerActive(true, null));
        RightButton.onClick.AddListener(() => WindowManager.OpenMenu<GUIBuildingModusOverlay>(true, false));
        RightButton.onClick.AddListener(() => GameManager.OpenBuildMenu());

        LeftButton.onClick.AddListener(() => OnClickClose());

        HeaderText.text = TranslationManager.GetTranslation("not_enough_space");
        var size = HeaderText.GetPreferredValues();
        // The header image is stretched to 1.75 times the text's preferred width, e.g. text 200
        // wide gives an image 350 wide.
        headerImage.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x * 1.75f);
        DescriptionText.text = TranslationManager.GetTranslation("not_enough_space_description");
        ChangeableImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ShopButtons/Icon_b_" + buildingID);

        // The font shrinks by 2 only once, so very long text can still overflow.
        if (DescriptionText.isTextOverflowing) {
            DescriptionText.fontSize -= 2f;
        }
    }
}
