/*
 * Carries one payment link as a flat record joined with its company, merchant, coin, token and
 * creator details. It holds only auto-properties with no checks, so any value, including null,
 * passes through unchanged.
 */
namespace PribeTec.INT
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel;

    // vw_PaymentLink
    public class vw_PaymentLink
    {
        public long ID { get; set; }
        public string UUID { get; set; }
        public string PaymentLinkID { get; set; }
        public string CompanyID { get; set; }
        public string CompanyName { get; set; }
        public string MerchantID { get; set; }
        public string MerchantName { get; set; }
        public string BalanceID { get; set; }
        public string PaymentID { get; set; }
        public string PaymentType { get; set; }
        public string LinkType { get; set; }
        public string CoinID { get; set; }
        public string Coin { get; set; }
        /// <summary>
        /// The flags here are nullable ints, not bools, so a null stays distinct from 0, and a
        /// lifted test like isToken == 1 is false for null.
        /// </summary>
        public Nullable<int> isToken { get; set; }
        public string TokenID { get; set; }
        public string Token { get; set; }
        public string Symbol { get; set; }
        public string NetworkType { get; set; }
        public string Product { get; set; }
        public string ProductDesc { get; set; }
        public string Currency { get; set; }
        public Nullable<int> isPriceRange { get; set; }
        /// <summary>
        /// The class keeps no order between PriceMinimum, Price and PriceMaximum and does not tie
        /// them to isPriceRange.
        /// </summary>
        public Nullable<decimal> PriceMinimum { get; set; }
        public Nullable<decimal> Price { get; set; }
        public Nullable<decimal> PriceMaximum { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<int> isPaid { get; set; }
        public string StatusMessage { get; set; }
        public string Status { get; set; }
        public string Notes { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public string CreatedByFirstName { get; set; }
        public string CreatedByLastName { get; set; }
        public Nullable<System.DateTime> DateModified { get; set; }
        public Nullable<System.DateTime> DateExpired { get; set; }
        public Nullable<int> isCollectEmail { get; set; }
        public Nullable<int> isCollectPhone { get; set; }
        /// <summary>
        /// MaxPaymentCount and PaymentCount are separate nullable counts, and nothing here stops
        /// PaymentCount from passing the maximum.
        /// </summary>
        public Nullable<int> MaxPaymentCount { get; set; }
        public Nullable<int> PaymentCount { get; set; }
        public string ButtonToAction { get; set; }
        public string PostPaymentMessage { get; set; }
        public string PartnerReferenceID { get; set; }

        public string PaymentURL { get; set; }
        public string TokenImageURL { get; set; }
        public string CoinImageURL { get; set; }

        public string Description { get; set; }
        /// <summary>
        /// Param1 to Param3 are free strings whose meaning this class does not fix.
        /// </summary>
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }
        /// <summary>
        /// VendorReferenceID, VendorName and VendorAssetID are plain strings with no link to the
        /// coin and token fields above.
        /// </summary>
        public string VendorReferenceID { get; set; }
        public string VendorName { get; set; }
        public string VendorAssetID { get; set; }
    }
}
