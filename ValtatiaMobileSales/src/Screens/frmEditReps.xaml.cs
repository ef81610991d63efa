/*
 * Shows the representatives that are not deleted and lets the user add, rename and soft-delete
 * them. Each change is written straight to ScannerDatabase, and PopulateData then reloads the list
 * and resets the edit controls. FormDialogResult must be called before Close is pressed, because
 * btnClose_Clicked completes the task it creates. The back button is swallowed, so Close is the
 * only way out, and the page always reports Cancel.
 */
using static Valtatia.MobileSales.AppMethods;
using Valtatia.MobileSales.Databases;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Valtatia.MobileSales.Screens
{
    public partial class frmEditReps : ContentPage
    {
        /// <summary>
        /// Created by FormDialogResult and completed once by btnClose_Clicked, which resumes the
        /// awaiting caller.
        /// </summary>
        TaskCompletionSource<AppMethods.DialogResult> m_taskFormDialogResult;
        /// <summary>
        /// Rows from GetRepresentativesDeleted(false), also used as the list view's ItemsSource;
        /// each PopulateData replaces the list.
        /// </summary>
        List<Valtatia.MobileSales.Databases.Representatives> m_listReps;

        /// <summary>
        /// Each call replaces the completion source, so only the task from the latest call is
        /// completed on close.
        /// </summary>
        public Task<AppMethods.DialogResult> FormDialogResult()
        {
            // Set the source of the Task so that it can be returned when the form is being displayed
            m_taskFormDialogResult = new TaskCompletionSource<AppMethods.DialogResult>();
            return m_taskFormDialogResult.Task;
        }

        public frmEditReps()
        {
            InitializeComponent();

            Title = "Edit Rep";

            btnClose.Clicked += btnClose_Clicked;
            btnSave.Clicked += btnSave_Clicked;
            btnNew.Clicked += btnNew_Clicked;
            btnRemove.Clicked += btnRemove_Clicked;

            lvReps.ItemTapped += lvReps_ItemTapped;
            lvReps.ItemSelected += lvReps_ItemSelected;

            PopulateData();
        }

        /// <summary>
        /// Also resets the edit state: the text boxes are cleared and Remove and Save stay disabled
        /// until a row is selected again.
        /// </summary>
        void PopulateData()
        {
            m_listReps = ScannerDatabase.GetRepresentativesDeleted(false);

            lvReps.ItemsSource = m_listReps;
            btnRemove.IsEnabled = false;
            btnSave.IsEnabled = false;
            txtInitials.Text = "";
            txtName.Text = "";
        }

        protected override bool OnBackButtonPressed ()
		{
            // Returning true consumes the hardware back button, so the dialog task is only
            // completed through Close.
            return (true);
        }

        async void btnRemove_Clicked(object sender, EventArgs e)
        {
            if (lvReps.SelectedItem != null)
            {
                // Are you sure???
                if (await DisplayAlert("Question?", "Would you like to delete this Rep", "Yes", "No"))
                {
                    Representatives rep = (Representatives)lvReps.SelectedItem;

                    // Soft delete: the row stays in the database with Deleted set, and the
                    // reload's Deleted = false query leaves it out.
                    rep.Deleted = true;
                    rep.Modified = true;
                    ScannerDatabase.InsertOrReplaceRepresentatives(rep);

                    PopulateData();
                }
            }
        }

        void btnNew_Clicked(object sender, EventArgs e)
        {
            Representatives rep = new Representatives();
            
            rep.RepID = Guid.NewGuid();
            rep.Initials = "New";
            rep.Name = "New Name";
            rep.Modified = true;
            rep.Deleted = false;
            
            m_listReps.Add(rep);

            ScannerDatabase.InsertRepresentatives(rep);

            PopulateData();
            
            // PopulateData has reloaded m_listReps from the database, sorted by Name, so the new
            // rep is found by its RepID.
            lvReps.SelectedItem = m_listReps.Find(i => i.RepID == rep.RepID);
        }

        void btnSave_Clicked(object sender, EventArgs e)
        {
            if (lvReps.SelectedItem != null)
            {
                string strInitials = txtInitials.Text.Trim();
                string strName = txtName.Text.Trim();

                // Blank or whitespace-only input is rejected before anything is written; the alert
                // is not awaited, so the method returns while it is shown.
                if ((strInitials.Length == 0) || (strName.Length == 0))
                {
                    DisplayAlert("Invalid Input", "Initials or Name cannot be emmpty", "OK");
                    return;
                }

                // The edits go onto the selected object and are then written back by
                // InsertOrReplace.
                Representatives rep = (Representatives)lvReps.SelectedItem;

                rep.Initials = strInitials;
                rep.Name = strName;
                rep.Modified = true;
                ScannerDatabase.InsertOrReplaceRepresentatives(rep);

                PopulateData();
            }
        }

        async void btnClose_Clicked(object sender, EventArgs e)
        {
            // User hasn't done anything so set the
            // TaskCompletionSource Result to Cancel & pop the form off the display
            btnClose.IsEnabled = false;
            m_taskFormDialogResult.SetResult(AppMethods.DialogResult.Cancel);
            await Navigation.PopModalAsync(false);
        }

        void lvReps_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (lvReps.SelectedItem != null)
            {
                // Tapping the row that is already selected may raise no ItemSelected, so the
                // handler is called directly to refill the text boxes; it reads SelectedItem and
                // ignores its arguments.
                lvReps_ItemSelected(null, null);
            }
        }

        void lvReps_ItemSelected (object sender, SelectedItemChangedEventArgs e)
        {
            Representatives rep = (Representatives)lvReps.SelectedItem;
            // The selection can also change to none.
            if (rep == null)
                return;

            // Copies the selected rep into the editors and enables Save and Remove.
            txtInitials.Text = rep.Initials;
            txtName.Text = rep.Name;

            btnRemove.IsEnabled = true;
            btnSave.IsEnabled = true;
        }
    }

}
