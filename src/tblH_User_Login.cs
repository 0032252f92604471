namespace PribeTec.INT
{
    using System;
    
    public partial class tblH_User_Login
    {
        public long ID { get; set; }
    }
}
