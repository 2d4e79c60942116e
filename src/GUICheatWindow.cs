/*
 * Window of input fields: opening it shows the current target frame rate and clears most of the
 * other fields, and the resource button reads an ID and an amount from two fields and passes them
 * to ProductionManager.AddToStorages.
 */
using UnityEngine;
using TMPro;

public class GUICheatWindow : GUIBaseWindow
{
    [SerializeField]
    private TMP_InputField inputFPS;
    [SerializeField]
    private TMP_InputField inputPoints;
    [SerializeField]
    private TMP_InputField inputLevel;
    [SerializeField]
    private TMP_InputField inputMoney;
    [SerializeField]
    private TMP_InputField inputPremium;
    [SerializeField]
    private TMP_InputField inputVisitorPoints;
    [SerializeField]
    private TMP_InputField inputVisitor;
    [SerializeField]
    private TMP_InputField inputResourceID;
    [SerializeField]
    private TMP_InputField inputResourceAmount;

    public void OnClickSetFPS()
    {
    }

    public void OnClickAddPoints()
    {
    }

    public void OnClickAddVisitorPoints()
    {
    }

    public void OnClickAddVisitors()
    {
    }

    public void OnClickSetLevel()
    {
    }

    public void OnClickAddMoney()
    {
    }

    public void OnClickAddPremium()
    {
    }

    public void OnClickAddResource()
    {
        // Both fields must be non-empty before parsing; int.Parse still throws on text that is not
        // a whole number or lies outside the int range, such as "abc" or "99999999999".
        if (!string.IsNullOrEmpty(inputResourceID.text) && !string.IsNullOrEmpty(inputResourceAmount.text))
        {
            int id = int.Parse(inputResourceID.text);
            int amount = int.Parse(inputResourceAmount.text);

            ProductionManager.AddToStorages(id, amount);
        }
    }

    public void OnClickDeleteSavegame()
    {
    }

    public override void Open()
    {
        base.Open();
        // Application.targetFrameRate is -1 when the platform default applies, so the field may
        // show "-1"; the other listed fields start empty on each opening.
        inputFPS.text = Application.targetFrameRate.ToString();
        inputLevel.text = string.Empty;
        inputMoney.text = string.Empty;
        inputPoints.text = string.Empty;
        inputPremium.text = string.Empty;
        inputResourceID.text = string.Empty;
        inputResourceAmount.text = string.Empty;
    }
}
