namespace PribeTec.INT
{
    using System;
    using System.Collections.Generic;
    
    public partial class vw_Transaction
    {
        public string AddressID { get; set; }
        public string CompanyID { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public Nullable<int> isActive { get; set; }
        public string MerchantID { get; set; }
        public string PartnerReferenceID { get; set; }
        public List<tblT_Transaction_Payment> Payments { get; set; }
        public string PaymentType { get; set; }
        public string Status { get; set; }
        public string TransactionID { get; set; }
    }
}
