/*
 * WCF contract for merchants, coins and merchant balances. Its first four operations match
 * Service.v1.IMerchantV1Service in names and signatures; the rest add coin and balance lookups,
 * void view operations taking tblM_Coin or tblM_Company_Merchant_Balance, and setIcon, which takes
 * no arguments.
 */
using PribeTec.INT.Model.Service;
using System.ServiceModel;

namespace PribeTec.INT.Script.Service.App.v1
{
    [ServiceContract]
    public interface IMerchantV1Service
    {
        [OperationContract]
        OutputModel getMerchantFilter(string em, MerchantFilterModel fil);

        [OperationContract]
        OutputModel addMerchant(string em, tblM_Company_Merchant adm);

        /// <summary>
        /// Selects the merchant by a plain string mid rather than by a model.
        /// </summary>
        [OperationContract]
        OutputModel getMerchantDetail(string em, string mid);

        [OperationContract]
        OutputModel deleteMerchant(string em, tblM_Company_Merchant adm);

        [OperationContract]
        void viewCoinModel(tblM_Coin x);

        [OperationContract]
        OutputModel getCoinHaveToken(string em);

        [OperationContract]
        void viewBalanceModel(tblM_Company_Merchant_Balance x);

        [OperationContract]
        OutputModel getBalanceFilter(string em, BalanceFilterModel fil);

        [OperationContract]
        OutputModel getBalanceByBalanceID(string em, tblH_User_Merchant_Balance fil);

        [OperationContract]
        void setIcon();
    }
}
