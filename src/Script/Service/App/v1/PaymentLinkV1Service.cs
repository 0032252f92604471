/*
 * Serves payment-link requests for the company of the user whose email is passed in: listing and
 * filtering links, fetching one link or its transactions, creating and archiving links, and
 * building dashboard counts. Each public method first resolves the company from the email, then
 * scopes every query to that company, so one company never reads another's rows. The methods share
 * one database context and one output object held in fields. Each method records its outcome in
 * that output object as "success", "failed" (validation or not found) or "error" (any thrown
 * exception) and returns it. On success the result goes into Data as a JSON string.
 */
using Newtonsoft.Json;
using PribeTec;
using PribeTec.INT.Model;
using PribeTec.INT.Model.Service;
using PribeTec.Sec;
using System;
using System.Linq;

namespace PribeTec.INT.Script.Service.App.v1
{
    public class PaymentLinkV1Service : IPaymentLinkV1Service
    {
        /// <summary>
        /// One context per service instance, shared by every method, so entities loaded or added in
        /// one call stay tracked by the next call on the same instance.
        /// </summary>
        DBEntities db = new DBEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// The same output object is filled and returned by every method; a call only overwrites
        /// the fields it sets, so Data from an earlier success on this instance stays in place
        /// after a later "failed" or "error".
        /// </summary>
        OutputModel op = new OutputModel();

        private string getUserId(string em)
        {
            return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().UserID;
        }

        /// <summary>
        /// Takes the first user row with this email and returns its CompanyID; an unknown email
        /// gives null from FirstOrDefault, the property access throws, and the calling method ends
        /// as "error".
        /// </summary>
        private string getCompanyId(string em)
        {
            return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().CompanyID;
        }

        /// <summary>
        /// Returns the company's links from the view, newest first, narrowed by merchant, status
        /// and link type, where "all" switches a filter off.
        /// </summary>
        public OutputModel getPaymentFilter(string em, TransactionFilterModel x)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed"; op.Message = "No valid parameters found"; return op;
                }

                // Status is required here, unlike LinkType, so a caller wanting every status must
                // pass "all" explicitly.
                if (x.Status == null || x.Status == "")
                {
                    op.Status = "failed"; op.Message = "Status parameter cannot be null"; return op;
                }

                string mid = x.MerchantID;
                string cid = getCompanyId(em);

                // All of the company's rows are loaded into memory here, so the merchant, status
                // and link-type filters below run in memory, not in SQL.
                var res = db.vw_PaymentLink.Where(p => p.CompanyID == cid).OrderByDescending(p => p.DateCreated).ToList();
                
                //get merchant side
                if (x.MerchantID != "all")
                {
                    res = res.Where(p => p.MerchantID == mid).ToList();
                }

                //get status 
                if (x.Status != "all")
                {
                    // Both sides are lowered, so "Created" matches a stored "created".
                    res = res.Where(p => p.Status.ToLower() == x.Status.ToLower()).ToList();
                }

                //get link type
                if (x.LinkType != null && x.LinkType != "all")
                {
                    res = res.Where(p => p.LinkType.ToLower() == x.LinkType.ToLower()).ToList();
                }

                op.Status = "success";
                op.Message = "Success get payment list";
                op.Data = JsonConvert.SerializeObject(res, Formatting.None);
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// Looks up a single link by UUID within the caller's company; a UUID from another company
        /// is reported as not found rather than returned.
        /// </summary>
        public OutputModel getPaymentDetail(string em, vw_PaymentLink x)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed"; op.Message = "No valid parameters found"; return op;
                }

                if (x.UUID == null || x.UUID == "")
                {
                    op.Status = "failed"; op.Message = "UUID parameter cannot be null"; return op;
                }

                string mid = x.MerchantID;
                string cid = getCompanyId(em);

                var res = db.vw_PaymentLink.Where(p => p.CompanyID == cid && p.UUID == x.UUID).FirstOrDefault();

                if (res != null)
                {
                    op.Status = "success";
                    op.Message = "Success get payment detail";
                    op.Data = JsonConvert.SerializeObject(res, Formatting.None);
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "UUID is not found";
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
        /// Like the UUID lookup, but keyed by the partner's reference and also scoped to the
        /// MerchantID the caller sends, so the same reference under a different merchant is not
        /// found.
        /// </summary>
        public OutputModel getPaymentDetailByPartner(string em, vw_PaymentLink x)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed"; op.Message = "No valid parameters found"; return op;
                }

                if (x.PartnerReferenceID == null || x.PartnerReferenceID == "")
                {
                    op.Status = "failed"; op.Message = "PartnerReferenceID parameter cannot be null"; return op;
                }

                string mid = x.MerchantID;
                string cid = getCompanyId(em);

                var res = db.vw_PaymentLink.Where(p => p.CompanyID == cid && p.MerchantID == mid && p.PartnerReferenceID == x.PartnerReferenceID).FirstOrDefault();

                if (res != null)
                {
                    op.Status = "success";
                    op.Message = "Success get payment detail";
                    op.Data = JsonConvert.SerializeObject(res, Formatting.None);
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "PartnerReferenceID is not found";
                }
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }

            return op;
        }

        public void viewTrx(tblT_PaymentLink_Transaction x)
        {

        }

        /// <summary>
        /// Returns only transactions on the link that are both paid and in "completed" status; an
        /// empty result is reported as "failed" rather than as an empty list.
        /// </summary>
        public OutputModel getPaymentTransactions(string em, vw_PaymentLink x)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed"; op.Message = "No valid parameters found"; return op;
                }

                if (x.PaymentLinkID == null || x.PaymentLinkID == "")
                {
                    op.Status = "failed"; op.Message = "PaymentLinkID parameter cannot be null"; return op;
                }

                string mid = x.MerchantID;
                string cid = getCompanyId(em);

                var res = db.tblT_PaymentLink_Transaction.Where(p => p.CompanyID == cid && p.PaymentLinkID == x.PaymentLinkID && p.isPaid == 1 && p.Status == "completed").ToList();

                if (res.Count > 0)
                {
                    op.Status = "success";
                    op.Message = "Success get payment transactions";
                    op.Data = JsonConvert.SerializeObject(res, Formatting.None);
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "No transaction found";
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
        /// First resolves the partner reference to a PaymentLinkID within the company, then lists
        /// that link's transactions. This filter keeps every paid transaction (isPaid 1) whatever
        /// its Status, so it can return rows that the PaymentLinkID lookup above leaves out.
        /// </summary>
        public OutputModel getPaymentTransactionsByPartner(string em, vw_PaymentLink x)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed"; op.Message = "No valid parameters found"; return op;
                }

                if (x.PartnerReferenceID == null || x.PartnerReferenceID == "")
                {
                    op.Status = "failed"; op.Message = "PartnerReferenceID parameter cannot be null"; return op;
                }

                string mid = x.MerchantID;
                string cid = getCompanyId(em);

                var f = db.tblT_PaymentLink.Where(p => p.CompanyID == cid && p.PartnerReferenceID == x.PartnerReferenceID).FirstOrDefault();
                if(f != null)
                {
                    string linkId = f.PaymentLinkID;
                    var res = db.tblT_PaymentLink_Transaction.Where(p => p.CompanyID == cid && p.PaymentLinkID == linkId && p.isPaid == 1).ToList();

                    if (res.Count > 0)
                    {
                        op.Status = "success";
                        op.Message = "Success get payment transactions";
                        op.Data = JsonConvert.SerializeObject(res, Formatting.None);
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "No transaction found";
                    }
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "PartnerReferenceID is not found";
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
        /// Validates the request, fills server-side fields from the merchant's payment
        /// availability, takes the next link number from the counter and saves the link. It then
        /// re-reads it through the view for the response. Every check returns early with "failed",
        /// so nothing is written unless all of them pass.
        /// </summary>
        public OutputModel createPaymentLink(string em, tblT_PaymentLink x)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed"; op.Message = "No valid parameters found"; return op;
                }

                string mid = x.MerchantID;
                string cid = getCompanyId(em);

                // The merchant in the request must belong to the caller's company before anything
                // else is read for it.
                if (!db.tblM_Company_Merchant.Any(p => p.MerchantID == mid && p.CompanyID == cid))
                {
                    op.Status = "failed"; op.Message = "Merchant is not found"; return op;
                }

                // At least one of PaymentID or Currency must be given; the branch below decides
                // which one drives the lookup.
                if((x.PaymentID == null || x.PaymentID == "") && (x.Currency == null || x.Currency == ""))
                {
                    op.Status = "failed"; op.Message = "PaymentID or Currency parameter cannot be null"; return op;
                }
                var paymentavailability = new tblM_Company_Merchant_Payment_Availability();
                // The USDT path is taken only when PaymentID is null and Currency is exactly
                // "USDT"; it picks the first active USDT availability for the merchant. Any other
                // combination, including PaymentID null with a different currency, falls to the
                // PaymentID lookup.
                if (x.PaymentID == null && x.Currency == "USDT")
                {
                    paymentavailability = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid && p.Symbol == "USDT" && p.isActive == 1).FirstOrDefault();
                    if (paymentavailability == null)
                    {
                        op.Status = "failed"; op.Message = "No USDT active from your payment availability"; return op;
                    }
                }
                else
                {
                    paymentavailability = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid && p.PaymentID == x.PaymentID).FirstOrDefault();

                    if (paymentavailability == null)
                    {
                        op.Status = "failed"; op.Message = "PaymentID is not null"; return op;
                    }

                    // An existing but inactive availability is refused separately from a missing
                    // one, so the caller gets a distinct message.
                    if (paymentavailability.isActive == 0)
                    {
                        op.Status = "failed"; op.Message = "This PaymentID is not activate. You need to activate this PaymentID before start receive asset from this PaymentID"; return op;
                    }
                }

                if (x.LinkType == null || x.LinkType == "")
                {
                    op.Status = "failed"; op.Message = "LinkType parameter cannot be null"; return op;
                }

                // A "Product" link has a fixed price: the range flag is forced to 0 and Price must
                // be present and at least 0, so 0 is accepted.
                if (x.LinkType == "Product")
                {
                    x.isPriceRange = 0;
                    if (x.Price == null)
                    {
                        op.Status = "failed"; op.Message = "Product parameter cannot be null"; return op;
                    }
                    if (x.Price < 0)
                    {
                        op.Status = "failed"; op.Message = "Price parameter cannot be less than 0"; return op;
                    }
                }
                else if (x.LinkType == "PWYW")
                {
                    if (x.isPriceRange == null)
                    {
                        op.Status = "failed"; op.Message = "isPriceRange parameter cannot be null"; return op;
                    }
                    if (x.isPriceRange < 0 || x.isPriceRange > 1)
                    {
                        op.Status = "failed"; op.Message = "isPriceRange parameter value should be 0 or 1"; return op;
                    }
                    if (x.isPriceRange == 1)
                    {
                        if(x.PriceMinimum == null)
                        {
                            op.Status = "failed"; op.Message = "PriceMinimum parameter cannot be null"; return op;
                        }
                        if (x.PriceMinimum < 0)
                        {
                            op.Status = "failed"; op.Message = "PriceMinimum parameter cannot be less than 0"; return op;
                        }
                        if (x.PriceMaximum == null)
                        {
                            op.Status = "failed"; op.Message = "PriceMaximum parameter cannot be null"; return op;
                        }
                        if (x.PriceMaximum < 0)
                        {
                            op.Status = "failed"; op.Message = "PriceMaximum parameter cannot be less than 0"; return op;
                        }
                        if (x.PriceMaximum < x.PriceMinimum)
                        {
                            op.Status = "failed"; op.Message = "PriceMaximum parameter cannot be less than PriceMinimum parameter"; return op;
                        }
                    }
                }

                if (x.Product == null || x.Product == "")
                {
                    op.Status = "failed"; op.Message = "Product parameter cannot be null"; return op;
                }

                if (x.ButtonToAction == null || x.ButtonToAction == "")
                {
                    op.Status = "failed"; op.Message = "ButtonToAction parameter cannot be null"; return op;
                }

                // Missing collect-email, collect-phone and maximum-count values default to 0
                // before saving.
                if(x.isCollectEmail == null)
                {
                    x.isCollectEmail = 0;
                }

                if(x.isCollectPhone == null)
                {
                    x.isCollectPhone = 0;
                }

                if(x.MaxPaymentCount == null)
                {
                    x.MaxPaymentCount = 0;
                }

                // These fields come from the server, not the request: the count starts at 0, the
                // company comes from the user, and a new GUID becomes the UUID. The payment URL is
                // the configured base followed by the encoded UUID.
                x.PaymentCount = 0;
                x.MerchantID = mid;
                x.CompanyID = cid;
                x.PaymentType = "Payment Link";
                x.UUID = Guid.NewGuid().ToString();
                x.PaymentURL = KeyModel.LINK_URL + Secure.Base64Encode(x.UUID);

                // USDT path: no availability fields are copied, so CoinID, TokenID and the network
                // fields stay as the request sent them. Symbol is taken from Currency and the link
                // is marked as a token.
                if(x.PaymentID == null && x.Currency == "USDT")
                {
                    x.Symbol = x.Currency;
                    x.TokenImageURL = "https://img.cdn.example/cryptocurrency/icon/usdt.png";
                    x.isToken = 1;
                }
                else
                {
                    // PaymentID path: coin, symbol, network and vendor asset come from the
                    // availability row. Token fields are copied only when it is a token, and
                    // Currency is overwritten with the symbol.
                    x.CoinID = paymentavailability.CoinID;
                    x.Coin = paymentavailability.Coin;
                    x.CoinImageURL = paymentavailability.CoinImageURL;
                    x.isToken = paymentavailability.isToken;

                    if (x.isToken == 1)
                    {
                        x.TokenID = paymentavailability.TokenID;
                        x.Token = paymentavailability.Token;
                        x.TokenImageURL = paymentavailability.TokenImageURL;
                    }

                    x.Symbol = paymentavailability.Symbol;
                    x.NetworkType = paymentavailability.Type;
                    x.Currency = x.Symbol;
                    x.VendorName = "Fireblocks";
                    x.VendorAssetID = paymentavailability.FireblocksAssetID;
                }
                
                // The balance row is matched by coin for a coin, or by coin and token for a token
                // chosen by PaymentID. A USDT-path link gets no BalanceID. If no balance row
                // matches, b is null, the access throws and the request ends as "error" before
                // anything is saved.
                if (x.isToken == 0)
                {
                    var b = db.tblM_Company_Merchant_Balance.Where(p => p.CoinID == x.CoinID && p.CompanyID == cid && p.MerchantID == x.MerchantID).FirstOrDefault();
                    x.BalanceID = b.BalanceID;
                }
                else
                {
                    if (x.PaymentID != null)
                    {
                        var b = db.tblM_Company_Merchant_Balance.Where(p => p.CoinID == x.CoinID && p.CompanyID == cid && p.MerchantID == x.MerchantID && p.TokenID == x.TokenID).FirstOrDefault();
                        x.BalanceID = b.BalanceID;
                    }
                }
                
                // Every new link starts active, unpaid and in "created" status, the only status
                // archivePaymentLink accepts.
                x.isActive = 1;
                x.isPaid = 0;
                x.Status = "created";
                
                // Counter row with ID 5 supplies the link number; it is incremented here and saved
                // in the same SaveChanges as the new link, under the shared lock so that two
                // calls never read the same value. Value 42 gives PaymentLinkID
                // "PLKQTO0000042". A missing row, or a null Value, throws and the request ends as
                // "error".
                lock (Common.saveLock)
                {
                    var counter = db.tblM_Setting_Counter.Where(p => p.ID == 5L).FirstOrDefault(); counter.Value = counter.Value + 1;
                    x.DateCreated = DateTime.Now;
                    x.PaymentLinkID = "PLKQTO" + counter.Value.Value.ToString("0000000");

                    db.tblT_PaymentLink.Add(x);
                    db.SaveChanges();
                }

                // The response is read back from the view rather than from x, so it carries the
                // view's columns for the saved link.
                var r = db.vw_PaymentLink.Where(p => p.PaymentLinkID == x.PaymentLinkID).FirstOrDefault();

                op.Status = "success";
                op.Message = "Success create payment link";
                op.Data = JsonConvert.SerializeObject(r, Formatting.None);
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// Moves a link from "created" to "archived" and deactivates it. Both PaymentLinkID and
        /// UUID must match a link of this company and the given merchant, so knowing only one of
        /// them is not enough.
        /// </summary>
        public OutputModel archivePaymentLink(string em, tblT_PaymentLink x)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed"; op.Message = "No valid parameters found"; return op;
                }

                string mid = x.MerchantID;
                string cid = getCompanyId(em);

                if (x.PaymentLinkID == null || x.PaymentLinkID == "")
                {
                    op.Status = "failed"; op.Message = "PaymentLinkID parameter cannot be null"; return op;
                }

                if (x.UUID == null || x.UUID == "")
                {
                    op.Status = "failed"; op.Message = "UUID parameter cannot be null"; return op;
                }

                var linkdata = db.tblT_PaymentLink.Where(p => p.CompanyID == cid && p.MerchantID == mid && p.PaymentLinkID == x.PaymentLinkID && p.UUID == x.UUID).FirstOrDefault();

                if (linkdata != null)
                {
                    // Any status other than "created", for example "completed" or already
                    // "archived", is refused and the row is left unchanged.
                    if(linkdata.Status == "created")
                    {
                        linkdata.Status = "archived";
                        linkdata.DateModified = DateTime.Now;
                        linkdata.isActive = 0;
                        db.SaveChanges();

                        var r = db.vw_PaymentLink.Where(p => p.MerchantID == mid && p.PaymentLinkID == x.PaymentLinkID).FirstOrDefault();

                        op.Status = "success";
                        op.Message = "Success set payment link as archived";
                        op.Data = JsonConvert.SerializeObject(r, Formatting.None);
                    }
                    else
                    {
                        op.Status = "failed"; op.Message = "Failed mark as archive for payment link because the status is not created anymore"; return op;
                    }
                }
                else
                {
                    op.Status = "failed"; op.Message = "Payment ID is not found"; return op;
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
        /// Fills the caller's PaymentDataModel with counts of the company's links by status and
        /// with totals of its completed transactions, then serializes that same object as Data. A
        /// null model throws on the first assignment and ends as "error".
        /// </summary>
        public OutputModel getPaymentData(string em, PaymentDataModel x)
        {
            try
            {
                string cid = getCompanyId(em);

                var res = db.tblT_PaymentLink.Where(p => p.CompanyID == cid).OrderByDescending(p => p.DateCreated).ToList();

                // A company with no links gets all zeros, and its transactions are not queried.
                if(res.Count == 0)
                {
                    x.USDTCollected = 0.00M;
                    x.PaymentOngoing = 0;
                    x.PaymentArchived = 0;
                    x.PaymentCompleted = 0;
                    x.TrxCount = 0;
                }
                else
                {
                    var completed = res.Where(p => p.Status == "completed").ToList();
                    if(completed.Count > 0)
                    {
                        x.PaymentCompleted = completed.Count;
                    }
                    else
                    {
                        x.PaymentCompleted = 0;
                    }

                    // "created" counts as ongoing, while "cancelled", "expired" and "archived" are
                    // grouped together. With links created, created, completed and expired, the
                    // result is Ongoing 2, Completed 1, Archived 1. A link in any other status is
                    // counted in none of the three.
                    var ongoing = res.Where(p => p.Status == "created").ToList();
                    if(ongoing.Count > 0)
                    {
                        x.PaymentOngoing = ongoing.Count;

                    }
                    else
                    {
                        x.PaymentOngoing = 0;
                    }

                    var canceledarchiveexpired = res.Where(p => p.Status == "cancelled" || p.Status == "expired" || p.Status == "archived").ToList();
                    if(canceledarchiveexpired.Count > 0)
                    {
                        x.PaymentArchived = canceledarchiveexpired.Count;
                    }
                    else
                    {
                        x.PaymentArchived = 0;
                    }

                    // Completed transactions are taken across the whole company, not limited to
                    // the links counted above.
                    var trx = db.tblT_PaymentLink_Transaction.Where(p => p.CompanyID == cid && p.Status == "completed").OrderByDescending(p => p.DateCreated).ToList();
                    if(trx.Count > 0)
                    {
                        // Sums Total over all completed transactions regardless of their currency;
                        // null totals are skipped by Sum, so totals 10.5, null and 4.5 give 15.0.
                        x.USDTCollected = trx.Sum(p => p.Total).Value;
                        x.TrxCount = trx.Count;
                    }
                    else
                    {
                        x.USDTCollected = 0.00M;
                        x.TrxCount = 0;
                    }
                }

                op.Status = "success";
                op.Message = "Success get payment data";
                op.Data = JsonConvert.SerializeObject(x, Formatting.None);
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
