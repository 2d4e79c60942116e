/// <summary>
/// Ids of the game's own icons in the right bar. GUILevelUp and GUITimeChallenge use the time
/// challenge icon as the literal 2.
/// </summary>
public static class eIngameIcon
{
    public const int Time = 2;
}
