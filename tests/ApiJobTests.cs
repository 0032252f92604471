/*
 * Integration tests for the partner API services: each call passes a merchant's API key, its
 * OutputModel Status and Data JSON are checked, and the database is often read back directly to
 * confirm what was saved. Partner() builds a merchant through the App service so that payment
 * options, balances and a commission exist, then points the key at it. Option, Balance and
 * PoolAddress read payment options, set native balances and add free pool addresses for payments
 * and invoices to take. Each test makes its own merchant with fresh GUIDs; two tests fire calls in
 * parallel and check that IDs, addresses and balances stay consistent.
 */
using Newtonsoft.Json.Linq;
using PribeTec.INT.Model.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ApiAddress = PribeTec.INT.Script.Service.API.v1.AddressV1Service;
using ApiBalance = PribeTec.INT.Script.Service.API.v1.BalanceV1Service;
using ApiCustomer = PribeTec.INT.Script.Service.API.v1.CustomerV1Service;
using ApiInvoice = PribeTec.INT.Script.Service.API.v1.InvoiceV1Service;
using ApiPayment = PribeTec.INT.Script.Service.API.v1.PaymentV1Service;
using ApiProduct = PribeTec.INT.Script.Service.API.v1.ProductV1Service;
using ApiSetting = PribeTec.INT.Script.Service.API.v1.SettingV1Service;
using ApiTransaction = PribeTec.INT.Script.Service.API.v1.TransactionV1Service;
using ApiTransfer = PribeTec.INT.Script.Service.API.v1.TransferV1Service;
using AppMerchant = PribeTec.INT.Script.Service.App.v1.MerchantV1Service;

namespace PribeTec.INT.Tests
{
    public class ApiJobTests
    {
        /// <summary>
        /// A partner key of a merchant added the App way, so it has payment options, balances and a commission.
        /// </summary>
        private static tblM_Company_API Partner()
        {
            // The key's original merchant lacks the rows addMerchant creates, so a second merchant
            // is added the App way.
            tblM_User u = TestData.NewMerchantUser(out _, out tblM_Company_API api);
            string mid = (string)JObject.Parse(new AppMerchant().addMerchant(u.Email, new tblM_Company_Merchant { MerchantName = "P" + Guid.NewGuid().ToString("N") }).Data)["MerchantID"];
            using (DBEntities db = TestData.Db())
            {
                // The chained assignment moves the stored key to the new merchant and updates the
                // returned object too, so later MerchantID lookups match.
                db.tblM_Company_API.Single(p => p.APIKey == api.APIKey).MerchantID = api.MerchantID = mid;
                db.SaveChanges();
            }
            return api;
        }

        /// <summary>
        /// The merchant's payment option for a coin (CoinID) or a token (TokenID).
        /// </summary>
        private static tblM_Company_Merchant_Payment_Availability Option(string mid, string id)
        {
            using (DBEntities db = TestData.Db())
            {
                // Token options are matched on TokenID and coin options on CoinID; First is used,
                // so when several rows match only one is returned.
                return db.tblM_Company_Merchant_Payment_Availability.First(p => p.MerchantID == mid && (p.TokenID ?? p.CoinID) == id);
            }
        }

        /// <summary>
        /// Sets (when given) and returns the merchant's native balance of a coin.
        /// </summary>
        private static tblM_Company_Merchant_Balance Balance(string mid, string coin, decimal? amount = null)
        {
            using (DBEntities db = TestData.Db())
            {
                // Single requires exactly one native (isToken 0) balance row for the coin and
                // merchant.
                tblM_Company_Merchant_Balance b = db.tblM_Company_Merchant_Balance.Single(p => p.MerchantID == mid && p.CoinID == coin && p.isToken == 0);
                // A null amount leaves the balance as it is, so the same helper serves to read or
                // to set.
                b.Balance = amount ?? b.Balance;
                // Saving before returning means the row reflects the database as later service
                // calls will see it.
                db.SaveChanges();
                return b;
            }
        }

        /// <summary>
        /// Adds one active, free, unfrozen pool address for the given lower-case coin with a unique
        /// address string; payments and invoices take addresses from these.
        /// </summary>
        private static void PoolAddress(string coin)
        {
            using (DBEntities db = TestData.Db())
            {
                db.tblM_Address_Dynamic.Add(new tblM_Address_Dynamic { AddressID = Guid.NewGuid().ToString(), FireblocksWalletID = "7", Coin = coin, Address = "addr-" + Guid.NewGuid().ToString("N"), isActive = 1, isInUse = 0, isFreeze = 0, DateCreated = DateTime.Now });
                db.SaveChanges();
            }
        }

        [Fact]
        public void PartnerListsNetworks()
        {
            TestData.NewMerchantUser(out _, out tblM_Company_API api);
            // The network list is not tied to a merchant's options, so a bare merchant from
            // NewMerchantUser is enough.
            OutputModel o = new ApiSetting().getNetwork(api.APIKey);
            Assert.Equal("success", o.Status);
            Assert.Contains(JArray.Parse(o.Data), c => (string)c["Network"] == "TRC20");
            // An unknown key gives "error".
            Assert.Equal("error", new ApiSetting().getNetwork("unknown-key").Status);
        }

        [Fact]
        public void PartnerTurnsPaymentOptionsOnAndOff()
        {
            tblM_Company_API api = Partner();
            ApiSetting s = new ApiSetting();
            // An empty filter returns the seven native coin options created by addMerchant.
            JArray coins = JArray.Parse(s.getPaymentAvailabilityFilter(api.APIKey, new PaymentAvailabilityFilterModel()).Data);
            Assert.Equal(7, coins.Count);
            string pid = (string)coins.First(c => (string)c["CoinID"] == "BTC")["PaymentID"];
            // A status of 1 is accepted and 2 is refused.
            Assert.Equal("success", s.setPaymentStatus(api.APIKey, new tblM_Company_Merchant_Payment_Availability { PaymentID = pid, isActive = 1 }).Status);
            Assert.Equal("failed", s.setPaymentStatus(api.APIKey, new tblM_Company_Merchant_Payment_Availability { PaymentID = pid, isActive = 2 }).Status);
            // Switching on the erc20 token options returns the rows changed; the test expects two.
            Assert.Equal(2, JArray.Parse(s.setPaymentStatusAllActive(api.APIKey, new PaymentAvailabilityFilterModel { isToken = true, Network = "erc20" }).Data).Count);
            // An empty filter switches native coins off, including BTC switched on above.
            Assert.Equal("success", s.setPaymentStatusAllNonActive(api.APIKey, new PaymentAvailabilityFilterModel()).Status);
            // The test expects a token filter given without a network to fail.
            Assert.Equal("failed", s.getPaymentAvailabilityFilter(api.APIKey, new PaymentAvailabilityFilterModel { isToken = true }).Status);
            using (DBEntities db = TestData.Db())
            {
                // Only the two ERC20 token options are left active, so the empty-filter switch-off
                // above did not touch tokens.
                Assert.Equal(new[] { "ERC20", "ERC20" }, db.tblM_Company_Merchant_Payment_Availability.Where(p => p.MerchantID == api.MerchantID && p.isActive == 1).Select(p => p.Type).ToArray());
            }
        }

        [Fact]
        public void PartnerSetsWebhook()
        {
            TestData.NewMerchantUser(out _, out tblM_Company_API api);
            ApiSetting s = new ApiSetting();
            // Before any webhook is set, reading it fails.
            Assert.Equal("failed", s.getWebhook(api.APIKey).Status);
            // Each update returns a signing key; a second update issues a different key, and the
            // read afterwards shows the latest URL and key.
            string first = (string)JObject.Parse(s.updateWebhook(api.APIKey, new tblM_Company_Merchant { CallbackURL = "http://127.0.0.1/a" }).Data)["CallbackSigningKey"];
            string second = (string)JObject.Parse(s.updateWebhook(api.APIKey, new tblM_Company_Merchant { CallbackURL = "http://127.0.0.1/b" }).Data)["CallbackSigningKey"];
            Assert.NotEqual(first, second);
            JObject hook = JObject.Parse(new ApiSetting().getWebhook(api.APIKey).Data);
            Assert.Equal("http://127.0.0.1/b", (string)hook["CallbackURL"]);
            Assert.Equal(second, (string)hook["CallbackSigningKey"]);
        }

        [Fact]
        public void PartnerSetsTransferThreshold()
        {
            tblM_Company_API api = Partner();
            ApiSetting s = new ApiSetting();
            string pid = Option(api.MerchantID, "TRON_USDT").PaymentID;
            // A threshold of 50 is stored and a negative one is refused; the trc20 token filter
            // then returns only the TRON_USDT option with 50.
            Assert.Equal("success", s.setTransferThreshold(api.APIKey, new tblM_Company_Merchant_Payment_Availability { PaymentID = pid, TransferThreshold = 50 }).Status);
            Assert.Equal("failed", s.setTransferThreshold(api.APIKey, new tblM_Company_Merchant_Payment_Availability { PaymentID = pid, TransferThreshold = -1 }).Status);
            JArray list = JArray.Parse(s.getTransferThresholdFilter(api.APIKey, new PaymentAvailabilityFilterModel { isToken = true, Network = "trc20" }).Data);
            Assert.Equal(50m, (decimal)list.Single()["TransferThreshold"]);
        }

        [Fact]
        public void PartnerManagesCustomers()
        {
            TestData.NewMerchantUser(out _, out tblM_Company_API api);
            ApiCustomer c = new ApiCustomer();
            // The returned CustomerID is used for every later call on Ann.
            string id = (string)JObject.Parse(c.addCustomer(api.APIKey, new tblM_Company_Merchant_Customer { CustomerName = "Ann", CustomerEmail = "ann@x.test", InvoicePrefix = "ANN" }).Data)["CustomerID"];
            Assert.Equal("success", c.addCustomer(api.APIKey, new tblM_Company_Merchant_Customer { CustomerName = "Bob", CustomerEmail = "bob@x.test", InvoicePrefix = "BOB" }).Status);
            // A second customer with an e-mail already in use is refused.
            Assert.Equal("failed", c.addCustomer(api.APIKey, new tblM_Company_Merchant_Customer { CustomerName = "Ann 2", CustomerEmail = "ann@x.test" }).Status);
            // Another customer's e-mail or invoice prefix is refused and nothing is saved.
            Assert.Equal("failed", c.updateCustomer(api.APIKey, new tblM_Company_Merchant_Customer { CustomerID = id, CustomerName = "Ann B", CustomerEmail = "bob@x.test" }).Status);
            Assert.Equal("failed", c.updateCustomer(api.APIKey, new tblM_Company_Merchant_Customer { CustomerID = id, CustomerName = "Ann B", InvoicePrefix = "BOB" }).Status);
            Assert.Equal("Ann", (string)JObject.Parse(new ApiCustomer().getCustomerDetail(api.APIKey, new tblM_Company_Merchant_Customer { CustomerID = id }).Data)["CustomerName"]);
            // The customer's own e-mail and prefix, sent back with a new name, pass.
            Assert.Equal("success", c.updateCustomer(api.APIKey, new tblM_Company_Merchant_Customer { CustomerID = id, CustomerName = "Ann B", CustomerEmail = "ann@x.test", InvoicePrefix = "ANN" }).Status);
            // The name filter matches "Ann B" for the search "Ann"; Single confirms Bob is not
            // matched and Ann was not duplicated.
            Assert.Equal("Ann B", (string)JArray.Parse(c.getCustomerFilter(api.APIKey, new tblM_Company_Merchant_Customer { isActive = 1, CustomerName = "Ann" }).Data).Single()["CustomerName"]);
            // An address update of an unknown customer, or without isStaticAdress 1, is refused.
            Assert.Equal("failed", c.updateCustomerAddress(api.APIKey, new tblM_Company_Merchant_Customer { CustomerID = "nobody", isStaticAdress = 1 }).Status);
            Assert.Equal("failed", c.updateCustomerAddress(api.APIKey, new tblM_Company_Merchant_Customer { CustomerID = id, isStaticAdress = 0 }).Status);
            // Deleting sets the customer inactive rather than removing it, so the inactive filter
            // then returns exactly one customer.
            Assert.Equal("success", c.deleteCustomer(api.APIKey, new tblM_Company_Merchant_Customer { CustomerID = id }).Status);
            Assert.Single(JArray.Parse(c.getCustomerFilter(api.APIKey, new tblM_Company_Merchant_Customer { isActive = 0 }).Data));
        }

        [Fact]
        public void PartnerManagesProducts()
        {
            tblM_Company_API api = Partner();
            ApiProduct p = new ApiProduct();
            string pid = Option(api.MerchantID, "BTC").PaymentID;
            tblM_Company_Merchant_Product shoe = new tblM_Company_Merchant_Product { ProductName = "Shoe", PaymentID = pid, Price = 10 };
            // The product's payment option is still inactive, so adding it fails until the option
            // is switched on.
            Assert.Equal("failed", p.addProduct(api.APIKey, shoe).Status);
            new ApiSetting().setPaymentStatus(api.APIKey, new tblM_Company_Merchant_Payment_Availability { PaymentID = pid, isActive = 1 });
            string id = (string)JObject.Parse(p.addProduct(api.APIKey, shoe).Data)["ProductID"];
            // The update changes the name and price; the detail shows the new price 12.
            Assert.Equal("success", p.updateProduct(api.APIKey, new tblM_Company_Merchant_Product { ProductID = id, ProductName = "Boot", Price = 12 }).Status);
            Assert.Equal(12m, (decimal)JObject.Parse(new ApiProduct().getProductDetail(api.APIKey, new tblM_Company_Merchant_Product { ProductID = id }).Data)["Price"]);
            // After deletion no product is active, and the inactive list finds it by the part name
            // "Bo" of "Boot".
            Assert.Equal("success", p.deleteProduct(api.APIKey, new tblM_Company_Merchant_Product { ProductID = id }).Status);
            Assert.Empty(JArray.Parse(p.getProductFilter(api.APIKey, new tblM_Company_Merchant_Product { isActive = 1 }).Data));
            Assert.Single(JArray.Parse(p.getProductFilter(api.APIKey, new tblM_Company_Merchant_Product { isActive = 0, ProductName = "Bo" }).Data));
        }

        [Fact]
        public void PartnerReadsAndCancelsInvoice()
        {
            TestData.NewMerchantUser(out tblM_Company_Merchant m, out tblM_Company_API api);
            string id = "INV-" + Guid.NewGuid().ToString("N"), addr = Guid.NewGuid().ToString();
            using (DBEntities db = TestData.Db())
            {
                // The invoice's address is in use and not frozen; cancelling must change both.
                db.tblM_Address_Dynamic.Add(new tblM_Address_Dynamic { AddressID = addr, Coin = "btc", isActive = 1, isInUse = 1, isFreeze = 0 });
                db.tblT_Invoice.Add(new tblT_Invoice { InvoiceID = id, UUID = Guid.NewGuid().ToString(), CompanyID = m.CompanyID, MerchantID = m.MerchantID, AddressID = addr, PartnerReferenceID = "ref-" + id, Status = "created", isActive = 1, Total = 5, DateCreated = DateTime.Now });
                db.tblT_Invoice_Product.Add(new tblT_Invoice_Product { InvoiceID = id, Price = 5, Quantity = 1 });
                db.SaveChanges();
            }
            ApiInvoice s = new ApiInvoice();
            // The status filter is given in upper case and still matches the stored "created".
            Assert.Equal(id, (string)JArray.Parse(s.getInvoiceFilter(api.APIKey, new TransactionFilterModel { Status = "CREATED" }).Data).Single()["InvoiceID"]);
            Assert.Equal("success", s.getInvoiceDetail(api.APIKey, new tblT_Invoice { InvoiceID = id }).Status);
            Assert.Equal(id, (string)JObject.Parse(s.getInvoiceDetailByPartner(api.APIKey, new tblT_Invoice { PartnerReferenceID = "ref-" + id }).Data)["InvoiceID"]);
            // Cancelling returns the invoice with its product lines; a second cancel fails since
            // it is no longer open.
            JObject cancelled = JObject.Parse(new ApiInvoice().cancelInvoice(api.APIKey, new tblT_Invoice { InvoiceID = id }).Data);
            Assert.Equal("cancelled", (string)cancelled["Status"]);
            Assert.Single(cancelled["Products"]);
            Assert.Equal("failed", s.cancelInvoice(api.APIKey, new tblT_Invoice { InvoiceID = id }).Status);
            using (DBEntities db = TestData.Db())
            {
                tblM_Address_Dynamic a = db.tblM_Address_Dynamic.Single(p => p.AddressID == addr);
                // After cancel the address is no longer in use but frozen, so it is not handed out
                // again at once.
                Assert.Equal(new int?[] { 0, 1 }, new[] { a.isInUse, a.isFreeze });
            }
        }

        [Fact]
        public void PartnerCreatesInvoicesNumberedFromCustomerSequence()
        {
            tblM_Company_API api = Partner();
            // Prefix from a GUID keeps invoice numbers unique to this test run.
            string pay = Option(api.MerchantID, "TRX").PaymentID, prefix = "S" + Guid.NewGuid().ToString("N").Substring(0, 8);
            new ApiSetting().setPaymentStatus(api.APIKey, new tblM_Company_Merchant_Payment_Availability { PaymentID = pay, isActive = 1 });
            // InvoiceSequence 100 is where numbering starts, InvoiceSequenceCount 0 means none
            // have been issued yet.
            tblM_Company_Merchant_Customer c = new tblM_Company_Merchant_Customer { CustomerID = Guid.NewGuid().ToString(), MerchantID = api.MerchantID, CustomerName = "C", CustomerEmail = Guid.NewGuid() + "@x.local", isActive = 1, isStaticAdress = 0, InvoicePrefix = prefix, InvoiceSequence = 100, InvoiceSequenceCount = 0 };
            tblM_Company_Merchant_Product pr = new tblM_Company_Merchant_Product { ProductID = Guid.NewGuid().ToString(), MerchantID = api.MerchantID, ProductName = "P", Currency = "TRX", Price = 3, isActive = 1 };
            using (DBEntities db = TestData.Db())
            {
                db.tblM_Company_Merchant_Customer.Add(c);
                db.tblM_Company_Merchant_Product.Add(pr);
                db.SaveChanges();
            }
            // Two free trx addresses, one for each invoice created below.
            PoolAddress("trx");
            PoolAddress("trx");
            // Each invoice sends the product with quantity 2 and no price, with zero fixed
            // discount and tax, so the subtotal is just 3 times 2.
            Func<string> create = () => (string)JObject.Parse(new ApiInvoice().createInvoice(api.APIKey, new tblT_Invoice { PaymentID = pay, CustomerID = c.CustomerID, PartnerReferenceID = Guid.NewGuid().ToString(), isDiscountFixed = 1, Discount = 0, isTaxFixed = 1, Tax = 0,
                Products = new List<tblT_Invoice_Product> { new tblT_Invoice_Product { ProductID = pr.ProductID, Quantity = 2 } } }).Data)["InvoiceID"];
            // Numbering goes on from the customer's starting sequence.
            Assert.Equal(new[] { prefix + "00100", prefix + "00101" }, new[] { create(), create() });
            using (DBEntities db = TestData.Db())
            {
                // A line sent without a price keeps the catalog price its subtotal was charged at.
                Assert.Equal(new decimal?[] { 3m, 3m }, db.tblT_Invoice_Product.Where(p => p.ProductID == pr.ProductID).Select(p => p.Price).ToArray());
                // Subtotal 6 is the catalog price 3 times quantity 2, for both invoices.
                Assert.Equal(new decimal?[] { 6m, 6m }, db.tblT_Invoice.Where(p => p.CustomerID == c.CustomerID).Select(p => p.Subtotal).ToArray());
            }
        }

        [Fact]
        public void PartnerCreatesPayment()
        {
            tblM_Company_API api = Partner();
            // The pool address is lower case while the payment sends "ada"; the balance looked up
            // below is upper-case "ADA".
            PoolAddress("ada");
            JObject paid = JObject.Parse(new ApiPayment().createPayment(api.APIKey, new tblT_Transaction { CoinID = "ada", isToken = 0, Amount = 200, PartnerReferenceID = "order-1" }).Data);
            string id = (string)paid["TransactionID"];
            using (DBEntities db = TestData.Db())
            {
                tblT_Transaction t = db.tblT_Transaction.Single(p => p.TransactionID == id);
                // Remaining starts at the full 200 while Total is 199, the amount after a
                // deduction of 1; the transaction is linked to the ADA native balance row.
                Assert.Equal(new object[] { "created", "Deposit", 199m, 200m, Balance(api.MerchantID, "ADA").BalanceID }, new object[] { t.Status, t.PaymentType, t.Total, t.Remaining, t.BalanceID });
                // Only pool addresses carry a wallet ID, so this picks the address the payment
                // took; it is now marked in use.
                tblM_Address_Dynamic a = db.tblM_Address_Dynamic.Single(p => p.AddressID == t.AddressID && p.FireblocksWalletID != null);
                Assert.Equal(1, a.isInUse);
                // The answer tells the payer where to pay, how much and until when.
                Assert.Equal(new object[] { a.Address, 200m, 199m, t.DateExpired }, new object[] { (string)paid["Address"], (decimal?)paid["Amount"], (decimal?)paid["Total"], (DateTime?)paid["DateExpired"] });
            }
        }

        [Fact]
        public void PartnerPaymentThatFailsLeavesAddressFree()
        {
            tblM_Company_API api = Partner();
            PoolAddress("sol");
            using (DBEntities db = TestData.Db())
            {
                // Removing the SOL balance rows makes createPayment fail.
                db.tblM_Company_Merchant_Balance.RemoveRange(db.tblM_Company_Merchant_Balance.Where(p => p.MerchantID == api.MerchantID && p.CoinID == "SOL"));
                db.SaveChanges();
            }
            Func<int> inUse = () => { using (DBEntities db = TestData.Db()) return db.tblM_Address_Dynamic.Count(p => p.Coin == "sol" && p.isInUse == 1); };
            // The count of in-use sol addresses before and after the failed payment must be equal:
            // the address taken is given back on error.
            int before = inUse();
            Assert.Equal("error", new ApiPayment().createPayment(api.APIKey, new tblT_Transaction { CoinID = "SOL", isToken = 0, Amount = 1, PartnerReferenceID = "no-balance" }).Status);
            Assert.Equal(before, inUse());
            // A token the chain does not know is refused, not paid to with the coin's asset.
            PoolAddress("eth");
            // An ETH pool address exists, so the failure comes from the unknown token and not from
            // a missing address.
            Assert.Equal("failed", new ApiPayment().createPayment(api.APIKey, new tblT_Transaction { CoinID = "ETH", isToken = 1, TokenID = "NO-TOKEN", Amount = 1, PartnerReferenceID = "no-token" }).Status);
        }

        [Fact]
        public void PartnerPaymentsMadeAtOnceGetDistinctIdsAndAddresses()
        {
            tblM_Company_API api = Partner();
            // Six addresses for six payments, so each parallel call can get its own.
            for (int i = 0; i < 6; i++) PoolAddress("sol");
            // The responses are not kept; the database rows are counted instead.
            System.Threading.Tasks.Parallel.For(0, 6, i => new ApiPayment().createPayment(api.APIKey, new tblT_Transaction { CoinID = "SOL", isToken = 0, Amount = 1, PartnerReferenceID = "race-" + i }));
            using (DBEntities db = TestData.Db())
            {
                List<tblT_Transaction> made = db.tblT_Transaction.Where(t => t.MerchantID == api.MerchantID).ToList();
                // Six distinct transaction IDs and six distinct addresses show no two calls shared
                // an ID or took the same address.
                Assert.Equal(6, made.Select(t => t.TransactionID).Distinct().Count());
                Assert.Equal(6, made.Select(t => t.AddressID).Distinct().Count());
            }
        }

        [Fact]
        public void PartnerCancelsPaymentAndAcceptsPartialPayment()
        {
            tblM_Company_API api = Partner();
            PoolAddress("matic");
            ApiPayment s = new ApiPayment();
            // Only the TransactionID is kept, since cancelPayment and acceptPartiallyPaid look the
            // payment up by it.
            tblT_Transaction created = new tblT_Transaction { TransactionID = (string)JObject.Parse(s.createPayment(api.APIKey, new tblT_Transaction { CoinID = "MATIC", isToken = 0, Amount = 10, PartnerReferenceID = "order-2" }).Data)["TransactionID"] };
            Assert.Equal("cancelled", (string)JObject.Parse(s.cancelPayment(api.APIKey, created).Data)["Status"]);
            // A cancelled payment can be neither cancelled again nor accepted as partially paid.
            Assert.Equal("failed", s.cancelPayment(api.APIKey, created).Status);
            Assert.Equal("failed", s.acceptPartiallyPaid(api.APIKey, created).Status);
            string id = Guid.NewGuid().ToString();
            using (DBEntities db = TestData.Db())
            {
                string addr = db.tblT_Transaction.Single(p => p.TransactionID == created.TransactionID).AddressID;
                // The cancelled payment's address is frozen.
                Assert.Equal(1, db.tblM_Address_Dynamic.Single(p => p.AddressID == addr).isFreeze);
                // A partially paid transaction asking for 100 with a 1 percent commission, with
                // two payment rows of 30 and 20.
                db.tblT_Transaction.Add(new tblT_Transaction { TransactionID = id, CompanyID = api.CompanyID, MerchantID = api.MerchantID, Status = "partially paid", Amount = 100, CommisionInPercentage = 1, isActive = 1 });
                db.tblT_Transaction_Payment.Add(new tblT_Transaction_Payment { TransactionID = id, Amount = 30 });
                db.tblT_Transaction_Payment.Add(new tblT_Transaction_Payment { TransactionID = id, Amount = 20 });
                db.SaveChanges();
            }
            // Accepting completes it for what was actually paid.
            Assert.Equal("completed", (string)JObject.Parse(s.acceptPartiallyPaid(api.APIKey, new tblT_Transaction { TransactionID = id }).Data)["Status"]);
            using (DBEntities db = TestData.Db())
            {
                tblT_Transaction t = db.tblT_Transaction.Single(p => p.TransactionID == id);
                // Amount becomes the 50 received, commission 1 percent of 50 is 0.5, Total 49.5
                // and Remaining 0.
                Assert.Equal(new decimal?[] { 50m, 0.5m, 49.5m, 0m }, new[] { t.Amount, t.Commision, t.Total, t.Remaining });
            }
        }

        [Fact]
        public void PartnerReadsPayments()
        {
            TestData.NewMerchantUser(out tblM_Company_Merchant m, out tblM_Company_API api);
            string id = Guid.NewGuid().ToString(), addr = Guid.NewGuid().ToString();
            using (DBEntities db = TestData.Db())
            {
                // A static address of this merchant, which getTransactionByAddress uses below.
                db.tblM_Address_Static.Add(new tblM_Address_Static { AddressID = addr, CompanyID = m.CompanyID, MerchantID = m.MerchantID, isActive = 1 });
                db.tblT_Transaction.Add(new tblT_Transaction { TransactionID = id, CompanyID = m.CompanyID, MerchantID = m.MerchantID, AddressID = addr, PaymentType = "Receive", Status = "created", isActive = 1, DateCreated = DateTime.Now });
                db.tblT_Transaction.Add(new tblT_Transaction { TransactionID = Guid.NewGuid().ToString(), CompanyID = m.CompanyID, MerchantID = m.MerchantID, Status = "completed", isActive = 0, DateCreated = DateTime.Now });
                db.tblT_Transaction_Payment.Add(new tblT_Transaction_Payment { TransactionID = id, Amount = 1 });
                db.SaveChanges();
            }
            ApiTransaction s = new ApiTransaction();
            // Status "all" returns both rows, active or not; "Completed" in a different case still
            // matches the one stored as "completed".
            Assert.Equal(2, JArray.Parse(s.getTransactionFilter(api.APIKey, new TransactionFilterModel { Status = "all" }).Data).Count);
            Assert.Single(JArray.Parse(s.getTransactionFilter(api.APIKey, new TransactionFilterModel { Status = "Completed" }).Data));
            // The detail includes the one payment row.
            Assert.Single(JObject.Parse(s.getTransactionDetail(api.APIKey, new tblT_Transaction { TransactionID = id }).Data)["Payments"]);
            // Only the active, created transaction is listed as active.
            Assert.Equal(id, (string)JArray.Parse(s.getTransactionActiveList(api.APIKey).Data).Single()["TransactionID"]);
            Assert.Equal(id, (string)JArray.Parse(s.getTransactionByAddress(api.APIKey, new vw_Transaction { AddressID = addr }).Data).Single()["TransactionID"]);
            // An address with no transactions fails.
            Assert.Equal("failed", s.getTransactionByAddress(api.APIKey, new vw_Transaction { AddressID = "none" }).Status);
        }

        [Fact]
        public void PartnerReadsStaticAddresses()
        {
            TestData.NewMerchantUser(out tblM_Company_Merchant m, out tblM_Company_API api);
            using (DBEntities db = TestData.Db())
            {
                db.tblM_Address_Static.Add(new tblM_Address_Static { AddressID = Guid.NewGuid().ToString(), CompanyID = m.CompanyID, MerchantID = m.MerchantID, CoinID = "BTC", Coin = "btc", isActive = 1, DateCreated = DateTime.Now });
                db.tblM_Address_Static.Add(new tblM_Address_Static { AddressID = Guid.NewGuid().ToString(), CompanyID = m.CompanyID, MerchantID = m.MerchantID, CoinID = "ETH", Coin = "eth", isActive = 1, DateCreated = DateTime.Now });
                db.SaveChanges();
            }
            ApiAddress s = new ApiAddress();
            // "all" lists both static addresses, a CoinID returns just its own, and an unknown
            // coin fails.
            Assert.Equal(2, JArray.Parse(s.getStaticAddressFilter(api.APIKey, new AddressFilterModel { CoinID = "all" }).Data).Count);
            Assert.Equal("BTC", (string)JArray.Parse(s.getStaticAddressFilter(api.APIKey, new AddressFilterModel { CoinID = "BTC" }).Data).Single()["CoinID"]);
            Assert.Equal("failed", s.getStaticAddressFilter(api.APIKey, new AddressFilterModel { CoinID = "XYZ" }).Status);
        }

        [Fact]
        public void PartnerReadsBalancesAndStatement()
        {
            tblM_Company_API api = Partner();
            ApiBalance s = new ApiBalance();
            JArray coins = JArray.Parse(s.getBalanceFilter(api.APIKey, new BalanceFilterModel()).Data);
            // The empty filter returns the seven native balances; a token filter for ETH returns
            // its two token balances.
            Assert.Equal(7, coins.Count);
            Assert.Equal(2, JArray.Parse(s.getBalanceFilter(api.APIKey, new BalanceFilterModel { isToken = true, CoinID = "ETH" }).Data).Count);
            string bid = (string)coins[0]["BalanceID"];
            using (DBEntities db = TestData.Db())
            {
                // One statement entry for the first balance row.
                db.tblH_User_Merchant_Balance.Add(new tblH_User_Merchant_Balance { BalanceID = bid, CompanyID = api.CompanyID, MerchantID = api.MerchantID, Type = "Transfer", Amount = 1, CreatedDate = DateTime.Now });
                db.SaveChanges();
            }
            Assert.Single(JArray.Parse(s.getbalanceStatement(api.APIKey, new tblH_User_Merchant_Balance { BalanceID = bid }).Data));
            TestData.NewMerchantUser(out _, out tblM_Company_API other);
            // Another partner asking for the same BalanceID gets an empty list, not this
            // merchant's entry.
            Assert.Empty(JArray.Parse(s.getbalanceStatement(other.APIKey, new tblH_User_Merchant_Balance { BalanceID = bid }).Data));
        }

        [Fact]
        public void PartnerQuotesNetworkFee()
        {
            TestData.NewMerchantUser(out _, out tblM_Company_API api);
            ApiTransfer s = new ApiTransfer();
            // BTC has a fee of 0.0001; the ETH_USDC token quote returns its symbol, chain coin and
            // a fee of 5.
            Assert.Equal(0.0001m, (decimal)JObject.Parse(s.getNetworkFee(api.APIKey, new NetworkFeeModel { CoinID = "BTC", isToken = 0 }).Data)["NetworkFee"]);
            JObject token = JObject.Parse(s.getNetworkFee(api.APIKey, new NetworkFeeModel { CoinID = "ETH", isToken = 1, TokenID = "ETH_USDC" }).Data);
            Assert.Equal(new object[] { "USDC", "ETH", 5m }, new object[] { (string)token["Symbol"], (string)token["CoinID"], (decimal)token["NetworkFee"] });
            // An unknown coin fails.
            Assert.Equal("failed", s.getNetworkFee(api.APIKey, new NetworkFeeModel { CoinID = "XYZ", isToken = 0 }).Status);
        }

        [Fact]
        public void PartnerHoldsTransferAboveThresholdAndCancelsIt()
        {
            Partner(); // an earlier merchant whose ETH threshold stays 0
            tblM_Company_API api = Partner();
            // Balance 10 leaves enough for the 2 and its fee, so the transfer is created rather
            // than left pending.
            string bid = Balance(api.MerchantID, "ETH", 10).BalanceID;
            // With a threshold of 1, a transfer of 2 needs approval.
            new ApiSetting().setTransferThreshold(api.APIKey, new tblM_Company_Merchant_Payment_Availability { PaymentID = Option(api.MerchantID, "ETH").PaymentID, TransferThreshold = 1 });
            ApiTransfer s = new ApiTransfer();
            JObject t = JObject.Parse(s.createTransfer(api.APIKey, new tblT_Transfer { CoinID = "ETH", isToken = 0, Amount = 2, isFeeIncluded = 0, Address = "0xabc", PartnerReferenceID = "held" }).Data);
            Assert.Equal(new object[] { "created", 1 }, new object[] { (string)t["Status"], (int)t["isNeedApproval"] });
            // 2.001 is reserved at once, amount plus a fee of 0.001: 10 minus 2.001 gives 7.999.
            Assert.Equal(7.999m, Balance(api.MerchantID, "ETH").Balance);
            // Reusing the PartnerReferenceID "held" is refused.
            Assert.Equal("failed", s.createTransfer(api.APIKey, new tblT_Transfer { CoinID = "ETH", isToken = 0, Amount = 2, isFeeIncluded = 0, Address = "0xabc", PartnerReferenceID = "held" }).Status);
            tblT_Transfer held = new tblT_Transfer { TransferID = (string)t["TransferID"] };
            // Cancelling returns status cancelled; a second cancel fails.
            Assert.Equal("cancelled", (string)JObject.Parse(new ApiTransfer().cancelTransfer(api.APIKey, held).Data)["Status"]);
            Assert.Equal("failed", new ApiTransfer().cancelTransfer(api.APIKey, held).Status);
            // The full 2.001 is returned, bringing the balance back to 10.
            Assert.Equal(10m, Balance(api.MerchantID, "ETH").Balance);
            using (DBEntities db = TestData.Db())
            {
                // Balance history holds the debit and its reversal, in ID order.
                Assert.Equal(new[] { "Transfer", "Transfer Cancelled" }, db.tblH_User_Merchant_Balance.Where(p => p.BalanceID == bid).OrderBy(p => p.ID).Select(p => p.Type).ToArray());
            }
        }

        [Fact]
        public void PartnerRetriesPendingTransferAndReadsTransfers()
        {
            tblM_Company_API api = Partner();
            // Balance 1 is below the transfer of 5, so it is created as pending and the balance
            // stays 1.
            Balance(api.MerchantID, "BNB", 1);
            new ApiSetting().setTransferThreshold(api.APIKey, new tblM_Company_Merchant_Payment_Availability { PaymentID = Option(api.MerchantID, "BNB").PaymentID, TransferThreshold = 1 });
            ApiTransfer s = new ApiTransfer();
            OutputModel o = s.createTransfer(api.APIKey, new tblT_Transfer { CoinID = "BNB", isToken = 0, Amount = 5, isFeeIncluded = 0, Address = "0xdef", PartnerReferenceID = "short" });
            Assert.Equal("pending", o.Status);
            tblT_Transfer pending = new tblT_Transfer { TransferID = (string)JObject.Parse(o.Data)["TransferID"] };
            Assert.Equal(1m, Balance(api.MerchantID, "BNB").Balance);
            // The pending transfer appears in the pending list, and the status filter "PENDING"
            // matches in upper case.
            Assert.Equal(pending.TransferID, (string)JArray.Parse(s.getTransferPendingList(api.APIKey).Data).Single()["TransferID"]);
            Assert.Single(JArray.Parse(s.getTransferFilter(api.APIKey, new TransactionFilterModel { Status = "PENDING" }).Data));
            Assert.Equal("0xdef", (string)JObject.Parse(s.getTransferDetail(api.APIKey, pending).Data)["Address"]);
            Assert.Equal("failed", s.getTransferDetail(api.APIKey, new tblT_Transfer { TransferID = "none" }).Status);
            // A retry fails while the balance is still 1.
            Assert.Equal("failed", s.retryTransfer(api.APIKey, pending).Status);
            Balance(api.MerchantID, "BNB", 5); // the amount, but not the amount and its network fee
            // Balance 5 covers the amount but not its fee, so the retry still fails.
            Assert.Equal("failed", new ApiTransfer().retryTransfer(api.APIKey, pending).Status);
            Balance(api.MerchantID, "BNB", 100);
            // With 100 the retry goes through; 5 plus a fee of 0.0005 is taken, leaving 94.9995.
            Assert.Equal("created", (string)JObject.Parse(new ApiTransfer().retryTransfer(api.APIKey, pending).Data)["Status"]);
            Assert.Equal(94.9995m, Balance(api.MerchantID, "BNB").Balance);
            // Nothing is pending any more, so the pending list fails.
            Assert.Equal("failed", s.getTransferPendingList(api.APIKey).Status);
            new ApiTransfer().cancelTransfer(api.APIKey, pending);
            // Cancelling the retried transfer gives back 5.0005, so the balance is 100 again.
            Assert.Equal(100m, Balance(api.MerchantID, "BNB").Balance);
        }

        [Fact]
        public void PartnerCannotTransferTokenWithoutItsTokenRow()
        {
            tblM_Company_API api = Partner();
            using (DBEntities db = TestData.Db())
            {
                // The SOL_USDC balance gets 100 so the failure cannot be put down to funds.
                db.tblM_Company_Merchant_Balance.Single(p => p.MerchantID == api.MerchantID && p.TokenID == "SOL_USDC").Balance = 100;
                // A token balance for a TokenID that has no row in any chain table.
                db.tblM_Company_Merchant_Balance.Add(new tblM_Company_Merchant_Balance { BalanceID = Guid.NewGuid().ToString(), CompanyID = api.CompanyID, MerchantID = api.MerchantID, CoinID = "ETH", isToken = 1, TokenID = "ETH_GONE", Balance = 100, isActive = 1 });
                // Switches a shared token off; the finally block turns it back on for other tests.
                db.tblM_Coin_SOL_Token.Single(p => p.TokenID == "SOL_USDC").isActive = 0;
                db.SaveChanges();
            }
            try
            {
                // An inactive token is refused, not sent as the chain's native coin.
                Assert.Equal("failed", new ApiTransfer().createTransfer(api.APIKey, new tblT_Transfer { CoinID = "SOL", isToken = 1, TokenID = "SOL_USDC", Amount = 10, isFeeIncluded = 0, Address = "sol-addr", PartnerReferenceID = "inactive" }).Status);
                // Liminal: a token with no row for its chain has no threshold.
                OutputModel o = new ApiTransfer().createTransferLiminal(api.APIKey, new tblT_Transfer { CoinID = "ETH", isToken = 1, TokenID = "ETH_GONE", Amount = 10, isFeeIncluded = 0, Address = "0xabc", PartnerReferenceID = "gone" });
                // The call fails with this exact message, and no transfer row is saved for the
                // merchant.
                Assert.Equal(new[] { "failed", "Threshold is not found" }, new[] { o.Status, o.Message });
                using (DBEntities db = TestData.Db())
                {
                    Assert.False(db.tblT_Transfer.Any(p => p.MerchantID == api.MerchantID));
                }
            }
            finally
            {
                using (DBEntities db = TestData.Db())
                {
                    // Reactivates the token whether or not the assertions passed.
                    db.tblM_Coin_SOL_Token.Single(p => p.TokenID == "SOL_USDC").isActive = 1;
                    db.SaveChanges();
                }
            }
        }

        [Fact]
        public void PartnerConcurrentTransfersStayWithinBalance()
        {
            tblM_Company_API api = Partner();
            // 3 covers one transfer of 2 plus its fee of 0.001, but not two.
            Balance(api.MerchantID, "ETH", 3);
            OutputModel[] o = new OutputModel[4];
            // Four transfers of 2 run in parallel, each result stored at its own index.
            System.Threading.Tasks.Parallel.For(0, o.Length, i => o[i] = new ApiTransfer().createTransfer(api.APIKey, new tblT_Transfer { CoinID = "ETH", isToken = 0, Amount = 2, isFeeIncluded = 0, Address = "0xabc", PartnerReferenceID = "race-" + i }));
            // Sorted statuses must be three pending and one success: only one transfer may draw on
            // the balance.
            Assert.Equal(new[] { "pending", "pending", "pending", "success" }, o.Select(p => p.Status).OrderBy(p => p).ToArray());
            // 3 minus 2.001 for the single transfer that went through leaves 0.999; the pending
            // ones take nothing.
            Assert.Equal(0.999m, Balance(api.MerchantID, "ETH").Balance);
        }
    }
}
