using Newtonsoft.Json;
using PribeTec.INT.Model.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace PribeTec.INT.Script.Service.Admin.v1
{
    /// <summary>
    /// Admin service for the time and default commission settings, the coins and tokens on offer
    /// and the merchants' commissions.
    /// </summary>
    public class SettingV1Service : ISettingV1Service
    {
        DBEntities db = new DBEntities(Model.KeyModel.DB_CONNECTION_STRING);
        OutputModel op = new OutputModel();

        /// <summary>
        /// The token table of each network, as API MasterV1Service.getToken picks it.
        /// </summary>
        static readonly Dictionary<string, Type> tokenTables = new Dictionary<string, Type>
        {
            { "ERC20", typeof(tblM_Coin_ETH_Token) }, { "BEP20", typeof(tblM_Coin_BSC_Token) }, { "TRC20", typeof(tblM_Coin_TRON_Token) },
            { "SOL", typeof(tblM_Coin_SOL_Token) }, { "CARDANO", typeof(tblM_Coin_CARDANO_Token) }, { "POLYGON", typeof(tblM_Coin_POLYGON_Token) }
        };

        /// <summary>
        /// Throws NullReferenceException when no admin has this email, as
        /// CompanyV1Service.getAdminId does.
        /// </summary>
        private string getAdminId(string em)
        {
            return db.tblM_Admin.Where(p => p.Email == em).FirstOrDefault().AdminID;
        }

        /// <summary>
        /// Runs one operation and reports what it throws as an error status.
        /// </summary>
        private OutputModel run(Action a)
        {
            try
            {
                a();
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }

        private void result(string status, string message, object data)
        {
            op.Status = status;
            op.Message = message;
            op.Data = JsonConvert.SerializeObject(data);
        }

        /// <summary>
        /// Reads one tblM_Setting_Time row or, when x is given, sets its Value first.
        /// </summary>
        private OutputModel time(Expression<Func<tblM_Setting_Time, bool>> row, tblM_Setting_Time x)
        {
            return run(() =>
            {
                var t = db.tblM_Setting_Time.Where(row).FirstOrDefault();
                if (x != null)
                {
                    t.Value = x.Value;
                    db.SaveChanges();
                }
                result("success", (x == null ? "Success get setting " : "Success update setting ") + t.Name, t);
            });
        }

        public OutputModel getSettingFreezingTime()
        {
            return time(p => p.ID == 1, null);
        }

        public OutputModel updateSettingFreezingTime(tblM_Setting_Time x)
        {
            return time(p => p.ID == 1, x);
        }

        public OutputModel getSettingTransactionTime()
        {
            return time(p => p.Name == "Dynamic Address Transaction Time", null);
        }

        public OutputModel updateSettingTransactionTime(tblM_Setting_Time x)
        {
            return time(p => p.Name == "Dynamic Address Transaction Time", x);
        }

        public OutputModel getDefaultCommission()
        {
            return time(p => p.ID == 3, null);
        }

        public OutputModel updateDefaultCommission(tblM_Setting_Time x)
        {
            return time(p => p.ID == 3, x);
        }

        /// <summary>
        /// Sets isActive on the given coin or token rows. isActive must be 0 or 1, as in API
        /// SettingV1Service.setPaymentStatus, and no row is "failed".
        /// </summary>
        private OutputModel setActive(string em, Func<IEnumerable<object>> rows, int? active, string name)
        {
            return run(() =>
            {
                getAdminId(em);
                if (active != 0 && active != 1)
                {
                    result("failed", "isActive parameter should be 0 (not active) or 1 (active)", null);
                    return;
                }
                var li = rows().ToList();
                li.ForEach(r => r.GetType().GetProperty("isActive").SetValue(r, active));
                db.SaveChanges();
                result(li.Count > 0 ? "success" : "failed", li.Count > 0 ? "Success set " + name + " status" : name + " is not found", li);
            });
        }

        /// <summary>
        /// The tokens of a network (any case), or none for an unknown network.
        /// </summary>
        private IEnumerable<object> tokens(string ne)
        {
            Type t;
            return tokenTables.TryGetValue(ne.ToUpper(), out t) ? Enumerable.Cast<object>(db.Set(t)).ToList() : new List<object>();
        }

        public OutputModel getCoin(string em)
        {
            return run(() =>
            {
                getAdminId(em);
                result("success", "Success get coin list", db.tblM_Coin.ToList());
            });
        }

        public OutputModel setCoinStatus(string em, tblM_Coin x)
        {
            return setActive(em, () => db.tblM_Coin.Where(p => p.CoinID == x.CoinID), x.isActive, "Coin");
        }

        public OutputModel setCoinStatusAllActive(string em)
        {
            return setActive(em, () => db.tblM_Coin, 1, "Coin");
        }

        public OutputModel setCoinStatusAllNotActive(string em)
        {
            return setActive(em, () => db.tblM_Coin, 0, "Coin");
        }

        /// <summary>
        /// As API SettingV1Service.getNetwork, which uses key only to reject an unknown partner.
        /// </summary>
        public OutputModel getNetwork(string key)
        {
            return run(() => result("success", "Success get network list", db.tblM_Coin.Where(p => p.Network != null).ToList()));
        }

        /// <summary>
        /// Lists the tokens of the network ne, inactive ones included.
        /// </summary>
        public OutputModel getToken(string em, string ne)
        {
            return run(() =>
            {
                getAdminId(em);
                var li = tokens(ne).ToList();
                result(li.Count > 0 ? "success" : "failed", li.Count > 0 ? "Success get token list" : "No token available", li);
            });
        }

        /// <summary>
        /// The token table is picked by x.Type, the network, and the token by x.TokenID.
        /// </summary>
        public OutputModel setTokenStatus(string em, tblM_Coin_ETH_Token x)
        {
            return setActive(em, () => tokens(x.Type).Where(t => (string)t.GetType().GetProperty("TokenID").GetValue(t) == x.TokenID), x.isActive, "Token");
        }

        public OutputModel setTokenStatusAllActive(string em, string ne)
        {
            return setActive(em, () => tokens(ne), 1, "Token");
        }

        public OutputModel setTokenStatusAllNotActive(string em, string ne)
        {
            return setActive(em, () => tokens(ne), 0, "Token");
        }

        public void vwCommission(vw_Company_Merchant_Commission rr)
        {
        }

        /// <summary>
        /// Only fil.MerchantID is read; "all" lists the commission of every merchant.
        /// </summary>
        public OutputModel getCompanyCommissionFilter(string em, TransactionFilterModel fil)
        {
            return run(() =>
            {
                getAdminId(em);
                result("success", "Success get commission list", db.vw_Company_Merchant_Commission.Where(p => fil.MerchantID == "all" || p.MerchantID == fil.MerchantID).OrderBy(p => p.MerchantName).ToList());
            });
        }

        /// <summary>
        /// x is the CommisionID.
        /// </summary>
        public OutputModel getCompanyCommissionDetail(string em, string x)
        {
            return run(() =>
            {
                getAdminId(em);
                var c = db.vw_Company_Merchant_Commission.Where(p => p.CommisionID == x).FirstOrDefault();
                result(c != null ? "success" : "failed", c != null ? "Success get commission" : "Commission is not found", c);
            });
        }

        /// <summary>
        /// Sets the Commission of the row x.CommisionID and keeps the row before and after in
        /// tblH_Company_Merchant_Commission with the admin.
        /// </summary>
        public OutputModel updateCompanyCommission(string em, tblM_Company_Merchant_Commission x)
        {
            return run(() =>
            {
                string aid = getAdminId(em);
                var c = db.tblM_Company_Merchant_Commission.Where(p => p.CommisionID == x.CommisionID).FirstOrDefault();
                if (c == null)
                {
                    result("failed", "Commission is not found", null);
                    return;
                }
                string before = JsonConvert.SerializeObject(c);
                c.Commission = x.Commission;
                db.tblH_Company_Merchant_Commission.Add(new tblH_Company_Merchant_Commission { CommissionID = c.CommisionID, PayloadBefore = before, PayloadAfter = JsonConvert.SerializeObject(c), DateUpdated = DateTime.Now, UpdatedBy = aid });
                db.SaveChanges();
                result("success", "Success update commission", c);
            });
        }

        public void vwhCommission(vwh_Company_Merchant_Commission rr)
        {
        }

        /// <summary>
        /// id is the CommisionID; newest change first.
        /// </summary>
        public OutputModel getCompanyCommissionHistory(string em, string id)
        {
            return run(() =>
            {
                getAdminId(em);
                result("success", "Success get commission history", db.vwh_Company_Merchant_Commission.Where(p => p.CommissionID == id).OrderByDescending(p => p.DateUpdated).ToList());
            });
        }
    }
}
