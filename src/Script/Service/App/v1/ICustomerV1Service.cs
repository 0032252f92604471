/*
 * WCF service contract for customer records: a filtered query on vw_Customer, then detail, add,
 * update, delete and address-update calls on tblM_Company_Merchant_Customer, each taking em first
 * and returning an OutputModel.
 */
using PribeTec.INT.Model.Service;
using System.ServiceModel;

namespace PribeTec.INT.Script.Service.App.v1
{
    [ServiceContract]
    public interface ICustomerV1Service
    {
        [OperationContract]
        OutputModel getCustomerFilter(string em, vw_Customer x);

        [OperationContract]
        OutputModel getCustomerDetail(string em, tblM_Company_Merchant_Customer x);

        [OperationContract]
        OutputModel addCustomer(string em, tblM_Company_Merchant_Customer x);

        [OperationContract]
        OutputModel updateCustomer(string em, tblM_Company_Merchant_Customer x);

        [OperationContract]
        OutputModel deleteCustomer(string em, tblM_Company_Merchant_Customer x);

        /// <summary>
        /// Takes the same record type as updateCustomer but is a separate operation, so clients
        /// select it by name.
        /// </summary>
        [OperationContract]
        OutputModel updateCustomerAddress(string em, tblM_Company_Merchant_Customer x);
    }
}
