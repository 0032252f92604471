/*
 * WCF contract for invoices: filtered lists, detail and payment lookups, and create, cancel and
 * resend calls on tblT_Invoice. Every operation except resendEmailInvoice takes em first and
 * returns an OutputModel; resendEmailInvoice takes only a string id and returns nothing.
 */
using PribeTec.INT.Model.Service;
using System.ServiceModel;

namespace PribeTec.INT.Script.Service.App.v1
{
    [ServiceContract]
    public interface IInvoiceV1Service
    {
        [OperationContract]
        OutputModel getInvoiceFilter(string em, TransactionFilterModel x);

        [OperationContract]
        OutputModel getInvoiceDetail(string em, vw_Invoice x);

        /// <summary>
        /// WCF names the message parts x and y after the parameters, so renaming either one changes
        /// what clients must send.
        /// </summary>
        [OperationContract]
        OutputModel getInvoicePayment(string em, vw_Invoice x, tblT_Invoice_Payment y);

        [OperationContract]
        OutputModel getInvoiceDetailByPartner(string em, tblT_Invoice x);

        [OperationContract]
        OutputModel createInvoice(string em, tblT_Invoice x);

        [OperationContract]
        OutputModel cancelInvoice(string em, tblT_Invoice x);

        [OperationContract]
        OutputModel resendInvoice(string em, tblT_Invoice x);

        [OperationContract]
        OutputModel getInvoiceData(string em, PaymentDataModel x);

        [OperationContract]
        OutputModel getInvoiceDataFilter(string em, TransactionFilterModel a);

        /// <summary>
        /// IsOneWay is not set, so this void operation is still request-reply and the caller waits
        /// for it to finish or fault.
        /// </summary>
        [OperationContract]
        void resendEmailInvoice(string invid);

        /// <summary>
        /// The Payment contract declares an operation with the same name, taking a tblT_Transaction;
        /// each contract keeps its own name.
        /// </summary>
        [OperationContract]
        OutputModel acceptPartiallyPaid(string em, tblT_Invoice x);
    }
}
