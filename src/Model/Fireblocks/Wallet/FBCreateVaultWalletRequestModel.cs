namespace PribeTec.INT.Model.Fireblocks.Wallet
{
    /// <summary>
    /// Request body for a new deposit address of one asset in a vault account. The vault and the
    /// asset are given in the path, not here.
    /// </summary>
    public class FBCreateVaultWalletRequestModel
    {

        public string eosAccountName { get; set; }

    }
}
