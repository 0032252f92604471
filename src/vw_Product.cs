/*
 * Carries one product as a flat record with its merchant, company, coin or token, price and
 * creator details, using only auto-properties with no checks. Price and PriceInUSDT are separate
 * decimals that the class does not derive from one another, so whoever fills the record sets both.
 */
namespace PribeTec.INT
{
    using System;
    using System.ComponentModel.DataAnnotations;

    // vw_Product
    public class vw_Product
    {
        public string ProductID { get; set; }
        public string MerchantID { get; set; }
        public string MerchantName { get; set; }
        public string CompanyID { get; set; }
        public string CompanyName { get; set; }
        public string ProductName { get; set; }
        public string ProductDesc { get; set; }
        public string PaymentID { get; set; }
        public string CoinID { get; set; }
        /// <summary>
        /// isToken is a nullable int flag, so a lifted test such as isToken == 1 is false when it
        /// is null.
        /// </summary>
        public Nullable<int> isToken { get; set; }
        public string TokenID { get; set; }
        public string Symbol { get; set; }
        public string Coin { get; set; }
        public string Token { get; set; }
        public string Type { get; set; }
        public string Currency { get; set; }
        public Nullable<decimal> Price { get; set; }
        public Nullable<decimal> PriceInUSDT { get; set; }
        public string ImageURL { get; set; }
        public Nullable<int> isActive { get; set; }
        /// <summary>
        /// Sold is a nullable int, so a missing value stays distinct from 0.
        /// </summary>
        public Nullable<int> Sold { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public Nullable<System.DateTime> DateUpdated { get; set; }
        public Nullable<System.DateTime> DateDeleted { get; set; }
        public string CreatedByFirstName { get; set; }
        public string CreatedByLastName { get; set; }
        public string CoinImageURL { get; set; }
        public string TokenImageURL { get; set; }
    }
}
