/*
 * Declares a single long ID that stays 0 until it is set.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblT_Webhook
    {
        public long ID { get; set; }
    }
}
