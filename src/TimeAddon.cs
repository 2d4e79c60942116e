public static class TimeAddon
{
    public enum TimeFormatOptions
    {
        HoursMinutesSeconds
    }

    /// <summary>
    /// Formats seconds as "HH:MM:SS". With dropEmptyHours, times under an hour show as "MM:SS",
    /// as the pin timers do; without it the text keeps its width while it counts down.
    /// </summary>
    public static string ConvertSecondsToTimeString(int seconds, TimeFormatOptions format, bool dropEmptyHours)
    {
        System.TimeSpan time = System.TimeSpan.FromSeconds(seconds);
        if (dropEmptyHours && time.TotalHours < 1)
        {
            return string.Format("{0:D2}:{1:D2}", time.Minutes, time.Seconds);
        }
        return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)time.TotalHours, time.Minutes, time.Seconds);
    }
}
