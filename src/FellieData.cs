/*
 * Plain record of one creature: the portal and enclosure it belongs to, its ID, level and
 * experience, the item it requests and how many, and its production state with the end time.
 */
using System;

public class FellieData
{
    public enum FellieDataState
    {
        Idle = 0,
        WaitingForItems,
        RunningProduction,
        FinishedProduction
    }

    public int EnclosureID { get; set; }

    public int PortalID { get; set; }

    public int Experience { get; set; }

    public int Level { get; set; }

    public int ID { get; set; }

    public int RequestedItemID { get; set; }

    public int RequestedItemCount { get; set; }

    public FellieDataState StateOfProduction { get; set; }

    public DateTime ProductionEndTime { get; set; }
}
