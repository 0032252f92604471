/*
 * Defines one user role by string RoleID, name and description, with a nullable active flag and
 * creation details, as plain properties.
 */
using System;

namespace PribeTec.INT
{
    public class tblM_User_Role
    {
        public long ID { get; set; }
        public string RoleID { get; set; }
        public string Role { get; set; }
        public string Description { get; set; }
        public int? isActive { get; set; }
        public DateTime? DateCreated { get; set; }
        public string CreatedBy { get; set; }
    }
}
