namespace PribeTec.INT.Model.Fireblocks.Vault
{
    /// <summary>
    /// Request body for a new vault account. Property names are written to the JSON as they are
    /// spelled; the reply is read into FBGetVaultDetailResponseModel.
    /// </summary>
    public class FBCreateVaultRequestModel
    {

        public string name { get; set; }
        public bool hiddenOnUI { get; set; }
        public string customerRefId { get; set; }
        public bool autoFuel { get; set; }
        /// <summary>
        /// "MPC" for the vaults made here.
        /// </summary>
        public string vaultType { get; set; }
        public bool autoAssign { get; set; }

    }
}
