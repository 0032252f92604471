/*
 * Row type for the TRON token set. It matches the BSC, ETH and SOL token classes member for
 * member, so the same field handling applies to each.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblM_Coin_TRON_Token
    {
        public long ID { get; set; }
        public string TokenID { get; set; }
        public string Name { get; set; }
        public string Symbol { get; set; }
        public string Coin { get; set; }
        public string Type { get; set; }
        public string Address { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<int> isAvailable { get; set; }
        public string ImageURL { get; set; }
        /// <summary>
        /// NetworkFee is a nullable decimal, so null means no stored value, not zero.
        /// </summary>
        public Nullable<decimal> NetworkFee { get; set; }
        public string FireblocksID { get; set; }
    }
}
