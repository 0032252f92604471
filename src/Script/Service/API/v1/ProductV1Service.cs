/*
 * Exposes product listing, detail, add, update and soft-delete for the merchant linked to an API
 * key. Each public method first checks its parameter object, then maps the key to a merchant ID
 * through tblM_Company_API. It then reads or changes tblM_Company_Merchant_Product through one
 * shared DBEntities context. Results go into one shared OutputModel: "failed" for bad input or no
 * match, "error" for a caught exception, "success" with the row(s) as JSON in Data. Failure paths
 * set only Status and Message, so Data keeps whatever an earlier call on the same instance stored.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using static PribeTec.INT.Model.KeyModel;

namespace PribeTec.INT.Script.Service.API.v1
{
    public class ProductV1Service : IProductV1Service
    {
        /// <summary>
        /// One context per service instance, used by every method; entities loaded by one call stay
        /// tracked, and each SaveChanges writes all pending changes on it.
        /// </summary>
        DBEntities db = new DBEntities(DB_CONNECTION_STRING);
        /// <summary>
        /// Every public method fills and returns this same object, so callers sharing an instance
        /// see the latest call's values in it.
        /// </summary>
        Model.Service.OutputModel op = new Model.Service.OutputModel();

        /// <summary>
        /// Takes MerchantID from the first API row whose key equals the given key; a null key
        /// matches nothing because of the APIKey != null test. With no match, FirstOrDefault yields
        /// null and reading MerchantID throws; the rethrow sends it to the caller's catch, which
        /// reports status "error".
        /// </summary>
        private string getMerchantId(string key)
        {
            try
            {
                return db.tblM_Company_API.Where(p => p.APIKey != null && p.APIKey == key).FirstOrDefault().MerchantID;
            }
            catch (Exception x)
            {
                throw;
            }
        }

        /// <summary>
        /// Same lookup as getMerchantId, returning the CompanyID column of the first matching API
        /// row instead.
        /// </summary>
        private string getCompanyId(string key)
        {
            try
            {
                return db.tblM_Company_API.Where(p => p.APIKey != null && p.APIKey == key).FirstOrDefault().CompanyID;
            }
            catch (Exception x)
            {
                throw;
            }
        }

        #region "Product"
        /// <summary>
        /// Lists the merchant's products newest first, filtered by the required isActive value and
        /// an optional name fragment.
        /// </summary>
        public Model.Service.OutputModel getProductFilter(string em, tblM_Company_Merchant_Product x)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }
                if (!x.isActive.HasValue)
                {
                    op.Status = "failed";
                    op.Message = "isActive parameter cannot be null";
                    return op;
                }

                var merchantid = getMerchantId(em);
                var companyid = getCompanyId(em);

                // ToList runs the query here, so the isActive and name filters below run in memory
                // on every product of the merchant.
                var products = db.tblM_Company_Merchant_Product.Where(p => p.MerchantID == merchantid).OrderByDescending(p => p.DateCreated).ToList();


                if (x.isActive.HasValue)
                {
                    // Compares against the requested value, e.g. isActive = 1 returns active rows
                    // and 0 returns rows soft-deleted by deleteProduct.
                    products = products.Where(p => p.isActive == x.isActive).ToList();
                }
                // A null or empty name skips this filter. Otherwise string.Contains runs in memory
                // as an ordinal, case-sensitive match, so "shoe" does not match "Shoe".
                if (x.ProductName != null && x.ProductName != "")
                {
                    products = products.Where(p => p.ProductName.Contains(x.ProductName)).ToList();
                }
                op.Status = "success";
                op.Message = "Success get product list";
                op.Data = JsonConvert.SerializeObject(products);
            }
            catch (Exception ex)
            {
                // The exception text becomes the message; Data is not changed here.
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Returns one product only when its ProductID belongs to the key's merchant; another
        /// merchant's ID gives "ProductID is not found". No isActive test is made, so soft-deleted
        /// products are still returned.
        /// </summary>
        public Model.Service.OutputModel getProductDetail(string em, tblM_Company_Merchant_Product x)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }

                if (x.ProductID == null || x.ProductID == "")
                {
                    op.Status = "failed";
                    op.Message = "ProductID parameter cannot be null";
                    return op;
                }

                var merchantid = getMerchantId(em);
                var companyid = getCompanyId(em);

                var product = db.tblM_Company_Merchant_Product.Where(p => p.MerchantID == merchantid && p.ProductID == x.ProductID).FirstOrDefault();
                if (product != null)
                {
                    op.Status = "success";
                    op.Message = "Success get product detail";
                    op.Data = JsonConvert.SerializeObject(product);
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "ProductID is not found";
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
        /// Creates a product after requiring a name, a PaymentID and a non-negative Price; a Price
        /// of 0 passes.
        /// </summary>
        public Model.Service.OutputModel addProduct(string em, tblM_Company_Merchant_Product x)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }

                if (x.ProductName == null || x.ProductName == "")
                {
                    op.Status = "failed";
                    op.Message = "ProductName parameter cannot be null";
                    return op;
                }

                if (x.PaymentID == null || x.PaymentID == "")
                {
                    op.Status = "failed";
                    op.Message = "PaymentID parameter cannot be null";
                    return op;
                }

                if (x.Price == null || x.Price < 0)
                {
                    op.Status = "failed";
                    op.Message = "Price parameter cannot be null or less than 0";
                    return op;
                }

                var merchantid = getMerchantId(em);
                var companyid = getCompanyId(em);

                // The payment must be linked to this merchant with isActive equal to 1. An unknown
                // payment, another merchant's payment and an inactive payment all produce the same
                // "PaymentID is not found".
                var availability = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == merchantid && p.PaymentID == x.PaymentID && p.isActive == 1).FirstOrDefault();
                if (availability == null)
                {
                    op.Status = "failed";
                    op.Message = "PaymentID is not found";
                    return op;
                }

                // Server-side values overwrite anything the caller sent in these four fields, so
                // the caller cannot choose the ID, creation time, active flag or owning merchant.
                x.ProductID = Guid.NewGuid().ToString();
                x.DateCreated = DateTime.Now;
                x.isActive = 1;
                x.MerchantID = merchantid;

                // The caller's object itself is inserted, so its other properties are stored as
                // sent; after saving, it is serialized with the generated ID.
                db.tblM_Company_Merchant_Product.Add(x);
                db.SaveChanges();

                op.Status = "success";
                op.Message = "Success add product";
                op.Data = JsonConvert.SerializeObject(x);

            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Updates name, description, price and optionally the payment of a product owned by the
        /// key's merchant.
        /// </summary>
        public Model.Service.OutputModel updateProduct(string em, tblM_Company_Merchant_Product x)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }

                if (x.ProductID == null || x.ProductID == "")
                {
                    op.Status = "failed";
                    op.Message = "ProductID parameter cannot be null";
                    return op;
                }

                if (x.ProductName == null || x.ProductName == "")
                {
                    op.Status = "failed";
                    op.Message = "ProductName parameter cannot be null";
                    return op;
                }

                if (x.Price == null || x.Price < 0)
                {
                    op.Status = "failed";
                    op.Message = "Price parameter cannot be null or less than 0";
                    return op;
                }

                var merchantid = getMerchantId(em);
                var companyid = getCompanyId(em);

                var product = db.tblM_Company_Merchant_Product.Where(p => p.MerchantID == merchantid && p.ProductID == x.ProductID).FirstOrDefault();
                if (product != null)
                {
                    // PaymentID is optional here; empty or null leaves the stored payment
                    // unchanged.
                    if (x.PaymentID != null && x.PaymentID != "")
                    {
                        // Unlike addProduct, this lookup ignores isActive so an inactive link can
                        // be told apart from a missing one.
                        var availability = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == merchantid && p.PaymentID == x.PaymentID).FirstOrDefault();
                        if (availability != null)
                        {
                            // Only 0 is rejected; any other isActive value lets the payment be
                            // assigned.
                            if (availability.isActive == 0)
                            {
                                op.Status = "failed";
                                op.Message = "PaymentID is not active";
                                return op;
                            }
                            else
                            {
                                product.PaymentID = x.PaymentID;
                            }
                        }
                        else
                        {
                            op.Status = "failed";
                            op.Message = "PaymentID is not found";
                            return op;
                        }
                    }

                    // These fields are always copied, so a null ProductDesc clears the stored
                    // description. isActive is left alone, so updating a soft-deleted product
                    // keeps it inactive.
                    product.DateUpdated = DateTime.Now;
                    product.ProductDesc = x.ProductDesc;
                    product.ProductName = x.ProductName;
                    product.Price = x.Price;

                    // The product was loaded through the shared context and is tracked, so setting
                    // its properties and calling SaveChanges is enough to write them.
                    db.SaveChanges();

                    op.Status = "success";
                    op.Message = "Success update product";
                    op.Data = JsonConvert.SerializeObject(product);
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "ProductID is not found";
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
        /// Soft-deletes a product of the key's merchant; the row stays and remains reachable
        /// through getProductDetail and updateProduct.
        /// </summary>
        public Model.Service.OutputModel deleteProduct(string em, tblM_Company_Merchant_Product x)
        {
            try
            {
                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }

                if (x.ProductID == null || x.ProductID == "")
                {
                    op.Status = "failed";
                    op.Message = "ProductID parameter cannot be null";
                    return op;
                }

                var merchantid = getMerchantId(em);
                var companyid = getCompanyId(em);

                var product = db.tblM_Company_Merchant_Product.Where(p => p.MerchantID == merchantid && p.ProductID == x.ProductID).FirstOrDefault();
                if (product != null)
                {
                    // No check for an earlier delete is made, so deleting the same product twice
                    // succeeds both times and moves DateDeleted to the second call's time.
                    product.isActive = 0;
                    product.DateDeleted = DateTime.Now;
                    db.SaveChanges();

                    op.Status = "success";
                    op.Message = "Success delete product";
                    op.Data = JsonConvert.SerializeObject(product);
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "ProductID is not found";
                }
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }


        #endregion


    }
}
