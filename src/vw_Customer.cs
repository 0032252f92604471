/*
 * Describes a customer of a merchant: name, email, description, invoice prefix and sequence
 * counters, nullable int flags for static address and custodial use, and created, updated and
 * deleted dates.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class vw_Customer
    {
        public string CompanyID { get; set; }
        public string CustomerEmail { get; set; }
        public string CustomerID { get; set; }
        public string CustomerName { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<int> isActive { get; set; }
        public string MerchantID { get; set; }
        public string CustomerDesc { get; set; }
        public string InvoicePrefix { get; set; }
        /// <summary>
        /// InvoiceSequence and InvoiceSequenceCount are separate nullable ints, and nothing here
        /// advances or relates them.
        /// </summary>
        public int? InvoiceSequence { get; set; }
        public int? InvoiceSequenceCount { get; set; }
        public int? isStaticAdress { get; set; }
        public int? isCustodial { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? DateUpdated { get; set; }
        public DateTime? DateDeleted { get; set; }
    }
}
