/*
 * Row type for a Role with a string RoleID and no numeric ID, plus a nullable isActive and
 * creation and deletion audit fields.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblM_Admin_Role
    {
        public string RoleID { get; set; }
        public string Role { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public Nullable<int> isActive { get; set; }
        public string DeletedBy { get; set; }
        public Nullable<System.DateTime> DateDeleted { get; set; }
    }
}
