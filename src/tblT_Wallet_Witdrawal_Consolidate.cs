/*
 * Contains only a long ID property, with a public getter and setter.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblT_Wallet_Witdrawal_Consolidate
    {
        public long ID { get; set; }
    }
}
