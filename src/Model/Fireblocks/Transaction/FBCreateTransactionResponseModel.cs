/*
 * Carries the id and status returned for a created transaction, along with one system message that
 * has a type and a text.
 */
namespace PribeTec.INT.Model.Fireblocks.Transaction
{
    public class FBCreateTransactionResponseModel
    {

        public string id { get; set; }
        public string status { get; set; }
        public SystemMessages systemMessages { get; set; }

        public class SystemMessages
        {
            public string type { get; set; }
            public string message { get; set; }
        }

    }
}
