using Newtonsoft.Json.Linq;
using PribeTec.INT.Model.Service;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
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
            Assert.Contains(JArray.Parse(coins.Data), c => (string)c["Symbol"] == "BTC" || (string)c["Symbol"] == "btc");

            OutputModel tokens = new ApiMaster().getToken(api.APIKey, "erc20");
            Assert.Equal("success", tokens.Status);
            Assert.NotEmpty(JArray.Parse(tokens.Data));
            Assert.Equal("failed", new ApiMaster().getToken(api.APIKey, "nope").Status);
            Assert.Equal("error", new ApiMaster().getAllCoin("unknown-key").Status);
        }

        [Fact]
        public void MerchantUserAddsMerchantWithPaymentOptionsAndBalances()
        {
            tblM_User u = TestData.NewMerchantUser(out _, out _);
            tblM_Company_Merchant m = new tblM_Company_Merchant { MerchantName = "Shop " + System.Guid.NewGuid().ToString("N") };

            Assert.Equal("success", new AppMerchant().addMerchant(u.Email, m).Status);
            Assert.Equal("failed", new AppMerchant().addMerchant(u.Email, new tblM_Company_Merchant { MerchantName = " " + m.MerchantName.ToLower() }).Status);

            OutputModel list = new AppMerchant().getMerchantFilter(u.Email, new MerchantFilterModel { Status = "active" });
            Assert.Equal("success", list.Status);
            Assert.Contains(JArray.Parse(list.Data), x => (string)x["MerchantName"] == m.MerchantName);
            using (DBEntities db = TestData.Db())
            {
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
            string body = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><getAllCoin xmlns=\"http://tempuri.org/\"><em>" + api.APIKey + "</em></getAllCoin></s:Body></s:Envelope>";
            string cuid = Guid.NewGuid().ToString(), a = "xmlns:a=\"http://schemas.datacontract.org/2004/07/PribeTec.INT\"><a:";
            using (DBEntities db = TestData.Db())
            {
                db.tblM_Company_Merchant_Customer.Add(new tblM_Company_Merchant_Customer { CustomerID = cuid, MerchantID = m.MerchantID, CustomerName = "Host", isActive = 1 });
                db.SaveChanges();
            }
            using (Process host = Process.Start(new ProcessStartInfo("mono", "PribeTec.INT.Host.exe") { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false, RedirectStandardOutput = true }))
            using (WebClient client = new WebClient())
            {
                try
                {
                    string url;
                    while (!(url = host.StandardOutput.ReadLine()).EndsWith("/API/v1/MasterV1Service")) { }
                    while (!host.StandardOutput.ReadLine().StartsWith("Serving")) { }
                    client.Headers.Add("Content-Type", "text/xml; charset=utf-8");
                    client.Headers.Add("SOAPAction", "\"http://tempuri.org/IMasterV1Service/getAllCoin\"");
                    string answer = client.UploadString(url, body);
                    Assert.Contains("Status>success<", answer);
                    Assert.Contains("BTC", answer);

                    // A delete is seen by the next call of the same endpoint: each call has its own service object.
                    Func<string, string, string> customers = (op, x) =>
                    {
                        client.Headers["Content-Type"] = "text/xml; charset=utf-8";
                        client.Headers["SOAPAction"] = "\"http://tempuri.org/ICustomerV1Service/" + op + "\"";
                        return client.UploadString(url.Replace("API/v1/MasterV1Service", "App/v1/CustomerV1Service"), body.Replace("getAllCoin", op).Replace(api.APIKey + "</em>", u.Email + "</em><x " + a + x + "</x>"));
                    };
                    string filter = "MerchantID>" + m.MerchantID + "</a:MerchantID><a:isActive>1</a:isActive>";
                    Assert.Contains(cuid, customers("getCustomerFilter", filter));
                    Assert.Contains("Status>success<", customers("deleteCustomer", "CustomerID>" + cuid + "</a:CustomerID><a:MerchantID>" + m.MerchantID + "</a:MerchantID>"));
                    Assert.DoesNotContain(cuid, customers("getCustomerFilter", filter));
                }
                finally
                {
                    host.Kill();
                }
            }
        }
    }
}
