/// <summary>
/// Ids of the game's own icons in the right bar. GameManager, GUILevelUp and GUITimeChallenge
/// show and hide the time challenge icon by it.
/// </summary>
public static class eIngameIcon
{
    public const int Time = 2;
}
