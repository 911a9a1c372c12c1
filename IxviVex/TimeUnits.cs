namespace IxviVex
{
    /// <summary>
    /// Units of time that ActLibrary.getTimeUnit reads from their names ("WEEKS" for weeks).
    /// </summary>
    public enum TimeUnits
    {
        SECONDS,
        MINUTES,
        HOURS,
        DAYS,
        WEEKS,
        MONTHS,
        YEARS
    }
}
