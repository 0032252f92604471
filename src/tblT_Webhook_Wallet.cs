/*
 * Defines one public long ID property and nothing else.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblT_Webhook_Wallet
    {
        public long ID { get; set; }
    }
}
