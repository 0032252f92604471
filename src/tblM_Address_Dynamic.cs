/*
 * Row type for an address entry carrying wallet identifiers, coin, AddressType, Path and Fullpath,
 * and nullable int state fields.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblM_Address_Dynamic
    {
        public long ID { get; set; }
        public string AddressID { get; set; }
        public Nullable<long> LiminalWalletID { get; set; }
        public string FireblocksWalletID { get; set; }
        public string CoinID { get; set; }
        public string Coin { get; set; }
        public string AddressType { get; set; }
        public string Address { get; set; }
        public Nullable<long> Path { get; set; }
        public string Fullpath { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        /// <summary>
        /// isActive, isInUse and isFreeze are nullable ints, so null is a state separate from any
        /// stored number, and code that tests them must handle null.
        /// </summary>
        public Nullable<int> isActive { get; set; }
        public Nullable<int> isInUse { get; set; }
        public Nullable<int> isFreeze { get; set; }
        public Nullable<System.DateTime> DateFreezeRelease { get; set; }
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }
    }
}
