/*
 * Declares the admin contract for querying transactions and withdrawals: a general filter, lists
 * split into payment, all, receive and active, a single lookup by record or by address, and
 * filtered and detail views of withdrawals.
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
    public interface ITransactionV1Service
    {

        [OperationContract]
        OutputModel getTransactionFilter(String em, TransactionFilterModel fil);

        [OperationContract]
        void viewTransaction(vw_Transaction r);

        /// <summary>
        /// The four list operations share TransactionFilterModel, so a change to that type changes
        /// the contract of every one of them.
        /// </summary>
        [OperationContract]
        OutputModel getTransactionPaymentList(String em, TransactionFilterModel fil);

        [OperationContract]
        OutputModel getTransactionAllList(String em, TransactionFilterModel fil);

        [OperationContract]
        OutputModel getTransactionReceiveList(String em, TransactionFilterModel fil);

        [OperationContract]
        OutputModel getTransactionActiveList(String em, TransactionFilterModel fil);

        [OperationContract]
        OutputModel getTransaction(String em, tblT_Transaction x);

        /// <summary>
        /// The address lookup takes a vw_Transaction as its filter, while getTransaction takes the
        /// table record.
        /// </summary>
        [OperationContract]
        OutputModel getTransactionByAddress(String em, vw_Transaction fil);

        [OperationContract]
        void viewWithdrawal(vw_Withdraw r);

        [OperationContract]
        OutputModel getWithdrawalFilter(String em, TransactionFilterModel fil);

        [OperationContract]
        OutputModel getWithdrawalDetail(String em, tblT_Withdraw x);

    }

}
