/*
 * Handles API requests for a merchant's static deposit addresses: it lists them, looks one up by
 * address ID or partner reference, and creates new ones through Fireblocks or Liminal. Every
 * public method resolves the merchant and company from the caller's API key, validates its input,
 * and reads or writes through the shared db context. It reports through the op field, setting
 * Status to success, failed or error and Data to the JSON of the result. Creation saves after each
 * step, so a counter bump, wallet row or path row stays stored even when a later external call
 * returns nothing.
 */
using Newtonsoft.Json;
using PribeTec.INT.Model.Fireblocks.Wallet;
using PribeTec.INT.Model;
using PribeTec.INT.Model.Fireblocks.Vault;
using PribeTec.INT.Model.Liminal.Address;
using PribeTec.INT.Model.Service;
using PribeTec.INT.Script.Gateway.Crypto;
using System;
using System.Linq;

namespace PribeTec.INT.Script.Service.API.v1
{
    public class AddressV1Service : IAddressV1Service
    {
        /// <summary>
        /// Context held for the life of the service. Every query and SaveChanges in the class goes
        /// through it, so rows added in one step are tracked in the next.
        /// </summary>
        DBEntities db = new DBEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Result object that each public method fills in and returns.
        /// </summary>
        OutputModel op = new OutputModel();
        /// <summary>
        /// Returns the MerchantID of the API row whose key matches. Rows with a null APIKey never
        /// match.
        /// </summary>
        private string getMerchantId(string key)
        {
            return db.tblM_Company_API.Where(p => p.APIKey != null && p.APIKey == key).FirstOrDefault().MerchantID;
        }
        /// <summary>
        /// Does the same lookup as getMerchantId but returns CompanyID. The two helpers run
        /// separate queries for the same key.
        /// </summary>
        private string getCompanyId(string key)
        {
            return db.tblM_Company_API.Where(p => p.APIKey != null && p.APIKey == key).FirstOrDefault().CompanyID;
        }
        /// <summary>
        /// Lists the merchant's static addresses, newest first. A CoinID of "all" keeps every coin.
        /// Any other value must name a row in tblM_Coin, and only addresses whose Coin equals that
        /// coin's Symbol in lower case are kept; Symbol BTC keeps Coin btc.
        /// </summary>
        public OutputModel getStaticAddressFilter(string em, AddressFilterModel x)
        {
            try
            {
                var mId = getMerchantId(em);
                var cId = getCompanyId(em);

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

                // Filters on MerchantID alone and loads the whole list, so the coin filter below
                // runs in memory.
                var list = db.vw_Address_Static.Where(p => p.MerchantID == mId).OrderByDescending(p=>p.DateCreated).ToList();

                if (x.CoinID != "all")
                {
                    var co = db.tblM_Coin.Where(p => p.CoinID == x.CoinID).FirstOrDefault();
                    if(co == null)
                    {
                        op.Status = "failed";
                        op.Message = "No coin found";
                        return op;
                    }
                    list = list.Where(p => p.Coin == co.Symbol.ToLower()).ToList();
                }

                op.Status = "success";
                op.Message = "Success get static address list";
                // Data carries the list as a JSON string. An empty list still reports success.
                op.Data = JsonConvert.SerializeObject(list);
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }
        /// <summary>
        /// Returns a row only when AddressID, CompanyID and MerchantID all match, so an ID that
        /// belongs to another merchant reads as not found.
        /// </summary>
        public OutputModel getAddressDetailByID(string em, tblM_Address_Static x)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }

                if (x.AddressID == null || x.AddressID == "")
                {
                    op.Status = "failed";
                    op.Message = "AddressID parameter cannot be null";
                    return op;
                }

                var mId = getMerchantId(em);
                var cId = getCompanyId(em);

                var detail = db.vw_Address_Static.Where(p => p.CompanyID == cId && p.MerchantID == mId && p.AddressID == x.AddressID).FirstOrDefault();
                if (detail != null)
                {
                    op.Status = "success";
                    op.Message = "Success get address detail";
                    op.Data = JsonConvert.SerializeObject(detail);
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "AddressID is not found";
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
        /// Works like getAddressDetailByID but matches on PartnerReferenceID. If several rows share
        /// the reference, FirstOrDefault returns the first.
        /// </summary>
        public OutputModel getAddressDetailByPartner(string em, tblM_Address_Static x)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }

                if (x.PartnerReferenceID == null || x.PartnerReferenceID == "")
                {
                    op.Status = "failed";
                    op.Message = "PartnerReferenceID parameter cannot be null";
                    return op;
                }

                var mId = getMerchantId(em);
                var cId = getCompanyId(em);

                var detail = db.vw_Address_Static.Where(p => p.CompanyID == cId && p.MerchantID == mId && p.PartnerReferenceID == x.PartnerReferenceID).FirstOrDefault();
                if (detail != null)
                {
                    op.Status = "success";
                    op.Message = "Success get address detail";
                    op.Data = JsonConvert.SerializeObject(detail);
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "AddressID is not found";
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
        /// Creates a new Fireblocks vault for each static address. It validates the coin and
        /// reference, bumps a counter to name the vault, stores the vault as a Deposit wallet, and
        /// asks Fireblocks for an address of the coin's asset in that vault. It then stores the
        /// address and returns it as read back from the view.
        /// </summary>
        public OutputModel generateStaticAddress(string em, vw_Address_Static x)
        {
            try
            {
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

                var mId = getMerchantId(em);
                var cId = getCompanyId(em);

                // The uniqueness check runs only for a non-null reference: null skips it, while an
                // empty string is compared against stored values like any other.
                if (x.PartnerReferenceID != null)
                {
                    var getAddressCheck = db.tblM_Address_Static.Where(p => p.MerchantID == mId && p.CompanyID == cId && p.PartnerReferenceID == x.PartnerReferenceID).FirstOrDefault();
                    if (getAddressCheck != null)
                    {
                        op.Status = "failed";
                        op.Message = "PartnerReferenceID exist. Please put another value";
                        return op;
                    }
                }

                // Unlike the Liminal path, the coin must be active and have a FireblocksID,
                // because that ID is the asset used when the address is requested.
                var getCoin = db.tblM_Coin.Where(p => p.CoinID == x.CoinID && p.isActive == 1 && p.FireblocksID != null).FirstOrDefault();
                if (getCoin == null)
                {
                    op.Status = "failed";
                    op.Message = "No coin found";
                    return op;
                }

                // get from setting
                var setting = db.tblM_Setting_Counter.Where(p => p.ID == 6).FirstOrDefault();
                // The counter is incremented and saved before any external call, so a later
                // failure still consumes the number and the next vault gets the following one.
                setting.Value = setting.Value + 1;
                db.SaveChanges();

                var param = new FBCreateVaultRequestModel();
                // The counter is padded to five digits after the name prefix; a value of 42 gives
                // the prefix followed by 00042.
                param.name = KeyModel.DORLEVEL_STATIC_VAULT_NAME + setting.Value.Value.ToString("00000");
                param.hiddenOnUI = false;
                // This random customerRefId is reused below as eosAccountName in the address
                // request.
                param.customerRefId = Guid.NewGuid().ToString();
                param.autoFuel = true;
                param.vaultType = "MPC";
                param.autoAssign = false;
                var vaultCreated = FireblocksService.createVaultAccount(param);
                // A null reply means no vault was made. The counter increment above is already
                // saved.
                if (vaultCreated != null)
                {
                    // Records the new vault as a Deposit wallet with zero balances. Its
                    // FireblocksWalletID is the vault used for the address request.
                    var add = new tblM_Wallet();
                    add.FireblocksWalletID = vaultCreated.id;
                    add.Name = vaultCreated.name;
                    add.WalletID = Guid.NewGuid().ToString();
                    add.Balance = 0;
                    add.BalanceString = "0";
                    add.SpendableBalance = 0;
                    add.SpendableBalanceString = "0";
                    add.isCanCreateAddress = 1;
                    add.Type = "Deposit";
                    add.DateCreated = DateTime.Now;
                    add.isActive = 1;
                    add.Payload = JsonConvert.SerializeObject(vaultCreated);
                    db.tblM_Wallet.Add(add);
                    // Saved before the address call, so the wallet row remains even if that call
                    // returns null.
                    db.SaveChanges();

                    var param2 = new FBCreateVaultWalletRequestModel();
                    param2.eosAccountName = param.customerRefId;
                    // Requests an address for the coin's Fireblocks asset inside the vault just
                    // created.
                    var create = FireblocksService.createVaultAddressByAsset(param2, add.FireblocksWalletID, getCoin.FireblocksID);
                    if(create != null)
                    {
                        var ad = new tblM_Address_Static();
                        ad.AddressID = Guid.NewGuid().ToString();
                        ad.MerchantID = mId;
                        ad.CompanyID = cId;
                        ad.Coin = getCoin.Symbol.ToLower();
                        ad.FireblocksWalletID = add.FireblocksWalletID;
                        ad.AddressType = "Deposit";
                        ad.Address = create.address;
                        ad.CoinID = getCoin.CoinID;
                        ad.DateCreated = DateTime.Now;
                        ad.isActive = 1;
                        ad.PartnerReferenceID = x.PartnerReferenceID;
                        // Param3 starts as the literal "not ok". Nothing in this file changes it.
                        ad.Param3 = "not ok";
                        // A null or empty label is stored as null.
                        if(x.Label != null && x.Label != "")
                        {
                            ad.Label = x.Label;
                        }
                        else
                        {
                            ad.Label = null;
                        }
                        
                        db.tblM_Address_Static.Add(ad);
                        db.SaveChanges();

                        // Reads the row back through vw_Address_Static, so the returned JSON has
                        // the view's columns.
                        var get = db.vw_Address_Static.Where(p => p.AddressID == ad.AddressID).FirstOrDefault();

                        op.Status = "success";
                        op.Data = JsonConvert.SerializeObject(get);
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
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }
        /// <summary>
        /// Derives a new address from an existing Liminal Deposit wallet instead of making a vault.
        /// It tracks, per wallet and coin, the last derivation path index in
        /// tblM_Setting_Address_Path. It requests the next index and advances the stored index only
        /// after Liminal reports success and the address row is saved.
        /// </summary>
        public OutputModel generateStaticAddressLiminal(string em, vw_Address_Static x)
        {
            try
            {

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

                var mId = getMerchantId(em);
                var cId = getCompanyId(em);

                if(x.PartnerReferenceID != null)
                {
                    var getAddressCheck = db.tblM_Address_Static.Where(p => p.MerchantID == mId && p.CompanyID == cId && p.PartnerReferenceID == x.PartnerReferenceID).FirstOrDefault();
                    if (getAddressCheck != null)
                    {
                        op.Status = "failed";
                        op.Message = "PartnerReferenceID exist. Please put another value";
                        return op;
                    }
                }

                // Here the coin only has to exist; isActive and FireblocksID are not checked.
                var getCoin = db.tblM_Coin.Where(p => p.CoinID == x.CoinID).FirstOrDefault();
                if(getCoin == null)
                {
                    op.Status = "failed";
                    op.Message = "No coin found";
                    return op;
                }

                // Takes the first Deposit wallet whose Coin equals the lower-case symbol and that
                // allows address creation. LiminalWalletID is converted to int below, so a
                // non-numeric value throws and is reported through the catch.
                var getWallet = db.tblM_Wallet.Where(p => p.Type == "Deposit" && p.Coin == getCoin.Symbol.ToLower() && p.isCanCreateAddress == 1).FirstOrDefault();
                if (getWallet != null)
                {

                    var req = new GenerateSingleAddressRequest();
                    var wallet = new GenerateSingleAddressRequest.Wallet();
                    wallet.coin = getCoin.Symbol.ToLower();
                    wallet.walletId = Convert.ToInt32(getWallet.LiminalWalletID);
                    wallet.allToken = true;
                    req.wallet = wallet;

                    // Without a path row, one is created at index 0 and path 0 is requested. With
                    // a row, the next index is requested; a stored LatestPathIndex of 4 asks for
                    // path 5.
                    var getPath = db.tblM_Setting_Address_Path.Where(p => p.LiminalWalletID == getWallet.LiminalWalletID && p.Coin == getCoin.Symbol.ToLower()).FirstOrDefault();
                    if (getPath == null)
                    {
                        var setPath = new tblM_Setting_Address_Path();
                        setPath.Coin = getCoin.Symbol.ToLower();
                        setPath.LatestPathIndex = 0;
                        setPath.LiminalWalletID = getWallet.LiminalWalletID;
                        db.tblM_Setting_Address_Path.Add(setPath);
                        // The new row is saved at once. If the Liminal call then fails, the row
                        // stays at 0 and the next request asks for path 1.
                        db.SaveChanges();

                        req.path = 0;
                    }
                    else
                    {
                        req.path = Convert.ToInt32(getPath.LatestPathIndex) + 1;
                    }

                    var result = LiminalService.generateSingleAddress(req);
                    if(result != null)
                    {
                        if(result.success)
                        {
                            var ad = new tblM_Address_Static();
                            ad.AddressID = Guid.NewGuid().ToString();
                            ad.MerchantID = mId;
                            ad.CompanyID = cId;
                            ad.Coin = getCoin.Symbol.ToLower();
                            ad.LiminalWalletID = getWallet.LiminalWalletID;
                            ad.AddressType = "Deposit";
                            ad.Address = result.data.address;
                            // An empty reference is stored as null here, while the label is copied
                            // as given.
                            if(x.PartnerReferenceID != null && x.PartnerReferenceID != "")
                            {
                                ad.PartnerReferenceID = x.PartnerReferenceID;
                            }
                            else
                            {
                                ad.PartnerReferenceID = null;
                            }
                            ad.Label = x.Label;
                            ad.Fullpath = result.data.path;
                            // Path holds the third '/'-separated segment of the returned path as
                            // an int, so a/b/7 gives 7. A path with fewer than three segments
                            // throws before the row is added.
                            var split = ad.Fullpath.Split('/');
                            ad.Path = Convert.ToInt32(split[2]);
                            ad.DateCreated = DateTime.Now;
                            ad.isActive = 1;
                            db.tblM_Address_Static.Add(ad);
                            db.SaveChanges();

                            // Finds the same path row as above, because the wallet was chosen with
                            // Coin equal to the lower-case symbol. Storing req.path makes the next
                            // call request the following index.
                            var setPath = db.tblM_Setting_Address_Path.Where(f => f.LiminalWalletID == getWallet.LiminalWalletID && f.Coin == getWallet.Coin.ToLower()).FirstOrDefault();
                            setPath.LatestPathIndex = req.path;
                            db.SaveChanges();

                            var get = db.vw_Address_Static.Where(po => po.AddressID == ad.AddressID).FirstOrDefault();
                            op.Message = "Success generate static address for coin : " +  getCoin.ChainName;
                            op.Data = JsonConvert.SerializeObject(get);
                            op.Status = "success";
                        }
                        else
                        {
                            // Liminal answered but reported no success, so the path index is left
                            // unchanged.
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
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }
    }
}
