/*
 * Exercises flows that send mail: API key creation and deletion, withdrawal address whitelisting,
 * and invoice delivery. OTP codes are read back from the last captured mail through mailedCode, so
 * each OTP request must come before the call that uses its code. Wrong or expired codes are tried
 * first and must fail before the mailed code succeeds. The invoice test seeds a payment option,
 * balance, customer, product and free dynamic address, then checks the mail body and the number of
 * mails sent.
 */
using Newtonsoft.Json.Linq;
using PribeTec.INT.Model.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using ApiBalance = PribeTec.INT.Script.Service.API.v1.BalanceV1Service;
using ApiInvoice = PribeTec.INT.Script.Service.API.v1.InvoiceV1Service;
using ApiMaster = PribeTec.INT.Script.Service.API.v1.MasterV1Service;
using AppAddress = PribeTec.INT.Script.Service.App.v1.AddressV1Service;
using AppInvoice = PribeTec.INT.Script.Service.App.v1.InvoiceV1Service;
using AppSetting = PribeTec.INT.Script.Service.App.v1.SettingV1Service;

namespace PribeTec.INT.Tests
{
    public class MailTests
    {
        /// <summary>
        /// The six-digit code of the last OTP mail to this address.
        /// </summary>
        private static string mailedCode(string email)
        {
            // The capture group holds only the six digits, so the mail text around the code must
            // match exactly.
            return Regex.Match(TestData.LastMailTo(email), @"code is (\d{6})\.").Groups[1].Value;
        }

        [Fact]
        public void UserMakesAndDeletesAPIKeyWithMailedCode()
        {
            tblM_User u = TestData.NewMerchantUser(out tblM_Company_Merchant m, out tblM_Company_API api);
            // One OTP model is reused throughout; only Code changes between attempts.
            tblH_User_OTP otp = new tblH_User_OTP { MerchantID = m.MerchantID };

            Assert.Equal("success", new AppSetting().generateAPIKeyOTP(u.Email, new tblM_Company_API { MerchantID = m.MerchantID }).Status);
            // The key OTP is requested twice. mailedCode reads the latest mail, so the second
            // request's code is the one that must succeed.
            Assert.Equal("success", new AppSetting().generateAPIKeyOTP(u.Email, new tblM_Company_API { MerchantID = m.MerchantID }).Status);
            otp.Code = "wrong";
            Assert.Equal("failed", new AppSetting().generateAPIKey(u.Email, otp).Status);
            otp.Code = mailedCode(u.Email);
            OutputModel made = new AppSetting().generateAPIKey(u.Email, otp);
            Assert.Equal("success", made.Status);
            string key = (string)JObject.Parse(made.Data)["APIKey"];
            // The new key must differ from the key NewMerchantUser created, and getAPIKey must
            // return the new one.
            Assert.NotEqual(api.APIKey, key);
            Assert.Equal(key, (string)JObject.Parse(new AppSetting().getAPIKey(u.Email, new tblM_Company_API { MerchantID = m.MerchantID }).Data)["APIKey"]);

            Assert.Equal("success", new AppSetting().deleteAPIKeyOTP(u.Email, new tblM_Company_API { MerchantID = m.MerchantID }).Status);
            otp.Code = "wrong";
            Assert.Equal("failed", new AppSetting().deleteAPIKey(u.Email, otp).Status);
            otp.Code = mailedCode(u.Email);
            Assert.Equal("success", new AppSetting().deleteAPIKey(u.Email, otp).Status);
            using (DBEntities db = TestData.Db())
            {
                // Deletion keeps the API row and only clears its APIKey.
                Assert.Null(db.tblM_Company_API.Single(p => p.MerchantID == m.MerchantID).APIKey);
            }
            // The deleted key's row is not reached by calls that send no key at all.
            Assert.Equal("error", new ApiMaster().getToken(null, "erc20").Status);
            Assert.Equal("error", new ApiBalance().getBalanceFilter(null, new BalanceFilterModel()).Status);
            Assert.False(new Script.Security().validateAPI(null, null));
        }

        [Fact]
        public void UserWhitelistsWithdrawalAddressWithMailedCode()
        {
            tblM_User u = TestData.NewMerchantUser(out tblM_Company_Merchant m, out _);
            // Uses a unique address per run so the Single lookup below finds only this row.
            string address = "bc1" + Guid.NewGuid().ToString("N");

            OutputModel sent = new AppAddress().addWithdrawalAddressOTP(u.Email, new tblM_Company_Merchant_Address { MerchantID = m.MerchantID, CoinID = "BTC", Address = address });
            Assert.Equal("success", sent.Status);
            // sent.Data carries the OTP ID, which is used below to find the stored OTP and change
            // its expiry.
            tblH_User_OTP otp = new tblH_User_OTP { MerchantID = m.MerchantID, OTPID = sent.Data, Code = mailedCode(u.Email) };
            using (DBEntities db = TestData.Db())
            {
                // With the expiry a minute in the past, the correct code must fail. The expiry is
                // then moved 30 minutes ahead for the attempt that succeeds.
                db.tblH_User_OTP.Single(p => p.OTPID == sent.Data).DateExpired = DateTime.Now.AddMinutes(-1);
                db.SaveChanges();
                Assert.Equal("failed", new AppAddress().addWithdrawalAddress(u.Email, otp).Status);
                db.tblH_User_OTP.Single(p => p.OTPID == sent.Data).DateExpired = DateTime.Now.AddMinutes(30);
                db.SaveChanges();
            }
            OutputModel added = new AppAddress().addWithdrawalAddress(u.Email, otp);
            Assert.Equal("success", added.Status);
            using (DBEntities db = TestData.Db())
            {
                tblM_Company_Merchant_Address row = db.tblM_Company_Merchant_Address.Single(p => p.Address == address);
                Assert.Equal(1, row.isActive);
                // Data is serialized text, so Contains checks that the new AddressID appears in
                // the filtered list for all coins.
                Assert.Contains(row.AddressID, new AppAddress().getWithdrawalAddressFilter(u.Email, new AddressFilterModel { MerchantID = m.MerchantID, Coin = "all" }).Data);
            }
        }

        [Fact]
        public void InvoiceMailReachesCustomerOnCreateAndResend()
        {
            tblM_User u = TestData.NewMerchantUser(out tblM_Company_Merchant m, out tblM_Company_API api);
            string pid = Guid.NewGuid().ToString(), cust = Guid.NewGuid().ToString(), prod = Guid.NewGuid().ToString();
            string email = Guid.NewGuid().ToString("N") + "@customer.local";
            using (DBEntities db = TestData.Db())
            {
                db.tblM_Company_Merchant_Payment_Availability.Add(new tblM_Company_Merchant_Payment_Availability { PaymentID = pid, CompanyID = m.CompanyID, MerchantID = m.MerchantID, CoinID = "TRX", isToken = 0, Symbol = "TRX", Coin = "Tron", isActive = 1 });
                db.tblM_Company_Merchant_Balance.Add(new tblM_Company_Merchant_Balance { BalanceID = Guid.NewGuid().ToString(), CompanyID = m.CompanyID, MerchantID = m.MerchantID, CoinID = "TRX", isToken = 0, Balance = 0 });
                db.tblM_Company_Merchant_Customer.Add(new tblM_Company_Merchant_Customer { CustomerID = cust, MerchantID = m.MerchantID, CustomerName = "Cust", CustomerEmail = email, isStaticAdress = 0, isActive = 1 });
                db.tblM_Company_Merchant_Product.Add(new tblM_Company_Merchant_Product { ProductID = prod, MerchantID = m.MerchantID, ProductName = "Item", Currency = "IDR", Price = 88000, isActive = 1 });
                // Puts a free TRX address in the pool for the invoice to take.
                db.tblM_Address_Dynamic.Add(new tblM_Address_Dynamic { AddressID = Guid.NewGuid().ToString(), FireblocksWalletID = "7", CoinID = "TRX", Coin = "trx", Address = "T" + Guid.NewGuid().ToString("N"), isActive = 1, isInUse = 0, isFreeze = 0 });
                db.SaveChanges();
            }
            // A fiat-based invoice: 2 items at 88000 IDR make 176000 IDR, and at 16000 IDR per TRX
            // that is 11 TRX, with no discount or tax.
            tblT_Invoice x = new tblT_Invoice { CustomerID = cust, PaymentID = pid, PartnerReferenceID = Guid.NewGuid().ToString(), isFiatBase = 1, FiatCurrency = "IDR", ExchangeRate = 16000, isDiscountFixed = 1, Discount = 0, isTaxFixed = 1, Tax = 0,
                Products = new List<tblT_Invoice_Product> { new tblT_Invoice_Product { ProductID = prod, Quantity = 2 } } };

            OutputModel made = new ApiInvoice().createInvoice(api.APIKey, x);
            Assert.Equal("success", made.Status);
            JObject inv = JObject.Parse(made.Data);
            Assert.Equal(11m, (decimal)inv["TotalConversion"]);
            string mail = TestData.LastMailTo(email);
            // The customer's mail must include the invoice ID, pay address, payment URL, crypto
            // and fiat amounts and the coin name.
            foreach (string part in new[] { (string)inv["InvoiceID"], (string)inv["Address"], (string)inv["PaymentURL"], "Amount: 11 TRX", "Fiat amount: 176000 IDR", "Tron" })
            {
                Assert.Contains(part, mail);
            }

            Assert.Equal("success", new AppInvoice().resendInvoice(u.Email, new tblT_Invoice { UUID = (string)inv["UUID"] }).Status);
            new AppInvoice().resendEmailInvoice((string)inv["InvoiceID"]);
            // Expects one mail each from createInvoice, resendInvoice and resendEmailInvoice,
            // matched by the bracketed recipient in the mail key.
            Assert.Equal(3, TestData.Mails.Count(p => p.Key.Contains("<" + email + ">")));
        }
    }
}
