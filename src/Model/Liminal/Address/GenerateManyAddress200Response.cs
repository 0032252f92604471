using System.Collections.Generic;

namespace PribeTec.INT.Model.Liminal.Address
{
    /// <summary>
    /// Reply to a range request: one item per generated address.
    /// </summary>
    public class GenerateManyAddress200Response
    {

        public bool success { get; set; }
        public List<Data> data { get; set; }

        public class Data
        {
            public string address { get; set; }
            public string path { get; set; }
        }

    }
}
