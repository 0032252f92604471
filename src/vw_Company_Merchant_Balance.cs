/*
 * Holds a nullable decimal Balance with its company, merchant, coin and token identifiers, symbol,
 * type, currency, image links and a FireblocksAssetID string.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class vw_Company_Merchant_Balance
    {
        /// <summary>
        /// Balance is nullable, so an unset balance reads null rather than 0, and arithmetic needs
        /// a HasValue check first.
        /// </summary>
        public Nullable<decimal> Balance { get; set; }
        public string BalanceID { get; set; }
        public string CoinID { get; set; }
        public string CompanyID { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<int> isToken { get; set; }
        public string MerchantID { get; set; }
        public long ID { get; set; }
        public string TokenID { get; set; }
        public string Symbol { get; set; }
        public string Coin { get; set; }
        public string Token { get; set; }
        public string Type { get; set; }
        public string Currency { get; set; }
        public string CreatedBy { get; set; }
        /// <summary>
        /// DateUpdated is declared as DateTime?, the same type as the Nullable&lt;DateTime&gt;
        /// DateCreated above it.
        /// </summary>
        public DateTime? DateUpdated { get; set; }
        public string CoinImageURL { get; set; }
        public string TokenImageURL { get; set; }
        public string FireblocksAssetID { get; set; }
    }
}
