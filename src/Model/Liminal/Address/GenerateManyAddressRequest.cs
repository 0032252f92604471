namespace PribeTec.INT.Model.Liminal.Address
{
    /// <summary>
    /// Request body for a range of new deposit addresses of a custody wallet.
    /// </summary>
    public class GenerateManyAddressRequest
    {

        public Wallet wallet { get; set; }
        public Path path { get; set; }

        public class Wallet
        {
            public string coin { get; set; }
            public int walletId { get; set; }
            public bool allToken { get; set; }
        }

        /// <summary>
        /// Derivation indexes of the range; both ends are included.
        /// </summary>
        public class Path
        {
            public int startIndex { get; set; }
            public int endIndex { get; set; }
        }

    }
}
