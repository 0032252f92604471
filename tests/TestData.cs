using PribeTec.INT.Model;
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PribeTec.INT.Tests
{
    /// <summary>
    /// A fresh database from the shipped SQL for the test run, and the rows a job needs before it
    /// starts: a company with a user, a merchant and a partner API key.
    /// </summary>
    public static class TestData
    {
        static TestData()
        {
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PribeTec.db"));
            Host.Program.CreateDatabase();
        }

        public static DBEntities Db()
        {
            return new DBEntities(KeyModel.DB_CONNECTION_STRING);
        }

        /// <summary>
        /// A verified user of a new company with one merchant and its API key; returns the user.
        /// </summary>
        public static tblM_User NewMerchantUser(out tblM_Company_Merchant merchant, out tblM_Company_API api)
        {
            using (DBEntities db = Db())
            {
                string cid = Guid.NewGuid().ToString();
                tblM_User u = new tblM_User { UserID = Guid.NewGuid().ToString(), CompanyID = cid, Email = Guid.NewGuid().ToString("N") + "@test.local", FirstName = "Test", LastName = "User", isActive = 1, isVerified = 1, isBanned = 0 };
                db.tblM_User.Add(u);
                merchant = new tblM_Company_Merchant { MerchantID = Guid.NewGuid().ToString(), CompanyID = cid, MerchantName = "M" + Guid.NewGuid().ToString("N"), isActive = 1, DateCreated = DateTime.Now };
                db.tblM_Company_Merchant.Add(merchant);
                api = new tblM_Company_API { APIKey = Guid.NewGuid().ToString("N"), SecretKey = "secret", CompanyID = cid, MerchantID = merchant.MerchantID, isActive = 1 };
                db.tblM_Company_API.Add(api);
                db.SaveChanges();
                return u;
            }
        }
    }
}
