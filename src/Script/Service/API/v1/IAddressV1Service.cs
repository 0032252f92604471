using PribeTec.INT.Model.Service;
using System.Web;
using System.ServiceModel;

namespace PribeTec.INT.Script.Service.API.v1
{
    /// <summary>
    /// Interface file is responsible to hold all functions able to be accessed by external connection, including all parameters and return value
    /// </summary>

    [ServiceContract]
    public interface IAddressV1Service
    {
        /// <summary>
        /// This generateStaticAddress takes the view type vw_Address_Static, while the detail
        /// lookups below take tblM_Address_Static.
        /// </summary>
        [OperationContract]
        OutputModel generateStaticAddress(string em, vw_Address_Static x);

        [OperationContract]
        OutputModel getAddressDetailByID(string em, tblM_Address_Static x);

        [OperationContract]
        OutputModel getAddressDetailByPartner(string em, tblM_Address_Static x);

        /// <summary>
        /// Takes the same AddressFilterModel as the admin and app listings.
        /// </summary>
        [OperationContract]
        OutputModel getStaticAddressFilter(string em, AddressFilterModel x);
    }

}
