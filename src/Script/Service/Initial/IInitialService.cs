/*
 * WCF contract of setup and repair operations on wallets, addresses, assets and payment
 * availability. Every operation returns void and none takes em, so the caller learns only whether
 * a call completed or faulted.
 */
using System.ServiceModel;

namespace PribeTec.INT.Script.Service.Initial
{
    [ServiceContract]
    public interface IInitialService
    {
        [OperationContract]
        void createFireblocksSupportedAssets();

        [OperationContract]
        void generateFireblocksDynamicAddresses(int count);

        [OperationContract]
        void repairWalletCoin();

        [OperationContract]
        void generateFireblocksStaticWalletReplaceLiminal();

        [OperationContract]
        void generateFireblocksStaticCustomerWalletReplaceLiminal();

        [OperationContract]
        void fetchWithdrawalWallet(string id);

        [OperationContract]
        void fetchGasStationWallet(string id);

        [OperationContract]
        void putFireblockAssetIDToApaymentAvailability();

        [OperationContract]
        void changeLiminalToFireblocksForCustomerStaticAddress();

        [OperationContract]
        void generateFireblocksStaticWalletForMerchant(string mid, string coin);

        [OperationContract]
        void putCoinIDinAddress();

        /// <summary>
        /// istoken is an int, so the contract accepts any integer;
        /// registerSpecificPaymentAvailability takes the same three values after a merchantid.
        /// </summary>
        [OperationContract]
        void registerPaymentAvailability(string coinid, int istoken, string tokenid);

        [OperationContract]
        void registerSpecificPaymentAvailability(string merchantid, string coinid, int istoken, string tokenid);
    }
}
