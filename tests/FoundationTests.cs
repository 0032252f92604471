/*
 * Exercises the partner API, the merchant app service and the SOAP host against the database that
 * TestData opens. Each test makes its own merchant user through TestData.NewMerchantUser, so tests
 * do not share rows. A new service object is created for every call, and the returned OutputModel
 * is judged by its Status ("success", "failed" or "error") and by the JSON in Data. The host test
 * starts the built host as a child process under mono and talks to it with raw SOAP 1.1 envelopes.
 */
using Newtonsoft.Json.Linq;
using PribeTec.INT.Model.Service;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Xunit;
using ApiMaster = PribeTec.INT.Script.Service.API.v1.MasterV1Service;
using AppMerchant = PribeTec.INT.Script.Service.App.v1.MerchantV1Service;

namespace PribeTec.INT.Tests
{
    public class FoundationTests
    {
        [Fact]
        public void PartnerListsCoinsAndTokens()
        {
            TestData.NewMerchantUser(out _, out tblM_Company_API api);

            OutputModel coins = new ApiMaster().getAllCoin(api.APIKey);
            Assert.Equal("success", coins.Status);
            // Symbol is matched in either case, so the check holds whether the coin list stores
            // BTC in upper or lower case.
            Assert.Contains(JArray.Parse(coins.Data), c => (string)c["Symbol"] == "BTC" || (string)c["Symbol"] == "btc");

            OutputModel tokens = new ApiMaster().getToken(api.APIKey, "erc20");
            Assert.Equal("success", tokens.Status);
            Assert.NotEmpty(JArray.Parse(tokens.Data));
            // Status separates two kinds of failure: a valid key with an unknown token type such
            // as "nope" gives "failed", while a key the service does not know gives "error".
            Assert.Equal("failed", new ApiMaster().getToken(api.APIKey, "nope").Status);
            Assert.Equal("error", new ApiMaster().getAllCoin("unknown-key").Status);
            Assert.Equal("error", new ApiMaster().getToken("unknown-key", "erc20").Status);
        }

        [Fact]
        public void MerchantUserAddsMerchantWithPaymentOptionsAndBalances()
        {
            tblM_User u = TestData.NewMerchantUser(out _, out _);
            // A random hex suffix keeps the name unique, so the first add cannot clash with a
            // merchant from an earlier test.
            tblM_Company_Merchant m = new tblM_Company_Merchant { MerchantName = "Shop " + System.Guid.NewGuid().ToString("N") };

            Assert.Equal("success", new AppMerchant().addMerchant(u.Email, m).Status);
            // The second name differs only by a leading space and lower case, and it must still be
            // refused as a duplicate.
            Assert.Equal("failed", new AppMerchant().addMerchant(u.Email, new tblM_Company_Merchant { MerchantName = " " + m.MerchantName.ToLower() }).Status);

            OutputModel list = new AppMerchant().getMerchantFilter(u.Email, new MerchantFilterModel { Status = "active" });
            Assert.Equal("success", list.Status);
            Assert.Contains(JArray.Parse(list.Data), x => (string)x["MerchantName"] == m.MerchantName);
            using (DBEntities db = TestData.Db())
            {
                // Single also asserts that exactly one merchant has this name. A new merchant must
                // come with payment options, balances and exactly one commission row.
                string mid = db.tblM_Company_Merchant.Single(p => p.MerchantName == m.MerchantName).MerchantID;
                Assert.NotEmpty(db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == mid).ToList());
                Assert.NotEmpty(db.tblM_Company_Merchant_Balance.Where(p => p.MerchantID == mid).ToList());
                Assert.Single(db.tblM_Company_Merchant_Commission.Where(p => p.MerchantID == mid).ToList());
            }
        }

        [Fact]
        public void HostAnswersSoapCall()
        {
            tblM_User u = TestData.NewMerchantUser(out tblM_Company_Merchant m, out tblM_Company_API api);
            string cuid = Guid.NewGuid().ToString();
            using (DBEntities db = TestData.Db())
            {
                // The customer is inserted straight into the database with a known CustomerID, so
                // the SOAP calls below can find it and delete it.
                db.tblM_Company_Merchant_Customer.Add(new tblM_Company_Merchant_Customer { CustomerID = cuid, MerchantID = m.MerchantID, CustomerName = "Host", isActive = 1 });
                db.SaveChanges();
            }
            // The host runs as a separate mono process from the test output folder. Its standard
            // output is redirected so the test can read the address the host prints.
            using (Process host = Process.Start(new ProcessStartInfo("mono", "PribeTec.INT.Host.exe") { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false, RedirectStandardOutput = true }))
            {
                try
                {
                    string url;
                    // Lines are skipped until one ends with the master service path, and that line
                    // is kept as the base URL. The next loop waits for a line starting with
                    // Serving, which holds the calls back until the host is ready.
                    while (!(url = host.StandardOutput.ReadLine()).EndsWith("/API/v1/MasterV1Service")) { }
                    while (!host.StandardOutput.ReadLine().StartsWith("Serving")) { }
                    // One connection a call: under Mono the host sometimes dropped a reused one.
                    Func<string, string, string, string> call = (path, op, args) =>
                    {
                        // Other services are reached by swapping the master path in the base URL
                        // for their own path.
                        HttpWebRequest r = (HttpWebRequest)WebRequest.Create(url.Replace("API/v1/MasterV1Service", path));
                        r.Method = "POST";
                        r.KeepAlive = false;
                        r.ContentType = "text/xml; charset=utf-8";
                        r.Headers["SOAPAction"] = "\"http://tempuri.org/" + op + "\"";
                        // The SOAPAction header needs the interface-qualified name, for example
                        // IMasterV1Service/getAllCoin, while the body element needs only
                        // getAllCoin. That is why op is cut only after the header has been set.
                        op = op.Split('/')[1];
                        // args is inserted as raw text, so the caller must pass child elements
                        // that are already formed XML, such as <em>key</em>.
                        byte[] body = Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><" + op + " xmlns=\"http://tempuri.org/\">" + args + "</" + op + "></s:Body></s:Envelope>");
                        using (Stream request = r.GetRequestStream()) request.Write(body, 0, body.Length);
                        using (StreamReader answer = new StreamReader(r.GetResponse().GetResponseStream())) return answer.ReadToEnd();
                    };
                    string coins = call("API/v1/MasterV1Service", "IMasterV1Service/getAllCoin", "<em>" + api.APIKey + "</em>");
                    // The reply is checked as plain text: Status>success< matches the end of the
                    // Status element whatever namespace prefix the serializer gives it.
                    Assert.Contains("Status>success<", coins);
                    Assert.Contains("BTC", coins);

                    // A delete is seen by the next call of the same endpoint: each call has its own service object.
                    string x = "<em>" + u.Email + "</em><x xmlns:a=\"http://schemas.datacontract.org/2004/07/PribeTec.INT\"><a:CustomerID>" + cuid + "</a:CustomerID><a:MerchantID>" + m.MerchantID + "</a:MerchantID><a:isActive>1</a:isActive></x>";
                    // The same envelope, holding the user's email and a customer filter in the
                    // data contract namespace, is sent to filter and to delete. The filter must
                    // list the customer before the delete and must not list it afterwards.
                    Assert.Contains(cuid, call("App/v1/CustomerV1Service", "ICustomerV1Service/getCustomerFilter", x));
                    Assert.Contains("Status>success<", call("App/v1/CustomerV1Service", "ICustomerV1Service/deleteCustomer", x));
                    Assert.DoesNotContain(cuid, call("App/v1/CustomerV1Service", "ICustomerV1Service/getCustomerFilter", x));
                }
                finally
                {
                    // Killing the host in finally keeps the process from outliving the test when
                    // an assertion fails.
                    host.Kill();
                }
            }
        }
    }
}
