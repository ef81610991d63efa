/*
 * Shows the orders waiting to be sent as a modal dialog, lets the user pick which ones go, and
 * hands the picked order IDs back to the caller. PopulateData loads the orders, marks each one due
 * or not, and fills m_lstOrderIDs and the counters. btnDue_Clicked flips one order and keeps the
 * ID list and counter in step. The caller pushes the page, awaits FormDialogResult and then reads
 * OrderIDList; OK and Exit pop the page and complete that result.
 */
using Valtatia.MobileSales.Databases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Valtatia.MobileSales.Screens
{
	public partial class frmSendOrders : ContentPage
	{
		/// <summary>
		/// Created by FormDialogResult and completed once by OK or Exit, so it must exist before
		/// either button is tapped.
		/// </summary>
		private TaskCompletionSource<AppMethods.DialogResult> m_taskFormDialogResult;
		/// <summary>
		/// IDs of the orders chosen for sending; each ID is held at most once.
		/// </summary>
		List<int> m_lstOrderIDs = null;
		/// <summary>
		/// Counts every order loaded, including ones the due-only filter hides.
		/// </summary>
		private int m_intNumOrders;
		/// <summary>
		/// Equals the number of due orders after loading, then moves with each toggle.
		/// </summary>
		private int m_intNumSelectedOrders;
		private List<OrderDetailsSending> m_listOrderItemDetails;
		public frmSendOrders()
        {
			InitializeComponent();

			Title = "Order Selection";

			btnExit.Clicked += btnExit_Clicked;
			btnOK.Clicked += btnOK_Clicked;
			btnShowOnlyDue.Clicked += btnShowOnlyDue_Clicked;
			lvCustomer.ItemTapped += lvCustomer_ItemTapped;

			PopulateData();
        }
		public Task<AppMethods.DialogResult> FormDialogResult() 
		{ 
			m_taskFormDialogResult = new TaskCompletionSource<AppMethods.DialogResult>(); 
			return m_taskFormDialogResult.Task; 
		}

		public List<int> OrderIDList { get => m_lstOrderIDs; set => m_lstOrderIDs = value; }

		private void PopulateData() {

			m_lstOrderIDs = new List<int>();
			m_intNumOrders = 0;
			m_intNumSelectedOrders = 0;

			m_listOrderItemDetails = ScannerDatabase.GetOrderItemsDetailsSending(false, true);
			// Loops over a copy because orders that are not due may be removed from
			// m_listOrderItemDetails inside the loop.
			foreach (OrderDetailsSending orderItem in m_listOrderItemDetails.ToList())
			{
				m_intNumOrders++;

				// An order is due unless it is dated more than one day past now: with now at noon,
				// an order dated two days ahead is not due, while one dated tomorrow morning is.
				if (orderItem.OrderDate > DateTime.Now.Add(TimeSpan.FromDays(1)))
				{
					orderItem.Due = false;
				}
				else
				{
					orderItem.Due = true;
					m_intNumSelectedOrders++;
				}

				// Only due orders start in the ID list. The button text "X" means the filter is on,
				// so orders that are not due are not listed either.
				if (orderItem.Due)
				{
					if (!m_lstOrderIDs.Contains(orderItem.OrderID))
					{
						m_lstOrderIDs.Add(orderItem.OrderID);
					}
				}
				else
				{
					if (m_lstOrderIDs.Contains(orderItem.OrderID))
					{
						m_lstOrderIDs.Remove(orderItem.OrderID);
					}
					// With the filter on and five orders of which two are not due, the list shows
					// three rows while the labels read Order Count 5 and Selected 3.
					if (btnShowOnlyDue.Text == "X")
						m_listOrderItemDetails.Remove(orderItem);
				}
			}

			lvCustomer.ItemsSource = m_listOrderItemDetails;
			lblOrderCount.Text = string.Format("Order Count: {0}", m_intNumOrders);
			lblSelectedCount.Text = string.Format("Selected: {0}", m_intNumSelectedOrders);
		}

		/// <summary>
		/// Returning true swallows the hardware back button, so the page closes only through OK or
		/// Exit and the awaited result gets set.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			return true;
		}

		private void btnShowOnlyDue_Clicked(object sender, EventArgs e)
		{
			// Rebuilding from the database resets every manual selection to the due rule.
			if (btnShowOnlyDue.Text == "X")
				btnShowOnlyDue.Text = "";
			else
				btnShowOnlyDue.Text = "X";
			PopulateData();
		}
		private void btnDue_Clicked(object sender, EventArgs e)
		{
			MyButton btn = (MyButton)sender;
			foreach (OrderDetailsSending orderItem in m_listOrderItemDetails)
			{
				// CommandParameter must hold the order ID as a boxed int, otherwise the cast
				// throws.
				if (orderItem.OrderID==(int) btn.CommandParameter)
				{
					if (orderItem.Due)
					{
						orderItem.Due = false;
						// The counter moves only when the ID list really changes, keeping Selected
						// equal to the number of IDs.
						if (m_lstOrderIDs.Contains(orderItem.OrderID))
						{
							m_lstOrderIDs.Remove(orderItem.OrderID);
							m_intNumSelectedOrders--;
						}
					}
					else
					{
						orderItem.Due = true;
						if (!m_lstOrderIDs.Contains(orderItem.OrderID))
						{
							m_lstOrderIDs.Add(orderItem.OrderID);
							m_intNumSelectedOrders++;
						}
					}

					// A fresh list instance is bound so the ListView redraws its rows with the
					// changed Due flags.
					List<OrderDetailsSending> listData = new List<OrderDetailsSending>();
					listData.AddRange(m_listOrderItemDetails.ToList());
					lvCustomer.ItemsSource = listData;
					lblOrderCount.Text = string.Format("Order Count: {0}", m_intNumOrders);
					lblSelectedCount.Text = string.Format("Selected: {0}", m_intNumSelectedOrders);

					break;
				}
			}
		}
		private async void btnOK_Clicked(object sender, EventArgs e)
		{
			// Disabling the button first stops a second tap from calling SetResult again, which
			// throws once the task is done.
			btnOK.IsEnabled = false;
			// Popping before SetResult lets the caller resume after the page has left the stack.
			await this.Navigation.PopModalAsync(false);
			m_taskFormDialogResult.SetResult(AppMethods.DialogResult.Ok);
		}

		private async void btnExit_Clicked(object sender, EventArgs e)
		{
			btnExit.IsEnabled = false;
			await this.Navigation.PopModalAsync(false);
			m_taskFormDialogResult.SetResult(AppMethods.DialogResult.Cancel);
		}

		private async void lvCustomer_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			// The order details page opens first; the order items page follows only if that page
			// returns Ok, using the order it loaded.
			OrderDetailsSending objOrder = (OrderDetailsSending)lvCustomer.SelectedItem;
			frmOrderDetails dlgOrderDetails = new frmOrderDetails(objOrder.OrderID, -1, Guid.Empty, AppMethods.OrderOpenMode.ViewOrder);
			await Navigation.PushModalAsync(new NavigationPage(dlgOrderDetails));
			AppMethods.DialogResult resultDialogDetails = await dlgOrderDetails.FormDialogResult();

			if (resultDialogDetails == AppMethods.DialogResult.Ok)
			{
				frmOrderItems dlgOrderItems = new frmOrderItems(dlgOrderDetails.Order, AppMethods.OrderOpenMode.ViewOrder);

				await Navigation.PushModalAsync(new NavigationPage(dlgOrderItems)); 
				await dlgOrderItems.FormDialogResult();
			}
		}
	}
}
