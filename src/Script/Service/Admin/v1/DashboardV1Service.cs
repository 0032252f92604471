/*
 * Supplies the admin dashboard with the latest open transactions and with address counts, a
 * completed-transaction count and per-coin completed totals. Like the company service, it keeps
 * one DBEntities context and one OutputModel op as fields; each method fills op's Status, Message
 * and Data and returns it, and an exception becomes an "error" status carrying its message.
 */
using Newtonsoft.Json;
using PribeTec.INT.Model;
using PribeTec.INT.Model.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace PribeTec.INT.Script.Service.Admin.v1
{
    public class DashboardV1Service : IDashboardV1Service
    {
        DBEntities db = new DBEntities(Model.KeyModel.DB_CONNECTION_STRING);
        OutputModel op = new OutputModel();

        private string getAdminId(string em)
        {
            // When no admin has the email, FirstOrDefault returns null and reading AdminID throws;
            // the caller's catch reports it as "error".
            return db.tblM_Admin.Where(p => p.Email == em).FirstOrDefault().AdminID;
        }

        public void viewTransaction(vw_Transaction r)
        {

        }

        public OutputModel get10ActiveTransaction(string em, TransactionFilterModel fil)
        {
            try
            {
                string aid = getAdminId(em);

                // Takes the ten most recently created transactions that are active and still in
                // "created" status.
                List<vw_Transaction> li = db.vw_Transaction.Where(p => p.isActive == 1 && p.Status =="created").OrderByDescending(p=>p.DateCreated).Take(10).ToList();

                // An empty result is reported as "failed" with no Data set, rather than as an
                // empty JSON list.
                if (li.Count != 0)
                {
                    op.Message = "Success get transaction list";
                    op.Data = JsonConvert.SerializeObject(li, new JsonSerializerSettings()
                    {
                        Formatting = Formatting.None
                    });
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

        public void viewDashboardData(DashboardAdminModel r)
        {
        }

        /// <summary>
        /// Takes no email, so unlike get10ActiveTransaction it does no admin lookup.
        /// </summary>
        public OutputModel getDashboardData()
        {
            try
            {
                DashboardAdminModel d = new DashboardAdminModel();

                d.StaticAddressCount = 0;
                d.StaticAddressCount = db.tblM_Address_Static.Where(p => p.isActive == 1).Count();

                d.DynamicAddressInUsed = 0;
                // Each count is its own query; a dynamic address flagged both in use and frozen is
                // counted in both figures.
                d.DynamicAddressInUsed = db.tblM_Address_Dynamic.Where(p => p.isInUse == 1).Count();

                d.DynamicAddressInFreeze = 0;
                d.DynamicAddressInFreeze = db.tblM_Address_Dynamic.Where(p => p.isFreeze == 1).Count();

                d.TransactionCompleted = 0;
                d.TransactionCompleted = db.tblT_Transaction.Where(p => p.Status == "completed").Count();

                // Completed BTC rows are loaded and summed in memory; amounts 0.5, 1.2 and 0.3
                // give BTC = 2.0. A row with a null Amount makes .Value throw, and the whole call
                // ends as "error".
                List<tblT_Transaction> li= db.tblT_Transaction.Where(p => p.Symbol == "BTC" && p.Status=="completed").ToList();

                d.BTC = 0;
                for(int x = 0; x < li.Count; x++)
                {
                    d.BTC =d.BTC+ li[x].Amount.Value;
                }

                // The same list variable is reloaded with completed USDT rows, which are summed
                // the same way.
                li = db.tblT_Transaction.Where(p => p.Symbol == "USDT" && p.Status == "completed").ToList();

                d.USDT = 0;
                for (int x = 0; x < li.Count; x++)
                {
                    d.USDT = d.USDT + li[x].Amount.Value;
                }

                op.Message = "Success get dashboard data";
                op.Data = JsonConvert.SerializeObject(d, new JsonSerializerSettings()
                {
                    Formatting = Formatting.None
                });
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
