/*
 * Checks the sign-in page and the maintenance screens reached from the toolbars: settings, reps,
 * runs and the customers on a run. Tests seed data through AppRun.SignedIn or ClearData, drive the
 * pages with AppRun's click, menu and tap helpers, and compare both the lists shown and the rows
 * stored in ScannerDatabase, including the Deleted and Modified flags that removals set. Names
 * turns list rows into display text for these comparisons.
 */
using System;
using System.Linq;
using Valtatia.MobileSales.Classes;
using Valtatia.MobileSales.Databases;
using Valtatia.MobileSales.Screens;
using Xamarin.Forms;
using Xunit;

namespace ValtatiaMobileSales.Tests
{
    public class RepsRunsTests
    {
        static string[] Names(ListView lv)
        {
            // Run customer rows show their customer name; any other row uses ToString.
            return lv.ItemsSource.Cast<object>().Select(o => o is RunCustomerDetails rcd ? rcd.CustName : o.ToString()).ToArray();
        }

        [Fact]
        public void SignIn_WithNoRepsOrRuns_IsDisabled()
        {
            // With no reps or runs in the database, there is nothing to sign in with.
            AppRun.ClearData();
            var run = new AppRun();

            Assert.False(run.Top.FindByName<Button>("btnSignIn").IsEnabled);
        }

        [Fact]
        public void Settings_RefusesEmptyUrlAndSavesTrimmedAfterYes()
        {
            // Uses whatever data earlier tests left behind; only the settings page matters here.
            var run = new AppRun();
            Page signIn = run.Top;
            run.Menu(signIn, "Settings");
            var settings = run.TopAs<frmSettings>();
            var txtSyncURL = settings.FindByName<Entry>("txtSyncURL");

            // A value of spaces only counts as empty.
            txtSyncURL.Text = "  ";
            run.Click(settings, "btnSave");
            Assert.Equal("Invalid Input: Please enter Sync URL!", run.LastAlert);

            txtSyncURL.Text = " http://127.0.0.1:1/a.asmx ";
            // Saving a valid URL asks a question. The queued No leaves the stored URL unchanged;
            // the next save, answered Yes because the queue is empty, stores the URL trimmed and
            // closes settings.
            run.Answers.Enqueue(false);
            run.Click(settings, "btnSave");
            Assert.NotEqual("http://127.0.0.1:1/a.asmx", clsSettings.SyncUrl);
            run.Click(settings, "btnSave");

            Assert.Equal("http://127.0.0.1:1/a.asmx", clsSettings.SyncUrl);
            Assert.Same(signIn, run.Top);
        }

        [Fact]
        public void EditReps_NewSaveAndRemove()
        {
            AppRun.ClearData();
            ScannerDatabase.InsertRepresentatives(new Representatives { RepID = Guid.NewGuid(), Initials = "AA", Name = "Alice" });
            var repZed = new Representatives { RepID = Guid.NewGuid(), Initials = "ZZ", Name = "Zed" };
            ScannerDatabase.InsertRepresentatives(repZed);
            var run = new AppRun();
            Page signIn = run.Top;
            run.Menu(signIn, "Edit Reps");
            var reps = run.TopAs<frmEditReps>();
            var lvReps = reps.FindByName<ListView>("lvReps");

            // New adds a placeholder rep named "New Name" and selects it for editing.
            run.Click(reps, "btnNew");
            Assert.Equal("New Name", ((Representatives)lvReps.SelectedItem).Name);
            reps.FindByName<Entry>("txtInitials").Text = "CC";
            reps.FindByName<Entry>("txtName").Text = " Carol ";
            run.Click(reps, "btnSave");
            // The new rep is saved with its name trimmed and listed by name between the two
            // others.
            Assert.Equal(new[] { "Alice", "Carol", "Zed" }, Names(lvReps));

            lvReps.SelectedItem = ((System.Collections.Generic.List<Representatives>)lvReps.ItemsSource)[0];
            // An empty name is refused with an alert; the selection is cleared afterwards, before
            // the next row is chosen.
            reps.FindByName<Entry>("txtName").Text = "";
            run.Click(reps, "btnSave");
            Assert.Equal("Invalid Input: Initials or Name cannot be emmpty", run.LastAlert);
            lvReps.SelectedItem = null;

            lvReps.SelectedItem = ((System.Collections.Generic.List<Representatives>)lvReps.ItemsSource)[2];
            // Removing the third rep hides it from the list but keeps its row, flagged Deleted and
            // Modified.
            run.Click(reps, "btnRemove");
            Assert.Equal(new[] { "Alice", "Carol" }, Names(lvReps));
            Representatives repStored = ScannerDatabase.GetRepresentatives(repZed.RepID);
            Assert.True(repStored.Deleted && repStored.Modified);

            run.Click(reps, "btnClose");
            AppRun.WaitUntil(() => run.Top == signIn);
            // Closing returns to sign-in, whose rep picker is refilled without the removed rep.
            Assert.Equal(new[] { "Alice", "Carol" }, signIn.FindByName<Picker>("cboRepName").Items);
        }

        [Fact]
        public void EditRuns_NewRefusesBadNumbersAndDeleteDropsTheWholeRun()
        {
            var run = AppRun.SignedIn();
            // A second run, 8, on day 1, so the run list holds more than run 7.
            ScannerDatabase.InsertRunCustomers(new RunCustomers { RunCustomerID = Guid.NewGuid(), RunNo = 8, Day = 1, Order = 0, CustomerID = 3 });
            // From sign-in, Edit Runs opens the list of runs; from the main menu, the same item
            // opens the customers of the current run, as EditRunCustomers_AddUpDownDelete shows.
            run.Menu(run.Top, "Logout");
            Page signIn = run.TopAs<frmSignIn>();
            run.Menu(signIn, "Edit Runs");
            var runs = run.TopAs<frmEditRuns>();
            var lvRuns = runs.FindByName<ListView>("lvRuns");

            // Non-numeric and too-large inputs are refused as invalid numbers, 7 is refused
            // because it exists, and 9 is added; each time, the input page closes back to the runs
            // list.
            foreach (string strInput in new[] { "abc", "99999999999", "7", "9" })
            {
                run.Click(runs, "btnNew");
                var input = run.TopAs<frmInputValue>();
                input.FindByName<Entry>("txtInputValue").Text = strInput;
                run.Click(input, "btnOK");
                AppRun.WaitUntil(() => run.Top == runs);
            }
            Assert.Equal(new[] { "Invalid Input: Invalid number.", "Invalid Input: Invalid number.", "Invalid Input: Run already exists. Please enter new one!" }, run.Alerts);
            // Runs are listed by number.
            Assert.Equal(new[] { 7, 8, 9 }, lvRuns.ItemsSource.Cast<RunCustomers>().Select(r => r.RunNo));

            lvRuns.SelectedItem = lvRuns.ItemsSource.Cast<RunCustomers>().First();
            run.Click(runs, "btnDelete");
            // After run 7 is deleted, only run 8 is listed.
            Assert.Equal(new[] { 8 }, lvRuns.ItemsSource.Cast<RunCustomers>().Select(r => r.RunNo));
            lvRuns.SelectedItem = null;
            Assert.All(ScannerDatabase.GetRunCustomers(7), rc => Assert.True(rc.Deleted && rc.Modified));

            run.Click(runs, "btnClose");
            AppRun.WaitUntil(() => run.Top == signIn);
            // The sign-in run picker now offers only run 8.
            Assert.Equal(new[] { "8" }, signIn.FindByName<Picker>("cboRun").Items);
        }

        [Fact]
        public void EditRunCustomers_AddUpDownDelete()
        {
            var run = AppRun.SignedIn();
            run.Menu(run.Top, "Edit Runs");
            var runCustomers = run.TopAs<frmEditRunCustomers>();
            var lvRuns = runCustomers.FindByName<ListView>("lvRuns");
            Assert.Equal(new[] { "Bakery Lane", "Corner Shop" }, Names(lvRuns));

            // With the first row selected, Add inserts the picked customer after it, and Order is
            // renumbered 0, 1, 2.
            lvRuns.SelectedItem = ((System.Collections.Generic.List<RunCustomerDetails>)lvRuns.ItemsSource)[0];
            run.Click(runCustomers, "btnAdd");
            var customers = run.TopAs<frmCustomerList>();
            run.Tap<Customers>(customers, "lvCustomer", c => c.CustomerID == 3);
            AppRun.WaitUntil(() => run.Top == runCustomers && Names(lvRuns).Length == 3);
            Assert.Equal(new[] { "Bakery Lane", "Deli Max", "Corner Shop" }, Names(lvRuns));
            Assert.Equal(new[] { 0, 1, 2 }, ((System.Collections.Generic.List<RunCustomerDetails>)lvRuns.ItemsSource).Select(r => r.Order));

            // Up moves the selected new entry to the top, and Down twice moves it to the end, so
            // the selection follows the moved row.
            run.Click(runCustomers, "btnUp");
            Assert.Equal(new[] { "Deli Max", "Bakery Lane", "Corner Shop" }, Names(lvRuns));
            run.Click(runCustomers, "btnDown");
            run.Click(runCustomers, "btnDown");
            Assert.Equal(new[] { "Bakery Lane", "Corner Shop", "Deli Max" }, Names(lvRuns));

            lvRuns.SelectedItem = ((System.Collections.Generic.List<RunCustomerDetails>)lvRuns.ItemsSource)[0];
            // Deleting the first row reloads the list with the two that remain.
            run.Click(runCustomers, "btnDelete");
            Assert.Equal(new[] { "Corner Shop", "Deli Max" }, Names(lvRuns));

            // Nothing is selected after the reload: Up does nothing, and Add appends after the gap
            // that the deleted customer left.
            run.Click(runCustomers, "btnUp");
            run.Click(runCustomers, "btnAdd");
            run.Tap<Customers>(run.TopAs<frmCustomerList>(), "lvCustomer", c => c.CustomerID == 2);
            AppRun.WaitUntil(() => run.Top == runCustomers && Names(lvRuns).Length == 3);
            // Customer 2 is appended last, and Order runs 0, 1, 2 again.
            Assert.Equal(new[] { "Corner Shop", "Deli Max", "Bakery Lane" }, Names(lvRuns));
            Assert.Equal(new[] { 0, 1, 2 }, ((System.Collections.Generic.List<RunCustomerDetails>)lvRuns.ItemsSource).Select(r => r.Order));
        }

        [Fact]
        public void Logout_ReturnsToSignIn()
        {
            var run = AppRun.SignedIn();

            // Logout from the main menu must bring back a sign-in page.
            run.Menu(run.Top, "Logout");

            Assert.IsType<frmSignIn>(run.Top);
        }
    }
}
