/*
 * Drives the App through its real pages in unit tests. Each AppRun installs a context that runs
 * posted continuations inline and records their exceptions, starts the host once per process
 * against a fresh database file, and loads a new App. Alerts reach one MessagingCenter
 * subscription, which forwards them to the most recent AppRun; that run records the title and
 * message and answers from its queue. Tests click buttons, activate toolbar items and tap list
 * rows through the controller interfaces, and Crashes is checked after each action. WaitUntil
 * polls for pages that arrive asynchronously, and test parallelization is off because the host,
 * the database and the current run are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using FormsHost;
using Valtatia.MobileSales;
using Valtatia.MobileSales.Classes;
using Valtatia.MobileSales.Databases;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValtatiaMobileSales.Tests
{
    /// <summary>
    /// The real App on the stand-in host, with the alerts it shows answered and recorded.
    /// </summary>
    public class AppRun
    {
        /// <summary>
        /// Guards the one-time host start and the switch of s_current, and also serves as the
        /// subscriber key for the alert subscription.
        /// </summary>
        static readonly object s_locker = new object();
        /// <summary>
        /// Set once the host is initialised and the alert subscription is made, so later runs skip
        /// both.
        /// </summary>
        static bool s_blnStarted;
        /// <summary>
        /// The run whose Answer handles alerts and whose Crashes collects handler exceptions; each
        /// new AppRun replaces it, so older runs stop receiving alerts.
        /// </summary>
        static AppRun s_current;

        public readonly App App;
        /// <summary>
        /// Each alert as "Title: Message", in the order shown; tests compare whole lists against
        /// it, so one unexpected alert fails them.
        /// </summary>
        public readonly List<string> Alerts = new List<string>();
        /// <summary>What escaped the screens' async void handlers: each would end the app on a phone.</summary>
        public readonly List<Exception> Crashes = new List<Exception>();
        /// <summary>Answers for the next Yes/No questions; an empty queue answers Yes.</summary>
        public readonly Queue<bool> Answers = new Queue<bool>();

        public AppRun()
        {
            // As on a phone's main thread, the screens' async handlers run without xunit's context,
            // and what escapes them counts as a crash.
            SynchronizationContext.SetSynchronizationContext(new CrashContext());
            // Ensures the folder check, the delete and the subscription happen exactly once even
            // if runs are created from several threads.
            lock (s_locker)
            {
                if (!s_blnStarted)
                {
                    string strHome = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    // The check runs before the delete, so the database file is deleted only
                    // inside the test home folder.
                    Assert.EndsWith("ValtatiaMobileSales.Tests.home", strHome);
                    Directory.CreateDirectory(strHome);
                    // File.Delete does nothing when the file is absent, so the very first start
                    // also works on a clean folder.
                    File.Delete(Path.Combine(strHome, "MobileSales.db3"));
                    Host.Init();
                    // The lambda reads s_current when an alert arrives, not when it subscribes, so
                    // this one subscription serves every later AppRun.
                    MessagingCenter.Subscribe<Page, AlertArguments>(s_locker, Page.AlertSignalName, (page, args) => s_current.Answer(args));
                    s_blnStarted = true;
                }
                // Set before the App is built, so alerts raised while it loads already go to this
                // run.
                s_current = this;
            }
            App = new App();
            Host.LoadApplication(App);
        }

        void Answer(AlertArguments args)
        {
            lock (Alerts)
            {
                Alerts.Add(args.Title + ": " + args.Message);
            }
            // With an empty queue the answer is true; otherwise the next queued value is used. For
            // example, after Enqueue(false) the next question gets No and the one after it gets
            // Yes again.
            args.SetResult(Answers.Count == 0 || Answers.Dequeue());
        }

        /// <summary>Empties every table, as on a new install.</summary>
        public static void ClearData()
        {
            // The run is discarded; constructing it makes sure the host and an App are loaded
            // before the tables are emptied.
            new AppRun();
            ScannerDatabase.DeleteRepresentatives();
            ScannerDatabase.DeleteRunCustomers();
            ScannerDatabase.DeleteCustomers();
            ScannerDatabase.DeleteProducts();
            ScannerDatabase.DeleteOrders();
            ScannerDatabase.DeleteOrderItems();
        }

        /// <summary>The page on top: the last modal page (inside its NavigationPage), else the main one.</summary>
        public Page Top
        {
            get
            {
                // ModalStack lists pushed modal pages oldest first, so the last one is on top;
                // with none pushed, the main page is on top.
                Page page = App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage;
                // Modal pages are pushed wrapped in a NavigationPage, so the page actually shown
                // is its CurrentPage.
                return page is NavigationPage navPage ? navPage.CurrentPage : page;
            }
        }

        public T TopAs<T>() where T : Page
        {
            // Pages are pushed asynchronously after a click, so this waits up to ten seconds for a
            // page of the wanted type; a timeout fails the test.
            WaitUntil(() => Top is T);
            return (T)Top;
        }

        public void Click(Page page, string strButton)
        {
            ((IButtonController)page.FindByName<Button>(strButton)).SendClicked();
            // Checked after every action, so an exception from a handler fails the test at the
            // step that caused it.
            Assert.Empty(Crashes);
        }

        public void Menu(Page page, string strText)
        {
            ((IMenuItemController)page.ToolbarItems.Single(t => t.Text == strText)).Activate();
            Assert.Empty(Crashes);
        }

        /// <summary>Taps the first row of the list that fits.</summary>
        public void Tap<T>(Page page, string strList, Func<T, bool> fits)
        {
            ListView lv = page.FindByName<ListView>(strList);
            // Rows are matched by position: the index of the first fitting item in ItemsSource is
            // reported as the tapped row, with no group.
            lv.NotifyRowTapped(lv.ItemsSource.Cast<T>().ToList().FindIndex(i => fits(i)), null);
            Assert.Empty(Crashes);
        }

        /// <summary>Runs each continuation at once, on the thread that posts it, and keeps what a handler throws.</summary>
        class CrashContext : SynchronizationContext
        {
            /// <summary>
            /// Running the callback inline lets an awaited continuation finish before the click
            /// returns, so tests can usually assert right after Click.
            /// </summary>
            public override void Post(SendOrPostCallback callback, object state)
            {
                try
                {
                    callback(state);
                }
                catch (Exception ex)
                {
                    // Exceptions go to whichever run is current when they are thrown, not
                    // necessarily to the run that started the handler.
                    lock (s_current.Crashes)
                    {
                        s_current.Crashes.Add(ex);
                    }
                }
            }
        }

        public string LastAlert
        {
            get
            {
                lock (Alerts)
                {
                    return Alerts.LastOrDefault();
                }
            }
        }

        public static void WaitUntil(Func<bool> condition, int intSeconds = 10)
        {
            // The deadline is in wall-clock time. The condition is checked before each 20 ms
            // sleep, so a condition that is already true returns at once, and passing the deadline
            // fails with "timed out".
            DateTime dtEnd = DateTime.Now.AddSeconds(intSeconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < dtEnd, "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>Two reps and run 7 with two customers on today's list; signed in as rep Bob.</summary>
        public static AppRun SignedIn()
        {
            // Starts from empty tables, then seeds three customers in Sequence 0 to 2. Run 7 holds
            // customer 2 at order 0 and customer 1 at order 1 for today's weekday, with customer 3
            // left off the run, and two products are added.
            ClearData();
            ScannerDatabase.InsertRepresentatives(new Representatives { RepID = Guid.NewGuid(), Initials = "AA", Name = "Alice" });
            var repBob = new Representatives { RepID = Guid.NewGuid(), Initials = "BB", Name = "Bob" };
            ScannerDatabase.InsertRepresentatives(repBob);
            ScannerDatabase.ReplaceCustomersAll(new List<Customers>
            {
                new Customers { CustomerID = 1, Sequence = 0, CustNo = "C1", Name = "Corner Shop" },
                new Customers { CustomerID = 2, Sequence = 1, CustNo = "C2", Name = "Bakery Lane" },
                new Customers { CustomerID = 3, Sequence = 2, CustNo = "C3", Name = "Deli Max" },
            });
            // DayOfWeek as an int runs from Sunday = 0 to Saturday = 6, so the run is seeded for
            // whatever day the tests run on.
            int intToday = (int)DateTime.Now.DayOfWeek;
            ScannerDatabase.InsertRunCustomers(new RunCustomers { RunCustomerID = Guid.NewGuid(), RunNo = 7, Day = intToday, Order = 0, CustomerID = 2 });
            ScannerDatabase.InsertRunCustomers(new RunCustomers { RunCustomerID = Guid.NewGuid(), RunNo = 7, Day = intToday, Order = 1, CustomerID = 1 });
            ScannerDatabase.ReplaceProductsAll(new List<Products>
            {
                new Products { ProductID = 10, Sequence = 0, Code = "1001", Name = "Ham" },
                new Products { ProductID = 11, Sequence = 1, Code = "1002", Name = "Cheese" },
            });
            // These settings preselect this rep, run and department on the sign-in page, so a
            // plain click on btnSignIn signs in with them.
            clsSettings.LastRepID = repBob.RepID;
            clsSettings.LastRunNo = 7;
            clsSettings.LastCustomerID = 0;
            clsSettings.LastDepartment = "Deli";

            // A fresh App is loaded after seeding, so its sign-in page sees the seeded reps and
            // runs.
            var run = new AppRun();
            run.Click(run.Top, "btnSignIn");
            // Waits for the main menu, failing after ten seconds if sign-in did not open it.
            run.TopAs<Valtatia.MobileSales.Screens.frmMain>();
            return run;
        }
    }
}
