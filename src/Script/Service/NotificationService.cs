/*
 * Builds plain-text verification-code and invoice e-mails and sends each through send. send opens
 * a new SMTP connection for every message, using the host, port and sender address from KeyModel.
 */
using PribeTec.INT.Model;
using System;
using System.Net;
using System.Net.Mail;

namespace PribeTec.INT.Script.Service
{
    /// <summary>
    /// Sends the e-mails of the services through the SMTP server of the settings.
    /// </summary>
    public static class NotificationService
    {
        public static void sendEmailOTP(string email, string fullName, string code)
        {
            send(email, "Your verification code",
                "Hello " + fullName + ",\r\n\r\nYour verification code is " + code + ". It is valid for 30 minutes.\r\n");
        }

        public static void sendEmailInvoice(vw_Invoice x)
        {
            // The fiat line appears only when isFiatBase is 1. For example, isFiatBase 0 gives a
            // body with Amount directly followed by Coin.
            string body = "Invoice " + x.InvoiceID + "\r\n\r\n"
                + "Amount: " + x.TotalConversion + " " + x.Currency + "\r\n"
                + (x.isFiatBase == 1 ? "Fiat amount: " + x.Total + " " + x.FiatCurrency + "\r\n" : "")
                + "Coin: " + x.Coin + " " + x.Symbol + "\r\n"
                + "Address: " + x.Address + "\r\n"
                + "Due date: " + x.DateExpired + "\r\n"
                + "Pay at: " + x.PaymentURL + "\r\n";
            send(x.CustomerEmail, "Invoice " + x.InvoiceID, body);
        }

        private static void send(string to, string subject, string body)
        {
            // The port setting is parsed with Convert.ToInt32, so a non-numeric value throws a
            // FormatException before anything is sent. Both using blocks dispose the client and
            // the message once Send returns or throws.
            using (SmtpClient client = new SmtpClient(KeyModel.SMTP_HOST, Convert.ToInt32(KeyModel.SMTP_PORT)))
            using (MailMessage msg = new MailMessage(KeyModel.SMTP_FROM, to, subject, body))
            {
                // When SMTP_USER is empty, no credentials are set and the client sends without a
                // login.
                if (!String.IsNullOrEmpty(KeyModel.SMTP_USER))
                {
                    client.Credentials = new NetworkCredential(KeyModel.SMTP_USER, KeyModel.SMTP_PASSWORD);
                }
                // send catches nothing, so SMTP failures propagate to the caller of sendEmailOTP
                // or sendEmailInvoice.
                client.Send(msg);
            }
        }
    }
}
