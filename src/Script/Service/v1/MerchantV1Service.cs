/*
 * Lists, reads, adds and soft-deletes merchants for the company of the user identified by an
 * e-mail address. Each public method resolves the company through getCompanyId first, so a caller
 * only ever touches merchants of its own company. Results go back in a single OutputModel field
 * that every call mutates and returns. An exception, including the null dereference when the
 * e-mail matches no user, is reported as Status "error" with the exception message.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Web;
using PribeTec.INT.Model;
using PribeTec.INT.Model.Service;
using PribeTec.Sec;

namespace PribeTec.INT.Script.Service.v1
{
    public class MerchantV1Service : IMerchantV1Service
    {
        /// <summary>
        /// One context per service instance; every query and SaveChanges of this class goes through
        /// it.
        /// </summary>
        private DBEntities db = new DBEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// The same instance is returned by every method, so a caller holding an earlier result
        /// sees it change on the next call. After an error, Data keeps whatever the previous call
        /// left.
        /// </summary>
        OutputModel op = new OutputModel();

        private string getUserId(string em)
        {
            // FirstOrDefault gives null for an unknown e-mail, and reading UserID then throws.
            // Callers rely on their catch to turn that into an "error" result.
            return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().UserID;
        }

        private string getCompanyId(string em)
        {
            return db.tblM_User.Where(p => p.Email == em).FirstOrDefault().CompanyID;
        }

        public OutputModel getMerchantFilter(string em, MerchantFilterModel fil)
        {
            try
            {
                var cid = getCompanyId(em);

                // Newest merchants come first. Filtering below happens in memory on this list,
                // after it is loaded.
                var li = db.tblM_Company_Merchant.Where(p => p.CompanyID == cid).OrderByDescending(p=>p.DateCreated).ToList();

                // Only "active" and "nonactive" narrow the list. "all", or any other value,
                // returns every merchant of the company, deleted ones included.
                if (fil.Status != "all")
                {
                    if (fil.Status == "active")
                    {
                        li = li.Where(p => p.isActive == 1).ToList();
                    }
                    else if (fil.Status == "nonactive")
                    {
                        li = li.Where(p => p.isActive == 0).ToList();
                    }
                }

                op.Status = "success";
                op.Message = "Success get merchant list";
                op.Data = JsonConvert.SerializeObject(li);
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }

            return op;
        }

        public OutputModel getMerchantDetail(string em, string mid)
        {
            try
            {
                var cid = getCompanyId(em);

                // If no merchant matches in the caller's company, mer is null and Data becomes the
                // JSON text "null", while Status is still "success".
                var mer = db.tblM_Company_Merchant.Where(p => p.MerchantID == mid && p.CompanyID == cid).OrderByDescending(p => p.DateCreated).FirstOrDefault();
                
                op.Status = "success";
                op.Message = "Success get merchant";
                op.Data = JsonConvert.SerializeObject(mer);
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }

            return op;
        }

        public OutputModel addMerchant(string em, tblM_Company_Merchant adm)
        {
            try
            {
                var usr = getUserId(em);
                var cid = getCompanyId(em);

                bool allow = true;

                // Only active merchants of the same company are checked, so a name freed by
                // deleteMerchant can be reused.
                var list = db.tblM_Company_Merchant.Where(p => p.isActive == 1 && p.CompanyID == cid).ToList();

                for(int i = 0; i < list.Count; i++)
                {
                    // Names are compared trimmed and upper-cased, so " Shop A" and "SHOP A"
                    // collide. A null MerchantName throws here and is reported as an error.
                    if(adm.MerchantName.Trim().ToUpper() == list[i].MerchantName.Trim().ToUpper())
                    {
                        allow = false;
                    }
                }

                if (allow)
                {
                    // These values are set by the server, so any ID, state, date, creator or
                    // company sent in adm is overwritten.
                    adm.MerchantID = Guid.NewGuid().ToString();
                    adm.isActive = 1;
                    adm.DateCreated = DateTime.Now;
                    adm.CreatedBy = usr;
                    adm.CompanyID = cid;

                    db.tblM_Company_Merchant.Add(adm);
                    db.SaveChanges();

                    op.Message = "Success add merchant : " + adm.MerchantName;
                    op.Data = JsonConvert.SerializeObject(adm);
                    op.Status = "success";
                }
                else
                {
                    op.Message = "Merchant with name " + adm.MerchantName + " exist";
                    op.Status = "failed";
                }
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }

            return op;
        }

        public OutputModel deleteMerchant(string em, tblM_Company_Merchant adm)
        {
            try
            {
                var cid = getCompanyId(em);

                // The lookup is scoped to the caller's company, so a MerchantID from another
                // company is reported as not found.
                var mer = db.tblM_Company_Merchant.Where(p => p.MerchantID == adm.MerchantID && p.CompanyID == cid).FirstOrDefault();

                if(mer != null)
                {
                    if(mer.isActive == 1)
                    {
                        // This is a soft delete: the row stays, with isActive 0 and a DateDeleted
                        // stamp, which getMerchantFilter's "nonactive" view then shows.
                        mer.isActive = 0;
                        mer.DateDeleted = DateTime.Now;

                        db.SaveChanges();

                        // The name in the message comes from the request, not from the stored row,
                        // so it shows whatever MerchantName the caller sent.
                        op.Message = "Success delete merchant : " + adm.MerchantName + ", and all bank accounts in that merchant";
                        op.Data = JsonConvert.SerializeObject(mer);
                        op.Status = "success";
                    }
                    else
                    {
                        op.Message = "Merchant is already deleted";
                        op.Status = "failed";
                    }
                }
                else
                {
                    op.Message = "Merchant is not found";
                    op.Status = "failed";
                }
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
