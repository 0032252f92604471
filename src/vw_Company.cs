/*
 * Lists a company's ID, CompanyID and name with nullable DateJoin and DateCreated dates and three
 * nullable int status flags.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class vw_Company
    {
        public string CompanyID { get; set; }
        public Nullable<System.DateTime> DateJoin { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<int> isBanned { get; set; }
        public Nullable<int> isVerified { get; set; }
        public long ID { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public string Name { get; set; }
    }
}
