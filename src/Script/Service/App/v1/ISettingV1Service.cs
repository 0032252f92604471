/*
 * WCF contract for merchant settings: payment availability and its status switches, transfer
 * thresholds, the merchant webhook, and API keys. Availability list queries and the bulk status
 * calls take a PaymentAvailabilityFilterModel, while single-record calls take a
 * tblM_Company_Merchant_Payment_Availability. Creating and deleting an API key each come as two
 * operations, the second taking a tblH_User_OTP.
 */
using PribeTec.INT.Model.Service;
using System.ServiceModel;

namespace PribeTec.INT.Script.Service.App.v1
{
    [ServiceContract]
    public interface ISettingV1Service
    {
        [OperationContract]
        OutputModel setPaymentStatus(string em, tblM_Company_Merchant_Payment_Availability x);

        [OperationContract]
        OutputModel getPaymentAvailabilityFilter(string em, PaymentAvailabilityFilterModel fil);

        [OperationContract]
        OutputModel getPaymentAvailabilityActive(string em, PaymentAvailabilityFilterModel fil);

        [OperationContract]
        OutputModel getPaymentAvailabilityUSDT(string em, tblM_Company_Merchant_Payment_Availability fil);

        [OperationContract]
        OutputModel getPaymentAvailabilityDetail(string em, tblM_Company_Merchant_Payment_Availability fil);

        /// <summary>
        /// setPaymentStatusAllActive and setPaymentStatusAllNonActive take the same filter model as
        /// the list queries, not a single record.
        /// </summary>
        [OperationContract]
        OutputModel setPaymentStatusAllActive(string em, PaymentAvailabilityFilterModel fil);

        [OperationContract]
        OutputModel setPaymentStatusAllNonActive(string em, PaymentAvailabilityFilterModel fil);

        [OperationContract]
        OutputModel updateWebhook(string em, tblM_Company_Merchant x);

        [OperationContract]
        OutputModel getWebhook(string em, tblM_Company_Merchant x);

        [OperationContract]
        OutputModel getAPIKey(string em, tblM_Company_API x);

        [OperationContract]
        OutputModel generateAPIKeyOTP(string em, tblM_Company_API x);

        /// <summary>
        /// Pairs by name with generateAPIKeyOTP; the contract itself puts no order on the two
        /// calls, so any required sequence is enforced only by the service implementation.
        /// </summary>
        [OperationContract]
        OutputModel generateAPIKey(string em, tblH_User_OTP x);

        [OperationContract]
        OutputModel deleteAPIKeyOTP(string em, tblM_Company_API x);

        [OperationContract]
        OutputModel deleteAPIKey(string em, tblH_User_OTP x);

        [OperationContract]
        OutputModel getTransferThresholdFilter(string em, PaymentAvailabilityFilterModel fil);

        [OperationContract]
        OutputModel setTransferThreshold(string em, tblM_Company_Merchant_Payment_Availability x);
    }
}
