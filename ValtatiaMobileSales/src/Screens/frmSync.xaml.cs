/*
 * A modal screen that runs one sync pass as soon as it is built, moving a progress bar and status
 * label through each step and enabling the close button once the pass ends, whether it succeeds or
 * fails. A null order list selects a full refresh: representatives and run customers are sent and
 * merged back, and customers and products are downloaded and replaced. A list of order IDs instead
 * uploads just those orders and their items, marks them uploaded and prunes old orders. The caller
 * gets a task from FormDialogResult, and the close button completes that task before popping the
 * modal.
 */
using Valtatia.MobileSales.Classes;
using Valtatia.MobileSales.Databases;
using Valtatia.MobileSales.InterfaceClasses;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Valtatia.MobileSales.AppMethods;

namespace Valtatia.MobileSales.Screens
{
    public partial class frmSync : ContentPage
    {
        /// <summary>
        /// Created by FormDialogResult and completed once, with Cancel, by btnClose_Clicked.
        /// </summary>
        TaskCompletionSource<DialogResult> m_taskFormDialogResult;

        /// <summary>
        /// Null means full refresh; otherwise only orders whose IDs appear here are uploaded.
        /// </summary>
        List<int> m_lstOrderIDs;
        /// <summary>
        /// Each call replaces the source, so only the task from the most recent call is ever
        /// completed.
        /// </summary>
        public Task<DialogResult> FormDialogResult()
        {
            m_taskFormDialogResult = new TaskCompletionSource<DialogResult>();
            return m_taskFormDialogResult.Task;
        }

        public frmSync()
        {
            InitializeComponent();
            // Only this constructor sets the logo; Android loads it by bare name, other platforms
            // from the Images folder.
            if (Device.OS == TargetPlatform.Android)
            {
                imgLogo.Source = "Lorvalin_Logo.jpg";
            }
            else
            {
                imgLogo.Source = "Images\\Lorvalin_Logo.jpg";
            }
            CreateControlEvents();

            // Sync is async void, so the constructor returns at its first await and the sync
            // finishes while the page is shown.
            Sync();
        }

        public frmSync(List<int> lstOrderIDs)
        {
            InitializeComponent();
            CreateControlEvents();
            m_lstOrderIDs = lstOrderIDs;

            Sync();
        }

        void CreateControlEvents()
        {
            Title = "Sync";
            btnClose.Clicked += btnClose_Clicked;
        }

        async void Sync()
        {
            try
            {
                double dblProgress = 0;
                double dblDivider = 0;
                int intCounter = 0;
                string strSecurityKey = "";

                // The divider is the number of progress steps after the first. Full refresh: the
                // bar moves at steps 0 through 5 and again at 6, so the last value is 6/6 = 1.
                // Order upload: the steps are 0 and 1, then 2/2 = 1.
                if (m_lstOrderIDs == null)
                    dblDivider = 6;
                else
                    dblDivider = 2;

                lblStatus.Text = "Connecting...";

                if (m_lstOrderIDs == null)
                {
                    // The divider is a double, so 1 / dblDivider is not integer division.
                    await pbProgress.ProgressTo(1 / dblDivider * dblProgress, 250, Easing.Linear);

                    dblProgress++;
                }

                //---Encryption---
                lblStatus.Text = "Connecting...";
                // The service's date seeds clsSecurity, and a key is taken from it again before
                // each service call.
                DateTime dteWebDate = await DependencyService.Get<ISyncService>().GetTimeDate();
                clsSecurity Security = new clsSecurity("SyncKey", dteWebDate);

                await pbProgress.ProgressTo(1 / dblDivider * dblProgress, 250, Easing.Linear);
                dblProgress++;

                if (m_lstOrderIDs != null)
                {
                    lblStatus.Text = "Uploading Orders...";

                    await pbProgress.ProgressTo(1 / dblDivider * dblProgress, 250, Easing.Linear);
                    dblProgress++;

                    //---Orders---
                    strSecurityKey = Security.GetKey();

                    List<Orders> PendingOrders = ScannerDatabase.GetOrders(false);
                    List<Orders> UploadOrders = new List<Orders>();
                    foreach (Orders i in PendingOrders)
                    {
                        // Pending orders whose IDs are not in the list are left for a later sync;
                        // IDs that match no pending order are ignored.
                        if (m_lstOrderIDs.Contains(i.OrderID))
                        {
                            UploadOrders.Add(i);
                        }
                    }

                    // Only six fields are copied from each detail row into the OrderItems sent to
                    // the service.
                    List<OrderDetailsSending> PendingOrderItems = ScannerDatabase.GetOrderItemsDetailsSending(false, false);
                    List<OrderItems> UploadOrderItems = new List<OrderItems>();
                    foreach (OrderDetailsSending i in PendingOrderItems)
                    {
                        if (m_lstOrderIDs.Contains(i.OrderID))
                        {
                            OrderItems UploadOrderItem = new OrderItems();
                            UploadOrderItem.OrderItemID = i.OrderItemID;
                            UploadOrderItem.OrderID = i.OrderID;
                            UploadOrderItem.ProductID = i.ProductID;
                            UploadOrderItem.Quantity = i.Quantity;
                            UploadOrderItem.Price = i.Price;
                            UploadOrderItem.Notes = i.Notes;
                            UploadOrderItems.Add(UploadOrderItem);
                        }
                    }

                    await DependencyService.Get<ISyncService>().UploadOrders(strSecurityKey, UploadOrders, UploadOrderItems);

                    // Orders are marked only after the upload await returns; if it throws, the
                    // catch runs and they stay unmarked.
                    MarkOrdersComplete(UploadOrders);
                    DeleteOldOrders(AppMethods.GetDateByWeek(12));
                    UploadOrders = null;
                }
                else
                {
                    //---Representatives---
                    lblStatus.Text = "Syncing Representatives...";

                    strSecurityKey = Security.GetKey();
                    List<Representatives> ModifiedReps = ScannerDatabase.GetRepresentativesModified(true);

                    // The locally modified representatives are sent, and the list the service
                    // returns is written back through insert-or-replace.
                    List<Representatives> UpdRepresentative = await DependencyService.Get<ISyncService>().SyncRepresentatives(strSecurityKey, ModifiedReps);
                    ScannerDatabase.InsertReplaceRepresentativesAll(UpdRepresentative);

                    await pbProgress.ProgressTo(1 / dblDivider * dblProgress, 250, Easing.Linear);
                    dblProgress++;

                    //---Update Run Customers---
                    lblStatus.Text = "Syncing Runs...";

                    strSecurityKey = Security.GetKey();
                    List<RunCustomers> ModifiedRunCustomers = ScannerDatabase.GetRunCustomersModified(true);

                    List<RunCustomers> UpdRunCustomers = await DependencyService.Get<ISyncService>().SyncRunCustomers(strSecurityKey, ModifiedRunCustomers);
                    ScannerDatabase.InsertReplaceRunCustomersAll(UpdRunCustomers);

                    await pbProgress.ProgressTo(1 / dblDivider * dblProgress, 250, Easing.Linear);
                    dblProgress++;

                    //---Customers---
                    lblStatus.Text = "Downloading Customers...";

                    strSecurityKey = Security.GetKey();

                    intCounter = 0;
                    List<Customers> DownloadedCustomers = await DependencyService.Get<ISyncService>().GetCustomers(strSecurityKey);
                    // Sequence keeps the download order: the first customer gets 0, the third gets
                    // 2.
                    foreach (Customers c in DownloadedCustomers)
                    {
                        c.Sequence = intCounter;
                        intCounter++;
                    }
                    ScannerDatabase.ReplaceCustomersAll(DownloadedCustomers);

                    await pbProgress.ProgressTo(1 / dblDivider * dblProgress, 250, Easing.Linear);
                    dblProgress++;

                    //---Get Products---
                    lblStatus.Text = "Downloading Products...";
                    intCounter = 0;
                    strSecurityKey = Security.GetKey();

                    List<Products> DownloadedProducts = await DependencyService.Get<ISyncService>().GetProducts(strSecurityKey);
                    // Products are numbered the same way, starting again from 0.
                    foreach (Products p in DownloadedProducts)
                    {
                        p.Sequence = intCounter;
                        intCounter++;
                    }
                    ScannerDatabase.ReplaceProductsAll(DownloadedProducts);

                    await pbProgress.ProgressTo(1 / dblDivider * dblProgress, 250, Easing.Linear);
                    dblProgress++;
                }

                await pbProgress.ProgressTo(1 / dblDivider * dblProgress, 250, Easing.Linear);

                lblStatus.Text = "Sync Complete!";
                Security = null;
            }
            catch (Exception ex)
            {
                // On failure the alert shows the message, and the bar and label stay at the step
                // that failed.
                await DisplayAlert("Error", ex.Message, "Ok");
            }
            finally
            {
                // This runs on success and on failure, so the close button, the only way off the
                // page, is always enabled.
                btnClose.IsEnabled = true;
            }
        }

        void MarkOrdersComplete(List<Orders> listOrders)
        {
            foreach (Orders i in listOrders)
            {
                i.Uploaded = true;
                ScannerDatabase.UpdateOrders(i);
            }
        }

        /// <summary>
        /// Deletes orders older than the specified date
        /// </summary>
        void DeleteOldOrders(DateTime dtDeleteBeforeDate)
        {
            // An order and its items are deleted only when its date is strictly before the cutoff;
            // an order dated exactly at the cutoff is kept.
            List<Orders> lst = ScannerDatabase.GetOrders(true);
            foreach (Orders i in lst)
            {
                if (i.OrderDate < dtDeleteBeforeDate)
                {
                    ScannerDatabase.DeleteOrders(i.OrderID);
                    ScannerDatabase.DeleteOrderItemsByOrderID(i.OrderID);
                }
            }
        }

        /// <summary>
        /// Returning true swallows the hardware back button, so the page can be left only through
        /// btnClose.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        async void btnClose_Clicked(object sender, EventArgs e)
        {
            // FormDialogResult must have been called before the page is shown, or
            // m_taskFormDialogResult is null here. SetResult can only be called once, so the
            // button takes no second click.
            btnClose.IsEnabled = false;
            m_taskFormDialogResult.SetResult(DialogResult.Cancel);
            // The result is set before the pop, so a caller awaiting the task resumes even if the
            // pop is slow.
            await Navigation.PopModalAsync();
        }
    }
}
