namespace GarraLix.Interfaces
{
    /// <summary>
    /// Names which contract object is being supplied or requested.
    /// </summary>
    public enum InterfaceObject
    {
        TimesheetUser,
        TimesheetData,
        LocalSQL,
        ServerSQL,
        TimesheetUI,
        TimesheetCaptions
    }
}
