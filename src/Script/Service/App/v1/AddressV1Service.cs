/*
 * Creates and looks up a company's deposit and withdrawal crypto addresses, resolving the caller's
 * user and company from an email address on each call. The static-address generators either create
 * a remote vault account and address through FireblocksService, or request the next derivation
 * path through LiminalService, and then record the wallet and address rows. The withdrawal flow
 * takes two calls: addWithdrawalAddressOTP stores an inactive address and emails an OTP, and
 * addWithdrawalAddress activates that address once the OTP is confirmed. The lookup methods filter
 * views by company, where "all" removes the merchant or coin filter. Every public method writes
 * its result into the shared op object and turns any exception into an "error" status carrying the
 * exception message.
 */
using PribeTec.INT.Model;
using PribeTec.INT.Model.Fireblocks.Vault;
using PribeTec.INT.Model.Liminal.Address;
using PribeTec.INT.Model.Service;
using PribeTec.INT.Script.Gateway.Crypto;
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PribeTec.Sec;
using System.Net.Http;
using PribeTec.INT.Model.Fireblocks.Wallet;

namespace PribeTec.INT.Script.Service.App.v1
{
    /// <summary>
    /// Every query is scoped to the company of the user whose email is passed in as em. Each method
    /// reports success, failure or error through the same OutputModel instance instead of throwing.
    /// </summary>
    public class AddressV1Service : IAddressV1Service
    {
        /// <summary>
        /// One context per service instance. Every SaveChanges call commits all changes tracked so
        /// far, so the order of the SaveChanges calls inside each method decides which rows survive
        /// a later failure.
        /// </summary>
        private DBEntities db = new DBEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Shared by all methods of this instance and returned directly. A call that does not set
        /// Data leaves whatever an earlier call on the same instance put there.
        /// </summary>
        private OutputModel op = new OutputModel();

        /// <summary>
        /// Takes the first user whose Email equals em. If no user matches, FirstOrDefault returns
        /// null and reading UserID throws; every caller catches this and reports "error".
        /// </summary>
        private string getUserId(string em)
        {
            return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().UserID;
        }

        /// <summary>
        /// Same lookup as getUserId but returns CompanyID, so it costs a second query against
        /// tblM_User on every call that needs both values.
        /// </summary>
        private string getCompanyId(string em)
        {
            return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().CompanyID;
        }

        /// <summary>
        /// Creates a new vault account for each static address, adds the coin's address to it, and
        /// stores both the wallet and the address. For bnb, eth, trx and sol it also adds an
        /// address in the same vault for each active token on that chain. Status is "failed" when
        /// the coin is unknown, the vault is not created or the address is not created.
        /// </summary>
        public OutputModel generateStaticAddressFireblocks(string em, tblM_Address_Static x)
        {
            try
            {

                // The coin must be active and have a FireblocksID. The symbol match ignores case,
                // so "BTC" and "btc" select the same row.
                var objCo = db.tblM_Coin.Where(p => p.Symbol.ToLower() == x.Coin.ToLower() && p.isActive == 1 && p.FireblocksID != null).FirstOrDefault();
                if (objCo == null)
                {
                    op.Message = "Coin doesn't exist";
                    op.Status = "failed";
                    return op;
                }

                // Counter row 6 numbers the vault names. If that row is missing, counter is null
                // and the next line throws, which ends in "error".
                var counter = db.tblM_Setting_Counter.Where(p => p.ID == 6).FirstOrDefault();
                counter.Value = counter.Value + 1;

                // The increment is committed before the remote call. A null vault response
                // therefore still uses up the number, and the next call takes the following one.
                db.SaveChanges();

                var rs = new FBCreateVaultRequestModel();
                // The counter is formatted as five zero-padded digits, so a value of 42 gives the
                // suffix "00042". Values of 100000 and above print with more digits.
                rs.name = KeyModel.DORLEVEL_STATIC_VAULT_NAME + counter.Value.Value.ToString("00000");
                rs.hiddenOnUI = false;
                // A fresh GUID that is also sent as eosAccountName when the coin's own address is
                // created below.
                rs.customerRefId = Guid.NewGuid().ToString();
                rs.autoFuel = true;
                rs.vaultType = "MPC";
                rs.autoAssign = false;

                var rsV = FireblocksService.createVaultAccount(rs);

                // A null response means no vault was created. Nothing is written apart from the
                // counter increment already saved.
                if (rsV != null)
                {
                    // Local record of the new vault, started with zero balances and typed as a
                    // deposit wallet that may create addresses. The full remote response is kept
                    // as JSON in Payload.
                    var wallet = new tblM_Wallet();
                    wallet.FireblocksWalletID = rsV.id;
                    wallet.Name = rsV.name;
                    wallet.WalletID = Guid.NewGuid().ToString();
                    wallet.Balance = 0;
                    wallet.BalanceString = "0";
                    wallet.SpendableBalance = 0;
                    wallet.SpendableBalanceString = "0";
                    wallet.isCanCreateAddress = 1;
                    wallet.Type = "Deposit";
                    wallet.DateCreated = DateTime.Now;
                    wallet.isActive = 1;
                    wallet.Payload = JsonConvert.SerializeObject(rsV);

                    db.tblM_Wallet.Add(wallet);
                    // The wallet row is committed before the address request, so it remains even
                    // if the address call returns null or throws.
                    db.SaveChanges();

                    var userID = getUserId(em);
                    var companyID = getCompanyId(em);

                    var va = new FBCreateVaultWalletRequestModel();
                    va.eosAccountName = rs.customerRefId;

                    // Asks for an address of the matched coin's FireblocksID inside the vault just
                    // created. A null result gives "Something bad happen".
                    var rse = FireblocksService.createVaultAddressByAsset(va, wallet.FireblocksWalletID, objCo.FireblocksID);
                    if (rse != null)
                    {
                        tblM_Address_Static tx = new tblM_Address_Static();
                        tx.AddressID = Guid.NewGuid().ToString();
                        tx.MerchantID = x.MerchantID;
                        tx.CompanyID = companyID;
                        tx.CreatedBy = userID;
                        // Taken from the matched coin's symbol in lower case. The chain checks
                        // below compare against lower-case literals.
                        tx.Coin = objCo.Symbol.ToLower();
                        tx.CoinID = objCo.CoinID;
                        tx.FireblocksWalletID = wallet.FireblocksWalletID;
                        tx.AddressType = "Deposit";
                        tx.Address = rse.address;
                        tx.Label = x.Label;
                        tx.DateCreated = DateTime.Now;
                        tx.isActive = 1;

                        // Normalises the label set above: an empty string is stored as null, and
                        // any other value is kept as given.
                        if (x.Label != null && x.Label != "")
                        {
                            tx.Label = x.Label;
                        }
                        else
                        {
                            tx.Label = null;
                        }

                        db.tblM_Address_Static.Add(tx);

                        // The static address is committed before the token addresses are
                        // requested. If a token request throws afterwards, the address row stays
                        // but the status becomes "error".
                        db.SaveChanges();

                        // Each chain branch lists the active tokens that have a FireblocksID and
                        // creates an address for each one in the same vault. These calls use
                        // wallet.WalletID as eosAccountName, and their results are neither checked
                        // nor stored.
                        if (tx.Coin == "bnb")
                        {
                            var existingCoin = db.tblM_Coin_BSC_Token.Where(p => p.isActive == 1 && p.FireblocksID != null).ToList();
                            for (int c = 0; c < existingCoin.Count; c++)
                            {
                                var tokenReq = new FBCreateVaultWalletRequestModel();
                                var assetId = existingCoin[c].FireblocksID;
                                tokenReq.eosAccountName = wallet.WalletID;

                                // The return value is ignored, so a null response for one token
                                // does not stop the loop or change the final status.
                                FireblocksService.createVaultAddressByAsset(tokenReq, wallet.FireblocksWalletID, assetId);
                            }
                        }

                        if (tx.Coin == "eth")
                        {
                            var existingCoin = db.tblM_Coin_ETH_Token.Where(p => p.isActive == 1 && p.FireblocksID != null).ToList();
                            for (int c = 0; c < existingCoin.Count; c++)
                            {
                                var tokenReq = new FBCreateVaultWalletRequestModel();
                                var assetId = existingCoin[c].FireblocksID;
                                tokenReq.eosAccountName = wallet.WalletID;

                                FireblocksService.createVaultAddressByAsset(tokenReq, wallet.FireblocksWalletID, assetId);
                            }
                        }

                        if (tx.Coin == "trx")
                        {
                            var coinObj = db.tblM_Coin_TRON_Token.Where(p => p.isActive == 1 && p.FireblocksID != null).ToList();
                            for (int c = 0; c < coinObj.Count; c++)
                            {
                                var tokenReq = new FBCreateVaultWalletRequestModel();
                                var assetId = coinObj[c].FireblocksID;
                                tokenReq.eosAccountName = wallet.WalletID;

                                FireblocksService.createVaultAddressByAsset(tokenReq, wallet.FireblocksWalletID, assetId);
                            }
                        }

                        if (tx.Coin == "sol")
                        {
                            var coinObj = db.tblM_Coin_SOL_Token.Where(p => p.isActive == 1 && p.FireblocksID != null).ToList();
                            for (int c = 0; c < coinObj.Count; c++)
                            {
                                var tokenReq = new FBCreateVaultWalletRequestModel();
                                var assetId = coinObj[c].FireblocksID;
                                tokenReq.eosAccountName = wallet.WalletID;

                                FireblocksService.createVaultAddressByAsset(tokenReq, wallet.FireblocksWalletID, assetId);
                            }
                        }

                        // Success is reported only after every token request for the chain has
                        // returned without throwing.
                        op.Message = "Success generate static address for coin : " + objCo.Symbol.ToUpper();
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
                    op.Message = "Wallet doesn't exist";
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
        /// Follows the same steps as generateStaticAddressFireblocks: counter, vault, wallet row,
        /// coin address, then token addresses. The one difference is that tx.Coin comes from the
        /// request's coin in lower case, which equals the matched symbol in lower case because the
        /// coin lookup matched on exactly that.
        /// </summary>
        public OutputModel generateStaticAddress(string em, tblM_Address_Static x)
        {
            try
            {

                var objCo = db.tblM_Coin.Where(p => p.Symbol.ToLower() == x.Coin.ToLower() && p.isActive == 1 && p.FireblocksID != null).FirstOrDefault();
                if(objCo == null)
                {
                    op.Message = "Coin doesn't exist";
                    op.Status = "failed";
                    return op;
                }

                // Shares counter row 6 with generateStaticAddressFireblocks, so both methods draw
                // vault-name numbers from one sequence.
                var counter = db.tblM_Setting_Counter.Where(p => p.ID == 6).FirstOrDefault();
                counter.Value = counter.Value + 1;

                db.SaveChanges();

                var rs = new FBCreateVaultRequestModel();
                rs.name = KeyModel.DORLEVEL_STATIC_VAULT_NAME + counter.Value.Value.ToString("00000");
                rs.hiddenOnUI = false;
                rs.customerRefId = Guid.NewGuid().ToString();
                rs.autoFuel = true;
                rs.vaultType = "MPC";
                rs.autoAssign = false;

                var rsV = FireblocksService.createVaultAccount(rs);

                if(rsV != null)
                {
                    var wallet = new tblM_Wallet();
                    wallet.FireblocksWalletID = rsV.id;
                    wallet.Name = rsV.name;
                    wallet.WalletID = Guid.NewGuid().ToString();
                    wallet.Balance = 0;
                    wallet.BalanceString = "0";
                    wallet.SpendableBalance = 0;
                    wallet.SpendableBalanceString = "0";
                    wallet.isCanCreateAddress = 1;
                    wallet.Type = "Deposit";
                    wallet.DateCreated = DateTime.Now;
                    wallet.isActive = 1;
                    wallet.Payload = JsonConvert.SerializeObject(rsV);

                    db.tblM_Wallet.Add(wallet);
                    db.SaveChanges();

                    var userID = getUserId(em);
                    var companyID = getCompanyId(em);

                    var va = new FBCreateVaultWalletRequestModel();
                    va.eosAccountName = rs.customerRefId;

                    var rse = FireblocksService.createVaultAddressByAsset(va, wallet.FireblocksWalletID, objCo.FireblocksID);
                    if(rse != null)
                    {
                        tblM_Address_Static tx = new tblM_Address_Static();
                        tx.AddressID = Guid.NewGuid().ToString();
                        tx.MerchantID = x.MerchantID;
                        tx.CompanyID = companyID;
                        tx.CreatedBy = userID;
                        // The lower-cased request coin decides which token branch below runs.
                        tx.Coin = x.Coin.ToLower();
                        tx.CoinID = objCo.CoinID;
                        tx.FireblocksWalletID = wallet.FireblocksWalletID;
                        tx.AddressType = "Deposit";
                        tx.Address = rse.address;
                        tx.Label = x.Label;
                        tx.DateCreated = DateTime.Now;
                        tx.isActive = 1;

                        if(x.Label != null && x.Label != "")
                        {
                            tx.Label = x.Label;
                        }
                        else
                        {
                            tx.Label = null;
                        }

                        db.tblM_Address_Static.Add(tx);

                        db.SaveChanges();

                        // The token branches are identical to those in
                        // generateStaticAddressFireblocks. A coin outside bnb, eth, trx and sol
                        // creates only the single coin address.
                        if (tx.Coin == "bnb")
                        {
                            var existingCoin = db.tblM_Coin_BSC_Token.Where(p => p.isActive == 1 && p.FireblocksID != null).ToList();
                            for (int c = 0; c < existingCoin.Count; c++)
                            {
                                var tokenReq = new FBCreateVaultWalletRequestModel();
                                var assetId = existingCoin[c].FireblocksID;
                                tokenReq.eosAccountName = wallet.WalletID;

                                FireblocksService.createVaultAddressByAsset(tokenReq, wallet.FireblocksWalletID, assetId);
                            }
                        }

                        if (tx.Coin == "eth")
                        {
                            var existingCoin = db.tblM_Coin_ETH_Token.Where(p => p.isActive == 1 && p.FireblocksID != null).ToList();
                            for (int c = 0; c < existingCoin.Count; c++)
                            {
                                var tokenReq = new FBCreateVaultWalletRequestModel();
                                var assetId = existingCoin[c].FireblocksID;
                                tokenReq.eosAccountName = wallet.WalletID;

                                FireblocksService.createVaultAddressByAsset(tokenReq, wallet.FireblocksWalletID, assetId);
                            }
                        }

                        if (tx.Coin == "trx")
                        {
                            var coinObj = db.tblM_Coin_TRON_Token.Where(p => p.isActive == 1 && p.FireblocksID != null).ToList();
                            for (int c = 0; c < coinObj.Count; c++)
                            {
                                var tokenReq = new FBCreateVaultWalletRequestModel();
                                var assetId = coinObj[c].FireblocksID;
                                tokenReq.eosAccountName = wallet.WalletID;

                                FireblocksService.createVaultAddressByAsset(tokenReq, wallet.FireblocksWalletID, assetId);
                            }
                        }

                        if (tx.Coin == "sol")
                        {
                            var coinObj = db.tblM_Coin_SOL_Token.Where(p => p.isActive == 1 && p.FireblocksID != null).ToList();
                            for (int c = 0; c < coinObj.Count; c++)
                            {
                                var tokenReq = new FBCreateVaultWalletRequestModel();
                                var assetId = coinObj[c].FireblocksID;
                                tokenReq.eosAccountName = wallet.WalletID;

                                FireblocksService.createVaultAddressByAsset(tokenReq, wallet.FireblocksWalletID, assetId);
                            }
                        }

                        op.Message = "Success generate static address for coin : " + objCo.Symbol.ToUpper();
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
                    op.Message = "Wallet doesn't exist";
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
        /// Creates a deposit address in an existing Liminal wallet at the next unused derivation
        /// path, then records the address and advances that wallet's path counter. No vault or
        /// wallet row is created here.
        /// </summary>
        public OutputModel generateStaticAddressLiminal(string em, tblM_Address_Static x)
        {
            try
            {
                var userID = getUserId(em);
                var companyID = getCompanyId(em);

                // Uses the first deposit wallet for the coin that allows address creation. With
                // none, the method reports "Wallet doesn't exist" and writes nothing.
                var objWallet = db.tblM_Wallet.Where(p => p.Type == "Deposit" && p.Coin == x.Coin.ToLower() && p.isCanCreateAddress == 1).FirstOrDefault();

                if (objWallet != null)
                {

                    var req = new GenerateSingleAddressRequest();
                    var wal = new GenerateSingleAddressRequest.Wallet();
                    wal.coin = x.Coin.ToLower();
                    // LiminalWalletID is converted to int for the request. A value that is not
                    // numeric throws and ends in "error".
                    wal.walletId = Convert.ToInt32(objWallet.LiminalWalletID);
                    wal.allToken = true;
                    req.wallet = wal;

                    // One path row per wallet and coin holds the highest path already used.
                    var wPath = db.tblM_Setting_Address_Path.Where(p => p.LiminalWalletID == objWallet.LiminalWalletID && p.Coin == x.Coin.ToLower()).FirstOrDefault();
                    if (wPath == null)
                    {
                        // First address for this wallet and coin: a row starting at 0 is saved,
                        // and path 0 itself is requested.
                        var prep = new tblM_Setting_Address_Path();
                        prep.Coin = x.Coin.ToLower();
                        prep.LatestPathIndex = 0;
                        prep.LiminalWalletID = objWallet.LiminalWalletID;
                        db.tblM_Setting_Address_Path.Add(prep);
                        db.SaveChanges();

                        req.path = 0;
                    }
                    else
                    {
                        // The next path is one past the stored index. For example, a stored value
                        // of 4 requests path 5.
                        req.path = Convert.ToInt32(wPath.LatestPathIndex) + 1;
                    }

                    var re = LiminalService.generateSingleAddress(req);
                    if (re != null)
                    {
                        // A response that is not null but has success false is reported the same
                        // way as a null response, and the path index is not advanced.
                        if (re.success)
                        {
                            tblM_Address_Static tx = new tblM_Address_Static();
                            tx.AddressID = Guid.NewGuid().ToString();
                            tx.MerchantID = x.MerchantID;
                            tx.CompanyID = companyID;
                            tx.CreatedBy = userID;
                            tx.Coin = x.Coin.ToLower();
                            tx.LiminalWalletID = objWallet.LiminalWalletID;
                            tx.AddressType = "Deposit";
                            tx.Address = re.data.address;
                            tx.Fullpath = re.data.path;
                            // Path keeps the third slash-separated segment of the returned full
                            // path as an integer. For example, "a/b/12" gives 12. A path with
                            // fewer than three segments, or a non-numeric third segment, throws
                            // and ends in "error" before the address is saved.
                            tx.Path = Convert.ToInt32(tx.Fullpath.Split('/')[2]);
                            tx.Label = x.Label;
                            tx.DateCreated = DateTime.Now;
                            tx.isActive = 1;
                            if (x.Label != null && x.Label != "")
                            {
                                tx.Label = x.Label;
                            }
                            else
                            {
                                tx.Label = null;
                            }

                            db.tblM_Address_Static.Add(tx);
                            // The address row is committed before the path index is updated. A
                            // failure between the two saves leaves the index at its old value.
                            db.SaveChanges();

                            // Finds the same row as the earlier path lookup, because objWallet was
                            // selected by this coin. This holds for a first call too, since that
                            // row was saved above.
                            var objIn = db.tblM_Setting_Address_Path.Where(f => f.LiminalWalletID == objWallet.LiminalWalletID && f.Coin == objWallet.Coin.ToLower()).FirstOrDefault();
                            // Stores the path actually requested. After a first call the index is
                            // 0, so the next call requests 1.
                            objIn.LatestPathIndex = req.path;

                            db.SaveChanges();

                            op.Message = "Success generate static address for coin : " + objWallet.Coin.ToUpper();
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
                    op.Message = "Wallet doesn't exist";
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

        public void viewStaticAddressModel(vw_Address_Static x)
        {

        }

        /// <summary>
        /// Lists the company's static addresses, newest first. fil.MerchantID and fil.Coin each
        /// take "all" to skip that filter. The result is serialized into Data as JSON.
        /// </summary>
        public OutputModel getStaticAddressFilter(string em, AddressFilterModel fil)
        {
            try
            {
                var userID = getUserId(em);
                var companyID = getCompanyId(em);

                // The company filter and the ordering run in the database. The merchant and coin
                // filters below run in memory on the loaded list, which keeps its descending date
                // order.
                var list = db.vw_Address_Static.Where(p => p.CompanyID == companyID).OrderByDescending(p => p.DateCreated).ToList();

                if (fil.MerchantID != "all")
                {
                    list = list.Where(p => p.MerchantID == fil.MerchantID).ToList();
                }

                if (fil.Coin != "all")
                {
                    // Matches the stored lower-case coin after lower-casing the filter, so "ETH"
                    // and "eth" give the same result.
                    list = list.Where(p => p.Coin == fil.Coin.ToLower()).ToList();
                }

                op.Status = "success";
                op.Message = "Success get static address list";
                op.Data = JsonConvert.SerializeObject(list, Newtonsoft.Json.Formatting.None);

            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }

        public void viewCoinModel(tblM_Coin x)
        {

        }

        /// <summary>
        /// Returns every active coin as JSON in Data.
        /// </summary>
        public OutputModel getAllCoin(string em)
        {
            try
            {
                // The value is unused, but the lookup still makes an unknown email end in "error"
                // before any coins are listed.
                var userID = getUserId(em);

                var list = db.tblM_Coin.Where(p => p.isActive == 1).ToList();

                op.Status = "success";
                op.Message = "Success get all coins";
                op.Data = JsonConvert.SerializeObject(list, Newtonsoft.Json.Formatting.None);

            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// First step of adding a withdrawal address. It stores the address as inactive, creates an
        /// OTP linked to it and emails the code. The OTPID returned in Data must be sent back with
        /// the code to addWithdrawalAddress.
        /// </summary>
        public OutputModel addWithdrawalAddressOTP(string em, tblM_Company_Merchant_Address x)
        {
            try
            {
                var userID = getUserId(em);
                var companyID = getCompanyId(em);

                // The same address for the same coin may exist only once per company, whatever its
                // active state. A repeat request gets "Address exist" and no new OTP.
                var objA = db.tblM_Company_Merchant_Address.Where(p => p.CompanyID == companyID && p.CoinID == x.CoinID && p.Address == x.Address).FirstOrDefault();
                if(objA == null)
                {
                    x.CompanyID = companyID;
                    x.AddressID = Guid.NewGuid().ToString();
                    // Stays inactive until addWithdrawalAddress confirms the OTP.
                    x.isActive = 0;
                    x.DateCreated = DateTime.Now;
                    x.CreatedBy = userID;

                    // Copies display fields from the coin: ImageURL into Param1, ChainName into
                    // Coin, and Network. An unknown CoinID makes objCo null and throws before
                    // anything is added, so no row is saved.
                    var objCo = db.tblM_Coin.Where(p => p.CoinID == x.CoinID).FirstOrDefault();
                    x.Param1 = objCo.ImageURL;
                    x.Coin = objCo.ChainName;
                    x.Network = objCo.Network;

                    db.tblM_Company_Merchant_Address.Add(x);

                    // The address is committed before the OTP row. If a later step fails, the
                    // inactive address remains, and a retry with the same address is then refused
                    // as a duplicate.
                    db.SaveChanges();

                    var yb = new tblH_User_OTP();
                    yb.OTPID = Guid.NewGuid().ToString();
                    yb.UserID = userID;
                    yb.MerchantID = x.MerchantID;
                    yb.Name = "Add Withdrawal Address";
                    yb.Code = Common.getOTPCode();
                    yb.DateCreated = DateTime.Now;
                    // The OTP expires 30 minutes after creation. addWithdrawalAddress accepts it
                    // only while DateExpired is later than the current time.
                    yb.DateExpired = yb.DateCreated.Value.AddMinutes(30);
                    yb.isVerify = 0;
                    // Param1 carries the new AddressID so the confirming call can find the address
                    // to activate.
                    yb.Param1 = x.AddressID;
                    db.tblH_User_OTP.Add(yb);

                    db.SaveChanges();

                    var e = db.tblM_User.Where(p => p.UserID == yb.UserID).FirstOrDefault();
                    // The code is emailed to the user found by UserID, addressed to their first
                    // and last names.
                    NotificationService.sendEmailOTP(e.Email, e.FirstName + " " + e.LastName, yb.Code);

                    op.Status = "success";
                    op.Message = "Success generate OTP";
                    // Only the OTPID is returned. The code itself reaches the user only by email.
                    op.Data = yb.OTPID;
                }
                else
                {
                    op.Message = "Address exist";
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
        /// Second step of adding a withdrawal address. It checks the submitted OTP and activates
        /// the address linked to it through Param1.
        /// </summary>
        public OutputModel addWithdrawalAddress(string em, tblH_User_OTP x)
        {
            try
            {
                var userID = getUserId(em);
                var companyID = getCompanyId(em);

                DateTime now = DateTime.Now;
                // The OTP must be unverified, belong to this user and to the given merchant, match
                // the OTPID and not yet be expired. Any mismatch gives the same "not found"
                // message.
                var yb = db.tblH_User_OTP.Where(p => p.isVerify == 0 && p.MerchantID == x.MerchantID && p.UserID == userID && p.OTPID == x.OTPID && p.DateExpired > now).FirstOrDefault();
                if (yb == null)
                {
                    op.Status = "failed";
                    op.Message = "OTP Session is not found. Please re-click 'generate key' button";
                    return op;
                }

                // The code is compared as an exact string, so surrounding whitespace or different
                // case fails.
                if (yb.Code != x.Code)
                {
                    op.Status = "failed";
                    op.Message = "Your OTP is wrong";
                    return op;
                }

                // Marked verified and saved before the address lookup. The OTP cannot be used
                // again even when the address is then not found.
                yb.isVerify = 1;

                db.SaveChanges();

                // The address must belong to the caller's company, be the one named in Param1,
                // still be inactive and not be deleted. An address already activated returns
                // "Address not found".
                var objA = db.tblM_Company_Merchant_Address.Where(p => p.CompanyID == companyID && p.AddressID == yb.Param1 && p.isActive == 0 && p.DeletedBy == null).FirstOrDefault();
                if(objA != null)
                {
                    objA.isActive = 1;

                    db.SaveChanges();

                    op.Status = "success";
                    op.Message = "Success add address : " + objA.Address;
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "Address not found";
                }
               


            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }

        public void viewMerchantAddressModel(vw_Company_Merchant_Address x)
        {

        }

        /// <summary>
        /// Lists the company's withdrawal addresses, newest first, with "all" meaning no filter.
        /// The result is serialized into Data as JSON.
        /// </summary>
        public OutputModel getWithdrawalAddressFilter(string em, AddressFilterModel fil)
        {
            try
            {
                var userID = getUserId(em);
                var companyID = getCompanyId(em);

                var list = db.vw_Company_Merchant_Address.Where(p => p.CompanyID == companyID).OrderByDescending(p => p.DateCreated).ToList();

                if (fil.MerchantID != "all")
                {
                    list = list.Where(p => p.MerchantID == fil.MerchantID).ToList();
                }

                if (fil.Coin != "all")
                {
                    // Unlike the static-address filter, fil.Coin is compared with CoinID, and the
                    // comparison is case-sensitive.
                    list = list.Where(p => p.CoinID == fil.Coin).ToList();
                }

                op.Status = "success";
                op.Message = "Success get withdrawal address list";
                op.Data = JsonConvert.SerializeObject(list, Newtonsoft.Json.Formatting.None);

            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// Returns one static address by AddressID, always limited to the caller's company.
        /// MerchantID "all" removes the merchant condition.
        /// </summary>
        public OutputModel getAddress(string em, tblM_Address_Static x)
        {
            try
            {
                var userID = getUserId(em);
                var companyID = getCompanyId(em);

                // Any MerchantID other than "all" must match as well, so a correct AddressID under
                // another merchant returns "Address ID is not found".
                if(x.MerchantID != "all")
                {
                    var rs = db.vw_Address_Static.Where(p => p.CompanyID == companyID && p.MerchantID == x.MerchantID && p.AddressID == x.AddressID).FirstOrDefault();
                    if(rs != null)
                    {
                        op.Status = "success";
                        op.Message = "Success get payment";
                        op.Data = JsonConvert.SerializeObject(rs, Newtonsoft.Json.Formatting.None);
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Address ID is not found";
                    }
                }
                else
                {
                    var rs = db.vw_Address_Static.Where(p => p.CompanyID == companyID && p.AddressID == x.AddressID).FirstOrDefault();
                    if (rs != null)
                    {
                        op.Status = "success";
                        op.Message = "Success get payment";
                        op.Data = JsonConvert.SerializeObject(rs, Newtonsoft.Json.Formatting.None);
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Address ID is not found";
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

        /// <summary>
        /// Returns the first static address with the given PartnerReferenceID, limited to the
        /// caller's company and, unless MerchantID is "all", to that merchant. If several addresses
        /// share the reference, only the first the query returns is used.
        /// </summary>
        public OutputModel getAddressByPartner(string em, tblM_Address_Static x)
        {
            try
            {
                var userID = getUserId(em);
                var companyID = getCompanyId(em);

                if (x.MerchantID != "all")
                {
                    var rs = db.vw_Address_Static.Where(p => p.CompanyID == companyID && p.MerchantID == x.MerchantID && p.PartnerReferenceID == x.PartnerReferenceID).FirstOrDefault();
                    if (rs != null)
                    {
                        op.Status = "success";
                        op.Message = "Success get payment";
                        op.Data = JsonConvert.SerializeObject(rs, Newtonsoft.Json.Formatting.None);
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Partner Reference ID is not found";
                    }
                }
                else
                {
                    var rs = db.vw_Address_Static.Where(p => p.CompanyID == companyID && p.PartnerReferenceID == x.PartnerReferenceID).FirstOrDefault();
                    if (rs != null)
                    {
                        op.Status = "success";
                        op.Message = "Success get payment";
                        op.Data = JsonConvert.SerializeObject(rs, Newtonsoft.Json.Formatting.None);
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
    }
}
