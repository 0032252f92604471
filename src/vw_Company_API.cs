/*
 * Ties an APIKey string to a company and merchant, with creation, update and expiry dates,
 * CreatedBy and a nullable int isActive.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class vw_Company_API
    {
        public long ID { get; set; }
        public string APIKey { get; set; }
        public string CompanyID { get; set; }
        public string MerchantID { get; set; }
        public DateTime? DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public int? isActive { get; set; }
        public DateTime? DateExpired { get; set; }
        public DateTime? DateUpdated { get; set; }
    }
}
