/*
 * Serves a merchant company's transaction endpoints. Each public method finds the caller's company
 * from an email, scopes queries on the transaction view to that company, and fills the shared
 * OutputModel with a status, a message and JSON data. The internal static helpers filter,
 * byAddress, list, active, detail and dated hold the query bodies and take a source that is
 * already scoped, so the same bodies can serve other scopes. createCheckoutPayment builds a
 * deposit, claims a free dynamic address under a shared lock and numbers the transaction from a
 * counter row; cancelTransaction releases and freezes that address again. Every public method that
 * returns an OutputModel catches exceptions and reports them as status "error" with the exception
 * message.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using PribeTec.INT.Model;
using PribeTec.INT.Model.Service;
using PribeTec.Sec;

namespace PribeTec.INT.Script.Service.App.v1
{
    public class TransactionV1Service : ITransactionV1Service
    {
        /// <summary>
        /// One data context per service instance. Every query and SaveChanges in the class goes
        /// through it, so entities changed in createCheckoutPayment or cancelTransaction stay
        /// tracked until they are saved here.
        /// </summary>
        private DBEntities db = new DBEntities(PribeTec.INT.Model.KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Every public method writes into this one instance and returns it. Failure paths set only
        /// Status and Message and leave Data as it was.
        /// </summary>
        private OutputModel op = new OutputModel();
        #region Get
        /// <summary>
        /// Takes the first user row with this email. With no match, FirstOrDefault yields null and
        /// reading UserID throws NullReferenceException, which the calling method's catch reports
        /// as an error.
        /// </summary>
        private string getUserId(string em)
        {
            return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().UserID;
        }
        /// <summary>
        /// Same lookup as getUserId but returns CompanyID, the value every company-scoped query
        /// below filters on. Each public method runs the user query again to get it.
        /// </summary>
        private string getCompanyId(string em)
        {
            return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().CompanyID;
        }

        /// <summary>
        /// Restricts the view to the caller's company before handing it to filter, so the merchant
        /// and status filters can only narrow that company's rows.
        /// </summary>
        public OutputModel getTransactionFilter(string em, TransactionFilterModel fil)
        {
            try
            {
                var uid = getUserId(em);
                var cid = getCompanyId(em);
                filter(op, db.vw_Transaction.Where(p => p.CompanyID == cid), fil);
            }
            catch(Exception x)
            {
                op.Message = x.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// The list and detail bodies below are shared with Admin TransactionV1Service: src is the
        /// caller's company here and every company there.
        /// </summary>
        internal static void filter(OutputModel op, IQueryable<vw_Transaction> src, TransactionFilterModel fil)
        {
            // The whole list of src is loaded first, and the merchant and status filters run in
            // memory. The value "all" turns either filter off.
            var k = src.OrderByDescending(p => p.DateCreated).ToList();
            // Example: MerchantID "M1" with Status "all" keeps every status of M1's rows, newest
            // first.
            if (fil.MerchantID != "all") {
                k = k.Where(p => p.MerchantID == fil.MerchantID).ToList();
            }
            if(fil.Status != "all") {
                k = k.Where(p => p.Status == fil.Status).ToList();
            }
            // Success is reported even when the filters leave nothing; Data is then the empty JSON
            // array "[]".
            op.Status = "success";
            op.Message = "Success get transaction list";
            op.Data = JsonConvert.SerializeObject(k);
        }

        /// <summary>
        /// Checks that TransactionID is set, then confirms the transaction belongs to the caller's
        /// company before reading its payment rows.
        /// </summary>
        public OutputModel getTransactionPayment(string em, vw_Transaction x, tblT_Transaction_Payment y)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }
                if(x.TransactionID == null || x.TransactionID == "")
                {
                    op.Status = "failed";
                    op.Message = "TransactionID parameter cannot be null";
                    return op;
                }
                var mid = x.MerchantID;
                var cid = getCompanyId(em);
                // The payment table is queried by TransactionID alone, so ownership is checked on
                // the company-scoped view first; a transaction of another company gives owned
                // false.
                var owned = db.vw_Transaction.Any(p => p.CompanyID == cid && p.TransactionID == x.TransactionID);
                // z is null only when the transaction is not the company's, and an empty list when
                // it is but has no payment rows; the two cases get different messages below.
                var z = owned ? db.tblT_Transaction_Payment.Where(p => p.TransactionID == x.TransactionID).ToList() : null;
                if (z != null)
                {
                    if (z.Count > 0)
                    {
                        op.Status = "success";
                        op.Message = "Success get transaction payment";
                        op.Data = JsonConvert.SerializeObject(z);
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "No payment";
                    }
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

        /// <summary>
        /// Scopes to the caller's company and matches on fil.AddressID only; no other field of fil
        /// is read.
        /// </summary>
        public OutputModel getTransactionByAddress(string em, vw_Transaction fil)
        {
            try
            {
                var uid = getUserId(em);
                var cid = getCompanyId(em);
                byAddress(op, db.vw_Transaction.Where(p => p.CompanyID == cid), fil);
            }
            catch (Exception x)
            {
                op.Message = x.Message;
                op.Status = "error";
            }
            return op;
        }

        internal static void byAddress(OutputModel op, IQueryable<vw_Transaction> src, vw_Transaction fil)
        {
            // Unlike list, no merchant or date filter applies, and an empty result still reports
            // success.
            var k = src.Where(p => p.AddressID == fil.AddressID).OrderByDescending(p => p.DateCreated).ToList();

            op.Status = "success";
            op.Message = "Success get transaction list";
            op.Data = JsonConvert.SerializeObject(k);
        }

        /// <summary>
        /// Fills the server-side fields of a new deposit, claims an address, assigns a
        /// TransactionID and an expiry, and saves the row together with the address claim and the
        /// counter increment.
        /// </summary>
        public OutputModel createCheckoutPayment(string em, tblT_Transaction x)
        {
            try
            {
                var uid = getUserId(em);
                var cid = getCompanyId(em);
                x.CompanyID = cid;
                x.CreatedBy = uid;
                // Any company, creator or payment type sent by the caller is overwritten.
                x.PaymentType = "Deposit";
                // For tokens, NetworkType comes from the token table of the chain that matches
                // Symbol. At most one of the three branches can match, and with no token row
                // NetworkType keeps the caller's value.
                if (x.isToken == 1)
                {
                    if(x.Symbol.ToLower() == "eth")
                    {
                        var tokenEth = db.tblM_Coin_ETH_Token.Where(p => p.Symbol == x.Symbol).FirstOrDefault();
                        if(tokenEth != null)
                        {
                            x.NetworkType = tokenEth.Type;
                        }
                    }

                    if (x.Symbol.ToLower() == "bnb")
                    {
                        var tokenBnb = db.tblM_Coin_BSC_Token.Where(p => p.Symbol == x.Symbol).FirstOrDefault();
                        if (tokenBnb != null)
                        {
                            x.NetworkType = tokenBnb.Type;
                        }
                    }

                    if (x.Symbol.ToLower() == "trx")
                    {
                        var tokenTrx = db.tblM_Coin_TRON_Token.Where(p => p.Symbol == x.Symbol).FirstOrDefault();
                        if (tokenTrx != null)
                        {
                            x.NetworkType = tokenTrx.Type;
                        }
                    }
                }
                x.Currency = x.Symbol.ToUpper();
                // The commission percentage falls back in order: this company and merchant's own
                // row, then the setting with ID 3, then 1.
                var coi = db.tblM_Company_Merchant_Commission.Where(p => p.CompanyID == x.CompanyID && p.MerchantID == x.MerchantID).FirstOrDefault();
                if(coi != null)
                {
                    x.CommisionInPercentage = coi.Commission;
                }
                else
                {
                    var com = db.tblM_Setting_Time.Where(p => p.ID == 3).FirstOrDefault();
                    if (com != null)
                    {
                        x.CommisionInPercentage = com.Value;
                    }
                    else
                    {
                        x.CommisionInPercentage = 1;
                    }
                }
                // Example: CommisionInPercentage 2 and Amount 100 give Commision 2 / 100 * 100 = 2
                // and Total 98, the amount left after commission.
                x.Commision = Convert.ToDecimal(x.CommisionInPercentage) / 100 *(x.Amount);
                x.Total = x.Amount - x.Commision;
                x.isActive = 1;
                x.isPaid = 0;
                x.Status = "created";
                x.DateCreated = DateTime.Now;
                // Common.saveLock serialises the address claim and the counter increment among
                // callers in this process that take the same lock, so two checkouts cannot read
                // the same free address or counter value before one of them saves.
                lock (Common.saveLock)
                {
                    // A deposit address is usable only when it is active, not in use and not frozen.
                    // Claiming it sets isInUse, which is saved with the transaction row below, so a
                    // failure later in this method leaves the address free.
                    var add = db.tblM_Address_Dynamic.Where(p => p.Coin == x.Symbol.ToLower() && p.isActive == 1 && p.isInUse == 0 && p.isFreeze == 0).FirstOrDefault();
                    if (add != null)
                    {
                        x.AddressID = add.AddressID;
                        x.Address = add.Address;
                        add.isInUse = 1;
                    }
                    else
                    {
                        // With no free address, the coin's deposit wallet that may create
                        // addresses is asked to generate more, and the same query runs again. If
                        // none appears, addr is null and the next line throws, so the transaction
                        // is not saved.
                        var wallet = db.tblM_Wallet.Where(p => p.Coin == x.Symbol.ToLower() && p.Type == "Deposit" && p.isCanCreateAddress == 1).FirstOrDefault();
                        Common.generateManyDynamicAddresses(wallet);

                        var addr = db.tblM_Address_Dynamic.Where(p => p.Coin == x.Symbol.ToLower() && p.isActive == 1 && p.isInUse == 0 && p.isFreeze == 0).FirstOrDefault();
                        x.AddressID = addr.AddressID;
                        x.Address = addr.Address;
                        addr.isInUse = 1;
                    }
                    // Counter row ID 1 is incremented in memory and saved with the transaction.
                    // Example: a stored Value of 41 becomes 42, and the ID ends in today's
                    // yyyyMMdd, a dash and 0000042.
                    var co = db.tblM_Setting_Counter.Where(p => p.ID == 1).FirstOrDefault();
                    co.Value = co.Value + 1;
                    x.TransactionID = "SOLRIRIA-TRA-" + DateTime.Today.ToString("yyyyMMdd") + "-" + co.Value.Value.ToString("0000000");
                    // This setting holds minutes: a Value of 30 makes the transaction expire 30
                    // minutes from now.
                    var ti = db.tblM_Setting_Time.Where(p => p.Name == "Dynamic Address Transaction Time").FirstOrDefault();
                    x.DateExpired = DateTime.Now.AddMinutes(Convert.ToDouble(ti.Value));
                    db.tblT_Transaction.Add(x);
                    // One SaveChanges writes the new transaction, the address's isInUse flag and
                    // the counter together.
                    db.SaveChanges();
                }
                op.Status = "success";
                op.Message = "Success create transaction";
                // Data returns the saved entity, including the assigned address, TransactionID,
                // commission and total.
                op.Data = JsonConvert.SerializeObject(x);
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Returns at once without reading r or touching op.
        /// </summary>
        public void viewTransaction(vw_Transaction r)
        {
            return;
        }

        /// <summary>
        /// Payment list: the company's Deposit rows, narrowed through list.
        /// </summary>
        public OutputModel getTransactionPaymentList(string em, TransactionFilterModel fil)
        {
            try
            {
                var uid = getUserId(em);
                var cid = getCompanyId(em);
                list(op, db.vw_Transaction.Where(p => p.CompanyID == cid), "Deposit", fil);
            }
            catch (Exception x)
            {
                op.Message = x.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Passes a null type, so list applies no PaymentType filter.
        /// </summary>
        public OutputModel getTransactionAllList(string em, TransactionFilterModel fil)
        {
            try
            {
                var uid = getUserId(em);
                var cid = getCompanyId(em);
                list(op, db.vw_Transaction.Where(p => p.CompanyID == cid), null, fil);
            }
            catch (Exception x)
            {
                op.Message = x.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Receive rows, which list narrows by AddressID instead of Status.
        /// </summary>
        public OutputModel getTransactionReceiveList(string em, TransactionFilterModel fil)
        {
            try
            {
                var uid = getUserId(em);
                var cid = getCompanyId(em);
                list(op, db.vw_Transaction.Where(p => p.CompanyID == cid), "Receive", fil);
            }
            catch (Exception x)
            {
                op.Message = x.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// The payment ("Deposit"), receive ("Receive") and all (null) lists by merchant, status
        /// and date range.
        /// </summary>
        internal static void list(OutputModel op, IQueryable<vw_Transaction> src, string type, TransactionFilterModel fil)
        {
            // With type null the first condition is true for every row, so all payment types are
            // kept. This filter runs in the query, and the later ones run in memory.
            var k = src.Where(p => type == null || p.PaymentType == type).OrderByDescending(p => p.DateCreated).ToList();
            if (fil.MerchantID != "all")
            {
                k = k.Where(p => p.MerchantID == fil.MerchantID).ToList();
            }
            // Receive lists are filtered by address instead of status. "all" turns either off.
            if (type != "Receive" && fil.Status != "all")
            {
                k = k.Where(p => p.Status == fil.Status).ToList();
            }
            if (type == "Receive" && fil.AddressID != "all")
            {
                k = k.Where(p => p.AddressID == fil.AddressID).ToList();
            }
            // The date range on DateCreated is applied last, and an empty result reports failed.
            found(op, dated(k, p => p.DateCreated, fil));
        }

        /// <summary>
        /// With no StartDate the range is today. With no EndDate it is that one start day.
        /// Otherwise EndDate is pushed to 23:59 of its own day. Anything created in the last
        /// minute of the end day, after 23:59:00, falls outside the range. The filter object
        /// passed in is changed in place, so the caller sees the defaulted dates after the call.
        /// Shared with App WithdrawV1Service.
        /// </summary>
        internal static List<T> dated<T>(List<T> k, Func<T, DateTime?> date, TransactionFilterModel fil)
        {
            // A missing StartDate also discards any EndDate that was sent, so the range becomes
            // today alone.
            if (!fil.StartDate.HasValue)
            {
                fil.StartDate = DateTime.Today;
                fil.EndDate = null;
            }
            // Example: StartDate at midnight and no EndDate gives midnight to 23:59 of that day.
            // An EndDate that carries a time is shifted from that time, so 10:00 becomes 09:59 of
            // the next day.
            fil.EndDate = (fil.EndDate ?? fil.StartDate).Value.AddHours(23).AddMinutes(59);
            // Rows with a null date compare false on both bounds and are dropped.
            return k.Where(p => date(p) >= fil.StartDate && date(p) <= fil.EndDate).ToList();
        }

        /// <summary>
        /// Unlike filter and byAddress, an empty list is reported as failed, and Data is not set.
        /// </summary>
        private static void found(OutputModel op, List<vw_Transaction> k)
        {
            if (k.Count != 0)
            {
                op.Message = "Success get transaction list";
                op.Data = JsonConvert.SerializeObject(k);
                op.Status = "success";
            }
            else
            {
                op.Message = "No transaction found";
                op.Status = "failed";
            }
        }

        /// <summary>
        /// Active list: the company's open rows, optionally narrowed by merchant, with no date
        /// range.
        /// </summary>
        public OutputModel getTransactionActiveList(string em, TransactionFilterModel fil)
        {
            try
            {
                var uid = getUserId(em);
                var cid = getCompanyId(em);
                active(op, db.vw_Transaction.Where(p => p.CompanyID == cid), fil);
            }
            catch (Exception x)
            {
                op.Message = x.Message;
                op.Status = "error";
            }
            return op;
        }

        internal static void active(OutputModel op, IQueryable<vw_Transaction> src, TransactionFilterModel fil)
        {
            // Keeps only rows with isActive 1 and Status created, the state that
            // createCheckoutPayment saves and that cancelTransaction ends.
            var k = src.Where(p => p.isActive == 1 && p.Status == "created").OrderByDescending(p => p.DateCreated).ToList();
            if (fil.MerchantID != "all")
            {
                k = k.Where(p => p.MerchantID == fil.MerchantID).ToList();
            }
            found(op, k);
        }

        public OutputModel getTransaction(string em, tblT_Transaction x)
        {
            try
            {
                var uid = getUserId(em);
                var cid = getCompanyId(em);
                detail(op, db.vw_Transaction.Where(p => p.CompanyID == cid), x);
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }

        internal static void detail(OutputModel op, IQueryable<vw_Transaction> src, tblT_Transaction x)
        {
            // MerchantID "all" drops the merchant condition, so TransactionID alone picks the
            // first matching row of src.
            var all = x.MerchantID == "all";
            var z = src.Where(p => (all || p.MerchantID == x.MerchantID) && p.TransactionID == x.TransactionID).FirstOrDefault();
            if (z != null)
            {
                op.Status = "success";
                op.Message = "Success get payment";
                op.Data = JsonConvert.SerializeObject(z);
            }
            else
            {
                op.Status = "failed";
                op.Message = "Transaction ID is not found";
            }
        }

        /// <summary>
        /// Looks up one transaction of the company by PartnerReferenceID, optionally within one
        /// merchant. "all" searches every merchant and returns the first match.
        /// </summary>
        public OutputModel getTransactionByPartner(string em, tblT_Transaction x)
        {
            try
            {
                var uid = getUserId(em);
                var cid = getCompanyId(em);
                if(x.MerchantID != "all")
                {
                    var z = db.vw_Transaction.Where(p => p.CompanyID == cid && p.MerchantID == x.MerchantID && p.PartnerReferenceID == x.PartnerReferenceID).FirstOrDefault();
                    if (z != null)
                    {
                        op.Status = "success";
                        op.Message = "Success get payment";
                        op.Data = JsonConvert.SerializeObject(z);
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Partner Reference ID is not found";
                    }
                }
                else
                {
                    var z = db.vw_Transaction.Where(p => p.CompanyID == cid && p.PartnerReferenceID == x.PartnerReferenceID).FirstOrDefault();
                    if (z != null)
                    {
                        op.Status = "success";
                        op.Message = "Success get payment";
                        op.Data = JsonConvert.SerializeObject(z);
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Partner Reference ID is not found";
                    }
                }
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }
        #endregion Get

        #region Put
        /// <summary>
        /// Cancels only transactions still in status created; any other status is refused and
        /// nothing changes.
        /// </summary>
        public OutputModel cancelTransaction(string em, tblT_Transaction x)
        {
            try
            {
                var uid = getUserId(em);
                var cid = getCompanyId(em);
                // Reads the table rather than the view so the row can be updated. Company,
                // merchant and TransactionID must all match.
                var data = db.tblT_Transaction.Where(p => p.CompanyID == cid && p.MerchantID == x.MerchantID && p.TransactionID == x.TransactionID).FirstOrDefault();
                if (data != null)
                {
                    if(data.Status == "created")
                    {
                        data.Status = "cancelled";
                        data.DateModified = DateTime.Now;
                        data.isActive = 0;
                        // The cancellation is saved before the address is touched, so a failure in
                        // the address step still leaves the transaction cancelled.
                        db.SaveChanges();

                        // The address is released from use but frozen, and the claim query in
                        // createCheckoutPayment skips frozen addresses. The setting with ID 1
                        // gives the freeze length in minutes; for example, 60 sets
                        // DateFreezeRelease an hour from now.
                        var add = db.tblM_Address_Dynamic.Where(p => p.AddressID == data.AddressID).FirstOrDefault();
                        add.isFreeze = 1;
                        add.isInUse = 0;
                        var ti = db.tblM_Setting_Time.Where(p => p.ID == 1).FirstOrDefault();
                        add.DateFreezeRelease = DateTime.Now.AddMinutes(Convert.ToDouble(ti.Value));
                        db.SaveChanges();

                        op.Status = "success";
                        op.Message = "Success cancel payment";
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Failed cancel payment because the status is not waiting for payment anymore";
                    }
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "Payment ID is not found";
                }
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }
        #endregion Put
        #region Webhook
        /// <summary>
        /// Returns at once without reading r or touching op.
        /// </summary>
        public void viewWebhook(tblT_Transaction_Webhook r)
        {
            return;
        }

        /// <summary>
        /// Lists the company's webhook log, newest first, by merchant and by DateSent range.
        /// </summary>
        public OutputModel getWebhookLog(string em, TransactionFilterModel fil)
        {
            try
            {
                var uid = getUserId(em);
                var cid = getCompanyId(em);
                var k = db.tblT_Transaction_Webhook.Where(p => p.CompanyID == cid).OrderByDescending(p => p.DateSent).ToList();
                if (fil.MerchantID != "all")
                {
                    k = k.Where(p => p.MerchantID == fil.MerchantID).ToList();
                }
                // Uses the same defaulting as dated, written out for DateSent. No StartDate means
                // today, no EndDate means the start day, and EndDate is moved to 23:59 from its
                // own value.
                if (!fil.StartDate.HasValue)
                {
                    fil.StartDate = DateTime.Today;
                    fil.EndDate = fil.StartDate.Value.AddHours(23).AddMinutes(59);
                    k = k.Where(p => p.DateSent >= fil.StartDate && p.DateSent <= fil.EndDate).ToList();
                }
                else if (!fil.EndDate.HasValue)
                {
                    fil.EndDate = fil.StartDate.Value.AddHours(23).AddMinutes(59);
                    k = k.Where(p => p.DateSent >= fil.StartDate && p.DateSent <= fil.EndDate).ToList();
                }
                else
                {
                    fil.EndDate = fil.EndDate.Value.AddHours(23).AddMinutes(59);
                    k = k.Where(p => p.DateSent >= fil.StartDate && p.DateSent <= fil.EndDate).ToList();
                }
                // An empty result reports failed, with the same message as the transaction lists.
                if (k.Count != 0)
                {
                    op.Message = "Success get webhook list";
                    op.Data = JsonConvert.SerializeObject(k);
                    op.Status = "success";
                }
                else
                {
                    op.Message = "No transaction found";
                    op.Status = "failed";
                }
            }
            catch (Exception x)
            {
                op.Message = x.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Rebuilds the webhook for a logged entry of the caller's company. The merchant is taken
        /// from the logged row, not from the request.
        /// </summary>
        public OutputModel resendWebhook(string em, tblT_Transaction_Webhook fil)
        {
            try
            {
                var uid = getUserId(em);
                var cid = getCompanyId(em);
                var data = db.tblT_Transaction_Webhook.Where(p => p.CompanyID == cid && p.WebhookID == fil.WebhookID).FirstOrDefault();
                if (data != null)
                {
                    var merchant = db.tblM_Company_Merchant.Where(p => p.MerchantID == data.MerchantID).FirstOrDefault();

                    // Without a callback URL nothing is rebuilt.
                    if (!string.IsNullOrEmpty(merchant.CallbackURL))
                    {
                        // Deposit and Receive entries point at a transaction row. Transfer entries
                        // point at a transfer row whose TransferID is stored in the log's
                        // TransactionID. Any other PaymentType matches neither branch, and this
                        // call sets nothing on op.
                        if (data.PaymentType == "Deposit" || data.PaymentType == "Receive")
                        {
                            var tran = db.tblT_Transaction.Where(p => p.TransactionID == data.TransactionID).FirstOrDefault();
                            // WebhookService builds a new log row from the transaction as loaded
                            // now, the merchant's URL and its signing key. That row is added as a
                            // new entry, and the original log row is left as it was.
                            var webhook = WebhookService.webhook(tran, merchant.CallbackURL, merchant.CallbackSigningKey);
                            db.tblT_Transaction_Webhook.Add(webhook);
                            db.SaveChanges();
                            op.Message = "Success resend webhook with transaction id : " + data.TransactionID;
                            op.Data = JsonConvert.SerializeObject(tran);
                            op.Status = "success";
                        }
                        else if (data.PaymentType == "Transfer")
                        {
                            var tran = db.tblT_Transfer.Where(p => p.TransferID == data.TransactionID).FirstOrDefault();
                            var webhook = WebhookService.webhookTransfer(tran, merchant.CallbackURL, merchant.CallbackSigningKey);
                            db.tblT_Transaction_Webhook.Add(webhook);
                            db.SaveChanges();
                            op.Message = "Success resend webhook with transaction id : " + data.TransactionID;
                            op.Data = JsonConvert.SerializeObject(tran);
                            op.Status = "success";
                        }
                    }
                    else
                    {
                        op.Message = "Your webhook url is null. You need to update your webhook url first.";
                        op.Status = "failed";
                    }
                }
                else
                {
                    op.Message = "Webhook id is not found.";
                    op.Status = "failed";
                }
            }
            catch (Exception x)
            {
                op.Message = x.Message;
                op.Status = "error";
            }
            return op;
        }
        #endregion Webhook
    }
}
