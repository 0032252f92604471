/*
 * Holds one merchant balance entry for a coin or token as plain properties with no logic. Nothing
 * here ties isToken to which of CoinID or TokenID is filled.
 */
using System;

namespace PribeTec.INT
{
    public class tblM_Company_Merchant_Balance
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
        /// Balance is decimal?, so it keeps exact base-10 amounts. Null means no value was set,
        /// which is distinct from a zero balance.
        /// </summary>
        public decimal? Balance { get; set; }
        public int? isActive { get; set; }
        public DateTime? DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? DateUpdated { get; set; }
        public string CoinImageURL { get; set; }
        public string TokenImageURL { get; set; }
        public string FireblocksAssetID { get; set; }
    }
}
