namespace PribeTec.INT
{
    using System;
    
    public partial class tblH_User_Register
    {
        public long ID { get; set; }
    }
}
