/*
 * Shows a customer's outstanding orders as a modal page and reports the user's choice back through
 * a task. The caller calls FormDialogResult, pushes the page and awaits the returned task. Each
 * exit path pops the page first and then completes the task: Yes for a new order, Cancel for exit,
 * and Ok for a tapped order, with OrderID set. The back button is blocked, so those three paths
 * are the only ways out.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Valtatia.MobileSales.Screens
{
    public partial class frmOrderSelect : ContentPage
    {
        /// <summary>
        /// Created by FormDialogResult, which must run before any handler fires; otherwise
        /// SetResult is called on null.
        /// </summary>
        private TaskCompletionSource<AppMethods.DialogResult> m_taskFormDialogResult;
        private int m_intCustomerID;
        private List<Databases.Orders> m_listOrders;

        public Task<AppMethods.DialogResult> FormDialogResult()
        {
            m_taskFormDialogResult = new TaskCompletionSource<AppMethods.DialogResult>();

            return m_taskFormDialogResult.Task;
        }

        /// <summary>
        /// Stays -1 unless an order is tapped, so after Yes or Cancel the caller reads -1.
        /// </summary>
        private int m_intOrderID = -1;
        public int OrderID
        {
            get { return m_intOrderID; }
            set { m_intOrderID = value; }
        }

        public frmOrderSelect(int intCustomerID)
        {
            InitializeComponent();

            Title = "Outstanding Orders";

            btnExit.Clicked += btnExit_Clicked;
            btnNew.Clicked += btnNew_Clicked;
            lvOrders.ItemTapped += lvOrders_ItemTapped;

            m_intCustomerID = intCustomerID;

            PopulateData();
        }

        private void PopulateData()
        {
            Databases.Customers customer = Databases.ScannerDatabase.GetCustomers(m_intCustomerID);
            // With an unknown customer the label and list are left empty, but the page still
            // opens.
            if (customer != null)
            {
                lblCustomer.Text = customer.Name;

                m_listOrders = Databases.ScannerDatabase.GetOrdersByCustomer(m_intCustomerID, false);
                lvOrders.ItemsSource = m_listOrders;
            }
        }

        #region Events

        /// <summary>
        /// Returning true swallows the hardware back button, so the awaited task is never left
        /// without a result.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
        private async void btnNew_Clicked(object sender, EventArgs e)
        {
            // Disabling first stops a double click from popping a second page and calling
            // SetResult twice, which would throw.
            btnNew.IsEnabled = false;
            await Navigation.PopModalAsync(false);

            // Completed after the pop, so the awaiting caller resumes with this page already gone.
            m_taskFormDialogResult.SetResult(AppMethods.DialogResult.Yes);
        }

        private async void btnExit_Clicked(object sender, EventArgs e)
        {
            btnExit.IsEnabled = false;
            await Navigation.PopModalAsync(false);

            m_taskFormDialogResult.SetResult(AppMethods.DialogResult.Cancel);
        }
       

        private async void lvOrders_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e != null)
            {
                m_intOrderID = ((Databases.Orders)e.Item).OrderID;
                // One tap closes the page: a second quick tap must not pop the page below it.
                lvOrders.ItemTapped -= lvOrders_ItemTapped;

                await Navigation.PopModalAsync(false);

                m_taskFormDialogResult.SetResult(AppMethods.DialogResult.Ok);
            }
        }
        #endregion
    }
}
