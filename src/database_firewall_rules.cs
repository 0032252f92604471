/*
 * Carries a single 64-bit ID, which reads 0 on a new instance until assigned.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class database_firewall_rules
    {
        public long ID { get; set; }
    }
}
