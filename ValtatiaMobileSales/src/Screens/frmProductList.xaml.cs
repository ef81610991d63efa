/*
 * Lets the user search products and pick one in a modal page, then reports the outcome through a
 * task. The list is reloaded on construction, on every appearance, and one second after each
 * change to the search text. The caller gets the task from FormDialogResult before showing the
 * page. OK completes it with Ok and Exit with Cancel, and the page is popped before either result
 * is set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Valtatia.MobileSales.Screens
{
    public partial class frmProductList : ContentPage
    {
        private List<Databases.Products> m_listProduct;
        private TaskCompletionSource<AppMethods.DialogResult> m_taskFormDialogResult;

        public Task<AppMethods.DialogResult> FormDialogResult()
        {
            m_taskFormDialogResult = new TaskCompletionSource<AppMethods.DialogResult>();

            return m_taskFormDialogResult.Task;
        }

        /// <summary>
        /// Stays empty if OK is pressed with no row selected, because Ok is reported either way.
        /// </summary>
        private string m_strProductCode = "";
        public string ProductCode
        {
            get { return m_strProductCode; }
            set { m_strProductCode = value; }
        }

        public frmProductList()
        {
            InitializeComponent();

            Title = "Product List";

            btnOK.Clicked += btnOK_Clicked;
            btnExit.Clicked += btnExit_Clicked;

            txtSearch.TextChanged += txtSearch_TextChanged;

            PopulateData();
            lvProducts.ItemsSource = m_listProduct;

            lblItemCount.Text = "Product Description (" + m_listProduct.Count.ToString() + ")";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            PopulateData();
        }

        private void PopulateData()
        {
            string strCode = txtSearch.Text.Trim();
            // Empty or whitespace-only search text lists every product; any other text is passed
            // on as a filter.
            if (strCode.Length == 0)
            {
                m_listProduct = Databases.ScannerDatabase.GetProducts();
            }
            else
            {
                m_listProduct = Databases.ScannerDatabase.GetProducts(strCode);
            }

            lvProducts.ItemsSource = m_listProduct;
            lblItemCount.Text = "Product Description (" + m_listProduct.Count.ToString() + ")";
        }

        #region Events

        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        private async void btnOK_Clicked(object sender, EventArgs e)
        {
            // No selection still counts as OK; the caller must check ProductCode for the empty
            // string.
            if (lvProducts.SelectedItem != null)
            {
                Databases.Products product = (Databases.Products)lvProducts.SelectedItem;

                m_strProductCode = product.Code;
            }

            // Disabled before the pop so that a second tap cannot set the result twice.
            btnOK.IsEnabled = false;
            await Navigation.PopModalAsync(false);

            m_taskFormDialogResult.SetResult(AppMethods.DialogResult.Ok);
        }

        private async void btnExit_Clicked(object sender, EventArgs e)
        {
            btnExit.IsEnabled = false;
            await Navigation.PopModalAsync(false);

            m_taskFormDialogResult.SetResult(AppMethods.DialogResult.Cancel);
        }

        void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke starts its own timer, so typing three letters quickly triggers three
            // reloads, each one reading the search text current at that time.
            Device.StartTimer(TimeSpan.FromSeconds(1), () => {
                PopulateData();

                // Returning false makes the timer fire once and not repeat.
                return false;
            });
        }
        #endregion
    }
}
