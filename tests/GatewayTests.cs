/*
 * Drives the admin, partner API and merchant app services through jobs that reach the custody
 * stub: wallets and balances, dynamic address pools, static addresses, customer addresses,
 * invoices, transfers and withdrawals. Opening a TestData context starts the stub, and Stub posts
 * balances into it so the services read known values. The helpers Wallet, Offer, SetBalance and
 * SetRole write rows straight to the database to set up a merchant's coins, balances and user
 * roles before a service call. Results are checked both in the returned OutputModel and by reading
 * rows back.
 */
using CustodyStub;
using Newtonsoft.Json.Linq;
using PribeTec.INT.Model;
using PribeTec.INT.Model.Service;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Xunit;
using AdminAddress = PribeTec.INT.Script.Service.Admin.v1.AddressV1Service;
using AdminWallet = PribeTec.INT.Script.Service.Admin.v1.WalletV1Service;
using ApiAddress = PribeTec.INT.Script.Service.API.v1.AddressV1Service;
using ApiCustomer = PribeTec.INT.Script.Service.API.v1.CustomerV1Service;
using ApiInvoice = PribeTec.INT.Script.Service.API.v1.InvoiceV1Service;
using ApiTransfer = PribeTec.INT.Script.Service.API.v1.TransferV1Service;
using AppAddress = PribeTec.INT.Script.Service.App.v1.AddressV1Service;
using AppCustomer = PribeTec.INT.Script.Service.App.v1.CustomerV1Service;
using AppTransfer = PribeTec.INT.Script.Service.App.v1.TransferV1Service;
using AppWithdraw = PribeTec.INT.Script.Service.App.v1.WithdrawV1Service;

namespace PribeTec.INT.Tests
{
    /// <summary>
    /// The jobs that go through the custody stand-in: Liminal wallets, addresses and transfers,
    /// Fireblocks vaults, addresses and transactions.
    /// </summary>
    public class GatewayTests
    {
        [Fact]
        public void AdminCreatesWalletsAndReadsBalances()
        {
            // A random six-character symbol gives a coin with no wallet yet. The first create must
            // therefore succeed, and the second must answer Wallet exist.
            tblM_Coin coin = new tblM_Coin { Symbol = "T" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper() };
            OutputModel dep = new AdminWallet().createDepositWallet(coin);
            Assert.Equal("success", dep.Status);
            Assert.Equal("Wallet exist", new AdminWallet().createDepositWallet(coin).Message);
            Assert.Equal("success", new AdminWallet().createWithdrawalWallet(coin).Status);
            JObject d = JObject.Parse(dep.Data);
            // The wallet's Coin is stored in lower case; for example, symbol TAB12CD is stored as
            // coin tab12cd.
            Assert.Equal(coin.Symbol.ToLower(), (string)d["Coin"]);
            // The first post sets the wallet's own balance to 2.5. The second adds a token field
            // and sets a token balance of 7 on the same wallet, which the service returns under
            // Tokens with the balance as a string.
            Stub(new JObject { { "walletId", d["LiminalWalletID"] }, { "balance", "2.5" } });
            Stub(new JObject { { "walletId", d["LiminalWalletID"] }, { "balance", "7" }, { "token", "USDX" } });

            JArray all = JArray.Parse(new AdminWallet().getWallet("admin").Data);
            // The admin list must hold exactly one Deposit wallet and one Withdrawal wallet for
            // this coin; the types are compared after sorting.
            Assert.Equal(new[] { "Deposit", "Withdrawal" }, all.Where(w => (string)w["Coin"] == coin.Symbol.ToLower()).Select(w => (string)w["Type"]).OrderBy(t => t));
            OutputModel actual = new AdminWallet().getActualWalletData("admin", (string)d["WalletID"]);
            Assert.Equal("success", actual.Status);
            JObject a = JObject.Parse(actual.Data);
            Assert.Equal(2.5, (double)a["Balance"]);
            Assert.Equal("7", (string)a["Tokens"][0]["balance"]);
            // getWalletDetail must report a balance of 2.5 as well.
            Assert.Equal(2.5, (double)JObject.Parse(new AdminWallet().getWalletDetail("admin", (string)d["WalletID"]).Data)["Balance"]);
            // An unknown WalletID gives "error", not "failed".
            Assert.Equal("error", new AdminWallet().getActualWalletData("admin", "no-such-wallet").Status);
        }

        [Fact]
        public void AdminFillsDynamicAddressPool()
        {
            tblM_Wallet w = Wallet("ETH", "Deposit");
            // Each call of pool opens a new context, so the counts taken before and after show
            // what the services saved in between.
            Func<List<tblM_Address_Dynamic>> pool = () => { using (DBEntities db = TestData.Db()) return db.tblM_Address_Dynamic.Where(p => p.LiminalWalletID == w.LiminalWalletID).ToList(); };
            int before = pool().Count;
            new AdminAddress().generateManyAddresses(w.Coin, w.LiminalWalletID.Value);
            Assert.Equal("success", new AdminAddress().generateSingleDynamicAddress(w).Status);
            Assert.Equal("success", new AdminAddress().generateManyDynamicAddresses(w).Status);
            List<tblM_Address_Dynamic> after = pool();
            // Together, the three generating calls must grow the pool by exactly 143 rows (41 + 1
            // + 101), and every address must be distinct.
            Assert.Equal(before + 41 + 1 + 101, after.Count);
            Assert.Equal(after.Count, after.Select(p => p.Address).Distinct().Count());
            JArray list = JArray.Parse(new AdminAddress().getDynamicAddressFilter(new AddressFilterModel { CoinID = "all" }).Data);
            // Assert.Subset takes the superset first, so every pool row made here must appear in
            // the unfiltered list.
            Assert.Subset(new HashSet<long>(list.Select(p => (long)p["ID"])), new HashSet<long>(after.Select(p => p.ID)));
            // The pool rows store only Coin; the filter by CoinID finds them, with their addresses.
            list = JArray.Parse(new AdminAddress().getDynamicAddressFilter(new AddressFilterModel { CoinID = "ETH" }).Data);
            Assert.Contains(list, p => (long)p["ID"] == after.Last().ID && (string)p["Address"] == after.Last().Address);
        }

        [Fact]
        public void AddressBatchFailingPartwayIsNotStoredTwice()
        {
            TestData.Db().Dispose(); // starts the stand-in
            // The same scenario runs twice: once through Common.generateManyDynamicAddresses and
            // once through the admin service. Each run uses its own fixed LiminalWalletID, so the
            // path check below sees only that run's rows.
            foreach (bool admin in new[] { false, true })
            {
                int id = admin ? 900002 : 900001;
                tblM_Wallet w = new tblM_Wallet { WalletID = Guid.NewGuid().ToString(), LiminalWalletID = id, Coin = "c" + id, Type = "Deposit", isActive = 1 };
                // The wallet row is built by hand with a fixed LiminalWalletID and a coin name
                // made from it. The Stub post gives the stub a balance and a coin for that wallet
                // ID.
                Stub(new JObject { { "walletId", id }, { "balance", "0" }, { "coin", w.Coin } });
                using (DBEntities db = TestData.Db())
                {
                    db.tblM_Wallet.Add(w);
                    db.SaveChanges();
                    // The save of the address at path 50 fails, once.
                    db.Database.ExecuteSqlCommand("CREATE TRIGGER h7_path BEFORE INSERT ON tblM_Address_Dynamic WHEN NEW.Path = 50 BEGIN SELECT RAISE(ABORT, 'save refused'); END");
                    try
                    {
                        // While the trigger is in place, the admin service must answer "error".
                        // The Common call is made bare, and its outcome is not checked.
                        if (admin) Assert.Equal("error", new AdminAddress().generateManyDynamicAddresses(w).Status);
                        else PribeTec.INT.Script.Service.Common.generateManyDynamicAddresses(w);
                    }
                    finally
                    {
                        // Dropping the trigger in finally lets the second run succeed and keeps
                        // the trigger from affecting later tests.
                        db.Database.ExecuteSqlCommand("DROP TRIGGER h7_path");
                    }
                }
                if (admin) Assert.Equal("success", new AdminAddress().generateManyDynamicAddresses(w).Status);
                else PribeTec.INT.Script.Service.Common.generateManyDynamicAddresses(w);
                using (DBEntities db = TestData.Db())
                {
                    List<long?> paths = db.tblM_Address_Dynamic.Where(p => p.LiminalWalletID == id).Select(p => p.Path).ToList();
                    // After one failed run and one full rerun, the wallet must hold each path from
                    // 0 to 150 exactly once. Any duplicate or gap would break the ordered sequence
                    // compared here.
                    Assert.Equal(Enumerable.Range(0, 151).Select(i => (long?)i), paths.OrderBy(p => p));
                }
            }
        }

        [Fact]
        public void AdminReadsDottedBalanceUnderCommaCulture()
        {
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // The de-DE culture reads a comma as the decimal separator, so parsing the stub's
            // "2.5" with the current culture would give a different number. The test expects 2.5
            // regardless.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                JObject d = JObject.Parse(new AdminWallet().createDepositWallet(new tblM_Coin { Symbol = "D" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper() }).Data);
                Stub(new JObject { { "walletId", d["LiminalWalletID"] }, { "balance", "2.5" } });
                Assert.Equal(2.5, (double)JObject.Parse(new AdminWallet().getActualWalletData("admin", (string)d["WalletID"]).Data)["Balance"]);
            }
            finally
            {
                // Restoring the thread culture in finally keeps later tests on this thread from
                // running under de-DE.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void WebhookCallsSetTheCertificateCheckOnce()
        {
            TestData.Db().Dispose(); // starts the stand-in
            for (int i = 0; i < 2; i++)
                PribeTec.INT.Script.Service.WebhookService.webhook(new tblT_Transaction { TransactionID = Guid.NewGuid().ToString() }, KeyModel.LIMINAL_URL.TrimEnd('/') + "/no-such-hook", "key");
            // ServerCertificateValidationCallback is process-wide. After two webhook calls its
            // delegate must hold a single handler, so a repeated call must not add another one.
            Assert.Single(System.Net.ServicePointManager.ServerCertificateValidationCallback.GetInvocationList());
        }

        [Fact]
        public void PartnerAndUserCreateStaticAddresses()
        {
            tblM_User u = TestData.NewMerchantUser(out tblM_Company_Merchant m, out tblM_Company_API api);
            string reference = Guid.NewGuid().ToString();
            // PartnerReferenceID ties the address to the partner's own reference, and a second
            // request with the same reference must be refused.
            OutputModel made = new ApiAddress().generateStaticAddress(api.APIKey, new vw_Address_Static { CoinID = "ETH", PartnerReferenceID = reference });
            Assert.Equal("success", made.Status);
            string id = (string)JObject.Parse(made.Data)["AddressID"], address = (string)JObject.Parse(made.Data)["Address"];
            Assert.Equal("failed", new ApiAddress().generateStaticAddress(api.APIKey, new vw_Address_Static { CoinID = "ETH", PartnerReferenceID = reference }).Status);
            // The address can be read back both by its AddressID and by the partner reference.
            Assert.Equal(address, (string)JObject.Parse(new ApiAddress().getAddressDetailByID(api.APIKey, new tblM_Address_Static { AddressID = id }).Data)["Address"]);
            Assert.Equal(id, (string)JObject.Parse(new ApiAddress().getAddressDetailByPartner(api.APIKey, new tblM_Address_Static { PartnerReferenceID = reference }).Data)["AddressID"]);

            // The App call takes an explicit MerchantID and a Coin instead of a CoinID.
            Assert.Equal("success", new AppAddress().generateStaticAddress(u.Email, new tblM_Address_Static { MerchantID = m.MerchantID, Coin = "TRX" }).Status);
            JArray list = JArray.Parse(new AppAddress().getStaticAddressFilter(u.Email, new AddressFilterModel { MerchantID = m.MerchantID, Coin = "all" }).Data);
            // Coins come back in lower case, and this merchant's list holds exactly the ETH and
            // TRX addresses made here.
            Assert.Equal(new[] { "eth", "trx" }, list.Select(a => (string)a["Coin"]).OrderBy(c => c));
            // The App stores no CoinID; the view gives it from the coin, so the coin filter finds the address.
            Assert.Equal("trx", (string)JArray.Parse(new ApiAddress().getStaticAddressFilter(api.APIKey, new AddressFilterModel { CoinID = "TRX" }).Data).Single()["Coin"]);
            using (DBEntities db = TestData.Db())
            {
                List<tblM_Address_Static> rows = db.tblM_Address_Static.Where(p => p.MerchantID == m.MerchantID).ToList();
                // Every stored static address must have a non-empty Address and a
                // FireblocksWalletID. The database rows must also match the listed addresses one
                // for one.
                Assert.All(rows, a => Assert.True(a.Address != "" && a.FireblocksWalletID != null));
                Assert.Equal(rows.Select(a => a.Address).OrderBy(a => a), list.Select(a => (string)a["Address"]).OrderBy(a => a));
                Assert.Contains(address, rows.Select(a => a.Address));
            }
        }

        [Fact]
        public void PartnerAndUserAddCustomersWithStaticAddresses()
        {
            tblM_User u = TestData.NewMerchantUser(out tblM_Company_Merchant m, out tblM_Company_API api);
            // Deposit wallets for ETH and TRX must exist. Only ETH is offered when the customers
            // are added; TRX is offered afterwards and reaches them through updateCustomerAddress.
            tblM_Wallet eth = Wallet("ETH", "Deposit"), trx = Wallet("TRX", "Deposit");
            Offer(m, "ETH", 0, 0);
            // isStaticAdress = 1 asks for static addresses. The partner call carries no
            // MerchantID, unlike the App call below.
            OutputModel partner = new ApiCustomer().addCustomer(api.APIKey, new tblM_Company_Merchant_Customer { CustomerName = "P", CustomerEmail = Guid.NewGuid() + "@x.local", isStaticAdress = 1 });
            OutputModel user = new AppCustomer().addCustomer(u.Email, new tblM_Company_Merchant_Customer { MerchantID = m.MerchantID, CustomerName = "U", isStaticAdress = 1 });
            Assert.Equal("success", partner.Status);
            Assert.Equal("success", user.Status);
            string pid = (string)JObject.Parse(partner.Data)["CustomerID"], uid = (string)JObject.Parse(user.Data)["CustomerID"];

            Offer(m, "TRX", 0, 0);
            Assert.Equal("success", new ApiCustomer().updateCustomerAddress(api.APIKey, new tblM_Company_Merchant_Customer { CustomerID = pid, isStaticAdress = 1 }).Status);
            Assert.Equal("success", new AppCustomer().updateCustomerAddress(u.Email, new tblM_Company_Merchant_Customer { MerchantID = m.MerchantID, CustomerID = uid, isStaticAdress = 1 }).Status);
            // Without its signing key no vault can be made: the App answers failed, not success.
            File.Move(KeyModel.FIREBLOCKS_SECRET_KEY_FILE, KeyModel.FIREBLOCKS_SECRET_KEY_FILE + ".off");
            try
            {
                Assert.Equal("failed", new AppCustomer().updateCustomerAddress(u.Email, new tblM_Company_Merchant_Customer { MerchantID = m.MerchantID, CustomerID = uid, isStaticAdress = 1 }).Status);
            }
            finally
            {
                // Moving the key file back in finally lets later tests sign again.
                File.Move(KeyModel.FIREBLOCKS_SECRET_KEY_FILE + ".off", KeyModel.FIREBLOCKS_SECRET_KEY_FILE);
            }
            using (DBEntities db = TestData.Db())
            {
                List<tblM_Company_Merchant_Customer_Address> p = db.tblM_Company_Merchant_Customer_Address.Where(a => a.CustomerID == pid).OrderBy(a => a.CoinID).ToList();
                // The partner customer's addresses carry the Liminal deposit wallets' IDs, ordered
                // ETH then TRX, while the App customer's addresses carry Fireblocks asset IDs.
                // Both kinds must hold an address.
                Assert.Equal(new long?[] { eth.LiminalWalletID, trx.LiminalWalletID }, p.Select(a => a.LiminalWalletID));
                List<tblM_Company_Merchant_Customer_Address> f = db.tblM_Company_Merchant_Customer_Address.Where(a => a.CustomerID == uid).OrderBy(a => a.CoinID).ToList();
                Assert.Equal(new[] { "ETH", "TRX" }, f.Select(a => a.FireblocksAssetID));
                Assert.All(p.Concat(f), a => Assert.NotEmpty(a.Address));
            }

            // A coin without a deposit wallet (BTC), even with one after it that has a wallet, fails the partner's static addresses.
            Wallet("MATIC", "Deposit");
            Offer(m, "BTC", 0, 0);
            Offer(m, "MATIC", 0, 0);
            // The add of a new customer and the update of an existing one must both answer failed.
            Assert.Equal("failed", new ApiCustomer().addCustomer(api.APIKey, new tblM_Company_Merchant_Customer { CustomerName = "Q", CustomerEmail = Guid.NewGuid() + "@x.local", isStaticAdress = 1 }).Status);
            Assert.Equal("failed", new ApiCustomer().updateCustomerAddress(api.APIKey, new tblM_Company_Merchant_Customer { CustomerID = pid, isStaticAdress = 1 }).Status);
        }

        [Fact]
        public void PartnerInvoiceRefillsEmptyPool()
        {
            TestData.NewMerchantUser(out tblM_Company_Merchant m, out tblM_Company_API api);
            tblM_Wallet matic = Wallet("MATIC", "Deposit");
            // Offering MATIC with the token POLYGON_USDT returns the PaymentID, which the invoice
            // then names as its payment.
            string payment = Offer(m, "MATIC", 0, 0, "POLYGON_USDT");
            // The customer is not static, so the invoice's address is expected to come from the
            // wallet's dynamic pool.
            tblM_Company_Merchant_Customer c = new tblM_Company_Merchant_Customer { CustomerID = Guid.NewGuid().ToString(), MerchantID = m.MerchantID, CustomerName = "C", CustomerEmail = Guid.NewGuid() + "@x.local", isActive = 1, isStaticAdress = 0 };
            // The invoice is for two units at a price of 3 USDT, with zero fixed discount and zero
            // fixed tax.
            tblM_Company_Merchant_Product pr = new tblM_Company_Merchant_Product { ProductID = Guid.NewGuid().ToString(), MerchantID = m.MerchantID, ProductName = "P", Currency = "USDT", Price = 3, isActive = 1 };
            using (DBEntities db = TestData.Db())
            {
                db.tblM_Company_Merchant_Customer.Add(c);
                db.tblM_Company_Merchant_Product.Add(pr);
                db.SaveChanges();
            }
            OutputModel inv = new ApiInvoice().createInvoice(api.APIKey, new tblT_Invoice
            {
                PaymentID = payment, CustomerID = c.CustomerID, PartnerReferenceID = Guid.NewGuid().ToString(), isDiscountFixed = 1, Discount = 0, isTaxFixed = 1, Tax = 0,
                Products = new List<tblT_Invoice_Product> { new tblT_Invoice_Product { ProductID = pr.ProductID, Quantity = 2 } }
            });
            Assert.Equal("success", inv.Status);
            using (DBEntities db = TestData.Db())
            {
                List<tblM_Address_Dynamic> pool = db.tblM_Address_Dynamic.Where(p => p.LiminalWalletID == matic.LiminalWalletID).ToList();
                // After the invoice, the MATIC deposit wallet's pool holds 101 rows, and the row
                // whose address the invoice returned is marked in use.
                Assert.Equal(101, pool.Count);
                Assert.Equal(1, pool.Single(p => p.Address == (string)JObject.Parse(inv.Data)["Address"]).isInUse);
            }
        }

        [Fact]
        public void PartnerSendsHoldsAndRetriesTransfers()
        {
            TestData.NewMerchantUser(out tblM_Company_Merchant m, out tblM_Company_API api);
            // The threshold is 10 and the balance is 12. The test expects a send of 1 to go
            // straight to in progress, while a send of 10 is held as created until it is approved.
            string balance = Offer(m, "ETH", 10, 12);
            Func<decimal, JObject> send = amount =>
            {
                // Each send uses a fresh PartnerReferenceID so that no two transfers share one.
                OutputModel o = new ApiTransfer().createTransfer(api.APIKey, new tblT_Transfer { CoinID = "ETH", isToken = 0, Amount = amount, isFeeIncluded = 0, Address = "0x00000000000000000000000000000000000000aa", PartnerReferenceID = Guid.NewGuid().ToString() });
                return JObject.Parse(o.Data);
            };
            Assert.Equal("in progress", (string)send(1)["Status"]);
            JObject held = send(10);
            Assert.Equal("created", (string)held["Status"]);
            Assert.Equal("in progress", (string)JObject.Parse(new ApiTransfer().approveTransfer(api.APIKey, new tblT_Transfer { TransferID = (string)held["TransferID"] }).Data)["Status"]);
            // After the earlier sends, the test expects this send of 5 to be pending. Retrying
            // fails while the balance is unchanged and succeeds once SetBalance raises it to 100.
            JObject pending = send(5);
            Assert.Equal("pending", (string)pending["Status"]);
            tblT_Transfer retry = new tblT_Transfer { TransferID = (string)pending["TransferID"] };
            Assert.Equal("failed", new ApiTransfer().retryTransfer(api.APIKey, retry).Status);
            SetBalance(balance, 100);
            Assert.Equal("in progress", (string)JObject.Parse(new ApiTransfer().retryTransfer(api.APIKey, retry).Data)["Status"]);
            using (DBEntities db = TestData.Db())
                Assert.Equal(100 - 5.001m, db.tblM_Company_Merchant_Balance.Single(b => b.BalanceID == balance).Balance);
            // A new send of 10 is held again, and reExecuteTransfer moves it to in progress.
            Assert.Equal("in progress", (string)JObject.Parse(new ApiTransfer().reExecuteTransfer(api.APIKey, new tblT_Transfer { TransferID = (string)send(10)["TransferID"] }).Data)["Status"]);
        }

        [Fact]
        public void UserSendsHoldsAndRetriesTransfers()
        {
            tblM_User u = TestData.NewMerchantUser(out tblM_Company_Merchant m, out _);
            // The user gets the APPROVER role before approving its own held transfer below.
            SetRole(u, "APPROVER");
            tblM_Wallet w = Wallet("ETH", "Withdrawal");
            // Setting the withdrawal wallet's custody balance to 1000 lets custody accept these
            // sends. UserTransfersTheCustodyRefusesFail sets the same wallet to 0 and sets it back
            // to 1000 afterwards.
            Stub(new JObject { { "walletId", w.LiminalWalletID }, { "balance", "1000" } });
            string balance = Offer(m, "ETH", 10, 12);
            Func<decimal, JObject> send = amount => JObject.Parse(new AppTransfer().createTransfer(u.Email, new tblT_Transfer { MerchantID = m.MerchantID, BalanceID = balance, Amount = amount, Address = "0x00000000000000000000000000000000000000bb" }).Data);
            Assert.Equal("in progress", (string)send(1)["Status"]);
            JObject held = send(10);
            Assert.Equal("created", (string)held["Status"]);
            JObject approved = JObject.Parse(new AppTransfer().approveTransfer(u.Email, new tblT_Transfer { MerchantID = m.MerchantID, TransferID = (string)held["TransferID"] }).Data);
            Assert.Equal("in progress", (string)approved["Status"]);
            // Param5 of the approved transfer carries the withdrawal wallet's LiminalWalletID as
            // text.
            Assert.Equal(w.LiminalWalletID.ToString(), (string)approved["Param5"]);
            JObject pending = send(5);
            Assert.Equal("pending", (string)pending["Status"]);
            SetBalance(balance, 100);
            tblT_Transfer retry = new tblT_Transfer { MerchantID = m.MerchantID, TransferID = (string)pending["TransferID"] };
            Assert.Equal("in progress", (string)JObject.Parse(new AppTransfer().retryTransfer(u.Email, retry).Data)["Status"]);
            using (DBEntities db = TestData.Db())
                Assert.Equal(95m, db.tblM_Company_Merchant_Balance.Single(b => b.BalanceID == balance).Balance);
        }

        [Fact]
        public void UserTransfersTheCustodyRefusesFail()
        {
            tblM_User u = TestData.NewMerchantUser(out tblM_Company_Merchant m, out _);
            SetRole(u, "APPROVER");
            TestData.NewMerchantUser(out tblM_Company_Merchant other, out _);
            Offer(other, "ETH", 0, 0);
            tblM_Wallet w = Wallet("ETH", "Withdrawal");
            // A custody balance of 0 on the shared ETH withdrawal wallet gets every custody send
            // in this test refused. The finally block resets it to 1000 for the other tests.
            Stub(new JObject { { "walletId", w.LiminalWalletID }, { "balance", "0" } });
            string coin = Offer(m, "ETH", 10, 12);
            Offer(m, "ETH", 10, 0, "ETH_USDT");
            string token;
            using (DBEntities db = TestData.Db())
                token = db.tblM_Company_Merchant_Balance.Single(b => b.MerchantID == m.MerchantID && b.isToken == 1).BalanceID;
            Func<string, decimal, OutputModel> send = (balance, amount) => new AppTransfer().createTransfer(u.Email, new tblT_Transfer { MerchantID = m.MerchantID, BalanceID = balance, Amount = amount, Address = "0x00000000000000000000000000000000000000dd" });
            // retry first raises the balance to 100, so the checks that follow show whether the
            // refused retry left the balance untouched.
            Func<string, OutputModel, OutputModel> retry = (balance, made) => { SetBalance(balance, 100); return new AppTransfer().retryTransfer(u.Email, new tblT_Transfer { MerchantID = m.MerchantID, TransferID = (string)JObject.Parse(made.Data)["TransferID"] }); };
            Func<string, decimal?> left = balance => { using (DBEntities db = TestData.Db()) return db.tblM_Company_Merchant_Balance.Single(b => b.BalanceID == balance).Balance; };
            try
            {
                OutputModel held = send(coin, 10);
                // Holding 10 of 12 takes the amount at once (12 to 2), and the refused approval
                // must give it back (to 12).
                Assert.Equal(2m, left(coin));
                Assert.Equal("failed", new AppTransfer().approveTransfer(u.Email, new tblT_Transfer { MerchantID = m.MerchantID, TransferID = (string)JObject.Parse(held.Data)["TransferID"] }).Status);
                Assert.Equal(12m, left(coin));

                SetBalance(coin, 3);
                // With the balance at 3, a send of 5 is made and its outcome is not checked. It is
                // then retried after the balance is raised to 100, and the refused retry must
                // leave 100 in place, for the coin and for the token alike.
                Assert.Equal("failed", retry(coin, send(coin, 5)).Status);
                Assert.Equal(100m, left(coin));
                Assert.Equal("failed", retry(token, send(token, 5)).Status);
                Assert.Equal(100m, left(token));

                // A direct createTransferLiminal that custody refuses must fail without changing
                // the balance.
                Assert.Equal("failed", new AppTransfer().createTransferLiminal(u.Email, new tblT_Transfer { MerchantID = m.MerchantID, BalanceID = coin, Amount = 1, Address = "0x00000000000000000000000000000000000000dd" }).Status);
                Assert.Equal(100m, left(coin));
            }
            finally
            {
                Stub(new JObject { { "walletId", w.LiminalWalletID }, { "balance", "1000" } });
            }
        }

        [Fact]
        public void SignerWithdrawsAndApproverApproves()
        {
            tblM_User signer = TestData.NewMerchantUser(out tblM_Company_Merchant m, out _);
            SetRole(signer, "SIGNER");
            // The approver is added directly to the signer's company with the APPROVER role. The
            // destination is a saved merchant address, referred to by its AddressID.
            tblM_User approver = new tblM_User { UserID = Guid.NewGuid().ToString(), CompanyID = signer.CompanyID, Email = Guid.NewGuid().ToString("N") + "@test.local", RoleID = "APPROVER", isActive = 1 };
            tblM_Company_Merchant_Address to = new tblM_Company_Merchant_Address { AddressID = Guid.NewGuid().ToString(), CompanyID = signer.CompanyID, MerchantID = m.MerchantID, CoinID = "ETH", Address = "0x00000000000000000000000000000000000000cc", isActive = 1 };
            using (DBEntities db = TestData.Db())
            {
                db.tblM_User.Add(approver);
                db.tblM_Company_Merchant_Address.Add(to);
                db.SaveChanges();
            }
            // No threshold is set, and the balance is 5.
            string balance = Offer(m, "ETH", 0, 5);
            OutputModel made = new AppWithdraw().createWithdrawal(signer.Email, new tblT_Withdraw { MerchantID = m.MerchantID, BalanceID = balance, AddressID = to.AddressID, Amount = 1 });
            Assert.Equal("success", made.Status);
            tblT_Withdraw w = new tblT_Withdraw { MerchantID = m.MerchantID, WithdrawID = (string)JObject.Parse(made.Data)["WithdrawID"] };
            // The signer who made the withdrawal must not be able to approve it, while the
            // separate approver can.
            Assert.Equal("failed", new AppWithdraw().approveWithdrawal(signer.Email, w).Status);
            Assert.Equal("success", new AppWithdraw().approveWithdrawal(approver.Email, w).Status);
            using (DBEntities db = TestData.Db())
            {
                tblT_Withdraw row = db.tblT_Withdraw.Single(p => p.WithdrawID == w.WithdrawID);
                Assert.Equal("in progress", row.Status);
                // An Amount of 1 gives a Total of 0.999, while the balance falls by the full 1,
                // from 5 to 4.
                Assert.Equal(0.999m, row.Total);
                Assert.Equal(4m, db.tblM_Company_Merchant_Balance.Single(b => b.BalanceID == balance).Balance);
            }
        }

        [Fact]
        public void TestFireblocksReachesCustody()
        {
            TestData.Db().Dispose(); // starts the stand-in
            List<string> seen = new List<string>();
            // Log is set to collect each request line the stub reports, and the list is locked
            // both when lines are added and when it is read.
            CustodyServer.Log = line => { lock (seen) seen.Add(line); };
            try
            {
                new PribeTec.INT.Script.Security().testFireblocks();
                // testFireblocks must have made a GET for vault account 2's USDT_BSC_TEST
                // addresses and received 200.
                lock (seen) Assert.Contains("GET /v1/vault/accounts/2/USDT_BSC_TEST/addresses -> 200", seen);
            }
            finally
            {
                // Clearing Log in finally stops later requests from being added to this list.
                CustodyServer.Log = null;
            }
        }

        /// <summary>
        /// The Liminal wallet of this coin and type, made through the admin service when missing.
        /// </summary>
        private static tblM_Wallet Wallet(string symbol, string type)
        {
            tblM_Coin coin = new tblM_Coin { Symbol = symbol };
            using (DBEntities db = TestData.Db())
            {
                // The wallet is looked up by type and lower-case coin among rows that have a
                // LiminalWalletID. It is created through the admin service only if none exists, so
                // repeated calls reuse the same wallet.
                if (!db.tblM_Wallet.Any(p => p.Type == type && p.Coin == symbol.ToLower() && p.LiminalWalletID != null))
                    Assert.Equal("success", (type == "Deposit" ? new AdminWallet().createDepositWallet(coin) : new AdminWallet().createWithdrawalWallet(coin)).Status);
                // First takes any matching wallet when several exist.
                return db.tblM_Wallet.First(p => p.Type == type && p.Coin == symbol.ToLower() && p.LiminalWalletID != null);
            }
        }

        /// <summary>
        /// Turns a coin (or one of its tokens) on for the merchant with a transfer threshold and a
        /// balance; returns the BalanceID, or the PaymentID for a token.
        /// </summary>
        private static string Offer(tblM_Company_Merchant m, string coinId, decimal threshold, decimal balance, string tokenId = null)
        {
            using (DBEntities db = TestData.Db())
            {
                // Single throws unless exactly one coin has this CoinID.
                tblM_Coin c = db.tblM_Coin.Single(p => p.CoinID == coinId);
                int isToken = tokenId == null ? 0 : 1;
                // A token offer always uses the symbol USDT, whatever tokenId is, and Coin is
                // filled from the coin's ChainName.
                string symbol = tokenId == null ? c.Symbol : "USDT";
                tblM_Company_Merchant_Payment_Availability pa = new tblM_Company_Merchant_Payment_Availability { PaymentID = Guid.NewGuid().ToString(), CompanyID = m.CompanyID, MerchantID = m.MerchantID, CoinID = coinId, Coin = c.ChainName, Symbol = symbol, isToken = isToken, TokenID = tokenId, isActive = 1, TransferThreshold = threshold };
                tblM_Company_Merchant_Balance b = new tblM_Company_Merchant_Balance { BalanceID = Guid.NewGuid().ToString(), CompanyID = m.CompanyID, MerchantID = m.MerchantID, CoinID = coinId, Symbol = symbol, isToken = isToken, TokenID = tokenId, Balance = balance, isActive = 1 };
                db.tblM_Company_Merchant_Payment_Availability.Add(pa);
                db.tblM_Company_Merchant_Balance.Add(b);
                db.SaveChanges();
                // Callers that need a token's BalanceID must look it up by isToken, since a token
                // offer returns the PaymentID.
                return tokenId == null ? b.BalanceID : pa.PaymentID;
            }
        }

        private static void SetBalance(string balanceId, decimal value)
        {
            using (DBEntities db = TestData.Db())
            {
                // The stored balance is overwritten directly, without going through any service,
                // so a test can start from a known amount.
                db.tblM_Company_Merchant_Balance.Single(b => b.BalanceID == balanceId).Balance = value;
                db.SaveChanges();
            }
        }

        private static void SetRole(tblM_User u, string role)
        {
            using (DBEntities db = TestData.Db())
            {
                // The role is changed only in the database; the tblM_User object passed in keeps
                // its old RoleID.
                db.tblM_User.Single(p => p.UserID == u.UserID).RoleID = role;
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Sets a balance in the custody stand-in (POST /stub/balance).
        /// </summary>
        private static void Stub(JObject body)
        {
            // The call blocks on Result and asserts a success status, so a stub that refuses the
            // body fails the test during set-up.
            using (HttpClient client = new HttpClient())
                Assert.True(client.PostAsync(KeyModel.LIMINAL_URL.TrimEnd('/') + "/stub/balance", new StringContent(body.ToString(), Encoding.UTF8, "application/json")).Result.IsSuccessStatusCode);
        }
    }
}
