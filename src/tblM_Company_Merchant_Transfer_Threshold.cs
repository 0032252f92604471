/*
 * Holds one merchant transfer threshold for a coin or token as plain properties. It uses the same
 * string BalanceID name as the balance shape.
 */
using System;

namespace PribeTec.INT
{
    public class tblM_Company_Merchant_Transfer_Threshold
    {
        public long ID { get; set; }
        public string BalanceID { get; set; }
        public string CompanyID { get; set; }
        public string MerchantID { get; set; }
        public string CoinID { get; set; }
        public int? isToken { get; set; }
        public string TokenID { get; set; }
        public string Symbol { get; set; }
        public string Coin { get; set; }
        public string Token { get; set; }
        public string Type { get; set; }
        public string Currency { get; set; }
        /// <summary>
        /// Threshold is decimal?. A lifted comparison such as balance &gt; Threshold returns false
        /// when either side is null, so a missing threshold never compares as exceeded.
        /// </summary>
        public decimal? Threshold { get; set; }
        public int? isActive { get; set; }
        public DateTime? DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? DateUpdated { get; set; }
        public string CoinImageURL { get; set; }
        public string TokenImageURL { get; set; }
    }
}
