// Stand-in for the Liminal and Fireblocks custody APIs, used only to run and test this program here.
// It answers the calls LiminalService and FireblocksService make, keeps everything in memory and
// forgets it on Stop. Liminal paths and Fireblocks /v1/... paths share one HttpListener prefix.
//
// Liminal (POST, JSON, header x-api-key must equal the key given to Start, else 401 success=false):
//   /wallet/create          new wallet, walletId = highest known id + 1 (first is 1), balance 0.
//   /wallet/getwalletdata   label, keys, balanceString/spendableBalanceString, tokens (when allToken).
//   /address/generate       address hashed from walletId + path index (+ a salt new on each Start,
//                           so the same index answers the same address until Stop), path "m/44/{index}".
//   /address/generatemany   the same for startIndex..endIndex (both included, at most 1000).
//   /transfer/coin|token    debits the coin (or token tokenOptions.tokenName) balance.
//   Refusals that are not about the key answer HTTP 200 {"success":false,"message":...}: unknown
//   wallet, coin differing from the wallet's coin, bad path/amount, amount above the balance.
// Fireblocks (X-API-Key must equal the key given to Start and Authorization: Bearer JWT whose
// payload has uri = request path+query and bodyHash = lowercase hex SHA-256 of the body, else 401):
//   POST /v1/vault/accounts, POST /v1/vault/accounts/{vault}/{asset},
//   GET /v1/vault/accounts/{vault}/{asset}/addresses, POST /v1/transactions,
//   GET /v1/vault/accounts/{vault} (its assets are those it has addresses of, each balance "0": no
//   Fireblocks balances are kept), GET /v1/supported_assets (a fixed catalogue of the seed data's assets).
//   Vaults "1" and "2" exist from the start; new vault ids are the next integer as a string.
// Stand-in-only calls (no key): POST /stub/balance {"walletId":17,"balance":"100"} sets a Liminal
// wallet's balance (optional "token", "tokenAddress", "decimals", "usdPrice" set a token's balance
// instead; an unknown walletId creates that wallet with "coin", default "eth").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CustodyStub
{
    public static class CustodyServer
    {
        private class LToken { public string Id, Symbol, Identifier, Decimals; public decimal Balance, UsdPrice; }
        private class LWallet { public int Id; public string Coin, Type, Label, Address; public decimal Balance; public List<string> Keys = new List<string>(); public List<LToken> Tokens = new List<LToken>(); }
        private class FVault { public string Id, Name, CustomerRefId; public bool HiddenOnUI, AutoFuel; public Dictionary<string, List<string>> Addresses = new Dictionary<string, List<string>>(); }
        private class Reply { public int Status; public JToken Body; public Reply(int s, JToken b) { Status = s; Body = b; } }

        private static readonly object sync = new object();
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static HttpListener listener;
        private static string liminalKey, fireblocksKey;
        private static Dictionary<int, LWallet> wallets = new Dictionary<int, LWallet>();
        private static Dictionary<string, FVault> vaults = new Dictionary<string, FVault>();
        private static int tokenCount, transferCount;
        private static string salt = "";

        /// <summary>Receives one line per request ("POST /wallet/create -> 200") when set.</summary>
        public static Action<string> Log;
        public static string Prefix { get; private set; }

        public static void Start(string prefix, string liminalApiKey, string fireblocksApiKey)
        {
            lock (sync)
            {
                StopLocked();
                if (!prefix.EndsWith("/")) prefix += "/";
                liminalKey = liminalApiKey;
                fireblocksKey = fireblocksApiKey;
                wallets = new Dictionary<int, LWallet>();
                vaults = new Dictionary<string, FVault>();
                vaults["1"] = new FVault { Id = "1", Name = "Vault 1" };
                vaults["2"] = new FVault { Id = "2", Name = "Vault 2" };
                tokenCount = transferCount = 0;
                salt = Guid.NewGuid().ToString("N");
                var l = new HttpListener();
                l.Prefixes.Add(prefix);
                l.Start();
                listener = l;
                Prefix = prefix;
                new Thread(() => Accept(l)) { IsBackground = true, Name = "CustodyStub" }.Start();
            }
        }

        public static void Stop() { lock (sync) StopLocked(); }

        private static void StopLocked()
        {
            try { listener?.Close(); } catch (Exception) { }
            listener = null;
        }

        private static void Accept(HttpListener l)
        {
            while (l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); } catch (Exception) { break; }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        private static void Serve(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            Reply reply;
            try
            {
                byte[] body;
                using (var ms = new MemoryStream()) { req.InputStream.CopyTo(ms); body = ms.ToArray(); }
                reply = Route(req, req.HttpMethod, req.RawUrl, body, Encoding.UTF8.GetString(body));
            }
            catch (Exception ex) { reply = new Reply(500, Fail(ex.Message)); }
            if (Log != null) Log(req.HttpMethod + " " + req.RawUrl + " -> " + reply.Status);
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(reply.Body.ToString(Formatting.None));
                ctx.Response.StatusCode = reply.Status;
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.OutputStream.Close();
            }
            catch (Exception) { }
        }

        private static Reply Route(HttpListenerRequest req, string method, string raw, byte[] body, string text)
        {
            string path = raw.Split('?')[0];
            string[] seg = path.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            JObject b = ParseObject(text);
            if (seg[0] == "v1")
            {
                string why = FireblocksAuth(req, raw, body);
                if (why != null) return new Reply(401, FbError(why, -7));
                if (b == null) return new Reply(400, FbError("body is not a JSON object", 400));
                lock (sync) return Fireblocks(method, seg, b);
            }
            if (path == "/stub/balance" && method == "POST")
            {
                if (b == null) return new Reply(400, Fail("body is not a JSON object"));
                lock (sync) return SetBalance(b);
            }
            if (method != "POST" || !Liminal.ContainsKey(path)) return new Reply(404, Fail("no such endpoint: " + method + " " + path));
            if (req.Headers["x-api-key"] != liminalKey) return new Reply(401, Fail("invalid api key"));
            if (b == null) return new Reply(400, Fail("body is not a JSON object"));
            lock (sync) return Liminal[path](b);
        }

        private static readonly Dictionary<string, Func<JObject, Reply>> Liminal = new Dictionary<string, Func<JObject, Reply>>
        {
            { "/wallet/create", CreateWallet }, { "/wallet/getwalletdata", WalletData }, { "/address/generate", GenerateAddress },
            { "/address/generatemany", GenerateMany }, { "/transfer/coin", b => Transfer(b, false) }, { "/transfer/token", b => Transfer(b, true) }
        };

        // ---------------------------------------------------------------- Liminal

        private static Reply CreateWallet(JObject b)
        {
            string coin = (Str(b, "wallet.coin") ?? "").Trim().ToLowerInvariant();
            string type = Str(b, "wallet.walletType") ?? "";
            if (coin == "") return Ok(Fail("wallet.coin is required"));
            if (!type.Equals("Deposit", StringComparison.OrdinalIgnoreCase) && !type.Equals("Withdrawal", StringComparison.OrdinalIgnoreCase))
                return Ok(Fail("wallet.walletType must be Deposit or Withdrawal"));
            var w = NewWallet(wallets.Count == 0 ? 1 : wallets.Keys.Max() + 1, coin, char.ToUpperInvariant(type[0]) + type.Substring(1).ToLowerInvariant());
            var item = new JObject { { "walletId", w.Id }, { "walletAddress", w.Address }, { "chain", Chain(coin) }, { "coin", coin }, { "parentChain", Chain(coin) } };
            return Ok(new JObject { { "success", true }, { "data", new JArray(item) } });
        }

        private static LWallet NewWallet(int id, string coin, string type)
        {
            var w = new LWallet { Id = id, Coin = coin, Type = type, Label = coin.ToUpperInvariant() + " " + type + " wallet " + id };
            w.Address = Address(Kind(coin), "liminal-wallet:" + id);
            for (int k = 1; k <= 3; k++) w.Keys.Add("xpub" + Base58(Sha256(salt + "liminal-key:" + id + ":" + k)));
            wallets[id] = w;
            return w;
        }

        private static Reply WalletData(JObject b)
        {
            var w = FindWallet(b, out JObject fail);
            if (w == null) return Ok(fail);
            var tokens = new JArray();
            if (Bool(b, "wallet.allToken"))
                foreach (var t in w.Tokens)
                    tokens.Add(new JObject { { "id", t.Id }, { "symbol", t.Symbol }, { "balance", Fmt(t.Balance) }, { "balanceusd", Fmt(t.Balance * t.UsdPrice) },
                        { "walletid", w.Id.ToString(Inv) }, { "identifier", t.Identifier }, { "decimalplaces", t.Decimals }, { "imageurl", "" } });
            var datas = new JObject { { "walletId", w.Id }, { "coin", w.Coin }, { "walletType", w.Type }, { "address", w.Address }, { "label", w.Label },
                { "keys", new JArray(w.Keys) }, { "balanceString", Fmt(w.Balance) }, { "spendableBalanceString", Fmt(w.Balance) } };
            return Ok(new JObject { { "success", true }, { "data", new JObject { { "Datas", datas }, { "Result", new JObject { { "tokens", tokens } } } } } });
        }

        private static JObject AddressItem(LWallet w, int index) =>
            new JObject { { "address", Address(Kind(w.Coin), "liminal:" + w.Id + ":" + index) }, { "path", "m/44/" + index } };

        private static Reply GenerateAddress(JObject b)
        {
            var w = FindWallet(b, out JObject fail);
            if (w == null) return Ok(fail);
            int? index = Int(b, "path");
            if (index == null || index < 0) return Ok(Fail("path must be a non-negative integer"));
            return Ok(new JObject { { "success", true }, { "data", AddressItem(w, index.Value) } });
        }

        private static Reply GenerateMany(JObject b)
        {
            var w = FindWallet(b, out JObject fail);
            if (w == null) return Ok(fail);
            int? start = Int(b, "path.startIndex"), end = Int(b, "path.endIndex");
            if (start == null || end == null || start < 0 || end < start || end - start >= 1000)
                return Ok(Fail("path needs 0 <= startIndex <= endIndex and at most 1000 addresses"));
            var data = new JArray();
            for (int i = start.Value; i <= end.Value; i++) data.Add(AddressItem(w, i));
            return Ok(new JObject { { "success", true }, { "data", data } });
        }

        private static Reply Transfer(JObject b, bool isToken)
        {
            var w = FindWallet(b, out JObject fail);
            if (w == null) return Ok(fail);
            var recipients = b.SelectToken("transactions.recipientsData.recipients") as JArray;
            if (recipients == null || recipients.Count == 0) return Ok(Fail("transactions.recipientsData.recipients is empty"));
            decimal total = 0;
            foreach (var r in recipients)
            {
                decimal? amount = Dec(r, "amount");
                if (string.IsNullOrWhiteSpace(Str(r, "address")) || amount == null || amount <= 0)
                    return Ok(Fail("each recipient needs an address and a positive amount"));
                total += amount.Value;
            }
            string tokenName = Str(b, "wallet.tokenOptions.tokenName");
            LToken token = null;
            if (isToken)
            {
                if (string.IsNullOrWhiteSpace(tokenName)) return Ok(Fail("wallet.tokenOptions.tokenName is required"));
                token = w.Tokens.FirstOrDefault(t => t.Symbol.Equals(tokenName, StringComparison.OrdinalIgnoreCase));
                if (token == null || total > token.Balance) return Ok(Fail("insufficient " + tokenName + " balance"));
                token.Balance -= total;
            }
            else if (total > w.Balance) return Ok(Fail("insufficient balance"));
            else w.Balance -= total;
            int n = ++transferCount;
            string identifier = (Kind(w.Coin) == "evm" ? "0x" : "") + Hex(Sha256(salt + "liminal-transfer:" + n + ":" + w.Id), 32);
            var data = new JObject { { "blockNumber", 1000000L + n }, { "fromAddress", w.Address }, { "identifier", identifier }, { "walletid", w.Id.ToString(Inv) } };
            return Ok(new JObject { { "success", true }, { "data", data } });
        }

        private static Reply SetBalance(JObject b)
        {
            int? id = Int(b, "walletId");
            decimal? balance = Dec(b, "balance");
            if (id == null || balance == null || balance < 0) return new Reply(400, Fail("walletId and a balance >= 0 are required"));
            if (!wallets.TryGetValue(id.Value, out LWallet w))
                w = NewWallet(id.Value, (Str(b, "coin") ?? "eth").Trim().ToLowerInvariant(), Str(b, "walletType") ?? "Deposit");
            string symbol = Str(b, "token");
            var answer = new JObject { { "success", true }, { "walletId", w.Id }, { "coin", w.Coin } };
            if (string.IsNullOrWhiteSpace(symbol))
                w.Balance = balance.Value;
            else
            {
                var t = w.Tokens.FirstOrDefault(x => x.Symbol.Equals(symbol, StringComparison.OrdinalIgnoreCase));
                if (t == null)
                {
                    t = new LToken { Id = (++tokenCount).ToString(Inv), Symbol = symbol, Identifier = "", Decimals = w.Coin == "trx" || w.Coin == "sol" ? "6" : "18" };
                    w.Tokens.Add(t);
                }
                t.Balance = balance.Value;
                t.Identifier = Str(b, "tokenAddress") ?? t.Identifier;
                t.Decimals = Str(b, "decimals") ?? t.Decimals;
                t.UsdPrice = Dec(b, "usdPrice") ?? t.UsdPrice;
                answer["token"] = t.Symbol;
            }
            answer["balanceString"] = Fmt(balance.Value);
            return Ok(answer);
        }

        private static LWallet FindWallet(JObject b, out JObject fail)
        {
            fail = null;
            int? id = Int(b, "wallet.walletId");
            if (id == null || !wallets.TryGetValue(id.Value, out LWallet w)) { fail = Fail("wallet not found"); return null; }
            string coin = Str(b, "wallet.coin");
            if (coin != null && !coin.Equals(w.Coin, StringComparison.OrdinalIgnoreCase)) { fail = Fail("coin " + coin + " does not match the wallet's coin " + w.Coin); return null; }
            return w;
        }

        private static readonly Dictionary<string, string> Chains = new Dictionary<string, string>
        { { "eth", "ethereum" }, { "bnb", "bsc" }, { "matic", "polygon" }, { "trx", "tron" }, { "btc", "bitcoin" }, { "sol", "solana" }, { "ada", "cardano" } };
        private static string Chain(string coin) => Chains.ContainsKey(coin) ? Chains[coin] : coin;

        /// <summary>Address style of a Liminal coin: evm for eth/bnb/matic and other EVM chains, trx, btc, sol, ada, else hex.</summary>
        private static string Kind(string coin)
        {
            coin = coin.ToLowerInvariant();
            if (new[] { "eth", "bnb", "bsc", "matic", "polygon", "avax", "ftm", "arb", "op" }.Contains(coin)) return "evm";
            if (coin == "trx" || coin == "tron") return "trx";
            return new[] { "btc", "sol", "ada" }.Contains(coin) ? coin : "hex";
        }

        // ---------------------------------------------------------------- Fireblocks

        private static string FireblocksAuth(HttpListenerRequest req, string raw, byte[] body)
        {
            if (req.Headers["X-API-Key"] != fireblocksKey) return "wrong or missing X-API-Key";
            string auth = req.Headers["Authorization"];
            if (auth == null || !auth.StartsWith("Bearer ")) return "missing Authorization: Bearer token";
            string[] parts = auth.Substring(7).Trim().Split('.');
            if (parts.Length != 3) return "the bearer token is not a JWT";
            try
            {
                string p = parts[1].Replace('-', '+').Replace('_', '/');
                // Only the payload is decoded here. The signature in parts[2] is never checked,
                // and iat, exp and nonce are ignored, whereas Fireblocks verifies the token's RSA
                // signature against the API user's registered key and refuses expired tokens.
                var payload = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(p.PadRight(p.Length + (4 - p.Length % 4) % 4, '='))));
                if (Str(payload, "uri") != raw) return "JWT uri does not match the request path";
                if (Str(payload, "bodyHash") != Hex(Sha(body), 32)) return "JWT bodyHash does not match the request body";
                // A token with no sub claim passes in this stub, while Fireblocks requires sub to
                // carry the API key.
                if (payload["sub"] != null && Str(payload, "sub") != fireblocksKey) return "JWT sub does not match the API key";
            }
            catch (Exception) { return "the JWT payload cannot be read"; }
            return null;
        }

        private static Reply Fireblocks(string method, string[] seg, JObject b)
        {
            bool accounts = seg.Length >= 3 && seg[1] == "vault" && seg[2] == "accounts";
            FVault v = null;
            if (accounts && seg.Length >= 4 && !vaults.TryGetValue(seg[3], out v)) return new Reply(404, FbError("Vault account " + seg[3] + " not found", 11001));
            if (method == "POST" && accounts && seg.Length == 3) return CreateVault(b);
            if (method == "GET" && accounts && seg.Length == 4) return new Reply(200, VaultJson(v));
            if (method == "GET" && seg.Length == 2 && seg[1] == "supported_assets")
                return new Reply(200, new JArray(SupportedAssets.Select(a => new JObject { { "id", a[0] }, { "name", a[1] }, { "type", a[2] }, { "nativeAsset", a[3] }, { "decimals", int.Parse(a[4], Inv) } })));
            if (method == "POST" && accounts && seg.Length == 5) return CreateVaultAddress(v, seg[4], b);
            if (method == "GET" && accounts && seg.Length == 6 && seg[5] == "addresses")
            {
                var items = new JArray();
                if (v.Addresses.TryGetValue(seg[4], out List<string> list))
                    for (int i = 0; i < list.Count; i++)
                        items.Add(new JObject { { "assetId", seg[4] }, { "address", list[i] }, { "description", "" }, { "tag", "" }, { "type", "Permanent" }, { "legacyAddress", "" }, { "bip44AddressIndex", i } });
                return new Reply(200, items);
            }
            if (method == "POST" && seg.Length == 2 && seg[1] == "transactions") return CreateTransaction(b);
            return new Reply(404, FbError("no such endpoint", 404));
        }

        private static Reply CreateVault(JObject b)
        {
            string name = Str(b, "name");
            if (string.IsNullOrWhiteSpace(name)) return new Reply(400, FbError("name is required", 1002));
            string id = (vaults.Keys.Select(k => int.Parse(k, Inv)).Max() + 1).ToString(Inv);
            var v = new FVault { Id = id, Name = name, CustomerRefId = Str(b, "customerRefId"), HiddenOnUI = Bool(b, "hiddenOnUI"), AutoFuel = Bool(b, "autoFuel") };
            vaults[id] = v;
            return new Reply(200, VaultJson(v));
        }

        private static JObject VaultJson(FVault v) => new JObject { { "id", v.Id }, { "name", v.Name }, { "hiddenOnUI", v.HiddenOnUI }, { "customerRefId", v.CustomerRefId },
            { "autoFuel", v.AutoFuel }, { "assets", new JArray(v.Addresses.Keys.Select(a => new JObject { { "id", a }, { "total", "0" }, { "available", "0" }, { "pending", "0" }, { "frozen", "0" }, { "lockedAmount", "0" } })) } };

        /// <summary>id, name, type, nativeAsset and decimals of the assets the seed coins and tokens use.</summary>
        private static readonly string[][] SupportedAssets =
        {
            new[] { "BTC", "Bitcoin", "BASE_ASSET", "BTC", "8" }, new[] { "ETH", "Ethereum", "BASE_ASSET", "ETH", "18" },
            new[] { "BNB_BSC", "BNB Smart Chain", "BASE_ASSET", "BNB_BSC", "18" }, new[] { "TRX", "Tron", "BASE_ASSET", "TRX", "6" },
            new[] { "SOL", "Solana", "BASE_ASSET", "SOL", "9" }, new[] { "MATIC_POLYGON", "Matic Gas Token (Polygon)", "BASE_ASSET", "MATIC_POLYGON", "18" },
            new[] { "ADA", "Cardano", "BASE_ASSET", "ADA", "6" }, new[] { "USDT_ERC20", "Tether USD (Ethereum)", "ERC20", "ETH", "6" },
            new[] { "USDC", "USD Coin", "ERC20", "ETH", "6" }, new[] { "USDT_BSC", "Binance-Peg Tether (BSC)", "BEP20", "BNB_BSC", "18" },
            new[] { "USDC_BSC", "Binance-Peg USD Coin (BSC)", "BEP20", "BNB_BSC", "18" }, new[] { "TRX_USDT_S2UZ", "USD Tether (Tron)", "TRON_TRC20", "TRX", "6" },
            new[] { "SOL_USDT_EWAY", "USDT (Solana)", "SOL_ASSET", "SOL", "6" }, new[] { "SOL_USDC_PTHX", "USD Coin (Solana)", "SOL_ASSET", "SOL", "6" }
        };

        private static Reply CreateVaultAddress(FVault v, string assetId, JObject b)
        {
            // Any assetId gets a list and an address here, even one absent from SupportedAssets,
            // whereas Fireblocks answers an error for an asset id it does not support.
            if (!v.Addresses.TryGetValue(assetId, out List<string> list)) v.Addresses[assetId] = list = new List<string>();
            string[] parts = assetId.ToUpperInvariant().Split('_');
            string kind = parts.Contains("TRX") ? "trx" : parts.Contains("SOL") ? "sol" : parts[0] == "BTC" ? "btc" : parts[0] == "ADA" ? "ada" : "evm";
            string address = Address(kind, "fireblocks:" + v.Id + ":" + assetId + ":" + list.Count);
            list.Add(address);
            return new Reply(200, new JObject { { "address", address }, { "legacyAddress", "" }, { "enterpriseAddress", "" }, { "tag", "" }, { "bip44AddressIndex", list.Count - 1 } });
        }

        private static Reply CreateTransaction(JObject b)
        {
            string assetId = Str(b, "assetId");
            decimal? amount = Dec(b, "amount");
            if (string.IsNullOrWhiteSpace(assetId)) return new Reply(400, FbError("assetId is required", 1002));
            if (amount == null || amount <= 0) return new Reply(400, FbError("amount must be a positive number", 1002));
            if ((Str(b, "source.type") ?? "VAULT_ACCOUNT") == "VAULT_ACCOUNT" && !vaults.ContainsKey(Str(b, "source.id") ?? ""))
                return new Reply(400, FbError("Source vault account not found", 1003));
            string dest = Str(b, "destination.type");
            if (dest == "ONE_TIME_ADDRESS" && string.IsNullOrWhiteSpace(Str(b, "destination.oneTimeAddress.address")))
                return new Reply(400, FbError("destination.oneTimeAddress.address is required", 1002));
            if (dest == "VAULT_ACCOUNT" && !vaults.ContainsKey(Str(b, "destination.id") ?? ""))
                return new Reply(400, FbError("Destination vault account not found", 1003));
            if (dest == null) return new Reply(400, FbError("destination is required", 1002));
            // The assetId is not checked against SupportedAssets and no balance is read or moved,
            // so any positive amount of any asset is accepted, unlike Fireblocks, which refuses an
            // unknown asset id.
            return new Reply(200, new JObject { { "id", Guid.NewGuid().ToString() }, { "status", "SUBMITTED" } });
        }

        private static JObject FbError(string message, int code) => new JObject { { "message", message }, { "code", code } };

        // ---------------------------------------------------------------- helpers

        private static Reply Ok(JToken body) => new Reply(200, body);
        private static JObject Fail(string message) => new JObject { { "success", false }, { "message", message } };

        private static JObject ParseObject(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return new JObject();
            try
            {
                using (var r = new JsonTextReader(new StringReader(text)) { FloatParseHandling = FloatParseHandling.Decimal, DateParseHandling = DateParseHandling.None })
                    return JToken.ReadFrom(r) as JObject;
            }
            catch (JsonException) { return null; }
        }

        /// <summary>Text of a JSON value at path, null when absent or not a value.</summary>
        private static string Str(JToken b, string path) { var v = (b.SelectToken(path) as JValue)?.Value; return v == null ? null : Convert.ToString(v, Inv); }
        private static bool Bool(JToken b, string path) => string.Equals(Str(b, path), "true", StringComparison.OrdinalIgnoreCase);
        private static int? Int(JToken b, string path) => int.TryParse(Str(b, path), NumberStyles.Integer, Inv, out int v) ? v : (int?)null;
        private static decimal? Dec(JToken b, string path) => decimal.TryParse(Str(b, path), NumberStyles.Float, Inv, out decimal v) ? v : (decimal?)null;
        private static string Fmt(decimal d) => d.ToString("0.############################", Inv);
        private static byte[] Sha(byte[] data) { using (var h = SHA256.Create()) return h.ComputeHash(data); }
        private static byte[] Sha256(string s) => Sha(Encoding.UTF8.GetBytes(s));
        private static string Hex(byte[] bytes, int count) => BitConverter.ToString(bytes, 0, count).Replace("-", "").ToLowerInvariant();

        /// <summary>An address of the chain kind derived from seed: evm 0x+40 hex, trx/btc base58check (T.., 1..), sol base58, ada addr1.., else 40 hex.</summary>
        private static string Address(string kind, string seed)
        {
            byte[] h = Sha256(salt + seed);
            switch (kind)
            {
                case "evm": return "0x" + Hex(h, 20);
                case "trx": return Base58Check(0x41, h);
                case "btc": return Base58Check(0x00, h);
                case "sol": return Base58(h);
                case "ada":
                    const string bech = "qpzry9x8gf2tvdw0s3jn54khce6mua7l";
                    return "addr1" + new string(h.Concat(Sha256(salt + seed + ":ada")).Take(58).Select(x => bech[x & 31]).ToArray());
                default: return Hex(h, 20);
            }
        }

        private static string Base58Check(byte version, byte[] hash)
        {
            byte[] payload = new[] { version }.Concat(hash.Take(20)).ToArray();
            return Base58(payload.Concat(Sha(Sha(payload)).Take(4)).ToArray());
        }

        private static string Base58(byte[] data)
        {
            const string alphabet = "123456789ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz";
            var n = new BigInteger(data.Reverse().Concat(new byte[] { 0 }).ToArray());
            var sb = new StringBuilder();
            while (n > 0) { sb.Insert(0, alphabet[(int)(n % 58)]); n /= 58; }
            foreach (byte x in data) { if (x != 0) break; sb.Insert(0, '1'); }
            return sb.ToString();
        }
    }
}
