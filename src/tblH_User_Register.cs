/*
 * Records a code tied to a UserID and a RegisterID, with nullable created and expiry dates and a
 * nullable int verification flag.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblH_User_Register
    {
        public long ID { get; set; }
        public string RegisterID { get; set; }
        public string UserID { get; set; }
        public string Code { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<System.DateTime> DateExpired { get; set; }
        public Nullable<int> isVerify { get; set; }
    }
}
