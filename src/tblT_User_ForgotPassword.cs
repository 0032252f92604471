/*
 * Holds a reset code for a user with nullable created and expiry dates, a nullable int
 * verification flag and a Password string.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblT_User_ForgotPassword
    {
        public long ID { get; set; }
        public string ForgotPasswordID { get; set; }
        public string UserID { get; set; }
        public string Code { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<System.DateTime> DateExpired { get; set; }
        public Nullable<int> isVerify { get; set; }
        public string Password { get; set; }
    }
}
