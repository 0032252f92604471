/*
 * Holds one invoice line as plain properties, tied to its invoice by the string InvoiceID. The
 * line carries price, quantity, discount, tax, commission, network fee and total.
 */
using System;

namespace PribeTec.INT
{
    public class tblT_Invoice_Product
    {
        public long ID { get; set; }
        public string InvoiceID { get; set; }
        public string ProductID { get; set; }
        public string Currency { get; set; }
        public decimal? Price { get; set; }
        /// <summary>
        /// Quantity is int? and Price is decimal?. A lifted product such as Price * Quantity is
        /// null if either is null, so an unset quantity gives no line value rather than zero.
        /// </summary>
        public int? Quantity { get; set; }
        public int? isDiscountFixed { get; set; }
        public decimal? Discount { get; set; }
        public double? DiscountInPercentage { get; set; }
        public int? isTaxFixed { get; set; }
        public decimal? Tax { get; set; }
        public double? TaxInPercentage { get; set; }
        public decimal? Commision { get; set; }
        public double? CommisionInPercentage { get; set; }
        public decimal? NetworkFee { get; set; }
        public decimal? Total { get; set; }
        public string Notes { get; set; }
        public DateTime? DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? DateModified { get; set; }
        public DateTime? DateExpired { get; set; }
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }
    }
}
