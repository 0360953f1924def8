namespace GarraLix.Interfaces
{
    /// <summary>
    /// ITimesheetCaptions defines the interface that the application requires to get captions
    /// </summary>
    public interface ITimesheetCaptions
    {
        /// <summary>
        /// Later overloads add a category and the caption currently in use as extra context for the
        /// lookup.
        /// </summary>
        string MapCaption(string captionName);
        string MapCaption(string captionName, string category);
        string MapCaption(string captionName, string category, string currentCaption);
    }
}
