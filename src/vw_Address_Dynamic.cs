/*
 * Describes an address with its coin, text form, numeric Path and Fullpath string, a long
 * LiminalWalletID and a string FireblocksWalletID, and nullable int flags for active, in-use and
 * freeze states.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class vw_Address_Dynamic
    {
        public long ID { get; set; }
        public string CoinID { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public string AddressID { get; set; }
        public Nullable<long> LiminalWalletID { get; set; }
        public string FireblocksWalletID { get; set; }
        public string Coin { get; set; }
        public string AddressType { get; set; }
        public string Address { get; set; }
        public Nullable<long> Path { get; set; }
        public string Fullpath { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<int> isInUse { get; set; }
        public Nullable<int> isFreeze { get; set; }
        /// <summary>
        /// DateFreezeRelease is a separate nullable date, and setting it does not change isFreeze.
        /// </summary>
        public Nullable<System.DateTime> DateFreezeRelease { get; set; }
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }
    }
}
