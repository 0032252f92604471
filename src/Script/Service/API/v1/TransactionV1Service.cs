/*
 * Answers a merchant's transaction queries: a list filtered by status, one transaction by ID, the
 * open transactions, and the transactions on one of the merchant's static addresses. Each method
 * resolves the API key to both a merchant ID and a company ID and reads the vw_Transaction rows
 * that match both. It then attaches each row's payments from tblT_Transaction_Payment, one query
 * per transaction, and serializes the result into the shared op object. Parameter checks run
 * before the try block and answer "failed"; lookup and query exceptions, including those from an
 * unknown key, become an "error" status.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using PribeTec.INT.Model;
using PribeTec.INT.Model.Service;

namespace PribeTec.INT.Script.Service.API.v1
{
    public class TransactionV1Service : ITransactionV1Service
    {
        DBEntities db = new DBEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Shared result object returned by every method; Data is set only on success paths.
        /// </summary>
        OutputModel op = new OutputModel();
        /// <summary>
        /// Both lookups read the same API row by key; an unknown key makes FirstOrDefault return
        /// null and the property read throw, which every caller's catch turns into an error status.
        /// </summary>
        private string getMerchantId(string key)
        {
            return db.tblM_Company_API.Where(p => p.APIKey != null && p.APIKey == key).FirstOrDefault().MerchantID;
        }

        private string getCompanyId(string key)
        {
            return db.tblM_Company_API.Where(p => p.APIKey != null && p.APIKey == key).FirstOrDefault().CompanyID;
        }

        /// <summary>
        /// The em parameter is the API key passed to both lookups.
        /// </summary>
        public OutputModel getTransactionFilter(string em, TransactionFilterModel x)
        {
            if (x == null)
            {
                op.Status = "failed";
                op.Message = "No valid parameters found";
                return op;
            }

            if (x.Status == null || x.Status == "")
            {
                op.Status = "failed";
                op.Message = "Status parameter cannot be null";
                return op;
            }

            try
            {
                var mid = getMerchantId(em);
                var cid = getCompanyId(em);

                var data = db.vw_Transaction.Where(p => p.CompanyID == cid && p.MerchantID == mid).OrderByDescending(p => p.DateCreated).ToList();
                // Only the exact lowercase "all" skips the status filter; any other value, "All"
                // included, is compared as a status in memory, ignoring case, so "Created" matches
                // a stored "created".
                if (x.Status != "all")
                {
                    data = data.Where(p => p.Status.ToLower() == x.Status.ToLower()).ToList();
                }

                // Payments are filled with one query per transaction, so a list of 20 transactions
                // costs 20 extra queries.
                for (int i = 0; i < data.Count; i++)
                {
                    string id = data[i].TransactionID;
                    data[i].Payments = db.tblT_Transaction_Payment.Where(p => p.TransactionID == id).ToList();
                }

                op.Status = "success";
                op.Message = "Success get transaction list";
                op.Data = JsonConvert.SerializeObject(data, Formatting.None);

            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }

        public OutputModel getTransactionDetail(string em, tblT_Transaction x)
        {
            if (x == null)
            {
                op.Status = "failed";
                op.Message = "No valid parameters found";
                return op;
            }

            if (x.TransactionID == null || x.TransactionID == "")
            {
                op.Status = "failed";
                op.Message = "TransactionID parameter cannot be null";
                return op;
            }

            try
            {
                var mid = getMerchantId(em);
                var cid = getCompanyId(em);

                // Scoping by company and merchant means a TransactionID from another merchant is
                // reported as not found instead of being returned.
                var data = db.vw_Transaction.Where(p => p.CompanyID == cid && p.MerchantID == mid && p.TransactionID == x.TransactionID).FirstOrDefault();

                if (data != null)
                {
                    string id = data.TransactionID;
                    data.Payments = db.tblT_Transaction_Payment.Where(p => p.TransactionID == id).ToList();

                    op.Status = "success";
                    op.Message = "Success get transaction detail";
                    op.Data = JsonConvert.SerializeObject(data, Formatting.None);
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "TransactionID is not found";
                }

            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }

        public OutputModel getTransactionActiveList(string em)
        {
            try
            {
                var mid = getMerchantId(em);
                var cid = getCompanyId(em);

                // Active means isActive 1 and a Status of exactly "created", compared in the
                // database query, newest first.
                var data = db.vw_Transaction.Where(p => p.CompanyID == cid && p.MerchantID == mid && p.isActive == 1 && p.Status == "created").OrderByDescending(p => p.DateCreated).ToList();

                // An empty result is reported as failed here, whereas the other list methods
                // return success with an empty list.
                if (data.Count != 0)
                {
                    for (int i = 0; i < data.Count; i++)
                    {
                        string id = data[i].TransactionID;
                        data[i].Payments = db.tblT_Transaction_Payment.Where(p => p.TransactionID == id).ToList();
                    }

                    op.Message = "Success get active transactions";
                    op.Data = JsonConvert.SerializeObject(data, Formatting.None);
                    op.Status = "success";

                }
                else
                {
                    op.Message = "No transaction found";
                    op.Status = "failed";
                }
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }

        public OutputModel getTransactionByAddress(string em, vw_Transaction x)
        {
            if (x == null)
            {
                op.Status = "failed";
                op.Message = "No valid parameters found";
                return op;
            }

            if (x.AddressID == null || x.AddressID == "")
            {
                op.Status = "failed";
                op.Message = "AddressID parameter cannot be null";
                return op;
            }

            try
            {

                var mid = getMerchantId(em);
                var cid = getCompanyId(em);

                // The address must belong to this merchant; an unknown AddressID, or one owned by
                // another merchant, gives "No address found" before any transaction is read.
                var addr = db.tblM_Address_Static.Where(p => p.AddressID == x.AddressID && p.MerchantID == mid).FirstOrDefault();

                if (addr == null)
                {
                    op.Status = "failed";
                    op.Message = "No address found";
                    return op;
                }

                // An address that has no transactions still succeeds with an empty list, newest
                // first when there are rows.
                var data = db.vw_Transaction.Where(p => p.CompanyID == cid && p.MerchantID == mid && p.AddressID == addr.AddressID).OrderByDescending(p => p.DateCreated).ToList();
                for (int i = 0; i < data.Count; i++)
                {
                    string id = data[i].TransactionID;
                    data[i].Payments = db.tblT_Transaction_Payment.Where(p => p.TransactionID == id).ToList();
                }

                op.Status = "success";
                op.Message = "Success get transaction list";
                op.Data = JsonConvert.SerializeObject(data, Formatting.None);

            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }

    }
}
