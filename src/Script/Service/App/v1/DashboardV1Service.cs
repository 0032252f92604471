/*
 * Resolves the caller's company from an email address, then reads that company's transactions or
 * merchant balances from the database. It reports the outcome through one OutputModel holding a
 * message, a status of "success", "failed" or "error", and the result serialized as compact JSON.
 * Both the database context and the OutputModel are instance fields shared by every call on the
 * same object. Because op is never reset, any field a branch does not assign keeps whatever an
 * earlier call left in it.
 */
namespace PribeTec.INT.Script.Service.App.v1
{
    using Model;
    using Model.Service;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class DashboardV1Service : IDashboardV1Service
    {
        private DBEntities db = new DBEntities(KeyModel.DB_CONNECTION_STRING);
        private OutputModel op = new OutputModel();

        /// <summary>
        /// Takes the first user whose Email matches; with no match FirstOrDefault gives null and
        /// reading UserID throws, which the public methods' catch blocks turn into status "error".
        /// </summary>
        private string getUserId(string em)
        {
            return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().UserID;
        }

        private string getCompanyId(string em)
        {
            return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().CompanyID;
        }

        public void viewTransaction(vw_Transaction r)
        {

        }

        public OutputModel get5ActiveTransaction(string em, TransactionFilterModel fil)
        {
            try
            {
                getUserId(em);
                string cid = getCompanyId(em);
                // Newest first by DateCreated, capped at five rows; a company with three matching
                // rows gets all three, and one with none falls to the "failed" branch, which
                // leaves op.Data unchanged.
                List<vw_Transaction> data = db.vw_Transaction.Where(p => p.CompanyID == cid && p.isActive == 1 && p.Status == "created")
                    .OrderByDescending(p => p.DateCreated).Take(5).ToList();
                if (data.Count > 0)
                {
                    op.Message = "Success get transaction list";
                    op.Data = JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None);
                    op.Status = "success";
                }
                else
                {
                    op.Message = "No transaction found";
                    op.Status = "failed";
                }

            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }

            return op;
        }

        public void viewDashboardBalance(DashboardBalanceModel r)
        {

        }

        public OutputModel getBalance(string em)
        {
            try
            {
                getUserId(em);
                string cid = getCompanyId(em);
                DashboardBalanceModel data = new DashboardBalanceModel();

                // Each coin symbol maps to one property and is summed over all of the company's
                // rows with that symbol, e.g. BTC rows of 0.5 and 1.25 give Bitcoin 1.75; Balance
                // is nullable and .Value throws on a null row, ending in "error".
                List<tblM_Company_Merchant_Balance> btcBalance = db.tblM_Company_Merchant_Balance
                    .Where(p => p.CompanyID == cid && p.Symbol == "BTC").ToList();
                data.Bitcoin = 0;
                for (int i = 0; i < btcBalance.Count; i++)
                {
                    data.Bitcoin += btcBalance[i].Balance.Value;
                }

                List<tblM_Company_Merchant_Balance> ethBalance = db.tblM_Company_Merchant_Balance
                    .Where(p => p.CompanyID == cid && p.Symbol == "ETH").ToList();
                data.Ethereum = 0;
                for (int i = 0; i < ethBalance.Count; i++)
                {
                    data.Ethereum += ethBalance[i].Balance.Value;
                }

                List<tblM_Company_Merchant_Balance> trxBalance = db.tblM_Company_Merchant_Balance
                    .Where(p => p.CompanyID == cid && p.Symbol == "TRX").ToList();
                data.Tron = 0;
                for (int i = 0; i < trxBalance.Count; i++)
                {
                    data.Tron += trxBalance[i].Balance.Value;
                }

                List<tblM_Company_Merchant_Balance> maticBalance = db.tblM_Company_Merchant_Balance
                    .Where(p => p.CompanyID == cid && p.Symbol == "MATIC").ToList();
                data.Polygon = 0;
                for (int i = 0; i < maticBalance.Count; i++)
                {
                    data.Polygon += maticBalance[i].Balance.Value;
                }

                List<tblM_Company_Merchant_Balance> solBalance = db.tblM_Company_Merchant_Balance
                    .Where(p => p.CompanyID == cid && p.Symbol == "SOL").ToList();
                data.Solana = 0;
                for (int i = 0; i < solBalance.Count; i++)
                {
                    data.Solana += solBalance[i].Balance.Value;
                }

                // There is no "failed" case here: a company with no balance rows still gets
                // "success" with every total at zero.
                op.Message = "Success get balance list";
                op.Data = JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None);
                op.Status = "success";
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
