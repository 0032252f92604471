/*
 * Maps a Name to a nullable double Value, keyed by ID.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblM_Setting_Time
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public Nullable<double> Value { get; set; }
    }
}
