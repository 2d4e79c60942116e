/*
 * Plain holder linking an enclosure's index, its production building's unique ID and its portal
 * state.
 */
using UnityEngine;

public class FellieEnclosureData
{
    public int ID { get; set; }

    public uint ProductionBuildingID { get; set; }

    public FelliePortalData PortalData { get; set; }
}
