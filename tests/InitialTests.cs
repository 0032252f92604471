/*
 * Runs InitialService's setup and migration routines against the test database and checks the rows
 * they leave behind. Each test seeds its own merchant, wallets, addresses or coins through
 * TestData and a DBEntities context. It then calls one or more InitialService methods and
 * re-queries or reloads rows to assert on them. Several routines are called twice, and the
 * assertions show that the repeat adds no duplicate rows. Tests that change shared tables record
 * the prior state first and restore or deactivate what they created in a finally block.
 */
using Newtonsoft.Json.Linq;
using PribeTec.INT.Model.Fireblocks.Vault;
using PribeTec.INT.Model.Fireblocks.Wallet;
using PribeTec.INT.Model.Service;
using PribeTec.INT.Script.Gateway.Crypto;
using PribeTec.INT.Script.Service.Initial;
using System;
using System.Linq;
using Xunit;
using ApiPayment = PribeTec.INT.Script.Service.API.v1.PaymentV1Service;

namespace PribeTec.INT.Tests
{
    public class InitialTests
    {
        [Fact]
        public void OperatorStoresSupportedAssetsOnce()
        {
            // The second identical run matters: the Single checks below fail if it inserted the
            // assets again.
            new InitialService().createFireblocksSupportedAssets();
            new InitialService().createFireblocksSupportedAssets();

            using (DBEntities db = TestData.Db())
            {
                tblM_Assets_Fireblocks a = db.tblM_Assets_Fireblocks.Single(p => p.FireblocksID == "USDT_BSC");
                // Compares the three stored fields of USDT_BSC in one assertion against the values
                // the import must write.
                Assert.Equal(new object[] { "BEP20", "BNB_BSC", 18L }, new object[] { a.Type, a.NativeAsset, a.Decimals });
                // Each listed asset must appear exactly once after both runs, whether native coin
                // or token.
                Assert.All(new[] { "BTC", "MATIC_POLYGON", "TRX_USDT_S2UZ" }, id => Assert.Single(db.tblM_Assets_Fireblocks.Where(p => p.FireblocksID == id)));
            }
        }

        [Fact]
        public void DynamicPoolFeedsPartnerPayment()
        {
            TestData.NewMerchantUser(out tblM_Company_Merchant m, out tblM_Company_API api);
            using (DBEntities db = TestData.Db())
            {
                // Seeds a zero ETH balance row for the fresh merchant ahead of the ETH payment
                // created below.
                db.tblM_Company_Merchant_Balance.Add(new tblM_Company_Merchant_Balance { BalanceID = Guid.NewGuid().ToString(), CompanyID = m.CompanyID, MerchantID = m.MerchantID, CoinID = "ETH", isToken = 0, Balance = 0 });
                db.SaveChanges();
                // Takes the highest existing ID, or 0 on an empty table. Rows with a greater ID
                // are the ones this run creates, which lets the asserts and the cleanup skip older
                // pool entries.
                long last = db.tblM_Address_Dynamic.Max(p => (long?)p.ID) ?? 0;
                try
                {
                    new InitialService().generateFireblocksDynamicAddresses(2);
                    var mine = db.tblM_Address_Dynamic.Where(p => p.ID > last).ToList();
                    // Expects two addresses per active coin that has a Fireblocks ID: with three
                    // such coins, six new rows.
                    Assert.Equal(2 * db.tblM_Coin.Count(p => p.isActive == 1 && p.FireblocksID != null), mine.Count);
                    // The new rows must name exactly two distinct vaults, and each vault must also
                    // exist in tblM_Wallet.
                    Assert.Equal(2, mine.Select(p => p.FireblocksWalletID).Distinct().Count(v => db.tblM_Wallet.Any(w => w.FireblocksWalletID == v)));
                    // Fresh pool entries must hold an address and start active, unused and
                    // unfrozen.
                    Assert.All(mine, a => Assert.True(a.Address != null && a.isActive == 1 && a.isInUse == 0 && a.isFreeze == 0));

                    // The partner API payment for ETH must take an address from the pool. The
                    // returned AddressID must point to a dynamic row now marked in use with a
                    // vault set.
                    OutputModel pay = new ApiPayment().createPayment(api.APIKey, new tblT_Transaction { CoinID = "ETH", isToken = 0, Amount = 10, PartnerReferenceID = Guid.NewGuid().ToString() });
                    Assert.Equal("success", pay.Status);
                    string id = (string)JObject.Parse(pay.Data)["AddressID"];
                    Assert.True(db.tblM_Address_Dynamic.Any(p => p.AddressID == id && p.Coin == "eth" && p.FireblocksWalletID != null && p.isInUse == 1));
                }
                finally
                {
                    // Deactivates this run's unused addresses so the active pool is back to its
                    // earlier set. The address taken by the payment is in use and stays active.
                    db.Database.ExecuteSqlCommand("UPDATE tblM_Address_Dynamic SET isActive = 0 WHERE ID > @p0 AND isInUse = 0", last);
                }
            }
        }

        [Fact]
        public void MissingCoinAndAssetColumnsAreFilled()
        {
            TestData.NewMerchantUser(out tblM_Company_Merchant m, out _);
            string vault = Guid.NewGuid().ToString();
            using (DBEntities db = TestData.Db())
            {
                // Collects wallets that already lack a coin but have a vault. The repair below
                // fills them too, so their IDs are kept for resetting Coin to null afterwards.
                var others = db.tblM_Wallet.Where(p => p.Coin == null && p.FireblocksWalletID != null).Select(p => p.ID).ToList();
                var w = db.tblM_Wallet.Add(new tblM_Wallet { WalletID = Guid.NewGuid().ToString(), FireblocksWalletID = vault });
                // The static address shares the new vault, which gives repairWalletCoin a coin to
                // copy onto that wallet.
                var st = db.tblM_Address_Static.Add(new tblM_Address_Static { AddressID = Guid.NewGuid().ToString(), MerchantID = m.MerchantID, FireblocksWalletID = vault, Coin = "sol", isActive = 1 });
                var dy = db.tblM_Address_Dynamic.Add(new tblM_Address_Dynamic { AddressID = Guid.NewGuid().ToString(), Coin = "trx", isActive = 0 });
                // Adds a token option (BNB chain, BSC_USDT, BEP20) and a plain SOL option, both
                // without a FireblocksAssetID.
                var pt = db.tblM_Company_Merchant_Payment_Availability.Add(new tblM_Company_Merchant_Payment_Availability { PaymentID = Guid.NewGuid().ToString(), MerchantID = m.MerchantID, CoinID = "BNB", isToken = 1, TokenID = "BSC_USDT", Type = "BEP20" });
                var pc = db.tblM_Company_Merchant_Payment_Availability.Add(new tblM_Company_Merchant_Payment_Availability { PaymentID = Guid.NewGuid().ToString(), MerchantID = m.MerchantID, CoinID = "SOL", isToken = 0 });
                db.SaveChanges();
                try
                {
                    new InitialService().repairWalletCoin();
                    new InitialService().putCoinIDinAddress();
                    new InitialService().putFireblockAssetIDToApaymentAvailability();
                    // Reload swaps the values this context added for what the three service calls
                    // wrote to the database.
                    db.ChangeTracker.Entries().ToList().ForEach(e => e.Reload());
                    // Expected results: the wallet takes the lowercase coin of its static address
                    // and address CoinIDs are the uppercased coin. The BEP20 token maps to
                    // USDT_BSC and the native option maps to SOL.
                    Assert.Equal(new[] { "sol", "SOL", "TRX", "USDT_BSC", "SOL" }, new[] { w.Coin, st.CoinID, dy.CoinID, pt.FireblocksAssetID, pc.FireblocksAssetID });
                }
                finally
                {
                    // Restores only the wallets that existed before the test; the wallet this test
                    // added keeps its filled coin.
                    db.tblM_Wallet.Where(p => others.Contains(p.ID)).ToList().ForEach(p => p.Coin = null);
                    db.SaveChanges();
                }
            }
        }

        [Fact]
        public void LiminalStaticAddressesMoveToFireblocksVaults()
        {
            tblM_User u = TestData.NewMerchantUser(out tblM_Company_Merchant m, out _);
            string cust = Guid.NewGuid().ToString(), cust2 = Guid.NewGuid().ToString();
            using (DBEntities db = TestData.Db())
            {
                // A Liminal-backed merchant static address with a label and a derivation path,
                // which the migration must replace.
                var st = db.tblM_Address_Static.Add(new tblM_Address_Static { AddressID = Guid.NewGuid().ToString(), CompanyID = m.CompanyID, MerchantID = m.MerchantID, LiminalWalletID = 1, Coin = "eth", Address = "old", Label = "L", Path = 3, isActive = 1 });
                foreach (string coin in new[] { "TRX", "BTC", "ETH", "SOL" })
                {
                    // cust holds TRX and BTC on Liminal. cust2 holds ETH on Liminal and SOL
                    // already on Fireblocks vault 2.
                    bool second = coin == "ETH" || coin == "SOL";
                    db.tblM_Company_Merchant_Customer_Address.Add(new tblM_Company_Merchant_Customer_Address { AddressID = Guid.NewGuid().ToString(), MerchantID = m.MerchantID, CustomerID = second ? cust2 : cust, LiminalWalletID = coin == "SOL" ? null : (long?)1, FireblocksWalletID = coin == "SOL" ? "2" : null, CoinID = coin, Coin = coin.ToLower(), Address = "old", isActive = 1 });
                }
                db.SaveChanges();

                InitialService s = new InitialService();
                // Runs the migration steps on one service instance: merchant statics, customer
                // statics, the customer row switch, then a new BNB static for this merchant.
                s.generateFireblocksStaticWalletReplaceLiminal();
                s.generateFireblocksStaticCustomerWalletReplaceLiminal();
                s.changeLiminalToFireblocksForCustomerStaticAddress();
                s.generateFireblocksStaticWalletForMerchant(m.MerchantID, "bnb");

                db.ChangeTracker.Entries().ToList().ForEach(e => e.Reload());
                // After migration the label survives and CoinID is set, while the Liminal wallet
                // and path are cleared.
                Assert.Equal(new object[] { "L", "ETH", null, null }, new object[] { st.Label, st.CoinID, st.LiminalWalletID, st.Path });
                Assert.StartsWith("0x", st.Address);
                // The vault created for a merchant static address is named with the STATIC-
                // prefix.
                Assert.StartsWith("STATIC-", db.tblM_Wallet.Single(p => p.FireblocksWalletID == st.FireblocksWalletID).Name);
                var rows = db.tblM_Company_Merchant_Customer_Address.Where(p => p.CustomerID == cust).OrderBy(p => p.CoinID).ToList();
                // Ordering by CoinID puts BTC before TRX, so both rows are compared against the
                // first row's vault.
                string vault = rows[0].FireblocksWalletID;
                Assert.StartsWith("CUSTOMER-", db.tblM_Wallet.Single(p => p.FireblocksWalletID == vault).Name);
                // Both of cust's rows must share one CUSTOMER- vault, drop the Liminal wallet and
                // carry a new address.
                Assert.All(rows, r => Assert.True(r.FireblocksWalletID == vault && r.LiminalWalletID == null && r.Address != "old"));
                Assert.Equal(new[] { "BTC", "TRX" }, rows.Select(r => r.FireblocksAssetID));
                // cust2 already had Fireblocks vault 2 through its SOL row, and its ETH row must
                // move into that same vault.
                Assert.Equal("2", db.tblM_Company_Merchant_Customer_Address.Single(p => p.CustomerID == cust2 && p.CoinID == "ETH").FireblocksWalletID);
                tblM_Address_Static bnb = db.tblM_Address_Static.Single(p => p.MerchantID == m.MerchantID && p.CoinID == "BNB");
                // The BNB static must be recorded as created by the user that NewMerchantUser
                // returned.
                Assert.True(bnb.FireblocksWalletID != null && bnb.CreatedBy == u.UserID && bnb.Address.StartsWith("0x"));
            }
        }

        [Fact]
        public void VaultsAreFetchedAsWithdrawalAndGasStationWallets()
        {
            // Creates a vault with an ETH address so that fetchGasStationWallet has an asset to
            // store.
            FBGetVaultDetailResponseModel v = FireblocksService.createVaultAccount(new FBCreateVaultRequestModel { name = "GAS" });
            FireblocksService.createVaultAddressByAsset(new FBCreateVaultWalletRequestModel(), v.id, "ETH");

            new InitialService().fetchWithdrawalWallet("1");
            // Fetching vault 1 a second time must not add a row; the Single below enforces this.
            new InitialService().fetchWithdrawalWallet("1");
            new InitialService().fetchGasStationWallet(v.id);
            // A vault ID this test never created must leave no wallet row.
            new InitialService().fetchGasStationWallet("999");

            using (DBEntities db = TestData.Db())
            {
                Assert.Equal("Vault 1", db.tblM_Wallet.Single(p => p.FireblocksWalletID == "1" && p.Type == "Withdrawal").Name);
                tblM_Wallet gas = db.tblM_Wallet.Single(p => p.FireblocksWalletID == v.id && p.Type == "Gas Station");
                // Payload holds the vault's JSON, and its first asset must be the ETH address
                // created above.
                Assert.Equal("ETH", (string)JObject.Parse(gas.Payload)["assets"][0]["id"]);
                Assert.False(db.tblM_Wallet.Any(p => p.FireblocksWalletID == "999"));
            }
        }

        [Fact]
        public void PaymentOptionIsRegisteredForMerchants()
        {
            TestData.NewMerchantUser(out tblM_Company_Merchant m1, out _);
            TestData.NewMerchantUser(out tblM_Company_Merchant m2, out _);
            // Builds a unique coin code per run, T plus eight uppercase hex digits, so the cleanup
            // can delete by CoinID.
            string coin = "T" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
            using (DBEntities db = TestData.Db())
            {
                db.tblM_Coin.Add(new tblM_Coin { CoinID = coin, ChainName = "Test", Symbol = coin, isActive = 0, FireblocksID = coin });
                db.SaveChanges();
                try
                {
                    // Registers the coin twice; the counts of 2 below, one row per merchant, show
                    // no duplicates.
                    new InitialService().registerPaymentAvailability(coin, 0, null);
                    new InitialService().registerPaymentAvailability(coin, 0, null);
                    new InitialService().registerSpecificPaymentAvailability(m1.MerchantID, "ETH", 1, "ETH_USDT");
                    // Pairs BNB with an ETH token. The Single on token rows below shows that this
                    // call added nothing for m1 or m2.
                    new InitialService().registerSpecificPaymentAvailability(m1.MerchantID, "BNB", 1, "ETH_USDT");

                    var mids = new[] { m1.MerchantID, m2.MerchantID };
                    // Availability rows must be inactive like the coin and carry its FireblocksID.
                    // The new balance rows must start active at zero.
                    Assert.Equal(2, db.tblM_Company_Merchant_Payment_Availability.Count(p => p.CoinID == coin && mids.Contains(p.MerchantID) && p.isActive == 0 && p.FireblocksAssetID == coin));
                    Assert.Equal(2, db.tblM_Company_Merchant_Balance.Count(p => p.CoinID == coin && mids.Contains(p.MerchantID) && p.Balance == 0 && p.isActive == 1));
                    var pa = db.tblM_Company_Merchant_Payment_Availability.Where(p => mids.Contains(p.MerchantID) && p.isToken == 1).ToList();
                    // The ETH_USDT token row must get symbol USDT, type ERC20 and asset
                    // USDT_ERC20.
                    Assert.Equal(new[] { m1.MerchantID, "ETH", "USDT", "ERC20", "USDT_ERC20" }, new[] { pa.Single().MerchantID, pa[0].CoinID, pa[0].Symbol, pa[0].Type, pa[0].FireblocksAssetID });
                    Assert.Equal("USDT", db.tblM_Company_Merchant_Balance.Single(p => p.MerchantID == m1.MerchantID && p.TokenID == "ETH_USDT").Currency);
                }
                finally
                {
                    // Removes the availability and balance rows keyed by the test coin before
                    // removing the coin itself.
                    db.Database.ExecuteSqlCommand("DELETE FROM tblM_Company_Merchant_Payment_Availability WHERE CoinID = @p0; DELETE FROM tblM_Company_Merchant_Balance WHERE CoinID = @p0; DELETE FROM tblM_Coin WHERE CoinID = @p0", coin);
                }
            }
        }
    }
}
