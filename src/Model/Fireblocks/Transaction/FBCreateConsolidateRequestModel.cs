/*
 * Holds the request body for a consolidation transfer: an operation name, an external id, an
 * asset, a source and a destination each given by type, subType and id, and an amount.
 */
namespace PribeTec.INT.Model.Fireblocks.Transaction
{
    public class FBCreateConsolidateRequestModel
    {

        public string operation { get; set; }
        public string externalTxId { get; set; }
        public string assetId { get; set; }
        public Source source { get; set; }
        public Destination destination { get; set; }
        /// <summary>
        /// The amount is kept as text, so this model does no numeric parsing or rounding.
        /// </summary>
        public string amount { get; set; }

        public class Source
        {
            public string type { get; set; }
            public string subType { get; set; }
            public string id { get; set; }
        }

        public class Destination
        {
            public string type { get; set; }
            public string subType { get; set; }
            public string id { get; set; }
        }

    }
}
