using PribeTec.INT.Model.Service;
using System.Web;
using System.ServiceModel;

namespace PribeTec.INT.Script.Service.API.v1
{
    /// <summary>
    /// Interface file is responsible to hold all functions able to be accessed by external connection, including all parameters and return value
    /// </summary>

    [ServiceContract]
    public interface IPaymentV1Service
    {

        /// <summary>
        /// All three payment operations take tblT_Transaction, not a payment type of their own.
        /// acceptPartiallyPaid shares that input.
        /// </summary>
        [OperationContract]
        OutputModel cancelPayment(string em, tblT_Transaction x);

        [OperationContract]
        OutputModel createPayment(string em, tblT_Transaction x);

        [OperationContract]
        OutputModel acceptPartiallyPaid(string em, tblT_Transaction x);

    }
}
