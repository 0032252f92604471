/*
 * Tests the App-area v1 services of a merchant user end to end against the database context from
 * TestData.Db(). Most tests make their own user, company and merchant under fresh GUIDs, so many
 * tests can share one database without clashing. Setup goes through small helpers. NewUser and
 * AddMerchant create the owner, while Balance, PaymentID and Pool change rows directly. Row and
 * Add open a fresh context for each call and save at once, so every service call sees rows that
 * are already stored. Results are read through Data, which parses the JSON payload of an
 * OutputModel, and tests that change shared coin or token rows put them back in finally blocks.
 */
using Newtonsoft.Json.Linq;
using PribeTec.INT.Model;
using PribeTec.INT.Model.Service;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using AppAddress = PribeTec.INT.Script.Service.App.v1.AddressV1Service;
using AppCustomer = PribeTec.INT.Script.Service.App.v1.CustomerV1Service;
using AppDashboard = PribeTec.INT.Script.Service.App.v1.DashboardV1Service;
using AppInvoice = PribeTec.INT.Script.Service.App.v1.InvoiceV1Service;
using AppLink = PribeTec.INT.Script.Service.App.v1.PaymentLinkV1Service;
using AppMerchant = PribeTec.INT.Script.Service.App.v1.MerchantV1Service;
using AppPayment = PribeTec.INT.Script.Service.App.v1.PaymentV1Service;
using AppProduct = PribeTec.INT.Script.Service.App.v1.ProductV1Service;
using AppSetting = PribeTec.INT.Script.Service.App.v1.SettingV1Service;
using AppTransaction = PribeTec.INT.Script.Service.App.v1.TransactionV1Service;
using AppTransfer = PribeTec.INT.Script.Service.App.v1.TransferV1Service;
using AppWithdraw = PribeTec.INT.Script.Service.App.v1.WithdrawV1Service;

namespace PribeTec.INT.Tests
{
    /// <summary>
    /// The jobs of a merchant user in the App area, each through its service classes.
    /// </summary>
    public class AppJobTests
    {
        [Fact]
        public void MissingCoinAndTokenIconsAreFilled()
        {
            // The BSC token is inactive and the Polygon token is active, yet the asserts expect
            // both to get an icon. The expected file name is the symbol in lower case, so ICOA
            // must end in /icoa.png.
            tblM_Coin_BSC_Token bsc = new tblM_Coin_BSC_Token { TokenID = Guid.NewGuid().ToString(), Symbol = "ICOA", isActive = 0 };
            tblM_Coin_POLYGON_Token poly = new tblM_Coin_POLYGON_Token { TokenID = Guid.NewGuid().ToString(), Symbol = "ICOB", isActive = 1 };
            // This context stays open so that the finally block can remove the same tracked
            // entities it added.
            using (DBEntities db = TestData.Db())
            {
                db.tblM_Coin_BSC_Token.Add(bsc);
                db.tblM_Coin_POLYGON_Token.Add(poly);
                db.SaveChanges();
                try
                {
                    // setIcon takes no arguments, so it works over whole token tables, not only
                    // the two rows added here.
                    new AppMerchant().setIcon();
                    // The reads use a new context because db still tracks the entities as added,
                    // and a query through it would hand back those instances without the ImageURL
                    // that setIcon stored.
                    Assert.EndsWith("/icoa.png", TestData.Db().tblM_Coin_BSC_Token.Single(p => p.TokenID == bsc.TokenID).ImageURL);
                    Assert.EndsWith("/icob.png", TestData.Db().tblM_Coin_POLYGON_Token.Single(p => p.TokenID == poly.TokenID).ImageURL);
                }
                finally
                {
                    // The rows are removed whether or not the asserts pass, because the token
                    // tables are shared by every test.
                    db.tblM_Coin_BSC_Token.Remove(bsc);
                    db.tblM_Coin_POLYGON_Token.Remove(poly);
                    db.SaveChanges();
                }
            }
        }

        [Fact]
        public void MerchantUserViewsAndDeletesMerchant()
        {
            tblM_User u = NewUser();
            // The second merchant belongs to a different user of a different company, so it serves
            // as a merchant this user must not reach.
            string mid = AddMerchant(u), other = AddMerchant(NewUser());

            Assert.Equal(mid, (string)Data(new AppMerchant().getMerchantDetail(u.Email, mid))["MerchantID"]);
            // For a merchant of another company the call returns the JSON text "null" rather than
            // a null Data, so the result is compared as a string and not passed through Data().
            Assert.Equal("null", new AppMerchant().getMerchantDetail(u.Email, other).Data);
            Assert.Equal("success", new AppMerchant().deleteMerchant(u.Email, new tblM_Company_Merchant { MerchantID = mid }).Status);
            // Deleting the same merchant a second time fails, and deleting another company's
            // merchant fails as well.
            Assert.Equal("failed", new AppMerchant().deleteMerchant(u.Email, new tblM_Company_Merchant { MerchantID = mid }).Status);
            Assert.Equal("failed", new AppMerchant().deleteMerchant(u.Email, new tblM_Company_Merchant { MerchantID = other }).Status);
            // The deleted merchant then appears only under the "nonactive" filter. The "active"
            // list is empty because it was this user's only merchant.
            Assert.Contains(Data(new AppMerchant().getMerchantFilter(u.Email, new MerchantFilterModel { Status = "nonactive" })), m => (string)m["MerchantID"] == mid);
            Assert.Empty(Data(new AppMerchant().getMerchantFilter(u.Email, new MerchantFilterModel { Status = "active" })));
        }

        [Fact]
        public void AddingMerchantFailsWhenAChainCoinIsMissing()
        {
            tblM_User u = NewUser();
            try
            {
                // The lambda is an assignment expression, so Row returns the assigned value and T
                // becomes string. The call is made only for its saved side effect.
                Row(db => db.tblM_Coin.Single(c => c.CoinID == "TRX").FireblocksID = null);
                // Once FireblocksID is cleared on the TRX coin, addMerchant stops at generating
                // payment availability and reports failure.
                OutputModel op = new AppMerchant().addMerchant(u.Email, new tblM_Company_Merchant { MerchantName = "M" + Guid.NewGuid().ToString("N") });
                Assert.Equal("failed", op.Status);
                Assert.StartsWith("Failed generate payment availability", op.Message);

                // FireblocksID is still null here, yet the expected message is about balances. The
                // asserts therefore imply that balance generation runs before payment availability
                // and fails first on the changed symbol.
                Row(db => db.tblM_Coin.Single(c => c.CoinID == "TRX").Symbol = "TRXX");
                op = new AppMerchant().addMerchant(u.Email, new tblM_Company_Merchant { MerchantName = "M" + Guid.NewGuid().ToString("N") });
                Assert.Equal("failed", op.Status);
                Assert.StartsWith("Failed generate balance", op.Message);
            }
            finally
            {
                // Symbol and FireblocksID are both set back to "TRX" so that later AddMerchant
                // calls in any test find a complete TRX coin.
                Row(db => db.tblM_Coin.Single(c => c.CoinID == "TRX").Symbol = "TRX");
                Row(db => db.tblM_Coin.Single(c => c.CoinID == "TRX").FireblocksID = "TRX");
            }
        }

        [Fact]
        public void MerchantUserViewsBalancesAndStatement()
        {
            tblM_User u = NewUser();
            string mid = AddMerchant(u), mid2 = AddMerchant(u);
            // Only the native BTC balance of each merchant is set: 2.5 on the first merchant and 1
            // on the second.
            string btc = Balance(mid, "BTC", 2.5m);
            Balance(mid2, "BTC", 1m);

            // The coins-with-tokens list must hold ETH and must not hold BTC.
            JToken coins = Data(new AppMerchant().getCoinHaveToken(u.Email));
            Assert.Contains(coins, c => (string)c["CoinID"] == "ETH");
            Assert.DoesNotContain(coins, c => (string)c["CoinID"] == "BTC");
            Assert.Equal(2.5m, (decimal)Data(new AppMerchant().getBalanceFilter(u.Email, new BalanceFilterModel { MerchantID = mid })).Single(b => (string)b["CoinID"] == "BTC")["Balance"]);
            // With MerchantID "all" the BTC balances of the user's merchants are added together:
            // 2.5 + 1 = 3.5.
            Assert.Equal(3.5m, (decimal)Data(new AppMerchant().getBalanceFilter(u.Email, new BalanceFilterModel { MerchantID = "all" })).Single(b => (string)b["CoinID"] == "BTC")["Balance"]);
            // Filtering one merchant's ETH token balances returns two rows. That count comes from
            // whatever addMerchant created.
            Assert.Equal(2, Data(new AppMerchant().getBalanceFilter(u.Email, new BalanceFilterModel { MerchantID = mid, isToken = true, CoinID = "ETH" })).Count());

            // The history row is written straight to the table. The statement read must then
            // return it to the owner and an empty list, not a failure, to a user of another
            // company.
            Add(new tblH_User_Merchant_Balance { CompanyID = u.CompanyID, MerchantID = mid, BalanceID = btc, Type = "Transfer", Balance = 2.5m, CreatedDate = DateTime.Now });
            Assert.Single(Data(new AppMerchant().getBalanceByBalanceID(u.Email, new tblH_User_Merchant_Balance { BalanceID = btc })));
            Assert.Empty(Data(new AppMerchant().getBalanceByBalanceID(NewUser().Email, new tblH_User_Merchant_Balance { BalanceID = btc })));
        }

        [Fact]
        public void MerchantUserTurnsPaymentOptionsOnAndOff()
        {
            tblM_User u = NewUser();
            // The native BTC payment option starts switched off.
            string mid = AddMerchant(u), btc = PaymentID(mid, "BTC", 0);
            PaymentAvailabilityFilterModel eth = new PaymentAvailabilityFilterModel { MerchantID = mid, isToken = true, CoinID = "ETH" };
            // FireblocksAssetID is cleared so that the detail read after switching the option on
            // shows the value that setPaymentStatus fills in, here "BTC".
            Row(db => db.tblM_Company_Merchant_Payment_Availability.Single(p => p.PaymentID == btc).FireblocksAssetID = null);

            Assert.Contains(Data(new AppSetting().getPaymentAvailabilityFilter(u.Email, new PaymentAvailabilityFilterModel { MerchantID = mid })), p => (string)p["PaymentID"] == btc);
            Assert.Equal("success", new AppSetting().setPaymentStatus(u.Email, new tblM_Company_Merchant_Payment_Availability { MerchantID = mid, PaymentID = btc, isActive = 1 }).Status);
            Assert.Equal("BTC", (string)Data(new AppSetting().getPaymentAvailabilityDetail(u.Email, new tblM_Company_Merchant_Payment_Availability { MerchantID = mid, PaymentID = btc }))["FireblocksAssetID"]);
            // At this point only BTC is active, and the active-list read made with the ETH token
            // filter returns just that one row.
            Assert.Equal(btc, (string)Data(new AppSetting().getPaymentAvailabilityActive(u.Email, eth)).Single()["PaymentID"]);
            // A user of another company cannot switch the option off.
            Assert.Equal("failed", new AppSetting().setPaymentStatus(NewUser().Email, new tblM_Company_Merchant_Payment_Availability { MerchantID = mid, PaymentID = btc, isActive = 0 }).Status);

            // The USDT read fails while no USDT option is active, then succeeds after the bulk
            // activation.
            Assert.Equal("failed", new AppSetting().getPaymentAvailabilityUSDT(u.Email, new tblM_Company_Merchant_Payment_Availability { MerchantID = mid }).Status);
            Assert.Equal("success", new AppSetting().setPaymentStatusAllActive(u.Email, eth).Status);
            // After setPaymentStatusAllActive with the ETH filter, three rows are active instead
            // of one.
            Assert.Equal(3, Data(new AppSetting().getPaymentAvailabilityActive(u.Email, eth)).Count());
            Assert.Equal("success", new AppSetting().getPaymentAvailabilityUSDT(u.Email, new tblM_Company_Merchant_Payment_Availability { MerchantID = mid }).Status);
            Assert.Equal("success", new AppSetting().setPaymentStatusAllNonActive(u.Email, eth).Status);
            // After the bulk switch-off only BTC is left. The bulk calls therefore did not turn
            // off the BTC row switched on separately.
            Assert.Equal(btc, (string)Data(new AppSetting().getPaymentAvailabilityActive(u.Email, eth)).Single()["PaymentID"]);
        }

        [Fact]
        public void MerchantUserSetsWebhookAndThreshold()
        {
            tblM_User u = NewUser();
            string mid = AddMerchant(u), btc = PaymentID(mid, "BTC", 0), stranger = NewUser().Email;
            // The callback points at loopback port 1. This test only checks that the URL is stored
            // and read back.
            tblM_Company_Merchant hook = new tblM_Company_Merchant { MerchantID = mid, CallbackURL = "http://127.0.0.1:1/hook" };

            // Reading the webhook fails until one has been saved.
            Assert.Equal("failed", new AppSetting().getWebhook(u.Email, hook).Status);
            Assert.Equal("success", new AppSetting().updateWebhook(u.Email, hook).Status);
            Assert.Equal("failed", new AppSetting().updateWebhook(stranger, hook).Status);
            JToken saved = Data(new AppSetting().getWebhook(u.Email, hook));
            Assert.Equal(hook.CallbackURL, (string)saved["CallbackURL"]);
            // Saving a callback URL also leaves a non-empty CallbackSigningKey on the merchant,
            // which the webhook resend test later expects in a request header.
            Assert.NotEmpty((string)saved["CallbackSigningKey"]);

            tblM_Company_Merchant_Payment_Availability t = new tblM_Company_Merchant_Payment_Availability { MerchantID = mid, PaymentID = btc, TransferThreshold = 5 };
            Assert.Equal("success", new AppSetting().setTransferThreshold(u.Email, t).Status);
            Assert.Equal("failed", new AppSetting().setTransferThreshold(stranger, t).Status);
            // The threshold of 5 is read back on the BTC payment row through the filter call.
            Assert.Equal(5m, (decimal)Data(new AppSetting().getTransferThresholdFilter(u.Email, new PaymentAvailabilityFilterModel { MerchantID = mid })).Single(p => (string)p["PaymentID"] == btc)["TransferThreshold"]);
        }

        [Fact]
        public void MerchantUserManagesCustomers()
        {
            tblM_User u = NewUser();
            string mid = AddMerchant(u);
            // Ann and Bob get different emails and invoice prefixes. The next two calls check that
            // a repeated email is refused and that a user of another company cannot add a
            // customer.
            string ann = (string)Data(new AppCustomer().addCustomer(u.Email, new tblM_Company_Merchant_Customer { MerchantID = mid, CustomerName = "Ann", CustomerEmail = "ann@test.local", InvoicePrefix = "ANN" }))["CustomerID"];
            Assert.Equal("success", new AppCustomer().addCustomer(u.Email, new tblM_Company_Merchant_Customer { MerchantID = mid, CustomerName = "Bob", CustomerEmail = "bob@test.local", InvoicePrefix = "BOB" }).Status);
            Assert.Equal("failed", new AppCustomer().addCustomer(u.Email, new tblM_Company_Merchant_Customer { MerchantID = mid, CustomerName = "Ann 2", CustomerEmail = "ann@test.local" }).Status);
            Assert.Equal("failed", new AppCustomer().addCustomer(NewUser().Email, new tblM_Company_Merchant_Customer { MerchantID = mid, CustomerName = "Eve" }).Status);

            // Both customers are active, so the filter returns 2.
            Assert.Equal(2, Data(new AppCustomer().getCustomerFilter(u.Email, new vw_Customer { MerchantID = mid, isActive = 1 })).Count());
            Assert.Equal("Ann", (string)Data(new AppCustomer().getCustomerDetail(u.Email, new tblM_Company_Merchant_Customer { MerchantID = mid, CustomerID = ann }))["CustomerName"]);
            // An update that takes another customer's email or invoice prefix fails. The stored
            // name is checked to show that neither failed update wrote anything.
            Assert.Equal("failed", new AppCustomer().updateCustomer(u.Email, new tblM_Company_Merchant_Customer { MerchantID = mid, CustomerID = ann, CustomerName = "X", CustomerEmail = "bob@test.local" }).Status);
            Assert.Equal("failed", new AppCustomer().updateCustomer(u.Email, new tblM_Company_Merchant_Customer { MerchantID = mid, CustomerID = ann, CustomerName = "X", InvoicePrefix = "BOB" }).Status);
            Assert.Equal("Ann", Row(db => db.tblM_Company_Merchant_Customer.Single(c => c.CustomerID == ann)).CustomerName);
            // The update succeeds once email and prefix are Ann's own, and the new name is read
            // back from the table.
            Assert.Equal("success", new AppCustomer().updateCustomer(u.Email, new tblM_Company_Merchant_Customer { MerchantID = mid, CustomerID = ann, CustomerName = "Anna", CustomerEmail = "ann@test.local", InvoicePrefix = "ANN" }).Status);
            Assert.Equal("Anna", Row(db => db.tblM_Company_Merchant_Customer.Single(c => c.CustomerID == ann)).CustomerName);

            // A user of another company cannot delete the customer. After the owner deletes it,
            // only Bob is left in the active list.
            Assert.Equal("failed", new AppCustomer().deleteCustomer(NewUser().Email, new tblM_Company_Merchant_Customer { MerchantID = mid, CustomerID = ann }).Status);
            Assert.Equal("success", new AppCustomer().deleteCustomer(u.Email, new tblM_Company_Merchant_Customer { MerchantID = mid, CustomerID = ann }).Status);
            Assert.Single(Data(new AppCustomer().getCustomerFilter(u.Email, new vw_Customer { MerchantID = mid, isActive = 1 })));
        }

        [Fact]
        public void MerchantUserManagesProducts()
        {
            tblM_User u = NewUser();
            string mid = AddMerchant(u), btc = PaymentID(mid, "BTC", 1);
            // The product is priced through a payment option, not a currency. Its Currency comes
            // back as "BTC", taken from that option.
            JToken tea = Data(new AppProduct().addProduct(u.Email, new tblM_Company_Merchant_Product { MerchantID = mid, ProductName = "Tea", PaymentID = btc, Price = 2 }));
            // A user of another company is refused even when giving a currency directly.
            Assert.Equal("failed", new AppProduct().addProduct(NewUser().Email, new tblM_Company_Merchant_Product { MerchantID = mid, ProductName = "Eve", Currency = "USDT", Price = 1 }).Status);
            // p carries the IDs for later calls plus the new name and a price of 3. The detail
            // read below still shows "Tea" because p has not been saved yet.
            tblM_Company_Merchant_Product p = new tblM_Company_Merchant_Product { MerchantID = mid, ProductID = (string)tea["ProductID"], ProductName = "Green tea", PaymentID = btc, Price = 3 };
            Assert.Equal("BTC", (string)tea["Currency"]);

            Assert.Equal("Tea", (string)Data(new AppProduct().getProductFilter(u.Email, new vw_Product { MerchantID = mid, isActive = 1 })).Single()["ProductName"]);
            Assert.Equal("Tea", (string)Data(new AppProduct().getProductDetail(u.Email, p))["ProductName"]);
            // While the BTC payment option is off, the product update fails. The option is then
            // switched back on before the next updates.
            PaymentID(mid, "BTC", 0);
            Assert.Equal("failed", new AppProduct().updateProduct(u.Email, p).Status);
            PaymentID(mid, "BTC", 1);
            Assert.Equal("failed", new AppProduct().updateProduct(NewUser().Email, p).Status);
            Assert.Equal("success", new AppProduct().updateProduct(u.Email, p).Status);
            // The price read from the table shows the update stored 3.
            Assert.Equal(3m, Row(db => db.tblM_Company_Merchant_Product.Single(x => x.ProductID == p.ProductID)).Price);

            Assert.Equal("success", new AppProduct().deleteProduct(u.Email, p).Status);
            Assert.Empty(Data(new AppProduct().getProductFilter(u.Email, new vw_Product { MerchantID = mid, isActive = 1 })));
        }

        [Fact]
        public void MerchantUserCreatesAndReadsInvoice()
        {
            tblM_User u = NewUser();
            string mid = AddMerchant(u);
            tblT_Invoice inv = NewInvoice(u, mid);

            // Two units at 10 give a subtotal of 20, 10% tax gives 2, and the total is 22. The
            // commission is 0.11, which is 0.5% of 22, and the merchant receives 22 - 0.11 =
            // 21.89.
            Assert.Equal(new decimal?[] { 20m, 2m, 22m, 0.11m, 21.89m }, new[] { inv.Subtotal, inv.Tax, inv.Total, inv.Commision, inv.TotalReceive });
            // The invoice has no customer prefix, so its ID must start with the default "INVQTO".
            Assert.StartsWith("INVQTO", inv.InvoiceID);
            // Creating the invoice takes the free pool address and marks it in use.
            Assert.Equal(1, Row(db => db.tblM_Address_Dynamic.Single(a => a.AddressID == inv.AddressID)).isInUse);

            Assert.Equal(inv.InvoiceID, (string)Data(new AppInvoice().getInvoiceFilter(u.Email, new TransactionFilterModel { MerchantID = mid, Status = "active" })).Single()["InvoiceID"]);
            JToken detail = Data(new AppInvoice().getInvoiceDetail(u.Email, new vw_Invoice { UUID = inv.UUID }));
            Assert.Single(detail["Products"]);
            // The detail holds one product line, a TotalConversion equal to the total of 22, and
            // the reserved address.
            Assert.Equal(new object[] { 22m, inv.Address }, new object[] { (decimal)detail["TotalConversion"], (string)detail["Address"] });
            Assert.Equal("success", new AppInvoice().getInvoiceDetailByPartner(u.Email, new tblT_Invoice { MerchantID = mid, PartnerReferenceID = inv.PartnerReferenceID }).Status);
            // Reading invoice payments fails while none exist and lists one after a payment row is
            // added. The third argument is passed as null.
            Assert.Equal("failed", new AppInvoice().getInvoicePayment(u.Email, new vw_Invoice { InvoiceID = inv.InvoiceID }, null).Status);
            Add(new tblT_Invoice_Payment { InvoiceID = inv.InvoiceID, Amount = 5 });
            Assert.Single(Data(new AppInvoice().getInvoicePayment(u.Email, new vw_Invoice { InvoiceID = inv.InvoiceID }, null)));
            Assert.Equal("failed", new AppInvoice().getInvoiceDetail(NewUser().Email, new vw_Invoice { UUID = inv.UUID }).Status);

            // A line sent without a price keeps the catalog price its subtotal was charged at.
            tblT_Invoice_Product line = Row(db => db.tblT_Invoice_Product.Single(p => p.InvoiceID == inv.InvoiceID));
            Assert.Equal(10m, line.Price);
            // A customer's own numbering goes on from its starting sequence.
            string prefix = "S" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The sequence starts at 100 with a count of 1, so the next invoice is expected to be
            // numbered 101. It is written after the prefix as five digits: prefix + "00101".
            Row(db => { tblM_Company_Merchant_Customer c = db.tblM_Company_Merchant_Customer.Single(p => p.CustomerID == inv.CustomerID); c.InvoicePrefix = prefix; c.InvoiceSequence = 100; c.InvoiceSequenceCount = 1; return c; });
            // A second free ADA address is added so this invoice has one to reserve.
            Pool("ada");
            Assert.Equal(prefix + "00101", (string)Data(new AppInvoice().createInvoice(u.Email, new tblT_Invoice { MerchantID = mid, CustomerID = inv.CustomerID, PaymentID = inv.PaymentID, PartnerReferenceID = Guid.NewGuid().ToString(), isFiatBase = 0, isDiscountFixed = 1, Discount = 0, TaxInPercentage = 10,
                Products = new List<tblT_Invoice_Product> { new tblT_Invoice_Product { ProductID = line.ProductID, Quantity = 1 } } }))["InvoiceID"]);
        }

        [Fact]
        public void MerchantUserCancelsOrAcceptsInvoiceAndSeesStatistics()
        {
            tblM_User u = NewUser();
            string mid = AddMerchant(u);
            tblT_Invoice a = NewInvoice(u, mid), b = NewInvoice(u, mid);
            // Both new invoices count as ongoing in the statistics.
            Assert.Equal(2, (int)Data(new AppInvoice().getInvoiceData(u.Email, new PaymentDataModel()))["PaymentOngoing"]);

            Assert.Equal("success", new AppInvoice().cancelInvoice(u.Email, new tblT_Invoice { MerchantID = mid, InvoiceID = a.InvoiceID, UUID = a.UUID }).Status);
            // A cancelled invoice cannot be cancelled again.
            Assert.Equal("failed", new AppInvoice().cancelInvoice(u.Email, new tblT_Invoice { MerchantID = mid, InvoiceID = a.InvoiceID, UUID = a.UUID }).Status);
            tblM_Address_Dynamic freed = Row(db => db.tblM_Address_Dynamic.Single(x => x.AddressID == a.AddressID));
            // Cancelling releases the address (isInUse 0) but freezes it (isFreeze 1).
            Assert.Equal(new int?[] { 0, 1 }, new[] { freed.isInUse, freed.isFreeze });

            // Accepting a partial payment fails while the invoice is not in "partially paid"
            // status. The test then sets that status and adds two payments.
            Assert.Equal("failed", new AppInvoice().acceptPartiallyPaid(u.Email, new tblT_Invoice { MerchantID = mid, InvoiceID = b.InvoiceID, UUID = b.UUID }).Status);
            Row(db => db.tblT_Invoice.Single(x => x.InvoiceID == b.InvoiceID).Status = "partially paid");
            Add(new tblT_Invoice_Payment { InvoiceID = b.InvoiceID, Amount = 5 });
            Add(new tblT_Invoice_Payment { InvoiceID = b.InvoiceID, Amount = 6 });
            Assert.Equal("success", new AppInvoice().acceptPartiallyPaid(u.Email, new tblT_Invoice { MerchantID = mid, InvoiceID = b.InvoiceID, UUID = b.UUID }).Status);
            tblT_Invoice paid = Row(db => db.tblT_Invoice.Single(x => x.InvoiceID == b.InvoiceID));
            // The payments add up to 5 + 6 = 11. Accepting them completes the invoice with Total
            // and TotalConversion at 11 and Remaining at 0, and the single product line's price
            // becomes 11.
            Assert.Equal(new object[] { "completed", 11m, 11m, 0m, 11m }, new object[] { paid.Status, paid.Total, paid.TotalConversion, paid.Remaining, Row(db => db.tblT_Invoice_Product.Single(p => p.InvoiceID == b.InvoiceID)).Price });

            JToken stats = Data(new AppInvoice().getInvoiceDataFilter(u.Email, new TransactionFilterModel { MerchantID = mid }));
            // Now nothing is ongoing: the cancelled invoice counts as archived and the accepted
            // one as completed.
            Assert.Equal(new[] { 0, 1, 1 }, new[] { (int)stats["PaymentOngoing"], (int)stats["PaymentArchived"], (int)stats["PaymentCompleted"] });
            Assert.Single(Data(new AppInvoice().getInvoiceFilter(u.Email, new TransactionFilterModel { MerchantID = "all", Status = "archived" })));
        }

        [Fact]
        public void MerchantUserManagesPaymentLinks()
        {
            tblM_User u = NewUser();
            string mid = AddMerchant(u), btc = PaymentID(mid, "BTC", 1);
            tblT_PaymentLink l = new tblT_PaymentLink { MerchantID = mid, PaymentID = btc, LinkType = "Product", Price = 1, Product = "Tea", ButtonToAction = "Pay", PartnerReferenceID = Guid.NewGuid().ToString() };
            JToken link = Data(new AppLink().createPaymentLink(u.Email, l));
            // The payment URL is KeyModel.LINK_URL followed by the Base64 form of the link's UUID.
            Assert.Equal(KeyModel.LINK_URL + Sec.Secure.Base64Encode((string)link["UUID"]), (string)link["PaymentURL"]);
            // A pay-what-you-want link whose minimum price (5) is above its maximum (1) is
            // refused.
            Assert.Equal("failed", new AppLink().createPaymentLink(u.Email, new tblT_PaymentLink { MerchantID = mid, PaymentID = btc, LinkType = "PWYW", isPriceRange = 1, PriceMinimum = 5, PriceMaximum = 1, Product = "Tip", ButtonToAction = "Pay" }).Status);
            // Switching the USDT option on means the next failure comes from the user being of
            // another company, not from a missing option.
            Row(db => db.tblM_Company_Merchant_Payment_Availability.First(p => p.MerchantID == mid && p.Symbol == "USDT").isActive = 1);
            Assert.Equal("failed", new AppLink().createPaymentLink(NewUser().Email, new tblT_PaymentLink { MerchantID = mid, Currency = "USDT", LinkType = "Product", Price = 1, Product = "Tea", ButtonToAction = "Pay" }).Status);

            vw_PaymentLink v = new vw_PaymentLink { MerchantID = mid, UUID = (string)link["UUID"], PaymentLinkID = (string)link["PaymentLinkID"], PartnerReferenceID = l.PartnerReferenceID };
            // The link type is passed in lower case ("product") while the link was made with
            // "Product".
            Assert.Single(Data(new AppLink().getPaymentFilter(u.Email, new TransactionFilterModel { MerchantID = mid, Status = "created", LinkType = "product" })));
            Assert.Equal("success", new AppLink().getPaymentDetail(u.Email, v).Status);
            Assert.Equal("success", new AppLink().getPaymentDetailByPartner(u.Email, v).Status);
            // Reading transactions fails until one transaction row exists for the link.
            Assert.Equal("failed", new AppLink().getPaymentTransactions(u.Email, v).Status);
            Add(new tblT_PaymentLink_Transaction { CompanyID = u.CompanyID, PaymentLinkID = v.PaymentLinkID, isPaid = 1, Status = "completed", Total = 1, DateCreated = DateTime.Now });
            Assert.Single(Data(new AppLink().getPaymentTransactions(u.Email, v)));
            Assert.Single(Data(new AppLink().getPaymentTransactionsByPartner(u.Email, v)));

            tblT_PaymentLink archive = new tblT_PaymentLink { MerchantID = mid, PaymentLinkID = v.PaymentLinkID, UUID = v.UUID };
            Assert.Equal("archived", (string)Data(new AppLink().archivePaymentLink(u.Email, archive))["Status"]);
            // A link that is already archived cannot be archived again.
            Assert.Equal("failed", new AppLink().archivePaymentLink(u.Email, archive).Status);
            JToken stats = Data(new AppLink().getPaymentData(u.Email, new PaymentDataModel()));
            // After archiving, no link is ongoing, one is archived, and the one added transaction
            // is counted.
            Assert.Equal(new[] { 0, 1, 1 }, new[] { (int)stats["PaymentOngoing"], (int)stats["PaymentArchived"], (int)stats["TrxCount"] });
        }

        [Fact]
        public void PaymentLinksMadeAtOnceGetDistinctIDs()
        {
            tblM_User u = NewUser();
            string mid = AddMerchant(u), btc = PaymentID(mid, "BTC", 1);
            // PLINQ runs the eight creations on up to eight threads at once. Every call must still
            // return its own PaymentLinkID.
            string[] ids = Enumerable.Range(0, 8).AsParallel().WithDegreeOfParallelism(8).Select(i => (string)Data(new AppLink().createPaymentLink(u.Email, new tblT_PaymentLink { MerchantID = mid, PaymentID = btc, LinkType = "Product", Price = 1, Product = "Tea", ButtonToAction = "Pay" }))["PaymentLinkID"]).ToArray();
            Assert.Equal(8, ids.Distinct().Count());
        }

        [Fact]
        public void MerchantUserCreatesAndBrowsesPayments()
        {
            tblM_User u = NewUser();
            string mid = AddMerchant(u);
            // A free ADA pool address must exist before createPayment can reserve one.
            Pool("ada");
            JToken paid = Data(new AppPayment().createPayment(u.Email, new tblT_Transaction { MerchantID = mid, CoinID = "ada", Amount = 100, PartnerReferenceID = "ref-" + mid }));
            string tid = (string)paid["TransactionID"];
            tblT_Transaction t = Row(db => db.tblT_Transaction.Single(x => x.TransactionID == tid));
            // With an amount of 100 the stored Total is 99.5, which is 100 less 0.5%. Remaining
            // starts at the full 100.
            Assert.Equal(new decimal?[] { 99.5m, 100m, 100m }, new[] { t.Total, t.Remaining, (decimal?)paid["Amount"] });
            tblM_Address_Dynamic pool = Row(db => db.tblM_Address_Dynamic.Single(a => a.AddressID == t.AddressID));
            // The reserved pool address is marked in use and is the address returned to the
            // caller.
            Assert.Equal(new object[] { 1, pool.Address }, new object[] { pool.isInUse, (string)paid["Address"] });
            // The payment expires about an hour after creation. A minute either way is allowed for
            // test timing.
            Assert.InRange(t.DateExpired.Value, DateTime.Now.AddMinutes(59), DateTime.Now.AddMinutes(61));
            // A completed Receive row on a static address is added so the list calls below can be
            // told apart.
            Add(new tblT_Transaction { TransactionID = Guid.NewGuid().ToString(), CompanyID = u.CompanyID, MerchantID = mid, AddressID = "static-" + mid, PaymentType = "Receive", Status = "completed", DateCreated = DateTime.Now });

            TransactionFilterModel all = new TransactionFilterModel { MerchantID = mid, Status = "all", AddressID = "all" };
            // The all-list returns both rows. The payment and active lists return only the created
            // payment, and the receive list returns only the static one.
            Assert.Equal(2, Data(new AppTransaction().getTransactionAllList(u.Email, all)).Count());
            Assert.Equal(tid, (string)Data(new AppTransaction().getTransactionPaymentList(u.Email, all)).Single()["TransactionID"]);
            Assert.Equal(tid, (string)Data(new AppTransaction().getTransactionActiveList(u.Email, all)).Single()["TransactionID"]);
            Assert.Equal("completed", (string)Data(new AppTransaction().getTransactionReceiveList(u.Email, all)).Single()["Status"]);
            // MerchantID "all" looks the transaction up across the user's merchants.
            Assert.Equal("success", new AppTransaction().getTransaction(u.Email, new tblT_Transaction { MerchantID = "all", TransactionID = tid }).Status);
            Assert.Equal("success", new AppTransaction().getTransactionByPartner(u.Email, new tblT_Transaction { MerchantID = mid, PartnerReferenceID = t.PartnerReferenceID }).Status);
            Assert.Single(Data(new AppTransaction().getTransactionByAddress(u.Email, new vw_Transaction { AddressID = t.AddressID })));
            // Reading payments of the transaction fails until a payment row exists.
            Assert.Equal("failed", new AppTransaction().getTransactionPayment(u.Email, new vw_Transaction { TransactionID = tid }, null).Status);
            Add(new tblT_Transaction_Payment { TransactionID = tid, Amount = 40 });
            Assert.Single(Data(new AppTransaction().getTransactionPayment(u.Email, new vw_Transaction { TransactionID = tid }, null)));
            Assert.Equal("failed", new AppTransaction().getTransaction(NewUser().Email, new tblT_Transaction { MerchantID = "all", TransactionID = tid }).Status);
        }

        [Fact]
        public void PaymentOfUnknownTokenOrMerchantWithoutBalanceIsRefusedAndKeepsAddressFree()
        {
            tblM_User u = NewUser();
            string mid = AddMerchant(u);
            Pool("eth");
            // Counts the free ETH pool addresses, so the test can show that a refused payment
            // reserves none.
            Func<int> free = () => Row(db => db.tblM_Address_Dynamic.Count(p => p.Coin == "eth" && p.isInUse == 0));
            int before = free();
            // An unknown TokenID gives "failed". A merchant with no balance row gives "error", a
            // different status.
            Assert.Equal("failed", new AppPayment().createPayment(u.Email, new tblT_Transaction { MerchantID = mid, CoinID = "eth", isToken = 1, TokenID = "NO-TOKEN", Amount = 10 }).Status);
            Assert.Equal("error", new AppPayment().createPayment(u.Email, new tblT_Transaction { MerchantID = "no-balance", CoinID = "eth", isToken = 0, Amount = 10 }).Status);
            Assert.Equal(before, free());
        }

        [Fact]
        public void ParallelPaymentsGetDistinctIdsAndAddresses()
        {
            tblM_User u = NewUser();
            string mid = AddMerchant(u);
            // One free SOL address is added for each of the six payments.
            for (int i = 0; i < 6; i++) Pool("sol");
            Parallel(6, () => new AppPayment().createPayment(u.Email, new tblT_Transaction { MerchantID = mid, CoinID = "sol", isToken = 0, Amount = 1 }));
            List<tblT_Transaction> made = Row(db => db.tblT_Transaction.Where(t => t.MerchantID == mid).ToList());
            // All six payments must exist with distinct IDs, and no pool address may be given to
            // two of them.
            Assert.Equal(6, made.Select(t => t.TransactionID).Distinct().Count());
            Assert.Equal(6, made.Select(t => t.AddressID).Distinct().Count());
        }

        [Fact]
        public void InitialTransactionPaymentsSaveRemainingOfEveryTransaction()
        {
            // Remaining is left unset and the merchant ID is random, so only the job itself can
            // set Remaining.
            tblT_Transaction open = new tblT_Transaction { TransactionID = Guid.NewGuid().ToString(), MerchantID = Guid.NewGuid().ToString(), Status = "created", Amount = 7, DateCreated = DateTime.Now };
            Add(open);
            new AppPayment().createInitialTransactionPayment();
            // The job stores Remaining equal to the Amount of 7.
            Assert.Equal(7m, Row(db => db.tblT_Transaction.Single(t => t.TransactionID == open.TransactionID)).Remaining);
        }

        [Fact]
        public void TronTokenCheckoutTakesNetworkTypeFromTronTokens()
        {
            tblM_User u = NewUser();
            string mid = AddMerchant(u);
            Pool("trx");
            // The TRON token row is inactive and has Type "TRC20". The checkout is expected to
            // take its NetworkType from that row.
            tblM_Coin_TRON_Token trx = new tblM_Coin_TRON_Token { TokenID = Guid.NewGuid().ToString(), Name = "Tron", Symbol = "TRX", Coin = "TRX", Type = "TRC20", isActive = 0 };
            Add(trx);
            try
            {
                JToken made = Data(new AppTransaction().createCheckoutPayment(u.Email, new tblT_Transaction { MerchantID = mid, Symbol = "TRX", isToken = 1, Amount = 10 }));
                Assert.Equal("TRC20", (string)made["NetworkType"]);
            }
            finally
            {
                // The token row is removed in any case because token tables are shared across
                // tests.
                Row(db => db.tblM_Coin_TRON_Token.Remove(db.tblM_Coin_TRON_Token.Single(t => t.TokenID == trx.TokenID)));
            }
        }

        [Fact]
        public void MerchantUserCancelsOrAcceptsPayment()
        {
            tblM_User u = NewUser();
            string mid = AddMerchant(u);
            tblM_Address_Dynamic a = Pool("btc"), b = Pool("btc");
            tblT_Transaction open = new tblT_Transaction { TransactionID = Guid.NewGuid().ToString(), CompanyID = u.CompanyID, MerchantID = mid, AddressID = a.AddressID, Status = "created" };
            // The partially paid transaction has a commission rate of 0.5 and one payment of 40.
            tblT_Transaction part = new tblT_Transaction { TransactionID = Guid.NewGuid().ToString(), CompanyID = u.CompanyID, MerchantID = mid, AddressID = b.AddressID, Status = "partially paid", Amount = 100, CommisionInPercentage = 0.5 };
            Add(open);
            Add(part);
            Add(new tblT_Transaction_Payment { TransactionID = part.TransactionID, Amount = 40 });

            // The first cancel succeeds and the second fails. Accepting the now-cancelled
            // transaction also fails.
            Assert.Equal("success", new AppTransaction().cancelTransaction(u.Email, open).Status);
            Assert.Equal("failed", new AppTransaction().cancelTransaction(u.Email, open).Status);
            Assert.Equal("failed", new AppPayment().acceptPartiallyPaid(u.Email, open).Status);
            Assert.Equal("success", new AppPayment().acceptPartiallyPaid(u.Email, part).Status);
            tblT_Transaction done = Row(db => db.tblT_Transaction.Single(x => x.TransactionID == part.TransactionID));
            // Accepting sets Amount to the paid 40 and Total to 40 less 0.5% = 39.8. Remaining
            // drops to 0 and the status becomes completed.
            Assert.Equal(new object[] { "completed", 40m, 39.8m, 0m }, new object[] { done.Status, done.Amount, done.Total, done.Remaining });
            // After cancel or accept, both addresses are left frozen.
            Assert.All(new[] { a, b }, x => Assert.Equal(1, Row(db => db.tblM_Address_Dynamic.Single(y => y.AddressID == x.AddressID)).isFreeze));
        }

        [Fact]
        public void MerchantUserResendsWebhookFromLog()
        {
            tblM_User u = NewUser();
            string mid = AddMerchant(u), tid = Guid.NewGuid().ToString(), wid = Guid.NewGuid().ToString();
            // Binding a TcpListener to port 0 gets a free port from the system. Stopping it frees
            // the port so that HttpListener can bind the same one.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            Add(new tblT_Transaction { TransactionID = tid, CompanyID = u.CompanyID, MerchantID = mid, PaymentType = "Deposit", Status = "created", Amount = 1 });
            // The log row seeded here has status failed, which is why the log read at the end has
            // two entries.
            Add(new tblT_Transaction_Webhook { WebhookID = wid, CompanyID = u.CompanyID, MerchantID = mid, TransactionID = tid, PaymentType = "Deposit", DateSent = DateTime.Now, Status = "failed", isSent = 0 });
            // Resending fails while the merchant has no callback URL.
            Assert.Equal("failed", new AppTransaction().resendWebhook(u.Email, new tblT_Transaction_Webhook { WebhookID = wid }).Status);
            new AppSetting().updateWebhook(u.Email, new tblM_Company_Merchant { MerchantID = mid, CallbackURL = url + "hook" });

            using (HttpListener hook = new HttpListener())
            {
                hook.Prefixes.Add(url);
                hook.Start();
                // The background task handles exactly one request. It returns the signing-key
                // header, a space and the body, and answers with the text "ok".
                Task<string> got = Task.Run(() =>
                {
                    HttpListenerContext c = hook.GetContext();
                    string sent = c.Request.Headers["QRYPTO-SIGNING-KEY"] + " " + new StreamReader(c.Request.InputStream).ReadToEnd();
                    c.Response.OutputStream.Write(Encoding.UTF8.GetBytes("ok"), 0, 2);
                    c.Response.Close();
                    return sent;
                });
                // The listener is started before the resend, and got.Result blocks until the one
                // request has arrived.
                Assert.Equal("success", new AppTransaction().resendWebhook(u.Email, new tblT_Transaction_Webhook { WebhookID = wid }).Status);
                // The header has to carry the merchant's stored signing key, and the body must
                // name the transaction.
                Assert.StartsWith(Row(db => db.tblM_Company_Merchant.Single(m => m.MerchantID == mid)).CallbackSigningKey + " ", got.Result);
                Assert.Contains(tid, got.Result);
            }
            JToken log = Data(new AppTransaction().getWebhookLog(u.Email, new TransactionFilterModel { MerchantID = mid }));
            // The log holds the seeded failed entry plus a new successful entry whose Response is
            // the "ok" the listener wrote.
            Assert.Equal(2, log.Count());
            Assert.Contains(log, w => (string)w["Status"] == "success" && (string)w["Response"] == "ok" && (string)w["TransactionID"] == tid);
        }

        [Fact]
        public void MerchantUserSeesDashboard()
        {
            tblM_User u = NewUser();
            string mid = AddMerchant(u);
            Balance(mid, "BTC", 2.5m);
            // The second merchant belongs to the same user, so its BTC adds to the dashboard
            // total.
            Balance(AddMerchant(u), "BTC", 1m);
            Balance(mid, "SOL", 3m);
            // The active-transaction read fails while the user has no transactions.
            Assert.Equal("failed", new AppDashboard().get5ActiveTransaction(u.Email, new TransactionFilterModel()).Status);
            for (int i = 0; i < 6; i++)
            {
                // Six created transactions are added a minute apart. The dashboard then returns
                // only five of them.
                Add(new tblT_Transaction { TransactionID = Guid.NewGuid().ToString(), CompanyID = u.CompanyID, MerchantID = mid, Status = "created", isActive = 1, DateCreated = DateTime.Now.AddMinutes(-i) });
            }

            Assert.Equal(5, Data(new AppDashboard().get5ActiveTransaction(u.Email, new TransactionFilterModel())).Count());
            JToken b = Data(new AppDashboard().getBalance(u.Email));
            // Bitcoin sums to 2.5 + 1 = 3.5 over both merchants, Solana is 3, and Ethereum stays
            // 0.
            Assert.Equal(new[] { 3.5m, 3m, 0m }, new[] { (decimal)b["Bitcoin"], (decimal)b["Solana"], (decimal)b["Ethereum"] });
        }

        [Fact]
        public void MerchantUserReadsStaticAddressesAndCoins()
        {
            tblM_User u = NewUser();
            string mid = AddMerchant(u);
            tblM_Address_Static s = new tblM_Address_Static { AddressID = Guid.NewGuid().ToString(), CompanyID = u.CompanyID, MerchantID = mid, Coin = "btc", CoinID = "BTC", Address = "bc1static", PartnerReferenceID = "ref-" + mid, isActive = 1, DateCreated = DateTime.Now };
            Add(s);
            // The second static address, for ETH, has no Address value. It only has to be counted
            // by the "all" filter.
            Add(new tblM_Address_Static { AddressID = Guid.NewGuid().ToString(), CompanyID = u.CompanyID, MerchantID = mid, Coin = "eth", CoinID = "ETH", isActive = 1, DateCreated = DateTime.Now });

            // Filtering by coin "BTC" returns only the BTC address, while "all" for merchant and
            // coin returns both.
            Assert.Equal(s.AddressID, (string)Data(new AppAddress().getStaticAddressFilter(u.Email, new AddressFilterModel { MerchantID = mid, Coin = "BTC" })).Single()["AddressID"]);
            Assert.Equal(2, Data(new AppAddress().getStaticAddressFilter(u.Email, new AddressFilterModel { MerchantID = "all", Coin = "all" })).Count());
            Assert.Equal("success", new AppAddress().getAddress(u.Email, new tblM_Address_Static { MerchantID = mid, AddressID = s.AddressID }).Status);
            // A user of another company cannot read the address even with MerchantID "all".
            Assert.Equal("failed", new AppAddress().getAddress(NewUser().Email, new tblM_Address_Static { MerchantID = "all", AddressID = s.AddressID }).Status);
            Assert.Equal(s.AddressID, (string)Data(new AppAddress().getAddressByPartner(u.Email, new tblM_Address_Static { MerchantID = "all", PartnerReferenceID = s.PartnerReferenceID }))["AddressID"]);
            Assert.Contains(Data(new AppAddress().getAllCoin(u.Email)), c => (string)c["CoinID"] == "BTC");
        }

        [Fact]
        public void MerchantUserHoldsOrPendsAndCancelsTransfers()
        {
            tblM_User u = NewUser();
            // The balance is 1,000,000 BTC, so the amounts below sit on either side of it.
            string mid = AddMerchant(u), btc = Balance(mid, "BTC", 1000000m);
            tblT_Transfer held = new tblT_Transfer { MerchantID = mid, BalanceID = btc, Address = "bc1" + mid, Amount = 600000m };
            JToken h = Data(new AppTransfer().createTransfer(u.Email, held));
            // A 600,000 transfer is created but needs approval, and it is already taken from the
            // balance, leaving 400,000.
            Assert.Equal(new[] { "created", "1" }, new[] { (string)h["Status"], (string)h["isNeedApproval"] });
            Assert.Equal(400000m, BalanceOf(btc));
            // A 2,000,000 transfer is more than the remaining 400,000. It comes back as "pending"
            // and nothing is taken.
            OutputModel pend = new AppTransfer().createTransfer(u.Email, new tblT_Transfer { MerchantID = mid, BalanceID = btc, Address = held.Address, Amount = 2000000m });
            Assert.Equal("pending", pend.Status);
            Assert.Equal("pending", (string)Data(pend)["Status"]);
            Assert.Equal(400000m, BalanceOf(btc));

            // Both transfers appear in the merchant's list and in the list for their shared
            // address.
            Assert.Equal(2, Data(new AppTransfer().getTansferFilter(u.Email, new TransactionFilterModel { MerchantID = mid, Status = "all" })).Count());
            Assert.Equal(2, Data(new AppTransfer().getTransferByAddress(u.Email, new vw_Transfer { Address = held.Address })).Count());
            Assert.Equal("success", new AppTransfer().getTransferByPartner(u.Email, new tblT_Transfer { MerchantID = "all", PartnerReferenceID = (string)h["PartnerReferenceID"] }).Status);
            Assert.Equal("failed", new AppTransfer().getTransferDetail(NewUser().Email, new tblT_Transfer { MerchantID = mid, TransferID = (string)h["TransferID"] }).Status);

            // A pending transfer cannot be cancelled. Cancelling the held transfer puts the
            // 600,000 back, so the balance returns to 1,000,000.
            Assert.Equal("failed", new AppTransfer().cancelTransfer(u.Email, new tblT_Transfer { MerchantID = mid, TransferID = (string)Data(pend)["TransferID"] }).Status);
            Assert.Equal("cancelled", (string)Data(new AppTransfer().cancelTransfer(u.Email, new tblT_Transfer { MerchantID = mid, TransferID = (string)h["TransferID"] }))["Status"]);
            Assert.Equal(1000000m, BalanceOf(btc));
            // The balance history records the two steps in order, first "Transfer" and then
            // "Transfer Cancelled".
            Assert.Equal(new[] { "Transfer", "Transfer Cancelled" }, Row(db => db.tblH_User_Merchant_Balance.Where(x => x.BalanceID == btc).OrderBy(x => x.ID).Select(x => x.Type).ToArray()));

            // With the balance raised to 2,500,000, retrying the pending 2,000,000 transfer
            // creates it and leaves 500,000. Cancelling it brings the balance back to 2,500,000.
            Balance(mid, "BTC", 2500000m);
            tblT_Transfer retry = new tblT_Transfer { MerchantID = mid, TransferID = (string)Data(pend)["TransferID"] };
            Assert.Equal("created", (string)Data(new AppTransfer().retryTransfer(u.Email, retry))["Status"]);
            Assert.Equal(500000m, BalanceOf(btc));
            new AppTransfer().cancelTransfer(u.Email, retry);
            Assert.Equal(2500000m, BalanceOf(btc));

            // createTransferLiminal with 9,000,000, more than the balance, also leaves the
            // transfer pending.
            Assert.Equal("pending", (string)Data(new AppTransfer().createTransferLiminal(u.Email, new tblT_Transfer { MerchantID = mid, BalanceID = btc, Address = held.Address, Amount = 9000000m }))["Status"]);

            // Row returns the BalanceID of the added entity. The new ETH token balance points at a
            // TokenID that has no token row.
            string unknown = Row(db => db.tblM_Company_Merchant_Balance.Add(new tblM_Company_Merchant_Balance { BalanceID = Guid.NewGuid().ToString(), CompanyID = u.CompanyID, MerchantID = mid, CoinID = "ETH", isToken = 1, TokenID = "NO_SUCH_TOKEN", Balance = 10m }).BalanceID);
            Assert.Equal("failed", new AppTransfer().createTransfer(u.Email, new tblT_Transfer { MerchantID = mid, BalanceID = unknown, Address = held.Address, Amount = 1m }).Status);
            // The refused transfer leaves the balance of 10 untouched.
            Assert.Equal(10m, BalanceOf(unknown));
        }

        [Fact]
        public void ConcurrentTransfersGetTheirOwnIDsAndStayWithinBalance()
        {
            tblM_User u = NewUser();
            string mid = AddMerchant(u), btc = Balance(mid, "BTC", 5m);
            // Eight threads each try to move 1 out of a balance of 5.
            Parallel(8, () => new AppTransfer().createTransfer(u.Email, new tblT_Transfer { MerchantID = mid, BalanceID = btc, Address = "bc1" + mid, Amount = 1m }));
            string[] ids = Row(db => db.tblT_Transfer.Where(t => t.MerchantID == mid).Select(t => t.TransferID).ToArray());
            // Every attempt gets a row with its own TransferID, whether or not it could be paid.
            Assert.Equal(8, ids.Distinct().Count());
            // Each transfer that was not left pending took its total from the balance, which stays covered.
            decimal? taken = Row(db => db.tblT_Transfer.Where(t => t.MerchantID == mid && t.Status != "pending").Sum(t => t.Total));
            Assert.Equal(5m - taken, BalanceOf(btc));
            // Whatever the interleaving, the balance is 5 minus the totals of the non-pending
            // transfers and never goes below zero.
            Assert.True(BalanceOf(btc) >= 0);
        }

        [Fact]
        public void SignerWithdrawsToWhitelistedAddressAndCancels()
        {
            // The SIGNER role is given here, and a user of the same company without a role is
            // refused below.
            tblM_User u = NewUser("SIGNER");
            string mid = AddMerchant(u), btc = Balance(mid, "BTC", 5m);
            // This is the merchant's whitelisted BTC address. Withdrawals name it by AddressID.
            tblM_Company_Merchant_Address a = new tblM_Company_Merchant_Address { AddressID = Guid.NewGuid().ToString(), CompanyID = u.CompanyID, MerchantID = mid, CoinID = "BTC", Coin = "btc", Address = "bc1white", isActive = 1, DateCreated = DateTime.Now };
            Add(a);
            vw_Company_Merchant_Balance bal = new vw_Company_Merchant_Balance { MerchantID = mid, BalanceID = btc };
            Assert.Contains(Data(new AppWithdraw().checkBalanceNotNull(u.Email, new vw_Company_Merchant_Balance { MerchantID = mid })), b => (string)b["BalanceID"] == btc);
            Assert.Equal(5m, (decimal)Data(new AppWithdraw().getBalanceDetail(u.Email, bal))["Balance"]);
            Assert.Single(Data(new AppWithdraw().checkAddressByCoin(u.Email, new vw_Company_Merchant_Address { MerchantID = mid, CoinID = "BTC", isTokenSupported = 0 })));
            Assert.Single(Data(new AppWithdraw().checkAddressByBalance(u.Email, bal)));

            tblT_Withdraw w = new tblT_Withdraw { MerchantID = mid, BalanceID = btc, AddressID = a.AddressID, Amount = 2 };
            // A second user of the same company with no role cannot create the withdrawal.
            Assert.Equal("failed", new AppWithdraw().createWithdrawal(NewUser(null, u.CompanyID).Email, w).Status);
            // An amount of 6 is more than the balance of 5, so the withdrawal is refused.
            Assert.Equal("failed", new AppWithdraw().createWithdrawal(u.Email, new tblT_Withdraw { MerchantID = mid, BalanceID = btc, AddressID = a.AddressID, Amount = 6 }).Status);
            JToken made = Data(new AppWithdraw().createWithdrawal(u.Email, w));
            // Withdrawing 2 gives a Total of 1.9999, so 0.0001 is kept back from the amount. The
            // full 2 is taken from the balance, leaving 3.
            Assert.Equal(new object[] { "created", "bc1white", 1.9999m }, new object[] { (string)made["Status"], (string)made["Address"], (decimal)made["Total"] });
            Assert.Equal(3m, BalanceOf(btc));

            tblT_Withdraw id = new tblT_Withdraw { MerchantID = mid, WithdrawID = (string)made["WithdrawID"], AddressID = a.AddressID };
            Assert.Single(Data(new AppWithdraw().getWithdrawalFilter(u.Email, new TransactionFilterModel { MerchantID = mid, Status = "created" })));
            Assert.Single(Data(new AppWithdraw().getWithdrawalByAddress(u.Email, id)));
            Assert.Equal("success", new AppWithdraw().getWithdrawalDetail(u.Email, id).Status);
            Assert.Equal("success", new AppWithdraw().cancelWithdrawal(u.Email, id).Status);
            // A withdrawal that is already cancelled cannot be cancelled again. The first cancel
            // returned the 2, so the balance is back to 5.
            Assert.Equal("failed", new AppWithdraw().cancelWithdrawal(u.Email, id).Status);
            Assert.Equal(5m, BalanceOf(btc));
        }

        [Fact]
        public void WithdrawalWithoutTokenRowNetworkFeeOrTotalIsRefusedAndStaysCancellable()
        {
            // This test uses the OWNER role, where the one above used SIGNER.
            tblM_User u = NewUser("OWNER");
            string mid = AddMerchant(u), btc = Balance(mid, "BTC", 5m);
            tblM_Company_Merchant_Address a = new tblM_Company_Merchant_Address { AddressID = Guid.NewGuid().ToString(), CompanyID = u.CompanyID, MerchantID = mid, CoinID = "ETH", Coin = "eth", Address = "0xwhite", isActive = 1, DateCreated = DateTime.Now };
            Add(a);
            // These are the merchant's ETH token balances. The code below uses the first two,
            // matching the two token rows the balance test above expects.
            List<string> tokens = Row(db => db.tblM_Company_Merchant_Balance.Where(b => b.MerchantID == mid && b.CoinID == "ETH" && b.isToken == 1).Select(b => b.BalanceID).ToList());
            // The token row exists and is active, but the test expects a withdrawal of it to be
            // refused for lack of a network fee or total.
            tblM_Coin_ETH_Token noFee = new tblM_Coin_ETH_Token { TokenID = Guid.NewGuid().ToString(), Name = "No Fee", Symbol = "NOFEE", Coin = "ETH", Type = "ERC20", isActive = 1, FireblocksID = "NOFEE_ERC20" };
            Add(noFee);
            try
            {
                // The Select is run for its side effects and forced by ToList. Every token balance
                // gets 10, the first gets the unknown "NO-TOKEN", and the others get the fee-less
                // token.
                Row(db => db.tblM_Company_Merchant_Balance.Where(b => tokens.Contains(b.BalanceID)).ToList().Select(b => { b.Balance = 10; return b.TokenID = b.BalanceID == tokens[0] ? "NO-TOKEN" : noFee.TokenID; }).ToList());
                Assert.Equal("failed", new AppWithdraw().createWithdrawal(u.Email, new tblT_Withdraw { MerchantID = mid, BalanceID = tokens[0], AddressID = a.AddressID, Amount = 1 }).Status);
                Assert.Equal("failed", new AppWithdraw().createWithdrawal(u.Email, new tblT_Withdraw { MerchantID = mid, BalanceID = tokens[1], AddressID = a.AddressID, Amount = 1 }).Status);
                // The refused withdrawal of the fee-less token takes nothing from its 10.
                Assert.Equal(10m, BalanceOf(tokens[1]));
            }
            finally
            {
                Row(db => db.tblM_Coin_ETH_Token.Remove(db.tblM_Coin_ETH_Token.Single(t => t.TokenID == noFee.TokenID)));
            }

            // The withdrawal row is added directly, so the BTC balance of 5 was never reduced for
            // it.
            tblT_Withdraw w = new tblT_Withdraw { WithdrawID = Guid.NewGuid().ToString(), CompanyID = u.CompanyID, MerchantID = mid, BalanceID = btc, Amount = 2, Address = "bc1white", VendorAssetID = "BTC", Status = "created", isActive = 1 };
            Add(w);
            // Approving this seeded row fails, but cancelling it still works. The cancel credits
            // its Amount of 2, taking the balance from 5 to 7.
            Assert.Equal("failed", new AppWithdraw().approveWithdrawal(u.Email, w).Status);
            Assert.Equal("success", new AppWithdraw().cancelWithdrawal(u.Email, w).Status);
            Assert.Equal(7m, BalanceOf(btc));
        }

        [Fact]
        public void ParallelWithdrawalsDoNotOverdrawBalance()
        {
            tblM_User u = NewUser("SIGNER");
            string mid = AddMerchant(u), btc = Balance(mid, "BTC", 3m);
            tblM_Company_Merchant_Address a = new tblM_Company_Merchant_Address { AddressID = Guid.NewGuid().ToString(), CompanyID = u.CompanyID, MerchantID = mid, CoinID = "BTC", Coin = "btc", Address = "bc1white", isActive = 1, DateCreated = DateTime.Now };
            Add(a);
            // Eight threads each withdraw 1 from a balance of 3.
            Parallel(8, () => new AppWithdraw().createWithdrawal(u.Email, new tblT_Withdraw { MerchantID = mid, BalanceID = btc, AddressID = a.AddressID, Amount = 1 }));
            // Exactly three withdrawals succeed. They empty the balance to 0 and only their three
            // rows are stored.
            Assert.Equal(0m, BalanceOf(btc));
            List<string> ids = Row(db => db.tblT_Withdraw.Where(w => w.MerchantID == mid).Select(w => w.WithdrawID).ToList());
            Assert.Equal(3, ids.Distinct().Count());
        }

        /// <summary>
        /// A verified user with the given role (tblM_User_Role.RoleID or null), of a new company
        /// unless one is given.
        /// </summary>
        private static tblM_User NewUser(string role = null, string companyId = null)
        {
            // The email is made from a GUID, so users never collide across tests or runs. The
            // services are all called with this email, which is how a test acts as this user.
            tblM_User u = new tblM_User { UserID = Guid.NewGuid().ToString(), CompanyID = companyId ?? Guid.NewGuid().ToString(), Email = Guid.NewGuid().ToString("N") + "@test.local", FirstName = "Test", LastName = "User", isActive = 1, isVerified = 1, isBanned = 0, RoleID = role };
            Add(u);
            return u;
        }

        /// <summary>
        /// A merchant made by the user through addMerchant, so it has its payment options and balances.
        /// </summary>
        private static string AddMerchant(tblM_User u)
        {
            // The merchant name is random, and the new MerchantID is read from the JSON the
            // service returns.
            return (string)Data(new AppMerchant().addMerchant(u.Email, new tblM_Company_Merchant { MerchantName = "M" + Guid.NewGuid().ToString("N") }))["MerchantID"];
        }

        /// <summary>
        /// Sets the merchant's native balance of the coin and returns its BalanceID.
        /// </summary>
        private static string Balance(string mid, string coin, decimal value)
        {
            return Row(db =>
            {
                // Single picks the one native (isToken 0) balance that addMerchant made for the
                // coin and throws if there is none or more than one.
                tblM_Company_Merchant_Balance b = db.tblM_Company_Merchant_Balance.Single(x => x.MerchantID == mid && x.CoinID == coin && x.isToken == 0);
                b.Balance = value;
                return b.BalanceID;
            });
        }

        /// <summary>
        /// Reads the stored balance through a fresh context, so the value is what the services
        /// saved, not a cached entity.
        /// </summary>
        private static decimal? BalanceOf(string balanceId)
        {
            return Row(db => db.tblM_Company_Merchant_Balance.Single(b => b.BalanceID == balanceId).Balance);
        }

        /// <summary>
        /// Sets the merchant's native payment option of the coin on or off and returns its PaymentID.
        /// </summary>
        private static string PaymentID(string mid, string coin, int active)
        {
            return Row(db =>
            {
                // Single picks the one native payment option of the coin that addMerchant made.
                tblM_Company_Merchant_Payment_Availability p = db.tblM_Company_Merchant_Payment_Availability.Single(x => x.MerchantID == mid && x.CoinID == coin && x.isToken == 0);
                p.isActive = active;
                return p.PaymentID;
            });
        }

        /// <summary>
        /// A free Fireblocks address of the dynamic pool for the lower-case coin symbol.
        /// </summary>
        private static tblM_Address_Dynamic Pool(string coin)
        {
            // CoinID holds the upper-case symbol and Coin the lower-case one. The address includes
            // a GUID so that every pool address is unique.
            tblM_Address_Dynamic a = new tblM_Address_Dynamic { AddressID = Guid.NewGuid().ToString(), FireblocksWalletID = "2", CoinID = coin.ToUpper(), Coin = coin, AddressType = "Deposit", Address = coin + Guid.NewGuid().ToString("N"), isActive = 1, isInUse = 0, isFreeze = 0, DateCreated = DateTime.Now };
            Add(a);
            return a;
        }

        /// <summary>
        /// An ADA invoice for a new customer: two of a product priced 10, 10% tax, no discount.
        /// </summary>
        private static tblT_Invoice NewInvoice(tblM_User u, string mid)
        {
            // Switching the ADA option on and adding a free ADA address are both needed before
            // createInvoice can succeed.
            string pay = PaymentID(mid, "ADA", 1);
            Pool("ada");
            // Each call makes a new customer and product, so repeated calls for one merchant never
            // clash on customer email or prefix.
            string cust = (string)Data(new AppCustomer().addCustomer(u.Email, new tblM_Company_Merchant_Customer { MerchantID = mid, CustomerName = "C", isStaticAdress = 0 }))["CustomerID"];
            string prod = (string)Data(new AppProduct().addProduct(u.Email, new tblM_Company_Merchant_Product { MerchantID = mid, ProductName = "P", PaymentID = pay, Price = 10 }))["ProductID"];
            List<tblT_Invoice_Product> lines = new List<tblT_Invoice_Product> { new tblT_Invoice_Product { ProductID = prod, Quantity = 2 } };
            // Discount is a fixed 0 and tax is 10%. Two units of the product at 10 give the sums
            // checked in MerchantUserCreatesAndReadsInvoice.
            string id = (string)Data(new AppInvoice().createInvoice(u.Email, new tblT_Invoice { MerchantID = mid, CustomerID = cust, PaymentID = pay, PartnerReferenceID = Guid.NewGuid().ToString(), isFiatBase = 0, isDiscountFixed = 1, Discount = 0, TaxInPercentage = 10, Products = lines }))["InvoiceID"];
            // The invoice is read back from the table so its stored sums and address can be
            // checked.
            return Row(db => db.tblT_Invoice.Single(x => x.InvoiceID == id));
        }

        /// <summary>
        /// Runs f on n threads at once and waits for all of them.
        /// </summary>
        private static void Parallel(int n, Action f)
        {
            // All threads are created before any is started, then each is joined, so the calls of
            // f overlap as much as the scheduler allows.
            List<System.Threading.Thread> threads = Enumerable.Range(0, n).Select(i => new System.Threading.Thread(() => f())).ToList();
            threads.ForEach(t => t.Start());
            threads.ForEach(t => t.Join());
        }

        /// <summary>
        /// Turns a service result into parsed JSON and fails the test if Data is missing.
        /// </summary>
        private static JToken Data(OutputModel op)
        {
            // The failure message carries the status and message of the service result, which
            // shows why a call gave no data.
            Assert.True(op.Data != null, op.Status + ": " + op.Message);
            return JToken.Parse(op.Data);
        }

        /// <summary>
        /// Runs f on a fresh context and saves what it changed.
        /// </summary>
        private static T Row<T>(Func<DBEntities, T> f)
        {
            // Each call opens a new context and disposes it afterwards. Entities returned from f
            // are then detached and hold the values as read or set.
            using (DBEntities db = TestData.Db())
            {
                // f runs before SaveChanges, so any change it makes to tracked rows is written
                // before Row returns.
                T result = f(db);
                db.SaveChanges();
                return result;
            }
        }

        /// <summary>
        /// Inserts any entity and saves it at once.
        /// </summary>
        private static void Add(object row)
        {
            // The non-generic Set is chosen by the runtime type of row, so one helper can insert
            // any entity type.
            Row(db => db.Set(row.GetType()).Add(row));
        }
    }
}
