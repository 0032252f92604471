/*
 * Describes one payment link for a merchant as plain properties with no logic. It holds the coin
 * or token the link takes, a single price or a price range, payment count limits, and what the
 * page collects and shows.
 */
using System;

namespace PribeTec.INT
{
    public class tblT_PaymentLink
    {
        public long ID { get; set; }
        public string UUID { get; set; }
        public string PaymentLinkID { get; set; }
        public string CompanyID { get; set; }
        public string MerchantID { get; set; }
        public string BalanceID { get; set; }
        public string PaymentID { get; set; }
        public string PaymentType { get; set; }
        public string LinkType { get; set; }
        public string CoinID { get; set; }
        public string Coin { get; set; }
        public int? isToken { get; set; }
        public string TokenID { get; set; }
        public string Token { get; set; }
        public string Symbol { get; set; }
        public string NetworkType { get; set; }
        public string Product { get; set; }
        public string ProductDesc { get; set; }
        public string Currency { get; set; }
        /// <summary>
        /// isPriceRange sits beside PriceMinimum, Price and PriceMaximum. Nothing here checks that
        /// the minimum is at most the maximum or that Price falls between them.
        /// </summary>
        public int? isPriceRange { get; set; }
        public decimal? PriceMinimum { get; set; }
        public decimal? Price { get; set; }
        public decimal? PriceMaximum { get; set; }
        public int? isActive { get; set; }
        public int? isPaid { get; set; }
        public string StatusMessage { get; set; }
        public string Status { get; set; }
        public string Notes { get; set; }
        public DateTime? DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? DateModified { get; set; }
        public DateTime? DateExpired { get; set; }
        /// <summary>
        /// isCollectEmail and isCollectPhone are nullable int flags, so null is a third state apart
        /// from any number.
        /// </summary>
        public int? isCollectEmail { get; set; }
        public int? isCollectPhone { get; set; }
        /// <summary>
        /// MaxPaymentCount and PaymentCount are separate int? values. A lifted test such as
        /// PaymentCount &lt; MaxPaymentCount is false when either is null.
        /// </summary>
        public int? MaxPaymentCount { get; set; }
        public int? PaymentCount { get; set; }
        public string ButtonToAction { get; set; }
        public string PostPaymentMessage { get; set; }
        public string PartnerReferenceID { get; set; }
        public string PaymentURL { get; set; }
        public string TokenImageURL { get; set; }
        public string CoinImageURL { get; set; }
        public string Description { get; set; }
        public string VendorReferenceID { get; set; }
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }
        public string VendorName { get; set; }
        public string VendorAssetID { get; set; }
    }
}
