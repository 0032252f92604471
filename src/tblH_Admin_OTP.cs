/*
 * Consists of a single long ID property with a public getter and setter.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblH_Admin_OTP
    {
        public long ID { get; set; }
    }
}
