/*
 * Holds one payment's nullable decimal Amount, its TransactionHash and external address, and ties
 * it back to a transaction by the TransactionID string.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblT_Transaction_Payment
    {
        public long ID { get; set; }
        public Nullable<decimal> Amount { get; set; }
        public string ExternalAddress { get; set; }
        public string ReceiptURL { get; set; }
        public string TransactionHash { get; set; }
        public string TransactionID { get; set; }
    }
}
