/*
 * Serves admin reads and deletes over companies, their merchants and merchant balances. Every
 * method shares one DBEntities context and one OutputModel op, both held as fields. Each method
 * runs a query, serializes the result to compact JSON into op.Data and sets Status to "success",
 * or on any exception copies the exception message and sets Status to "error". "failed" is used
 * only for business-rule refusals in deleteCompany. Data is written only on success paths, so a
 * refused or failed call leaves op.Data as an earlier call on the same instance set it.
 */
using Newtonsoft.Json;
using PribeTec.INT.Model.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace PribeTec.INT.Script.Service.Admin.v1
{
    public class CompanyV1Service : ICompanyV1Service
    {
        /// <summary>
        /// One context per service instance; the entities deleteCompany loads stay tracked by it,
        /// so the changes made to them are written by this same context's SaveChanges.
        /// </summary>
        DBEntities db = new DBEntities(Model.KeyModel.DB_CONNECTION_STRING);
        OutputModel op = new OutputModel();

        private string getAdminId(string em)
        {
            // If no admin has this email, FirstOrDefault gives null and reading AdminID throws
            // NullReferenceException, which each caller's catch turns into an "error" result
            // carrying that message.
            return db.tblM_Admin.Where(p => p.Email == em).FirstOrDefault().AdminID;
        }

        public void viewCompany(vw_Company r)
        {

        }

        public OutputModel getCompany(string em)
        {
            try
            {
                // Resolving the admin here makes an unknown email end in the error branch before
                // any company is read.
                string aid = getAdminId(em);

                // Only companies that are active, verified and not banned are listed, newest
                // DateJoin first.
                List<vw_Company> li = db.vw_Company.Where(p => p.isActive == 1 && p.isVerified == 1 && p.isBanned == 0).OrderByDescending(p => p.DateJoin).ToList();

                op.Status = "success";
                op.Message = "Success get company list";
                op.Data = JsonConvert.SerializeObject(li, new JsonSerializerSettings()
                {
                    Formatting = Formatting.None
                });
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }

        public OutputModel getCompanyDetail(string em, string cid)
        {
            try
            {
                // If several rows share the CompanyID, the one with the latest DateJoin wins; if
                // none match, data is null, Data becomes the JSON text "null" and Status is still
                // "success".
                vw_Company data = db.vw_Company.Where(p => p.CompanyID == cid).OrderByDescending(p => p.DateJoin).FirstOrDefault();

                op.Status = "success";
                op.Message = "Success get company";
                op.Data = JsonConvert.SerializeObject(data, new JsonSerializerSettings()
                {
                    Formatting = Formatting.None
                });
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }

        public OutputModel deleteCompany(string em, tblM_Company adm)
        {
            try
            {
                string aid = getAdminId(em);

                tblM_Company company = db.tblM_Company.Where(p => p.CompanyID == adm.CompanyID).FirstOrDefault();

                // A missing company and an already inactive one are refusals, reported as "failed"
                // rather than "error".
                if (company != null)
                {
                    if (company.isActive == 1)
                    {
                        // Only users still active are picked, so a retry after a partial failure
                        // skips users whose ban was already saved.
                        List<tblM_User> users=db.tblM_User.Where(p =>  p.CompanyID == adm.CompanyID && p.isActive==1).ToList();

                        for(int x = 0; x < users.Count; x++)
                        {
                            users[x].isActive = 0;
                            users[x].isBanned = 1;
                            users[x].BannedBy = aid;
                            users[x].DateBanned = DateTime.Now;

                            // Saving inside the loop commits each user's ban on its own, so bans
                            // already saved persist if a later save throws.
                            db.SaveChanges();
                        }

                        // The company is saved inactive only after every user is banned, so if a
                        // ban fails the company stays active and a retry bans the rest.
                        company.isActive = 0;
                        db.SaveChanges();

                        // The name in the message comes from the request object adm, not from the
                        // stored company row.
                        op.Message = "Success delete Company : "+ adm.Name + ", and all users in that company";
                        op.Status = "success";
                    }
                    else
                    {
                        op.Message = "Company is already deleted";
                        op.Status = "failed";
                    }
                }
                else
                {
                    op.Message = "Company is not found";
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

        public void viewMerchant(tblM_Company_Merchant x)
        {
        }

        public OutputModel getMerchant(string em,MerchantFilterModel fil)
        {
            try
            {
                // All active merchants are loaded first, newest DateCreated first, and any company
                // filter is then applied in memory.
                List<tblM_Company_Merchant> li = db.tblM_Company_Merchant.Where(p => p.isActive == 1).OrderByDescending(p => p.DateCreated).ToList();

                // "all" means no company filter; any other value is matched by equality, so an
                // unknown id gives an empty list, and Where keeps the date order.
                if (fil.CompanyID != "all")
                {
                    li=li.Where(p => p.CompanyID == fil.CompanyID).ToList();
                }

                op.Status = "success";
                op.Message = "Success get merchant list";
                op.Data = JsonConvert.SerializeObject(li, new JsonSerializerSettings()
                {
                    Formatting = Formatting.None
                });
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }

        public OutputModel getMerchantDetail(string em, string mid)
        {
            try
            {
                // No match gives null data, serialized as "null" under a "success" status.
                tblM_Company_Merchant data = db.tblM_Company_Merchant.Where(p => p.MerchantID == mid).FirstOrDefault();

                op.Status = "success";
                op.Message = "Success get merchant";
                op.Data = JsonConvert.SerializeObject(data, new JsonSerializerSettings()
                {
                    Formatting = Formatting.None
                });
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }
        
       

        public void viewBalance(vw_Company_Merchant_Balance x)
        {
        }

        public OutputModel getCompanyBalance(string em,BalanceFilterModel fil)
        {
            try
            {
                // Balances are sorted ascending, smallest first, and each later filter keeps that
                // order.
                List<vw_Company_Merchant_Balance> li = db.vw_Company_Merchant_Balance.Where(p => p.isActive==1).OrderBy(p => p.Balance).ToList();

                if (fil.CompanyID != "all")
                {
                    li=li.Where(p => p.CompanyID == fil.CompanyID).OrderBy(p=>p.Balance).ToList();

                    // The merchant filter is nested, so it applies only when a company is chosen:
                    // CompanyID "all" with MerchantID "M1" returns every company's balances.
                    if (fil.MerchantID != "all")
                    {
                        li=li.Where(p => p.MerchantID == fil.MerchantID).OrderBy(p=>p.Balance).ToList();
                    }
                }

                // isNotNull keeps only strictly positive balances; rows with zero or negative
                // Balance are dropped.
                if (fil.isNotNull)
                {
                    li=li.Where(p => p.Balance > 0).OrderBy(p=>p.Balance).ToList();
                }

                op.Status = "success";
                op.Message = "Success get balance list";
                op.Data = JsonConvert.SerializeObject(li, new JsonSerializerSettings()
                {
                    Formatting = Formatting.None
                });
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }

        public OutputModel getBalanceStatement(string em,tblH_User_Merchant_Balance fil)
        {
            try
            {
                // The filter entity only carries CompanyID, MerchantID and BalanceID; a row must
                // match all three, and rows come newest CreatedDate first.
                List<tblH_User_Merchant_Balance> li = db.tblH_User_Merchant_Balance.Where(p => p.CompanyID ==fil.CompanyID && p.MerchantID==fil.MerchantID && p.BalanceID==fil.BalanceID).OrderByDescending(p => p.CreatedDate).ToList();
               
                op.Status = "success";
                op.Message = "Success get balance statement";
                op.Data = JsonConvert.SerializeObject(li, new JsonSerializerSettings()
                {
                    Formatting = Formatting.None
                });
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
