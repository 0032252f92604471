/*
 * Runs the account lifecycle against the database. Registration, login, forgotten password and
 * e-mail change each create a row implementing IUserCode, mail it a one-time code through
 * sendCode, and later check the code with wrongCode before acting. Invitations, profile edits,
 * bans, listings and 2FA settings work on the same tables, mostly scoped to the caller's company.
 * One DBEntities context and one OutputModel are shared by all methods of an instance. Rows added
 * with Add are written only by a later SaveChanges. Helpers such as wrongCode and emailTaken write
 * their failure into op, so callers can simply return op.
 */
using Newtonsoft.Json;
using PribeTec.INT.Model;
using PribeTec.INT.Model.Service;
using PribeTec.Sec;
using System.Web;
using System;
using System.Linq;

namespace PribeTec.INT.Script.Service.v1
{
    public class UserServiceV1 : App.v1.IUserV1Service
    {
        DBEntities db = new DBEntities(KeyModel.DB_CONNECTION_STRING);
        OutputModel op = new OutputModel();

        //Decrypt user login
        private tblH_User_Login decodeUserLogin(string hash)
        {
            // The decrypted text must be JSON of a tblH_User_Login. A token that fails to decrypt
            // or parse throws, and the caller reports that as an error.
            var dec = Secure.DecryptAPP(hash);
            return JsonConvert.DeserializeObject<tblH_User_Login>(dec);
        }  
        
        private tblM_User getUser(string em)
        {
            // Returns null for an unknown e-mail; callers that read a member of the result then
            // throw into their catch.
            return db.tblM_User.Where(p => p.Email == em).FirstOrDefault();
        }

        private tblM_User getUserById(string uid)
        {
            return db.tblM_User.Where(p => p.UserID == uid).FirstOrDefault();
        }

        private OutputModel result(string status, string message, string data = null)
        {
            // Every answer reuses the single op. Because data defaults to null, a result without
            // data clears whatever Data an earlier call left.
            op.Status = status;
            op.Message = message;
            op.Data = data;
            return op;
        }

        /// <summary>
        /// Gives the row a new code valid for 30 minutes, saves, mails the code to the user (or to
        /// the address given) and answers the row's id.
        /// </summary>
        private OutputModel sendCode(IUserCode r, tblM_User u, string id, string to = null)
        {
            r.Code = Common.getOTPCode();
            r.DateCreated = DateTime.Now;
            // Expiry is measured from this call, e.g. a code made at 10:00 expires at 10:30.
            // Because wrongCode tests DateExpired < now, it is still accepted at exactly 10:30.
            r.DateExpired = r.DateCreated.Value.AddMinutes(30);
            // Resetting the flag makes a regenerated code usable again on the same row, under the
            // same id.
            r.isVerify = 0;
            // This one SaveChanges also writes any rows the caller added before calling in, such
            // as the user, company and register rows in Register. It runs before the mail, so the
            // code is stored even if sending throws.
            db.SaveChanges();
            // When to is given, as in updateEmailOTP, the code goes to that address instead of the
            // user's current one.
            NotificationService.sendEmailOTP(to ?? u.Email, u.FirstName + " " + u.LastName, r.Code);
            return result("success", "Success generate OTP", id);
        }

        /// <summary>
        /// True, with the answer set to failed, when the row is missing, used or expired or its
        /// code differs.
        /// </summary>
        private bool wrongCode(IUserCode r, string code)
        {
            // A null row short-circuits here, so r.Code below is never read on null. A used or
            // expired row counts as gone even if its code matches.
            bool gone = r == null || r.isVerify != 0 || r.DateExpired < DateTime.Now;
            // The failure answer is written even when the code is right. Callers that go on must
            // replace it with their own result.
            result("failed", gone ? "OTP Session is not found or expired" : "Your OTP is wrong");
            return gone || r.Code != code;
        }

        /// <summary>
        /// True, with the answer set to failed, when a user has this e-mail already.
        /// </summary>
        private bool emailTaken(string email)
        {
            if (getUser(email) == null) return false;
            result("failed", "Email is already registered");
            return true;
        }

        /// <summary>
        /// Adds an unverified user unless the e-mail is taken (then null, answer failed).
        /// </summary>
        private tblM_User newUser(tblM_User x, string cid, string role, string password)
        {
            if (emailTaken(x.Email)) return null;
            // Add only stages the user. The caller's next SaveChanges, or sendCode, writes it. The
            // password is stored exactly as passed in.
            return db.tblM_User.Add(new tblM_User { UserID = Guid.NewGuid().ToString(), CompanyID = cid, Email = x.Email, FirstName = x.FirstName, LastName = x.LastName, RoleID = role, Password = password, isActive = 1, isVerified = 0, isBanned = 0 });
        }

        /// <summary>
        /// The user becomes the Owner of a new company; the answer is the RegisterID of the mailed
        /// code.
        /// </summary>
        public OutputModel Register(tblM_User x)
        {
            try
            {
                tblM_Company c = new tblM_Company { CompanyID = Guid.NewGuid().ToString(), Name = x.FirstName + " " + x.LastName, isActive = 1, isVerified = 0, isBanned = 0, DateCreated = DateTime.Now };
                tblM_User u = newUser(x, c.CompanyID, "OWNER", Secure.APPtoDB(x.Password));
                // The company is added only after newUser succeeds, so a taken e-mail leaves
                // nothing staged. op already holds the failed answer.
                if (u == null) return op;
                db.tblM_Company.Add(c);
                tblH_User_Register r = db.tblH_User_Register.Add(new tblH_User_Register { RegisterID = Guid.NewGuid().ToString(), UserID = u.UserID });
                return sendCode(r, u, r.RegisterID);
            }
            catch (Exception e)
            {
                return result("error", e.Message);
            }
        }

        public OutputModel RegisterVerify(tblH_User_Register x)
        {
            try
            {
                tblH_User_Register r = db.tblH_User_Register.Where(p => p.RegisterID == x.RegisterID).FirstOrDefault();
                if (wrongCode(r, x.Code)) return op;
                tblM_User u = getUserById(r.UserID);
                r.isVerify = 1;
                u.isVerified = 1;
                // The user, their company and the register row are all marked verified in one
                // save. A missing company throws and is reported as an error.
                db.tblM_Company.Where(p => p.CompanyID == u.CompanyID).FirstOrDefault().isVerified = 1;
                db.SaveChanges();
                return result("success", "Success verify account");
            }
            catch (Exception e)
            {
                return result("error", e.Message);
            }
        }

        public OutputModel regenerateOTPRegister(tblH_User_Register x)
        {
            try
            {
                // Only unverified rows match. For a used or unknown RegisterID, r is null and
                // reading r.UserID throws, giving an "error" result rather than "failed".
                tblH_User_Register r = db.tblH_User_Register.Where(p => p.RegisterID == x.RegisterID && p.isVerify == 0).FirstOrDefault();
                return sendCode(r, getUserById(r.UserID), r.RegisterID);
            }
            catch (Exception e)
            {
                return result("error", e.Message);
            }
        }

        /// <summary>
        /// Checks the credentials as Security.validateUser does and answers the LoginID of the
        /// mailed code.
        /// </summary>
        public OutputModel Login(tblM_User x)
        {
            try
            {
                if (!new Security().validateUser(x.Email, x.Password)) return result("failed", "Email or password is wrong");
                tblM_User u = getUser(x.Email);
                // Each login adds a new row. Earlier unverified rows are left as they are and keep
                // working until they expire.
                tblH_User_Login r = db.tblH_User_Login.Add(new tblH_User_Login { LoginID = Guid.NewGuid().ToString(), UserID = u.UserID });
                return sendCode(r, u, r.LoginID);
            }
            catch (Exception e)
            {
                return result("error", e.Message);
            }
        }

        /// <summary>
        /// Answers the session token: the login row as JSON, encrypted for the app (see
        /// decodeUserLogin).
        /// </summary>
        public OutputModel LoginVerify(tblH_User_Login x)
        {
            try
            {
                tblH_User_Login r = db.tblH_User_Login.Where(p => p.LoginID == x.LoginID).FirstOrDefault();
                if (wrongCode(r, x.Code)) return op;
                r.isVerify = 1;
                db.SaveChanges();
                // The row is serialized after isVerify is set, then encrypted; decodeUserLogin
                // reverses exactly this.
                return result("success", "Success login", Secure.EncryptAPP(JsonConvert.SerializeObject(r)));
            }
            catch (Exception e)
            {
                return result("error", e.Message);
            }
        }

        public OutputModel regenerateOTP(tblH_User_Login x)
        {
            try
            {
                tblH_User_Login r = db.tblH_User_Login.Where(p => p.LoginID == x.LoginID && p.isVerify == 0).FirstOrDefault();
                return sendCode(r, getUserById(r.UserID), r.LoginID);
            }
            catch (Exception e)
            {
                return result("error", e.Message);
            }
        }

        public void viewUser(vw_User x)
        {

        }

        public OutputModel forgotPassword(tblM_User x)
        {
            try
            {
                tblM_User u = getUser(x.Email);
                // An unknown e-mail makes u null, so u.UserID throws and the answer is "error"
                // with the exception message.
                tblT_User_ForgotPassword r = db.tblT_User_ForgotPassword.Add(new tblT_User_ForgotPassword { ForgotPasswordID = Guid.NewGuid().ToString(), UserID = u.UserID });
                return sendCode(r, u, r.ForgotPasswordID);
            }
            catch (Exception e)
            {
                return result("error", e.Message);
            }
        }

        public OutputModel checkForgotPassword(tblT_User_ForgotPassword x)
        {
            try
            {
                tblT_User_ForgotPassword r = db.tblT_User_ForgotPassword.Where(p => p.ForgotPasswordID == x.ForgotPasswordID).FirstOrDefault();
                // The row is not marked used here, so the same code can be checked repeatedly
                // until it expires.
                return wrongCode(r, x.Code) ? op : result("success", "Code is valid");
            }
            catch (Exception e)
            {
                return result("error", e.Message);
            }
        }

        /// <summary>
        /// x.Password is the new password as the app sends it (Secure.EncryptAPP).
        /// </summary>
        public OutputModel changePassword(tblT_User_ForgotPassword x)
        {
            try
            {
                // The code is checked again before any change. On failure, op already holds
                // checkForgotPassword's failed answer.
                if (checkForgotPassword(x).Status != "success") return op;
                tblT_User_ForgotPassword r = db.tblT_User_ForgotPassword.Where(p => p.ForgotPasswordID == x.ForgotPasswordID).FirstOrDefault();
                // Marking the row used makes wrongCode reject it afterwards, so one code changes
                // the password at most once.
                r.isVerify = 1;
                getUserById(r.UserID).Password = Secure.APPtoDB(x.Password);
                db.SaveChanges();
                return result("success", "Success change password");
            }
            catch (Exception e)
            {
                return result("error", e.Message);
            }
        }

        /// <summary>
        /// Status "active" or "banned"; anything else lists every user of the caller's company.
        /// </summary>
        public OutputModel getUserFilter(string em, UserFilterModel fil)
        {
            try
            {
                string cid = getUser(em).CompanyID;
                var data = db.vw_User.Where(p => p.CompanyID == cid).ToList();
                // "banned" tests only isBanned and "active" only isActive. Any other value,
                // including null, returns the whole company.
                if (fil.Status == "active") data = data.Where(p => p.isActive == 1).ToList();
                else if (fil.Status == "banned") data = data.Where(p => p.isBanned == 1).ToList();
                return result("success", "Success get user list", JsonConvert.SerializeObject(data));
            }
            catch (Exception e)
            {
                return result("error", e.Message);
            }
        }

        public OutputModel getUserDetail(string em, tblM_User fil)
        {
            try
            {
                string cid = getUser(em).CompanyID;
                // A user outside the caller's company gives null, answered as "success" with Data
                // "null".
                var data = db.vw_User.Where(p => p.UserID == fil.UserID && p.CompanyID == cid).FirstOrDefault();
                return result("success", "Success get user", JsonConvert.SerializeObject(data));
            }
            catch (Exception e)
            {
                return result("error", e.Message);
            }
        }

        /// <summary>
        /// Invites x (Email, names, RoleID) into the caller's company: the mailed code is the
        /// invitee's first password, given back (as Secure.EncryptAPP) to getInvitedUser.
        /// </summary>
        public OutputModel addUser(string em, tblM_User x)
        {
            try
            {
                string code = Common.getOTPCode();
                // The invitee joins the caller's company with the RoleID given in x. The generated
                // code, stored through EncryptDB, is the first password.
                tblM_User u = newUser(x, getUser(em).CompanyID, x.RoleID, Secure.EncryptDB(code));
                if (u == null) return op;
                // The save comes before the mail, so the invitation exists even if sending throws.
                db.SaveChanges();
                NotificationService.sendEmailOTP(u.Email, u.FirstName + " " + u.LastName, code);
                return result("success", "Success invite user", u.UserID);
            }
            catch (Exception e)
            {
                return result("error", e.Message);
            }
        }

        public OutputModel getInvitedUser(tblM_User x)
        {
            try
            {
                string pw = Secure.APPtoDB(x.Password);
                // This match relies on APPtoDB of the app-sent password yielding the same stored
                // string as EncryptDB of the code in addUser. Once the user is verified, the
                // invitation no longer matches.
                string uid = db.tblM_User.Where(p => p.Email == x.Email && p.Password == pw && p.isVerified == 0).Select(p => p.UserID).FirstOrDefault();
                var data = db.vw_User.Where(p => p.UserID == uid).FirstOrDefault();
                return data == null ? result("failed", "Invitation is not found") : result("success", "Success get invited user", JsonConvert.SerializeObject(data));
            }
            catch (Exception e)
            {
                return result("error", e.Message);
            }
        }

        /// <summary>
        /// Sets the password (x.Password, as Secure.EncryptAPP) of the invited user x.UserID and
        /// verifies the user.
        /// </summary>
        public OutputModel updateInvitedUser(tblM_User x)
        {
            try
            {
                // Only unverified users match, so after this succeeds getInvitedUser and this
                // method both answer "Invitation is not found".
                tblM_User u = db.tblM_User.Where(p => p.UserID == x.UserID && p.isVerified == 0).FirstOrDefault();
                if (u == null) return result("failed", "Invitation is not found");
                u.Password = Secure.APPtoDB(x.Password);
                u.isVerified = 1;
                db.SaveChanges();
                return result("success", "Success update user");
            }
            catch (Exception e)
            {
                return result("error", e.Message);
            }
        }

        public OutputModel banUser(string em, tblM_User x)
        {
            try
            {
                tblM_User a = getUser(em);
                // The target must be in the caller's company. An unknown caller makes a null and
                // throws into the catch.
                tblM_User u = db.tblM_User.Where(p => p.UserID == x.UserID && p.CompanyID == a.CompanyID).FirstOrDefault();
                if (u == null) return result("failed", "User is not found");
                // Clearing isActive as well drops the user from getUserFilter's "active" view,
                // while "banned" now includes them.
                u.isActive = 0;
                u.isBanned = 1;
                u.BannedBy = a.UserID;
                u.DateBanned = DateTime.Now;
                db.SaveChanges();
                return result("success", "Success ban user");
            }
            catch (Exception e)
            {
                return result("error", e.Message);
            }
        }

        /// <summary>
        /// Sends one code mail to the sender address of the settings.
        /// </summary>
        public void testEmail()
        {
            // There is no try here, so a mail failure propagates to the caller instead of becoming
            // an OutputModel.
            NotificationService.sendEmailOTP(KeyModel.SMTP_FROM, "Test", Common.getOTPCode());
        }

        /// <summary>
        /// x is the session token answered by LoginVerify.
        /// </summary>
        public OutputModel getUserData(string x)
        {
            try
            {
                // The user is taken from the token alone; the login row is not looked up again.
                string uid = decodeUserLogin(x).UserID;
                return result("success", "Success get user data", JsonConvert.SerializeObject(db.vw_User.Where(p => p.UserID == uid).FirstOrDefault()));
            }
            catch (Exception e)
            {
                return result("error", e.Message);
            }
        }

        public OutputModel updateUserData(tblM_User x)
        {
            try
            {
                // Only the names change. An unknown UserID makes u null and the answer is "error".
                tblM_User u = getUserById(x.UserID);
                u.FirstName = x.FirstName;
                u.LastName = x.LastName;
                db.SaveChanges();
                return result("success", "Success update user data");
            }
            catch (Exception e)
            {
                return result("error", e.Message);
            }
        }

        public OutputModel updatePassword(PasswordChangeModel x)
        {
            try
            {
                if (!new Security().validateUser(x.Email, x.OldPassword)) return result("failed", "Old password is wrong");
                // The new password is stored through APPtoDB, like every other password set from
                // app input in this class.
                getUser(x.Email).Password = Secure.APPtoDB(x.NewPassword);
                db.SaveChanges();
                return result("success", "Success update password");
            }
            catch (Exception e)
            {
                return result("error", e.Message);
            }
        }

        /// <summary>
        /// Mails a code to the new address x.Email of user x.UserID; answers the OTPID for
        /// updateEmail.
        /// </summary>
        public OutputModel updateEmailOTP(tblM_User x)
        {
            try
            {
                // The new address is checked before a code is sent, and checked again in
                // updateEmail.
                if (emailTaken(x.Email)) return op;
                tblM_User u = getUserById(x.UserID);
                // Param1 holds the pending address until updateEmail applies it. Name marks the
                // row's purpose for the lookup there.
                tblH_User_OTP r = db.tblH_User_OTP.Add(new tblH_User_OTP { OTPID = Guid.NewGuid().ToString(), UserID = u.UserID, Name = "Update Email", Param1 = x.Email });
                return sendCode(r, u, r.OTPID, x.Email);
            }
            catch (Exception e)
            {
                return result("error", e.Message);
            }
        }

        public OutputModel updateEmail(string em, tblH_User_OTP x)
        {
            try
            {
                tblM_User u = getUser(em);
                // The row must belong to the caller and carry the "Update Email" name, so an OTP
                // made for another purpose or another user does not match.
                tblH_User_OTP r = db.tblH_User_OTP.Where(p => p.OTPID == x.OTPID && p.UserID == u.UserID && p.Name == "Update Email").FirstOrDefault();
                if (wrongCode(r, x.Code)) return op;
                // The second check catches an address registered by someone else between the two
                // steps.
                if (emailTaken(r.Param1)) return op;
                r.isVerify = 1;
                u.Email = r.Param1;
                db.SaveChanges();
                return result("success", "Success update email");
            }
            catch (Exception e)
            {
                return result("error", e.Message);
            }
        }

        public OutputModel enable2FA(string em, tblM_User_2FA x)
        {
            try
            {
                string uid = getUser(em).UserID;
                // This is an upsert that keeps one row per user: an existing row is reused and
                // reactivated, otherwise a new row is staged.
                tblM_User_2FA r = db.tblM_User_2FA.Where(p => p.UserID == uid).FirstOrDefault() ?? db.tblM_User_2FA.Add(new tblM_User_2FA { UserID = uid });
                r.AccountKey = x.AccountKey;
                r.ManualEntryKey = x.ManualEntryKey;
                r.isActive = 1;
                r.DateCreated = DateTime.Now;
                db.SaveChanges();
                return result("success", "Success enable 2FA");
            }
            catch (Exception e)
            {
                return result("error", e.Message);
            }
        }

        public OutputModel get2FA(string em)
        {
            try
            {
                string uid = getUser(em).UserID;
                // Only an active row is returned. With none, Data is the JSON text "null" under
                // Status "success".
                return result("success", "Success get 2FA", JsonConvert.SerializeObject(db.tblM_User_2FA.Where(p => p.UserID == uid && p.isActive == 1).FirstOrDefault()));
            }
            catch (Exception e)
            {
                return result("error", e.Message);
            }
        }
    }
}
