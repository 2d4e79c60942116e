/// <summary>
/// Switches the blur of the world behind full-screen windows. The camera reads Enabled.
/// </summary>
public static class CameraBlur
{
    public static bool Enabled { get; private set; }

    public static void EnableBlur()
    {
        Enabled = true;
    }

    public static void DisableBlur()
    {
        Enabled = false;
    }
}
