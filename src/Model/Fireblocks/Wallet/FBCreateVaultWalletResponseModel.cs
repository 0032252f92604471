namespace PribeTec.INT.Model.Fireblocks.Wallet
{
    /// <summary>
    /// Only the address is kept. Any other fields in the reply are dropped. The items of a vault
    /// asset's address list are read into this model too.
    /// </summary>
    public class FBCreateVaultWalletResponseModel
    {

        public string address { get; set; }

    }
}
