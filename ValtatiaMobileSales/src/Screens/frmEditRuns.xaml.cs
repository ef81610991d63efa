/*
 * Shows the distinct runs from ScannerDatabase on a modal page and lets the user add, edit or
 * soft-delete a run. A caller pushes the page modally and then awaits FormDialogResult. That task
 * completes only when Close is tapped, because the hardware back button is swallowed. Selecting a
 * row stores its run number in m_intRunNo, and the Edit handler passes that number to
 * frmEditRunCustomers. New asks for a number through frmInputValue, and Delete flags every row of
 * the selected run.
 */
using Valtatia.MobileSales.Databases;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Valtatia.MobileSales.Screens
{
    public partial class frmEditRuns : ContentPage
    {
        #region Declaration
        /// <summary>
        /// Created by FormDialogResult and completed by Close. It stays null until FormDialogResult
        /// is called, so the caller must call that before Close can be tapped.
        /// </summary>
        private TaskCompletionSource<AppMethods.DialogResult> m_taskFormDialogResult;
        private List<RunCustomers> m_ListRunCust;
        /// <summary>
        /// The run number that Edit opens. It is set by selecting a row or by a valid entry in New.
        /// </summary>
        private int m_intRunNo;
        #endregion
        #region Methods

        public Task<AppMethods.DialogResult> FormDialogResult()
        {
            // Each call replaces the completion source, so Close completes only the task from the
            // latest call.
            m_taskFormDialogResult = new TaskCompletionSource<AppMethods.DialogResult>();
            return m_taskFormDialogResult.Task;
        }

        public int RunNo { get { return m_intRunNo; } set { m_intRunNo = value; } }
        #endregion


        #region Constructor and Destructor
        public frmEditRuns()
        {
            InitializeComponent();

            Title = "Edit Run";

            btnClose.Clicked += btnClose_Clicked;
            btnDelete.Clicked += btnDelete_Clicked;
            btnEdit.Clicked += btnEdit_Clicked;
            btnNew.Clicked += btnNew_Clicked;
            lvRuns.ItemTapped += lvRuns_ItemTapped;
            lvRuns.ItemSelected += lvRuns_ItemSelected;

            PopulateData();

        }

        private void PopulateData()
        {
            m_ListRunCust = ScannerDatabase.GetRunCustomersDistinct(false);
            lvRuns.ItemsSource = m_ListRunCust;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true cancels the hardware back button, so the page closes and sets its
            // result only through Close.
            return true;
        }

        private void lvRuns_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }
            // Passes null event args. lvRuns_ItemSelected reads lvRuns.SelectedItem instead, so
            // tapping a row that is already selected still sets the run number.
            lvRuns_ItemSelected(sender, null);

        }

        private void lvRuns_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = (RunCustomers)lvRuns.SelectedItem;
            // The selection can also change to none.
            if (item == null)
                return;
            m_intRunNo = item.RunNo;
            btnEdit.IsEnabled = true;
            btnDelete.IsEnabled = true;
        }


        #endregion

        #region Events

        private async void btnNew_Clicked(object sender, EventArgs e)
        {
            frmInputValue objFrmInput = new frmInputValue("   Enter new run number:", "", Keyboard.Numeric);
            await Navigation.PushModalAsync(new NavigationPage(objFrmInput));
            AppMethods.DialogResult result = await objFrmInput.FormDialogResult();
            if (result != AppMethods.DialogResult.Ok)
                return;
            try
            {
                // Input such as "abc" throws FormatException, and "99999999999" exceeds int and
                // throws OverflowException. Both show the alert below and leave m_intRunNo
                // unchanged.
                m_intRunNo = int.Parse(objFrmInput.InputValue);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                DisplayAlert("Invalid Input", "Invalid number.", "OK");
                return;
            }
            // A run counts as existing when GetRunCustomers returns any row for that number.
            if(ScannerDatabase.GetRunCustomers(m_intRunNo, false).Count > 0)
            {
                DisplayAlert("Invalid Input", "Run already exists. Please enter new one!", "OK");
                return;
            }
            // The new run gets only its number and is appended to a freshly loaded list. Nothing
            // in this method writes it to the database.
            RunCustomers newRun = new RunCustomers();
            newRun.RunNo = m_intRunNo;
            m_ListRunCust = ScannerDatabase.GetRunCustomersDistinct(false);
            m_ListRunCust.Add(newRun);
            lvRuns.ItemsSource = m_ListRunCust;
        }

        private async void btnEdit_Clicked(object sender, EventArgs e)
        {
            
            // Opens the run held in m_intRunNo, which is the last selected row or the last number
            // accepted by New.
            frmEditRunCustomers objFrmEditRuns = new frmEditRunCustomers(m_intRunNo);
            await Navigation.PushModalAsync(new NavigationPage(objFrmEditRuns));
            await objFrmEditRuns.FormDialogResult();
        }

        private async void btnDelete_Clicked(object sender, EventArgs e)
        {
            if (lvRuns.SelectedItem != null)
            {
                bool result = await DisplayAlert("Question?" , "Would you like to delete this Run No" , "Yes" , "No");
                if(result == true)
                {
                    RunCustomers selectedRun = (RunCustomers)lvRuns.SelectedItem;
                    // This is a soft delete. Every row of the run is flagged Deleted and Modified
                    // and stored again rather than removed.
                    foreach (RunCustomers rc in ScannerDatabase.GetRunCustomers(selectedRun.RunNo, false))
                    {
                        rc.Modified = true;
                        rc.Deleted = true;
                        ScannerDatabase.InsertReplaceRunCustomers(rc);
                    }

                    // Reloads the distinct runs from the database after the rows have been
                    // rewritten.
                    PopulateData();
                }
            }

        }

        private async void btnClose_Clicked(object sender, EventArgs e)
        {
            // Disabled first so that a second tap cannot call SetResult on a source that has
            // already completed, which would throw.
            btnClose.IsEnabled = false;
            m_taskFormDialogResult.SetResult(AppMethods.DialogResult.Cancel);
            await Navigation.PopModalAsync(false);
        }
        #endregion
    }
}
