/*
 * Asynchronous sync calls. GetTimeDate returns a DateTime, and every other call takes a key string
 * to exchange representatives and run customers, download customers and products, or upload orders
 * with their items for a list of ints.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Valtatia.MobileSales.Databases;

namespace Valtatia.MobileSales.InterfaceClasses
{
	public interface ISyncService
	{
		Task<DateTime>								GetTimeDate();
		Task<List<Representatives>>					SyncRepresentatives(string strKey, List<Representatives> listRepresentativesUpload);
		Task<List<RunCustomers>>					SyncRunCustomers(string strKey, List<RunCustomers> listRunCustomersUpload);
		Task<List<Customers>>						GetCustomers(string strKey);
		Task<List<Products>>						GetProducts(string strKey);
		Task<List<int>>								UploadOrders(string strKey, List<Orders> listOrdersUpload, List<OrderItems> listOrderItemsUpload);
	}
}
