/*
 * Row type storing a Type, a Header and a Request with a nullable RequestDate, plus a Response
 * with its own nullable ResponseDate.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblH_Partner_Webhook
    {
        public long ID { get; set; }
        public string Type { get; set; }
        public string Header { get; set; }
        public string Request { get; set; }
        public Nullable<System.DateTime> RequestDate { get; set; }
        public string Response { get; set; }
        public Nullable<System.DateTime> ResponseDate { get; set; }
    }
}
