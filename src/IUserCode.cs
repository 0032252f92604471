using System;

namespace PribeTec.INT
{
    /// <summary>
    /// A row that holds a code mailed to a user, valid until DateExpired and used once (isVerify).
    /// </summary>
    public interface IUserCode
    {
        string Code { get; set; }
        DateTime? DateCreated { get; set; }
        DateTime? DateExpired { get; set; }
        int? isVerify { get; set; }
    }

    public partial class tblH_User_OTP : IUserCode { }
    public partial class tblH_User_Register : IUserCode { }
    public partial class tblH_User_Login : IUserCode { }
    public partial class tblT_User_ForgotPassword : IUserCode { }
}
