/*
 * Integration tests for the admin services, run against the database reached through
 * TestData.Db(). Each admin change (expiry and freezing times, the default or a per-merchant
 * commission, coin and token switches) is checked in two places: in the admin read calls, and in
 * what a later partner payment or newly added merchant receives. Tests that change global settings
 * read the old values first and write them back in a finally block, so tests that run later see
 * the same setup. Every service call returns an OutputModel whose Status is asserted and whose
 * Data JSON is parsed with JObject or JArray.
 */
using Newtonsoft.Json.Linq;
using PribeTec.INT.Model.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using AdminSetting = PribeTec.INT.Script.Service.Admin.v1.SettingV1Service;
using AdminTransaction = PribeTec.INT.Script.Service.Admin.v1.TransactionV1Service;
using ApiPayment = PribeTec.INT.Script.Service.API.v1.PaymentV1Service;
using AppMerchant = PribeTec.INT.Script.Service.App.v1.MerchantV1Service;

namespace PribeTec.INT.Tests
{
    public class AdminSettingTests
    {
        /// <summary>
        /// Creates an active, verified, unbanned admin with a random unique e-mail; the admin
        /// service calls take this e-mail to identify the caller.
        /// </summary>
        private static tblM_Admin newAdmin()
        {
            using (DBEntities db = TestData.Db())
            {
                tblM_Admin a = db.tblM_Admin.Add(new tblM_Admin { AdminID = Guid.NewGuid().ToString(), Email = Guid.NewGuid().ToString("N") + "@admin.local", isActive = 1, isVerified = 1, isBanned = 0 });
                db.SaveChanges();
                return a;
            }
        }

        /// <summary>
        /// A BTC payment of 200 by the partner, from a Fireblocks pool address and a balance row made
        /// here; the row written.
        /// </summary>
        private static tblT_Transaction pay(tblM_Company_API api)
        {
            // Seeds one free, active, unfrozen btc pool address and a zero BTC native balance row
            // for the key's merchant, so createPayment has an address to take and a balance to
            // link.
            using (DBEntities db = TestData.Db())
            {
                db.tblM_Address_Dynamic.Add(new tblM_Address_Dynamic { AddressID = Guid.NewGuid().ToString(), FireblocksWalletID = "1", CoinID = "BTC", Coin = "btc", Address = Guid.NewGuid().ToString("N"), isActive = 1, isInUse = 0, isFreeze = 0 });
                db.tblM_Company_Merchant_Balance.Add(new tblM_Company_Merchant_Balance { BalanceID = Guid.NewGuid().ToString(), CompanyID = api.CompanyID, MerchantID = api.MerchantID, CoinID = "BTC", isToken = 0, Balance = 0, isActive = 1 });
                db.SaveChanges();
            }
            // The amount is 200, so the Total read back shows the commission taken: with 2 percent
            // it is 196, with 3 percent it is 194.
            OutputModel o = new ApiPayment().createPayment(api.APIKey, new tblT_Transaction { CoinID = "BTC", isToken = 0, Amount = 200, PartnerReferenceID = Guid.NewGuid().ToString() });
            Assert.Equal("success", o.Status);
            string id = (string)JObject.Parse(o.Data)["TransactionID"];
            // The row is reread in a fresh context to get what createPayment saved, including
            // DateExpired, Total and AddressID.
            using (DBEntities db = TestData.Db()) return db.tblT_Transaction.Single(p => p.TransactionID == id);
        }

        /// <summary>
        /// Fails the test with the service message if the call did not succeed, then reads the
        /// numeric Value from the Data JSON.
        /// </summary>
        private static double value(OutputModel o)
        {
            Assert.True(o.Status == "success", o.Message);
            return (double)JObject.Parse(o.Data)["Value"];
        }

        [Fact]
        public void AdminChangesTimesAndDefaultCommissionAndANewPaymentFollowsThem()
        {
            // The merchant has no commission row of its own, so the default applies.
            TestData.NewMerchantUser(out _, out tblM_Company_API api);
            AdminSetting s = new AdminSetting();
            // Current global values, kept so the finally block can put them back whatever the
            // assertions do.
            double freeze = value(s.getSettingFreezingTime()), expiry = value(s.getSettingTransactionTime()), commission = value(s.getDefaultCommission());
            try
            {
                // The commission update reuses the tblM_Setting_Time shape; only Value is filled
                // for all three settings.
                Assert.Equal("success", s.updateSettingFreezingTime(new tblM_Setting_Time { Value = 7 }).Status);
                Assert.Equal("success", s.updateSettingTransactionTime(new tblM_Setting_Time { Value = 15 }).Status);
                Assert.Equal("success", s.updateDefaultCommission(new tblM_Setting_Time { Value = 2 }).Status);
                // Reads all three settings back to confirm each update was stored before any
                // payment relies on them.
                Assert.Equal(new[] { 7.0, 15, 2 }, new[] { value(s.getSettingFreezingTime()), value(s.getSettingTransactionTime()), value(s.getDefaultCommission()) });

                tblT_Transaction t = pay(api);
                // With a 15-minute transaction time, a payment created just now expires between 14
                // and 15 minutes ahead; the lower bound allows for the time spent running the
                // test.
                Assert.InRange((t.DateExpired.Value - DateTime.Now).TotalMinutes, 14, 15);
                // The merchant has no commission row, so the 2 percent default applies: 200 minus
                // 4 gives 196.
                Assert.Equal(196m, t.Total);

                Assert.Equal("success", new ApiPayment().cancelPayment(api.APIKey, new tblT_Transaction { TransactionID = t.TransactionID }).Status);
                using (DBEntities db = TestData.Db())
                {
                    // Cancelling releases the payment's address with a freeze, and the release
                    // time follows the 7-minute freezing setting, so it falls 6 to 7 minutes
                    // ahead.
                    Assert.InRange((db.tblM_Address_Dynamic.Single(p => p.AddressID == t.AddressID).DateFreezeRelease.Value - DateTime.Now).TotalMinutes, 6, 7);
                }
            }
            finally
            {
                // Restores the captured values; these settings are global, so leaving 7, 15 and 2
                // in place would change other tests' expected totals and times.
                s.updateSettingFreezingTime(new tblM_Setting_Time { Value = freeze });
                s.updateSettingTransactionTime(new tblM_Setting_Time { Value = expiry });
                s.updateDefaultCommission(new tblM_Setting_Time { Value = commission });
            }
        }

        [Fact]
        public void AdminSwitchesCoinAndTokenOffAndNewMerchantsAreNotOfferedThem()
        {
            AdminSetting s = new AdminSetting();
            string em = newAdmin().Email;
            tblM_User u = TestData.NewMerchantUser(out _, out _);
            Dictionary<string, int?> coins;
            // Snapshot of every coin's isActive, keyed by CoinID, so the finally block can put
            // back the exact state.
            using (DBEntities db = TestData.Db()) coins = db.tblM_Coin.ToDictionary(c => c.CoinID, c => c.isActive);
            try
            {
                Assert.Equal("success", s.setCoinStatus(em, new tblM_Coin { CoinID = "ADA", isActive = 0 }).Status);
                // The token type is sent in lower case here and read with "BEP20" below; the test
                // expects both spellings to be accepted.
                Assert.Equal("success", s.setTokenStatus(em, new tblM_Coin_ETH_Token { Type = "bep20", TokenID = "BSC_USDT", isActive = 0 }).Status);
                Assert.Contains(JArray.Parse(s.getCoin(em).Data), c => (string)c["CoinID"] == "ADA" && (int)c["isActive"] == 0);
                Assert.Contains(JArray.Parse(s.getToken(em, "BEP20").Data), c => (string)c["TokenID"] == "BSC_USDT" && (int)c["isActive"] == 0);

                // The MerchantID is not set here; the test reads m.MerchantID after addMerchant,
                // so it expects the service to fill it on the object passed in.
                tblM_Company_Merchant m = new tblM_Company_Merchant { MerchantName = "Shop " + Guid.NewGuid().ToString("N") };
                Assert.Equal("success", new AppMerchant().addMerchant(u.Email, m).Status);
                using (DBEntities db = TestData.Db())
                {
                    // The payment options of a merchant added now: switched-off entries must be
                    // missing while another token of the same chain (BSC_USDC) is still offered.
                    List<tblM_Company_Merchant_Payment_Availability> options = db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == m.MerchantID).ToList();
                    Assert.DoesNotContain(options, p => p.CoinID == "ADA" && p.isToken == 0);
                    Assert.DoesNotContain(options, p => p.TokenID == "BSC_USDT");
                    Assert.Contains(options, p => p.TokenID == "BSC_USDC");
                }

                // Switching all coins on covers every tblM_Coin row, and the next line checks each
                // one is 1.
                Assert.Equal("success", s.setCoinStatusAllActive(em).Status);
                using (DBEntities db = TestData.Db()) Assert.All(db.tblM_Coin.ToList(), c => Assert.Equal(1, c.isActive));
                // Only 0 and 1 are accepted as a status; 2 is refused, as is an unknown token type
                // for both set and get.
                Assert.Equal("failed", s.setCoinStatus(em, new tblM_Coin { CoinID = "ADA", isActive = 2 }).Status);
                Assert.Equal("failed", s.setTokenStatus(em, new tblM_Coin_ETH_Token { Type = "nope", TokenID = "BSC_USDT", isActive = 1 }).Status);
                Assert.Equal("failed", s.getToken(em, "nope").Status);
                // An e-mail with no admin row gives "error", not "failed", separating an unknown
                // caller from a refused request.
                Assert.Equal("error", s.getCoin("unknown@admin.local").Status);
            }
            finally
            {
                using (DBEntities db = TestData.Db())
                {
                    // Puts each coin's saved isActive back; setCoinStatusAllActive above changed
                    // every coin, not only ADA.
                    db.tblM_Coin.ToList().ForEach(c => c.isActive = coins[c.CoinID]);
                    // The token is switched back on directly in its chain table, since
                    // setTokenStatus left it at 0.
                    db.tblM_Coin_BSC_Token.Single(t => t.TokenID == "BSC_USDT").isActive = 1;
                    db.SaveChanges();
                }
            }
        }

        [Fact]
        public void AdminChangesMerchantCommissionWithHistoryAndANewPaymentUsesIt()
        {
            tblM_Admin a = newAdmin();
            TestData.NewMerchantUser(out tblM_Company_Merchant m, out tblM_Company_API api);
            string id = Guid.NewGuid().ToString();
            using (DBEntities db = TestData.Db())
            {
                // A merchant-specific commission of 0.5 percent; its CommisionID is what the
                // detail, update and history calls look up.
                db.tblM_Company_Merchant_Commission.Add(new tblM_Company_Merchant_Commission { CommisionID = id, CompanyID = m.CompanyID, MerchantID = m.MerchantID, Commission = 0.5, DateCreated = DateTime.Now });
                db.SaveChanges();
            }

            // Filtering by one merchant ID returns just this row, joined with the merchant name;
            // "all" lists rows of every merchant.
            JToken row = JArray.Parse(new AdminSetting().getCompanyCommissionFilter(a.Email, new TransactionFilterModel { MerchantID = m.MerchantID }).Data).Single();
            Assert.Equal(m.MerchantName, (string)row["MerchantName"]);
            Assert.Contains(JArray.Parse(new AdminSetting().getCompanyCommissionFilter(a.Email, new TransactionFilterModel { MerchantID = "all" }).Data), c => (string)c["CommisionID"] == id);
            // Updating to 3 must write one history entry holding the row before and after the
            // change and the acting admin's ID.
            Assert.Equal("success", new AdminSetting().updateCompanyCommission(a.Email, new tblM_Company_Merchant_Commission { CommisionID = id, Commission = 3 }).Status);
            Assert.Equal(3, (double)JObject.Parse(new AdminSetting().getCompanyCommissionDetail(a.Email, id).Data)["Commission"]);

            // PayloadBefore and PayloadAfter come back as JSON strings, so each is parsed a second
            // time to read Commission.
            JToken h = JArray.Parse(new AdminSetting().getCompanyCommissionHistory(a.Email, id).Data).Single();
            Assert.Equal(0.5, (double)JObject.Parse((string)h["PayloadBefore"])["Commission"]);
            Assert.Equal(3, (double)JObject.Parse((string)h["PayloadAfter"])["Commission"]);
            Assert.Equal(a.AdminID, (string)h["UpdatedBy"]);
            // The merchant's own 3 percent now applies instead of the default: 200 minus 6 gives
            // 194.
            Assert.Equal(194m, pay(api).Total);

            // An unknown commission ID fails for both update and detail.
            Assert.Equal("failed", new AdminSetting().updateCompanyCommission(a.Email, new tblM_Company_Merchant_Commission { CommisionID = "nope", Commission = 1 }).Status);
            Assert.Equal("failed", new AdminSetting().getCompanyCommissionDetail(a.Email, "nope").Status);
        }

        [Fact]
        public void AdminListsPaymentsAndWithdrawalsOfEveryCompany()
        {
            AdminTransaction s = new AdminTransaction();
            string em = newAdmin().Email;
            TestData.NewMerchantUser(out tblM_Company_Merchant m, out tblM_Company_API api);
            // tid is a real payment made through the API; rid is a Receive transaction and wid a
            // withdrawal, inserted directly for the same merchant.
            string tid = pay(api).TransactionID, rid = Guid.NewGuid().ToString(), wid = Guid.NewGuid().ToString(), address = Guid.NewGuid().ToString();
            using (DBEntities db = TestData.Db())
            {
                db.tblT_Transaction.Add(new tblT_Transaction { TransactionID = rid, CompanyID = m.CompanyID, MerchantID = m.MerchantID, PaymentType = "Receive", AddressID = address, Status = "completed", DateCreated = DateTime.Now });
                db.tblT_Withdraw.Add(new tblT_Withdraw { WithdrawID = wid, CompanyID = m.CompanyID, MerchantID = m.MerchantID, Status = "created", DateCreated = DateTime.Now });
                db.SaveChanges();
            }
            // Collects one key from each item of a successful list; any other status yields an
            // empty list, so a failed call simply compares as no IDs.
            Func<OutputModel, string, List<string>> ids = (o, key) => o.Status == "success" ? JArray.Parse(o.Data).Select(x => (string)x[key]).ToList() : new List<string>();
            // Builds a filter for this merchant only, so rows of other tests do not appear.
            Func<string, string, TransactionFilterModel> fil = (status, addressId) => new TransactionFilterModel { MerchantID = m.MerchantID, Status = status, AddressID = addressId };

            // The two IDs are ordered with tid last (false sorts before true), making the
            // comparison independent of the order the service returns them in.
            Assert.Equal(new[] { rid, tid }, ids(s.getTransactionAllList(em, fil("all", "all")), "TransactionID").OrderBy(x => x == tid));
            Assert.Contains(tid, ids(s.getTransactionAllList(em, new TransactionFilterModel { MerchantID = "all", Status = "all" }), "TransactionID"));
            // The payment list holds only tid; a "completed" filter finds nothing there and fails,
            // since rid is a Receive and not a payment.
            Assert.Equal(new[] { tid }, ids(s.getTransactionPaymentList(em, fil("created", "all")), "TransactionID"));
            Assert.Equal("failed", s.getTransactionPaymentList(em, fil("completed", "all")).Status);
            // A window that ends yesterday excludes both rows, which were created today, so the
            // call fails.
            Assert.Equal("failed", s.getTransactionAllList(em, new TransactionFilterModel { MerchantID = m.MerchantID, Status = "all", StartDate = DateTime.Today.AddDays(-2), EndDate = DateTime.Today.AddDays(-1) }).Status);
            // rid is found through its address in the receive list; an address with no
            // transactions fails.
            Assert.Equal(new[] { rid }, ids(s.getTransactionReceiveList(em, fil("created", address)), "TransactionID"));
            Assert.Equal("failed", s.getTransactionReceiveList(em, fil("all", "other")).Status);
            // Only the API payment counts as active; the inserted rid does not appear.
            Assert.Equal(new[] { tid }, ids(s.getTransactionActiveList(em, fil("all", "all")), "TransactionID"));
            Assert.Equal(new[] { tid }, ids(s.getTransactionFilter(em, fil("created", "all")), "TransactionID"));
            Assert.Equal(new[] { rid }, ids(s.getTransactionByAddress(em, new vw_Transaction { AddressID = address }), "TransactionID"));
            // A MerchantID of "all" finds the transaction for any merchant, while a merchant ID it
            // does not belong to fails.
            Assert.Equal(tid, (string)JObject.Parse(s.getTransaction(em, new tblT_Transaction { MerchantID = "all", TransactionID = tid }).Data)["TransactionID"]);
            Assert.Equal("failed", s.getTransaction(em, new tblT_Transaction { MerchantID = "other", TransactionID = tid }).Status);

            // The withdrawal is read both through the filter and by its ID together with its
            // merchant.
            Assert.Equal(new[] { wid }, ids(s.getWithdrawalFilter(em, fil("created", "all")), "WithdrawID"));
            Assert.Equal(wid, (string)JObject.Parse(s.getWithdrawalDetail(em, new tblT_Withdraw { MerchantID = m.MerchantID, WithdrawID = wid }).Data)["WithdrawID"]);
            // An unknown admin e-mail makes the list call return "error".
            Assert.Equal("error", s.getTransactionAllList("unknown@admin.local", fil("all", "all")).Status);
        }
    }
}
