/*
 * Writes a value as whole minutes plus one-decimal seconds, splitting at 60.
 */
namespace XmlHtmlFormatter
{
    internal class TimeFormatter
    {
        static internal string FormatDuration(double millis)
        {
            int minutes = ((int)millis) / 60;
            double seconds = millis % 60;
            if (minutes > 0)
            {
                // Seconds pad to two digits after the minutes, so 125.5 gives 2m05.5.
                return minutes + "m" + seconds.ToString("00.0");
            }
            return seconds.ToString("0.0");
        }
    }
}
