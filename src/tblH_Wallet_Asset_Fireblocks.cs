namespace PribeTec.INT
{
    using System;
    
    public partial class tblH_Wallet_Asset_Fireblocks
    {
        public long ID { get; set; }
        public string FireblocksWalletID { get; set; }
        public string Coin { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// isActive is a nullable long here, whereas the address tables use int.
        /// </summary>
        public Nullable<long> isActive { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public string Payload { get; set; }
    }
}
