namespace PribeTec.INT
{
    using System;
    
    public partial class tblT_User_ForgotPassword
    {
        public long ID { get; set; }
    }
}
