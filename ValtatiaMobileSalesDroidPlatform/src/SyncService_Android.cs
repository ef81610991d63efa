/*
 * Wraps an event-based web service proxy in Task-returning methods for the shared ISyncService
 * interface on Android. Every method follows the same pattern: create a TaskCompletionSource,
 * attach a one-shot completion handler to the one shared proxy, start the proxy's Async call, and
 * return the task. Downloaded DataTable rows are mapped by the handler into lists of Databases
 * entities. Uploads go the other way: entity lists are packed into DataTables, or a DataSet for
 * orders, before the call starts. The key string is passed unchanged to every service call except
 * GetTimeDate.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Valtatia.MobileSales.Classes;

[assembly: Xamarin.Forms.Dependency(typeof(Valtatia.MobileSales.Droid.PlatformImplementations.SyncService_Android))]
namespace Valtatia.MobileSales.Droid.PlatformImplementations
{
	public class SyncService_Android : Valtatia.MobileSales.InterfaceClasses.ISyncService
	{
		/// <summary>
		/// One proxy instance is shared by all methods, and each call adds and removes its own
		/// handler on the matching Completed event.
		/// </summary>
		private SyncService.SyncService m_SyncService;

		/// <summary>
		/// The URL is read from clsSettings only once here, so a later change to SyncUrl takes
		/// effect only in a new instance.
		/// </summary>
		public SyncService_Android()
		{
			// Create the sync service
			m_SyncService = new SyncService.SyncService();

			// Go get the url for the sync service
			m_SyncService.Url = Valtatia.MobileSales.Classes.clsSettings.SyncUrl;
		}

		/// <summary>
		/// Wraps the event-based web call in a Task. The handler is attached before the call starts
		/// so the completion cannot be missed, and it detaches itself once the call completes.
		/// </summary>
		public Task<DateTime> GetTimeDate()
		{
			var tcsComplete = new TaskCompletionSource<DateTime>();
			EventHandler<SyncService.GetTimeDateCompletedEventArgs> ehComplete = null;
			ehComplete = (sender, e) =>
			{
				m_SyncService.GetTimeDateCompleted -= ehComplete;
				// Error is checked before Cancelled and Result because reading Result on a failed
				// or cancelled call throws. The Try methods avoid an exception if the task was
				// already completed.
				if (e.Error != null)
				{
					tcsComplete.TrySetException(e.Error);
				}
				else if (e.Cancelled)
				{
					tcsComplete.TrySetCanceled();
				}
				else
				{
					tcsComplete.TrySetResult(e.Result);
				}
			};
			m_SyncService.GetTimeDateCompleted += ehComplete;
			m_SyncService.GetTimeDateAsync();
			return tcsComplete.Task;
		}
		/// <summary>
		/// Downloads customers for the given key and completes with one Customers entity per
		/// returned row, in row order.
		/// </summary>
		public Task<List<Databases.Customers>> GetCustomers(string strKey)
		{
			var tcsComplete = new TaskCompletionSource<List<Databases.Customers>>();
			EventHandler<SyncService.GetCustomersCompletedEventArgs> ehComplete = null;
			ehComplete = (sender, e) =>
			{
				m_SyncService.GetCustomersCompleted -= ehComplete;
				if (e.Error != null)
				{
					tcsComplete.TrySetException(e.Error);
				}
				else if (e.Cancelled)
				{
					tcsComplete.TrySetCanceled();
				}
				else
				{
					// Columns are unboxed directly, so the returned table must hold CustomerID as
					// int and CustNo and Name as non-null strings, or the cast throws inside the
					// handler.
					List<Databases.Customers> listDBCustomers = new List<Databases.Customers>();
					foreach (DataRow drCustomers in e.Result.Rows)
					{
						listDBCustomers.Add(new Databases.Customers
						{
							CustomerID = (int)drCustomers["CustomerID"],
							CustNo = (string)drCustomers["CustNo"],
							Name = (string)drCustomers["Name"]
						});
					}
					tcsComplete.TrySetResult(listDBCustomers);
				}
			};
			m_SyncService.GetCustomersCompleted += ehComplete;
			m_SyncService.GetCustomersAsync(strKey);
			return tcsComplete.Task;
		}
		/// <summary>
		/// Same pattern as GetCustomers, mapping ProductID, Code and Name from each returned row
		/// into Products entities.
		/// </summary>
		public Task<List<Databases.Products>> GetProducts(string strKey)
		{
			var tcsComplete = new TaskCompletionSource<List<Databases.Products>>();
			EventHandler<SyncService.GetProductsCompletedEventArgs> ehComplete = null;
			ehComplete = (sender, e) =>
			{
				m_SyncService.GetProductsCompleted -= ehComplete;
				if (e.Error != null)
				{
					tcsComplete.TrySetException(e.Error);
				}
				else if (e.Cancelled)
				{
					tcsComplete.TrySetCanceled();
				}
				else
				{
					List<Databases.Products> listDBProducts = new List<Databases.Products>();
					foreach (DataRow drProducts in e.Result.Rows)
					{
						listDBProducts.Add(new Databases.Products
						{
							ProductID = (int)drProducts["ProductID"],
							Code = (string)drProducts["Code"],
							Name = (string)drProducts["Name"]
						});
					}
					tcsComplete.TrySetResult(listDBProducts);
				}
			};
			m_SyncService.GetProductsCompleted += ehComplete;
			m_SyncService.GetProductsAsync(strKey);
			return tcsComplete.Task;
		}
		/// <summary>
		/// Uploads the local representatives and completes with the rows the service sends back,
		/// mapped into Representatives entities.
		/// </summary>
		public Task<List<Databases.Representatives>> SyncRepresentatives(string strKey, List<Databases.Representatives> listRepresentativesUpload)
		{
			var tcsComplete = new TaskCompletionSource<List<Databases.Representatives>>();
			EventHandler<SyncService.SyncRepresentativesCompletedEventArgs> ehComplete = null;
			ehComplete = (sender, e) =>
			{
				m_SyncService.SyncRepresentativesCompleted -= ehComplete;
				if (e.Error != null)
				{
					tcsComplete.TrySetException(e.Error);
				}
				else if (e.Cancelled)
				{
					tcsComplete.TrySetCanceled();
				}
				else
				{
					List<Databases.Representatives> listRepresentatives = new List<Databases.Representatives>();
					foreach (DataRow drRepresentatives in e.Result.Rows)
					{
						// Only RepID, Initials and Name are read back. Deleted is uploaded but
						// left at its default on the returned entities.
						listRepresentatives.Add(new Databases.Representatives
						{
							RepID = (Guid)drRepresentatives["RepID"],
							Initials = (string)drRepresentatives["Initials"],
							Name = (string)drRepresentatives["Name"]
						});
					}
					tcsComplete.TrySetResult(listRepresentatives);
				}
			};
			m_SyncService.SyncRepresentativesCompleted += ehComplete;
			// The table name and these four column names and types form the upload schema.
			// Rows.Add below maps values by position, so its argument order must match this column
			// order.
			DataTable dtRepresentatives = new DataTable("Representatives");
			dtRepresentatives.Columns.Add(new DataColumn("RepID", typeof(System.Guid)));
			dtRepresentatives.Columns.Add(new DataColumn("Initials", typeof(string)));
			dtRepresentatives.Columns.Add(new DataColumn("Name", typeof(string)));
			dtRepresentatives.Columns.Add(new DataColumn("Deleted", typeof(bool)));
			// The list must not be null. An empty list sends a table that has columns and no rows.
			foreach(Databases.Representatives dbRepresentatives in listRepresentativesUpload)
			{
				dtRepresentatives.Rows.Add(dbRepresentatives.RepID, dbRepresentatives.Initials, dbRepresentatives.Name, dbRepresentatives.Deleted);
			}
			m_SyncService.SyncRepresentativesAsync(strKey, dtRepresentatives);
			return tcsComplete.Task;
		}
		/// <summary>
		/// Same exchange as SyncRepresentatives, for run customers: six columns go up including
		/// Deleted, and five fields per row come back.
		/// </summary>
		public Task<List<Databases.RunCustomers>> SyncRunCustomers(string strKey, List<Databases.RunCustomers> listRunCustomersUpload)
		{
			var tcsComplete = new TaskCompletionSource<List<Databases.RunCustomers>>();
			EventHandler<SyncService.SyncRunCustomersCompletedEventArgs> ehComplete = null;
			ehComplete = (sender, e) =>
			{
				m_SyncService.SyncRunCustomersCompleted -= ehComplete;
				if (e.Error != null)
				{
					tcsComplete.TrySetException(e.Error);
				}
				else if (e.Cancelled)
				{
					tcsComplete.TrySetCanceled();
				}
				else
				{
					List<Databases.RunCustomers> listRunCustomers = new List<Databases.RunCustomers>();
					foreach (DataRow drRunCustomers in e.Result.Rows)
					{
						// RunCustomerID is read as Guid, and RunNo, Day, Order and CustomerID as
						// int. Any other type in the returned row makes the unboxing cast throw.
						listRunCustomers.Add(new Databases.RunCustomers
						{
							RunCustomerID = (Guid)drRunCustomers["RunCustomerID"],
							RunNo = (int)drRunCustomers["RunNo"],
							Day = (int)drRunCustomers["Day"],
							Order = (int)drRunCustomers["Order"],
							CustomerID = (int)drRunCustomers["CustomerID"]
						});
					}
					tcsComplete.TrySetResult(listRunCustomers);
				}
			};
			m_SyncService.SyncRunCustomersCompleted += ehComplete;
			DataTable dtRunCustomers = new DataTable("RunCustomers");
			dtRunCustomers.Columns.Add(new DataColumn("RunCustomerID", typeof(System.Guid)));
			dtRunCustomers.Columns.Add(new DataColumn("RunNo", typeof(int)));
			dtRunCustomers.Columns.Add(new DataColumn("Day", typeof(int)));
			dtRunCustomers.Columns.Add(new DataColumn("Order", typeof(int)));
			dtRunCustomers.Columns.Add(new DataColumn("CustomerID", typeof(int)));
			dtRunCustomers.Columns.Add(new DataColumn("Deleted", typeof(bool)));
			foreach(Databases.RunCustomers dbRunCustomers in listRunCustomersUpload)
			{
				dtRunCustomers.Rows.Add(dbRunCustomers.RunCustomerID, dbRunCustomers.RunNo, dbRunCustomers.Day, dbRunCustomers.Order, dbRunCustomers.CustomerID, dbRunCustomers.Deleted);
			}
			m_SyncService.SyncRunCustomersAsync(strKey, dtRunCustomers);
			return tcsComplete.Task;
		}
		/// <summary>
		/// Uploads orders together with their items in one call and completes with the list of ints
		/// the service returns.
		/// </summary>
		public Task<List<int>> UploadOrders(string strKey, List<Databases.Orders> listOrdersUpload, List<Databases.OrderItems> listOrderItemsUpload)
		{
			var tcsComplete = new TaskCompletionSource<List<int>>();
			EventHandler<SyncService.UploadOrdersCompletedEventArgs> ehComplete = null;
			ehComplete = (sender, e) =>
			{
				m_SyncService.UploadOrdersCompleted -= ehComplete;
				if (e.Error != null)
				{
					tcsComplete.TrySetException(e.Error);
				}
				else if (e.Cancelled)
				{
					tcsComplete.TrySetCanceled();
				}
				else
				{
					// e.Result is a collection of ints, and ToList copies it into a new List for
					// the task result.
					List<int> listOrders = e.Result.ToList();
					tcsComplete.TrySetResult(listOrders);
				}
			};
			m_SyncService.UploadOrdersCompleted += ehComplete;
			DataTable dtOrders = new DataTable("Orders");
			dtOrders.Columns.Add(new DataColumn("OrderID", typeof(int)));
			dtOrders.Columns.Add(new DataColumn("RepID", typeof(System.Guid)));
			dtOrders.Columns.Add(new DataColumn("CustomerID", typeof(int)));
			dtOrders.Columns.Add(new DataColumn("OrderDays", typeof(int)));
			dtOrders.Columns.Add(new DataColumn("OrderDate", typeof(DateTime)));
			dtOrders.Columns.Add(new DataColumn("PONumber", typeof(string)));
			dtOrders.Columns.Add(new DataColumn("Instructions", typeof(string)));
			dtOrders.Columns.Add(new DataColumn("Department", typeof(string)));
			dtOrders.Columns.Add(new DataColumn("Uploaded", typeof(bool)));
			// Each order row matches the nine columns above by position, for example OrderID first
			// and Uploaded last.
			foreach (Databases.Orders dbOrders in listOrdersUpload)
			{
				dtOrders.Rows.Add(dbOrders.OrderID, dbOrders.RepID, dbOrders.CustomerID, dbOrders.OrderDays, dbOrders.OrderDate, dbOrders.PONumber, dbOrders.Instructions, dbOrders.Department, dbOrders.Uploaded);
			}
			DataTable dtOrderItems = new DataTable("OrderItems");
			dtOrderItems.Columns.Add(new DataColumn("OrderItemID", typeof(int)));
			dtOrderItems.Columns.Add(new DataColumn("OrderID", typeof(int)));
			dtOrderItems.Columns.Add(new DataColumn("ProductID", typeof(int)));
			dtOrderItems.Columns.Add(new DataColumn("Quantity", typeof(int)));
			dtOrderItems.Columns.Add(new DataColumn("Price", typeof(Decimal)));
			dtOrderItems.Columns.Add(new DataColumn("Notes", typeof(string)));
			// Items are linked to orders only through the OrderID column value, since no
			// DataRelation is defined between the two tables.
			foreach (Databases.OrderItems dbOrderItems in listOrderItemsUpload)
			{
				dtOrderItems.Rows.Add(dbOrderItems.OrderItemID, dbOrderItems.OrderID, dbOrderItems.ProductID, dbOrderItems.Quantity, dbOrderItems.Price, dbOrderItems.Notes);
			}
			// Both tables go into one DataSet named NewDataSet, Orders first and OrderItems
			// second, and that DataSet is the single object passed to UploadOrdersAsync.
			DataSet dsOrders = new DataSet("NewDataSet");
			dsOrders.Tables.Add(dtOrders);
			dsOrders.Tables.Add(dtOrderItems);
			m_SyncService.UploadOrdersAsync(strKey, dsOrders);
			return tcsComplete.Task;
		}
	}
}
