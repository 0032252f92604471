namespace PribeTec.INT.Model.Liminal.Transfer
{
    /// <summary>
    /// Reply to a coin or token transfer; both answer the same shape. Only the fields stored on
    /// the transfer row are kept.
    /// </summary>
    public class Transfer200Response
    {

        public bool success { get; set; }
        public Data data { get; set; }

        public class Data
        {
            /// <summary>
            /// Stays 0 when the reply has no block number yet.
            /// </summary>
            public long blockNumber { get; set; }
            public string fromAddress { get; set; }
            public string identifier { get; set; }
            public string walletid { get; set; }
        }

    }
}
