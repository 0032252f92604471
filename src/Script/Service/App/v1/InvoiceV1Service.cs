/*
 * Runs invoice work for the merchants of a company against one database context: listing and
 * summarising invoices, reading detail and payments, creating an invoice with priced lines,
 * discount, tax, commission and a deposit address, then cancelling it, accepting a partial payment
 * or emailing it again. Every public method except resendEmailInvoice maps the caller's email to a
 * company through getCompanyId and limits its queries to that company. Results go back in one
 * OutputModel that the instance keeps in a field, with Status "success", "failed" or "error", a
 * Message, and on success the serialized JSON in Data. The context and the output object are
 * fields, so every call on the same instance shares the change tracker and the returned object.
 */
using Newtonsoft.Json;
using PribeTec.INT.Model;
using PribeTec.INT.Model.Liminal.Address;
using PribeTec.INT.Script.Gateway.Crypto;
using PribeTec.Sec;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PribeTec.INT.Script.Service.App.v1
{
    public class InvoiceV1Service : IInvoiceV1Service
    {
        /// <summary>
        /// One context per service instance, opened with the connection string from KeyModel.
        /// Entities that any method loads and changes stay tracked, and the next SaveChanges writes
        /// them. This is how createInvoice commits the counter and address updates together with
        /// the invoice.
        /// </summary>
        DBEntities db = new DBEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Every result-producing method writes into this same object and returns it. Data is set
        /// only on success paths, so a later failure keeps whatever Data an earlier call on this
        /// instance left there.
        /// </summary>
        private INT.Model.Service.OutputModel op = new PribeTec.INT.Model.Service.OutputModel();

        /// <summary>
        /// Matches the email exactly. With no matching user, FirstOrDefault returns null and
        /// reading UserID throws a NullReferenceException.
        /// </summary>
        private string getUserId(string em)
        {
            return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().UserID;
        }
        /// <summary>
        /// Same lookup as getUserId. Callers run it inside their try block, so an unknown email
        /// surfaces as Status "error" carrying the exception message.
        /// </summary>
        private string getCompanyId(string em)
        {
            return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().CompanyID;
        }
        /// <summary>
        /// Looks the invoice up by InvoiceID only, with no company check and no try block. A null
        /// id or an unknown invoice does nothing, and exceptions from the email send reach the
        /// caller.
        /// </summary>
        public void resendEmailInvoice(string invid)
        {
            if (invid != null)
            {
                vw_Invoice inv = db.vw_Invoice.Where(p => p.InvoiceID == invid).FirstOrDefault();
                if (inv != null)
                {
                    // Products is filled from the product table so the email carries the line
                    // items, which the view row does not hold.
                    List<tblT_Invoice_Product> prl = db.tblT_Invoice_Product.Where(p => p.InvoiceID == invid).ToList();
                    inv.Products = new List<tblT_Invoice_Product>();
                    for (int cc = 0; cc < prl.Count; cc++)
                    {
                        inv.Products.Add(prl[cc]);
                    }

                    NotificationService.sendEmailInvoice(inv);
                }
            }
        }

        /// <summary>
        /// Lists the company's invoices filtered by merchant and by a status group. An unknown
        /// email or a database failure is returned as Status "error" rather than thrown.
        /// </summary>
        public INT.Model.Service.OutputModel getInvoiceFilter(string em, INT.Model.Service.TransactionFilterModel x)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }

                // Status is required; an empty string is rejected the same way as null.
                if (x.Status == null || x.Status == "")
                {
                    op.Status = "failed";
                    op.Message = "Status parameter cannot be null";
                    return op;
                }

                var mid = x.MerchantID;
                var cid = getCompanyId(em);

                // Excludes "gone" rows and sorts newest first. ToList materialises the whole
                // company list, so the merchant and status filters below run in memory.
                var dd = db.vw_Invoice.Where(p => p.CompanyID == cid && p.Status != "gone").OrderByDescending(p => p.DateCreated).ToList();

                // "all" skips the merchant filter. Any other value, null included, must equal
                // MerchantID exactly.
                if (x.MerchantID != "all")
                {
                    dd = dd.Where(p => p.MerchantID == mid).ToList();
                }

                // "active" keeps "created"; "archived" keeps "cancelled" and "expired". Both
                // compare the stored status after ToLower. Any other value, such as "completed",
                // applies no status filter and returns every non-"gone" invoice.
                if (x.Status != "all")
                {
                    if (x.Status == "active")
                    {
                        dd = dd.Where(p => p.Status.ToLower() == "created").ToList();
                    }
                    else if (x.Status == "archived")
                    {
                        dd = dd.Where(p => p.Status.ToLower() == "cancelled" || p.Status.ToLower() == "expired").ToList();
                    }
                }

                op.Status = "success";
                op.Message = "Success get invoice list";
                op.Data = JsonConvert.SerializeObject(dd, Formatting.None);
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// Finds one invoice by UUID within the caller's company, skipping "gone" rows, and
        /// attaches its product rows by InvoiceID before serializing.
        /// </summary>
        public INT.Model.Service.OutputModel getInvoiceDetail(string em, vw_Invoice x)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }

                var mid = x.MerchantID;
                var cid = getCompanyId(em);

                vw_Invoice data = db.vw_Invoice.Where(p => p.CompanyID == cid && p.UUID == x.UUID && p.Status != "gone").FirstOrDefault();

                if (data != null)
                {
                    data.Products = new List<tblT_Invoice_Product>();
                    data.Products = db.tblT_Invoice_Product.Where(p => p.InvoiceID == data.InvoiceID).ToList();

                    op.Status = "success";
                    op.Message = "Success get invoice detail";
                    op.Data = JsonConvert.SerializeObject(data, Formatting.None);

                }
                else
                {
                    op.Status = "failed";
                    op.Message = "InvoiceID is not found";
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
        /// Before listing payments, checks that the invoice belongs to the caller's company. The
        /// check reads tblT_Invoice rather than the view and has no status condition, so "gone"
        /// invoices still pass.
        /// </summary>
        public INT.Model.Service.OutputModel getInvoicePayment(string em, vw_Invoice x, tblT_Invoice_Payment y)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }

                if (x.InvoiceID == null || x.InvoiceID == "")
                {
                    op.Status = "failed";
                    op.Message = "InvoiceID parameter cannot be null";
                    return op;
                }

                var mid = x.MerchantID;

                var cid = getCompanyId(em);

                var inv = db.tblT_Invoice.Where(p => p.CompanyID == cid && p.InvoiceID == x.InvoiceID).FirstOrDefault();
                if (inv == null)
                {
                    op.Status = "failed";
                    op.Message = "InvoiceID is not found";
                    return op;
                }

                var data = db.tblT_Invoice_Payment.Where(p => p.InvoiceID == inv.InvoiceID).ToList();
                if (data != null)
                {
                    // An empty payment list is reported as "failed" with "No payment", not as a
                    // success with an empty array.
                    if (data.Count > 0)
                    {
                        op.Status = "success";
                        op.Message = "Success get invoice payment";
                        op.Data = JsonConvert.SerializeObject(data, Formatting.None);
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "No payment";
                    }

                }
                else
                {
                    op.Status = "failed";
                    op.Message = "InvoiceID is not found";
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
        /// Looks an invoice up by the partner's reference. Company, the request's MerchantID and
        /// PartnerReferenceID must all match. No product rows are attached.
        /// </summary>
        public INT.Model.Service.OutputModel getInvoiceDetailByPartner(string em, tblT_Invoice x)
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

                var mid = x.MerchantID;
                var cid = getCompanyId(em);

                vw_Invoice data = db.vw_Invoice.Where(p => p.CompanyID == cid && p.MerchantID == mid && p.PartnerReferenceID == x.PartnerReferenceID && p.Status != "gone").FirstOrDefault();

                if (data != null)
                {
                    op.Status = "success";
                    op.Message = "Success get invoice detail";
                    op.Data = JsonConvert.SerializeObject(data, Formatting.None);

                }
                else
                {
                    op.Status = "failed";
                    op.Message = "PartnerReferenceID is not found";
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
        /// Validates the request, prices it and fills it in, then inserts the invoice and its
        /// product rows with a single SaveChanges. Every validation failure returns before any
        /// write. Exceptions, including the NullReferenceException from a missing lookup row below,
        /// become Status "error" with nothing saved.
        /// </summary>
        public INT.Model.Service.OutputModel createInvoice(string em, tblT_Invoice x)
        {
            try
            {
                // MerchantID is read with ?. and getCompanyId runs before the null check. An
                // unknown email therefore yields "error" even when x is null.
                var mid = x?.MerchantID;
                var cid = getCompanyId(em);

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

                // At least one of PaymentID or Currency must be non-empty.
                if (x.PaymentID == null || x.PaymentID == "")
                {
                    if (x.Currency == null || x.Currency == "")
                    {
                        op.Status = "failed";
                        op.Message = "PaymentID or Currency parameter cannot be null";
                        return op;
                    }
                }

                tblM_Company_Merchant_Payment_Availability pavail = new tblM_Company_Merchant_Payment_Availability();
                // The USDT branch needs PaymentID to be null, not merely empty. With PaymentID ""
                // and Currency "USDT" the else branch runs and looks up PaymentID "". The USDT
                // branch takes any active USDT row of the merchant.
                if (x.PaymentID == null && x.Currency == "USDT")
                {
                    pavail = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid && p.Symbol == "USDT" && p.isActive == 1).FirstOrDefault();
                    if (pavail == null)
                    {
                        op.Status = "failed";
                        op.Message = "No USDT active from your payment availability";
                        return op;
                    }
                }
                else
                {
                    // On the PaymentID branch the availability row must exist and must be active;
                    // each case has its own message. pavail is reused later for the coin, token
                    // and address fields.
                    pavail = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid && p.PaymentID == x.PaymentID).FirstOrDefault();

                    if (pavail == null)
                    {
                        op.Status = "failed";
                        op.Message = "PaymentID is not null";
                        return op;
                    }

                    if (pavail.isActive == 0)
                    {
                        op.Status = "failed";
                        op.Message = "This PaymentID is not activate. You need to activate this PaymentID before start receive asset from this PaymentID";
                        return op;
                    }
                }

                // The customer must be active under this merchant. Its row also drives the address
                // mode and the invoice numbering further down, and changes made to it are saved
                // with the invoice.
                var cusm = db.tblM_Company_Merchant_Customer.Where(p => p.MerchantID == mid && p.CustomerID == x.CustomerID && p.isActive == 1).FirstOrDefault();
                if (cusm == null)
                {
                    op.Status = "failed";
                    op.Message = "CustomerID is not found";
                    return op;
                }

                // A null Products list throws here and is returned as "error".
                if (x.Products.Count < 1)
                {
                    op.Status = "failed";
                    op.Message = "Products list should be there at least 1 product";
                    return op;
                }

                // First pass: checks that each product exists and is active, and that each
                // quantity is at least 1. A bad quantity returns at once inside the loop, while a
                // missing product is reported only after the loop. A quantity error on any line
                // therefore wins over a missing product on an earlier line.
                bool allFound = true;
                string missingProductId = "";
                for (int cc = 0; cc < x.Products.Count; cc++)
                {
                    string pidc = x.Products[cc].ProductID;
                    if (allFound == true)
                    {
                        tblM_Company_Merchant_Product plc = db.tblM_Company_Merchant_Product.Where(p => p.MerchantID == mid && p.ProductID == pidc && p.isActive == 1).FirstOrDefault();
                        if (plc == null)
                        {
                            allFound = false;
                        }
                        // This runs for every product until the first missing one. After that
                        // allFound is false and the value stays fixed. With P1 found, P2 missing
                        // and P3 missing, the message names P2.
                        missingProductId = pidc;
                    }

                    if (x.Products[cc].Quantity == null || x.Products[cc].Quantity < 1)
                    {
                        op.Status = "failed";
                        op.Message = "Products quantity for ProductID " + pidc + " should be there at least 1";
                        return op;
                    }
                }

                if(allFound == false)
                {
                    op.Status = "failed";
                    op.Message = "ProductID : " + missingProductId + " is not found";
                    return op;
                }

                // Second pass sums price times quantity. A request price overrides the catalog
                // price. Example: catalog 10 × 3 plus request price 5 × 2 gives sub = 40.
                decimal sub = 0;

                for (int cx = 0; cx < x.Products.Count; cx++)
                {
                    string pid = x.Products[cx].ProductID;
                    tblM_Company_Merchant_Product pl = db.tblM_Company_Merchant_Product.Where(p => p.MerchantID == mid && p.ProductID == pid && p.isActive == 1).FirstOrDefault();

                    // A null price is filled from the catalog so the stored product row carries
                    // it. Param1 always gets the catalog product name.
                    if (x.Products[cx].Price == null)
                    {
                        sub = sub + (pl.Price.Value * Convert.ToDecimal(x.Products[cx].Quantity.Value));
                        x.Products[cx].Price = pl.Price;
                    }
                    else
                    {
                        sub = sub + (x.Products[cx].Price.Value * Convert.ToDecimal(x.Products[cx].Quantity.Value));
                    }
                    x.Products[cx].Param1 = pl.ProductName;
                }

                // A fixed discount must be 0 or more and no larger than the subtotal. A percentage
                // discount must lie from 0 to 100.
                if (x.isDiscountFixed == 1)
                {
                    if (x.Discount == null || x.Discount < 0)
                    {
                        op.Status = "failed";
                        op.Message = "if isDiscountFixed equeals to 1, Discount parameter cannot be less than 0";
                        return op;
                    }

                    if (x.Discount > sub)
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
                // Tax has a lower bound only; no upper limit is checked, fixed or as a percentage.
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

                // The mode that is not in use is normalised: fixed mode zeroes the percentage, and
                // percentage mode derives the amount from the subtotal. With sub = 40, 10% gives
                // Discount = 4 and a 5% tax gives Tax = 2. Tax is taken on the subtotal before
                // discount.
                if (x.isDiscountFixed == 1)
                {
                    x.DiscountInPercentage = 0;
                }
                else
                {
                    x.Discount = (Convert.ToDecimal(x.DiscountInPercentage) / 100.00M) * sub;
                }

                if (x.isTaxFixed == 1)
                {
                    x.TaxInPercentage = 0;
                }
                else
                {
                    x.Tax = (Convert.ToDecimal(x.TaxInPercentage) / 100.00M) * sub;
                }

                // Server-set fields overwrite whatever the client sent. The payment URL is the
                // configured base followed by the Base64 form of the new UUID.
                x.MerchantID = mid;
                x.CompanyID = cid;
                x.PaymentType = "Invoice";
                x.UUID = Guid.NewGuid().ToString();
                x.isSendEmail = 0;
                x.PaymentURL = KeyModel.INVOICE_URL + Secure.Base64Encode(x.UUID);

                // The USDT branch marks the invoice as a token and sets only the symbol and icon;
                // CoinID and the vendor fields stay as the request sent them. The other branch
                // copies the coin, token, network and vendor asset data from the availability row,
                // and Currency becomes its symbol.
                if(x.PaymentID == null && x.Currency == "USDT")
                {
                    x.Symbol = x.Currency;
                    x.TokenImageURL = "https://img.cdn.example/cryptocurrency/icon/usdt.png";
                    x.isToken = 1;
                }
                else
                {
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
                    x.VendorName = "Fireblocks";
                    x.VendorAssetID = pavail.FireblocksAssetID;
                }

                // A coin invoice needs the merchant's balance row for CoinID. A token invoice
                // needs the row matching CoinID and TokenID, and only on the PaymentID branch. If
                // the row is absent, reading BalanceID throws and the call returns "error".
                if (x.isToken == 0)
                {
                    var bal = db.tblM_Company_Merchant_Balance.Where(p => p.CoinID == x.CoinID && p.CompanyID == cid && p.MerchantID == x.MerchantID).FirstOrDefault();
                    x.BalanceID = bal.BalanceID;
                }
                else
                {
                    if(x.PaymentID != null)
                    {
                        var balf = db.tblM_Company_Merchant_Balance.Where(p => p.CoinID == x.CoinID && p.CompanyID == cid && p.MerchantID == x.MerchantID && p.TokenID == x.TokenID).FirstOrDefault();
                        x.BalanceID = balf.BalanceID;
                    }
                }

                // Commission percentage, by precedence: the merchant's own row, then setting time
                // row ID 3, then 0.5.
                var comf = db.tblM_Company_Merchant_Commission.Where(p => p.CompanyID == x.CompanyID && p.MerchantID == x.MerchantID).FirstOrDefault();

                if (comf != null)
                {
                    x.CommisionInPercentage = comf.Commission;
                }
                else
                {
                    var ts = db.tblM_Setting_Time.Where(p => p.ID == 3).FirstOrDefault();

                    if (ts != null)
                    {
                        x.CommisionInPercentage = ts.Value;
                    }
                    else
                    {
                        x.CommisionInPercentage = 0.5;
                    }
                }

                x.NetworkFee = 0;
                x.Subtotal = sub;
                // Total adds tax and takes off the discount. Example: 40 + 2 − 4 = 38.
                x.Total = x.Subtotal + x.Tax - x.Discount;

                // Fiat-based amounts are divided by ExchangeRate into the payment currency.
                // Example: Total 38 at rate 2 gives TotalConversion 19. USDT amounts are rounded
                // to 2 decimals, after conversion for fiat and on Total otherwise.
                if (x.isFiatBase == 1)
                {
                    x.TotalConversion = x.Total / x.ExchangeRate;

                    if(x.Currency == "USDT")
                    {
                        x.TotalConversion = Math.Round(x.TotalConversion.Value, 2);
                    }
                }
                else
                {
                    if(x.Currency == "USDT")
                    {
                        x.Total = Math.Round(x.Total.Value, 2);
                    }
                    x.TotalConversion = x.Total;
                }

                // The amount still due starts at the full converted total.
                x.Remaining = x.TotalConversion;

                // Commission is a percentage of TotalConversion. Example: 0.5% of 19 is 0.095, so
                // TotalReceive is 18.905.
                x.Commision = Convert.ToDecimal(x.CommisionInPercentage) / 100.00M * x.TotalConversion;
                x.TotalReceive = x.TotalConversion - x.Commision;
                x.DateCreated = DateTime.Now;
                x.isActive = 1;
                x.isPaid = 0;
                x.isConsolidate = 0;
                x.Status = "created";

                // When the request has no expiry, the invoice expires one day after creation in
                // server local time.
                if (x.DateExpired == null)
                {
                    x.DateExpired = DateTime.Now.AddDays(1);
                }

                // An address is assigned only when PaymentID is set, so USDT-by-currency invoices
                // are saved without one.
                if (x.PaymentID != null)
                {
                    // A non-static customer takes the first free, unfrozen, active pooled address
                    // for the coin's lowercased symbol and marks it in use. That flag is saved
                    // with the invoice. If no address is free, the invoice is still created
                    // without one.
                    if (cusm.isStaticAdress == 0)
                    {
                        var mcoin = db.tblM_Coin.Where(p => p.CoinID == x.CoinID).FirstOrDefault();
                        var adl = db.tblM_Address_Dynamic.Where(p => p.Coin == mcoin.Symbol.ToLower() && p.FireblocksWalletID != null && p.isActive == 1 && p.isInUse == 0 && p.isFreeze == 0).FirstOrDefault();
                        if (adl != null)
                        {
                            x.AddressID = adl.AddressID;
                            x.Address = adl.Address;

                            adl.isInUse = 1;
                        }
                    }
                    else
                    {
                        // A static-address customer shares one address across invoices. Creation
                        // is refused while any invoice for this CustomerID has status "created";
                        // the query does not filter by merchant or company.
                        var actinv = db.tblT_Invoice.Where(p => p.CustomerID == x.CustomerID && p.Status == "created").FirstOrDefault();
                        if (actinv != null)
                        {
                            op.Status = "failed";
                            op.Message = "You cannot create invoice for this customer because the customer have the static address and there is active invoice. please cancel the active invoice before create the new one";
                            return op;
                        }

                        // The stored customer address for the payment's coin is reused. If none
                        // exists, the invoice has no address.
                        var addres = db.tblM_Company_Merchant_Customer_Address.Where(p => p.CustomerID == x.CustomerID && p.CoinID == pavail.CoinID).FirstOrDefault();
                        if (addres != null)
                        {
                            x.AddressID = addres.AddressID;
                            x.Address = addres.Address;
                        }
                    }
                }

                // Example for per-customer numbering: prefix "AB", sequence 100 and count 0 give
                // "AB00100". Count 3 gives "AB00103". The count is then incremented.
                if (cusm.InvoicePrefix != null)
                {
                    if (cusm.InvoiceSequenceCount == 0)
                    {
                        x.InvoiceID = cusm.InvoicePrefix + cusm.InvoiceSequence.Value.ToString("00000");
                    }
                    else
                    {
                        x.InvoiceID = cusm.InvoicePrefix + (cusm.InvoiceSequence.Value + cusm.InvoiceSequenceCount.Value).ToString("00000");
                    }

                    cusm.InvoiceSequenceCount = cusm.InvoiceSequenceCount + 1;
                }
                else
                {
                    // Customers without a prefix draw from the shared counter row ID 4. A value of
                    // 41 becomes 42 and gives "INVQTO0000042". If that row is missing, the call
                    // throws.
                    var ctw = db.tblM_Setting_Counter.Where(p => p.ID == 4).FirstOrDefault();
                    ctw.Value = ctw.Value + 1;
                    x.InvoiceID = "INVQTO" + ctw.Value.Value.ToString("0000000");
                }


                // Builds one product row per line. Currency comes from the catalog, looked up by
                // ProductID alone. Price and Param1 are the values filled in above.
                for (int cx = 0; cx < x.Products.Count; cx++)
                {
                    tblT_Invoice_Product pr = new tblT_Invoice_Product();
                    pr.InvoiceID = x.InvoiceID;
                    pr.ProductID = x.Products[cx].ProductID;
                    pr.Quantity = x.Products[cx].Quantity;
                    var pd = db.tblM_Company_Merchant_Product.Where(p => p.ProductID == pr.ProductID).FirstOrDefault();
                    pr.Currency = pd.Currency;
                    pr.Price = x.Products[cx].Price;
                    pr.DateCreated = DateTime.Now;
                    pr.Param1 = x.Products[cx].Param1;

                    db.tblT_Invoice_Product.Add(pr);
                }

                // This single SaveChanges writes the invoice, its product rows, the reserved
                // address flag and the numbering counter together.
                db.tblT_Invoice.Add(x);
                db.SaveChanges();

                // Reloads the saved invoice through the view and attaches the request's product
                // lines for the response.
                var dt = db.vw_Invoice.Where(p => p.InvoiceID == x.InvoiceID).FirstOrDefault();
                dt.Products = new List<tblT_Invoice_Product>();
                for (int cx = 0; cx < x.Products.Count; cx++)
                {
                    dt.Products.Add(x.Products[cx]);
                }

                if (x.isSendEmail == 1)
                {
                    NotificationService.sendEmailInvoice(dt);
                }


                op.Status = "success";
                op.Message = "Success create invoice";
                op.Data = JsonConvert.SerializeObject(dt, Formatting.None);
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// Cancels an invoice that is "created" or "expired", then releases its pooled address. Any
        /// other status yields "failed".
        /// </summary>
        public INT.Model.Service.OutputModel cancelInvoice(string em, tblT_Invoice x)
        {
            try
            {
                var mid = x?.MerchantID;
                var cid = getCompanyId(em);

                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }

                if (x.InvoiceID == null || x.InvoiceID == "")
                {
                    op.Status = "failed";
                    op.Message = "InvoiceID parameter cannot be null";
                    return op;
                }

                if (x.UUID == null || x.UUID == "")
                {
                    op.Status = "failed";
                    op.Message = "UUID parameter cannot be null";
                    return op;
                }

                // The invoice must match the company, the merchant, InvoiceID and UUID together,
                // so both identifiers must be supplied.
                var data = db.tblT_Invoice.Where(p => p.CompanyID == cid && p.MerchantID == mid && p.InvoiceID == x.InvoiceID && p.UUID == x.UUID).FirstOrDefault();
                if (data != null)
                {
                    if (data.Status == "created" || data.Status == "expired")
                    {
                        data.Status = "cancelled";
                        data.DateModified = DateTime.Now;
                        data.isActive = 0;
                        db.SaveChanges();

                        var ds = db.vw_Invoice.Where(p => p.MerchantID == mid && p.InvoiceID == x.InvoiceID).FirstOrDefault();
                        ds.Products = new List<tblT_Invoice_Product>();
                        ds.Products = db.tblT_Invoice_Product.Where(p => p.InvoiceID == x.InvoiceID).ToList();
                        db.SaveChanges();

                        // Release: the address is marked free but frozen until now plus setting
                        // time row ID 1 in minutes. A value of 30 freezes it for 30 minutes. Only
                        // a row in the dynamic address table is affected; when none matches, no
                        // address changes.
                        var timer = db.tblM_Setting_Time.Where(p => p.ID == 1).FirstOrDefault();
                        var adr = db.tblM_Address_Dynamic.Where(p => p.AddressID == data.AddressID).FirstOrDefault();
                        if (adr != null)
                        {
                            adr.isInUse = 0;
                            adr.isFreeze = 1;
                            adr.DateFreezeRelease = DateTime.Now.AddMinutes(Convert.ToDouble(timer.Value));
                            db.SaveChanges();
                        }

                        op.Status = "success";
                        op.Message = "Success cancel invoice";
                        op.Data = JsonConvert.SerializeObject(ds, Formatting.None);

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
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// Emails an invoice again by UUID within the caller's company. No status filter applies,
        /// so cancelled invoices are resent too. Send failures are returned as "error".
        /// </summary>
        public INT.Model.Service.OutputModel resendInvoice(string em, tblT_Invoice x)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }

                if (x.UUID == null || x.UUID == "")
                {
                    op.Status = "failed";
                    op.Message = "UUID parameter cannot be null";
                    return op;
                }

                var cid = getCompanyId(em);

                var dd = db.vw_Invoice.Where(p => p.CompanyID == cid && p.UUID == x.UUID).FirstOrDefault();
                if (dd != null)
                {
                    var invid = dd.InvoiceID;
                    List<tblT_Invoice_Product> prl = db.tblT_Invoice_Product.Where(p => p.InvoiceID == invid).ToList();
                    dd.Products = new List<tblT_Invoice_Product>();
                    for (int cc = 0; cc < prl.Count; cc++)
                    {
                        dd.Products.Add(prl[cc]);
                    }

                    NotificationService.sendEmailInvoice(dd);

                    op.Status = "success";
                    op.Message = "Success resend invoice to " + dd.CustomerEmail;
                    op.Data = JsonConvert.SerializeObject(dd, Formatting.None);
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "Invoice is not found";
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
        /// Creates a deposit address for a customer through the external address service. It picks
        /// a wallet that can create addresses for the coin and advances that wallet's path index.
        /// It returns the saved address row, or null when there is no wallet, no response, or an
        /// unsuccessful response.
        /// </summary>
        private tblM_Company_Merchant_Customer_Address generateStaticAddressCustomer(string cid, string mid, string coinid, string customerid)
        {
            var coin = db.tblM_Coin.Where(p => p.CoinID == coinid).FirstOrDefault();
            var lim = db.tblM_Wallet.Where(p => p.Type == "Deposit" && p.Coin == coin.Symbol.ToLower() && p.isCanCreateAddress == 1).FirstOrDefault();

            if (lim != null)
            {
                GenerateSingleAddressRequest single = new GenerateSingleAddressRequest();

                GenerateSingleAddressRequest.Wallet wallet = new GenerateSingleAddressRequest.Wallet();
                wallet.coin = coin.Symbol.ToLower();
                wallet.walletId = Convert.ToInt32(lim.LiminalWalletID);
                wallet.allToken = true;

                single.wallet = wallet;

                // The first use for a wallet and coin pair inserts a path row at index 0 and
                // requests path 0. Later uses request the stored index + 1; for a stored index of
                // 4 that is path 5.
                var pth = db.tblM_Setting_Address_Path.Where(p => p.LiminalWalletID == lim.LiminalWalletID && p.Coin == coin.Symbol.ToLower()).FirstOrDefault();
                if (pth == null)
                {
                    tblM_Setting_Address_Path newPath = new tblM_Setting_Address_Path();
                    newPath.Coin = coin.Symbol.ToLower();
                    newPath.LatestPathIndex = 0;
                    newPath.LiminalWalletID = lim.LiminalWalletID;
                    db.tblM_Setting_Address_Path.Add(newPath);
                    db.SaveChanges();

                    single.path = 0;
                }
                else
                {
                    single.path = Convert.ToInt32(pth.LatestPathIndex) + 1;
                }

                var gen = LiminalService.generateSingleAddress(single);
                if (gen != null)
                {
                    if (gen.success == true)
                    {
                        tblM_Company_Merchant_Customer_Address custaddr = new tblM_Company_Merchant_Customer_Address();
                        custaddr.AddressID = Guid.NewGuid().ToString();
                        custaddr.MerchantID = mid;
                        custaddr.CompanyID = cid;
                        custaddr.CustomerID = customerid;
                        custaddr.CoinID = coinid;
                        custaddr.Coin = coin.Symbol.ToLower();
                        custaddr.LiminalWalletID = lim.LiminalWalletID;
                        custaddr.AddressType = "Deposit";
                        custaddr.Address = gen.data.address;
                        custaddr.Fullpath = gen.data.path;
                        // Path is the third '/'-separated segment of the returned full path. For
                        // "m/0/12" the parts are "m", "0" and "12", so Path = 12.
                        var pathParts = custaddr.Fullpath.Split('/');
                        custaddr.Path = Convert.ToInt32(pathParts[2]);
                        custaddr.DateCreated = DateTime.Now;
                        custaddr.isActive = 1;
                        db.tblM_Company_Merchant_Customer_Address.Add(custaddr);
                        db.SaveChanges();

                        // The index is advanced only after the address row is saved. A failure
                        // between the two saves leaves the address stored with the old index.
                        var pt = db.tblM_Setting_Address_Path.Where(f => f.LiminalWalletID == lim.LiminalWalletID && f.Coin == lim.Coin.ToLower()).FirstOrDefault();
                        pt.LatestPathIndex = single.path;
                        db.SaveChanges();

                        return custaddr;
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

        /// <summary>
        /// Summarises the company's invoices, optionally limited to one merchant ("all" means every
        /// merchant), into counts by status group and USDT totals.
        /// </summary>
        public INT.Model.Service.OutputModel getInvoiceDataFilter(string em, INT.Model.Service.TransactionFilterModel a)
        {
            try
            {
                if (a == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }


                PribeTec.INT.Model.Service.PaymentDataModel x = new INT.Model.Service.PaymentDataModel();

                var cid = getCompanyId(em);

                // The whole company list is materialised first; the merchant filter then runs in
                // memory.
                var dd = db.tblT_Invoice.Where(p => p.CompanyID == cid && p.Status != "gone").OrderByDescending(p => p.DateCreated).ToList();

                if (a.MerchantID != "all")
                {
                    dd = dd.Where(p => p.MerchantID == a.MerchantID).ToList();
                }

                if (dd.Count == 0)
                {
                    x.USDTCollected = 0;
                    x.PaymentOngoing = 0;
                    x.PaymentArchived = 0;
                    x.PaymentCompleted = 0;
                    x.USDTOutstanding = 0;
                }
                else
                {
                    // Completed counts "completed" and "over paid", ongoing counts "created" and
                    // "partially paid", and archived counts "cancelled" and "expired". Any other
                    // status falls into no group.
                    var filter_cmp = dd.Where(p => p.Status == "completed" || p.Status == "over paid").ToList();
                    if (filter_cmp.Count > 0)
                    {
                        x.PaymentCompleted = filter_cmp.Count;
                    }
                    else
                    {
                        x.PaymentCompleted = 0;
                    }

                    var filter_ong = dd.Where(p => p.Status == "created" || p.Status == "partially paid").ToList();
                    if (filter_ong.Count > 0)
                    {
                        x.PaymentOngoing = filter_ong.Count;
                    }
                    else
                    {
                        x.PaymentOngoing = 0;
                    }

                    var filter_arc = dd.Where(p => p.Status == "cancelled" || p.Status == "expired").ToList();
                    if (filter_arc.Count > 0)
                    {
                        x.PaymentArchived = filter_arc.Count;
                    }
                    else
                    {
                        x.PaymentArchived = 0;
                    }

                    // USDT sums use TotalConversion, the invoiced amount rather than the amount
                    // paid. Completed USDT invoices of 100 and 50 give USDTCollected 150; a
                    // "created" USDT invoice of 20 gives USDTOutstanding 20.
                    var filter_usdt = dd.Where(p => (p.Status == "completed" || p.Status == "over paid") && p.Currency == "USDT").ToList();
                    if (filter_usdt.Count > 0)
                    {
                        x.USDTCollected = filter_usdt.Sum(p => p.TotalConversion).Value;
                    }
                    else
                    {
                        x.USDTCollected = 0;
                    }

                    var filter_ousd = dd.Where(p => (p.Status == "created" || p.Status == "partially paid") && p.Currency == "USDT").ToList();
                    if(filter_ousd.Count > 0)
                    {
                        x.USDTOutstanding = filter_ousd.Sum(p => p.TotalConversion).Value;
                    }
                    else
                    {
                        x.USDTOutstanding = 0;
                    }
                }

                op.Status = "success";
                op.Message = "Success get invoice data";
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
        /// Same summary for the whole company, written into the caller's model. A null model throws
        /// and is returned as "error". USDTOutstanding is never written, so it keeps the caller's
        /// value.
        /// </summary>
        public INT.Model.Service.OutputModel getInvoiceData(string em, INT.Model.Service.PaymentDataModel x)
        {
            try
            {
                var cid = getCompanyId(em);

                var dd = db.tblT_Invoice.Where(p => p.CompanyID == cid && p.Status != "gone").OrderByDescending(p => p.DateCreated).ToList();

                if (dd.Count == 0)
                {
                    x.USDTCollected = 0;
                    x.PaymentOngoing = 0;
                    x.PaymentArchived = 0;
                    x.PaymentCompleted = 0;
                }
                else
                {
                    var filter_cmp = dd.Where(p => p.Status == "completed" || p.Status == "over paid").ToList();
                    if (filter_cmp.Count > 0)
                    {
                        x.PaymentCompleted = filter_cmp.Count;
                    }
                    else
                    {
                        x.PaymentCompleted = 0;
                    }

                    var filter_ong = dd.Where(p => p.Status == "created" || p.Status == "partially paid").ToList();
                    if (filter_ong.Count > 0)
                    {
                        x.PaymentOngoing = filter_ong.Count;
                    }
                    else
                    {
                        x.PaymentOngoing = 0;
                    }

                    var filter_arc = dd.Where(p => p.Status == "cancelled" || p.Status == "expired").ToList();
                    if (filter_arc.Count > 0)
                    {
                        x.PaymentArchived = filter_arc.Count;
                    }
                    else
                    {
                        x.PaymentArchived = 0;
                    }

                    // Unlike getInvoiceDataFilter, USDTCollected here also counts "partially paid"
                    // invoices at their full TotalConversion.
                    var filter_usdt = dd.Where(p => (p.Status == "completed" || p.Status == "over paid" || p.Status == "partially paid") && p.Currency == "USDT").ToList();
                    if (filter_usdt.Count > 0)
                    {
                        x.USDTCollected = filter_usdt.Sum(p => p.TotalConversion).Value;
                    }
                    else
                    {
                        x.USDTCollected = 0;
                    }
                }

                op.Status = "success";
                op.Message = "Success get invoice data";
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
        /// Closes a "partially paid" invoice as "completed" for the amount actually received. It
        /// rewrites the totals and commission from the payments, then releases the pooled address
        /// the same way cancelInvoice does.
        /// </summary>
        public INT.Model.Service.OutputModel acceptPartiallyPaid(string em, tblT_Invoice x)
        {
            try
            {
                var mid = x?.MerchantID;
                var cid = getCompanyId(em);

                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }

                if (x.InvoiceID == null || x.InvoiceID == "")
                {
                    op.Status = "failed";
                    op.Message = "InvoiceID parameter cannot be null";
                    return op;
                }

                if (x.UUID == null || x.UUID == "")
                {
                    op.Status = "failed";
                    op.Message = "UUID parameter cannot be null";
                    return op;
                }

                var data = db.tblT_Invoice.Where(p => p.CompanyID == cid && p.MerchantID == mid && p.InvoiceID == x.InvoiceID && p.UUID == x.UUID).FirstOrDefault();
                if (data != null)
                {
                    if (data.Status == "partially paid")
                    {
                        data.Status = "completed";
                        data.DateModified = DateTime.Now;

                        // totalpay sums every payment Amount for the invoice. A null Amount throws
                        // and the call returns "error".
                        var pylist = db.tblT_Invoice_Payment.Where(p => p.InvoiceID == data.InvoiceID).ToList();
                        decimal totalpay = 0;
                        for (int cc = 0; cc < pylist.Count; cc++)
                        {
                            totalpay = totalpay + pylist[cc].Amount.Value;
                        }

                        // Param5 keeps the pre-acceptance TotalConversion as text, because
                        // TotalConversion is overwritten below.
                        data.Param5 = data.TotalConversion.ToString();

                        bool flp = false;
                        var prodl = db.tblT_Invoice_Product.Where(p => p.InvoiceID == data.InvoiceID).ToList();
                        // Only a single-product invoice has its line price rewritten to the amount
                        // received. Invoices with several lines keep their prices.
                        if (prodl.Count == 1)
                        {
                            flp = true;
                        }

                        // Example: payments 30 and 50 give totalpay 80. With no fiat base, Total
                        // becomes 80. Fiat-based at ExchangeRate 15, Total becomes 1200. Subtotal
                        // follows Total only when both tax and discount are 0.
                        if (data.isFiatBase == 0)
                        {
                            data.Total = totalpay;
                            if (data.Tax == 0 && data.Discount == 0)
                            {
                                data.Subtotal = totalpay;
                            }
                            if (flp == true)
                            {
                                prodl[0].Price = totalpay;
                            }
                        }
                        else
                        {
                            var ttprice = totalpay * data.ExchangeRate;
                            data.Total = ttprice;
                            if (data.Tax == 0 && data.Discount == 0)
                            {
                                data.Subtotal = ttprice;
                            }
                            if (flp == true)
                            {
                                prodl[0].Price = ttprice;
                            }

                        }

                        // Remaining drops to 0. At 0.5%, TotalConversion 80 gives Commision 0.4
                        // and TotalReceive 79.6.
                        data.Remaining = 0;
                        
                        data.TotalConversion = totalpay;
                        data.Commision = Convert.ToDecimal(data.CommisionInPercentage) / 100.00M * data.TotalConversion;
                        data.TotalReceive = data.TotalConversion - data.Commision;

                        // Writes the invoice and the tracked product price change together.
                        db.SaveChanges();

                        var dd = db.vw_Invoice.Where(p => p.MerchantID == mid && p.InvoiceID == x.InvoiceID).FirstOrDefault();
                        dd.Products = new List<tblT_Invoice_Product>();
                        dd.Products = db.tblT_Invoice_Product.Where(p => p.InvoiceID == x.InvoiceID).ToList();
                        db.SaveChanges();

                        // Same release as in cancelInvoice: free the address and freeze it for the
                        // minutes in setting time row ID 1.
                        var timer = db.tblM_Setting_Time.Where(p => p.ID == 1).FirstOrDefault();
                        var adr = db.tblM_Address_Dynamic.Where(p => p.AddressID == data.AddressID).FirstOrDefault();
                        if (adr != null)
                        {
                            adr.isInUse = 0;
                            adr.isFreeze = 1;
                            adr.DateFreezeRelease = DateTime.Now.AddMinutes(Convert.ToDouble(timer.Value));
                            db.SaveChanges();
                        }

                        op.Status = "success";
                        op.Message = "Success accept invoice";
                        op.Data = JsonConvert.SerializeObject(dd, Formatting.None);
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Failed accept because the status is not partailly paid anymore";
                    }

                }
                else
                {
                    op.Status = "failed";
                    op.Message = "Invoice ID is not found";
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
