using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using PribeTec.INT.Model;
using PribeTec.INT.Model.Liminal.Address;
using PribeTec.INT.Model.Liminal.Transfer;
using PribeTec.INT.Model.Liminal.Wallet;

namespace PribeTec.INT.Script.Gateway.Crypto
{
    /// <summary>
    /// Client of the Liminal custody API. Every call posts its request model as JSON to
    /// LIMINAL_URL with the x-api-key header and reads the reply into the response model. Any
    /// failure (no answer, a non-2xx status, a reply that is not the expected JSON) gives null,
    /// so callers test the result for null before reading success.
    /// </summary>
    public static class LiminalService
    {
        private static readonly HttpClient client = new HttpClient();

        public static WalletCreation200Response walletCreation(WalletCreationRequest model)
        {
            return Post<WalletCreation200Response>("/wallet/create", model);
        }

        public static WalletData200Response getWalletData(WalletDataRequest model)
        {
            return Post<WalletData200Response>("/wallet/getwalletdata", model);
        }

        public static GenerateSingleAddress200Response generateSingleAddress(GenerateSingleAddressRequest model)
        {
            return Post<GenerateSingleAddress200Response>("/address/generate", model);
        }

        public static GenerateManyAddress200Response generateManyAddresses(GenerateManyAddressRequest model)
        {
            return Post<GenerateManyAddress200Response>("/address/generatemany", model);
        }

        public static Transfer200Response transferCoin(TransferUsingCoinRequest model)
        {
            return Post<Transfer200Response>("/transfer/coin", model);
        }

        public static Transfer200Response transferToken(TransferUsingTokenRequest model)
        {
            return Post<Transfer200Response>("/transfer/token", model);
        }

        /// <summary>
        /// Blocks until the reply is read, so callers stay synchronous.
        /// </summary>
        private static T Post<T>(string path, object model) where T : class
        {
            try
            {
                string bodyJson = JsonConvert.SerializeObject(model);
                using (var request = new HttpRequestMessage(HttpMethod.Post, KeyModel.LIMINAL_URL.TrimEnd('/') + path))
                {
                    request.Content = new StringContent(bodyJson, Encoding.UTF8, "application/json");
                    request.Headers.Add("x-api-key", KeyModel.LIMINAL_API_KEY);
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
