using UnityEngine;

/// <summary>
/// Saved state of one placed building, stored under "buildings" keyed by list index.
/// </summary>
public class BuildingData
{
    public int BuildingID { get; set; }

    public uint ProductionBuildingID { get; set; }

    public int ShopCategory { get; set; }

    public Vector3 Position { get; set; }

    public Quaternion Rotation { get; set; }

    public Vector3 RayCastBaseAnchor { get; set; }

    public bool ShiftXorZ { get; set; }

    public int[] NeighbourCode { get; set; }

    public Vector2 Size { get; set; }

    public bool Moveable { get; set; }

    public bool Broken { get; set; }

    public byte[] ProductionSlots { get; set; }

    public int UpgradeLevel { get; set; }

    /// <summary>
    /// Written for the field building (22) only.
    /// </summary>
    public int[] FieldIDs { get; set; }

    public int[] ProducedResources { get; set; }
}
