/*
 * Describes a token by name, symbol, identifiers, address and image link, with a nullable decimal
 * NetworkFee and a nullable int isActive flag.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblM_Coin_CARDANO_Token
    {
        public long ID { get; set; }
        public string Address { get; set; }
        public string Coin { get; set; }
        public string ImageURL { get; set; }
        public Nullable<int> isActive { get; set; }
        public string Name { get; set; }
        public Nullable<decimal> NetworkFee { get; set; }
        public string Symbol { get; set; }
        public string TokenID { get; set; }
        public string Type { get; set; }
    }
}
