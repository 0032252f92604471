/*
 * Records a merchant's customer and its invoice numbering settings as plain properties. Unlike
 * most shapes here it has no long ID, so CustomerID is its only identifier field.
 */
using System;

namespace PribeTec.INT
{
    public class tblM_Company_Merchant_Customer
    {
        public string CustomerID { get; set; }
        public string MerchantID { get; set; }
        public string CustomerName { get; set; }
        public string CustomerEmail { get; set; }
        public string CustomerDesc { get; set; }
        public string InvoicePrefix { get; set; }
        /// <summary>
        /// InvoiceSequence and InvoiceSequenceCount are separate int? values, and nothing here
        /// updates or relates them.
        /// </summary>
        public int? InvoiceSequence { get; set; }
        public int? InvoiceSequenceCount { get; set; }
        public int? isStaticAdress { get; set; }
        public int? isCustodial { get; set; }
        public int? isActive { get; set; }
        public DateTime? DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? DateUpdated { get; set; }
        public DateTime? DateDeleted { get; set; }
    }
}
