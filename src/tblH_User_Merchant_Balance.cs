/*
 * Row type for a balance record under a CompanyID, MerchantID and BalanceID, holding the previous
 * balance, amount, commission, fees and resulting balances for a TransactionID.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblH_User_Merchant_Balance
    {
        public long ID { get; set; }
        public string CompanyID { get; set; }
        public string MerchantID { get; set; }
        public string BalanceID { get; set; }
        public string TransactionID { get; set; }
        public string Type { get; set; }
        public Nullable<decimal> BalancePrevious { get; set; }
        public Nullable<decimal> Amount { get; set; }
        public Nullable<decimal> Commision { get; set; }
        /// <summary>
        /// Unlike the decimal amounts beside it, this is a double, so a value such as 0.1 is stored
        /// only approximately.
        /// </summary>
        public Nullable<double> CommisionInPercentage { get; set; }
        public Nullable<decimal> GasFee { get; set; }
        public Nullable<decimal> NetworkFee { get; set; }
        public Nullable<decimal> Balance { get; set; }
        public Nullable<decimal> BalanceHold { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public string Status { get; set; }
    }
}
