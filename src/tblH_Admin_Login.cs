/*
 * Holds only a non-nullable long ID, so a fresh instance reports 0.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblH_Admin_Login
    {
        public long ID { get; set; }
    }
}
