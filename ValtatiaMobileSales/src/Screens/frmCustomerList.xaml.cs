/*
 * A modal page for picking a customer, filtered by weekday and by name search. The caller shows
 * the page modally and awaits FormDialogResult. Tapping a row or pressing OK stores the
 * CustomerID, saves it as clsSettings.LastCustomerID, pops the page and completes the task with
 * Ok; Exit completes it with Cancel. Setting the day picker's index in PopulateData fires
 * SelectedIndexChanged, which runs PopulateGrid to query ScannerDatabase and reselect the last
 * chosen customer. Typing in the search box reloads the grid after a one-second delay.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Valtatia.MobileSales.Databases;

using Xamarin.Forms;
using Valtatia.MobileSales.Classes;

namespace Valtatia.MobileSales.Screens
{
    public partial class frmCustomerList : ContentPage
    {
        /// <summary>
        /// Stays null until FormDialogResult is called; every close path calls SetResult on it.
        /// </summary>
        TaskCompletionSource<AppMethods.DialogResult> m_taskFormDialogResult;

        /// <summary>
        /// Call after showing the page modally; the task completes with Ok when a customer is
        /// chosen, and with Cancel on Exit.
        /// </summary>
        public Task<AppMethods.DialogResult> FormDialogResult()
        {
            m_taskFormDialogResult = new TaskCompletionSource<AppMethods.DialogResult>();
            return m_taskFormDialogResult.Task;
        }

        List<Databases.Customers> m_listCustomer;
        List<Databases.RunCustomers> m_listRunCustomer;

        int m_intCustomerID;

        public int CustomerID
        {
            get { return m_intCustomerID; }
            set { m_intCustomerID = value; }
        }

        bool m_blnDefaultToToday = true;

        public frmCustomerList()
        {
            InitializeComponent();
            this.Title = "Customer List";
            CreateFormEvents();
            PopulateData();
            
        }

        public frmCustomerList(bool blnDefaultToToday)
        {
            InitializeComponent();
            // Handlers must be attached before PopulateData, so that setting SelectedIndex there
            // triggers the first grid load.
            CreateFormEvents();
            // This must be set before PopulateData, which reads it to pick the starting day.
            m_blnDefaultToToday = blnDefaultToToday;
            PopulateData();
            
        }

        /// <summary>
        /// Returning true swallows the hardware back button, so the page can only be left by a tap,
        /// OK or Exit, and each of these completes the task.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        void CreateFormEvents()
        {
            this.txtSearch.TextChanged += txtSearch_TextChanged;
            this.btnOK.Clicked += btnOK_Clicked;
            this.btnExit.Clicked += btnExit_Clicked;
            this.cboDay.SelectedIndexChanged += cboDay_SelectedIndexChanged;
            this.lvCustomer.ItemTapped += lvCustomer_ItemTapped;
        }

        void PopulateData()
        {            
            cboDay.Items.Add("All");
            cboDay.Items.Add("Sunday");
            cboDay.Items.Add("Monday");
            cboDay.Items.Add("Tuesday");
            cboDay.Items.Add("Wednesday");
            cboDay.Items.Add("Thursday");
            cboDay.Items.Add("Friday");
            cboDay.Items.Add("Saturday");

            //if set yes, default the day-picker to today.
            if (m_blnDefaultToToday)
            {
                // Index 0 is "All" and Sunday through Saturday follow, so the day number is
                // shifted by one; for example, Tuesday (2) selects index 3.
                cboDay.SelectedIndex = (int)DateTime.Now.DayOfWeek + 1;
            }
            else
            {
                //0 = All
                cboDay.SelectedIndex = 0;
            }
        }

        void PopulateGrid()
        {
            try
            {
                // This reverses the shift: index 3 gives day 2. For "All" it gives -1, but that
                // branch never uses it.
                int intDayNo = cboDay.SelectedIndex - 1; 
                // Trimming makes a search of only spaces count as no search.
                string strSearchName = txtSearch.Text.Trim();

                if (cboDay.SelectedIndex == 0)
                {
                    if (strSearchName == "")
                    {
                        m_listCustomer = ScannerDatabase.GetCustomers();
                    }
                    else
                    {                        
                        m_listCustomer = ScannerDatabase.GetCustomers(strSearchName);
                    }                    
                }
                else
                {
                    if (strSearchName == "")
                    {
                        // Filters by the current run number in AppGlobals.IntRunNo and the chosen
                        // day.
                        m_listCustomer = ScannerDatabase.GetCustomers(AppGlobals.IntRunNo, intDayNo, false);
                    }
                    else
                    {                        
                        m_listCustomer = ScannerDatabase.GetCustomers(AppGlobals.IntRunNo, intDayNo, false, strSearchName);
                    }
                }

                lvCustomer.ItemsSource = m_listCustomer;

                lblItemCount.Text = "Customer Name (" + m_listCustomer.Count.ToString() + ")";

                // Reselects and scrolls to the customer chosen last time, without animation, so
                // reopening the page shows the earlier choice.
                foreach (Customers objCustomer in m_listCustomer)
                {
                    if (objCustomer.CustomerID == clsSettings.LastCustomerID)
                    {
                        lvCustomer.SelectedItem = objCustomer;
                        lvCustomer.ScrollTo(objCustomer, ScrollToPosition.MakeVisible, false);
                    }
                }
                // OK stays disabled until a row is selected, so btnOK_Clicked can cast
                // SelectedItem without a null check.
                if (lvCustomer.SelectedItem != null && cboDay.SelectedIndex >= 0)
                    btnOK.IsEnabled = true;
                else
                    btnOK.IsEnabled = false;
            }
            catch (Exception ex)
            { 
            }
        }

        async void lvCustomer_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e != null)
            {
                Customers objCustomers = (Customers)e.Item;
                m_intCustomerID = objCustomers.CustomerID;
                // One tap closes the page: a second quick tap must not pop the page below it.
                lvCustomer.ItemTapped -= lvCustomer_ItemTapped;

                // Saved so the next PopulateGrid preselects this customer.
                clsSettings.LastCustomerID = m_intCustomerID;

                // The page is popped before completing the task, so the awaiting caller resumes
                // only after the page is gone.
                await Navigation.PopModalAsync(false);
                // SetResult throws if FormDialogResult was never called.
                m_taskFormDialogResult.SetResult(AppMethods.DialogResult.Ok);

            }
        }

        void cboDay_SelectedIndexChanged(object sender, EventArgs e)
        {
            PopulateGrid();
        }

        async void btnOK_Clicked(object sender, EventArgs e)
        {
            Customers objCustomers = (Customers)lvCustomer.SelectedItem;
            m_intCustomerID = objCustomers.CustomerID;

            clsSettings.LastCustomerID = m_intCustomerID;
            // Disabling OK stops a second click from popping another page and calling SetResult
            // twice, which would throw.
            btnOK.IsEnabled = false;
            await Navigation.PopModalAsync(false);
            m_taskFormDialogResult.SetResult(AppMethods.DialogResult.Ok);
        }

        async void btnExit_Clicked(object sender, EventArgs e)
        {                           
            // Disabled for the same reason as OK: a second click would pop again and set the
            // result twice.
            btnExit.IsEnabled = false;
            await Navigation.PopModalAsync(false);            
            m_taskFormDialogResult.SetResult(AppMethods.DialogResult.Cancel);
        }

        void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke starts its own one-shot timer (the callback returns false), so a
            // burst of typing reloads the grid once per keystroke, each one second later.
            Device.StartTimer(TimeSpan.FromSeconds(1.00), () =>
            {                
                PopulateGrid();
                return false;
            });
        }
    }
}
