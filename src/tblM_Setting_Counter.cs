/*
 * Holds one nullable int Value, keyed by a long ID.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblM_Setting_Counter
    {
        public long ID { get; set; }
        public Nullable<int> Value { get; set; }
    }
}
