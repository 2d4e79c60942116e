/*
 * Lists the entries of PresentManager.Presents as instantiated PresentParts rows under
 * presentParent, each with an icon, a label and a redeem button. Open creates an empty row list
 * and builds the rows through SetWindow. Each redeem click first calls
 * PresentManager.RedeemPresent and then SetWindow again, which destroys the existing rows and
 * rebuilds them from the current present list. Building and fellie rows also close the window
 * after that rebuild. Fellie rows are greyed out and disabled when the portal's enclosure is
 * missing or the player's level is too low, and rows of any other present type are removed again
 * at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GUICrateWindow : GUIBaseWindow
{
    [SerializeField]
    private TextMeshProUGUI headerText;
    [SerializeField]
    private RectTransform presentParent;
    [SerializeField]
    private PresentParts presentPrefab;
    [SerializeField]
    private TMP_FontAsset disabledFontAsset;
    [SerializeField]
    private Material disabledMaterial;

    /// <summary>
    /// Cached scale used to reset each new row after reparenting.
    /// </summary>
    private Vector3 one = Vector3.one;
    /// <summary>
    /// Rows currently shown; SetWindow clears and refills it on every rebuild.
    /// </summary>
    private List<PresentParts> guiPresents;

    public override void Open()
    {
        base.Open();
        // Must exist before SetWindow runs, because SetWindow reads its Count.
        guiPresents = new List<PresentParts>();
        SetWindow();
        PresentManager.DisableCrateParticles();
        SoundManager.PlayUISound("popup_open", 1f);
    }

    public override void OnClickClose()
    {
        // A touch count of two or more, as during a pinch, ignores the close request.
        if (Input.touchCount >= 2)
        {
            return;
        }

        base.OnClickClose();
        SoundManager.PlayUISound("popup_close", 0.8f);
    }

    private void SetWindow()
    {
        headerText.text = TranslationManager.GetTranslation("crate_gui_header");

        if (guiPresents.Count > 0)
        {
            for (int i = 0; i < guiPresents.Count; i++)
            {
                // DestroyImmediate removes the old rows within this call instead of at frame end,
                // so they are gone before the new rows are parented.
                DestroyImmediate(guiPresents[i].gameObject);
            }

            guiPresents.Clear();
        }

        // Read again on every rebuild, so after a redeem the rows match whatever the present list
        // now holds.
        List<Present> presents = PresentManager.Presents;

        for (int i = 0; i < presents.Count; i++)
        {
            PresentParts pp = Instantiate(presentPrefab);
            // SetParent keeps world scale here, so the local scale is reset to one on the next
            // step.
            pp.transform.SetParent(presentParent);
            pp.transform.localScale = one;
            guiPresents.Add(pp);
            // A per-iteration copy is captured by the listener, so each button redeems its own
            // present rather than whatever the shared loop index points at when clicked.
            Present tempPresent = presents[i];

            pp.RedeemButton.onClick.RemoveAllListeners();
            // Listener order matters: redeem runs first, then the rebuild, and for buildings and
            // fellies the close is added after both.
            pp.RedeemButton.onClick.AddListener(
            () =>
            {
                PresentManager.Instance.RedeemPresent(tempPresent, pp.RedeemButton.GetComponent<RectTransform>());
            });
            pp.RedeemButton.onClick.AddListener(SetWindow);

            switch (tempPresent.Type)
            {
                case presentType.Currency:
                    // Currency icons come from the same icon folder as resources, keyed by the
                    // present ID.
                    pp.PresentIcon.sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_" + tempPresent.ID.ToString());


                    // Only IDs 0 to 3 set a label; for example Amount 50 with ID 1 gives "50 "
                    // plus the translation of "diamonds", and any other ID keeps the prefab's
                    // label.
                    switch (tempPresent.ID)
                    {
                        case 0:
                            pp.PresentName.text = tempPresent.Amount + " " + TranslationManager.GetTranslation("money");
                            break;
                        case 1:
                            pp.PresentName.text = tempPresent.Amount + " " + TranslationManager.GetTranslation("diamonds");
                            break;
                        case 2:
                            pp.PresentName.text = tempPresent.Amount + " " + TranslationManager.GetTranslation("exp");
                            break;
                        case 3:
                            pp.PresentName.text = tempPresent.Amount + " " + TranslationManager.GetTranslation("time");
                            break;
                    }
                    pp.ButtonText.text = TranslationManager.GetTranslation("redeem");
                    break;
                case presentType.Building:
                    pp.PresentIcon.sprite = SpriteTool.GetSprite("UI/Canvas Space/ShopButtons/Icon_b_" + tempPresent.ID.ToString());
                    pp.PresentName.text = TranslationManager.GetTranslation(ConfigManager.GetBuilding(tempPresent.ID).NAME);
                    pp.ButtonText.text = TranslationManager.GetTranslation("place");
                    // Building rows close the window after the redeem and rebuild have run.
                    pp.RedeemButton.onClick.AddListener(OnClickClose);
                    break;
                case presentType.Fellie:
                    pp.PresentIcon.sprite = SpriteTool.GetSprite("UI/Canvas Space/FellieIcons/Icon_" + tempPresent.ID.ToString());
                    // A fellie ID packs two digits: tens give the portal ID, units the fellie ID, so
                    // ID 23 means portal 2, fellie 3.
                    int portalID = tempPresent.ID / 10;
                    int fellieID = tempPresent.ID % 10;
                    // The template's placeholders are replaced by the translated COLOR and TYPE of
                    // that portal's fellie.
                    string name = "%%color%% %%type%% " + TranslationManager.GetTranslation("fellie");
                    name = name.Replace("%%color%%", TranslationManager.GetTranslation(ConfigManager.GetFellie(portalID, fellieID).COLOR));
                    name = name.Replace("%%type%%", TranslationManager.GetTranslation(ConfigManager.GetFellie(portalID, fellieID).TYPE));
                    pp.PresentName.text = name;

                    pp.ButtonText.text = TranslationManager.GetTranslation("summon");
                    pp.RedeemButton.onClick.AddListener(OnClickClose);

                    // The enclosure check comes first, so a missing enclosure shows that message
                    // even when the level is also too low; disabling the Button component stops
                    // clicks while the text is greyed with the disabled font and material.
                    if (!FellieManager.IsEnclosureAvailable(portalID))
                    {
                        pp.RedeemButton.enabled = false;
                        pp.ButtonText.text = TranslationManager.GetTranslation("missing_enclosure");
                        pp.ButtonText.color = Color.gray;
                        pp.ButtonText.font = disabledFontAsset;
                        pp.ButtonText.fontSharedMaterial = disabledMaterial;
                    }
                    else if (ConfigManager.GetFellie(portalID, fellieID).MIN_LEVEL > PlayerManager.Level)
                    {
                        pp.RedeemButton.enabled = false;
                        pp.ButtonText.text = TranslationManager.GetTranslation("insufficient_level");
                        pp.ButtonText.color = Color.gray;
                        pp.ButtonText.font = disabledFontAsset;
                        pp.ButtonText.fontSharedMaterial = disabledMaterial;
                    }
                    else
                    {
                        pp.RedeemButton.enabled = true;
                    }
                    break;
                case presentType.Resource:
                    pp.PresentIcon.sprite = SpriteTool.GetSprite("UI/Canvas Space/ProductionWindowIcons/Icon_" + tempPresent.ID.ToString());
                    // The label is the amount followed by the translated item name, for example "5
                    // " plus the name of item 12.
                    pp.PresentName.text = tempPresent.Amount.ToString() + " " + TranslationManager.GetTranslation(ConfigManager.GetItem(tempPresent.ID).NAME);
                    pp.ButtonText.text = TranslationManager.GetTranslation("redeem");
                    break;
                default:
                    // This removes the instantiated GameObject from the hierarchy and the list.
                    guiPresents.Remove(pp);
                    Destroy(pp.gameObject);
                    break;
            }
        }
    }
}
