/*
 * WCF contract for payment links: queries on vw_PaymentLink, create and archive calls on
 * tblT_PaymentLink, and getPaymentData on a PaymentDataModel, the type getInvoiceData also takes.
 * viewTrx takes a tblT_PaymentLink_Transaction and returns nothing.
 */
using PribeTec.INT.Model.Service;
using System.ServiceModel;

namespace PribeTec.INT.Script.Service.App.v1
{
    [ServiceContract]
    public interface IPaymentLinkV1Service
    {
        [OperationContract]
        void viewTrx(tblT_PaymentLink_Transaction x);

        [OperationContract]
        OutputModel getPaymentFilter(string em, TransactionFilterModel x);

        [OperationContract]
        OutputModel getPaymentDetail(string em, vw_PaymentLink x);

        /// <summary>
        /// The ByPartner variants have the same parameters as their plain counterparts and differ
        /// only by operation name.
        /// </summary>
        [OperationContract]
        OutputModel getPaymentDetailByPartner(string em, vw_PaymentLink x);

        [OperationContract]
        OutputModel getPaymentTransactions(string em, vw_PaymentLink x);

        [OperationContract]
        OutputModel getPaymentTransactionsByPartner(string em, vw_PaymentLink x);

        [OperationContract]
        OutputModel createPaymentLink(string em, tblT_PaymentLink x);

        [OperationContract]
        OutputModel archivePaymentLink(string em, tblT_PaymentLink x);

        [OperationContract]
        OutputModel getPaymentData(string em, PaymentDataModel x);
    }
}
