/*
 * Walks the order screens end to end on a seeded, signed-in app: choosing customers, creating
 * orders with a header and lines, editing and deleting lines and orders, browsing products and
 * order history, sending orders, and opening forms on missing data. The static helpers seed orders
 * straight into ScannerDatabase, read list rows, and perform the common navigation steps through
 * AppRun, which waits for each page to reach the top. Each test begins with AppRun.SignedIn, so
 * every test sees the same reps, customers, run 7 and products. Results are checked both in the
 * pages' lists and in the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Valtatia.MobileSales;
using Valtatia.MobileSales.Databases;
using Valtatia.MobileSales.Screens;
using Xamarin.Forms;
using Xunit;

namespace ValtatiaMobileSales.Tests
{
    public class OrderTests
    {
        /// <summary>
        /// Inserts an order for the signed-in rep in the Deli department, with one line of quantity
        /// 2 for each product ID, and returns the ID that InsertOrders gives back.
        /// </summary>
        static int AddOrder(int intCustomerID, DateTime dtOrderDate, bool blnUploaded, params int[] aintProductIDs)
        {
            int intOrderID = ScannerDatabase.InsertOrders(new Orders { OrderSetID = Guid.NewGuid(), RepID = AppGlobals.GuidRepID, CustomerID = intCustomerID, OrderDays = 1, OrderDate = dtOrderDate, PONumber = "PO" + intCustomerID, Instructions = "", Department = "Deli", Uploaded = blnUploaded });
            foreach (int intProductID in aintProductIDs)
            {
                ScannerDatabase.InsertOrderItems(new OrderItems { OrderID = intOrderID, ProductID = intProductID, Quantity = 2, Price = 0, Notes = "" });
            }
            return intOrderID;
        }

        static string[] Rows(ListView lv)
        {
            // Rows as their ToString text, which the tests compare with customer and product
            // names.
            return lv.ItemsSource.Cast<object>().Select(o => o.ToString()).ToArray();
        }

        /// <summary>Main menu, a button, then the customer tapped in the customer list (all days).</summary>
        static frmCustomerList PickCustomer(AppRun run, string strButton, int intCustomerID)
        {
            run.Click(run.Top, strButton);
            var customers = run.TopAs<frmCustomerList>();
            // Index 0 of the day picker lists customers for all days, so customers that are not on
            // today's run can be tapped.
            customers.FindByName<Picker>("cboDay").SelectedIndex = 0;
            run.Tap<Customers>(customers, "lvCustomer", c => c.CustomerID == intCustomerID);
            return customers;
        }

        /// <summary>Shows the form modally and asks for its result, as its callers do.</summary>
        static Task<AppMethods.DialogResult> Show(AppRun run, Page page, Func<Task<AppMethods.DialogResult>> formDialogResult)
        {
            // Wait blocks until the push has finished, so the form is on top before its result
            // task is taken.
            run.App.MainPage.Navigation.PushModalAsync(new NavigationPage(page)).Wait();
            return formDialogResult();
        }

        static void AssertClosedWithCancel(AppRun run, Page pageBelow, Task<AppMethods.DialogResult> task)
        {
            // Allows ten seconds for the form to close; a false result from Wait fails the test
            // instead of hanging it.
            Assert.True(task.Wait(10000));
            Assert.Equal(AppMethods.DialogResult.Cancel, task.Result);
            // Checks that the form popped itself and left the given page on top.
            Assert.Same(pageBelow, run.Top);
        }

        /// <summary>The customer tapped in the customer list, then its unsent order in frmOrderSelect.</summary>
        static frmOrderDetails OpenOrder(AppRun run, int intCustomerID, int intOrderID)
        {
            // Expects the customer list to be on top already, as it is after btnOrders.
            run.Tap<Customers>(run.TopAs<frmCustomerList>(), "lvCustomer", c => c.CustomerID == intCustomerID);
            var select = run.TopAs<frmOrderSelect>();
            run.Tap<Orders>(select, "lvOrders", o => o.OrderID == intOrderID);
            return run.TopAs<frmOrderDetails>();
        }

        static void AddLine(AppRun run, frmOrderItems items, string strCode, string strQuantity)
        {
            items.FindByName<Entry>("txtProductCode").Text = strCode;
            items.FindByName<Entry>("txtQuantity").Text = strQuantity;
            run.Click(items, "btnAdd");
        }

        [Fact]
        public void CustomerList_ByDayAllSearchAndLastCustomer()
        {
            var run = AppRun.SignedIn();
            // The last customer in the settings is expected to be the selected row when the list
            // opens.
            Valtatia.MobileSales.Classes.clsSettings.LastCustomerID = 1;
            run.Click(run.Top, "btnOrders");
            var customers = run.TopAs<frmCustomerList>();
            var lvCustomer = customers.FindByName<ListView>("lvCustomer");

            // The default view is today's run in run order, so customer 2 (order 0) comes before
            // customer 1; customer 3 is not on the run.
            Assert.Equal(new[] { "Bakery Lane", "Corner Shop" }, Rows(lvCustomer));
            Assert.Equal(1, ((Customers)lvCustomer.SelectedItem).CustomerID);
            customers.FindByName<Picker>("cboDay").SelectedIndex = 0;
            // All days lists every customer by Sequence 0, 1, 2.
            Assert.Equal(new[] { "Corner Shop", "Bakery Lane", "Deli Max" }, Rows(lvCustomer));
            customers.FindByName<Entry>("txtSearch").Text = "deli";
            // The search filter applies asynchronously, so the test waits for the single match;
            // the lowercase "deli" finds its name.
            AppRun.WaitUntil(() => Rows(lvCustomer).Length == 1);
            Assert.Equal("Deli Max", Rows(lvCustomer)[0]);

            // Exit leaves the orders flow without touching the run.
            run.Click(customers, "btnExit");
            AppRun.WaitUntil(() => run.Top is frmMain);
            // Still the two seeded run customers: leaving neither added nor dropped any.
            Assert.Equal(2, ScannerDatabase.GetRunCustomers(7, (int)DateTime.Now.DayOfWeek).Count);

            // Shown directly rather than from the menu, so Exit must complete FormDialogResult
            // with Cancel and pop back to the main page.
            var fcl = new frmCustomerList();
            Task<AppMethods.DialogResult> task = Show(run, fcl, fcl.FormDialogResult);
            run.Click(fcl, "btnExit");
            AssertClosedWithCancel(run, run.TopAs<frmMain>(), task);
        }

        [Fact]
        public void TakeOrder_HeaderLinesSearchAndSecondDepartment()
        {
            var run = AppRun.SignedIn();
            // Customer 3 is not on today's run, so picking it from all days adds it to the run,
            // and the order header opens next.
            var customers = PickCustomer(run, "btnOrders", 3);
            var details = run.TopAs<frmOrderDetails>();
            // A second tap, or a second OK below, on a page that has closed does nothing.
            run.Tap<Customers>(customers, "lvCustomer", c => c.CustomerID == 3);

            // Added at the end of today's run: the two seeded entries hold orders 0 and 1, so the
            // new entry gets 2.
            RunCustomers rcAdded = ScannerDatabase.GetRunCustomers(7, (int)DateTime.Now.DayOfWeek, 3).Single();
            Assert.Equal(2, rcAdded.Order);
            // The delivery date defaults to the next weekday after today, as computed by
            // GetNextWeekDay.
            Assert.Equal(DateTime.Now.GetNextWeekDay().Date, details.FindByName<DatePicker>("dtpDeliveryDate").Date);
            details.FindByName<Entry>("txtPONumber").Text = "PO9";
            run.Click(details, "btnOK");
            var items = run.TopAs<frmOrderItems>();
            run.Click(details, "btnOK");

            // Quantities 0 and 1000 are refused, the unknown code 9999 is refused, the first 1001
            // with quantity 5 is added, and the second 1001 is refused as a duplicate; the four
            // alerts below come in that order.
            AddLine(run, items, "1001", "0");
            AddLine(run, items, "1001", "1000");
            AddLine(run, items, "9999", "5");
            AddLine(run, items, "1001", "5");
            AddLine(run, items, "1001", "2");
            Assert.Equal(new[] { "Invalid Input: Please enter a valid quantity.", "Invalid Input: Please enter a valid quantity.",
                "Invalid Input: Product not found: 9999", "Invalid Input: Product is already part of this order." }, run.Alerts);

            run.Click(items, "btnSearch");
            var products = run.TopAs<frmProductList>();
            var lvProducts = products.FindByName<ListView>("lvProducts");
            // Selecting a row and pressing OK sends the product code back to the code entry on the
            // items page.
            lvProducts.SelectedItem = lvProducts.ItemsSource.Cast<Products>().Single(p => p.Code == "1002");
            run.Click(products, "btnOK");
            AppRun.WaitUntil(() => run.Top == items);
            Assert.Equal("1002", items.FindByName<Entry>("txtProductCode").Text);
            AddLine(run, items, "1002", "3");
            // Lines are listed newest first, since 1002 was added after 1001.
            Assert.Equal(new[] { "1002", "1001" }, items.FindByName<ListView>("lvOrderItem").ItemsSource.Cast<OrderItemDetails>().Select(i => i.Code));

            var cboDepartment = items.FindByName<Picker>("cboDepartment");
            // Switching department before adding starts a second order for the same customer
            // instead of adding the line to the Deli order.
            cboDepartment.SelectedIndex = cboDepartment.Items.IndexOf("Dairy");
            AddLine(run, items, "1001", "1");

            List<Orders> listOrders = ScannerDatabase.GetOrdersByCustomer(3);
            // The two orders, Deli then Dairy, share one OrderSetID and the header's PO number;
            // the Deli order holds two lines and the Dairy order one.
            Assert.Equal(new[] { "Deli", "Dairy" }, listOrders.Select(o => o.Department));
            Assert.Equal(listOrders[0].OrderSetID, listOrders[1].OrderSetID);
            Assert.Equal("PO9", listOrders[1].PONumber);
            Assert.Equal(new[] { 2, 1 }, listOrders.Select(o => ScannerDatabase.GetOrderItemsByOrderID(o.OrderID).Count));
        }

        [Fact]
        public void OrderLine_EditQuantityPriceNotesThenDelete()
        {
            var run = AppRun.SignedIn();
            // One unsent order for customer 1 with product 10, code 1001, at quantity 2.
            int intOrderID = AddOrder(1, DateTime.Now, false, 10);
            run.Click(run.Top, "btnOrders");
            run.Click(OpenOrder(run, 1, intOrderID), "btnOK");
            var items = run.TopAs<frmOrderItems>();
            var lvOrderItem = items.FindByName<ListView>("lvOrderItem");

            run.Tap<OrderItemDetails>(items, "lvOrderItem", i => i.Code == "1001");
            var line = run.TopAs<frmOrderItemDetails>();
            // An empty quantity and a lone minus sign are both refused, each with its own alert.
            foreach (string strQuantity in new[] { "", "-" })
            {
                line.FindByName<Entry>("txtQuantity").Text = strQuantity;
                run.Click(line, "btnOK");
            }
            Assert.Equal(new[] { "Invalid Input: Please enter a valid quantity.", "Invalid Input: Please enter a valid quantity." }, run.Alerts);
            line.FindByName<Entry>("txtQuantity").Text = "4";
            line.FindByName<Entry>("txtPrice").Text = "2.50";
            line.FindByName<Editor>("txtNotes").Text = "fresh";
            run.Click(line, "btnOK");
            AppRun.WaitUntil(() => run.Top == items);

            OrderItemDetails oid = lvOrderItem.ItemsSource.Cast<OrderItemDetails>().Single();
            // Quantity, price and notes are saved on the line, and its Star shows "*".
            Assert.Equal(new object[] { 4, 2.50m, "fresh", "*" }, new object[] { oid.Quantity, oid.Price, oid.Notes, oid.Star });

            run.Tap<OrderItemDetails>(items, "lvOrderItem", i => i.Code == "1001");
            run.Click(run.TopAs<frmOrderItemDetails>(), "btnDelete");
            AppRun.WaitUntil(() => run.Top == items);
            // Delete removes the only line, leaving the list empty.
            Assert.Empty(lvOrderItem.ItemsSource.Cast<OrderItemDetails>());
        }

        [Fact]
        public void EditOrDeleteOrder_SavesPONumberAndDeletes()
        {
            var run = AppRun.SignedIn();
            int intOrderID = AddOrder(1, DateTime.Now, false, 10, 11);
            int intOtherID = AddOrder(1, DateTime.Now, false, 11);
            // An uploaded order for the same customer, which the select list must not show at the
            // end.
            AddOrder(1, DateTime.Now, true, 11);
            // An order whose department is not one of the picker's.
            Orders orderNoDepartment = ScannerDatabase.GetOrders(intOrderID);
            orderNoDepartment.Department = "";
            ScannerDatabase.UpdateOrders(orderNoDepartment);

            run.Click(run.Top, "btnOrders");
            // Exit tapped twice closes the order once.
            var exited = OpenOrder(run, 1, intOrderID);
            run.Click(exited, "btnExit");
            run.Click(exited, "btnExit");

            var details = OpenOrder(run, 1, intOrderID);
            details.FindByName<Entry>("txtPONumber").Text = "PO-NEW";
            // OK saves the header straight away, before any lines are touched.
            run.Click(details, "btnOK");
            Assert.Equal("PO-NEW", ScannerDatabase.GetOrders(intOrderID).PONumber);
            run.Click(run.TopAs<frmOrderItems>(), "btnExit");

            // Deleting from the details page removes the order and all of its lines.
            run.Click(OpenOrder(run, 1, intOrderID), "btnDelete");
            Assert.Null(ScannerDatabase.GetOrders(intOrderID));
            Assert.Empty(ScannerDatabase.GetOrderItemsByOrderID(intOrderID));
            run.Tap<Customers>(run.TopAs<frmCustomerList>(), "lvCustomer", c => c.CustomerID == 1);
            // Only the other unsent order remains; the uploaded one is not offered for editing.
            Assert.Equal(new[] { intOtherID }, run.TopAs<frmOrderSelect>().FindByName<ListView>("lvOrders").ItemsSource.Cast<Orders>().Select(o => o.OrderID));
        }

        [Fact]
        public void Products_ListAndSearch()
        {
            var run = AppRun.SignedIn();
            run.Click(run.Top, "btnProducts");
            var products = run.TopAs<frmProductList>();
            var lvProducts = products.FindByName<ListView>("lvProducts");

            // Listed by Sequence; the search "che" leaves one product.
            Assert.Equal(new[] { "Ham", "Cheese" }, Rows(lvProducts));
            products.FindByName<Entry>("txtSearch").Text = "che";
            AppRun.WaitUntil(() => Rows(lvProducts).Length == 1);
            Assert.Equal("Cheese", Rows(lvProducts)[0]);
        }

        [Fact]
        public void OrderHistory_WeeksViewAndUse()
        {
            var run = AppRun.SignedIn();
            // Two uploaded orders, one 3 days old and one 20 days old.
            int intRecentID = AddOrder(1, DateTime.Now.AddDays(-3), true, 10, 11);
            int intOldID = AddOrder(1, DateTime.Now.AddDays(-20), true, 10);

            // Exit in the customer list leaves the history flow without touching the run.
            run.Click(run.Top, "btnHistory");
            run.Click(run.TopAs<frmCustomerList>(), "btnExit");
            AppRun.WaitUntil(() => run.Top is frmMain);
            // The two seeded run entries are unchanged.
            Assert.Equal(2, ScannerDatabase.GetRunCustomers(7, (int)DateTime.Now.DayOfWeek).Count);

            PickCustomer(run, "btnHistory", 1);
            var history = run.TopAs<frmOrderHistory>();
            var lvOrders = history.FindByName<ListView>("lvOrders");
            // The default week range shows only the 3-day-old order; picker index 2 widens the
            // range enough to include the 20-day-old one.
            Assert.Equal(new[] { intRecentID }, lvOrders.ItemsSource.Cast<Orders>().Select(o => o.OrderID));
            history.FindByName<Picker>("cboWeek").SelectedIndex = 2;
            Assert.Equal(new[] { intRecentID, intOldID }, lvOrders.ItemsSource.Cast<Orders>().Select(o => o.OrderID));
            run.Click(history, "btnOK");
            var view = run.TopAs<frmOrderDetails>();
            // Viewing an order from history opens its header and its items read-only.
            Assert.False(view.FindByName<Entry>("txtPONumber").IsEnabled);
            run.Click(view, "btnOK");
            Assert.False(run.TopAs<frmOrderItems>().FindByName<Picker>("cboDepartment").IsEnabled);
            run.Click(run.Top, "btnExit");

            PickCustomer(run, "btnHistory", 1);
            history = run.TopAs<frmOrderHistory>();
            // Use copies the chosen order into a new unsent order dated today with the same
            // products, then opens its header with a new next-weekday delivery date.
            run.Click(history, "btnUse");
            var details = run.TopAs<frmOrderDetails>();
            // history.OrderID is read after Use, so it is expected to name the new copy.
            Orders orderCopy = ScannerDatabase.GetOrders(history.OrderID);
            Assert.False(orderCopy.Uploaded);
            Assert.Equal(DateTime.Now.Date, orderCopy.OrderDate.Date);
            Assert.Equal(DateTime.Now.GetNextWeekDay().Date, details.FindByName<DatePicker>("dtpDeliveryDate").Date);
            Assert.Equal(new[] { 10, 11 }, ScannerDatabase.GetOrderItemsByOrderID(orderCopy.OrderID).Select(i => i.ProductID).OrderBy(i => i));
        }

        [Fact]
        public void SendOrders_NoneChosenAlertAndDueToggle()
        {
            var run = AppRun.SignedIn();
            Page main = run.Top;
            // With no orders at all, OK closes the form and shows an alert.
            run.Click(main, "btnSendOrder");
            run.Click(run.TopAs<frmSendOrders>(), "btnOK");
            AppRun.WaitUntil(() => run.Top == main);
            Assert.Equal("Send Orders: No ordered selected for upload.", run.LastAlert);

            int intOrderID = AddOrder(1, DateTime.Now, false, 10);
            // Customer 2's order is dated three days ahead, so it starts out not chosen; only
            // customer 1's order is in OrderIDList.
            AddOrder(2, DateTime.Now.AddDays(3), false, 10);
            run.Click(main, "btnSendOrder");
            var send = run.TopAs<frmSendOrders>();
            Assert.Equal(new[] { intOrderID }, send.OrderIDList);
            // The due toggle is the last child of the first row's StackLayout.
            Func<Button> btnDue = () => (Button)((StackLayout)((ViewCell)send.FindByName<ListView>("lvCustomer").TemplatedItems[0]).View).Children.Last();
            Assert.Equal("Yes", btnDue().Text);
            ((IButtonController)btnDue()).SendClicked();
            Assert.Empty(send.OrderIDList);
            Assert.Equal("No", btnDue().Text);
            ((IButtonController)btnDue()).SendClicked();
            Assert.Equal(new[] { intOrderID }, send.OrderIDList);

            // Showing the orders that are not due lists them without choosing them.
            run.Click(send, "btnShowOnlyDue");
            // Both orders are now listed, and the chosen set is unchanged.
            Assert.Equal(2, send.FindByName<ListView>("lvCustomer").ItemsSource.Cast<object>().Count());
            Assert.Equal(new[] { intOrderID }, send.OrderIDList);
        }

        [Fact]
        public void OrderForms_WithOrderOrCustomerMissing_CloseWithCancel()
        {
            var run = AppRun.SignedIn();
            Page main = run.Top;
            // An order for customer 99, which was never seeded.
            int intNoCustomerID = AddOrder(99, DateTime.Now, false, 10);

            // In turn: a new order for a customer that does not exist, an order ID that does not
            // exist, an order whose customer does not exist, and items for an order that does not
            // exist. Each form must close itself with Cancel.
            var newOrder = new frmOrderDetails(-1, 99, AppGlobals.GuidRepID, AppMethods.OrderOpenMode.NewOrder);
            AssertClosedWithCancel(run, main, Show(run, newOrder, newOrder.FormDialogResult));
            var noOrder = new frmOrderDetails(9999, -1, Guid.Empty, AppMethods.OrderOpenMode.EditOrder);
            AssertClosedWithCancel(run, main, Show(run, noOrder, noOrder.FormDialogResult));
            var noCustomer = new frmOrderDetails(intNoCustomerID, -1, Guid.Empty, AppMethods.OrderOpenMode.EditOrder);
            AssertClosedWithCancel(run, main, Show(run, noCustomer, noCustomer.FormDialogResult));
            var noOrderItems = new frmOrderItems(new Orders { OrderID = 9999 }, AppMethods.OrderOpenMode.EditOrder);
            AssertClosedWithCancel(run, main, Show(run, noOrderItems, noOrderItems.FormDialogResult));
        }
    }
}
