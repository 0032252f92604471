/*
 * xUnit tests call the merchant service and the admin address, company and dashboard services
 * against the database that TestData.Db() opens. They seed rows straight through DBEntities and
 * read back each result's Status string and its Data JSON text. Each test builds its own keys,
 * emails and coin names from new GUIDs, so filters naming them match only its own rows even if
 * other tests' rows are present. Where a figure spans all rows, as on the dashboard, the test
 * compares it before and after its own inserts. The Admin helper supplies the admin whose email
 * the admin calls receive.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PribeTec.INT.Model.Service;
using System;
using System.Linq;
using Xunit;
using AdminAddress = PribeTec.INT.Script.Service.Admin.v1.AddressV1Service;
using AdminCompany = PribeTec.INT.Script.Service.Admin.v1.CompanyV1Service;
using AdminDashboard = PribeTec.INT.Script.Service.Admin.v1.DashboardV1Service;
using Merchant = PribeTec.INT.Script.Service.v1.MerchantV1Service;

namespace PribeTec.INT.Tests
{
    public class AdminJobTests
    {
        /// <summary>
        /// An active admin and, when asked, a company row of the given CompanyID with the given verification.
        /// </summary>
        private static tblM_Admin Admin(string cid = null, int verified = 1)
        {
            // Adds the rows and saves them before returning, so they are already stored when the
            // caller's service call looks them up; the context is disposed on return.
            using (DBEntities db = TestData.Db())
            {
                // A GUID email makes this admin the only match for a lookup by that email; the
                // flags mark it active, verified and not banned.
                tblM_Admin a = new tblM_Admin { AdminID = Guid.NewGuid().ToString(), Email = Guid.NewGuid().ToString("N") + "@admin.local", isActive = 1, isVerified = 1, isBanned = 0 };
                db.tblM_Admin.Add(a);
                // verified becomes the company's isVerified; AdminListsCompanies passes 0 to make
                // a company that getCompany should leave out.
                if (cid != null) db.tblM_Company.Add(new tblM_Company { CompanyID = cid, Name = "Co", isActive = 1, isVerified = verified, isBanned = 0, DateCreated = DateTime.Now });
                db.SaveChanges();
                return a;
            }
        }

        [Fact]
        public void MerchantUserListsMerchants()
        {
            // m belongs to the new user's company; Single fails unless the "active" filter returns
            // exactly this one merchant.
            tblM_User u = TestData.NewMerchantUser(out tblM_Company_Merchant m, out _);
            Assert.Equal(m.MerchantID, (string)JArray.Parse(new Merchant().getMerchantFilter(u.Email, new MerchantFilterModel { Status = "active" }).Data).Single()["MerchantID"]);
            Assert.Equal(m.MerchantName, (string)JObject.Parse(new Merchant().getMerchantDetail(u.Email, m.MerchantID).Data)["MerchantName"]);
            // A user of another company does not get this company's merchant.
            Assert.Equal("null", new Merchant().getMerchantDetail(TestData.NewMerchantUser(out _, out _).Email, m.MerchantID).Data);
        }

        [Fact]
        public void MerchantUserAddsAndDeletesMerchant()
        {
            tblM_User u = TestData.NewMerchantUser(out tblM_Company_Merchant m, out _);
            Merchant s = new Merchant();
            // The name differs from the existing one only by a leading space and letter case, and
            // the test expects addMerchant to refuse it.
            Assert.Equal("failed", s.addMerchant(u.Email, new tblM_Company_Merchant { MerchantName = " " + m.MerchantName.ToLower() }).Status);
            // deleteMerchant only needs MerchantID here; it is read from the Data JSON of an add
            // whose GUID-based name cannot clash.
            tblM_Company_Merchant added = new tblM_Company_Merchant { MerchantID = (string)JObject.Parse(s.addMerchant(u.Email, new tblM_Company_Merchant { MerchantName = "V" + Guid.NewGuid().ToString("N") }).Data)["MerchantID"] };
            // 2 is the user's first merchant plus the one just added.
            Assert.Equal(2, JArray.Parse(s.getMerchantFilter(u.Email, new MerchantFilterModel { Status = "active" }).Data).Count);
            Assert.Equal("success", s.deleteMerchant(u.Email, added).Status);
            // Deleting the same merchant again is expected to answer "failed", not "success".
            Assert.Equal("failed", s.deleteMerchant(u.Email, added).Status);
            // The deleted merchant is still listed, now as the only one under "nonactive", so
            // deletion is expected to deactivate the row rather than remove it.
            Assert.Equal(added.MerchantID, (string)JArray.Parse(s.getMerchantFilter(u.Email, new MerchantFilterModel { Status = "nonactive" }).Data).Single()["MerchantID"]);
        }

        [Fact]
        public void AdminListsAddresses()
        {
            // cid and coin are fresh GUID values, so the filters below match only the rows added
            // here.
            string cid = Guid.NewGuid().ToString(), coin = "C" + Guid.NewGuid().ToString("N");
            using (DBEntities db = TestData.Db())
            {
                db.tblM_Address_Static.Add(new tblM_Address_Static { AddressID = Guid.NewGuid().ToString(), CompanyID = cid, CoinID = "BTC", isActive = 1, DateCreated = DateTime.Now });
                db.tblM_Address_Static.Add(new tblM_Address_Static { AddressID = Guid.NewGuid().ToString(), CompanyID = cid, CoinID = "ETH", isActive = 1, DateCreated = DateTime.Now });
                db.tblM_Address_Dynamic.Add(new tblM_Address_Dynamic { AddressID = Guid.NewGuid().ToString(), CoinID = coin, isActive = 1, DateCreated = DateTime.Now });
                db.SaveChanges();
            }
            AdminAddress s = new AdminAddress();
            // CoinID "all" returns both static rows of the company; a named coin narrows the
            // result to the ETH row.
            Assert.Equal(2, JArray.Parse(s.getStaticAddressFilter(new AddressFilterModel { CompanyID = cid, CoinID = "all" }).Data).Count);
            Assert.Equal("ETH", (string)JArray.Parse(s.getStaticAddressFilter(new AddressFilterModel { CompanyID = cid, CoinID = "ETH" }).Data).Single()["CoinID"]);
            // The dynamic row has no CompanyID, so it is found through its unique coin alone.
            Assert.Single(JArray.Parse(s.getDynamicAddressFilter(new AddressFilterModel { CoinID = coin }).Data));
        }

        [Fact]
        public void AdminListsCompanies()
        {
            string cid = Guid.NewGuid().ToString(), unverified = Guid.NewGuid().ToString();
            // Creates an unverified company (isVerified 0), along with an admin that is not used
            // further.
            Admin(unverified, 0);
            tblM_Admin a = Admin(cid);
            AdminCompany s = new AdminCompany();
            JArray list = JArray.Parse(s.getCompany(a.Email).Data);
            Assert.Contains(list, c => (string)c["CompanyID"] == cid);
            Assert.DoesNotContain(list, c => (string)c["CompanyID"] == unverified);
            Assert.Equal(cid, (string)JObject.Parse(s.getCompanyDetail(a.Email, cid).Data)["CompanyID"]);
            // An email with no admin row is expected to give Status "error".
            Assert.Equal("error", s.getCompany("nobody@admin.local").Status);
        }

        [Fact]
        public void AdminDeletesCompanyAndBansUsers()
        {
            tblM_User u = TestData.NewMerchantUser(out _, out _);
            tblM_Admin a = Admin(u.CompanyID);
            AdminCompany s = new AdminCompany();
            Assert.Equal("success", s.deleteCompany(a.Email, new tblM_Company { CompanyID = u.CompanyID }).Status);
            // A second delete of the same company is expected to answer "failed".
            Assert.Equal("failed", s.deleteCompany(a.Email, new tblM_Company { CompanyID = u.CompanyID }).Status);
            Assert.DoesNotContain(JArray.Parse(s.getCompany(a.Email).Data), c => (string)c["CompanyID"] == u.CompanyID);
            using (DBEntities db = TestData.Db())
            {
                tblM_User banned = db.tblM_User.Single(p => p.UserID == u.UserID);
                // All three fields are compared at once as object arrays: the user is expected to
                // be inactive (0), banned (1) and banned by this admin's AdminID.
                Assert.Equal(new object[] { 0, 1, a.AdminID }, new object[] { banned.isActive, banned.isBanned, banned.BannedBy });
            }
        }

        [Fact]
        public void AdminRetriesCompanyDeleteAfterFailedBan()
        {
            tblM_User u = TestData.NewMerchantUser(out _, out _);
            tblM_Admin a = Admin(u.CompanyID);
            using (DBEntities db = TestData.Db())
            {
                // RAISE(ABORT) is SQLite trigger syntax. Any update that sets isBanned to 1 on
                // tblM_User aborts, so the ban step of deleteCompany fails and the call is
                // expected to answer "error".
                db.Database.ExecuteSqlCommand("CREATE TRIGGER h7_ban BEFORE UPDATE OF isBanned ON tblM_User WHEN NEW.isBanned = 1 BEGIN SELECT RAISE(ABORT, 'ban refused'); END");
                // The finally block drops the trigger even when the assertion fails; a trigger
                // left behind would make every later ban in this database fail.
                try
                {
                    Assert.Equal("error", new AdminCompany().deleteCompany(a.Email, new tblM_Company { CompanyID = u.CompanyID }).Status);
                }
                finally
                {
                    db.Database.ExecuteSqlCommand("DROP TRIGGER h7_ban");
                }
            }
            // With the trigger gone, the retry is expected to succeed. A second delete of an
            // already deleted company answers "failed" in AdminDeletesCompanyAndBansUsers, so
            // success here means the failed attempt left the company undeleted.
            Assert.Equal("success", new AdminCompany().deleteCompany(a.Email, new tblM_Company { CompanyID = u.CompanyID }).Status);
            using (DBEntities db = TestData.Db())
            {
                Assert.Equal(1, db.tblM_User.Single(p => p.UserID == u.UserID).isBanned);
            }
        }

        [Fact]
        public void AdminListsMerchants()
        {
            TestData.NewMerchantUser(out tblM_Company_Merchant m, out _);
            // This admin has no company; the calls below filter by the merchant's company instead.
            tblM_Admin a = Admin();
            AdminCompany s = new AdminCompany();
            Assert.Equal(m.MerchantID, (string)JArray.Parse(s.getMerchant(a.Email, new MerchantFilterModel { CompanyID = m.CompanyID }).Data).Single()["MerchantID"]);
            // CompanyID "all" spans every company, so other tests' merchants may appear and only
            // membership is checked.
            Assert.Contains(JArray.Parse(s.getMerchant(a.Email, new MerchantFilterModel { CompanyID = "all" }).Data), x => (string)x["MerchantID"] == m.MerchantID);
            Assert.Equal(m.MerchantName, (string)JObject.Parse(s.getMerchantDetail(a.Email, m.MerchantID).Data)["MerchantName"]);
        }

        [Fact]
        public void AdminViewsBalancesAndStatement()
        {
            TestData.NewMerchantUser(out tblM_Company_Merchant m, out _);
            string bid = Guid.NewGuid().ToString();
            using (DBEntities db = TestData.Db())
            {
                // BTC balance 2 and ETH balance 0 for the same merchant; the history row below is
                // tied to the BTC row through bid.
                db.tblM_Company_Merchant_Balance.Add(new tblM_Company_Merchant_Balance { BalanceID = bid, CompanyID = m.CompanyID, MerchantID = m.MerchantID, CoinID = "BTC", isToken = 0, Balance = 2, isActive = 1, DateCreated = DateTime.Now });
                db.tblM_Company_Merchant_Balance.Add(new tblM_Company_Merchant_Balance { BalanceID = Guid.NewGuid().ToString(), CompanyID = m.CompanyID, MerchantID = m.MerchantID, CoinID = "ETH", isToken = 0, Balance = 0, isActive = 1, DateCreated = DateTime.Now });
                db.tblH_User_Merchant_Balance.Add(new tblH_User_Merchant_Balance { BalanceID = bid, CompanyID = m.CompanyID, MerchantID = m.MerchantID, Type = "Transfer", Amount = 1, CreatedDate = DateTime.Now });
                db.SaveChanges();
            }
            tblM_Admin a = Admin();
            AdminCompany s = new AdminCompany();
            Assert.Equal(2, JArray.Parse(s.getCompanyBalance(a.Email, new BalanceFilterModel { CompanyID = m.CompanyID, MerchantID = "all" }).Data).Count);
            // With isNotNull set, the test expects only the BTC row and no ETH row, whose balance
            // is 0.
            Assert.Equal(bid, (string)JArray.Parse(s.getCompanyBalance(a.Email, new BalanceFilterModel { CompanyID = m.CompanyID, MerchantID = m.MerchantID, isNotNull = true }).Data).Single()["BalanceID"]);
            // The statement for bid holds the single history row added above.
            Assert.Single(JArray.Parse(s.getBalanceStatement(a.Email, new tblH_User_Merchant_Balance { CompanyID = m.CompanyID, MerchantID = m.MerchantID, BalanceID = bid }).Data));
        }

        [Fact]
        public void AdminSeesDashboard()
        {
            tblM_Admin a = Admin();
            AdminDashboard s = new AdminDashboard();
            // The totals cover every transaction in the database, so a snapshot is taken first and
            // only the change is checked.
            DashboardAdminModel before = JsonConvert.DeserializeObject<DashboardAdminModel>(s.getDashboardData().Data);
            string id = Guid.NewGuid().ToString();
            using (DBEntities db = TestData.Db())
            {
                // Only the completed 0.5 BTC row is expected to count. For example, a BTC total of
                // 3 before gives 3.5 after, and TransactionCompleted rises by exactly 1, while the
                // created 1 BTC row adds to neither.
                db.tblT_Transaction.Add(new tblT_Transaction { TransactionID = Guid.NewGuid().ToString(), Symbol = "BTC", Status = "completed", Amount = 0.5m, DateCreated = DateTime.Now });
                db.tblT_Transaction.Add(new tblT_Transaction { TransactionID = id, Symbol = "BTC", Status = "created", isActive = 1, Amount = 1, DateCreated = DateTime.Now });
                db.SaveChanges();
            }
            DashboardAdminModel after = JsonConvert.DeserializeObject<DashboardAdminModel>(new AdminDashboard().getDashboardData().Data);
            Assert.Equal(new object[] { before.BTC + 0.5m, before.TransactionCompleted + 1 }, new object[] { after.BTC, after.TransactionCompleted });
            // The just-added active transaction is expected first among the ten returned.
            Assert.Equal(id, (string)JArray.Parse(s.get10ActiveTransaction(a.Email, null).Data)[0]["TransactionID"]);
            Assert.Equal("error", s.get10ActiveTransaction("nobody@admin.local", null).Status);
        }
    }
}
