/*
 * Runs the core's web-service client and sign-in against a test service hosted in this process.
 * Each test gets its own port and, unless one is given, its own data folder. SignIn points every
 * address setting at the service and gets a token. It then constructs Timesheets over an erased
 * local database, so what the tests find there came from this sign-in. Other tests call
 * PmsServerIO directly: one restarts the service over the same folder, one uploads a receipt under
 * a small request limit.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using GarraLix.Database;
using GarraLix.Services;
using Server;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs that need the web service, run through the core's own code against the stand-in
    /// service started in this process on a loopback port.
    /// </summary>
    [Collection("Timesheets")]
    public class ServerTests
    {
        /// <summary>
        /// Binding port 0 lets the system pick a free loopback port, which is read and then
        /// released for the service to take. The 4194304-byte limit is the default request length
        /// passed on to ServerHost.Start.
        /// </summary>
        private static ServerHandle StartServer(int maxRequestLength = 4194304, string folder = null)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return ServerHost.Start(port, folder ?? Path.Combine(Path.GetTempPath(), "servertests-" + Guid.NewGuid().ToString("N")), maxRequestLength);
        }

        // As the app signs in: a token for the account, then the staff member's login through Timesheets.
        private static void SignIn(ServerHandle server, string email, string password, string staffRef)
        {
            // The service address is held in three places: the core's service name, its settings
            // and the client's static. All three are set.
            Timesheets.ServerServiceName = server.BaseAddress;
            Timesheets.Settings.ServerURL = server.BaseAddress;
            PmsServerIO.WebServerServiceName = server.BaseAddress;
            // Login must return more than four characters for the sign-in to go on.
            Assert.True(new PmsServerIO().Login(email, password).Length > 4);
            // What the application sets before the login.
            Timesheets.Settings.ComputerName = "AndroidTEST";
            Timesheets.Settings.ApplicationName = "OBRAVEX";
            Timesheets.Settings.ApplicationVersion = "1.0";
            Timesheets.Settings.Domain = "";
            Timesheets.DefaultUserName = staffRef;
            Timesheets.Settings.UserName = staffRef;
            // A fresh local database, so that what the test finds there came from this sign-in.
            Timesheets.EraseLocalDatabase = true;
            new Timesheets();
            Timesheets.EraseLocalDatabase = false;
            // Constructing Timesheets performs the staff login with the settings above, and the
            // user must end up authenticated.
            Assert.True(Timesheets.CurrentUser.UserAuthenticated);
        }

        [Fact]
        public void SignInBringsTheWeeksTimesheet()
        {
            using (ServerHandle server = StartServer())
            {
                SignIn(server, "jane.smith@example.com", "jane2026", "JSMITH");
                PELNELINUser user = Timesheets.CurrentUser;
                // Counts local entries for the user's selected week end; the sign-in alone must
                // have downloaded at least one.
                int entries = Convert.ToInt32(Timesheets.PELNELINLocalSQL.SelectScalar("select count(*) from PELNELINTimeTrans where tt_StaffID = ? and tt_Date = ?",
                    user.TSStaffID, user.SelectedTimesheetEndDate));
                Assert.True(entries > 0);
            }
        }

        [Fact]
        public void MasterDataRefreshFillsClientsAndJobs()
        {
            using (ServerHandle server = StartServer())
            {
                SignIn(server, "alan.brooks@example.com", "alan2026", "ABROOKS");
                // Emptying both tables first means the counts below come only from the refresh: 5
                // clients and 8 jobs on the service.
                Timesheets.PELNELINLocalSQL.ExecuteNonQuery("delete from PELNELINJobs");
                Timesheets.PELNELINLocalSQL.ExecuteNonQuery("delete from PELNELINClients");
                Timesheets.CurrentUser.RefreshMasterData(false, "NewAllClientsAndJobs");
                Assert.Equal(5, Convert.ToInt32(Timesheets.PELNELINLocalSQL.SelectScalar("select count(*) from PELNELINClients")));
                Assert.Equal(8, Convert.ToInt32(Timesheets.PELNELINLocalSQL.SelectScalar("select count(*) from PELNELINJobs")));
            }
        }

        // Stopped and started again on the same folder, the service still knows the token it issued and the row written.
        [Fact]
        public void ServerKeepsItsDataAcrossRestarts()
        {
            string folder = Path.Combine(Path.GetTempPath(), "servertests-" + Guid.NewGuid().ToString("N"));
            using (ServerHandle server = StartServer(folder: folder))
            {
                PmsServerIO.WebServerServiceName = server.BaseAddress;
                Assert.True(new PmsServerIO().Login("jane.smith@example.com", "jane2026").Length > 4);
                // The update must report one row changed, so the later read proves the change
                // reached the service's store and survived the restart.
                Assert.Equal(1, new PmsServerIO().ExecuteNonQuery("update PELNELINClients set cl_ClientName = ? where cl_ClientRef = ?", "Acme Renamed", "ACME01"));
            }
            using (ServerHandle server = StartServer(folder: folder))
            {
                PmsServerIO.WebServerServiceName = server.BaseAddress;
                Assert.Equal("Acme Renamed", new PmsServerIO().SelectScalar("select cl_ClientName from PELNELINClients where cl_ClientRef = ?", "ACME01"));
            }
        }

        [Fact]
        public void ReceiptIsUploadedInPartsAndReadBack()
        {
            // 100 KB requests: the receipt has to go in parts, as the service refuses longer ones.
            using (ServerHandle server = StartServer(102400))
            {
                PmsServerIO.WebServerServiceName = server.BaseAddress;
                PmsServerIO.maxRequestLength = -1;
                Assert.True(new PmsServerIO().Login("chloe.tremblay@example.com", "chloe2026").Length > 4);
                // 200000 bytes encode to 266668 Base64 characters, more than twice the 102400-byte
                // limit, so the upload needs at least three parts. Seed 7 makes the bytes the same
                // on every run.
                byte[] file = new byte[200000];
                new Random(7).NextBytes(file);
                string content = Convert.ToBase64String(file);

                DataSet put = new PmsServerIO().ReceiptsHTTPClient("PUTRECEIPT", 5002, "AndroidTEST", content);
                Assert.Equal(999999999, Convert.ToInt32(put.Tables[0].Rows[0]["Status"]));
                DataSet got = new PmsServerIO().ReceiptsHTTPClient("GETRECEIPT", 5002);
                Assert.Equal("hotel_5002.jpg", got.Tables[0].Rows[0]["ReceiptFile"]);
                // The content read back must match the whole upload, so the parts were joined in
                // order.
                Assert.Equal(content, got.Tables[0].Rows[0]["FileContent"]);
            }
        }
    }
}
