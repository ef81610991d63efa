/*
 * Shows one customer's orders from a chosen number of past weeks and lets the user pick one or
 * copy it as a new order. Setting the week picker's index runs PopulateData, which fills the list
 * and preselects its first order. Callers get the outcome by awaiting FormDialogResult: each
 * button closes the modal page and then completes that task with Ok (order picked), Yes (order
 * copied) or Cancel, leaving the chosen or new order's ID in OrderID.
 */
using Valtatia.MobileSales.Databases;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Valtatia.MobileSales.Screens
{
	public partial class frmOrderHistory : ContentPage
	{
		#region "Private Fields"

		private int m_intOrderID = -1;
		private int m_intCustomerID;

		private List<Orders> m_listOrder;
		private TaskCompletionSource<AppMethods.DialogResult> m_taskFormDialogResult;

		#endregion

		#region "Properties"

		public int CustomerID
		{
			get { return m_intCustomerID; }
			set { m_intCustomerID = value; }
		}

		public int OrderID
		{
			get { return m_intOrderID; }
			set { m_intOrderID = value; }
		}

		#endregion

		public frmOrderHistory(int intCustomerID)
		{
			InitializeComponent();

			Title = "Outstanding Orders";

			PopulateWeek();
			CreateControlEvents();

			// The customer ID must be set and the handlers attached before the index is assigned,
			// because that assignment fires SelectedIndexChanged and so PopulateData.
			m_intCustomerID = intCustomerID;
			cboWeek.SelectedIndex = 0; //1 Week
		}

		#region "Methods"

		/// <summary>
		/// Must be called before the user can press a button, since every button handler completes
		/// this source.
		/// </summary>
		public Task<AppMethods.DialogResult> FormDialogResult()
		{
			m_taskFormDialogResult = new TaskCompletionSource<AppMethods.DialogResult>();
			return m_taskFormDialogResult.Task;
		}

		private void CreateControlEvents()
		{
			cboWeek.SelectedIndexChanged += cboWeek_SelectedIndexChanged;
			btnExit.Clicked += btnExit_Clicked;
			btnUse.Clicked += btnUse_Clicked;
			btnOK.Clicked += btnOK_Clicked;
			lvOrders.ItemSelected += lvOrders_ItemSelected;
		}

		private void PopulateWeek()
		{
			cboWeek.Items.Add("1 Week");
			cboWeek.Items.Add("2 Weeks");
			cboWeek.Items.Add("4 Weeks");
			cboWeek.Items.Add("6 Weeks");
			cboWeek.Items.Add("8 Weeks");
			cboWeek.Items.Add("10 Weeks");
			cboWeek.Items.Add("12 Weeks");
		}

		private void PopulateData()
		{
			Customers datCustomers = ScannerDatabase.GetCustomers(m_intCustomerID);
			if (datCustomers != null)
			{
				lblCustomer.Text = datCustomers.Name;
			}

			// Maps picker index to weeks: index 0 gives Math.Max(0, 1) = 1 week, index 2 gives 4
			// and index 6 gives 12, matching the labels.
			DateTime datStartDate = AppMethods.GetDateByWeek(Math.Max(cboWeek.SelectedIndex * 2, 1));

			m_listOrder = ScannerDatabase.GetOrdersByCustomer(m_intCustomerID).FindAll(i => i.OrderDate >= datStartDate);
			lvOrders.ItemsSource = m_listOrder;
			if (m_listOrder.Count > 0)
			{
				lvOrders.SelectedItem = m_listOrder[0];
			}

			btnOK.IsEnabled = (lvOrders.SelectedItem != null && cboWeek.SelectedIndex >= 0);
		}

		#endregion

		#region "Events"

		/// <summary>
		/// Returning true swallows the hardware back button, so the page closes only through the
		/// buttons that set a dialog result.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			return true;
		}

		private async void btnOK_Clicked(object sender, EventArgs e)
		{
			if (lvOrders.SelectedItem != null)
			{
				Orders datOrder = (Orders)lvOrders.SelectedItem;

				m_intOrderID = datOrder.OrderID;
				// Disabling the button stops a second tap from firing again while the pop is
				// awaited.
				btnOK.IsEnabled = false;
				await Navigation.PopModalAsync(false);
				m_taskFormDialogResult.SetResult(AppMethods.DialogResult.Ok);
			}
		}

		private async void btnUse_Clicked(object sender, EventArgs e)
		{
			if (lvOrders.SelectedItem != null)
			{
				Orders datOrder = (Orders)lvOrders.SelectedItem;

				List<OrderItemDetails> datOrderItem = ScannerDatabase.GetOrderItemsDetails(datOrder.OrderID);

				DateTime datDate = DateTime.Now;
				// Whole days from now until GetNextWeekDay's result, with the fraction truncated.
				int intDays =  (int)(datDate.GetNextWeekDay() - datDate).TotalDays;

				// Reuses the selected order object in place, giving it a new set ID and date, so
				// the insert creates a fresh copy of it.
				datOrder.OrderSetID = Guid.NewGuid();
				datOrder.OrderDate = datDate;
				datOrder.OrderDays = intDays;
				datOrder.Uploaded = false;

				// OrderID now holds the new order's ID returned by the insert, and the copied
				// items are attached to it.
				m_intOrderID = ScannerDatabase.InsertOrders(datOrder);

				foreach (OrderItemDetails oid in datOrderItem)
				{
					ScannerDatabase.InsertOrderItems(new OrderItems()
					{
						OrderID = m_intOrderID,
						ProductID = oid.ProductID,
						Quantity = oid.Quantity,
						Price = oid.Price,
						Notes = oid.Notes
					});
				}

				btnUse.IsEnabled = false;
				await Navigation.PopModalAsync(false);
				m_taskFormDialogResult.SetResult(AppMethods.DialogResult.Yes);
			}
		}

		private async void btnExit_Clicked(object sender, EventArgs e)
		{
			btnExit.IsEnabled = false;
		    await Navigation.PopModalAsync(false);
            m_taskFormDialogResult.SetResult(AppMethods.DialogResult.Cancel);
		}

		private void cboWeek_SelectedIndexChanged(object sender, EventArgs e)
		{
			PopulateData();
		}

		private void lvOrders_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			btnOK.IsEnabled = true;
			btnUse.IsEnabled = true;
		}

		#endregion
	}
}
