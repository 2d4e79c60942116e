using UnityEngine;

/// <summary>
/// A building placed on the island grid. Its footprint (Size, RayCastBaseAnchor, NeighbourCode,
/// ShiftXorZ), Moveable and its parts (animator, PinTransform, shadowOrUnderground, the slots of
/// Fields) come with the prefab; ids, slots and levels are set when it is spawned or loaded.
/// </summary>
public class BaseBuilding : MonoBehaviour
{
    public int BuildingID;
    public uint UniqueBuildingID;
    public bool Broken;
    public int ShopCategory;

    public Vector2 Size;
    public Vector3 RayCastBaseAnchor;
    public int[] NeighbourCode;
    public bool ShiftXorZ;
    public bool Moveable;

    // Only the field building (22) uses these: -1 marks an empty field slot.
    public int[] FieldIDs;
    public GameObject[] Fields;

    public int[] producedResources;
    // 0 free, 1 running, 2 finished, 3 locked.
    public byte[] ProductionSlots;
    public int UpgradeLevel;

    public GameObject shadowOrUnderground;
    public Animator animator;
    public Transform PinTransform;

    private MeshRenderer placementMesh;

    public Pin Pin { get; set; }

    /// <summary>
    /// Shows the placement base under the building, green where it may be placed, red where not.
    /// </summary>
    public void ColorBaseAccordingToCellFreedom(bool free)
    {
        placementMesh.enabled = true;
        placementMesh.material.color = free ? Color.green : Color.red;
    }

    public void HideColorMesh()
    {
        placementMesh.enabled = false;
    }

    /// <summary>
    /// The placement base is a child named "BuildingPlacementMesh(Clone)", which BuildingManager
    /// finds to keep it on the ground while the building is selected.
    /// </summary>
    private void Awake()
    {
        placementMesh = Instantiate(CachedResources.Load<MeshRenderer>("World/Basics/BuildingPlacementMesh"), transform);
        placementMesh.enabled = false;
    }
}
