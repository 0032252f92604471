using System.ServiceModel;

namespace PribeTec.INT.Script.Service.Admin.v1
{

    /// <summary>
    /// Interface file is responsible to hold all functions able to be accessed by external connection, including all parameters and return value
    /// </summary>

    [ServiceContract]
    public interface IWalletService
    {
        /// <summary>
        /// Takes and returns nothing. Callers get back only completion or a fault.
        /// </summary>
        [OperationContract]
        void DoWork();

    }

}
