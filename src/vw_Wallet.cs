/*
 * Carries one wallet as a flat record with its balances, coin and chain names, address and vendor
 * wallet IDs, plus a list of tokens and a free Payload string. It has only auto-properties and no
 * checks.
 */
namespace PribeTec.INT
{
    using System;
    using System.Collections.Generic;
    using PribeTec.INT.Model.Liminal;
    using System.ComponentModel.DataAnnotations;

    // vw_Wallet
    public class vw_Wallet
    {
        public long ID { get; set; }
        public string WalletID { get; set; }
        public Nullable<long> LiminalWalletID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Balance and SpendableBalance each have a string form and a double form that the class
        /// does not keep in step.
        /// </summary>
        public string BalanceString { get; set; }
        public Nullable<double> Balance { get; set; }
        public string SpendableBalanceString { get; set; }
        public Nullable<double> SpendableBalance { get; set; }
        public string CoinID { get; set; }
        public string Coin { get; set; }
        public string ChainName { get; set; }
        public string Chain { get; set; }
        public string ParentName { get; set; }
        public string ParentChain { get; set; }
        public string Symbol { get; set; }
        public string Keys { get; set; }
        public string Address { get; set; }
        public Nullable<int> isCanCreateAddress { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// isActive is a nullable long here, not a nullable int as in the other records.
        /// </summary>
        public Nullable<long> isActive { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public string ImageURL { get; set; }
        
        public string FireblocksWalletID { get; set; }
        public string FireblocksCoinID { get; set; }
        
        public List<LiminalTokenModel> Tokens { get; set; }
        public string Payload { get; set; }
    }
}
