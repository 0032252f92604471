/*
 * Stores a code with creation and expiry times, a nullable int verification flag, and string links
 * to a user and a merchant.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblH_User_OTP
    {
        public long ID { get; set; }
        public string Code { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<System.DateTime> DateExpired { get; set; }
        public Nullable<int> isVerify { get; set; }
        public string MerchantID { get; set; }
        public string Name { get; set; }
        public string OTPID { get; set; }
        /// <summary>
        /// Param1 is free text whose meaning this class does not define.
        /// </summary>
        public string Param1 { get; set; }
        public string UserID { get; set; }
    }
}
