/*
 * Sets up a storage-full popup whose right button closes every window, opens the storage window,
 * and makes it spawn food or product items, as chosen by foodOrFellie. The listeners must keep
 * this order, because the spawn call looks up the active storage window opened by the listener
 * before it. The text and icon follow the same flag.
 */
using UnityEngine.Events;
using UnityEngine.UI;

public class StorageFullPopUp : PremiumPayPopUp {
    public void SetStorageFullPopUp (bool foodOrFellie) {
        RightButton.onClick.AddListener(() => {
            WindowManager.CloseAllWindows();
        });
        RightButton.onClick.AddListener(() => {
            WindowManager.OpenWindow<GUIStorageWindow>(true, false, true, false, false, true);
        });

        HeaderText.text = TranslationManager.GetTranslation("storage_full");
        if (foodOrFellie) {
            ChangeableImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ShopButtons/Icon_b_100");
            DescriptionText.text = TranslationManager.GetTranslation("storage_full_description_food");
            RightButton.onClick.AddListener(() => {
                WindowManager.GetActiveWindow<GUIStorageWindow>().SpawnFoodItems();
            });
            BlueRightDescription.text = TranslationManager.GetTranslation("to_storage");
        }
        else {
            ChangeableImage.sprite = SpriteTool.GetSprite("UI/Canvas Space/ShopButtons/Icon_b_102");
            DescriptionText.text = TranslationManager.GetTranslation("storage_full_description_fellie");
            RightButton.onClick.AddListener(() => {
                WindowManager.GetActiveWindow<GUIStorageWindow>().SpawnProductItems();
            });
            BlueRightDescription.text = TranslationManager.GetTranslation("to_fellie_storage");
        }

        // Shrinks the description by two points once; the overflow is not checked again
        // afterwards.
        if (DescriptionText.isTextOverflowing) {
            DescriptionText.fontSize -= 2;
        }

        // Sizes the button to 1.5 times the label's preferred width; for example, 120 units of
        // text give a 180-unit button.
        float width = BlueRightDescription.GetPreferredValues().x;
        RightButton.GetComponent<UnityEngine.RectTransform>().SetSizeWithCurrentAnchors(UnityEngine.RectTransform.Axis.Horizontal, width * 1.5f);
    }
}
