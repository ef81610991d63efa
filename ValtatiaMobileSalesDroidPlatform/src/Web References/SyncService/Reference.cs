//------------------------------------------------------------------------------
// Web reference proxy for the office's MobileSalesSync service (SyncService.asmx):
// document/literal SOAP 1.1 in the namespace http://tempuri.org/, only the calls that
// SyncService_Android makes.
//------------------------------------------------------------------------------
using System.Data;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace Valtatia.MobileSales.Droid.SyncService
{
    [WebServiceBinding(Name = "SyncServiceSoap", Namespace = "http://tempuri.org/")]
    public partial class SyncService : SoapHttpClientProtocol
    {
        /// <summary>
        /// Each event fires once the matching Async call ends, whether it succeeded, failed or was
        /// cancelled, so a handler checks Error and Cancelled, or reads Result inside a try, before
        /// using the answer; with no handler attached the outcome, error included, is dropped.
        /// </summary>
        public event System.EventHandler<GetTimeDateCompletedEventArgs> GetTimeDateCompleted;
        public event System.EventHandler<GetCustomersCompletedEventArgs> GetCustomersCompleted;
        public event System.EventHandler<GetProductsCompletedEventArgs> GetProductsCompleted;
        public event System.EventHandler<SyncRepresentativesCompletedEventArgs> SyncRepresentativesCompleted;
        public event System.EventHandler<SyncRunCustomersCompletedEventArgs> SyncRunCustomersCompleted;
        public event System.EventHandler<UploadOrdersCompletedEventArgs> UploadOrdersCompleted;

        /// <summary>
        /// Invoke and InvokeAsync look this attribute up by the method name string they are given,
        /// so that string must stay equal to the C# method name; the action, namespaces, literal
        /// use and wrapped style set the SOAPAction header and body element the request is sent
        /// with.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/GetTimeDate", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public System.DateTime GetTimeDate()
        {
            // Invoke blocks the calling thread until the reply is read and returns the return
            // value at index 0 followed by any out values; a SOAP fault comes back as a thrown
            // SoapException rather than a result.
            return (System.DateTime)Invoke("GetTimeDate", new object[0])[0];
        }

        public void GetTimeDateAsync()
        {
            // Starts the call and returns at once; the lambda turns the library's completion
            // arguments into the typed ones for the event, and handlers run on the synchronization
            // context that was current when this method was called, or on a pool thread where
            // there is none.
            InvokeAsync("GetTimeDate", new object[0], arg => GetTimeDateCompleted?.Invoke(this, new GetTimeDateCompletedEventArgs((InvokeCompletedEventArgs)arg)), null);
        }

        [SoapDocumentMethod("http://tempuri.org/GetCustomers", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataTable GetCustomers(string strKey)
        {
            // The key travels as the strKey element; the table that comes back carries its own
            // schema, so its columns are whatever the server sent, not a layout fixed here.
            return (DataTable)Invoke("GetCustomers", new object[] { strKey })[0];
        }

        public void GetCustomersAsync(string strKey)
        {
            InvokeAsync("GetCustomers", new object[] { strKey }, arg => GetCustomersCompleted?.Invoke(this, new GetCustomersCompletedEventArgs((InvokeCompletedEventArgs)arg)), null);
        }

        [SoapDocumentMethod("http://tempuri.org/GetProducts", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataTable GetProducts(string strKey)
        {
            return (DataTable)Invoke("GetProducts", new object[] { strKey })[0];
        }

        public void GetProductsAsync(string strKey)
        {
            InvokeAsync("GetProducts", new object[] { strKey }, arg => GetProductsCompleted?.Invoke(this, new GetProductsCompletedEventArgs((InvokeCompletedEventArgs)arg)), null);
        }

        [SoapDocumentMethod("http://tempuri.org/SyncRepresentatives", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataTable SyncRepresentatives(string strKey, DataTable dtRepresentatives)
        {
            // Sends the device's table and hands back the server's answer as it stands; nothing
            // here merges that answer into local data, so the caller must apply it.
            return (DataTable)Invoke("SyncRepresentatives", new object[] { strKey, dtRepresentatives })[0];
        }

        public void SyncRepresentativesAsync(string strKey, DataTable dtRepresentatives)
        {
            InvokeAsync("SyncRepresentatives", new object[] { strKey, dtRepresentatives }, arg => SyncRepresentativesCompleted?.Invoke(this, new SyncRepresentativesCompletedEventArgs((InvokeCompletedEventArgs)arg)), null);
        }

        [SoapDocumentMethod("http://tempuri.org/SyncRunCustomers", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataTable SyncRunCustomers(string strKey, DataTable dtRunCustomers)
        {
            return (DataTable)Invoke("SyncRunCustomers", new object[] { strKey, dtRunCustomers })[0];
        }

        public void SyncRunCustomersAsync(string strKey, DataTable dtRunCustomers)
        {
            InvokeAsync("SyncRunCustomers", new object[] { strKey, dtRunCustomers }, arg => SyncRunCustomersCompleted?.Invoke(this, new SyncRunCustomersCompletedEventArgs((InvokeCompletedEventArgs)arg)), null);
        }

        [SoapDocumentMethod("http://tempuri.org/UploadOrders", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public int[] UploadOrders(string strKey, DataSet dsOrders)
        {
            // The int array is read from the response as it stands; nothing here links its entries
            // to the uploaded rows, so what each number means and their order are set by the
            // server.
            return (int[])Invoke("UploadOrders", new object[] { strKey, dsOrders })[0];
        }

        public void UploadOrdersAsync(string strKey, DataSet dsOrders)
        {
            InvokeAsync("UploadOrders", new object[] { strKey, dsOrders }, arg => UploadOrdersCompleted?.Invoke(this, new UploadOrdersCompletedEventArgs((InvokeCompletedEventArgs)arg)), null);
        }
    }

    /// <summary>
    /// The call's completion; Result throws the call's error when it failed.
    /// </summary>
    public class SyncServiceCompletedEventArgs<T> : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Kept only for Result, which reads index 0, the return value of the call.
        /// </summary>
        readonly object[] m_results;

        /// <summary>
        /// Hands the call's error, cancel flag and user state to AsyncCompletedEventArgs, so Error,
        /// Cancelled and UserState read straight off the outcome of Invoke.
        /// </summary>
        public SyncServiceCompletedEventArgs(InvokeCompletedEventArgs invokeArgs)
            : base(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState)
        {
            m_results = invokeArgs.Results;
        }

        public T Result
        {
            get
            {
                // Throws TargetInvocationException with Error inside when the call failed, else
                // InvalidOperationException when it was cancelled, so m_results is read only after
                // a completed call.
                RaiseExceptionIfNecessary();
                return (T)m_results[0];
            }
        }
    }

    /// <summary>
    /// Each subclass only fixes T to its call's return type, here DateTime, so handlers get a typed
    /// Result; the DataTable and int[] ones below differ in nothing else.
    /// </summary>
    public class GetTimeDateCompletedEventArgs : SyncServiceCompletedEventArgs<System.DateTime>
    {
        public GetTimeDateCompletedEventArgs(InvokeCompletedEventArgs invokeArgs) : base(invokeArgs) { }
    }

    public class GetCustomersCompletedEventArgs : SyncServiceCompletedEventArgs<DataTable>
    {
        public GetCustomersCompletedEventArgs(InvokeCompletedEventArgs invokeArgs) : base(invokeArgs) { }
    }

    public class GetProductsCompletedEventArgs : SyncServiceCompletedEventArgs<DataTable>
    {
        public GetProductsCompletedEventArgs(InvokeCompletedEventArgs invokeArgs) : base(invokeArgs) { }
    }

    public class SyncRepresentativesCompletedEventArgs : SyncServiceCompletedEventArgs<DataTable>
    {
        public SyncRepresentativesCompletedEventArgs(InvokeCompletedEventArgs invokeArgs) : base(invokeArgs) { }
    }

    public class SyncRunCustomersCompletedEventArgs : SyncServiceCompletedEventArgs<DataTable>
    {
        public SyncRunCustomersCompletedEventArgs(InvokeCompletedEventArgs invokeArgs) : base(invokeArgs) { }
    }

    public class UploadOrdersCompletedEventArgs : SyncServiceCompletedEventArgs<int[]>
    {
        public UploadOrdersCompletedEventArgs(InvokeCompletedEventArgs invokeArgs) : base(invokeArgs) { }
    }
}
