/*
 * Links a product to a PaymentID with its own price as plain properties. Like the product shape,
 * it has string keys and no long ID.
 */
using System;

namespace PribeTec.INT
{
    public class tblM_Company_Merchant_Product_Price
    {
        public string PriceID { get; set; }
        public string ProductID { get; set; }
        public string PaymentID { get; set; }
        public string MerchantID { get; set; }
        public decimal? Price { get; set; }
        public int? isActive { get; set; }
        public DateTime? DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? DateUpdated { get; set; }
        public DateTime? DateDeleted { get; set; }
    }
}
