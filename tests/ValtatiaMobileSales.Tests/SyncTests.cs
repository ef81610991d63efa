/*
 * xUnit tests that drive the app's own screens through AppRun against a SyncServer listening on a
 * local port. Each sync test points the Sync URL at that port through the Settings screen, starts
 * a sync from a menu or button, then waits for the sync screen's Close button to become enabled.
 * It then checks both the server's DataSet and the local ScannerDatabase. The port is chosen once
 * and shared by every test, and the tests that start a server stop it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Valtatia.MobileSales;
using Valtatia.MobileSales.Classes;
using Valtatia.MobileSales.Databases;
using Valtatia.MobileSales.Screens;
using Xamarin.Forms;
using Xunit;

namespace ValtatiaMobileSales.Tests
{
    public class SyncTests
    {
        /// <summary>
        /// Chosen once when the class is first used, so SetSyncUrl and every SyncServer in these
        /// tests agree on the same port.
        /// </summary>
        static readonly int s_intPort = FreePort();

        /// <summary>
        /// Binding to port 0 makes the OS assign a free port, which is read back and released so a
        /// SyncServer can bind it later.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int intPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return intPort;
        }

        /// <summary>Points the Sync URL at this machine through frmSettings, as a rep would.</summary>
        static void SetSyncUrl(AppRun run, Page page)
        {
            run.Menu(page, "Settings");
            var settings = run.TopAs<frmSettings>();
            settings.FindByName<Entry>("txtSyncURL").Text = " http://127.0.0.1:" + s_intPort + "/MobileSalesSync/SyncService.asmx ";
            run.Click(settings, "btnSave");
            // Waits until Settings has closed and the given page is back on top, so later Menu or
            // Click calls act on that page.
            AppRun.WaitUntil(() => run.Top == page);
        }

        /// <summary>
        /// frmSync enables btnClose once its work ends, on success and on error alike, so this
        /// serves as the completion signal for both.
        /// </summary>
        static frmSync WaitForSync(AppRun run)
        {
            var sync = run.TopAs<frmSync>();
            AppRun.WaitUntil(() => sync.FindByName<Button>("btnClose").IsEnabled);
            return sync;
        }

        [Fact]
        public void UpdatePda_SendsModifiedRowsAndBringsDownTheServersData()
        {
            // Clearing first leaves these two Modified rows as the only local data the test
            // expects to be uploaded.
            AppRun.ClearData();
            var repLocal = new Representatives { RepID = Guid.NewGuid(), Initials = "NR", Name = "New Rep", Modified = true };
            ScannerDatabase.InsertRepresentatives(repLocal);
            var rcLocal = new RunCustomers { RunCustomerID = Guid.NewGuid(), RunNo = 4, Day = 2, Order = 0, CustomerID = 103, Modified = true };
            ScannerDatabase.InsertRunCustomers(rcLocal);
            // The server is started before AppRun is created, and the finally block stops it even
            // when an assertion fails.
            var server = new SyncServer.SyncServer(s_intPort);
            server.Start();
            try
            {
                var run = new AppRun();
                Page signIn = run.Top;
                SetSyncUrl(run, signIn);

                run.Menu(signIn, "Update PDA");
                var sync = WaitForSync(run);

                Assert.Equal("Sync Complete!", sync.FindByName<Label>("lblStatus").Text);
                Assert.NotNull(server.Data.Tables["Representatives"].Rows.Find(repLocal.RepID));
                Assert.NotNull(server.Data.Tables["RunCustomers"].Rows.Find(rcLocal.RunCustomerID));
                // Expected lists combine the locally added rows (New Rep, run 4) with rows that
                // only the server supplied.
                Assert.Equal(new[] { "New Rep", "Office Rep" }, ScannerDatabase.GetRepresentativesDeleted(false).Select(r => r.Name));
                Assert.Equal(new[] { 1, 4 }, ScannerDatabase.GetRunCustomersDistinct(false).Select(r => r.RunNo));
                Assert.Equal(new[] { "Alpine Grocers", "Bayside Deli", "Cedar Market" }, ScannerDatabase.GetCustomers().Select(c => c.Name));
                Assert.Equal(new[] { "2001", "2002", "2003" }, ScannerDatabase.GetProducts().Select(p => p.Code));

                // Close tapped twice closes the page once.
                run.Click(sync, "btnClose");
                run.Click(sync, "btnClose");
                AppRun.WaitUntil(() => run.Top == signIn);
                // The sign-in picker lists two reps, one for each representative row now held
                // locally.
                Assert.Equal(2, signIn.FindByName<Picker>("cboRepName").Items.Count);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void UpdatePda_WithNoServer_ShowsErrorAndEnablesClose()
        {
            // No server is started here, so nothing listens on the port and the sync attempt
            // fails.
            var run = AppRun.SignedIn();
            Page main = run.Top;
            SetSyncUrl(run, main);

            run.Menu(main, "Update PDA");
            WaitForSync(run);

            Assert.StartsWith("Error: ", run.LastAlert);
            // Sorted before comparing; the data present before the failed sync is still there.
            Assert.Equal(new[] { "Bakery Lane", "Corner Shop", "Deli Max" }, ScannerDatabase.GetCustomers().Select(c => c.Name).OrderBy(s => s));
            Assert.Equal(2, ScannerDatabase.GetProducts().Count);
        }

        [Fact]
        public void SendOrders_UploadsChosenOrdersMarksThemAndDropsOldOnes()
        {
            var run = AppRun.SignedIn();
            // A current, not yet uploaded order with one item is added, followed by a second order
            // dated 100 days ago that is already marked Uploaded.
            int intOrderID = ScannerDatabase.InsertOrders(new Orders { OrderSetID = Guid.NewGuid(), RepID = AppGlobals.GuidRepID, CustomerID = 1, OrderDays = 1, OrderDate = DateTime.Now, PONumber = "PO1", Instructions = "", Department = "Deli" });
            ScannerDatabase.InsertOrderItems(new OrderItems { OrderID = intOrderID, ProductID = 10, Quantity = 5, Price = 1.25m, Notes = "n" });
            int intOldID = ScannerDatabase.InsertOrders(new Orders { OrderSetID = Guid.NewGuid(), RepID = AppGlobals.GuidRepID, CustomerID = 2, OrderDays = 1, OrderDate = DateTime.Now.AddDays(-100), PONumber = "", Instructions = "", Department = "Deli", Uploaded = true });
            var server = new SyncServer.SyncServer(s_intPort);
            server.Start();
            try
            {
                Page main = run.Top;
                SetSyncUrl(run, main);

                run.Click(main, "btnSendOrder");
                var send = run.TopAs<frmSendOrders>();
                // Only the pending order is offered for sending; the older uploaded order is left
                // out.
                Assert.Equal(new[] { intOrderID }, send.OrderIDList);
                run.Click(send, "btnOK");
                var sync = WaitForSync(run);

                Assert.Equal("Sync Complete!", sync.FindByName<Label>("lblStatus").Text);
                DataRow drOrder = server.Data.Tables["Orders"].Rows.Cast<DataRow>().Single();
                // Both sides are object arrays, so the boxed values from the DataRow are compared
                // by value with the expected int and string.
                Assert.Equal(new object[] { intOrderID, "PO1" }, new[] { drOrder["OrderID"], drOrder["PONumber"] });
                DataRow drItem = server.Data.Tables["OrderItems"].Rows.Cast<DataRow>().Single();
                Assert.Equal(new object[] { 10, 5, 1.25m }, new[] { drItem["ProductID"], drItem["Quantity"], drItem["Price"] });
                Assert.True(ScannerDatabase.GetOrders(intOrderID).Uploaded);
                // After the sync the old uploaded order is no longer found locally.
                Assert.Null(ScannerDatabase.GetOrders(intOldID));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void SyncKey_FromGetKeyIsAcceptedAndOtherCleartextRefused()
        {
            // An AppRun is created before clsSecurity is used, and the instance is not kept.
            new AppRun();
            string strKey = new clsSecurity("SyncKey", DateTime.UtcNow).GetKey();

            Assert.True(clsSecurity.ValidateKey("SyncKey", strKey));
            // A key made for "SyncKey" must fail when it is checked under a different name.
            Assert.False(clsSecurity.ValidateKey("OtherKey", strKey));
        }
    }
}
