/*
 * Row type for a coin with chain, parent and symbol names, Network, ImageURL, NetworkFee and
 * FireblocksID.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblM_Coin
    {
        public long ID { get; set; }
        public string CoinID { get; set; }
        public string ChainName { get; set; }
        public string ParentName { get; set; }
        public string Symbol { get; set; }
        public string Withdrawal { get; set; }
        public string Deposit { get; set; }
        /// <summary>
        /// isHaveToken, isActive and isAvailable are nullable ints, while Withdrawal and Deposit
        /// are strings.
        /// </summary>
        public Nullable<int> isHaveToken { get; set; }
        public string Network { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<int> isAvailable { get; set; }
        public string ImageURL { get; set; }
        public Nullable<decimal> NetworkFee { get; set; }
        public string FireblocksID { get; set; }
    }
}
