namespace PribeTec.INT
{
    using System;
    
    public partial class vw_Company_Merchant_Balance
    {
        public Nullable<decimal> Balance { get; set; }
        public string BalanceID { get; set; }
        public string CoinID { get; set; }
        public string CompanyID { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<int> isToken { get; set; }
        public string MerchantID { get; set; }
    }
}
