/*
 * Admin operations reuse the App transaction and withdrawal bodies. Each method first checks
 * through run that the caller's email belongs to an admin, then hands the App static body this
 * service's shared op together with the whole vw_Transaction or vw_Withdraw view, not one narrowed
 * to a company. The same op instance is returned after every call, so its fields carry over from
 * call to call on one service object.
 */
using PribeTec.INT.Model.Service;
using System;
using System.Linq;
using AppV1 = PribeTec.INT.Script.Service.App.v1;

namespace PribeTec.INT.Script.Service.Admin.v1
{
    /// <summary>
    /// Admin service for the payments and withdrawals of every company. Each operation runs the
    /// list or detail body of the App TransactionV1Service or WithdrawV1Service over all rows.
    /// </summary>
    public class TransactionV1Service : ITransactionV1Service
    {
        DBEntities db = new DBEntities(Model.KeyModel.DB_CONNECTION_STRING);
        OutputModel op = new OutputModel();

        /// <summary>
        /// Runs one operation for the admin named by em. An unknown em throws, as
        /// CompanyV1Service.getAdminId does, and is reported as an error status.
        /// </summary>
        private OutputModel run(string em, Action a)
        {
            try
            {
                // An email that matches no admin makes FirstOrDefault return null, and reading
                // AdminID then throws a NullReferenceException. That throw happens before a runs,
                // so the body never executes for an unknown caller.
                string aid = db.tblM_Admin.Where(p => p.Email == em).FirstOrDefault().AdminID;
                a();
            }
            catch (Exception ex)
            {
                // run sets only Message and Status here; op.Data is left as the previous call set
                // it.
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }

        public void viewTransaction(vw_Transaction r)
        {
        }

        public OutputModel getTransactionFilter(string em, TransactionFilterModel fil)
        {
            return run(em, () => AppV1.TransactionV1Service.filter(op, db.vw_Transaction, fil));
        }

        public OutputModel getTransactionPaymentList(string em, TransactionFilterModel fil)
        {
            // The second argument picks the transaction kind: "Deposit" here, null in
            // getTransactionAllList for every kind, and "Receive" in getTransactionReceiveList.
            return run(em, () => AppV1.TransactionV1Service.list(op, db.vw_Transaction, "Deposit", fil));
        }

        public OutputModel getTransactionAllList(string em, TransactionFilterModel fil)
        {
            return run(em, () => AppV1.TransactionV1Service.list(op, db.vw_Transaction, null, fil));
        }

        public OutputModel getTransactionReceiveList(string em, TransactionFilterModel fil)
        {
            return run(em, () => AppV1.TransactionV1Service.list(op, db.vw_Transaction, "Receive", fil));
        }

        public OutputModel getTransactionActiveList(string em, TransactionFilterModel fil)
        {
            // Unlike list, active takes no kind argument.
            return run(em, () => AppV1.TransactionV1Service.active(op, db.vw_Transaction, fil));
        }

        public OutputModel getTransaction(string em, tblT_Transaction x)
        {
            return run(em, () => AppV1.TransactionV1Service.detail(op, db.vw_Transaction, x));
        }

        public OutputModel getTransactionByAddress(string em, vw_Transaction fil)
        {
            return run(em, () => AppV1.TransactionV1Service.byAddress(op, db.vw_Transaction, fil));
        }

        public void viewWithdrawal(vw_Withdraw r)
        {
        }

        public OutputModel getWithdrawalFilter(string em, TransactionFilterModel fil)
        {
            // The withdrawal filter goes to WithdrawV1Service.list, not to a separate filter body.
            return run(em, () => AppV1.WithdrawV1Service.list(op, db.vw_Withdraw, fil));
        }

        public OutputModel getWithdrawalDetail(string em, tblT_Withdraw x)
        {
            return run(em, () => AppV1.WithdrawV1Service.detail(op, db.vw_Withdraw, x));
        }
    }
}
