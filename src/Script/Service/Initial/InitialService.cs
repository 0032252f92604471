using Newtonsoft.Json;
using PribeTec.INT.Model;
using PribeTec.INT.Model.Fireblocks.Vault;
using PribeTec.INT.Model.Fireblocks.Wallet;
using PribeTec.INT.Model.Service;
using PribeTec.INT.Script.Gateway.Crypto;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PribeTec.INT.Script.Service.Initial
{
    /// <summary>
    /// The operator's one-off jobs for the move from Liminal to Fireblocks custody. Each job keeps
    /// its outcome in op, which the void contract does not hand back.
    /// </summary>
    public class InitialService : IInitialService
    {
        private DBEntities db = new DBEntities(KeyModel.DB_CONNECTION_STRING);
        private OutputModel op = new OutputModel();

        /// <summary>
        /// Stores each supported asset of the provider that is not stored yet.
        /// </summary>
        public void createFireblocksSupportedAssets()
        {
            run("Success create supported assets", () =>
            {
                foreach (var a in FireblocksService.getSupportedAssets())
                {
                    if (!db.tblM_Assets_Fireblocks.Any(p => p.FireblocksID == a.id))
                    {
                        db.tblM_Assets_Fireblocks.Add(new tblM_Assets_Fireblocks { FireblocksID = a.id, Name = a.name, Type = a.type, ContractAddress = a.contractAddress, NativeAsset = a.nativeAsset, Decimals = a.decimals, isAvailable = 1, isActive = 1, DateCreated = DateTime.Now, Payload = JsonConvert.SerializeObject(a) });
                    }
                }
                db.SaveChanges();
            });
        }

        /// <summary>
        /// count new vaults ("DYNAMIC-" + counter 7), each with one free pool address per active coin
        /// that has a Fireblocks asset (on an account chain a vault holds one address per asset).
        /// </summary>
        public void generateFireblocksDynamicAddresses(int count)
        {
            run("Success generate dynamic addresses", () =>
            {
                var coins = db.tblM_Coin.Where(p => p.isActive == 1 && p.FireblocksID != null).ToList();
                for (int i = 0; i < count; i++)
                {
                    var w = newVault(7, "DYNAMIC-", Guid.NewGuid().ToString());
                    foreach (var c in coins)
                    {
                        db.tblM_Address_Dynamic.Add(new tblM_Address_Dynamic { AddressID = Guid.NewGuid().ToString(), FireblocksWalletID = w.FireblocksWalletID, CoinID = c.CoinID, Coin = c.Symbol.ToLower(), AddressType = "Deposit", Address = newAddress(w.FireblocksWalletID, c.FireblocksID), DateCreated = DateTime.Now, isActive = 1, isInUse = 0, isFreeze = 0 });
                    }
                    db.SaveChanges();
                }
            });
        }

        /// <summary>
        /// Fills the missing Coin of a Fireblocks vault row with the coin of its static address.
        /// </summary>
        public void repairWalletCoin()
        {
            run("Success repair wallet coin", () =>
            {
                foreach (var w in db.tblM_Wallet.Where(p => p.Coin == null && p.FireblocksWalletID != null).ToList())
                {
                    w.Coin = db.tblM_Address_Static.Where(p => p.FireblocksWalletID == w.FireblocksWalletID).Select(p => p.Coin).FirstOrDefault();
                }
                db.SaveChanges();
            });
        }

        /// <summary>
        /// Moves each active Liminal static address to a new vault named as App
        /// AddressV1Service.generateStaticAddressFireblocks names it, with a new address of its coin;
        /// the row is kept, so its AddressID, label and partner reference stay.
        /// </summary>
        public void generateFireblocksStaticWalletReplaceLiminal()
        {
            run("Success replace Liminal static addresses", () =>
            {
                foreach (var a in db.tblM_Address_Static.Where(p => p.LiminalWalletID != null && p.FireblocksWalletID == null && p.isActive == 1).ToList())
                {
                    var c = coin(a.Coin);
                    if (c?.FireblocksID == null) continue;
                    var vault = newVault(6, KeyModel.DORLEVEL_STATIC_VAULT_NAME, Guid.NewGuid().ToString()).FireblocksWalletID;
                    a.Address = newAddress(vault, c.FireblocksID);
                    a.FireblocksWalletID = vault;
                    a.CoinID = c.CoinID;
                    a.LiminalWalletID = null;
                    a.Path = null;
                    a.Fullpath = null;
                    db.SaveChanges();
                }
            });
        }

        /// <summary>
        /// Gives each customer with active Liminal addresses a vault (its Fireblocks one if it has
        /// one, else a new one named as App CustomerV1Service names it) and notes it on those rows;
        /// changeLiminalToFireblocksForCustomerStaticAddress then moves the addresses.
        /// </summary>
        public void generateFireblocksStaticCustomerWalletReplaceLiminal()
        {
            run("Success generate customer wallets", () =>
            {
                var rows = db.tblM_Company_Merchant_Customer_Address.Where(p => p.LiminalWalletID != null && p.FireblocksWalletID == null && p.isActive == 1).ToList();
                foreach (var cust in rows.Select(p => p.CustomerID).Distinct().ToList())
                {
                    var vault = db.tblM_Company_Merchant_Customer_Address.Where(p => p.CustomerID == cust && p.LiminalWalletID == null && p.FireblocksWalletID != null).Select(p => p.FireblocksWalletID).FirstOrDefault()
                        ?? newVault(8, KeyModel.DORLEVEL_CUSTOMER_STATIC_VAULT_NAME, cust).FireblocksWalletID;
                    rows.Where(p => p.CustomerID == cust).ToList().ForEach(p => p.FireblocksWalletID = vault);
                    db.SaveChanges();
                }
            });
        }

        /// <summary>
        /// Replaces the address of each Liminal customer row that has its vault noted with a new
        /// address of its coin in that vault.
        /// </summary>
        public void changeLiminalToFireblocksForCustomerStaticAddress()
        {
            run("Success change customer addresses to Fireblocks", () =>
            {
                foreach (var a in db.tblM_Company_Merchant_Customer_Address.Where(p => p.LiminalWalletID != null && p.FireblocksWalletID != null).ToList())
                {
                    var c = coin(a.Coin);
                    if (c?.FireblocksID == null) continue;
                    a.Address = newAddress(a.FireblocksWalletID, c.FireblocksID);
                    a.FireblocksAssetID = c.FireblocksID;
                    a.CoinID = c.CoinID;
                    a.LiminalWalletID = null;
                    a.Path = null;
                    a.Fullpath = null;
                    db.SaveChanges();
                }
            });
        }

        public void fetchWithdrawalWallet(string id)
        {
            fetchWallet(id, "Withdrawal");
        }

        public void fetchGasStationWallet(string id)
        {
            fetchWallet(id, "Gas Station");
        }

        /// <summary>
        /// Fills the missing Fireblocks asset id of each payment option from its coin or token.
        /// Unlike App SettingV1Service.setFBAssetId it leaves isActive as it is.
        /// </summary>
        public void putFireblockAssetIDToApaymentAvailability()
        {
            run("Success put Fireblocks asset ids", () =>
            {
                foreach (var x in db.tblM_Company_Merchant_Payment_Availability.Where(p => p.FireblocksAssetID == null).ToList())
                {
                    x.FireblocksAssetID = x.isToken == 1 ? token(x.CoinID, x.TokenID)?.FireblocksID : db.tblM_Coin.Where(p => p.CoinID == x.CoinID).Select(p => p.FireblocksID).FirstOrDefault();
                }
                db.SaveChanges();
            });
        }

        /// <summary>
        /// As App AddressV1Service.generateStaticAddressFireblocks, on behalf of a user of the
        /// merchant's company.
        /// </summary>
        public void generateFireblocksStaticWalletForMerchant(string mid, string coin)
        {
            var cid = db.tblM_Company_Merchant.Where(p => p.MerchantID == mid).Select(p => p.CompanyID).FirstOrDefault();
            var em = db.tblM_User.Where(p => p.CompanyID == cid).Select(p => p.Email).FirstOrDefault();
            op = new App.v1.AddressV1Service().generateStaticAddressFireblocks(em, new tblM_Address_Static { MerchantID = mid, Coin = coin });
        }

        /// <summary>
        /// Fills the missing CoinID of static and dynamic addresses from their coin symbol.
        /// </summary>
        public void putCoinIDinAddress()
        {
            run("Success put coin ids", () =>
            {
                db.tblM_Address_Static.Where(p => p.CoinID == null).ToList().ForEach(a => a.CoinID = coin(a.Coin)?.CoinID);
                db.tblM_Address_Dynamic.Where(p => p.CoinID == null).ToList().ForEach(a => a.CoinID = coin(a.Coin)?.CoinID);
                db.SaveChanges();
            });
        }

        public void registerPaymentAvailability(string coinid, int istoken, string tokenid)
        {
            register(db.tblM_Company_Merchant.Where(p => p.isActive == 1).ToList(), coinid, istoken, tokenid);
        }

        public void registerSpecificPaymentAvailability(string merchantid, string coinid, int istoken, string tokenid)
        {
            register(db.tblM_Company_Merchant.Where(p => p.MerchantID == merchantid).ToList(), coinid, istoken, tokenid);
        }

        /// <summary>
        /// Adds the payment option of coin coinid (or of its token tokenid when istoken is 1) and its
        /// balance row to each merchant lacking them, as App MerchantV1Service's
        /// generatePaymentAvailability and generateBalance write them: the option inactive with
        /// threshold 0, the balance active at 0. Only a coin or token with a Fireblocks asset counts.
        /// </summary>
        private void register(List<tblM_Company_Merchant> merchants, string coinid, int istoken, string tokenid)
        {
            run("Success register payment availability", () =>
            {
                var c = db.tblM_Coin.Where(p => p.CoinID == coinid && p.FireblocksID != null).FirstOrDefault();
                var t = istoken == 1 ? token(coinid, tokenid) : null;
                if (c == null || (istoken == 1 && t == null)) throw new Exception("Coin or token is not found");
                tokenid = t?.TokenID;
                foreach (var m in merchants)
                {
                    if (!db.tblM_Company_Merchant_Payment_Availability.Any(p => p.MerchantID == m.MerchantID && p.CoinID == coinid && p.TokenID == tokenid))
                    {
                        db.tblM_Company_Merchant_Payment_Availability.Add(new tblM_Company_Merchant_Payment_Availability { PaymentID = Guid.NewGuid().ToString(), CompanyID = m.CompanyID, MerchantID = m.MerchantID, CoinID = coinid, isToken = t == null ? 0 : 1, TokenID = tokenid, Symbol = t?.Symbol ?? c.Symbol, Coin = c.ChainName, Token = t?.Name, Type = t?.Type, isActive = 0, TransferThreshold = 0, DateCreated = DateTime.Now, CoinImageURL = c.ImageURL, TokenImageURL = t?.ImageURL, FireblocksAssetID = t?.FireblocksID ?? c.FireblocksID });
                    }
                    if (!db.tblM_Company_Merchant_Balance.Any(p => p.MerchantID == m.MerchantID && p.CoinID == coinid && p.TokenID == tokenid))
                    {
                        db.tblM_Company_Merchant_Balance.Add(new tblM_Company_Merchant_Balance { BalanceID = Guid.NewGuid().ToString(), CompanyID = m.CompanyID, MerchantID = m.MerchantID, CoinID = coinid, isToken = t == null ? 0 : 1, TokenID = tokenid, Symbol = t?.Symbol ?? c.Symbol, Coin = c.ChainName, Token = t?.Name, Type = t?.Type, Currency = t?.Symbol ?? c.Symbol, Balance = 0, isActive = 1, DateCreated = DateTime.Now, CoinImageURL = c.ImageURL, TokenImageURL = t?.ImageURL });
                    }
                }
                db.SaveChanges();
            });
        }

        /// <summary>
        /// Reads vault id and keeps it, assets and balances in Payload, as the wallet row of type; a
        /// second fetch refreshes that row.
        /// </summary>
        private void fetchWallet(string id, string type)
        {
            run("Success fetch " + type + " wallet", () =>
            {
                var v = FireblocksService.getVaultAccount(id) ?? throw new Exception("Vault is not found");
                var w = db.tblM_Wallet.Where(p => p.FireblocksWalletID == id && p.Type == type).FirstOrDefault()
                    ?? db.tblM_Wallet.Add(new tblM_Wallet { WalletID = Guid.NewGuid().ToString(), FireblocksWalletID = id, Type = type, isCanCreateAddress = 0, isActive = 1, DateCreated = DateTime.Now });
                w.Name = v.name;
                w.Payload = JsonConvert.SerializeObject(v);
                db.SaveChanges();
            });
        }

        /// <summary>
        /// A new vault named prefix + the next value of counter row counterId, kept as a Deposit
        /// wallet as the App services keep theirs.
        /// </summary>
        private tblM_Wallet newVault(long counterId, string prefix, string refId)
        {
            var counter = db.tblM_Setting_Counter.Where(p => p.ID == counterId).FirstOrDefault();
            counter.Value = counter.Value + 1;
            db.SaveChanges();
            var v = FireblocksService.createVaultAccount(new FBCreateVaultRequestModel { name = prefix + counter.Value.Value.ToString("00000"), customerRefId = refId, autoFuel = true, vaultType = "MPC" }) ?? throw new Exception("Vault is not created");
            var w = db.tblM_Wallet.Add(new tblM_Wallet { WalletID = Guid.NewGuid().ToString(), FireblocksWalletID = v.id, Name = v.name, Balance = 0, BalanceString = "0", SpendableBalance = 0, SpendableBalanceString = "0", isCanCreateAddress = 1, Type = "Deposit", DateCreated = DateTime.Now, isActive = 1, Payload = JsonConvert.SerializeObject(v) });
            db.SaveChanges();
            return w;
        }

        private string newAddress(string vaultId, string assetId)
        {
            return (FireblocksService.createVaultAddressByAsset(new FBCreateVaultWalletRequestModel(), vaultId, assetId) ?? throw new Exception("No address for " + assetId)).address;
        }

        /// <summary>
        /// The coin of a symbol as the address rows store it (lower case).
        /// </summary>
        private tblM_Coin coin(string symbol)
        {
            symbol = (symbol ?? "").ToLower();
            return db.tblM_Coin.Where(p => p.Symbol.ToLower() == symbol).FirstOrDefault();
        }

        /// <summary>
        /// Token tokenid of coin coinid from the token table of its chain (the four whose tokens have
        /// Fireblocks assets), read into the ETH token shape.
        /// </summary>
        private tblM_Coin_ETH_Token token(string coinid, string tokenid)
        {
            return db.tblM_Coin_ETH_Token.Where(p => p.Coin == coinid && p.TokenID == tokenid && p.FireblocksID != null).FirstOrDefault()
                ?? db.tblM_Coin_BSC_Token.Where(p => p.Coin == coinid && p.TokenID == tokenid && p.FireblocksID != null).AsEnumerable().Select(p => new tblM_Coin_ETH_Token { TokenID = p.TokenID, Name = p.Name, Symbol = p.Symbol, Type = p.Type, ImageURL = p.ImageURL, FireblocksID = p.FireblocksID }).FirstOrDefault()
                ?? db.tblM_Coin_TRON_Token.Where(p => p.Coin == coinid && p.TokenID == tokenid && p.FireblocksID != null).AsEnumerable().Select(p => new tblM_Coin_ETH_Token { TokenID = p.TokenID, Name = p.Name, Symbol = p.Symbol, Type = p.Type, ImageURL = p.ImageURL, FireblocksID = p.FireblocksID }).FirstOrDefault()
                ?? db.tblM_Coin_SOL_Token.Where(p => p.Coin == coinid && p.TokenID == tokenid && p.FireblocksID != null).AsEnumerable().Select(p => new tblM_Coin_ETH_Token { TokenID = p.TokenID, Name = p.Name, Symbol = p.Symbol, Type = p.Type, ImageURL = p.ImageURL, FireblocksID = p.FireblocksID }).FirstOrDefault();
        }

        /// <summary>
        /// Runs job, leaving "success" and done, or "error" and the exception's message, in op.
        /// </summary>
        private void run(string done, Action job)
        {
            try
            {
                job();
                op.Status = "success";
                op.Message = done;
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
        }
    }
}
