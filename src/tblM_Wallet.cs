using System;

namespace PribeTec.INT
{
    public class tblM_Wallet
    {
        public long ID { get; set; }
        public string WalletID { get; set; }
        public long? LiminalWalletID { get; set; }
        public string FireblocksWalletID { get; set; }
        public string Name { get; set; }
        public string BalanceString { get; set; }
        /// <summary>
        /// Each numeric balance has a string column beside it; converting the double? to decimal
        /// needs an explicit cast.
        /// </summary>
        public double? Balance { get; set; }
        public string SpendableBalanceString { get; set; }
        public double? SpendableBalance { get; set; }
        public string Coin { get; set; }
        public string Chain { get; set; }
        public string ParentChain { get; set; }
        public string Symbol { get; set; }
        public string Keys { get; set; }
        public string Address { get; set; }
        public int? isCanCreateAddress { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// isActive is a long? here, as on vw_Wallet and the Fireblocks asset tables, but an int? on
        /// most other shapes, so code that reads flags generically must accept both widths.
        /// </summary>
        public long? isActive { get; set; }
        public DateTime? DateCreated { get; set; }
        public string Payload { get; set; }
    }
}
