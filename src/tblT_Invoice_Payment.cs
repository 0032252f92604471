/*
 * Records an amount as a nullable decimal against an InvoiceID, with the external address, receipt
 * link and vendor name.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblT_Invoice_Payment
    {
        public long ID { get; set; }
        public Nullable<decimal> Amount { get; set; }
        public string ExternalAddress { get; set; }
        public string InvoiceID { get; set; }
        public string ReceiptURL { get; set; }
        public string VendorName { get; set; }
    }
}
