/*
 * Edits which customers a run visits on each weekday and in what order. The day picker's index
 * (Sunday = 0) and the run number select the rows, and PopulateCustomers reloads
 * m_listRunCustomerDetails from ScannerDatabase whenever the day changes and after every edit.
 * Add, delete and up/down each write RunCustomers records to the database before reloading, and
 * the code uses a row's list index as its Order value. Close completes the task from
 * FormDialogResult with Ok and pops the modal page; the back button is ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using static Valtatia.MobileSales.AppMethods;
using Valtatia.MobileSales.Databases;

namespace Valtatia.MobileSales.Screens
{
    public partial class frmEditRunCustomers : ContentPage
    {
        /// <summary>
        /// Created by FormDialogResult and completed with Ok by btnClose_Clicked.
        /// </summary>
        TaskCompletionSource<AppMethods.DialogResult> m_taskFormDialogResult;

        /// <summary>
        /// Run being edited, set by the constructor; PopulateCustomers reads it at every reload.
        /// </summary>
        int m_intRunNo;
        /// <summary>
        /// Rows for the current run and day from the last reload; also the ItemsSource, and its
        /// indexes serve as Order values.
        /// </summary>
        List<RunCustomerDetails> m_listRunCustomerDetails;
        
        /// <summary>
        /// Each call replaces the completion source, so only the latest returned task is completed
        /// on close.
        /// </summary>
        public Task<AppMethods.DialogResult> FormDialogResult()
        {
            // Set the source of the Task so that it can be returned when the form is being displayed
            m_taskFormDialogResult = new TaskCompletionSource<AppMethods.DialogResult>();
            return m_taskFormDialogResult.Task;
        }

        public int RunNo
        {
            get
            {
                return m_intRunNo;
            }

            set
            {
                m_intRunNo = value;
            }
        }

        public frmEditRunCustomers(int intRunNo)
        {
            InitializeComponent();

            Title = "Edit Run";

            btnAdd.Clicked += btnAdd_Clicked;
            btnClose.Clicked += btnClose_Clicked;
            btnDelete.Clicked += btnDelete_Clicked;
            btnUp.Clicked += btnUp_Clicked;
            btnDown.Clicked += btnDown_Clicked;

            lvRuns.ItemTapped += lvRuns_ItemTapped;
            lvRuns.ItemSelected += lvRuns_ItemSelected;

            // Subscribed before PopulateData, so that selecting today's day there raises this
            // event and loads the first list.
            cboDay.SelectedIndexChanged += cboDay_SelectedIndexChanged;

            m_intRunNo = intRunNo;

            // m_intRunNo is assigned just above because the reload triggered here reads it.
            PopulateData();
        }
        
        void PopulateData()
        {
            // Added in DayOfWeek order so that the picker index equals (int)DayOfWeek, and that
            // index is what is stored as Day.
            cboDay.Items.Add("Sunday");
            cboDay.Items.Add("Monday");
            cboDay.Items.Add("Tuesday");
            cboDay.Items.Add("Wednesday");
            cboDay.Items.Add("Thursday");
            cboDay.Items.Add("Friday");
            cboDay.Items.Add("Saturday");

            // For example, on a Wednesday DayOfWeek is 3, which selects "Wednesday".
            cboDay.SelectedIndex = (int)DateTime.Now.DayOfWeek;
        }

        /// <summary>
        /// Swaps the selected row with its neighbour. For example, moving up from index 2 saves the
        /// selected row with Order 1 and the row at index 1 with Order 2, then reloads and
        /// reselects index 1.
        /// </summary>
        private void ChangeCustomerOrder(bool blnGoUp)
        {
            if (lvRuns.SelectedItem != null)
            {
                RunCustomerDetails runCustomerDetailsSel = (RunCustomerDetails)lvRuns.SelectedItem;

                int intOldOrder = m_listRunCustomerDetails.IndexOf(runCustomerDetailsSel);
                int intNewOrder = 0;

                if (blnGoUp)
                {
                    // The first row cannot move up; the check compares references against the
                    // current list.
                    if (lvRuns.SelectedItem == m_listRunCustomerDetails[0])
                    {
                        return;
                    }

                    intNewOrder = intOldOrder - 1;
                }
                else
                {
                    // Likewise, the last row cannot move down.
                    if (lvRuns.SelectedItem == m_listRunCustomerDetails[(m_listRunCustomerDetails.Count - 1)])
                    {
                        return;
                    }

                    intNewOrder = intOldOrder + 1;
                }

                RunCustomers runCustomer = new RunCustomers();
                runCustomer.RunCustomerID = runCustomerDetailsSel.RunCustomerID;
                runCustomer.RunNo = runCustomerDetailsSel.RunNo;
                runCustomer.Day = runCustomerDetailsSel.Day;
                runCustomer.Order = intNewOrder;
                runCustomerDetailsSel.Order = intNewOrder;

                runCustomer.CustomerID = runCustomerDetailsSel.CustomerID;
                runCustomer.Deleted = runCustomerDetailsSel.Deleted;
                runCustomer.Modified = true;
                ScannerDatabase.InsertReplaceRunCustomers(runCustomer);

                // The list has not been reloaded yet, so this index still holds the neighbour that
                // takes the old position.
                RunCustomerDetails rcdOld = m_listRunCustomerDetails[intNewOrder];
                ScannerDatabase.InsertReplaceRunCustomers(new RunCustomers
                {
                                                        RunCustomerID = rcdOld.RunCustomerID,
                                                        RunNo = rcdOld.RunNo,
                                                        Day = rcdOld.Day,
                                                        Order = intOldOrder,
                                                        CustomerID = rcdOld.CustomerID,
                                                        Deleted = rcdOld.Deleted,
                                                        Modified = true
                                                        });

                // The reload produces new objects, so the moved row is fetched again by its new
                // position before it is selected and scrolled to.
                PopulateCustomers();

                RunCustomerDetails rcdNew = m_listRunCustomerDetails[intNewOrder];

                lvRuns.SelectedItem = rcdNew;
                lvRuns.ScrollTo(rcdNew, ScrollToPosition.Center, false);
            }
        }

        void PopulateCustomers()
        {
            // Get the customer details from the database
            m_listRunCustomerDetails = ScannerDatabase.GetRunCustomerDetails (m_intRunNo, cboDay.SelectedIndex, false);

            lvRuns.ItemsSource = m_listRunCustomerDetails;
            // The reloaded rows are new objects, so a row selected before is no longer in the list.
            lvRuns.SelectedItem = null;

            // For example, 12 rows give " Customer Name (12)".
            lblItemCount.Text = " Customer Name (" + m_listRunCustomerDetails.Count.ToString() + ")";
            lblRunNo.Text = m_intRunNo.ToString();
        }

        protected override bool OnBackButtonPressed ()
		{
            // Returning true consumes the back button, so the page is only left through Close.
            return (true);
        }

        void cboDay_SelectedIndexChanged(object sender, EventArgs e)
        {
            PopulateCustomers();
        }

        void lvRuns_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }
            else
            {
                // A tap on a real item enables Delete.
                btnDelete.IsEnabled = true;
            }
        }

        void lvRuns_ItemSelected (object sender, SelectedItemChangedEventArgs e)
        {
            // Delete also stays enabled when the selection is cleared by a reload, which is why
            // btnDelete_Clicked checks SelectedItem itself.
            btnDelete.IsEnabled = true;
        }

        void btnDelete_Clicked(object sender, EventArgs e)
        {
            if (lvRuns.SelectedItem != null)
            {
                RunCustomerDetails runCustomerDetailsSel = (RunCustomerDetails)lvRuns.SelectedItem;

                RunCustomers runCustomer = new RunCustomers();
                runCustomer.RunCustomerID = runCustomerDetailsSel.RunCustomerID;
                runCustomer.RunNo = runCustomerDetailsSel.RunNo;
                runCustomer.Day = runCustomerDetailsSel.Day;
                runCustomer.Order = runCustomerDetailsSel.Order;
                runCustomer.CustomerID = runCustomerDetailsSel.CustomerID;
                runCustomer.Modified = true;
                   // Soft delete: the record is rewritten with Deleted set and its Order
                   // unchanged, and the reload no longer shows it.
                   runCustomer.Deleted = true;
                ScannerDatabase.InsertReplaceRunCustomers(runCustomer);

                PopulateCustomers();
            }
        }

        void btnUp_Clicked(object sender, EventArgs e)
        {
            // Disable the button so that the height of the controls will not change while being pressed!
            btnUp.IsEnabled = false;
            ChangeCustomerOrder(true);
            btnUp.IsEnabled = true;
        }

        void btnDown_Clicked(object sender, EventArgs e)
        {
            // Disable the button so that the height of the controls will not change while being pressed!
            btnDown.IsEnabled = false;
            ChangeCustomerOrder(false);
            btnDown.IsEnabled = true;
        }

        async void btnClose_Clicked(object sender, EventArgs e)
        {
            // Set the result which started the form, and then pop the form off the display
            btnClose.IsEnabled = false;
            // Ok is reported in every case, since each edit has already been written to the
            // database.
            m_taskFormDialogResult.SetResult(AppMethods.DialogResult.Ok);
            await Navigation.PopModalAsync(false);
        }

        async void btnAdd_Clicked(object sender, EventArgs e)
        {
            frmCustomerList fcl = new frmCustomerList(false);

            // The customer list is shown modally inside its own NavigationPage, and its result is
            // awaited below.
            await Navigation.PushModalAsync(new NavigationPage(fcl));

            if (await fcl.FormDialogResult() == AppMethods.DialogResult.Ok)
            {
                int intOrder;

                // The new customer goes after the selected row, or at the end. For example, with 5
                // rows and index 1 selected, intOrder is 2; with nothing selected it is 5.
                if (lvRuns.SelectedItem != null)
                {
                    intOrder = m_listRunCustomerDetails.IndexOf((RunCustomerDetails)lvRuns.SelectedItem) + 1;
                }
                else
                {
                    intOrder = m_listRunCustomerDetails.Count;
                }

                int intCustomerID = fcl.CustomerID;
                ScannerDatabase.InsertRunCustomers(new RunCustomers
                {
                                                    RunCustomerID = Guid.NewGuid(),
                                                    RunNo = m_intRunNo,
                                                    Day = cboDay.SelectedIndex,
                                                    Order = intOrder,
                                                    CustomerID = intCustomerID,
                                                    Modified = true,
                                                    Deleted = false
                                                    });

                // Renumber the other customers by list position around the new one, which also
                // closes the gaps that deleted customers leave in Order
                for (int intCounter = 0; intCounter < m_listRunCustomerDetails.Count; intCounter++ )
                {
                    RunCustomerDetails rcd = m_listRunCustomerDetails[intCounter];
                    // Update the new order
                    rcd.Order = (intCounter < intOrder) ? intCounter : (intCounter + 1);
                    // Update the database
                    ScannerDatabase.InsertReplaceRunCustomers(new RunCustomers
                                                            {
                                                                RunCustomerID = rcd.RunCustomerID,
                                                                RunNo = rcd.RunNo,
                                                                Day = rcd.Day,
                                                                Order = rcd.Order,
                                                                CustomerID = rcd.CustomerID,
                                                                Modified = true,
                                                                Deleted = rcd.Deleted
                                                                });
                }

                PopulateCustomers();

                // The new customer was given Order intOrder and the other rows were renumbered
                // around it, so it is read back at that index.
                RunCustomerDetails runCustomerDetailsNew = m_listRunCustomerDetails[intOrder];

                lvRuns.SelectedItem = runCustomerDetailsNew;
                lvRuns.ScrollTo(runCustomerDetailsNew, ScrollToPosition.Center, false);
            }
        }
    }
}
