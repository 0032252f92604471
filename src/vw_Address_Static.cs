namespace PribeTec.INT
{
    using System;
    
    public partial class vw_Address_Static
    {
        public string AddressID { get; set; }
        public string Coin { get; set; }
        public string CoinID { get; set; }
        public string CompanyID { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<int> isActive { get; set; }
        public string Label { get; set; }
        public string MerchantID { get; set; }
        public string PartnerReferenceID { get; set; }
    }
}
