namespace GarraLix.Services
{
    /// <summary>
    /// Names for the values the expense screens pass to the user's expense status lookups.
    /// </summary>
    public static class ObraVexExpFieldTexts
    {
        /// <summary>
        /// The approval stage asked of CanadianApprovalStatus. ARReady (1) is the status an expense
        /// takes when it is submitted and ready for approval; the core passes the same 1.
        /// </summary>
        public enum APPROVALSTATUS
        {
            ARReady = 1,
        }
    }
}
