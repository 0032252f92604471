/*
 * Holds one invoice: customer and merchant links, coin or token and network details, the payment
 * address, fiat base and exchange rate, subtotal, discount, tax, commission and fee figures,
 * status, vendor references and five untyped Param slots. Money values are nullable decimals,
 * percentages are nullable doubles and flags are nullable ints, so every figure except ID may be
 * null.
 */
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
        /// <summary>
        /// Products has no initializer, so it is null on a new instance until assigned.
        /// </summary>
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
        /// <summary>
        /// ID is the only non-nullable member and reads 0 until set.
        /// </summary>
        public long ID { get; set; }
        public string BalanceID { get; set; }
        public string CustomerID { get; set; }
        public int? isSendEmail { get; set; }
        public string PaymentID { get; set; }
        public string PaymentType { get; set; }
        public string CoinID { get; set; }
        public int? isToken { get; set; }
        public string TokenID { get; set; }
        public string Token { get; set; }
        public string NetworkType { get; set; }
        public string AddressID { get; set; }
        public int? isFiatBase { get; set; }
        public string FiatCurrency { get; set; }
        public decimal? ExchangeRate { get; set; }
        public decimal? Subtotal { get; set; }
        /// <summary>
        /// Discount has both a fixed decimal value and a double percentage, with isDiscountFixed as
        /// a nullable int beside them, and this class does not compute one from the other.
        /// </summary>
        public int? isDiscountFixed { get; set; }
        public decimal? Discount { get; set; }
        public double? DiscountInPercentage { get; set; }
        /// <summary>
        /// Tax follows the same pattern: Tax, TaxInPercentage and isTaxFixed are independent
        /// members.
        /// </summary>
        public int? isTaxFixed { get; set; }
        public decimal? Tax { get; set; }
        public double? TaxInPercentage { get; set; }
        /// <summary>
        /// TotalConversion, Remaining and TotalReceive are stored values, and nothing here derives
        /// them from Total, ExchangeRate or the fees.
        /// </summary>
        public decimal? TotalConversion { get; set; }
        public decimal? Remaining { get; set; }
        public decimal? Commision { get; set; }
        public double? CommisionInPercentage { get; set; }
        public decimal? NetworkFee { get; set; }
        public decimal? TotalReceive { get; set; }
        public int? isActive { get; set; }
        public int? isPaid { get; set; }
        public string StatusMessage { get; set; }
        public string Notes { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? DateModified { get; set; }
        public string ReceiptURL { get; set; }
        public int? isConsolidate { get; set; }
        public string TokenImageURL { get; set; }
        public string CoinImageURL { get; set; }
        public string Description { get; set; }
        public string VendorReferenceID { get; set; }
        public string VendorName { get; set; }
        public string VendorAssetID { get; set; }
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }
        public string Param4 { get; set; }
        public string Param5 { get; set; }
    }
}
