/*
 * Builds the choices for an expense-type picker, either as a flat list or drilled down through up
 * to five category levels. A constructor loads the expense table through TimeLineEntry.CustomData
 * and filters it into pickerData, which Count, GetTitle and GetKey read. SetLevelFilters and
 * SetLevelFiltersForExpense record the chosen ID per level in levelFilters. LoadLevelDs queries
 * the local PELNELINExpenseLvl table for the entries under those choices, and GetLevelKey records
 * whether the picked entry has sub-levels. LevelExpenseID then narrows pickerData to one expense.
 * Several methods overwrite pickerData, so the flat accessors always show the latest filter.
 */
using System;
using System.Data;
using System.Collections.Generic;
using GarraLix.ViewModels;
using GarraLix.Services;
using static GarraLix.Services.Timesheets;

namespace GarraLix.ViewModels
{
    public class ExpensePickerView
    {
        /// <summary>
        /// Rows currently on offer; replaced by the constructors, LoadLevelDs, LevelExpenseID and
        /// SetLevelFiltersForExpense.
        /// </summary>
        private DataRow[] pickerData;
        private DataTable expensesData;
        /// <summary>
        /// Column indexes into a picker row: GetKey reads column 0 and GetTitle reads column 1.
        /// </summary>
        private int pickerKey;
        private int pickerDescription = 1;
        private DataSet levelDs;

        /// <summary>
        /// Index 0 holds the deepest level set so far, and indexes 1 to 5 hold the LvlID chosen at
        /// each level, with 0 meaning unset.
        /// </summary>
        private int[] levelFilters = new int[11];
        /// <summary>
        /// Level whose entries are cached in levelDs; -1 forces the next LoadLevelDs call to
        /// re-query.
        /// </summary>
        private int loadedDsLevel = -1;
        /// <summary>
        /// EntryType of the entry last read by GetLevelKey: 0 has no sub-levels, 1 has sub-levels,
        /// -1 means nothing picked since the last load.
        /// </summary>
        private int lastSelectedEntryType = -1;
        /// <summary>
        /// Set by SetLevelFiltersForExpense so the next LevelExpenseID treats the deepest restored
        /// level as final.
        /// </summary>
        private bool initialEntryTypeMatched = false;

        public ExpensePickerView()
            : base()
        {
            // Without a job, all expense types are loaded; rows with BackOfficeType 1 or Hide set
            // are dropped, and the rest are sorted by description.
            expensesData = TimeLineEntry.CustomData("EXPENSEMODULE", "EXPENSETYPES", "");
            pickerData = expensesData.Select("BackOfficeType <> 1 and Hide = 0", "ExpenseDesc ASC");
        }

        public ExpensePickerView(string ChargeTypeID, string JobID, string StageID, bool LocalAccess)
            : base()
        {
            int iJobID = 0;
            int iChargeTypeID = 0;

            try
            {
                // A job ID that cannot be converted falls back to 0, which later selects the
                // non-job list.
                iJobID = Convert.ToInt32(JobID);
            }
            catch
            {
                iJobID = 0;
            }

            try
            {
                int iStageID = Convert.ToInt32(StageID);
            }
            catch
            {
            }

            try
            {
                iChargeTypeID = Convert.ToInt32(ChargeTypeID);
                // Only CHARGEABLE and NON_CHARGEABLE are kept as given; any other number is chosen
                // from the job, so ChargeTypeID "7" with JobID "42" becomes CHARGEABLE, and with
                // no job it becomes NON_CHARGEABLE.
                switch (iChargeTypeID)
                {
                    case CHARGEABLE: //Charge to Job
                        break;

                    case NON_CHARGEABLE: //Non-Chargeable
                        break;

                    default:
                        if (iJobID > 0)
                            iChargeTypeID = CHARGEABLE;
                        else
                            iChargeTypeID = NON_CHARGEABLE;
                        break;
                }
            }
            catch {
                // A ChargeTypeID that cannot be converted is non-chargeable even when a job is
                // given.
                iChargeTypeID = NON_CHARGEABLE; //Non-Chargeable
            }

            try
            {
                // A positive job ID is passed through so the expense types come for that job.
                if (iJobID > 0)
                    expensesData = TimeLineEntry.CustomData("EXPENSEMODULE", "EXPENSETYPES", iJobID.ToString());
                else
                    expensesData = TimeLineEntry.CustomData("EXPENSEMODULE", "EXPENSETYPES", "");
            }
            catch {
                // If the load fails, the Select below throws on the null table and is caught too,
                // leaving pickerData null so Count returns 0.
                expensesData = null;
                pickerData = null;
            }

            try
            {
                // The NonChargeable column must match the resolved charge type: 1 for
                // non-chargeable, 0 otherwise.
                if (iChargeTypeID == NON_CHARGEABLE)
                    pickerData = expensesData.Select("NonChargeable = 1 and BackOfficeType <> 1 and Hide = 0", "ExpenseDesc ASC");
                else
                    pickerData = expensesData.Select("NonChargeable = 0 and BackOfficeType <> 1 and Hide = 0", "ExpenseDesc ASC");
            }
            catch
            {
                pickerData = null;
            }
        }

        public string GetTitle(int RowIndex)
        {
            string sRet = null;

            if (pickerData != null)
            {
                // An index at or past the end returns null instead of throwing.
                if (RowIndex < pickerData.Length)
                {
                    sRet = pickerData[RowIndex][pickerDescription].ToString();
                }
            }

            return sRet;
        }

        public int GetKey(int RowIndex)
        {
            int iRet = -1;

            if (pickerData != null)
            {
                if (RowIndex < pickerData.Length)
                {
                    // Returns -1 when there is no data or the index is past the end.
                    iRet = Convert.ToInt32(pickerData[RowIndex][pickerKey]) ;
                }
            }

            return iRet;
        }

        public int Count
        {
            get
            {
                int iRet = 0;

                if (pickerData != null)
                {
                    iRet = pickerData.Length;
                }
                return iRet;
            }
        }

        public int LevelIDEntered(int level)
        {
            int iRet = 0;

            // Only levels up to the deepest one set report an ID; for example, with
            // levelFilters[0] = 2, level 3 returns 0.
            if (level <= levelFilters[0])
            {
                iRet = levelFilters[level];
            }

            return iRet;
        }

        public void SetLevelFilters(int level, int levelID)
        {
            if (levelID > 0)
            {
                // A level is accepted when it is 1, the next level below the deepest, or an
                // already-set level (going back up); a jump such as setting level 5 at depth 3 is
                // ignored, as are IDs of 0 or less.
                if (level == 1 || level == levelFilters[0] + 1 || level <= levelFilters[0])
                {
                    levelFilters[0] = level;
                    levelFilters[level] = levelID;

                    // Clears every deeper choice up to index 6, so going back from depth 3 to
                    // level 2 with ID 25 leaves [2] = 25 and [3] onward 0.
                    while (level++ < 6)
                    {
                        levelFilters[level] = 0;
                    }
                }
            }
        }

        public void SetLevelFiltersForExpense(int ExpenseID)
        {
            if (ExpenseID > 0)
            {
                    // pickerData is replaced by the rows for this expense, whether or not exactly
                    // one matches.
                    pickerData = expensesData.Select(string.Format("ExpenseID = {0}", ExpenseID), "ExpenseDesc ASC, ExpenseID ASC");
                    if (pickerData.Length == 1)
                    {
                        // The level IDs are replayed in order; a zero ID is ignored by
                        // SetLevelFilters, and so are all later levels, so depth stops at the last
                        // level before the first zero.
                        SetLevelFilters(1, Convert.ToInt32(pickerData[0]["Lvl1ID"]));
                        SetLevelFilters(2, Convert.ToInt32(pickerData[0]["Lvl2ID"]));
                        SetLevelFilters(3, Convert.ToInt32(pickerData[0]["Lvl3ID"]));
                        SetLevelFilters(4, Convert.ToInt32(pickerData[0]["Lvl4ID"]));
                        SetLevelFilters(5, Convert.ToInt32(pickerData[0]["Lvl5ID"]));
                    }
                    // The flag is set even when no single row matched.
                    initialEntryTypeMatched = true;
            }
        }

        public int LevelCount(int level)
        {
            int iRet = 0;

            try
            {
                // Loads or reuses the entries for this level; any failure counts as zero entries.
                LoadLevelDs(level);
                if (levelDs != null && levelDs.Tables.Count == 1)
                {
                iRet = levelDs.Tables[0].Rows.Count;
                }
            }
            catch
            {
                iRet = 0;
            }

            return iRet;
        }

        public int LevelExpenseID()
        {
            int iRet = 0;

            try
            {
                // pickerData is rebuilt only after GetLevelKey has recorded a pick; otherwise the
                // current pickerData is judged as it stands.
                if (lastSelectedEntryType != -1)
                {
                    //Need to redo pickerData to reflect final selection
                    string sFilter = "";
                    int i;
                    // Builds an equality filter for each set level, stopping at the first unset
                    // one, so i ends at the first level not filtered.
                    for (i = 1; i <= levelFilters[0]; i++)
                    {
                        if (levelFilters[i] <= 0)
                        {
                            break;
                        }

                        if (i > 1)
                        {
                            sFilter += " and ";
                        }

                        sFilter += string.Format("Lvl{0}ID = {1}", i, levelFilters[i]);
                    }

                    if (i < 6)
                    {
                        // The level below the choices is constrained: for example, with 10 and 20
                        // chosen and a leaf picked, the filter is "Lvl1ID = 10 and Lvl2ID = 20 and
                        // Lvl3ID = 0".
                        if (lastSelectedEntryType == 0 || initialEntryTypeMatched) //No sub-levels (or using pretend sub-level)
                        {
                            sFilter += string.Format(" and Lvl{0}ID = 0", i);
                        }
                        else //Clicked on entry with sub-levels
                        {
                            sFilter += string.Format(" and Lvl{0}ID <> 0", i);
                        }
                    }

                    pickerData = expensesData.Select(sFilter, "ExpenseDesc ASC, ExpenseID ASC");
                    // LoadLevelDs also overwrites pickerData, so its cache is dropped to make the
                    // next level request query again.
                    loadedDsLevel = -1;
                    initialEntryTypeMatched = false;
                }

                // An expense ID is returned only when exactly one row matches; none or several
                // give 0, as does any exception.
                if (pickerData.Length == 1)
                {
                    iRet = Convert.ToInt32(pickerData[0]["ExpenseID"]);

                    if (lastSelectedEntryType != -1)
                    {
                        try
                        {
                            // The matched row's full level path replaces the user's choices.
                            levelFilters[1] = Convert.ToInt32(pickerData[0]["Lvl1ID"]);
                            levelFilters[2] = Convert.ToInt32(pickerData[0]["Lvl2ID"]);
                            levelFilters[3] = Convert.ToInt32(pickerData[0]["Lvl3ID"]);
                            levelFilters[4] = Convert.ToInt32(pickerData[0]["Lvl4ID"]);
                            levelFilters[5] = Convert.ToInt32(pickerData[0]["Lvl5ID"]);
                        }
                        catch
                        {
                        }

                        // Finds the depth by walking from level 1 to the first zero ID, clearing
                        // everything after it; IDs 10, 20, 0, 0, 0 give depth 2.
                        levelFilters[0] = 1;

                        while (levelFilters[0] < 6)
                        {
                            if (levelFilters[levelFilters[0]] == 0)
                            {
                                for (int i = levelFilters[0] + 1; i < 6; i++)
                                {
                                    levelFilters[i] = 0;
                                }
                                levelFilters[0]--;
                                break;
                            }
                            else
                            {
                                levelFilters[0]++;
                            }
                        }

                        // If all five levels are set, the walk ends at 6 and depth is clamped to
                        // 5.
                        if (levelFilters[0] > 5)
                            levelFilters[0] = 5;
                        // Reset so a repeated call without a new pick does not rebuild pickerData.
                        lastSelectedEntryType = -1;
                    }
                }
            }
            catch
            {
                iRet = 0;
            }

            return iRet;
        }

        public string GetLevelTitle(int level, int RowIndex)
        {
            string sRet = null;

            try
            {
                // -99 asks for the title of the chosen ID at this level, read from the local table
                // instead of the cached list; ">>" is added when deeper levels are chosen.
                if (RowIndex == -99) //Use last descendent rather than static load
                {
                    string sSQL = "select [Description] from PELNELINExpenseLvl where Lvl = ? and LvlID = ?";
                    sRet = Convert.ToString(PELNELINLocalSQL.SelectScalar(sSQL, level, levelFilters[level]));
                    if (level < levelFilters[0])
                    {
                        sRet += ">>";
                    }
                }
                else
                {
                    LoadLevelDs(level);
                    if (levelDs != null && levelDs.Tables.Count == 1)
                    {
                        // An index past the end returns null, while a failure returns an empty
                        // string.
                        if (RowIndex < levelDs.Tables[0].Rows.Count)
                        {
                            sRet = levelDs.Tables[0].Rows[RowIndex]["Description"].ToString();
                        }
                    }
                }
            }
            catch
            {
                sRet = "";
            }

            return sRet;
        }

        public int GetLevelKey(int level, int RowIndex)
        {
            int iRet = -1;

            try
            {
                LoadLevelDs(level);
                if (levelDs != null && levelDs.Tables.Count == 1)
                {
                    if (RowIndex < levelDs.Tables[0].Rows.Count)
                    {
                        // Records the row's EntryType so LevelExpenseID knows whether the pick has
                        // sub-levels; returns -1 past the end and 0 on failure.
                        iRet = Convert.ToInt32(levelDs.Tables[0].Rows[RowIndex]["LvlID"]);
                        lastSelectedEntryType = Convert.ToInt32(levelDs.Tables[0].Rows[RowIndex]["EntryType"]);
                    }
                }
            }
            catch
            {
                iRet = 0;
            }

            return iRet;
        }

        private void LoadLevelDs(int Level)
        {
            // Results are cached per level, so asking for another level discards the previous pick
            // type and entries.
            if (loadedDsLevel != Level)
            {
                lastSelectedEntryType = -1;
                loadedDsLevel = Level;
                levelDs = null;

                string filter = "";
                int i;
                // Filters on the choices above the requested level, stopping at the first unset
                // one; with Level 3 and only level 1 set to 10, the filter is "Lvl1ID = 10" and
                // level 2 is listed instead.
                for (i = 1; i < Level; i++)
                {
                    if (levelFilters[i] <= 0)
                    {
                        break;
                    }

                    if (i> 1)
                    {
                        filter += " and ";
                    }

                    filter += string.Format("Lvl{0}ID = {1}", i, levelFilters[i]);
                }

                // An empty filter selects every row, which is how level 1 lists all expense types.
                pickerData = expensesData.Select(filter, "ExpenseDesc ASC, ExpenseID ASC");

                if (pickerData != null && pickerData.Length > 0)
                {
                    string sLevelFilter = string.Format("Lvl{0}ID", i);
                    string sNextLevelFilter = string.Format("Lvl{0}ID", (i + 1));

                    string sLvlIDSubList = "";
                    string sLvlIDLastList = "";

                    foreach (DataRow row in pickerData)
                    {
                        // Wrapping each ID as ":id," lets Contains match whole IDs, so ":1," is
                        // not found inside ":11,".
                        string sLvlIDEntry = ":" + row[sLevelFilter].ToString() + ",";
                        bool bIsLast = true;

                        // An entry at level 5, or one whose next-level ID is empty or 0, ends the
                        // path; an ID can land in both lists if some expenses stop here and others
                        // go deeper.
                        if (i < 5) //Not last level
                        {
                            string sNextLvlID = row[sNextLevelFilter].ToString();
                            if ((!string.IsNullOrEmpty(sNextLvlID)) && Convert.ToInt32(sNextLvlID) > 0) //Sub-levels exist
                            {
                                bIsLast = false;
                            }
                        }

                        if (bIsLast)
                        {
                            if (!sLvlIDLastList.Contains(sLvlIDEntry))
                            {
                                sLvlIDLastList += sLvlIDEntry;
                            }
                        }
                        else
                        {
                            if (!sLvlIDSubList.Contains(sLvlIDEntry))
                            {
                                sLvlIDSubList += sLvlIDEntry;
                            }
                        }
                    }

                    string SQL = "";
                    List<object> sqlArgs = new List<object>();
                    // Length above 1 means at least one ID was collected; colons are stripped and
                    // the trailing comma trimmed before the list becomes placeholders.
                    if (sLvlIDLastList.Length > 1)
                    {
                        sLvlIDLastList = sLvlIDLastList.Replace(":", "");
                        SQL = "select Lvl, LvlID, Description, 0 as EntryType from PELNELINExpenseLvl where Lvl = " + Convert.ToString(i) + 
                            " and LvlID in (" + ToInListParameters(sLvlIDLastList.Substring(0, sLvlIDLastList.Length - 1), sqlArgs) + ") ";
                    }
                    if (sLvlIDSubList.Length > 1)
                    {
                        if (SQL != "")
                        {
                            SQL += " UNION ALL ";
                        }

                         sLvlIDSubList = sLvlIDSubList.Replace(":", "");
                        // Entries with sub-levels get ">>" appended to their description and
                        // EntryType 1; their parameters follow the leaf ones in sqlArgs, in the
                        // same order as their placeholders in the UNION ALL.
                        SQL += "select Lvl, LvlID, [Description] || '>>' as Description, 1 as EntryType from PELNELINExpenseLvl where Lvl = " + Convert.ToString(i) + 
                            " and LvlID in (" + ToInListParameters(sLvlIDSubList.Substring(0, sLvlIDSubList.Length - 1), sqlArgs) + ") ";
                    }

                    if (SQL != "")
                    {
                        SQL += " ORDER BY [Description] ASC, LvlID ASC";
                        // levelDs stays null when no expense matched the filter.
                        levelDs = PELNELINLocalSQL.SelectDataSet(SQL, sqlArgs.ToArray());
                    }
                }
            }
        }

        private void ObsoleteLoadLevelDs(int Level)
        {
            // Same filtering as LoadLevelDs, but it lists each distinct ID once, with all columns,
            // no EntryType or ">>" marker, and without resetting lastSelectedEntryType.
            if (loadedDsLevel != Level)
            {
                loadedDsLevel = Level;
                levelDs = null;

                string filter = "";
                int i;
                for (i = 1; i < Level; i++)
                {
                    if (levelFilters[i] <= 0)
                    {
                        break;
                    }

                    if (i > 1)
                    {
                        filter += " and ";
                    }

                    filter += string.Format("Lvl{0}ID = {1}", i, levelFilters[i]);
                }

                pickerData = expensesData.Select(filter, "ExpenseDesc ASC, ExpenseID ASC");

                if (pickerData != null && pickerData.Length > 0)
                {
                    string sFilter = string.Format("Lvl{0}ID", i);
                    string sLvlIDList = "";

                    foreach (DataRow row in pickerData)
                    {
                        string sLvlIDEntry = ":" + row[sFilter].ToString() + ",";
                        if (!sLvlIDList.Contains(sLvlIDEntry))
                        {
                            sLvlIDList += sLvlIDEntry;
                        }
                    }

                    if (sLvlIDList.Length > 1)
                    {
                        sLvlIDList = sLvlIDList.Replace(":", "");
                        List<object> sqlArgs = new List<object>();
                        string SQL = "select * from PELNELINExpenseLvl where Lvl = " + Convert.ToString(i) + " and LvlID in (" + ToInListParameters(sLvlIDList.Substring(0, sLvlIDList.Length - 1), sqlArgs) + ") ORDER BY [Description] ASC, LvlID ASC";
                        levelDs = PELNELINLocalSQL.SelectDataSet(SQL, sqlArgs.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Turns a comma-separated list into one "?" per item and appends matching values to
        /// sqlArgs; for example, "10,20" gives "?, ?" with arguments 10 and 20, while items that
        /// cannot be parsed are passed as strings.
        /// </summary>
        private static string ToInListParameters(string idList, List<object> sqlArgs)
        {
            string placeholders = "";

            foreach (string id in idList.Split(','))
            {
                if (placeholders != "")
                {
                    placeholders += ", ";
                }

                placeholders += "?";

                int iID;
                if (int.TryParse(id, out iID))
                    sqlArgs.Add(iID);
                else
                    sqlArgs.Add(id);
            }

            return placeholders;
        }
    }
}
