/*
 * Describes a product a merchant sells, with a price in one currency and a separate USDT price, as
 * plain properties with no logic.
 */
using System;

namespace PribeTec.INT
{
    public class tblM_Company_Merchant_Product
    {
        public string ProductID { get; set; }
        public string MerchantID { get; set; }
        public string ProductName { get; set; }
        public string ProductDesc { get; set; }
        public string PaymentID { get; set; }
        public string Currency { get; set; }
        public decimal? Price { get; set; }
        /// <summary>
        /// PriceInUSDT is stored on its own and is not computed from Price here, so changing Price
        /// leaves it as it was.
        /// </summary>
        public decimal? PriceInUSDT { get; set; }
        public string ImageURL { get; set; }
        public int? isActive { get; set; }
        public int? Sold { get; set; }
        public DateTime? DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? DateUpdated { get; set; }
        public DateTime? DateDeleted { get; set; }
    }
}
