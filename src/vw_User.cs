/*
 * Plain settable properties with no logic for one user: string keys for user, company and role,
 * name and email, nullable int active, banned and verified flags, a long ID, and ban details.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class vw_User
    {
        public string Role { get; set; }
        public string UserID { get; set; }
        public string CompanyID { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string RoleID { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<int> isBanned { get; set; }
        public Nullable<int> isVerified { get; set; }
        public long ID { get; set; }
        public string BannedBy { get; set; }
        public Nullable<System.DateTime> DateBanned { get; set; }
    }
}
