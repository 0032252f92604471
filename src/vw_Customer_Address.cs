namespace PribeTec.INT
{
    using System;
    
    public partial class vw_Customer_Address
    {
        public long ID { get; set; }
    }
}
