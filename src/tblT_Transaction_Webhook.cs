/*
 * Stores a webhook call for a transaction: the target URL, the Data string sent, the Response
 * text, and when and whether it was sent.
 */
namespace PribeTec.INT
{
    using System;
    
    public partial class tblT_Transaction_Webhook
    {
        public long ID { get; set; }
        public string CompanyID { get; set; }
        public string Data { get; set; }
        public Nullable<System.DateTime> DateSent { get; set; }
        /// <summary>
        /// isSent is a nullable int and DateSent a nullable DateTime, and the two are set
        /// independently.
        /// </summary>
        public Nullable<int> isSent { get; set; }
        public string MerchantID { get; set; }
        public string PaymentType { get; set; }
        public string Remarks { get; set; }
        public string Response { get; set; }
        public string Status { get; set; }
        public string TransactionID { get; set; }
        public string URL { get; set; }
        public string WebhookID { get; set; }
    }
}
