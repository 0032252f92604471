using PribeTec.INT.Model.Service;
using System;
using System.ServiceModel;


namespace PribeTec.INT.Script.Service.Admin.v1
{

    /// <summary>
    /// Interface file is responsible to hold all functions able to be accessed by external connection, including all parameters and return value
    /// </summary>

    [ServiceContract]
    public interface IDashboardV1Service
    {

        [OperationContract]
        void viewTransaction(vw_Transaction r);

        [OperationContract]
        OutputModel get10ActiveTransaction(String em, TransactionFilterModel fil);

        [OperationContract]
        void viewDashboardData(DashboardAdminModel r);

        /// <summary>
        /// Takes no em, unlike get10ActiveTransaction, so nothing caller-specific is passed in.
        /// </summary>
        [OperationContract]
        OutputModel getDashboardData();

    }
}
