/// <summary>
/// Ids of the payment icons in the right bar (prefabs "UI/Canvas Space/Misc/Icon_" + id).
/// UIMainRight takes them as ints. Id 2 is the time challenge icon, eIngameIcon.Time.
/// </summary>
public static class IconTypes
{
    public const int FIRST_PAYMENT = 0;
    public const int START_PACKAGE = 1;
}
