/*
 * Sets up a destruction confirmation popup where either button closes it, and only the right
 * button then runs the supplied destruction callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class DestroyBuildingPopUp : PremiumPayPopUp
{
    public void SetAsDestructionConfirmationPopUp(UnityAction callToDestruction)
    {
        SoundManager.PlayUISound("popup_destruction", 1);

        LeftButton.onClick.RemoveAllListeners();
        RightButton.onClick.RemoveAllListeners();

        LeftButton.onClick.AddListener(() => OnClickClose());
        RightButton.onClick.AddListener(() => OnClickClose());
        RightButton.onClick.AddListener(() => callToDestruction.Invoke());

        DescriptionText.text = TranslationManager.GetTranslation("destruction_description");

        Vector2 preferredSizes = DescriptionText.GetPreferredValues();

        // The height grows from its current value by 1.2 times the text's preferred height, e.g.
        // 200 plus 50 × 1.2 gives 260, so each call adds again.
        gameObject.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,gameObject.GetComponent<RectTransform>().sizeDelta.y + (preferredSizes.y * 1.2f));

    }
}
