/*
 * Joins a commission rate, held as a nullable double, with the merchant's ID and MerchantName and
 * the company ID and creation date.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class vw_Company_Merchant_Commission
    {
        public long ID { get; set; }
        public string CommisionID { get; set; }
        public Nullable<double> Commission { get; set; }
        public string MerchantID { get; set; }
        public string MerchantName { get; set; }
        public string CompanyID { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
    }
}
