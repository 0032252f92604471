/*
 * WCF contract for user accounts: registration and login, each with a verify step and an OTP
 * regeneration call, password reset and change, user management under em, invited users, profile
 * data, email change and two-factor settings.
 */
using PribeTec.INT.Model.Service;
using System.ServiceModel;

namespace PribeTec.INT.Script.Service.App.v1
{
    /// <summary>
    /// Registration, login, password reset, the invited-user calls and the caller's own profile
    /// calls run without the em argument that the other operations take.
    /// </summary>
    [ServiceContract]
    public interface IUserV1Service
    {
        [OperationContract]
        OutputModel Register(tblM_User x);

        /// <summary>
        /// RegisterVerify and regenerateOTPRegister take a tblH_User_Register, not the tblM_User
        /// that Register takes; the contract fixes no order among the three calls.
        /// </summary>
        [OperationContract]
        OutputModel RegisterVerify(tblH_User_Register x);

        [OperationContract]
        OutputModel regenerateOTPRegister(tblH_User_Register x);

        [OperationContract]
        OutputModel Login(tblM_User x);

        /// <summary>
        /// Login follows the same pattern, with tblH_User_Login as the type for the second step.
        /// </summary>
        [OperationContract]
        OutputModel LoginVerify(tblH_User_Login x);

        [OperationContract]
        OutputModel regenerateOTP(tblH_User_Login x);

        [OperationContract]
        void viewUser(vw_User x);

        [OperationContract]
        OutputModel forgotPassword(tblM_User x);

        [OperationContract]
        OutputModel checkForgotPassword(tblT_User_ForgotPassword x);

        [OperationContract]
        OutputModel changePassword(tblT_User_ForgotPassword x);

        [OperationContract]
        OutputModel getUserFilter(string em, UserFilterModel fil);

        [OperationContract]
        OutputModel getUserDetail(string em, tblM_User fil);

        [OperationContract]
        OutputModel addUser(string em, tblM_User x);

        [OperationContract]
        OutputModel getInvitedUser(tblM_User x);

        [OperationContract]
        OutputModel updateInvitedUser(tblM_User x);

        [OperationContract]
        OutputModel banUser(string em, tblM_User x);

        [OperationContract]
        void testEmail();

        /// <summary>
        /// Takes a bare string x instead of a model; it is one of three operations here with no
        /// model argument, together with testEmail and get2FA.
        /// </summary>
        [OperationContract]
        OutputModel getUserData(string x);

        [OperationContract]
        OutputModel updateUserData(tblM_User x);

        [OperationContract]
        OutputModel updatePassword(PasswordChangeModel x);

        [OperationContract]
        OutputModel updateEmailOTP(tblM_User x);

        /// <summary>
        /// Unlike updateEmailOTP, which takes only a tblM_User, this takes em and a tblH_User_OTP,
        /// the same pairing the settings contract uses for API keys.
        /// </summary>
        [OperationContract]
        OutputModel updateEmail(string em, tblH_User_OTP x);

        [OperationContract]
        OutputModel enable2FA(string em, tblM_User_2FA x);

        [OperationContract]
        OutputModel get2FA(string em);
    }
}
