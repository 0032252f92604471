/*
 * Checks Script.Security for front-end login and API key validation, its encode and decode
 * helpers, and the repair of invoice payments. Passwords are stored with Secure.EncryptDB while
 * callers send the Secure.EncryptAPP form, so validation must match across the two encodings.
 * Banning an account must make the correct password fail.
 */
using PribeTec.Sec;
using System;
using System.Linq;
using Xunit;

namespace PribeTec.INT.Tests
{
    public class SecurityTests
    {
        [Fact]
        public void FrontEndChecksUserPassword()
        {
            tblM_User u = TestData.NewMerchantUser(out _, out _);
            using (DBEntities db = TestData.Db())
            {
                db.tblM_User.Single(p => p.UserID == u.UserID).Password = Secure.EncryptDB("pass-1");
                db.SaveChanges();
                Assert.True(new Script.Security().validateUser(u.Email, Secure.EncryptAPP("pass-1")));
                Assert.False(new Script.Security().validateUser(u.Email, Secure.EncryptAPP("pass-2")));
                // The same correct password must now be refused because the user is banned.
                db.tblM_User.Single(p => p.UserID == u.UserID).isBanned = 1;
                db.SaveChanges();
                Assert.False(new Script.Security().validateUser(u.Email, Secure.EncryptAPP("pass-1")));
            }
        }

        [Fact]
        public void FrontEndChecksAdminPasswordAndPartnerKeys()
        {
            TestData.NewMerchantUser(out _, out tblM_Company_API api);
            tblM_Admin a = new tblM_Admin { AdminID = Guid.NewGuid().ToString(), Email = Guid.NewGuid().ToString("N") + "@admin.local", Password = Secure.EncryptDB("adm-1"), isActive = 1, isVerified = 1, isBanned = 0 };
            using (DBEntities db = TestData.Db())
            {
                db.tblM_Admin.Add(a);
                db.SaveChanges();
                Assert.True(new Script.Security().validateAdmin(a.Email, Secure.EncryptAPP("adm-1")));
                Assert.False(new Script.Security().validateAdmin(a.Email, Secure.EncryptAPP("adm-2")));
                // a is tracked by db after Add, so changing it and saving bans the admin.
                a.isBanned = 1;
                db.SaveChanges();
                Assert.False(new Script.Security().validateAdmin(a.Email, Secure.EncryptAPP("adm-1")));
            }
            // Partner keys must validate only as the matching API and secret pair.
            Assert.True(new Script.Security().validateAPI(api.APIKey, api.SecretKey));
            Assert.False(new Script.Security().validateAPI(api.APIKey, "other"));
        }

        [Fact]
        public void EncodeHelpersRoundTrip()
        {
            Script.Security s = new Script.Security();
            // The non-ASCII input checks that the encodings keep characters outside ASCII through
            // the round trip.
            string app = s.encryptapp("pässword"), db = s.encryptdb("pässword");
            // The app and DB encodings differ, yet each decodes back, and apptodb and dbtoapp
            // convert one into the other.
            Assert.NotEqual(app, db);
            Assert.Equal("pässword", s.decryptapp(app));
            Assert.Equal("pässword", s.decryptdb(db));
            Assert.Equal(db, s.apptodb(app));
            Assert.Equal(app, s.dbtoapp(db));
            Assert.Equal("pässword", s.base64Decode(s.base64Encode("pässword")));
        }

        [Fact]
        public void RepairFillsFireblocksInvoicePayments()
        {
            string inv = Guid.NewGuid().ToString();
            using (DBEntities db = TestData.Db())
            {
                // Param2 holds the sender and ReceiptURL holds the transaction hash, which the
                // repair turns into the payment's external address and Tron explorer link.
                db.tblT_Invoice.Add(new tblT_Invoice { InvoiceID = inv, UUID = inv, Coin = "Tron", Param2 = "TSender", ReceiptURL = "hash1" });
                tblT_Invoice_Payment fb = db.tblT_Invoice_Payment.Add(new tblT_Invoice_Payment { InvoiceID = inv, VendorName = "Fireblocks", Amount = 1 });
                tblT_Invoice_Payment lim = db.tblT_Invoice_Payment.Add(new tblT_Invoice_Payment { InvoiceID = inv, VendorName = "Liminal", Amount = 1 });
                db.SaveChanges();

                new Script.Security().repairInvoicePayment();

                db.Entry(fb).Reload();
                db.Entry(lim).Reload();
                Assert.Equal("TSender", fb.ExternalAddress);
                Assert.Equal("https://tronscan.org/#/transaction/hash1", fb.ReceiptURL);
                // The Liminal payment on the same invoice must be left unfilled.
                Assert.Null(lim.ExternalAddress);
            }
        }
    }
}
