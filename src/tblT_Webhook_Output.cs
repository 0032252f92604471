/*
 * Has only a long ID, readable and writable from anywhere.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblT_Webhook_Output
    {
        public long ID { get; set; }
    }
}
