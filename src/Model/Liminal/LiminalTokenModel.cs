namespace PribeTec.INT.Model.Liminal
{
    /// <summary>
    /// One token of a custody wallet, copied from the provider's wallet data. Every value is kept
    /// as the provider's string, amounts included.
    /// </summary>
    public class LiminalTokenModel
    {

        public string id { get; set; }
        public string symbol { get; set; }
        public string balance { get; set; }
        public string balanceusd { get; set; }
        public string walletid { get; set; }
        public string identifier { get; set; }
        public string decimalplaces { get; set; }
        /// <summary>
        /// Filled from the local token tables when the provider sends an empty URL.
        /// </summary>
        public string imageurl { get; set; }

    }
}
