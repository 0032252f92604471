/*
 * Carries one company-merchant credential record as settable properties with no logic. ID starts
 * at 0 and every other member starts null until assigned.
 */
using System;

namespace PribeTec.INT
{
    public class tblM_Company_API
    {
        public long ID { get; set; }
        public string CompanyID { get; set; }
        public string MerchantID { get; set; }
        public string APIKey { get; set; }
        public string SecretKey { get; set; }
        public DateTime? DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public int? isActive { get; set; }
        public DateTime? DateExpired { get; set; }
        public DateTime? DateUpdated { get; set; }
    }
}
