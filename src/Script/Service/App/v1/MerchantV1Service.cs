/*
 * Implements the merchant service contract over one Entity Framework context. Each public call
 * resolves the caller's user and company from the email, queries or changes merchant, balance and
 * coin tables, and reports through one shared OutputModel holding a status (success, failed or
 * error), a message and JSON data. Adding a merchant saves it first, then fills per-coin and
 * per-token payment-availability and balance rows through two private generators, then adds a
 * default commission. The generators report failure by writing to that same OutputModel, which
 * addMerchant checks afterwards. Deleting only marks a merchant inactive, balance queries either
 * list one merchant's rows or total each coin or token across the company, and a separate routine
 * fills missing icon URLs.
 */
using PribeTec.INT.Model;
using PribeTec.INT.Model.Service;
using System;
using System.Data.Entity;
using System.Linq;
using System.ServiceModel;


namespace PribeTec.INT.Script.Service.App.v1
{
    /// <summary>
    /// Every public method catches its own exceptions and turns them into an error status carrying
    /// the exception message, so callers receive an OutputModel rather than a thrown exception; the
    /// two generators instead catch theirs and mark the result failed.
    /// </summary>
    public class MerchantV1Service : IMerchantV1Service
    {
        /// <summary>
        /// One context per service instance; every query and every SaveChanges in this class goes
        /// through it, so entities loaded by one method stay tracked by the same context.
        /// </summary>
        DBEntities db = new DBEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// The single response object every public method fills and returns; the generators also
        /// write to it on failure, which is how addMerchant learns that they failed.
        /// </summary>
        OutputModel op = new OutputModel();

        #region Merchant
        /// <summary>
        /// Takes the first user with exactly this email; with no such user FirstOrDefault yields
        /// null and reading UserID throws, which the calling method's catch turns into an error
        /// status.
        /// </summary>
        private string getUserId(string em)
        {
            return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().UserID;
        }
        /// <summary>
        /// Same lookup as getUserId but returns the user's company; the public methods scope their
        /// queries by this value, so an unknown email ends in an error the same way.
        /// </summary>
        private string getCompanyId(string em)
        {
            return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().CompanyID;
        }
        /// <summary>
        /// Loads every merchant of the caller's company newest first, then narrows the list in
        /// memory by fil.Status.
        /// </summary>
        public OutputModel getMerchantFilter(string em, MerchantFilterModel fil)
        {
            try
            {
                var uid = getUserId(em);
                var cid = getCompanyId(em);

                //filtering
                var data = db.tblM_Company_Merchant.Where(p => p.CompanyID == cid).OrderByDescending(p => p.DateCreated).ToList();
                // 'all' keeps the full list, and a value other than all, active or nonactive
                // matches neither branch below, so it also returns the list unfiltered.
                if (fil.Status != "all")
                {
                    if (fil.Status == "active")
                    {
                        // A null isActive counts as 0 here, so only rows holding exactly 1 are
                        // kept.
                        data = data.Where(p => (p.isActive ?? 0) == 1).ToList();
                    }
                    else if (fil.Status == "nonactive")
                    {
                        // A null isActive fails this equality, so merchants with a null flag
                        // appear only under 'all'.
                        data = data.Where(p => p.isActive == 0).ToList();
                    }
                }

                op.Status = "success";
                op.Message = "Success get merchant list";
                // Data carries the list as a JSON string; an empty list serialises as [] and still
                // reports success.
                op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(data);
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Returns the newest merchant with this ID inside the caller's company, so an ID belonging
        /// to another company finds nothing; no match still reports success, with Data holding the
        /// JSON text null.
        /// </summary>
        public OutputModel getMerchantDetail(string em, string mid)
        {
            try
            {
                var cid = getCompanyId(em);
                var data = db.tblM_Company_Merchant.Where(p => p.MerchantID == mid && p.CompanyID == cid).OrderByDescending(p => p.DateCreated).FirstOrDefault();

                op.Status = "success";
                op.Message = "Success get merchant";
                op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(data);
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Creates a merchant for the caller's company unless an active merchant of the same name
        /// exists, then seeds its payment-availability rows, balance rows and one commission row.
        /// Each stage saves on its own, so a failure in a later stage leaves the earlier rows
        /// stored.
        /// </summary>
        public OutputModel addMerchant(string em, tblM_Company_Merchant adm)
        {

            try
            {
                var uid = getUserId(em);
                var cid = getCompanyId(em);

                //CHECK IF EXIST
                bool isAvailable = true;
                // The name check reads active merchants of every company, not only the caller's,
                // so a name taken anywhere blocks the insert; inactive (deleted) merchants do not
                // block it.
                var chk = db.tblM_Company_Merchant.Where(p => p.isActive == 1).ToList();
                for (var a = 0; a < chk.Count; a++)
                {
                    // Names match after trimming and upper-casing both sides, e.g. ' shop a ' and
                    // 'SHOP A' both become 'SHOP A'. A null name on either side throws, which ends
                    // in an error status.
                    if (adm.MerchantName.Trim().ToUpper() == chk[a].MerchantName.Trim().ToUpper())
                    {
                        isAvailable = false;
                    }
                }

                if (isAvailable)
                {
                    //insert
                    adm.MerchantID = Guid.NewGuid().ToString();
                    // Any MerchantID the caller sent has just been replaced by a new GUID; the
                    // merchant starts active and is stamped with the caller's user ID and the
                    // local time.
                    adm.isActive = 1;
                    adm.DateCreated = DateTime.Now;
                    adm.CreatedBy = uid;
                    db.tblM_Company_Merchant.Add(adm);
                    // CompanyID is set after Add but before SaveChanges; the context tracks the
                    // added entity, so the value is still written in the insert.
                    adm.CompanyID = cid;


                    // Saving here stores the merchant before the generators run, so it stays
                    // stored even if they or the commission step fail.
                    db.SaveChanges();

                    //GENERATE PAYMENT AVAILABILITY
                    generatePaymentAvailability(cid, uid, adm.MerchantID);

                    //GENERATE BALANCE
                    generateBalance(cid, uid, adm.MerchantID);

                    //INSERT COMMISSION
                    tblM_Company_Merchant_Commission commission = new tblM_Company_Merchant_Commission();
                    // The commission row gets its own GUID and links to the merchant through the
                    // company and merchant IDs assigned above.
                    commission.CommisionID = Guid.NewGuid().ToString();
                    commission.CompanyID = adm.CompanyID;
                    commission.MerchantID = adm.MerchantID;
                    // The default commission is read from tblM_Setting_Time row ID 3. If that row
                    // is missing, defaultCommission is null and the call reports an error, although
                    // the merchant and its generated rows are already saved.
                    var defaultCommission = db.tblM_Setting_Time.Where(p => p.ID == 3).FirstOrDefault();
                    commission.Commission = defaultCommission.Value;
                    commission.DateCreated = DateTime.Now;
                    db.tblM_Company_Merchant_Commission.Add(commission);



                    // Writes the commission row; the merchant and generated rows were saved
                    // earlier and are not part of this save.
                    db.SaveChanges();
                    // The generators catch their own exceptions and set op.Status to failed
                    // instead of throwing, and neither resets it on success, so a failure in
                    // either one is returned here with its message, while the merchant, the
                    // commission and any rows saved before the failure remain stored.
                    if (op.Status == "failed") return op;

                    op.Message = "Success add merchant : " + adm.MerchantName;
                    // Data is the saved merchant, so the caller receives the generated MerchantID
                    // and the assigned CompanyID.
                    op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(adm);
                    op.Status = "success";
                }
                else
                {
                    // A duplicate name reports failed rather than error, and nothing is written.
                    op.Message = "Merchant with name " + adm.MerchantName + " exist";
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
        /// Soft-deletes a merchant of the caller's company: the row is kept, marked inactive and
        /// stamped with DateDeleted. Only adm.MerchantID drives the lookup; adm.MerchantName only
        /// feeds the success message.
        /// </summary>
        public OutputModel deleteMerchant(string em, tblM_Company_Merchant adm)
        {

            try
            {
                var uid = getUserId(em);
                var cid = getCompanyId(em);

                //CHECK IF EXIST
                var chk = db.tblM_Company_Merchant.Where(p => p.MerchantID == adm.MerchantID && p.CompanyID == cid).FirstOrDefault();
                if (chk != null)
                {
                    // A null isActive counts as inactive, so such a merchant is reported as
                    // already deleted and left unchanged.
                    if ((chk.isActive ?? 0) == 1)
                    {
                        //update
                        chk.isActive = 0;
                        chk.DateDeleted = DateTime.Now;
                        db.SaveChanges();



                        op.Message = "Success delete merchant : " + adm.MerchantName + ", and all bank accounts in that merchant";
                        // Data holds the updated row as loaded from the database, not the caller's
                        // input.
                        op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(chk);
                        op.Status = "success";
                    }
                    else
                    {
                        op.Message = "Merchant is already deleted";
                        op.Status = "failed";
                    }

                }
                else
                {
                    // An ID that exists only under another company also lands here, because the
                    // lookup is scoped by the caller's company.
                    op.Message = "Merchant is not found";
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
        #endregion
        #region Balance
        public void viewCoinModel(tblM_Coin x) { }
        /// <summary>
        /// Lists every coin flagged isHaveToken, for all companies alike; the uid lookup adds
        /// nothing to the result but makes an unknown email end in an error.
        /// </summary>
        public OutputModel getCoinHaveToken(string em)
        {
            try
            {

                var uid = getUserId(em);
                var data = db.tblM_Coin.Where(p => p.isHaveToken == 1).ToList();

                op.Status = "success";
                op.Message = "Success get coin that have token";
                op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(data);
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }

        public void viewBalanceModel(tblM_Company_Merchant_Balance x) { }
        /// <summary>
        /// Lists company balance rows of one kind: token rows of fil.CoinID when fil.isToken is
        /// set, otherwise native coin rows. A specific MerchantID returns that merchant's rows,
        /// while 'all' returns one merchant's rows with each Balance replaced by the company-wide
        /// total.
        /// </summary>
        public OutputModel getBalanceFilter(string em, BalanceFilterModel fil)
        {
            try
            {
                var uid = getUserId(em);
                var cid = getCompanyId(em);
                //filtering
                var data = db.tblM_Company_Merchant_Balance.Where(p => p.CompanyID == cid).OrderBy(p => p.DateCreated).ToList();

                // A null isToken counts as 0 in the token filter, but in the native filter a null
                // never equals 0, so rows with a null isToken appear in neither result.
                if (fil.isToken)
                {
                    data = data.Where(p => (p.isToken ?? 0) == 1 && p.CoinID == fil.CoinID).ToList();
                }
                else
                {
                    //NATIVE
                    data = data.Where(p => p.isToken == 0).ToList();
                }


                // This path returns the list filtered above; the 'all' path below builds its own
                // list and returns before the shared assignment at the end.
                if (fil.MerchantID != "all")
                {
                    data = data.Where(p => p.MerchantID == fil.MerchantID).ToList();

                } else
                {
                    // For 'all', the rows of the first merchant the query returns stand for the
                    // whole company; a company with no merchants leaves mer null and the next line
                    // throws, ending in an error.
                    var mer = db.tblM_Company_Merchant.Where(p => p.CompanyID == cid).FirstOrDefault();
                    var data2 = db.tblM_Company_Merchant_Balance.Where(p => p.CompanyID == cid && p.MerchantID == mer.MerchantID).ToList();

                    if (fil.isToken)
                    {
                        data2 = data2.Where(p => (p.isToken ?? 0) == 1 && p.CoinID == fil.CoinID).ToList();

                        // Each token row's Balance becomes the sum of all company token rows with
                        // the same TokenID, whichever merchant owns them. E.g. merchants A and B
                        // holding 5 and 7 of one token give A's returned row a Balance of 12.
                        for (var a = 0; a < data2.Count; a++)
                        {
                            var tkid = data2[a].TokenID;
                            data2[a].Balance = db.tblM_Company_Merchant_Balance.Where(p => p.CompanyID == cid && p.isToken == 1 && p.TokenID == tkid).Sum(p => p.Balance);
                        }

                        op.Status = "success";
                        op.Message = "Success get balance list";
                        op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(data2);

                        // Returning here keeps the shared assignment at the end from replacing
                        // Data with the unsummed list.
                        return op;
                    }
                    else
                    {
                        //NATIVE
                        data2 = data2.Where(p => p.isToken == 0).ToList();

                        // Native rows are totalled per CoinID the same way, across every merchant
                        // in the company, e.g. 2 and 3 of one coin are reported as 5.
                        for (var a = 0; a < data2.Count; a++)
                        {
                            var coid = data2[a].CoinID;
                            data2[a].Balance = db.tblM_Company_Merchant_Balance.Where(p => p.CompanyID == cid && p.isToken == 0 && p.CoinID == coid).Sum(p => p.Balance);
                        }

                        op.Status = "success";
                        op.Message = "Success get balance list";
                        op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(data2);

                        return op;
                    }



                }




                op.Status = "success";
                op.Message = "Success get balance list";
                op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(data);
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }
        /// <summary>
        /// Returns the history rows for one balance of the caller's company, newest first; only
        /// fil.BalanceID is read from the input, and an unknown balance gives an empty list with
        /// success.
        /// </summary>
        public OutputModel getBalanceByBalanceID(string em, tblH_User_Merchant_Balance fil)
        {
            try
            {
                var uid = getUserId(em);
                var cid = getCompanyId(em);
                //filtering
                var data = db.tblH_User_Merchant_Balance.Where(p => p.CompanyID == cid && p.BalanceID == fil.BalanceID).OrderByDescending(p => p.CreatedDate).ToList();


                op.Status = "success";
                op.Message = "Success get balance list";
                op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(data);
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }
        /// <summary>
        /// Creates one payment-availability row per active coin that has a FireblocksID, then one
        /// per active token on the BSC, ETH, SOL and TRON chains. Every row starts inactive with a
        /// zero transfer threshold. A failure stops it and sets the answer to failed, which
        /// addMerchant then returns.
        /// </summary>
        private void generatePaymentAvailability(string cid, string uid, string mid)
        {
            try
            {
                // Native coin rows come first. Each row is saved as soon as it is built, so a
                // failure part-way keeps every row saved before it.
                var coin = db.tblM_Coin.Where(p => p.isActive == 1 && p.FireblocksID != null).ToList();
                //NATIVE
                for (var a = 0; a < coin.Count; a++)
                {
                    tblM_Company_Merchant_Payment_Availability t = new tblM_Company_Merchant_Payment_Availability();
                    t.PaymentID = Guid.NewGuid().ToString();
                    t.CoinID = coin[a].CoinID;
                    t.CompanyID = cid;
                    t.CreatedBy = uid;
                    t.MerchantID = mid;
                    t.isToken = 0;
                    t.Symbol = coin[a].Symbol;
                    t.Coin = coin[a].ChainName;
                    t.FireblocksAssetID = coin[a].FireblocksID;
                    t.isActive = 0;
                    t.DateCreated = DateTime.Now;
                    t.CoinImageURL = coin[a].ImageURL;
                    t.TransferThreshold = 0;

                    db.tblM_Company_Merchant_Payment_Availability.Add(t);
                    db.SaveChanges();
                }

                // BNB
                var bnb = db.tblM_Coin.Where(p => p.Symbol == "BNB" && p.FireblocksID != null).FirstOrDefault();
                // The chain coin above is found by symbol and must have a FireblocksID. If none
                // qualifies, bnb is null and the first token row throws, which marks the result
                // failed and skips the ETH, SOL and TRON rows; with no active BSC tokens, the null
                // is never read.
                var bnbToken = db.tblM_Coin_BSC_Token.Where(p => p.isActive == 1 && p.FireblocksID != null).ToList();
                for (var b = 0; b < bnbToken.Count; b++)
                {
                    tblM_Company_Merchant_Payment_Availability t = new tblM_Company_Merchant_Payment_Availability();
                    t.PaymentID = Guid.NewGuid().ToString();
                    t.CoinID = bnb.CoinID;
                    t.TokenID = bnbToken[b].TokenID;
                    t.CompanyID = cid;
                    t.CreatedBy = uid;
                    t.MerchantID = mid;
                    t.isToken = 1;
                    t.Symbol = bnbToken[b].Symbol;
                    t.Coin = bnb.ChainName;
                    t.Token = bnbToken[b].Name;
                    t.Type = bnbToken[b].Type;
                    t.isActive = 0;
                    t.DateCreated = DateTime.Now;
                    t.CoinImageURL = bnb.ImageURL;
                    t.TokenImageURL = bnbToken[b].ImageURL;
                    t.TransferThreshold = 0;
                    t.FireblocksAssetID = bnbToken[b].FireblocksID;

                    db.tblM_Company_Merchant_Payment_Availability.Add(t);
                    db.SaveChanges();
                }


                // ETH
                var eTH = db.tblM_Coin.Where(p => p.Symbol == "ETH" && p.FireblocksID != null).FirstOrDefault();
                // ETH tokens follow the same pattern, with the ETH coin supplying CoinID, chain
                // name and coin image for every token row.
                var eTHToken = db.tblM_Coin_ETH_Token.Where(p => p.isActive == 1 && p.FireblocksID != null).ToList();
                for (var b = 0; b < eTHToken.Count; b++)
                {
                    tblM_Company_Merchant_Payment_Availability t = new tblM_Company_Merchant_Payment_Availability();
                    t.PaymentID = Guid.NewGuid().ToString();
                    t.CoinID = eTH.CoinID;
                    t.TokenID = eTHToken[b].TokenID;
                    t.CompanyID = cid;
                    t.CreatedBy = uid;
                    t.MerchantID = mid;
                    t.isToken = 1;
                    t.Symbol = eTHToken[b].Symbol;
                    t.Coin = eTH.ChainName;
                    t.Token = eTHToken[b].Name;
                    t.Type = eTHToken[b].Type;
                    t.isActive = 0;
                    t.DateCreated = DateTime.Now;
                    t.CoinImageURL = eTH.ImageURL;
                    t.TokenImageURL = eTHToken[b].ImageURL;
                    t.TransferThreshold = 0;
                    t.FireblocksAssetID = eTHToken[b].FireblocksID;

                    db.tblM_Company_Merchant_Payment_Availability.Add(t);
                    db.SaveChanges();
                }

                // SOL
                var sol = db.tblM_Coin.Where(p => p.Symbol == "SOL" && p.FireblocksID != null).FirstOrDefault();
                // Each token row carries both images: the chain coin's as CoinImageURL and the
                // token's own as TokenImageURL.
                var solToken = db.tblM_Coin_SOL_Token.Where(p => p.isActive == 1 && p.FireblocksID != null).ToList();
                for (var b = 0; b < solToken.Count; b++)
                {
                    tblM_Company_Merchant_Payment_Availability t = new tblM_Company_Merchant_Payment_Availability();
                    t.PaymentID = Guid.NewGuid().ToString();
                    t.CoinID = sol.CoinID;
                    t.TokenID = solToken[b].TokenID;
                    t.CompanyID = cid;
                    t.CreatedBy = uid;
                    t.MerchantID = mid;
                    t.isToken = 1;
                    t.Symbol = solToken[b].Symbol;
                    t.Coin = sol.ChainName;
                    t.Token = solToken[b].Name;
                    t.Type = solToken[b].Type;
                    t.isActive = 0;
                    t.DateCreated = DateTime.Now;
                    t.CoinImageURL = sol.ImageURL;
                    t.TokenImageURL = solToken[b].ImageURL;
                    t.TransferThreshold = 0;
                    t.FireblocksAssetID = solToken[b].FireblocksID;

                    db.tblM_Company_Merchant_Payment_Availability.Add(t);
                    db.SaveChanges();
                }

                // TRX
                var trx = db.tblM_Coin.Where(p => p.Symbol == "TRX" && p.FireblocksID != null).FirstOrDefault();
                // TRON tokens come last, so a failure in any earlier chain leaves these rows
                // unmade.
                var trxToken = db.tblM_Coin_TRON_Token.Where(p => p.isActive == 1 && p.FireblocksID != null).ToList();
                for (var b = 0; b < trxToken.Count; b++)
                {
                    tblM_Company_Merchant_Payment_Availability t = new tblM_Company_Merchant_Payment_Availability();
                    t.PaymentID = Guid.NewGuid().ToString();
                    t.CoinID = trx.CoinID;
                    t.TokenID = trxToken[b].TokenID;
                    t.CompanyID = cid;
                    t.CreatedBy = uid;
                    t.MerchantID = mid;
                    t.isToken = 1;
                    t.Symbol = trxToken[b].Symbol;
                    t.Coin = trx.ChainName;
                    t.Token = trxToken[b].Name;
                    t.Type = trxToken[b].Type;
                    t.isActive = 0;
                    t.DateCreated = DateTime.Now;
                    t.CoinImageURL = trx.ImageURL;
                    t.TokenImageURL = trxToken[b].ImageURL;
                    t.TransferThreshold = 0;
                    t.FireblocksAssetID = trxToken[b].FireblocksID;

                    db.tblM_Company_Merchant_Payment_Availability.Add(t);
                    db.SaveChanges();
                }


            }
            catch (Exception e)
            {
                // Failure is reported only through op; no exception reaches addMerchant, which
                // goes on to generateBalance and the commission before it checks this status.
                op.Status = "failed";
                op.Message = "Failed generate payment availability : " + e.Message;
            }
        }
        /// <summary>
        /// Seeds the merchant's balance rows: one per active coin with a FireblocksID and one per
        /// active token of the BSC, ETH, SOL and TRON tables, each active with a zero balance and
        /// Currency set to its symbol. Unlike generatePaymentAvailability, it finds the chain coins
        /// by symbol alone, without requiring a FireblocksID.
        /// </summary>
        private void generateBalance(string cid, string uid, string mid)
        {
            try
            {
                var coin = db.tblM_Coin.Where(p => p.isActive == 1 && p.FireblocksID != null).ToList();
                //NATIVE
                for (var a = 0; a < coin.Count; a++)
                {
                    tblM_Company_Merchant_Balance t = new tblM_Company_Merchant_Balance();
                    t.BalanceID = Guid.NewGuid().ToString();
                    t.CoinID = coin[a].CoinID;
                    t.CompanyID = cid;
                    t.CreatedBy = uid;
                    t.MerchantID = mid;
                    t.isToken = 0;
                    t.Symbol = coin[a].Symbol;
                    t.Coin = coin[a].ChainName;
                    // Balances start at zero; getBalanceFilter later sums these rows per coin or
                    // token across the company.
                    t.Balance = 0;
                    t.isActive = 1;
                    t.Currency = coin[a].Symbol;
                    t.DateCreated = DateTime.Now;
                    t.CoinImageURL = coin[a].ImageURL;

                    db.tblM_Company_Merchant_Balance.Add(t);
                    db.SaveChanges();
                }

                // BNB
                var bnb = db.tblM_Coin.Where(p => p.Symbol == "BNB").FirstOrDefault();
                // If no coin has the symbol BNB, bnb is null and the first BSC token row throws,
                // ending the whole routine with failed; with no active BSC tokens, the loop never
                // reads it.
                var bnbToken = db.tblM_Coin_BSC_Token.Where(p => p.isActive == 1 && p.FireblocksID != null).ToList();
                for (var b = 0; b < bnbToken.Count; b++)
                {
                    tblM_Company_Merchant_Balance t = new tblM_Company_Merchant_Balance();
                    t.BalanceID = Guid.NewGuid().ToString();
                    t.CoinID = bnb.CoinID;
                    t.TokenID = bnbToken[b].TokenID;
                    t.CompanyID = cid;
                    t.CreatedBy = uid;
                    t.MerchantID = mid;
                    t.isToken = 1;
                    t.Symbol = bnbToken[b].Symbol;
                    t.Coin = bnb.ChainName;
                    t.Token = bnbToken[b].Name;
                    t.Type = bnbToken[b].Type;
                    t.Balance = 0;
                    t.isActive = 1;
                    t.Currency = bnbToken[b].Symbol;
                    t.DateCreated = DateTime.Now;
                    t.CoinImageURL = bnb.ImageURL;
                    t.TokenImageURL = bnbToken[b].ImageURL;

                    db.tblM_Company_Merchant_Balance.Add(t);
                    db.SaveChanges();
                }


                // ETH
                var eTH = db.tblM_Coin.Where(p => p.Symbol == "ETH").FirstOrDefault();
                var eTHToken = db.tblM_Coin_ETH_Token.Where(p => p.isActive == 1 && p.FireblocksID != null).ToList();
                for (var b = 0; b < eTHToken.Count; b++)
                {
                    tblM_Company_Merchant_Balance t = new tblM_Company_Merchant_Balance();
                    t.BalanceID = Guid.NewGuid().ToString();
                    t.CoinID = eTH.CoinID;
                    t.TokenID = eTHToken[b].TokenID;
                    t.CompanyID = cid;
                    t.CreatedBy = uid;
                    t.MerchantID = mid;
                    t.isToken = 1;
                    t.Symbol = eTHToken[b].Symbol;
                    t.Coin = eTH.ChainName;
                    t.Token = eTHToken[b].Name;
                    t.Type = eTHToken[b].Type;
                    t.Balance = 0;
                    t.isActive = 1;
                    t.Currency = eTHToken[b].Symbol;
                    t.DateCreated = DateTime.Now;
                    t.CoinImageURL = eTH.ImageURL;
                    t.TokenImageURL = eTHToken[b].ImageURL;

                    db.tblM_Company_Merchant_Balance.Add(t);
                    db.SaveChanges();
                }

                // SOL
                var sol = db.tblM_Coin.Where(p => p.Symbol == "SOL").FirstOrDefault();
                var solToken = db.tblM_Coin_SOL_Token.Where(p => p.isActive == 1 && p.FireblocksID != null).ToList();
                for (var b = 0; b < solToken.Count; b++)
                {
                    tblM_Company_Merchant_Balance t = new tblM_Company_Merchant_Balance();
                    t.BalanceID = Guid.NewGuid().ToString();
                    t.CoinID = sol.CoinID;
                    t.TokenID = solToken[b].TokenID;
                    t.CompanyID = cid;
                    t.CreatedBy = uid;
                    t.MerchantID = mid;
                    t.isToken = 1;
                    t.Symbol = solToken[b].Symbol;
                    t.Coin = sol.ChainName;
                    t.Token = solToken[b].Name;
                    t.Type = solToken[b].Type;
                    t.Balance = 0;
                    t.isActive = 1;
                    t.Currency = solToken[b].Symbol;
                    t.DateCreated = DateTime.Now;
                    t.CoinImageURL = sol.ImageURL;
                    t.TokenImageURL = solToken[b].ImageURL;

                    db.tblM_Company_Merchant_Balance.Add(t);
                    db.SaveChanges();
                }

                // TRX
                var trx = db.tblM_Coin.Where(p => p.Symbol == "TRX").FirstOrDefault();
                var trxToken = db.tblM_Coin_TRON_Token.Where(p => p.isActive == 1 && p.FireblocksID!=null).ToList();
                for (var b = 0; b < trxToken.Count; b++)
                {
                    tblM_Company_Merchant_Balance t = new tblM_Company_Merchant_Balance();
                    t.BalanceID = Guid.NewGuid().ToString();
                    t.CoinID = trx.CoinID;
                    t.TokenID = trxToken[b].TokenID;
                    t.CompanyID = cid;
                    t.CreatedBy = uid;
                    t.MerchantID = mid;
                    t.isToken = 1;
                    t.Symbol = trxToken[b].Symbol;
                    t.Coin = trx.ChainName;
                    t.Token = trxToken[b].Name;
                    t.Type = trxToken[b].Type;
                    t.Balance = 0;
                    t.isActive = 1;
                    t.Currency = trxToken[b].Symbol;
                    t.DateCreated = DateTime.Now;
                    t.CoinImageURL = trx.ImageURL;
                    t.TokenImageURL = trxToken[b].ImageURL;

                    db.tblM_Company_Merchant_Balance.Add(t);
                    db.SaveChanges();
                }


            } catch (Exception e)
            {
                // Only the latest failure message is kept: if payment availability already failed,
                // this message replaces that one, and the status stays failed.
                op.Status = "failed";
                op.Message = "Failed generate balance : " + e.Message;
            }
        }

        /// <summary>
        /// Fills missing ImageURL values for coins and chain tokens with a fixed icon address
        /// ending in the lower-cased symbol, e.g. symbol USDT gives an address ending in usdt.png.
        /// All coins and all BSC and ETH tokens are covered; for the SOL, TRON, CARDANO and POLYGON
        /// token tables, only active tokens are.
        /// </summary>
        public void setIcon()
        {
            // Any exception, such as a null Symbol, ends the whole routine silently: updates saved
            // before it are kept and the remaining tables are left untouched.
            try
            {
                var coin = db.tblM_Coin.ToList();
                for (var a =0; a < coin.Count; a++)
                {
                    // Rows that already have an ImageURL are left alone, so running this again
                    // changes nothing for them; each change is saved at once.
                    if(coin[a].ImageURL == null) { 
                    coin[a].ImageURL = "https://img.cryptoicons.example/cryptocurrency/icon/"+ coin[a].Symbol.ToLower()+".png";
                    db.SaveChanges();
                    }
                }




                // BNB
                var bnb = db.tblM_Coin.Where(p => p.Symbol == "BNB").FirstOrDefault();
                var bnbToken = db.tblM_Coin_BSC_Token.ToList();
                for (var b = 0; b < bnbToken.Count; b++)
                {
                    if (bnbToken[b].ImageURL == null)
                    {
                        bnbToken[b].ImageURL = "https://img.cryptoicons.example/cryptocurrency/icon/" + bnbToken[b].Symbol.ToLower() + ".png";
                        db.SaveChanges();
                    }
                }


                // ETH
                var eth = db.tblM_Coin.Where(p => p.Symbol == "ETH").FirstOrDefault();
                var ethToken = db.tblM_Coin_ETH_Token.ToList();
                for (var b = 0; b < ethToken.Count; b++)
                {
                    if (ethToken[b].ImageURL == null)
                    {
                        ethToken[b].ImageURL = "https://img.cryptoicons.example/cryptocurrency/icon/" + ethToken[b].Symbol.ToLower() + ".png";
                        db.SaveChanges();
                    }
                }

                // SOL
                var sol = db.tblM_Coin.Where(p => p.Symbol == "SOL").FirstOrDefault();
                var solToken = db.tblM_Coin_SOL_Token.Where(p => p.isActive == 1).ToList();
                for (var b = 0; b < solToken.Count; b++)
                {
                    if (solToken[b].ImageURL == null)
                    {
                        solToken[b].ImageURL = "https://img.cryptoicons.example/cryptocurrency/icon/" + solToken[b].Symbol.ToLower() + ".png";
                        db.SaveChanges();
                    }
                }

                // TRX
                var trx = db.tblM_Coin.Where(p => p.Symbol == "TRX").FirstOrDefault();
                var trxToken = db.tblM_Coin_TRON_Token.Where(p => p.isActive == 1).ToList();
                for (var b = 0; b < trxToken.Count; b++)
                {
                    if (trxToken[b].ImageURL == null)
                    {
                        trxToken[b].ImageURL = "https://img.cryptoicons.example/cryptocurrency/icon/" + trxToken[b].Symbol.ToLower() + ".png";
                        db.SaveChanges();
                    }
                }

                // ADA
                var ada = db.tblM_Coin.Where(p => p.Symbol == "ADA").FirstOrDefault();
                var cadToken = db.tblM_Coin_CARDANO_Token.Where(p => p.isActive == 1).ToList();
                for (var b = 0; b < cadToken.Count; b++)
                {
                    if (cadToken[b].ImageURL == null)
                    {
                        cadToken[b].ImageURL = "https://img.cryptoicons.example/cryptocurrency/icon/" + cadToken[b].Symbol.ToLower() + ".png";
                        db.SaveChanges();
                    }
                }

                // MATIC
                var matic = db.tblM_Coin.Where(p => p.Symbol == "MATIC").FirstOrDefault();
                var polyToken = db.tblM_Coin_POLYGON_Token.Where(p => p.isActive == 1).ToList();
                for (var b = 0; b < polyToken.Count; b++)
                {
                    if (polyToken[b].ImageURL == null)
                    {
                        polyToken[b].ImageURL = "https://img.cryptoicons.example/cryptocurrency/icon/" + polyToken[b].Symbol.ToLower() + ".png";
                        db.SaveChanges();
                    }
                }

            }
            catch (Exception)
            {
            }
        }
        #endregion
    }

}
