using PribeTec.INT.Model.Service;
using System.Web;
using System.ServiceModel;

namespace PribeTec.INT.Script.Service.API.v1
{
    /// <summary>
    /// Interface file is responsible to hold all functions able to be accessed by external connection, including all parameters and return value
    /// </summary>

    [ServiceContract]
    public interface IInvoiceV1Service
    {

        /// <summary>
        /// Reuses TransactionFilterModel, the same filter type as the transaction and transfer
        /// listings, so changing that model affects all three.
        /// </summary>
        [OperationContract]
        OutputModel getInvoiceFilter(string em, TransactionFilterModel x);

        [OperationContract]
        OutputModel getInvoiceDetail(string em, tblT_Invoice x);

        [OperationContract]
        OutputModel getInvoiceDetailByPartner(string em, tblT_Invoice x);

        [OperationContract]
        OutputModel createInvoice(string em, tblT_Invoice x);

        [OperationContract]
        OutputModel cancelInvoice(string em, tblT_Invoice x);

    }
}
