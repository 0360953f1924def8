namespace GarraLix.Interfaces
{
    /// <summary>
    /// Values of the user's time entry style that hold time as hours. Timesheets.DecimalHoursToString
    /// shows 0 as hours and minutes and 3 as decimal hours; 1 and 4 are time units.
    /// </summary>
    public enum TimeEntryStyle
    {
        tesHours58 = 0,
        tesHours53 = 3
    }
}
