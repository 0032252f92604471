/*
 * Handles a merchant's outgoing crypto transfers: listing and looking up rows, quoting network
 * fees, and creating, approving, retrying, cancelling and re-sending transfers through a
 * Fireblocks path or a Liminal path. Each public method maps the caller's API key to a merchant
 * and company, validates the request, reads the coin and per-chain token tables, and reports
 * through the one shared OutputModel, whose Data holds JSON, mostly from vw_Transfer. Creation
 * decides whether approval is needed from the merchant's threshold and parks underfunded transfers
 * as pending. Debits and refunds of the merchant balance row are paired with
 * tblH_User_Merchant_Balance history rows.
 */
using Newtonsoft.Json;
using PribeTec.INT.Model;
using PribeTec.INT.Model.Fireblocks.Transaction;
using PribeTec.INT.Model.Liminal.Transfer;
using PribeTec.INT.Model.Service;
using PribeTec.INT.Script.Gateway.Crypto;
using PribeTec.INT.Script.Service;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PribeTec.INT.Script.Service.API.v1
{
    /// <summary>
    /// Every public method takes em as the key string matched against tblM_Company_API.APIKey, and
    /// x as the request. Methods return the op field rather than a new object. They signal problems
    /// through Status strings instead of exceptions, because each body is wrapped in a catch that
    /// copies the exception text into Message.
    /// </summary>
    public class TransferV1Service : ITransferV1Service
    {
        /// <summary>
        /// One database context per service instance, built from the connection string in KeyModel.
        /// All queries and saves in this class go through it. Entities loaded in one step stay
        /// tracked, so a later SaveChanges in the same call writes every pending change on them,
        /// not just the most recent assignment.
        /// </summary>
        private DBEntities db = new DBEntities(KeyModel.DB_CONNECTION_STRING);

        /// <summary>
        /// The single result object every method fills in and returns. Status is one of success,
        /// failed, pending or error, Message explains it, and Data carries serialized JSON. Because
        /// it is a field, repeated calls on one service instance hand back the same instance.
        /// </summary>
        private OutputModel op = new OutputModel();

        /// <summary>
        /// Resolves the merchant for an API key from the first tblM_Company_API row whose APIKey
        /// equals key. The explicit null test keeps rows without a key from matching. If no row
        /// matches, FirstOrDefault yields null and reading MerchantID throws a
        /// NullReferenceException, which each caller's catch turns into Status error.
        /// </summary>
        string getMerchantId(String key)
        {
            return db.tblM_Company_API.Where(p => p.APIKey != null && p.APIKey == key).FirstOrDefault().MerchantID;
        }
        /// <summary>
        /// Same lookup as getMerchantId but returns CompanyID. It is a separate query, so callers
        /// hit the API table twice per request, and an unknown key throws here in the same way.
        /// </summary>
        string getCompanyId(String key)
        {
            return db.tblM_Company_API.Where(p => p.APIKey != null && p.APIKey == key).FirstOrDefault().CompanyID;
        }

        /// <summary>
        /// Lists the caller's transfers, newest first. A Status of all returns every row in scope,
        /// and any other value keeps only rows whose Status matches it ignoring case, so Pending
        /// and pending select the same rows. Both parameter checks run before the key is resolved,
        /// so a bad request fails with failed even when the key is unknown.
        /// </summary>
        public OutputModel getTransferFilter(string em, TransactionFilterModel x)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }

                // An empty or null Status is rejected outright. There is no default to all, so
                // callers must send the literal all to get everything.
                if (x.Status == null || x.Status == "")
                {
                    op.Status = "failed";
                    op.Message = "Status parameter cannot be null";
                    return op;
                }

                // Both identifiers come from the same API row, and the view below is filtered on
                // both, so a transfer is visible only to the exact merchant and company pair that
                // owns it.
                String mid = getMerchantId(em);
                String cid = getCompanyId(em);

                // The company and merchant filter and the DateCreated ordering run in the
                // database. ToList then materializes the rows, so the status filter below runs in
                // memory on an already sorted list and keeps that order.
                var data = db.vw_Transfer.Where(p => p.CompanyID == cid && p.MerchantID == mid).OrderByDescending(p => p.DateCreated).ToList();

                //filter accordingly

                if (x.Status != "all")
                {
                    // Lowercasing both sides makes the comparison case-insensitive. x.Status is
                    // known to be non-empty here, so only the row values can vary in case.
                    data = data.Where(p => p.Status.ToLower() == x.Status.ToLower()).ToList();

                }

                // An empty match still reports success, with Data holding an empty JSON array.
                // This differs from getTransferPendingList, which reports an empty result as
                // failed.
                op.Status = "success";
                op.Message = "Success get transfer list";
                // Formatting.None produces compact single-line JSON of the view rows, which is
                // what callers receive in Data.
                op.Data = JsonConvert.SerializeObject(data, Formatting.None);
            }
            catch (Exception ex)
            {
                // Any exception from the lookups or the query lands here. The message is passed
                // through unchanged and Status becomes error, which callers can tell apart from
                // the validation result failed.
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Fetches one transfer by TransferID, limited to the caller's company and merchant. A
        /// TransferID that exists but belongs to another merchant gives the same TransferID is not
        /// found result as one that does not exist at all.
        /// </summary>
        public OutputModel getTransferDetail(string em, tblT_Transfer x)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }

                // Only TransferID is read from the posted transfer object. Every other field the
                // caller sends is ignored.
                if (x.TransferID == null || x.TransferID == "")
                {
                    op.Status = "failed";
                    op.Message = "TransferID parameter cannot be null";
                    return op;
                }

                String mid = getMerchantId(em);
                String cid = getCompanyId(em);
                // FirstOrDefault returns null on no match instead of throwing, which feeds the
                // not-found branch below. If several view rows shared a TransferID, the first one
                // returned would be used.
                var data = db.vw_Transfer.Where(p => p.CompanyID == cid && p.MerchantID == mid && p.TransferID == x.TransferID).FirstOrDefault();
                if (data != null)
                {
                    op.Status = "success";
                    op.Message = "Success get transfer detail";
                    op.Data = JsonConvert.SerializeObject(data, Formatting.None);
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "TransferID is not found";
                    return op;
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
        /// Returns the caller's active transfers (isActive 1) whose Status is exactly pending,
        /// newest first. These are transfers parked by the create methods for lack of funds. Here
        /// the status match is done by the database, not case-insensitively in memory as in
        /// getTransferFilter.
        /// </summary>
        public OutputModel getTransferPendingList(string em)
        {
            try
            {
                String mid = getMerchantId(em);
                String cid = getCompanyId(em);
                var data = db.vw_Transfer.Where(p => p.CompanyID == cid && p.MerchantID == mid && p.isActive == 1 && p.Status=="pending").OrderByDescending(p => p.DateCreated).ToList();
                // An empty list is reported as failed with No transfer found, so callers should
                // treat that result as "nothing pending" rather than as an error.
                if(data.Count>0)
                {

                    op.Message = "Success get pending transfer";
                    op.Data = JsonConvert.SerializeObject(data, Formatting.None);
                    op.Status = "success";

                }
                else
                {
                    op.Message = "No transfer found";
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

        /// <summary>
        /// Quotes the network fee for a coin or token by filling in the caller's NetworkFeeModel
        /// and returning it as JSON. For a token, the fee and token details come from the token
        /// table of the coin's chain. For a plain coin, they come from the coin row itself. The
        /// posted object x is changed in place and then serialized, so fields the code does not
        /// overwrite are echoed back as sent.
        /// </summary>
        public OutputModel getNetworkFee(string em, NetworkFeeModel x)
        {
            try
            {
                // The key is resolved before validation here, so an unknown key produces error
                // before any parameter message can be returned.
                String mid = getMerchantId(em);
                String cid = getCompanyId(em);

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

                // isToken is nullable. Null is rejected, 1 selects the token path, and any other
                // value takes the plain coin branch, which rewrites it to 0 in the reply.
                if (x.isToken == null)
                {
                    op.Status = "failed";
                    op.Message = "isToken parameter cannot be null";
                    return op;
                }

                // A token request must name its token. For example, isToken 1 with an empty
                // TokenID stops here with failed.
                if (x.isToken == 1)
                {
                    if (x.TokenID == null || x.TokenID == "")
                    {
                        op.Status = "failed";
                        op.Message = "if isToken equeals to 1, TokenID parameter cannot be null";
                        return op;

                    }
                }

                // CoinID names the chain coin. For a token request it identifies the chain, and
                // its ChainName decides which token table is searched below.
                var coin = db.tblM_Coin.Where(p => p.CoinID == x.CoinID).FirstOrDefault();

                // An unknown CoinID ends in Coin is not found. A known coin always reaches the
                // success block further down, whichever branch runs.
                if (coin != null)
                {
                    if (x.isToken == 1)
                    {
                        // The reply's Coin field carries the chain name, such as ethereum or
                        // polygon as stored, rather than a symbol.
                        x.Coin = coin.ChainName;
                        x.isToken = 1;

                        // Chain names are compared lowercased, so Ethereum and ETHEREUM both
                        // match. Six chains are checked as separate ifs, and at most one matches a
                        // given name. A chain outside these six, or a TokenID missing from the
                        // matched table, leaves the token fields and NetworkFee as the caller sent
                        // them, and the result is still success.
                        if (coin.ChainName.ToLower() == "ethereum")
                        {
                            var token = db.tblM_Coin_ETH_Token.Where(p => p.TokenID == x.TokenID).FirstOrDefault();

                            if (token != null)
                            {
                                // Type, name, symbol and fee are copied from the token row.
                                // NetworkFee is the fee stored for the token, not a live estimate.
                                x.Type = token.Type;
                                x.Token = token.Name;
                                x.Symbol = token.Symbol;
                                x.TokenID = token.TokenID;
                                // token.Coin is matched against coin Symbol, not CoinID. The
                                // reply's CoinID becomes the ID of the first coin with that
                                // symbol. If no coin has that symbol, tokenCoin is null and the
                                // next line throws, giving an error result.
                                var tokenCoin = db.tblM_Coin.Where(p => p.Symbol == token.Coin).FirstOrDefault();
                                x.CoinID = tokenCoin.CoinID;

                                x.NetworkFee = token.NetworkFee;



                            }
                        }

                        // Same mapping as the ethereum branch, read from the BSC token table for a
                        // chain stored as binance.
                        if (coin.ChainName.ToLower() == "binance")
                        {
                            var token = db.tblM_Coin_BSC_Token.Where(p => p.TokenID == x.TokenID).FirstOrDefault();

                            if (token != null)
                            {
                                x.Type = token.Type;
                                x.Token = token.Name;
                                x.Symbol = token.Symbol;
                                x.TokenID = token.TokenID;
                                // As in the other chains, the returned CoinID comes from the coin
                                // whose Symbol equals the token's Coin value.
                                var tokenCoin = db.tblM_Coin.Where(p => p.Symbol == token.Coin).FirstOrDefault();
                                x.CoinID = tokenCoin.CoinID;
                                x.NetworkFee = token.NetworkFee;


                            }
                        }

                        // Same mapping as the ethereum branch, read from the TRON token table.
                        if (coin.ChainName.ToLower() == "tron")
                        {
                            var token = db.tblM_Coin_TRON_Token.Where(p => p.TokenID == x.TokenID).FirstOrDefault();

                            if (token != null)
                            {
                                x.Type = token.Type;
                                x.Token = token.Name;
                                x.Symbol = token.Symbol;
                                x.TokenID = token.TokenID;
                                var tokenCoin = db.tblM_Coin.Where(p => p.Symbol == token.Coin).FirstOrDefault();
                                x.CoinID = tokenCoin.CoinID;
                                x.NetworkFee = token.NetworkFee;


                            }
                        }

                        // Same mapping as the ethereum branch, read from the SOL token table.
                        if (coin.ChainName.ToLower() == "solana")
                        {
                            var token = db.tblM_Coin_SOL_Token.Where(p => p.TokenID == x.TokenID).FirstOrDefault();

                            if (token != null)
                            {
                                x.Type = token.Type;
                                x.Token = token.Name;
                                x.Symbol = token.Symbol;
                                x.TokenID = token.TokenID;
                                var tokenCoin = db.tblM_Coin.Where(p => p.Symbol == token.Coin).FirstOrDefault();
                                x.CoinID = tokenCoin.CoinID;
                                x.NetworkFee = token.NetworkFee;


                            }
                        }

                        // Same mapping as the ethereum branch, read from the CARDANO token table.
                        // The create methods for Fireblocks do not accept this chain, so a fee can
                        // be quoted here for a token that createTransfer refuses.
                        if (coin.ChainName.ToLower() == "cardano")
                        {
                            var token = db.tblM_Coin_CARDANO_Token.Where(p => p.TokenID == x.TokenID).FirstOrDefault();

                            if (token != null)
                            {
                                x.Type = token.Type;
                                x.Token = token.Name;
                                x.Symbol = token.Symbol;
                                x.TokenID = token.TokenID;
                                var tokenCoin = db.tblM_Coin.Where(p => p.Symbol == token.Coin).FirstOrDefault();
                                x.CoinID = tokenCoin.CoinID;
                                x.NetworkFee = token.NetworkFee;
                            }
                        }

                        // Same mapping as the ethereum branch, read from the POLYGON token table.
                        // Like cardano, this chain is handled by the quote and the Liminal methods
                        // but not by createTransfer.
                        if (coin.ChainName.ToLower() == "polygon")
                        {
                            var token = db.tblM_Coin_POLYGON_Token.Where(p => p.TokenID == x.TokenID).FirstOrDefault();

                            if (token != null)
                            {
                                x.Type = token.Type;
                                x.Token = token.Name;
                                x.Symbol = token.Symbol;
                                x.TokenID = token.TokenID;
                                var tokenCoin = db.tblM_Coin.Where(p => p.Symbol == token.Coin).FirstOrDefault();
                                x.CoinID = tokenCoin.CoinID;
                                x.NetworkFee = token.NetworkFee;
                            }
                        }

                    }
                    else
                    {

                        // Plain coin path: Type takes the coin's Network value, and the fee is the
                        // coin's own NetworkFee. isToken is normalized to 0, so any non-1 request
                        // value comes back as 0.
                        x.Symbol = coin.Symbol;
                        x.Type = coin.Network;
                        x.CoinID = coin.CoinID;

                        x.isToken = 0;
                        x.NetworkFee = coin.NetworkFee;

                    }
                    {
                        // This sits in a plain block that follows the token and coin branches, so
                        // both paths report success with the filled-in model as Data.
                        op.Status = "success";
                        op.Message = "Success get estimated network fee";
                        op.Data = JsonConvert.SerializeObject(x, Formatting.None);
                    }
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
        /// Creates a transfer paid out through Fireblocks. After validation and a per-merchant
        /// duplicate check on PartnerReferenceID, it resolves the balance row, coin and token,
        /// computes Total and decides on approval. Inside the save lock it assigns a TransferID,
        /// stores the row and checks funds. It then parks the transfer as pending, submits it, or
        /// leaves it created for approveTransfer. Except for pending and failed submissions, the
        /// balance is debited and a history row written before returning.
        /// </summary>
        public OutputModel createTransfer(string em, tblT_Transfer x)
        {
            try
            {
                // The key is resolved first, so an unknown key fails with error before any
                // validation message.
                String mid = getMerchantId(em);
                String cid = getCompanyId(em);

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

                if (x.isToken == null)
                {
                    op.Status = "failed";
                    op.Message = "isToken parameter cannot be null";
                    return op;
                }

                if (x.isToken == 1)
                {
                    if (x.TokenID == null || x.TokenID == "")
                    {
                        op.Status = "failed";
                        op.Message = "if isToken equeals to 1, TokenID parameter cannot be null";
                        return op;

                    }
                }

                // Amount is nullable. Null is rejected here, and the next check rejects only
                // negatives, so an amount of 0 is accepted.
                if (x.Amount == null)
                {
                    op.Status = "failed";
                    op.Message = "Amount parameter cannot be null";
                    return op;

                }

                if (x.Amount < 0)
                {
                    op.Status = "failed";
                    op.Message = "Amount parameter cannot be less than 0";

                    return op;
                }

                // isFeeIncluded is a 0 or 1 flag. With 1, the network fee comes out of Amount and
                // less is sent. With 0, the fee is charged to the balance on top of Amount.
                if (x.isFeeIncluded == null)
                {
                    op.Status = "failed";
                    op.Message = "isFeeIncluded parameter cannot be null";
                    return op;

                }

                if (x.isFeeIncluded < 0 || x.isFeeIncluded > 1)
                {
                    op.Status = "failed";
                    op.Message = "isFeeIncluded parameter value should be 0 or 1";

                    return op;
                }

                // The address is only checked for presence. Its format is not validated before it
                // is sent to the gateway.
                if (x.Address == null || x.Address == "")
                {
                    op.Status = "failed";
                    op.Message = "Address parameter cannot be null";
                    return op;
                }

                // PartnerReferenceID is required here, so the GUID fallback inside the lock below
                // never fills it on this path.
                if (x.PartnerReferenceID == null || x.PartnerReferenceID == "")
                {
                    op.Status = "failed";
                    op.Message = "PartnerReferenceID parameter cannot be null";
                    return op;
                }


                // The duplicate check is scoped to the merchant, so different merchants may reuse
                // the same reference. It runs before the save lock is taken.
                var exist = db.tblT_Transfer.Where(p => p.PartnerReferenceID == x.PartnerReferenceID && p.MerchantID == mid).FirstOrDefault();
                if (exist != null)
                {
                    op.Status = "failed";
                    op.Message = "PartnerReferenceID parameter exist";
                    return op;
                }


                // CompanyID is stamped from the key, not taken from the request, so a caller
                // cannot file a transfer under another company.
                x.CompanyID = cid;
                tblM_Company_Merchant_Balance balance;

                // The balance row is chosen by merchant and CoinID, plus TokenID for tokens. Any
                // isToken value other than 0 takes the token query. A missing balance row leaves
                // balance null, and the coin query below then throws into the error result.
                if (x.isToken == 0)
                {
                    balance = db.tblM_Company_Merchant_Balance.Where(p => p.MerchantID == mid && p.CoinID == x.CoinID && p.isToken == 0).FirstOrDefault();
                }
                else
                {
                    balance = db.tblM_Company_Merchant_Balance.Where(p => p.MerchantID == mid && p.CoinID == x.CoinID && p.isToken == 1 && p.TokenID == x.TokenID).FirstOrDefault();
                }
                // The coin must be active and mapped to a Fireblocks asset. A coin without a
                // FireblocksID ends in Coin is not found.
                var coin = db.tblM_Coin.Where(p => p.CoinID == balance.CoinID && p.isActive == 1 && p.FireblocksID != null).FirstOrDefault();

                if (coin != null)
                {
                    // VendorAssetID starts as the coin's asset ID. The token branches replace it
                    // with the token's own asset ID, so the gateway is told which asset to move.
                    x.Coin = coin.ChainName;
                    x.CoinImageURL = coin.ImageURL;
                    x.VendorName = "Fireblocks";
                    x.VendorAssetID = coin.FireblocksID;

                    // avai holds the merchant's availability row for this asset, which supplies
                    // TransferThreshold. It stays null unless a branch below finds one, and null
                    // blocks creation.
                    tblM_Company_Merchant_Payment_Availability avai = null;

                    // The branch follows the stored balance row's isToken, not the request. Only
                    // four chains are accepted here, and any other ChainName returns Token is not
                    // found. For a matched chain, an inactive token, a missing token or one
                    // without a FireblocksID leaves avai null, so the request ends at Threshold is
                    // not found.
                    if (balance.isToken == 1)
                    {
                        x.isToken = 1;

                        if (coin.ChainName.ToLower() == "ethereum")
                        {
                            // Token rows must also be active and mapped to a Fireblocks asset, and
                            // they are keyed by the TokenID taken from the balance row.
                            var token = db.tblM_Coin_ETH_Token.Where(p => p.TokenID == balance.TokenID && p.isActive == 1 && p.FireblocksID != null).FirstOrDefault();

                            if (token != null)
                            {

                                // Currency and Symbol both take the token's symbol, which also
                                // labels the negative-total message below.
                                x.NetworkType = token.Type;
                                x.Currency = token.Symbol;
                                x.Token = token.Name;
                                x.Symbol = token.Symbol;
                                x.TokenImageURL = token.ImageURL;
                                x.TokenID = token.TokenID;
                                // chainCoin is fetched by coin.CoinID, so x.CoinID ends up equal
                                // to the chain coin's ID, which the availability query on the next
                                // lines relies on.
                                var chainCoin = db.tblM_Coin.Where(p => p.CoinID == coin.CoinID).FirstOrDefault();



                                x.CoinID = chainCoin.CoinID;


                                x.NetworkFee = token.NetworkFee;


                                // The availability row is matched on merchant, chain CoinID and
                                // TokenID, so each token can have its own threshold.
                                avai = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid && p.CoinID == x.CoinID && p.isToken == 1 && p.TokenID == x.TokenID).FirstOrDefault();

                                x.VendorName = "Fireblocks";
                                x.VendorAssetID = token.FireblocksID;
                            }
                        }
                        else if (coin.ChainName.ToLower() == "binance")
                        {
                            // Same steps as the ethereum branch, read from the BSC token table.
                            var token = db.tblM_Coin_BSC_Token.Where(p => p.TokenID == balance.TokenID && p.isActive == 1 && p.FireblocksID != null).FirstOrDefault();

                            if (token != null)
                            {

                                x.NetworkType = token.Type;
                                x.Currency = token.Symbol;
                                x.Token = token.Name;
                                x.Symbol = token.Symbol;
                                x.TokenImageURL = token.ImageURL;
                                x.TokenID = token.TokenID;
                                var chainCoin = db.tblM_Coin.Where(p => p.CoinID == coin.CoinID).FirstOrDefault();


                                x.CoinID = chainCoin.CoinID;
                                x.NetworkFee = token.NetworkFee;


                                avai = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid && p.CoinID == x.CoinID && p.isToken == 1 && p.TokenID == x.TokenID).FirstOrDefault();

                                x.VendorName = "Fireblocks";
                                x.VendorAssetID = token.FireblocksID;
                            }
                        }
                        else if (coin.ChainName.ToLower() == "tron")
                        {
                            // Same steps as the ethereum branch, read from the TRON token table.
                            var token = db.tblM_Coin_TRON_Token.Where(p => p.TokenID == balance.TokenID && p.isActive == 1 && p.FireblocksID != null).FirstOrDefault();

                            if (token != null)
                            {

                                x.NetworkType = token.Type;
                                x.Currency = token.Symbol;
                                x.Token = token.Name;
                                x.Symbol = token.Symbol;
                                x.TokenImageURL = token.ImageURL;
                                x.TokenID = token.TokenID;
                                var chainCoin = db.tblM_Coin.Where(p => p.CoinID == coin.CoinID).FirstOrDefault();

                                x.CoinID = chainCoin.CoinID;
                                x.NetworkFee = token.NetworkFee;


                                avai = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid && p.CoinID == x.CoinID && p.isToken == 1 && p.TokenID == x.TokenID).FirstOrDefault();

                                x.VendorName = "Fireblocks";
                                x.VendorAssetID = token.FireblocksID;
                            }
                        }
                        else if (coin.ChainName.ToLower() == "solana")
                        {
                            // Same steps as the ethereum branch, read from the SOL token table.
                            var token = db.tblM_Coin_SOL_Token.Where(p => p.TokenID == balance.TokenID && p.isActive == 1 && p.FireblocksID != null).FirstOrDefault();

                            if (token != null)
                            {

                                x.NetworkType = token.Type;
                                x.Currency = token.Symbol;
                                x.Token = token.Name;
                                x.Symbol = token.Symbol;
                                x.TokenImageURL = token.ImageURL;
                                x.TokenID = token.TokenID;
                                var chainCoin = db.tblM_Coin.Where(p => p.CoinID == coin.CoinID).FirstOrDefault();


                                x.CoinID = chainCoin.CoinID;

                                x.NetworkFee = token.NetworkFee;


                                avai = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid && p.CoinID == x.CoinID && p.isToken == 1 && p.TokenID == x.TokenID).FirstOrDefault();

                                x.VendorName = "Fireblocks";
                                x.VendorAssetID = token.FireblocksID;
                            }
                        }
                        else
                        {
                            // Reached for chains with no branch above, such as cardano or polygon.
                            // Nothing has been stored yet, so returning here leaves no trace.
                            op.Status = "failed";
                            op.Message = "Token is not found";

                            return op;
                            
                        }

                    }
                    else
                    {

                        // Plain coin path: Currency and Symbol are the coin's symbol, NetworkType
                        // is its Network, and the availability row is the merchant's non-token row
                        // for the coin.
                        x.Symbol = coin.Symbol;
                        x.NetworkType = coin.Network;
                        x.Currency = coin.Symbol;
                        x.CoinID = coin.CoinID;

                        x.isToken = 0;
                        x.NetworkFee = coin.NetworkFee;

                        avai = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid && p.CoinID == x.CoinID && p.isToken == 0).FirstOrDefault();

                    }
                    // Commission and gas are fixed at zero on this path, so Total starts equal to
                    // Amount.
                    x.CommisionInPercentage = 0;
                    x.Commision = 0;
                    x.GasFee = 0;
                    x.Total = x.Amount - x.Commision - x.GasFee;

                    // Worked example with Amount 100 and NetworkFee 2. With isFeeIncluded 1, Total
                    // is 98 and the balance is later debited 100. With isFeeIncluded 0, Total is
                    // 100 and the debit is 102. Total is the amount the gateway is asked to send.
                    if (x.isFeeIncluded == 1)
                    {
                        x.Total = x.Total - x.NetworkFee;
                    }
                    // Only possible when the fee is included and exceeds Amount. For example,
                    // Amount 1 with NetworkFee 2 gives Total -1 and stops here before anything is
                    // saved.
                    if(x.Total<0)
                    {
                        op.Status = "failed";
                        op.Message = "Your total is less than "+x.Symbol+" 0";

                        return op;
                    }

                    // Defaults for a new row. Status may be changed again below to pending, in
                    // progress or failed before the call returns.
                    x.isActive = 1;
                    x.isTransferred = 0;
                    x.Status = "created";
                    x.DateCreated = DateTime.Now;
                    x.isTransferred = 0;
                    x.BalanceID = balance.BalanceID;
                    x.MerchantID = mid;

                    // A TransferThreshold of 0 turns approval off. Otherwise an Amount at or above
                    // the threshold needs approval. For example, with a threshold of 50, amounts
                    // of 50 or 80 set isNeedApproval to 1, and 49.9 sets it to 0. The comparison
                    // uses Amount, not Total.
                    if (avai != null)
                    {
                        if (avai.TransferThreshold == 0)
                        {
                            x.Status = "created";
                            x.isNeedApproval = 0;
                        }
                        else
                        {
                            if (x.Amount >= avai.TransferThreshold)
                            {
                                x.Status = "created";
                                x.isNeedApproval = 1;
                            }
                            else
                            {
                                x.isNeedApproval = 0;
                            }
                        }
                    }
                    else
                    {
                        // A merchant with no availability row for this coin or token cannot create
                        // transfers for it.
                        op.Status = "failed";
                        op.Message = "Threshold is not found";
                        return op;
                    }

                    // The lock on Common.saveLock makes the counter increment, insert, funds
                    // check, gateway call and debit run one request at a time within this process.
                    // As a result, two creates here cannot take the same counter value or both
                    // pass the funds check against one balance.
                    lock (Common.saveLock)
                    {
                        //generate id
                        var counter = db.tblM_Setting_Counter.Where(p => p.ID == 3).FirstOrDefault();

                        // Counter row 3 supplies the transfer sequence. The increment is on a
                        // tracked entity, so the SaveChanges below stores the new value together
                        // with the transfer. A null Value would make the formatting on the next
                        // line throw.
                        counter.Value += 1;

                        // Built from the QRT-TRF- prefix, today's local date as yyyyMMdd and the
                        // counter padded to seven digits. For example, a counter of 42 ends in
                        // -0000042, and values above 9999999 print in full. The counter is not
                        // reset per day here, so the number keeps rising across dates.
                        x.TransferID = "QRT-TRF-" + DateTime.Today.ToString("yyyyMMdd") + "-" + counter.Value.Value.ToString("0000000");

                        if (x.PartnerReferenceID == null || x.PartnerReferenceID == "")
                        {
                            x.PartnerReferenceID = Guid.NewGuid().ToString();
                        }
                        db.tblT_Transfer.Add(x);
                        // Stores the transfer and the counter update together. From this point the
                        // row exists, even if a later step fails or throws.
                        db.SaveChanges();

                        // calc is what the balance must cover: Amount alone when the fee is
                        // included, or Amount plus NetworkFee when it is charged on top. This
                        // matches the debit taken further down.
                        decimal calc = 0;

                        if(x.isFeeIncluded==1)
                        {
                            calc = x.Amount.Value;
                        }
                        else
                        {
                            calc = x.Amount.Value + x.NetworkFee.Value;
                        }

                        // Reload rereads the balance row from the database, replacing the copy
                        // loaded before the lock. The funds check therefore sees debits made by
                        // requests that held the lock earlier.
                        db.Entry(balance).Reload();
                        // Underfunded transfers are kept as pending with an explanatory message,
                        // and Status pending is returned. No debit is taken. retryTransfer later
                        // rechecks funds and performs the debit.
                        if(balance.Balance < calc)
                        {
                            var tr = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                            tr.Status = "pending";
                            tr.StatusMessage = "Transfer created but in pending status because your balance is not enough. Please topup your balance and re run this transfer by TransferID";

                            db.SaveChanges();
                            op.Status = "pending";
                            op.Message = x.StatusMessage;
                            op.Data = JsonConvert.SerializeObject(db.vw_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault(), Formatting.None);
                            return op;
                        }

                        // Only transfers that need no approval are sent now. Those needing
                        // approval stay created for approveTransfer, and the balance and history
                        // steps below still run for them.
                        if (x.isNeedApproval == 0)
                        {

                            x.Status = "in progress";

                            // The request moves Total from vault account 1 to a one-time address
                            // given by the caller. externalTxId and the address tag both carry the
                            // TransferID, which ties the vendor transaction to this row.
                            FBCreateTransactionRequestModel y = new FBCreateTransactionRequestModel();

                            y.operation = "TRANSFER";

                            y.externalTxId = x.TransferID;

                            y.assetId = x.VendorAssetID;

                            // The amount is sent as the decimal's default string form. Total has
                            // already had any included fee removed.
                            y.amount = x.Total.Value.ToString();

                            y.treatAsGrossAmount = false;

                            y.source = new FBCreateTransactionRequestModel.Source();
                            y.source.type = "VAULT_ACCOUNT";
                            y.source.subType = "Internal";

                            y.source.id = "1";

                            y.destination = new FBCreateTransactionRequestModel.Destination();
                            y.destination.type = "ONE_TIME_ADDRESS";
                            y.destination.oneTimeAddress = new FBCreateTransactionRequestModel.OneTimeAddress();
                            y.destination.oneTimeAddress.address = x.Address;
                            y.destination.oneTimeAddress.tag = y.externalTxId;

                            // The code treats a null response as failure and any non-null response
                            // as accepted.
                            var response = FireblocksService.transferAsset(y);

                            // On acceptance the row moves to in progress, and Param5 is set to 1
                            // for Fireblocks submissions, whereas the Liminal methods store a
                            // wallet id from the response there.
                            if (response != null)
                            {
                                var updx = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                                updx.Status = "in progress";
                                updx.DateModified = DateTime.Now;
                                updx.Param5 = "1";
                                db.SaveChanges();

                            }
                            else
                            {
                                // On a null response the stored row is marked failed, and the
                                // method returns before the debit. The row and its counter number
                                // remain in the table.
                                var updx = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                                updx.Status = "failed";
                                updx.DateModified = DateTime.Now;
                                db.SaveChanges();

                                op.Status = "failed";
                                op.Message = "Failed create transfer";
                                return op;

                            }
                        }

                  
                        // The view is read before the balance change, so Data shows the transfer
                        // as stored, and its BalanceID selects the balance row to debit.
                        var data = db.vw_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();

                        var merchantBalance = db.tblM_Company_Merchant_Balance.Where(p => p.BalanceID == data.BalanceID).FirstOrDefault();


                        tblH_User_Merchant_Balance z = new tblH_User_Merchant_Balance();
                        z.TransactionID = data.TransferID;
                        z.CompanyID = data.CompanyID;
                        z.MerchantID = data.MerchantID;
                        z.BalanceID = data.BalanceID;
                        z.Type = "Transfer";
                        // BalancePrevious is taken before the subtraction, so the history row
                        // records the balance on both sides of the debit.
                        z.BalancePrevious = merchantBalance.Balance;
                        z.NetworkFee = data.NetworkFee;
                        z.Amount = data.Amount;
                        z.Commision = data.Commision;
                        z.CommisionInPercentage = data.CommisionInPercentage;
                        z.GasFee = 0;

                        // The debit mirrors calc: Amount plus NetworkFee when the fee is charged
                        // on top, Amount alone when it was taken out of Total. With the example
                        // above, a balance of 500 becomes 398 or 400.
                        if (data.isFeeIncluded == 0)
                        {
                       

                            merchantBalance.Balance = merchantBalance.Balance - data.Amount - data.NetworkFee;
                        }
                        else
                        {
                       
                            merchantBalance.Balance = merchantBalance.Balance - data.Amount;
                        }
               
                        z.Balance = merchantBalance.Balance;
                        z.BalanceHold = 0;
                        z.CreatedDate = DateTime.Now;
                        db.tblH_User_Merchant_Balance.Add(z);
                        // One SaveChanges stores the new balance and the history row together,
                        // still inside the lock.
                        db.SaveChanges();

                        op.Status = "success";
                        op.Message = "Success create transfer";
                        op.Data = JsonConvert.SerializeObject(data, Formatting.None);
                    }
                 
                }
                else
                {
                    // Reached when the balance row's coin is inactive, has no FireblocksID, or
                    // does not exist.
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
        /// Liminal counterpart of createTransfer, with the same validation, pricing, threshold and
        /// pending rules. It pays out from the coin's withdrawal wallet through LiminalService. In
        /// this method the coin needs no FireblocksID, token lookups ignore isActive, six chains
        /// are checked, no save lock is taken, and funds are compared against the balance as first
        /// loaded, without a reload.
        /// </summary>
        public OutputModel createTransferLiminal(string em, tblT_Transfer x)
        {
            try
            {
                String mid = getMerchantId(em);
                String cid = getCompanyId(em);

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

                if (x.isToken == null)
                {
                    op.Status = "failed";
                    op.Message = "isToken parameter cannot be null";
                    return op;
                }

                if (x.isToken == 1)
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

                if (x.Amount < 0)
                {
                    op.Status = "failed";
                    op.Message = "Amount parameter cannot be less than 0";

                    return op;
                }

                if (x.isFeeIncluded == null)
                {
                    op.Status = "failed";
                    op.Message = "isFeeIncluded parameter cannot be null";
                    return op;

                }

                if (x.isFeeIncluded < 0 || x.isFeeIncluded > 1)
                {
                    op.Status = "failed";
                    op.Message = "isFeeIncluded parameter value should be 0 or 1";

                    return op;
                }

                if (x.Address == null || x.Address == "")
                {
                    op.Status = "failed";
                    op.Message = "Address parameter cannot be null";
                    return op;
                }

                if (x.PartnerReferenceID == null || x.PartnerReferenceID == "")
                {
                    op.Status = "failed";
                    op.Message = "PartnerReferenceID parameter cannot be null";
                    return op;
                }


                // The duplicate reference check is scoped to the merchant, as in createTransfer.
                var exist = db.tblT_Transfer.Where(p => p.PartnerReferenceID == x.PartnerReferenceID && p.MerchantID == mid).FirstOrDefault();
                if (exist != null)
                {
                    op.Status = "failed";
                    op.Message = "PartnerReferenceID parameter exist";
                    return op;
                }


                x.CompanyID = cid;

                // currency and address carry the token symbol and token address into the Liminal
                // token request. They stay empty for plain coins, which use the coin request
                // instead.
                var currency = "";
                var address = "";
                tblM_Company_Merchant_Payment_Availability avai = null;
                tblM_Company_Merchant_Balance balance;

                // The balance row is picked by merchant and CoinID, plus TokenID for tokens. A
                // missing row leaves balance null, and the next query throws into the error
                // result.
                if (x.isToken == 0)
                {
                    balance = db.tblM_Company_Merchant_Balance.Where(p => p.MerchantID == mid && p.CoinID == x.CoinID && p.isToken == 0).FirstOrDefault();
                }
                else
                {
                    balance = db.tblM_Company_Merchant_Balance.Where(p => p.MerchantID == mid && p.CoinID == x.CoinID && p.isToken == 1 && p.TokenID == x.TokenID).FirstOrDefault();
                }
                // Any existing coin is accepted here. There is no active or vendor mapping filter
                // as in createTransfer.
                var coin = db.tblM_Coin.Where(p => p.CoinID == balance.CoinID).FirstOrDefault();

                if (coin != null)
                {
                    x.Coin = coin.ChainName;
                    x.CoinImageURL = coin.ImageURL;

                    // Six independent ifs, at most one of which matches a ChainName. An unmatched
                    // chain or a missing token leaves avai null, and the request ends at Threshold
                    // is not found.
                    if (balance.isToken == 1)
                    {
                        x.isToken = 1;

                        if (coin.ChainName.ToLower() == "ethereum")
                        {
                            var token = db.tblM_Coin_ETH_Token.Where(p => p.TokenID == balance.TokenID).FirstOrDefault();

                            if (token != null)
                            {

                                x.NetworkType = token.Type;
                                x.Currency = token.Symbol;
                                x.Token = token.Name;
                                x.Symbol = token.Symbol;
                                x.TokenImageURL = token.ImageURL;
                                x.TokenID = token.TokenID;
                                // As in createTransfer, the chain coin is refetched by its own ID,
                                // so x.CoinID becomes the chain coin's ID. Both the availability
                                // query and the withdrawal wallet lookup depend on that.
                                var chainCoin = db.tblM_Coin.Where(p => p.CoinID == coin.CoinID).FirstOrDefault();

                                x.CoinID = chainCoin.CoinID;
                                x.NetworkFee = token.NetworkFee;

                                currency = x.Symbol;
                                // token.Address is later passed as tokenAddress in the Liminal
                                // request to identify the token.
                                address = token.Address;


                                avai = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid && p.CoinID == x.CoinID && p.isToken == 1 && p.TokenID == x.TokenID).FirstOrDefault();


                            }
                        }

                        if (coin.ChainName.ToLower() == "binance")
                        {
                            // Same steps as the ethereum branch, read from the BSC token table.
                            var token = db.tblM_Coin_BSC_Token.Where(p => p.TokenID == balance.TokenID).FirstOrDefault();

                            if (token != null)
                            {

                                x.NetworkType = token.Type;
                                x.Currency = token.Symbol;
                                x.Token = token.Name;
                                x.Symbol = token.Symbol;
                                x.TokenImageURL = token.ImageURL;
                                x.TokenID = token.TokenID;
                                var chainCoin = db.tblM_Coin.Where(p => p.CoinID == coin.CoinID).FirstOrDefault();

                                x.CoinID = chainCoin.CoinID;
                                x.NetworkFee = token.NetworkFee;


                                currency = x.Symbol;
                                address = token.Address;


                                avai = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid && p.CoinID == x.CoinID && p.isToken == 1 && p.TokenID == x.TokenID).FirstOrDefault();


                            }
                        }

                        if (coin.ChainName.ToLower() == "tron")
                        {
                            // Same steps as the ethereum branch, read from the TRON token table.
                            var token = db.tblM_Coin_TRON_Token.Where(p => p.TokenID == balance.TokenID).FirstOrDefault();

                            if (token != null)
                            {

                                x.NetworkType = token.Type;
                                x.Currency = token.Symbol;
                                x.Token = token.Name;
                                x.Symbol = token.Symbol;
                                x.TokenImageURL = token.ImageURL;
                                x.TokenID = token.TokenID;
                                var chainCoin = db.tblM_Coin.Where(p => p.CoinID == coin.CoinID).FirstOrDefault();


                                x.CoinID = chainCoin.CoinID;

                                x.NetworkFee = token.NetworkFee;

                                currency = x.Symbol;
                                address = token.Address;


                                avai = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid && p.CoinID == x.CoinID && p.isToken == 1 && p.TokenID == x.TokenID).FirstOrDefault();


                            }
                        }

                        if (coin.ChainName.ToLower() == "solana")
                        {
                            // Same steps as the ethereum branch, read from the SOL token table.
                            var token = db.tblM_Coin_SOL_Token.Where(p => p.TokenID == balance.TokenID).FirstOrDefault();

                            if (token != null)
                            {

                                x.NetworkType = token.Type;
                                x.Currency = token.Symbol;
                                x.Token = token.Name;
                                x.Symbol = token.Symbol;
                                x.TokenImageURL = token.ImageURL;
                                x.TokenID = token.TokenID;
                                var chainCoin = db.tblM_Coin.Where(p => p.CoinID == coin.CoinID).FirstOrDefault();

                                x.CoinID = chainCoin.CoinID;

                                x.NetworkFee = token.NetworkFee;

                                currency = x.Symbol;
                                address = token.Address;


                                avai = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid && p.CoinID == x.CoinID && p.isToken == 1 && p.TokenID == x.TokenID).FirstOrDefault();


                            }
                        }

                        if (coin.ChainName.ToLower() == "cardano")
                        {
                            // Same steps as the ethereum branch, read from the CARDANO token
                            // table.
                            var token = db.tblM_Coin_CARDANO_Token.Where(p => p.TokenID == balance.TokenID).FirstOrDefault();

                            if (token != null)
                            {

                                x.NetworkType = token.Type;
                                x.Currency = token.Symbol;
                                x.Token = token.Name;
                                x.Symbol = token.Symbol;
                                x.TokenImageURL = token.ImageURL;
                                x.TokenID = token.TokenID;
                                var chainCoin = db.tblM_Coin.Where(p => p.CoinID == coin.CoinID).FirstOrDefault();

                                x.CoinID = chainCoin.CoinID;
                                x.NetworkFee = token.NetworkFee;

                                currency = x.Symbol;
                                address = token.Address;


                                avai = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid && p.CoinID == x.CoinID && p.isToken == 1 && p.TokenID == x.TokenID).FirstOrDefault();


                            }
                        }

                        if (coin.ChainName.ToLower() == "polygon")
                        {
                            // Same steps as the ethereum branch, read from the POLYGON token
                            // table.
                            var token = db.tblM_Coin_POLYGON_Token.Where(p => p.TokenID == balance.TokenID).FirstOrDefault();

                            if (token != null)
                            {

                                x.NetworkType = token.Type;
                                x.Currency = token.Symbol;
                                x.Token = token.Name;
                                x.Symbol = token.Symbol;
                                x.TokenImageURL = token.ImageURL;
                                x.TokenID = token.TokenID;
                                var chainCoin = db.tblM_Coin.Where(p => p.CoinID == coin.CoinID).FirstOrDefault();

                                x.CoinID = chainCoin.CoinID;
                                x.NetworkFee = token.NetworkFee;

                                currency = x.Symbol;
                                address = token.Address;


                                avai = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid && p.CoinID == x.CoinID && p.isToken == 1 && p.TokenID == x.TokenID).FirstOrDefault();


                            }
                        }

                    }
                    else
                    {

                        // Plain coin path. It is identical to createTransfer's, including the
                        // non-token availability row.
                        x.Symbol = coin.Symbol;
                        x.NetworkType = coin.Network;
                        x.Currency = coin.Symbol;
                        x.CoinID = coin.CoinID;

                        x.isToken = 0;
                        x.NetworkFee = coin.NetworkFee;

                        avai = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid && p.CoinID == x.CoinID && p.isToken == 0).FirstOrDefault();

                    }
                    // Same pricing as createTransfer. Commission and gas are zero, and Total is
                    // Amount, less NetworkFee when isFeeIncluded is 1.
                    x.CommisionInPercentage = 0;
                    x.Commision = 0;
                    x.GasFee = 0;
                    x.Total = x.Amount - x.Commision - x.GasFee;

                    if (x.isFeeIncluded == 1)
                    {
                        x.Total = x.Total - x.NetworkFee;
                    }
                    // For example, Amount 1 and an included fee of 2 give Total -1, which is
                    // rejected before the row is saved.
                    if (x.Total < 0)
                    {
                        op.Status = "failed";
                        op.Message = "Your total is less than " + x.Symbol + " 0";

                        return op;
                    }


                    x.isActive = 1;
                    x.isTransferred = 0;
                    x.Status = "created";
                    
                    x.DateCreated = DateTime.Now;
                    x.isTransferred = 0;
                    x.BalanceID = balance.BalanceID;
                    x.MerchantID = mid;

                    // Same threshold rule as createTransfer. A threshold of 0 disables approval,
                    // and otherwise an Amount at or above it sets isNeedApproval to 1.
                    if (avai != null)
                    {
                        if (avai.TransferThreshold == 0)
                        {
                            x.Status = "created";
                            x.isNeedApproval = 0;
                        }
                        else
                        {
                            if (x.Amount >= avai.TransferThreshold)
                            {
                                x.Status = "created";
                                x.isNeedApproval = 1;
                            }
                            else
                            {
                                x.isNeedApproval = 0;
                            }
                        }
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Threshold is not found";
                        return op;
                    }

                    //generate id
                    var counter = db.tblM_Setting_Counter.Where(p => p.ID == 3).FirstOrDefault();

                    // Uses the same counter row 3 as createTransfer, so both methods draw
                    // TransferIDs from one sequence. This increment happens outside
                    // Common.saveLock.
                    counter.Value += 1;

                    x.TransferID = "QRT-TRF-" + DateTime.Today.ToString("yyyyMMdd") + "-" + counter.Value.Value.ToString("0000000");

                    if (x.PartnerReferenceID == null || x.PartnerReferenceID == "")
                    {
                        x.PartnerReferenceID = Guid.NewGuid().ToString();
                    }
                    db.tblT_Transfer.Add(x);
                    // Saves the transfer and the counter update together. The row exists from here
                    // on.
                    db.SaveChanges();

                    // calc follows the same rule as createTransfer: Amount when the fee is
                    // included, Amount plus NetworkFee when it is charged on top.
                    decimal calc = 0;
                    if (x.isFeeIncluded == 1)
                    {
                        calc = x.Amount.Value;
                    }
                    else
                    {
                        calc = x.Amount.Value + x.NetworkFee.Value;
                    }

                    // The comparison uses the balance entity as loaded near the start of the call,
                    // without a Reload.
                    if (balance.Balance < calc)
                    {
                        var tr = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                        tr.Status = "pending";
                        tr.StatusMessage = "Transfer created but in pending status because your balance is not enough. Please topup your balance and re run this transfer by TransferID";

                        db.SaveChanges();
                        op.Status = "pending";
                        op.Message = x.StatusMessage;
                        op.Data = JsonConvert.SerializeObject(db.vw_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault(), Formatting.None);
                        return op;
                    }

                    // Only transfers needing no approval are sent now. The others stay created for
                    // approveTransferLiminal, while the debit below still applies to them.
                    if (x.isNeedApproval == 0)
                    {

                        x.Status = "in progress";


                        if (x.isToken == 1)
                        {

                            TransferUsingTokenRequest y = new TransferUsingTokenRequest();

                            y.wallet = new TransferUsingTokenRequest.Wallet();
                            y.wallet.tokenOptions = new TransferUsingTokenRequest.TokenOptions();
                            y.transactions = new TransferUsingTokenRequest.Transactions();
                            y.transactions.recipientsData = new TransferUsingTokenRequest.RecipientsData();
                            y.transactions.recipientsData.recipients = new List<TransferUsingTokenRequest.Recipient>();

                            // The first Withdrawal wallet for the transfer's CoinID supplies the
                            // Liminal wallet ID and coin. For tokens this is the chain coin's
                            // wallet, since x.CoinID was set to the chain coin. Convert.ToInt32
                            // throws on a non-numeric LiminalWalletID, and a missing wallet row
                            // throws on access.
                            var walletL = db.vw_Wallet.Where(p => p.CoinID == x.CoinID && p.Type == "Withdrawal").FirstOrDefault();

                            y.wallet.allToken = true;
                            y.wallet.walletId = Convert.ToInt32(walletL.LiminalWalletID);
                            y.wallet.coin = walletL.Coin;
                            // The token is identified to Liminal by the symbol and address
                            // captured from the token row in the chain branch above.
                            y.wallet.tokenOptions.tokenName = currency;
                            y.wallet.tokenOptions.tokenAddress = address;

                            // sequenceId carries the caller's PartnerReferenceID, linking the
                            // Liminal transfer to the merchant's reference rather than to the
                            // TransferID.
                            y.transactions.recipientsData.sequenceId = x.PartnerReferenceID;

                            var rec = new TransferUsingTokenRequest.Recipient();
                            // A single recipient receives Total, the amount after any included
                            // fee.
                            rec.amount = x.Total.Value;
                            rec.address = x.Address;

                            y.transactions.recipientsData.recipients.Add(rec);

                            var response = LiminalService.transferToken(y);

                            if (response != null)
                            {

                                // Only a response with success true updates the row. Block number,
                                // sending address, identifier and wallet id are kept in Param1,
                                // Param2, Param3 and Param5.
                                if (response.success == true)
                                {
                                    var updx = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                                    updx.Status = "in progress";
                                    updx.DateModified = DateTime.Now;

                                    updx.Param1 = response.data.blockNumber.ToString();
                                    updx.Param2 = response.data.fromAddress;
                                    updx.Param3 = response.data.identifier;

                                    updx.Param5 = response.data.walletid;

                                    db.SaveChanges();
                                }

                            }
                            else
                            {
                                // A null response marks the stored row failed and returns before
                                // the balance is debited.
                                var updx = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                                updx.Status = "failed";
                                updx.DateModified = DateTime.Now;
                                db.SaveChanges();

                                op.Status = "failed";
                                op.Message = "Failed create transfer";
                                return op;

                            }

                        }
                        else
                        {
                            // Plain coin request: the same wallet, sequence and recipient fields
                            // as the token request, without token options.
                            TransferUsingCoinRequest y = new TransferUsingCoinRequest();

                            y.wallet = new TransferUsingCoinRequest.Wallet();
                            y.transactions = new TransferUsingCoinRequest.Transactions();
                            y.transactions.recipientsData = new TransferUsingCoinRequest.RecipientsData();
                            y.transactions.recipientsData.recipients = new List<TransferUsingCoinRequest.Recipient>();

                            // The withdrawal wallet lookup is the same as in the token branch,
                            // keyed by the coin's CoinID.
                            var walletL = db.vw_Wallet.Where(p => p.CoinID == x.CoinID && p.Type == "Withdrawal").FirstOrDefault();



                            y.wallet.allToken = true;
                            y.wallet.walletId = Convert.ToInt32(walletL.LiminalWalletID);
                            y.wallet.coin = walletL.Coin;

                            y.transactions.recipientsData.sequenceId = x.PartnerReferenceID;

                            var rec = new TransferUsingCoinRequest.Recipient();
                            rec.amount = x.Total.Value;
                            rec.address = x.Address;

                            y.transactions.recipientsData.recipients.Add(rec);

                            // Response handling matches the token branch: the same Param fields
                            // are filled on success, and a null response marks the row failed and
                            // returns.
                            var response = LiminalService.transferCoin(y);

                            if (response != null)
                            {

                                if (response.success == true)
                                {
                                    var updx = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                                    updx.Status = "in progress";
                                    updx.DateModified = DateTime.Now;

                                    updx.Param1 = response.data.blockNumber.ToString();
                                    updx.Param2 = response.data.fromAddress;
                                    updx.Param3 = response.data.identifier;

                                    updx.Param5 = response.data.walletid;

                                    db.SaveChanges();
                                }

                            }
                            else
                            {
                                var updx = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                                updx.Status = "failed";
                                updx.DateModified = DateTime.Now;
                                db.SaveChanges();

                                op.Status = "failed";
                                op.Message = "Failed create transfer";
                                return op;

                            }

                        }

                    }

                    // The view row is read before the debit. Its BalanceID picks the balance row
                    // that is charged.
                    var data = db.vw_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();

                    var merchantBalance = db.tblM_Company_Merchant_Balance.Where(p => p.BalanceID == data.BalanceID).FirstOrDefault();


                    tblH_User_Merchant_Balance z = new tblH_User_Merchant_Balance();
                    z.TransactionID = data.TransferID;
                    z.CompanyID = data.CompanyID;
                    z.MerchantID = data.MerchantID;
                    z.BalanceID = data.BalanceID;
                    z.Type = "Transfer";
                    // BalancePrevious is captured before the subtraction. The history row also
                    // records the fee, amount and zero commission and gas.
                    z.BalancePrevious = merchantBalance.Balance;
                    z.NetworkFee = data.NetworkFee;
                    z.Amount = data.Amount;
                    z.Commision = data.Commision;
                    z.CommisionInPercentage = data.CommisionInPercentage;
                    z.GasFee = 0;

                    // The debit uses the same rule as calc. For example, Amount 100 and fee 2 with
                    // isFeeIncluded 0 take 102 from the balance, and with 1 they take 100.
                    if (data.isFeeIncluded == 0)
                    {


                        merchantBalance.Balance = merchantBalance.Balance - data.Amount - data.NetworkFee;
                    }
                    else
                    {
                        merchantBalance.Balance = merchantBalance.Balance - data.Amount;
                    }
                    
                    z.Balance = merchantBalance.Balance;
                    z.BalanceHold = 0;
                    z.CreatedDate = DateTime.Now;
                    db.tblH_User_Merchant_Balance.Add(z);
                    // Saves the new balance and the history row together.
                    db.SaveChanges();

                    op.Status = "success";
                    op.Message = "Success create transfer";
                    op.Data = JsonConvert.SerializeObject(data, Formatting.None);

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
        /// Releases a transfer that a create or retry call left waiting. Only a row in status
        /// created with isNeedApproval 1 qualifies, and any other status or flag gives the
        /// not-created message. It saves status approved, then submits to Fireblocks the same way
        /// createTransfer does. No balance change happens here, because the create or retry call
        /// that left the row created already debited it.
        /// </summary>
        public OutputModel approveTransfer(string em, tblT_Transfer x)
        {
            try
            {
                String mid = getMerchantId(em);
                String cid = getCompanyId(em);

                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }


                if (x.TransferID == null || x.TransferID == "")
                {
                    op.Status = "failed";
                    op.Message = "TransferID parameter cannot be null";
                    return op;
                }

                // The lookup is limited to the caller's company and merchant, so another
                // merchant's TransferID is reported as not found.
                var checkTransfer = db.tblT_Transfer.Where(p => p.CompanyID == cid && p.MerchantID == mid && p.TransferID == x.TransferID).FirstOrDefault();

                if (checkTransfer != null)
                {
                    if (checkTransfer.Status == "created" && checkTransfer.isNeedApproval == 1)
                    {

                        // approved and DateApproved are saved before the gateway call. A null
                        // response then moves the row to failed, and an exception from the call
                        // leaves it approved with an error result.
                        checkTransfer.Status = "approved";
                        checkTransfer.DateModified = DateTime.Now;
                        checkTransfer.DateApproved = checkTransfer.DateModified;


                        db.SaveChanges();


                        FBCreateTransactionRequestModel y = new FBCreateTransactionRequestModel();

                        y.operation = "TRANSFER";

                        // externalTxId and the tag are the TransferID, as in createTransfer, and
                        // the amount is the stored Total.
                        y.externalTxId = checkTransfer.TransferID;

                        y.assetId = checkTransfer.VendorAssetID;

                        y.amount = checkTransfer.Total.Value.ToString();

                        y.treatAsGrossAmount = false;

                        y.source = new FBCreateTransactionRequestModel.Source();
                        y.source.type = "VAULT_ACCOUNT";
                        y.source.subType = "Internal";

                        y.source.id = "1";

                        y.destination = new FBCreateTransactionRequestModel.Destination();
                        y.destination.type = "ONE_TIME_ADDRESS";
                        y.destination.oneTimeAddress = new FBCreateTransactionRequestModel.OneTimeAddress();
                        y.destination.oneTimeAddress.address = checkTransfer.Address;
                        y.destination.oneTimeAddress.tag = y.externalTxId;

                        // As elsewhere, any non-null response counts as accepted and moves the row
                        // to in progress with Param5 set to 1.
                        var response = FireblocksService.transferAsset(y);

                        if (response != null)
                        {
                            var updx = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                            updx.Status = "in progress";
                            updx.DateModified = DateTime.Now;
                            updx.Param5 = "1";
                            db.SaveChanges();

                        }
                        else
                        {
                            // The failed status is saved and the method returns failed. The debit
                            // taken at creation is not reversed here.
                            var updx = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                            updx.Status = "failed";
                            updx.DateModified = DateTime.Now;
                            db.SaveChanges();

                            op.Status = "failed";
                            op.Message = "Failed create transfer";
                            return op;

                        }

                        // The view is reread after the updates, so Data reflects the in progress
                        // status.
                        var data = db.vw_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();

                        op.Status = "success";
                        op.Message = "Success approve transfer request";
                        op.Data = JsonConvert.SerializeObject(data, Formatting.None);

                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Failed approve transfer request because the status is not created anymore";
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
        /// Liminal counterpart of approveTransfer, with the same created plus isNeedApproval 1
        /// check and the same approved save before sending. The token symbol and address are not
        /// stored on the transfer, so they are looked up again from the chain's token table using
        /// the stored CoinID and TokenID. No balance change is made.
        /// </summary>
        public OutputModel approveTransferLiminal(string em, tblT_Transfer x)
        {
            try
            {
                String mid = getMerchantId(em);
                String cid = getCompanyId(em);

                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }


                if (x.TransferID == null || x.TransferID == "")
                {
                    op.Status = "failed";
                    op.Message = "TransferID parameter cannot be null";
                    return op;
                }

                var checkTransfer = db.tblT_Transfer.Where(p => p.CompanyID == cid && p.MerchantID == mid && p.TransferID == x.TransferID).FirstOrDefault();

                if (checkTransfer != null)
                {
                    if (checkTransfer.Status == "created" && checkTransfer.isNeedApproval == 1)
                    {

                        checkTransfer.Status = "approved";
                        checkTransfer.DateModified = DateTime.Now;
                        checkTransfer.DateApproved = checkTransfer.DateModified;


                        db.SaveChanges();

                        var currency = "";
                        var address = "";

                        if (checkTransfer.isToken == 1)
                        {

                            TransferUsingTokenRequest y = new TransferUsingTokenRequest();

                            y.wallet = new TransferUsingTokenRequest.Wallet();
                            y.wallet.tokenOptions = new TransferUsingTokenRequest.TokenOptions();
                            y.transactions = new TransferUsingTokenRequest.Transactions();
                            y.transactions.recipientsData = new TransferUsingTokenRequest.RecipientsData();
                            y.transactions.recipientsData.recipients = new List<TransferUsingTokenRequest.Recipient>();

                            // The stored CoinID is the chain coin's ID, which was set at creation,
                            // so its ChainName selects the token table. A missing coin row throws
                            // on the next line.
                            var coin = db.tblM_Coin.Where(p => p.CoinID == checkTransfer.CoinID ).FirstOrDefault();
                    

                            // For ethereum, the name comes from the transfer's stored Symbol,
                            // which createTransferLiminal copied from this token's Symbol. The
                            // other chains read token.Symbol directly.
                            if (coin.ChainName.ToLower() == "ethereum")
                            {
                                var token = db.tblM_Coin_ETH_Token.Where(p => p.TokenID == checkTransfer.TokenID).FirstOrDefault();

                                if(token!=null)
                                {
                                    currency = checkTransfer.Symbol;
                                    address = token.Address;


                                }
                            }

                            if (coin.ChainName.ToLower() == "binance")
                            {
                                var token = db.tblM_Coin_BSC_Token.Where(p => p.TokenID == checkTransfer.TokenID).FirstOrDefault();

                                if (token != null)
                                {
                                    currency = token.Symbol;
                                    address = token.Address;


                                }
                            }

                            if (coin.ChainName.ToLower() == "tron")
                            {
                                var token = db.tblM_Coin_TRON_Token.Where(p => p.TokenID == checkTransfer.TokenID).FirstOrDefault();

                                if (token != null)
                                {
                                    currency = token.Symbol;
                                    address = token.Address;


                                }
                            }

                            if (coin.ChainName.ToLower() == "solana")
                            {
                                var token = db.tblM_Coin_SOL_Token.Where(p => p.TokenID == checkTransfer.TokenID).FirstOrDefault();

                                if (token != null)
                                {
                                    currency = token.Symbol;
                                    address = token.Address;


                                }
                            }

                            if (coin.ChainName.ToLower() == "cardano")
                            {
                                var token = db.tblM_Coin_CARDANO_Token.Where(p => p.TokenID == checkTransfer.TokenID).FirstOrDefault();

                                if (token != null)
                                {
                                    currency = token.Symbol;
                                    address = token.Address;


                                }
                            }

                            if (coin.ChainName.ToLower() == "polygon")
                            {
                                var token = db.tblM_Coin_POLYGON_Token.Where(p => p.TokenID == checkTransfer.TokenID).FirstOrDefault();

                                if (token != null)
                                {
                                    currency = token.Symbol;
                                    address = token.Address;


                                }
                            }

                            // Uses the same withdrawal wallet rule as createTransferLiminal: the
                            // first Withdrawal wallet for the chain coin, with its ID converted to
                            // int.
                            var walletL = db.vw_Wallet.Where(p => p.CoinID == checkTransfer.CoinID && p.Type == "Withdrawal").FirstOrDefault();


                            y.wallet.allToken = true;
                            y.wallet.walletId = Convert.ToInt32(walletL.LiminalWalletID);
                            y.wallet.coin = walletL.Coin;
                            y.wallet.tokenOptions.tokenName = currency;
                            y.wallet.tokenOptions.tokenAddress = address;

                            // The original PartnerReferenceID is reused as sequenceId, and the
                            // stored Total is sent to the stored address.
                            y.transactions.recipientsData.sequenceId = checkTransfer.PartnerReferenceID;

                            var rec = new TransferUsingTokenRequest.Recipient();
                            rec.amount = checkTransfer.Total.Value;
                            rec.address = checkTransfer.Address;

                            y.transactions.recipientsData.recipients.Add(rec);

                            var response = LiminalService.transferToken(y);

                          if(response!=null)
                            {

                                // Only a response with success true moves the row to in progress
                                // and stores the response details in the Param fields.
                                if(response.success==true)
                                {
                                    var updx = db.tblT_Transfer.Where(p => p.TransferID == checkTransfer.TransferID).FirstOrDefault();
                                    updx.Status = "in progress";
                                    updx.DateModified = DateTime.Now;

                                    updx.Param1 = response.data.blockNumber.ToString();
                                    updx.Param2 = response.data.fromAddress;
                                    updx.Param3 = response.data.identifier;

                                    updx.Param5 = response.data.walletid;

                                    db.SaveChanges();
                                }

                            }
                          else
                            {
                                // A null response marks the row failed and returns. The approved
                                // state saved above is overwritten by failed.
                                var updx = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                                updx.Status = "failed";
                                updx.DateModified = DateTime.Now;
                                db.SaveChanges();

                                op.Status = "failed";
                                op.Message = "Failed create transfer";
                                return op;

                            }

                        }
                        else
                        {
                            // Plain coin transfer: the wallet and recipient are built the same way
                            // as in the token branch, minus the token options.
                            TransferUsingCoinRequest y = new TransferUsingCoinRequest();

                            y.wallet = new TransferUsingCoinRequest.Wallet();
                            y.transactions = new TransferUsingCoinRequest.Transactions();
                            y.transactions.recipientsData = new TransferUsingCoinRequest.RecipientsData();
                            y.transactions.recipientsData.recipients = new List<TransferUsingCoinRequest.Recipient>();

                            var coin = db.tblM_Coin.Where(p => p.CoinID == checkTransfer.CoinID).FirstOrDefault();
                            var walletL = db.vw_Wallet.Where(p => p.CoinID == checkTransfer.CoinID && p.Type == "Withdrawal").FirstOrDefault();



                            y.wallet.allToken = true;
                            y.wallet.walletId = Convert.ToInt32(walletL.LiminalWalletID);
                            y.wallet.coin = walletL.Coin;

                            y.transactions.recipientsData.sequenceId = checkTransfer.PartnerReferenceID;

                            var rec = new TransferUsingCoinRequest.Recipient();
                            rec.amount = checkTransfer.Total.Value;
                            rec.address = checkTransfer.Address;

                            y.transactions.recipientsData.recipients.Add(rec);

                            // Response handling is the same as in the token branch.
                            var response = LiminalService.transferCoin(y);

                            if (response != null)
                            {

                                if (response.success == true)
                                {
                                    var updx = db.tblT_Transfer.Where(p => p.TransferID == checkTransfer.TransferID).FirstOrDefault();
                                    updx.Status = "in progress";
                                    updx.DateModified = DateTime.Now;

                                    updx.Param1 = response.data.blockNumber.ToString();
                                    updx.Param2 = response.data.fromAddress;
                                    updx.Param3 = response.data.identifier;

                                    updx.Param5 = response.data.walletid;

                                    db.SaveChanges();
                                }

                            }
                            else
                            {
                                var updx = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                                updx.Status = "failed";
                                updx.DateModified = DateTime.Now;
                                db.SaveChanges();

                                op.Status = "failed";
                                op.Message = "Failed create transfer";
                                return op;

                            }

                        }

                        // The view is reread after the gateway step, so Data shows the final
                        // stored status.
                        var data = db.vw_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();

                        op.Status = "success";
                        op.Message = "Success approve transfer request";
                        op.Data = JsonConvert.SerializeObject(data, Formatting.None);

                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Failed approve transfer request because the status is not created anymore";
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
        /// Resubmits a transfer that createTransfer parked as pending for lack of funds. It
        /// rechecks the balance with the creation rule. A transfer needing no approval is approved
        /// and sent to Fireblocks, and one needing approval returns to created for approveTransfer.
        /// In both cases the balance is debited and a history row written now, since the pending
        /// path of createTransfer debited nothing.
        /// </summary>
        public OutputModel retryTransfer(string em, tblT_Transfer x)
        {
            try
            {
                String mid = getMerchantId(em);
                String cid = getCompanyId(em);

                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }


                if (x.TransferID == null || x.TransferID == "")
                {
                    op.Status = "failed";
                    op.Message = "TransferID parameter cannot be null";
                    return op;
                }

                var checkTransfer = db.tblT_Transfer.Where(p => p.CompanyID == cid && p.MerchantID == mid && p.TransferID == x.TransferID).FirstOrDefault();

                if (checkTransfer != null)
                {
                    // Only pending rows can be retried. Created, failed, in progress and cancelled
                    // rows get the not-pending message.
                    if (checkTransfer.Status == "pending")
                    {

                        // Reads the current balance of the row the transfer was created against.
                        // If that balance row no longer exists, FirstOrDefault returns null and
                        // the property access throws.
                        var checkBalance = db.tblM_Company_Merchant_Balance.Where(p => p.BalanceID == checkTransfer.BalanceID).FirstOrDefault().Balance;

                        // The funds rule matches creation. Amount 100 with fee 2 needs at least
                        // 102 when isFeeIncluded is 0, and 100 when it is 1. A balance of 101
                        // fails only the first case. The transfer stays pending, and its view row
                        // is returned.
                        if(checkBalance < checkTransfer.Amount + (checkTransfer.isFeeIncluded == 0 ? checkTransfer.NetworkFee : 0))
                        {
                            op.Status = "failed";
                            op.Message = "Your balance still not enough to retry transfer";
                            op.Data = JsonConvert.SerializeObject(db.vw_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault());



                            return op;
                        }

                        if (checkTransfer.isNeedApproval == 0)
                        {

                            // approved is saved before the Fireblocks call, as in approveTransfer,
                            // so a null response later overwrites it with failed.
                            checkTransfer.Status = "approved";
                            checkTransfer.DateModified = DateTime.Now;
                            checkTransfer.DateApproved = checkTransfer.DateModified;


                            db.SaveChanges();


                            FBCreateTransactionRequestModel y = new FBCreateTransactionRequestModel();

                            y.operation = "TRANSFER";

                            // The same TransferID-based externalTxId and tag are used as in
                            // createTransfer, since a pending transfer was never submitted.
                            y.externalTxId = checkTransfer.TransferID;

                            y.assetId = checkTransfer.VendorAssetID;

                            y.amount = checkTransfer.Total.Value.ToString();

                            y.treatAsGrossAmount = false;

                            y.source = new FBCreateTransactionRequestModel.Source();
                            y.source.type = "VAULT_ACCOUNT";
                            y.source.subType = "Internal";

                            y.source.id = "1";

                            y.destination = new FBCreateTransactionRequestModel.Destination();
                            y.destination.type = "ONE_TIME_ADDRESS";
                            y.destination.oneTimeAddress = new FBCreateTransactionRequestModel.OneTimeAddress();
                            y.destination.oneTimeAddress.address = checkTransfer.Address;
                            y.destination.oneTimeAddress.tag = y.externalTxId;

                            var response = FireblocksService.transferAsset(y);

                            // A non-null response moves the row to in progress with Param5 set to
                            // 1. A null one marks it failed and returns before any debit.
                            if (response != null)
                            {
                                var updx = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                                updx.Status = "in progress";
                                updx.DateModified = DateTime.Now;
                                updx.Param5 = "1";
                                db.SaveChanges();

                            }
                            else
                            {
                                var updx = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                                updx.Status = "failed";
                                updx.DateModified = DateTime.Now;
                                db.SaveChanges();

                                op.Status = "failed";
                                op.Message = "Failed create transfer";
                                return op;

                            }

                        }
                        else
                        {
                            // Back to created, so the row can be handled by approveTransfer,
                            // cancelTransfer or reExecuteTransfer. The debit below still happens
                            // now.
                            checkTransfer.Status = "created";
                            db.SaveChanges();
                        }

                        var data = db.vw_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();


                        // The balance row is read again by the view's BalanceID, so the debit
                        // applies to the current stored value.
                        var merchantBalance = db.tblM_Company_Merchant_Balance.Where(p => p.BalanceID == data.BalanceID).FirstOrDefault();


                        tblH_User_Merchant_Balance z = new tblH_User_Merchant_Balance();
                        z.TransactionID = data.TransferID;
                        z.CompanyID = data.CompanyID;
                        z.MerchantID = data.MerchantID;
                        z.BalanceID = data.BalanceID;
                        z.Type = "Transfer";
                        z.BalancePrevious = merchantBalance.Balance;
                        z.Amount = data.Amount;
                        z.Commision = data.Commision;
                        z.CommisionInPercentage = data.CommisionInPercentage;
                        z.GasFee = 0;

                        // The debit uses the same rule as the funds check. For example, Amount 100
                        // with fee 2 and isFeeIncluded 0 takes 102, and with isFeeIncluded 1 it
                        // takes 100.
                        if (data.isFeeIncluded == 0)
                        {


                            merchantBalance.Balance = merchantBalance.Balance - data.Amount - data.NetworkFee;
                        }
                        else
                        {
                            merchantBalance.Balance = merchantBalance.Balance - data.Amount;
                        }
                       

                        z.Balance = merchantBalance.Balance;
                        z.BalanceHold = 0;
                        z.CreatedDate = DateTime.Now;
                        db.tblH_User_Merchant_Balance.Add(z);
                        // Saves the new balance and the history row together.
                        db.SaveChanges();





                        op.Status = "success";
                        // The message tells the caller whether the transfer was sent or is now
                        // waiting for approval. Status is success in both cases.
                        op.Message = checkTransfer.isNeedApproval == 0 ? "Success retry transfer" : "Success retry transfer then still need approval to release it.";
                        op.Data = JsonConvert.SerializeObject(data, Formatting.None);


                        


                    }
                    else
                    {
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
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }


        /// <summary>
        /// Liminal counterpart of retryTransfer, with the same pending check and funds rule. A
        /// transfer needing no approval is approved, sent through the Liminal token or coin request
        /// and debited with a history row. One needing approval only returns to created and reports
        /// success, with no debit or history row written in that branch.
        /// </summary>
        public OutputModel retryTransferLiminal(string em, tblT_Transfer x)
        {
            try
            {
                String mid = getMerchantId(em);
                String cid = getCompanyId(em);

                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }


                if (x.TransferID == null || x.TransferID == "")
                {
                    op.Status = "failed";
                    op.Message = "TransferID parameter cannot be null";
                    return op;
                }

                var checkTransfer = db.tblT_Transfer.Where(p => p.CompanyID == cid && p.MerchantID == mid && p.TransferID == x.TransferID).FirstOrDefault();

                if (checkTransfer != null)
                {
                    if (checkTransfer.Status == "pending")
                    {

                        // Reads the balance fresh by the transfer's BalanceID. A missing balance
                        // row throws on the property access.
                        var checkBalance = db.tblM_Company_Merchant_Balance.Where(p => p.BalanceID == checkTransfer.BalanceID).FirstOrDefault().Balance;

                        // Uses the same funds rule as retryTransfer: Amount plus NetworkFee when
                        // the fee is charged on top, Amount alone when it is included.
                        if (checkBalance < checkTransfer.Amount + (checkTransfer.isFeeIncluded == 0 ? checkTransfer.NetworkFee : 0))
                        {
                            op.Status = "failed";
                            op.Message = "Your balance still not enough to retry transfer";
                            op.Data = JsonConvert.SerializeObject(db.vw_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault());



                            return op;
                        }

                        if (checkTransfer.isNeedApproval == 0)
                        {

                            // approved is saved before the Liminal call, and a null response later
                            // replaces it with failed.
                            checkTransfer.Status = "approved";
                            checkTransfer.DateModified = DateTime.Now;
                            checkTransfer.DateApproved = checkTransfer.DateModified;


                            db.SaveChanges();

                            var currency = "";
                            var address = "";

                            if (checkTransfer.isToken == 1)
                            {

                                TransferUsingTokenRequest y = new TransferUsingTokenRequest();

                                y.wallet = new TransferUsingTokenRequest.Wallet();
                                y.wallet.tokenOptions = new TransferUsingTokenRequest.TokenOptions();
                                y.transactions = new TransferUsingTokenRequest.Transactions();
                                y.transactions.recipientsData = new TransferUsingTokenRequest.RecipientsData();
                                y.transactions.recipientsData.recipients = new List<TransferUsingTokenRequest.Recipient>();

                                // The stored CoinID is the chain coin, so its ChainName chooses
                                // the token table, as in approveTransferLiminal.
                                var coin = db.tblM_Coin.Where(p => p.CoinID == checkTransfer.CoinID).FirstOrDefault();
                                

                                if (coin.ChainName.ToLower() == "ethereum")
                                {
                                    var token = db.tblM_Coin_ETH_Token.Where(p => p.TokenID == checkTransfer.TokenID).FirstOrDefault();

                                    if (token != null)
                                    {
                                        // For ethereum, the stored transfer Symbol is used as the
                                        // token name. The other chains read the token row's
                                        // Symbol.
                                        currency = checkTransfer.Symbol;
                                        address = token.Address;


                                    }
                                }

                                if (coin.ChainName.ToLower() == "binance")
                                {
                                    var token = db.tblM_Coin_BSC_Token.Where(p => p.TokenID == checkTransfer.TokenID).FirstOrDefault();

                                    if (token != null)
                                    {
                                        currency = token.Symbol;
                                        address = token.Address;


                                    }
                                }

                                if (coin.ChainName.ToLower() == "tron")
                                {
                                    var token = db.tblM_Coin_TRON_Token.Where(p => p.TokenID == checkTransfer.TokenID).FirstOrDefault();

                                    if (token != null)
                                    {
                                        currency = token.Symbol;
                                        address = token.Address;


                                    }
                                }

                                if (coin.ChainName.ToLower() == "solana")
                                {
                                    var token = db.tblM_Coin_SOL_Token.Where(p => p.TokenID == checkTransfer.TokenID).FirstOrDefault();

                                    if (token != null)
                                    {
                                        currency = token.Symbol;
                                        address = token.Address;


                                    }
                                }

                                if (coin.ChainName.ToLower() == "cardano")
                                {
                                    var token = db.tblM_Coin_CARDANO_Token.Where(p => p.TokenID == checkTransfer.TokenID).FirstOrDefault();

                                    if (token != null)
                                    {
                                        currency = token.Symbol;
                                        address = token.Address;


                                    }
                                }

                                if (coin.ChainName.ToLower() == "polygon")
                                {
                                    var token = db.tblM_Coin_POLYGON_Token.Where(p => p.TokenID == checkTransfer.TokenID).FirstOrDefault();

                                    if (token != null)
                                    {
                                        currency = token.Symbol;
                                        address = token.Address;


                                    }
                                }

                                // The first Withdrawal wallet for the chain coin supplies the
                                // wallet ID, which is converted to int, and the coin name.
                                var walletL = db.vw_Wallet.Where(p => p.CoinID == checkTransfer.CoinID && p.Type == "Withdrawal").FirstOrDefault();


                                y.wallet.allToken = true;
                                y.wallet.walletId = Convert.ToInt32(walletL.LiminalWalletID);
                                y.wallet.coin = walletL.Coin;
                                y.wallet.tokenOptions.tokenName = currency;
                                y.wallet.tokenOptions.tokenAddress = address;

                                // The original PartnerReferenceID is sent again as sequenceId,
                                // together with the stored Total and address.
                                y.transactions.recipientsData.sequenceId = checkTransfer.PartnerReferenceID;

                                var rec = new TransferUsingTokenRequest.Recipient();
                                rec.amount = checkTransfer.Total.Value;
                                rec.address = checkTransfer.Address;

                                y.transactions.recipientsData.recipients.Add(rec);

                                var response = LiminalService.transferToken(y);

                                if (response != null)
                                {

                                    // A response with success true stores block number, sending
                                    // address, identifier and wallet id in Param1, Param2, Param3
                                    // and Param5.
                                    if (response.success == true)
                                    {
                                        var updx = db.tblT_Transfer.Where(p => p.TransferID == checkTransfer.TransferID).FirstOrDefault();
                                        updx.Status = "in progress";
                                        updx.DateModified = DateTime.Now;

                                        updx.Param1 = response.data.blockNumber.ToString();
                                        updx.Param2 = response.data.fromAddress;
                                        updx.Param3 = response.data.identifier;

                                        updx.Param5 = response.data.walletid;

                                        db.SaveChanges();
                                    }

                                }
                                else
                                {
                                    // A null response marks the row failed and returns before any
                                    // debit.
                                    var updx = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                                    updx.Status = "failed";
                                    updx.DateModified = DateTime.Now;
                                    db.SaveChanges();

                                    op.Status = "failed";
                                    op.Message = "Failed create transfer";
                                    return op;

                                }

                            }
                            else
                            {
                                // Plain coin request with the same wallet, sequence and recipient
                                // construction, minus token options.
                                TransferUsingCoinRequest y = new TransferUsingCoinRequest();

                                y.wallet = new TransferUsingCoinRequest.Wallet();
                                y.transactions = new TransferUsingCoinRequest.Transactions();
                                y.transactions.recipientsData = new TransferUsingCoinRequest.RecipientsData();
                                y.transactions.recipientsData.recipients = new List<TransferUsingCoinRequest.Recipient>();

                                var coin = db.tblM_Coin.Where(p => p.CoinID == checkTransfer.CoinID).FirstOrDefault();
                                var walletL = db.vw_Wallet.Where(p => p.CoinID == checkTransfer.CoinID && p.Type == "Withdrawal").FirstOrDefault();



                                y.wallet.allToken = true;
                                y.wallet.walletId = Convert.ToInt32(walletL.LiminalWalletID);
                                y.wallet.coin = walletL.Coin;

                                y.transactions.recipientsData.sequenceId = checkTransfer.PartnerReferenceID;

                                var rec = new TransferUsingCoinRequest.Recipient();
                                rec.amount = checkTransfer.Total.Value;
                                rec.address = checkTransfer.Address;

                                y.transactions.recipientsData.recipients.Add(rec);

                                // Response handling is the same as in the token branch.
                                var response = LiminalService.transferCoin(y);

                                if (response != null)
                                {

                                    if (response.success == true)
                                    {
                                        var updx = db.tblT_Transfer.Where(p => p.TransferID == checkTransfer.TransferID).FirstOrDefault();
                                        updx.Status = "in progress";
                                        updx.DateModified = DateTime.Now;

                                        updx.Param1 = response.data.blockNumber.ToString();
                                        updx.Param2 = response.data.fromAddress;
                                        updx.Param3 = response.data.identifier;

                                        updx.Param5 = response.data.walletid;

                                        db.SaveChanges();
                                    }

                                }
                                else
                                {
                                    var updx = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                                    updx.Status = "failed";
                                    updx.DateModified = DateTime.Now;
                                    db.SaveChanges();

                                    op.Status = "failed";
                                    op.Message = "Failed create transfer";
                                    return op;

                                }

                            }


                            // The view row read here supplies the BalanceID and the amounts for
                            // the debit and history entry.
                            var data = db.vw_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();


                            var merchantBalance = db.tblM_Company_Merchant_Balance.Where(p => p.BalanceID == data.BalanceID).FirstOrDefault();


                            tblH_User_Merchant_Balance z = new tblH_User_Merchant_Balance();
                            z.TransactionID = data.TransferID;
                            z.CompanyID = data.CompanyID;
                            z.MerchantID = data.MerchantID;
                            z.BalanceID = data.BalanceID;
                            z.Type = "Transfer";
                            z.BalancePrevious = merchantBalance.Balance;
                            z.Amount = data.Amount;
                            z.Commision = data.Commision;
                            z.CommisionInPercentage = data.CommisionInPercentage;
                            z.GasFee = 0;

                            // For example, Amount 100 with fee 2 takes 102 when isFeeIncluded is
                            // 0, and 100 when it is 1.
                            if (data.isFeeIncluded == 0)
                            {


                                merchantBalance.Balance = merchantBalance.Balance - data.Amount - data.NetworkFee;
                            }
                            else
                            {
                                merchantBalance.Balance = merchantBalance.Balance - data.Amount;
                            }
                            z.Balance = merchantBalance.Balance;
                            z.BalanceHold = 0;
                            z.CreatedDate = DateTime.Now;
                            db.tblH_User_Merchant_Balance.Add(z);
                            // Saves the new balance and the history row together.
                            db.SaveChanges();





                            op.Status = "success";
                            op.Message = "Success retry transfer";
                            op.Data = JsonConvert.SerializeObject(data, Formatting.None);




                        }
                        else
                        {
                            // The approval branch only resets the status to created and returns
                            // the view row. Neither the balance nor the history table is touched
                            // here.
                            checkTransfer.Status = "created";
                            db.SaveChanges();

                            var data = db.vw_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();


                            op.Status = "success";
                            op.Message = "Success retry transfer then still need approval to release it.";
                            op.Data = JsonConvert.SerializeObject(data, Formatting.None);

                        }

                    }
                    else
                    {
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
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }


        /// <summary>
        /// Cancels a transfer still in status created, whether or not it awaits approval. It
        /// refunds the merchant balance by Amount plus NetworkFee when isFeeIncluded is 0, or by
        /// Amount alone when it is 1. For example, Amount 100 with fee 2 and isFeeIncluded 0 adds
        /// 102 back. The row is deactivated, and a Transfer Cancelled history row records the
        /// balance before and after.
        /// </summary>
        public OutputModel cancelTransfer(string em, tblT_Transfer x)
        {
            try
            {
                String mid = getMerchantId(em);
                String cid = getCompanyId(em);

                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }

                if (x.TransferID == null || x.TransferID == "")
                {
                    op.Status = "failed";
                    op.Message = "TransferID parameter cannot be null";
                    return op;
                }

                var checkTransfer = db.tblT_Transfer.Where(p => p.CompanyID == cid && p.MerchantID == mid && p.TransferID == x.TransferID).FirstOrDefault();

                if (checkTransfer != null)
                {
                    // Only created rows can be cancelled. Pending, approved, in progress, failed
                    // and already cancelled rows get the not-created message, so a second cancel
                    // cannot refund twice.
                    if (checkTransfer.Status == "created")
                    {
                        checkTransfer.Status = "cancelled";
                        checkTransfer.DateModified = DateTime.Now;
                        // isActive 0 marks the row inactive alongside the cancelled status. The
                        // pending list query filters on isActive 1.
                        checkTransfer.isActive = 0;
                        db.SaveChanges();


                        // The view is read after the status save. Its BalanceID chooses the
                        // balance row to credit.
                        var data = db.vw_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();

                        var merchantBalance = db.tblM_Company_Merchant_Balance.Where(p => p.BalanceID == data.BalanceID).FirstOrDefault();


                        tblH_User_Merchant_Balance z = new tblH_User_Merchant_Balance();
                        z.TransactionID = data.TransferID;
                        z.CompanyID = data.CompanyID;
                        z.MerchantID = data.MerchantID;
                        z.BalanceID = data.BalanceID;
                        z.Type = "Transfer Cancelled";
                        // BalancePrevious is taken before the credit, so the history row shows the
                        // balance before and after the refund.
                        z.BalancePrevious = merchantBalance.Balance;
                        z.Amount = data.Amount;
                        z.Commision = data.Commision;
                        z.CommisionInPercentage = data.CommisionInPercentage;
                        z.GasFee = 0;

                        // The credit mirrors the debit rule of the create and retry paths,
                        // returning the fee too when it had been charged on top.
                        if (data.isFeeIncluded == 0)
                        {


                            merchantBalance.Balance = merchantBalance.Balance + data.Amount + data.NetworkFee;
                        }
                        else
                        {
                            merchantBalance.Balance = merchantBalance.Balance + data.Amount;
                        }
                        z.Balance = merchantBalance.Balance;
                        z.BalanceHold = 0;
                        z.CreatedDate = DateTime.Now;
                        db.tblH_User_Merchant_Balance.Add(z);
                        db.SaveChanges();

                        // The view is reread after the refund so Data reflects the cancelled row
                        // as stored.
                        data = db.vw_Transfer.Where(p => p.TransferID == checkTransfer.TransferID).FirstOrDefault();

                        op.Status = "success";
                        op.Message = "Success cancel transfer request";
                        op.Data = JsonConvert.SerializeObject(data, Formatting.None);
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Failed cancel transfer request because the status is not created anymore";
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
        /// Sends a created transfer to Fireblocks again. It checks only that the status is created,
        /// not isNeedApproval or the balance, and writes no balance or history change. The row goes
        /// approved, then in progress on a non-null response, or failed on a null one. The result
        /// message is the same as approveTransfer's.
        /// </summary>
        public OutputModel reExecuteTransfer(string em, tblT_Transfer x)
        {
            try
            {
                String mid = getMerchantId(em);
                String cid = getCompanyId(em);

                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }


                if (x.TransferID == null || x.TransferID == "")
                {
                    op.Status = "failed";
                    op.Message = "TransferID parameter cannot be null";
                    return op;
                }

                var checkTransfer = db.tblT_Transfer.Where(p => p.CompanyID == cid && p.MerchantID == mid && p.TransferID == x.TransferID).FirstOrDefault();

                if (checkTransfer != null)
                {
                    // Any created row qualifies, including one that needs approval, so this path
                    // can release a transfer without going through approveTransfer.
                    if (checkTransfer.Status == "created")
                    {

                        checkTransfer.Status = "approved";
                        checkTransfer.DateModified = DateTime.Now;
                        checkTransfer.DateApproved = checkTransfer.DateModified;


                        db.SaveChanges();


                        FBCreateTransactionRequestModel y = new FBCreateTransactionRequestModel();

                        y.operation = "TRANSFER";

                        // The -reexecute suffix makes this externalTxId differ from the plain
                        // TransferID sent by createTransfer, approveTransfer and retryTransfer for
                        // the same row. The address tag below takes the same suffixed value.
                        y.externalTxId = checkTransfer.TransferID + "-reexecute";
                       

                        y.assetId = checkTransfer.VendorAssetID;

                        // The stored Total is sent unchanged, so the amount is the one computed
                        // when the transfer was created.
                        y.amount = checkTransfer.Total.Value.ToString();

                        y.treatAsGrossAmount = false;

                        y.source = new FBCreateTransactionRequestModel.Source();
                        y.source.type = "VAULT_ACCOUNT";
                        y.source.subType = "Internal";

                        y.source.id = "1";

                        y.destination = new FBCreateTransactionRequestModel.Destination();
                        y.destination.type = "ONE_TIME_ADDRESS";
                        y.destination.oneTimeAddress = new FBCreateTransactionRequestModel.OneTimeAddress();
                        y.destination.oneTimeAddress.address = checkTransfer.Address;
                        y.destination.oneTimeAddress.tag = y.externalTxId;

                        var response = FireblocksService.transferAsset(y);

                        // A non-null response moves the row to in progress with Param5 set to 1. A
                        // null one marks it failed and returns failed.
                        if (response != null)
                        {
                            var updx = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                            updx.Status = "in progress";
                            updx.DateModified = DateTime.Now;
                            updx.Param5 = "1";
                            db.SaveChanges();

                        }
                        else
                        {
                            var updx = db.tblT_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();
                            updx.Status = "failed";
                            updx.DateModified = DateTime.Now;
                            db.SaveChanges();

                            op.Status = "failed";
                            op.Message = "Failed create transfer";
                            return op;

                        }

                      

                        // The view is reread after the update, so Data reflects the in progress
                        // status.
                        var data = db.vw_Transfer.Where(p => p.TransferID == x.TransferID).FirstOrDefault();

                        op.Status = "success";
                        op.Message = "Success approve transfer request";
                        op.Data = JsonConvert.SerializeObject(data, Formatting.None);
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Failed approve transfer request because the status is not created anymore";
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
