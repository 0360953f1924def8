/*
 * Numbers each employee preference with a fixed integer id. Most members take the previous value
 * plus one, while explicit values start new blocks and leave unused ids such as 30, 40, 46 to 49
 * and 67 to 79. The last five members are aliases that reuse an earlier member's value, so two
 * names can denote one preference.
 */
namespace GarraLix.Interfaces
{
    public enum  EmployeePreference 
    {
        DefaultGridView = 1,
        ClientFields, 
        JobFields, 
        InitialTimesheetDate,
        DateHeaderFormat,
        TimesheetHistoryPeriods, 
        ColourTimesheetErrors, 
        ColourTimesheetChargeable, 
        ColourTimesheetNonChargeable,
        DefaultTransactionType,
        ShowOwnershipDetails,
        ShowJobBalances,
        DaysForBuildingPortfolio,
        ShowWoktypeColumn,
        ColourAlternateLines,
        ShowWeekendsInGridView,
        StarDashboardURL,
        ScrollDropdownsWithinFields, 
        HighlightActiveCell,
        ShowSIP9JobColumn,
        ShowStatusInGridView,
        UseEnterKeyToNavigateCells,
        DeleteLinkedExpenses,
        AutoSaveToLocalDatabase,
        ShowGridTextrefColumns,
        SearchTextDefaultIsContains,
        ShowApprovedInItalics,
        DefaultToExpensesTab,
        RemainOnCurrentTab,
        /// <summary>
        /// RemainOnCurrentTab falls on 29, so the explicit 31 leaves 30 unassigned.
        /// </summary>
        UseDefaultPrinter = 31,
        SelectTimesheetTextForJobs,
        HideDayInTimesheetList,
        RefreshMasterDataOnLoad,
        ExpenseReceiptStartFolder,
        InitialTimesheetPeriod,
        ChooseWeekToCopyTo,
        DisableReceiptsFolderCheck,
        ReceiptsFolderOnLan,

        /// <summary>
        /// ReceiptsFolderOnLan is 39, so 40 is unused and this block runs from 41 to 45.
        /// </summary>
        PMSJobVarianceColour1Red = 41,
        PMSJobVarianceColour2Yellow,
        PMSPrefixNchDescWithJob,
        PMSAutoSelectIOJobOffice,
        PMSOrderNchByJobNumber,
        /// <summary>
        /// Jumps from 45 to 50, and ColourReadyToApproveButton ends this block at 52.
        /// </summary>
        PMSForWindowsShortcut = 50,
        HideAwardsSubmitted,
        ColourReadyToApproveButton,

        /// <summary>
        /// The diary view block runs from 60 to 66, with DiaryViewCoreTimeStart at 65 and
        /// DiaryViewCoreTimeEnd at 66.
        /// </summary>
        DiaryViewTimeSlot = 60,
        DiaryViewColorNonWorkingTime,
        DiaryViewColorWorkingTime,
        DiaryViewColorHoliday,
        DiaryViewColorAllDayEvent,
        DiaryViewCoreTimeStart,
        DiaryViewCoreTimeEnd,
        /// <summary>
        /// ValidationFrequency follows at 81.
        /// </summary>
        ChargeAccountAutoComplete = 80,
        ValidationFrequency,

        /// <summary>
        /// This block counts on without gaps from 100 to EnableOldTSCPeriodSelect at 132, so the
        /// explicit 133 below matches the next implicit value.
        /// </summary>
        UseJobtypeFlagsForNonchargeable = 100,
        DisableExpenseEntry,
        ShowNegativeTotalsInBrackets,
        HideRateDisplay,
        DisableSelectAllForApproval,
        NavigatorJobDescriptionDisplay,
        AlwaysShowRateValue,
        UpdateRTAApproveOption,
        DisableYourDetailsBox,
        TimeTextRequired,
        ExpenseTextRequired,
        HideNonChargeableJobs,
        GoOfflineOnConnectionProblem,
        IntegerTimeUnitsOnly,
        CompactLocalDBOnExit,
        FreeUpMemoryOptions,
        ExpensePostingDateValidation,
        OnlyApproveNonTSCWithoutErrors,
        AsteeVersionControl,
        AsteeTimers,
        AllowLocalZeroAmountSave,
        AlwaysHideDailyTSCWeekends,
        ShowTimesheetPeriodNumber,
        ReclaimZeroUnitRateExpenses,
        BenefitEnquirySortOrder,
        RefreshJobsForClient,
        DisableTimesheetSyncBeforeLoad,
        ExpenseAmountsInGrid,
        ShowClientDetailsForNonChargeable,
        DisableNewRefreshMasterData,
        EnableUserRefreshMasterDataOnLoad,
        EnableOldNonTSCApprovals,
        EnableOldTSCPeriodSelect,

        MibeMexDisableExpenseApproval = 133,
        MibeMexCheckSatSunStaffFlag,
        MibeMexCheckHolidayStaffFlag,
        MibeMexDisableExcelExport,
        MibeMexHideChargeableSummaryRows,
        MibeMexDisableSummaryVisualMods,

        /// <summary>
        /// This value and later explicit ones such as 144, 148, 158 and 169 equal what the implicit
        /// count would give. Stating them keeps these ids fixed if members above are added or
        /// removed.
        /// </summary>
        DisableStandardEntryThread  = 139,
        DisableSingleCreditCardColumn,

        AsteeTimersRoundingInSeconds = 141,
        AsteeTimersMinimumTimeInSeconds ,
        DisableStandardEntries,
        DefaultSingleStageOnly  = 144,

        /// <summary>
        /// Each column order preference takes three consecutive ids, for example 145, 146 and 147
        /// for the time grid.
        /// </summary>
        ForceTimeGridColumnOrder = 145, 
        ForceTimeGridColumnOrder_extra1, 
        ForceTimeGridColumnOrder_extra2,

        ForceExpenseGridColumnOrder = 148, 
        ForceExpenseGridColumnOrder_extra1, 
        ForceExpenseGridColumnOrder_extra2,

        ForceCCExpenseGridColumnOrder = 151, 
        ForceCCExpenseGridColumnOrder_extra1, 
        ForceCCExpenseGridColumnOrder_extra2,

        CreditCardApproveAtDetailLevel = 154,

        /// <summary>
        /// Continues from 154 with 155, 156 and 157.
        /// </summary>
        ExpenseReceiptBrowseCommand,
        StageDecriptionForZeroID,
        BypassProcessingOptions,

        WaitCursorOnExpenseSubmit = 158,

        DisableJobDefaultState,
        ShowStaffDefaultInJobStateDropdown,

        DiaryViewOptions = 161,
        EnforceHighestRate,
        ChargeAcountMergeFormat,
        AutoSubmitAwards,
        DiaryViewForceDecimalUnitsToTimeSlotInterval,
        DiaryViewTooltipInitialDelayMS,
        DiaryViewTooltipDisplayTimeMS,
        DiaryViewAllDayEventForNullTime,

        CopyToCurrentTimesheetOptions = 169,
        ShowJobEntity,
        DisableStandardEntryPublicHoldays,

        ExtraSearchColumns = 172,
        DisableEditApprovedText,
        DropdownAutoResizeRowCount,
        /// <summary>
        /// ObraVexPreferenceList is 175 and ObraVexStartTimeRequired is 176.
        /// </summary>
        ObraVexPreferenceList, 
        ObraVexStartTimeRequired,
        /// <summary>
        /// Nonzero when an expense must be on a job. 178 and 179 are the mobile home buttons and
        /// the number of past timesheets held locally.
        /// </summary>
        ExpenseMandateJob = 177,

        /// <summary>
        /// The mobile screens' names for preferences above. ObraVexPreferenceList's default
        /// '4,36,176,10,179,14,65,34' lists the preferences the mobile app offers.
        /// </summary>
        AllowStageSelection = DefaultSingleStageOnly,
        /// <summary>
        /// An alias has the same value as its target, so a switch cannot use both names as case
        /// labels, and Enum.ToString on a shared value may return either name.
        /// </summary>
        ShowStartTime = ObraVexStartTimeRequired,
        TimeTableInterval = DiaryViewTimeSlot,
        CoreTimesheetWorkdayStart = DiaryViewCoreTimeStart,
        /// <summary>
        /// Shares 14 with ShowWoktypeColumn, so checks on either name read the same setting.
        /// </summary>
        JobstageIdIsMandatory = ShowWoktypeColumn,
    }
}
