using PribeTec.INT.Model.Service;
using System.Web;
using System.ServiceModel;

namespace PribeTec.INT.Script.Service.API.v1
{
    /// <summary>
    /// Interface file is responsible to hold all functions able to be accessed by external connection, including all parameters and return value
    /// </summary>

    [ServiceContract]
    public interface ITransactionV1Service
    {

        [OperationContract]
        OutputModel getTransactionFilter(string em, TransactionFilterModel x);

        [OperationContract]
        OutputModel getTransactionDetail(string em, tblT_Transaction x);

        /// <summary>
        /// Takes only em and no filter, unlike the Admin contract's getTransactionActiveList, which
        /// also takes a TransactionFilterModel.
        /// </summary>
        [OperationContract]
        OutputModel getTransactionActiveList(string em);

        [OperationContract]
        OutputModel getTransactionByAddress(string em, vw_Transaction x);

    }
}
