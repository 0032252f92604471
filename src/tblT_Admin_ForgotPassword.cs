/*
 * Exposes only a long ID, which is 0 until assigned.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblT_Admin_ForgotPassword
    {
        public long ID { get; set; }
    }
}
