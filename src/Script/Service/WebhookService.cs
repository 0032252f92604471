/*
 * Sends a payment or transfer record as a JSON POST to a URL the caller supplies. Each call
 * returns a tblT_Transaction_Webhook row that describes the attempt. Both public methods follow
 * the same path: they stamp the log row from the source entity and call trustConnection. They then
 * copy fields into a TransactionModel, serialize it and post it synchronously with the key header.
 * Finally they map the HTTP outcome, or any exception, onto Status, Remarks and isSent. The
 * certificate callback and TLS setting they change live on the static ServicePointManager, so they
 * are shared by the whole process.
 */
using Newtonsoft.Json;
using PribeTec.INT.Model;
using PribeTec.INT.Model.Service;
using PribeTec.Sec;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace PribeTec.INT.Script.Service
{
    public static class WebhookService
    {
        /// <summary>
        /// Replaces the process-wide certificate callback with one that accepts a server
        /// certificate only when SslPolicyErrors is None. Because ServicePointManager is static,
        /// this affects every connection in the process that consults the callback. Each webhook
        /// call assigns it again.
        /// </summary>
        public static void trustConnection()
        {
            ServicePointManager.ServerCertificateValidationCallback =
                     (se, cert, chain, sslerror) =>
                     {
                         return sslerror == SslPolicyErrors.None;
                     };
        }

        /// <summary>
        /// Builds the log row, posts the transaction and returns the row; every exception is
        /// caught. If data is null, the request is never made and a fresh row with nothing set is
        /// returned, not even Status.
        /// </summary>
        public static tblT_Transaction_Webhook webhook(tblT_Transaction data, string url, string key)
        {
            var webhookdata = new tblT_Transaction_Webhook();

            try
            {
                if (data != null)
                {
                    // A new GUID is made for each attempt, so a retry for the same transaction
                    // yields a separate log row. DateSent records when the attempt started, not
                    // when a reply came.
                    webhookdata.WebhookID = Guid.NewGuid().ToString();
                    webhookdata.CompanyID = data.CompanyID;
                    webhookdata.MerchantID = data.MerchantID;
                    webhookdata.TransactionID = data.TransactionID;
                    webhookdata.URL = url;
                    webhookdata.PaymentType = data.PaymentType;
                    webhookdata.DateSent = DateTime.Now;

                    trustConnection();

                    // Only these fields of the transaction reach the receiver; anything else on
                    // tblT_Transaction stays out of the payload.
                    TransactionModel transaction = new TransactionModel();
                    transaction.TransactionID = data.TransactionID;
                    transaction.PaymentType = data.PaymentType;
                    transaction.CoinID = data.CoinID;
                    transaction.Coin = data.Coin;
                    transaction.isToken = data.isToken;
                    transaction.TokenID = data.TokenID;
                    transaction.Token = data.Token;
                    transaction.Symbol = data.Symbol;
                    transaction.NetworkType = data.NetworkType;
                    transaction.Address = data.Address;
                    transaction.Amount = data.Amount;
                    transaction.Currency = data.Currency;
                    transaction.Commision = data.Commision;
                    transaction.CommisionInPercentage = data.CommisionInPercentage;
                    transaction.Total = data.Total;
                    transaction.isActive = data.isActive;
                    transaction.isPaid = data.isPaid;
                    transaction.StatusMessage = data.StatusMessage;
                    transaction.Status = data.Status;
                    transaction.DateCreated = data.DateCreated;
                    transaction.DateExpired = data.DateExpired;
                    transaction.PartnerReferenceID = data.PartnerReferenceID;
                    transaction.ReceiptURL = data.ReceiptURL;

                    // Data keeps the exact JSON that is posted below, because both come from
                    // serializing the same unchanged model.
                    webhookdata.Data = JsonConvert.SerializeObject(transaction);

                    using HttpClient client = new HttpClient();
                    // The timeout is five seconds. A timeout surfaces as an exception from the
                    // blocked call, which the catch turns into a failed row with isSent 0.
                    client.Timeout = new TimeSpan(0, 0, 5);
                    client.DefaultRequestHeaders.Accept.Clear();
                    // The key is sent verbatim in the QRYPTO-SIGNING-KEY header on every request
                    // made with this client. No signature over the body is computed here.
                    client.DefaultRequestHeaders.Add("QRYPTO-SIGNING-KEY", key);
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                    // This is a static setting, so it also changes the protocol used by other
                    // ServicePointManager connections in the process, not just this request.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                    var content = new StringContent(JsonConvert.SerializeObject(transaction), Encoding.UTF8, "application/json");

                    // Blocking on Result wraps failures in an AggregateException, so Remarks in
                    // the catch holds that exception's full text, including the inner error and
                    // stack.
                    using var httpResponse = client.PostAsync(url, content).Result;

                    if (httpResponse.IsSuccessStatusCode == true)
                    {
                        var response = httpResponse.Content.ReadAsStringAsync().Result;

                        // Only 200 counts as delivered. For example, a 204 passes
                        // IsSuccessStatusCode but lands in the else branch with Remarks "Status
                        // Code : NoContent". The response body is kept only on 200.
                        if (httpResponse.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            webhookdata.Status = "success";
                            webhookdata.Response = response;
                            webhookdata.isSent = 1;
                        }
                        else
                        {
                            webhookdata.Status = "failed";
                            webhookdata.Remarks = "Status Code : " + httpResponse.StatusCode.ToString();
                            webhookdata.isSent = 0;
                        }
                    }
                    else
                    {
                        // A non-2xx reply, e.g. 500, gives Remarks "Status Code :
                        // InternalServerError". The body is not read, so Response stays empty.
                        webhookdata.Status = "failed";
                        webhookdata.Remarks = "Status Code : " + httpResponse.StatusCode.ToString();
                        webhookdata.isSent = 0;
                    }
                }

                return webhookdata;
            }
            catch (Exception e)
            {
                // Fields assigned before the exception (WebhookID, URL, DateSent, possibly Data)
                // stay on the returned row, so a failed attempt is still traceable to its
                // transaction.
                webhookdata.Status = "failed";
                webhookdata.Remarks = e.ToString();
                webhookdata.isSent = 0;
                return webhookdata;
            }
        }

        /// <summary>
        /// Same flow as webhook for a transfer, with these differences. TransactionID carries
        /// TransferID and PaymentType is always "Transfer". isPaid is taken from isTransferred.
        /// DateExpired is not copied, so the payload carries TransactionModel's default for it.
        /// </summary>
        public static tblT_Transaction_Webhook webhookTransfer(tblT_Transfer data, string url, string key)
        {
            var webhookdata = new tblT_Transaction_Webhook();

            try
            {
                if (data != null)
                {
                    webhookdata.WebhookID = Guid.NewGuid().ToString();
                    webhookdata.CompanyID = data.CompanyID;
                    webhookdata.MerchantID = data.MerchantID;
                    webhookdata.TransactionID = data.TransferID;
                    webhookdata.URL = url;
                    webhookdata.PaymentType = "Transfer";
                    webhookdata.DateSent = DateTime.Now;

                    trustConnection();

                    TransactionModel transaction = new TransactionModel();
                    transaction.TransactionID = data.TransferID;
                    transaction.PaymentType = "Transfer";
                    transaction.CoinID = data.CoinID;
                    transaction.Coin = data.Coin;
                    transaction.isToken = data.isToken;
                    transaction.TokenID = data.TokenID;
                    transaction.Token = data.Token;
                    transaction.Symbol = data.Symbol;
                    transaction.NetworkType = data.NetworkType;
                    transaction.Address = data.Address;
                    transaction.Amount = data.Amount;
                    transaction.Currency = data.Currency;
                    transaction.Commision = data.Commision;
                    transaction.CommisionInPercentage = data.CommisionInPercentage;
                    transaction.Total = data.Total;
                    transaction.isActive = data.isActive;
                    // The receiver sees a transfer's completion under the same isPaid field used
                    // for payments, so both kinds share one payload shape.
                    transaction.isPaid = data.isTransferred;
                    transaction.StatusMessage = data.StatusMessage;
                    transaction.Status = data.Status;
                    transaction.DateCreated = data.DateCreated;                
                    transaction.PartnerReferenceID = data.PartnerReferenceID;
                    transaction.ReceiptURL = data.ReceiptURL;

                    webhookdata.Data = JsonConvert.SerializeObject(transaction);

                    using HttpClient client = new HttpClient();
                    client.Timeout = new TimeSpan(0, 0, 5);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Add("QRYPTO-SIGNING-KEY", key);
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                    var content = new StringContent(JsonConvert.SerializeObject(transaction), Encoding.UTF8, "application/json");

                    using var httpResponse = client.PostAsync(url, content).Result;

                    if (httpResponse.IsSuccessStatusCode == true)
                    {
                        var response = httpResponse.Content.ReadAsStringAsync().Result;

                        if (httpResponse.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            webhookdata.Status = "success";
                            webhookdata.Response = response;
                            webhookdata.isSent = 1;
                        }
                        else
                        {
                            webhookdata.Status = "failed";
                            webhookdata.Remarks = "Status Code : " + httpResponse.StatusCode.ToString();
                            webhookdata.isSent = 0;
                        }
                    }
                    else
                    {
                        webhookdata.Status = "failed";
                        webhookdata.Remarks = "Status Code : " + httpResponse.StatusCode.ToString();
                        webhookdata.isSent = 0;
                    }
                }

                return webhookdata;
            }
            catch (Exception e)
            {
                webhookdata.Status = "failed";
                webhookdata.Remarks = e.ToString();
                webhookdata.isSent = 0;
                return webhookdata;
            }
        }
    }
}
