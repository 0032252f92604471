/*
 * Describes one coin or token entry in a merchant's payment availability as plain properties with
 * no behaviour. The entry includes its transfer threshold, display image URLs and asset ID.
 */
using System;

namespace PribeTec.INT
{
    public class tblM_Company_Merchant_Payment_Availability
    {
        public long ID { get; set; }
        public string PaymentID { get; set; }
        public string CompanyID { get; set; }
        public string MerchantID { get; set; }
        public string CoinID { get; set; }
        public int? isToken { get; set; }
        public string TokenID { get; set; }
        public string Symbol { get; set; }
        public string Coin { get; set; }
        public string Token { get; set; }
        public string Type { get; set; }
        public int? isActive { get; set; }
        /// <summary>
        /// TransferThreshold is decimal?, so null means unset rather than zero. A lifted comparison
        /// such as amount &gt;= TransferThreshold yields false when it is null, so an unset
        /// threshold is never reached.
        /// </summary>
        public decimal? TransferThreshold { get; set; }
        public DateTime? DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? DateUpdated { get; set; }
        public string CoinImageURL { get; set; }
        public string TokenImageURL { get; set; }
        public string FireblocksAssetID { get; set; }
        /// <summary>
        /// Unlike the balance and threshold rows, this one carries a FireblocksWalletID.
        /// </summary>
        public string FireblocksWalletID { get; set; }
    }
}
