namespace PribeTec.INT
{
    using System;
    
    public partial class vw_Address_Dynamic
    {
        public long ID { get; set; }
        public string CoinID { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
    }
}
