/*
 * Holds the request body for an outbound transaction. It has the same fields as the consolidation
 * request, except that the destination is a one-time address with a tag instead of a typed id, and
 * it adds a gross-amount flag.
 */
namespace PribeTec.INT.Model.Fireblocks.Transaction
{
    public class FBCreateTransactionRequestModel
    {

        public string operation { get; set; }
        public string externalTxId { get; set; }
        public string assetId { get; set; }
        public Source source { get; set; }
        public Destination destination { get; set; }
        public string amount { get; set; }
        /// <summary>
        /// This flag is sent as it stands; because it is a bool, it is false when left unset.
        /// </summary>
        public bool treatAsGrossAmount { get; set; }

        public class Source
        {
            public string type { get; set; }
            public string subType { get; set; }
            public string id { get; set; }
        }

        public class Destination
        {
            public string type { get; set; }
            public OneTimeAddress oneTimeAddress { get; set; }

        }

        public class OneTimeAddress
        {
            public string address { get; set; }
            public string tag { get; set; }
        }

    }
}
