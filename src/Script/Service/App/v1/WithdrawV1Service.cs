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
        DBEntities db;
        OutputModel op;

        public WithdrawV1Service()
        {
            db = new DBEntities(Model.KeyModel.DB_CONNECTION_STRING);
            op = new OutputModel();
        }

        private string getUserId(string em)
        {
            return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().UserID;
        }

        private string getCompanyId(string em)
        {
            return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().CompanyID;
        }
        public void viewWithdrawal(vw_Withdraw r)
        {
        }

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
            List<vw_Withdraw> depo = src.OrderBy(p => p.DateCreated).ToList();
            if (fil.MerchantID != "all")
            {
                depo = depo.Where(p => p.MerchantID == fil.MerchantID).ToList();
            }
            if (fil.Status != "all")
            {
                depo = depo.Where(p => p.Status == fil.Status).ToList();
            }

            op.Status = "success";
            op.Message = "Success get withdrawal list";
            op.Data = JsonConvert.SerializeObject(TransactionV1Service.dated(depo, p => p.DateCreated, fil));
        }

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

        public OutputModel checkAddressByBalance(string em, vw_Company_Merchant_Balance fil)
        {
            try
            {

                var uid = getUserId(em);
                var cid = getCompanyId(em);
                var balf = db.vw_Company_Merchant_Balance.Where(p => p.CompanyID == cid && p.MerchantID == fil.MerchantID && p.BalanceID == fil.BalanceID).FirstOrDefault();

                if (balf != null)
                {
                    List<vw_Company_Merchant_Address> depo = new List<vw_Company_Merchant_Address>();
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

        public OutputModel createWithdrawal(string em, tblT_Withdraw x)
        {
            try
            {
                var uid = getUserId(em);
                var cid = getCompanyId(em);

                x.CreatedBy = uid;
                x.CompanyID = cid;
                var userf = db.vw_User.Where(p => p.UserID == uid).FirstOrDefault();
                if (userf.Role=="Admin" || userf.Role=="Signer" || userf.Role=="Owner")
                {
                    // One withdrawal at a time from the balance check to the saved deduction and counter.
                    lock (Common.saveLock)
                    {
                        var balOwned = db.vw_Company_Merchant_Balance.Any(p => p.CompanyID == cid && p.MerchantID == x.MerchantID && p.BalanceID == x.BalanceID);
                        var balx = balOwned ? db.tblM_Company_Merchant_Balance.Where(p => p.BalanceID == x.BalanceID).FirstOrDefault() : null;
                        if (balx == null)
                        {
                            op.Status = "failed";
                            op.Message = "No balance id found";
                            return op;
                        }
                        if (x.Amount == null || x.Amount <= 0 || balx.Balance < x.Amount)
                        {
                            op.Status = "failed";
                            op.Message = "Insufficient balance";
                            return op;
                        }

                        var coinxf = db.tblM_Coin.Where(p => p.CoinID == balx.CoinID && p.FireblocksID!=null).FirstOrDefault();
                        if (coinxf != null)
                        {

                            x.Coin = coinxf.ChainName;
                            x.CoinImageURL = coinxf.ImageURL;
                            x.NetworkFee = coinxf.NetworkFee;
                            x.VendorName = "Fireblocks";
                            x.VendorAssetID = coinxf.FireblocksID;
                            if (balx.isToken == 1)
                            {
                                x.isToken = 1;
                                if (coinxf.ChainName.ToLower().ToLower() == "ethereum")
                                {
                                    var tokenf = db.tblM_Coin_ETH_Token.Where(p => p.TokenID == balx.TokenID && p.FireblocksID != null).FirstOrDefault();
                                    if (tokenf != null)
                                    {
                                        x.NetworkType = tokenf.Type;
                                        x.Currency = tokenf.Symbol;
                                        x.Token = tokenf.Name;
                                        x.Symbol = tokenf.Symbol;
                                        x.TokenImageURL = tokenf.ImageURL;
                                        x.TokenID = tokenf.TokenID;
                                        var coinf = db.tblM_Coin.Where(p => p.Symbol == tokenf.Coin).FirstOrDefault();
                                        x.CoinID = coinf.CoinID;
                                        x.NetworkFee = tokenf.NetworkFee;
                                        x.VendorName = "Fireblocks";
                                        x.VendorAssetID = tokenf.FireblocksID;
                                    }
                                    else
                                    {
                                        op.Status = "failed";
                                        op.Message = "Token is not found";
                                        return op;
                                    }
                                }
                                else if (coinxf.ChainName.ToLower().ToLower() == "binance")
                                {
                                    var tokenf = db.tblM_Coin_BSC_Token.Where(p => p.TokenID == balx.TokenID && p.FireblocksID != null).FirstOrDefault();
                                    if (tokenf != null)
                                    {
                                        x.NetworkType = tokenf.Type;
                                        x.Currency = tokenf.Symbol;
                                        x.Token = tokenf.Name;
                                        x.Symbol = tokenf.Symbol;
                                        x.TokenImageURL = tokenf.ImageURL;
                                        x.TokenID = tokenf.TokenID;
                                        var coinf = db.tblM_Coin.Where(p => p.Symbol == tokenf.Coin).FirstOrDefault();
                                        x.CoinID = coinf.CoinID;
                                        x.NetworkFee = tokenf.NetworkFee;
                                        x.VendorName = "Fireblocks";
                                        x.VendorAssetID = tokenf.FireblocksID;
                                    }
                                    else
                                    {
                                        op.Status = "failed";
                                        op.Message = "Token is not found";
                                        return op;
                                    }
                                }
                                else if (coinxf.ChainName.ToLower() == "tron")
                                {
                                    var tokenf = db.tblM_Coin_TRON_Token.Where(p => p.TokenID == balx.TokenID && p.FireblocksID != null).FirstOrDefault();
                                    if (tokenf != null)
                                    {
                                        x.NetworkType = tokenf.Type;
                                        x.Currency = tokenf.Symbol;
                                        x.Token = tokenf.Name;
                                        x.Symbol = tokenf.Symbol;
                                        x.TokenImageURL = tokenf.ImageURL;
                                        x.TokenID = tokenf.TokenID;
                                        var coinf = db.tblM_Coin.Where(p => p.Network == "TRC20").FirstOrDefault();
                                        x.CoinID = coinf.CoinID;
                                        x.NetworkFee = tokenf.NetworkFee;
                                        x.VendorName = "Fireblocks";
                                        x.VendorAssetID = tokenf.FireblocksID;
                                    }
                                    else
                                    {
                                        op.Status = "failed";
                                        op.Message = "Token is not found";
                                        return op;
                                    }
                                }
                                else if (coinxf.ChainName.ToLower() == "solana")
                                {
                                    //Solana - SPL
                                    var tokenf = db.tblM_Coin_SOL_Token.Where(p => p.TokenID == balx.TokenID && p.FireblocksID != null).FirstOrDefault();
                                    if (tokenf != null)
                                    {
                                        x.NetworkType = tokenf.Type;
                                        x.Currency = tokenf.Symbol;
                                        x.Token = tokenf.Name;
                                        x.Symbol = tokenf.Symbol;
                                        x.TokenImageURL = tokenf.ImageURL;
                                        x.TokenID = tokenf.TokenID;
                                        var coinf = db.tblM_Coin.Where(p => p.Symbol == tokenf.Coin).FirstOrDefault();
                                        x.CoinID = coinf.CoinID;
                                        x.NetworkFee = tokenf.NetworkFee;
                                        x.VendorName = "Fireblocks";
                                        x.VendorAssetID = tokenf.FireblocksID;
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
                                x.Symbol = coinxf.Symbol;
                                x.NetworkType = coinxf.Network;
                                x.Currency = coinxf.Symbol;
                                x.CoinID = coinxf.CoinID;
                                x.isToken = 0;
                            }

                            x.CommisionInPercentage = 0;
                            x.Commision = 0;
                            x.GasFee =0;
                            x.Total = x.Amount - x.Commision - x.GasFee - x.NetworkFee;

                            if (x.Total == null)
                            {
                                op.Status = "failed";
                                op.Message = "Network fee of " + x.Symbol + " is not set";
                                return op;
                            }

                            if (x.Total < 0)
                            {
                                op.Status = "failed";
                                op.Message = "Your total withdrawal is less than " + x.Symbol + " " + (0);
                                return op;
                            }

                            x.isActive = 1;
                            x.isTransferred = 0;
                            x.Status = "created";
                            x.DateCreated = DateTime.Now;
                            var addressOwned = db.vw_Company_Merchant_Address.Any(p => p.CompanyID == cid && p.MerchantID == x.MerchantID && p.AddressID == x.AddressID);
                            var addressf = addressOwned ? db.tblM_Company_Merchant_Address.Where(p => p.AddressID == x.AddressID && p.isActive == 1).FirstOrDefault() : null;
                            if (addressf != null)
                            {
                                x.AddressID = addressf.AddressID;
                                x.Address = addressf.Address;
                            }
                            else
                            {

                                op.Status = "failed";
                                op.Message = "Address is not found";
                                return op;
                            }
                            var noCounterf = db.tblM_Setting_Counter.Where(p => p.ID == 2).FirstOrDefault();
                            noCounterf.Value = noCounterf.Value + 1;
                            x.WithdrawID = "QRT-WTD-" + DateTime.Today.ToString("yyyyMMdd") + "-" + noCounterf.Value.Value.ToString("0000000");
                            x.CreatedBy = uid;
                            x.PartnerReferenceID = Guid.NewGuid().ToString();
                            db.tblT_Withdraw.Add(x);
                            db.SaveChanges();

                            var resux = db.vw_Withdraw.Where(p => p.WithdrawID == x.WithdrawID).FirstOrDefault();

                            var balxm = db.tblM_Company_Merchant_Balance.Where(p => p.BalanceID == resux.BalanceID).FirstOrDefault();
                            var balHistF = new tblH_User_Merchant_Balance();
                            balHistF.TransactionID = resux.WithdrawID;
                            balHistF.CompanyID = resux.CompanyID;
                            balHistF.MerchantID = resux.MerchantID;
                            balHistF.BalanceID = resux.BalanceID;

                            balHistF.Type = "Withdraw";
                            balHistF.BalancePrevious = balxm.Balance;

                            balHistF.Amount = resux.Amount;
                            balHistF.Commision = resux.Commision;
                            balHistF.CommisionInPercentage = resux.CommisionInPercentage;
                            balHistF.GasFee = 0;
                            balHistF.NetworkFee = x.NetworkFee;
                            balxm.Balance = balxm.Balance - resux.Amount;
                            balHistF.Balance = balxm.Balance;
                            balHistF.BalanceHold = 0;
                            balHistF.CreatedDate = DateTime.Now;
                            db.tblH_User_Merchant_Balance.Add(balHistF);
                            db.SaveChanges();

                            op.Status = "success";
                            op.Message = "Success create withdrawal";
                            op.Data = JsonConvert.SerializeObject(resux);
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

        public OutputModel approveWithdrawal(string em, tblT_Withdraw x)
        {
            try
            {

                var uid = getUserId(em);
                var cid = getCompanyId(em);


                tblT_Withdraw data = db.tblT_Withdraw.Where(p => p.CompanyID == cid && p.MerchantID == x.MerchantID && p.WithdrawID == x.WithdrawID && p.VendorAssetID!=null).FirstOrDefault();

                if (data != null)
                {

                    if (data.Status == "created")
                    {
                        var userf = db.vw_User.Where(p => p.UserID == uid).FirstOrDefault();
                        if (userf.Role == "Admin" || userf.Role == "Approver" || userf.Role == "Owner")
                        {
                            if (data.Total == null)
                            {
                                op.Status = "failed";
                                op.Message = "Total withdrawal is not set";
                                return op;
                            }

                            data.Status = "approved";
                            data.DateModified = DateTime.Now;
                            data.DateApproved = data.DateModified;
                            data.ApprovedBy = uid;
                            db.SaveChanges();

                            var modelTr = new FBCreateTransactionRequestModel();
                            modelTr.operation = "TRANSFER";
                            modelTr.externalTxId = data.WithdrawID; 
                            modelTr.assetId = data.VendorAssetID;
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
                            modelTr.destination.oneTimeAddress.tag = modelTr.externalTxId;
                            var zdmaf = FireblocksService.transferAsset(modelTr);
                            if (zdmaf != null)
                            {
                                var dataxz = db.tblT_Withdraw.Where(p => p.WithdrawID == data.WithdrawID).FirstOrDefault();
                                dataxz.Status = "in progress";
                                dataxz.DateModified = DateTime.Now;
                                dataxz.PartnerReferenceID = zdmaf.id;
                                dataxz.VendorReferenceID = zdmaf.id;
                                dataxz.Param5 = "1";
                                db.SaveChanges();

                            }
                            else
                            {
                                var dataxz = db.tblT_Withdraw.Where(p => p.WithdrawID == data.WithdrawID).FirstOrDefault();
                                dataxz.Status = "in queue";
                                dataxz.DateModified = DateTime.Now;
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
                        data.Status = "cancelled";
                        data.DateModified = DateTime.Now;
                        data.isActive = 0;
                        db.SaveChanges();

                        var resux = db.vw_Withdraw.Where(p => p.WithdrawID == x.WithdrawID).FirstOrDefault();

                        var balxm = db.tblM_Company_Merchant_Balance.Where(p => p.BalanceID == resux.BalanceID).FirstOrDefault();
                        var balHistF = new tblH_User_Merchant_Balance();
                        balHistF.TransactionID = resux.WithdrawID;
                        balHistF.CompanyID = resux.CompanyID;
                        balHistF.MerchantID = resux.MerchantID;
                        balHistF.BalanceID = resux.BalanceID;

                        balHistF.Type = "Withdraw Cancelled";
                        balHistF.BalancePrevious = balxm.Balance;   

                        balHistF.Amount = resux.Amount;
                        balHistF.Commision = resux.Commision;
                        balHistF.CommisionInPercentage = resux.CommisionInPercentage;
                        balHistF.NetworkFee = resux.NetworkFee;
                        balHistF.GasFee = 0;
                        balxm.Balance = balxm.Balance + resux.Amount;
                        balHistF.Balance = balxm.Balance;
                        balHistF.BalanceHold = 0;
                        balHistF.CreatedDate = DateTime.Now;
                        db.tblH_User_Merchant_Balance.Add(balHistF);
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
