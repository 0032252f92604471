using System.Collections.Generic;

namespace PribeTec.INT.Model.Liminal.Wallet
{
    /// <summary>
    /// Reply to a wallet data request. Datas carries the wallet itself and Result its tokens; the
    /// two keys are capitalised in the JSON as they are here.
    /// </summary>
    public class WalletData200Response
    {

        public bool success { get; set; }
        public Data data { get; set; }

        public class Data
        {
            public Datas Datas { get; set; }
            public Result Result { get; set; }
        }

        public class Datas
        {
            /// <summary>
            /// Balances are strings, e.g. "1.5"; parse them before comparing or adding.
            /// </summary>
            public string balanceString { get; set; }
            public string spendableBalanceString { get; set; }
            public string label { get; set; }
            public List<string> keys { get; set; }
        }

        public class Result
        {
            public List<Token> tokens { get; set; }
        }

        /// <summary>
        /// Same members as LiminalTokenModel, which callers copy them into.
        /// </summary>
        public class Token
        {
            public string id { get; set; }
            public string symbol { get; set; }
            public string balance { get; set; }
            public string balanceusd { get; set; }
            public string walletid { get; set; }
            public string identifier { get; set; }
            public string decimalplaces { get; set; }
            public string imageurl { get; set; }
        }

    }
}
