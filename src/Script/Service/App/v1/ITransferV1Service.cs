/*
 * WCF contract for transfers: a filtered list, lookups by record, partner or address, and create,
 * approve, retry and cancel calls; all except the filter and address queries take em and a
 * tblT_Transfer.
 */
using PribeTec.INT.Model.Service;
using System.ServiceModel;

namespace PribeTec.INT.Script.Service.App.v1
{
    [ServiceContract]
    public interface ITransferV1Service
    {
        /// <summary>
        /// WCF takes the operation name from the method name, so renaming this method changes the
        /// name clients must call.
        /// </summary>
        [OperationContract]
        OutputModel getTansferFilter(string em, TransactionFilterModel fil);

        [OperationContract]
        OutputModel getTransferDetail(string em, tblT_Transfer x);

        [OperationContract]
        OutputModel getTransferByPartner(string em, tblT_Transfer x);

        [OperationContract]
        OutputModel getTransferByAddress(string em, vw_Transfer fil);

        [OperationContract]
        OutputModel createTransfer(string em, tblT_Transfer x);

        [OperationContract]
        OutputModel approveTransfer(string em, tblT_Transfer x);

        [OperationContract]
        OutputModel retryTransfer(string em, tblT_Transfer x);
        [OperationContract]
        OutputModel cancelTransfer(string em, tblT_Transfer x);
    }
}
