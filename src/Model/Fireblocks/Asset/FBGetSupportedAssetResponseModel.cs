namespace PribeTec.INT.Model.Fireblocks.Asset
{
    /// <summary>
    /// One item of the provider's supported-assets list. Field names match its JSON keys.
    /// </summary>
    public class FBGetSupportedAssetResponseModel
    {

        public string id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// "BASE_ASSET" for a chain's own coin, else the token standard (e.g. "ERC20", "BEP20").
        /// </summary>
        public string type { get; set; }
        public string contractAddress { get; set; }
        /// <summary>
        /// Asset id of the chain's coin, e.g. "ETH" for "USDT_ERC20".
        /// </summary>
        public string nativeAsset { get; set; }
        public int? decimals { get; set; }

    }
}
