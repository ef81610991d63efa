// Stand-in for the office's MobileSalesSync SOAP server (SyncService.asmx), which can't be had
// here: an HttpListener on 127.0.0.1 answering document/literal SOAP 1.1 in the namespace
// http://tempuri.org/ with the calls the app's web reference proxy makes. It keeps its data in
// a DataSet, seeded from SyncData.xml beside it and held in memory while it runs. It checks no
// sync key: it stands in for the office's sign-in too.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace SyncServer
{
    public class SyncServer
    {
        const string TEMPURI = "http://tempuri.org/";

        readonly HttpListener m_listener = new HttpListener();

        /// <summary>The server's store: Customers, Products, Representatives, RunCustomers, then Orders and OrderItems as uploaded.</summary>
        public readonly DataSet Data = new DataSet("SyncData");

        public SyncServer(int intPort)
        {
            AddTable("Customers", "CustomerID", typeof(int), "CustNo", typeof(string), "Name", typeof(string));
            AddTable("Products", "ProductID", typeof(int), "Code", typeof(string), "Name", typeof(string));
            AddTable("Representatives", "RepID", typeof(Guid), "Initials", typeof(string), "Name", typeof(string));
            AddTable("RunCustomers", "RunCustomerID", typeof(Guid), "RunNo", typeof(int), "Day", typeof(int), "Order", typeof(int), "CustomerID", typeof(int));
            Data.ReadXml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SyncData.xml"), XmlReadMode.IgnoreSchema);
            m_listener.Prefixes.Add("http://127.0.0.1:" + intPort + "/MobileSalesSync/");
        }

        static void Main(string[] args)
        {
            var server = new SyncServer(int.Parse(args[0]));
            server.Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + args[0] + "/MobileSalesSync/SyncService.asmx");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            m_listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            m_listener.Close();
        }

        void AddTable(string strName, params object[] aobjColumns)
        {
            DataTable dt = Data.Tables.Add(strName);
            for (int i = 0; i < aobjColumns.Length; i += 2)
            {
                dt.Columns.Add((string)aobjColumns[i], (Type)aobjColumns[i + 1]);
            }
            dt.PrimaryKey = new[] { dt.Columns[0] };
        }

        void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception)
                {
                    // Stopped.
                    return;
                }
                Answer(context);
            }
        }

        void Answer(HttpListenerContext context)
        {
            var sbResponse = new StringBuilder();
            try
            {
                // Anything but a POST to SyncService.asmx gets 404 here, so a GET for the
                // service's help page or its WSDL finds nothing, unlike an ASP.NET web service,
                // which answers both.
                if (context.Request.HttpMethod != "POST" || !context.Request.Url.AbsolutePath.EndsWith("/SyncService.asmx", StringComparison.OrdinalIgnoreCase))
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    return;
                }
                var docRequest = new XmlDocument();
                docRequest.Load(context.Request.InputStream);
                XmlElement elCall = docRequest.DocumentElement.ChildNodes.OfType<XmlElement>().First(el => el.LocalName == "Body").ChildNodes.OfType<XmlElement>().First();
                object objResult;
                Type typeResult;
                lock (Data)
                {
                    objResult = Call(elCall, out typeResult);
                }
                using (var writer = XmlWriter.Create(new StringWriter(sbResponse)))
                {
                    writer.WriteStartElement("soap", "Envelope", "http://schemas.xmlsoap.org/soap/envelope/");
                    writer.WriteStartElement("soap", "Body", "http://schemas.xmlsoap.org/soap/envelope/");
                    writer.WriteStartElement(elCall.LocalName + "Response", TEMPURI);
                    new XmlSerializer(typeResult, new XmlRootAttribute(elCall.LocalName + "Result") { Namespace = TEMPURI }).Serialize(writer, objResult);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                context.Response.StatusCode = 200;
            }
            catch (Exception ex)
            {
                sbResponse.Clear();
                sbResponse.Append("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><soap:Fault><faultcode>soap:Server</faultcode><faultstring>");
                sbResponse.Append(System.Security.SecurityElement.Escape(ex.Message));
                sbResponse.Append("</faultstring></soap:Fault></soap:Body></soap:Envelope>");
                context.Response.StatusCode = 500;
            }
            byte[] abytResponse = Encoding.UTF8.GetBytes(sbResponse.ToString());
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = abytResponse.Length;
            context.Response.OutputStream.Write(abytResponse, 0, abytResponse.Length);
            context.Response.Close();
        }

        object Call(XmlElement elCall, out Type typeResult)
        {
            typeResult = typeof(DataTable);
            switch (elCall.LocalName)
            {
                case "GetTimeDate":
                    typeResult = typeof(DateTime);
                    return DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Unspecified);
                case "GetCustomers":
                    return Data.Tables["Customers"].Copy();
                case "GetProducts":
                    return Data.Tables["Products"].Copy();
                case "SyncRepresentatives":
                    return Sync(Data.Tables["Representatives"], Parameter<DataTable>(elCall, "dtRepresentatives"));
                case "SyncRunCustomers":
                    return Sync(Data.Tables["RunCustomers"], Parameter<DataTable>(elCall, "dtRunCustomers"));
                case "UploadOrders":
                    typeResult = typeof(int[]);
                    DataSet dsOrders = Parameter<DataSet>(elCall, "dsOrders");
                    Data.Merge(dsOrders);
                    return dsOrders.Tables["Orders"].Rows.Cast<DataRow>().Select(dr => (int)dr["OrderID"]).ToArray();
                default:
                    throw new InvalidOperationException("Unknown call: " + elCall.LocalName);
            }
        }

        static T Parameter<T>(XmlElement elCall, string strName)
        {
            XmlElement elParameter = elCall.ChildNodes.OfType<XmlElement>().First(el => el.LocalName == strName);
            return (T)new XmlSerializer(typeof(T), new XmlRootAttribute(strName) { Namespace = TEMPURI }).Deserialize(new XmlNodeReader(elParameter));
        }

        /// <summary>
        /// Rows flagged Deleted leave the store, the others are added or replace the row with the
        /// same key; the answer is the whole store table.
        /// </summary>
        static DataTable Sync(DataTable dtStore, DataTable dtUpload)
        {
            foreach (DataRow drUpload in dtUpload.Rows)
            {
                DataRow drStore = dtStore.Rows.Find(drUpload[dtStore.PrimaryKey[0].ColumnName]);
                if (drStore != null)
                {
                    dtStore.Rows.Remove(drStore);
                }
                if (!(bool)drUpload["Deleted"])
                {
                    dtStore.Rows.Add(dtStore.Columns.Cast<DataColumn>().Select(dc => drUpload[dc.ColumnName]).ToArray());
                }
            }
            return dtStore.Copy();
        }
    }
}
