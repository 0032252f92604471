/*
 * Answers a merchant's balance queries made with an API key: a filtered list of balances and the
 * history of one balance. Both methods resolve merchant and company from the key, check their
 * input, and read through the shared db context. They return the op field with a status and the
 * matching rows as JSON in Data.
 */
using Newtonsoft.Json;
using PribeTec.INT.Model;
using PribeTec.INT.Model.Service;
using System;
using System.Linq;

namespace PribeTec.INT.Script.Service.API.v1
{
    public class BalanceV1Service : IBalanceV1Service
    {
        DBEntities db = new DBEntities(KeyModel.DB_CONNECTION_STRING);
        OutputModel op = new OutputModel();
        private string getMerchantId(string key)
        {
            return db.tblM_Company_API.Where(p => p.APIKey != null && p.APIKey == key).FirstOrDefault().MerchantID;
        }
        private string getCompanyId(string key)
        {
            return db.tblM_Company_API.Where(p => p.APIKey != null && p.APIKey == key).FirstOrDefault().CompanyID;
        }
        public void viewBalanceModel(tblM_Company_Merchant_Balance x)
        {
        }
        /// <summary>
        /// With isToken true, only rows flagged 1 for the given CoinID are kept. With false, only
        /// rows flagged exactly 0 are kept, so rows with a null isToken appear in neither list.
        /// Rows come oldest first.
        /// </summary>
        public OutputModel getBalanceFilter(string em, BalanceFilterModel fil)
        {
            try
            {
                var mId = getMerchantId(em);
                var cId = getCompanyId(em);

                if (fil == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }

                if (fil.isToken)
                {
                    if (fil.CoinID == null || fil.CoinID == "")
                    {
                        op.Status = "failed";
                        op.Message = "if isToken is true, COinID parameter cannot be null";
                        return op;
                    }
                }

               var list = db.vw_Company_Merchant_Balance.Where(p => p.CompanyID == cId && p.MerchantID == mId).OrderBy(p=>p.DateCreated).ToList();

                if (fil.isToken)
                {
                    list = list.Where(p => p.isToken.GetValueOrDefault() == 1 && p.CoinID == fil.CoinID).ToList();
                }
                else
                {
                    list = list.Where(p => p.isToken == 0).ToList();
                }

                op.Status = "success";
                op.Message = "Success get balance list";
                op.Data = JsonConvert.SerializeObject(list);
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }
        public OutputModel getbalanceStatement(string em, tblH_User_Merchant_Balance fil)
        {
            try
            {
                var mId = getMerchantId(em);
                var cId = getCompanyId(em);

                if (fil == null)
                {
                    op.Status = "failed";
                    op.Message = "No valid parameters found";
                    return op;
                }

                if(fil.BalanceID == null || fil.BalanceID == "")
                {
                    op.Status = "failed";
                    op.Message = "BalanceID parameter cannot be null";
                    return op;
                }

                // Checks that the balance belongs to this merchant and company. The result is
                // captured into the history query, so a balance owned elsewhere gives an empty
                // list with success status rather than a failure.
                var isMerchantBalance = db.vw_Company_Merchant_Balance.Any(b => b.CompanyID == cId && b.MerchantID == mId && b.BalanceID == fil.BalanceID);

                // History rows are matched on CompanyID and BalanceID and returned newest first.
                var list = db.tblH_User_Merchant_Balance.Where(p => isMerchantBalance && p.CompanyID == cId && p.BalanceID == fil.BalanceID).OrderByDescending(p => p.CreatedDate).ToList();

                op.Status = "success";
                op.Message = "Success get balance list";
                op.Data = JsonConvert.SerializeObject(list);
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
