using PribeTec.INT.Model.Service;
using System.Web;
using System.ServiceModel;


namespace PribeTec.INT.Script.Service.API.v1
{
    /// <summary>
    /// Interface file is responsible to hold all functions able to be accessed by external connection, including all parameters and return value
    /// </summary>

    [ServiceContract]
    public interface IBalanceV1Service
    {

        [OperationContract]
        OutputModel getBalanceFilter(string em, BalanceFilterModel fil);

        /// <summary>
        /// WCF takes the operation name from the method name, case included, so clients must call
        /// getbalanceStatement exactly as spelled.
        /// </summary>
        [OperationContract]
        OutputModel getbalanceStatement(string em, tblH_User_Merchant_Balance fil);

    }

}
