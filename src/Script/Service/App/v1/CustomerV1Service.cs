/*
 * Implements customer management for a company's merchants: filtering, reading, adding, editing,
 * soft-deleting customers, and attaching per-customer static deposit addresses. Each public method
 * takes the caller's email, resolves their company through getCompanyId, and checks that the
 * merchant and customer belong to that company before reading or writing. Every method reports
 * through the one shared OutputModel field: Status is "success", "failed" or "error", Message
 * explains it, and Data holds serialized JSON. Static addresses come from
 * generateStaticAddressFireblocks. It creates one vault per call, then one address per active
 * payment coin of the merchant. addCustomer and updateCustomerAddress read the status it leaves in
 * op to decide whether to continue.
 */
using Newtonsoft.Json;
using PribeTec.INT.Model;
using PribeTec.INT.Model.Service;
using PribeTec.INT.Script.Gateway.Crypto;
using PribeTec.Sec;
using System;
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Web;

namespace PribeTec.INT.Script.Service.App.v1
{
    /// <summary>
    /// Holds one database context and one result object per instance, so every call on an instance
    /// shares both.
    /// </summary>
    public class CustomerV1Service : ICustomerV1Service
    {
        /// <summary>
        /// Every query and SaveChanges in this class goes through this one context. Entities loaded
        /// by one method stay tracked and are saved by the next SaveChanges on the instance.
        /// </summary>
        DBEntities db = new DBEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Result object returned by every public method. Helpers write their outcome here too, and
        /// callers read op.Status after calling them. Data is written only on paths that return
        /// data.
        /// </summary>
        OutputModel op = new OutputModel();

        /// <summary>
        /// Returns the UserID of the first user with this email. No matching user makes
        /// FirstOrDefault return null, and reading UserID then throws NullReferenceException.
        /// </summary>
        string getUserId(string em)
        {
            return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().UserID;
        }
        /// <summary>
        /// Maps the caller's email to their CompanyID, which scopes every public method. An unknown
        /// email throws NullReferenceException, which the callers' catch blocks turn into Status
        /// "error" with the exception message.
        /// </summary>
        string getCompanyId(string em)
        {
            return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().CompanyID;
        }
        /// <summary>
        /// True only when the customer view has a row matching all three of company, merchant and
        /// customer. The update, delete and address methods use it so that a customer of another
        /// company reads as not found.
        /// </summary>
        bool isCompanyCustomer(string cid, string mid, string custid)
        {
            return db.vw_Customer.Any(p => p.CompanyID == cid && p.MerchantID == mid && p.CustomerID == custid);
        }


        /// <summary>
        /// Filters run in memory after the company's full customer list is loaded. The order is
        /// newest DateCreated first, and later Where calls keep that order.
        /// </summary>
        public OutputModel getCustomerFilter(string em, vw_Customer x)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }

                // isActive is required because -1 is the explicit "any status" value checked
                // below. A null would otherwise be compared as a real filter value.
                if (x.isActive == null)
                {
                    op.Status = "failed";
                    op.Message = "isActive parameter cannot be null";
                    return op;
                }
                var cid = getCompanyId(em);
                List<vw_Customer> res = db.vw_Customer.Where(p => p.CompanyID == cid).OrderByDescending(p => p.DateCreated).ToList();
              
                // The literal "all" disables the merchant filter. Any other value, including null,
                // keeps only rows whose MerchantID equals it.
                if (x.MerchantID != "all")
                {
                    res = res.Where(p => p.MerchantID == x.MerchantID).ToList();
                }

                // -1 returns active and inactive customers together. Any other value, for example
                // 1, keeps only rows with exactly that isActive.
                if(x.isActive!=-1)
                {
                    res = res.Where(p => p.isActive == x.isActive).ToList();
                }
                // res is a List here, so Contains is ordinary case-sensitive string matching.
                // "ann" does not match "Ann Lee". A row with a null CustomerName throws, and the
                // request ends as "error".
                if (x.CustomerName != null && x.CustomerName != "")
                {
                    res = res.Where(p => p.CustomerName.Contains(x.CustomerName)).ToList();
                }
                if (x.CustomerEmail != null && x.CustomerEmail != "")
                {
                    res = res.Where(p => p.CustomerEmail == x.CustomerEmail.Trim()).ToList();
                }
                op.Status = "success";
                op.Message = "Success get customer list";
                // An empty list still reports success and serializes to "[]".
                op.Data = JsonConvert.SerializeObject(res);
            }
            catch (Exception x1)
            {
                op.Message = x1.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// Reads one customer from the view scoped by the caller's company. A CustomerID that
        /// exists under another company or merchant returns "CustomerID is not found", not the row.
        /// </summary>
        public OutputModel getCustomerDetail(string em, tblM_Company_Merchant_Customer x)
        {
            try
            {

                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }

                if (x.CustomerID == null || x.CustomerID == "")
                {
                    op.Status = "failed";
                    op.Message = "CustomerID parameter cannot be null";
                    return op;
                }

                var mid = x.MerchantID;
                var cid = getCompanyId(em);

                vw_Customer res;
                res = db.vw_Customer.Where(p => p.CompanyID == cid && p.MerchantID == mid && p.CustomerID == x.CustomerID).FirstOrDefault();
             
                if (res != null)
                {
                    op.Status = "success";
                    op.Message = "Success get customer detail";
                    op.Data = JsonConvert.SerializeObject(res);
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "CustomerID is not found";
                }
            }
            catch (Exception x1)
            {
                op.Message = x1.Message;
                op.Status = "error";
            }
          
            return op;
        }

        /// <summary>
        /// Validates the request, then assigns the new customer's identity and defaults. When
        /// isStaticAdress is 1 it generates deposit addresses before inserting the row. Checks stop
        /// at the first failure and return without saving the customer.
        /// </summary>
        public OutputModel addCustomer(string em, tblM_Company_Merchant_Customer x)
        {
            try
            {

                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }

                if (x.CustomerName == null || x.CustomerName == "")
                {
                    op.Status = "failed";
                    op.Message = "CustomerName parameter cannot be null";
                    return op;
                }

                var mid = x.MerchantID;
                var cid = getCompanyId(em);

                // The merchant must be linked to the caller's company, so a customer cannot be
                // added under another company's merchant.
                if (!db.tblM_Company_Merchant.Any(p => p.MerchantID == mid && p.CompanyID == cid))
                {
                    op.Status = "failed";
                    op.Message = "Merchant is not found";
                    return op;
                }

                // Email uniqueness covers only active customers of the same merchant. Deactivated
                // customers do not block reuse. An empty string is not null, so it is checked as a
                // value too.
                if (x.CustomerEmail != null)
                {
                    tblM_Company_Merchant_Customer res;
                    res = db.tblM_Company_Merchant_Customer.Where(p => p.MerchantID == mid && p.CustomerEmail == x.CustomerEmail && p.isActive == 1).FirstOrDefault();

                    if (res != null)
                    {
                        op.Status = "failed";
                        op.Message = "Customer Email was registered, please choose another email";
                        return op;
                    }
                }
                // The comparison uses the uppercased prefix, so "abc" conflicts with a stored
                // "ABC". x.InvoicePrefix itself is saved as supplied.
                if (x.InvoicePrefix != null)
                {
                    tblM_Company_Merchant_Customer res1;
                    res1 = db.tblM_Company_Merchant_Customer.Where(p => p.MerchantID == mid && p.InvoicePrefix == x.InvoicePrefix.ToUpper() && p.isActive == 1).FirstOrDefault();

                    if (res1 != null)
                    {
                        op.Status = "failed";
                        op.Message = "Invoice prefix was registered, please choose another prefix";
                        return op;
                    }
                }


                // The new CustomerID must exist before address generation, because the address
                // rows and the vault's customerRefId use it.
                x.CustomerID = Guid.NewGuid().ToString();
                x.DateCreated = DateTime.Now;

                // A caller-supplied InvoiceSequence is kept. Only a missing one starts at 1, while
                // InvoiceSequenceCount always starts at 0.
                if (x.InvoiceSequence == null)
                {
                    x.InvoiceSequence = 1;
                }
                x.isActive = 1;
                x.isCustodial = 0;
                x.InvoiceSequenceCount = 0;
                x.MerchantID = mid;

                
                // Addresses are generated before the customer row is added. The helper reports
                // through op, and a "failed" status returns before Add. The status checked is
                // whatever the helper set last, which for several coins is the outcome of the last
                // coin attempted.
                if (x.isStaticAdress == 1)
                {
                    generateStaticAddressFireblocks(mid, cid, x.CustomerID);
                    if (op.Status == "failed")
                    {
                        return op;
                    }
                }

                db.tblM_Company_Merchant_Customer.Add(x);
                db.SaveChanges();

                op.Status = "success";
                op.Message = "Success add customer";
                op.Data = JsonConvert.SerializeObject(x);
            }
            catch (Exception x1)
            {
                op.Message = x1.Message;
                op.Status = "error";
            }
           
            return op;
        }

        /// <summary>
        /// Creates a deposit address for each active payment coin of the merchant that this
        /// customer does not have yet. Each address uses the next derivation path index tracked per
        /// wallet and coin. op reflects only the outcome of the last coin that reached address
        /// generation.
        /// </summary>
        void generateStaticAddress(string mid,string cid,string custid)
        {
            List<tblM_Company_Merchant_Payment_Availability> perwallet = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid && p.isActive == 1).ToList();
            for (int a = 0; a < perwallet.Count; a++)
            {
                var coin = perwallet[a].CoinID;

                //check is perwallet exist or not in table address
                var _resCheckAddress = db.tblM_Company_Merchant_Customer_Address.Where(p => p.CustomerID == custid && p.CoinID == coin).FirstOrDefault();
                // An existing address row for this customer and coin is kept, and that coin is
                // skipped without touching op.
                if (_resCheckAddress == null)
                {
                    //if not exist generate address
                    var _resCoin = db.tblM_Coin.Where(p => p.CoinID == coin).FirstOrDefault();
                    // Takes the first Deposit wallet for the coin's lowercased symbol that allows
                    // address creation. If the coin row is missing, reading Symbol throws.
                    var wallet = db.tblM_Wallet.Where(p => p.Type == "Deposit" && p.Coin == _resCoin.Symbol.ToLower() && p.isCanCreateAddress == 1).FirstOrDefault();
                    if (wallet != null)
                    {
                        Model.Liminal.Address.GenerateSingleAddressRequest req = new Model.Liminal.Address.GenerateSingleAddressRequest();
                        Model.Liminal.Address.GenerateSingleAddressRequest.Wallet req0 = new Model.Liminal.Address.GenerateSingleAddressRequest.Wallet();
                        req0.coin = _resCoin.Symbol.ToLower();
                        req0.walletId = Convert.ToInt32(wallet.LiminalWalletID);
                        req0.allToken = true;
                        req.wallet = req0;
                        var _resPath = db.tblM_Setting_Address_Path.Where(p => p.LiminalWalletID == wallet.LiminalWalletID && p.Coin == _resCoin.Symbol.ToLower()).FirstOrDefault();
                        // The first address for a wallet and coin creates a tracking row at index
                        // 0 and requests path 0. Later requests use the stored index plus one: a
                        // LatestPathIndex of 4 requests path 5.
                        if (_resPath == null)
                        {
                            tblM_Setting_Address_Path savepath = new tblM_Setting_Address_Path();
                            savepath.Coin = _resCoin.Symbol.ToLower();
                            savepath.LatestPathIndex = 0;
                            savepath.LiminalWalletID = wallet.LiminalWalletID;
                            db.tblM_Setting_Address_Path.Add(savepath);
                            db.SaveChanges();
                            req.path = 0;
                        }
                        else
                        {
                            req.path = Convert.ToInt32(_resPath.LatestPathIndex) + 1;
                        }

                        var res = LiminalService.generateSingleAddress(req);
                        if (res != null)
                        {
                            if (res.success == true)
                            {

                                tblM_Company_Merchant_Customer_Address savedata = new tblM_Company_Merchant_Customer_Address();
                                savedata.AddressID = Guid.NewGuid().ToString();
                                savedata.MerchantID = mid;
                                savedata.CompanyID = cid;
                                savedata.CustomerID = custid;
                                savedata.CoinID = coin;
                                savedata.Coin = _resCoin.Symbol.ToLower();
                                savedata.LiminalWalletID = wallet.LiminalWalletID;
                                savedata.AddressType = "Deposit";
                                savedata.Address = res.data.address;
                                savedata.Fullpath = res.data.path;
                                // Path is the third '/'-separated segment of the returned full
                                // path, converted to an integer. A path with fewer than three
                                // segments throws IndexOutOfRangeException, and a non-numeric
                                // segment throws FormatException.
                                var arraypath = savedata.Fullpath.Split('/');
                                savedata.Path = Convert.ToInt32(arraypath[2]);
                                savedata.DateCreated = DateTime.Now;
                                savedata.isActive = 1;
                                db.tblM_Company_Merchant_Customer_Address.Add(savedata);
                                db.SaveChanges();

                                // Records the requested index as the latest so the next request
                                // moves past it. This lookup matches on wallet.Coin rather than
                                // the coin symbol used when the row was created.
                                var updatepath = db.tblM_Setting_Address_Path.Where(f => f.LiminalWalletID == wallet.LiminalWalletID && f.Coin == wallet.Coin.ToLower()).FirstOrDefault();
                                updatepath.LatestPathIndex = req.path;
                                db.SaveChanges();

                                op.Message = "Success generate static address for coin : " + wallet.Coin.ToUpper();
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
            }
        }

        /// <summary>
        /// Creates one new vault for the customer, saves it as a Deposit wallet, then requests an
        /// address in that vault for each active payment coin of the merchant. Only coins with a
        /// FireblocksID that the customer lacks get an address. A failed vault creation sets
        /// "failed" and adds nothing.
        /// </summary>
        void generateStaticAddressFireblocks(string mid, string cid, string custid)
        {
            
            tblM_Setting_Counter counter;
            // The counter with ID 8 is read, incremented and saved under a lock. Callers locking
            // the same object therefore never read the same value before it is saved.
            lock (Common.saveLock)
            {
                counter = db.tblM_Setting_Counter.Where(p => p.ID == 8).FirstOrDefault();

                counter.Value = counter.Value + 1;
                db.SaveChanges();
            }

            Model.Fireblocks.Vault.FBCreateVaultRequestModel req = new Model.Fireblocks.Vault.FBCreateVaultRequestModel();
            // The counter is zero-padded to five digits and appended to the vault name: a value of
            // 42 gives the suffix "00042". A null counter value makes .Value throw
            // InvalidOperationException.
            req.name = KeyModel.DORLEVEL_CUSTOMER_STATIC_VAULT_NAME + counter.Value.Value.ToString("00000");
            req.hiddenOnUI = false;
            req.customerRefId = custid;
            req.autoFuel = true;
            req.vaultType = "MPC";
            req.autoAssign = false;

            // A null response means the vault was not created. The else branch then sets "failed"
            // without creating a wallet row.
            var res = FireblocksService.createVaultAccount(req);

            if (res != null)
            {
                tblM_Wallet rw = new tblM_Wallet();
                rw.FireblocksWalletID = res.id;
                rw.Name = res.name;
                rw.WalletID = Guid.NewGuid().ToString();
                rw.Balance = 0;
                rw.BalanceString = "0";
                rw.SpendableBalance = 0;
                rw.SpendableBalanceString = "0";
                rw.isCanCreateAddress = 1;
                rw.Type = "Deposit";
                rw.DateCreated = DateTime.Now;
                rw.isActive = 1;
                // The full service response is stored as JSON on the wallet row, alongside the id
                // and name copied into their own columns.
                rw.Payload = JsonConvert.SerializeObject(res);
                db.tblM_Wallet.Add(rw);
                db.SaveChanges();

                List<tblM_Company_Merchant_Payment_Availability> perwallet = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid && p.isActive == 1).ToList();

                for (int a = 0; a < perwallet.Count; a++)
                {
                    var coin = perwallet[a].CoinID;

                    //check is perwallet exist or not in table address
                    var _resCheckAddress = db.tblM_Company_Merchant_Customer_Address.Where(p => p.CustomerID == custid && p.CoinID == coin).FirstOrDefault();
                    // Coins the customer already has an address for are skipped, and op is left as
                    // it was.
                    if (_resCheckAddress == null)
                    {
                        // Coins without a FireblocksID are skipped silently. If no coin gets an
                        // address, op keeps the status it had before this call.
                        var _resCoin = db.tblM_Coin.Where(p => p.CoinID == coin && p.FireblocksID != null).FirstOrDefault();

                        if (_resCoin != null)
                        {
                            //if not exist generate address
                            Model.Fireblocks.Wallet.FBCreateVaultWalletRequestModel req1 = new Model.Fireblocks.Wallet.FBCreateVaultWalletRequestModel();
                            // The customer's ID is sent as eosAccountName in the address request.
                            req1.eosAccountName = custid;

                            var res1 = FireblocksService.createVaultAddressByAsset(req1, rw.FireblocksWalletID, _resCoin.FireblocksID);
                            // Each coin writes its own status into op, so the value callers see is
                            // from the last coin attempted. A failure followed by a later success
                            // reads as success.
                            if (res1 != null)
                            {
                                tblM_Company_Merchant_Customer_Address savedata = new tblM_Company_Merchant_Customer_Address();
                                savedata.AddressID = Guid.NewGuid().ToString();
                                savedata.MerchantID = mid;
                                savedata.CompanyID = cid;
                                savedata.CustomerID = custid;
                                savedata.CoinID = coin;
                                savedata.FireblocksWalletID = rw.FireblocksWalletID;
                                savedata.FireblocksAssetID = _resCoin.FireblocksID;
                                savedata.Coin = _resCoin.Symbol.ToLower();
                                savedata.AddressType = "Deposit";
                                savedata.Address = res1.address;
                                savedata.DateCreated = DateTime.Now;
                                savedata.isActive = 1;
                                db.tblM_Company_Merchant_Customer_Address.Add(savedata);
                                db.SaveChanges();

                                op.Message = "Success generate static address for asset : " + _resCoin.FireblocksID;
                                op.Status = "success";
                            }
                            else
                            {
                                op.Message = "Something bad happen";
                                op.Status = "failed";
                            }
                        }
                    }
                }
            }
            else
            {
                op.Message = "Something bad happen";
                op.Status = "failed";
            }
        }

        /// <summary>
        /// Updates an existing customer. It is found by merchant and CustomerID whether or not
        /// active, and must belong to the caller's company. Email and invoice prefix are checked
        /// for conflicts with other active customers. Name and description are always replaced.
        /// </summary>
        public OutputModel updateCustomer(string em, tblM_Company_Merchant_Customer x)
        {
            try
            {

                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }

                if (x.CustomerID == null || x.CustomerID == "")
                {
                    op.Status = "failed";
                    op.Message = "CustomerID parameter cannot be null";
                    return op;
                }

                if (x.CustomerName == null || x.CustomerName == "")
                {
                    op.Status = "failed";
                    op.Message = "CustomerName parameter cannot be null";
                    return op;
                }


                var mid = x.MerchantID;
                var cid = getCompanyId(em);

                tblM_Company_Merchant_Customer res;
                // This lookup does not filter on isActive, so a deactivated customer can still be
                // edited.
                res = db.tblM_Company_Merchant_Customer.Where(p => p.MerchantID == mid && p.CustomerID == x.CustomerID).FirstOrDefault();

                if (res != null && isCompanyCustomer(cid, mid, x.CustomerID))
                {

                    // A null or empty email leaves the stored email unchanged.
                    if (x.CustomerEmail != null && x.CustomerEmail != "")
                    {
                        tblM_Company_Merchant_Customer res1;
                        // Excluding the customer's own ID lets it keep its current email without
                        // conflicting with itself.
                        res1 = db.tblM_Company_Merchant_Customer.Where(p => p.MerchantID == mid && p.CustomerEmail == x.CustomerEmail && p.isActive == 1 && p.CustomerID != x.CustomerID).FirstOrDefault();

                        if (res1 != null)
                        {
                            op.Status = "failed";
                            op.Message = "Customer Email was registered, please choose another email";
                            return op;
                        }
                        else
                        {
                            res.CustomerEmail = x.CustomerEmail;
                        }
                    }

                    // Unlike the email, a null or empty prefix clears the stored prefix.
                    if (x.InvoicePrefix != null && x.InvoicePrefix != "")
                    {
                        tblM_Company_Merchant_Customer res2;
                        // The prefix is compared exactly as supplied, without the uppercasing used
                        // by addCustomer.
                        res2 = db.tblM_Company_Merchant_Customer.Where(p => p.MerchantID == mid && p.InvoicePrefix == x.InvoicePrefix && p.isActive == 1 && p.CustomerID != x.CustomerID).FirstOrDefault();

                        if (res2 != null)
                        {
                            op.Status = "failed";
                            op.Message = "Invoice prefix was taken by another customer, please put another prefix";
                            return op;
                        }
                        else
                        {
                            res.InvoicePrefix = x.InvoicePrefix;
                            // A customer that gains a prefix without an existing sequence starts
                            // at 0. addCustomer defaults to 1 instead.
                            if(res.InvoiceSequence == null)
                            {
                                res.InvoiceSequence = 0;
                            }
                        }
                    }
                    else
                    {
                        res.InvoicePrefix = null;
                    }

                    // CustomerName is required by the checks above, but CustomerDesc is copied
                    // even when null, which clears it.
                    res.CustomerName = x.CustomerName;
                    res.CustomerDesc = x.CustomerDesc;
                    res.DateUpdated = DateTime.Now;
                    db.SaveChanges();

                    op.Status = "success";
                    op.Message = "Success update customer";
                    op.Data = JsonConvert.SerializeObject(res);
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "CustomerID is not found";
                }
            }
            catch (Exception x1)
            {
                op.Message = x1.Message;
                op.Status = "error";
            }
          
            return op;
        }

        /// <summary>
        /// Soft delete: the row stays, with isActive set to 0 and DateDeleted stamped. Deactivated
        /// customers stop blocking the email and prefix uniqueness checks in addCustomer and
        /// updateCustomer.
        /// </summary>
        public OutputModel deleteCustomer(string em, tblM_Company_Merchant_Customer x)
        {
            try
            {

                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }

                if (x.CustomerID == null || x.CustomerID == "")
                {
                    op.Status = "failed";
                    op.Message = "CustomerID parameter cannot be null";
                    return op;
                }

                var mid = x.MerchantID;
                var cid = getCompanyId(em);

                tblM_Company_Merchant_Customer res;
                // There is no isActive filter here. Deleting an already inactive customer succeeds
                // again and overwrites DateDeleted.
                res = db.tblM_Company_Merchant_Customer.Where(p => p.MerchantID == mid && p.CustomerID == x.CustomerID).FirstOrDefault();

                if (res != null && isCompanyCustomer(cid, mid, x.CustomerID))
                {
                    res.isActive = 0;
                    res.DateDeleted = DateTime.Now;

                    db.SaveChanges();


                    op.Status = "success";
                    op.Message = "Success delete customer";
                    op.Data = JsonConvert.SerializeObject(res);
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "CustomerID is not found";
                }
            }
            catch (Exception x1)
            {
                op.Message = x1.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// Adds static deposit addresses to an existing active customer of the caller's company.
        /// When isStaticAdress is not 1, it reports success without doing anything.
        /// </summary>
        public OutputModel updateCustomerAddress(string em, tblM_Company_Merchant_Customer x)
        {
            try
            {

                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }

                if (x.CustomerID == null || x.CustomerID == "")
                {
                    op.Status = "failed";
                    op.Message = "CustomerID parameter cannot be null";
                    return op;
                }


                var mid = x.MerchantID;
                var cid = getCompanyId(em);

                tblM_Company_Merchant_Customer res;
                // Unlike updateCustomer and deleteCustomer, this lookup requires isActive == 1, so
                // deactivated customers return "CustomerID is not found".
                res = db.tblM_Company_Merchant_Customer.Where(p => p.MerchantID == mid && p.CustomerID == x.CustomerID && p.isActive == 1).FirstOrDefault();

                if (res != null && isCompanyCustomer(cid, mid, x.CustomerID))
                {
                    if (x.isStaticAdress == 1)
                    {
                        // Each call creates a new vault, but only coins the customer has no
                        // address for get one. A customer who already has addresses for every coin
                        // gets an extra empty vault.
                        generateStaticAddressFireblocks(mid, cid, res.CustomerID);
                        if (op.Status == "failed")
                        {
                            return op;
                        }
                    }

                    // Data is not set on this path, so op.Data keeps whatever an earlier call on
                    // this instance stored.
                    op.Status = "success";
                    op.Message = "Success update customer address";
                    return op;
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "CustomerID is not found";
                }
            }
            catch (Exception x1)
            {
                op.Message = x1.Message;
                op.Status = "error";
            }

           
            return op;
        }

    }
}
