/*
 * Holds one portal's state: owning enclosure, portal ID, round timing, requested items and the
 * per-slot spawn chances.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FelliePortalData
{
    public int CurrentRound { get; set; }

    public int EnclosureID { get; set; }

    public DateTime NextRoundStartTime { get; set; }

    public int PortalID { get; set; }

    public int RequestedItemCount { get; set; }

    public int RequestedItemID { get; set; }

    public List<int> RequestedItemPool { get; set; }

    public List<float> SlotChances { get; set; }
}
