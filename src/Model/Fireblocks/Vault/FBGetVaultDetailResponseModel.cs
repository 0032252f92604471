/*
 * Describes one vault as returned by a detail query: its id, name, flags and customer reference,
 * plus a list of per-asset balances.
 */
using System.Collections.Generic;

namespace PribeTec.INT.Model.Fireblocks.Vault
{
    public class FBGetVaultDetailResponseModel
    {

        public string id { get; set; }
        public string name { get; set; }
        public List<Asset> assets { get; set; }
        public bool hiddenOnUI { get; set; }
        public string customerRefId { get; set; }
        public bool autoFuel { get; set; }

        public class RewardsInfo
        {
            public string pendingRewards { get; set; }
        }

        public class Asset
        {
            public string id { get; set; }
            /// <summary>
            /// Total, available, pending, frozen and locked amounts are all strings, so callers
            /// must parse them before doing any arithmetic.
            /// </summary>
            public string total { get; set; }
            public string available { get; set; }
            public string pending { get; set; }
            public string frozen { get; set; }
            public string lockedAmount { get; set; }
            public string blockHeight { get; set; }
            public string blockHash { get; set; }
            /// <summary>
            /// A nested object that holds the pending rewards, also as text.
            /// </summary>
            public RewardsInfo rewardsInfo { get; set; }
        }

    }
}
