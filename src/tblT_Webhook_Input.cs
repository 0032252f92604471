/*
 * Carries just one member, a non-nullable long ID property.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblT_Webhook_Input
    {
        public long ID { get; set; }
    }
}
