using System;
using Newtonsoft.Json;

/// <summary>
/// One running or finished production of a building slot, or the cycle of a deco. Saved under
/// "productions" and "decoProductions"; the building and pin are not saved and are looked up again
/// by ProductionBuildingID after loading.
/// </summary>
public class BasicProduction
{
    public enum ProductionState
    {
        activatable,
        running,
        finished,
        broken
    }

    public BasicProduction()
    {
    }

    /// <summary>
    /// Copies every value, so a save can serialize a snapshot while play goes on.
    /// </summary>
    public BasicProduction(BasicProduction production)
    {
        ProductionBuildingID = production.ProductionBuildingID;
        ReferenceBuilding = production.ReferenceBuilding;
        ReferencePin = production.ReferencePin;
        CurrentProductionState = production.CurrentProductionState;
        ProductionCycles = production.ProductionCycles;
        StartTime = production.StartTime;
        ProductionTime = production.ProductionTime;
        ProductionCounter = production.ProductionCounter;
        ProducedResource = production.ProducedResource;
        ProducedAmount = production.ProducedAmount;
        productionSlot = production.productionSlot;
        FoodOrFellie = production.FoodOrFellie;
    }

    /// <summary>
    /// UniqueBuildingID of the building that produces.
    /// </summary>
    public uint ProductionBuildingID { get; set; }

    [JsonIgnore]
    public BaseBuilding ReferenceBuilding { get; set; }

    [JsonIgnore]
    public DecoPin ReferencePin { get; set; }

    public ProductionState CurrentProductionState { get; set; }

    /// <summary>
    /// Cycles left for trees and decos; -1 for every other production.
    /// </summary>
    public int ProductionCycles { get; set; }

    public DateTime StartTime { get; set; }

    /// <summary>
    /// Total duration in seconds.
    /// </summary>
    public double ProductionTime { get; set; }

    /// <summary>
    /// Seconds left.
    /// </summary>
    public double ProductionCounter { get; set; }

    public int ProducedResource { get; set; }

    public short ProducedAmount { get; set; }

    public int productionSlot { get; set; }

    /// <summary>
    /// True for food, false for fellie goods.
    /// </summary>
    public bool FoodOrFellie { get; set; }
}
