namespace PribeTec.INT
{
    using System;
    
    public partial class vw_Customer
    {
        public string CompanyID { get; set; }
        public string CustomerEmail { get; set; }
        public string CustomerID { get; set; }
        public string CustomerName { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<int> isActive { get; set; }
        public string MerchantID { get; set; }
    }
}
