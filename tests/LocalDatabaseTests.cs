/*
 * Builds the core's local database from nothing under a new HOME and round-trips one time entry
 * through NewEntryView. It first checks where the database lives and its schema version. It then
 * seeds a user and a system row, logs in offline and saves an entry on the third day of the week.
 * Finally it reopens that entry by its WIPID.
 */
using System;
using System.IO;
using GarraLix.Database;
using GarraLix.Services;
using GarraLix.ViewModels;
using Xunit;

namespace Tests
{
    [Collection("Timesheets")]
    public class LocalDatabaseTests
    {
        /// <summary>
        /// Started on an empty data folder, the core builds its encrypted schema; a time entry saved
        /// through the entry screen's insert is read back through its select.
        /// </summary>
        [Fact]
        public void NewTimesheetsBuildsTheSchemaAndATimeEntryIsReadBack()
        {
            // On Linux the Personal folder is $HOME/Documents.
            string home = Path.Combine(Path.GetTempPath(), "localdatabasetests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
            // Closing the open connection and clearing its string makes the next Timesheets
            // construction create a new database under the new HOME.
            PmsSqliteDB.ForceCloseLocalConnection();
            PmsSqliteDB.localConnect = "";

            new Timesheets();
            PmsSqliteIO local = Timesheets.PELNELINLocalSQL;
            // The connection string is Data Source= followed by the file path, which must lie in
            // the new Documents folder.
            Assert.StartsWith(Path.Combine(home, "Documents"), PmsSqliteDB.localConnect.Substring("Data Source=".Length));
            // A freshly built database records schema version 35.
            Assert.Equal(35, Convert.ToInt32(local.SelectScalar("select Version from PELNELINLocalDBVersion")));

            local.ExecuteNonQuery("insert into logindata (PELNELINLogin, StaffID, [Password], TSCapplies, PrivPostTime) values (?,?,?,?,?)", "TIMETEST", 9801, "", 0, 1);
            local.ExecuteNonQuery("insert into PELNELINUserDetails (StaffID, DefaultStateID) values (?,?)", 9801, 0);
            local.ExecuteNonQuery("insert into PELNELINSystem (FirmID) values (?)", 1);
            PmsServerIO._AccessKey.AccessToken = "local-database-test";
            Timesheets.CurrentUser.Login("TIMETEST", "", "offline");
            DateTime monday = new DateTime(2026, 12, 14);

            NewEntryView entry = new NewEntryView(9801, monday, monday.AddDays(6), 0, "0", "0", monday.AddDays(2));
            // The new row's WIPID is read before saving; it is the key the second view is opened
            // with.
            int wipID = Convert.ToInt32(entry.GetColumn(0, "tt_WIPID"));
            entry.SetColumn(0, "tt_Units", 7.5m);
            entry.SetColumn(0, "tt_Detail", "Audit fieldwork");
            entry.SaveData();

            NewEntryView saved = new NewEntryView(9801, monday, monday.AddDays(6), wipID, "0", "0");
            Assert.Equal((7.5m, "Audit fieldwork", monday.AddDays(2)),
                (Convert.ToDecimal(saved.GetColumn(0, "tt_Units")), saved.GetColumn(0, "tt_Detail"), Convert.ToDateTime(saved.GetColumn(0, "tt_TSDay"))));
        }
    }
}
