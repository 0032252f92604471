/*
 * Row type for an address bound to a CompanyID and MerchantID. It carries the same wallet, coin
 * and path fields as tblM_Address_Dynamic, plus Label, PartnerReferenceID and CreatedBy.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblM_Address_Static
    {
        public long ID { get; set; }
        public string AddressID { get; set; }
        public string CompanyID { get; set; }
        public string MerchantID { get; set; }
        public Nullable<long> LiminalWalletID { get; set; }
        public string FireblocksWalletID { get; set; }
        public string CoinID { get; set; }
        public string Coin { get; set; }
        public string AddressType { get; set; }
        public string Address { get; set; }
        public string Label { get; set; }
        public string PartnerReferenceID { get; set; }
        public Nullable<long> Path { get; set; }
        public string Fullpath { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public string CreatedBy { get; set; }
        /// <summary>
        /// This is the only state field here: unlike tblM_Address_Dynamic, there is no isInUse,
        /// isFreeze or DateFreezeRelease.
        /// </summary>
        public Nullable<int> isActive { get; set; }
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }
    }
}
