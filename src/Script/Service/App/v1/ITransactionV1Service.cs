/*
 * WCF contract for reading and acting on transactions and their webhook deliveries. Four list
 * queries take the same TransactionFilterModel and differ only by operation name;
 * single-transaction calls take a tblT_Transaction, and the address lookup takes a vw_Transaction.
 * Webhook log and resend calls also belong here, and viewWebhook and viewTransaction are its two
 * void operations.
 */
using PribeTec.INT.Model.Service;
using System.ServiceModel;

namespace PribeTec.INT.Script.Service.App.v1
{
    [ServiceContract]
    public interface ITransactionV1Service
    {
        [OperationContract]
        void viewTransaction(vw_Transaction r);

        [OperationContract]
        OutputModel getTransactionPaymentList(string em, TransactionFilterModel fil);

        [OperationContract]
        OutputModel getTransactionAllList(string em, TransactionFilterModel fil);

        [OperationContract]
        OutputModel getTransactionReceiveList(string em, TransactionFilterModel fil);

        [OperationContract]
        OutputModel getTransactionActiveList(string em, TransactionFilterModel fil);

        [OperationContract]
        OutputModel getTransaction(string em, tblT_Transaction x);

        [OperationContract]
        OutputModel getTransactionByPartner(string em, tblT_Transaction x);

        [OperationContract]
        OutputModel cancelTransaction(string em, tblT_Transaction x);

        [OperationContract]
        OutputModel getTransactionByAddress(string em, vw_Transaction fil);

        [OperationContract]
        void viewWebhook(tblT_Transaction_Webhook r);

        [OperationContract]
        OutputModel getWebhookLog(string em, TransactionFilterModel fil);

        [OperationContract]
        OutputModel resendWebhook(string em, tblT_Transaction_Webhook fil);

        /// <summary>
        /// Like getInvoicePayment, it takes a second model argument, y, carried as its own message
        /// part beside x.
        /// </summary>
        [OperationContract]
        OutputModel getTransactionPayment(string em, vw_Transaction x, tblT_Transaction_Payment y);
    }
}
