namespace PribeTec.INT.Model.Liminal.Address
{
    /// <summary>
    /// Reply to a single address request. Only success and the new address are kept.
    /// </summary>
    public class GenerateSingleAddress200Response
    {

        public bool success { get; set; }
        public Data data { get; set; }

        public class Data
        {
            public string address { get; set; }
            /// <summary>
            /// Full derivation path as text, e.g. "0/0/12"; callers read its third part as the
            /// index.
            /// </summary>
            public string path { get; set; }
        }

    }
}
