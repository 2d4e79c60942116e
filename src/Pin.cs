using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Speichert die Daten eines angeklickten Objekts in sich ab, dieses Objekt wird dann an der Position des 
/// angeclickten Objekts dargestellt, um z.B. auf eine Upgrade auswahl oder eine Produktionsabfrage zu führen.
/// </summary>
public class Pin : MonoBehaviour
{
    /// <summary>
    /// Building states a pin can show.
    /// </summary>
    public enum Status
    {
        getCustomers, // During this state of a pin the building waits for getting new customers, it appears and getts lost with time
        aktivatable,  // During this state of a pin the building is ready to get new customers
        running,      // During this state of a pin the building it trys to make some money   
        broken        // During this state of a pin the house has been destroyed by a customer 
    }

    /// <summary>
    /// Filled only by GetButtons. DeactivateButtons and ActivateButtons need GetButtons to have run
    /// first.
    /// </summary>
    private Button[] pinButtons;

    /// <summary>
    /// Wird bei der Instanzierung auf true gesetzt. Wenn das Haus hochgeladen wurde wird IgnoreGlobalShowHide
    /// deaktiviert, wenn ein Haus akiviert wird, wird IgnoreGlobalShowHide wieder aktiviert sofern
    /// es nicht bereits aktiv ist. Sobald ein Pin im IgnoreGlobalShowHide Modus ist werden bei Klick auf AppCore.View.Tilemap
    /// alle Pins ausgeblendet, ausser diese und geklickte IgnoreGlobalShowHide Pins.
    /// IgnorGlobalShowHideBuildings wird bei einem Klick auf AppCore.View.Tilemap 
    /// wieder deaktiviert.
    /// </summary>
    public bool IgnoreGlobalShowHide { get; set; }

    [HideInInspector]
    public Image Image { get; set; }

    [HideInInspector]
    public Button Button { get; set; }

    [HideInInspector]
    public Text Text { get; set; }
    
    public Status PinStatus { get; set; }

    public float DistanceToCamera { get; set; }
    
    /// <summary>
    /// Um ein Building zu wählen muss der Pin sichtbar sein, wenn Rechecks der Frustum Culling durchführt
    /// wird PotentiallyVisible auf true gesetzt um einen unnötigen SetActive(true) Befehl zu sparen.
    /// </summary>
    public bool PotentiallyVisible { get; set; }

    public Transform ObjectTransform { get; set; }

    internal Animator PinAnimator { get; set; }

    /// <summary>
    /// Changes Button Image, the Steered Method and the Text. Use only before Calling SetPositions.
    /// </summary>
    /// <param name="newImage">New ButtonImage</param>
    /// <param name="newCall">Void Method to which the Button should Steer when clicking on it</param>
    /// <param name="newText">New Text for Button for choices</param>
    public virtual void ChangePin(Sprite newImage = null, UnityAction newCall = null, string newText = null)
    {
        if (newImage != null)
        {
            Button.image.sprite = newImage;
        }
        if (newCall != null)
        {
            Button.onClick.RemoveAllListeners();
            Button.onClick.AddListener((newCall));
        }
        if (newText != string.Empty && newText != null)
        {
            this.Button.GetComponentInChildren<Text>().text = newText;
        }
    }

    /// <summary>
    /// Each SetAs method swaps the normal sprite and sets only the pressed sprite. Other transition
    /// sprites are reset to none by the new SpriteState.
    /// </summary>
    public void SetAsHarvestPin()
    {
        Image.sprite = SpriteTool.GetSprite("UI/Canvas Space/Pins/SimplePinParts/pinHarvest");
        SpriteState ss = new SpriteState();
        ss.pressedSprite = SpriteTool.GetSprite("UI/Canvas Space/Pins/SimplePinParts/pinHarvestPressed");
        Button.spriteState = ss;
    }

    public void SetAsTreeHarvestPin()
    {
        Image.sprite = SpriteTool.GetSprite("UI/Canvas Space/Pins/SimplePinParts/pinHarvestTree");
        SpriteState ss = new SpriteState();
        ss.pressedSprite = SpriteTool.GetSprite("UI/Canvas Space/Pins/SimplePinParts/pinHarvestTreePressed");
        Button.spriteState = ss;
    }

    public void SetAsProductCollectionPin()
    {
        Image.sprite = SpriteTool.GetSprite("UI/Canvas Space/Pins/SimplePinParts/pinCollectProduction");
        SpriteState ss = new SpriteState();
        ss.pressedSprite = SpriteTool.GetSprite("UI/Canvas Space/Pins/SimplePinParts/pinCollectProductionPressed");
        Button.spriteState = ss;
    }

    public void SetAsRemoveObstaclePin()
    {
        Image.sprite = SpriteTool.GetSprite("UI/Canvas Space/Pins/SimplePinParts/pinRemoveObstacle");
        SpriteState ss = new SpriteState();
        ss.pressedSprite = SpriteTool.GetSprite("UI/Canvas Space/Pins/SimplePinParts/pinRemoveObstaclePressed");
        Button.spriteState = ss;
    }
   

    /// <summary>
    /// Destrys this GameObject and its Script. Needed for not glitching
    /// </summary>
    public void DestroyYourself(float time = 0.01f)
    {
        PinManager.pinRects.Remove(GetComponent<RectTransform>());
        PinManager.PinList.Remove(this);
        PinManager.FelliePinList.Remove(this as FelliePin);
        Destroy(gameObject, time);
    }

    /// <summary>
    /// Requires an Image, Button and Animator on the same GameObject. Subclasses override this and
    /// must call base.Awake first.
    /// </summary>
    public virtual void Awake()
    {
        Text = GetComponentInChildren<Text>();
        Image = GetComponent<Image>();
        Button = GetComponent<Button>();
        PinAnimator = GetComponent<Animator>();

        PotentiallyVisible = true;
        // A new pin starts visible, both in its flag and in its animator.
        PinAnimator.SetBool("isVisible", true);
    }

    public void GetButtons()
    {
        pinButtons = GetComponentsInChildren<Button>(true);
    }

    public void DeactivateButtons()
    {
        foreach(Button button in pinButtons)
        {
            button.enabled = false;
        }
    }

    public void ActivateButtons()
    {
        foreach (Button button in pinButtons)
        {
            button.enabled = true;
        }
    }
}
