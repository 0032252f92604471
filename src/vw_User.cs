namespace PribeTec.INT
{
    using System;
    
    public partial class vw_User
    {
        public string Role { get; set; }
        public string UserID { get; set; }
    }
}
