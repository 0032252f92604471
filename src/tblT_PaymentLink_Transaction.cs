/*
 * Tracks a payment link's total as a nullable decimal, alongside a company, a text Status and a
 * separate nullable int isPaid flag.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblT_PaymentLink_Transaction
    {
        public long ID { get; set; }
        public string CompanyID { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<int> isPaid { get; set; }
        public string PaymentLinkID { get; set; }
        public string Status { get; set; }
        public Nullable<decimal> Total { get; set; }
    }
}
