/*
 * Declares the admin settings contract. It covers the global freezing time, transaction time and
 * default commission, the active state of coins and network tokens, and per-merchant commission
 * with its history. The query and update operations return an OutputModel, while the vw-prefixed
 * ones are void and take view types.
 */
using System;
using PribeTec.INT.Model.Service;
using System.Web;
using System.ServiceModel;

namespace PribeTec.INT.Script.Service.Admin.v1
{
    /// <summary>
    /// Interface file is responsible to hold all functions able to be accessed by external connection, including all parameters and return value
    /// </summary>

    [ServiceContract]
    public interface ISettingV1Service
    {

        [OperationContract]
        OutputModel getSettingFreezingTime();

        /// <summary>
        /// Updates to the freezing time, the transaction time and the default commission all take
        /// the same tblM_Setting_Time record, so the operation called decides which value changes,
        /// not the argument type.
        /// </summary>
        [OperationContract]
        OutputModel updateSettingFreezingTime(tblM_Setting_Time x);

        [OperationContract]
        OutputModel getSettingTransactionTime();

        [OperationContract]
        OutputModel updateSettingTransactionTime(tblM_Setting_Time x);

        [OperationContract]
        OutputModel getDefaultCommission();

        [OperationContract]
        OutputModel updateDefaultCommission(tblM_Setting_Time x);

        [OperationContract]
        OutputModel getCoin(string em);

        [OperationContract]
        OutputModel setCoinStatus(String em, tblM_Coin x);

        [OperationContract]
        OutputModel setCoinStatusAllActive(String em);

        [OperationContract]
        OutputModel setCoinStatusAllNotActive(String em);

        [OperationContract]
        OutputModel getNetwork(string key);

        /// <summary>
        /// Token operations are scoped by the ne string, so the all-active and all-not-active token
        /// switches take it too, while the coin switches take only em.
        /// </summary>
        [OperationContract]
        OutputModel getToken(String em, String ne);

        [OperationContract]
        OutputModel setTokenStatus(String em, tblM_Coin_ETH_Token x);

        [OperationContract]
        OutputModel setTokenStatusAllActive(String em, String ne);

        [OperationContract]
        OutputModel setTokenStatusAllNotActive(String em, String ne);

        [OperationContract]
        void vwCommission(vw_Company_Merchant_Commission rr);

        /// <summary>
        /// The commission list filter reuses TransactionFilterModel; the detail and history
        /// operations take the id as a plain string.
        /// </summary>
        [OperationContract]
        OutputModel getCompanyCommissionFilter(string em, TransactionFilterModel fil);

        [OperationContract]
        OutputModel getCompanyCommissionDetail(string em, string x);

        [OperationContract]
        OutputModel updateCompanyCommission(string em, tblM_Company_Merchant_Commission x);

        [OperationContract]
        void vwhCommission(vwh_Company_Merchant_Commission rr);

        [OperationContract]
        OutputModel getCompanyCommissionHistory(String em, String id);

    }

}
