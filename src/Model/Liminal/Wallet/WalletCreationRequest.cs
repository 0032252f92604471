namespace PribeTec.INT.Model.Liminal.Wallet
{
    /// <summary>
    /// Request body for a new custody wallet of one coin.
    /// </summary>
    public class WalletCreationRequest
    {

        public string cloudProvider { get; set; }
        public Wallet wallet { get; set; }

        public class Wallet
        {
            public string coin { get; set; }
            /// <summary>
            /// "Deposit" or "Withdrawal".
            /// </summary>
            public string walletType { get; set; }
        }

    }
}
