/*
 * Keeps, per coin, a nullable int LatestPathIndex and a nullable long LiminalWalletID.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblM_Setting_Address_Path
    {
        public long ID { get; set; }
        public string Coin { get; set; }
        public Nullable<int> LatestPathIndex { get; set; }
        public Nullable<long> LiminalWalletID { get; set; }
    }
}
