namespace PribeTec.INT
{
    using System;
    
    public partial class vw_Company_Merchant_Address
    {
        public string AddressID { get; set; }
        public string CoinID { get; set; }
        public string CompanyID { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<int> isTokenSupported { get; set; }
        public string MerchantID { get; set; }
    }
}
