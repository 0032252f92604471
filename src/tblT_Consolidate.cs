/*
 * Records one blockchain transaction as plain properties, with its addresses, amount, gas fee
 * figures, block number and raw payload. It holds both a string ConsolidateID and a long ID.
 */
using System;

namespace PribeTec.INT
{
    public class tblT_Consolidate
    {
        public string ConsolidateID { get; set; }
        public long ID { get; set; }
        public string TransactionID { get; set; }
        public string TxType { get; set; }
        public int? Status { get; set; }
        public string WalletID { get; set; }
        public int? Type { get; set; }
        public string Chain { get; set; }
        public DateTime? Timestamp { get; set; }
        public long? TransactionSequenceID { get; set; }
        public string SequenceID { get; set; }
        public string Identifier { get; set; }
        public string TxNonce { get; set; }
        /// <summary>
        /// Amount is a string while USDAmount is decimal?, so the amount must be parsed before any
        /// arithmetic, and the caller handles parse failures.
        /// </summary>
        public string Amount { get; set; }
        public string FromAddress { get; set; }
        public string DestinationAddress { get; set; }
        public string Asset { get; set; }
        public decimal? USDAmount { get; set; }
        public decimal? BaseGasFees { get; set; }
        public decimal? MaxFeesPerGas { get; set; }
        /// <summary>
        /// MaxPriorityFeeGas is double?, unlike the decimal? fee fields around it. C# has no
        /// implicit conversion between decimal and double, so mixing them needs an explicit cast.
        /// </summary>
        public double? MaxPriorityFeeGas { get; set; }
        public decimal? LessBaseGasFees { get; set; }
        public decimal? MaxTransactionFees { get; set; }
        public long? BlockNumber { get; set; }
        public string Memo { get; set; }
        public string Raw { get; set; }
    }
}
