/*
 * Plain settable properties with no logic: a long ID, a CommissionID, payload text before and
 * after, and the update time and author.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class vwh_Company_Merchant_Commission
    {
        public long ID { get; set; }
        public string CommissionID { get; set; }
        public string PayloadBefore { get; set; }
        public string PayloadAfter { get; set; }
        public Nullable<System.DateTime> DateUpdated { get; set; }
        public string UpdatedBy { get; set; }
    }
}
