/*
 * Exposes an admin's ID, AdminID, email and three nullable int flags, and has no Password member.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class vw_Admin
    {
        public long ID { get; set; }
        public string AdminID { get; set; }
        public string Email { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<int> isBanned { get; set; }
        public Nullable<int> isVerified { get; set; }
    }
}
