using System;
using Xamarin.Forms;
using System.Collections.Generic;
using Valtatia.MobileSales.InterfaceClasses;
using System.Linq;
namespace Valtatia.MobileSales.Databases
{
    /// <summary>
    /// Static data access over one SQLite connection. Every public method takes the shared lock,
    /// runs its queries or writes, and returns lists built with ToList, so no lazy query outlives
    /// the lock. Callers need no setup, because the static constructor prepares the connection and
    /// tables the first time any member is used.
    /// </summary>
    class ScannerDatabase
    {
        /// <summary>
        /// Single connection shared by all methods for the life of the process; it is only touched
        /// inside lock(locker).
        /// </summary>
        static SQLite.Net.SQLiteConnection database;
        /// <summary>
        /// Monitor object that serializes every database call; the lock is reentrant on one thread,
        /// which DeleteOrderItemsByOrderID relies on.
        /// </summary>
        static object locker;

        static ScannerDatabase()
        {
            //Since we are using async coding - need to lock database operations
            locker = new object();

            // The ISQLite implementation comes from the DependencyService; the connection it
            // returns is obtained here once, before any table is created or queried.
            database = DependencyService.Get<ISQLite>().GetConnection();

            // create the tables
            database.CreateTable<AppSettings>();
            // CreateTable creates each table only when it is absent, so running this on every
            // start keeps existing rows; these calls must come before any query that reads these
            // tables.
            database.CreateTable<Customers>();
            database.CreateTable<OrderItems>();
            database.CreateTable<Orders>();
            database.CreateTable<Products>();
            database.CreateTable<Representatives>();
            database.CreateTable<RunCustomers>();
        }


        #region AppSettings Methods

        /// <summary>
        /// ToList runs the query while the lock is held, giving every stored setting in a list the
        /// caller can keep after the lock is released.
        /// </summary>
        public static List<AppSettings> GetAppSettings()
        {
            lock (locker)
            {
                return (from i in database.Table<AppSettings>() select i).ToList<AppSettings>();
            }
        }

        public static AppSettings GetAppSetting(string name)
        {
            lock (locker)
            {
                // Returns the first row whose Name matches, or null when no setting has that name.
                return database.Table<AppSettings>().FirstOrDefault(x => x.Name == name);
            }
        }

        public static void SaveAppSetting(AppSettings appSetting)
        {
            lock (locker)
            {
                // Inserts a new row, or replaces the row with the same primary key, so saving an
                // existing setting overwrites all its columns.
                database.InsertOrReplace(appSetting);
            }
        }

        public static int DeleteAppSetting(AppSettings appSetting)
        {
            lock (locker)
            {
                // Passes Name as the primary-key value, so only that field of the object is used;
                // the return is the number of rows removed, 0 when none matched.
                return database.Delete<AppSettings>(appSetting.Name);
            }
        }

        public static int DeleteAppSetting(string name)
        {
            lock (locker)
            {
                return database.Delete<AppSettings>(name);
            }
        }

        public static int DeleteAppSettings()
        {
            lock (locker)
            {
                // Empties the settings table and returns how many rows were removed.
                return database.DeleteAll<AppSettings>();
            }
        }

        #endregion

        #region Representatives Methods

        public static List<Representatives> GetRepresentatives()
        {
            lock (locker)
            {
                return (from i in database.Table<Representatives>() select i).ToList<Representatives>();
            }
        }
        public static List<Representatives> GetRepresentativesDeleted(bool blnDeleted)
        {
            lock (locker)
            {
                // Only rows with the given Deleted flag, sorted by Name; passing false gives the
                // representatives not flagged deleted, in name order.
                return database.Table<Representatives>().Where(i => i.Deleted == blnDeleted).OrderBy(i => i.Name).ToList();
            }
        }

        public static List<Representatives> GetRepresentativesModified(bool blnModified)
        {
            lock (locker)
            {
                // Filters by the Modified flag without ordering, so the result follows table
                // order.
                return database.Table<Representatives>().Where(i => i.Modified == blnModified).ToList();
            }
        }
        public static Representatives GetRepresentatives(Guid guidRepID)
        {
            lock (locker)
            {
                // Lookup by RepID; null when no representative has that id.
                return database.Table<Representatives>().FirstOrDefault(x => x.RepID == guidRepID);
            }
        }
        public static void InsertRepresentatives(Representatives tbRep)
        {
            lock (locker)
            {
                // Plain Insert fails on a duplicate primary key, unlike
                // InsertOrReplaceRepresentatives.
                database.Insert(tbRep);
            }
        }
        public static void InsertReplaceRepresentativesAll(List<Representatives> listReps)
        {
            lock (locker)
            {
                // One InsertOrReplace per item, all within one lock, so rows already present with
                // the same key are overwritten and others are left untouched; an empty list
                // changes nothing.
                foreach (var item in listReps)
                {
                    database.InsertOrReplace(item);
                }
            }
        }
        public static void InsertOrReplaceRepresentatives(Representatives tbRep)
        {
            lock (locker)
            {
                database.InsertOrReplace(tbRep);
            }
        }
        public static int DeleteRepresentatives(Representatives tbRep)
        {
            lock (locker)
            {
                // Deletes by RepID; returns 0 if no row had it.
                return database.Delete<Representatives>(tbRep.RepID);
            }
        }
        public static int DeleteRepresentatives(Guid guidRepID)
        {
            lock (locker)
            {
                return database.Delete<Representatives>(guidRepID);
            }
        }
        public static int DeleteRepresentatives()
        {
            lock (locker)
            {
                return database.DeleteAll<Representatives>();
            }
        }

        public static void ReplaceRepresentatives(List<Representatives> listReps)
        {
            lock (locker)
            {
                // Clears the table before inserting, so the table ends up holding exactly
                // listReps; because both steps are inside the same lock, no other caller of this
                // class reads the table while it is empty.
                database.DeleteAll<Representatives>();
                database.InsertAll(listReps);
            }
        }

        #endregion

        #region RunCustomers Methods

        public static List<RunCustomers> GetRunCustomers()
        {
            lock (locker)
            {
                return (from i in database.Table<RunCustomers>() select i).ToList<RunCustomers>();
            }
        }

        public static List<RunCustomers> GetRunCustomersModified(bool blnModified)
        {
            lock (locker)
            {
                // Filters on Modified only; rows flagged Deleted are included.
                return database.Table<RunCustomers>().Where(i => i.Modified == blnModified).ToList();
            }
        }
        public static List<RunCustomers> GetRunCustomersDistinct(bool blnDeleted)
        {
            lock (locker)
            {
                // Narrows to the Deleted flag, sorts by RunNo, then keeps the first row of each
                // RunNo group, giving one row per run in ascending order; rows with RunNo 3, 1, 3,
                // 2 come back as three rows, for runs 1, 2 and 3.
                return database.Table<RunCustomers>().Where(i => i.Deleted == blnDeleted).OrderBy(i => i.RunNo).GroupBy(rc => rc.RunNo).Select(grp => grp.FirstOrDefault()).ToList();
            }
        }
        public static RunCustomers GetRunCustomers(Guid guidRunCustomerID)
        {
            lock (locker)
            {
                // Single run-customer row by its Guid key, or null.
                return database.Table<RunCustomers>().FirstOrDefault(x => x.RunCustomerID == guidRunCustomerID);
            }
        }
        public static List<RunCustomers> GetRunCustomers(int intRunNo)
        {
            lock (locker)
            {
                // Every row for the run regardless of Day or Deleted.
                return database.Table<RunCustomers>().Where(i => i.RunNo == intRunNo).ToList();
            }
        }
        public static List<RunCustomers> GetRunCustomers(int intRunNo, bool blnDeleted)
        {
            lock (locker)
            {
                // Rows for the run matching the Deleted flag, across all days.
                return database.Table<RunCustomers>().Where(i => i.RunNo == intRunNo && i.Deleted == blnDeleted).ToList();
            }
        }
        public static List<RunCustomers> GetRunCustomersByDay(int intDay)
        {
            lock (locker)
            {
                // Rows for the day across every run and either Deleted state.
                return database.Table<RunCustomers>().Where(i => i.Day == intDay).ToList();
            }
        }
        public static List<RunCustomers> GetRunCustomers(int intRunNo, int intDay)
        {
            lock (locker)
            {
                // Rows for one run on one day, Deleted rows included.
                return database.Table<RunCustomers>().Where(i => i.RunNo == intRunNo && i.Day == intDay).ToList();
            }
        }

        public static List<RunCustomers> GetRunCustomers(int intRunNo, int intDay, int intCustomerID)
        {
            lock (locker)
            {
                // Returned as a list, so if a customer appears more than once for a run and day,
                // every such row comes back rather than one being dropped.
                return database.Table<RunCustomers>().Where(i => i.RunNo == intRunNo && i.Day == intDay && i.CustomerID == intCustomerID).ToList();
            }
        }
        public static void InsertRunCustomers(RunCustomers tbRunCustomers)
        {
            lock (locker)
            {
                // Fails on an existing RunCustomerID; InsertReplaceRunCustomers overwrites
                // instead.
                database.Insert(tbRunCustomers);
            }
        }
        public static void InsertReplaceRunCustomersAll(List<RunCustomers> listRunCustomers)
        {
            lock (locker)
            {
                // Writes each row separately under one lock; rows sharing a key with stored rows
                // replace them.
                foreach (var item in listRunCustomers)
                {
                    database.InsertOrReplace(item);
                }
            }
        }

        public static int DeleteRunCustomers(RunCustomers tbRunCustomers)
        {
            lock (locker)
            {
                // Deletes by RunCustomerID and returns the count removed.
                return database.Delete<RunCustomers>(tbRunCustomers.RunCustomerID);
            }
        }
        public static int DeleteRunCustomers(Guid guidRunCustomerID)
        {
            lock (locker)
            {
                return database.Delete<RunCustomers>(guidRunCustomerID);
            }
        }
        public static int DeleteRunCustomers()
        {
            lock (locker)
            {
                return database.DeleteAll<RunCustomers>();
            }
        }
        public static void InsertReplaceRunCustomers(RunCustomers objRunCustomer)
        {
            lock (locker)
            {
                // Inserts, or overwrites the row with the same RunCustomerID.
                database.InsertOrReplace(objRunCustomer);
            }
        }
        #endregion

        #region RunCustomerDetails Methods

        public static List<RunCustomerDetails> GetRunCustomerDetails(int intRunNo, int intDay, bool blnDeleted)
        {
            lock (locker)
            {
                // Joins each run entry to its customer so one row carries both; the customer Name
                // is aliased to CustName so it maps to that property instead of colliding with a
                // run-customer column. Order is bracketed because it is an SQL keyword, and rows
                // come back sorted by it. The three ? markers are bound in argument order: run,
                // day, Deleted flag.
                return (database.Query<RunCustomerDetails>("Select rc.*, c.CustNo, c.Name as [CustName] " +
                                                "FROM Customers c " +
                                                "INNER JOIN RunCustomers rc ON c.CustomerID = rc.CustomerID " +
                                                "where rc.RunNo = ? AND rc.Day = ? AND rc.Deleted =? " +
                                                "ORDER BY rc.[Order] ASC", intRunNo, intDay, blnDeleted).ToList());
            }
        }

        #endregion

        #region Customers Methods

        public static List<Customers> GetCustomers()
        {
            lock (locker)
            {
                // All customers ordered by Sequence.
                return (database.Table<Customers>().OrderBy(i => i.Sequence)).ToList<Customers>();
            }
        }

        //FEATRUE:CUSTOMER FILTERING
        public static List<Customers> GetCustomers(string strCustomerName)
        {
            // Contains matches the text anywhere in Name, unlike the run filter below, which
            // matches only at the start.
            lock (locker)
            {
                return database.Table<Customers>().Where(i => i.Name.Contains(strCustomerName)).OrderBy(i => i.Sequence).ToList();
            }
        }

        public static Customers GetCustomers(int intID)
        {
            lock (locker)
            {
                // Lookup by CustomerID; null when absent.
                return database.Table<Customers>().FirstOrDefault(x => x.CustomerID == intID);
            }
        }
        public static List<Customers> GetCustomers(int intRunNo, int intDay, bool blnDeleted)
        {
            lock (locker)
            {
                // Only CustomerID, Name, CustNo and Sequence are selected, so other Customers
                // properties keep their default values; DISTINCT over those customer columns
                // returns each customer once even if the run lists it twice that day, ordered by
                // the run's Order column.
                return (database.Query<Customers>("Select distinct c.CustomerID, c.Name, c.CustNo, c.Sequence FROM RunCustomers rc " +
                    "INNER JOIN Customers c ON c.CustomerID = rc.CustomerID WHERE rc.RunNo = ? AND rc.Day = ? AND rc.Deleted =? ORDER BY rc.[Order] ASC",
                            intRunNo, intDay, blnDeleted)).ToList<Customers>();
            }
        }

        //FEATRUE:CUSTOMER FILTERING
        public static List<Customers> GetCustomers(int intRunNo, int intDay, bool blnDeleted, string strCustomerName)
        {
            lock (locker)
            {
                // Appending % makes a prefix match: "Ab" becomes "Ab%", which matches "Abbott" but
                // not "Cabot"; SQLite LIKE ignores case for ASCII letters. The fourth ? takes the
                // pattern, after run, day and Deleted.
                return (database.Query<Customers>("Select distinct c.CustomerID, c.Name, c.CustNo, c.Sequence " +
                                                    "FROM Customers c " +
                                                    "INNER JOIN RunCustomers rc ON c.CustomerID = rc.CustomerID " +
                                                    "where rc.RunNo = ? AND rc.Day = ? AND rc.Deleted =? AND c.Name like ? " +
                                                    "ORDER BY rc.[Order] ASC", intRunNo, intDay, blnDeleted, strCustomerName + "%")).ToList<Customers>();
            }
        }
        public static int DeleteCustomers(Customers tbCustomer)
        {
            lock (locker)
            {
                // Deletes by CustomerID; returns rows removed.
                return database.Delete<Customers>(tbCustomer.CustomerID);
            }
        }
        public static int DeleteCustomers(int intID)
        {
            lock (locker)
            {
                return database.Delete<Customers>(intID);
            }
        }
        public static int DeleteCustomers()
        {
            lock (locker)
            {
                // Clears the customer table; run-customer rows that point at these customers
                // remain.
                return database.DeleteAll<Customers>();
            }
        }

        public static void InsertReplaceCustomersAll(List<Customers> listCustomers)
        {
            lock (locker)
            {
                // Bulk insert-or-replace by primary key; customers not in the list are kept.
                database.InsertOrReplaceAll(listCustomers);
            }
        }

        public static void ReplaceCustomersAll(List<Customers> listCustomers)
        {
            lock (locker)
            {
                // Delete then insert under one lock, leaving exactly listCustomers in the table.
                database.DeleteAll<Customers>();
                database.InsertAll(listCustomers);
            }
        }

        #endregion

        #region Orders Methods

        public static List<Orders> GetOrders()
        {
            lock (locker)
            {
                return (from i in database.Table<Orders>() select i).ToList<Orders>();
            }
        }

        public static Orders GetOrders(int intID)
        {
            lock (locker)
            {
                // Lookup by OrderID; null when absent.
                return database.Table<Orders>().FirstOrDefault(x => x.OrderID == intID);
            }
        }

        public static List<Orders> GetOrders(Boolean blnUploaded)
        {
            lock (locker)
            {
                // Selects orders by their Uploaded flag, false giving those not flagged as
                // uploaded.
                return (from i in database.Table<Orders>() where i.Uploaded == blnUploaded select i).ToList<Orders>();
            }
        }

        public static List<Orders> GetOrdersByCustomer(int intCustomerID)
        {
            lock (locker)
            {
                return database.Table<Orders>().Where(i => i.CustomerID == intCustomerID).ToList();
            }
        }
        public static List<Orders> GetOrdersByCustomer(int intCustomerID, Boolean blnUploaded)
        {
            lock (locker)
            {
                // Orders for one customer with the given Uploaded flag.
                return database.Table<Orders>().Where(i => i.CustomerID == intCustomerID && i.Uploaded == blnUploaded).ToList();
            }
        }
        public static int InsertOrders(Orders tbOrder)
        {
            lock (locker)
            {
                // When OrderID is an auto-incremented key, Insert writes the new key back into the
                // object, so the value returned is the stored row's id.
                database.Insert(tbOrder);
                return tbOrder.OrderID;
            }
        }
        public static int DeleteOrders(Orders tbOrder)
        {
            lock (locker)
            {
                // Deletes only the order row; its OrderItems rows stay unless
                // DeleteOrderItemsByOrderID is also called.
                return database.Delete<Orders>(tbOrder.OrderID);
            }
        }
        public static int DeleteOrders(int intID)
        {
            lock (locker)
            {
                return database.Delete<Orders>(intID);
            }
        }
        public static int DeleteOrders()
        {
            lock (locker)
            {
                return database.DeleteAll<Orders>();
            }
        }

        public static void ReplaceOrders(List<Orders> listOrders)
        {
            lock (locker)
            {
                // Replaces the whole table with listOrders under one lock.
                database.DeleteAll<Orders>();
                database.InsertAll(listOrders);
            }
        }

        public static void UpdateOrders(Orders tbOrder)
        {
            lock (locker)
            {
                // Update matches on primary key and rewrites every column; if no row has that key,
                // nothing changes and nothing is reported back from here.
                database.Update(tbOrder);
            }
        }

        #endregion

        #region OrderItems Methods

        public static List<OrderItems> GetOrderItems()
        {
            lock (locker)
            {
                return (from i in database.Table<OrderItems>() select i).ToList<OrderItems>();
            }
        }

        public static List<OrderItems> GetOrderItemsByOrderID(int intOrderID)
        {
            lock (locker)
            {
                // Every item belonging to one order, in table order.
                return database.Table<OrderItems>().Where(i => i.OrderID == intOrderID).ToList();
            }
        }

        public static OrderItems GetOrderItems(int intID)
        {
            lock (locker)
            {
                // Lookup by OrderItemID; null when absent.
                return database.Table<OrderItems>().FirstOrDefault(x => x.OrderItemID == intID);
            }
        }

        public static List<OrderItemDetails> GetOrderItemsDetails(bool blnUploaded)
        {
            lock (locker)
            {
                // Inner joins drop items whose product or order row is missing, so the result can
                // be shorter than the raw item count for those orders.
                return (database.Query<OrderItemDetails>("Select oi.*, p.Code, p.Name, o.Department FROM OrderItems oi " +
                                                "INNER JOIN Products p ON oi.ProductID = p.ProductID " +
                                                "INNER JOIN Orders o ON oi.OrderID = o.OrderID where o.Uploaded = ?", blnUploaded).ToList());

            }
        }
        //******************UPLOAD PART
        public static List<OrderDetailsSending> GetOrderItemsDetailsSending(bool blnUploaded, bool blnGroupByOrderID)
        {
            // The query text is built first and grouping appended only when asked, so the single ?
            // is always the Uploaded flag.
            lock (locker)
            {
                string strQuerry = "Select oi.*, p.Code, p.Name, o.Department, o.OrderDate, c.Name as[CustomerName] " +
                                        "FROM Orders o " +
                                            "INNER JOIN OrderItems oi ON oi.OrderID = o.OrderID " +
                                            "INNER JOIN Products p ON oi.ProductID = p.ProductID " +
                                            "INNER JOIN Customers c ON o.CustomerID = c.CustomerID WHERE o.Uploaded = ?";

                if (blnGroupByOrderID == true)
                {
                    // SQLite accepts ungrouped columns here, so each order yields one row whose
                    // item and product columns come from one of that order's items; without
                    // grouping there is one row per item.
                    strQuerry += " GROUP BY o.[OrderID]";
                }

                return (database.Query<OrderDetailsSending>(strQuerry, blnUploaded)).ToList<OrderDetailsSending>();

            }
        }

        public static List<OrderItemDetails> GetOrderItemsDetails(int intOrderID)
        {
            lock (locker)
            {
                // Items of one order with product code and name, highest OrderItemID first.
                return (database.Query<OrderItemDetails>("Select oi.*, p.Code, p.Name, o.Department FROM OrderItems oi " +
                                                "INNER JOIN Products p ON oi.ProductID = p.ProductID " +
                                                "INNER JOIN Orders o ON oi.OrderID = o.OrderID WHERE oi.OrderID = ? ORDER BY oi.OrderItemID DESC", intOrderID).ToList());
            }
        }
        //FEATURE:MAKE BY DEPARTMENT
        public static List<OrderItemDetails> GetOrderItemsDetails(string strDepartment, Guid guidOrderSetID)
        {
            lock (locker)
            {
                // Arguments are bound in placeholder order, so guidOrderSetID must come before
                // strDepartment to match OrderSetID = ? then Department = ?.
                return (database.Query<OrderItemDetails>("Select oi.*, p.Code, p.Name, o.Department FROM OrderItems oi " +
                            "INNER JOIN Products p ON oi.ProductID = p.ProductID " +
                            "INNER JOIN Orders o ON oi.OrderID = o.OrderID WHERE o.OrderSetID = ? AND o.Department = ? ORDER BY oi.OrderItemID DESC", guidOrderSetID, strDepartment).ToList());
            }
        }

        public static int InsertOrderItems(OrderItems tbOrderItem)
        {
            lock (locker)
            {
                // As with InsertOrders, the returned id is what Insert left in the object.
                database.Insert(tbOrderItem);
                return tbOrderItem.OrderItemID;
            }
        }
        public static void DeleteOrderItems(OrderItems tbOrderItem)
        {
            lock (locker)
            {
                // A null item is ignored instead of failing.
                if (tbOrderItem != null)
                {
                    database.Delete<OrderItems>(tbOrderItem.OrderItemID);
                }
            }
        }
        public static int DeleteOrderItems(int intID)
        {
            lock (locker)
            {
                // Deletes one item by id, returning 1 if removed and 0 otherwise.
                return database.Delete<OrderItems>(intID);
            }
        }
        public static void DeleteOrderItemsByOrderID(int intOrderID)
        {
            lock (locker)
            {
                // ToList loads the matching items before any delete, so the loop works over a
                // fixed list while rows are removed; each DeleteOrderItems call takes the same
                // lock again, which works because the calling thread already holds it.
                foreach (OrderItems tbOrderItem in database.Table<OrderItems>().Where(x => x.OrderID == intOrderID).ToList())
                {
                    DeleteOrderItems(tbOrderItem);
                }
            }
        }
        public static int DeleteOrderItems()
        {
            lock (locker)
            {
                // Clears every item of every order.
                return database.DeleteAll<OrderItems>();
            }
        }
        public static void UpdateOrderItems(OrderItems tbOrderItem)
        {
            lock (locker)
            {
                // Rewrites the stored item with the same OrderItemID.
                database.Update(tbOrderItem);
            }
        }

        public static void ReplaceOrderItems(List<OrderItems> listOrderItems)
        {
            lock (locker)
            {
                database.DeleteAll<OrderItems>();
                // Table ends holding only listOrderItems.
                database.InsertAll(listOrderItems);
            }
        }
        #endregion

        #region Products Methods

        public static List<Products> GetProducts()
        {
            lock (locker)
            {
                // All products ordered by Sequence.
                return (database.Table<Products>().OrderBy(i => i.Sequence)).ToList<Products>();
            }
        }

        public static Products GetProducts(int intID)
        {
            lock (locker)
            {
                // Lookup by ProductID; null when absent.
                return database.Table<Products>().FirstOrDefault(x => x.ProductID == intID);
            }
        }

        public static Products GetProductsByCode(string strProductCode)
        {
            lock (locker)
            {
                // First product with an exactly equal Code, or null.
                return database.Table<Products>().FirstOrDefault(x => x.Code == strProductCode);
            }
        }

        //FEATURE:PRODUCT FILTERING
        public static List<Products> GetProducts(string strProductName)
        {
            lock (locker)
            {
                // Substring match on Name, ordered by Sequence like the unfiltered list.
                return (from i in database.Table<Products>()
                    where i.Name.Contains(strProductName)
                    orderby i.Sequence
                    select i).ToList<Products>();
            }
        }

        public static int DeleteProducts(Products tbProduct)
        {
            lock (locker)
            {
                // Deletes by ProductID; returns rows removed.
                return database.Delete<Products>(tbProduct.ProductID);
            }
        }
        public static int DeleteProducts(int intID)
        {
            lock (locker)
            {
                return database.Delete<Products>(intID);
            }
        }
        public static int DeleteProducts()
        {
            lock (locker)
            {
                // Clears the product table; order items pointing at those products then drop out
                // of the joined detail queries above.
                return database.DeleteAll<Products>();
            }
        }

        public static void InsertReplaceProductsAll(List<Products> listProducts)
        {
            lock (locker)
            {
                // Insert-or-replace by key; products absent from the list remain.
                database.InsertOrReplaceAll(listProducts);
            }
        }

        public static void ReplaceProductsAll(List<Products> listProducts)
        {
            lock (locker)
            {
                // Replaces the product table with exactly listProducts.
                database.DeleteAll<Products>();
                database.InsertAll(listProducts);
            }
        }

        #endregion
    }
}
