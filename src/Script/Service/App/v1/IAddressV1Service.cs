/*
 * Declares the app-facing address contract: generating and filtering static addresses, listing
 * coins, adding merchant withdrawal addresses, and reading an address by id or by partner.
 */
using PribeTec.INT.Model.Service;
using System.Web;
using System.ServiceModel;

namespace PribeTec.INT.Script.Service.App.v1
{
    /// <summary>
    /// Interface file is responsible to hold all functions able to be accessed by external connection, including all parameters and return value
    /// </summary>

    [ServiceContract]
    public interface IAddressV1Service
    {
        [OperationContract]
        OutputModel generateStaticAddress(string em, tblM_Address_Static x);

        [OperationContract]
        void viewStaticAddressModel(vw_Address_Static x);

        [OperationContract]
        OutputModel getStaticAddressFilter(string em, AddressFilterModel fil);

        [OperationContract]
        void viewCoinModel(tblM_Coin x);

        [OperationContract]
        OutputModel getAllCoin(string em);

        /// <summary>
        /// Adding a withdrawal address is split across two operations: the OTP operation takes the
        /// address record, while addWithdrawalAddress takes a tblH_User_OTP record instead.
        /// </summary>
        [OperationContract]
        OutputModel addWithdrawalAddressOTP(string em, tblM_Company_Merchant_Address x);
        
        [OperationContract]
        OutputModel addWithdrawalAddress(string em, tblH_User_OTP x);

        [OperationContract]
        void viewMerchantAddressModel(vw_Company_Merchant_Address x);

        [OperationContract]
        OutputModel getWithdrawalAddressFilter(string em, AddressFilterModel fil);

        /// <summary>
        /// Both of these lookups take the same tblM_Address_Static record as input.
        /// </summary>
        [OperationContract]
        OutputModel getAddress(string em, tblM_Address_Static x);

        [OperationContract]
        OutputModel getAddressByPartner(string em, tblM_Address_Static x);
    }
}
