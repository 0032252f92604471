namespace PribeTec.INT.Model.Liminal.Address
{
    /// <summary>
    /// Request body for one new deposit address of a custody wallet. Property names are written
    /// to the JSON as they are spelled.
    /// </summary>
    public class GenerateSingleAddressRequest
    {

        public Wallet wallet { get; set; }
        /// <summary>
        /// Derivation index of the new address, one past the latest index stored locally.
        /// </summary>
        public int path { get; set; }

        public class Wallet
        {
            public string coin { get; set; }
            public int walletId { get; set; }
            public bool allToken { get; set; }
        }

    }
}
