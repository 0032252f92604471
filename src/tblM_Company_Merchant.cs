/*
 * Describes a merchant under a company, including a callback URL and signing key, as plain
 * properties with no behaviour or validation.
 */
using System;

namespace PribeTec.INT
{
    public class tblM_Company_Merchant
    {
        public long ID { get; set; }
        public string CompanyID { get; set; }
        public string MerchantID { get; set; }
        public string MerchantName { get; set; }
        public string MerchantDesc { get; set; }
        public string CallbackURL { get; set; }
        public string CallbackSigningKey { get; set; }
        /// <summary>
        /// isActive is nullable, so a reader must treat null apart from any numeric flag value.
        /// </summary>
        public int? isActive { get; set; }
        public DateTime? DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? DateUpdated { get; set; }
        public DateTime? DateDeleted { get; set; }
    }
}
