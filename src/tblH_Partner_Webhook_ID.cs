/*
 * Row type shaped like the partner webhook record but carrying a TXID and only the request side.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblH_Partner_Webhook_ID
    {
        public long ID { get; set; }
        public string Type { get; set; }
        public string Header { get; set; }
        public string TXID { get; set; }
        public string Request { get; set; }
        public Nullable<System.DateTime> RequestDate { get; set; }
    }
}
