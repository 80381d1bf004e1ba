/// <summary>
/// Formats clock and best-time texts.
/// </summary>
public static class TimeHelper
{
    /// <summary>
    /// A time in hundredths of a second: 2000 gives "20.00", 6532 gives "1:05.32".
    /// </summary>
    public static string GetTimeString(int hundredths)
    {
        if (hundredths < 0)
            hundredths = 0;
        int minutes = hundredths / 6000;
        int seconds = (hundredths / 100) % 60;
        int rest = hundredths % 100;
        if (minutes > 0)
            return minutes + ":" + seconds.ToString("00") + "." + rest.ToString("00");
        return seconds + "." + rest.ToString("00");
    }

    /// <summary>
    /// Two numbers with a fixed two-digit second part, so the width stays the same inside the
    /// callers' mspace tag: (2, 5) gives "2:05"; with hundredths, (12, 3, true) gives "12.03".
    /// </summary>
    public static string GetMonospacedTimeString(int first, int second, bool hundredths = false)
    {
        if (first < 0)
            first = 0;
        if (second < 0)
            second = 0;
        return first + (hundredths ? "." : ":") + second.ToString("00");
    }
}
