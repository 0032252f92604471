/*
 * Lists, reads, creates, updates and soft-deletes products, limited to the company of the user
 * whose email is passed as `em`. Each public method checks its input and looks up the company
 * through that email. It then queries the product view or the product table and reports through
 * the shared `op`, with Status "failed", "success" or "error". On success, the product or list
 * goes into `op.Data` as JSON. Because `db` and `op` are instance fields, every call on one
 * instance shares the same context and result object.
 */
using Newtonsoft.Json;
using PribeTec.INT.Model;
using PribeTec.INT.Model.Service;
using System;
using System.Linq;

namespace PribeTec.INT.Script.Service.App.v1
{
    public class ProductV1Service : IProductV1Service
    {
        /// <summary>
        /// One context per service instance, shared by all methods, so each `SaveChanges` commits
        /// whatever this instance has changed on tracked entities.
        /// </summary>
        DBEntities db = new DBEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Returned by every method. Failure paths set only Status and Message, so Data keeps
        /// whatever an earlier successful call on the same instance stored.
        /// </summary>
        OutputModel op = new OutputModel { };

        /// <summary>
        /// With no user for the email, `FirstOrDefault` gives null and reading `UserID` throws; the
        /// calling method's catch then reports Status "error".
        /// </summary>
        string getUserId(string em) { return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().UserID; }
        /// <summary>
        /// Same lookup as `getUserId`, so an unknown email ends in the caller's catch with Status
        /// "error".
        /// </summary>
        string getCompanyId(string em) { return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().CompanyID; }
        /// <summary>
        /// Filters the company's products by merchant, active flag, name and payment. Each filter
        /// is skipped when its sentinel or empty value is given.
        /// </summary>
        public OutputModel getProductFilter(string em, vw_Product x)
        {
            try
            {
                if (x == null) { op.Status = "failed"; op.Message = "No valid parameters found"; return op; }
                // `isActive` is required here because -1 is the value that turns its filter off.
                if (x.isActive == null) { op.Status = "failed"; op.Message = "isActive parameter cannot be null"; return op; }

                var cid = getCompanyId(em);
                // Loads every product of the company into memory, newest first; the later filters
                // run in memory and keep this order.
                var rs = db.vw_Product.Where(p => p.CompanyID == cid).OrderByDescending(p => p.DateCreated).ToList();

                // "all" skips the merchant filter. Any other value, including null, keeps only
                // products whose MerchantID equals it.
                if (x.MerchantID != "all")
                {
                    rs = rs.Where(p => p.MerchantID == x.MerchantID).ToList();
                }
                if (x.isActive != -1)
                {
                    rs = rs.Where(p => p.isActive == x.isActive).ToList();
                }
                if (x.ProductName != null && x.ProductName != "")
                {
                    // Runs in memory, so the name match is case-sensitive: "shirt" does not match
                    // "T-Shirt".
                    rs = rs.Where(p => p.ProductName.Contains(x.ProductName)).ToList();
                }
                if (x.PaymentID != null && x.PaymentID != "")
                {
                    // "USDT" is matched against the Currency column, not PaymentID. Example:
                    // PaymentID "USDT" keeps rows with Currency "USDT" whatever their PaymentID.
                    if (x.PaymentID == "USDT")
                    {
                        rs = rs.Where(p => p.Currency == x.PaymentID).ToList();
                    }
                    else
                    {
                        rs = rs.Where(p => p.PaymentID == x.PaymentID).ToList();
                    }
                }

                op.Status = "success"; op.Message = "Success get product list"; op.Data = JsonConvert.SerializeObject(rs, Formatting.None);
            }
            catch (Exception ex) { op.Message = ex.Message; op.Status = "error"; }
            return op;
        }

        public OutputModel getProductDetail(string em, tblM_Company_Merchant_Product x)
        {
            string mid;
            try
            {
                if (x == null) { op.Status = "failed"; op.Message = "No valid parameters found"; return op; }
                if (x.ProductID == null || x.ProductID == "") { op.Status = "failed"; op.Message = "ProductID parameter cannot be null"; return op; }

                mid = x.MerchantID;
                var cid = getCompanyId(em);
                // Merchant, product and company must all match, so a product of another company is
                // reported as not found.
                var rs = db.vw_Product.Where(p => p.MerchantID == mid && p.ProductID == x.ProductID && p.CompanyID == cid).FirstOrDefault();

                if (rs != null)
                {
                    op.Status = "success"; op.Message = "Success get product detail"; op.Data = JsonConvert.SerializeObject(rs, Formatting.None);
                }
                else
                {
                    op.Status = "failed"; op.Message = "ProductID is not found";
                }
            }
            catch (Exception ex) { op.Message = ex.Message; op.Status = "error"; }
            return op;
        }

        public OutputModel addProduct(string em, tblM_Company_Merchant_Product x)
        {
            string mid;

            try
            {
                if (x == null) { op.Status = "failed"; op.Message = "No valid parameters found"; return op; }
                if (x.ProductName == null || x.ProductName == "") { op.Status = "failed"; op.Message = "ProductName parameter cannot be null"; return op; }
                // Either a PaymentID or a Currency is needed; Currency is only checked for null,
                // so an empty string passes.
                if (x.PaymentID == null || x.PaymentID == "")
                {
                    if (x.Currency == null) { op.Status = "failed"; op.Message = "PaymentID or Currency parameter cannot be null"; return op; }
                }
                // Zero is an allowed price; only null and negative values are refused.
                if (x.Price == null || x.Price < 0) { op.Status = "failed"; op.Message = "Price parameter cannot be null or less than 0"; return op; }

                mid = x.MerchantID;
                var cid = getCompanyId(em);
                // The merchant must belong to the caller's company before any payment check.
                if (!db.tblM_Company_Merchant.Any(p => p.MerchantID == mid && p.CompanyID == cid)) { op.Status = "failed"; op.Message = "Merchant is not found"; return op; }
                if (x.PaymentID != null && x.PaymentID != "")
                {
                    // The payment must be configured for this same merchant and must not be
                    // inactive.
                    var pay = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid && p.PaymentID == x.PaymentID).FirstOrDefault();
                    if (pay == null) { op.Status = "failed"; op.Message = "PaymentID is not found"; return op; }
                    if (pay.isActive == 0) { op.Status = "failed"; op.Message = "PaymentID is not active"; return op; }
                }

                // The server sets id, sold count, creation time, active flag and creator,
                // replacing any values the client sent for them.
                x.ProductID = Guid.NewGuid().ToString();
                x.Sold = 0;
                // This runs only when Currency is null, and by then a PaymentID was required
                // above. The Symbol comes from the first availability row with that PaymentID, for
                // any merchant.
                if (x.Currency == null) { x.Currency = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.PaymentID == x.PaymentID).Select(p => p.Symbol).FirstOrDefault(); }
                x.DateCreated = DateTime.Now;
                x.isActive = 1;
                x.CreatedBy = getUserId(em);
                x.MerchantID = mid;

                db.tblM_Company_Merchant_Product.Add(x);
                db.SaveChanges();

                op.Status = "success"; op.Message = "Success add product"; op.Data = JsonConvert.SerializeObject(x, Formatting.None);
            }
            catch (Exception ex) { op.Message = ex.Message; op.Status = "error"; }
            return op;
        }

        /// <summary>
        /// Ownership is checked by ProductID and company only; the MerchantID in the input is not
        /// used to find the row.
        /// </summary>
        public OutputModel updateProduct(string em, tblM_Company_Merchant_Product x)
        {
            string mid;
            tblM_Company_Merchant_Product data;

            try
            {
                if (x == null) { op.Status = "failed"; op.Message = "No valid parameters found"; return op; }
                if (x.ProductID == null || x.ProductID == "") { op.Status = "failed"; op.Message = "ProductID parameter cannot be null"; return op; }
                if (x.ProductName == null || x.ProductName == "") { op.Status = "failed"; op.Message = "ProductName parameter cannot be null"; return op; }
                if (x.Price == null || x.Price < 0) { op.Status = "failed"; op.Message = "Price parameter cannot be null or less than 0"; return op; }

                mid = x.MerchantID;
                var cid = getCompanyId(em);

                var owned = db.vw_Product.Any(p => p.ProductID == x.ProductID && p.CompanyID == cid);
                // The row is read from the table, not the view, so `SaveChanges` can write the
                // changes back to it.
                data = owned ? db.tblM_Company_Merchant_Product.Where(p => p.ProductID == x.ProductID).FirstOrDefault() : null;

                if (data != null)
                {
                    if (x.PaymentID != null && x.PaymentID != "")
                    {
                        // The payment is checked against the merchant already stored on the
                        // product. An unknown or inactive PaymentID stops the update before any
                        // field changes.
                        var pay = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == data.MerchantID && p.PaymentID == x.PaymentID).FirstOrDefault();
                        if (pay != null)
                        {
                            if (pay.isActive == 0) { op.Status = "failed"; op.Message = "PaymentID is not active"; return op; }
                            else { data.PaymentID = x.PaymentID; }
                        }
                        else { op.Status = "failed"; op.Message = "PaymentID is not found"; return op; }
                    }
                    // Only these fields and PaymentID are copied. ProductDesc is overwritten even
                    // when null, and Currency and MerchantID stay as stored.
                    data.DateUpdated = DateTime.Now;
                    data.ProductDesc = x.ProductDesc;
                    data.ProductName = x.ProductName;
                    data.Price = x.Price;

                    db.SaveChanges();

                    op.Status = "success"; op.Message = "Success update product"; op.Data = JsonConvert.SerializeObject(data, Formatting.None);
                }
                else
                {
                    op.Status = "failed"; op.Message = "ProductID is not found";
                }
            }
            catch (Exception ex) { op.Message = ex.Message; op.Status = "error"; }
            return op;
        }

        /// <summary>
        /// Soft delete: the row stays, is marked inactive and gets a deletion time.
        /// </summary>
        public OutputModel deleteProduct(string em, tblM_Company_Merchant_Product x)
        {
            string mid;
            try
            {
                if (x == null) { op.Status = "failed"; op.Message = "No valid parameters found"; return op; }
                if (x.ProductID == null || x.ProductID == "") { op.Status = "failed"; op.Message = "ProductID parameter cannot be null"; return op; }

                mid = x.MerchantID;
                var cid = getCompanyId(em);
                // Unlike the update, MerchantID must match too. A product already deleted is still
                // found, so deleting it again succeeds and refreshes DateDeleted.
                var owned = db.vw_Product.Any(p => p.MerchantID == mid && p.ProductID == x.ProductID && p.CompanyID == cid);
                var rs = owned ? db.tblM_Company_Merchant_Product.Where(p => p.MerchantID == mid && p.ProductID == x.ProductID).FirstOrDefault() : null;

                if (rs != null)
                {
                    rs.isActive = 0;
                    rs.DateDeleted = DateTime.Now;

                    db.SaveChanges();

                    op.Status = "success"; op.Message = "Success delete product"; op.Data = JsonConvert.SerializeObject(rs, Formatting.None);
                }
                else
                {
                    op.Status = "failed"; op.Message = "ProductID is not found";
                } 
            }
            catch (Exception ex) { op.Message = ex.Message; op.Status = "error"; }
            return op;
        }
    }
}
