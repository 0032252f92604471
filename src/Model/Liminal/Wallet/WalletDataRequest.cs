namespace PribeTec.INT.Model.Liminal.Wallet
{
    /// <summary>
    /// Request body for the balances, label, keys and tokens of a custody wallet.
    /// </summary>
    public class WalletDataRequest
    {

        public Wallet wallet { get; set; }

        public class Wallet
        {
            public string coin { get; set; }
            public int walletId { get; set; }
            public bool allToken { get; set; }
        }

    }
}
