/*
 * WCF contract for paying against a tblT_Transaction: createPayment and acceptPartiallyPaid each
 * take em and the transaction, and viewTransaction takes a vw_Transaction and returns nothing.
 */
using PribeTec.INT.Model.Service;
using System.ServiceModel;

namespace PribeTec.INT.Script.Service.App.v1
{
    [ServiceContract]
    public interface IPaymentV1Service
    {
        [OperationContract]
        void viewTransaction(vw_Transaction r);

        [OperationContract]
        OutputModel createPayment(string em, tblT_Transaction x);

        [OperationContract]
        OutputModel acceptPartiallyPaid(string em, tblT_Transaction x);
    }
}
