/*
 * Links an address to a customer, merchant and company, with coin, address type and text, numeric
 * Path and Fullpath, both wallet ID fields and a FireblocksAssetID.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class vw_Customer_Address
    {
        public long ID { get; set; }
        public string AddressID { get; set; }
        public string CompanyID { get; set; }
        public string MerchantID { get; set; }
        public string CustomerID { get; set; }
        public string CoinID { get; set; }
        public string Coin { get; set; }
        /// <summary>
        /// LiminalWalletID and Path are long? while FireblocksWalletID is a string, so the two
        /// wallet references cannot be compared directly.
        /// </summary>
        public long? LiminalWalletID { get; set; }
        public string FireblocksWalletID { get; set; }
        public string AddressType { get; set; }
        public string Address { get; set; }
        public long? Path { get; set; }
        public string Fullpath { get; set; }
        public DateTime? DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public int? isActive { get; set; }
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }
        public string FireblocksAssetID { get; set; }
    }
}
