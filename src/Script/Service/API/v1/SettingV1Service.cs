/*
 * Serves a merchant's API settings: the network list, which coins and tokens the merchant accepts,
 * per-payment transfer thresholds, and the webhook URL. Every public method first turns the API
 * key into a merchant ID through getMerchantId. Apart from the network list, it then reads or
 * updates that merchant's rows through the shared db context. Each method fills the shared op
 * object with a status of "success", "failed" or "error", a message, and on success the rows
 * serialized as JSON. Exceptions, including those raised by an unknown key, are caught in every
 * public method and returned as an "error" status carrying the exception text. The filter methods
 * load all of a merchant's payment rows first and narrow them in memory by isToken and Network.
 */
using Newtonsoft.Json;
using PribeTec.INT.Model;
using PribeTec.INT.Model.Service;
using System;
using System.Linq;

namespace PribeTec.INT.Script.Service.API.v1
{
    public class SettingV1Service : ISettingV1Service
    {
        /// <summary>
        /// One context per service instance, shared by every method, so SaveChanges writes the
        /// changes made to rows that any method of this instance loaded through it.
        /// </summary>
        DBEntities db = new DBEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Single result object shared by every method; each call sets Status and Message, and Data
        /// on success paths, before returning this same instance.
        /// </summary>
        OutputModel op = new OutputModel();
        /// <summary>
        /// Returns the MerchantID of the API row whose key equals key. A key with no matching row
        /// makes FirstOrDefault return null, so reading MerchantID throws and the caller's catch
        /// reports an error status; the APIKey != null test keeps a null key from matching rows
        /// without a key.
        /// </summary>
        private string getMerchantId(string key)
        {
            return db.tblM_Company_API.Where(p => p.APIKey != null && p.APIKey == key).FirstOrDefault().MerchantID;
        }

        /////////////////////////////////////
        /// NETWORK //////
        ///////////////////////////////////
        public OutputModel getNetwork(string key)
        {
            try
            {
                // Resolving the merchant makes an unknown key throw and end as an error, although
                // the coin list below is the same for every merchant.
                var mid = getMerchantId(key);
                // Every coin row that has a Network value is returned, with no merchant filter.
                var data = db.tblM_Coin.Where(p => p.Network != null).ToList();

                op.Status = "success";
                op.Message = "Success get network list";
                op.Data = JsonConvert.SerializeObject(data, Formatting.None);

            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }

        /////////////////////////////////////
        /// PAYMENT //////
        ///////////////////////////////////
        public OutputModel getPaymentAvailabilityFilter(string key, PaymentAvailabilityFilterModel fil)
        {
            // Lists the merchant's payment rows, oldest first, narrowed to either tokens on one
            // network or non-token rows (isToken 0). A null fil makes the isToken read throw,
            // which ends as an error status.
            try
            {
                var mid = getMerchantId(key);
                // ToList loads all of the merchant's rows, so the isToken and Network filters
                // below run in memory on that list.
                var data = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid).OrderBy(p => p.DateCreated).ToList();

                if (fil.isToken)
                {
                    // Network is required only for tokens because tokens are selected by network;
                    // the check also runs before ToUpper, which would throw on a null Network.
                    if (fil.Network == "" || fil.Network == null)
                    {
                        op.Status = "failed";
                        op.Message = "if isToken is true, Network parameter cannot be null";
                        return op;
                    }

                    // Type is compared against the upper-cased Network, so a Network of "abc"
                    // matches only rows whose Type is exactly "ABC".
                    data = data.Where(p => p.isToken == 1 && p.Type == fil.Network.ToUpper()).ToList();
                }
                else
                {
                    // Without isToken, any Network value is ignored and every non-token row is
                    // returned.
                    data = data.Where(p => p.isToken == 0).ToList();
                }

                op.Status = "success";
                op.Message = "Success get payment list";
                op.Data = JsonConvert.SerializeObject(data, Formatting.None);

            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }

        public OutputModel getPaymentAvailabilityUSDT(string key)
        {
            try
            {
                var mid = getMerchantId(key);
                // Unlike the filter methods, this filters in the database query: only active rows
                // whose Symbol is exactly "USDT", with no isToken or Type condition, oldest first.
                // An empty result still reports success with an empty JSON list.
                var data = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid && p.Symbol == "USDT" && p.isActive == 1).OrderBy(p => p.DateCreated).ToList();


                op.Status = "success";
                op.Message = "Success get payment list";
                op.Data = JsonConvert.SerializeObject(data, Formatting.None);

            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// Switches one of the merchant's payment rows on or off. The key is resolved before any
        /// parameter check, so an unknown key ends as an error even when the parameters are also
        /// invalid.
        /// </summary>
        public OutputModel setPaymentStatus(string key, tblM_Company_Merchant_Payment_Availability x)
        {
            try
            {
                var mid = getMerchantId(key);

                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }

                if (x.PaymentID == "" || x.PaymentID == null)
                {
                    op.Status = "failed";
                    op.Message = "PaymentID parameter cannot be null";
                    return op;
                }

                if (x.isActive == null)
                {
                    op.Status = "failed";
                    op.Message = "isActive parameter cannot be null";
                    return op;
                }

                // isActive must be exactly 0 or 1; a value of 2 or -1 is refused here, before any
                // row is read.
                if (x.isActive > 1 || x.isActive < 0)
                {
                    op.Status = "failed";
                    op.Message = "isActive parameter should be 0 (not active) or 1 (active)";
                    return op;
                }

                // Matching on MerchantID as well as PaymentID means a PaymentID that belongs to
                // another merchant is reported as not found.
                var data = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid && p.PaymentID == x.PaymentID).FirstOrDefault();

                if (data != null)
                {
                    data.isActive = x.isActive;
                    // The message below reads isActive from the row after saving, so it names the
                    // state that was just stored.
                    db.SaveChanges();

                    op.Status = "success";
                    if (data.isActive == 1)
                    {
                        op.Message = "Success activate payment : " + data.Symbol;
                    }
                    else
                    {
                        op.Message = "Success set inactive payment : " + data.Symbol;
                    }
                    op.Data = JsonConvert.SerializeObject(data, Formatting.None);
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "PaymentID is not found";
                    return op;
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
        /// Sets isActive to 1 on every row of the same group that getPaymentAvailabilityFilter
        /// would return for fil, and returns those rows. Network is not checked here, so isToken
        /// with a null Network throws in ToUpper and ends as an error status.
        /// </summary>
        public OutputModel setPaymentStatusAllActive(string key, PaymentAvailabilityFilterModel fil)
        {
            try
            {
                if (fil == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }

                var mid = getMerchantId(key);

                var data = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid).OrderBy(p => p.DateCreated).ToList();

                if (fil.isToken)
                {
                    data = data.Where(p => p.isToken == 1 && p.Type == fil.Network.ToUpper()).ToList();

                    for (int i = 0; i < data.Count; i++)
                    {
                        data[i].isActive = 1;
                        // SaveChanges runs once per row, so if a later save throws, the rows
                        // already saved stay active while the response reports an error. An empty
                        // group saves nothing and still reports success with an empty list.
                        db.SaveChanges();
                    }
                }
                else
                {
                    data = data.Where(p => p.isToken == 0).ToList();

                    for (int i = 0; i < data.Count; i++)
                    {
                        data[i].isActive = 1;
                        db.SaveChanges();
                    }
                }

                op.Status = "success";
                op.Message = "Success activate all coin/token on the list";
                op.Data = JsonConvert.SerializeObject(data, Formatting.None);

            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }

        /// <summary>
        /// Works like setPaymentStatusAllActive but sets isActive to 0 on the same group of rows,
        /// with the same per-row saves and the same handling of a null Network.
        /// </summary>
        public OutputModel setPaymentStatusAllNonActive(string key, PaymentAvailabilityFilterModel fil)
        {
            try
            {
                if (fil == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }

                var mid = getMerchantId(key);

                var data = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid).OrderBy(p => p.DateCreated).ToList();

                if (fil.isToken)
                {
                    data = data.Where(p => p.isToken == 1 && p.Type == fil.Network.ToUpper()).ToList();

                    for (int i = 0; i < data.Count; i++)
                    {
                        data[i].isActive = 0;
                        db.SaveChanges();
                    }
                }
                else
                {
                    data = data.Where(p => p.isToken == 0).ToList();

                    for (int i = 0; i < data.Count; i++)
                    {
                        data[i].isActive = 0;
                        db.SaveChanges();
                    }
                }

                op.Status = "success";
                op.Message = "Success set non active for all coin/token on the list";
                op.Data = JsonConvert.SerializeObject(data, Formatting.None);

            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }

        /////////////////////////////////////
        /// WEBHOOK //////
        ///////////////////////////////////
        public OutputModel updateWebhook(string key, tblM_Company_Merchant x)
        {
            // Replaces the merchant's callback URL with x.CallbackURL and issues a new signing key
            // on every call, even when the URL is unchanged. A null x throws when CallbackURL is
            // read and ends as an error status.
            try
            {
                var mid = getMerchantId(key);

                var data = db.tblM_Company_Merchant.Where(p => p.MerchantID == mid).FirstOrDefault();

                if (data != null)
                {
                    // A null CallbackURL is stored as it is, after which getWebhook reports the
                    // webhook as not found.
                    data.CallbackURL = x.CallbackURL;
                    // The new signing key is a freshly generated GUID string that replaces the
                    // previous one.
                    data.CallbackSigningKey = Guid.NewGuid().ToString();
                    db.SaveChanges();

                    op.Status = "success";
                    op.Message = "Success update webhook URL";
                    // The whole merchant row is serialized, so the response carries the new
                    // CallbackSigningKey along with every other mapped column.
                    op.Data = JsonConvert.SerializeObject(data, Formatting.None);
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "Merchant is not found";
                }
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }

        public OutputModel getWebhook(string key)
        {
            // Reports success only when the merchant row exists and its CallbackURL is not null;
            // an empty string still counts as a set webhook.
            try
            {
                var mid = getMerchantId(key);

                var data = db.tblM_Company_Merchant.Where(p => p.MerchantID == mid).FirstOrDefault();

                if (data != null)
                {
                    if (data.CallbackURL != null)
                    {
                        op.Status = "success";
                        op.Message = "Success get webhook URL";
                        // As in updateWebhook, the full merchant row is returned, signing key
                        // included.
                        op.Data = JsonConvert.SerializeObject(data, Formatting.None);
                    }
                    else
                    {
                        op.Status = "failed";
                        op.Message = "Webhook is not found";
                    }
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "Merchant is not found";
                }
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }
        /////////////////////////////////////
        // TRANSFER THRESHOLD /////
        ///////////////////////////////////
        public OutputModel getTransferThresholdFilter(string key, PaymentAvailabilityFilterModel fil)
        {
            // Selects rows exactly as getPaymentAvailabilityFilter does, including the Network
            // requirement for tokens, so the thresholds can be read for one group of rows; the
            // success message is the same too.
            try
            {
                var mid = getMerchantId(key);
                var data = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid).OrderBy(p => p.DateCreated).ToList();

                if (fil.isToken)
                {
                    if (fil.Network == "" || fil.Network == null)
                    {
                        op.Status = "failed";
                        op.Message = "if isToken is true, Network parameter cannot be null";
                        return op;
                    }

                    data = data.Where(p => p.isToken == 1 && p.Type == fil.Network.ToUpper()).ToList();
                }
                else
                {
                    data = data.Where(p => p.isToken == 0).ToList();
                }

                op.Status = "success";
                op.Message = "Success get payment list";
                op.Data = JsonConvert.SerializeObject(data, Formatting.None);

            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }

        public OutputModel setTransferThreshold(string key, tblM_Company_Merchant_Payment_Availability x)
        {
            try
            {
                // Updates TransferThreshold on one of the merchant's payment rows after checking,
                // in order, for a non-null x, a non-empty PaymentID, a non-null threshold and a
                // non-negative threshold.
                var mid = getMerchantId(key);

                if (x == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }

                if (x.PaymentID == "" || x.PaymentID == null)
                {
                    op.Status = "failed";
                    op.Message = "PaymentID parameter cannot be null";
                    return op;
                }

                if (x.TransferThreshold == null)
                {
                    op.Status = "failed";
                    op.Message = "TransferThreshold parameter cannot be null";
                    return op;
                }

                // Zero is accepted; only negative values are refused.
                if (x.TransferThreshold < 0)
                {
                    op.Status = "failed";
                    op.Message = "TransferThreshold parameter cannot be less than 0";
                    return op;
                }

                // As in setPaymentStatus, the row must match both the merchant and the PaymentID,
                // so another merchant's PaymentID is reported as not found.
                var data = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid && p.PaymentID == x.PaymentID).FirstOrDefault();

                if (data != null)
                {
                    data.TransferThreshold = x.TransferThreshold;
                    db.SaveChanges();

                    op.Status = "success";
                    // The message appends the row's Symbol and the stored threshold, separated by
                    // a space.
                    op.Message = "Success update transfer threshold : " + data.Symbol + " " + data.TransferThreshold;
                    op.Data = JsonConvert.SerializeObject(data, Formatting.None);
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "PaymentID is not found";
                    return op;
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
