/*
 * Shows one order line in a modal page and lets the user change its quantity, price and notes, or
 * delete the line, when editing is enabled. The constructor fills the department list, stores the
 * line and copies its values into the controls. Keystroke handlers undo edits that cannot parse.
 * OK runs Save, which checks the text, writes it back to the line and updates the database row. OK
 * and Delete both close the page and complete the task that FormDialogResult created, so the
 * caller must call FormDialogResult before either button is pressed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Valtatia.MobileSales.Screens
{
    public partial class frmOrderItemDetails : ContentPage
    {
        /// <summary>
        /// Set by FormDialogResult and completed once by OK (Ok) or by a confirmed Delete (Cancel).
        /// </summary>
        private TaskCompletionSource<AppMethods.DialogResult> m_taskFormDialogResult;

        private Databases.OrderItemDetails m_objOrderItemDetail;
        private string m_strDepartment;
        private Boolean m_blnEnableEditing;

        public Task<AppMethods.DialogResult> FormDialogResult()
        {
            // Each call replaces the previous source, so only the task from the latest call gets a
            // result.
            m_taskFormDialogResult = new TaskCompletionSource<AppMethods.DialogResult>();
            return m_taskFormDialogResult.Task;
        }

        public Databases.OrderItemDetails OrderItemDetails
        {
            get
            {
                return m_objOrderItemDetail;
            }
            set
            {
                m_objOrderItemDetail = value;
            }
        }

        public frmOrderItemDetails(Boolean blnEnableEditing, Databases.OrderItemDetails objOrderItemDetail)
        {
            InitializeComponent();
            Title = "Order Item Details";
            CreateControlEvents();
            // Must run before PopulateData, which selects the department by looking it up in this
            // list.
            PopulateDepartment();

            m_blnEnableEditing = blnEnableEditing;
            m_objOrderItemDetail = objOrderItemDetail;
            PopulateData();
        }

        private void CreateControlEvents()
        {
            btnDelete.Clicked += btnDelete_Clicked;
            btnOK.Clicked += btnOK_Clicked;

            txtQuantity.TextChanged += txtQuantity_TextChanged;
            txtQuantity.Keyboard = Keyboard.Numeric;
            txtPrice.TextChanged += txtPrice_TextChanged;
            txtPrice.Keyboard = Keyboard.Numeric;
            cboDepartment.SelectedIndexChanged += cboDepartment_SelectedIndexChanged;
        }

        private void PopulateDepartment()
        {
            cboDepartment.Items.Add("Deli");
            cboDepartment.Items.Add("Dairy");
            cboDepartment.Items.Add("Meat");
            cboDepartment.Items.Add("Other");
        }

        private void PopulateData()
        {
            // IndexOf gives -1 for a department that is not in the list, which leaves the picker
            // with no selection.
            cboDepartment.SelectedIndex = cboDepartment.Items.IndexOf(m_objOrderItemDetail.Department);
            txtProductCode.Text = m_objOrderItemDetail.Code;
            txtProductDescription.Text = m_objOrderItemDetail.Name;
            txtQuantity.Text = m_objOrderItemDetail.Quantity.ToString();
            // "N2" gives two decimals in the current culture, so 3.5 shows as "3.50".
            txtPrice.Text = m_objOrderItemDetail.Price.ToString("N2");
            txtNotes.Text = m_objOrderItemDetail.Notes;

            // Department, code and description are shown read-only whatever the editing flag is;
            // Save never writes them back.
            cboDepartment.IsEnabled = false;
            txtProductCode.IsEnabled = false;
            txtProductDescription.IsEnabled = false;
            txtQuantity.IsEnabled = m_blnEnableEditing;
            txtPrice.IsEnabled = m_blnEnableEditing;
            txtNotes.IsEnabled = m_blnEnableEditing;
            btnDelete.IsEnabled = m_blnEnableEditing;
        }

        private Boolean Save()
        {
            String strQty = txtQuantity.Text.Trim();
            String strPrice = txtPrice.Text.Trim();
            String strNotes = txtNotes.Text.Trim();

            // The per-keystroke filter only stops "." in the quantity, so text such as "-" or
            // "1,000" is refused here too.
            if(!Int32.TryParse(strQty, out int intQty))
            {
                DisplayAlert("Invalid Input", "Please enter a valid quantity.", "OK");
                txtQuantity.Focus();
                return false;
            }

            // An empty price passes the keystroke filter so the field can be cleared, but it
            // cannot be saved. Any other text left in the field already parsed as a decimal, so
            // Decimal.Parse below succeeds.
            if(strPrice.Length == 0)
            {
                DisplayAlert("Invalid Input", "Please enter a valid price.", "OK");
                txtPrice.Focus();
                return false;
            }

            m_objOrderItemDetail.Quantity = intQty;
            m_objOrderItemDetail.Price = Decimal.Parse(strPrice);
            m_objOrderItemDetail.Notes = strNotes;

            // Only the keys and the three editable values go into the stored row. For example,
            // quantity "12" and price "3.50" are saved as 12 and 3.50.
            Databases.OrderItems objOrderItems =
                new Databases.OrderItems()
                {
                    OrderItemID = m_objOrderItemDetail.OrderItemID,
                    OrderID = m_objOrderItemDetail.OrderID,
                    ProductID = m_objOrderItemDetail.ProductID,
                    Quantity = m_objOrderItemDetail.Quantity,
                    Price = m_objOrderItemDetail.Price,
                    Notes = m_objOrderItemDetail.Notes
                };
            Databases.ScannerDatabase.UpdateOrderItems(objOrderItems);

            return true;
        }

        /// <summary>
        /// Returning true consumes the hardware back button, so the page closes only through OK or
        /// Delete and the caller's task gets a result.
        /// </summary>
        protected override Boolean OnBackButtonPressed()
        {
            //Stop the back button
            return true;
        }

        void cboDepartment_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_strDepartment = cboDepartment.Items[cboDepartment.SelectedIndex];
        }

        void txtPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            String strNewText = e.NewTextValue;

            try
            {
                if(strNewText.Length > 0)
                {
                    Decimal.Parse(e.NewTextValue);
                }
            }
            catch(Exception)
            {
                // Putting back the old text fires this handler again with text that parses, so
                // "12.5x" returns to "12.5".
                txtPrice.Text = e.OldTextValue;
            }
        }

        /// <summary>
        /// Only the decimal point is filtered here; Save refuses other text that is not a whole
        /// number.
        /// </summary>
        void txtQuantity_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Setting Text to the old value undoes the keystroke, so "1." goes back to "1".
            if (e.NewTextValue.Contains("."))
                txtQuantity.Text = e.OldTextValue;
        }

        async void btnOK_Clicked(object sender, EventArgs e)
        {
            if(Save())
            {
                // Disabled before the await so a second tap cannot call SetResult again on a task
                // that already has a result.
                btnOK.IsEnabled = false;
                // The page is removed before the result is set, so the awaiting caller resumes
                // after the modal is gone.
                await Navigation.PopModalAsync(false);
                m_taskFormDialogResult.SetResult(AppMethods.DialogResult.Ok);
            }
        }

        async void btnDelete_Clicked(object sender, EventArgs e)
        {
            Boolean blnConfirm = await DisplayAlert("Question?", "Would you like to delete this item", "Yes", "No");

            if(blnConfirm)
            {
                // The row is deleted only after the user answers Yes. Answering No leaves the page
                // open and the task pending.
                Databases.ScannerDatabase.DeleteOrderItems(m_objOrderItemDetail.OrderItemID);
                await Navigation.PopModalAsync(false);
                m_taskFormDialogResult.SetResult(AppMethods.DialogResult.Cancel);
            }
        }
    }
}
