/*
 * Row type holding a Type label plus request and response text, each with its own nullable
 * timestamp.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblH_API_Log
    {
        public long ID { get; set; }
        public string Type { get; set; }
        public string Request { get; set; }
        public Nullable<System.DateTime> RequestDate { get; set; }
        public string Response { get; set; }
        public Nullable<System.DateTime> ResponseDate { get; set; }
    }
}
