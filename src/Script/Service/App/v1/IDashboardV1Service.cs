/*
 * WCF contract pairing two queries that return an OutputModel, get5ActiveTransaction and
 * getBalance, with two void operations whose only parameter is a model, vw_Transaction or
 * DashboardBalanceModel.
 */
using PribeTec.INT.Model.Service;
using System.ServiceModel;

namespace PribeTec.INT.Script.Service.App.v1
{
    [ServiceContract]
    public interface IDashboardV1Service
    {
        [OperationContract]
        void viewTransaction(vw_Transaction r);
        [OperationContract]
        OutputModel get5ActiveTransaction(string em, TransactionFilterModel fil);
        [OperationContract]
        void viewDashboardBalance(DashboardBalanceModel r);
        [OperationContract]
        OutputModel getBalance(string em);
    }
}
