/*
 * Runs the order-line entry page. The constructor wires control events, fills the department
 * picker, loads the order and enables or disables entry by open mode. The user types a product
 * code and a quantity, and each valid pair becomes an order item written through ScannerDatabase,
 * after which the list view is reloaded from the database. Lines are grouped into one order per
 * department under a shared order set ID, and this page inserts an order row only when the first
 * line is added while the current order ID is negative. The caller pushes the page modally and
 * awaits FormDialogResult, which completes when the page closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using static Valtatia.MobileSales.AppMethods;
using Valtatia.MobileSales.Databases;
using Valtatia.MobileSales.Screens;

//*****************************************************************************
// This class allows the user to enter a sales order
//*****************************************************************************
namespace Valtatia.MobileSales.Screens
{
    public partial class frmOrderItems : ContentPage
    {
        #region "Variables"

        private TaskCompletionSource<DialogResult> m_taskFormDialogResult;
		/// <summary>
		/// Created with the page and completed by the first FormDialogResult call, so PopulateData
		/// can wait until the caller is listening before it closes the page.
		/// </summary>
		private TaskCompletionSource<bool> m_taskFormShown = new TaskCompletionSource<bool>();
		private OrderOpenMode m_OrderOpenMode = OrderOpenMode.NewOrder;
		/// <summary>
		/// Holds -1 when the current department has no order yet in this order set; AddProduct then
		/// creates one before it inserts the line.
		/// </summary>
		private int m_intOrderID;
		private int m_intCustomerID;
		/// <summary>
		/// Ties together the separate per-department orders that make up one sales order.
		/// </summary>
		private Guid m_guidOrderSetID;
		private Guid m_guidRepID;
		private int m_intOrderDays;
		private DateTime m_dtOrderDate;
		private string m_strPONumber;
		private string m_strInstructions;
		private string m_strDepartment;
		private Databases.Orders m_objOrder;
		private List<OrderItemDetails> m_listOrderItemDetails;

		#endregion
		#region "Function/Sub - Public"

		//Returns the dialog box's result
		public Task<DialogResult> FormDialogResult()
		{
			// A fresh TaskCompletionSource is made on every call, so the caller must call this
			// before the form sets a result. Otherwise SetResult in Exit hits a null field.
			// PopulateData waits for this call before it closes the form.
			m_taskFormDialogResult = new TaskCompletionSource<DialogResult>();
			// TrySetResult is used because the caller may call this more than once, and a second
			// SetResult would throw.
			m_taskFormShown.TrySetResult(true);
			return m_taskFormDialogResult.Task;
		}

		#endregion
		#region "Properties"

		/// <summary>
		/// Can change during the page's life, because CreateOrder and SetDepartment replace the
		/// current order ID.
		/// </summary>
		public int OrderID { get => m_intOrderID; set => m_intOrderID = value; }

		public Databases.Orders Order { get => m_objOrder; set => m_objOrder = value; }

		public AppMethods.OrderOpenMode OrderOpenMode { get => m_OrderOpenMode; set => m_OrderOpenMode = value; }

		#endregion

		#region "Form Events / Sub"

		//New/Edit Order
		public frmOrderItems(Databases.Orders objOrder,AppMethods.OrderOpenMode orderMode)
        {
            InitializeComponent();

            this.Title = "Order Items";

			//Set private variable values
			m_objOrder = objOrder;
			m_OrderOpenMode = orderMode;

			// Events must be wired before PopulateDepartment sets SelectedIndex; the change
			// handler then sees the same department and does not reload.
			this.CreateControlEvents();
			this.PopulateDepartment();
			// PopulateData is async void, so in EditOrder mode with a missing order it returns at
			// its await and finishes later.
			this.PopulateData();
			this.SetEditMode();
		}

		private void CreateControlEvents()
		{
			btnExit.Clicked += btnExit_Clicked;
			btnSearch.Clicked += btnSearch_Clicked;

			cboDepartment.SelectedIndexChanged += cboDepartment_SelectedIndexChanged;

			txtQuantity.TextChanged += txtQuantity_TextChanged;

			lvOrderItem.ItemTapped += lvOrderItem_ItemTapped;

			this.txtProductCode.Keyboard = Keyboard.Numeric;
			this.txtProductCode.Completed += TxtProductCode_Completed;
			this.txtProductCode.TextChanged += TxtProductCode_TextChanged;

			this.txtQuantity.Keyboard = Keyboard.Numeric;
			this.txtQuantity.Completed += TxtQuantity_Completed;
		}

		private void TxtProductCode_TextChanged(object sender, TextChangedEventArgs e)
		{
			// A four-character code moves focus to the quantity without the user pressing Enter,
			// e.g. typing "1234" or picking it through Search.
			if (this.txtProductCode.Text.Trim().Length == 4)
			{
				this.txtQuantity.Focus();
			}
		}

		private void TxtProductCode_Completed(object sender, EventArgs e)
		{
			if (this.txtProductCode.Text != "")
			{
				this.txtQuantity.Focus();
			}
		}

		private void TxtQuantity_Completed(object sender, EventArgs e)
		{
			// Both boxes must hold text, so Enter in an empty quantity box does nothing.
			if (this.txtQuantity.Text.Trim() != "" && this.txtProductCode.Text != "")
			{
				this.AddProductLine();
				this.txtProductCode.Focus();
			} 
		}

		/// <summary>
		/// NewOrder and EditOrder allow entry, and ViewOrder makes the page read-only; any other
		/// mode leaves the controls as laid out.
		/// </summary>
		private void SetEditMode()
		{
			switch(m_OrderOpenMode)
			{
				case AppMethods.OrderOpenMode.NewOrder:
					{
						this.cboDepartment.IsEnabled = true;
						this.txtProductCode.IsEnabled = true;
						this.txtQuantity.IsEnabled = true; 
						this.btnSearch.IsEnabled = true;

						break;
					}

				case AppMethods.OrderOpenMode.EditOrder:
					{
						this.cboDepartment.IsEnabled = true;
						this.txtProductCode.IsEnabled = true;
						this.txtQuantity.IsEnabled = true;
						this.btnSearch.IsEnabled = true;

						break;
					}

				case AppMethods.OrderOpenMode.ViewOrder:
					{
						this.cboDepartment.IsEnabled = false;
						this.txtProductCode.IsEnabled = false;
						this.txtQuantity.IsEnabled = false;
						this.btnSearch.IsEnabled = false;

						break;
					}
			} //End switch
		}

		private void PopulateDepartment()
		{
			cboDepartment.Items.Add("Deli");
			cboDepartment.Items.Add("Dairy");
			cboDepartment.Items.Add("Meat");
			cboDepartment.Items.Add("Other");

			// The field is set before SelectedIndex so the change handler finds the same
			// department and skips SetDepartment. If the saved name is not in the list, IndexOf
			// gives -1 and the handler returns early.
			m_strDepartment = Classes.clsSettings.LastDepartment;

			cboDepartment.SelectedIndex = cboDepartment.Items.IndexOf(Classes.clsSettings.LastDepartment);
		}

		private void SetDepartment()
		{
			lvOrderItem.ItemsSource = null;
			// This looks up lines by department and order set, unlike LoadOrderTable, which looks
			// them up by order ID. Switching from "Deli" to "Dairy" when Dairy has no lines leaves
			// an empty list and sets the order ID to -1.
			m_listOrderItemDetails = ScannerDatabase.GetOrderItemsDetails(m_strDepartment, m_guidOrderSetID);

			if (m_listOrderItemDetails.Count > 0) 
			{
				m_intOrderID = m_listOrderItemDetails[0].OrderID;

				//Add the star
				foreach (var objItem in m_listOrderItemDetails)
				{
					// A star marks lines whose notes or price have been filled in through the
					// detail page, because AddProduct saves new lines with a price of 0 and empty
					// notes.
					if (objItem.Notes.Trim().Length > 0 || objItem.Price != 0)
					{
						objItem.Star = "*";
					}
					else
					{
						objItem.Star = "";
					}
				}
			} else {
				m_intOrderID = -1;
			}

			lvOrderItem.ItemsSource = m_listOrderItemDetails;
		}

		private async void PopulateData()
		{
			// Fields start from the passed order, and the mode branch below may override them.
			this.m_intOrderID = m_objOrder.OrderID;
			this.m_intCustomerID = m_objOrder.CustomerID;
			this.m_guidOrderSetID = m_objOrder.OrderSetID;
			this.m_guidRepID = m_objOrder.RepID;
			this.m_intOrderDays = m_objOrder.OrderDays;
			this.m_dtOrderDate = m_objOrder.OrderDate;
			this.m_strPONumber = m_objOrder.PONumber;
			this.m_strInstructions = m_objOrder.Instructions;
			this.m_strDepartment = m_objOrder.Department;

			switch(m_OrderOpenMode)
			{
				case AppMethods.OrderOpenMode.NewOrder:
					{
						//Get last used department
						this.m_strDepartment = Classes.clsSettings.LastDepartment;

						break;
					}

				case AppMethods.OrderOpenMode.EditOrder:
					{
						// In edit mode the database copy replaces the passed values, except the
						// order ID used to find it.
						Databases.Orders objOrder = ScannerDatabase.GetOrders(m_intOrderID);
						// If the order to edit is missing from the database, the form closes and
						// reports Cancel once the caller has shown it.
						if (objOrder == null)
						{
							await m_taskFormShown.Task;
							await this.Navigation.PopModalAsync(false);
							m_taskFormDialogResult.SetResult(DialogResult.Cancel);
						} else {
							this.m_guidOrderSetID = objOrder.OrderSetID;
							this.m_intCustomerID = objOrder.CustomerID;
							this.m_strDepartment = objOrder.Department;
							this.m_guidRepID= objOrder.RepID;
							this.m_intOrderDays = objOrder.OrderDays;
							this.m_dtOrderDate = objOrder.OrderDate;
							this.m_strPONumber = objOrder.PONumber;
							this.m_strInstructions = objOrder.Instructions;
						}
						break;
					}
			}

			//Display customer
			Databases.Customers objCustomer = ScannerDatabase.GetCustomers(m_intCustomerID);
			// With no matching customer, the label keeps its layout text.
			if (objCustomer != null)
			{
				this.lblCustomer.Text = objCustomer.Name;
			}

			this.LoadOrderTable();
		}

		//Loads the order's detailas into the list view
		private void LoadOrderTable()
		{
			//Get this department's items
			m_listOrderItemDetails = ScannerDatabase.GetOrderItemsDetails(m_intOrderID);
			
			//Add the star
			foreach (var objItem in m_listOrderItemDetails)
			{
				// Applies the same star rule as SetDepartment.
				if (objItem.Notes.Trim().Length > 0 || objItem.Price != 0)
				{
					objItem.Star = "*";
				} else {
					objItem.Star = "";
				}
			}

			lvOrderItem.ItemsSource = m_listOrderItemDetails;

			lblLineCount.Text = "Lines: " + m_listOrderItemDetails.Count.ToString();

			// Setting the picker to the department the order already holds fires the change
			// handler, which does nothing because the names match.
			cboDepartment.SelectedIndex = cboDepartment.Items.IndexOf(this.m_strDepartment);
		}

		//Add a product by code to this order
		private void AddProduct(string strDepartment, int intQuantity, string strProductCode)
		{
			Databases.Products objProduct = ScannerDatabase.GetProductsByCode(strProductCode);
			// DisplayAlert is not awaited, so the method returns while the alert is still showing.
			if (objProduct == null)
			{
				this.DisplayAlert("Invalid Input", "Product not found: " + strProductCode, "OK");
				return;
			}

			// Duplicates are checked only against the lines now loaded, which are the current
			// order's lines.
			if (this.IsProductUsed(strProductCode))
			{
				this.DisplayAlert("Invalid Input", "Product is already part of this order.", "OK");
				return;
			}

			// For the first line of a department, an order row is inserted and its new ID replaces
			// -1, so the item below is linked to it.
			if (m_intOrderID < 0)
			{
				this.CreateOrder();
			}

			Databases.OrderItems objOrderItem = new Databases.OrderItems();
			objOrderItem.OrderID = m_intOrderID;
			objOrderItem.ProductID = objProduct.ProductID;
			objOrderItem.Quantity = intQuantity;
			objOrderItem.Price = 0;
			objOrderItem.Notes = "";

			// The list view is rebuilt from the database, not appended to, so it shows the stored
			// lines.
			ScannerDatabase.InsertOrderItems(objOrderItem);

			//Reload the list view
			LoadOrderTable();
		}

		//Add a new product line to the list. Insert it in the correct department
		private void AddProductLine()
		{
			string strQuantity = txtQuantity.Text.Trim();

			//Check the format of the quantity
			try
			{
				// Parsing rules: "0" and "1000" fail the range check, "abc" throws
				// FormatException, and a number too large for int throws OverflowException, which
				// the general catch shows as an error.
				int i = int.Parse(strQuantity);

				if (i > 0 && i < 1000)
				{
					// AddProduct shows its own alerts and returns early, so the boxes are cleared
					// even when no line was added.
					AddProduct(m_strDepartment, i, txtProductCode.Text.Trim());
					txtProductCode.Text = "";
					txtQuantity.Text = "";
					lblLineCount.Text = "Lines : " + m_listOrderItemDetails.Count.ToString();
				}
				else
				{
					this.DisplayAlert("Invalid Input", "Please enter a valid quantity.", "OK");
				}
			}
			catch (FormatException)
			{
				this.DisplayAlert("Invalid Input", "Please enter a valid quantity.", "OK");
			}
			catch (Exception ex)
			{
				this.DisplayAlert("Error", ex.Message, "OK");
			}
		}

		//Is the product in the collection?
		private bool IsProductUsed(string strProductCode)
		{
			foreach(var objItem in m_listOrderItemDetails)
			{
				// The comparison is exact and case-sensitive against the trimmed text from the
				// box.
				if (objItem.Code == strProductCode)
					return true;
			}
			return false;
		}

		//There are notLines, create the Order so we con insert 
		//lines into it.
		private void CreateOrder()
		{
			Databases.Orders objOrder = new Databases.Orders();
			objOrder.OrderSetID = m_guidOrderSetID;
			objOrder.RepID = m_guidRepID;
			objOrder.CustomerID = m_intCustomerID;
			objOrder.OrderDays = m_intOrderDays;
			objOrder.OrderDate = m_dtOrderDate;
			objOrder.PONumber = m_strPONumber;
			objOrder.Instructions = m_strInstructions;
			objOrder.Department = m_strDepartment;
			objOrder.Uploaded = false;

			// InsertOrders returns the new row's ID, which later lines use as their OrderID.
			this.m_intOrderID = ScannerDatabase.InsertOrders(objOrder);
		}

		//Ignore the hardware back button
		protected override bool OnBackButtonPressed()
		{
			// Returning true consumes the back press, so the page closes only through Exit, which
			// also completes the dialog task.
			return true;
		}

		//Add clicked
		private void btnAdd_Clicked(object sender, EventArgs e)
		{
			AddProductLine();
		}

        //Search clicked
        private async void btnSearch_Clicked(object sender, EventArgs e)
        {
            frmProductList objForm = new frmProductList();

            await Navigation.PushModalAsync(new NavigationPage(objForm));
            // The result is awaited after the push so the code is filled in only when the user
            // confirms a product.
            if (await objForm.FormDialogResult() == AppMethods.DialogResult.Ok)
            {
                this.txtProductCode.Text = objForm.ProductCode;
            }
        }

        //Exit clicked
        private async void btnExit_Clicked(object sender, EventArgs e)
        {
            // Disabling first keeps a second tap from calling SetResult again, which would throw.
            btnExit.IsEnabled = false;
            await this.Navigation.PopModalAsync(false);
            // The page is popped before the caller's awaited task completes.
            m_taskFormDialogResult.SetResult(AppMethods.DialogResult.Cancel);
        }

        //User select this row, edit its properties
        private async void lvOrderItem_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e != null)
            {
                OrderItemDetails objOrderItemDetails = (OrderItemDetails)e.Item;

                //Flag as only viewable if view only 
                bool blnModified = m_OrderOpenMode == AppMethods.OrderOpenMode.NewOrder || m_OrderOpenMode == AppMethods.OrderOpenMode.EditOrder;

                //Open up the Edit order details
                frmOrderItemDetails objForm = new frmOrderItemDetails(blnModified, objOrderItemDetails);

                await Navigation.PushModalAsync(new NavigationPage(objForm));
                // Any result leads to a reload, so edited notes or price show up in the star
                // column.
                await objForm.FormDialogResult();

                //Refrsh the display
                this.LoadOrderTable();
            }
        }

        //Textchanged event for the quantity
        private void txtQuantity_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (e.NewTextValue.Contains("."))
			{
				// Setting Text back to the old value fires TextChanged again, this time without a
				// dot, so it does not loop; "12" then "12." stays "12".
				this.txtQuantity.Text = e.OldTextValue;
			}
        }

        //Department changed, change department
        private void cboDepartment_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, such as for an order whose department
            // is not in the list, and there is no department to switch to.
            if (cboDepartment.SelectedIndex < 0)
                return;
            string strDepartment = cboDepartment.Items[cboDepartment.SelectedIndex];

            // Reselecting the same department does nothing, which also avoids reloads when code
            // sets SelectedIndex.
            if (strDepartment != m_strDepartment)
            {
                // Saving the choice makes the next new order start in this department.
                Classes.clsSettings.LastDepartment = strDepartment;
                m_strDepartment = strDepartment;

                this.SetDepartment();
                lblLineCount.Text = "Lines : " + m_listOrderItemDetails.Count.ToString();
            }

        }
        #endregion
    }
}
