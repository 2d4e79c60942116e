/// <summary>
/// Background stages of a production slot, as indexes into ProductionSlotParts.BackgroundImages
/// (0 free and 1 preview are used by number only).
/// </summary>
public enum ResourceStates
{
    ProducingNotFinished = 2,
    FinishedProducing = 3,
    BackgroundImagesAmount = 4
}
