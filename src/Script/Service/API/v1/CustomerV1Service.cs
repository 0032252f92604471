/*
 * Handles customer operations for a caller identified by an API key: listing with filters, reading
 * one customer, adding, updating, soft-deleting, and creating deposit addresses for each accepted
 * coin. Each public method first validates its input object. It then resolves the caller's
 * merchant and company from the key through tblM_Company_API and limits every customer query to
 * that merchant. All methods share one database context and one OutputModel held in fields, write
 * Status and Message (and Data on success) into that model, and return it. addCustomer and
 * updateCustomerAddress call generateStaticAddress, which reports failure through the same shared
 * model rather than a return value.
 */
using Newtonsoft.Json;
using System;
using System.Linq;

namespace PribeTec.INT.Script.Service.API.v1
{
    public class CustomerV1Service : ICustomerV1Service
    { 
        /// <summary>
        /// Shared by every method of the instance, so each SaveChanges writes all changes tracked
        /// on it so far, including those staged by earlier steps of the same call.
        /// </summary>
        DBEntities db = new DBEntities(Model.KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Reused result object: each method overwrites Status and Message and returns this same
        /// instance, Data is assigned only on success paths, and generateStaticAddress signals
        /// failure by setting Status here.
        /// </summary>
        Model.Service.OutputModel op = new Model.Service.OutputModel();
        /// <summary>
        /// Finds the API row whose APIKey equals key; when none matches, FirstOrDefault yields null
        /// and reading MerchantID throws, which the public methods' catch blocks turn into an
        /// "error" result carrying the exception message.
        /// </summary>
        string getMerchantId(string key)
        {
            return db.tblM_Company_API.Where(p => p.APIKey != null && p.APIKey == key).FirstOrDefault().MerchantID; 
        }
        /// <summary>
        /// Same lookup as getMerchantId, run as a second query, returning the company instead; an
        /// unknown key throws the same way.
        /// </summary>
        string getCompanyId(string key)
        {
            return db.tblM_Company_API.Where(p => p.APIKey != null && p.APIKey == key).FirstOrDefault().CompanyID;
        }
        /// <summary>
        /// Lists the merchant's customers, newest DateCreated first, narrowed by the filters set on
        /// x; isActive is required, while name and email are optional and ignored when empty.
        /// </summary>
        public Model.Service.OutputModel getCustomerFilter(string em, tblM_Company_Merchant_Customer x)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }
                if (x.isActive == null)
                {
                    op.Status = "failed";
                    op.Message = "isActive parameter cannot be null";
                    return op;
                }
                // Validate with api key
                // em merupakan ApiKey
                string mid = getMerchantId(em);
                string cid = getCompanyId(em);

                // Start query
                var query = db.tblM_Company_Merchant_Customer.Where(p => p.MerchantID == mid).OrderByDescending(p => p.DateCreated).ToList();
                // The merchant's rows were materialised by ToList above, so this and the following
                // filters run in memory over that list.
                if (x.isActive != null)
                {
                    query = query.Where(p => p.isActive == x.isActive).ToList();
                }
                if ((x.CustomerName != null ) && (x.CustomerName!= ""))
                {
                    // In-memory string Contains is ordinal and case-sensitive: the filter "ann"
                    // matches "Joanne" but not "Ann".
                    query = query.Where(p => p.CustomerName.Contains(x.CustomerName)).ToList();
                }
                if ((x.CustomerEmail != null) && (x.CustomerEmail != ""))
                {
                    query = query.Where(p => p.CustomerEmail == x.CustomerEmail.Trim()).ToList();
                }
                 
                op.Status = "success";
                op.Message = "Success get customer list";
                // An empty match still succeeds and serializes as an empty JSON array.
                op.Data = JsonConvert.SerializeObject(query, Formatting.None);
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }
       
        /// <summary>
        /// Returns one customer of the caller's merchant by CustomerID, whatever its isActive
        /// value, so soft-deleted customers are still found.
        /// </summary>
        public Model.Service.OutputModel getCustomerDetail(string em,tblM_Company_Merchant_Customer x)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }
                if ((x.CustomerID == null)||(x.CustomerID == ""))
                {
                    op.Status = "failed";
                    op.Message = "CustomerID parameter cannot be null";
                    return op;
                }

                // Validate with api key
                // em merupakan ApiKey
                string mid = getMerchantId(em);
                string cid = getCompanyId(em);
                // End Validate with api key

                var query = db.tblM_Company_Merchant_Customer.Where(p => (p.MerchantID == mid) && (p.CustomerID==x.CustomerID)).FirstOrDefault(); 

                if (query != null)
                {
                   

                    op.Status = "success";
                    op.Message = "Success get customer detail";
                    op.Data = JsonConvert.SerializeObject(query, Formatting.None);
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "CustomerID is not found";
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
        /// Creates a customer under the caller's merchant after checking that no active customer of
        /// that merchant already uses the email or invoice prefix; inactive customers do not block
        /// reuse of either value.
        /// </summary>
        public Model.Service.OutputModel addCustomer(string em,tblM_Company_Merchant_Customer x)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }
                if ((x.CustomerName == null) || ((x.CustomerName == "")))
                {
                    op.Status = "failed";
                    op.Message = "CustomerName parameter cannot be null";
                    return op;
                }
                if ((x.CustomerEmail == null) || ((x.CustomerEmail == "")))
                {
                    op.Status = "failed";
                    op.Message = "CustomerEmail parameter cannot be null";
                    return op;
                }
                // Validate with api key
                // em merupakan ApiKey
                string mid = getMerchantId(em);
                string cid = getCompanyId(em);
                // End Validate with api key

                var query= db.tblM_Company_Merchant_Customer.Where(p => (p.MerchantID == mid) && (p.CustomerEmail == x.CustomerEmail)&&(p.isActive==1)).FirstOrDefault();

                if (query != null)
                {
                    op.Status = "failed";
                    op.Message = "Customer Email was registered, please choose another email";
                    return op;
                }
                // The prefix is uppercased only for the comparison: input "inv" is checked against
                // a stored "INV", yet x keeps "inv" when saved. An empty prefix is not null and is
                // still checked.
                if (x.InvoicePrefix != null) { 
                    var queryPrefix= db.tblM_Company_Merchant_Customer.Where(p => (p.MerchantID == mid) && (p.InvoicePrefix == x.InvoicePrefix.ToUpper())&& (p.isActive == 1)).FirstOrDefault();
                    if (queryPrefix!=null)
                    {
                        op.Status = "failed";
                        op.Message = "Invoice prefix was registered, please choose another prefix";
                        return op;
                    }
                }

                // Server-side values replace whatever the caller sent for ID, creation date,
                // status, custody flag, counter and merchant; only InvoiceSequence keeps a caller
                // value, defaulting to 1 when absent.
                x.CustomerID = System.Guid.NewGuid().ToString();
                x.DateCreated = DateTime.Now;
                if (x.InvoiceSequence == null)
                {
                    x.InvoiceSequence = 1;    
                }
                x.isActive = 1;
                x.isCustodial = 0;
                x.InvoiceSequenceCount = 0;
                x.MerchantID = mid;
                
                if (x.isStaticAdress == 1)
                {
                    // Addresses are generated and saved before the customer row itself is saved.
                    // If that later SaveChanges fails, the address rows remain under the new
                    // CustomerID. A failed address ends the call before the customer is saved.
                    generateStaticAddress(mid, cid, x.CustomerID);
                    if (op.Status == "failed")
                    {
                        return op;
                    }
                }

               
                db.tblM_Company_Merchant_Customer.Add(x);
                db.SaveChanges();

                op.Status = "success";
                op.Message = "Success add customer";
                // Serialized after SaveChanges, so the output carries the generated CustomerID and
                // the defaults set above.
                op.Data = JsonConvert.SerializeObject(x, Formatting.None);
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }
        /// <summary>
        /// Fills in missing deposit addresses for an existing active customer; the request must
        /// carry isStaticAdress 1, otherwise nothing is generated and the result is "failed".
        /// </summary>
        public Model.Service.OutputModel updateCustomerAddress(string em, tblM_Company_Merchant_Customer x)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }
                if ((x.CustomerID == null) || (x.CustomerID == ""))
                {
                    op.Status = "failed";
                    op.Message = "CustomerID parameter cannot be null";
                    return op;
                }
                // Validate with api key
                // em merupakan ApiKey
                string mid = getMerchantId(em);
                string cid = getCompanyId(em);
                // End Validate with api key
                

                var query = db.tblM_Company_Merchant_Customer.Where(p => (p.MerchantID == mid) && (p.CustomerID == x.CustomerID) && (p.isActive == 1)).FirstOrDefault();

                if (query!=null)
                {
                    if(x.isStaticAdress == 1)
                    {
                        generateStaticAddress(mid, cid, query.CustomerID);
                        if (op.Status == "failed")
                        {
                            return op;
                        }
                        // This replaces the per-coin success message left by generateStaticAddress
                        // with a single summary.
                        op.Status = "success";
                        op.Message = "Success update customer address";
                        return op;
                    }
                    op.Status = "failed";
                    op.Message = "isStaticAdress parameter must be 1";
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "CustomerID is not found";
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
        /// For each active coin the merchant accepts, requests a deposit address from the custody
        /// provider unless the customer already has one for that coin. Coins that already have an
        /// address are skipped, so calling this again only fills the gaps. There is no try/catch
        /// here, so exceptions reach the caller's catch block. The first coin that fails stops the
        /// loop and leaves the shared op "failed" for the caller to return.
        /// </summary>
        void generateStaticAddress(string mid, string cid,string custid)
        {
            // Only coins marked active in the merchant's payment availability are considered, each
            // handled in list order.
            var coinlist = db.tblM_Company_Merchant_Payment_Availability.Where(p => (p.MerchantID == mid)&&(p.isActive==1)).ToList();
            for(int i = 0; i < coinlist.Count; i++)
            {
                var coin = coinlist[i].CoinID;
                // Existing addresses are matched by customer and coin only, regardless of their
                // isActive value.
                var addressExist = db.tblM_Company_Merchant_Customer_Address.Where(p => (p.CustomerID == custid) && ((p.CoinID == coin))).FirstOrDefault();
                if (addressExist == null)
                {
                    var query = db.tblM_Coin.Where(p => (p.CoinID == coin)).FirstOrDefault();
                    // Takes the first deposit wallet for the coin's lowercased symbol that allows
                    // address creation; without one the loop stops with "Wallet doesn't exist",
                    // and coins handled earlier keep their saved addresses.
                    var primaryWallet = db.tblM_Wallet.Where(p => (p.Type == "Deposit") && (p.Coin == query.Symbol.ToLower()) && (p.isCanCreateAddress == 1)).FirstOrDefault();

                    if (primaryWallet != null)
                    {

                        Model.Liminal.Address.GenerateSingleAddressRequest generateAddressParam = new Model.Liminal.Address.GenerateSingleAddressRequest();
                        Model.Liminal.Address.GenerateSingleAddressRequest.Wallet gwalletParam = new Model.Liminal.Address.GenerateSingleAddressRequest.Wallet();

                        gwalletParam.coin = query.Symbol.ToLower();
                        gwalletParam.walletId = Convert.ToInt32(primaryWallet.LiminalWalletID);
                        gwalletParam.allToken = true;
                        generateAddressParam.wallet = gwalletParam;

                        // Get path
                        var pathIndex = db.tblM_Setting_Address_Path.Where(p => (p.LiminalWalletID == primaryWallet.LiminalWalletID) && (p.Coin == query.Symbol.ToLower())).FirstOrDefault();
                        // If path doesn't exist, add new path
                        if (pathIndex == null)
                        {
                            tblM_Setting_Address_Path ins = new tblM_Setting_Address_Path();
                            ins.Coin = query.Symbol.ToLower();
                            ins.LatestPathIndex = 0;
                            ins.LiminalWalletID = primaryWallet.LiminalWalletID;
                            db.tblM_Setting_Address_Path.Add(ins);
                            // Saved before the provider call, so this path row remains even if the
                            // request below fails.
                            db.SaveChanges();
                            generateAddressParam.path = 0;
                        }
                        else
                        {
                            // With a stored LatestPathIndex of 4 the request asks for path 5; a
                            // newly created row asks for path 0 and its stored index stays 0.
                            generateAddressParam.path = Convert.ToInt32(pathIndex.LatestPathIndex) + 1;
                        }

                        Model.Liminal.Address.GenerateSingleAddress200Response generateAddressResult = Gateway.Crypto.LiminalService.generateSingleAddress(generateAddressParam);
                        // A null response and a response with success false both stop the loop
                        // with the same failure message; addresses saved for earlier coins stay in
                        // place.
                        if (generateAddressResult != null)
                        {
                            if (generateAddressResult.success == true)
                            {
                                tblM_Company_Merchant_Customer_Address ads = new tblM_Company_Merchant_Customer_Address();
                                ads.AddressID = System.Guid.NewGuid().ToString();
                                ads.MerchantID = mid;
                                ads.CompanyID = cid;
                                ads.CustomerID = custid;
                                ads.CoinID = coin;
                                ads.Coin = query.Symbol.ToLower();
                                ads.LiminalWalletID = primaryWallet.LiminalWalletID;
                                ads.AddressType = "Deposit";
                                ads.Address = generateAddressResult.data.address;
                                ads.Fullpath = generateAddressResult.data.path;
                                // Fullpath is split on '/' and its third segment is parsed as the
                                // numeric path, so a value shaped "a/b/7/c" gives Path 7; fewer
                                // than three segments or a non-numeric third segment throws.
                                string[] responseParams = ads.Fullpath.Split('/');
                                ads.Path = Convert.ToInt32(responseParams[2]);

                                ads.DateCreated = DateTime.Now;
                                ads.isActive = 1;

                                db.tblM_Company_Merchant_Customer_Address.Add(ads);
                                // The address row is committed on its own, before the path update,
                                // so the address and the path index are written by separate
                                // SaveChanges calls.
                                db.SaveChanges();

                                // Update Path Index
                                var setPath = db.tblM_Setting_Address_Path.Where(f => (f.LiminalWalletID == primaryWallet.LiminalWalletID) && (f.Coin == (primaryWallet.Coin).ToLower())).FirstOrDefault();
                                // The row is found again by the wallet's own Coin, lowercased;
                                // since the wallet was selected by the lowercased symbol, this is
                                // the row read or created above. Its index becomes the requested
                                // path, not the one parsed from the response.
                                setPath.LatestPathIndex = generateAddressParam.path;
                                db.SaveChanges();

                                // Overwritten for every coin generated, so after the loop Message
                                // names only the last coin.
                                op.Message = "Success generate static address for coin : " + primaryWallet.Coin.ToUpper();
                                op.Status = "success";
                            }
                            else
                            {
                                op.Message = "Something bad happen";
                                op.Status = "failed";
                                return;
                            }
                        }
                        else
                        {
                            op.Message = "Something bad happen";
                            op.Status = "failed";
                            return;
                        }
                    }
                    else
                    {
                        op.Message = "Wallet doesn't exist";
                        op.Status = "failed";
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Updates name and description of a customer of the caller's merchant, whatever its
        /// isActive value. Email and invoice prefix change only when supplied non-empty, and
        /// neither may be used by another active customer of the merchant.
        /// </summary>
        public Model.Service.OutputModel updateCustomer(string em, tblM_Company_Merchant_Customer x)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }
                if ((x.CustomerID == null) || (x.CustomerID == ""))
                {
                    op.Status = "failed";
                    op.Message = "CustomerID parameter cannot be null";
                    return op;
                }
                if ((x.CustomerName == null) || ((x.CustomerName == "")))
                {
                    op.Status = "failed";
                    op.Message = "CustomerName parameter cannot be null";
                    return op;
                }

                // Validate with api key
                // em merupakan ApiKey
                string mid = getMerchantId(em);
                string cid = getCompanyId(em);
                // End Validate with api key

                var query = db.tblM_Company_Merchant_Customer.Where(p => (p.MerchantID == mid) && (p.CustomerID == x.CustomerID)).FirstOrDefault();
                

                if (query != null)
                {
                    if ((x.CustomerEmail != null) && (x.CustomerEmail != ""))
                    {
                        // The duplicate check leaves out the customer's own row, so its current email passes.
                        var queryEmail = db.tblM_Company_Merchant_Customer.Where(p => (p.MerchantID == mid) && (p.CustomerEmail == x.CustomerEmail) && (p.isActive == 1) && (p.CustomerID != x.CustomerID)).FirstOrDefault();

                        
                        if (queryEmail != null)
                        {
                            op.Status = "failed";
                            op.Message = "Customer Email was registered, please choose another email";
                            return op;
                        }
                        else
                        {
                            query.CustomerEmail = x.CustomerEmail;
                        }
                    }
                    if ((x.InvoicePrefix != null) && (x.InvoicePrefix != ""))
                    {
                        // Unlike addCustomer, the prefix is compared and stored exactly as given,
                        // without uppercasing.
                        var queryPrefix = db.tblM_Company_Merchant_Customer.Where(p => (p.MerchantID == mid) && (p.InvoicePrefix == x.InvoicePrefix) && (p.isActive == 1) && (p.CustomerID != x.CustomerID)).FirstOrDefault();


                        if (queryPrefix != null)
                        {
                            op.Status = "failed";
                            op.Message = "Invoice prefix was taken by another customer, please put another prefix";
                            return op;
                        }
                        else
                        {
                            query.InvoicePrefix = x.InvoicePrefix;
                            // A customer gaining a prefix with no sequence starts at 0 here,
                            // whereas addCustomer defaults the sequence to 1.
                            if (query.InvoiceSequence == null)
                            {
                                query.InvoiceSequence = 0;
                            }
                        }
                    }
                    query.CustomerName = x.CustomerName;
                    // Assigned even when x carries no description, so omitting it clears the
                    // stored value.
                    query.CustomerDesc = x.CustomerDesc;
                    query.DateUpdated = DateTime.Now;
                    // One save covers every changed field; a rejected email or prefix returns
                    // before this point.
                    db.SaveChanges();
                    
                    op.Status = "success";
                    op.Message = "Success update customer";
                    op.Data = JsonConvert.SerializeObject(query, Formatting.None);
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "CustomerID is not found";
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
        /// Soft delete: the row stays with isActive 0 and DateDeleted set, which frees its email
        /// and prefix for the add and update checks, and its addresses are not touched. An already
        /// inactive customer is matched again and its DateDeleted is refreshed.
        /// </summary>
        public Model.Service.OutputModel deleteCustomer(string em, tblM_Company_Merchant_Customer x)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }
                if ((x.CustomerID == null) || (x.CustomerID == ""))
                {
                    op.Status = "failed";
                    op.Message = "CustomerID parameter cannot be null";
                    return op;
                }

                // Validate with api key
                // em merupakan ApiKey
                string mid = getMerchantId(em);
                string cid = getCompanyId(em);
                // End Validate with api key

                var query = db.tblM_Company_Merchant_Customer.Where(p => (p.MerchantID == mid) && (p.CustomerID == x.CustomerID)).FirstOrDefault(); 

                if (query != null)
                {
                    query.isActive = 0;
                    query.DateDeleted = DateTime.Now;
                    db.SaveChanges();
                    op.Status = "success";
                    op.Message = "Success delete customer";
                    op.Data = JsonConvert.SerializeObject(query, Formatting.None);
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "CustomerID is not found";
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
