/*
 * Carries a merchant address with its company, coin and network, who created or deleted it, and
 * nullable int isActive and isTokenSupported flags.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class vw_Company_Merchant_Address
    {
        public string AddressID { get; set; }
        public string CoinID { get; set; }
        public string CompanyID { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        /// <summary>
        /// isTokenSupported is a nullable int, so a null value is distinct from 0 and must be
        /// handled separately.
        /// </summary>
        public Nullable<int> isTokenSupported { get; set; }
        public string MerchantID { get; set; }
        public long ID { get; set; }
        public string Address { get; set; }
        public string Coin { get; set; }
        public string CreatedBy { get; set; }
        public string DeletedBy { get; set; }
        public Nullable<int> isActive { get; set; }
        public string Network { get; set; }
        public string Param1 { get; set; }
    }
}
