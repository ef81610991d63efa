/*
 * Defines the row classes that SQLite.Net maps to local tables, where PrimaryKey, AutoIncrement
 * and NotNull shape each table's schema. The classes without attributes (RunCustomerDetails,
 * OrderItemDetails, OrderDetailsSending) repeat table columns alongside others such as Code and
 * Name. Orders and OrderItems share OrderID, and AppSettings holds the name/value pairs that
 * clsSettings reads and writes.
 */
using System;
using Xamarin.Forms;
using SQLite.Net;
using SQLite.Net.Attributes;
using Valtatia.MobileSales.Classes;
using Valtatia.MobileSales.Databases;
using Valtatia.MobileSales.InterfaceClasses;

namespace Valtatia.MobileSales.Databases
{
	public class OrderItems
	{
		public OrderItems()
		{}

		/// <summary>
		/// AutoIncrement has SQLite assign this ID when the row is inserted.
		/// </summary>
		[PrimaryKey, NotNull, AutoIncrement]
		public int OrderItemID { get; set; }
		/// <summary>
		/// Matches Orders.OrderID, but no attribute enforces the link, so only the code that writes
		/// rows keeps it consistent.
		/// </summary>
		[NotNull]
		public int OrderID { get; set; }
		[NotNull]
		public int ProductID { get; set; }
		[NotNull]
		public int Quantity { get; set; }
		[NotNull]
		public decimal Price { get; set; }
		[NotNull]
		public string Notes { get; set; }
	}


	public class Orders
	{
		public Orders()
		{}

		[PrimaryKey, NotNull, AutoIncrement]
		public int OrderID { get; set; }
		[NotNull]
		public Guid OrderSetID { get; set; }
		[NotNull]
		public Guid RepID { get; set; }
		[NotNull]
		public int CustomerID { get; set; }
		[NotNull]
		public int OrderDays { get; set; }
		[NotNull]
		public DateTime OrderDate { get; set; }
		[NotNull]
		public string PONumber { get; set; }
		[NotNull]
		public string Instructions { get; set; }
		[NotNull]
		public string Department { get; set; }
		[NotNull]
		public bool Uploaded { get; set; }
	}


    public class Representatives
    {
        public Representatives()
        {}

        /// <summary>
        /// A Guid key with no AutoIncrement, so each row must be given its ID before insert.
        /// </summary>
        [PrimaryKey, NotNull]
        public Guid RepID { get; set; }
        [NotNull]
        public string Initials { get; set; }
        [NotNull]
        public string Name { get; set; }
        [NotNull]
        public bool Modified { get; set; }
        [NotNull]
        public bool Deleted { get; set; }

        // This override is required to populate drop downs
        public override string ToString()
        {
            // A control that lists these rows shows each one's Name.
            return Name;
        }
    }


    public class AppSettings
    {
        public AppSettings()
        {}

        public AppSettings(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// As the primary key, Name allows only one row per setting, which SaveAppSetting writes
        /// for each SetSetting call.
        /// </summary>
        [PrimaryKey, NotNull]
        public string Name { get; set; }
        [NotNull]
        public string Value { get; set; }

        public override string ToString()
        {
            // For example, the name "DeviceName" with the value "Device" gives "DeviceName =
            // Device".
            return Name + " = " + Value;
        }
    }


    /// <summary>
    /// Has no attributes. It carries the RunCustomers fields plus CustNo and CustName, which are
    /// also columns of Customers.
    /// </summary>
    public class RunCustomerDetails
	{
		public RunCustomerDetails()
		{}

		public Guid RunCustomerID { get; set; }
		public int RunNo { get; set; }
		public int Day { get; set; }
		public int Order { get; set; }
		public int CustomerID { get; set; }
		public bool Modified { get; set; }
		public bool Deleted { get; set; }
		public string CustNo { get; set; }
		public string CustName { get; set; }
	}


	/// <summary>
	/// Carries the OrderItems fields plus Code, Name, Department and Star.
	/// </summary>
	public class OrderItemDetails
	{
		public OrderItemDetails()
		{}

		public int OrderItemID { get; set; }
		public int OrderID { get; set; }
		public int ProductID { get; set; }
		public int Quantity { get; set; }
		public decimal Price { get; set; }
		public string Notes { get; set; }
		public string Code { get; set; }
		public string Name { get; set; }
		public string Department { get; set; }
		public string Star { get; set; }
	}


	/// <summary>
	/// Carries item, product and order fields together, such as OrderDate, CustomerName and Due.
	/// </summary>
	public class OrderDetailsSending
	{
		public OrderDetailsSending()
		{}

		public int OrderItemID { get; set; }
		public int OrderID { get; set; }
		public int ProductID { get; set; }
		public int Quantity { get; set; }
		public decimal Price { get; set; }
		public string Notes { get; set; }
		public string Code { get; set; }
		public string Name { get; set; }
		public string Department { get; set; }
		public DateTime OrderDate { get; set; }
		public string CustomerName { get; set; }
		public bool Due { get; set; }
	}


	public class RunCustomers
	{
		public RunCustomers()
		{}

		[PrimaryKey, NotNull]
		public Guid RunCustomerID { get; set; }
		[NotNull]
		public int RunNo { get; set; }
		[NotNull]
		public int Day { get; set; }
		[NotNull]
		public int Order { get; set; }
		[NotNull]
		public int CustomerID { get; set; }
		[NotNull]
		public bool Modified { get; set; }
		[NotNull]
		public bool Deleted { get; set; }
	}


    public class Products
    {
        public Products()
        {}

        /// <summary>
        /// There is no AutoIncrement, so the ID comes with each row rather than being generated
        /// locally.
        /// </summary>
        [PrimaryKey, NotNull]
        public int ProductID { get; set; }
        [NotNull]
        public int Sequence { get; set; }
        [NotNull]
        public string Code { get; set; }
        [NotNull]
        public string Name { get; set; }

        // This override is required to populate drop downs
        public override string ToString()
        {
            return Name;
        }
    }


    public class Customers
    {
        public Customers()
        {}

        /// <summary>
        /// Like ProductID, this key is supplied with each row rather than generated by SQLite.
        /// </summary>
        [PrimaryKey, NotNull]
        public int CustomerID { get; set; }
        [NotNull]
        public int Sequence { get; set; }
        [NotNull]
        public string CustNo { get; set; }
        [NotNull]
        public string Name { get; set; }

        // This override is required to populate drop downs
        public override string ToString()
        {
            return Name;
        }
    }
}
