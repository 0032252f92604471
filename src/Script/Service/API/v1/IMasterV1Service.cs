using PribeTec.INT.Model.Service;
using System;
using System.ServiceModel;


namespace PribeTec.INT.Script.Service.API.v1
{
    /// <summary>
    /// Interface file is responsible to hold all functions able to be accessed by external connection, including all parameters and return value
    /// </summary>

    [ServiceContract]
    public interface IMasterV1Service
    {

        [OperationContract]
        OutputModel getAllCoin(string em);

        /// <summary>
        /// Same two-string signature as getToken in the Admin settings contract.
        /// </summary>
        [OperationContract]
        OutputModel getToken(string em, String ne);

    }

}
