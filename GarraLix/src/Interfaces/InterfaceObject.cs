namespace GarraLix.Interfaces
{
    /// <summary>
    /// Names which contract object is being supplied or requested. The array in PELNELINInterface is
    /// sized from GenericData, so GenericData must stay the last member or later slots fall outside it.
    /// </summary>
    public enum InterfaceObject
    {
        TimesheetUser,
        TimesheetData,
        LocalSQL,
        ServerSQL,
        TimesheetUI,
        TimesheetCaptions,
        GenericData
    }
}
