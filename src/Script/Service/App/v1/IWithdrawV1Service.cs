/*
 * WCF contract for withdrawals: listing and address lookups, checks that take
 * vw_Company_Merchant_Balance or vw_Company_Merchant_Address, and create, detail, approve and
 * cancel calls on tblT_Withdraw, each taking em first.
 */
using PribeTec.INT.Model.Service;
using System.ServiceModel;

namespace PribeTec.INT.Script.Service.App.v1
{
    [ServiceContract]
    public interface IWithdrawV1Service
    {
        [OperationContract]
        void viewWithdrawal(vw_Withdraw r);

        [OperationContract]
        OutputModel getWithdrawalFilter(string em, TransactionFilterModel fil);

        [OperationContract]
        OutputModel getWithdrawalByAddress(string em, tblT_Withdraw fil);

        [OperationContract]
        OutputModel checkBalanceNotNull(string em, vw_Company_Merchant_Balance fil);

        [OperationContract]
        OutputModel getBalanceDetail(string em, vw_Company_Merchant_Balance fil);

        /// <summary>
        /// checkAddressByCoin takes vw_Company_Merchant_Address, whereas checkAddressByBalance
        /// takes vw_Company_Merchant_Balance, the same type used by checkBalanceNotNull and
        /// getBalanceDetail.
        /// </summary>
        [OperationContract]
        OutputModel checkAddressByCoin(string em, vw_Company_Merchant_Address fil);

        [OperationContract]
        OutputModel checkAddressByBalance(string em, vw_Company_Merchant_Balance fil);

        [OperationContract]
        OutputModel createWithdrawal(string em, tblT_Withdraw x);

        [OperationContract]
        OutputModel getWithdrawalDetail(string em, tblT_Withdraw x);

        [OperationContract]
        OutputModel approveWithdrawal(string em, tblT_Withdraw x);

        [OperationContract]
        OutputModel cancelWithdrawal(string em, tblT_Withdraw x);
    }
}
