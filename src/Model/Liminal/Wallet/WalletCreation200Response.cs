using System.Collections.Generic;

namespace PribeTec.INT.Model.Liminal.Wallet
{
    /// <summary>
    /// Reply to a wallet creation: one item per wallet the provider made.
    /// </summary>
    public class WalletCreation200Response
    {

        public bool success { get; set; }
        public List<Data> data { get; set; }

        public class Data
        {
            public long walletId { get; set; }
            public string walletAddress { get; set; }
            public string chain { get; set; }
            public string coin { get; set; }
            public string parentChain { get; set; }
        }

    }
}
