using PribeTec.INT.Model.Service;
using System.Web;
using System.ServiceModel;


namespace PribeTec.INT.Script.Service.API.v1
{
    /// <summary>
    /// Interface file is responsible to hold all functions able to be accessed by external connection, including all parameters and return value
    /// </summary>

    [ServiceContract]
    public interface ICustomerV1Service
    {

        /// <summary>
        /// All six customer operations take tblM_Company_Merchant_Customer. Changing that type
        /// changes the message shape of every one of them.
        /// </summary>
        [OperationContract]
        OutputModel getCustomerFilter(string em, tblM_Company_Merchant_Customer x);

        [OperationContract]
        OutputModel getCustomerDetail(string em, tblM_Company_Merchant_Customer x);

        [OperationContract]
        OutputModel addCustomer(string em, tblM_Company_Merchant_Customer x);

        /// <summary>
        /// Updating the address is its own call, separate from updateCustomer.
        /// </summary>
        [OperationContract]
        OutputModel updateCustomerAddress(string em, tblM_Company_Merchant_Customer x);

        [OperationContract]
        OutputModel updateCustomer(string em, tblM_Company_Merchant_Customer x);

        [OperationContract]
        OutputModel deleteCustomer(string em, tblM_Company_Merchant_Customer x);

    }
}
