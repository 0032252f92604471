namespace PribeTec.INT
{
    using System;
    
    public partial class vw_Admin
    {
        public long ID { get; set; }
    }
}
