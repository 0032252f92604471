/*
 * Creates and reads the provider-held wallets recorded in tblM_Wallet. Each create method first
 * looks for an existing row of its type and coin, then asks LiminalService to create the wallet
 * and saves a new row from the reply. It then fetches the wallet data to fill in the balances,
 * label and key. The read methods serve rows from the vw_Wallet view, and getActualWalletData
 * refreshes a row's balances from the provider before reading the view and attaching token
 * details. All methods share one DBEntities context and one OutputModel per service instance, so a
 * call that sets only Status and Message leaves Data from an earlier call in place.
 */
using Newtonsoft.Json;
using PribeTec.INT.Model;
using PribeTec.INT.Model.Liminal;
using PribeTec.INT.Model.Liminal.Wallet;
using PribeTec.INT.Model.Service;
using PribeTec.INT.Script.Gateway.Crypto;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;


namespace PribeTec.INT.Script.Service.Admin.v1
{
    public class WalletV1Service : IWalletV1Service
    {
        /// <summary>
        /// Created with the instance and used by every method. Entities read or added through it
        /// stay tracked, which is why changing wt after the first SaveChanges and calling
        /// SaveChanges again updates the same row.
        /// </summary>
        private DBEntities db = new DBEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Returned by every method and reused across calls rather than rebuilt, so callers holding
        /// an earlier result see it change on the next call.
        /// </summary>
        OutputModel op = new OutputModel();

        /// <summary>
        /// Reports "failed" with the existing row as Data when a Deposit wallet for the coin
        /// already exists, "failed" when the provider reply is null or unsuccessful, "error" with
        /// the exception message on any exception, and "success" with the new row otherwise.
        /// </summary>
        public OutputModel createDepositWallet(tblM_Coin x)
        {
            try
            {
                // The symbol is lowercased to match how Coin is stored from the provider reply
                // below; for example, Symbol "ETH" finds a row whose Coin is "eth".
                tblM_Wallet cek = db.tblM_Wallet.Where(p => p.Type == "Deposit" && p.Coin == x.Symbol.ToLower()).FirstOrDefault();
                if (cek == null)
                {
                    WalletCreationRequest wr = new WalletCreationRequest();
                    wr.cloudProvider = "mpc";
                    WalletCreationRequest.Wallet wrw = new WalletCreationRequest.Wallet();
                    wrw.coin = x.Symbol.ToLower();
                    wrw.walletType = "Deposit";
                    wr.wallet = wrw;
                    // A null reply and a reply with success false both end as "failed" with the
                    // same message, so the caller cannot tell the two apart.
                    var res = LiminalService.walletCreation(wr);
                    if (res != null)
                    {
                        if (res.success == true)
                        {
                            tblM_Wallet wt = new tblM_Wallet();
                            wt.WalletID = Guid.NewGuid().ToString();
                            // Each pass overwrites the same entity, so when the reply holds
                            // several entries only the last one's values reach the row. The row's
                            // own WalletID is the new Guid, kept separate from the provider's id.
                            for (int i = 0; i < res.data.Count; i++)
                            {
                                wt.LiminalWalletID = res.data[i].walletId;
                                wt.Address = res.data[i].walletAddress;
                                wt.Chain = res.data[i].chain;
                                wt.Coin = res.data[i].coin.ToLower();
                                wt.ParentChain = res.data[i].parentChain;
                                // Deposit rows are marked as able to create addresses; the
                                // withdrawal path sets 0 here.
                                wt.isCanCreateAddress = 1;
                                wt.DateCreated = DateTime.Now;
                                wt.isActive = 1;
                                wt.Type = "Deposit";
                            }

                            // The row is saved before the wallet data call, so it exists even if
                            // that call fails or throws.
                            db.tblM_Wallet.Add(wt);
                            db.SaveChanges();
                            WalletDataRequest dr = new WalletDataRequest();
                            WalletDataRequest.Wallet drw = new WalletDataRequest.Wallet();
                            drw.allToken = true;
                            // The provider's wallet id is stored as a long but sent back as an
                            // int, so an id beyond the int range throws here and the call reports
                            // "error" after the row is already saved.
                            drw.walletId = Convert.ToInt32(wt.LiminalWalletID);
                            drw.coin = wt.Coin;
                            dr.wallet = drw;
                            // A null or unsuccessful result leaves the balances, Name and Keys
                            // unset on the saved row, and the call still reports success.
                            var wd = LiminalService.getWalletData(dr);
                            if (wd != null && wd.success == true)
                            {
                                wt.BalanceString = wd.data.Datas.balanceString;
                                // The balance is kept both as the provider's string and as a
                                // double parsed with the invariant culture, since the provider
                                // sends a dot as decimal separator; for example, "1.5" is 1.5.
                                wt.Balance = Convert.ToDouble(wt.BalanceString, CultureInfo.InvariantCulture);
                                wt.SpendableBalanceString = wd.data.Datas.spendableBalanceString;
                                wt.SpendableBalance = Convert.ToDouble(wt.SpendableBalanceString, CultureInfo.InvariantCulture);
                                wt.Name = wd.data.Datas.label;
                                // Only the first key is stored. An empty keys list throws here,
                                // and the catch reports "error" even though the row was already
                                // saved.
                                wt.Keys = wd.data.Datas.keys[0];
                                db.SaveChanges();
                            }

                            op.Message = "Success create wallet";
                            // Data carries the row as saved, whether or not the balances were
                            // filled in.
                            op.Data = JsonConvert.SerializeObject(wt);
                            op.Status = "success";
                        }
                        else
                        {
                            op.Message = "Something bad happen";
                            op.Status = "failed";
                        }
                    }
                    else
                    {

                        op.Message = "Something bad happen";
                        op.Status = "failed";
                    }
                }
                else
                {
                    // The existing row is returned as Data so the caller can use it in place of a
                    // new one.
                    op.Message = "Wallet exist";
                    op.Data = JsonConvert.SerializeObject(cek);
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
        /// Follows the same flow as createDepositWallet, but for Type "Withdrawal". The only
        /// difference in the saved row is isCanCreateAddress.
        /// </summary>
        public OutputModel createWithdrawalWallet(tblM_Coin x)
        {
            try
            {
                tblM_Wallet cek = db.tblM_Wallet.Where(p => p.Type == "Withdrawal" && p.Coin == x.Symbol.ToLower()).FirstOrDefault();
                if (cek == null)
                {
                    WalletCreationRequest wr = new WalletCreationRequest();
                    wr.cloudProvider = "mpc";
                    WalletCreationRequest.Wallet wrw = new WalletCreationRequest.Wallet();
                    wrw.coin = x.Symbol.ToLower();
                    wrw.walletType = "Withdrawal";
                    wr.wallet = wrw;
                    var res = LiminalService.walletCreation(wr);
                    if (res != null)
                    {
                        if (res.success == true)
                        {
                            tblM_Wallet wt = new tblM_Wallet();
                            wt.WalletID = Guid.NewGuid().ToString();
                            for (int i = 0; i < res.data.Count; i++)
                            {
                                wt.LiminalWalletID = res.data[i].walletId;
                                wt.Address = res.data[i].walletAddress;
                                wt.Chain = res.data[i].chain;
                                wt.Coin = res.data[i].coin.ToLower();
                                wt.ParentChain = res.data[i].parentChain;
                                wt.isCanCreateAddress = 0;
                                wt.DateCreated = DateTime.Now;
                                wt.isActive = 1;
                                wt.Type = "Withdrawal";
                            }

                            db.tblM_Wallet.Add(wt);
                            db.SaveChanges();
                            WalletDataRequest dr = new WalletDataRequest();
                            WalletDataRequest.Wallet drw = new WalletDataRequest.Wallet();
                            drw.allToken = true;
                            // A provider id beyond the int range throws here, after the row is
                            // already saved.
                            drw.walletId = Convert.ToInt32(wt.LiminalWalletID);
                            drw.coin = wt.Coin;
                            dr.wallet = drw;
                            // As on the deposit path, a null or unsuccessful result leaves
                            // Balance, Name and Keys unset, and the call still reports success.
                            var wd = LiminalService.getWalletData(dr);
                            if (wd != null && wd.success == true)
                            {
                                wt.BalanceString = wd.data.Datas.balanceString;
                                wt.Balance = Convert.ToDouble(wt.BalanceString, CultureInfo.InvariantCulture);
                                wt.SpendableBalanceString = wd.data.Datas.spendableBalanceString;
                                wt.SpendableBalance = Convert.ToDouble(wt.SpendableBalanceString, CultureInfo.InvariantCulture);
                                wt.Name = wd.data.Datas.label;
                                wt.Keys = wd.data.Datas.keys[0];
                                db.SaveChanges();
                            }

                            op.Message = "Success create wallet";
                            op.Data = JsonConvert.SerializeObject(wt);
                            op.Status = "success";
                        }
                        else
                        {
                            op.Message = "Something bad happen";
                            op.Status = "failed";
                        }
                    }
                    else
                    {

                        op.Message = "Something bad happen";
                        op.Status = "failed";
                    }
                }
                else
                {
                    op.Message = "Wallet exist";
                    op.Data = JsonConvert.SerializeObject(cek);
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

        public void viewWallet(vw_Wallet r)
        {

        }
        /// <summary>
        /// Returns every row of the view, newest first; em is not used in the query.
        /// </summary>
        public OutputModel getWallet(string em)
        {
            try
            {
                List<vw_Wallet> l = db.vw_Wallet.OrderByDescending(p => p.DateCreated).ToList();
                op.Status = "success";
                op.Message = "Success get wallet list";
                op.Data = JsonConvert.SerializeObject(l);
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }

        public OutputModel getWalletDetail(string em, string wid)
        {
            try
            {
                // If several rows share the id, the newest is taken. An unknown id still reports
                // success, with Data holding the JSON text "null".
                vw_Wallet w = db.vw_Wallet.Where(p => p.WalletID == wid).OrderByDescending(p => p.DateCreated).FirstOrDefault();
                op.Status = "success";
                op.Message = "Success get wallet";
                op.Data = JsonConvert.SerializeObject(w);
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Refreshes the stored balances from the provider, then reads the view row and attaches
        /// the provider's token list to it before returning it.
        /// </summary>
        public OutputModel getActualWalletData(string em, string wid)
        {
            try
            {
                // An unknown wid leaves w null, so the next lines throw, and the catch reports
                // that as "error".
                tblM_Wallet w = db.tblM_Wallet.Where(p => p.WalletID == wid).OrderByDescending(p => p.DateCreated).FirstOrDefault();
                WalletDataRequest wdr = new WalletDataRequest();
                WalletDataRequest.Wallet wdrw = new WalletDataRequest.Wallet();
                wdrw.walletId = Convert.ToInt32(w.LiminalWalletID);
                wdrw.allToken = true;
                wdrw.coin = w.Coin;
                wdr.wallet = wdrw;
                var res = LiminalService.getWalletData(wdr);
                if (res != null)
                {
                    if (res.success == true)
                    {
                        w.BalanceString = res.data.Datas.balanceString;
                        w.Balance = Convert.ToDouble(w.BalanceString, CultureInfo.InvariantCulture);
                        w.SpendableBalanceString = res.data.Datas.spendableBalanceString;
                        w.SpendableBalance = Convert.ToDouble(w.SpendableBalanceString, CultureInfo.InvariantCulture);
                        // The save comes before the view is read, so the view row reflects the new
                        // balances.
                        db.SaveChanges();
                        vw_Wallet wal = db.vw_Wallet.Where(p => p.WalletID == wid).FirstOrDefault();
                        // Tokens are attached only to the returned object; no SaveChanges follows
                        // in this method.
                        wal.Tokens = new List<LiminalTokenModel>();

                        var tk = res.data.Result.tokens;
                        for (int i = 0; i < tk.Count; i++)
                        {
                            LiminalTokenModel t = new LiminalTokenModel();
                            t.id = tk[i].id;
                            t.symbol = tk[i].symbol;
                            t.balance = tk[i].balance;
                            t.balanceusd = tk[i].balanceusd;
                            t.walletid = tk[i].walletid;
                            t.identifier = tk[i].identifier;
                            t.decimalplaces = tk[i].decimalplaces;
                            // The fallback runs only for an empty string. A null imageurl goes to
                            // the else branch and is copied as null.
                            if (tk[i].imageurl == "")
                            {
                                // The token table is chosen by the wallet's stored coin, so only
                                // "eth" and "trx" wallets get a fallback image. For other coins,
                                // or for a symbol missing from the table, imageurl stays null.
                                if (wdr.wallet.coin == "eth")
                                {
                                    t.imageurl = db.tblM_Coin_ETH_Token.Where(p => p.Symbol == t.symbol).Select(p => p.ImageURL).FirstOrDefault();
                                }
                                else if (wdr.wallet.coin == "trx")
                                {
                                    t.imageurl = db.tblM_Coin_TRON_Token.Where(p => p.Symbol == t.symbol).Select(p => p.ImageURL).FirstOrDefault();
                                }
                            }
                            else
                            {
                                t.imageurl = tk[i].imageurl;
                            }
                            wal.Tokens.Add(t);
                        }
                        op.Status = "success";
                        op.Message = "Success get wallet";
                        op.Data = JsonConvert.SerializeObject(wal);
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Failed to get wallet data form provider";
                    }
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "Failed to get wallet data form provider";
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
