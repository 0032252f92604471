using System.Collections.Generic;

namespace PribeTec.INT.Model.Liminal.Transfer
{
    /// <summary>
    /// Request body for sending the wallet's native coin. Property names are written to the JSON
    /// as they are spelled.
    /// </summary>
    public class TransferUsingCoinRequest
    {

        public Wallet wallet { get; set; }
        public Transactions transactions { get; set; }

        public class Wallet
        {
            public string coin { get; set; }
            public int walletId { get; set; }
            public bool allToken { get; set; }
        }

        public class Transactions
        {
            public RecipientsData recipientsData { get; set; }
        }

        public class RecipientsData
        {
            /// <summary>
            /// The partner's reference of the transfer, so a repeated request can be recognised.
            /// </summary>
            public string sequenceId { get; set; }
            public List<Recipient> recipients { get; set; }
        }

        public class Recipient
        {
            public string address { get; set; }
            /// <summary>
            /// Amount in whole coins (not in the smallest unit), sent as a JSON number.
            /// </summary>
            public decimal amount { get; set; }
        }

    }
}
