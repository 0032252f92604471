/*
 * xUnit tests that drive the v1 user service from end to end against the database and mail capture
 * set up by TestData, reading each one-time code back out of the captured mails. Each test makes
 * its own users, either through owner or with random addresses, so no test depends on rows another
 * one made. Calls follow a client's order: first register, sign in, request a reset or invite,
 * then confirm with the mailed code. Results are checked through OutputModel.Status, and
 * OutputModel.Data carries either an id for the next call or a JSON body.
 */
using Newtonsoft.Json.Linq;
using PribeTec.INT.Model;
using PribeTec.INT.Model.Service;
using PribeTec.INT.Script;
using PribeTec.Sec;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using Users = PribeTec.INT.Script.Service.v1.UserServiceV1;

namespace PribeTec.INT.Tests
{
    public class UserTests
    {
        private static string code(string email)
        {
            // Takes the body of the last mail captured for this address and returns the digits
            // after "code is". If the mail has no such phrase, the result is an empty string, and
            // if no mail went to the address, Last throws.
            return Regex.Match(TestData.LastMailTo(email), @"code is (\d+)").Groups[1].Value;
        }

        private static string newEmail()
        {
            // The "N" format gives 32 hex digits and no dashes, so each address is new and matches
            // only its own RCPT lines in the captured mails.
            return Guid.NewGuid().ToString("N") + "@test.local";
        }

        /// <summary>
        /// A verified Owner of a new company whose password is "pw".
        /// </summary>
        private static tblM_User owner()
        {
            // NewMerchantUser saves no password or role, so the row is reloaded in a second
            // context and completed there; the merchant and API key are not needed here.
            tblM_User u = TestData.NewMerchantUser(out _, out _);
            using (DBEntities db = TestData.Db())
            {
                tblM_User r = db.tblM_User.Single(p => p.UserID == u.UserID);
                // Stored form of a password: the client-side EncryptAPP value passed through
                // APPtoDB. Tests then sign in with EncryptAPP("pw") as a client would.
                r.Password = Secure.APPtoDB(Secure.EncryptAPP("pw"));
                r.RoleID = "OWNER";
                db.SaveChanges();
            }
            return u;
        }

        [Fact]
        public void SignUpMakesOwnerOfNewCompanyVerifiedByMailedCode()
        {
            string em = newEmail();
            tblM_User x = new tblM_User { Email = em, FirstName = "New", LastName = "Owner", Password = Secure.EncryptAPP("pw") };
            // Data holds the registration id that the regenerate and verify calls take.
            OutputModel reg = new Users().Register(x);
            Assert.Equal("success", reg.Status);
            // A second Register with the same e-mail is expected to fail.
            Assert.Equal("failed", new Users().Register(x).Status);
            // Until the code is confirmed the new user cannot sign in.
            Assert.False(new Security().validateUser(em, x.Password));
            Assert.Equal("success", new Users().regenerateOTPRegister(new tblH_User_Register { RegisterID = reg.Data }).Status);
            Assert.Equal("failed", new Users().RegisterVerify(new tblH_User_Register { RegisterID = reg.Data, Code = "x" }).Status);
            // code reads the latest mail, so it picks up the code from the regeneration, not the
            // first one.
            tblH_User_Register ok = new tblH_User_Register { RegisterID = reg.Data, Code = code(em) };
            Assert.Equal("success", new Users().RegisterVerify(ok).Status);
            // A code that was accepted once is refused after that.
            Assert.Equal("failed", new Users().RegisterVerify(ok).Status);
            Assert.True(new Security().validateUser(em, x.Password));
            using (DBEntities db = TestData.Db())
            {
                tblM_User u = db.tblM_User.Single(p => p.Email == em);
                Assert.Equal("OWNER", u.RoleID);
                Assert.Equal(1, db.tblM_Company.Single(p => p.CompanyID == u.CompanyID).isVerified);
            }

            string em2 = newEmail();
            OutputModel late = new Users().Register(new tblM_User { Email = em2, Password = x.Password });
            using (DBEntities db = TestData.Db())
            {
                // Moving the expiry a minute into the past must make even the correct code fail.
                db.tblH_User_Register.Single(p => p.RegisterID == late.Data).DateExpired = DateTime.Now.AddMinutes(-1);
                db.SaveChanges();
            }
            Assert.Equal("failed", new Users().RegisterVerify(new tblH_User_Register { RegisterID = late.Data, Code = code(em2) }).Status);
        }

        [Fact]
        public void SignInAnswersSessionTokenForMailedCode()
        {
            tblM_User u = owner();
            // A wrong password fails at once, before any code is sent.
            Assert.Equal("failed", new Users().Login(new tblM_User { Email = u.Email, Password = Secure.EncryptAPP("bad") }).Status);
            OutputModel login = new Users().Login(new tblM_User { Email = u.Email, Password = Secure.EncryptAPP("pw") });
            Assert.Equal("success", login.Status);
            Assert.Equal("success", new Users().regenerateOTP(new tblH_User_Login { LoginID = login.Data }).Status);
            Assert.Equal("failed", new Users().LoginVerify(new tblH_User_Login { LoginID = login.Data, Code = "x" }).Status);
            // On success Data is a session token, which getUserData takes to find the user.
            OutputModel verify = new Users().LoginVerify(new tblH_User_Login { LoginID = login.Data, Code = code(u.Email) });
            Assert.Equal("success", verify.Status);
            Assert.Equal(u.Email, (string)JObject.Parse(new Users().getUserData(verify.Data).Data)["Email"]);
        }

        [Fact]
        public void PasswordResetByMailedCode()
        {
            tblM_User u = owner();
            OutputModel f = new Users().forgotPassword(new tblM_User { Email = u.Email });
            tblT_User_ForgotPassword x = new tblT_User_ForgotPassword { ForgotPasswordID = f.Data, Code = code(u.Email), Password = Secure.EncryptAPP("new") };
            // checkForgotPassword only checks the code, and changePassword then uses the same id
            // and code to set the password.
            Assert.Equal("failed", new Users().checkForgotPassword(new tblT_User_ForgotPassword { ForgotPasswordID = f.Data, Code = "x" }).Status);
            Assert.Equal("success", new Users().checkForgotPassword(x).Status);
            Assert.Equal("success", new Users().changePassword(x).Status);
            // After the password has been changed once, the same request fails.
            Assert.Equal("failed", new Users().changePassword(x).Status);
            Assert.True(new Security().validateUser(u.Email, Secure.EncryptAPP("new")));
        }

        [Fact]
        public void OwnerInvitesListsAndBansCompanyUsers()
        {
            tblM_User o = owner();
            string em = newEmail();
            // The owner is named by e-mail; Data is the UserID of the invited user.
            OutputModel add = new Users().addUser(o.Email, new tblM_User { Email = em, FirstName = "In", LastName = "Vitee", RoleID = "APPROVER" });
            Assert.Equal("success", add.Status);
            Assert.Equal("failed", new Users().getInvitedUser(new tblM_User { Email = em, Password = Secure.EncryptAPP("x") }).Status);
            // The code mailed with the invite serves as the invitee's first password, encrypted
            // like any other password.
            OutputModel inv = new Users().getInvitedUser(new tblM_User { Email = em, Password = Secure.EncryptAPP(code(em)) });
            // The stored RoleID "APPROVER" comes back in the JSON as the name "Approver".
            Assert.Equal("Approver", (string)JObject.Parse(inv.Data)["Role"]);
            Assert.Equal("success", new Users().updateInvitedUser(new tblM_User { UserID = add.Data, Password = Secure.EncryptAPP("pw") }).Status);
            Assert.True(new Security().validateUser(em, Secure.EncryptAPP("pw")));

            JArray list = JArray.Parse(new Users().getUserFilter(o.Email, new UserFilterModel { Status = "active" }).Data);
            // The active list holds exactly the owner and the invitee; both sides are sorted so
            // row order does not matter.
            Assert.Equal(new[] { o.UserID, add.Data }.OrderBy(s => s), list.Select(p => (string)p["UserID"]).OrderBy(s => s));
            Assert.Equal(em, (string)JObject.Parse(new Users().getUserDetail(o.Email, new tblM_User { UserID = add.Data }).Data)["Email"]);

            // owner() makes a new company, so its Owner is refused when banning a user of another
            // company.
            Assert.Equal("failed", new Users().banUser(owner().Email, new tblM_User { UserID = add.Data }).Status);
            Assert.Equal("success", new Users().banUser(o.Email, new tblM_User { UserID = add.Data }).Status);
            // Once banned, the user cannot sign in even with a valid password.
            Assert.Equal("failed", new Users().Login(new tblM_User { Email = em, Password = Secure.EncryptAPP("pw") }).Status);
            Assert.Single(JArray.Parse(new Users().getUserFilter(o.Email, new UserFilterModel { Status = "banned" }).Data));
        }

        [Fact]
        public void ProfileAndEmailChangeByMailedCode()
        {
            tblM_User u = owner();
            string em = newEmail();
            Assert.Equal("success", new Users().updateUserData(new tblM_User { UserID = u.UserID, FirstName = "A", LastName = "B" }).Status);
            Assert.Equal("failed", new Users().updatePassword(new PasswordChangeModel { Email = u.Email, OldPassword = Secure.EncryptAPP("bad"), NewPassword = Secure.EncryptAPP("new") }).Status);
            Assert.Equal("success", new Users().updatePassword(new PasswordChangeModel { Email = u.Email, OldPassword = Secure.EncryptAPP("pw"), NewPassword = Secure.EncryptAPP("new") }).Status);
            // Data is the OTP id, and the code is mailed to the new address, not the old one.
            OutputModel otp = new Users().updateEmailOTP(new tblM_User { UserID = u.UserID, Email = em });
            Assert.Equal("failed", new Users().updateEmail(u.Email, new tblH_User_OTP { OTPID = otp.Data, Code = "x" }).Status);
            Assert.Equal("success", new Users().updateEmail(u.Email, new tblH_User_OTP { OTPID = otp.Data, Code = code(em) }).Status);
            Assert.True(new Security().validateUser(em, Secure.EncryptAPP("new")));
            // A taken e-mail is refused before the code is mailed, and when it was taken after.
            tblM_User other = owner();
            string late = newEmail();
            // An address already held by another user is refused before any code is mailed.
            Assert.Equal("failed", new Users().updateEmailOTP(new tblM_User { UserID = other.UserID, Email = em }).Status);
            OutputModel otp2 = new Users().updateEmailOTP(new tblM_User { UserID = other.UserID, Email = late });
            string mailed = code(late);
            Assert.Equal("success", new Users().Register(new tblM_User { Email = late, FirstName = "N", LastName = "O", Password = Secure.EncryptAPP("pw") }).Status);
            // The address was registered by someone else after the code was mailed, so the correct
            // code is still refused.
            Assert.Equal("failed", new Users().updateEmail(other.Email, new tblH_User_OTP { OTPID = otp2.Data, Code = mailed }).Status);
            using (DBEntities db = TestData.Db())
            {
                Assert.Equal("A", db.tblM_User.Single(p => p.UserID == u.UserID).FirstName);
                // Only the first change took effect; the second user keeps the original address.
                Assert.Equal(new[] { em, other.Email }, new[] { u.UserID, other.UserID }.Select(id => db.tblM_User.Single(p => p.UserID == id).Email));
                // The later registration stays the only row with that address.
                Assert.Single(db.tblM_User.Where(p => p.Email == late).ToList());
            }
            new Users().testEmail();
            // testEmail sends to SMTP_FROM a mail that holds a six-digit code.
            Assert.Matches(@"code is \d{6}", TestData.LastMailTo(KeyModel.SMTP_FROM));
        }

        [Fact]
        public void TwoFactorKeysStoredForCaller()
        {
            tblM_User u = owner();
            // The keys are stored for the caller named by e-mail, and get2FA returns them as JSON
            // fields with the same names.
            Assert.Equal("success", new Users().enable2FA(u.Email, new tblM_User_2FA { AccountKey = "acc", ManualEntryKey = "man" }).Status);
            JObject f = JObject.Parse(new Users().get2FA(u.Email).Data);
            Assert.Equal("acc", (string)f["AccountKey"]);
            Assert.Equal("man", (string)f["ManualEntryKey"]);
        }
    }
}
