/*
 * Handles a company user's withdrawals from merchant balances. It lists and reads withdrawals,
 * balances and payout addresses, and it creates, approves or cancels withdrawals. Each public
 * method finds the caller's company from the email and limits its queries to that company. It then
 * writes Status, Message and, where there is one, serialized Data into the instance's single
 * OutputModel and returns it, and any exception becomes status "error". A created withdrawal takes
 * its Amount off the balance at once and writes a history row. Approving it sends the net Total to
 * Fireblocks; cancelling it while still "created" gives the Amount back.
 */
using Newtonsoft.Json;
using PribeTec.INT.Model.Fireblocks.Transaction;
using PribeTec.INT.Model.Service;
using PribeTec.INT.Script.Gateway.Crypto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace PribeTec.INT.Script.Service.App.v1
{
    public class WithdrawV1Service : IWithdrawV1Service
    {
        /// <summary>
        /// Entity context built once per service instance; every query and SaveChanges in this
        /// class goes through it, so rows loaded earlier in a method are the tracked objects a
        /// later SaveChanges writes.
        /// </summary>
        DBEntities db;
        /// <summary>
        /// The one result object that every public method fills and returns; callers read Status,
        /// Message and Data from it, and Data is set only on paths that serialize a result.
        /// </summary>
        OutputModel op;

        /// <summary>
        /// Opens the entity context with the connection string from KeyModel; nothing is queried
        /// until a method runs.
        /// </summary>
        public WithdrawV1Service()
        {
            db = new DBEntities(Model.KeyModel.DB_CONNECTION_STRING);
            op = new OutputModel();
        }

        /// <summary>
        /// Returns the UserID of the first user with this email; if none matches, FirstOrDefault
        /// yields null and the property read throws, which each caller's catch reports as status
        /// "error" with the exception message.
        /// </summary>
        private string getUserId(string em)
        {
            return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().UserID;
        }

        /// <summary>
        /// Same lookup as getUserId but returns CompanyID; every query below filters on this id, so
        /// a caller only reaches rows of their own company.
        /// </summary>
        private string getCompanyId(string em)
        {
            return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().CompanyID;
        }
        public void viewWithdrawal(vw_Withdraw r)
        {
        }

        /// <summary>
        /// Resolves the caller's company and hands a company-filtered view query to list, which
        /// fills op; lookup or query exceptions land in the catch.
        /// </summary>
        public OutputModel getWithdrawalFilter(string em, TransactionFilterModel fil)
        {
            try
            {
                var uid = getUserId(em);
                var cid = getCompanyId(em);
                list(op, db.vw_Withdraw.Where(p => p.CompanyID == cid), fil);
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// The withdrawal list and detail bodies are shared with Admin TransactionV1Service: src is
        /// the caller's company here and every company there.
        /// </summary>
        internal static void list(OutputModel op, IQueryable<vw_Withdraw> src, TransactionFilterModel fil)
        {
            // Sorts oldest first and materializes before filtering, so the MerchantID and Status
            // filters below run in memory over every row of src.
            List<vw_Withdraw> depo = src.OrderBy(p => p.DateCreated).ToList();
            if (fil.MerchantID != "all")
            {
                // The literal "all" turns a filter off; for example MerchantID "all" with Status
                // "created" keeps the rows of every merchant whose Status is "created".
                depo = depo.Where(p => p.MerchantID == fil.MerchantID).ToList();
            }
            if (fil.Status != "all")
            {
                depo = depo.Where(p => p.Status == fil.Status).ToList();
            }

            op.Status = "success";
            op.Message = "Success get withdrawal list";
            // Data is the JSON of what TransactionV1Service.dated returns for the filtered rows,
            // given DateCreated as the date and the same filter model.
            op.Data = JsonConvert.SerializeObject(TransactionV1Service.dated(depo, p => p.DateCreated, fil));
        }

        /// <summary>
        /// Returns the caller's withdrawals to one AddressID, newest first; only AddressID is read
        /// from fil, and an unknown address gives an empty list with status "success".
        /// </summary>
        public OutputModel getWithdrawalByAddress(string em, tblT_Withdraw fil)
        {
            try
            {
                var uid = getUserId(em);
                var cid = getCompanyId(em);
                List<vw_Withdraw> depo = new List<vw_Withdraw>();
                depo = db.vw_Withdraw.Where(p => p.CompanyID == cid && p.AddressID == fil.AddressID).OrderByDescending(p => p.DateCreated) .ToList();

                op.Status = "success";
                op.Message = "Success get withdrawal list";
                op.Data = JsonConvert.SerializeObject(depo);
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }

        public OutputModel checkAddressByCoin(string em, vw_Company_Merchant_Address fil)
        {
            try
            {
                var uid = getUserId(em);
                var cid = getCompanyId(em);
                List<vw_Company_Merchant_Address> depo = new List<vw_Company_Merchant_Address>();
                // Matches merchant, CoinID and isTokenSupported exactly as given in the filter,
                // newest first; no match yields an empty list, not a failure.
                depo = db.vw_Company_Merchant_Address.Where(p => p.CompanyID == cid && p.MerchantID==fil.MerchantID && p.CoinID==fil.CoinID && p.isTokenSupported == fil.isTokenSupported).OrderByDescending(p => p.DateCreated).ToList();

                op.Status = "success";
                op.Message = "Success get address list";
                op.Data = JsonConvert.SerializeObject(depo);
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Resolves a balance first and derives the address filter from it, so the client only
        /// supplies MerchantID and BalanceID.
        /// </summary>
        public OutputModel checkAddressByBalance(string em, vw_Company_Merchant_Balance fil)
        {
            try
            {

                var uid = getUserId(em);
                var cid = getCompanyId(em);
                // The balance must belong to the caller's company and the given merchant;
                // otherwise the else branch reports "No balance id found".
                var balf = db.vw_Company_Merchant_Balance.Where(p => p.CompanyID == cid && p.MerchantID == fil.MerchantID && p.BalanceID == fil.BalanceID).FirstOrDefault();

                if (balf != null)
                {
                    List<vw_Company_Merchant_Address> depo = new List<vw_Company_Merchant_Address>();
                    // The balance's isToken is compared with the address's isTokenSupported; for
                    // example a balance with CoinID C and isToken 1 lists only addresses of coin C
                    // flagged isTokenSupported 1.
                    depo = db.vw_Company_Merchant_Address.Where(p => p.CompanyID == cid && p.MerchantID == fil.MerchantID && p.CoinID == balf.CoinID && p.isTokenSupported == balf.isToken).OrderByDescending(p => p.DateCreated).ToList();

                    op.Status = "success";
                    op.Message = "Success get address list";
                    op.Data = JsonConvert.SerializeObject(depo);
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "No balance id found";
                }
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }

        public OutputModel checkBalanceNotNull(string em, vw_Company_Merchant_Balance fil)
        {
            try
            {

                var uid = getUserId(em);
                var cid = getCompanyId(em);
                List<vw_Company_Merchant_Balance> depo = new List<vw_Company_Merchant_Balance>();
                // The Balance > 0 test runs in the database query, while the merchant filter below
                // runs in memory, with "all" keeping every merchant; balances 0, 5 and 12 give the
                // 12 and 5 rows, newest first.
                depo = db.vw_Company_Merchant_Balance.Where(p => p.CompanyID == cid 
                    && p.Balance>0).OrderByDescending(p => p.DateCreated).ToList();
                if (fil.MerchantID != "all")
                {
                    depo = depo.Where(p => p.MerchantID == fil.MerchantID).ToList();
                }
                op.Status = "success";
                op.Message = "Success get balance list";
                op.Data = JsonConvert.SerializeObject(depo);
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }

        public OutputModel getBalanceDetail(string em, vw_Company_Merchant_Balance fil)
        {
            try
            {

                var uid = getUserId(em);
                var cid = getCompanyId(em);
                // A balance of another company or merchant is not found; FirstOrDefault then gives
                // null, Data becomes the JSON text null and Status still reads "success".
                var depo = db.vw_Company_Merchant_Balance.Where(p => p.CompanyID == cid && p.MerchantID == fil.MerchantID && p.BalanceID == fil.BalanceID).FirstOrDefault();

                op.Status = "success";
                op.Message = "Success get balance detail";
                op.Data = JsonConvert.SerializeObject(depo);
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Builds and saves a new withdrawal from the client's row. It checks role and ownership,
        /// fills coin or token fields and fees, computes Total, assigns the next numbered
        /// WithdrawID, and deducts Amount from the balance with a history row; each rejection
        /// returns op early with status "failed".
        /// </summary>
        public OutputModel createWithdrawal(string em, tblT_Withdraw x)
        {
            try
            {
                var uid = getUserId(em);
                var cid = getCompanyId(em);

                // Replaces any CreatedBy and CompanyID sent by the client with the caller's own
                // values before anything is checked.
                x.CreatedBy = uid;
                x.CompanyID = cid;
                var userf = db.vw_User.Where(p => p.UserID == uid).FirstOrDefault();
                // Only these three roles may create; if vw_User has no row for the user, userf is
                // null and the Role read throws into the catch.
                if (userf.Role=="Admin" || userf.Role=="Signer" || userf.Role=="Owner")
                {
                    // One withdrawal at a time from the balance check to the saved deduction and counter.
                    lock (Common.saveLock)
                    {
                        // Ownership is checked on the company view before the balance row itself
                        // is loaded, so a BalanceID of another company or merchant ends as "No
                        // balance id found".
                        var balOwned = db.vw_Company_Merchant_Balance.Any(p => p.CompanyID == cid && p.MerchantID == x.MerchantID && p.BalanceID == x.BalanceID);
                        var balance = balOwned ? db.tblM_Company_Merchant_Balance.Where(p => p.BalanceID == x.BalanceID).FirstOrDefault() : null;
                        if (balance == null)
                        {
                            op.Status = "failed";
                            op.Message = "No balance id found";
                            return op;
                        }
                        // Rejects a missing or non-positive Amount and any Amount above the
                        // current balance; with balance 50, Amount 50 passes and 50.01 fails. The
                        // fee is not part of this test, because only Amount is deducted later.
                        if (x.Amount == null || x.Amount <= 0 || balance.Balance < x.Amount)
                        {
                            op.Status = "failed";
                            op.Message = "Insufficient balance";
                            return op;
                        }

                        // Only a coin with a FireblocksID qualifies; a coin without one falls to
                        // the "Coin is not found" branch at the end.
                        var coin = db.tblM_Coin.Where(p => p.CoinID == balance.CoinID && p.FireblocksID!=null).FirstOrDefault();
                        if (coin != null)
                        {

                            // These coin values are set for every withdrawal; the token branches
                            // then replace NetworkFee, VendorName and VendorAssetID with the
                            // token's own values.
                            x.Coin = coin.ChainName;
                            x.CoinImageURL = coin.ImageURL;
                            x.NetworkFee = coin.NetworkFee;
                            x.VendorName = "Fireblocks";
                            x.VendorAssetID = coin.FireblocksID;
                            // The token table is chosen by the chain name in lower case; any chain
                            // other than the four handled here fails with "Token is not found".
                            if (balance.isToken == 1)
                            {
                                x.isToken = 1;
                                if (coin.ChainName.ToLower() == "ethereum")
                                {
                                    // The token must match the balance's TokenID and carry a
                                    // FireblocksID, or the withdrawal is refused.
                                    var token = db.tblM_Coin_ETH_Token.Where(p => p.TokenID == balance.TokenID && p.FireblocksID != null).FirstOrDefault();
                                    if (token != null)
                                    {
                                        x.NetworkType = token.Type;
                                        x.Currency = token.Symbol;
                                        x.Token = token.Name;
                                        x.Symbol = token.Symbol;
                                        x.TokenImageURL = token.ImageURL;
                                        x.TokenID = token.TokenID;
                                        // CoinID becomes the coin whose Symbol equals the token's
                                        // Coin field; if none matches, tokenCoin is null and the
                                        // next line throws into the catch.
                                        var tokenCoin = db.tblM_Coin.Where(p => p.Symbol == token.Coin).FirstOrDefault();
                                        x.CoinID = tokenCoin.CoinID;
                                        x.NetworkFee = token.NetworkFee;
                                        x.VendorName = "Fireblocks";
                                        x.VendorAssetID = token.FireblocksID;
                                    }
                                    else
                                    {
                                        op.Status = "failed";
                                        op.Message = "Token is not found";
                                        return op;
                                    }
                                }
                                else if (coin.ChainName.ToLower() == "binance")
                                {
                                    // Same steps as the Ethereum branch, reading the BSC token
                                    // table.
                                    var token = db.tblM_Coin_BSC_Token.Where(p => p.TokenID == balance.TokenID && p.FireblocksID != null).FirstOrDefault();
                                    if (token != null)
                                    {
                                        x.NetworkType = token.Type;
                                        x.Currency = token.Symbol;
                                        x.Token = token.Name;
                                        x.Symbol = token.Symbol;
                                        x.TokenImageURL = token.ImageURL;
                                        x.TokenID = token.TokenID;
                                        var tokenCoin = db.tblM_Coin.Where(p => p.Symbol == token.Coin).FirstOrDefault();
                                        x.CoinID = tokenCoin.CoinID;
                                        x.NetworkFee = token.NetworkFee;
                                        x.VendorName = "Fireblocks";
                                        x.VendorAssetID = token.FireblocksID;
                                    }
                                    else
                                    {
                                        op.Status = "failed";
                                        op.Message = "Token is not found";
                                        return op;
                                    }
                                }
                                else if (coin.ChainName.ToLower() == "tron")
                                {
                                    var token = db.tblM_Coin_TRON_Token.Where(p => p.TokenID == balance.TokenID && p.FireblocksID != null).FirstOrDefault();
                                    if (token != null)
                                    {
                                        x.NetworkType = token.Type;
                                        x.Currency = token.Symbol;
                                        x.Token = token.Name;
                                        x.Symbol = token.Symbol;
                                        x.TokenImageURL = token.ImageURL;
                                        x.TokenID = token.TokenID;
                                        // Unlike the other chains, the TRON coin row is picked by
                                        // Network "TRC20" and not by the token's Coin symbol.
                                        var tokenCoin = db.tblM_Coin.Where(p => p.Network == "TRC20").FirstOrDefault();
                                        x.CoinID = tokenCoin.CoinID;
                                        x.NetworkFee = token.NetworkFee;
                                        x.VendorName = "Fireblocks";
                                        x.VendorAssetID = token.FireblocksID;
                                    }
                                    else
                                    {
                                        op.Status = "failed";
                                        op.Message = "Token is not found";
                                        return op;
                                    }
                                }
                                else if (coin.ChainName.ToLower() == "solana")
                                {
                                    //Solana - SPL
                                    var token = db.tblM_Coin_SOL_Token.Where(p => p.TokenID == balance.TokenID && p.FireblocksID != null).FirstOrDefault();
                                    // Solana tokens follow the Ethereum steps, reading the SOL
                                    // token table.
                                    if (token != null)
                                    {
                                        x.NetworkType = token.Type;
                                        x.Currency = token.Symbol;
                                        x.Token = token.Name;
                                        x.Symbol = token.Symbol;
                                        x.TokenImageURL = token.ImageURL;
                                        x.TokenID = token.TokenID;
                                        var tokenCoin = db.tblM_Coin.Where(p => p.Symbol == token.Coin).FirstOrDefault();
                                        x.CoinID = tokenCoin.CoinID;
                                        x.NetworkFee = token.NetworkFee;
                                        x.VendorName = "Fireblocks";
                                        x.VendorAssetID = token.FireblocksID;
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
                                    op.Status = "failed";
                             
                                    op.Message = "Token is not found";
                                    return op;
                                }
                            }
                            else
                            {
                                // Native coin withdrawal: symbol, network, currency and CoinID
                                // come straight from the coin row, and isToken is 0.
                                x.Symbol = coin.Symbol;
                                x.NetworkType = coin.Network;
                                x.Currency = coin.Symbol;
                                x.CoinID = coin.CoinID;
                                x.isToken = 0;
                            }

                            // Commission and gas are fixed at zero, so Total is Amount less
                            // NetworkFee; Amount 100 with NetworkFee 2.5 gives Total 97.5.
                            x.CommisionInPercentage = 0;
                            x.Commision = 0;
                            x.GasFee =0;
                            x.Total = x.Amount - x.Commision - x.GasFee - x.NetworkFee;

                            // A null operand such as an unset NetworkFee makes the nullable
                            // difference null, and this test catches it before anything is
                            // written.
                            if (x.Total == null)
                            {
                                op.Status = "failed";
                                op.Message = "Network fee of " + x.Symbol + " is not set";
                                return op;
                            }

                            // A fee above the amount gives a negative total, e.g. Amount 1 with
                            // NetworkFee 2.5 gives -1.5, which is refused; the message always ends
                            // with the symbol followed by 0.
                            if (x.Total < 0)
                            {
                                op.Status = "failed";
                                op.Message = "Your total withdrawal is less than " + x.Symbol + " " + (0);
                                return op;
                            }

                            // New withdrawals start active, untransferred and "created";
                            // approveWithdrawal and cancelWithdrawal act only on this status.
                            x.isActive = 1;
                            x.isTransferred = 0;
                            x.Status = "created";
                            x.DateCreated = DateTime.Now;
                            // Uses the same two-step ownership check as the balance, and the
                            // address row must also be active; the stored Address string replaces
                            // whatever the client sent.
                            var addressOwned = db.vw_Company_Merchant_Address.Any(p => p.CompanyID == cid && p.MerchantID == x.MerchantID && p.AddressID == x.AddressID);
                            var address = addressOwned ? db.tblM_Company_Merchant_Address.Where(p => p.AddressID == x.AddressID && p.isActive == 1).FirstOrDefault() : null;
                            if (address != null)
                            {
                                x.AddressID = address.AddressID;
                                x.Address = address.Address;
                            }
                            else
                            {

                                op.Status = "failed";
                                op.Message = "Address is not found";
                                return op;
                            }
                            // The counter row with ID 2 numbers withdrawals and is saved together
                            // with the new row; Value 41 becomes 42, giving QRT-WTD-, today's
                            // yyyyMMdd, then -0000042. A missing row makes counter null and
                            // throws.
                            var counter = db.tblM_Setting_Counter.Where(p => p.ID == 2).FirstOrDefault();
                            counter.Value = counter.Value + 1;
                            x.WithdrawID = "QRT-WTD-" + DateTime.Today.ToString("yyyyMMdd") + "-" + counter.Value.Value.ToString("0000000");
                            x.CreatedBy = uid;
                            // PartnerReferenceID starts as a fresh GUID; a successful approval
                            // replaces it with the transfer id.
                            x.PartnerReferenceID = Guid.NewGuid().ToString();
                            db.tblT_Withdraw.Add(x);
                            // The first save writes the withdrawal and the counter; the view row
                            // is then read back by WithdrawID, so the deduction below uses the
                            // stored values.
                            db.SaveChanges();

                            var withdraw = db.vw_Withdraw.Where(p => p.WithdrawID == x.WithdrawID).FirstOrDefault();

                            // BalancePrevious holds the balance before the change and Balance the
                            // balance after Amount (not Total) is subtracted; balance 500 with
                            // Amount 100 gives 500 and 400.
                            var merchantBalance = db.tblM_Company_Merchant_Balance.Where(p => p.BalanceID == withdraw.BalanceID).FirstOrDefault();
                            var balanceHistory = new tblH_User_Merchant_Balance();
                            balanceHistory.TransactionID = withdraw.WithdrawID;
                            balanceHistory.CompanyID = withdraw.CompanyID;
                            balanceHistory.MerchantID = withdraw.MerchantID;
                            balanceHistory.BalanceID = withdraw.BalanceID;

                            balanceHistory.Type = "Withdraw";
                            balanceHistory.BalancePrevious = merchantBalance.Balance;

                            balanceHistory.Amount = withdraw.Amount;
                            balanceHistory.Commision = withdraw.Commision;
                            balanceHistory.CommisionInPercentage = withdraw.CommisionInPercentage;
                            balanceHistory.GasFee = 0;
                            balanceHistory.NetworkFee = x.NetworkFee;
                            merchantBalance.Balance = merchantBalance.Balance - withdraw.Amount;
                            balanceHistory.Balance = merchantBalance.Balance;
                            balanceHistory.BalanceHold = 0;
                            balanceHistory.CreatedDate = DateTime.Now;
                            db.tblH_User_Merchant_Balance.Add(balanceHistory);
                            // The second save writes the reduced balance and the history row,
                            // still inside the lock, so other code holding the same lock cannot
                            // read the balance between check and deduction.
                            db.SaveChanges();

                            op.Status = "success";
                            op.Message = "Success create withdrawal";
                            // Data is the view row read back after the first save.
                            op.Data = JsonConvert.SerializeObject(withdraw);
                        }
                        else
                        {

                            op.Status = "failed";
                            op.Message = "Coin is not found";
                        }
                    }
                }
                else
                {

                    op.Status = "failed";
                    op.Message = "You have no authorize to create withdrawal request";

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
        /// Resolves the company and passes a company-filtered query to detail.
        /// </summary>
        public OutputModel getWithdrawalDetail(string em, tblT_Withdraw x)
        {
            try
            {

                var uid = getUserId(em);
                var cid = getCompanyId(em);
                detail(op, db.vw_Withdraw.Where(p => p.CompanyID == cid), x);
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Finds one withdrawal in src that matches both MerchantID and WithdrawID; if either
        /// differs, the result is "failed" with the payment-not-found message.
        /// </summary>
        internal static void detail(OutputModel op, IQueryable<vw_Withdraw> src, tblT_Withdraw x)
        {
            var res = src.Where(p => p.MerchantID == x.MerchantID && p.WithdrawID == x.WithdrawID).FirstOrDefault();

            if (res != null)
            {
                op.Status = "success";
                op.Message = "Success get payment";
                op.Data = JsonConvert.SerializeObject(res);
            }
            else
            {
                op.Status = "failed";
                op.Message = "Payment ID is not found";
            }
        }

        /// <summary>
        /// Moves a "created" withdrawal to "approved", then asks Fireblocks to send its Total to
        /// the stored address, and records the outcome as "in progress" or "in queue".
        /// </summary>
        public OutputModel approveWithdrawal(string em, tblT_Withdraw x)
        {
            try
            {

                var uid = getUserId(em);
                var cid = getCompanyId(em);


                // Rows without a VendorAssetID count as not found, since the transfer below needs
                // that asset id.
                tblT_Withdraw data = db.tblT_Withdraw.Where(p => p.CompanyID == cid && p.MerchantID == x.MerchantID && p.WithdrawID == x.WithdrawID && p.VendorAssetID!=null).FirstOrDefault();

                if (data != null)
                {

                    // Any other status is refused, so an approved, queued, in-progress or
                    // cancelled withdrawal is not approved again here.
                    if (data.Status == "created")
                    {
                        var userf = db.vw_User.Where(p => p.UserID == uid).FirstOrDefault();
                        // Approval uses a different role set from creation: Admin, Approver or
                        // Owner.
                        if (userf.Role == "Admin" || userf.Role == "Approver" || userf.Role == "Owner")
                        {
                            if (data.Total == null)
                            {
                                op.Status = "failed";
                                op.Message = "Total withdrawal is not set";
                                return op;
                            }

                            // The approval is saved before the transfer call, so an exception from
                            // transferAsset leaves the row "approved" while op reports "error".
                            data.Status = "approved";
                            data.DateModified = DateTime.Now;
                            data.DateApproved = data.DateModified;
                            data.ApprovedBy = uid;
                            db.SaveChanges();

                            var modelTr = new FBCreateTransactionRequestModel();
                            modelTr.operation = "TRANSFER";
                            modelTr.externalTxId = data.WithdrawID; 
                            modelTr.assetId = data.VendorAssetID;
                            // The amount sent is the net Total computed at creation, not Amount;
                            // Amount 100 with NetworkFee 2.5 sends 97.5.
                            modelTr.amount = data.Total.Value.ToString();
                            modelTr.treatAsGrossAmount = false;
                            modelTr.source = new FBCreateTransactionRequestModel.Source();
                            modelTr.source.type = "VAULT_ACCOUNT";
                            modelTr.source.subType = "Internal";
                            modelTr.source.id = "1";

                            modelTr.destination = new FBCreateTransactionRequestModel.Destination();
                            modelTr.destination.type = "ONE_TIME_ADDRESS";
                            modelTr.destination.oneTimeAddress = new FBCreateTransactionRequestModel.OneTimeAddress();
                            modelTr.destination.oneTimeAddress.address = data.Address;
                            // The WithdrawID serves as both the external transaction id and the
                            // destination tag.
                            modelTr.destination.oneTimeAddress.tag = modelTr.externalTxId;
                            var transferResult = FireblocksService.transferAsset(modelTr);
                            // A non-null result stores its id as both partner and vendor reference
                            // and marks the row "in progress"; a null result only sets "in queue",
                            // and in both cases op reports success.
                            if (transferResult != null)
                            {
                                var saved = db.tblT_Withdraw.Where(p => p.WithdrawID == data.WithdrawID).FirstOrDefault();
                                saved.Status = "in progress";
                                saved.DateModified = DateTime.Now;
                                saved.PartnerReferenceID = transferResult.id;
                                saved.VendorReferenceID = transferResult.id;
                                saved.Param5 = "1";
                                db.SaveChanges();

                            }
                            else
                            {
                                var saved = db.tblT_Withdraw.Where(p => p.WithdrawID == data.WithdrawID).FirstOrDefault();
                                saved.Status = "in queue";
                                saved.DateModified = DateTime.Now;
                                db.SaveChanges();
                            }

                            op.Status = "success";
                            op.Message = "Success approve withdrawal request";
                        }
                        else
                        {

                            op.Status = "failed";
                            op.Message = "You have no authorize to approve this request";

                        }
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Failed cancel withdrawal request because the status is not created anymore";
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

        /// <summary>
        /// Cancels a withdrawal still in "created" that belongs to the caller's company and
        /// merchant, and gives its Amount back to the balance with a "Withdraw Cancelled" history
        /// row.
        /// </summary>
        public OutputModel cancelWithdrawal(string em, tblT_Withdraw x)
        {
            try
            {

                var uid = getUserId(em);
                var cid = getCompanyId(em);


                tblT_Withdraw data = db.tblT_Withdraw.Where(p => p.CompanyID == cid && p.MerchantID == x.MerchantID && p.WithdrawID == x.WithdrawID).FirstOrDefault();

                if (data != null)
                {

                    if (data.Status == "created")
                    {
                        // Status and isActive are saved first; the balance is restored in a second
                        // save.
                        data.Status = "cancelled";
                        data.DateModified = DateTime.Now;
                        data.isActive = 0;
                        db.SaveChanges();

                        // Reads the view by the client's WithdrawID, which matched the row above,
                        // to get the balance id and amounts.
                        var withdraw = db.vw_Withdraw.Where(p => p.WithdrawID == x.WithdrawID).FirstOrDefault();

                        var merchantBalance = db.tblM_Company_Merchant_Balance.Where(p => p.BalanceID == withdraw.BalanceID).FirstOrDefault();
                        var balanceHistory = new tblH_User_Merchant_Balance();
                        balanceHistory.TransactionID = withdraw.WithdrawID;
                        balanceHistory.CompanyID = withdraw.CompanyID;
                        balanceHistory.MerchantID = withdraw.MerchantID;
                        balanceHistory.BalanceID = withdraw.BalanceID;

                        balanceHistory.Type = "Withdraw Cancelled";
                        balanceHistory.BalancePrevious = merchantBalance.Balance;

                        balanceHistory.Amount = withdraw.Amount;
                        balanceHistory.Commision = withdraw.Commision;
                        balanceHistory.CommisionInPercentage = withdraw.CommisionInPercentage;
                        balanceHistory.NetworkFee = withdraw.NetworkFee;
                        balanceHistory.GasFee = 0;
                        // Adds back the full Amount; a balance of 400 after a withdrawal of 100
                        // returns to 500, with BalancePrevious 400 in the history row.
                        merchantBalance.Balance = merchantBalance.Balance + withdraw.Amount;
                        balanceHistory.Balance = merchantBalance.Balance;
                        balanceHistory.BalanceHold = 0;
                        balanceHistory.CreatedDate = DateTime.Now;
                        db.tblH_User_Merchant_Balance.Add(balanceHistory);
                        db.SaveChanges();

                        op.Status = "success";
                        op.Message = "Success cancel withdrawal request";

                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Failed cancel withdrawal request because the status is not created anymore";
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
    }
}
