namespace PribeTec.INT
{
    using System;
    using System.Collections.Generic;
    
    public partial class vw_Invoice
    {
        public string CompanyID { get; set; }
        public string CustomerEmail { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public string InvoiceID { get; set; }
        public string MerchantID { get; set; }
        public string PartnerReferenceID { get; set; }
        public List<tblT_Invoice_Product> Products { get; set; }
        public string Status { get; set; }
        public string UUID { get; set; }
        public Nullable<decimal> Total { get; set; }
        public string Currency { get; set; }
        public string Coin { get; set; }
        public string Symbol { get; set; }
        public string Address { get; set; }
        public Nullable<System.DateTime> DateExpired { get; set; }
        public string PaymentURL { get; set; }
    }
}
