/*
 * Handles payment transactions for a merchant identified by an API key: creating a deposit
 * request, cancelling one still in "created", and closing a "partially paid" one as completed. The
 * key resolves to a merchant ID and a company ID through two lookups on tblM_Company_API, and each
 * query on existing transactions filters by both. createPayment validates the request, fills it
 * from coin and token tables, computes commission, then under Common.saveLock reserves a free
 * dynamic address, links a balance row, advances a counter for the ID and saves. Cancel and accept
 * put the address into a freeze whose length in minutes comes from tblM_Setting_Time row 1.
 * Results go into one OutputModel owned by the instance.
 */
using Jose;
using Newtonsoft.Json;
using PribeTec.INT.Model;
using System;
using System.Linq;
using System.Web;

namespace PribeTec.INT.Script.Service.API.v1
{
    public class PaymentV1Service : IPaymentV1Service
    {
        //##################################################################
        //# DECLARATION
        //##################################################################
        DBEntities db = new DBEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// One object for all calls on this instance, so fields a path leaves unset keep their
        /// earlier values.
        /// </summary>
        PribeTec.INT.Model.Service.OutputModel op = new PribeTec.INT.Model.Service.OutputModel();

        /// <summary>
        /// FirstOrDefault gives null for an unknown key, and reading MerchantID then throws into
        /// the caller's catch.
        /// </summary>
        private string getMerchantId(String key)
        {
            return db.tblM_Company_API.Where(p => p.APIKey != null && p.APIKey == key).FirstOrDefault().MerchantID;
        }

        /// <summary>
        /// Runs a second query for the same key row. The company ID pairs with the merchant ID to
        /// scope transactions.
        /// </summary>
        private string getCompanyId(String key)
        {
            return db.tblM_Company_API.Where(p => p.APIKey != null && p.APIKey == key).FirstOrDefault().CompanyID;
        }

        public PribeTec.INT.Model.Service.OutputModel cancelPayment(string em, tblT_Transaction x)
        {
            try
            {
                // Here the body is checked before the key lookup, so a null body reports "failed"
                // even for an unknown key.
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
                string mid = getMerchantId(em);
                string cid = getCompanyId(em);

                // Scoping by company and merchant makes another merchant's TransactionID report
                // "not found".
                var data = db.tblT_Transaction.Where(p => p.CompanyID == cid && p.MerchantID == mid && p.TransactionID == x.TransactionID).FirstOrDefault();
                if(data != null)
                {
                    // Only an exact, case-sensitive "created" can be cancelled.
                    if(data.Status == "created")
                    {
                        data.Status = "cancelled";
                        data.DateModified = DateTime.Now;
                        data.isActive = 0;
                        // The cancellation is committed before the address is touched. If the
                        // address or setting lookup below throws, the transaction stays cancelled
                        // and the result is "error".
                        db.SaveChanges();

                        var address = db.tblM_Address_Dynamic.Where(p => p.AddressID == data.AddressID).FirstOrDefault();
                        // The address is frozen rather than freed. A setting value of 30 sets
                        // DateFreezeRelease to now plus 30 minutes.
                        address.isFreeze = 1;
                        address.isInUse = 0;
                        var getReleaseTime = db.tblM_Setting_Time.Where(p => p.ID == 1).FirstOrDefault();
                        address.DateFreezeRelease = DateTime.Now.AddMinutes(Convert.ToDouble(getReleaseTime.Value));
                        db.SaveChanges();

                        var transactionId = data.TransactionID;
                        // Payments are attached to the entity so they appear in the serialized
                        // response.
                        data.Payments = db.tblT_Transaction_Payment.Where(p => p.TransactionID == transactionId).ToList();

                        op.Status = "success";
                        op.Message = "Success cancel payment";
                        op.Data = JsonConvert.SerializeObject(data);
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

        public PribeTec.INT.Model.Service.OutputModel createPayment(string em, tblT_Transaction x)
        {
            try
            {
                // The key is resolved before validation, so an unknown key yields "error" whatever
                // the body holds.
                string mid = getMerchantId(em);
                string cid = getCompanyId(em);

                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }
                if (x.CoinID == null || x.CoinID == "")
                {
                    op.Status = "failed";
                    op.Message = "CoinID parameter cannot be null";
                    return op;
                }
                // isToken is required, and only the value 1 also requires a TokenID.
                if (x.isToken == null)
                {
                    op.Status = "failed";
                    op.Message = "isToken parameter cannot be null";
                    return op;
                }
                if(x.isToken == 1)
                {
                    if (x.TokenID == null || x.TokenID == "")
                    {
                        op.Status = "failed";
                        op.Message = "if isToken equeals to 1, TokenID parameter cannot be null";
                        return op;
                    }
                }
                if (x.Amount == null)
                {
                    op.Status = "failed";
                    op.Message = "Amount parameter cannot be null";
                    return op;
                }
                // An Amount of 0 passes; only negative amounts are rejected.
                if (x.Amount < 0)
                {
                    op.Status = "failed";
                    op.Message = "Amount parameter cannot be less than 0";
                    return op;
                }
                if (x.PartnerReferenceID == null || x.PartnerReferenceID == "")
                {
                    op.Status = "failed";
                    op.Message = "PartnerReferenceID parameter cannot be null";
                    return op;
                }

                // Upper-cased once so that both the coin lookup and the balance lookup compare the
                // same value.
                x.CoinID = x.CoinID.ToUpper();
                x.MerchantID = mid;
                x.CompanyID = cid;
                x.PaymentType = "Deposit";
                
                // A coin without a FireblocksID counts as not found.
                var xcoin = db.tblM_Coin.Where(p => p.CoinID == x.CoinID && p.FireblocksID != null).FirstOrDefault();
                if (xcoin != null)
                {
                    x.Coin = xcoin.ChainName;
                    x.CoinImageURL = xcoin.ImageURL;
                    // The vendor fields start from the coin's asset. A token branch overwrites
                    // VendorAssetID with the token's own FireblocksID.
                    x.VendorName = "Fireblocks";
                    x.VendorAssetID = xcoin.FireblocksID;
                    if (x.isToken == 1)
                    {
                        // Tokens are looked up for these four chains only. Any other chain fails, and
                        // so does a token ID with no match on a supported chain.
                        if(xcoin.ChainName.ToLower() == "ethereum")
                        {
                            var getToken = db.tblM_Coin_ETH_Token.Where(p => p.TokenID == x.TokenID && p.FireblocksID != null).FirstOrDefault();
                            if (getToken != null)
                            {
                                // Currency and Symbol both take the token symbol. Token and
                                // TokenImageURL describe the token, not the chain.
                                x.NetworkType = getToken.Type;
                                x.Currency = getToken.Symbol;
                                x.Token = getToken.Name;
                                x.Symbol = getToken.Symbol;
                                x.TokenImageURL = getToken.ImageURL;
                                x.VendorName = "Fireblocks";
                                x.VendorAssetID = getToken.FireblocksID;
                            }
                            else
                            {
                                op.Status = "failed";
                                op.Message = "Token is not found";
                                return op;
                            }
                        }
                        else if(xcoin.ChainName.ToLower() == "binance")
                        {
                            var getToken = db.tblM_Coin_BSC_Token.Where(p => p.TokenID == x.TokenID && p.FireblocksID != null).FirstOrDefault();
                            if (getToken != null)
                            {
                                x.NetworkType = getToken.Type;
                                x.Currency = getToken.Symbol;
                                x.Token = getToken.Name;
                                x.Symbol = getToken.Symbol;
                                x.TokenImageURL = getToken.ImageURL;
                                x.VendorName = "Fireblocks";
                                x.VendorAssetID = getToken.FireblocksID;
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
                            var getToken = db.tblM_Coin_TRON_Token.Where(p => p.TokenID == x.TokenID && p.FireblocksID != null).FirstOrDefault();
                            if (getToken != null)
                            {
                                x.NetworkType = getToken.Type;
                                x.Currency = getToken.Symbol;
                                x.Token = getToken.Name;
                                x.Symbol = getToken.Symbol;
                                x.TokenImageURL = getToken.ImageURL;
                                x.VendorName = "Fireblocks";
                                x.VendorAssetID = getToken.FireblocksID;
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
                            var getToken = db.tblM_Coin_SOL_Token.Where(p => p.TokenID == x.TokenID && p.FireblocksID != null).FirstOrDefault();
                            if (getToken != null)
                            {
                                x.NetworkType = getToken.Type;
                                x.Currency = getToken.Symbol;
                                x.Token = getToken.Name;
                                x.Symbol = getToken.Symbol;
                                x.TokenImageURL = getToken.ImageURL;
                                x.VendorName = "Fireblocks";
                                x.VendorAssetID = getToken.FireblocksID;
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
                        // For a native coin the network type comes from the coin's Network column.
                        x.Symbol = xcoin.Symbol;
                        x.NetworkType = xcoin.Network;
                        x.Currency = xcoin.Symbol;
                    }

                    x.Param3 = "Payment Request";

                    // Commission percentage precedence: a merchant-specific row, then
                    // tblM_Setting_Time row 3, then 0.50.
                    var calculateCommission = db.tblM_Company_Merchant_Commission.Where(p => p.CompanyID == x.CompanyID && p.MerchantID == x.MerchantID).FirstOrDefault();
                    if(calculateCommission != null)
                    {
                        x.CommisionInPercentage = calculateCommission.Commission;
                    }
                    else
                    {
                        var getDefaultCommission = db.tblM_Setting_Time.Where(p => p.ID == 3).FirstOrDefault();
                        if(getDefaultCommission != null)
                        {
                            x.CommisionInPercentage = getDefaultCommission.Value;
                        }
                        else
                        {
                            x.CommisionInPercentage = 0.50;
                        }
                    }

                    // With Amount 200 and percentage 0.50, Commision is 0.50 / 100 * 200 = 1.00,
                    // Total is 199.00 and Remaining starts at the full 200.
                    x.Commision = Convert.ToDecimal(x.CommisionInPercentage) / 100 * x.Amount;
                    x.Total = x.Amount - x.Commision;
                    x.Remaining = x.Amount;

                    x.isActive = 1;
                    x.isPaid = 0;
                    x.isConsolidate = 0;

                    // "created" is the only status that cancelPayment accepts.
                    x.Status = "created";
                    x.DateCreated = DateTime.Now;

                    // One payment at a time from the address and counter reads to the save of the transaction.
                    lock (Common.saveLock)
                    {
                        // The first active address for the coin's lower-cased symbol is taken,
                        // provided it is not in use, not frozen and has a wallet ID. If none
                        // exists, no transaction is saved.
                        var addressDynamic = db.tblM_Address_Dynamic.Where(p => p.Coin == xcoin.Symbol.ToLower() && p.isActive == 1 && p.isInUse == 0 && p.isFreeze == 0 && p.FireblocksWalletID != null).FirstOrDefault();
                        if (addressDynamic != null)
                        {
                            x.AddressID = addressDynamic.AddressID;
                            x.Address = addressDynamic.Address;
                            addressDynamic.isInUse = 1;
                            // The address is saved as in use together with the transaction row, so a
                            // later step that fails leaves it free.
                        }
                        else
                        {
                            op.Status = "failed";
                            op.Message = "No address available";
                            return op;
                        }
                        // Native coins match the balance by coin, company and merchant, while
                        // tokens add TokenID. The wrong filter picks a different balance row.
                        if(x.isToken == 0)
                        {
                            var balance = db.tblM_Company_Merchant_Balance.Where(p => p.CoinID == x.CoinID && p.CompanyID == cid && p.MerchantID == x.MerchantID).FirstOrDefault();
                            // A missing balance row makes balance null, and the exception lands in the
                            // catch.
                            x.BalanceID = balance.BalanceID;
                        }
                        else
                        {
                            var balance = db.tblM_Company_Merchant_Balance.Where(p => p.CoinID == x.CoinID && p.CompanyID == cid && p.MerchantID == x.MerchantID && p.TokenID == x.TokenID).FirstOrDefault();
                            x.BalanceID = balance.BalanceID;
                        }

                        // Counter row 1 is advanced in memory and saved with the transaction. A
                        // counter going from 41 to 42 gives an ID ending in "-0000042", and values
                        // above seven digits print in full.
                        var counter = db.tblM_Setting_Counter.Where(p => p.ID == 1).FirstOrDefault();
                        counter.Value = counter.Value + 1;
                        x.TransactionID = "QRT-TRA-" + System.DateTime.Today.ToString("yyyyMMdd") + "-" + counter.Value.Value.ToString("0000000");
                        x.NetworkFee = 0M;

                        // The expiry is now plus the minutes in the setting named "Dynamic Address
                        // Transaction Time". A missing row throws into the catch before anything
                        // is saved.
                        x.DateExpired = DateTime.Now.AddMinutes(Convert.ToDouble(db.tblM_Setting_Time.Where(p => p.Name == "Dynamic Address Transaction Time").FirstOrDefault().Value));

                        if(x.PartnerReferenceID == null || x.PartnerReferenceID == "")
                        {
                            x.PartnerReferenceID = Guid.NewGuid().ToString();
                        }

                        // One SaveChanges persists the new transaction, the address's isInUse flag
                        // and the counter together.
                        db.tblT_Transaction.Add(x);
                        db.SaveChanges();
                    }

                    // The saved row is re-read through vw_Transaction, so the response has the
                    // view's shape, with payments attached.
                    var getTransaction = db.vw_Transaction.Where(p => p.TransactionID == x.TransactionID).FirstOrDefault();
                    var transactionId = getTransaction.TransactionID;
                    getTransaction.Payments = db.tblT_Transaction_Payment.Where(p => p.TransactionID == transactionId).ToList();

                    op.Status = "success";
                    op.Message = "Success create payment transaction";
                    op.Data = JsonConvert.SerializeObject(getTransaction);
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "Coin is not found";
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
        /// Turns a "partially paid" transaction into "completed", resetting its amount to what was
        /// actually received.
        /// </summary>
        public PribeTec.INT.Model.Service.OutputModel acceptPartiallyPaid(string em, tblT_Transaction x)
        {
            try
            {
                string mid = getMerchantId(em);
                string cid = getCompanyId(em);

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

                // Scoped the same way as in cancelPayment, so only the caller's own transactions
                // match.
                var data = db.tblT_Transaction.Where(p => p.CompanyID == cid && p.MerchantID == mid && p.TransactionID == x.TransactionID).FirstOrDefault();
                if(data != null)
                {
                    if(data.Status == "partially paid")
                    {
                        data.Status = "completed";
                        data.DateModified = DateTime.Now;

                        // The amounts of all payment rows are summed. Payments of 60 and 25 give
                        // Amount 85, and at 0.50 percent Commision is 0.425 and Total 84.575. A
                        // payment row with a null Amount throws into the catch.
                        var getTransactionPayment = db.tblT_Transaction_Payment.Where(p => p.TransactionID == data.TransactionID).ToList();
                        decimal amountPayment = 0;
                        for(int i = 0; i < getTransactionPayment.Count; i++)
                        {
                            amountPayment = amountPayment + getTransactionPayment[i].Amount.Value;
                        }

                        data.Amount = amountPayment;
                        // Remaining is forced to 0 because the received sum now defines the whole
                        // amount.
                        data.Remaining = 0;
                        data.Commision = Convert.ToDecimal(data.CommisionInPercentage) / 100 * data.Amount;
                        data.Total = data.Amount - data.Commision;

                        // The status and amounts are committed before the address is released, and
                        // the view read below reflects them.
                        db.SaveChanges();

                        var transaction = db.vw_Transaction.Where(p => p.MerchantID == mid && p.TransactionID == x.TransactionID).FirstOrDefault();
                        var transactionId = transaction.TransactionID;
                        transaction.Payments = db.tblT_Transaction_Payment.Where(p => p.TransactionID == transactionId).ToList();

                        // Read even when no address is found. If an address exists but this row
                        // does not, the throw comes after the completion is already saved.
                        var getReleaseTime = db.tblM_Setting_Time.Where(p => p.ID == 1).FirstOrDefault();
                        var address = db.tblM_Address_Dynamic.Where(p => p.AddressID == data.AddressID).FirstOrDefault();
                        // Unlike cancelPayment, a missing address is tolerated and the call still
                        // succeeds.
                        if (address != null)
                        {
                            address.isInUse = 0;
                            address.isFreeze = 1;
                            address.DateFreezeRelease = DateTime.Now.AddMinutes(Convert.ToDouble(getReleaseTime.Value));
                           
                            db.SaveChanges();
                        }

                        op.Status = "success";
                        op.Message = "Success accept payment as completed";
                        op.Data = JsonConvert.SerializeObject(transaction);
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
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }
    }
}
