/*
 * Stores one user's two-factor keys in two string forms, plus an active flag and a creation time,
 * with no logic.
 */
using System;

namespace PribeTec.INT
{
    public class tblM_User_2FA
    {
        public long ID { get; set; }
        public string UserID { get; set; }
        public string AccountKey { get; set; }
        public string ManualEntryKey { get; set; }
        public int? isActive { get; set; }
        public DateTime? DateCreated { get; set; }
    }
}
