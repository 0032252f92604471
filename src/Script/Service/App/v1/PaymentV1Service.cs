/*
 * Creates crypto deposit payment requests, settles partially paid ones and backfills payment rows,
 * all through one Entity Framework context held by the service. createPayment fills a transaction
 * from the caller's user record, the coin and optional token tables, a commission rule and a free
 * dynamic address, then saves it and returns the matching vw_Transaction row as JSON.
 * acceptPartiallyPaid closes a "partially paid" transaction by totalling its payment rows and
 * freezing its address. createInitialTransactionPayment sets Remaining on every transaction and
 * adds a payment row for each completed one. Results go back through an OutputModel with Status,
 * Message and Data.
 */
using Jose;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;

namespace PribeTec.INT.Script.Service.App.v1
{
    public class PaymentV1Service : IPaymentV1Service
    {
        /// <summary>
        /// One context per service instance, so entities loaded in one step stay tracked and are
        /// written by any later SaveChanges call.
        /// </summary>
        DBEntities db = new DBEntities(Model.KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Result object that the public methods fill with Status, Message and Data and then
        /// return.
        /// </summary>
        Model.Service.OutputModel op = new Model.Service.OutputModel();

        /// <summary>
        /// Finds the user by email and returns the UserID of the first match.
        /// </summary>
        private String getUserId(string em)
        {
            return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().UserID;
        }

        /// <summary>
        /// Same email lookup as getUserId, returning the user's CompanyID, which scopes balances,
        /// commissions and transaction lookups.
        /// </summary>
        private String getCompanyId(string em)
        {
            return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().CompanyID;
        }

        public void viewTransaction(vw_Transaction r)
        {
        }

        /// <summary>
        /// Builds and saves a deposit transaction for the user identified by em. Any failure
        /// returns early with status "failed", and the transaction is only added and saved once an
        /// address is reserved. On success Data holds the serialized vw_Transaction row.
        /// </summary>
        public Model.Service.OutputModel createPayment(string em, tblT_Transaction x)
        {
            try
            {
                var uid = getUserId(em);
                var cid = getCompanyId(em);

                // CoinID is upper-cased before the coin and balance lookups compare against it and
                // before it is stored.
                x.CoinID = x.CoinID.ToUpper();
                x.CreatedBy = uid;
                x.CompanyID = cid;
                x.PaymentType = "Deposit";

                // Only coins with a FireblocksID qualify; any other CoinID ends in "Coin is not
                // found".
                var xcoin = db.tblM_Coin.Where(p => p.CoinID == x.CoinID && p.FireblocksID != null).FirstOrDefault();

                if (xcoin != null)
                {
                    // Vendor fields come from the coin first; the token branches below overwrite
                    // VendorAssetID with the token's own FireblocksID.
                    x.Coin = xcoin.ChainName;
                    x.CoinImageURL = xcoin.ImageURL;
                    x.VendorName = "Fireblocks";
                    x.VendorAssetID = xcoin.FireblocksID;

                    // For tokens the coin's chain name, compared in lower case, picks the token
                    // table: ethereum, binance, tron or solana. Any other chain, or a TokenID
                    // missing from that table or lacking a FireblocksID, fails with "Token is not
                    // found".
                    if (x.isToken == 1)
                    {
                        if (xcoin.ChainName.ToLower() == "ethereum")
                        {
                            var token = db.tblM_Coin_ETH_Token.Where(p => p.TokenID == x.TokenID && p.FireblocksID != null).FirstOrDefault();

                            if (token != null)
                            {
                                x.NetworkType = token.Type;
                                x.Currency = token.Symbol;
                                x.Token = token.Name;
                                x.Symbol = token.Symbol;

                                x.TokenImageURL = token.ImageURL;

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
                        else if (xcoin.ChainName.ToLower() == "binance")
                        {
                            var token = db.tblM_Coin_BSC_Token.Where(p => p.TokenID == x.TokenID && p.FireblocksID != null).FirstOrDefault();

                            if (token != null)
                            {
                                x.NetworkType = token.Type;
                                x.Currency = token.Symbol;
                                x.Token = token.Name;
                                x.Symbol = token.Symbol;

                                x.TokenImageURL = token.ImageURL;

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
                        else if (xcoin.ChainName.ToLower() == "tron")
                        {
                            var token = db.tblM_Coin_TRON_Token.Where(p => p.TokenID == x.TokenID && p.FireblocksID != null).FirstOrDefault();

                            if (token != null)
                            {
                                x.NetworkType = token.Type;
                                x.Currency = token.Symbol;
                                x.Token = token.Name;
                                x.Symbol = token.Symbol;

                                x.TokenImageURL = token.ImageURL;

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
                        else if (xcoin.ChainName.ToLower() == "solana")
                        {
                            var token = db.tblM_Coin_SOL_Token.Where(p => p.TokenID == x.TokenID && p.FireblocksID != null).FirstOrDefault();

                            if (token != null)
                            {
                                x.NetworkType = token.Type;
                                x.Currency = token.Symbol;
                                x.Token = token.Name;
                                x.Symbol = token.Symbol;

                                x.TokenImageURL = token.ImageURL;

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
                        // Native coin: symbol, currency and network come straight from the coin
                        // row.
                        x.Symbol = xcoin.Symbol;
                        x.NetworkType = xcoin.Network;
                        x.Currency = xcoin.Symbol;
                    }

                    x.Param3 = "Payment Request";

                    // Commission percentage is chosen in order: the company's per-merchant rate,
                    // then the Value of tblM_Setting_Time row ID 3, then 0.5.
                    var merchantCommission = db.tblM_Company_Merchant_Commission.Where(p => p.CompanyID == x.CompanyID && p.MerchantID == x.MerchantID).FirstOrDefault();

                    if (merchantCommission != null)
                    {
                        x.CommisionInPercentage = merchantCommission.Commission;
                    }
                    else
                    {
                        var defaultCommission = db.tblM_Setting_Time.Where(p => p.ID == 3).FirstOrDefault();
                        if (defaultCommission != null)
                        {
                            x.CommisionInPercentage = defaultCommission.Value;
                        }
                        else
                        {
                            x.CommisionInPercentage = 0.5;
                        }
                    }

                    // The percentage is divided by 100 before being applied. Example: 0.5 and
                    // Amount 200 give Commision 1, and with NetworkFee 0 the Total below is 199.
                    x.Commision = (Convert.ToDecimal(x.CommisionInPercentage) / 100) * x.Amount;
                    x.NetworkFee = 0;
                    // Nothing has been paid yet, so the full amount is still outstanding.
                    x.Remaining = x.Amount;
                    x.Total = x.Amount - x.Commision - x.NetworkFee;
                    x.isActive = 1;
                    x.isPaid = 0;
                    x.isConsolidate = 0;

                    x.Status = "created";
                    x.DateCreated = DateTime.Now;

                    // One payment at a time from the address and counter reads to the save of the transaction.
                    lock (Common.saveLock)
                    {
                        // Takes the first active, unused, unfrozen dynamic address with a
                        // Fireblocks wallet whose Coin equals the coin's symbol in lower case. It
                        // is marked in use in the context and written by the SaveChanges below.
                        var address = db.tblM_Address_Dynamic.Where(p => p.Coin == xcoin.Symbol.ToLower() && p.isActive == 1 && p.isInUse == 0 && p.isFreeze == 0 && p.FireblocksWalletID != null).FirstOrDefault();

                        if (address != null)
                        {
                            x.AddressID = address.AddressID;
                            x.Address = address.Address;

                            address.isInUse = 1;
                        }
                        else
                        {
                            op.Status = "failed";
                            op.Message = "No address available";
                            return op;
                        }

                        // Native coin payments link to the merchant's balance row for the coin;
                        // token payments also match on TokenID.
                        if (x.isToken == 0)
                        {
                            var cbalance = db.tblM_Company_Merchant_Balance.Where(p => p.CoinID == x.CoinID && p.CompanyID == cid && p.MerchantID == x.MerchantID).FirstOrDefault();
                            x.BalanceID = cbalance.BalanceID;
                        }
                        else
                        {
                            var cbalance = db.tblM_Company_Merchant_Balance.Where(p => p.CoinID == x.CoinID && p.CompanyID == cid && p.MerchantID == x.MerchantID && p.TokenID == x.TokenID).FirstOrDefault();
                            x.BalanceID = cbalance.BalanceID;
                        }

                        // The shared counter row ID 1 is bumped here and saved together with the
                        // transaction.
                        var counter = db.tblM_Setting_Counter.Where(p => p.ID == 1).FirstOrDefault();

                        counter.Value = counter.Value + 1;

                        // Example: counter 41 becomes 42, giving "QRT-TRA-" plus today's date as
                        // yyyyMMdd plus "-0000042".
                        x.TransactionID = "QRT-TRA-" + DateTime.Today.ToString("yyyyMMdd") + "-" + counter.Value.Value.ToString("0000000");

                        var setExpiredPayment = db.tblM_Setting_Time.Where(p => p.Name == "Dynamic Address Transaction Time").FirstOrDefault();
                        // The expiry setting's Value is read as minutes. For example, 30 sets
                        // DateExpired to 30 minutes after now.
                        x.DateExpired = DateTime.Now.AddMinutes(Convert.ToDouble(setExpiredPayment.Value));

                        db.tblT_Transaction.Add(x);
                        db.SaveChanges();
                    }

                    // Reads the saved transaction back through the view so the JSON holds the
                    // view's columns for it.
                    var data = db.vw_Transaction.Where(p => p.TransactionID == x.TransactionID).FirstOrDefault();
                    op.Status = "success";
                    op.Message = "Success create transaction";
                    op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(data);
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
        /// Marks a "partially paid" transaction of the caller's company and the given merchant as
        /// completed. Amount, Commision and Total are recomputed from what was actually paid, and
        /// the dynamic address is released into a frozen state.
        /// </summary>
        public Model.Service.OutputModel acceptPartiallyPaid(string em, tblT_Transaction x)
        {
            string cid, mid;
            try
            {
                // The null-conditional read keeps this line from throwing before the null check
                // below reports missing parameters.
                mid = x?.MerchantID;
                cid = getCompanyId(em);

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

                // The lookup is limited to the caller's company and the request's MerchantID, so a
                // matching TransactionID under another merchant is reported as not found.
                var data = db.tblT_Transaction.Where(p => p.CompanyID == cid && p.MerchantID == mid && p.TransactionID == x.TransactionID).FirstOrDefault();

                if (data != null)
                {
                    if (data.Status == "partially paid")
                    {
                        data.Status = "completed";
                        data.DateModified = DateTime.Now;

                        // The recorded payments become the final amount. Example: payments of 60
                        // and 30 give Amount 90; with a 0.5 percentage Commision is 0.45 and Total
                        // is 89.55.
                        var payments = db.tblT_Transaction_Payment.Where(p => p.TransactionID == data.TransactionID).ToList();

                        decimal temptotal = 0;

                        for (int i = 0; i < payments.Count; i++)
                        {
                            temptotal = temptotal + payments[i].Amount.Value;
                        }

                        data.Amount = temptotal;
                        data.Remaining = 0;
                        data.Commision = (Convert.ToDecimal(data.CommisionInPercentage) / 100) * data.Amount;
                        // Total here subtracts only the commission, while createPayment also
                        // subtracts NetworkFee, which it sets to 0.
                        data.Total = data.Amount - data.Commision;

                        // Saving before the view query lets the returned row show the completed
                        // status and new totals.
                        db.SaveChanges();

                        var dtp = db.vw_Transaction.Where(p => p.MerchantID == mid && p.TransactionID == x.TransactionID).FirstOrDefault();

                        // The Value of tblM_Setting_Time row ID 1 is used as the freeze duration
                        // in minutes.
                        var freezeTime = db.tblM_Setting_Time.Where(p => p.ID == 1).FirstOrDefault();

                        var address = db.tblM_Address_Dynamic.Where(p => p.AddressID == data.AddressID).FirstOrDefault();

                        // The address stops being in use and is frozen until DateFreezeRelease,
                        // which keeps createPayment's address query from picking it meanwhile.
                        if (address != null)
                        {
                            address.isInUse = 0;
                            address.isFreeze = 1;
                            address.DateFreezeRelease = DateTime.Now.AddMinutes(Convert.ToDouble(freezeTime.Value));

                            db.SaveChanges();
                        }

                        op.Status = "success";
                        op.Message = "Success accept payment as completed";
                        op.Data = JsonConvert.SerializeObject(dtp);
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Failed accept because the status is not 'partailly paid' anymore";
                    }
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "TransactionID is not found";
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
        /// Walks every transaction and sets Remaining to Amount. Completed ones instead get
        /// Remaining 0 plus one payment row built from their amount, receipt URL, Param1 as the
        /// transaction hash and Param2 as the external address. A payment row is added on each run
        /// without checking for an existing one.
        /// </summary>
        public void createInitialTransactionPayment()
        {
            try
            {
                var transactions = db.tblT_Transaction.ToList();

                for (int i = 0; i < transactions.Count; i++)
                {
                    transactions[i].Remaining = transactions[i].Amount;

                    if (transactions[i].Status == "completed")
                    {
                        transactions[i].Remaining = 0;

                        var payment = new tblT_Transaction_Payment();
                        payment.TransactionID = transactions[i].TransactionID;
                        payment.Amount = transactions[i].Amount;
                        payment.ExternalAddress = transactions[i].Param2;
                        payment.TransactionHash = transactions[i].Param1;
                        payment.ReceiptURL = transactions[i].ReceiptURL;

                        db.tblT_Transaction_Payment.Add(payment);

                        // Saves after each completed transaction. The last SaveChanges writes the
                        // Remaining changes on transactions that are not completed.
                        db.SaveChanges();
                    }
                }
                db.SaveChanges();
            }
            catch (Exception)
            {

            }
        }
    }
}
