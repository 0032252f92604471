using System.Collections.Generic;

namespace PribeTec.INT.Model.Liminal.Transfer
{
    /// <summary>
    /// Request body for sending a token held by the wallet. Same shape as the coin request, with
    /// tokenOptions naming the token.
    /// </summary>
    public class TransferUsingTokenRequest
    {

        public Wallet wallet { get; set; }
        public Transactions transactions { get; set; }

        public class Wallet
        {
            public string coin { get; set; }
            public int walletId { get; set; }
            public bool allToken { get; set; }
            public TokenOptions tokenOptions { get; set; }
        }

        public class TokenOptions
        {
            public string tokenName { get; set; }
            /// <summary>
            /// Contract address of the token on the wallet's chain.
            /// </summary>
            public string tokenAddress { get; set; }
        }

        public class Transactions
        {
            public RecipientsData recipientsData { get; set; }
        }

        public class RecipientsData
        {
            public string sequenceId { get; set; }
            public List<Recipient> recipients { get; set; }
        }

        public class Recipient
        {
            public string address { get; set; }
            public decimal amount { get; set; }
        }

    }
}
