/*
 * Row type for an asset record with ContractAddress, NativeAsset, Decimals and NetworkFee, keeping
 * the raw Payload string.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblM_Assets_Fireblocks
    {
        public long ID { get; set; }
        public string FireblocksID { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string ContractAddress { get; set; }
        public string NativeAsset { get; set; }
        public Nullable<long> Decimals { get; set; }
        public Nullable<decimal> NetworkFee { get; set; }
        /// <summary>
        /// Here isAvailable and isActive are nullable long, whereas tblM_Coin uses int for the same
        /// fields.
        /// </summary>
        public Nullable<long> isAvailable { get; set; }
        public Nullable<long> isActive { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public string Payload { get; set; }
    }
}
