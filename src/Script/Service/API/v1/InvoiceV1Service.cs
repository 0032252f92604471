/*
 * Serves an API's invoice operations for a merchant identified by an API key: listing invoices,
 * looking one up by invoice ID or partner reference, creating, and cancelling. Each public method
 * resolves the key to a merchant and company through the company API table, scopes its queries to
 * them, and reports through a shared OutputModel whose Status is "success", "failed" or "error",
 * with the payload serialized as JSON in Data. Creation validates the request and prices the
 * products. It then computes discount, tax and commission, assigns a deposit address, numbers the
 * invoice, saves it with its product rows and emails it. Cancellation releases a pooled address by
 * freezing it for a configured number of minutes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using PribeTec.INT;
using PribeTec.INT.Model;
using PribeTec.INT.Script.Service;
using PribeTec.INT.Model.Service;
using PribeTec.Sec;
using PribeTec.INT.Model.Liminal.Address;
using PribeTec.INT.Script.Gateway.Crypto;

namespace PribeTec.INT.Script.Service.API.v1
{
    public class InvoiceV1Service : IInvoiceV1Service
    {

        /// <summary>
        /// One context per service instance that every method reads and writes through. Entities
        /// loaded in one call stay tracked, and a SaveChanges in any method also flushes changes
        /// made earlier on the same instance.
        /// </summary>
        DBEntities db = new DBEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// The result object that every public method fills and returns. Methods overwrite Status
        /// and Message on this one instance rather than creating a new one, so successive calls on
        /// the same service return the same object.
        /// </summary>
        OutputModel op = new OutputModel();
        /// <summary>
        /// Finds the API row whose key equals the given key and returns its merchant. If no row
        /// matches, FirstOrDefault yields null and the member access throws; the public callers'
        /// catch blocks turn that into an "error" result.
        /// </summary>
        private String getMerchantId(String key)
        {
            return db.tblM_Company_API.Where(p => p.APIKey != null && p.APIKey == key).FirstOrDefault().MerchantID;
        }
        /// <summary>
        /// Same lookup as getMerchantId but returns the company, so each public call runs the key
        /// query twice.
        /// </summary>
        private String getCompanyId(String key)
        {
            return db.tblM_Company_API.Where(p => p.APIKey != null && p.APIKey == key).FirstOrDefault().CompanyID;
        }
        /// <summary>
        /// Returns the merchant's invoices, newest first, optionally narrowed by status; a Status
        /// of "all" returns the whole list and an empty one is rejected.
        /// </summary>
        public OutputModel getInvoiceFilter(String em, Model.Service.TransactionFilterModel x)
        {
            try
            {

                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }
                else if (x.Status == null || x.Status == "")
                {
                    op.Status = "failed";
                    op.Message = "Status parameter cannot be null";
                    return op;
                }
                else
                {
                    String mid = getMerchantId(em);
                    String cid = getCompanyId(em);
                    // Both company and merchant come from the key, and the rows are materialized
                    // here, so the status filter below runs in memory over the loaded list.
                    var k = db.vw_Invoice.Where(p => p.CompanyID == cid && p.MerchantID == mid).OrderByDescending(p => p.DateCreated).ToList();
                    if (x.Status != "all")
                    {
                        // The comparison lowercases both sides, so a request Status of "Paid"
                        // keeps rows stored as "paid" or "PAID".
                        k = k.Where(p => p.Status.ToLower() == x.Status.ToLower()).ToList();
                    }

                    op.Status = "success";
                    op.Message = "Success get invoice list";
                    op.Data = JsonConvert.SerializeObject(k, Formatting.None);
                }


            }
            catch (Exception ex)
            {
                // Every exception ends here, including a key with no API row; its message becomes
                // the result Message with Status "error".
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }


        /// <summary>
        /// Fetches one invoice by InvoiceID within the caller's merchant and company. An ID
        /// belonging to another merchant gives the same "not found" result as a missing one.
        /// </summary>
        public OutputModel getInvoiceDetail(String em, tblT_Invoice x)
        {
            try
            {

                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }
                else if (x.InvoiceID == null || x.InvoiceID == "")
                {
                    op.Status = "failed";
                    op.Message = "InvoiceID parameter cannot be null";
                    return op;
                }
                else
                {
                    String mid = getMerchantId(em);
                    String cid = getCompanyId(em);
                    // FirstOrDefault returns null when nothing matches, which selects the failed
                    // branch below.
                    var k = db.vw_Invoice.Where(p => p.CompanyID == cid && p.MerchantID == mid && p.InvoiceID == x.InvoiceID).FirstOrDefault();
                    if (k != null)
                    {
                        op.Status = "success";
                        op.Message = "Success get invoice detail";
                        op.Data = JsonConvert.SerializeObject(k, Formatting.None);
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "InvoiceID is not found";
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
        /// Same lookup as getInvoiceDetail but keyed on the partner's own reference, which
        /// createInvoice keeps unique per merchant.
        /// </summary>
        public OutputModel getInvoiceDetailByPartner(String em, tblT_Invoice x)
        {
            try
            {

                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }
                else if (x.PartnerReferenceID == null || x.PartnerReferenceID == "")
                {
                    op.Status = "failed";
                    op.Message = "PartnerReferenceID parameter cannot be null";
                    return op;
                }
                else
                {
                    String mid = getMerchantId(em);
                    String cid = getCompanyId(em);
                    var k = db.vw_Invoice.Where(p => p.CompanyID == cid && p.MerchantID == mid && p.PartnerReferenceID == x.PartnerReferenceID).FirstOrDefault();
                    if (k != null)
                    {
                        op.Status = "success";
                        op.Message = "Success get invoice detail";
                        op.Data = JsonConvert.SerializeObject(k, Formatting.None);
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "PartnerReferenceID is not found";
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
        /// Validates the request, builds the invoice and saves it with its product lines in one
        /// SaveChanges, returning at the first failed check with Status "failed". Only address
        /// generation writes anything before that save.
        /// </summary>
        public OutputModel createInvoice(String em, tblT_Invoice x)
        {
            try
            {
                // The key is resolved before the null checks, so an unknown key fails with an
                // exception even when the request itself is empty.
                String mid = getMerchantId(em);
                String cid = getCompanyId(em);

                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }
                else if (x.CustomerID == null || x.CustomerID == "")
                {
                    op.Status = "failed";
                    op.Message = "CustomerID parameter cannot be null";
                    return op;
                }
                else if (x.PaymentID == null || x.PaymentID == "")
                {
                    op.Status = "failed";
                    op.Message = "PaymentID parameter cannot be null";
                    return op;
                }
                else
                {
                    // The payment method must be configured for this merchant with isActive not 0.
                    // This row also supplies the coin, token and network values copied onto the
                    // invoice later.
                    var pavail = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid && p.PaymentID == x.PaymentID).FirstOrDefault();
                    if (pavail==null)
                    {
                        op.Status = "failed";
                        op.Message = "PaymentID is not found";
                        return op;
                    }else if (pavail.isActive == 0)
                    {
                        op.Status = "failed";
                        op.Message = "This PaymentID is not activate. You need to activate this PaymentID before start receive asset from this PaymentID";
                        return op;
                    }

                    // Only an active customer of this merchant qualifies; its static-address flag
                    // and numbering fields are used further down.
                    tblM_Company_Merchant_Customer customer = db.tblM_Company_Merchant_Customer.Where(p => p.MerchantID == mid && p.CustomerID == x.CustomerID && p.isActive == 1).FirstOrDefault();
                    if (customer == null)
                    {
                        op.Status = "failed";
                        op.Message = "CustomerID is not found";
                        return op;
                    }

                    // At least one product line is required.
                    if (x.Products.Count < 1)
                    {
                        op.Status = "failed";
                        op.Message = "Products list should be there at least 1 product";
                        return op;
                    }

                    // Catalogue existence is checked only until the first missing product, while
                    // quantity is checked on every line. With lines A (found), B (missing), C, the
                    // loop records A, then B, then stops checking, so B is reported.
                    bool allFound = true;
                    string productnotfound = "";
                    for (int m = 0; m < x.Products.Count; m++)
                    {
                        var productId = x.Products[m].ProductID;
                        if (allFound)
                        {
                            var aPr = db.tblM_Company_Merchant_Product.Where(p => p.MerchantID == mid && p.ProductID == productId && p.isActive == 1).FirstOrDefault();

                            if (aPr == null)
                            {
                                allFound = false;
                            }
                            // Set on every checked product, so after the loop it holds the first
                            // missing ID when one was missing.
                            productnotfound = productId;
                        }

                        // This runs even after a product was found missing. For lines [P1 missing,
                        // P2 quantity 0], the quantity message for P2 is returned instead of the
                        // not-found message for P1.
                        if (x.Products[m].Quantity == null || x.Products[m].Quantity < 1)
                        {
                            op.Status = "failed";
                            op.Message = "Products quantity for ProductID " + productId + " should be there at least 1";
                            return op;
                        }

                    }

                    if (!allFound)
                    {
                        op.Status = "failed";
                        op.Message = "ProductID : " + productnotfound + " is not found";
                        return op;
                    }

                    // Sums price times quantity. A line without a price takes the catalogue price,
                    // which is written back so the saved row and the response carry it. Catalogue
                    // 10 × quantity 3 adds 30 and sets Price 10; request price 8 × 2 adds 16.
                    decimal subtotal = 0;
                    for (int i = 0; i < x.Products.Count; i++)
                    {
                        var productId = x.Products[i].ProductID;
                        // The first loop proved each product exists and is active for this
                        // merchant, so this lookup finds a row.
                        var aPr = db.tblM_Company_Merchant_Product.Where(p => p.MerchantID == mid && p.ProductID == productId && p.isActive == 1).FirstOrDefault();
                        if (x.Products[i].Price == null)
                        {
                            subtotal = subtotal + (aPr.Price.Value * x.Products[i].Quantity.Value);
                            x.Products[i].Price = aPr.Price;
                        }
                        else
                        {
                            subtotal = subtotal + (x.Products[i].Price.Value * x.Products[i].Quantity.Value);
                        }
                    

                    
                        // Carries the catalogue product name into the saved product row through
                        // Param1.
                        x.Products[i].Param1 = aPr.ProductName;
                    }

                    // isDiscountFixed of 1 means a fixed Discount between 0 and the subtotal. Any
                    // other value, including null, selects percentage mode, which needs
                    // DiscountInPercentage between 0 and 100.
                    if (x.isDiscountFixed == 1)
                    {
                        if (x.Discount == null || x.Discount < 0)
                        {
                            op.Status = "failed";
                            op.Message = "if isDiscountFixed equeals to 1, Discount parameter cannot be less than 0";
                            return op;
                        }

                        if (x.Discount > subtotal)
                        {
                            op.Status = "failed";
                            op.Message = "Discount parameter cannot be more than the total price of product(s)";
                            return op;
                        }
                    }
                    else
                    {
                        if (x.DiscountInPercentage == null || x.DiscountInPercentage < 0)
                        {
                            op.Status = "failed";
                            op.Message = "if isDiscountFixed equeals to 0, DiscountInPercentage parameter cannot be less than 0%";
                            return op;
                        }

                        if (x.DiscountInPercentage > 100)
                        {
                            op.Status = "failed";
                            op.Message = "DiscountInPercentage parameter cannot be more than 100%";
                            return op;
                        }

                    }



                    // Tax has the same two modes but no upper limit.
                    if (x.isTaxFixed == 1)
                    {
                        if (x.Tax == null || x.Tax < 0)
                        {
                            op.Status = "failed";
                            op.Message = "if isTaxFixed equeals to 1, Tax parameter cannot be less than 0";
                            return op;
                        }
                    }
                    else
                    {
                        if (x.TaxInPercentage == null || x.TaxInPercentage < 0)
                        {
                            op.Status = "failed";
                            op.Message = "if isTaxFixed equeals to 0, TaxInPercentage parameter cannot be less than 0%";
                            return op;
                        }

                    }

                    // The partner reference is required and must not exist on any other invoice of
                    // this merchant, whatever that invoice's status; it is checked only after the
                    // amount rules pass.
                    if (x.PartnerReferenceID == null || x.PartnerReferenceID == "")
                    {
                        op.Status = "failed";
                        op.Message = "PartnerReferenceID parameter cannot be null";
                        return op;
                    }

                    if (db.tblT_Invoice.Where(p => p.PartnerReferenceID == x.PartnerReferenceID && p.MerchantID == mid).FirstOrDefault() != null)
                    {
                        op.Status = "failed";
                        op.Message = "PartnerReferenceID parameter exist";
                        return op;
                    }

                    // Fills in whichever of each pair wasn't given: fixed mode zeroes the
                    // percentage, and percentage mode derives the amount from the subtotal. With
                    // subtotal 200 and 10 percent, Discount becomes 20.
                    if (x.isDiscountFixed == 1)
                    {
                        x.DiscountInPercentage = 0;
                    }
                    else
                    {
                        x.Discount = (Convert.ToDecimal(x.DiscountInPercentage) / 100) * subtotal;
                    }

                    // Tax percentage also applies to the subtotal before discount: 5 percent of
                    // 200 gives Tax 10.
                    if (x.isTaxFixed == 1)
                    {
                        x.TaxInPercentage = 0;
                    }
                    else
                    {
                        x.Tax = (Convert.ToDecimal(x.TaxInPercentage) / 100) * subtotal;
                    }





                    // Ownership fields come from the key and overwrite whatever the request sent.
                    x.MerchantID = mid;
                    x.CompanyID = cid;

                    x.PaymentType = "Invoice";
                    // The payment link is the configured base URL plus the Base64 form of a fresh
                    // random UUID, not of the invoice ID.
                    x.UUID = Guid.NewGuid().ToString();
                    x.PaymentURL = KeyModel.INVOICE_URL + Secure.Base64Encode(x.UUID);
                    // Coin, network and display details are copied from the payment availability
                    // row, and token details only when isToken is 1. Currency mirrors Symbol.
                    x.CoinID = pavail.CoinID;
                    x.Coin = pavail.Coin;
                    x.CoinImageURL = pavail.CoinImageURL;
                    x.isToken = pavail.isToken;
                    if (pavail.isToken == 1)
                    {
                        x.TokenID = pavail.TokenID;
                        x.Token = pavail.Token;
                        x.TokenImageURL = pavail.TokenImageURL;
                    }
                    x.Symbol = pavail.Symbol;
                    x.NetworkType = pavail.Type;
                    x.Currency = x.Symbol;

                    // Links the invoice to the merchant's balance row for the coin, and for token
                    // payments also for the token. If no balance row matches, aBal is null and the
                    // access throws, ending in an "error" result.
                    if (x.isToken == 0)
                    {
                        var aBal = db.tblM_Company_Merchant_Balance.Where(p => p.CoinID == x.CoinID && p.CompanyID == cid && p.MerchantID == x.MerchantID).FirstOrDefault();
                        x.BalanceID = aBal.BalanceID;
                    }
                    else
                    {
                        if (x.PaymentID !=null)
                        {
                            var aBal = db.tblM_Company_Merchant_Balance.Where(p => p.CoinID == x.CoinID && p.CompanyID == cid && p.MerchantID == x.MerchantID && p.TokenID == x.TokenID).FirstOrDefault();
                            x.BalanceID = aBal.BalanceID;
                        }

                    }


                   



                    // The commission percentage comes from the merchant's own commission row, else
                    // from the value of time setting row 3, else 0.5.
                    var commission = db.tblM_Company_Merchant_Commission.Where(p => p.CompanyID == x.CompanyID && p.MerchantID == x.MerchantID).FirstOrDefault();
                    if (commission != null)
                    {
                        x.CommisionInPercentage = commission.Commission;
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

                    // Subtotal 200, Tax 10 and Discount 20 give Total 190. With isFiatBase 1 and
                    // ExchangeRate 95, TotalConversion is 2; otherwise it equals Total.
                    x.NetworkFee = 0;
                    x.Subtotal = subtotal;
                    x.Total = x.Subtotal + x.Tax - x.Discount;

                    if (x.isFiatBase == 1)
                    {
                        x.TotalConversion = x.Total / x.ExchangeRate;
                    }
                    else
                    {
                        x.TotalConversion = x.Total;
                    }
                    //set commission
                    x.Commision = (Convert.ToDecimal(x.CommisionInPercentage) / 100) * x.TotalConversion;
                    // Commission is the percentage of TotalConversion and the merchant receives
                    // the rest: 0.5 percent of 2 is 0.01, leaving TotalReceive 1.99.
                    x.TotalReceive = x.TotalConversion - x.Commision;

                    // New invoices start active, unpaid and in status "created", the only status
                    // cancelInvoice accepts and the one the static-address check below counts.
                    x.DateCreated = DateTime.Now;
                    x.isActive = 1;
                    x.isPaid = 0;
                    x.isConsolidate = 0;
                    x.Status = "created";

                    // Without a requested expiry, the invoice expires one day after creation.
                    if (x.DateExpired == null)
                    {
                        x.DateExpired = DateTime.Now.AddDays(1);
                    }


                    // Non-static customers get any active, unused, unfrozen pool address for the
                    // coin's lowercased symbol. The in-use flag set here is stored by the
                    // SaveChanges below together with the invoice.
                    if (customer.isStaticAdress == 0)
                    {
                        tblM_Coin xcoin = db.tblM_Coin.Where(p => p.CoinID == x.CoinID).FirstOrDefault();
                        tblM_Address_Dynamic availableAddress = db.tblM_Address_Dynamic.Where(p => p.Coin == xcoin.Symbol.ToLower() && p.isActive == 1 && p.isInUse == 0 && p.isFreeze == 0).FirstOrDefault();
                        if (availableAddress != null)
                        {
                            x.AddressID = availableAddress.AddressID;
                            x.Address = availableAddress.Address;
                            availableAddress.isInUse = 1;
                        }
                        else
                        {
                            var wallet = db.tblM_Wallet.Where(p => p.Coin == xcoin.Symbol.ToLower() && p.Type == "Deposit" && p.isCanCreateAddress == 1).FirstOrDefault();
                            // An empty pool is refilled from a deposit wallet allowed to create
                            // addresses, then queried again. If that yields nothing,
                            // generatedAddress is null and the access throws.
                            Common.generateManyDynamicAddresses(wallet);

                            tblM_Address_Dynamic generatedAddress = db.tblM_Address_Dynamic.Where(p => p.Coin == xcoin.Symbol.ToLower() && p.isActive == 1 && p.isInUse == 0 && p.isFreeze == 0).FirstOrDefault();
                            x.AddressID = generatedAddress.AddressID;
                            x.Address = generatedAddress.Address;
                            generatedAddress.isInUse = 1;
                        }

                    }
                    else
                    {

                        // A static-address customer may have only one open invoice: any invoice of
                        // theirs still in status "created" blocks a new one. The match uses only
                        // CustomerID and status.
                        if (db.tblT_Invoice.Where(p => p.CustomerID == x.CustomerID && p.Status == "created").FirstOrDefault() != null)
                        {
                            op.Status = "failed";
                            op.Message = "You cannot create invoice for this customer because the customer have the static address and there is active invoice. please cancel the active invoice before create the new one";
                            return op;
                        }

                        // Reuses the customer's existing address for this payment coin, or
                        // generates and stores one. A null from generation fails the request.
                        tblM_Company_Merchant_Customer_Address xCheckStaticAddressCustomer = db.tblM_Company_Merchant_Customer_Address.Where(p => p.CustomerID == x.CustomerID && p.CoinID == pavail.CoinID).FirstOrDefault();
                        if (xCheckStaticAddressCustomer != null)
                        {
                            x.AddressID = xCheckStaticAddressCustomer.AddressID;
                            x.Address = xCheckStaticAddressCustomer.Address;
                        }
                        else
                        {
                            tblM_Company_Merchant_Customer_Address generateCustomerAddress = generateStaticAddressCustomer(cid, mid, pavail.CoinID, x.CustomerID);
                            if (generateCustomerAddress != null)
                            {
                                x.AddressID = generateCustomerAddress.AddressID;
                                x.Address = generateCustomerAddress.Address;
                            }
                            else
                            {
                                op.Status = "failed";
                                op.Message = "Failed generate static address for customer. please contact administrator";
                                return op;
                            }
                        }


                    }

                    //Generate Invoice ID
                    if (customer.InvoicePrefix != null)
                    {
                        // With a prefix, the number is InvoiceSequence plus InvoiceSequenceCount
                        // padded to five digits, and the count then grows by one. For prefix AB
                        // and sequence 1, the first invoice is AB00001 and the next AB00002.
                        if (customer.InvoiceSequenceCount == 0)
                        {
                            x.InvoiceID = customer.InvoicePrefix + customer.InvoiceSequence.Value.ToString("00000");
                        }
                        else
                        {
                            x.InvoiceID = customer.InvoicePrefix + (customer.InvoiceSequence.Value + customer.InvoiceSequenceCount.Value).ToString("00000");
                        }
                        customer.InvoiceSequenceCount = customer.InvoiceSequenceCount + 1;
                    }
                    else
                    {
                        // Without a prefix, the shared counter in setting row 4 is incremented
                        // first and padded to seven digits after a fixed prefix: a stored 41
                        // becomes 42 and yields the suffix 0000042.
                        var xCounter = db.tblM_Setting_Counter.Where(p => p.ID == 4).FirstOrDefault();
                        xCounter.Value = xCounter.Value + 1;
                        x.InvoiceID = "INVQTO" + xCounter.Value.Value.ToString("0000000");
                    }



                    // Product rows are built after numbering because they are keyed by the new
                    // InvoiceID. Currency comes from the catalogue product found by ProductID
                    // alone, and price from the request line as filled in above.
                    for (int i = 0; i < x.Products.Count; i++)
                    {
                        tblT_Invoice_Product pr = new tblT_Invoice_Product();
                        pr.InvoiceID = x.InvoiceID;
                        pr.ProductID = x.Products[i].ProductID;
                        pr.Quantity = x.Products[i].Quantity;
                        var aPr = db.tblM_Company_Merchant_Product.Where(p => p.ProductID == pr.ProductID).FirstOrDefault();
                        pr.Currency = aPr.Currency;
                        pr.Price = x.Products[i].Price;
                        pr.DateCreated = DateTime.Now;
                        pr.Param1 = x.Products[i].Param1;
                        db.tblT_Invoice_Product.Add(pr);
                    }

                    // One SaveChanges commits the invoice, its product rows, the address in-use
                    // flag and the counter or sequence change together.
                    db.tblT_Invoice.Add(x);
                    db.SaveChanges();



                    // Re-reads the saved invoice through the view and attaches the request's
                    // product lines for the email and the response.
                    vw_Invoice fm = db.vw_Invoice.Where(p => p.InvoiceID == x.InvoiceID).FirstOrDefault();
                    fm.Products = new List<tblT_Invoice_Product>();
                    for (int i = 0; i < x.Products.Count; i++)
                    {
                        fm.Products.Add(x.Products[i]);
                    }

                    // An exception while emailing comes after the save, so the invoice stays
                    // stored while the result is "error".
                    NotificationService.sendEmailInvoice(fm);

                    op.Status = "success";
                    op.Message = "Success create invoice";
                    op.Data = JsonConvert.SerializeObject(fm, Formatting.None);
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
        /// Cancels an invoice of the caller's merchant and company, only while its status is still
        /// "created"; any other status gets a failed result.
        /// </summary>
        public OutputModel cancelInvoice(String em, tblT_Invoice x)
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
                else if (x.InvoiceID == null || x.InvoiceID == "")
                {
                    op.Status = "failed";
                    op.Message = "InvoiceID parameter cannot be null";
                    return op;
                }
                else
                {
                    var data = db.tblT_Invoice.Where(p => p.CompanyID == cid && p.MerchantID == mid && p.InvoiceID == x.InvoiceID).FirstOrDefault();
                    if (data != null)
                    {

                        if (data.Status == "created")
                        {
                            // Marking it cancelled and inactive is saved at once, so the status
                            // change persists even if the address steps below throw.
                            data.Status = "cancelled";
                            data.DateModified = DateTime.Now;
                            data.isActive = 0;
                            db.SaveChanges();
                            // The response payload is the view row re-read after the save, with
                            // the invoice's stored product rows attached.
                            var inv = db.vw_Invoice.Where(p => p.MerchantID == mid && p.InvoiceID == x.InvoiceID).FirstOrDefault();
                            inv.Products = new List<tblT_Invoice_Product>();
                            inv.Products = db.tblT_Invoice_Product.Where(p => p.InvoiceID == x.InvoiceID).ToList();

                            db.SaveChanges();

                            // If the invoice's AddressID is a pool address, it leaves use but
                            // stays frozen for the minutes in time setting row 1. A value of 30
                            // releases it 30 minutes from now. Customer static addresses live in
                            // another table and are not touched.
                            var releaseTime = db.tblM_Setting_Time.Where(p => p.ID == 1).FirstOrDefault();
                            var address = db.tblM_Address_Dynamic.Where(p => p.AddressID == data.AddressID).FirstOrDefault();
                            if (address != null)
                            {
                                address.isInUse = 0;
                                address.isFreeze = 1;
                                address.DateFreezeRelease = DateTime.Now.AddMinutes(Convert.ToDouble(releaseTime.Value));
                                db.SaveChanges();
                            }

                            op.Status = "success";
                            op.Message = "Success cancel invoice";
                            op.Data = JsonConvert.SerializeObject(inv, Formatting.None);
                        }
                        else
                        {
                            op.Status = "failed";
                            op.Message = "Failed cancel invoice because the status is not created anymore";
                        }

                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Payment ID is not found";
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
        /// Creates a deposit address for one customer and coin through LiminalService and stores it
        /// as that customer's static address. Returns null when no deposit wallet can create
        /// addresses for the coin's symbol, or when the service returns nothing or reports no
        /// success.
        /// </summary>
        private tblM_Company_Merchant_Customer_Address generateStaticAddressCustomer(string cid, string mid, string coinid, string customerid)
        {
            tblM_Coin co = db.tblM_Coin.Where(p => p.CoinID == coinid).FirstOrDefault();
            // The wallet is matched on the lowercased coin symbol, type Deposit and permission to
            // create addresses.
            tblM_Wallet data = db.tblM_Wallet.Where(p => p.Type == "Deposit" && p.Coin == co.Symbol.ToLower() && p.isCanCreateAddress == 1).FirstOrDefault();
            if (data != null)
            {
                var newaddress = new GenerateSingleAddressRequest();
                var wallet = new GenerateSingleAddressRequest.Wallet();
                wallet.coin = co.Symbol.ToLower();
                wallet.walletId = Convert.ToInt32(data.LiminalWalletID);
                wallet.allToken = true;
                newaddress.wallet = wallet;

                // A setting row per wallet and coin keeps the latest derivation index used. The
                // first use creates it with 0 and requests path 0; later calls request latest plus
                // one, so a stored 4 requests 5.
                var addressPath = db.tblM_Setting_Address_Path.Where(p => p.LiminalWalletID == data.LiminalWalletID && p.Coin == co.Symbol.ToLower()).FirstOrDefault();
                if (addressPath == null)
                {
                    tblM_Setting_Address_Path ss = new tblM_Setting_Address_Path();
                    ss.Coin = co.Symbol.ToLower();
                    ss.LatestPathIndex = 0;
                    ss.LiminalWalletID = data.LiminalWalletID;
                    db.tblM_Setting_Address_Path.Add(ss);
                    // Saved at once so the index update after a successful call finds this row.
                    db.SaveChanges();
                    newaddress.path = 0;
                }
                else
                {
                    newaddress.path = (Convert.ToInt32(addressPath.LatestPathIndex) + 1);
                }

                GenerateSingleAddress200Response gd = LiminalService.generateSingleAddress(newaddress);
                if (gd != null)
                {
                    if (gd.success)
                    {
                        tblM_Company_Merchant_Customer_Address cc = new tblM_Company_Merchant_Customer_Address();
                        cc.AddressID = Guid.NewGuid().ToString();
                        cc.MerchantID = mid;
                        cc.CompanyID = cid;
                        cc.CustomerID = customerid;
                        cc.CoinID = coinid;
                        cc.Coin = co.Symbol.ToLower();
                        cc.LiminalWalletID = data.LiminalWalletID;
                        cc.AddressType = "Deposit";
                        cc.Address = gd.data.address;
                        cc.Fullpath = gd.data.path;
                        // The numeric index is read from the third slash-separated segment of the
                        // returned full path, so a path like x/y/5 stores 5. Fewer than three
                        // segments, or a non-numeric third one, throws.
                        string[] pathSegments = cc.Fullpath.Split('/');
                        cc.Path = Convert.ToInt32(pathSegments[2]);
                        cc.DateCreated = DateTime.Now;
                        cc.isActive = 1;
                        db.tblM_Company_Merchant_Customer_Address.Add(cc);
                        // The address row is saved before the index update, in a separate
                        // SaveChanges.
                        db.SaveChanges();

                        // The stored index advances only after a successful generation. A failed
                        // call leaves it unchanged, so the next attempt requests the same index
                        // again.
                        var setPath = db.tblM_Setting_Address_Path.Where(f => f.LiminalWalletID == data.LiminalWalletID && f.Coin == data.Coin.ToLower()).FirstOrDefault();
                        setPath.LatestPathIndex = newaddress.path;
                        db.SaveChanges();
                        return cc;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }


            }
            else
            {
                return null;
            }


        }

    }
}
