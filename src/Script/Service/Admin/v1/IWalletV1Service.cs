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
    public interface IWalletV1Service
    {
        /// <summary>
        /// Deposit and withdrawal wallets are created from a tblM_Coin with no em argument, unlike
        /// the lookups below.
        /// </summary>
        [OperationContract]
        OutputModel createDepositWallet(tblM_Coin x);

        [OperationContract]
        OutputModel createWithdrawalWallet(tblM_Coin x);

        [OperationContract]
        void viewWallet(vw_Wallet r);

        [OperationContract]
        OutputModel getWallet(String em);

        [OperationContract]
        OutputModel getWalletDetail(String em, String wid);

        /// <summary>
        /// Takes the same em and wid pair as getWalletDetail.
        /// </summary>
        [OperationContract]
        OutputModel getActualWalletData(String em, String wid);

    }

}
