/*
 * Handles a company's merchant transfers of crypto balance to outside addresses: it lists and
 * looks them up, creates them, approves, retries and cancels them. Every public method resolves
 * the caller's user and company from an email and touches only that company's rows. Each method
 * reports through the shared op field as a status string, a message and JSON data. Creation prices
 * the transfer, applies the merchant's threshold and numbers it under Common.saveLock. It then
 * parks the transfer as pending if the balance is short, or deducts the total and sends it through
 * FireblocksService or LiminalService. Approval and retry send later, while cancellation and
 * failed approvals refund.
 */
using PribeTec.INT.Model.Fireblocks.Transaction;
using PribeTec.INT.Model.Liminal.Transfer;
using PribeTec.INT.Model.Service;
using PribeTec.INT.Script.Gateway.Crypto;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace PribeTec.INT.Script.Service.App.v1
{
    /// <summary>
    /// Each public method catches every exception and returns status 'error' with the exception
    /// message. A missing user, balance, coin, token or wallet row makes a FirstOrDefault result
    /// null, and the next member access throws, so it surfaces as an error result rather than an
    /// exception.
    /// </summary>
    public class TransferV1Service : ITransferV1Service
    {
        /// <summary>
        /// All queries and saves of an instance go through this one context, so entities loaded
        /// earlier stay tracked and any later SaveChanges writes their pending changes too.
        /// </summary>
        DBEntities db = new DBEntities(PribeTec.INT.Model.KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// One result object serves every call on the instance and is never reset. Fields a call
        /// does not set keep an earlier call's values, e.g. Data from a previous success remains
        /// after a later 'failed' result.
        /// </summary>
        OutputModel op = new OutputModel();

        #region "Private Function"
        /// <summary>
        /// Finds the user by email. With no match, FirstOrDefault gives null and reading UserID
        /// throws, which the callers' catch turns into an error result.
        /// </summary>
        private string getUserId(string em)
        {
            return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().UserID;
        }
        /// <summary>
        /// Same email lookup as getUserId, run as its own query, returning the company ID that
        /// scopes every read and write in this class.
        /// </summary>
        private string getCompanyId(string em)
        {
            return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().CompanyID;
        }
        /// <summary>
        /// Gives the merchant back the total of transfer t, taken from its balance at creation,
        /// with a "Transfer Cancelled" history row as cancelTransfer writes; the caller saves.
        /// </summary>
        private void refundTransfer(tblT_Transfer t)
        {
            // The balance is looked up by the transfer's own BalanceID, so the Total added back
            // goes to the same balance createTransfer or retryTransfer reduced.
            var bl = db.tblM_Company_Merchant_Balance.Where(p => p.BalanceID == t.BalanceID).FirstOrDefault();
            tblH_User_Merchant_Balance m = new tblH_User_Merchant_Balance();
            m.TransactionID = t.TransferID;
            m.CompanyID = t.CompanyID;
            m.MerchantID = t.MerchantID;
            m.BalanceID = t.BalanceID;
            m.Type = "Transfer Cancelled";
            m.BalancePrevious = bl.Balance;
            m.Amount = t.Amount;
            m.Commision = t.Commision;
            m.CommisionInPercentage = t.CommisionInPercentage;
            m.GasFee = 0;
            // Example: a balance of 200 and a Total of 150 give BalancePrevious 200 and Balance
            // 350 on the history row.
            bl.Balance = bl.Balance + t.Total;
            m.Balance = bl.Balance;
            m.BalanceHold = 0;
            m.CreatedDate = DateTime.Now;
            db.tblH_User_Merchant_Balance.Add(m);
        }
        #endregion
        /// <summary>
        /// Lists the caller company's transfers, newest first, narrowed by merchant, status and a
        /// creation-date window. The value 'all' in MerchantID or Status skips that filter.
        /// </summary>
        public OutputModel getTansferFilter(string em, TransactionFilterModel fil)
        {
            try
            {
                string uid = getUserId(em);
                string cid = getCompanyId(em);
                // Only the company filter and ordering run in the database; the merchant, status
                // and date filters run in memory on this loaded list, which keeps the newest-first
                // order.
                List<vw_Transfer> d = db.vw_Transfer.Where(p => p.CompanyID == cid).OrderByDescending(p=>p.DateCreated).ToList();
                if(fil.MerchantID != "all")
                {
                    d = d.Where(p => p.MerchantID == fil.MerchantID).ToList();
                }
                if (fil.Status != "all")
                {
                    d = d.Where(p => p.Status == fil.Status).ToList();
                }
                // The window is written back into fil itself, so the caller's model comes back
                // with the dates filled. With no start date the window is today from 00:00 to
                // 23:59.
                if (fil.StartDate == null)
                {
                    fil.StartDate = DateTime.Today;
                    // The end is the start plus 23 h 59 min, so a row stamped 23:59:30 of that day
                    // lies outside the window.
                    fil.EndDate = fil.StartDate.Value.AddHours(23).AddMinutes(59);
                    d = d.Where(p => p.DateCreated >= fil.StartDate && p.DateCreated <= fil.EndDate).ToList();
                }
                else if (fil.EndDate == null)
                {
                    // Start given without an end: the window runs one day less a minute from the
                    // start's own time. A start of 09:00 gives an end of 08:59 the next day.
                    fil.EndDate = fil.StartDate.Value.AddHours(23).AddMinutes(59);
                    d = d.Where(p => p.DateCreated >= fil.StartDate && p.DateCreated <= fil.EndDate).ToList();
                }
                else
                {
                    // Both given: the end is pushed 23 h 59 min later, so a date-only end at
                    // midnight covers rows up to 23:59 of that end day.
                    fil.EndDate = fil.EndDate.Value.AddHours(23).AddMinutes(59);
                    d = d.Where(p => p.DateCreated >= fil.StartDate && p.DateCreated <= fil.EndDate).ToList();
                }
                // An empty result is reported as 'failed', not as success with an empty list,
                // unlike getTransferByAddress.
                if (d.Count > 0)
                {
                    op.Status = "success";
                    op.Message = "Success get transfer list";
                    op.Data = JsonConvert.SerializeObject(d, Formatting.None);
                }
                else
                {
                    op.Message = "No transaction found";
                    op.Status = "failed";
                }
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }
        /// <summary>
        /// Fetches one transfer from the view by TransferID. It must also match the caller's
        /// company and the given MerchantID, so an ID of another company or merchant reads as not
        /// found.
        /// </summary>
        public OutputModel getTransferDetail(string em, tblT_Transfer x)
        {
            try
            {
                string uid = getUserId(em);
                string cid = getCompanyId(em);
                
                    var data = db.vw_Transfer.Where(p => p.CompanyID == cid && p.MerchantID == x.MerchantID && p.TransferID == x.TransferID).FirstOrDefault();
                    if (data != null)
                    {
                        op.Status = "success";
                        op.Message = "Success get transfer";
                        op.Data = JsonConvert.SerializeObject(data, Formatting.None);
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Transfer ID is not found";
                    }
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }
        
        /// <summary>
        /// Finds a transfer by its PartnerReferenceID, which is the GUID the create methods assign.
        /// MerchantID 'all' searches every merchant of the company; any other value searches only
        /// that merchant.
        /// </summary>
        public OutputModel getTransferByPartner(string em, tblT_Transfer x)
        {
            try
            {
                string uid = getUserId(em);
                string cid = getCompanyId(em);
                if (x.MerchantID != "all")
                {
                    // If several rows share the reference, FirstOrDefault without ordering returns
                    // whichever row the database yields first.
                    var data = db.vw_Transfer.Where(p => p.CompanyID == cid && p.MerchantID == x.MerchantID && p.PartnerReferenceID == x.PartnerReferenceID).FirstOrDefault();
                    if (data != null)
                    {
                        op.Status = "success";
                        op.Message = "Success get transfer";
                        op.Data = JsonConvert.SerializeObject(data, Formatting.None);
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Partner Reference ID is not found";
                    }
                }
                else
                {
                    var data = db.vw_Transfer.Where(p => p.CompanyID == cid && p.PartnerReferenceID == x.PartnerReferenceID).FirstOrDefault();
                    if (data != null)
                    {
                        op.Status = "success";
                        op.Message = "Success get transfer";
                        op.Data = JsonConvert.SerializeObject(data, Formatting.None);
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Partner Reference ID is not found";
                    }
                }

            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Returns all company transfers sent to fil.Address, newest first; no other field of fil
        /// is read.
        /// </summary>
        public OutputModel getTransferByAddress(string em, vw_Transfer fil)
        {
            try
            {
                string uid = getUserId(em);
                string cid = getCompanyId(em);
                var data = db.vw_Transfer.Where(p => p.CompanyID == cid && p.Address == fil.Address).OrderByDescending(p=>p.DateCreated).ToList();
                // Even an empty list is reported as 'success', with "[]" as Data.
                op.Status = "success";
                op.Message = "Success get transfer list";
                op.Data = JsonConvert.SerializeObject(data, Formatting.None);
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Creates a transfer from balance x.BalanceID and, when no approval is needed, sends it at
        /// once through FireblocksService. Order: resolve the asset from the balance, price it,
        /// check the threshold, then under the lock number and insert it, re-check the balance,
        /// send and deduct. It returns 'failed' for a missing coin, chain or threshold, 'pending'
        /// for a short balance, and 'success' with the view row otherwise.
        /// </summary>
        public OutputModel createTransfer(string em, tblT_Transfer x)
        {
            try
            {
                string uid = getUserId(em);
                string cid = getCompanyId(em);
                // Identity from the email overwrites whatever the request carried in CreatedBy and
                // CompanyID.
                x.CreatedBy = uid;
                x.CompanyID = cid;
                tblM_Company_Merchant_Payment_Availability mpa = null;

                // The balance must belong to the caller's company; a foreign BalanceID gives null
                // here and the next line throws into the error result.
                tblM_Company_Merchant_Balance bal = db.tblM_Company_Merchant_Balance.Where(p => p.BalanceID == x.BalanceID && p.CompanyID == cid).FirstOrDefault();
                // Only a coin row with a FireblocksID qualifies; without one the method ends with
                // 'Coin is not found'.
                tblM_Coin ch = db.tblM_Coin.Where(p => p.CoinID == bal.CoinID && p.FireblocksID != null).FirstOrDefault();
                if (ch != null)
                {
                    // These defaults describe the chain's native asset; the token branches below
                    // replace VendorAssetID with the token's own ID.
                    x.Coin = ch.ChainName;
                    x.CoinImageURL = ch.ImageURL;
                    x.VendorName = "Fireblocks";
                    x.VendorAssetID = ch.FireblocksID;
                    // Token balance: the chain name picks the token table, and four chain names
                    // are handled; any other chain ends with 'Token is not found'. If the chain
                    // matches but no token row with a FireblocksID exists, mpa stays null and the
                    // method ends with 'Threshold is not found'.
                    if (bal.isToken == 1)
                    {
                        x.isToken = 1;
                        if (ch.ChainName.ToLower() == "ethereum")
                        {
                            var t = db.tblM_Coin_ETH_Token.Where(p => p.TokenID == bal.TokenID && p.FireblocksID != null).FirstOrDefault();
                            if (t != null)
                            {
                                x.NetworkType = t.Type;
                                x.Currency = t.Symbol;
                                x.Token = t.Name;
                                x.Symbol = t.Symbol;
                                x.TokenImageURL = t.ImageURL;
                                x.TokenID = t.TokenID;

                                // CoinID comes from the coin whose Symbol equals the token's Coin
                                // field, not from the balance's CoinID. That CoinID keys the
                                // threshold lookup and the stored transfer.
                                var coin = db.tblM_Coin.Where(p => p.Symbol == t.Coin).FirstOrDefault();
                                x.CoinID = coin.CoinID;
                                // Threshold row for this merchant, coin and exact token; without
                                // it the transfer is refused further down.
                                mpa = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == x.MerchantID && p.CoinID == x.CoinID && p.isToken == 1 && p.TokenID == x.TokenID).FirstOrDefault();
                                x.VendorName = "Fireblocks";
                                x.VendorAssetID = t.FireblocksID;
                            }
                        }
                        else if (ch.ChainName.ToLower() == "binance")
                        {
                            var t = db.tblM_Coin_BSC_Token.Where(p => p.TokenID == bal.TokenID && p.FireblocksID != null).FirstOrDefault();
                            if (t != null)
                            {
                                x.NetworkType = t.Type;
                                x.Currency = t.Symbol;
                                x.Token = t.Name;
                                x.Symbol = t.Symbol;
                                x.TokenImageURL = t.ImageURL;
                                x.TokenID = t.TokenID;

                                var coin = db.tblM_Coin.Where(p => p.Symbol == t.Coin).FirstOrDefault();
                                x.CoinID = coin.CoinID;
                                mpa = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == x.MerchantID && p.CoinID == x.CoinID && p.isToken == 1 && p.TokenID == x.TokenID).FirstOrDefault();
                                x.VendorName = "Fireblocks";
                                x.VendorAssetID = t.FireblocksID;
                            }
                        }
                        else if(ch.ChainName.ToLower() == "tron")
                        {
                            var t = db.tblM_Coin_TRON_Token.Where(p => p.TokenID == bal.TokenID && p.FireblocksID != null).FirstOrDefault();
                            if (t != null)
                            {
                                x.NetworkType = t.Type;
                                x.Currency = t.Symbol;
                                x.Token = t.Name;
                                x.Symbol = t.Symbol;
                                x.TokenImageURL = t.ImageURL;
                                x.TokenID = t.TokenID;

                                var coin = db.tblM_Coin.Where(p => p.Symbol == t.Coin).FirstOrDefault();
                                x.CoinID = coin.CoinID;
                                mpa = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == x.MerchantID && p.CoinID == x.CoinID && p.isToken == 1 && p.TokenID == x.TokenID).FirstOrDefault();
                                x.VendorName = "Fireblocks";
                                x.VendorAssetID = t.FireblocksID;
                            }
                        }
                        else if (ch.ChainName.ToLower() == "solana")
                        {
                            var t = db.tblM_Coin_SOL_Token.Where(p => p.TokenID == bal.TokenID && p.FireblocksID != null).FirstOrDefault();
                            if (t != null)
                            {
                                x.NetworkType = t.Type;
                                x.Currency = t.Symbol;
                                x.Token = t.Name;
                                x.Symbol = t.Symbol;
                                x.TokenImageURL = t.ImageURL;
                                x.TokenID = t.TokenID;

                                var coin = db.tblM_Coin.Where(p => p.Symbol == t.Coin).FirstOrDefault();
                                x.CoinID = coin.CoinID;
                                mpa = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == x.MerchantID && p.CoinID == x.CoinID && p.isToken == 1 && p.TokenID == x.TokenID).FirstOrDefault();
                                x.VendorName = "Fireblocks";
                                x.VendorAssetID = t.FireblocksID;
                            }
                        }
                        else
                        {
                            // Reached only for a token balance on a chain none of the branches
                            // names; nothing has been saved yet.
                            op.Status = "failed";
                            op.Message = "Token is not found";
                            return op;
                        }
                    }
                    else
                    {
                        // Native-coin balance: symbol, network and CoinID come straight from the
                        // coin row.
                        x.Symbol = ch.Symbol;
                        x.NetworkType = ch.Network;
                        x.Currency = ch.Symbol;
                        x.CoinID = ch.CoinID;
                        x.isToken = 0;

                        // The threshold row is the merchant's non-token row for that coin.
                        mpa = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == x.MerchantID && p.CoinID == x.CoinID && p.isToken == 0).FirstOrDefault();
                    }

                    // Commission is fixed at 0 %, so Commision is 0 and Total equals Amount; e.g.
                    // Amount 150 gives Commision 0 and Total 150. A non-zero percentage would make
                    // Total smaller than Amount. Deductions and refunds use Total, while the
                    // balance check compares Amount.
                    x.CommisionInPercentage = 0.0;
                    x.Commision = Convert.ToDecimal(x.CommisionInPercentage / 100) * x.Amount;
                    x.GasFee = 0;
                    x.Total = x.Amount - x.Commision - x.GasFee;
                    x.isActive = 1;
                    x.isTransferred = 0;
                    x.Status = "created";
                    x.DateCreated = DateTime.Now;
                    x.isTransferred = 0;
                    // Amounts at or above TransferThreshold need approval. With a threshold of
                    // 1000, an Amount of 1000 or 1200 sets isNeedApproval 1 and keeps 'created'.
                    // An Amount of 999 sets 0 and is sent right after insert.
                    if (mpa != null)
                    {
                        if(x.Amount >= mpa.TransferThreshold)
                        {
                            x.Status = "created";
                            x.isNeedApproval = 1;
                        }
                        else
                        {
                            x.isNeedApproval = 0;
                        }
                    }
                    else
                    {
                        // A missing threshold row stops creation before anything is numbered or
                        // saved.
                        op.Status = "failed";
                        op.Message = "Threshold is not found";
                        return op;
                    }
                    // Within one process, the lock makes reading and bumping the counter and
                    // inserting a single step, so two creations can't build the same TransferID.
                    // Here the send and the deduction also stay inside the lock.
                    lock (Common.saveLock)
                    {
                        // Counter row 3 supplies the running number; its new value is saved
                        // together with the new transfer by the SaveChanges below.
                        var sc = db.tblM_Setting_Counter.Where(p => p.ID == 3).FirstOrDefault();
                        sc.Value = sc.Value + 1;
                        // The TransferID is 'QRT-TRF-', today's date as yyyyMMdd, '-', and the
                        // counter padded to seven digits. A counter of 41 becomes 42 and ends the
                        // ID in '-0000042'. Nothing here resets the counter per day.
                        x.TransferID = "QRT-TRF-"+DateTime.Today.ToString("yyyyMMdd")+"-"+sc.Value.Value.ToString("0000000");
                        x.CreatedBy = uid;
                        // A fresh GUID per transfer. getTransferByPartner searches by it, and the
                        // LiminalService requests send it as sequenceId.
                        x.PartnerReferenceID = Guid.NewGuid().ToString();

                        db.tblT_Transfer.Add(x);
                        // The transfer is stored before the balance check, so a short balance
                        // still leaves a row with a TransferID that retryTransfer can pick up.
                        db.SaveChanges();
                        // Reload re-reads the balance from the database instead of the value
                        // loaded at the start, so the check sees deductions saved since then.
                        db.Entry(bal).Reload();
                        // Short balance: the status becomes 'pending' with a message, and nothing
                        // is sent or deducted. retryTransfer later checks again, deducts, and
                        // sends or re-queues the transfer.
                        if (bal.Balance < x.Amount)
                        {
                            var t1 = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                            t1.Status = "pending";
                            t1.StatusMessage = "Transfer created but in pending status because your balance is not enough. Please topup your balance and re run this transfer by TransferID";
                            db.SaveChanges();

                            op.Status = "pending";
                            op.Message = x.StatusMessage;
                            // Data carries the stored view row so the caller gets the TransferID
                            // it needs for the retry.
                            op.Data = JsonConvert.SerializeObject(db.vw_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault());
                            return op;
                        }


                        // Only transfers below the threshold are sent here; those needing approval
                        // go straight to the deduction and wait for approveTransfer or
                        // cancelTransfer.
                        if (x.isNeedApproval == 0)
                        {
                            x.Status = "in progress";
                            // Request: a TRANSFER from vault account '1' to a one-time address,
                            // with the amount sent as the decimal's string and not treated as
                            // gross.
                            FBCreateTransactionRequestModel r = new FBCreateTransactionRequestModel();
                            r.operation = "TRANSFER";
                            r.externalTxId = x.TransferID;
                            r.assetId = x.VendorAssetID;
                            r.amount = x.Amount.Value.ToString(); 
                            r.treatAsGrossAmount = false;
                            r.source = new FBCreateTransactionRequestModel.Source();
                            r.source.type = "VAULT_ACCOUNT";
                            r.source.subType = "Internal";
                            r.source.id = "1";
                            r.destination = new FBCreateTransactionRequestModel.Destination();
                            r.destination.type = "ONE_TIME_ADDRESS";
                            r.destination.oneTimeAddress = new FBCreateTransactionRequestModel.OneTimeAddress();
                            r.destination.oneTimeAddress.address = x.Address;
                            // The TransferID serves as both externalTxId and destination tag,
                            // tying the outgoing transaction back to this row.
                            r.destination.oneTimeAddress.tag = r.externalTxId;
                        
                            // Any non-null result counts as accepted; null counts as failure.
                            var res = FireblocksService.transferAsset(r);

                            if (res != null)
                            {
                                // Accepted: 'in progress' with DateModified stamped and Param5 set
                                // to '1'.
                                var t1 = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                                t1.Status = "in progress";
                                t1.DateModified = DateTime.Now;
                                t1.Param5 = "1";
                                db.SaveChanges();
                            }
                            else
                            {
                                // Failure marks the transfer 'failed' and returns before the
                                // deduction, so the balance is untouched and no refund is needed.
                                var t1 = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                                t1.Status = "failed";
                                t1.DateModified = DateTime.Now;
                                db.SaveChanges();

                                op.Status = "failed";
                                op.Message = "Failed create transfer";
                                return op;
                            }
                        }
                        // Deduction for every transfer that is not pending, whether sent or
                        // awaiting approval. The balance drops by Total, and a 'Transfer' history
                        // row records the before and after. Example: a balance of 500 and a Total
                        // of 150 give BalancePrevious 500 and Balance 350.
                        var tr = db.vw_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                        var bl = db.tblM_Company_Merchant_Balance.Where(p => p.BalanceID == tr.BalanceID).FirstOrDefault();
                        tblH_User_Merchant_Balance m = new tblH_User_Merchant_Balance();
                        m.TransactionID = tr.TransferID;
                        m.CompanyID = tr.CompanyID;
                        m.MerchantID = tr.MerchantID;
                        m.BalanceID = tr.BalanceID;
                        m.Type = "Transfer";
                        m.BalancePrevious = bl.Balance;
                        m.Amount = tr.Amount;
                        m.Commision = tr.Commision;
                        m.CommisionInPercentage = tr.CommisionInPercentage;
                        m.GasFee = 0;
                        bl.Balance = bl.Balance - tr.Total;
                        m.Balance = bl.Balance;
                        m.BalanceHold = 0;
                        m.CreatedDate = DateTime.Now;

                        db.tblH_User_Merchant_Balance.Add(m);
                        // One save stores the balance change and its history row together.
                        db.SaveChanges();

                        op.Status = "success";
                        op.Message = "Success create transfer";
                        // Data is the view row read before this deduction was saved.
                        op.Data = JsonConvert.SerializeObject(tr, Formatting.None);
                    }
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "Coin is not found";
                }
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;

        }

        /// <summary>
        /// Same creation flow as createTransfer, but the immediate send goes through
        /// LiminalService. Only numbering and insert run under the lock; the balance check, send
        /// and deduction run after it. Asset resolution, the FireblocksID requirement, pricing and
        /// the threshold rule are the same as in createTransfer.
        /// </summary>
        public OutputModel createTransferLiminal(string em, tblT_Transfer x)
        {
            try
            {
                string uid = getUserId(em);
                string cid = getCompanyId(em);
                x.CreatedBy = uid;
                x.CompanyID = cid;
                // Filled only in the token branches, and read only by the token send request;
                // native coins leave them unused.
                String TokenAddress = "";
                String TokenSymbol = "";
                tblM_Company_Merchant_Payment_Availability mpa = null;

                tblM_Company_Merchant_Balance bal = db.tblM_Company_Merchant_Balance.Where(p => p.BalanceID == x.BalanceID && p.CompanyID == cid).FirstOrDefault();
                tblM_Coin ch = db.tblM_Coin.Where(p => p.CoinID == bal.CoinID && p.FireblocksID != null).FirstOrDefault();
                if (ch != null)
                {
                    x.Coin = ch.ChainName;
                    x.CoinImageURL = ch.ImageURL;
                    x.VendorName = "Fireblocks";
                    x.VendorAssetID = ch.FireblocksID;
                    if (bal.isToken == 1)
                    {
                        x.isToken = 1;
                        if (ch.ChainName.ToLower() == "ethereum")
                        {
                            var t = db.tblM_Coin_ETH_Token.Where(p => p.TokenID == bal.TokenID && p.FireblocksID != null).FirstOrDefault();
                            if (t != null)
                            {
                                x.NetworkType = t.Type;
                                x.Currency = t.Symbol;
                                x.Token = t.Name;
                                x.Symbol = t.Symbol;
                                x.TokenImageURL = t.ImageURL;
                                x.TokenID = t.TokenID;

                                var coin = db.tblM_Coin.Where(p => p.Symbol == t.Coin).FirstOrDefault();
                                x.CoinID = coin.CoinID;
                                // Token symbol and contract address are kept for the token send
                                // request below.
                                TokenSymbol = x.Symbol;
                                TokenAddress = t.Address;
                                mpa = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == x.MerchantID && p.CoinID == x.CoinID && p.isToken == 1 && p.TokenID == x.TokenID).FirstOrDefault();
                                x.VendorName = "Fireblocks";
                                x.VendorAssetID = t.FireblocksID;
                            }
                        }
                        else if (ch.ChainName.ToLower() == "binance")
                        {
                            var t = db.tblM_Coin_BSC_Token.Where(p => p.TokenID == bal.TokenID && p.FireblocksID != null).FirstOrDefault();
                            if (t != null)
                            {
                                x.NetworkType = t.Type;
                                x.Currency = t.Symbol;
                                x.Token = t.Name;
                                x.Symbol = t.Symbol;
                                x.TokenImageURL = t.ImageURL;
                                x.TokenID = t.TokenID;

                                var coin = db.tblM_Coin.Where(p => p.Symbol == t.Coin).FirstOrDefault();
                                x.CoinID = coin.CoinID;
                                TokenSymbol = x.Symbol;
                                TokenAddress = t.Address;
                                mpa = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == x.MerchantID && p.CoinID == x.CoinID && p.isToken == 1 && p.TokenID == x.TokenID).FirstOrDefault();
                                x.VendorName = "Fireblocks";
                                x.VendorAssetID = t.FireblocksID;
                            }
                        }
                        else if (ch.ChainName.ToLower() == "tron")
                        {
                            var t = db.tblM_Coin_TRON_Token.Where(p => p.TokenID == bal.TokenID && p.FireblocksID != null).FirstOrDefault();
                            if (t != null)
                            {
                                x.NetworkType = t.Type;
                                x.Currency = t.Symbol;
                                x.Token = t.Name;
                                x.Symbol = t.Symbol;
                                x.TokenImageURL = t.ImageURL;
                                x.TokenID = t.TokenID;

                                var coin = db.tblM_Coin.Where(p => p.Symbol == t.Coin).FirstOrDefault();
                                x.CoinID = coin.CoinID;
                                TokenSymbol = x.Symbol;
                                TokenAddress = t.Address;
                                mpa = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == x.MerchantID && p.CoinID == x.CoinID && p.isToken == 1 && p.TokenID == x.TokenID).FirstOrDefault();
                                x.VendorName = "Fireblocks";
                                x.VendorAssetID = t.FireblocksID;
                            }
                        }
                        else if (ch.ChainName.ToLower() == "solana")
                        {
                            var t = db.tblM_Coin_SOL_Token.Where(p => p.TokenID == bal.TokenID && p.FireblocksID != null).FirstOrDefault();
                            if (t != null)
                            {
                                x.NetworkType = t.Type;
                                x.Currency = t.Symbol;
                                x.Token = t.Name;
                                x.Symbol = t.Symbol;
                                x.TokenImageURL = t.ImageURL;
                                x.TokenID = t.TokenID;

                                var coin = db.tblM_Coin.Where(p => p.Symbol == t.Coin).FirstOrDefault();
                                x.CoinID = coin.CoinID;
                                TokenSymbol = x.Symbol;
                                TokenAddress = t.Address;
                                mpa = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == x.MerchantID && p.CoinID == x.CoinID && p.isToken == 1 && p.TokenID == x.TokenID).FirstOrDefault();
                                x.VendorName = "Fireblocks";
                                x.VendorAssetID = t.FireblocksID;
                            }
                        }
                        else
                        {
                            op.Status = "failed";
                            op.Message = "Token is not found";
                            return op;
                        }
                    }
                    else
                    {
                        x.Symbol = ch.Symbol;
                        x.NetworkType = ch.Network;
                        x.Currency = ch.Symbol;
                        x.CoinID = ch.CoinID;
                        x.isToken = 0;

                        mpa = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == x.MerchantID && p.CoinID == x.CoinID && p.isToken == 0).FirstOrDefault();
                    }

                    x.CommisionInPercentage = 0.0;
                    x.Commision = Convert.ToDecimal(x.CommisionInPercentage / 100) * x.Amount;
                    x.GasFee = 0;
                    x.Total = x.Amount - x.Commision - x.GasFee;
                    x.isActive = 1;
                    x.isTransferred = 0;
                    x.Status = "created";
                    x.DateCreated = DateTime.Now;
                    x.isTransferred = 0;
                    if (mpa != null)
                    {
                        if (x.Amount >= mpa.TransferThreshold)
                        {
                            x.Status = "created";
                            x.isNeedApproval = 1;
                        }
                        else
                        {
                            x.isNeedApproval = 0;
                        }
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Threshold is not found";
                        return op;
                    }
                    // Only the counter bump and the insert are serialized here; everything after
                    // runs outside the lock.
                    lock (Common.saveLock)
                    {
                        var sc = db.tblM_Setting_Counter.Where(p => p.ID == 3).FirstOrDefault();
                        sc.Value = sc.Value + 1;
                        x.TransferID = "QRT-TRF-"+DateTime.Today.ToString("yyyyMMdd")+"-"+sc.Value.Value.ToString("0000000");
                        x.CreatedBy = uid;
                        x.PartnerReferenceID = Guid.NewGuid().ToString();

                        db.tblT_Transfer.Add(x);
                        db.SaveChanges();
                    }
                    // Unlike createTransfer, bal is not reloaded, so this compares against the
                    // balance as read at the start of the method.
                    if (bal.Balance < x.Amount)
                    {
                        var t1 = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                        t1.Status = "pending";
                        t1.StatusMessage = "Transfer created but in pending status because your balance is not enough. Please topup your balance and re run this transfer by TransferID";
                        db.SaveChanges();

                        op.Status = "pending";
                        op.Message = x.StatusMessage;
                        op.Data = JsonConvert.SerializeObject(db.vw_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault());
                        return op;
                    }

                    // Immediate send for transfers below the threshold, by token or native-coin
                    // request depending on isToken.
                    if (x.isNeedApproval == 0)
                    {
                        x.Status = "in progress";
                        if (x.isToken == 1)
                        {
                            TransferUsingTokenRequest tur = new TransferUsingTokenRequest();
                            tur.wallet = new TransferUsingTokenRequest.Wallet();
                            tur.wallet.tokenOptions = new TransferUsingTokenRequest.TokenOptions();
                            tur.transactions = new TransferUsingTokenRequest.Transactions();
                            tur.transactions.recipientsData = new TransferUsingTokenRequest.RecipientsData();
                            tur.transactions.recipientsData.recipients = new List<TransferUsingTokenRequest.Recipient>();
                            // The sending wallet is the first 'Withdrawal' wallet of the
                            // transfer's CoinID. Its LiminalWalletID must convert to an Int32, or
                            // the conversion throws into the error result.
                            var lw = db.vw_Wallet.Where(p => p.CoinID == x.CoinID && p.Type == "Withdrawal").FirstOrDefault();
                            tur.wallet.allToken = true;
                            tur.wallet.walletId = Convert.ToInt32(lw.LiminalWalletID);
                            tur.wallet.coin = lw.Coin;
                            tur.wallet.tokenOptions.tokenName = TokenSymbol;
                            tur.wallet.tokenOptions.tokenAddress = TokenAddress;
                            // PartnerReferenceID becomes sequenceId, and the single recipient
                            // receives the full Amount at the destination address.
                            tur.transactions.recipientsData.sequenceId = x.PartnerReferenceID;
                            TransferUsingTokenRequest.Recipient re = new TransferUsingTokenRequest.Recipient();
                            re.amount = x.Amount.Value;
                            re.address = x.Address;
                            tur.transactions.recipientsData.recipients.Add(re);

                            var res = LiminalService.transferToken(tur);

                            // Success needs a non-null response with success true.
                            if (res != null && res.success)
                            {
                                if (res.success)
                                {
                                    var t1 = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                                    t1.Status = "in progress";
                                    t1.DateModified = DateTime.Now;
                                    // Param1, Param2, Param3 and Param5 keep the response's block
                                    // number, sending address, identifier and wallet ID.
                                    t1.Param1 = res.data.blockNumber.ToString();
                                    t1.Param2 = res.data.fromAddress;
                                    t1.Param3 = res.data.identifier;
                                    t1.Param5 = res.data.walletid;
                                    db.SaveChanges();
                                }
                            }
                            else
                            {
                                // Failed send: status 'failed' and a return before the deduction,
                                // so the balance is untouched.
                                var t1 = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                                t1.Status = "failed";
                                t1.DateModified = DateTime.Now;
                                db.SaveChanges();

                                op.Status = "failed";
                                op.Message = "Failed create transfer";
                                return op;
                            }
                        }
                        else
                        {

                            // Native-coin request: same wallet, sequenceId and recipient setup as
                            // the token request, without token options.
                            TransferUsingCoinRequest tur = new TransferUsingCoinRequest();
                            tur.wallet = new TransferUsingCoinRequest.Wallet();
                            tur.transactions = new TransferUsingCoinRequest.Transactions();
                            tur.transactions.recipientsData = new TransferUsingCoinRequest.RecipientsData();
                            tur.transactions.recipientsData.recipients = new List<TransferUsingCoinRequest.Recipient>();
                            var lw = db.vw_Wallet.Where(p => p.CoinID == x.CoinID && p.Type == "Withdrawal").FirstOrDefault();
                            tur.wallet.allToken = true;
                            tur.wallet.walletId = Convert.ToInt32(lw.LiminalWalletID);
                            tur.wallet.coin = lw.Coin;
                            tur.transactions.recipientsData.sequenceId = x.PartnerReferenceID;
                            TransferUsingCoinRequest.Recipient re = new TransferUsingCoinRequest.Recipient();
                            re.amount = x.Amount.Value;
                            re.address = x.Address;
                            tur.transactions.recipientsData.recipients.Add(re);

                            // Handled exactly like the token response: 'in progress' with Param
                            // fields on success, 'failed' without deduction otherwise.
                            var res = LiminalService.transferCoin(tur);
                            if (res != null && res.success)
                            {
                                if (res.success)
                                {
                                    var t1 = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                                    t1.Status = "in progress";
                                    t1.DateModified = DateTime.Now;
                                    t1.Param1 = res.data.blockNumber.ToString();
                                    t1.Param2 = res.data.fromAddress;
                                    t1.Param3 = res.data.identifier;
                                    t1.Param5 = res.data.walletid;
                                    db.SaveChanges();
                                }
                            }
                            else
                            {
                                var t1 = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                                t1.Status = "failed";
                                t1.DateModified = DateTime.Now;
                                db.SaveChanges();

                                op.Status = "failed";
                                op.Message = "Failed create transfer";
                                return op;
                            }
                        }
                    }
                    // Deduction and 'Transfer' history row as in createTransfer, reached for sent
                    // transfers and for those awaiting approval.
                    var tr = db.vw_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                    var bl = db.tblM_Company_Merchant_Balance.Where(p => p.BalanceID == tr.BalanceID).FirstOrDefault();
                    tblH_User_Merchant_Balance m = new tblH_User_Merchant_Balance();
                    m.TransactionID = tr.TransferID;
                    m.CompanyID = tr.CompanyID;
                    m.MerchantID = tr.MerchantID;
                    m.BalanceID = tr.BalanceID;
                    m.Type = "Transfer";
                    m.BalancePrevious = bl.Balance;
                    m.Amount = tr.Amount;
                    m.Commision = tr.Commision;
                    m.CommisionInPercentage = tr.CommisionInPercentage;
                    m.GasFee = 0;
                    bl.Balance = bl.Balance - tr.Total;
                    m.Balance = bl.Balance;
                    m.BalanceHold = 0;
                    m.CreatedDate = DateTime.Now;

                    db.tblH_User_Merchant_Balance.Add(m);
                    db.SaveChanges();

                    op.Status = "success";
                    op.Message = "Success create transfer";
                    op.Data = JsonConvert.SerializeObject(tr, Formatting.None);
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "Coin is not found";
                }
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;

        }

        /// <summary>
        /// Approves a 'created' transfer that needs approval and sends it through LiminalService.
        /// Its Total was already deducted at creation or retry, so a failed send refunds it through
        /// refundTransfer. Only the Admin, Approver and Owner roles may approve; other states, or
        /// transfers not needing approval, are refused without change.
        /// </summary>
        public OutputModel approveTransfer(string em, tblT_Transfer x)
        {
            try
            {
                string uid = getUserId(em);
                string cid = getCompanyId(em);
                // Matched on company, merchant and TransferID and loaded from the table, not the
                // view, so status changes can be saved.
                var data = db.tblT_Transfer.Where(p => p.CompanyID == cid && p.MerchantID == x.MerchantID && p.TransferID == x.TransferID).FirstOrDefault();
                if (data != null)
                {
                    if (data.Status == "created")
                    {
                        if (data.isNeedApproval == 1)
                        {
                            // The role comes from the approving user's row in vw_User; a missing
                            // row throws into the error result.
                            var us = db.vw_User.Where(p => p.UserID == uid).FirstOrDefault();
                            if (us.Role == "Admin" || us.Role == "Approver"|| us.Role == "Owner")
                            {
                                // 'approved' is saved before the send. If the send call throws,
                                // the catch returns an error and the row stays 'approved' without
                                // a refund.
                                data.Status = "approved";
                                data.DateModified = DateTime.Now;
                                data.DateApproved = data.DateModified;
                                data.ApprovedBy = uid;
                                db.SaveChanges();

                                String TokenAddress = "";
                                String TokenSymbol = "";
                                // Token transfer: the token's symbol and contract address come
                                // from the token table of the coin's chain, and six chain names
                                // are checked. For any other chain both stay at their initial
                                // values and the request is still sent.
                                if (data.isToken == 1)
                                {
                                    TransferUsingTokenRequest tur = new TransferUsingTokenRequest();
                                    tur.wallet = new TransferUsingTokenRequest.Wallet();
                                    tur.wallet.tokenOptions = new TransferUsingTokenRequest.TokenOptions();
                                    tur.transactions = new TransferUsingTokenRequest.Transactions();
                                    tur.transactions.recipientsData = new TransferUsingTokenRequest.RecipientsData();
                                    tur.transactions.recipientsData.recipients = new List<TransferUsingTokenRequest.Recipient>();
                                    // The coin row of the stored CoinID supplies the chain name.
                                    var Coin = db.tblM_Coin.Where(p => p.CoinID == data.CoinID).FirstOrDefault();
                                    if (Coin.ChainName.ToLower() == "ethereum")
                                    {
                                        var t = db.tblM_Coin_ETH_Token.Where(p => p.TokenID == data.TokenID).FirstOrDefault();
                                        if (t != null)
                                        {
                                            // For this chain the symbol is taken from the transfer
                                            // row, for the others from the token row.
                                            TokenSymbol = data.Symbol;
                                            TokenAddress = t.Address;
                                        }
                                    }
                                    if (Coin.ChainName.ToLower() == "binance")
                                    {
                                        var t = db.tblM_Coin_BSC_Token.Where(p => p.TokenID == data.TokenID).FirstOrDefault();
                                        if (t != null)
                                        {
                                            TokenSymbol = t.Symbol;
                                            TokenAddress = t.Address;
                                        }
                                    }
                                    if (Coin.ChainName.ToLower() == "tron")
                                    {
                                        var t = db.tblM_Coin_TRON_Token.Where(p => p.TokenID == data.TokenID).FirstOrDefault();
                                        if (t != null)
                                        {
                                            TokenSymbol = t.Symbol;
                                            TokenAddress = t.Address;
                                        }
                                    }
                                    if (Coin.ChainName.ToLower() == "solana")
                                    {
                                        var t = db.tblM_Coin_SOL_Token.Where(p => p.TokenID == data.TokenID).FirstOrDefault();
                                        if (t != null)
                                        {
                                            TokenSymbol = t.Symbol;
                                            TokenAddress = t.Address;
                                        }
                                    }
                                    if (Coin.ChainName.ToLower() == "cardano")
                                    {
                                        var t = db.tblM_Coin_CARDANO_Token.Where(p => p.TokenID == data.TokenID).FirstOrDefault();
                                        if (t != null)
                                        {
                                            TokenSymbol = t.Symbol;
                                            TokenAddress = t.Address;
                                        }
                                    }
                                    if (Coin.ChainName.ToLower() == "polygon")
                                    {
                                        var t = db.tblM_Coin_POLYGON_Token.Where(p => p.TokenID == data.TokenID).FirstOrDefault();
                                        if (t != null)
                                        {
                                            TokenSymbol = t.Symbol;
                                            TokenAddress = t.Address;
                                        }
                                    }
                                    // Sending wallet: the first 'Withdrawal' wallet for the
                                    // CoinID, as in createTransferLiminal.
                                    var lw = db.vw_Wallet.Where(p => p.CoinID == data.CoinID && p.Type == "Withdrawal").FirstOrDefault();
                                    tur.wallet.allToken = true;
                                    tur.wallet.walletId = Convert.ToInt32(lw.LiminalWalletID);
                                    tur.wallet.coin = lw.Coin;
                                    tur.wallet.tokenOptions.tokenName = TokenSymbol;
                                    tur.wallet.tokenOptions.tokenAddress = TokenAddress;
                                    tur.transactions.recipientsData.sequenceId = data.PartnerReferenceID;
                                    TransferUsingTokenRequest.Recipient re = new TransferUsingTokenRequest.Recipient();
                                    // The recipient receives the stored Amount, which equals Total
                                    // at the fixed 0 % commission.
                                    re.amount = data.Amount.Value;
                                    re.address = data.Address;
                                    tur.transactions.recipientsData.recipients.Add(re);

                                    var res = LiminalService.transferToken(tur);

                                    // Success sets 'in progress' and stores the response's block
                                    // number, sending address, identifier and wallet ID in Param1
                                    // to Param3 and Param5.
                                    if (res != null && res.success)
                                    {
                                        if (res.success)
                                        {
                                            var t1 = db.tblT_Transfer.Where(p => p.TransferID == data.TransferID).FirstOrDefault();
                                            t1.Status = "in progress";
                                            t1.DateModified = DateTime.Now;
                                            t1.Param1 = res.data.blockNumber.ToString();
                                            t1.Param2 = res.data.fromAddress;
                                            t1.Param3 = res.data.identifier;
                                            t1.Param5 = res.data.walletid;
                                            db.SaveChanges();
                                        }
                                    }
                                    else
                                    {
                                        // Failure marks the transfer 'failed' and refunds its
                                        // Total in the same SaveChanges, undoing the deduction
                                        // made when it was created or retried.
                                        var t1 = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                                        t1.Status = "failed";
                                        t1.DateModified = DateTime.Now;
                                        refundTransfer(t1);
                                        db.SaveChanges();

                                        op.Status = "failed";
                                        op.Message = "Failed create transfer";
                                        return op;
                                    }
                                }
                                else
                                {

                                    // Native-coin approval: same wallet and recipient setup, no
                                    // token options.
                                    TransferUsingCoinRequest tur = new TransferUsingCoinRequest();
                                    tur.wallet = new TransferUsingCoinRequest.Wallet();
                                    tur.transactions = new TransferUsingCoinRequest.Transactions();
                                    tur.transactions.recipientsData = new TransferUsingCoinRequest.RecipientsData();
                                    tur.transactions.recipientsData.recipients = new List<TransferUsingCoinRequest.Recipient>();
                                    var lw = db.vw_Wallet.Where(p => p.CoinID == data.CoinID && p.Type == "Withdrawal").FirstOrDefault();
                                    tur.wallet.allToken = true;
                                    tur.wallet.walletId = Convert.ToInt32(lw.LiminalWalletID);
                                    tur.wallet.coin = lw.Coin;
                                    tur.transactions.recipientsData.sequenceId = data.PartnerReferenceID;
                                    TransferUsingCoinRequest.Recipient re = new TransferUsingCoinRequest.Recipient();
                                    re.amount = data.Amount.Value;
                                    re.address = data.Address;
                                    tur.transactions.recipientsData.recipients.Add(re);

                                    var res = LiminalService.transferCoin(tur);
                                    if (res != null && res.success)
                                    {
                                        if (res.success)
                                        {
                                            var t1 = db.tblT_Transfer.Where(p => p.TransferID == data.TransferID).FirstOrDefault();
                                            t1.Status = "in progress";
                                            t1.DateModified = DateTime.Now;
                                            t1.Param1 = res.data.blockNumber.ToString();
                                            t1.Param2 = res.data.fromAddress;
                                            t1.Param3 = res.data.identifier;
                                            t1.Param5 = res.data.walletid;
                                            db.SaveChanges();
                                        }
                                    }
                                    else
                                    {
                                        // As with tokens, a failed coin send ends 'failed' with
                                        // the Total refunded.
                                        var t1 = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                                        t1.Status = "failed";
                                        t1.DateModified = DateTime.Now;
                                        refundTransfer(t1);
                                        db.SaveChanges();

                                        op.Status = "failed";
                                        op.Message = "Failed create transfer";
                                        return op;
                                    }
                                }

                                // Reached only after a successful send; it returns the view row
                                // showing 'in progress'.
                                var tr = db.vw_Transfer.Where(p => p.TransferID == data.TransferID).FirstOrDefault();
                                op.Status = "success";
                                op.Message = "Success approve transfer request";
                                op.Data = JsonConvert.SerializeObject(tr, Formatting.None);

                            }
                            else
                            {
                                // Other roles leave the transfer untouched in 'created'.
                                op.Status = "failed";
                                op.Message = "You have no authorize to approve this request";
                            }
                        }
                        else
                        {
                            // Reached when the transfer is 'created' but isNeedApproval is not 1.
                            op.Status = "failed";
                            op.Message = "Failed approve transfer request because the status is not created anymore";
                        }
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Failed approve transfer request because the status is not created anymore";
                    }
                }
                else
                {
                    // No transfer with this ID exists for the company and merchant.
                    op.Status = "failed";
                    op.Message = "Payment ID is not found";
                }
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;

        }

        /// <summary>
        /// Re-runs a 'pending' transfer once the balance covers its Amount. Without an approval
        /// need, it is marked approved by the caller, sent through LiminalService and then
        /// deducted. With an approval need, it goes back to 'created' and is deducted, waiting for
        /// approveTransfer or cancelTransfer. Pending transfers were never deducted at creation, so
        /// this is where the balance drops.
        /// </summary>
        public OutputModel retryTransfer(string em, tblT_Transfer x)
        {
            try
            {
                string uid = getUserId(em);
                string cid = getCompanyId(em);
                var data = db.tblT_Transfer.Where(p => p.CompanyID == cid && p.MerchantID == x.MerchantID && p.TransferID == x.TransferID).FirstOrDefault();
                if (data != null)
                {
                    if (data.Status == "pending")
                    {
                        // Reads the balance fresh from the database; a missing balance row throws
                        // into the error result.
                        var bal = db.tblM_Company_Merchant_Balance.Where(p => p.BalanceID == data.BalanceID).FirstOrDefault().Balance;

                        // Example: a balance of 100 against an Amount of 150 leaves the transfer
                        // pending and answers 'failed'; a balance of 150 lets it proceed.
                        if (bal < data.Amount)
                        {
                            op.Status = "failed";
                            op.Message = "Your balance still not enough to retry transfer";
                            op.Data = JsonConvert.SerializeObject(db.vw_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault());
                            return op;
                        }

                        if (data.isNeedApproval == 0)
                        {
                            // The retrying user is recorded as approver, since transfers below the
                            // threshold need no separate approval.
                            data.Status = "approved";
                            data.DateModified = DateTime.Now;
                            data.DateApproved = data.DateModified;
                            data.ApprovedBy = uid;
                            db.SaveChanges();

                            String TokenAddress = "";
                            String TokenSymbol = "";
                            // Token and coin requests are built exactly as in approveTransfer,
                            // from the stored transfer fields.
                            if (data.isToken == 1)
                            {
                                TransferUsingTokenRequest tur = new TransferUsingTokenRequest();
                                tur.wallet = new TransferUsingTokenRequest.Wallet();
                                tur.wallet.tokenOptions = new TransferUsingTokenRequest.TokenOptions();
                                tur.transactions = new TransferUsingTokenRequest.Transactions();
                                tur.transactions.recipientsData = new TransferUsingTokenRequest.RecipientsData();
                                tur.transactions.recipientsData.recipients = new List<TransferUsingTokenRequest.Recipient>();
                                var Coin = db.tblM_Coin.Where(p => p.CoinID == data.CoinID).FirstOrDefault();
                                if (Coin.ChainName.ToLower() == "ethereum")
                                {
                                    var t = db.tblM_Coin_ETH_Token.Where(p => p.TokenID == data.TokenID).FirstOrDefault();
                                    if (t != null)
                                    {
                                        TokenSymbol = data.Symbol;
                                        TokenAddress = t.Address;
                                    }
                                }
                                if (Coin.ChainName.ToLower() == "binance")
                                {
                                    var t = db.tblM_Coin_BSC_Token.Where(p => p.TokenID == data.TokenID).FirstOrDefault();
                                    if (t != null)
                                    {
                                        TokenSymbol = t.Symbol;
                                        TokenAddress = t.Address;
                                    }
                                }
                                if (Coin.ChainName.ToLower() == "tron")
                                {
                                    var t = db.tblM_Coin_TRON_Token.Where(p => p.TokenID == data.TokenID).FirstOrDefault();
                                    if (t != null)
                                    {
                                        TokenSymbol = t.Symbol;
                                        TokenAddress = t.Address;
                                    }
                                }
                                if (Coin.ChainName.ToLower() == "solana")
                                {
                                    var t = db.tblM_Coin_SOL_Token.Where(p => p.TokenID == data.TokenID).FirstOrDefault();
                                    if (t != null)
                                    {
                                        TokenSymbol = t.Symbol;
                                        TokenAddress = t.Address;
                                    }
                                }
                                if (Coin.ChainName.ToLower() == "cardano")
                                {
                                    var t = db.tblM_Coin_CARDANO_Token.Where(p => p.TokenID == data.TokenID).FirstOrDefault();
                                    if (t != null)
                                    {
                                        TokenSymbol = t.Symbol;
                                        TokenAddress = t.Address;
                                    }
                                }
                                if (Coin.ChainName.ToLower() == "polygon")
                                {
                                    var t = db.tblM_Coin_POLYGON_Token.Where(p => p.TokenID == data.TokenID).FirstOrDefault();
                                    if (t != null)
                                    {
                                        TokenSymbol = t.Symbol;
                                        TokenAddress = t.Address;
                                    }
                                }
                                // Sending wallet: the first 'Withdrawal' wallet for the CoinID;
                                // its LiminalWalletID must convert to an Int32.
                                var lw = db.vw_Wallet.Where(p => p.CoinID == data.CoinID && p.Type == "Withdrawal").FirstOrDefault();
                                tur.wallet.allToken = true;
                                tur.wallet.walletId = Convert.ToInt32(lw.LiminalWalletID);
                                tur.wallet.coin = lw.Coin;
                                tur.wallet.tokenOptions.tokenName = TokenSymbol;
                                tur.wallet.tokenOptions.tokenAddress = TokenAddress;
                                tur.transactions.recipientsData.sequenceId = data.PartnerReferenceID;
                                TransferUsingTokenRequest.Recipient re = new TransferUsingTokenRequest.Recipient();
                                re.amount = data.Amount.Value;
                                re.address = data.Address;
                                tur.transactions.recipientsData.recipients.Add(re);

                                // Success sets 'in progress' with the Param fields; a null or
                                // unsuccessful response goes to the failure branch.
                                var res = LiminalService.transferToken(tur);

                                if(res != null && res.success)
                                {
                                    if (res.success)
                                    {
                                        var t1 = db.tblT_Transfer.Where(p => p.TransferID == data.TransferID).FirstOrDefault();
                                        t1.Status = "in progress";
                                        t1.DateModified = DateTime.Now;
                                        t1.Param1 = res.data.blockNumber.ToString();
                                        t1.Param2 = res.data.fromAddress;
                                        t1.Param3 = res.data.identifier;
                                        t1.Param5 = res.data.walletid;
                                        db.SaveChanges();
                                    }
                                }
                                else
                                {
                                    // No refund is needed because the deduction only follows a
                                    // successful send. The transfer ends 'failed', not 'pending',
                                    // so it cannot be retried again.
                                    var t1 = db.tblT_Transfer.Where(p => p.TransferID == data.TransferID).FirstOrDefault();
                                    t1.Status = "failed";
                                    t1.DateModified = DateTime.Now;
                                    db.SaveChanges();

                                    op.Status = "failed";
                                    op.Message = "Failed retry transfer";
                                    return op;
                                }
                            }
                            else
                            {

                                TransferUsingCoinRequest tur = new TransferUsingCoinRequest();
                                tur.wallet = new TransferUsingCoinRequest.Wallet();
                                tur.transactions = new TransferUsingCoinRequest.Transactions();
                                tur.transactions.recipientsData = new TransferUsingCoinRequest.RecipientsData();
                                tur.transactions.recipientsData.recipients = new List<TransferUsingCoinRequest.Recipient>();
                                var lw = db.vw_Wallet.Where(p => p.CoinID == data.CoinID && p.Type == "Withdrawal").FirstOrDefault();
                                tur.wallet.allToken = true;
                                tur.wallet.walletId = Convert.ToInt32(lw.LiminalWalletID);
                                tur.wallet.coin = lw.Coin;
                                tur.transactions.recipientsData.sequenceId = data.PartnerReferenceID;
                                TransferUsingCoinRequest.Recipient re = new TransferUsingCoinRequest.Recipient();
                                re.amount = data.Amount.Value;
                                re.address = data.Address;
                                tur.transactions.recipientsData.recipients.Add(re);

                                // Native-coin send, handled like the token response above.
                                var res = LiminalService.transferCoin(tur);
                                if(res != null && res.success)
                                {
                                    if (res.success)
                                    {
                                        var t1 = db.tblT_Transfer.Where(p => p.TransferID == data.TransferID).FirstOrDefault();
                                        t1.Status = "in progress";
                                        t1.DateModified = DateTime.Now;
                                        t1.Param1 = res.data.blockNumber.ToString();
                                        t1.Param2 = res.data.fromAddress;
                                        t1.Param3 = res.data.identifier;
                                        t1.Param5 = res.data.walletid;
                                        db.SaveChanges();
                                    }
                                }
                                else
                                {
                                    // Same as the token failure: 'failed', nothing deducted, no
                                    // further retry possible.
                                    var t1 = db.tblT_Transfer.Where(p => p.TransferID == data.TransferID).FirstOrDefault();
                                    t1.Status = "failed";
                                    t1.DateModified = DateTime.Now;
                                    db.SaveChanges();

                                    op.Status = "failed";
                                    op.Message = "Failed retry transfer";
                                    return op;
                                }
                            }

                        }
                        else
                        {
                            // Approval still needed: back to 'created' so that approveTransfer or
                            // cancelTransfer will accept it.
                            data.Status = "created";
                            db.SaveChanges();
                        }

                        // Deduction and 'Transfer' history row for both outcomes, so a later
                        // cancelTransfer or failed approval refunds exactly this Total.
                        var q = db.vw_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                        var bl = db.tblM_Company_Merchant_Balance.Where(p => p.BalanceID == q.BalanceID).FirstOrDefault();
                        tblH_User_Merchant_Balance m = new tblH_User_Merchant_Balance();
                        m.TransactionID = q.TransferID;
                        m.CompanyID = q.CompanyID;
                        m.MerchantID = q.MerchantID;
                        m.BalanceID = q.BalanceID;
                        m.Type = "Transfer";
                        m.BalancePrevious = bl.Balance;
                        m.Amount = q.Amount;
                        m.Commision = q.Commision;
                        m.CommisionInPercentage = q.CommisionInPercentage;
                        m.GasFee = 0;
                        // Example: a balance of 300 and a Total of 150 give BalancePrevious 300
                        // and Balance 150.
                        bl.Balance = bl.Balance - q.Total;
                        m.Balance = bl.Balance;
                        m.BalanceHold = 0;
                        m.CreatedDate = DateTime.Now;

                        db.tblH_User_Merchant_Balance.Add(m);
                        db.SaveChanges();

                        var tr = db.vw_Transfer.Where(p => p.TransferID == data.TransferID).FirstOrDefault();
                        op.Status = "success";
                        // The message tells the caller whether the transfer is already sent or
                        // still awaits approval.
                        op.Message = data.isNeedApproval == 0 ? "Success retry transfer" : "Success retry transfer then still need approval to release it.";
                        op.Data = JsonConvert.SerializeObject(tr, Formatting.None);
                    }
                    else
                    {
                        // Only 'pending' transfers can be retried; created, in-progress, approved,
                        // failed or cancelled ones are refused unchanged.
                        op.Status = "failed";
                        op.Message = "Failed retry transfer request because the status is not pending anymore";
                    }
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "Payment ID is not found";
                }
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;

        }

        /// <summary>
        /// Cancels a transfer still in 'created', marking it inactive and returning its Total with
        /// a 'Transfer Cancelled' history row, the same entries refundTransfer writes. In every
        /// creating path shown, a transfer left in 'created' has already had its Total deducted,
        /// which this refund gives back. Transfers in any other status are refused.
        /// </summary>
        public OutputModel cancelTransfer(string em, tblT_Transfer x)
        {
            try
            {
                string uid = getUserId(em);
                string cid = getCompanyId(em);
                var data = db.tblT_Transfer.Where(p => p.CompanyID == cid && p.MerchantID == x.MerchantID && p.TransferID == x.TransferID).FirstOrDefault();
                if (data != null)
                {
                    if (data.Status == "created")
                    {
                        // Status and isActive are saved first, and the refund follows in a second
                        // save.
                        data.Status = "cancelled";
                        data.DateModified = DateTime.Now;
                        data.isActive = 0;

                        db.SaveChanges();

                        // Re-reads the transfer through the view to get the BalanceID and amounts
                        // that the refund uses.
                        var q = db.vw_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                        var bl = db.tblM_Company_Merchant_Balance.Where(p => p.BalanceID == q.BalanceID).FirstOrDefault();
                        tblH_User_Merchant_Balance m = new tblH_User_Merchant_Balance();
                        m.TransactionID = q.TransferID;
                        m.CompanyID = q.CompanyID;
                        m.MerchantID = q.MerchantID;
                        m.BalanceID = q.BalanceID;
                        m.Type = "Transfer Cancelled";
                        m.BalancePrevious = bl.Balance;
                        m.Amount = q.Amount;
                        m.Commision = q.Commision;
                        m.CommisionInPercentage = q.CommisionInPercentage;
                        m.GasFee = 0;
                        // Example: a balance of 350 and a Total of 150 give BalancePrevious 350
                        // and Balance 500.
                        bl.Balance = bl.Balance + q.Total;
                        m.Balance = bl.Balance;
                        m.BalanceHold = 0;
                        m.CreatedDate = DateTime.Now;

                        db.tblH_User_Merchant_Balance.Add(m);
                        db.SaveChanges();

                        // Returns the view row re-read after both saves, now showing 'cancelled'.
                        var t = db.vw_Transfer.Where(p => p.TransferID == data.TransferID).FirstOrDefault();
                        op.Status = "success";
                        op.Message = "Success cancel transfer request";
                        op.Data = JsonConvert.SerializeObject(t, Formatting.None);
                    }
                    else
                    {
                        op.Status = "failed";
                        // Pending, in-progress, approved, failed and already cancelled transfers
                        // are left untouched.
                        op.Message = "Failed cancel transfer request because the status is not created anymore";
                    }
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "Payment ID is not found";
                }
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;

        }
    }
}
