/*
 * Serves a merchant settings API for the company of the signed-in user: listing and toggling which
 * coins and tokens a merchant accepts, setting transfer thresholds, managing the callback URL, and
 * issuing or clearing API keys behind an email OTP. Each public method first resolves the caller's
 * user and company from the email. It then scopes its queries by that company and the requested
 * merchant, and reports through one OutputModel with Status "success", "failed" or "error". One
 * database context and one OutputModel are held per instance and shared by all calls. Creating or
 * deleting a key takes two calls in order: an OTP request that stores and emails a code, then a
 * call that checks that code.
 */
using Newtonsoft.Json;
using PribeTec.INT.Model;
using PribeTec.INT.Model.Service;
using PribeTec.Sec;
using System;
using System.Linq;

namespace PribeTec.INT.Script.Service.App.v1
{
    public class SettingV1Service : ISettingV1Service
    {
        /// <summary>
        /// Created once per instance, so every call on the instance shares this context and its
        /// tracked entities; for example, the row reloaded in setPaymentStatus comes from the same
        /// context that setFBAssetId has just saved through.
        /// </summary>
        DBEntities db = new DBEntities(KeyModel.DB_CONNECTION_STRING);

        /// <summary>
        /// Reused across calls: each method overwrites Status and Message but sets Data only on
        /// some paths, so a "failed" or "error" result can still carry Data left by an earlier call
        /// on the same instance.
        /// </summary>
        private OutputModel op = new OutputModel();

        /// <summary>
        /// Returns the UserID of the first user with this email. When none matches, FirstOrDefault
        /// yields null and reading UserID throws, which every caller's catch turns into Status
        /// "error" with the exception message.
        /// </summary>
        private string getUserId(string em)
        {
            return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().UserID;
        }

        /// <summary>
        /// Same lookup as getUserId but for CompanyID, so each public method queries the user table
        /// twice. The company found here bounds every later query on merchant data.
        /// </summary>
        private string getCompanyId(string em)
        {
            return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().CompanyID;
        }

        /// <summary>
        /// Returns a merchant's payment rows ordered by creation date, narrowed in memory after
        /// ToList. With isToken set, only tokens whose CoinID equals fil.CoinID are kept; otherwise
        /// only base coins (isToken 0) are kept. For example, isToken true with a given CoinID
        /// keeps rows with isToken 1 and that CoinID, and drops base coins and tokens on other
        /// coins. An empty result still reports success, with Data "[]".
        /// </summary>
        public OutputModel getPaymentAvailabilityFilter(string em, PaymentAvailabilityFilterModel fil)
        {
            try
            {
                string uid = getUserId(em);
                string cid = getCompanyId(em);

                #region Get Payment Availability
                var y = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.CompanyID == cid && p.MerchantID == fil.MerchantID).OrderBy(p => p.DateCreated).ToList();

                if (fil.isToken)
                {
                    y = y.Where(p => p.isToken == 1 && p.CoinID == fil.CoinID).ToList();
                }
                else
                {
                    y = y.Where(p => p.isToken == 0).ToList();
                }

                op.Status = "success";
                op.Message = "Success get payment list";
                op.Data = JsonConvert.SerializeObject(y);

                #endregion
            }
            catch (Exception e)
            {
                // On any exception only Message and Status are overwritten; Data keeps whatever an
                // earlier call on this instance put in the shared op.
                this.op.Message = e.Message;
                this.op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Only fil.MerchantID is read from the argument, and matching rows must have Symbol "USDT"
        /// and isActive 1. No match gives Status "failed" and leaves Data untouched.
        /// </summary>
        public OutputModel getPaymentAvailabilityUSDT(string em, tblM_Company_Merchant_Payment_Availability fil)
        {
            try
            {
                string uid = getUserId(em);
                string cid = getCompanyId(em);

                #region Get Payment Availability
                var y = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.CompanyID == cid && p.MerchantID == fil.MerchantID && p.Symbol == "USDT" && p.isActive == 1).OrderBy(p => p.DateCreated).ToList();

                if (y.Count > 0)
                {
                    op.Status = "success";
                    op.Message = "Success get payment list";
                    op.Data = JsonConvert.SerializeObject(y);
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "USDT is not found";
                }

                #endregion
            }
            catch (Exception e)
            {
                this.op.Message = e.Message;
                this.op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Works like getPaymentAvailabilityFilter but keeps every active row of the merchant,
        /// coins and tokens alike, with no isToken or CoinID split.
        /// </summary>
        public OutputModel getPaymentAvailabilityActive(string em, PaymentAvailabilityFilterModel fil)
        {
            try
            {
                string uid = getUserId(em);
                string cid = getCompanyId(em);

                #region Get Payment Availability Active
                var y = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.CompanyID == cid && p.MerchantID == fil.MerchantID && p.isActive == 1).OrderBy(p => p.DateCreated).ToList();

                op.Status = "success";
                op.Message = "Success get payment list";
                op.Data = JsonConvert.SerializeObject(y);

                #endregion
            }
            catch (Exception e)
            {
                this.op.Message = e.Message;
                this.op.Status = "error";
            }
            return op;
        }

        public OutputModel getPaymentAvailabilityDetail(string em, tblM_Company_Merchant_Payment_Availability fil)
        {
            try
            {
                string uid = getUserId(em);
                string cid = getCompanyId(em);

                #region Get Payment
                // The new instance is replaced by whichever query runs. When nothing matches, y
                // becomes null and serializes as "null", yet the status is still "success".
                var y = new tblM_Company_Merchant_Payment_Availability();

                // A PaymentID of "USDT" is treated as a symbol: the first row of the merchant with
                // Symbol "USDT" is returned, whatever its PaymentID.
                if(fil.PaymentID == "USDT")
                {
                    y = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.CompanyID == cid && p.MerchantID == fil.MerchantID && p.Symbol == "USDT").FirstOrDefault();
                }
                else
                {
                    y = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.CompanyID == cid && p.MerchantID == fil.MerchantID && p.PaymentID == fil.PaymentID).FirstOrDefault();
                }
                

                op.Status = "success";
                op.Message = "Success get payment detail";
                op.Data = JsonConvert.SerializeObject(y);

                #endregion
            }
            catch (Exception e)
            {
                this.op.Message = e.Message;
                this.op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Sets isActive on one payment row, copying the value from x without checking it, and
        /// saves. When the row has no FireblocksAssetID, it then fills one in through setFBAssetId.
        /// </summary>
        public OutputModel setPaymentStatus(string em, tblM_Company_Merchant_Payment_Availability x)
        {
            try
            {
                string uid = getUserId(em);
                string cid = getCompanyId(em);

                #region get payment
                var z = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.CompanyID == cid && p.MerchantID == x.MerchantID && p.PaymentID == x.PaymentID).FirstOrDefault();

                if (z != null)
                {
                    z.isActive = x.isActive;

                    // Saving before setFBAssetId means the requested status is stored even if the
                    // asset lookup later throws; the caller then gets "error" although the toggle
                    // was kept.
                    db.SaveChanges();

                    //Include Fireblocks
                    if(z.FireblocksAssetID == null)
                    {
                        // setFBAssetId looks the row up again by PaymentID alone. When no asset ID
                        // is found it sets isActive to 0, so an activation request can end with
                        // the row inactive.
                        setFBAssetId(x.PaymentID);
                    }

                    // Re-reading the row gives the message the symbol and the isActive value as
                    // they stand after setFBAssetId, so the reply may say "non activate" for an
                    // activation request.
                    var y = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.CompanyID == cid && p.MerchantID == x.MerchantID && p.PaymentID == x.PaymentID).FirstOrDefault();

                    op.Status = "success";

                    // An isActive of 1 reports activation; any other value reports deactivation.
                    if (y.isActive == 1)
                    {
                        op.Message = "Success activate payment : " + y.Symbol;
                    }
                    else
                    {
                        op.Message = "Success non activate payment : " + y.Symbol;
                    }
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "Payment ID is not found";
                }
                #endregion
            }
            catch (Exception e)
            {
                this.op.Message = e.Message;
                this.op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Fills FireblocksAssetID on the first row with this PaymentID from the matching coin or
        /// token table, saving in each branch. When no source row is found, or Type is none of
        /// BEP20, ERC20, TRC20 or SOL, it sets isActive to 0 instead. If no row has this PaymentID,
        /// reading x throws, and the error reaches setPaymentStatus's catch.
        /// </summary>
        private void setFBAssetId(string id)
        {
            var x = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.PaymentID == id).FirstOrDefault();

            // Base coins take the ID from tblM_Coin by CoinID, with no active or non-null filter,
            // so a coin whose FireblocksID is null copies null and the row stays active.
            if(x.isToken == 0) //Basecoin
            {
                var d = db.tblM_Coin.Where(p => p.CoinID == x.CoinID).FirstOrDefault();
                if(d != null)
                {
                    x.FireblocksAssetID = d.FireblocksID;
                }
                else
                {
                    x.isActive = 0;
                }
                db.SaveChanges();
            }
            else
            {
                // A token lookup needs a row in the network's token table that is active, has a
                // non-null FireblocksID and has the same TokenID. Type picks the table; for
                // example, "ERC20" reads tblM_Coin_ETH_Token.
                string tokenid = x.TokenID;
                if (x.Type == "BEP20")
                {
                    var d = db.tblM_Coin_BSC_Token.Where(p => p.isActive == 1 && p.FireblocksID != null && p.TokenID == tokenid).FirstOrDefault();
                    if(d != null)
                    {
                        x.FireblocksAssetID = d.FireblocksID;
                    }
                    else
                    {
                        x.isActive = 0;
                    }
                    db.SaveChanges();
                }
                else if (x.Type == "ERC20")
                {
                    var d = db.tblM_Coin_ETH_Token.Where(p => p.isActive == 1 && p.FireblocksID != null && p.TokenID == tokenid).FirstOrDefault();
                    if(d != null)
                    {
                        x.FireblocksAssetID = d.FireblocksID;
                    }
                    else
                    {
                        x.isActive = 0;
                    }
                    db.SaveChanges();
                }
                else if (x.Type == "TRC20")
                {
                    var d = db.tblM_Coin_TRON_Token.Where(p => p.isActive == 1 && p.FireblocksID != null && p.TokenID == tokenid).FirstOrDefault();
                    if(d != null)
                    {
                        x.FireblocksAssetID = d.FireblocksID;
                    }
                    else
                    {
                        x.isActive = 0;
                    }
                    db.SaveChanges();
                }
                else if (x.Type == "SOL")
                {
                    var d = db.tblM_Coin_SOL_Token.Where(p => p.isActive == 1 && p.FireblocksID != null && p.TokenID == tokenid).FirstOrDefault();
                    if(d != null)
                    {
                        x.FireblocksAssetID = d.FireblocksID;
                    }
                    else
                    {
                        x.isActive = 0;
                    }
                    db.SaveChanges();
                }
                else //Non Active
                {
                    x.isActive = 0;
                    db.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Selects rows the same way as getPaymentAvailabilityFilter and sets isActive to 1 on
        /// each, without the asset lookup that setPaymentStatus runs.
        /// </summary>
        public OutputModel setPaymentStatusAllActive(string em, PaymentAvailabilityFilterModel fil)
        {
            try
            {
                string uid = getUserId(em);
                string cid = getCompanyId(em);

                #region Get Payment Availability
                var y = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.CompanyID == cid && p.MerchantID == fil.MerchantID).OrderBy(p => p.DateCreated).ToList();

                if (fil.isToken)
                {
                    y = y.Where(p => p.isToken == 1 && p.CoinID == fil.CoinID).ToList();

                    // SaveChanges runs once per row, so each row is committed on its own. If a
                    // save throws midway, rows already saved stay active while the result reports
                    // "error". An empty selection saves nothing and still reports success.
                    for (int a = 0; a < y.Count; a++)
                    {
                        y[a].isActive = 1;
                        this.db.SaveChanges();
                    }
                }
                else
                {
                    y = y.Where(p => p.isToken == 0).ToList();

                    for (int a = 0; a < y.Count; a++)
                    {
                        y[a].isActive = 1;
                        this.db.SaveChanges();
                    }
                }

                

                op.Status = "success";
                op.Message = "Success activate all coin/token on the list";

                #endregion
            }
            catch (Exception e)
            {
                this.op.Message = e.Message;
                this.op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Mirror of setPaymentStatusAllActive: sets isActive to 0 on the same selection of rows.
        /// </summary>
        public OutputModel setPaymentStatusAllNonActive(string em, PaymentAvailabilityFilterModel fil)
        {
            try
            {
                string uid = getUserId(em);
                string cid = getCompanyId(em);

                #region Get Payment Availability
                var y = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.CompanyID == cid && p.MerchantID == fil.MerchantID).OrderBy(p => p.DateCreated).ToList();

                if (fil.isToken)
                {
                    y = y.Where(p => p.isToken == 1 && p.CoinID == fil.CoinID).ToList();

                    for (int a = 0; a < y.Count; a++)
                    {
                        y[a].isActive = 0;
                        this.db.SaveChanges();
                    }
                }
                else
                {
                    y = y.Where(p => p.isToken == 0).ToList();

                    // Because each row is saved on its own, a failure partway through leaves the
                    // earlier rows already inactive.
                    for (int a = 0; a < y.Count; a++)
                    {
                        y[a].isActive = 0;
                        this.db.SaveChanges();
                    }
                }

                op.Status = "success";
                op.Message = "Success set non active for all coin/token on the list";

                #endregion
            }
            catch (Exception e)
            {
                this.op.Message = e.Message;
                this.op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Replaces the merchant's CallbackURL with the given value, unchecked. Every call also
        /// issues a fresh CallbackSigningKey from a new GUID, replacing the earlier key even when
        /// the URL is unchanged.
        /// </summary>
        public OutputModel updateWebhook(string em, tblM_Company_Merchant x)
        {
            try
            {
                string uid = getUserId(em);
                string cid = getCompanyId(em);

                #region Update Webhook

                var y = db.tblM_Company_Merchant.Where(p => p.CompanyID == cid && p.MerchantID == x.MerchantID).FirstOrDefault();

                if (y != null)
                {
                    y.CallbackURL = x.CallbackURL;

                    y.CallbackSigningKey = Guid.NewGuid().ToString();

                    // DateTime.Now stamps the server's local time.
                    y.DateUpdated = DateTime.Now;
                    db.SaveChanges();

                    op.Status = "success";
                    op.Message = "Success update webhook URL";
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "Merchant is not found";
                }

                #endregion
            }
            catch (Exception e)
            {
                this.op.Message = e.Message;
                this.op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Returns the whole merchant row as JSON, but only when CallbackURL is set. A missing
        /// merchant and a missing URL give different "failed" messages.
        /// </summary>
        public OutputModel getWebhook(string em, tblM_Company_Merchant x)
        {
            try
            {
                string uid = getUserId(em);
                string cid = getCompanyId(em);

                #region Get Webhook

                var y = db.tblM_Company_Merchant.Where(p => p.CompanyID == cid && p.MerchantID == x.MerchantID).FirstOrDefault();

                if (y != null)
                {
                    if (y.CallbackURL != null)
                    {
                        op.Status = "success";
                        op.Message = "Success get webhook URL";
                        op.Data = JsonConvert.SerializeObject(y);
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

                #endregion
            }
            catch (Exception e)
            {
                this.op.Message = e.Message;
                this.op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Reads from the view vw_Company_API. A row whose APIKey is null, as deleteAPIKey leaves
        /// it, is reported the same way as a missing row.
        /// </summary>
        public OutputModel getAPIKey(string em, tblM_Company_API x)
        {
            try
            {
                string uid = getUserId(em);
                string cid = getCompanyId(em);

                #region Get API Key
                var y = db.vw_Company_API.Where(p => p.CompanyID == cid && p.MerchantID == x.MerchantID).FirstOrDefault();

                if (y == null)
                {
                    op.Status = "failed";
                    op.Message = "API Key is not found";

                    return op;
                }

                if (y.APIKey == null)
                {
                    op.Status = "failed";
                    op.Message = "API Key is not found";

                    return op;
                }

                op.Status = "success";
                op.Message = "Success get API Key";
                op.Data = JsonConvert.SerializeObject(y);

                #endregion
            }
            catch (Exception e)
            {
                this.op.Message = e.Message;
                this.op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// First step of key generation: stores a new unverified OTP row for the user and merchant,
        /// valid for 30 minutes, emails the code to the user, and returns the OTPID in Data. The
        /// code itself is never put in the result.
        /// </summary>
        public OutputModel generateAPIKeyOTP(string em, tblM_Company_API x)
        {
            try
            {
                string uid = getUserId(em);
                string cid = getCompanyId(em);

                #region Generate OTP
                var y = db.tblM_Company_API.Where(p => p.CompanyID == cid && p.MerchantID == x.MerchantID).FirstOrDefault();

                tblH_User_OTP z = new tblH_User_OTP();

                z.OTPID = Guid.NewGuid().ToString();
                z.UserID = uid;
                z.MerchantID = x.MerchantID;
                z.Name = "Generate API Key";
                z.Code = Common.getOTPCode();
                z.DateCreated = DateTime.Now;
                // DateCreated is set just above, so Value cannot be null here; a code created at
                // 10:00 expires at 10:30.
                z.DateExpired = z.DateCreated.Value.AddMinutes(30);
                z.isVerify = 0;

                this.db.tblH_User_OTP.Add(z);
                // The OTP is saved before the email is sent, so if sending throws, the row exists
                // but the result is "error".
                this.db.SaveChanges();

                var a = db.tblM_User.Where(p => p.UserID == z.UserID).FirstOrDefault();

                NotificationService.sendEmailOTP(a.Email, a.FirstName + " " + a.LastName, z.Code);

                op.Status = "success";
                op.Message = "Success generate OTP";
                op.Data = z.OTPID;

                #endregion
            }
            catch (Exception e)
            {
                this.op.Message = e.Message;
                this.op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Second step: checks x.Code against the caller's newest unexpired, unverified OTP for
        /// this merchant and marks it verified. It then creates or overwrites the merchant's API
        /// key and secret. x.OTPID is not read; the OTP is chosen by user, merchant and expiry.
        /// </summary>
        public OutputModel generateAPIKey(string em, tblH_User_OTP x)
        {
            try
            {
                string uid = getUserId(em);
                string cid = getCompanyId(em);

                #region Generate API Key
                // Captured once so that the expiry test compares against one fixed instant.
                DateTime now = DateTime.Now;
                // Only the most recent pending OTP is checked, so an older unexpired code is
                // rejected as wrong once a newer one exists. Name is not part of the filter, so
                // rows from both generateAPIKeyOTP and deleteAPIKeyOTP match here.
                var y = db.tblH_User_OTP.Where(p => p.isVerify == 0 && p.MerchantID == x.MerchantID && p.UserID == uid && p.DateExpired > now).OrderByDescending(p => p.DateCreated).FirstOrDefault();

                if (y == null)
                {
                    op.Status = "failed";
                    op.Message = "OTP Session is not found. Please re-click 'generate key' button";

                    return op;
                }

                // A wrong code leaves the OTP unverified, so the user can try again until it
                // expires.
                if (y.Code != x.Code)
                {
                    op.Status = "failed";
                    op.Message = "Your OTP is wrong";

                    return op;
                }

                // The verification is saved before the key is written, so a later failure still
                // spends the OTP and a new one must be requested.
                y.isVerify = 1;

                db.SaveChanges();

                var o = db.tblM_Company_API.Where(p => p.CompanyID == cid && p.MerchantID == x.MerchantID).FirstOrDefault();

                if (o == null)
                {
                    tblM_Company_API z = new tblM_Company_API();

                    z.CompanyID = cid;
                    z.CreatedBy = uid;
                    z.MerchantID = x.MerchantID;

                    #region Generate Data
                    // Guid.ToString() gives hex groups of 8-4-4-4-12 characters. Joining the five
                    // parts drops the hyphens, so the API key is 32 hex characters.
                    string[] keyParts = Guid.NewGuid().ToString().Split('-');

                    z.APIKey = "";

                    foreach (var part in keyParts)
                    {
                        z.APIKey = z.APIKey + part;
                    }

                    // Two GUIDs joined the same way give a 64-character hex secret, which is
                    // passed through Secure.EncryptDB before it is stored.
                    string[] secretPartsFirst = Guid.NewGuid().ToString().Split('-');
                    string[] secretPartsSecond = Guid.NewGuid().ToString().Split('-');

                    z.SecretKey = "";

                    foreach (var part in secretPartsFirst)
                    {
                        z.SecretKey = z.SecretKey + part;
                    }

                    foreach (var part in secretPartsSecond)
                    {
                        z.SecretKey = z.SecretKey + part;
                    }

                    z.SecretKey = Secure.EncryptDB(z.SecretKey);
                    #endregion

                    z.DateCreated = DateTime.Now;
                    z.isActive = 1;

                    #region Insert to Database
                    this.db.tblM_Company_API.Add(z);
                    this.db.SaveChanges();
                    #endregion


                    op.Status = "success";
                    op.Message = "Success generate API Key";
                    // The serialized row carries SecretKey as returned by Secure.EncryptDB, not
                    // the 64-character value built above.
                    op.Data = JsonConvert.SerializeObject(z);
                }
                else
                {
                    // An existing row, including one cleared by deleteAPIKey, gets a new key and
                    // secret built the same way and is reactivated. It keeps its CreatedBy and
                    // DateCreated, and only DateUpdated changes.
                    string[] keyParts = Guid.NewGuid().ToString().Split('-');

                    o.APIKey = "";

                    foreach (var part in keyParts)
                    {
                        o.APIKey = o.APIKey + part;
                    }

                    string[] secretPartsFirst = Guid.NewGuid().ToString().Split('-');
                    string[] secretPartsSecond = Guid.NewGuid().ToString().Split('-');

                    o.SecretKey = "";

                    foreach (var part in secretPartsFirst)
                    {
                        o.SecretKey = o.SecretKey + part;
                    }

                    foreach (var part in secretPartsSecond)
                    {
                        o.SecretKey = o.SecretKey + part;
                    }

                    o.SecretKey = Secure.EncryptDB(o.SecretKey);

                    o.DateUpdated = DateTime.Now;
                    o.isActive = 1;

                    this.db.SaveChanges();

                    op.Status = "success";
                    op.Message = "Success generate API Key";
                    op.Data = JsonConvert.SerializeObject(o);
                }


                #endregion
            }
            catch (Exception e)
            {
                this.op.Message = e.Message;
                this.op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Same as generateAPIKeyOTP except that Name is "Delete API Key"; deleteAPIKey checks the
        /// code.
        /// </summary>
        public OutputModel deleteAPIKeyOTP(string em, tblM_Company_API x)
        {
            try
            {
                string uid = getUserId(em);
                string cid = getCompanyId(em);

                #region Generate OTP
                var y = db.tblM_Company_API.Where(p => p.CompanyID == cid && p.MerchantID == x.MerchantID).FirstOrDefault();

                tblH_User_OTP z = new tblH_User_OTP();

                z.OTPID = Guid.NewGuid().ToString();
                z.UserID = uid;
                z.MerchantID = x.MerchantID;
                z.Name = "Delete API Key";
                z.Code = Common.getOTPCode();
                z.DateCreated = DateTime.Now;
                z.DateExpired = z.DateCreated.Value.AddMinutes(30);
                z.isVerify = 0;

                this.db.tblH_User_OTP.Add(z);
                this.db.SaveChanges();

                var a = db.tblM_User.Where(p => p.UserID == z.UserID).FirstOrDefault();

                NotificationService.sendEmailOTP(a.Email, a.FirstName + " " + a.LastName, z.Code);

                op.Status = "success";
                op.Message = "Success generate OTP";
                op.Data = z.OTPID;

                #endregion
            }
            catch (Exception e)
            {
                this.op.Message = e.Message;
                this.op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Verifies the OTP exactly as generateAPIKey does, then nulls APIKey and SecretKey on the
        /// merchant's API row. The row and its isActive value stay, so getAPIKey then reports the
        /// key as not found and generateAPIKey can refill the row.
        /// </summary>
        public OutputModel deleteAPIKey(string em, tblH_User_OTP x)
        {
            try
            {
                string uid = getUserId(em);
                string cid = getCompanyId(em);

                #region Delete API Key
                DateTime now = DateTime.Now;
                var y = db.tblH_User_OTP.Where(p => p.isVerify == 0 && p.MerchantID == x.MerchantID && p.UserID == uid && p.DateExpired > now).OrderByDescending(p => p.DateCreated).FirstOrDefault();

                if (y == null)
                {
                    op.Status = "failed";
                    op.Message = "OTP Session is not found. Please re-click 'generate key' button";

                    return op;
                }

                if (y.Code != x.Code)
                {
                    op.Status = "failed";
                    op.Message = "Your OTP is wrong";

                    return op;
                }

                y.isVerify = 1;

                db.SaveChanges();

                var o = db.tblM_Company_API.Where(p => p.CompanyID == cid && p.MerchantID == x.MerchantID).FirstOrDefault();

                // When there is no API row at all, the OTP has already been spent by the save
                // above, and the result is "failed".
                if (o == null)
                {
                    op.Status = "failed";
                    op.Message = "API Key was deleted";

                    return op;
                }
                else
                {
                    o.APIKey = null;
                    o.SecretKey = null;
                    o.DateUpdated = DateTime.Now;

                    this.db.SaveChanges();

                    op.Status = "success";
                    op.Message = "Success delete API Key";
                }


                #endregion
            }
            catch (Exception e)
            {
                this.op.Message = e.Message;
                this.op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Uses the same row selection as getPaymentAvailabilityFilter, including the in-memory
        /// isToken and CoinID split; only the message differs. The returned rows are whole, so they
        /// carry TransferThreshold.
        /// </summary>
        public OutputModel getTransferThresholdFilter(string em, PaymentAvailabilityFilterModel fil)
        {
            try
            {
                string uid = getUserId(em);
                string cid = getCompanyId(em);

                #region Get Transfer Threshold
                var y = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.CompanyID == cid && p.MerchantID == fil.MerchantID).OrderBy(p => p.DateCreated).ToList();

                if (fil.isToken)
                {
                    y = y.Where(p => p.isToken == 1 && p.CoinID == fil.CoinID).ToList();
                }
                else
                {
                    y = y.Where(p => p.isToken == 0).ToList();
                }

                op.Status = "success";
                op.Message = "Success get transfer threshold list";
                op.Data = JsonConvert.SerializeObject(y);

                #endregion
            }
            catch (Exception e)
            {
                this.op.Message = e.Message;
                this.op.Status = "error";
            }
            return op;
        }

        /// <summary>
        /// Copies x.TransferThreshold onto the matching row without any range check, and echoes the
        /// symbol and new value in the message.
        /// </summary>
        public OutputModel setTransferThreshold(string em, tblM_Company_Merchant_Payment_Availability x)
        {
            try
            {
                string uid = getUserId(em);
                string cid = getCompanyId(em);

                #region get payment
                var z = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.CompanyID == cid && p.MerchantID == x.MerchantID && p.PaymentID == x.PaymentID).FirstOrDefault();

                if (z != null)
                {
                    z.TransferThreshold = x.TransferThreshold;

                    db.SaveChanges();

                    op.Status = "success";
                    op.Message = "Success update transfer threshold : " + z.Symbol + " " + z.TransferThreshold;
                }
                else
                {
                    op.Status = "failed";
                    op.Message = "Payment ID is not found";
                }


                #endregion
            }
            catch (Exception e)
            {
                this.op.Message = e.Message;
                this.op.Status = "error";
            }
            return op;
        }
    }
}
