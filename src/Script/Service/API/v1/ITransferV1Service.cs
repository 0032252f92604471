using PribeTec.INT.Model.Service;
using System.Web;
using System.ServiceModel;

namespace PribeTec.INT.Script.Service.API.v1
{
    /// <summary>
    /// Interface file is responsible to hold all functions able to be accessed by external connection, including all parameters and return value
    /// </summary>

    [ServiceContract]
    public interface ITransferV1Service
    {
        [OperationContract]
        OutputModel getTransferFilter(string em, TransactionFilterModel x);

        [OperationContract]
        OutputModel getTransferDetail(string em, tblT_Transfer x);

        /// <summary>
        /// Pending transfers are listed from em alone, with no filter.
        /// </summary>
        [OperationContract]
        OutputModel getTransferPendingList(string em);

        /// <summary>
        /// Uses its own NetworkFeeModel input rather than a transfer entity.
        /// </summary>
        [OperationContract]
        OutputModel getNetworkFee(string em, NetworkFeeModel x);

        [OperationContract]
        OutputModel createTransfer(string em, tblT_Transfer x);

        /// <summary>
        /// Approve, retry, cancel and reExecute share createTransfer's input type, so changing
        /// tblT_Transfer changes all five messages.
        /// </summary>
        [OperationContract]
        OutputModel approveTransfer(string em, tblT_Transfer x);

        [OperationContract]
        OutputModel retryTransfer(string em, tblT_Transfer x);

        [OperationContract]
        OutputModel cancelTransfer(string em, tblT_Transfer x);

        [OperationContract]
        OutputModel reExecuteTransfer(string em, tblT_Transfer x);
    }
}
