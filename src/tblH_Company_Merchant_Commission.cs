/*
 * Row type pairing PayloadBefore and PayloadAfter strings for a CommissionID, with UpdatedBy and a
 * nullable DateUpdated.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblH_Company_Merchant_Commission
    {
        public long ID { get; set; }
        public string CommissionID { get; set; }
        public string PayloadBefore { get; set; }
        public string PayloadAfter { get; set; }
        public Nullable<System.DateTime> DateUpdated { get; set; }
        public string UpdatedBy { get; set; }
    }
}
