/*
 * Exposes the current user's staff identity and the selected timesheet's id and date range; only
 * SelectedTimesheet can be set.
 */
using System;

namespace GarraLix.Interfaces
{
    public interface ITimesheetUser
    {
        int CurrentWeeksTimesheetID { get; }
        int SelectedTimesheet { get; set; }
        int TSStaffID { get; }
        DateTime SelectedTimesheetStartDate { get; }
        DateTime SelectedTimesheetEndDate { get; }

        string TSStaffRef { get; }

        int CanadianExpensesStyle { get; }
    }
}
