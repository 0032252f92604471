namespace PribeTec.INT
{
    using System;
    
    public partial class vwh_Company_Merchant_Commission
    {
        public long ID { get; set; }
    }
}
