/*
 * Shows a modal page for creating, editing or viewing one customer's order delivery date, PO
 * number and instructions, and reports how it closed through a task. The constructor stores the
 * IDs and mode. PopulateData then fills the fields with new defaults or with the stored order, and
 * SetEditMode enables the controls the mode allows. The caller shows the page and awaits
 * FormDialogResult. OK builds Order and returns Ok, a confirmed Delete removes the order and
 * returns Abort, and Exit or a missing order or customer returns Cancel; each of these pops the
 * modal page.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Valtatia.MobileSales.Screens
{
	public partial class frmOrderDetails : ContentPage
	{
		/// <summary>
		/// Null until FormDialogResult runs. The exit paths complete it with SetResult, which
		/// throws if the source is already completed.
		/// </summary>
		private TaskCompletionSource<AppMethods.DialogResult> m_taskFormDialogResult;
		/// <summary>
		/// Completed by the first FormDialogResult call. The loaders await it so they never pop the
		/// page or touch m_taskFormDialogResult before the page is shown and that source exists.
		/// </summary>
		private TaskCompletionSource<bool> m_taskFormShown = new TaskCompletionSource<bool>();
        /// <summary>
        /// Must be called before any button can finish; every exit path calls SetResult on this
        /// source. Each call replaces the previous source, so an earlier task never completes.
        /// The caller calls it once the page is shown, which lets a form whose order or customer
        /// is missing close itself.
        /// </summary>
        public Task<AppMethods.DialogResult> FormDialogResult()
        {
            m_taskFormDialogResult = new TaskCompletionSource<AppMethods.DialogResult>();
            // TrySetResult rather than SetResult, so calling FormDialogResult again does not throw
            // on this already completed source.
            m_taskFormShown.TrySetResult(true);
            return m_taskFormDialogResult.Task;
        }

		private TaskCompletionSource<Databases.Orders> m_taskOrders;

		public int OrderID
        {
            get { return m_intOrderID; }
            set { m_intOrderID = value; }
        }
        public int CustomerID
        {
            get { return m_intCustomerID; }
            set { m_intCustomerID = value; }
        }
        public Guid RepID
        {
            get { return m_guidRepID; }
            set { m_guidRepID = value; }
        }
        public Databases.Orders Order
        {
			get { return m_objOrder; }
			set { m_objOrder = value; }
		}
        public AppMethods.OrderOpenMode OrderOpenMode{
			get { return m_OrderOpenMode; }
		    set { m_OrderOpenMode = value; }
		}

		private AppMethods.OrderOpenMode m_OrderOpenMode;
        private Databases.Orders m_objOrder;
        private int m_intOrderID;
        private int m_intCustomerID;
		private Guid m_guidOrderSetID;
        private Guid m_guidRepID;
		private int m_intOrderDays;
		private DateTime m_dtOrderDate;
		private String m_strPONumber;
		private String m_strInstructions;
		private String m_strDepartment;

		public frmOrderDetails(int intOrderID, int intCustomerID, Guid guiRepID, AppMethods.OrderOpenMode orderMode)
		{
			InitializeComponent();

			this.Title = "Order Details";

			CreateFormEvents();

			m_intOrderID = intOrderID;
			m_intCustomerID = intCustomerID;
			m_guidRepID = guiRepID;
			m_OrderOpenMode = orderMode;

			PopulateData();
		}

		private void CreateFormEvents()
		{
			btnExit.Clicked += btnExit_Clicked;
			btnDelete.Clicked += btnDelete_Clicked;
			btnOK.Clicked += btnOK_Clicked;
		}

        private void PopulateData()
        {
			// Edit and View both read the stored order. They differ only in the controls
			// SetEditMode enables.
			switch (m_OrderOpenMode)
			{
				case AppMethods.OrderOpenMode.NewOrder:
					NewOrder();
					break;
				case AppMethods.OrderOpenMode.EditOrder:
					LoadOrder();
					break;
                case AppMethods.OrderOpenMode.ViewOrder:
                    LoadOrder();
                    break;
			}

            // NewOrder and LoadOrder are async void and run synchronously up to their first await,
            // which they reach only when data is missing. On the normal path, all fields are
            // filled before the controls are set.
            SetEditMode();
        }

        private async void NewOrder()
        {
            // -1 marks an order with no database row. It is copied into Order when OK is pressed.
            m_intOrderID = -1;
            m_guidOrderSetID = Guid.NewGuid();
			m_strDepartment = Classes.clsSettings.LastDepartment;
			m_intOrderDays = (dtpDeliveryDate.Date - DateTime.Now.Date).Days;
			m_dtOrderDate = DateTime.Now;
			m_strPONumber = "";
			m_strInstructions = "";

			// The default delivery date comes from GetNextWeekDay. OK later turns the picked date
			// into a day offset from m_dtOrderDate.
			dtpDeliveryDate.SetValue(DatePicker.DateProperty, AppMethods.GetNextWeekDay(DateTime.Now));

			var customer = Databases.ScannerDatabase.GetCustomers(m_intCustomerID);
            if (customer != null)
                lblCustomer.Text = customer.Name;
            else
            {
				// Runs from the constructor, before the page is shown, so it waits for the caller to
				// show the page and call FormDialogResult.
				await m_taskFormShown.Task;
				await Navigation.PopModalAsync(false);
                m_taskFormDialogResult.SetResult(AppMethods.DialogResult.Cancel);
            }
        }

        private async void LoadOrder()
        {
            // A negative ID skips the lookup and keeps the customer and rep passed to the
            // constructor.
            if (m_intOrderID >= 0)
            {
                var order = Databases.ScannerDatabase.GetOrders(m_intOrderID);
                if (order != null)
                {
                    m_guidOrderSetID = order.OrderSetID;
                    m_intCustomerID = order.CustomerID;
                    m_strDepartment = order.Department;
                    m_guidRepID = order.RepID;
                    m_intOrderDays =order.OrderDays;
                    m_dtOrderDate = order.OrderDate;
                    m_strPONumber = order.PONumber;
                    m_strInstructions = order.Instructions;
                }
                else
                {
                    await m_taskFormShown.Task;
                    await Navigation.PopModalAsync(false);
                    m_taskFormDialogResult.SetResult(AppMethods.DialogResult.Cancel);
                    return;
                }
            }

			var customer = Databases.ScannerDatabase.GetCustomers(m_intCustomerID);
			if (customer != null)
				lblCustomer.Text = customer.Name;
			else
			{
				// Here the result is set before the page is popped, the reverse of the order used
				// on the other paths.
				await m_taskFormShown.Task;
				m_taskFormDialogResult.SetResult(AppMethods.DialogResult.Cancel);
				await Navigation.PopModalAsync(false);
                return;
			}

            // Delivery date is the order day plus OrderDays, ignoring time of day. An order dated
            // day D at any hour with OrderDays 3 shows D+3.
            dtpDeliveryDate.SetValue(DatePicker.DateProperty, m_dtOrderDate.Date.AddDays(m_intOrderDays));
			txtPONumber.Text = m_strPONumber;
			txtInstructions.Text = m_strInstructions;
        }

        private void SetEditMode()
        {
            // Only EditOrder allows Delete. ViewOrder locks every input, so OK then returns the
            // loaded values unchanged.
            switch (m_OrderOpenMode)
            {
                case AppMethods.OrderOpenMode.NewOrder:
                    btnDelete.IsEnabled = false;
                    txtInstructions.IsEnabled = true;
                    txtPONumber.IsEnabled = true;
                    dtpDeliveryDate.IsEnabled = true;
					break;
                case AppMethods.OrderOpenMode.EditOrder:
					btnDelete.IsEnabled = true;
					txtInstructions.IsEnabled = true;
					txtPONumber.IsEnabled = true;
					dtpDeliveryDate.IsEnabled = true;
					break;
				case AppMethods.OrderOpenMode.ViewOrder:
					btnDelete.IsEnabled = false;
					txtInstructions.IsEnabled = false;
					txtPONumber.IsEnabled = false;
					dtpDeliveryDate.IsEnabled = false;
					break;
			}
        }

        /// <summary>
        /// Returning true marks back as handled, so the hardware back button never closes the page.
        /// The result comes only from the buttons or the self-closing paths.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
			return true;
        }

        async void btnOK_Clicked(System.Object sender, System.EventArgs e)
        {
			// Whole days between the picked date and the order date, both taken at midnight. An
			// order made today with tomorrow picked gives 1.
			m_intOrderDays = (dtpDeliveryDate.Date - m_dtOrderDate.Date).Days;

            switch (m_OrderOpenMode)
            {
                case AppMethods.OrderOpenMode.NewOrder:
					// A new OrderSetID is drawn here, replacing the one made in NewOrder, and the
					// department is read from settings again at save time.
					m_guidOrderSetID = Guid.NewGuid();
					m_strPONumber = this.txtPONumber.Text;
					m_strInstructions = this.txtInstructions.Text;
                    m_strDepartment = Classes.clsSettings.LastDepartment;
                    break;
                case AppMethods.OrderOpenMode.EditOrder:
					m_strPONumber = this.txtPONumber.Text;
					m_strInstructions = this.txtInstructions.Text;
					// Edit re-reads the stored row and writes back only the days, PO number and
					// instructions, leaving its other columns as stored.
					var order = Databases.ScannerDatabase.GetOrders(m_intOrderID);
					order.OrderDays = m_intOrderDays;
					order.PONumber = m_strPONumber;
					order.Instructions = m_strInstructions;
					Databases.ScannerDatabase.UpdateOrders(order);
					break;
			}

			// Built in every mode from the fields. In NewOrder nothing is written to the database
			// here; the order is handed back only through the Order property.
			m_objOrder = new Databases.Orders();
            m_objOrder.OrderID = m_intOrderID;
            m_objOrder.CustomerID = m_intCustomerID;
            m_objOrder.OrderSetID = m_guidOrderSetID;
            m_objOrder.RepID = m_guidRepID;
            m_objOrder.OrderDays = m_intOrderDays;
            m_objOrder.OrderDate = m_dtOrderDate;
            m_objOrder.PONumber = m_strPONumber;
            m_objOrder.Instructions = m_strInstructions;
            m_objOrder.Department = m_strDepartment;
			m_objOrder.Uploaded = false;

			// Disabled before the await so a second tap during the pop cannot run the handler
			// again and call SetResult on a completed source, which throws.
			btnOK.IsEnabled = false;
			await Navigation.PopModalAsync(false);

            m_taskFormDialogResult.SetResult(AppMethods.DialogResult.Ok);
		}

		async void btnDelete_Clicked(System.Object sender, System.EventArgs e)
		{
			var result = await DisplayAlert("Question?", "Would you like to delete it", "Yes", "No");
            if (result == true)
            {
                // Items are removed by order ID before the order row itself. Abort then tells the
                // caller the order is gone.
                Databases.ScannerDatabase.DeleteOrderItemsByOrderID(m_intOrderID);
				Databases.ScannerDatabase.DeleteOrders(m_intOrderID);

				await Navigation.PopModalAsync(false);
                m_taskFormDialogResult.SetResult(AppMethods.DialogResult.Abort);

			}
		}

		async void btnExit_Clicked(System.Object sender, System.EventArgs e)
		{
			// Disabled for the same reason as OK: a repeated tap would complete the task twice.
			btnExit.IsEnabled = false;
			await Navigation.PopModalAsync(false);
            m_taskFormDialogResult.SetResult(AppMethods.DialogResult.Cancel);
		}
	}
}
