using CustodyStub;
using PribeTec.INT.Model;
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PribeTec.INT.Tests
{
    /// <summary>
    /// A fresh database from the shipped SQL for the test run, and the rows a job needs before it
    /// starts: a company with a user, a merchant and a partner API key.
    /// </summary>
    public static class TestData
    {
        /// <summary>
        /// Every mail the services sent: its recipients, then its text.
        /// </summary>
        public static readonly List<KeyValuePair<string, string>> Mails = new List<KeyValuePair<string, string>>();

        static TestData()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            File.Delete(Path.Combine(dir, "PribeTec.db"));
            Host.Program.CreateDatabase();
            TcpListener smtp = new TcpListener(IPAddress.Loopback, Convert.ToInt32(KeyModel.SMTP_PORT));
            smtp.Start();
            new Thread(() => { while (true) receiveMail(smtp.AcceptTcpClient()); }) { IsBackground = true }.Start();
            if (!File.Exists(Path.Combine(dir, KeyModel.FIREBLOCKS_SECRET_KEY_FILE)))
            {
                Process.Start(new ProcessStartInfo("openssl", "genrsa -out " + KeyModel.FIREBLOCKS_SECRET_KEY_FILE + " 2048") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true }).WaitForExit();
            }
            Directory.SetCurrentDirectory(dir);
            CustodyServer.Start(KeyModel.LIMINAL_URL, KeyModel.LIMINAL_API_KEY, KeyModel.FIREBLOCKS_API_KEY);
        }

        /// <summary>
        /// The body of the last mail sent to this address.
        /// </summary>
        public static string LastMailTo(string email)
        {
            lock (Mails)
            {
                return Mails.Last(m => m.Key.Contains("<" + email + ">")).Value;
            }
        }

        /// <summary>
        /// Answers one SMTP session the way a mail server does and keeps the message.
        /// </summary>
        private static void receiveMail(TcpClient client)
        {
            using (client)
            using (StreamReader r = new StreamReader(client.GetStream()))
            using (StreamWriter w = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
            {
                string to = "", line;
                w.WriteLine("220 test");
                while ((line = r.ReadLine()) != null)
                {
                    string cmd = line.ToUpperInvariant();
                    if (cmd.StartsWith("QUIT")) { w.WriteLine("221 bye"); return; }
                    if (cmd.StartsWith("RCPT")) to += line;
                    if (!cmd.StartsWith("DATA")) { w.WriteLine("250 ok"); continue; }
                    w.WriteLine("354 go on");
                    List<string> text = new List<string>();
                    while ((line = r.ReadLine()) != null && line != ".") text.Add(line);
                    lock (Mails) Mails.Add(new KeyValuePair<string, string>(to, string.Join("\n", text)));
                    to = "";
                    w.WriteLine("250 queued");
                }
            }
        }

        public static DBEntities Db()
        {
            return new DBEntities(KeyModel.DB_CONNECTION_STRING);
        }

        /// <summary>
        /// A verified user of a new company with one merchant and its API key; returns the user.
        /// </summary>
        public static tblM_User NewMerchantUser(out tblM_Company_Merchant merchant, out tblM_Company_API api)
        {
            using (DBEntities db = Db())
            {
                string cid = Guid.NewGuid().ToString();
                tblM_User u = new tblM_User { UserID = Guid.NewGuid().ToString(), CompanyID = cid, Email = Guid.NewGuid().ToString("N") + "@test.local", FirstName = "Test", LastName = "User", isActive = 1, isVerified = 1, isBanned = 0 };
                db.tblM_User.Add(u);
                merchant = new tblM_Company_Merchant { MerchantID = Guid.NewGuid().ToString(), CompanyID = cid, MerchantName = "M" + Guid.NewGuid().ToString("N"), isActive = 1, DateCreated = DateTime.Now };
                db.tblM_Company_Merchant.Add(merchant);
                api = new tblM_Company_API { APIKey = Guid.NewGuid().ToString("N"), SecretKey = "secret", CompanyID = cid, MerchantID = merchant.MerchantID, isActive = 1 };
                db.tblM_Company_API.Add(api);
                db.SaveChanges();
                return u;
            }
        }
    }
}
