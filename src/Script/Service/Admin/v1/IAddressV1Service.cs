using PribeTec.INT.Model.Service;
using System.Web;
using System.ServiceModel;

namespace PribeTec.INT.Script.Service.Admin.v1
{
    /// <summary>
    /// Interface file is responsible to hold all functions able to be accessed by external connection, including all parameters and return value
    /// </summary>

    [ServiceContract]
    public interface IAddressV1Service
    {
        /// <summary>
        /// Returns void. Under a normal request-reply contract the caller learns only whether the
        /// call completed or faulted.
        /// </summary>
        [OperationContract]
        void generateManyAddresses(string coin, long id);

        /// <summary>
        /// Dynamic generation takes a wallet entity, while static generation in the other contracts
        /// takes an address.
        /// </summary>
        [OperationContract]
        OutputModel generateManyDynamicAddresses(tblM_Wallet x);

        [OperationContract]
        OutputModel generateSingleDynamicAddress(tblM_Wallet x);

        [OperationContract]
        void viewStaticAddressModel(vw_Address_Static x);

        [OperationContract]
        OutputModel getStaticAddressFilter(AddressFilterModel fil);

        [OperationContract]
        void viewDynamicAddressModel(vw_Address_Dynamic x);

        [OperationContract]
        OutputModel getDynamicAddressFilter(AddressFilterModel fil);
    }

}
