/*
 * Runs the main menu, which sends the user to order entry, order history, product browsing and
 * order upload. Each route pushes a page wrapped in a NavigationPage as a modal, awaits that
 * page's FormDialogResult, and then reads result properties such as CustomerID or OrderID from the
 * same page instance. The toolbar's overflow items open sync, rep editing, run editing and
 * settings, and the last item pops the top modal page. Shared state comes from AppGlobals: the rep
 * name and run number shown in the labels, and the run number and rep ID handed to the order
 * forms. Order entry and history both add the chosen customer to today's run when it is not
 * already on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Valtatia.MobileSales.Databases;

namespace Valtatia.MobileSales.Screens
{
    public partial class frmMain : ContentPage
    {
        public frmMain()
        {
            // InitializeComponent has to come first, because it creates the named XAML controls
            // that the lines below attach handlers to and fill.
            InitializeComponent();

            Title = "Main Menu";
            btnOrders.Clicked += btnOrders_Clicked;
            btnProducts.Clicked += btnProducts_Clicked;
            btnHistory.Clicked += btnHistory_Clicked;
            btnSendOrder.Clicked += btnSendOrder_Clicked;
            // Android gets a bare file name, and other platforms get a path under Images.
            if (Device.OS == TargetPlatform.Android)
                imgLogo.Source = "Lorvalin_Logo.jpg";
            else
                imgLogo.Source = @"Images\Lorvalin_Logo.jpg";
            // The labels are filled once here from the globals, and again after each toolbar form
            // that is awaited.
            CreateMenu();
            PopulateData();
        }

        private void CreateMenu()
        {
            // All five toolbar items share this one icon path.
            string StrIconName = @"Images\Select64.png";

            ToolbarItem tbiUpdate = new ToolbarItem();
            tbiUpdate.Text = "Update PDA";
            tbiUpdate.Icon = StrIconName;
            // Secondary order puts the item in the toolbar's overflow menu rather than on the bar
            // itself.
            tbiUpdate.Order = ToolbarItemOrder.Secondary;

            tbiUpdate.Clicked += async (sender, e) =>
            {
                frmSync updateForm = new frmSync();
                await Navigation.PushModalAsync(new NavigationPage(updateForm));
                // Awaiting the result holds the handler until the sync page closes, so
                // PopulateData reads AppGlobals after whatever the sync changed. The result value
                // itself is ignored.
                await updateForm.FormDialogResult();
                PopulateData();
            };

            ToolbarItem tbiEditReps = new ToolbarItem();
            tbiEditReps.Text = "Edit Reps";
            tbiEditReps.Icon = StrIconName;
            tbiEditReps.Order = ToolbarItemOrder.Secondary;

            tbiEditReps.Clicked += async (sender, e) =>
            {
                frmEditReps repForm = new frmEditReps();
                await Navigation.PushModalAsync(new NavigationPage(repForm));
                // The reps editor can change the current rep, so the labels are refreshed after it
                // returns.
                await repForm.FormDialogResult();
                PopulateData();
            };

            ToolbarItem tbiEditRuns = new ToolbarItem();
            tbiEditRuns.Text = "Edit Runs";
            tbiEditRuns.Icon = StrIconName;
            tbiEditRuns.Order = ToolbarItemOrder.Secondary;

            tbiEditRuns.Clicked += async (sender, e) =>
            {
                // The run number is read when the item is clicked, so the editor opens on whatever
                // run is current at that moment.
                frmEditRunCustomers runForm = new frmEditRunCustomers(AppGlobals.IntRunNo);
                await Navigation.PushModalAsync(new NavigationPage(runForm));
                await runForm.FormDialogResult();
                PopulateData();
            };

            ToolbarItem tbiSettings = new ToolbarItem();
            tbiSettings.Text = "Settings";
            tbiSettings.Icon = StrIconName;
            tbiSettings.Order = ToolbarItemOrder.Secondary;

            tbiSettings.Clicked += async (sender, e) =>
            {
                // No result is awaited here, so the labels are not refreshed after settings.
                frmSettings setForm = new frmSettings();
                await Navigation.PushModalAsync(new NavigationPage(setForm));
            };

            ToolbarItem tbiLogout = new ToolbarItem();
            tbiLogout.Text = "Logout";
            tbiLogout.Icon = StrIconName;
            tbiLogout.Order = ToolbarItemOrder.Secondary;

            tbiLogout.Clicked += async (sender, e) =>
            {
                // Pops whichever modal page is on top; with this menu showing, that is the modal
                // stack entry holding it.
                await Navigation.PopModalAsync();
            };

            ToolbarItems.Add(tbiUpdate);
            ToolbarItems.Add(tbiEditReps);
            ToolbarItems.Add(tbiEditRuns);
            ToolbarItems.Add(tbiSettings);
            ToolbarItems.Add(tbiLogout);
        }

        private void PopulateData()
        {
            lblSaleRep.Text = AppGlobals.StrRepName;
            // IntRunNo is an int, so it is shown as plain digits, for example 7 becomes "7".
            lblRunNo.Text = AppGlobals.IntRunNo.ToString();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so the toolbar's Logout item is
            // the way off this page.
            return true;
        }

        private async void btnOrders_Clicked(object sender, EventArgs e)
        {
            frmCustomerList customerForm;
            frmOrderSelect frmSelOrder;
            frmOrderDetails custForm;
            frmOrderItems orderForm;
            AppMethods.DialogResult dlgResult;

            // OrderID keeps its value across passes, but the edit branch only runs after
            // frmOrderSelect has set it in the same pass.
            int OrderID = -1, CustomerID;
            // Each pass starts again at the customer list. Whatever result the order forms return,
            // the loop goes back to customer selection, until the customer list is left without
            // a choice.
            while (true)
            {
                customerForm = new frmCustomerList();
                await Navigation.PushModalAsync(new NavigationPage(customerForm));
                dlgResult = await customerForm.FormDialogResult();
                if (dlgResult != AppMethods.DialogResult.Ok)
                    break;
                CustomerID = customerForm.CustomerID;
                // The first query tells whether this customer is already on the run for today's
                // weekday. The second counts every run customer for today so that a new entry goes
                // at the end. DayOfWeek casts to 0 for Sunday through 6 for Saturday. For example,
                // on a Wednesday with 4 customers already on the run, a new entry gets Day 3 and
                // Order 4.
                List<RunCustomers> RunCustomerList = ScannerDatabase.GetRunCustomers(AppGlobals.IntRunNo, (int)(DateTime.Now.DayOfWeek), CustomerID);
                List<RunCustomers> ListOfCustomers = ScannerDatabase.GetRunCustomers(AppGlobals.IntRunNo, (int)(DateTime.Now.DayOfWeek));

                if (RunCustomerList.Count == 0)
                {
                    RunCustomers customer = new RunCustomers();
                    customer.RunCustomerID = Guid.NewGuid();
                    customer.RunNo = AppGlobals.IntRunNo;
                    customer.Day = (int)(DateTime.Now.DayOfWeek);
                    customer.Order = ListOfCustomers.Count;
                    customer.CustomerID = CustomerID;
                    // The new row is flagged Modified and not Deleted.
                    customer.Modified = true;
                    customer.Deleted = false;
                    ScannerDatabase.InsertRunCustomers(customer);
                }
                // The selection form is shown only when this query returns orders for the
                // customer. Otherwise the code acts as if Yes was chosen and goes straight to a
                // new order.
                if (ScannerDatabase.GetOrdersByCustomer(CustomerID, false).Count > 0)
                {
                    frmSelOrder = new frmOrderSelect(CustomerID);
                    await Navigation.PushModalAsync(new NavigationPage(frmSelOrder));
                    dlgResult = await frmSelOrder.FormDialogResult();
                    // Cancel skips back to the customer list. Any other result except Yes or Ok
                    // falls to the default case and also loops.
                    if (dlgResult == AppMethods.DialogResult.Cancel)
                    {
                        continue;
                    }
                    // frmSelOrder's OrderID is copied here and used only by the Ok branch.
                    OrderID = frmSelOrder.OrderID;
                    frmSelOrder = null;
                }
                else
                {
                    dlgResult = AppMethods.DialogResult.Yes;
                }
                switch (dlgResult)
                {
                    case AppMethods.DialogResult.Yes:
                        // For a new order the ID is passed as -1, and the customer and rep come
                        // from the selection and from AppGlobals. The items form opens only when
                        // the details form returns Ok, and it uses the Order object that the
                        // details form holds.
                        custForm = new frmOrderDetails(-1, CustomerID, AppGlobals.GuidRepID, AppMethods.OrderOpenMode.NewOrder);
                        await Navigation.PushModalAsync(new NavigationPage(custForm));
                        dlgResult = await custForm.FormDialogResult();
                        if (dlgResult == AppMethods.DialogResult.Ok)
                        {
                            Orders order = custForm.Order;
                            orderForm = new frmOrderItems(order, AppMethods.OrderOpenMode.NewOrder);
                            await Navigation.PushModalAsync(new NavigationPage(orderForm));
                            dlgResult = await orderForm.FormDialogResult();
                        }
                        break;
                    case AppMethods.DialogResult.Ok:
                        // For an edit, the order ID identifies the order, while the customer is
                        // passed as -1 and the rep as Guid.Empty.
                        custForm = new frmOrderDetails(OrderID, -1, Guid.Empty, AppMethods.OrderOpenMode.EditOrder);
                        await Navigation.PushModalAsync(new NavigationPage(custForm));
                        dlgResult = await custForm.FormDialogResult();
                        if (dlgResult == AppMethods.DialogResult.Ok)
                        {
                            Orders order = custForm.Order;
                            orderForm = new frmOrderItems(order, AppMethods.OrderOpenMode.EditOrder);
                            await Navigation.PushModalAsync(new NavigationPage(orderForm));
                            dlgResult = await orderForm.FormDialogResult();
                        }
                        break;
                    default:
                        break;
                }
                customerForm = null;
            }
        }

        private async void btnSendOrder_Clicked(object sender, EventArgs e)
        {
            // Upload runs in two steps: frmSendOrders collects the IDs to send, and frmSync
            // receives them only when the result is Ok and the list is not empty.
            frmSendOrders frmDoUpload = new frmSendOrders();
            AppMethods.DialogResult dlgResult;
            List<int> OrderIDList;

            await Navigation.PushModalAsync(new NavigationPage(frmDoUpload));
            dlgResult = await frmDoUpload.FormDialogResult();
            if (dlgResult == AppMethods.DialogResult.Ok)
            {
                OrderIDList = frmDoUpload.OrderIDList;
                if (OrderIDList.Count > 0)
                {
                    frmSync frmSync = new frmSync(OrderIDList);
                    await Navigation.PushModalAsync(new NavigationPage(frmSync));
                    // The sync result is not examined after it returns.
                    dlgResult = await frmSync.FormDialogResult();
                    frmSync = null;
                }
                else
                {
                    // The alert is shown only when the upload form returned Ok with an empty list.
                    // Cancel ends silently.
                    await DisplayAlert("Send Orders", "No ordered selected for upload.", "Ok");
                }
            }
        }

        private async void btnHistory_Clicked(object sender, EventArgs e)
        {
            // History goes through a single pass rather than the looping order-entry flow. A
            // result other than Ok from the customer list ends it at once.
            frmCustomerList customerForm = new frmCustomerList();
            frmOrderHistory frmOrderHist;
            frmOrderDetails frmCustDetails;
            frmOrderItems frmOrder;
            AppMethods.DialogResult dlgResult;

            int CustomerID,OrderID;

            await Navigation.PushModalAsync(new NavigationPage(customerForm));
            dlgResult = await customerForm.FormDialogResult();
            if (dlgResult != AppMethods.DialogResult.Ok)
                return;
            CustomerID = customerForm.CustomerID;
            List<RunCustomers> RunCustomerList = ScannerDatabase.GetRunCustomers(AppGlobals.IntRunNo, (int)(DateTime.Now.DayOfWeek), CustomerID);
            List<RunCustomers> ListOfCustomers = ScannerDatabase.GetRunCustomers(AppGlobals.IntRunNo, (int)(DateTime.Now.DayOfWeek));

            // This is the same insertion as in order entry: a customer missing from today's run is
            // appended after the existing run customers.
            if (RunCustomerList.Count == 0)
            {
                RunCustomers customer = new RunCustomers();
                customer.RunCustomerID = Guid.NewGuid();
                customer.RunNo = AppGlobals.IntRunNo;
                customer.Day = (int)(DateTime.Now.DayOfWeek);
                customer.Order = ListOfCustomers.Count;
                customer.CustomerID = CustomerID;
                customer.Modified = true;
                customer.Deleted = false;
                ScannerDatabase.InsertRunCustomers(customer);
            }

            frmOrderHist = new frmOrderHistory(CustomerID);
            await Navigation.PushModalAsync(new NavigationPage(frmOrderHist));
            dlgResult = await frmOrderHist.FormDialogResult();
            // OrderID is read whatever the result, but it is used only in the Yes and Ok branches.
            OrderID = frmOrderHist.OrderID;

            switch (dlgResult)
            {
                // From history, Yes reopens the chosen order in edit mode with the customer and
                // current rep, and Ok opens it read-only in view mode. Every other result ends the
                // handler.
                case AppMethods.DialogResult.Yes:
                    frmCustDetails = new frmOrderDetails(OrderID,CustomerID, AppGlobals.GuidRepID, AppMethods.OrderOpenMode.EditOrder);
                    await Navigation.PushModalAsync(new NavigationPage(frmCustDetails));
                    dlgResult = await frmCustDetails.FormDialogResult();
                    OrderID = frmCustDetails.OrderID;
                    if (dlgResult == AppMethods.DialogResult.Ok)
                    {
                        // In both branches the items form opens only when the details form returns
                        // Ok, and it uses the same open mode as the details form.
                        frmOrder = new frmOrderItems(frmCustDetails.Order, AppMethods.OrderOpenMode.EditOrder);
                        await Navigation.PushModalAsync(new NavigationPage(frmOrder));
                        dlgResult = await frmOrder.FormDialogResult();
                    }
                    break;
                case AppMethods.DialogResult.Ok:
                    frmCustDetails = new frmOrderDetails(OrderID, -1, Guid.Empty, AppMethods.OrderOpenMode.ViewOrder);
                    await Navigation.PushModalAsync(new NavigationPage(frmCustDetails));
                    dlgResult = await frmCustDetails.FormDialogResult();
                    OrderID = frmCustDetails.OrderID;
                    if (dlgResult == AppMethods.DialogResult.Ok)
                    {
                        frmOrder = new frmOrderItems(frmCustDetails.Order, AppMethods.OrderOpenMode.ViewOrder);
                        await Navigation.PushModalAsync(new NavigationPage(frmOrder));
                        dlgResult = await frmOrder.FormDialogResult();
                    }
                    break;
                default:
                    break;
            }
        }
        private async void btnProducts_Clicked(object sender, EventArgs e)
        {
            frmProductList productListForm = new frmProductList();

            await Navigation.PushModalAsync(new NavigationPage(productListForm));
            // Awaiting keeps this handler suspended until the product list closes. Nothing is read
            // from the product list afterwards.
            await productListForm.FormDialogResult();
        }
    }
}
