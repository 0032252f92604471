using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using PribeTec.INT.Model;
using PribeTec.INT.Model.Fireblocks.Asset;
using PribeTec.INT.Model.Fireblocks.Transaction;
using PribeTec.INT.Model.Fireblocks.Vault;
using PribeTec.INT.Model.Fireblocks.Wallet;

namespace PribeTec.INT.Script.Gateway.Crypto
{
    /// <summary>
    /// Client of the Fireblocks custody API at FIREBLOCKS_URL. Every request is signed by
    /// FBApiTokenProvider with the key in FIREBLOCKS_SECRET_KEY_FILE. Any failure (no key file,
    /// no answer, a non-2xx status, a reply that is not the expected JSON) gives null.
    /// </summary>
    public static class FireblocksService
    {
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// New vault account; the reply is the vault with its id and name.
        /// </summary>
        public static FBGetVaultDetailResponseModel createVaultAccount(FBCreateVaultRequestModel model)
        {
            return Send<FBGetVaultDetailResponseModel>(HttpMethod.Post, "/v1/vault/accounts", model);
        }

        /// <summary>
        /// New deposit address of assetId (e.g. "USDT_BSC_TEST") in the vault account vaultId.
        /// </summary>
        public static FBCreateVaultWalletResponseModel createVaultAddressByAsset(FBCreateVaultWalletRequestModel model, string vaultId, string assetId)
        {
            return Send<FBCreateVaultWalletResponseModel>(HttpMethod.Post, "/v1/vault/accounts/" + Uri.EscapeDataString(vaultId) + "/" + Uri.EscapeDataString(assetId), model);
        }

        /// <summary>
        /// Addresses that already exist for assetId in the vault account vaultId.
        /// </summary>
        public static List<FBCreateVaultWalletResponseModel> getVaultAddressByAsset(string vaultId, string assetId)
        {
            return Send<List<FBCreateVaultWalletResponseModel>>(HttpMethod.Get, "/v1/vault/accounts/" + Uri.EscapeDataString(vaultId) + "/" + Uri.EscapeDataString(assetId) + "/addresses", null);
        }

        /// <summary>
        /// New transaction; the reply carries its id and status.
        /// </summary>
        public static FBCreateTransactionResponseModel transferAsset(FBCreateTransactionRequestModel model)
        {
            return Send<FBCreateTransactionResponseModel>(HttpMethod.Post, "/v1/transactions", model);
        }

        /// <summary>
        /// Every asset the provider supports, with its type, native asset and decimals.
        /// </summary>
        public static List<FBGetSupportedAssetResponseModel> getSupportedAssets()
        {
            return Send<List<FBGetSupportedAssetResponseModel>>(HttpMethod.Get, "/v1/supported_assets", null);
        }

        /// <summary>
        /// The vault account vaultId with its assets and their balances.
        /// </summary>
        public static FBGetVaultDetailResponseModel getVaultAccount(string vaultId)
        {
            return Send<FBGetVaultDetailResponseModel>(HttpMethod.Get, "/v1/vault/accounts/" + Uri.EscapeDataString(vaultId), null);
        }

        /// <summary>
        /// Sends model as the JSON body (no body when it is null) and blocks until the reply is
        /// read. The token signs path and the exact body text sent.
        /// </summary>
        private static T Send<T>(HttpMethod method, string path, object model) where T : class
        {
            try
            {
                string keyFile = KeyModel.FIREBLOCKS_SECRET_KEY_FILE;
                if (string.IsNullOrEmpty(keyFile) || !File.Exists(keyFile))
                {
                    return null;
                }
                var tokenProvider = new FBApiTokenProvider(keyFile, KeyModel.FIREBLOCKS_API_KEY);

                string bodyJson = model == null ? "" : JsonConvert.SerializeObject(model);
                using (var request = new HttpRequestMessage(method, KeyModel.FIREBLOCKS_URL.TrimEnd('/') + path))
                {
                    if (model != null)
                    {
                        request.Content = new StringContent(bodyJson, Encoding.UTF8, "application/json");
                    }
                    tokenProvider.AddJwtToRequest(request, path, bodyJson);
                    using (var response = client.SendAsync(request).GetAwaiter().GetResult())
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            return null;
                        }
                        string json = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        return JsonConvert.DeserializeObject<T>(json);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
