/*
 * Declares exactly the same property names and types as the transaction record, only in a
 * different order, so values can be copied member by member between the two. Money values are
 * nullable decimals, the commission percentage is a nullable double and every flag is a nullable
 * int.
 */
namespace PribeTec.INT
{
    using System;
    using System.Collections.Generic;
    
    public partial class vw_Transaction
    {
        public string AddressID { get; set; }
        public string CompanyID { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<int> isActive { get; set; }
        public string MerchantID { get; set; }
        public string PartnerReferenceID { get; set; }
        /// <summary>
        /// Payments starts null on a new instance because it has no initializer, so check it before
        /// looping.
        /// </summary>
        public List<tblT_Transaction_Payment> Payments { get; set; }
        public string PaymentType { get; set; }
        public string Status { get; set; }
        public string TransactionID { get; set; }
        /// <summary>
        /// ID is the only non-nullable value and defaults to 0.
        /// </summary>
        public long ID { get; set; }
        public string Address { get; set; }
        public Nullable<decimal> Amount { get; set; }
        public string BalanceID { get; set; }
        public string Coin { get; set; }
        public string CoinID { get; set; }
        public string CoinImageURL { get; set; }
        public Nullable<decimal> Commision { get; set; }
        public Nullable<double> CommisionInPercentage { get; set; }
        public string CreatedBy { get; set; }
        public string Currency { get; set; }
        public Nullable<System.DateTime> DateExpired { get; set; }
        public Nullable<System.DateTime> DateModified { get; set; }
        public Nullable<int> isConsolidate { get; set; }
        /// <summary>
        /// isPaid is a nullable int kept apart from the Status text, and this class does not keep
        /// the two consistent.
        /// </summary>
        public Nullable<int> isPaid { get; set; }
        public Nullable<int> isToken { get; set; }
        public Nullable<decimal> NetworkFee { get; set; }
        public string NetworkType { get; set; }
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }
        public string ReceiptURL { get; set; }
        /// <summary>
        /// Remaining is a nullable decimal stored as given, not derived from Total or Payments
        /// here.
        /// </summary>
        public Nullable<decimal> Remaining { get; set; }
        public string StatusMessage { get; set; }
        public string Symbol { get; set; }
        public string Token { get; set; }
        public string TokenID { get; set; }
        public string TokenImageURL { get; set; }
        public Nullable<decimal> Total { get; set; }
        public string VendorAssetID { get; set; }
        public string VendorName { get; set; }
    }
}
