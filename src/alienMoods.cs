/// <summary>
/// Moods of the tutorial alien, read as numbers from tutorial.json. Each value is also the index
/// of its alien object in GUITutorialOverlay.
/// </summary>
public enum alienMoods
{
    normal = 0,
    happy = 1,
    irritated = 2,
    checking = 3
}
